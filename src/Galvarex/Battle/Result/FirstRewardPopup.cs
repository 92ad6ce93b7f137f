/*
 * Shows the first-clear reward popup as one battle result step and waits for a touch to close it.
 * BattleResult uses the nested Parameter: CreateParam builds it from the result JSON, GetPrefab
 * names the prefab, SetGameObject attaches this component, and IsEnd is polled until the popup
 * reaches Closed. Start fills up to three reward slots and picks a trigger set by reward count.
 * Update then moves from Open to Close on touch, and from Close to Closed once the animation and
 * any fade have finished.
 */
namespace Galvarex.Battle.Result {

using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using SelbeDex = global::SelbeDex;

using CIconUtility = Galvarex.Game.CIconUtility;

using System;

using Galvarex.Game;
using Galvarex.Home;
using SelbeDex.Json;

//! @brief リザルト：演出	※リザルトプレハブ
public class FirstRewardPopup : MonoBehaviour
{
	/// <summary>
	/// Carries the kept first-clear rewards from the result JSON to the popup. mUpdateTask stays
	/// null until SetGameObject runs, so IsEnd must not be polled before that call.
	/// </summary>
	public class Parameter : Galvarex.Battle.Result.BattleResult.ISequenceParameter
	{
		private FirstRewardPopup mUpdateTask;

		public List<Reward.Parameter.Possession> mFirstRewards;

		BattleResult.Sequence BattleResult.ISequenceParameter.CurrentSequence()
		{
			return BattleResult.Sequence.FirstRewardPopup;
		}

		string BattleResult.ISequenceParameter.GetPrefab()
		{
			return "Reward_Quest_Clear.prefab";
		}

		void BattleResult.ISequenceParameter.SetGameObject(BattleResult instance, GameObject go)
		{
			mUpdateTask = go.AddComponent<FirstRewardPopup>();
			mUpdateTask.Initialize(instance, this);
		}

		bool BattleResult.ISequenceParameter.IsEnd()
		{
			return mUpdateTask.IsEnd();
		}

		/// <summary>
		/// Fills currentPossession with the amount held after the rewards are added, for Item
		/// rewards only. Example: with 5 held and two entries of the same item with counts 3 and 2,
		/// the total is 5 + 3 + 2 = 10, and both entries get 10.
		/// </summary>
		public void	SetupCurrentPossession()
		{
			// 取得合計
			var	contained = new Dictionary<string, long>();
			foreach (var possession in mFirstRewards)
			{
				if (possession.reward.m_eRewardType != MD.DItemRewardData.RewardType.Item) continue;
				// Only the first entry of an item ID seeds its held count, so duplicates do not
				// add the base amount twice.
				if (contained.ContainsKey(possession.reward.m_sItemID)) continue;

				if (!CItemList.IsShowCategory(possession.reward.m_sItemID)) continue;

				contained[possession.reward.m_sItemID] = CGameWork.GetItemCount(possession.reward.m_sItemID);
			}

			// Every entry whose ID was seeded adds its count, duplicates included.
			foreach (var possession in mFirstRewards)
			{
				if (!contained.ContainsKey(possession.reward.m_sItemID))
					continue;

				contained[possession.reward.m_sItemID] += possession.count;
			}

			// 取得後の値をセット
			foreach (var possession in mFirstRewards)
			{
				// Entries that were never seeded keep the -1 that Init set.
				if (!contained.ContainsKey(possession.reward.m_sItemID))
					continue;

				possession.currentPossession = contained[possession.reward.m_sItemID];
			}
		}

		public void	Init(JsonNode json)
		{
			mFirstRewards = new List<Reward.Parameter.Possession>();

			// Without this key the list stays empty, and CreateParam returns null.
			if (json.KeyIsValid("first_clear_reward"))
			{
				JsonNode rewardNode = json["first_clear_reward"];
				for (int i=0;i<rewardNode.Count;i++)
				{
					JsonNode node = rewardNode[i];
					var possession = new Reward.Parameter.Possession();
					possession.reward = MD.DItemReward.GetData(node["id"].GetString());
					// Only Item, IllusionStone and Fragment rewards are kept; any other type is
					// dropped.
					if (possession.reward.m_eRewardType == MD.DItemRewardData.RewardType.Item ||
						possession.reward.m_eRewardType == MD.DItemRewardData.RewardType.IllusionStone ||
						possession.reward.m_eRewardType == MD.DItemRewardData.RewardType.Fragment)
					{
						possession.count = node["number"].GetLong();
						possession.extra = 0;
						possession.currentPossession = -1;
						mFirstRewards.Add(possession);
					}
				}
			}

			SetupCurrentPossession();
		}
	};

	private enum Sequence
	{
		Open,
		Close,
		Closed,
	}

	BattleResult		mBattleResult;
	Sequence			mSequence;
	Animator			mAnimator;
	Obdanor.Feature.CButtonCtr	mButtonControl;
	Parameter			mParam;
	/// <summary>
	/// Holds the In, Stay and Out trigger names, in that order, as chosen by _InitUI from the
	/// reward count.
	/// </summary>
	string[]			mTrigger;

	public bool	IsEnd()
	{
		return mSequence == Sequence.Closed;
	}

	public void	Initialize(BattleResult parent, Parameter param)
	{
		mBattleResult       = parent;
		mParam				= param;
	}

	public static Parameter CreateParam(JsonNode json)
	{
		Parameter b = new Parameter();
		b.Init(json);
		if (b.mFirstRewards.Count <= 0)
		{
			return null;
		}
		return b;
	}
	
	//	---------------------------------------------------------------------------
	void Start()
	{
		mAnimator = transform.Find("Reward_Title").gameObject.GetComponent<Animator>();

		mSequence = Sequence.Open;
		// _InitUI must run before the first SetTrigger, because it is what creates mTrigger.
		_InitUI();
		CSound.PlaySE(10007);
		mAnimator.SetTrigger(mTrigger[0]);
		StartCoroutine(_PlayOpenSE(mParam.mFirstRewards.Count));
	}

	//	---------------------------------------------------------------------------
	void Update()
	{
		switch (mSequence)
		{
			// タッチ待ち
			case Sequence.Open:
				if (mBattleResult.IsTouchNext())
				{
					// Clears a still-pending In, sets Stay, and advances the animator a tiny step
					// before setting Out, so the two triggers are not taken in the same
					// evaluation.
					mAnimator.ResetTrigger(mTrigger[0]);
					mAnimator.SetTrigger(mTrigger[1]);
					mAnimator.Update(0.0001f);
					mAnimator.SetTrigger(mTrigger[2]);
					mSequence = Sequence.Close;
					// When this is the last result step, the screen fades to black over 0.5
					// seconds; the Close state also waits for that fade to end.
					if (mBattleResult.IsEndOfSequence())
					{
						Galvarex.Game.CFade.FadeOut(Color.black, 0.5f);
					}
				}
			break;
			case Sequence.Close:
				// Closed, which IsEnd reports, needs both the out animation to stop and any fade
				// to end.
				if (!mAnimator.IsPlaying() && CFade.IsEnd())
				{
					mSequence = Sequence.Closed;
				}
				break;
		}
	}

	void _InitUI()
	{
		// The trigger set depends on the count: 2 uses the 02 names, 3 or more use the 03 names,
		// and 0 or 1 use the plain names. At most three slots are filled, so 5 rewards show only
		// the first 3.
		if (mParam.mFirstRewards.Count == 2)
		{
			mTrigger = new[] {"In02", "Stay02", "Out02"};
		}
		else if (mParam.mFirstRewards.Count >= 3)
		{
			mTrigger = new[] {"In03", "Stay03", "Out03"};
		}
		else
		{
			mTrigger = new[] {"In", "Stay", "Out"};
		}

		for (int i=0;i<mParam.mFirstRewards.Count;i++)
		{
			if (i >= 3)
				break;
				
			_SetIcon(transform.Find("Reward_Title/Group_Reward_Item_Icon").GetChild(i), mParam.mFirstRewards[i]);
			_SetName(transform.Find("Reward_Title/Group_Reward_Item_Name_Number").GetChild(i), mParam.mFirstRewards[i]);
		}
	}

	private void _SetIcon(Transform root, Reward.Parameter.Possession possession)
	{
		SelbeDex.UtDefine.EAssetBundleType type;
		string filename = possession.reward.GetIconFilename(out type);
		// A reward without an icon file leaves its slot as the prefab set it.
		if (string.IsNullOrEmpty(filename))
			return;

		// Opens the reward's icon asset bundle through BattleResult before either icon path is
		// built.
		mBattleResult.OpenRewardIconAssetBundle(possession.reward);

		if (possession.reward.m_eRewardType == MD.DItemRewardData.RewardType.Fragment)
		{
			Transform goIconItem = root.Find("Icon_Item");
			goIconItem.gameObject.SetActive(false);
			Transform goIconItemAdd = root.Find("Icon_Item_Add");
			goIconItemAdd.gameObject.SetActive(false);

			// 断片
			Transform goIconFragment = root.Find("Icon_Fragment_280x280");
			if (goIconFragment != null)
			{
				goIconFragment.gameObject.SetActive(true);
				var frag = MD.DFragment.GetData(possession.reward.m_sFragmentID);
				CIconUtility.ChangeFragmentIcon(goIconFragment, frag, false, false, false, null);
				
				// FragmentIconAlphaModifier starts this icon transparent and then copies the alpha
				// of the hidden Icon_Item image each frame, so the icon follows whatever alpha the
				// animation gives that image.
				goIconFragment.gameObject.AddComponent<FragmentIconAlphaModifier>();
			}
		}
		else
		{
			// アイコンを表示
			Transform goIconItem = root.Find("Icon_Item");
			goIconItem.gameObject.SetActive(true);
			Transform goIconItemAdd = root.Find("Icon_Item_Add");
			goIconItemAdd.gameObject.SetActive(true);

			{
				// 断片
				var goIconFragment = root.Find("Icon_Fragment_280x280");
				if (goIconFragment)
					goIconFragment.gameObject.SetActive(false);
			}

			var sprite = SelbeDex.CResource.LoadSpriteCreate(filename, type);
			goIconItem.gameObject.GetComponent<Image>().sprite = sprite;
			goIconItemAdd.gameObject.GetComponent<Image>().sprite = sprite;
		}
		
	}

	private void _SetName(Transform root, Reward.Parameter.Possession possession)
	{
		bool	showNum = true;
		// ParameterBonus rewards show only their name; all other types append " ×" and the count
		// as formatted by ChangeCommaNumberL.
		if (possession.reward.m_eRewardType == MD.DItemRewardData.RewardType.ParameterBonus)
		{
			showNum = false;
		}

		string detail;
		string strName = possession.reward.GetNameAndDetail(out detail);
		if (showNum)
			strName = strName + " ×" + SelbeDex.CString.ChangeCommaNumberL(possession.count);

		TMP_Text textName			= root.Find("Reward_Item_Name/Text_Item_Name_Number").gameObject.GetComponent<TMP_Text>();
		textName.text				= strName;
	}

	private IEnumerator _PlayOpenSE(int boxCount)
	{
		// Sound timing by box count, with the delays summed: 1 box plays at 1.1 s; 2 boxes at 1.1
		// and 2.53 s; 3 boxes at 1.1, 2.43 and 4.0 s. Counts other than 1 to 3 play nothing.
		switch(boxCount)
		{
			case 1:
				yield return new WaitForSeconds(1.1f);
				CSound.PlaySE(10008);
				break;
			case 2:
				yield return new WaitForSeconds(1.1f);
				CSound.PlaySE(10008);

				yield return new WaitForSeconds(1.4333333f);
				CSound.PlaySE(10008);
				break;
			case 3:
				yield return new WaitForSeconds(1.1f);
				CSound.PlaySE(10008);

				yield return new WaitForSeconds(1.3333334f);
				CSound.PlaySE(10008);

				yield return new WaitForSeconds(1.5666667f);
				CSound.PlaySE(10008);
				break;
		}
	}
}
}
