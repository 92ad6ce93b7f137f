/*
 * Shows a dialog listing the rewards just received from a serial code. A caller stores the item
 * detail window with SceneSetting and queues the scene. Start then sorts the shared
 * CSerialCodeReceive.m_RewardList, clones a hidden row template once for each reward that has
 * master data, and wires the OK and present-box buttons. Update polls the button controller every
 * frame, and the controller routes presses to _PushButton. OK, or the Android back key, removes
 * the scene by its name.
 */
using UnityEngine;
using System.Collections.Generic;
using Galvarex.MD;
using DeviceKit;
using static Galvarex.Home.CHomeMode;

namespace Galvarex.Home
{
    public class CSerialCodeReceiveDlg : Galvarex.Game.CAssetBundleCollectorMonoBehaviour
    {
        /// <summary>
        /// Scene name used both to queue this dialog in SceneSetting and to delete it in CallOkKey,
        /// so the two uses must match.
        /// </summary>
        const string SceneName = "SerialCodeReceiveDlg";

        const string OKBtnKey = "OKBtnKey";
        const string PresentBoxBtnKey = "PresentBoxBtnKey";

        [SerializeField] Transform m_SafeAreaTrans = null;

        Transform m_RootTrans = null;

        Obdanor.Feature.CButtonCtr m_BtnCtr = new Obdanor.Feature.CButtonCtr();

        /// <summary>
        /// Built rows for the displayed rewards, one per received entry that had master data, in
        /// sorted order.
        /// </summary>
        List<CSerialCodeRewardList.CDetailList.CRewardList> m_RewardList
            = new List<CSerialCodeRewardList.CDetailList.CRewardList>();

        /// <summary>
        /// Static so SceneSetting can store it before the scene exists; Start passes whatever the
        /// last SceneSetting call stored to every item panel it sets up.
        /// </summary>
        static Galvarex.Game.CItemDetailWindow m_ItemDetailWindow = null;

        public static void SceneSetting(Galvarex.Game.CItemDetailWindow i_ItemDetailWindow)
        {
            m_ItemDetailWindow = i_ItemDetailWindow;

            SelbeDex.CScene.AddTask(SceneName);
        }

        // Use this for initialization
        void Start()
        {
            Galvarex.Game.CCanvasOrder.SetPriority(transform, Galvarex.Game.CCanvasOrder.EPriority.Home_Party_Setting_Act_Front);
            Transform rectTrans = null;

            m_RootTrans = SelbeDex.CResource.LoadPrefabTrans("Window_Dialg_Inputted_SerialCode.prefab", 
                "Window_Dialg_Inputted_SerialCode", m_SafeAreaTrans, SelbeDex.UtDefine.EAssetBundleType.UI_SerialCode);

            var rewardListObj = m_RootTrans.transform.Find("window/Scroll View/Viewport/Content/List_Get_Present_Content").gameObject;
            // The found row is only a template: it is hidden so it stays out of the list, while
            // each clone made below is switched on.
            rewardListObj.SetActive(false);

            // Sorts the shared received list in place by master-data index; a reward ID with no
            // master data sorts last and is skipped by the null check below.
            CSerialCodeReceive.m_RewardList.Sort((a, b) =>
            {
                var data1 = DItemReward.GetData(a.m_ID);
                var data2 = DItemReward.GetData(b.m_ID);
                if (data1 == null || data2 == null)
                {
                    return (data1 == null ? 1 : 0) - (data2 == null ? 1 : 0);
                }

                // Ascending master index; for example, indexes 7 and 3 give 4, so the entry with
                // index 3 comes first.
                return data1.m_iIndex - data2.m_iIndex;
            });
            for (int i = 0; i < CSerialCodeReceive.m_RewardList.Count; i++)
            {
                var itemRewardData = DItemReward.GetData(CSerialCodeReceive.m_RewardList[i].m_ID);
                if (itemRewardData == null)
                {
                    continue;
                }

                CSerialCodeRewardList.CDetailList.CRewardList rewardList
                 = new CSerialCodeRewardList.CDetailList.CRewardList();
                rewardList.m_ItemData = itemRewardData;
                rewardList.m_ItemCount = CSerialCodeReceive.m_RewardList[i].m_Number;
                rewardList.m_RootObj = SelbeDex.CGameObjCtr.Clone(rewardListObj, rewardListObj.transform.parent);
                rewardList.m_RootObj.SetActive(true);
                // Entries without master data were sorted last, so the skip above only happens
                // after every valid entry, and positions i + 1 run without gaps in sorted order.
                rewardList.m_RootObj.transform.SetSiblingIndex(i + 1);
                rewardList.m_ItemPanel = rewardList.m_RootObj.GetComponent<CSerialCodeItemPanel>();
                // The template may not carry the panel component, so one is added on demand before
                // Setup.
                if (!rewardList.m_ItemPanel)
                {
                    rewardList.m_ItemPanel = rewardList.m_RootObj.AddComponent<CSerialCodeItemPanel>();
                }

                rewardList.m_ItemPanel.Setup(rewardList.m_ItemData, rewardList.m_ItemCount, m_ItemDetailWindow);
                m_RewardList.Add(rewardList);
            }

            m_BtnCtr.Initialize(GetComponent<RectTransform>());
            //ダイアログを閉じる
            rectTrans = m_RootTrans.Find("window/Btn/button_ok");
            // The Android back key takes the same close path as OK but without the sound effect
            // that _PushButton plays.
            m_BtnCtr.AddButton(OKBtnKey, rectTrans.gameObject, _PushButton)
                .SetAndroidBackKey(() =>
                {
                    CallOkKey();
                });
            rectTrans = m_RootTrans.Find("window/Btn/button_presentbox");
            m_BtnCtr.AddButton(PresentBoxBtnKey, rectTrans.gameObject, _PushButton);
        }

        // Update is called once per frame
        void Update()
        {
            m_BtnCtr.Update();
        }

        void CallOkKey()
        {
            SelbeDex.CScene.Del(SceneName);
        }

        //ボタンが押された
        void _PushButton(Obdanor.Feature.CButton i_Btn)
        {
            if (i_Btn.m_Key == OKBtnKey)
            {
                CallOkKey();
                Galvarex.Game.CSound.PlaySE(Galvarex.Game.CSnddef.SE_OPEN);
            }
            else if (i_Btn.m_Key == PresentBoxBtnKey)
            {
                // Switches the home mode to the present box; this dialog is not deleted on this
                // path.
                CHomeMode.SetNextMode(EMode.PresentBox);
                Galvarex.Game.CSound.PlaySE(Galvarex.Game.CSnddef.SE_OPEN);
            }
        }

    }
}
