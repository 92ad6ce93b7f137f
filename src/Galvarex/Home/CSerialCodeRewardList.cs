/*
 * Shows a dialog listing the serial codes of one group, with each code's fixed rewards and whether
 * it has been received. SceneSetting stores the group and item detail window in static fields and
 * queues the scene. Start turns each group detail that has master data into a CDetailList holding
 * its constant rewards, then sorts the entries and their rewards. It clones a hidden row template
 * for each entry and a nested reward row for each item. Update polls the button controller, and
 * the back button or Android back key deletes the scene.
 */
using UnityEngine;
using System.Collections.Generic;
using Galvarex.MD;
using DeviceKit;
using static Galvarex.Home.CHomeMode;
using static Galvarex.Home.CSerialCodeList;
using Galvarex.Game;

namespace Galvarex.Home
{
    public class CSerialCodeRewardList : Galvarex.Game.CAssetBundleCollectorMonoBehaviour
    {
        #region 宣言
        const string SceneName = "SerialCodeRewardList";
        const string BackBtnKey = "BackBtnKey";

        [SerializeField] Transform m_SafeAreaTrans = null;

        Transform m_RootTrans = null;

        Obdanor.Feature.CButtonCtr m_BtnCtr = new Obdanor.Feature.CButtonCtr();
        #endregion

        #region シリコードリスト情報
        /// <summary>
        /// Pairs one group detail entry (m_Work, whose receive flag drives the inputted marker)
        /// with its master data and cloned row; CRewardList also serves as the row record of
        /// CSerialCodeReceiveDlg.
        /// </summary>
        public class CDetailList
        {
            public CGroup.CDetail m_Work;
            public DSerialCodeDetailData m_MasterData;
            public GameObject m_RootObj;

            public List<CRewardList> m_RewardList = new List<CRewardList>();
            public class CRewardList
            {
                public GameObject m_RootObj;
                public CSerialCodeItemPanel m_ItemPanel;
                public DItemRewardData m_ItemData;
                public long m_ItemCount;
            }
        }
        #endregion

        /// <summary>
        /// Set by SceneSetting and read in Start; group details without master data are left out of
        /// the display.
        /// </summary>
        static CGroup m_DrawGroup = null;
        List<CDetailList> m_DetailList = new List<CDetailList>();

        static Galvarex.Game.CItemDetailWindow m_ItemDetailWindow = null;

        public static void SceneSetting(CGroup i_Group, Galvarex.Game.CItemDetailWindow i_ItemDetailWindow)
        {
            m_DrawGroup = i_Group;
            m_ItemDetailWindow = i_ItemDetailWindow;

            SelbeDex.CScene.AddTask(SceneName);
        }

        // Use this for initialization
        void Start()
        {
            Galvarex.Game.CCanvasOrder.SetPriority(transform, Galvarex.Game.CCanvasOrder.EPriority.Home_Party_Setting_Act_Front);
            Transform rectTrans = null;

            m_RootTrans = SelbeDex.CResource.LoadPrefabTrans("Window_Dialg_SerialCode_Reward.prefab", "Window_Dialg_SerialCode_Reward",
                m_SafeAreaTrans, SelbeDex.UtDefine.EAssetBundleType.UI_SerialCode);

            var baseObj = m_RootTrans.Find("Window_SerialCode_Reward/Scroll View/Viewport/Content/Base_SerialCode").gameObject;
            var rewardListObj = baseObj.transform.Find("Content_SerialCode/List_Get_Present_Content").gameObject;
            // Both templates are hidden before cloning, so each cloned entry row carries an
            // inactive copy of the reward template, which the inner loop below clones again.
            baseObj.SetActive(false);
            rewardListObj.SetActive(false);
                        
            m_DetailList.Clear();
            for (int i = 0; i < m_DrawGroup.m_Detail.Count;  i++)
            {
                var detailData = DSerialCodeDetail.GetData(m_DrawGroup.m_Detail[i].m_ID);
                if (detailData == null)
                {
                    continue;
                }

                CDetailList list = new CDetailList();
                list.m_Work = m_DrawGroup.m_Detail[i];
                list.m_MasterData = detailData;

                // Only the constant rewards are listed; in each tuple, Item1 is the item master
                // data and Item2 the count.
                var serialCodeRewards = DItemRewardGroup.GetData(detailData.m_sRewardID);
                var constantRewards = serialCodeRewards.GetConstantRewardsAll();
                for (int j = 0; j < constantRewards.Length; j++)
                {
                    CDetailList.CRewardList reward = new CDetailList.CRewardList();
                    reward.m_ItemData = constantRewards[j].Item1;
                    reward.m_ItemCount = constantRewards[j].Item2;
                    list.m_RewardList.Add(reward);
                }

                m_DetailList.Add(list);
            }


            // The key is display priority shifted left 8 bits, plus one point for the entry with
            // the smaller m_iIndex. Lower priority values therefore come first, and on equal
            // priority the larger index comes first. Example: both priority 2, indexes 10 and 4
            // give valueA 512 and valueB 513, so the result is -1 and index 10 comes first. The
            // extra point cannot outweigh a priority step of 256.
            m_DetailList.Sort((a, b) =>
            {
                long valueA = 0;
                long valueB = 0;

                valueA += ((long)a.m_MasterData.m_iDispPriority) << 8;
                valueB += ((long)b.m_MasterData.m_iDispPriority) << 8;

                if (a.m_MasterData.m_iIndex > b.m_MasterData.m_iIndex)
                {
                    valueA += 0;
                    valueB += 1;
                }
                else if (b.m_MasterData.m_iIndex > a.m_MasterData.m_iIndex)
                {
                    valueA += 1;
                    valueB += 0;
                }
                // Compares instead of subtracting, so the long difference is never narrowed to the
                // int result.
                int sort = 0;

                if (valueA > valueB)
                {
                    sort = 1;
                }

                if (valueA < valueB)
                {
                    sort = -1;
                }

                return sort;
            });

            for (int i = 0; i < m_DetailList.Count; i++)
            {
                // Rewards inside each entry appear in ascending item master index.
                m_DetailList[i].m_RewardList.Sort((a, b) => 
                {
                    return a.m_ItemData.m_iIndex - b.m_ItemData.m_iIndex;
                });
            }


            for (int i = 0; i < m_DetailList.Count; i++)
            {
                var detail = m_DetailList[i];
                detail.m_RootObj = SelbeDex.CGameObjCtr.Clone(baseObj, baseObj.transform.parent);
                detail.m_RootObj.SetActive(true);
                // Position i + 1 follows the sorted order of m_DetailList.
                detail.m_RootObj.transform.SetSiblingIndex(i + 1);

                var textName = detail.m_RootObj.transform.Find("Content_SerialCode/Text_SerialCodeName").GetComponent<TMPro.TextMeshProUGUI>();
                textName.text = detail.m_MasterData.m_sTitle;
                var obj = detail.m_RootObj.transform.Find("Content_SerialCode/Object_Inputted").gameObject;
                // The inputted marker shows only for codes whose group entry has m_bReceiveFlag
                // set.
                obj.SetActive(detail.m_Work.m_bReceiveFlag);

                
                for (int j = 0; j < detail.m_RewardList.Count; j++)
                {
                    var reward = detail.m_RewardList[j];
                    // Looks up the reward template inside this entry's clone, so the reward rows
                    // are parented under that entry and not under the original template.
                    var listObj = detail.m_RootObj.transform.Find("Content_SerialCode/List_Get_Present_Content").gameObject;
                    reward.m_RootObj = SelbeDex.CGameObjCtr.Clone(listObj, listObj.transform.parent);
                    reward.m_RootObj.SetActive(true);
                    reward.m_RootObj.transform.SetSiblingIndex(j + 1);
                    reward.m_ItemPanel = reward.m_RootObj.GetComponent<CSerialCodeItemPanel>();
                    if (!reward.m_ItemPanel)
                    {
                        reward.m_ItemPanel = reward.m_RootObj.AddComponent<CSerialCodeItemPanel>();
                    }

                    reward.m_ItemPanel.Setup(reward.m_ItemData, reward.m_ItemCount, m_ItemDetailWindow);
                }
                
            }

            m_BtnCtr.Initialize(GetComponent<RectTransform>());
            //ダイアログを閉じる
            rectTrans = m_RootTrans.Find("Window_SerialCode_Reward/Btn_Back_Short");
            // The Android back key closes through CallBackKey without the close sound that
            // _PushButton plays.
            m_BtnCtr.AddButton(BackBtnKey, rectTrans.gameObject, _PushButton)
                .SetAndroidBackKey(() =>
                {
                    CallBackKey();
                });
        }

        // Update is called once per frame
        void Update()
        {
            m_BtnCtr.Update();
        }

        void CallBackKey()
        {
            SelbeDex.CScene.Del(SceneName);
        }

        //ボタンが押された
        void _PushButton(Obdanor.Feature.CButton i_Btn)
        {
            if (i_Btn.m_Key == BackBtnKey)
            {
                CallBackKey();
                Galvarex.Game.CSound.PlaySE(CSnddef.SE_CLOSE);
            }
        }

    }
}
