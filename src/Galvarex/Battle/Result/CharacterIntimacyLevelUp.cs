/*
 * Shows the character level-up panel on the battle result screen: the old and new level, then the
 * unlocked reward sets, one page per touch. Start fills the texts and the first reward set, gives
 * the Information panel its own sorting canvas, plays "In", blocks the next-touch and starts a
 * character enhance scene through CAdv. IsEnd turns the touch back on once that scene ends. Update
 * then swaps reward sets into Information02/03 on each touch and ends with an Out animation,
 * reaching Idle when the animator and scene stop. The static helpers diff before/after JSON to
 * find a flavor or passive skill released at a given level.
 */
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
	public partial class CharacterIntimacyLevelUp : MonoBehaviour
	{
		//-----------------------------------------enum--------------------------------------------
		enum Sequence
		{
			/// <summary>
			/// Update moves Animation, then Wait, then Idle, and IsEnd reports completion only at
			/// Idle.
			/// </summary>
			Animation,
			Wait,
			Wait2,
			WaitStay,
			Idle
		}

		//---------------------------------------フィールド変数-----------------------------------------
		Sequence mSequence;
		/// <summary>
		/// Owner screen that supplies the next-touch state and reward icon asset bundles.
		/// </summary>
		BattleResult mBattleResult;
		Parameter mParam;

		Animator mAnimator;
		//-------------------------------------public関数-----------------------------------------

		public void Initialize(BattleResult parentInstance, Parameter param)
		{
			mBattleResult = parentInstance;
			mParam = param;
		}

		/// <summary>
		/// Index of the next reward set not yet shown; Start leaves it at 1 after filling set 0,
		/// and each later page adds one.
		/// </summary>
		int mCurrentShowReward;
		/// <summary>
		/// Polled through Parameter.IsEnd. Until CAdv reports the enhance scene over it returns
		/// false and leaves touch disabled; the first poll after that latches mAdvEnd and turns
		/// touch back on exactly once.
		/// </summary>
		public bool IsEnd()
		{
			if(mAdvEnd==false) {
				if(CAdv.IsEnhanceAdvEnd()==false) {
					return false;
				}
				mAdvEnd = true;
				mBattleResult.SwitchTouchToNext(true);
			}
			return mSequence == Sequence.Idle;
		}
		/// <summary>
		/// Reset to false in Start so the touch switch in IsEnd runs after the scene started there.
		/// </summary>
		bool mAdvEnd;
		//--------------------------------- MonoBehaviour関数 ---------------------------------

		//--- private ---

		void Start()
		{
			transform.Find("Characters/single/Image_Chara").gameObject.SetActive(false);
			// Text_Basic shows the level before the battle, Text_After the level after it.
			transform.Find("Information/Information01/Text_Basic").gameObject.GetComponent<TMP_Text>().text = string.Format("{0}", mParam.mCharacterIntimacy.mPreviousLevel);
			transform.Find("Information/Information01/Text_After").gameObject.GetComponent<TMP_Text>().text = string.Format("{0}", mParam.mCharacterIntimacy.mCurrentLevel);
			mCurrentShowReward = 0;
			// Set 0 goes into Information02; if there is no set at all, _SetupRewards hides that
			// panel instead.
			_SetupRewards(transform.Find("Information/Information02"), mCurrentShowReward);
			mCurrentShowReward++;
			

			mAnimator = transform.Find("Information").gameObject.GetComponent<Animator>();
			// The added Canvas with override sorting lets the Information panel draw at the DL_UI
			// priority rather than its parent's order.
			var c = transform.Find("Information").gameObject.AddComponent<Canvas>();
			c.overrideSorting = true;
			CCanvasOrder.SetPriority(c, CCanvasOrder.EPriority.DL_UI);

			mSequence = Sequence.Animation;
			mAnimator.SetTrigger("In");
			CSound.PlaySE(10007, false);
			mAdvEnd = false;
			// Next-touch stays off until IsEnd sees the enhance scene end, so Update cannot
			// advance a page before then.
			mBattleResult.SwitchTouchToNext(false);
			CAdv.SceneSettingCharaEnhance(0 , mParam.mCharacterIntimacy.mCharacter, CGameVoice.Category.intimacy, null, mParam.mCharacterIntimacy.mCurrentLevel);
		}

		private void Update()
		{
			switch(mSequence) {
			case Sequence.Animation: {
				// Each touch after the enhance scene ends advances exactly one page.
				if(CAdv.IsEnhanceAdvEnd() && mBattleResult.IsTouchNext()) {
					// A value of 1 means only the first page is up, so the first stay state is
					// forced; later pages use the Change02 stay state. Playing at time 0 and
					// stepping the animator by a tiny amount applies the state at once, cutting
					// any running intro or transition.
					if(mCurrentShowReward == 1) {
						mAnimator.ResetTrigger("In");
						mAnimator.Play("res_right_contents_closeness_up_stay_01", 0, 0.0f);
						mAnimator.Update(0.0001f);
					}
					else {
						mAnimator.ResetTrigger("Change02");
						mAnimator.Play("res_right_contents_closeness_stay_02", 0, 0.0f);
						mAnimator.Update(0.0001f);
					}
					// With 3 sets: the first touch puts sets 0 and 1 into Information02/03 and
					// moves the counter to 2; the second shows sets 1 and 2 and moves it to 3; the
					// third finds 3 not below 3 and plays Out02.
					if(mParam.mCharacterIntimacy.mIntimacyReward.Count>mCurrentShowReward) {
						// These calls run before the increment, so the Count check inside
						// _SetupRewards passes for both panels.
						_SetupRewards(transform.Find("Information/Information02"), mCurrentShowReward-1);
						_SetupRewards(transform.Find("Information/Information03"), mCurrentShowReward);
						mCurrentShowReward++;
						mAnimator.SetTrigger("Change02");
					}
					else {
						// "Out" closes the single-page layout; "Out02" closes the layout reached
						// through Change02.
						if(mCurrentShowReward == 1) {
							mAnimator.SetTrigger("Out");
						}
						else {
							mAnimator.SetTrigger("Out02");
						}
						mSequence = Sequence.Wait;
					}
					// Any scene still running is told to end here, so the Wait state can reach
					// Idle.
					if(CAdv.IsPlaying()) {
						CAdv.SetEnd(10);
					}
				}
			}
			break;
			case Sequence.Wait: {
				// Idle needs both the out animation and the scene to have stopped.
				if(mAnimator.IsPlaying()==false && CAdv.IsPlaying()==false) {
					mSequence = Sequence.Idle;
				}
			}
			break;

			}

		}
		

		/// <summary>
		/// Fills one panel with reward set reward_index. The gate compares Count with
		/// mCurrentShowReward, not with reward_index, and hides the whole panel when it fails.
		/// Child 0 of Layout_01 is a template: every other child is destroyed, then one template
		/// clone is made per reward.
		/// </summary>
		private void _SetupRewards(Transform root, int reward_index)
		{
			if(mParam.mCharacterIntimacy.mIntimacyReward.Count > mCurrentShowReward) {
				root.Find("Layout_01/Name").gameObject.SetActive(false);
				var rewardList = root.Find("Layout_01");
				for(int i=rewardList.childCount-1; i >= 1; i--) {
					Destroy(rewardList.GetChild(i).gameObject);
				}
				// Item1 is the reward data and Item2 its quantity; each entry is routed by reward
				// type, and quest rewards get a hidden entry.
				foreach(var pair in mParam.mCharacterIntimacy.mIntimacyReward[reward_index]) {
					var t = Instantiate(rewardList.GetChild(0).gameObject, rewardList);
					t.SetActive(true);
					mBattleResult.OpenRewardIconAssetBundle(pair.Item1);
					switch(pair.Item1.m_eRewardType) {
					case DItemRewardData.RewardType.Item:
					case DItemRewardData.RewardType.IllusionStone: {
						_SetupRewardItem(t.transform, pair);
					}
					break;
					case DItemRewardData.RewardType.ParameterBonus: {
						_SetupRewardParam(t.transform, pair);
					}
					break;
					case DItemRewardData.RewardType.QuestGroup:
					case DItemRewardData.RewardType.Quest: {
						_SetupRewardUnkown(t.transform, pair);
					}
					break;
					// Other reward types are told apart by runtime class; anything that is neither
					// a flavor nor a passive skill is hidden.
					default: {
						if(pair.Item1 is CCharacterFlavor) {
							_SetupRewardFlavor(t.transform, (CCharacterFlavor)pair.Item1);
						}
						else if(pair.Item1 is CCharacterPassiveSkill){
							_SetupRewardPassiveSkill(t.transform, (CCharacterPassiveSkill)pair.Item1);
						}
						else {
							_SetupRewardUnkown(t.transform, pair);
						}
					}
					break;
					}
				}
			}
			else {
				root.gameObject.SetActive(false);
			}
		}
		/// <summary>
		/// Shows the reward icon and its name with the quantity, for example "name ×3" when Item2
		/// is 3, plus the acquisition label.
		/// </summary>
		private void _SetupRewardItem(Transform root, (DItemRewardData, long) reward)
		{
			UtDefine.EAssetBundleType icon_ast;
			string icon_file = reward.Item1.GetIconFilename(out icon_ast);
			string attackAttribute;
			string detail = reward.Item1.GetNameAndDetail(out attackAttribute);
			detail = $"{detail} ×{reward.Item2}";
			root.Find("Text_ItemName").gameObject.GetComponent<TMP_Text>().text = detail;
			Sprite icon = CResource.LoadSpriteCreate(icon_file, icon_ast);
			Image img = root.Find("Icon_Item").gameObject.GetComponent<Image>();
			img.enabled = true;
			img.sprite = icon;
			root.Find("Text_Acquisition").gameObject.SetActive(true);

		}
		private void _SetupRewardParam(Transform root, (DItemRewardData, long) reward)
		{
			// The text is the bonus info followed by "+" and the comma-formatted quantity, shown
			// without the acquisition label.
			var addParam =  DItemCharaAddParam.GetData(reward.Item1.m_sParmBonus);
			var charaKind = DCharacterKind.GetData(DCharacter.GetData(addParam.m_sSelectCharacterID).m_sKindID);
			string detail = string.Format("{0} +{1}", addParam.m_sInfo, CString.ChangeCommaNumber(addParam.m_iQty));
			_SetupRewardString(root, detail, false);
		}

		/// <summary>
		/// Text-only entry: hides the icon, prefixes a full-width space to the text and shows the
		/// acquisition label unless told not to.
		/// </summary>
		private void _SetupRewardString(Transform root, string str, bool showTaken = true)
		{
			root.Find("Icon_Item").gameObject.SetActive(false);
			root.Find("Text_ItemName").gameObject.GetComponent<TMP_Text>().text = "　"+ str;
			root.Find("Text_Acquisition").gameObject.SetActive(showTaken);
		}
		/// <summary>
		/// Appends a line to Text_Information, inserting a newline only when text is already there;
		/// null or empty input changes nothing.
		/// </summary>
		private void _AddString(Transform root, string str)
		{
			if ( string.IsNullOrEmpty(str) )
			{
				return;
			}
			var txt = root.Find("Text_Information").gameObject.GetComponent<TMP_Text>();
			var pre = txt.text;
			if (pre=="") {
				txt.text = str;
			}
			else {
				txt.text = $"{pre}\n{str}";
			}
		}
		private void _SetupRewardQuestGroup(Transform root, (DItemRewardData, long) reward)
		{
			_SetupRewardUnkown(root, reward);
		}
		private void _SetupRewardQuest(Transform root, (DItemRewardData, long) reward)
		{
			_SetupRewardUnkown(root, reward);
		}
		/// <summary>
		/// Hides the cloned entry, so these rewards take up no row in the list.
		/// </summary>
		private void _SetupRewardUnkown(Transform root, (DItemRewardData, long) reward)
		{
			root.gameObject.SetActive(false);
		}
		private void _SetupRewardFlavor(Transform root, CCharacterFlavor flavor)
		{
			
			string name = "";
			// Heroine 0 takes the name from the character settings, anything else from the heroine
			// settings; both index by mCharacterSettingIndex.
			if(mParam.mCharacterIntimacy.mCharacter.m_Heroine==0) {
				name = DCharacterSetting.GetData(mParam.mCharacterIntimacy.mCharacter.m_Data.m_sCharaSetID[mParam.mCharacterIntimacy.mCharacterSettingIndex]).m_sName;
			}
			else {
				name = DHeroineSetting.GetData(mParam.mCharacterIntimacy.mCharacter.m_HeroineData.m_sHeroineSetID[mParam.mCharacterIntimacy.mCharacterSettingIndex]).m_sName;
			}
			// Index 0 is empty and 1 to 10 are circled numbers, so flavor.mLevel must lie in 0 to
			// 10 or the lookup throws.
			string[] nums = new string[]
			{
				"","①","②","③","④","⑤","⑥","⑦","⑧","⑨","⑩"};
			string flavor_detail = $"{name}の秘密メモ{nums[flavor.mLevel]}";
			_SetupRewardString(root, flavor_detail);
		}
		private void _SetupRewardPassiveSkill(Transform root, CCharacterPassiveSkill ps)
		{
			string detail = ps.mSkill.Name ?? "";
			_SetupRewardString(root, detail);
		}

		/// <summary>
		/// Collects the indexes of flavor entries released in afterJson, removes those already
		/// released in beforeJson, and checks whether lv - 1 is among the rest. Example: before
		/// releases 0 and 1, after releases 0 to 2, lv 3 gives {2} and 3 - 1 = 2, so true.
		/// </summary>
		public static bool HasFlavorUp(JsonNode beforeJson, JsonNode afterJson, int lv)
		{
			var json1 = beforeJson["flavor"];
			var json2 = afterJson["flavor"];
			List<int> s2 = new List<int>();// レベル
			for(int i=0; i<json2.Count; i++) {
				if(json2[i]["released"].GetBool()) {
					s2.Add(i);
				}
			}
			for(int i=0; i<json1.Count; i++) {
				if(json1[i]["released"].GetBool()) {
					s2.Remove(i);
				}
			}
			foreach(int i in s2) {
				if(lv - 1 == i) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Keeps skill entries released in afterJson, drops one match per skill_group_id already
		/// released in beforeJson, then keeps those whose release condition names level lv. Returns
		/// false with skill null when the character is unknown; otherwise skill holds the matches,
		/// possibly empty.
		/// </summary>
		public static bool HasPassiveSkillUp(JsonNode beforeJson, JsonNode afterJson, int lv, out ISkillUISupport[] skill)
		{
			skill = null;
			List<ISkillUISupport> skill_s = new List<ISkillUISupport>();
			List<JsonNode> skills = new List<JsonNode>();
			var json1 = beforeJson["ps"];
			var json2 = afterJson["ps"];
			for(int i=0; i<json2.Count; i++) {
				if(json2[i]["released"].GetBool()) {
					skills.Add(json2[i]);
				}
			}
			for(int i=0; i<json1.Count; i++) {
				if(json1[i]["released"].GetBool()) {
					string skill_id = json1[i]["skill_group_id"].GetString();
					int index = skills.FindIndex(j => { return j["skill_group_id"].GetString()==skill_id; });
					if(index>=0) {
						skills.RemoveAt(index);
					}
				}
			}
			var chara = DCharacter.GetData(beforeJson["character_id"].GetString());
			if(chara==null) {
				return false;
			}
			foreach(var json in skills) {
				Parameter param = new Parameter();
				string skillpsgroupid = json["skill_group_id"].GetString();
				int index = System.Array.FindIndex(chara.m_PSkill, s => { return s.m_ID == skillpsgroupid; });
				if(index>=0) {
					var cond = chara.m_PSkill[index].m_RelCond;
					// Conditions look like "int_N" or "int_N_suffix": "int_5" has one underscore,
					// giving "5"; "int_5_x" takes the text between the first and last underscore,
					// also "5". Non-numeric text makes int.Parse throw.
					if(cond.StartsWith("int_")) {
						int frst = cond.IndexOf('_');
						int last = cond.LastIndexOf('_');
						if(last==frst) {
							cond = cond.Substring(frst+1);
						}
						else {
							cond = cond.Substring(frst+1, last-(frst+1));
						}
						if(lv == int.Parse(cond)) {
							var psSetting = DSkillPassiveSettingGroup.GetData(skillpsgroupid);
							// Groups with no levels add nothing; otherwise the first level's UI
							// element is used.
							if(psSetting.m_Lv.Length>=1) {
								skill_s.Add( DLeveledRandomSkill.GetUIElement(psSetting.m_Lv[0]) );
							}

						}
					}
				}
			}
			skill = skill_s.ToArray();
			return skill_s.Count>0;
		}

	}
	public partial class CharacterIntimacyLevelUp
	{
		/// <summary>
		/// Sequence entry for BattleResult: names the sequence and prefab, attaches this component
		/// to the created object and forwards IsEnd. Init must run before the component's Start,
		/// which reads mCharacterIntimacy.
		/// </summary>
		public class Parameter : BattleResult.ISequenceParameter
		{
			public CharacterIntimacyLevelUp mUpdateTask;
			public Characters.Parameter.CharacterIntimacy mCharacterIntimacy;

			BattleResult.Sequence BattleResult.ISequenceParameter.CurrentSequence()
			{
				return BattleResult.Sequence.CharacterIntimacyLevelUp;
			}
			string BattleResult.ISequenceParameter.GetPrefab()
			{
				return "ClosenessUp.prefab";
			}
			void BattleResult.ISequenceParameter.SetGameObject(BattleResult instance, GameObject go)
			{
				// mUpdateTask is set only here, so IsEnd must not be polled before SetGameObject.
				mUpdateTask = go.AddComponent<CharacterIntimacyLevelUp>();
				mUpdateTask.Initialize(instance, this);
			}
			bool BattleResult.ISequenceParameter.IsEnd()
			{
				return mUpdateTask.IsEnd();
			}
			public void Init(Characters.Parameter.CharacterIntimacy characterIntimacy)
			{
				mCharacterIntimacy = characterIntimacy;
			}
		}

	}
}
