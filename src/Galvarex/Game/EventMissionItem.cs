/*
 * A row in the event mission list. Init turns off the row's own Button and Animator and registers
 * two inner buttons, obtain and reward detail, tagged with the row index for the parent menu's
 * handlers. Setup then fills the row from one mission reward entry: the mission text, the progress
 * text and gauge, which buttons are interactable, the obtained covers, and the first reward's icon
 * via _SetupIcon, which opens the reward's asset bundle through the event main first. Init must
 * run before Setup, which uses both buttons and mEventMain.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Obdanor.Feature;
using TMPro;
using Galvarex.Home;
using Galvarex.MD;

namespace Galvarex.Game
{
    public class EventMissionItem : MonoBehaviour
    {

        /// <summary>
        /// Taken from the parent menu; _SetupIcon uses it to open reward asset bundles.
        /// </summary>
        private CEventMain mEventMain;

        /// <summary>
        /// Obtain button, interactable only while the mission is complete and not yet obtained.
        /// </summary>
        private CButton mObtainButton;
        private CButton mDetailButton;

        /// <summary>
        /// Button を追加する
        /// </summary>
        public void Init(CButtonCtr buttonControl, int index, CEventMenu parentMenu)
        {
            mEventMain = parentMenu.mEventMain;
            
            // ボタン, アニメは非表示
            gameObject.GetComponent<Button>().enabled = false;
            // The row itself is not clickable and does not animate; only the two inner buttons
            // respond.
            gameObject.GetComponent<Animator>().enabled = false;

            // 受取ボタン
            mObtainButton = buttonControl.AddButton(
                $"listObtain{index}",
                transform.Find("Object/Base/Information/Btn_Get").gameObject,
                b => { parentMenu.OnMissionObtain(b); });
            // The handlers receive only the button, so the index param identifies the row.
            mObtainButton.SetParamInt(index);

            // 詳細ボタン
            mDetailButton = buttonControl.AddButton(
                $"listObtain{index}",
                transform.Find("Object/Base/Reward/Icon1").gameObject,
                b => { parentMenu.OnMissionDetail(b); });
            // The reward icon doubles as the detail button.
            mDetailButton.SetParamInt(index);
        }

        public void Setup(CMission.Reward missionSetting)
        {
            transform.Find("Object/Base/Text_Mission").GetComponent<TMP_Text>().text =
                missionSetting.mMission.m_sMisTxt;
            
            var info = transform.Find("Object/Base/Information/Gauge_Achievement");
            
            var progress = "";
            // A complete mission shows its count in yellow rich text, for example 5/5; an
            // incomplete one such as 3/5 is plain.
            if (missionSetting.mWhole == missionSetting.mProgress)
            {
                progress = $"<color=#FDE247>{missionSetting.mProgress}/{missionSetting.mWhole}</color>";
            }
            else
            {
                progress = $"{missionSetting.mProgress}/{missionSetting.mWhole}";
            }
            info.Find("Txt_Possess").GetComponent<TMP_Text>().text = progress;
            
            // Completion means exact equality of progress and target, as in the text above.
            if (missionSetting.mWhole == missionSetting.mProgress)
            {
                // 目標数到達している場合、maxゲージのみ表示。
                info.Find("Gauge_Achievement_Base").gameObject.SetActive(false);
                
                var gaugeMax = info.Find("Gauge_Achievement_Max");
                gaugeMax.gameObject.SetActive(true);
                gaugeMax.GetComponent<Image>().fillAmount = 1.0f;
                
                // The claimable mark is shown until the reward is obtained.
                info.Find("Icon_Get_Possible").gameObject.SetActive(!missionSetting.mObtained);
                
                // 受取可 = 詳細ボタンは押下不可. そうじゃないと押して遷移しても受け取れない。
                mObtainButton.Interactable(!missionSetting.mObtained);
                mDetailButton.Interactable(!missionSetting.mObtained);
            }
            else
            {
                // In the incomplete branch, obtaining is blocked but the details stay open.
                info.Find("Gauge_Achievement_Max").gameObject.SetActive(false);
                
                var gaugeBase = info.Find("Gauge_Achievement_Base");
                gaugeBase.gameObject.SetActive(true);
                // The cast to float avoids integer division, which would give 0 for any progress
                // below the target; for example, 3 of 5 fills 0.6.
                gaugeBase.GetComponent<Image>().fillAmount = (float) missionSetting.mProgress / missionSetting.mWhole;

                info.Find("Icon_Get_Possible").gameObject.SetActive(false);
                
                mObtainButton.Interactable(false);
                mDetailButton.Interactable(true);
            }

            // These three objects are switched together to mark the reward as obtained.
            transform.Find("Object/Base/Disable_Cover").gameObject.SetActive(missionSetting.mObtained);
            transform.Find("Object/Base/Icon_Get").gameObject.SetActive(missionSetting.mObtained);
            transform.Find("Object/Base/Icon_Complete").gameObject.SetActive(missionSetting.mObtained);
            
            // Only the first reward is shown; mRewards needs at least one entry, or the index
            // throws. Its count is passed on as the displayed amount.
            _SetupIcon(transform.Find("Object/Base/Reward/Icon1/Icon_Item_160x160"),
                missionSetting.mRewards[0].Item1,
                missionSetting.mRewards[0].Item2);

            // New
            transform.Find("Object/Base/Icon_New").gameObject.SetActive(false);
        }

        /// <summary>
        /// 報酬アイコン画像の設定
        /// </summary>
        private void _SetupIcon(Transform iconNode, DItemRewardData item, long count)
        {
            // The bundle is opened before the icon is changed. The count is used only for items
            // and illusion stones, and other reward types leave the icon node unchanged.
            mEventMain.OpenRewardIconAssetBundle(item);
            
            switch (item.m_eRewardType)
            {
                case DItemRewardData.RewardType.Item:
                    CIconUtility.ChangeRewardToItem160x160(
                        iconNode,
                        DItemSetting.GetData(item.m_sItemID),
                        possession: count);
                    break;
                case DItemRewardData.RewardType.Character:
                    CIconUtility.ChangeRewardToChara160x160(
                        iconNode,
                        DCharacter.GetData(item.m_sCharaID));
                    break;
                case DItemRewardData.RewardType.Fragment:
                    CIconUtility.ChangeRewardToFragment160x160(
                        iconNode,
                        DFragment.GetData(item.m_sFragmentID));
                    break;
                case DItemRewardData.RewardType.IllusionStone:
                    CIconUtility.ChangeRewardToStone160x160(
                        iconNode,
                        DItemIllusionStone.GetData(item.m_sIllsStnID),
                        possession: count);
                    break;
            }
        }
    }
}
