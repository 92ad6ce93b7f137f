/*
 * Panel variant of a mission list row. Init stores the parent, reward and index, marks the row as
 * a panel mission, and refreshes each part in turn. SetProgress chooses one of three gauge states,
 * SetIcon builds the reward icon, and the new badge is always hidden.
 */
using SelbeDex;
using Galvarex.Game;
using Galvarex.MD;
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex.Home
{
	public class CPanelMissionUI : CListMissionUI
	{
		public override void Init(CMission parent, CMission.Reward reward, int rewardIndex)
		{
			mParentInstance = parent;
			mReward = reward;
			mRewardIndex = rewardIndex;

			mIsPanelMission = true;

			SetProgress();
			SetInformation();
			SetNew();
			SetRemain();
			SetIcon();
			InitButton();
		}

		protected override void SetProgress()
		{
			var progress = transform.Find("Object/Base/Gauge_Mission_Panel");

			// There are three cases. A claimable reward shows the full gauge with the get icon. An
			// already obtained reward shows the full gauge with the complete mark. Any other
			// reward fills the base gauge by ratio; for example, 4 of 8 gives 0.5.
			if (mReward.CanObtain())
			{
				progress.Find("Gauge_Mission_Base").gameObject.SetActive(false);
				var gauge = progress.Find("Gauge_Mission_Max").gameObject;
				gauge.SetActive(true);
				gauge.GetComponent<Image>().fillAmount = 1.0f;
				progress.Find("Icon_Get_Possible").gameObject.SetActive(true);

				transform.Find("Object/Base/Icon_Complete").gameObject.SetActive(false);
			}
			else
			{
				progress.Find("Icon_Get_Possible").gameObject.SetActive(false);

				if (mReward.mObtained)
				{
					progress.Find("Gauge_Mission_Base").gameObject.SetActive(false);
					var gauge = progress.Find("Gauge_Mission_Max").gameObject;
					gauge.SetActive(true);
					gauge.GetComponent<Image>().fillAmount = 1.0f;

					transform.Find("Object/Base/Icon_Complete").gameObject.SetActive(true);
				}
				else
				{
					var gauge = progress.Find("Gauge_Mission_Base").gameObject;
					gauge.SetActive(true);
					gauge.GetComponent<Image>().fillAmount = (float)((double)mReward.mProgress / (double)mReward.mWhole);
					progress.Find("Gauge_Mission_Max").gameObject.SetActive(false);

					transform.Find("Object/Base/Icon_Complete").gameObject.SetActive(false);
				}
			}

			// The highlight colour depends only on progress equalling whole, not on whether the
			// reward was obtained.
			if (mReward.mProgress == mReward.mWhole)
			{
				progress.Find("Text_Possess").gameObject.GetComponent<TMPro.TMP_Text>().text = string.Format("<color=#FDE247>{0}/{1}</color>", mReward.mProgress, mReward.mWhole);
			}
			else
			{
				progress.Find("Text_Possess").gameObject.GetComponent<TMPro.TMP_Text>().text = string.Format("{0}/{1}", mReward.mProgress, mReward.mWhole);
			}
		}

		protected override void SetNew()
		{
			transform.Find("Object/Base/Icon_New").gameObject.SetActive(false);
		}

		protected override void SetIcon()
		{
			var rewardIcon = transform.Find("Object/Base/Reward/Icon1").GetChild(0).gameObject;
			var boxReward = rewardIcon.GetComponent<CRewardItemBox>();
			if (boxReward == null)
			{
				boxReward = rewardIcon.AddComponent<CRewardItemBox>();
			}

			// The reward's icon bundle is opened through the parent before InitReward uses it.
			// Obtained rewards show as Got with the get mark. Any other active box has its
			// animator advanced by 5 seconds in one step.
			CRewardItemBox.State state = mReward.mObtained ? CRewardItemBox.State.Got : CRewardItemBox.State.Opened;
			mParentInstance.OpenRewardIconAssetBundle(mReward.mRewards[0].Item1);
			boxReward.InitReward(state, mReward.mRewards[0].Item1, mReward.mRewards[0].Item2, 0);
			boxReward.SetLevel();

			if (state == CRewardItemBox.State.Got)
			{
				boxReward.SetGet(true);
			}
			else
			{
				if (boxReward.gameObject.activeSelf)
				{
					boxReward.mAnimator?.Update(5.0f);
				}
			}
		}
    }
}
