/*
 * Shows the hero fragment skills whose level changed in a battle, as a result step that waits for
 * a touch before playing its out animation. Parameter.Init reads the before and after fragment
 * data from the result JSON and keeps each changed skill with its new level. BattleResult then
 * attaches this component through SetGameObject and polls IsEnd. Start fills up to nine skill
 * slots and plays In, and Update steps through Animation, Wait and Idle.
 */
namespace Galvarex.Battle.Result {
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using SelbeDex = global::SelbeDex;

using CIconUtility = Galvarex.Game.CIconUtility;

using System;

using Galvarex.Game;
using Galvarex.Home;
using SelbeDex.Json;

//! @brief リザルト：演出	※リザルトプレハブ
public class HeroFragmentLevelUp : MonoBehaviour
{
	public class Parameter : Galvarex.Battle.Result.BattleResult.ISequenceParameter
	{
		private HeroFragmentLevelUp		mUpdateTask;
		public long						mCurrentLevel;
		public List<SkillAndLevel>		mSkillDatas;

		public struct SkillAndLevel
		{
			public MD.ISkillUISupport	skill;
			public int					level;
		};

		BattleResult.Sequence BattleResult.ISequenceParameter.CurrentSequence()
		{
			return BattleResult.Sequence.HeroFragmentLevelUp;
		}

		string BattleResult.ISequenceParameter.GetPrefab()
		{
			return "HeroSkillUp.prefab";
		}

		void BattleResult.ISequenceParameter.SetGameObject(BattleResult instance, GameObject go)
		{
			mUpdateTask = go.AddComponent<HeroFragmentLevelUp>();
			mUpdateTask.Initialize(instance, this);
		}

		bool BattleResult.ISequenceParameter.IsEnd()
		{
			return mUpdateTask.IsEnd();
		}

		/// <summary>
		/// Compares the first fragment entry's before and after lists by index, so the before list
		/// needs at least as many entries as the after list. A null JSON or a missing key leaves
		/// mSkillDatas empty.
		/// </summary>
		public void	Init(HeroResult.Parameter preParam, JsonNode json)
		{
			mCurrentLevel	= preParam.mCurrentFragmentLevel;
			mSkillDatas		= new List<SkillAndLevel>();
			
			if (json != null && json.KeyIsValid("hero_fragments"))
			{
				JsonNode frags = json["hero_fragments"];
				if (frags.IsList() && frags.Count >= 1)
				{
					// 最大でひとつしか操作しないので0番目だけ見る
					// フラグメント操作してBattleで死ぬなんてこともあるけどこの実装なら0が含まれてないので問題ない
					JsonNode after	= frags[0]["after" ]["hfs"];
					JsonNode before = frags[0]["before"]["hfs"];

					for(int i=0;i<after.Count;i++)
					{
						JsonNode afterItem	= after[i];
						JsonNode beforeItem = before[i];

						int levelAfter	= afterItem ["lv"].GetInt();
						int levelBefore = beforeItem["lv"].GetInt();

						if (levelBefore != levelAfter)
						{
							var data = MD.DSkillHeroLevelGroup.GetData(afterItem["skill_group_id"].GetString());
							if (data != null)
							{
								// Levels start at 1, so an after level of 3 reads m_Lv[2].
								var skillParam   = MD.DLeveledRandomSkill.GetUIElement(data.m_Lv[levelAfter-1]);
								var skillAndLevel = new SkillAndLevel() { skill = skillParam, level = levelAfter };
								// Skills that have no UI element are skipped.
								if (skillParam != null)
									mSkillDatas.Add(skillAndLevel);
							}
						}
					}
				}
			}
		}
	};

	public void			Initialize(BattleResult parentInstance, Parameter param)
	{
		mBattleResult = parentInstance;
		mParam        = param;
	}

	public bool		IsEnd()
	{
		return mSequence == Sequence.Idle;
	}
	
	//	---------------------------------------------------------------------------
	void Start()
	{
		transform.Find("bg").gameObject.SetActive(false);
		transform.Find("Characters").gameObject.SetActive(false);

		// Covers slots Skill_01 to Skill_09. The loop stops at the first missing slot, and slots
		// past the skill count are hidden, so 2 skills fill Skill_01 and Skill_02 and hide the
		// rest.
		for(int i=1;i<10;i++)
		{
			Transform goRoot			= this.transform.Find(string.Format("Information/Information01/Skill_{0:00}", i));
			if (!goRoot)
				break;

			if (i > mParam.mSkillDatas.Count)
			{
				goRoot.gameObject.SetActive(false);
			}
			else
			{
				string skillName = mParam.mSkillDatas[i-1].skill.Name;

				TMP_Text textName			= goRoot.Find("SkillName/Text_SkillName").gameObject.GetComponent<TMP_Text>();
				textName.text				= skillName;


				textName			= goRoot.Find("SkillName/Text_Num_SkillLevel").gameObject.GetComponent<TMP_Text>();
				textName.text				= string.Format("Lv.{0}", mParam.mSkillDatas[i-1].level);

				var goIconRoot = goRoot.Find("SkillIcon/Icon_Su_144x144");
				CIconUtility.ChangeSkillIcon(goIconRoot, mParam.mSkillDatas[i-1].skill, true, 144 );
			}
		}

		mAnimator               	= this.transform.Find("Information").gameObject.GetComponent<Animator>();

		mSequence = Sequence.Animation;
		mAnimator.SetTrigger("In");
		CSound.PlaySE(10007);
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
					mAnimator.Update(10);
					mAnimator.Play("res_param_up_title_stay", 0, 0.0f);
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
