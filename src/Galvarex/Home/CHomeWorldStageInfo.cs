/*
 * Builds and runs the quest list panel for one stage symbol on the world map. The constructor
 * records the stage ID in the shared CGameWork battle data and shows the back filter. It then
 * loads the top prefab into the safe area and filters and sorts the stage's quest IDs. For each
 * quest whose master and next-battle data resolve, it spawns a list row and a button whose int
 * parameter is the row's index in m_QuestList. A button press opens the detail pane through
 * SetQuestDetail, which also highlights the chosen row. Update forwards to the button controller
 * and the detail pane, and BackKey closes the detail first, then the whole panel.
 */
using System.Collections.Generic;
using Galvarex.Home;
using Galvarex.Game;
using Galvarex.MD;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SelbeDex;
using Obdanor.Feature;

namespace Galvarex.Home
{
    //-------------------------------------------------
    //  Quest表示
    //-------------------------------------------------
    public class CHomeWorldStageInfo
    {

        /// <summary>
        /// One row of the list: the spawned row object, its panel component, the quest and
        /// next-battle master data, and the button, which stays null until the button loop in the
        /// constructor assigns it.
        /// </summary>
        public class CQuestData
        {
            public GameObject m_GameObject;
            public CQuestPanelUI m_QuestPanelUI;
            public DQuestData m_QuestMasterData;
            public DQuestBattleData m_BattleMasterData;
            public CButton m_Button;
        }

        private Transform m_InfoCanvas;
        private Transform m_InfoSafeAreaTrans;
        private GameObject m_BackFilterObj;

        private GameObject m_QuestTopObj;
        private Transform m_QuestTopTrans;
        private Transform m_StageIconTrans;
        public List<CQuestData> m_QuestList = new List<CQuestData>();

        private CButtonCtr m_QuestListBtnCtr = new CButtonCtr();

        public CHomeQuestDetail m_QuestDetail;

        public CHomeWorldStageInfo(CHomeWorldStageSymbol.CSymbolData i_SymbolData, Transform i_InfoCanvas, Transform i_UICanvas)
        {
            Transform l_QuestContentTrans = null;
            GameObject l_Object;

            // SetQuestDetail reads this stage ID back from CGameWork together with the group and
            // world IDs, so it must be written before any detail is shown.
            CGameWork.m_BattleData.m_StageID = i_SymbolData.m_StageData.m_sID;

            m_InfoCanvas = i_InfoCanvas;
            m_InfoSafeAreaTrans = m_InfoCanvas.Find("SafeArea");

            // Only the closing branch of BackKey deactivates the filter again.
            m_BackFilterObj = i_UICanvas.Find("BackFilter").gameObject;
            m_BackFilterObj.SetActive(true);

            m_QuestTopObj = CResource.LoadPrefab("Quest_Top.prefab", "Quest_Top", m_InfoSafeAreaTrans, UtDefine.EAssetBundleType.UI_Quest);
            m_QuestTopTrans = m_QuestTopObj.transform;
            m_StageIconTrans = m_QuestTopTrans.Find("Object/Icon_Quest_Stage_detail");

            //ステージアイコン
            m_StageIconTrans.Find("Object/Icon_Symbol").GetComponent<Image>().sprite = i_SymbolData.m_IconSprite;
            m_StageIconTrans.Find("Object/Name_Stage/Text_Stage").GetComponent<TextMeshProUGUI>().text = i_SymbolData.m_Name;

            //Contents生成
            l_QuestContentTrans = m_QuestTopObj.transform.Find("Object/Window_Quest_List_Field/Scroll View/Viewport/Content");

            List<string> l_AllQuestIdList = new List<string>();
            // Quests in the None state are skipped. A cleared quest is skipped only when its
            // after-clear condition is "delete", so a cleared quest with any other condition still
            // appears.
            for (int i = 0; i < i_SymbolData.m_StageData.m_sQuestID.Length; i++)
            {
                string l_QuestId = i_SymbolData.m_StageData.m_sQuestID[i];
                CQuestList.Type l_QuestListType = CQuestList.GetType(CQuestList.Category.Quest, l_QuestId);
                if (l_QuestListType != CQuestList.Type.None)
                {
                    DQuestData l_QuestData = DQuest.GetData(l_QuestId);

                    if (l_QuestListType != CQuestList.Type.Clear || l_QuestData.m_sAfterClearCondition != "delete")
                    {
                        l_AllQuestIdList.Add(l_QuestId);
                    }
                }
            }

            // This order becomes the order of m_QuestList and therefore the button indices set
            // below.
            l_AllQuestIdList = CQuestPanelUI.Sort(l_AllQuestIdList);

            int l_UnLockQuestCount = 0;
            for (int i = 0; i < l_AllQuestIdList.Count; i++)
            {
                // 指定したクエストIDのクエストデータの生成
                CQuestData l_QuestData = new CQuestData();
                // A quest with no master data, or with no battle data for its next battle ID, gets
                // no row. m_QuestList can then be shorter than the ID list, and every later index
                // refers to m_QuestList only.
                l_QuestData.m_QuestMasterData = DQuest.GetData(l_AllQuestIdList[i]);

                if (l_QuestData.m_QuestMasterData != null)
                {
                    // 次戦闘IDの取得
                    l_QuestData.m_BattleMasterData = DQuestBattle.GetData(CQuestList.GetNextBtlID(l_QuestData.m_QuestMasterData.m_sID));
                    if (l_QuestData.m_BattleMasterData != null)
                    {
                        l_Object = CResource.LoadPrefab("List_Quest_Sub.prefab", "List_Quest_Sub", l_QuestContentTrans, UtDefine.EAssetBundleType.UI_Quest);
                        l_QuestData.m_GameObject = l_Object;
                        l_QuestData.m_QuestPanelUI = l_Object.AddComponent<CQuestPanelUI>();
                        m_QuestList.Add(l_QuestData);

                        l_UnLockQuestCount++;
                    }
                }
            }

            {
                // At most one row starts active: the first main or event quest whose state is
                // neither Disp nor Clear, or failing that, the first quest still in the None
                // state. Once l_bDefaultSelect is set, both checks are skipped for the remaining
                // rows. For example, with [cleared main, uncleared main, uncleared main], only the
                // second row is active.
                bool l_bActive = false;
                bool l_bDefaultSelect = false;
                foreach (CQuestData l_QuestData in m_QuestList)
                {
                    l_bActive = false;
                    if (l_bDefaultSelect == false)
                    {
                        var l_QuestType = CQuestList.GetType(CQuestList.Category.Quest, l_QuestData.m_QuestMasterData.m_sID);

                        if (l_QuestData.m_QuestMasterData.m_sQuestType == DQuestDefine.TYPE_MAIN || l_QuestData.m_QuestMasterData.m_sQuestType == DQuestDefine.TYPE_EVENT)
                        {
                            switch (l_QuestType)
                            {
                                case CQuestList.Type.Disp:
                                case CQuestList.Type.Clear:
                                    break;
                                default:
                                    l_bActive = true;
                                    l_bDefaultSelect = true;
                                    break;
                            }
                        }
                    }

                    if (l_bDefaultSelect == false)
                    {
                        if (CQuestList.GetType(CQuestList.Category.Quest, l_QuestData.m_QuestMasterData.m_sID) == CQuestList.Type.None)
                        {
                            l_bActive = true;
                            l_bDefaultSelect = true;
                        }
                    }

                    // The panel receives the row's object, both master records and the active flag
                    // chosen above.
                    l_QuestData.m_QuestPanelUI.Initialize(l_QuestData.m_GameObject.transform, l_QuestData.m_QuestMasterData, l_QuestData.m_BattleMasterData, l_bActive);
                }
            }

            // クエストボタンコントローラーの初期化
            m_QuestListBtnCtr.Initialize(i_InfoCanvas.GetComponent<RectTransform>());

            // The parameter i equals the row's position in m_QuestList, which _PushButtonQuestList
            // uses to index back into the list.
            for (int i = 0; i < m_QuestList.Count; i++)
            {
                CButton l_Button = m_QuestListBtnCtr.AddButton(
                    "QuestKey", m_QuestList[i].m_GameObject, _PushButtonQuestList);

                l_Button.SetParamInt(i);
                m_QuestList[i].m_Button = l_Button;
            }

            // QuestDetailの生成
            GameObject l_QuestDetailObj = m_QuestTopTrans.Find("Object/Window_Quest_Info").gameObject;

            // クエスト詳細情報を表示
            CHomeQuestDetail l_QuestDetail = l_QuestDetailObj.GetComponent<CHomeQuestDetail>();
            // If the prefab already carries a CHomeQuestDetail, it is reused as is. Only a newly
            // added component is initialized here with the info canvas and its own transform.
            if (l_QuestDetail)
            {
                m_QuestDetail = l_QuestDetail;
            }
            else
            {
                m_QuestDetail = l_QuestDetailObj.AddComponent<CHomeQuestDetail>();
                m_QuestDetail.Initialize(i_InfoCanvas, l_QuestDetailObj.transform);
            }
        }

        public void SetQuestInfo(CQuestData i_Data)
        {
            Transform l_ReleaseTrans = i_Data.m_GameObject.transform.Find("Release/Base");
        }

        /// <summary>
        /// Update must be called for the buttons and the detail pane to respond, and it expects
        /// m_QuestDetail to be set, which the constructor always does.
        /// </summary>
        public void Update()
        {
            m_QuestListBtnCtr.Update();

            m_QuestDetail.Update();
        }

        /// <summary>
        /// Linear search by quest ID in which the first match opens the detail. An ID that is not
        /// in the list, including one filtered out or skipped in the constructor, does nothing.
        /// </summary>
        public void OpenQuestDetail(string i_QuestID)
        {
            for (int i = 0; i < m_QuestList.Count; i++)
            {
                if (m_QuestList[i].m_QuestMasterData.m_sID == i_QuestID)
                {
                    SetQuestDetail(true, i);
                    return;
                }
            }
        }
        /// <summary>
        /// When i_bOn is true, i_Index must be a valid index into m_QuestList. The default of -1 is
        /// only meant for closing.
        /// </summary>
        private void SetQuestDetail(bool i_bOn, int i_Index = -1)
        {
            if (i_bOn)
            {
                // Tapping the row whose quest is already shown returns here, so the detail is not
                // set up again.
                if (m_QuestDetail.IsActive() && m_QuestList[i_Index].m_QuestMasterData == m_QuestDetail.m_QuestData)
                {
                    return;
                }

                m_QuestDetail.SetActive(true);


                // The battle data passed here comes from the row panel's QuestBattleData, not from
                // the stored m_BattleMasterData.
                m_QuestDetail.Setting(
                    CGameWork.m_BattleData.m_QuestGroupID,
                    CGameWork.m_BattleData.m_WorldID,
                    CGameWork.m_BattleData.m_StageID,
                    m_QuestList[i_Index].m_QuestMasterData,
                    m_QuestList[i_Index].m_QuestPanelUI.QuestBattleData
                    );

                // The selected button plays its Highlighted clip in the Normal state, and every
                // other button gets the identity mapping back. This clears the highlight from a
                // previously selected row.
                for (int i = 0; i < m_QuestList.Count; i++)
                {
                    CButton l_Button = m_QuestList[i].m_Button;
                    if (i == i_Index)
                    {
                        l_Button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Highlighted);
                        l_Button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Pressed, CBtnAnimeData.EAnimeType.Pressed);
                        l_Button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Selected, CBtnAnimeData.EAnimeType.Selected);
                        l_Button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Highlighted, CBtnAnimeData.EAnimeType.Highlighted);
                        l_Button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Disabled, CBtnAnimeData.EAnimeType.Disabled);
                    }
                    else
                    {
                        l_Button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Normal);
                        l_Button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Pressed, CBtnAnimeData.EAnimeType.Pressed);
                        l_Button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Selected, CBtnAnimeData.EAnimeType.Selected);
                        l_Button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Highlighted, CBtnAnimeData.EAnimeType.Highlighted);
                        l_Button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Disabled, CBtnAnimeData.EAnimeType.Disabled);
                    }
                }
            }
            else
            {
                // Closing the detail restores the identity mapping on every button, so no row
                // stays highlighted.
                m_QuestDetail.SetActive(false);

                for (int i = 0; i < m_QuestList.Count; i++)
                {
                    CButton l_Button = m_QuestList[i].m_Button;
                    l_Button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Normal);
                    l_Button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Pressed, CBtnAnimeData.EAnimeType.Pressed);
                    l_Button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Selected, CBtnAnimeData.EAnimeType.Selected);
                    l_Button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Highlighted, CBtnAnimeData.EAnimeType.Highlighted);
                    l_Button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Disabled, CBtnAnimeData.EAnimeType.Disabled);
                }
            }
        }

        /// <summary>
        /// It returns false when it only closed an open detail pane. It returns true after hiding
        /// the filter and destroying the top prefab, which also holds the detail pane and all rows.
        /// </summary>
        public bool BackKey()
        {
            // 詳細が開いていたら、フィールドを表示して戻る
            if (m_QuestDetail.IsActive())
            {
                SetQuestDetail(false, -1);
                return false;
            }
            else
            {
                m_BackFilterObj.SetActive(false);
                CGameObjCtr.Destory(m_QuestTopObj);
                return true;
            }
        }

        /// <summary>
        /// The button's int parameter is the row index set in the constructor, so the press opens
        /// that row's detail.
        /// </summary>
        private void _PushButtonQuestList(CButton i_Btn)
        {
            int l_Index = i_Btn.GetParamInt();

            SetQuestDetail(true, l_Index);

            //効果音
            CSound.PlaySE(10000);
        }

    }
}
