/*
 * Draws and tracks the lines connecting stage symbols on the world map. The static PickOut method
 * rebuilds the shared m_RouteStageList from cleared quests. It adds each route-release pair whose
 * two stage IDs both have a symbol, then removes any pair named in a cleared quest's route-delete
 * list. Each instance loads one line prefab under the road transform and stretches and rotates it
 * from the start icon to the end icon. It then registers three animation clips and starts the Stay
 * clip.
 */
using System.Collections.Generic;
using Galvarex.Game;
using Galvarex.MD;
using UnityEngine;
using UnityEngine.UI;
using SelbeDex;

namespace Galvarex.Home
{
    //-------------------------------------------------
    //  メインクエスト道処理
    //-------------------------------------------------
    public class CHomeWorldStageRoad
    {
        /// <summary>
        /// These values serve as indices into CAnimation and are bound to clip names in the
        /// constructor.
        /// </summary>
        public enum Anime
        {
            Stay = 0,
            In,
            Out,
        }

        /// <summary>
        /// This is a static list shared by all callers and rebuilt by each call to PickOut. A pair
        /// released by two cleared quests is added twice.
        /// </summary>
        public static List<(string start, string end)> m_RouteStageList = new List<(string, string)>();

        //-------------------------------------------------
        //  CBasicの道描画外し関数
        //-------------------------------------------------
        public static void PickOut(List<CHomeWorldStageSymbol.CSymbolData> i_SymbolData)
        {
            //道の配列を用意
            m_RouteStageList.Clear();

            // Both passes walk the same cleared IDs, and every deletion runs after every addition,
            // so a pair deleted by any cleared quest is dropped whatever order the quests come in.
            var l_ClearIdList = CQuestList.GetIdList(CQuestList.Category.Quest, CQuestList.Type.Clear);

            foreach (var l_Id in l_ClearIdList)
            {
                var l_Data = DQuest.GetData(l_Id);
                if (l_Data == null) continue;

                foreach (var l_Relase in l_Data.m_RouteRelease)
                {
                    if (ExistStageSymbol(i_SymbolData, l_Relase.m_sStart) && ExistStageSymbol(i_SymbolData, l_Relase.m_sEnd))
                    {
                        m_RouteStageList.Add((l_Relase.m_sStart, l_Relase.m_sEnd));
                    }
                }
            }

            //削除フラグ
            foreach (var l_Id in l_ClearIdList)
            {
                var l_Data = DQuest.GetData(l_Id);
                if (l_Data == null) continue;

                foreach (var l_Delete in l_Data.m_RouteDelete)
                {
                    // If no pair matches, Find returns the default tuple with null fields, which
                    // the check below rejects. Remove deletes only the first equal tuple, so a
                    // pair added twice and deleted once stays in the list once.
                    var l_Find = m_RouteStageList.Find((a) => a.start == l_Delete.m_sStart && a.end == l_Delete.m_sEnd);
                    if (!string.IsNullOrEmpty(l_Find.start) && !string.IsNullOrEmpty(l_Find.end))
                    {
                        m_RouteStageList.Remove(l_Find);
                    }
                }
            }
        }

        //-------------------------------------------------
        //  CBasicのシンボルが存在するかどうか返す
        //-------------------------------------------------
        public static bool ExistStageSymbol(List<CHomeWorldStageSymbol.CSymbolData> i_SymbolData, string i_RouteData)
        {
            // A route endpoint counts as present when some symbol's stage ID equals it exactly.
            return i_SymbolData.Find((a) => a.m_StageData.m_sID == i_RouteData) != null;
        }

        //-------------------------------------------------
        //  コンストラクタ
        //-------------------------------------------------
        public CHomeWorldStageRoad(Transform i_MapTrans, Transform i_RoadTrans, CHomeWorldStageSymbol.CSymbolData i_StartSymbolData, CHomeWorldStageSymbol.CSymbolData i_EndSymbolData)
        {
            m_MapTrans = i_MapTrans;
            m_RootTrans = i_RoadTrans;
            m_StartSymbolData = i_StartSymbolData;
            m_EndSymbolData = i_EndSymbolData;

            RectTransform l_Rt = m_MapTrans.GetComponent<RectTransform>();
            m_MapSize = l_Rt.sizeDelta;

            m_RouteTrans = CResource.LoadPrefabTrans("Line_Between_Stage.prefab", "Line_Between_Stage", m_RootTrans, UtDefine.EAssetBundleType.UI_Quest);

            // The line has to be placed before the animator is wrapped and the Stay clip starts.
            SetPosition(m_StartSymbolData, i_EndSymbolData, true);

            m_Animetion = new CAnimation(m_RouteTrans.GetComponent<Animator>());
            m_Animetion.SetIndex((int)Anime.Stay, "que_line_stage_symbol_stay");
            m_Animetion.SetIndex((int)Anime.In, "que_line_stage_symbol_in");
            m_Animetion.SetIndex((int)Anime.Out, "que_line_stage_symbol_out");
            m_Animetion.PlayIndex((int)Anime.Stay);
        }

        //-------------------------------------------------
        //  座標指定
        //-------------------------------------------------
        public void SetPosition(CHomeWorldStageSymbol.CSymbolData i_StartSymbolData, CHomeWorldStageSymbol.CSymbolData i_EndSymbolData, bool i_Update)
        {
            // Only the start symbol's m_Position is refreshed from its stage data, and this
            // happens even when i_Update is false.
            i_StartSymbolData.m_Position = new Vector3(i_StartSymbolData.m_StageData.m_iPosX, i_StartSymbolData.m_StageData.m_iPosY, 0);

            if (i_Update)
            {
                //位置
                RectTransform l_StartRt = i_StartSymbolData.m_StgIconTrans.GetComponent<RectTransform>();
                RectTransform l_EndRt = i_EndSymbolData.m_StgIconTrans.GetComponent<RectTransform>();

                RectTransform l_Rt = m_RouteTrans.GetComponent<RectTransform>();
                // The line is anchored at the start icon, and its width is the anchored-space
                // distance to the end icon. For example, icons at (0,0) and (100,100) give a width
                // of about 141.4.
                l_Rt.anchoredPosition = l_StartRt.anchoredPosition;

                //幅設定
                float l_Distance = Vector2.Distance(l_EndRt.anchoredPosition, l_StartRt.anchoredPosition);
                l_Rt.sizeDelta = new Vector2(l_Distance, l_Rt.sizeDelta.y);

                //回転
                Vector3 l_Vec = l_EndRt.position - l_StartRt.position;

                // アークタンジェントを求める（計算結果はラジアン）
                float l_RotateRadian = Mathf.Atan2(l_Vec.y, l_Vec.x);
                // オイラー回転値（ degree。Unityで扱う回転値 ）へ変換
                float l_RotateDegree = l_RotateRadian * Mathf.Rad2Deg;
                // The angle comes from the icons' world positions. For example, a vector of
                // (100,100) gives Atan2 = 0.785 rad, which is 45°, applied as a rotation about Z
                // only.
                l_Rt.rotation = Quaternion.Euler(0.0f, 0.0f, l_RotateDegree);
            }
        }

        public Transform m_RouteTrans;
        public CHomeWorldStageSymbol.CSymbolData m_StartSymbolData;
        public CHomeWorldStageSymbol.CSymbolData m_EndSymbolData;

        public CAnimation m_Animetion;


        private Transform m_RootTrans;
        private Transform m_MapTrans;
        private Vector2 m_MapSize;
    }
}
