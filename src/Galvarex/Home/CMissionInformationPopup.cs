/*
 * Pop-up detail for one mission reward, built on DetailWindowBase's button control, sequence and
 * animation. Open fills the name, count, mission text, progress text and gauge from the reward's
 * first item. It shows the challenge button only when the mission has a transition string.
 * Challenge executes the transition if its check returns OK; otherwise it shows the transition's
 * notice. Both paths close the popup.
 */
using SelbeDex;
using Galvarex.Game;
using Galvarex.MD;
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex.Home
{
	public class CMissionInformationPopup : DetailWindowBase
	{
		Obdanor.Feature.CButton mChallengeButton;
		Obdanor.Feature.CButton mItemButton;
		CItemDetailWindow mDetailWindow;

		CMission.Reward mMissionReward;
		string mTransition;

		public override void Init()
		{
			mButtonControl.AddButton("close", transform.Find("window/Btn/button_close").gameObject, (Obdanor.Feature.CButton b) => { _OnClose(true); });
			mChallengeButton = mButtonControl.AddButton("close", transform.Find("window/Btn/button_challenge").gameObject, _OnChallenge);
		}

		public void Open(CMission.Reward missionReward, CItemDetailWindow itemDetailWindow)
		{
			mMissionReward = missionReward;
			mDetailWindow = itemDetailWindow;

			gameObject.SetActive(true);

			// The item button is registered only on the first Open, so reopening does not add a
			// second button.
			if (mItemButton == null)
			{
				mItemButton = mButtonControl.AddButton("itemDetail", transform.Find("window/Base/Mission_Reward/Base/Icon_List_Mission").gameObject, _OnDetail);
			}

			string _;
			// Only mRewards[0] is displayed, and an empty reward list throws here.
			transform.Find("window/Base/Mission_Reward/Base/Text_Reward_Name").gameObject.GetComponent<TMPro.TMP_Text>().text = missionReward.mRewards[0].Item1.GetNameAndDetail(out _, false);
			transform.Find("window/Base/Mission_Reward/Base/Text_Reward_Name/Num_Get").gameObject.GetComponent<TMPro.TMP_Text>().text = "× " + CString.ChangeCommaNumberL(missionReward.mRewards[0].Item2);
			// All newlines are stripped, so the mission text runs as one line.
			transform.Find("window/Base/Mission_Reward/Base/Text_Information").gameObject.GetComponent<TMPro.TMP_Text>().text = System.Text.RegularExpressions.Regex.Replace(missionReward.mMission.m_sMisTxt, "\n", "");
			transform.Find("window/Base/Mission_Reward/Base/Gauge_Achievement/Text_Progress").gameObject.GetComponent<TMPro.TMP_Text>().text = string.Format("{0}/{1}", missionReward.mProgress, missionReward.mWhole);
			// For example, 3 of 10 gives a fill of 0.3. A whole of zero divides as float and gives
			// a non-finite fill rather than throwing.
			float fillAmount = (float)missionReward.mProgress / (float)missionReward.mWhole;
			transform.Find("window/Base/Mission_Reward/Base/Gauge_Achievement/Gauge_Achievement_Base").gameObject.GetComponent<UnityEngine.UI.Image>().fillAmount = fillAmount;

			var rewardIcon = transform.Find("window/Base/Mission_Reward/Base/Icon_List_Mission/Icon_Item_160x160");
			var rewardItemBox = rewardIcon.gameObject.GetComponent<CRewardItemBox>();

			// The box component is reused on later opens and is added only the first time.
			if (rewardItemBox == null)
			{
				rewardItemBox = rewardIcon.gameObject.AddComponent<CRewardItemBox>();
			}

			var state = CRewardItemBox.State.Opened;

			// Only item and illusion-stone rewards initialise the box. Other types leave whatever
			// an earlier open set.
			switch (missionReward.mRewards[0].Item1.m_eRewardType)
			{
				case DItemRewardData.RewardType.Item:
					rewardItemBox.InitItem(state, missionReward.mRewards[0].Item1.m_sItemID, missionReward.mRewards[0].Item2, 0);
					break;

				case DItemRewardData.RewardType.IllusionStone:
					rewardItemBox.InitStone(state, missionReward.mRewards[0].Item1.m_sIllsStnID, missionReward.mRewards[0].Item2, 0);
					break;
			}

			mTransition = mMissionReward.mMission.m_sTransition;
			mChallengeButton.m_GameObj.SetActive(!string.IsNullOrEmpty(mTransition));

			mSequence = Sequence.Idle;
			mAnimation.PlayIn();
		}

		void _OnChallenge(Obdanor.Feature.CButton btn)
		{
			if( CTransition.Check(mTransition) == CTransition.Result.OK )
			{
				CSound.PlaySE(CSnddef.SE_OK);
				CTransition.Exec(mTransition);
				_OnClose(true);
			}
			else
			{
				CTransition.Notify(mTransition);
				_OnClose(false);
			}
		}

		void _OnDetail(Obdanor.Feature.CButton btn)
		{
			var reward = mMissionReward.mRewards[0];

			// Only item rewards open the detail window; other types do nothing.
			switch (reward.Item1.m_eRewardType)
			{
				case DItemRewardData.RewardType.Item:
					mDetailWindow.Open(DItemSetting.GetData(reward.Item1.m_sItemID));
					break;
			}
		}
    }
}
