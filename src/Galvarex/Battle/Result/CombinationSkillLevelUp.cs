/*
 * Plays the combination skill level-up panel of the battle result screen. SetGameObject attaches
 * the component and hands it the Parameter; Start fills the previous and current skill panels,
 * picks the two- or three-character layout, loads each bustup and starts the in animations with a
 * sound effect. Update waits in Animation for a tap, forces both animators into their out
 * animations, waits for both to stop and then rests in Idle, which IsEnd reports to BattleResult.
 */
using Galvarex.Game;
using Galvarex.MD;
using SelbeDex;
using UnityEngine;
using UnityEngine.UI;
using SelbeDex.Json;

namespace Galvarex.Battle.Result
{
	public class CombinationSkillLevelUp : MonoBehaviour
	{
		private enum Sequence
		{
			Animation,
			Wait,
			Idle,
		}
		private Sequence mSequence;
		private BattleResult mBattleResult;
		private Parameter mParam;
		private Animator mAnimatorInfo;
		private Animator mAnimatorChara;

		public void Initialize(BattleResult parentInstance, Parameter param)
		{
			this.mBattleResult = parentInstance;
			this.mParam = param;
		}

		public bool IsEnd()
		{
			// Idle is reached only after a tap and after both out animations have stopped; nothing
			// else ends the panel.
			return (this.mSequence == Sequence.Idle);
		}

		void Start()
		{
			this._SetupInformation(mParam.mPreviousSkill, mParam.mPreviousSkillLevel, transform.Find("Information/Information01/Skill_01"));
			this._SetupInformation(mParam.mCurrentSkill, mParam.mCurrentSkillLevel, transform.Find("Information/Information01/Skill_02"));

			// 使用するUI側を開く
			Transform uiParent;
			// Exactly two or three bustup IDs are accepted and the unused layout is hidden; any
			// other count throws before any animation starts.
			if (this.mParam.mCharacterBustupIDs.Length == 2)
			{
				transform.Find("Characters/Combo_03").gameObject.SetActive(false);
				uiParent = transform.Find("Characters/Combo_02");
			}
			else if (this.mParam.mCharacterBustupIDs.Length == 3)
			{
				transform.Find("Characters/Combo_02").gameObject.SetActive(false);
				uiParent = transform.Find("Characters/Combo_03");
			}
			else
			{
				throw new System.ArgumentException("UIは二人か三人");
			}
			uiParent.gameObject.SetActive(true);

			// 立ち絵のロード
			for (int i = 0; i < this.mParam.mCharacterBustupIDs.Length; i++)
			{
				// Slot names are numbered from 1 with two digits, so index 0 maps to chara_01, and
				// each sprite path repeats the ID, as in X/X_bustup01.png.
				Image img = uiParent.Find($"chara_{i+1:00}/Img_Mask/Image_Chara").gameObject.GetComponent<Image>();
				var sprite = CResource.LoadSpriteCreate(this.mParam.mCharacterBustupIDs[i] + "/" + this.mParam.mCharacterBustupIDs[i] + "_bustup01.png", SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon);
				img.sprite = sprite;
			}

			// 演出の開始
			this.mSequence = Sequence.Animation;
			mAnimatorInfo = transform.Find("Information").gameObject.GetComponent<Animator>();
			mAnimatorInfo.SetTrigger("In");
			mAnimatorChara = transform.Find("Characters").gameObject.GetComponent<Animator>();
			// Combo is true for the two-character layout and false for three.
			mAnimatorChara.SetBool("Combo", mParam.mCharacterBustupIDs.Length == 2);
			mAnimatorChara.SetTrigger("in");
			CSound.PlaySE(10007);
		}

		void Update()
		{
			switch (this.mSequence)
			{
			case Sequence.Animation:
				// 操作がされたら強制的にoutアニメーション
				if (this.mBattleResult.IsTouchNext())
				{
					// Jumping to the stay state at time 0 and stepping the animator by a tiny
					// amount applies that state at once, so the Out trigger starts from the stay
					// state even if the in animation was still running.
					this.mAnimatorInfo.ResetTrigger("In");
					this.mAnimatorInfo.Play("res_param_up_title_stay", 0, 0);
					this.mAnimatorInfo.Update(0.0001f);
					mAnimatorInfo.SetTrigger("Out");

					mAnimatorChara.ResetTrigger("in");
					// The stay state name carries the character count with two digits, for example
					// res_left_contents_chara_combo_02_stay.
					mAnimatorChara.Play($"res_left_contents_chara_combo_{this.mParam.mCharacterBustupIDs.Length:00}_stay", 0, 0);
					mAnimatorChara.Update(0.0001f);
					mAnimatorChara.SetTrigger("out");

					this.mSequence = Sequence.Wait;
				}
				break;
			case Sequence.Wait:
				// Both animators must report that they are no longer playing, checked each frame,
				// before the panel goes idle.
				if (mAnimatorInfo.IsPlaying() == false && mAnimatorChara.IsPlaying() == false)
				{
					this.mSequence = Sequence.Idle;
				}
				break;
			}
		}

		/// <summary>
		/// Fills one skill panel with name, description, charge time, cool time, icon and level;
		/// Start calls it once for the previous skill and once for the current one.
		/// </summary>
		private void _SetupInformation(DSkillSettingData skill, int lv, Transform root)
		{
			root.Find("SkillName/Text_SkillName").gameObject.GetComponent<TMPro.TMP_Text>().text = skill.m_sName;
			root.Find("Text_Information").gameObject.GetComponent<TMPro.TMP_Text>().text = skill.m_sInfo;

			root.Find("Text_ChargeTime/Text_ChargeTime_Num").gameObject.GetComponent<TMPro.TMP_Text>().text = $"{skill.m_iChargeTime}";
			root.Find("Text_CoolTime/Text_CoolTime_Num").gameObject.GetComponent<TMPro.TMP_Text>().text = $"{skill.m_iCoolTime}";
			CIconUtility.ChangeSkillIcon(root.Find("SkillIcon/Icon_Su_144x144"), skill);
			root.Find("Text_skill_Lv_Num").gameObject.GetComponent<TMPro.TMP_Text>().text = $"{lv}";
		}

		public class Parameter : BattleResult.ISequenceParameter
		{
			// 実行オブジェクト
			public CombinationSkillLevelUp mUpdateTask;

			// 描画用の画像の取得
			public string[] mCharacterBustupIDs;
			public DSkillSettingData mPreviousSkill;
			public DSkillSettingData mCurrentSkill;
			public int mPreviousSkillLevel;
			public int mCurrentSkillLevel;

			private static bool mFlip;

			BattleResult.Sequence BattleResult.ISequenceParameter.CurrentSequence() { return BattleResult.Sequence.CombinationSkillLevelUp; }
			string BattleResult.ISequenceParameter.GetPrefab() { return "CombinationSkillUp.prefab"; }

			void BattleResult.ISequenceParameter.SetGameObject(BattleResult instance, GameObject go)
			{
				this.mUpdateTask = go.AddComponent<CombinationSkillLevelUp>();
				this.mUpdateTask.Initialize(instance, this);
			}

			bool BattleResult.ISequenceParameter.IsEnd()
			{
				return this.mUpdateTask.IsEnd();
			}

			public void Init(JsonNode json)
			{
				// Init clears mIsExist, so IsExist reports false unless mIsExist is set to true
				// after Init.
				this.mIsExist = false;
			}

			public bool mIsExist;

			public bool IsExist()
			{
				return this.mIsExist;
			}
		}
	}
}
