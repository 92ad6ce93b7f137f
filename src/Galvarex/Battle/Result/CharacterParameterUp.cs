/*
 * Shows stat increases on the battle result screen: for HP, attack, special attack, defence and
 * special defence it lists the old total, the new total and the difference. Start fills the five
 * rows and plays "In". A touch fast-forwards, forces the stay state and triggers "Out", and the
 * sequence goes Idle once the animator stops. The static IsExist and both Parameter.Init overloads
 * use Status.Compare to decide whether any stat rose.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using TMPro;
using Galvarex.MD;
using SelbeDex;
using Galvarex.Adv;
using Galvarex.Game;
using DG.Tweening;
using SelbeDex.Json;

namespace Galvarex.Battle.Result
{
	public partial class CharacterParameterUp : MonoBehaviour
	{
		//-----------------------------------------enum--------------------------------------------
		enum Sequence
		{
			Animation,
			Wait,
			Wait2,
			WaitStay,
			Idle
		}

		//---------------------------------------フィールド変数-----------------------------------------
		Sequence mSequence;
		BattleResult mBattleResult;
		Parameter mParam;

		Animator mAnimator;
		//-------------------------------------public関数-----------------------------------------

		public void Initialize(BattleResult parentInstance, Parameter param)
		{
			mBattleResult = parentInstance;
			mParam = param;
		}

		public bool IsEnd()
		{
			return mSequence == Sequence.Idle;
		}
		//--------------------------------- MonoBehaviour関数 ---------------------------------

		//--- private ---

		void Start()
		{
			transform.Find("Characters/single/Image_Chara").gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate(mParam.mBustup, SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon);
			var status = transform.Find("Information/Information01/Status");

			// Rows are matched by child name: Hp, Atk, Mgc, Df and Mgdf.
			_SetParam(mParam.mPrevious.hp, mParam.mCurrent.hp, status.Find("Hp"));
			_SetParam(mParam.mPrevious.physicalAttack, mParam.mCurrent.physicalAttack, status.Find("Atk"));
			_SetParam(mParam.mPrevious.specialAttack, mParam.mCurrent.specialAttack, status.Find("Mgc"));
			_SetParam(mParam.mPrevious.physicalDefence, mParam.mCurrent.physicalDefence, status.Find("Df"));
			_SetParam(mParam.mPrevious.specialDefence, mParam.mCurrent.specialDefence, status.Find("Mgdf"));
			mAnimator = transform.Find("Information").gameObject.GetComponent<Animator>();
			mSequence = Sequence.Animation;
			mAnimator.SetTrigger("In");
			CSound.PlaySE(10007, false);
		}

		/// <summary>
		/// Writes the old value, the new value and the difference followed by ")", each formatted
		/// by CString.ChangeCommaNumberL. For an unchanged stat both the total and the difference
		/// turn white; changed stats keep the prefab's color.
		/// </summary>
		private void _SetParam(long prev, long current, Transform root)
		{
			TMP_Text text = root.Find("Text_Base_Num").gameObject.GetComponent<TMP_Text>();
			text.text = CString.ChangeCommaNumberL(prev);
			text = root.Find("Total_Num/Text_Total_Num").gameObject.GetComponent<TMP_Text>();
			text.text = CString.ChangeCommaNumberL(current);
			if(prev == current) {
				text.color = Color.white;
			}
			text = root.Find("Total_Num/Text_Plus_Num").gameObject.GetComponent<TMP_Text>();
			text.text = CString.ChangeCommaNumberL(current - prev) + ")";
			if(prev == current) {
				text.color = Color.white;
			}
		}

		private void Update()
		{
			switch(mSequence) {
			case Sequence.Animation: {
				if(mBattleResult.IsTouchNext()) { 
					// Advances the animator 1.3 seconds before forcing the stay state, then
					// triggers "Out".
					mAnimator.Update(1.3f);
					mAnimator.Play("res_param_up_title_stay", 0, 0.0f);
					mAnimator.Update(0.0001f);
					mAnimator.SetTrigger("Out");
					mSequence = Sequence.Wait;
				}
			}
			break;
			case Sequence.Wait: {
				if(mAnimator.IsPlaying()==false) {
					mSequence = Sequence.Idle;
				}
			}
			break;

			}

		}

		/// <summary>
		/// Returns true at the first characters entry that has both before and after and shows any
		/// stat rise. A missing key, a non-list value or no rise gives false.
		/// </summary>
		public static bool IsExist(JsonNode json)
		{
			if(json.KeyIsValid("characters")) {
				JsonNode n = json["characters"];
				if(n.IsList()) {
					for(int i = 0; i<n.Count; i++) {
						var j = n[i];
						if(j.KeyIsValid("before") && j.KeyIsValid("after")) {
							Parameter.Status prev = default;
							Parameter.Status current = default;
							current.Set(j["after"]);
							prev.Set(j["before"]);
							if (prev.Compare(ref current)) {
								return true;
							}
						}
					}
				}
			}
			return false;
		}
	}

	public partial class CharacterParameterUp
	{
		public class Parameter : BattleResult.ISequenceParameter
		{
			public CharacterParameterUp mUpdateTask;

			public string mCharacterID;
			public string mBustup;
			public Status mPrevious;
			public Status mCurrent;

			/// <summary>
			/// Cached result of Compare at Init; IsExist returns it without rereading JSON.
			/// </summary>
			private bool mReady;

			BattleResult.Sequence BattleResult.ISequenceParameter.CurrentSequence()
			{
				return BattleResult.Sequence.CharacterStrenghthen;
			}
			string BattleResult.ISequenceParameter.GetPrefab()
			{
				return "StatusUp.prefab";
			}
			void BattleResult.ISequenceParameter.SetGameObject(BattleResult instance, GameObject go)
			{
				mUpdateTask = go.AddComponent<CharacterParameterUp>();
				mUpdateTask.Initialize(instance, this);
			}
			bool BattleResult.ISequenceParameter.IsEnd()
			{
				return mUpdateTask.IsEnd();
			}

			/// <summary>
			/// Builds from an intimacy result: bust thumbnail variant 1, with before and after
			/// stats taken from its JSON.
			/// </summary>
			public void Init(Characters.Parameter.CharacterIntimacy characterIntimacy)
			{
				mCharacterID = characterIntimacy.mCharacterID;
				mBustup = characterIntimacy.GetIllustFilename(CGameDefine.EIllust.Bust_Thumbnail, 1);
				mPrevious.Set(characterIntimacy.mBeforeJson);
				mCurrent.Set(characterIntimacy.mAfterJson);
				mReady = mPrevious.Compare(ref mCurrent);
			}

			/// <summary>
			/// Builds from one characters entry holding before and after.
			/// </summary>
			public void Init(JsonNode json)
			{
				var after = new CCharacters.CParameter(json["after"]);
				mCharacterID = after.m_strID;
				mBustup = CGameWork.GetCharaIllustFileName(CGameDefine.EIllust.Bust_Thumbnail, after, 1);
				mPrevious.Set(json["before"]);
				mCurrent.Set(json["after"]);
				mReady = mPrevious.Compare(ref mCurrent);
			}

			public bool IsExist()
			{
				return mReady;
			}
			
			/// <summary>
			/// Each stat is the sum of its current and enhanced JSON values, for example
			/// current_hp_max 1000 plus enhanced_hp 200 gives hp 1200.
			/// </summary>
			public struct Status
			{
				public long hp;
				public long physicalAttack;
				public long specialAttack;
				public long physicalDefence;
				public long specialDefence;
				
				public void Set(JsonNode json)
				{
					hp = json["current_hp_max"].GetLong() + json["enhanced_hp"].GetLong();
					physicalAttack = json["current_phy_atk"].GetLong() + json["enhanced_phy_atk"].GetLong();
					specialAttack = json["current_spe_atk"].GetLong() + json["enhanced_spe_atk"].GetLong();
					physicalDefence = json["current_phy_def"].GetLong() + json["enhanced_phy_def"].GetLong();
					specialDefence = json["current_spe_def"].GetLong() + json["enhanced_spe_def"].GetLong();
				}
				/// <summary>
				/// True when any stat in newer is strictly greater, even if others fell. Equal
				/// stats give false; hp 1200 to 1200 with attack 300 to 310 gives true.
				/// </summary>
				public bool Compare(ref Status newer)
				{
					if(hp < newer.hp) return true;
					if(physicalAttack < newer.physicalAttack) return true;
					if(physicalDefence < newer.physicalDefence) return true;
					if(specialAttack < newer.specialAttack) return true;
					if(specialDefence < newer.specialDefence) return true;
					return false;
				}
			}
		}

	}
}
