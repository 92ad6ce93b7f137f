/*
 * Shows the character-joined panel on the battle result screen: bust image, name and a title that
 * depends on official membership. Start loads the illustration and fills the texts, then plays
 * "In". On touch, Update forces the stay state and triggers "Out". For official members it also
 * starts a joining scene and fades the bust, then waits for the scene before waiting on the
 * animator; Idle ends the sequence. GetJoinedCharacterParams builds one Parameter per joined
 * character from the result JSON.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using TMPro;
using Galvarex.MD;
using SelbeDex;
using System.Linq;
using Galvarex.Adv;
using Galvarex.Game;
using DG.Tweening;
using SelbeDex.Json;

namespace Galvarex.Battle.Result
{
	public partial class CharacterJoin : MonoBehaviour
	{
		//-----------------------------------------enum--------------------------------------------
		enum Sequence
		{
			/// <summary>
			/// Official members go Animation, Adv, Wait, Idle; others skip Adv.
			/// </summary>
			Animation,
			Wait,
			Adv,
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
			// The illustration bundle is opened before the sprite below is loaded from it.
			mBattleResult.OpenCharacterImageAssetBundle_NgGift( mParam.mCharacter, CGameDefine.ECharaAssetBundle.Illust );
			// For mBustup "abc" the path is "abc/abc_bustup01.png".
			var image = mParam.mBustup + "/" + mParam.mBustup + "_bustup01.png";
			transform.Find("Characters/single/Image_Chara").gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate(image, SelbeDex.UtDefine.EAssetBundleType.UI_Charcter_Icon);
			transform.Find("Information/Information01/Text_ItemName").gameObject.GetComponent<TMP_Text>().text = mParam.mName;
			// Chooses between two fixed title strings by m_bOfficialMember.
			transform.Find("Information/Base_Title/Text (TMP)").GetComponent<TMP_Text>().text = mParam.mCharacter.m_bOfficialMember ? "正式加入" : "仮加入";
			mAnimator = transform.Find("Information").gameObject.GetComponent<Animator>();
			mSequence = Sequence.Animation;
			mAnimator.SetTrigger("In");
			CSound.PlaySE(10007, false);
		}
		
		private void Update()
		{
			switch(mSequence) {
			case Sequence.Animation: {
				if(mBattleResult.IsTouchNext()) {
					mAnimator.ResetTrigger("In");
					// Playing the stay state at time 0 and stepping a tiny amount cuts the intro
					// short before "Out" is set.
					mAnimator.Play("res_param_up_title_stay", 0, 0.0f);
					mAnimator.Update(0.0001f);
					mAnimator.SetTrigger("Out");
					if( mParam.mCharacter.m_bOfficialMember ) {
						mSequence = Sequence.Adv;
						// The scene is given a priority 10 above the result screen's current one.
						CAdv.SceneSettingCharaJoining(mBattleResult.mCurrentPriority + 10, mParam.mCharacter.m_strID, null);
						StartCoroutine(_FadeoutBustup());
					}
					else {
						mSequence = Sequence.Wait;
					}
				}
			}
			break;
			case Sequence.Adv: {
				// Control only returns to the animator wait after the joining scene ends.
				if(CAdv.IsPlaying()==false) {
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
		/// Fades the bust over 8 frames with alpha 7/8, 6/8 down to 0, leaving it fully transparent
		/// with white tint.
		/// </summary>
		private System.Collections.IEnumerator _FadeoutBustup()
		{
			Image chara = transform.Find("Characters/single/Image_Chara").gameObject.GetComponent<Image>();
			for(int i=0; i<8; i++) {
				float current = (float)(7 - i);
				current = current / 8.0f;
				chara.color = new Color(1f, 1f, 1f, current);
				yield return null;
			}
		}
	}
	public partial class CharacterJoin
	{
		/// <summary>
		/// Reads three lists: every entry in new_characters.new, and entries in
		/// new_characters.update and characters only when official_member goes from false to true.
		/// Entries are not deduplicated, and an empty array comes back when none of the keys exist.
		/// </summary>
		public static Parameter[] GetJoinedCharacterParams(JsonNode json)
		{
			var joins = new List<Parameter>();
			if(json.KeyIsValid("new_characters")) {
				var n = json["new_characters"];
				if(n.KeyIsValid("new")) {
					var newc = n["new"];
					for(int i=0; i<newc.Count; i++) {
						JsonNode before = newc[i]["before"];
						JsonNode after = newc[i]["after"];
						string id = after["character_id"].GetString();
						Parameter param = new Parameter();
						param.Init(before, after);
						joins.Add(param);
					}
				}
				if(n.KeyIsValid("update")) {
					var newc = n["update"];
					for(int i=0; i<newc.Count; i++) {
						JsonNode before = newc[i]["before"];
						JsonNode after = newc[i]["after"];
						
						if(before["official_member"].GetBool()==false && after["official_member"].GetBool()) {
							string id = after["character_id"].GetString();
							Parameter param = new Parameter();
							param.Init(before, after);
							joins.Add(param);
						}
					}
				}
			}
			if(json.KeyIsValid("characters")) {
				var n = json["characters"];
				for(int i=0; i<n.Count; i++) {
					JsonNode before = n[i]["before"];
					JsonNode after = n[i]["after"];
					if(before["official_member"].GetBool()==false && after["official_member"].GetBool()) {
						string id = after["character_id"].GetString();
						Parameter param = new Parameter();
						param.Init(before, after);
						joins.Add(param);
					}
				}
			}
			return joins.ToArray();
		}

		/// <summary>
		/// Sequence entry for BattleResult; Init must run before the component's Start reads the
		/// bust, name and character.
		/// </summary>
		public class Parameter : BattleResult.ISequenceParameter
		{
			public CharacterJoin mUpdateTask;
			public JsonNode mBeforeJson;
			public JsonNode mAfterJson;
			public CCharacters.CParameter mCharacter;
			public string mBustup;
			public string mName;

			BattleResult.Sequence BattleResult.ISequenceParameter.CurrentSequence()
			{
				return BattleResult.Sequence.CharacterJoin;
			}
			string BattleResult.ISequenceParameter.GetPrefab()
			{
				return "NewJoin.prefab";
			}
			void BattleResult.ISequenceParameter.SetGameObject(BattleResult instance, GameObject go)
			{
				mUpdateTask = go.AddComponent<CharacterJoin>();
				mUpdateTask.Initialize(instance, this);
			}
			bool BattleResult.ISequenceParameter.IsEnd()
			{
				return mUpdateTask.IsEnd();
			}

			/// <summary>
			/// Valid only after Init has built mCharacter.
			/// </summary>
			public string mCharacterID
			{
				get { return mCharacter.m_strID; }
			}
			/// <summary>
			/// Builds the character from the after JSON, then takes bust image and name from
			/// heroine settings when m_Heroine is nonzero, otherwise from character settings, both
			/// indexed by m_Rebuild.
			/// </summary>
			public void Init(JsonNode before, JsonNode after)
			{
				mBeforeJson = before;
				mAfterJson = after;
				mCharacter = new CCharacters.CParameter(mAfterJson);
				if(mCharacter.m_Heroine!=0) {
					var heroineSetting = DHeroineSetting.GetData(mCharacter.m_HeroineData.m_sHeroineSetID[mCharacter.m_Rebuild]);
					mBustup = heroineSetting.m_sCharaImg;
					mName = heroineSetting.m_sName;
				}
				else {
					var charaSetting = DCharacterSetting.GetData(mCharacter.m_Data.m_sCharaSetID[mCharacter.m_Rebuild]);
					mBustup = charaSetting.m_sCharaImg;
					mName = charaSetting.m_sName;
				}
			}

			/// <summary>
			/// Returns null when either side lacks "ss". Otherwise CheckAndAdd looks up each level
			/// group and indexes its levels by lv - 1; only the first resulting parameter is
			/// returned, or null when there are none.
			/// </summary>
			public CharacterSpecialSkillUp.Parameter GetSpecialSkillLevelUpParams()
			{
				if (mBeforeJson.KeyIsValid("ss") == false || mAfterJson.KeyIsValid("ss") == false)
				{
					return null;
				}

				var list = new List<CharacterSpecialSkillUp.Parameter>();
				var json1 = mBeforeJson["ss"];
				var json2 = mAfterJson["ss"];
				CharacterSpecialSkillUp.CheckAndAdd(json1, json2, list, mCharacter
						, s => DSkillSpecialLevelGroup.GetData(s)
						, (data, lv) => data.m_Lv[lv - 1]);
				if(list.Count > 0) {
					return list[0];
				}
				return null;
			}
		}

	}
}
