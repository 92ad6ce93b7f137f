/*
 * Shows the hero rank change after a battle as a before-and-after panel for level, AP, cost and
 * friend limit, then waits for a touch to play its out animation. Parameter.Init looks up the data
 * for both ranks and writes the new friend limit into the shared player data. BattleResult
 * attaches this component through SetGameObject and polls IsEnd. Start fills the labels and plays
 * In, and Update steps through Animation, Wait and Idle.
 */
namespace Galvarex.Battle.Result {
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SelbeDex = global::SelbeDex;

using CIconUtility = Galvarex.Game.CIconUtility;


using Galvarex.Game;
using Galvarex.Home;

//! @brief リザルト：演出	※リザルトプレハブ
public class HeroRankUp : MonoBehaviour
{
	public class Parameter : Galvarex.Battle.Result.BattleResult.ISequenceParameter
	{
		/// <summary>
		/// mUpdateTask is null until SetGameObject runs, so IsEnd needs that call to have happened
		/// first.
		/// </summary>
		public HeroRankUp				mUpdateTask;
		public long						mPreviousLevel;
		public long						mCurrentLevel;
		public MD.DHeroRankData			mPreviousData;
		public MD.DHeroRankData			mCurrentData;

		BattleResult.Sequence BattleResult.ISequenceParameter.CurrentSequence()
		{
			// This step reports itself to BattleResult as HeroLevelUp.
			return BattleResult.Sequence.HeroLevelUp;
		}

		string BattleResult.ISequenceParameter.GetPrefab()
		{
			return "HeroLvUp.prefab";
		}

		void BattleResult.ISequenceParameter.SetGameObject(BattleResult instance, GameObject go)
		{
			mUpdateTask = go.AddComponent<HeroRankUp>();
			mUpdateTask.Initialize(instance, this);
		}

		bool BattleResult.ISequenceParameter.IsEnd()
		{
			return mUpdateTask.IsEnd();
		}

		public void	Init(HeroResult.Parameter preParam)
		{
			mPreviousLevel	= preParam.mPreviousLevel;
			mCurrentLevel	= preParam.mCurrentLevel;

			// Rank data is keyed by the level written as a decimal string; for example, level 12
			// is looked up under "12".
			mPreviousData	= MD.DHeroRank.GetData(string.Format("{0}", mPreviousLevel));
			mCurrentData	= MD.DHeroRank.GetData(string.Format("{0}", mCurrentLevel));

			// Sets the player's friend limit as soon as the parameter is built, before the panel
			// shows; FriendRequestPopup displays this limit.
			Galvarex.Game.CGameWork.m_PlayerData.m_FriendMax = mCurrentData.m_iFrndRegNum;
		}
	};

	public void			Initialize(BattleResult parentInstance, Parameter param)
	{
		mParam = param;
		mBattleResult = parentInstance;
	}

	public bool		IsEnd()
	{
		return mSequence == Sequence.Idle;
	}
	
	//	---------------------------------------------------------------------------
	void Start()
	{
		var numlabel	= transform.Find("Information/Information01/Text_Basic").gameObject.GetComponent<TMP_Text>();
		numlabel.text	= string.Format("{0}", mParam.mPreviousLevel);

		numlabel		= transform.Find("Information/Information01/Text_After").gameObject.GetComponent<TMP_Text>();
		numlabel.text	= string.Format("{0}", mParam.mCurrentLevel);

		numlabel		= transform.Find("Information/Information02/Text_Num_AP_Before").gameObject.GetComponent<TMP_Text>();
		numlabel.text	= string.Format("{0}", mParam.mPreviousData.m_iAp);
		
		numlabel		= transform.Find("Information/Information02/Text_Num_AP_After").gameObject.GetComponent<TMP_Text>();
		numlabel.text	= string.Format("{0}", mParam.mCurrentData.m_iAp);

		// An unchanged value turns its after label white; a changed value keeps the prefab's
		// color.
		if (mParam.mPreviousData.m_iAp == mParam.mCurrentData.m_iAp)
		{
			numlabel.color = Color.white;
		}

		numlabel		= transform.Find("Information/Information02/Text_Num_COST_Before").gameObject.GetComponent<TMP_Text>();
		numlabel.text	= string.Format("{0}", mParam.mPreviousData.m_iCost);

		numlabel		= transform.Find("Information/Information02/Text_Num_COST_After").gameObject.GetComponent<TMP_Text>();
		numlabel.text	= string.Format("{0}", mParam.mCurrentData.m_iCost);

		if (mParam.mPreviousData.m_iCost == mParam.mCurrentData.m_iCost)
		{
			numlabel.color = Color.white;
		}

		numlabel		= transform.Find("Information/Information02/Text_Num_Friend_Before").gameObject.GetComponent<TMP_Text>();
		numlabel.text	= string.Format("{0}", mParam.mPreviousData.m_iFrndRegNum);

		numlabel		= transform.Find("Information/Information02/Text_Num_Friend_After").gameObject.GetComponent<TMP_Text>();
		numlabel.text	= string.Format("{0}", mParam.mCurrentData.m_iFrndRegNum);

		if (mParam.mPreviousData.m_iFrndRegNum == mParam.mCurrentData.m_iFrndRegNum)
		{
			numlabel.color = Color.white;
		}

		mAnimator = transform.Find("Information").gameObject.GetComponent<Animator>();

		mSequence = Sequence.Animation;
        mAnimator.SetTrigger("In");
		
		transform.Find("bg").gameObject.SetActive(false);
		transform.Find("Characters").gameObject.SetActive(false);

		CSound.PlaySE(10007);
		
		// Reports the new level, cast to int, only when the rank actually changed.
		if (mParam.mCurrentLevel != mParam.mPreviousLevel)
		{
			AppsFlyerMng.SendLevel((int)(mParam.mCurrentLevel));
		}
	}

	//	---------------------------------------------------------------------------
	void Update()
	{
		switch (mSequence)
		{
			case Sequence.Animation:
				if (mBattleResult.IsTouchNext())
				{
					// 蒸発させる

					mAnimator.ResetTrigger("In");
					// The In trigger was cleared just above so it cannot fire after this jump. The
					// stay state restarts at its beginning and is stepped slightly before Out is
					// set.
					mAnimator.Play("res_right_contents_closeness_up_stay_01", 0, 0.0f);
					mAnimator.Update(0.0001f);

					mAnimator.SetTrigger("Out");
					mSequence   = Sequence.Wait;
				}
			break;
			case Sequence.Wait:
				// Idle, which IsEnd reports, waits until the out animation stops.
				if (!mAnimator.IsPlaying())
				{
					mSequence = Sequence.Idle;
				}
				break;
		}

	}

	Sequence		mSequence;
	Parameter		mParam;
	BattleResult	mBattleResult;
	
	Animator		mAnimator;

	enum Sequence
	{
		Animation,
		Wait,
		
		Idle,
	};
}
}
