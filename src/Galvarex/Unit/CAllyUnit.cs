/*
 * Represents one player-side battle unit, built either from setting-table IDs or from a
 * battle-data unit record. It loads the unit's Spine avatar and asset bundles, computes outgoing
 * damage, critical chance and SP gain (logging each formula), and queues action commands into the
 * battle action list. All of this works from shared state: m_Param, which both constructors make a
 * CAllyParam; m_StatusEffectMgr; the reserved-command list m_ReserveCmds; the reservation number
 * m_ReservedNo; and the UI panel m_RotationPanel. The physical, special and mixed damage methods
 * each build a base damage and attack/defense and personality multipliers, then pass them to
 * GetDamage, which applies the remaining factors, caps and random spread. m_RotationPanel must be
 * assigned before any HP-UI, revive or reservation call, because those methods use it without a
 * null check.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using Galvarex.MD;
using Galvarex.Game;
using Galvarex.Battle;
using Galvarex.Battle.Skill;
using Galvarex.Battle.UI;
using SelbeDex.Json;

namespace Galvarex.Unit
{
	/// <summary>
	/// Every method that casts m_Param to CAllyParam depends on both constructors having created
	/// one.
	/// </summary>
	public class CAllyUnit : AbstractUnit
	{
		/// <summary>
		/// Assigned from outside this class. ShowHpDamageUI, ShowHpHealUI, Resuscitation and every
		/// Reserve method dereference it directly.
		/// </summary>
		public Battle.UI.CBtlUiRotationPanel m_RotationPanel { get; set; }

		/**
		* 0: 予約していない状態 / 1〜: 予約番号
		*/
		public int m_ReservedNo { get; set; }

		/// <summary>
		/// ReserveRotationSkill stores its command here instead of adding it to m_ReserveCmds, so
		/// CancelReservedAction and IsReserved never see it.
		/// </summary>
		public CRotationSkill m_ReserveRSkillCmd { get; set; }

		/// <summary>
		/// Set from the constructor argument, from m_Unit.m_bGuest, or from the "Support" key in
		/// SetData.
		/// </summary>
		public bool m_bSupport { get; private set; }

		/// <summary>
		/// Per-battle action counters, restored from the "Log" key in SetData and written back out
		/// through Achievement.GetData.
		/// </summary>
		public Achievement m_Achievement { get; private set; } = new Achievement();

		/// <summary>
		/// Only the record-based constructor sets this; the ID-based one leaves it null. PlayVoice
		/// and CheckCritical read m_Unit.m_Character without a check, so they need a unit built
		/// from a record.
		/// </summary>
		public Game.CBattleData.CUnit m_Unit { get; private set; }

		/// <summary>
		/// Builds a unit from plain IDs. i_Heroine == 1 reads avatar ID, scale and effect name from
		/// DHeroineSetting, any other value reads them from DCharacterSetting. When the table has
		/// no row, those avatar fields keep whatever the base class set.
		/// </summary>
		public CAllyUnit(string i_ID, string i_BaseID, bool i_bSupport, int i_Heroine) : base(i_ID)
		{
			m_bSupport = i_bSupport;
			m_BaseID = i_BaseID;

			if (i_Heroine == 1) {
				var charSettingData = DHeroineSetting.GetData(m_ID);

				if (charSettingData != null) {
					m_AvatarBoneID = charSettingData.m_sCharaImg;

					// Exactly one trailing "g" is removed, e.g. an image name ending "_01g"
					// becomes "_01". The result later names both the bundle files and the prefab
					// in LoadSpine.
					if (m_AvatarBoneID.EndsWith("g")) {
						m_AvatarBoneID = m_AvatarBoneID.Substring(0, m_AvatarBoneID.Length - 1);
					}

					m_AvatarScale = charSettingData.m_pAvatarScale;
					m_EffectName = charSettingData.m_sUsuEffID;
				}
			} else {
				var charSettingData = DCharacterSetting.GetData(m_ID);

				if (charSettingData != null) {
					m_AvatarBoneID = charSettingData.m_sCharaImg;

					if (m_AvatarBoneID.EndsWith("g")) {
						m_AvatarBoneID = m_AvatarBoneID.Substring(0, m_AvatarBoneID.Length - 1);
					}

					m_AvatarScale = charSettingData.m_pAvatarScale;
					m_EffectName = charSettingData.m_sUsuEffID;
				}
			}

			// This constructor has no battle record, so fragment stats start from the unit alone
			// and the ally stats get null in SetSkill.
			m_FragmentParam = new CFragmentParam(this);
			m_Param = new CAllyParam(this, m_ID, m_BaseID, i_Heroine);
			(m_Param as CAllyParam).SetSkill(null);
			m_ResourceType = ResourceType.Character;
		}

		/// <summary>
		/// Builds a unit from a battle record. The base receives an empty ID, and m_ID is then
		/// filled from the heroine or character setting data depending on m_Heroine.
		/// </summary>
		public CAllyUnit(Game.CBattleData.CUnit i_Unit) : base("")
		{
			m_Unit = i_Unit;

			if (m_Unit.m_Character.m_Heroine == 1) {
				m_ID = m_Unit.m_Character.m_HeroineSettingData.m_sID;
				var bundleName = CGameWork.GetCharaAssetBundleName(CGameDefine.ECharaAssetBundle.Battle, m_Unit.m_Character);
				// The avatar ID is the battle bundle name with ".arc" removed, e.g. "x_y_z_w.arc"
				// becomes "x_y_z_w". Replace drops every occurrence of ".arc", not only the
				// ending.
				m_AvatarBoneID = bundleName.Replace(".arc", "");
				m_AvatarScale = m_Unit.m_Character.m_HeroineSettingData.m_pAvatarScale;
				m_EffectName = i_Unit.m_Character.m_HeroineSettingData.m_sUsuEffID;
			} else {
				m_ID = m_Unit.m_Character.m_SettingData.m_sID;
				var bundleName = CGameWork.GetCharaAssetBundleName(CGameDefine.ECharaAssetBundle.Battle, m_Unit.m_Character);
				m_AvatarBoneID = bundleName.Replace(".arc", "");
				m_AvatarScale = m_Unit.m_Character.m_SettingData.m_pAvatarScale;
				m_EffectName = i_Unit.m_Character.m_SettingData.m_sUsuEffID;
			}
			// Guest units from the battle record are treated as support units.
			m_bSupport = m_Unit.m_bGuest;
			m_BaseID = m_Unit.m_Character.m_strID;
			// Equipment fragments and skills come from the record here, unlike the ID-based
			// constructor.
			m_FragmentParam = new CFragmentParam(this, m_Unit.m_Fragment);
			m_Param = new CAllyParam(this, m_Unit);
			(m_Param as CAllyParam).SetSkill(m_Unit);
			m_ResourceType = ResourceType.Character;

			// Starts the looping idle animation; LoadSpine and LoadSpineAsync play it again once
			// the Spine object exists.
			Play("idle_a", true);
		}

		~CAllyUnit()
		{
		}

		/// <summary>
		/// Restores the unit from a saved JSON node. A null node does nothing. If base.SetData
		/// leaves m_ID empty, the method stops before reading any ally field. "Support" and "Param"
		/// are read unconditionally; "FragmentParam" and "Log" only when present.
		/// </summary>
		public void SetData(JsonNode i_Json)
		{
			if (i_Json == null) {
				return;
			}

			base.SetData(i_Json);

			if (m_ID == "") {
				return;
			}

			m_bSupport = i_Json["Support"].GetBool();

			(m_Param as CAllyParam).SetData(i_Json["Param"]);
			if (i_Json.KeyIsValid("FragmentParam")) {
				m_FragmentParam.SetData(i_Json["FragmentParam"]);
			}
			if (i_Json.KeyIsValid("Log")) {
				m_Achievement.SetData(i_Json["Log"]);
			}
		}

		/// <summary>
		/// Rebuilds one reservation from saved JSON. The keys are tested in a fixed order and the
		/// first one present wins, so each call recreates at most one command; a node with none of
		/// the keys does nothing.
		/// </summary>
		public void SetReserveCmd(JsonNode i_Json)
		{
			var ally = m_Param as CAllyParam;

			if (i_Json.KeyIsValid("CNormalAttack")) {
				// The whole node is passed as continue data so the saved targets are reapplied,
				// and "Last" chooses whether the attack goes to the end of the action list. The
				// cancel-all button is not shown on this path.
				ReserveNormalAttack(false, false, i_Json["Last"].GetBool(), i_Json);

				return;
			}

			if (i_Json.KeyIsValid("CActiveSkill")) {
				var idx = i_Json["CActiveSkill"].GetInt();

				// The saved value is an index into this unit's m_ActiveSkill list.
				ReserveActiveSkill(ally.m_ActiveSkill[idx], true);
				return;
			}

			if (i_Json.KeyIsValid("CSpecialSkill")) {
				ReserveSpecialSkill();
				return;
			}

			if (i_Json.KeyIsValid("CCombinationSkill")) {
				var idx = i_Json["CCombinationSkill"].GetInt();

				// A negative saved index means no combination skill, and nothing is reserved.
				if (idx < 0) {
					return;
				}

				// The partner units come from the skill param's own unit list rather than from the
				// JSON.
				ReserveCombinationSkill(ally.m_CombinationSkill[idx], ally.m_CombinationSkill[idx].GetUnitList() as List<CAllyUnit>);
				return;
			}

			if (i_Json.KeyIsValid("CRotationSkill")) {
				ReserveRotationSkill();
				return;
			}
		}

		/// <summary>
		/// Revives the unit. It clears both death flags, adds i_Hp, removes all status effects,
		/// adds m_SpMax worth of SP, shortens every skill's cooldown by one constant, then restores
		/// visuals and refreshes every panel element.
		/// </summary>
		public void Resuscitation(long i_Hp)
		{
			DConstDefData wData = null;
			// データ更新
			var ally = m_Param as CAllyParam;
			ally.DelDead();
			ally.DelDeadTmp();

			// Clearing this lets EntryActDead queue a new death after the revive; otherwise its
			// once-only guard would block it.
			m_bDeadStarted = false;
			AddHp(i_Hp);

			// 状態異常解除
			m_StatusEffectMgr.Delete();
			// SP回復
			int count = ally.m_SpMax;
			// Adds a full bar's worth of SP; AddSP takes the amount by ref.
			ally.AddSP(ref count);

			// 蘇生時CTはへらす
			wData = DConstDef.GetData("continue_skill_ct_reflesh");

			// アクティブスキル
			foreach (var skill in ally.m_ActiveSkill) {
				skill.AddCT(-int.Parse(wData.m_sValue));
			}

			// サポートスキル
			foreach (var skill in ally.m_SupportSkill) {
				skill.AddCT(-int.Parse(wData.m_sValue));
			}

			// ローテスキル
			ally.m_RotationSkill.AddCT(-int.Parse(wData.m_sValue));

			// 必殺技
			ally.m_SpecialSkill.AddCT(-int.Parse(wData.m_sValue));

			// 合体技
			foreach (var skill in ally.m_CombinationSkill) {
				skill.AddCT(-int.Parse(wData.m_sValue));
			}

			// 表示処理
			SetScale(1.0f, 1.0f);
			SetShadowAlpha(1.0f);
			Resume();
			DisableCollider();
			m_Selectable.m_UpdateCollider = true;
			Show();

			// The panel is refreshed only after all stat changes above, so HP, SP, cooldowns and
			// the cleared effect icons are drawn with revived values.
			m_RotationPanel.ApplySpBarSync(0, true);
			ally.SetUIStatus();
			m_RotationPanel.ApplyTypeIcon();
			m_RotationPanel.ApplyHpBar();
			m_RotationPanel.ApplyRotationSkillInfo();
			m_RotationPanel.ApplyStatusEffectIcon();
			m_RotationPanel.ApplyCombinationSkillIcon();
			m_RotationPanel.ShowSkillShortcut();
		}

		/// <summary>
		/// Replaces the avatar ID before loading, so the bundle names and prefab path below are
		/// derived from the new ID.
		/// </summary>
		public bool LoadSpine(Transform i_Parent, string i_AvatarBoneID)
		{
			m_AvatarBoneID = i_AvatarBoneID;
			return LoadSpine(i_Parent);
		}

		/// <summary>
		/// Synchronously opens bundles and instantiates the Spine prefab; an empty avatar ID
		/// returns false without opening anything. Without a battle record, bundles are named
		/// "&lt;id&gt;.arc" and "&lt;id&gt;_illust.arc". With a record, CGameWork supplies the
		/// battle, illust and panel bundle names.
		/// </summary>
		public bool LoadSpine(Transform i_Parent)
		{
			if (m_AvatarBoneID == "") {
				return false;
			}

			if (m_Unit == null || m_Unit.m_Character == null) {
				SelbeDex.CAssetBundleMgr.Open(m_AvatarBoneID + ".arc", false, false, null);
				SelbeDex.CAssetBundleMgr.Open(m_AvatarBoneID + "_illust.arc", false, false, null);
			} else {
				var character = m_Param as CAllyParam;
				var battleAssetBundleName = CGameWork.GetCharaAssetBundleName(CGameDefine.ECharaAssetBundle.Battle, m_Unit.m_Character);
				var illustAssetBundleName = CGameWork.GetCharaAssetBundleName(CGameDefine.ECharaAssetBundle.Illust, m_Unit.m_Character);
				var panelAssetBundleName = CGameWork.GetCharaAssetBundleName(CGameDefine.ECharaAssetBundle.Panel, m_Unit.m_Character);

				SelbeDex.CAssetBundleMgr.Open(battleAssetBundleName, false, false, null);
				SelbeDex.CAssetBundleMgr.Open(illustAssetBundleName, false, false, null);
				SelbeDex.CAssetBundleMgr.Open(panelAssetBundleName, false, false, null);
			}

			var separator = new char[] { '_' };
			var baseBone = m_AvatarBoneID.Split(separator);
			m_AvatarBaseID = "";

			// Only IDs with more than three '_' parts get a shared base. For "a_b_c_d", the base
			// is "a_b_c", "a_b_c_cmn.arc" is opened, and the prefab path becomes
			// "a_b_c/a_b_c_d/a_b_c_d.prefab". With three or fewer parts the base is empty, so the
			// path starts with "/".
			if (baseBone.Length > 3) {
				m_AvatarBaseID = baseBone[0] + "_" + baseBone[1] + "_" + baseBone[2];

				SelbeDex.CAssetBundleMgr.Open(m_AvatarBaseID + "_cmn.arc", false, false, null);
			}

			var path = $@"{m_AvatarBaseID}/{m_AvatarBoneID}/{m_AvatarBoneID}.prefab";
			// The base-class overload does the actual instantiation; its bool result decides
			// whether the setup below runs.
			var ret = LoadSpine(path, i_Parent);

			if (ret == true) {
				Play("idle_a", true);
				SetScale(1.0f, 1.0f);

				// An empty effect name skips the attached idle effect. Otherwise the effect is
				// attached to the "root" bone at unit scale and at the current battle speed.
				if (m_EffectName != "") {
					PlayEffect(m_EffectName, "root", new Vector3(1.0f, 1.0f, 1.0f), new Vector3(0.0f, 0.0f, 0.0f), CBattle.m_BtlSpeed);
				}

				//影ロード共通化
				var Objshadow = SelbeDex.CResource.LoadPrefab("shadow_com.prefab", "shadow", m_Spine.transform, SelbeDex.UtDefine.EAssetBundleType.Character_Mat);
				// The shared shadow prefab is parented under the Spine object and moved to the
				// "BattleUnit" layer. skeletonRenderer is assigned before Initialize and SetBone,
				// so the BoneFollower binds to this unit's skeleton and the shadow tracks its root
				// bone.
				if (Objshadow != null) {
					Objshadow.SetLayer(LayerMask.NameToLayer("BattleUnit"));

					var boneFollower = Objshadow.AddComponent<Spine.Unity.BoneFollower>();
					boneFollower.skeletonRenderer = m_SkeletonAnimation;
					boneFollower.Initialize();
					boneFollower.SetBone("root");
				}
			}

			return ret;
		}

		//非同期
		public IEnumerator LoadSpineAsync(Transform i_Parent, string i_AvatarBoneID)
		{
			// Same as the synchronous overload: it replaces the avatar ID, then runs the full
			// async load inside this coroutine.
			m_AvatarBoneID = i_AvatarBoneID;
			yield return LoadSpineAsync(i_Parent);
		}

		//非同期
		public IEnumerator LoadSpineAsync(Transform i_Parent)
		{
			// An empty avatar ID ends the coroutine at once and leaves m_LoadState unchanged, so
			// callers polling it must not wait for Success in that case.
			if (m_AvatarBoneID == "") {
				yield break;
			}

			// Loading is set before any bundle is opened, so anyone polling m_LoadState sees the
			// load in progress.
			m_LoadState = LoadState.Loading;

			if (m_Unit == null || m_Unit.m_Character == null) {
				SelbeDex.CAssetBundleMgr.Open(m_AvatarBoneID + ".arc", false, false, null);
				SelbeDex.CAssetBundleMgr.Open(m_AvatarBoneID + "_illust.arc", false, false, null);
			} else {
				var character = m_Param as CAllyParam;
				var battleAssetBundleName = CGameWork.GetCharaAssetBundleName(CGameDefine.ECharaAssetBundle.Battle, m_Unit.m_Character);
				var illustAssetBundleName = CGameWork.GetCharaAssetBundleName(CGameDefine.ECharaAssetBundle.Illust, m_Unit.m_Character);
				var panelAssetBundleName = CGameWork.GetCharaAssetBundleName(CGameDefine.ECharaAssetBundle.Panel, m_Unit.m_Character);

				SelbeDex.CAssetBundleMgr.Open(battleAssetBundleName, false, false, null);
				SelbeDex.CAssetBundleMgr.Open(illustAssetBundleName, false, false, null);
				SelbeDex.CAssetBundleMgr.Open(panelAssetBundleName, false, false, null);
			}

			var separator = new char[] { '_' };
			var baseBone = m_AvatarBoneID.Split(separator);
			m_AvatarBaseID = "";
			if (baseBone.Length > 3) {
				m_AvatarBaseID = baseBone[0] + "_" + baseBone[1] + "_" + baseBone[2];

				// Unlike the synchronous path, this one keeps the handle of the common bundle in
				// m_AssetBundleHandleCommon.
				m_AssetBundleHandleCommon = SelbeDex.CAssetBundleMgr.Open(m_AvatarBaseID + "_cmn.arc", false, false, null);
			}

			var path = $@"{m_AvatarBaseID}/{m_AvatarBoneID}/{m_AvatarBoneID}.prefab";
			// The nested coroutine returns no bool, so success is judged afterwards by whether
			// m_Spine was created.
			yield return LoadSpineAsync(path, i_Parent);

			var ret = m_Spine != null;
			if (ret == true) {
				Play("idle_a", true);
				SetScale(1.0f, 1.0f);

				if (m_EffectName != "") {
					PlayEffect(m_EffectName, "root", new Vector3(1.0f, 1.0f, 1.0f), new Vector3(0.0f, 0.0f, 0.0f), CBattle.m_BtlSpeed);
				}

				//影ロード共通化
				var Objshadow = SelbeDex.CResource.LoadPrefab("shadow_com.prefab", "shadow", m_Spine.transform, SelbeDex.UtDefine.EAssetBundleType.Character_Mat);
				if (Objshadow != null) {
					Objshadow.SetLayer(LayerMask.NameToLayer("BattleUnit"));

					var boneFollower = Objshadow.AddComponent<Spine.Unity.BoneFollower>();
					boneFollower.skeletonRenderer = m_SkeletonAnimation;
					boneFollower.Initialize();
					boneFollower.SetBone("root");
				}
			}

			// m_LoadState ends as Failed or Success only after the idle animation, effect and
			// shadow setup have run.
			if (ret == false) {
				m_LoadState = LoadState.Failed;
			} else {
				m_LoadState = LoadState.Success;
			}
		}

		/// <summary>
		/// Applies the requested scale multiplied by m_AvatarScale and does nothing while the
		/// skeleton is missing. With m_AvatarScale 0.8, SetScale(1, 1) gives 0.8 on both axes, and
		/// SetScale(0, 1) gives ScaleX 0. Zero on either axis disables the collider; any other
		/// result enables it.
		/// </summary>
		public override void SetScale(float i_X, float i_Y)
		{
			if (m_SkeletonAnimation == null) {
				return;
			}

			if (m_SkeletonAnimation.skeleton == null) {
				return;
			}

			m_SkeletonAnimation.skeleton.ScaleX = i_X * m_AvatarScale;
			m_SkeletonAnimation.skeleton.ScaleY = i_Y * m_AvatarScale;

			if (m_SkeletonAnimation.skeleton.ScaleX == 0.0f || m_SkeletonAnimation.skeleton.ScaleY == 0.0f) {
				DisableCollider();
			} else {
				EnableCollider();
			}
		}

		/// <summary>
		/// Picks and plays a weighted-random voice. Categories outside the listed set return -1 at
		/// once. Candidates come from the setting's main voice pack and then its additional packs;
		/// a voice qualifies when its category string equals the enum name. Returns whatever
		/// CGameVoice.PlayVoiceID returns, or -1 when no voice matches.
		/// </summary>
		public override long PlayVoice(CGameVoice.Category i_Category)
		{
			//--------------------------------------
			// 指定のカテゴリの音声を取得
			//--------------------------------------
			if (!(i_Category == CGameVoice.Category.normal_attack ||
				i_Category == CGameVoice.Category.smash ||
				i_Category == CGameVoice.Category.rotation_skill ||
				i_Category == CGameVoice.Category.active_skill_1 ||
				i_Category == CGameVoice.Category.active_skill_2 ||
				i_Category == CGameVoice.Category.active_skill_3 ||
				i_Category == CGameVoice.Category.general_combination_skill ||
				i_Category == CGameVoice.Category.fix_combination_skill ||
				i_Category == CGameVoice.Category.special_skill ||
				i_Category == CGameVoice.Category.damage ||
				i_Category == CGameVoice.Category.death)) {
				return -1;
			}

			// Sum of the weights of every collected candidate, used as the bound of the random
			// roll.
			var totalWeight = 0u;
			var topVoiceInfoList = new List<(string voPackID, DCharacterVoiceData voiceData)>();
			
			//--------------------------------------
			// ボイスパックに所属する音声IDリストを取得
			//--------------------------------------
			var voPackList = new List<DCharacterVoicePackData>();
			if (m_Unit.m_Character.m_Heroine == 1) {
				if (!string.IsNullOrEmpty(m_Unit.m_Character.m_HeroineSettingData.m_sVoPackID)) {
					voPackList.Add(DCharacterVoicePack.GetData(m_Unit.m_Character.m_HeroineSettingData.m_sVoPackID));
				}
				foreach (string voPackID in m_Unit.m_Character.m_HeroineSettingData.m_sAddVoPackID) {
					if (!string.IsNullOrEmpty(voPackID)) {
						voPackList.Add(DCharacterVoicePack.GetData(voPackID));
					}
				}
			} else {
				if (!string.IsNullOrEmpty(m_Unit.m_Character.m_SettingData.m_sVoPackID)) {
					voPackList.Add(DCharacterVoicePack.GetData(m_Unit.m_Character.m_SettingData.m_sVoPackID));
				}
				foreach (string voPackID in m_Unit.m_Character.m_SettingData.m_sAddVoPackID) {
					if (!string.IsNullOrEmpty(voPackID)) {
						voPackList.Add(DCharacterVoicePack.GetData(voPackID));
					}
				}
			}

			foreach (var voPackData in voPackList) {
				if (voPackData == null) {
					continue;
				}
				
				//--------------------------------------
				// 指定のカテゴリに一致するものを取得
				//--------------------------------------
				foreach (string voiceID in voPackData.m_sVoiceID) {
					var voiceData = DCharacterVoice.GetData(voiceID);

					if (voiceData == null) {
						continue;
					}

					if (voiceData.m_sCategory != i_Category.ToString()) {
						continue;
					}

					// A voice with the common flag that was already collected from an earlier pack
					// is skipped, so shared voices are counted once. Voices without the flag are
					// added again for each pack that lists them.
					if (voiceData.m_bCommonFlag && topVoiceInfoList.Where(x => x.voiceData.m_sID == voiceID).Count() > 0) {
						continue;
					}

					topVoiceInfoList.Add((voPackData.m_sID, voiceData));

					totalWeight += (uint)voiceData.m_iWeight;

				}
			}

			if (topVoiceInfoList.Count() == 0) {
				return -1;
			}

			// The roll is matched against running weight ranges. With weights 10, 30 and 60 and a
			// roll of 25, the first range [0,10) fails and [10,40) matches, giving index 1. If no
			// range matches, currentIdx stays 0.
			var randomNum = (uint)CGameManager.m_BtlRand.Rand((uint)totalWeight);
			totalWeight = 0U;

			var currentIdx = 0;
			foreach (var (Value, Index) in topVoiceInfoList.Select((Value, Index) => (Value, Index))) {
				if (totalWeight <= randomNum && randomNum < totalWeight + Value.voiceData.m_iWeight) {
					currentIdx = Index;
					break;
				}

				totalWeight += (uint)Value.voiceData.m_iWeight;
			}

			return CGameVoice.PlayVoiceID(m_Unit.m_Character, topVoiceInfoList[currentIdx].voiceData.m_sID);
		}

		public override void OnDispose()
		{
			// 解放時に行う処理
		}

		/// <summary>
		/// ダメージ HP減算
		/// </summary>
		/// <param name="i_Val"></param>
		public override void AddHp(long i_Val)
		{
			// Only the stat HP changes here; the panel HP bar and the displayed m_HpUI are updated
			// through the Show...UI methods.
			m_Param.AddHp(i_Val);
		}

		/// <summary>
		/// HP取得
		/// </summary>
		/// <returns></returns>
		public override long GetHp()
		{
			return m_Param.m_Hp;
		}

		/// <summary>
		/// HP増減演出開始 UI含む
		/// </summary>
		/// <param name="i_Val"></param>
		/// <param name="i_bCritical"></param>
		/// <param name="i_AtkCat"></param>
		/// <param name="i_HitType"></param>
		/// <param name="i_bSmash"></param>
		/// <param name="i_Visible"></param>
		public override void ShowHpDamageUI(long i_Val, bool i_bCritical, BattleDefine.AtkCategory i_AtkCat, BattleDefine.HitType i_HitType = BattleDefine.HitType.Hit, bool i_bSmash = false, bool i_Visible = true)
		{
			// 前衛にいないユニットは非表示
			if (CUnitManager.m_Instance.GetTmpFrontUnit().Contains(this) == false) {
				// Units outside the front row still get their HP bar refreshed below, but no
				// floating damage number is shown.
				i_Visible = false;
			}

			_ShowHpDamageUI(i_Val, i_bCritical, i_AtkCat, i_HitType, i_bSmash, i_Visible);
			m_RotationPanel.ApplyHpBar();
		}

		/// <summary>
		/// HP増減演出開始 UI含む
		/// </summary>
		/// <param name="i_Val"></param>
		/// <param name="i_bCritical"></param>
		/// <param name="i_HitType"></param>
		/// <param name="i_Visible"></param>
		public override void ShowHpHealUI(long i_Val, bool i_bCritical = false, BattleDefine.HitType i_HitType = BattleDefine.HitType.Hit, bool i_Visible = true)
		{
			// 前衛にいないユニットは非表示
			if (CUnitManager.m_Instance.GetTmpFrontUnit().Contains(this) == false) {
				// Units outside the front row get no floating heal number, but their displayed HP
				// and HP bar are still updated.
				i_Visible = false;
			}

			// 指定のHP反映
			m_Param.m_HpUI += i_Val;
			// m_HpUI is the displayed HP, kept apart from m_Hp and clamped to 0..m_HpMaxUI. For
			// example, 900 with a max of 1000 healed by 300 shows 1000.
			if (m_Param.m_HpUI > m_Param.m_HpMaxUI) {
				m_Param.m_HpUI = m_Param.m_HpMaxUI;
			}
			if (m_Param.m_HpUI < 0) {
				m_Param.m_HpUI = 0;
			}

			if (i_Visible == true) {
				CBattleUI.m_Instance.CreateHealValueUI(this, i_Val);
			}

			m_RotationPanel.ApplyHpBar();
		}

		// 死亡演出
		public override void EntryActDead(bool i_bSmash = false)
		{
			//死亡予約スキルを除外
			if (m_Param.IsReserveSouvenirSkill()) {
				// While a souvenir skill is reserved, the death entry is skipped without setting
				// m_bDeadStarted, so a later call can still start it.
				return;
			}

			// Makes the death entry once-only until Resuscitation clears the flag.
			if (m_bDeadStarted) {
				return;                 // 死亡開始済み 
			}

			m_bDeadStarted = true;      // 死亡開始

			// The death is queued as a CDead action in the battle action list, carrying the smash
			// flag.
			CBattle.m_Instance.m_Action.EntryDead(new CDead(this, i_bSmash));
		}

		// 合体技発動判定
		public bool CheckCombinationSkill(out ArgsCombinationTrg[] o_Args)
		{
			// The result array holds one slot per participant, and slot 0 is always this unit.
			// m_Ng marks a slot that blocks the combination.
			int args = 2;
			o_Args = new ArgsCombinationTrg[args];

			List<CAllyUnit> units = CUnitManager.m_Instance.GetTmpFrontUnit();

			// 実行者（自分）
			o_Args[0].m_Unit = this;
			// The executing unit must be in the front row.
			o_Args[0].m_Ng = !units.Contains(this); // 前衛にいなければNG
			int idx1 = units.IndexOf(o_Args[0].m_Unit); // インデックス1
			// 2人合体
			if (o_Args.Length == 2) {
				int idx2 = units.IndexOf(o_Args[1].m_Unit); //実行対象のインデックス
				// The partner must be in the front row and directly beside this unit. Front
				// indexes 1 and 2 pass; 1 and 3 fail.
				o_Args[1].m_Ng = (idx2 < 0 || Mathf.Abs(idx1 - idx2) != 1) ? true : false;    // 対象が前衛になく、自分の隣にいなければNG

			} else if (o_Args.Length == 3) {
				// 3人合体は自分以外をチェック
				for (int i = 0; i < o_Args.Length; ++i) {
					CAllyUnit unit = o_Args[i].m_Unit;
					if (unit == this) {
						continue;
					}
					// For three participants, every partner only has to be somewhere in the front
					// row; adjacency is not checked.
					o_Args[i].m_Ng = (units.Contains(unit) == false) ? true : false;
				}
			}

			// 引数に含まれているユニットが一つでも前衛にいなかったら発動不可
			for (int i = 0; i < o_Args.Length; ++i) {
				// Any single blocked slot makes the combination unavailable.
				if (o_Args[i].m_Ng == true) {
					return false;
				}
			}

			return true;
		}

		//物理ダメージ  Damage計算
		public override long GetPhyDamage(CHitContext i_Context)
		{
			// Base physical damage is U / (U + B) * U * smash bonus, where U is attacker physical
			// attack plus fragment attack and B is target physical defense plus fragment defense.
			// With U 1000, B 500 and bonus 1.0, the result is 666. The base then goes to GetDamage
			// together with the attack/defense and personality multipliers built below.
			long damage = 0;
			double SmashBonus = CBattle.m_Instance.m_Action.m_SmashTrigger.GetSmashBonus();
			//スマッシュ成功時はスマッシュ与ダメージ補正を加算
			if (CBattle.m_Instance.m_Action.m_SmashTrigger.IsSuccess()) {
				// The status-effect smash bonus is added only when the current smash trigger
				// succeeded.
				SmashBonus += m_StatusEffectMgr.GetSmashDmgDealtAddition(true);
			}

			//暫定対応　装備の効果もここで加算
			long baseDamageUpper = this.m_Param.m_PhyAtk + m_FragmentParam.m_PhyAtk;
			long baseDamageBottom = i_Context.m_Target.m_Param.m_PhyDef + i_Context.m_Target.m_FragmentParam.m_PhyDef;
			//ここの説明はアバウトにしている
			string logStr = string.Format("(物攻[{0}] + 装備物攻[{1}]) / ", m_Param.m_PhyAtk, m_FragmentParam.m_PhyAtk) +
							string.Format("(物攻[{0}] + 装備物攻[{1}] + 物防[{2}] + 装備物防[{3}]) * ", m_Param.m_PhyAtk, m_FragmentParam.m_PhyAtk, i_Context.m_Target.m_Param.m_PhyDef, i_Context.m_Target.m_FragmentParam.m_PhyDef) +
							string.Format("(物攻[{0}] + 装備物攻[{1}]）* スマッシュ補正[{2:f2}]", m_Param.m_PhyAtk, m_FragmentParam.m_PhyAtk, SmashBonus);
			//0割を防ぐゼロならログがでて0のまま
			if (baseDamageUpper + baseDamageBottom == 0) {
				// When U + B is 0, the division is skipped and base damage stays 0; only the
				// formula text is logged.
				CBattle.Log(logStr);
			} else {
				// The division is done in double and the product is truncated to long at the end.
				damage = (long)((double)baseDamageUpper / (baseDamageUpper + baseDamageBottom) * baseDamageUpper * SmashBonus);
				string ParamID = i_Context.m_Target.m_Param.GetParamID();
				logStr = $"行動[{m_Param.m_ID}:{m_Param.GetName()}] -> 対象[{ParamID}:{i_Context.m_Target.m_Param.GetName()}]\n" + $@"基礎ダメージ [{damage}] = {logStr}";
				CBattle.Log(logStr);
			}

			// Negative stats could make the base negative, so it is floored at 0.
			if (damage < 0) {
				damage = 0;
			}

			//攻防補正
			float AtkCatVal = 1.0f;

			AtkCatVal += m_StatusEffectMgr.GetPhyAtkAddition(true, false);
			float defCatVal = i_Context.m_Target.m_StatusEffectMgr.GetPhyDefAddition(true);

			// A def_thru_1 or def_thru_3 effect that is in the Occ or Used state subtracts
			// GetPhyDefAddition(true, true) from the target's defense term. The attack/defense
			// multiplier is 1 + attack buffs - defense term, floored at 0. For example, attack
			// buff 0.3 and defense 0.1 give 1.2.
			var bDefThru1 = m_StatusEffectMgr.GetList().Count(x => x != null && x.m_SkillEffect.m_SkillEffectID == "def_thru_1" && (x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used)) > 0;
			if ((m_StatusEffectMgr.GetList().Count(x => x != null && x.m_SkillEffect.m_SkillEffectID == "def_thru_3" && (x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used)) > 0) || bDefThru1) {
				defCatVal -= i_Context.m_Target.m_StatusEffectMgr.GetPhyDefAddition(true, true);
			}

			AtkCatVal -= defCatVal;

			if (AtkCatVal < 0.0f) {
				AtkCatVal = 0.0f;
			}

			//個性補正
			float personalityVal = 1.0f;
			//暫定
			var ally = m_Param as CAllyParam;
			// The personality multiplier is 1 + attacker Spi minus target Cou, floored at 0.
			personalityVal += ally.GetSpi();

			//暫定
			var target = i_Context.m_Target.m_Param as CAllyParam;
			// Only CAllyParam targets reduce the multiplier; for any other target type the cast
			// gives null and nothing is subtracted.
			if (target != null) {
				personalityVal -= target.GetCou();
			}

			if (personalityVal < 0.0f) {
				personalityVal = 0.0f;
			}

			return GetDamage(i_Context, damage, AtkCatVal, personalityVal);
		}

		//特殊ダメージ  Damage計算
		public override long GetSpeDamage(CHitContext i_Context)
		{
			// Same structure as GetPhyDamage, but it uses special attack and defense. Defense
			// bypass comes from def_thru_2 or def_thru_3, and personality uses attacker Con and
			// target Res.
			long damage = 0;
			double SmashBonus = CBattle.m_Instance.m_Action.m_SmashTrigger.GetSmashBonus();

			//スマッシュ成功時はスマッシュ与ダメージ補正を加算
			if (CBattle.m_Instance.m_Action.m_SmashTrigger.IsSuccess()) {
				// The status-effect smash bonus is added only when the current smash trigger
				// succeeded.
				SmashBonus += m_StatusEffectMgr.GetSmashDmgDealtAddition(true);
			}

			//暫定対応　装備の効果もここで加算
			long baseDamageUpper = this.m_Param.m_SpeAtk + m_FragmentParam.m_SpeAtk;
			long baseDamageBottom = i_Context.m_Target.m_Param.m_SpeDef + i_Context.m_Target.m_FragmentParam.m_SpeDef;
			//ここの説明はアバウトにしている
			string logStr = string.Format("(特攻[{0}] + 装備特攻[{1}]) / ", m_Param.m_SpeAtk, m_FragmentParam.m_SpeAtk) +
							string.Format("(特攻[{0}] + 装備特攻[{1}] + 特防[{2}] + 装備特防[{3}] ) * ", m_Param.m_SpeAtk, m_FragmentParam.m_SpeAtk, i_Context.m_Target.m_Param.m_SpeDef, i_Context.m_Target.m_FragmentParam.m_SpeDef) +
							string.Format("(特攻[{0}] + 装備特攻[{1}]）* スマッシュ補正[{2:f2}]", m_Param.m_SpeAtk, m_FragmentParam.m_SpeAtk, SmashBonus);
			//0割を防ぐゼロならログがでて0のまま
			if (baseDamageUpper + baseDamageBottom == 0) {
				// A zero denominator leaves base damage at 0 and only logs the formula.
				CBattle.Log(logStr);
			} else {
				damage = (long)((double)baseDamageUpper / (baseDamageUpper + baseDamageBottom) * baseDamageUpper * SmashBonus);
				string ParamID = i_Context.m_Target.m_Param.GetParamID();
				logStr = $"行動[{m_Param.m_ID}:{m_Param.GetName()}] -> 対象[{ParamID}:{i_Context.m_Target.m_Param.GetName()}]\n" + $@"基礎ダメージ [{damage}] = {logStr}";
				CBattle.Log(logStr);
			}

			if (damage < 0) {
				damage = 0;
			}

			//攻防補正
			float AtkCatVal = 1.0f;

			AtkCatVal += m_StatusEffectMgr.GetSpeAtkAddition(true, false);
			float defCatVal = i_Context.m_Target.m_StatusEffectMgr.GetSpeDefAddition(true);

			// def_thru_2 or def_thru_3 in the Occ or Used state removes the target's bypassable
			// special defense from the defense term.
			var bDefThru2 = m_StatusEffectMgr.GetList().Count(x => x != null && x.m_SkillEffect.m_SkillEffectID == "def_thru_2" && (x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used)) > 0;
			if ((m_StatusEffectMgr.GetList().Count(x => x != null && x.m_SkillEffect.m_SkillEffectID == "def_thru_3" && (x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used)) > 0) || bDefThru2) {
				defCatVal -= i_Context.m_Target.m_StatusEffectMgr.GetSpeDefAddition(true, true);
			}

			AtkCatVal -= defCatVal;
			if (AtkCatVal < 0.0f) {
				AtkCatVal = 0.0f;
			}

			//個性補正
			float personalityVal = 1.0f;
			//暫定
			var ally = m_Param as CAllyParam;
			personalityVal += ally.GetCon();

			//暫定
			var target = i_Context.m_Target.m_Param as CAllyParam;
			if (target != null) {
				// Only ally-parameter targets lower the multiplier here.
				personalityVal -= target.GetRes();
			}

			return GetDamage(i_Context, damage, AtkCatVal, personalityVal);
		}

		//混合ダメージ  Damage計算
		public override long GetMultipleDamage(CHitContext i_Context)
		{
			// Mixed damage computes a physical base and a special base, each without the smash
			// bonus, then multiplies their average by the smash bonus.
			long damage = 0;
			double SmashBonus = CBattle.m_Instance.m_Action.m_SmashTrigger.GetSmashBonus();
			//スマッシュ成功時はスマッシュ与ダメージ補正を加算
			if (CBattle.m_Instance.m_Action.m_SmashTrigger.IsSuccess()) {
				SmashBonus += m_StatusEffectMgr.GetSmashDmgDealtAddition(true);
			}

			//暫定対応　装備の効果もここで加算
			long baseDamageUpperPhy = this.m_Param.m_PhyAtk + m_FragmentParam.m_PhyAtk;
			long baseDamageBottomPhy = i_Context.m_Target.m_Param.m_PhyDef + i_Context.m_Target.m_FragmentParam.m_PhyDef;
			long basePhysic = 0;
			//ここの説明はアバウトにしている
			string logStrPhy = string.Format("(物攻[{0}] + 装備物攻[{1}]) / ", m_Param.m_PhyAtk, m_FragmentParam.m_PhyAtk) +
								string.Format("(物攻[{0}] + 装備物攻[{1}] + 物防[{2}] + 装備物防[{3}]) * ", m_Param.m_PhyAtk, m_FragmentParam.m_PhyAtk, i_Context.m_Target.m_Param.m_PhyDef, i_Context.m_Target.m_FragmentParam.m_PhyDef) +
								string.Format("(物攻[{0}] + 装備物攻[{1}])", m_Param.m_PhyAtk, m_FragmentParam.m_PhyAtk);
			//0割を防ぐゼロならログがでて0のまま
			if (baseDamageUpperPhy + baseDamageBottomPhy == 0) {
				CBattle.Log(logStrPhy);
			} else {
				// Physical half: U / (U + B) * U, with no smash factor; it is floored at 0 below.
				basePhysic = (long)((double)baseDamageUpperPhy / (baseDamageUpperPhy + baseDamageBottomPhy) * baseDamageUpperPhy);
				logStrPhy = string.Format("基礎物理 [{0}] = {1}", basePhysic, logStrPhy);
			}

			if (basePhysic < 0) {
				basePhysic = 0;
			}

			//暫定対応　装備の効果もここで加算
			long baseDamageUpperSpe = this.m_Param.m_SpeAtk + m_FragmentParam.m_SpeAtk;
			long baseDamageBottomSpe = i_Context.m_Target.m_Param.m_SpeDef + i_Context.m_Target.m_FragmentParam.m_SpeDef;
			long baseSpe = 0;
			//ここの説明はアバウトにしている
			string logStrSpe = string.Format("(特攻[{0}] + 装備特攻[{1}]) / ", m_Param.m_SpeAtk, m_FragmentParam.m_SpeAtk) +
								string.Format("(特攻[{0}] + 装備特攻[{1}] + 特防[{2}] + 装備特防[{3}] ) * ", m_Param.m_SpeAtk, m_FragmentParam.m_SpeAtk, i_Context.m_Target.m_Param.m_SpeDef, i_Context.m_Target.m_FragmentParam.m_SpeDef) +
								string.Format("(特攻[{0}] + 装備特攻[{1}])", m_Param.m_SpeAtk, m_FragmentParam.m_SpeAtk);
			//0割を防ぐゼロならログがでて0のまま
			if (baseDamageUpperSpe + baseDamageBottomSpe == 0) {
				CBattle.Log(logStrSpe);
			} else {
				// Special half, computed the same way from special stats.
				baseSpe = (long)((double)baseDamageUpperSpe / (baseDamageUpperSpe + baseDamageBottomSpe) * baseDamageUpperSpe);
				logStrSpe = string.Format("基礎特殊 [{0}] = {1}", baseSpe, logStrSpe);
			}

			if (baseSpe < 0) {
				baseSpe = 0;
			}

			// 物理スコアと特殊スコアの平均値と、スマッシュ補正を乗算
			damage = (long)((basePhysic + baseSpe) * SmashBonus / 2);

			if (damage < 0) {
				damage = 0;
			}

			string ParamID = i_Context.m_Target.m_Param.GetParamID();
			string logStr = $"行動[{m_Param.m_ID}:{m_Param.GetName()}] -> 対象[{ParamID}:{i_Context.m_Target.m_Param.GetName()}]\n" +
							string.Format("((物理側[{0}] + 特殊側[{1}]) / 2 * スマッシュ補正[{2:f2}])\n", basePhysic, baseSpe, SmashBonus) +
							$"\n{logStrPhy}\n{logStrSpe}\n";

			//攻防補正
			float AtkCatVal = 0.0f;

			// Unlike the single-type paths, the multiplier starts at 0 and sums both attack buffs;
			// 1.0 is added only after scaling.
			AtkCatVal += m_StatusEffectMgr.GetPhyAtkAddition(true, false);
			AtkCatVal += m_StatusEffectMgr.GetSpeAtkAddition(true, false);

			float defCatVal = i_Context.m_Target.m_StatusEffectMgr.GetPhyDefAddition(true) + i_Context.m_Target.m_StatusEffectMgr.GetSpeDefAddition(true);

			var bDefThru1 = m_StatusEffectMgr.GetList().Count(x => x != null && x.m_SkillEffect.m_SkillEffectID == "def_thru_1" && (x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used)) > 0;
			var bDefThru2 = m_StatusEffectMgr.GetList().Count(x => x != null && x.m_SkillEffect.m_SkillEffectID == "def_thru_2" && (x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used)) > 0;

			// The bypass choice is an exclusive chain. def_thru_3 removes both bypassable
			// defenses; otherwise def_thru_1 removes only the physical one; otherwise def_thru_2
			// removes only the special one. With def_thru_1 and def_thru_2 both active, only the
			// physical part is removed.
			if ((m_StatusEffectMgr.GetList().Count(x => x != null && x.m_SkillEffect.m_SkillEffectID == "def_thru_3" && (x.m_ActiveState == CStatusEffect.ActiveState.Occ || x.m_ActiveState == CStatusEffect.ActiveState.Used)) > 0)) {
				defCatVal -= i_Context.m_Target.m_StatusEffectMgr.GetPhyDefAddition(true, true);
				defCatVal -= i_Context.m_Target.m_StatusEffectMgr.GetSpeDefAddition(true, true);
			} else if (bDefThru1) {
				defCatVal -= i_Context.m_Target.m_StatusEffectMgr.GetPhyDefAddition(true, true);
			} else if (bDefThru2) {
				defCatVal -= i_Context.m_Target.m_StatusEffectMgr.GetSpeDefAddition(true, true);
			}

			AtkCatVal -= defCatVal;

			// Buff differences are scaled by "atk_cat_multiple_coefficient", default 0.75. Attack
			// buffs 0.2 + 0.2 against defense 0.1 + 0.1 give 0.2 * 0.75 + 1.0 = 1.15.
			float coef = (float)DConstDef.GetFloat("atk_cat_multiple_coefficient", 0.75);
			string mixAtkLog = logStr + $"混合ダメージのため攻防補正変更 1.0 + {AtkCatVal * coef:F3} = 1.0 + {AtkCatVal:F3} * 混合攻防補正係数[{coef}]";
			AtkCatVal *= coef;
			AtkCatVal += 1.0f; // ここで1.0を加算する
			if (AtkCatVal < 0.0f) {
				AtkCatVal = 0.0f;
			}

			CBattle.Log(mixAtkLog);

			//個性補正
			float personalityVal = 1.0f;
			//暫定
			var ally = m_Param as CAllyParam;
			// Personality averages the two attacker traits and the two target traits, e.g. Spi 0.2
			// and Con 0.0 give +0.1.
			personalityVal += (ally.GetSpi() + ally.GetCon()) / 2.0f;

			//暫定
			var target = i_Context.m_Target.m_Param as CAllyParam;
			if (target != null) {
				personalityVal -= (target.GetCou() + target.GetRes()) / 2.0f;
			}

			if (personalityVal < 0.0f) {
				personalityVal = 0.0f;
			}

			return GetDamage(i_Context, damage, AtkCatVal, personalityVal);
		}

		/// <summary>
		/// 与えるダメージ計算
		/// </summary>
		/// <param name="i_Context"></param>
		/// <param name="i_BaseDamage"></param>
		/// <param name="i_AtkCatVal"></param>
		/// <param name="i_PersonalVal"></param>
		/// <returns></returns>
		long GetDamage(CHitContext i_Context, long i_BaseDamage, float i_AtkCatVal, float i_PersonalVal)
		{
			// Multiplies the base damage by the attack/defense, damage, personality, critical,
			// type, killer and skill-rate multipliers. Non-normal-attack skills then clamp the
			// total to the skill's limits, and finally the per-hit share and a luck-based random
			// factor are applied.
			long returnDamage = i_BaseDamage;

			//ダメージ補正を算出  ダメージ量が増えれば1.0を超え、減れば1.0以下になる
			float DmgVal = 1.0f;
			// The damage multiplier is 1 + the attacker's dealt bonus + the target's taken bonus,
			// floored at 0. For example, 0.2 and 0.1 give 1.3.
			DmgVal += m_StatusEffectMgr.GetDamageDealtAddition(true) + i_Context.m_Target.m_StatusEffectMgr.GetDamageTakenAddition(true);

			if (DmgVal < 0.0f) {
				DmgVal = 0.0f;
			}

			//タイプ補正を算出
			float typeVal = 1.0f;//与えるダメージ％（基本は1） * 被ダメージ％（基本は1）
			float typeComDmgAdd = 1.0f;  //タイプ共通与えダメバフ加算

			//攻撃者のタイプ共通補正
			DCharacterTypeData TypeData = DCharacterType.GetData(m_Param.m_TypeID);
			// typeComDmgAdd starts as 1 + the attacker type's common attack bonus + the attacker's
			// buff against the target's type.
			typeComDmgAdd += TypeData.m_pTypeAtkCom + m_StatusEffectMgr.GetCorrectCharacterTypeDealtAddition(true, i_Context.m_Target.m_Param.m_TypeID); //変更するバフを取得

			// The type matchup value comes from the attacker type's table keyed by the target
			// type; a missing entry leaves it at 1.0.
			if (TypeData.m_MagData.ContainsKey(i_Context.m_Target.m_Param.m_TypeID)) {
				typeVal = TypeData.m_MagData[i_Context.m_Target.m_Param.m_TypeID];
			}

			//受け手のタイプ共通補正
			TypeData = DCharacterType.GetData(i_Context.m_Target.m_Param.m_TypeID);
			// Subtracts the target type's common defense bonus and the target's taken-damage buff
			// for the skill's type. With a matchup of 1.5, attack bonus 0.1 and defense bonus
			// 0.05, typeVal becomes 1.5 * 1.05 = 1.575.
			typeComDmgAdd -= TypeData.m_pTypeDefCom + i_Context.m_Target.m_StatusEffectMgr.GetCorrectCharacterTypeTakenAddition(true, i_Context.m_SkillEffect.m_SkillParam.m_TypeID); //変更するバフを取得

			typeVal *= typeComDmgAdd;
			//クリティカル補正を算出
			float critiVal = 1;
			if (i_Context.m_Critical == true) {
				// The critical multiplier is the "critical_amplification" constant, parsed with
				// the invariant culture, times (1 + amplification buff floored at 0). A constant
				// of 1.5 with a 0.2 buff gives 1.8.
				DConstDefData wCirticalData = DConstDef.GetData("critical_amplification");    //ダメージ上昇 （1.5などの値が入る）
				float bufAdditon = 1.0f;    //クリティカル修正％バフ加算値
				bufAdditon += m_StatusEffectMgr.GetCriticalAmplificationAddition(true);
				bufAdditon = bufAdditon >= 0.0f ? bufAdditon : 0.0f;    //% 0.0 か 加算値
				critiVal = (float.Parse(wCirticalData.m_sValue, System.Globalization.CultureInfo.InvariantCulture) * bufAdditon); //クリティカルの威力
			}

			//キラー補正を算出
			float KillerPassiveVal = 1.0f + (float)i_Context.m_Killer;
			// The killer multiplier is 1 + the hit context's killer value, floored at 0.
			if (KillerPassiveVal < 0) {
				KillerPassiveVal = 0;
			}

			//スキル威力補正
			float skillRate = 1.0f;
			var effectValue = i_Context.m_SkillEffect == null ? 0.0f : i_Context.m_SkillEffect.m_EffectValue;
			float spDmgDealtAdd = 0.0f;
			// For any skill other than a normal attack, the rate is effect value / 100, raised by
			// the special-skill bonus when the skill is a special, with a floor of 0.1. An effect
			// value of 250 gives 2.5. Normal attacks keep 1.0.
			if (!(m_Param.m_UsingSkillParam is CNormalAttackParam)) {
				if (m_Param.m_UsingSkillParam.m_bSpecialSkill) {
					spDmgDealtAdd += m_StatusEffectMgr.GetSpecialSkillDmgDealtAddition(true);   //必殺技の場合威力補正を取得
				}

				skillRate = ( effectValue / 100.0f ) * ( 1.0f + spDmgDealtAdd );
				if (skillRate < 0.1f) {
					skillRate = 0.1f;
				}
			}
			// 与えるダメージの算出  総攻撃×各補正はかけ算
			long Damage = (long)(( i_BaseDamage * i_AtkCatVal * DmgVal * i_PersonalVal * critiVal * typeVal * KillerPassiveVal * skillRate ));

			// The product is truncated to long and floored at 0.
			if (Damage < 0) {
				Damage = 0;
			}

			string ParamID = i_Context.m_Target.m_Param.GetParamID();
			string log = "";
			log += string.Format("累計ダメージ値[{0}] = ", Damage) +
				   string.Format("基礎ダメージ[{0}] * ", i_BaseDamage) +
				   string.Format("攻防補正[{0:F3}] * ", Mathf.Floor(i_AtkCatVal * 1000) / 1000) +
				   string.Format("ダメージ補正[{0:F3}] * ", Mathf.Floor(DmgVal * 1000) / 1000) +
				   string.Format("個性補正[{0:F3}] * ", Mathf.Floor(i_PersonalVal * 1000) / 1000) +
				   string.Format("クリティカル補正[{0:F3}] * ", Mathf.Floor(critiVal * 1000) / 1000) +
				   string.Format("タイプ補正[{0:F3}] * ", Mathf.Floor(typeVal * 1000) / 1000) +
				   string.Format("キラー補正[{0:F3}] * ", Mathf.Floor(KillerPassiveVal * 1000) / 1000) +
				   string.Format("スキルor必殺技威力補正[{0:F3}]\n", Mathf.Floor(skillRate * 1000) / 1000);

			// Skill limits apply only to non-normal attacks. When a limit is hit, the log text is
			// replaced with the capped value.
			if (!(i_Context.m_SkillEffect.m_SkillParam is CNormalAttackParam)) {
				if (Damage > i_Context.m_SkillEffect.m_LimitedMax) {
					Damage = i_Context.m_SkillEffect.m_LimitedMax;
					log = string.Format("【ダメージ上限】累計ダメージ値[{0}]", Damage);
				}

				if (Damage < i_Context.m_SkillEffect.m_LimitedMin) {
					Damage = i_Context.m_SkillEffect.m_LimitedMin;
					log = string.Format("【ダメージ下限】累計ダメージ値[{0}]", Damage);
				}
			}

			//乱数加算
			uint random = (uint)Mathf.FloorToInt(( 0.9f + ( m_Param as CAllyParam ).GetLuc() ) * 100);
			// Luck shifts the low end of the random range: Luc 0 gives Rand(90, 105), Luc 0.05
			// gives Rand(95, 105), and the result is divided by 100. m_HitNum is 1-based, so hit 1
			// uses m_DamageRate[0]. With a total of 1000, a rate of 0.4 and a random factor of
			// 0.97, the hit deals 388.
			float addRandomNum = (float)CGameManager.m_BtlRand.Rand(random, 105) / 100.0f;
			//多段スキル攻撃ダメージ
			returnDamage = (long)(Damage * i_Context.m_SkillEffect.m_DamageRate[i_Context.m_SkillEffect.m_HitNum - 1] * addRandomNum);

			if (returnDamage < 0) {
				returnDamage = 0;
			}

			log += string.Format("HITダメージ[{0}] = ", returnDamage) +
				   string.Format("累計ダメージ値[{0}] * ", Damage) +
				   string.Format("各ヒット箇所毎のダメージ割合[{0:F2}] * ", i_Context.m_SkillEffect.m_DamageRate[i_Context.m_SkillEffect.m_HitNum - 1]) +
				   string.Format("乱数[{0:F2}]", addRandomNum);

			/*ログ*/
			CBattle.Log(log);

			return returnDamage;
		}

		/// <summary>
		/// Returns the critical chance as a percentage: (base rate + status buff + passive buff),
		/// each times 100 and summed, floored at 0, then multiplied by 1 + Dex. Base 0.05, status
		/// 0.1 and passive 0 give 15; Dex 0.2 makes it 18. The out values are returned for logging.
		/// </summary>
		public override float GetCriticalInceidence(bool i_ActOnly, out float o_Status, out float o_Passive, out float o_Personal)
		{
			//基本Crt率加算
			float baseCrt = m_Param.m_CriticalIncidence * 100;
			o_Status = (float)m_StatusEffectMgr.GetCriticalIncidenceAddition(i_ActOnly) * 100;    //クリティカル発生率バフ加算値追加
			o_Passive = (float)m_StatusEffectMgr.GetCriticalIncidenceAdditionPassive(i_ActOnly) * 100;    //パッシブクリティカル発生率バフ加算値追加
			var cirticalIncidence = baseCrt + o_Status + o_Passive;
			cirticalIncidence = cirticalIncidence >= 0.0f ? cirticalIncidence : 0.0f;   //% 0.0 か 加算値

			//暫定
			var ally = m_Param as CAllyParam;
			o_Personal = 1.0f + ally.GetDex();  //クリティカル発生率個性補正値追加
			cirticalIncidence *= o_Personal; //クリティカル発生率乗算値追加

			return cirticalIncidence;
		}

		/// <summary>
		/// Decides a critical hit for this unit against i_Target. baseCrt and typeComCrtAdd,
		/// computed from the record and the type table, appear only in the log text; the decision
		/// itself uses GetCriticalInceidence.
		/// </summary>
		public override bool CheckCritical(AbstractUnit i_Target)
		{
			//クリティカル発生率
			var baseCrt = m_Unit.m_Character.m_Heroine == 1 ? m_Unit.m_Character.m_HeroineData.m_pBasicCrtRate : m_Unit.m_Character.m_Data.m_pBasicCrtRate;
			baseCrt *= 100.0f;

			//タイプ補正を算出
			float typeComCrtAdd = 0.0f;
			var TypeData = DCharacterType.GetData(m_Param.m_TypeID);
			if (TypeData != null) {
				typeComCrtAdd = TypeData.m_pCrtRateVal * 100.0f; //変更するバフを取得
			}

			float status = 0.0f;
			float passive = 0.0f;
			float personalVal = 0.0f;
			// The percentage is multiplied by 100 to match the roll's scale, so 18% becomes 1800.
			var cirticalIncidence = (int)( GetCriticalInceidence(true, out status, out passive, out personalVal) * 100 );

			// 乱数を 1 ~ 10000 で生成するため + 1
			var randamVal = (int)CGameManager.m_BtlRand.Rand(9999) + 1;

			// The comparison is strict: with 1800, rolls below 1800 succeed and a roll of exactly
			// 1800 fails.
			bool Critical = cirticalIncidence > randamVal ? true : false;  //Rand()乱数取得

			string ParamID = m_Param.GetParamID();

			//暫定
			CBattle.Log($"クリティカル発生判定 [{ParamID}:{m_Param.GetName()}] 対象[{i_Target.m_Param.GetParamID()}:{i_Target.m_Param.GetName()}]\n" +
						$@"クリティカル発生率 " + string.Format("{0:F2}％ = ", cirticalIncidence * 0.01) +
						$@"(基本CRT率[{string.Format("{0:F2}", baseCrt)}] + " +
						$@"タイプ補正[{string.Format("{0:F2}", typeComCrtAdd)}] + " +
						$@"パッシブCRT効果[{string.Format("{0:F2}", passive)}] + " +
						$@"CRTバフ[{string.Format("{0:F2}", status)}]) * " +
						$"個性補正[{string.Format("{0:F2}", personalVal)}]\n" +
						$@"クリティカル抽選 {( Critical ? "成功" : "失敗" )}" +
						string.Format(" -> {0:F2}(％) : {1:F2}(乱数)", cirticalIncidence * 0.01, randamVal * 0.01));

			return Critical;
		}

		/// <summary>
		/// SP増加
		/// </summary>
		/// <param name="i_Target"></param>
		/// <param name="i_SkillParam"></param>
		/// <param name="i_HitNum">Hit毎に処理をまとめている 1 ~ _MaxHit</param>
		/// <param name="i_HitMax"></param>
		/// <param name="i_TargetNum"></param>
		/// <param name="i_Critical"></param>
		/// <param name="i_Overkill"></param>
		/// <returns></returns>
		public int GetSpDmgDealt(CEnemyUnit i_Target, AbstractSkillParam i_SkillParam, int i_HitNum, int i_HitMax, int i_TargetNum, bool i_Critical, bool i_Overkill)
		{
			// Returns 0 for a null target, for i_HitMax of 0 or less, or for i_HitNum outside
			// 1..i_HitMax. Every valid hit gets the same share, because i_HitNum is used only in
			// this check and in the log.
			if (i_Target == null) {
				return 0;
			}
			if (i_HitMax <= 0) {
				return 0;
			}
			if (i_HitNum <= 0 || i_HitNum > i_HitMax) {
				return 0;
			}

			var ParamID = i_Target.m_Param.GetParamID();
			string log = $"行動[{m_Param.m_ID}:{m_Param.GetName()}] -> 対象[{ParamID}:{i_Target.m_Param.GetName()}]\n";

			//暫定 要確認
			var own = m_Param;  //自分自身

			//(Table) SP獲得行動基礎値
			var actBaseVal = Mathf.Floor(i_SkillParam.m_SpBaseValue * 100) * 0.01f;

			//タイプ(味方) { spDealt } タイプ補正
			var typeData = DCharacterType.GetData(m_Param.m_TypeID);
			// A missing type row leaves the type coefficient at 1.
			var spTypeComDealtVal = typeData == null ? 1f : typeData.m_pSpAbsCom;

			//対象数(味方)
			var targetNumberComTable = new ReadOnlyCollection<float>(new[] { 1.0f, (float)DConstDef.GetFloat("sp_correct_area_all_target2", 0.5), (float)DConstDef.GetFloat("sp_correct_area_all_target3", 0.33), (float)DConstDef.GetFloat("sp_correct_area_all_target4", 0.25) });

			// The target-count table is indexed by i_TargetNum - 1, so i_TargetNum must be at
			// least 1. Counts above 4 use the fourth entry: with defaults, 1 target gives 1.0, 2
			// give 0.5 and 6 give 0.25.
			if (targetNumberComTable.Count < i_TargetNum) {
				i_TargetNum = targetNumberComTable.Count;   // 対象数が表以上の場合は最大数で計算する
			}
			var spTargetComCorrect = targetNumberComTable[i_TargetNum - 1];

			//獲得時SPバフ加算(味方) { spBonAdd(1) }
			float spGenAcqComAddition = (float)m_StatusEffectMgr.GetSpGenerateAddition(true);  // SP獲得（全発生時加算）の値を取得
			var spGenAcqComVal = 1.0f + spGenAcqComAddition;

			//パッシブ獲得時SPバフ加算(味方) { spBonAdd(1) }
			float spGenAcqComAdditionPassive = (float)m_StatusEffectMgr.GetSpGenerateAdditionPassive(true);    // SPパッシブバフ（全発生時加算）の値を取得
			var spGenAcqComValPassive = 1.0f + spGenAcqComAdditionPassive;

			//与ダメSP獲得時補正（敵）(味方) { EnemySpCoef }
			float spActDealtCecColCoef = (i_Target.m_Param as CEnemyParam).m_SpCoef;

			//クリティカルHitならば
			var spCritComCorect = i_Critical ? (float)DConstDef.GetFloat("sp_correct_crit", 2.0) : 1.0f;

			//オーバーキルならば
			var spOverkillCorrect = i_Overkill ? (float)DConstDef.GetFloat("sp_correct_overkill", 1.2f) : 1.0f;

			// All multipliers except the base value and the overkill correction are combined first
			// and floored at 0.
			float spDamageDealt = spTypeComDealtVal * spTargetComCorrect * spGenAcqComVal * spGenAcqComValPassive * spActDealtCecColCoef * spCritComCorect;
			if (spDamageDealt < 0.0f) {
				spDamageDealt = 0.0f;
			}

			// Then the base value and overkill correction are applied. Base 3.0 with every
			// multiplier at 1 gives 3.0; times 100 and floored that is 300, and with i_HitMax 3,
			// integer division gives 100 per hit.
			spDamageDealt *= actBaseVal * spOverkillCorrect;   // オーバーキル補正と基礎値をかける
			if (spDamageDealt < 0.0f) {
				spDamageDealt = 0.0f;
			}

			//(memo) SP値は100倍して小数点以下を切り捨てる
			var dmgDecSP = Mathf.FloorToInt(spDamageDealt * 100);

			// 最大ヒット数で割る
			dmgDecSP /= i_HitMax;

			log = log + $@"与ダメージ獲得SP({i_HitNum}Hit) [{dmgDecSP}] = ROUNDDOWN( max(0, SP獲得行動基礎値[{actBaseVal}] * " +
						$@"max(0, タイプ補正[{spTypeComDealtVal:F2}] * 全体・単体補正[{spTargetComCorrect:F2}] * SPバフ[{spGenAcqComVal:F2}] * パッシブSPバフ[{spGenAcqComValPassive:F2}] * 敵別与ダメSP補正[{spActDealtCecColCoef:F2}] * クリティカル補正[{spCritComCorect:F2}]) *" +
						$" オーバーキル補正[{spOverkillCorrect:F2}]), 2) / 最大ヒット数[{i_HitMax}]\n"
						+ "UnitID:" + m_ID + "\n";

			CBattle.Log(log);

			// The returned integer is the per-hit share, kept in the hundred-times scale.
			return dmgDecSP;
		}

		/// <summary>
		/// 被ダメージSP増加
		/// </summary>
		/// <param name="i_HitNum"></param>
		/// <returns></returns>
		public int GetSpDmgTaken(int i_HitNum)
		{
			//暫定 要確認
			var own = m_Param;

			//(Table) 被ダメージSP獲得基礎値
			var spTakenActBase = (float)DConstDef.GetFloat("sp_taken_acq_base", 5.0);

			//獲得時SPバフ加算(味方) { spBonAdd(1) }
			float spGenAcqComAddition = (float)m_StatusEffectMgr.GetSpGenerateAddition(true);  // SPバフの値を取得
			// SP gained when taking damage is the base constant "sp_taken_acq_base" (default 5)
			// times (1 + SP buff) * (1 + passive SP buff), with each product floored at 0.
			float spGenAcqComVal = 1.0f + spGenAcqComAddition;

			//パッシブ獲得時SPバフ加算(味方) { spBonAdd(1) }
			float spGenAcqComAdditionPassive = (float)m_StatusEffectMgr.GetSpGenerateAdditionPassive(true);    // パッシブSPバフの値を取得
			float spGenAcqComValPassive = 1.0f + spGenAcqComAdditionPassive;

			//被SP獲得固定値 { spTakenAdd }
			float spTakenActAdd = 0.0f;

			string Log = "";
			float DamageSP = 0.0f;
			// The first hit gets the full value: with no buffs, 5.0, which becomes 500 after
			// scaling. The fixed add term is 0 here.
			if (i_HitNum == 1) {
				DamageSP = spGenAcqComVal * spGenAcqComValPassive;
				if (DamageSP < 0.0f) {
					DamageSP = 0.0f;
				}

				DamageSP *= spTakenActBase;
				if (DamageSP < 0.0f) {
					DamageSP = 0.0f;
				}

				DamageSP += spTakenActAdd;
				if (DamageSP < 0.0f) {
					DamageSP = 0.0f;
				}

				Log = $"1Hit目 ROUNDDOWN(( " +
					  $"max(0 , 被SP獲得基礎値[{spTakenActBase:F2}] * " +
					  $"max(0 , SPバフ[{spGenAcqComVal:F2}] * パッシブSPバフ[{spGenAcqComValPassive:F2}])) + 固定値プラスマイナス[{spTakenActAdd:F2}]), 2)";
			} else {
				DamageSP = spGenAcqComVal * spGenAcqComValPassive;
				if (DamageSP < 0.0f) {
					DamageSP = 0.0f;      // 0止め
				}

				float spTakenActAddRate = 0.0f;   //未使用
				DamageSP = spTakenActBase * DamageSP + spTakenActAddRate;
				if (DamageSP < 0.0f) {
					DamageSP = 0.0f;      //0止め
				}

				// Later hits are damped by "sp_taken_hit_correct" (default 0.81) raised to the hit
				// number itself. Hit 2 gives 5 * 0.6561 = 3.28 (328), and hit 3 gives 5 * 0.531441
				// ≈ 2.657 (265).
				var hitNumMultipleCom = (float)DConstDef.GetFloat("sp_taken_hit_correct", 0.81);
				DamageSP *= Mathf.Pow(hitNumMultipleCom, (float)i_HitNum);

				if (DamageSP < 0.0f) {
					DamageSP = 0.0f;
				}

				Log = $"2Hit目以降 ROUNDDOWN(( " +
					  $"max(0 , 被SP獲得基礎値[{spTakenActBase:F2}] * max(0 , SPバフ[{spGenAcqComVal:F2}] * パッシブSPバフ[{spGenAcqComValPassive:F2}])) +" +
					  $" 固定値マイナス[{spTakenActAdd:F2}]) * POWER(HIT数補正[{hitNumMultipleCom:F2}], HIT数[{i_HitNum}]), 2)";
			}

			// The result is multiplied by 100 and floored, matching the scale of GetSpDmgDealt.
			int result = Mathf.FloorToInt(DamageSP * 100);

			Log = $"対象[{m_Param.m_ID}:{m_Param.GetName()}]被ダメージ獲得SP([{i_HitNum}Hit]) [{result}] = {Log}\n";

			CBattle.Log(Log);

			return result;
		}

		//一体通常攻撃予約
		public void ReserveNormalAttack(bool i_bAllAttack = false, bool i_ShowAllCancel = true, bool i_OrderLast = false, JsonNode i_ContinueData = null)
		{
			// The first reservation of the turn locks the rotation panel; later reservations leave
			// the lock as it is.
			var btlUiRotationPanelGroup = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
			if (btlUiRotationPanelGroup.m_bPanelLock == false) {
				//最初の通常攻撃予約時 パネルロック
				btlUiRotationPanelGroup.SetRotationLock();
			}

			var skillParam = new CNormalAttackParam(m_Param.m_NormalAttackID, this);
			var normalAtk = new CNormalAttack(skillParam, i_bAllAttack);

			//abnml_57の場合はターゲットをランダムな敵にする
			if (m_StatusEffectMgr.IsActInterceptState("abnml_57")) {
				foreach (var effectContext in normalAtk.m_SkillParam.m_Effects) {
					effectContext.m_SkillEffect.SetTargetRandomEnemy();
				}
			}

			// The command goes both into this unit's list, which CancelReservedAction later
			// deletes from, and into the battle action list, at the end when i_OrderLast is set.
			m_ReserveCmds.Add(normalAtk);

			if (i_OrderLast) {
				CBattle.m_Instance.m_Action.EntryLast(normalAtk);
			} else {
				CBattle.m_Instance.m_Action.Entry(normalAtk);
			}
			// Uses the same i_OrderLast flag, so a command placed at the end also takes the
			// highest free reservation number.
			SetReservedNo(i_OrderLast);

			m_RotationPanel.ShowActOrder();

			// A fresh reservation under exc_8 queues a second normal attack in the same position;
			// it shares this unit's single reservation number. Restored reservations skip this and
			// reapply saved targets instead.
			if (i_ContinueData == null) {
				// 行動制御：通常攻撃2回行動
				if (m_StatusEffectMgr.IsExist("exc_8")) {
					skillParam = new CNormalAttackParam(m_Param.m_NormalAttackID, this);
					normalAtk = new CNormalAttack(skillParam, i_bAllAttack);
					m_ReserveCmds.Add(normalAtk);

					if (i_OrderLast) {
						CBattle.m_Instance.m_Action.EntryLast(normalAtk);
					} else {
						CBattle.m_Instance.m_Action.Entry(normalAtk);
					}
				}
			} else {
				foreach (var (Value, Index) in skillParam.m_Effects.Select((Value, Index) => (Value, Index))) {
					// The saved "Targets" array is matched to the skill effects by position, so
					// its order must follow m_Effects.
					Value.m_SkillEffect.SetTarget(Value.m_SkillEffect.m_TargetID, i_ContinueData["Targets"][Index]);
				}
			}

			m_RotationPanel.GetComponent<CBtlUiRotationPanel>().ShowReserveAction(BattleDefine.SkillGenre.Normal);

			if (i_ShowAllCancel == true) {
				var canvas = CBattleUI.m_Instance.m_BtlUiAllCancelButton;
				if (canvas != null) {
					canvas.Show();
				}
			}

			// The tutorial callback fires at most once and is cleared right after being invoked.
			CBattleTutorial.m_Instance.m_ReservedCB?.Invoke();
			CBattleTutorial.m_Instance.m_ReservedCB = null;

			// Every ally's combination icon is refreshed, because IsActImpossibleCombinationSkill
			// excludes any unit holding a reservation number.
			foreach (var Unit in CUnitManager.m_Instance.m_AllyUnits) {
				var Ally = Unit as CAllyUnit;
				Ally?.m_RotationPanel.ApplyCombinationSkillIcon();
			}
		}

		public bool ReserveCharmAttack()
		{
			// Reserves a normal attack only if some other front-row unit exists, and reports
			// whether one was reserved; the cancel-all button is not shown.
			var front = CUnitManager.m_Instance.GetTmpFrontUnit();
			// 他にキャラがいるかチェック
			front.Remove(this);
			if (front.Any()) {
				ReserveNormalAttack(false, false);
				return true;
			}

			return false;
		}

		//アクティブスキル予約
		public void ReserveActiveSkill(CActiveSkillParam i_ActiveSkillParam, bool i_Continue = false)
		{
			// ロック
			var btlUiRotationPanelGroup = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
			if (btlUiRotationPanelGroup.m_bPanelLock == false) {
				btlUiRotationPanelGroup.SetRotationLock();
			}

			var ally = m_Param as CAllyParam;

			// The active skill is always entered in normal order (never last) and takes the lowest
			// free reservation number.
			var activeSkill = new CActiveSkill(i_ActiveSkillParam);
			m_ReserveCmds.Add(activeSkill);

			CBattle.m_Instance.m_Action.Entry(activeSkill);
			SetReservedNo();

			m_RotationPanel.ShowActOrder();
			m_RotationPanel.GetComponent<CBtlUiRotationPanel>().ShowReserveAction(BattleDefine.SkillGenre.Active);
			CBattleUI.m_Instance.m_BtlUiAllCancelButton.Show();

			foreach (var Unit in CUnitManager.m_Instance.m_AllyUnits) {
				var Ally = Unit as CAllyUnit;
				Ally?.m_RotationPanel.ApplyCombinationSkillIcon();
			}
		}

		//必殺技予約
		public void ReserveSpecialSkill()
		{
			// ロック
			var btlUiRotationPanelGroup = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
			if (btlUiRotationPanelGroup.m_bPanelLock == false) {
				btlUiRotationPanelGroup.SetRotationLock();
			}

			// Wraps the ally's special skill param in a new command; the rest follows the same
			// lock, queue, number and panel steps as the other reservations.
			var specialSkill = new CSpecialSkill((m_Param as CAllyParam).m_SpecialSkill);
			m_ReserveCmds.Add(specialSkill);

			CBattle.m_Instance.m_Action.Entry(specialSkill);
			SetReservedNo();

			m_RotationPanel.ShowActOrder();
			m_RotationPanel.GetComponent<CBtlUiRotationPanel>().ShowReserveAction(BattleDefine.SkillGenre.Special);
			CBattleUI.m_Instance.m_BtlUiAllCancelButton.Show();

			foreach (var Unit in CUnitManager.m_Instance.m_AllyUnits) {
				var Ally = Unit as CAllyUnit;
				Ally?.m_RotationPanel.ApplyCombinationSkillIcon();
			}
		}

		//合体技予約
		public void ReserveCombinationSkill(CCombinationSkillParam i_CombinationSkillParam, List<CAllyUnit> i_CombiUnits)
		{
			// ロック
			var btlUiRotationPanelGroup = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
			if (btlUiRotationPanelGroup.m_bPanelLock == false) {
				btlUiRotationPanelGroup.SetRotationLock();
			}

			var ally = m_Param as CAllyParam;

			CSkillCommand combiSkill = null;
			// A combination whose effect row names a special effect ID becomes a
			// CCombinationSkillSp; a missing row or an empty ID gives a CCombinationSkillSimple.
			var combiEffectData = DSkillCombinationEffect.GetData(i_CombinationSkillParam.m_CombinationID);
			string specialEffectID = combiEffectData == null ? "" : combiEffectData.m_sSpecialEffectID;
			if (specialEffectID == "") {
				combiSkill = new CCombinationSkillSimple(i_CombinationSkillParam, i_CombiUnits);
			} else {
				combiSkill = new CCombinationSkillSp(i_CombinationSkillParam, i_CombiUnits, specialEffectID);
			}

			// The action list gets the shared command once. Each partner's own list also receives
			// it below, so cancelling from any participant can find it.
			CBattle.m_Instance.m_Action.Entry(combiSkill);
			m_ReserveCmds.Add(combiSkill);
			// The number is set before the partner loop, so every partner copies this unit's final
			// reservation number.
			SetReservedNo();

			//実行ユニットの表示更新
			m_RotationPanel.ShowActOrder();
			m_RotationPanel.GetComponent<CBtlUiRotationPanel>().ShowReserveAction(BattleDefine.SkillGenre.Combination);

			//他のユニットに反映
			foreach (var unit in i_CombiUnits) {
				if (unit != this) {
					unit.m_ReserveCmds.Add(combiSkill);
					unit.m_ReservedNo = m_ReservedNo;
					unit.m_RotationPanel.ShowActOrder(unit.m_ReservedNo);

					var combiUnitPanel = unit.m_RotationPanel.GetComponent<CBtlUiRotationPanel>();
					combiUnitPanel.ShowReserveAction(BattleDefine.SkillGenre.Combination);

					//ショートカットアイコンを消して予約済み表記を出す
					combiUnitPanel.ShowReserved();
					// Partners lose their skill shortcuts and show a reserved marker, since they
					// cannot be reserved separately while committed to this combination.
					combiUnitPanel.HiddenSkillShortcut();
				}
			}

			CBattleUI.m_Instance.m_BtlUiAllCancelButton.Show();

			foreach (var Unit in CUnitManager.m_Instance.m_AllyUnits) {
				var Ally = Unit as CAllyUnit;
				Ally?.m_RotationPanel.ApplyCombinationSkillIcon();
			}
		}

		//ローテーションスキル予約
		public void ReserveRotationSkill()
		{
			// Returns without reserving when the unit is dead or temporarily dead, when any of the
			// listed abnormal states is present, or when the rotation skill cannot be used yet.
			// This path takes no panel lock and no reservation number.
			var ally = m_Param as CAllyParam;

			if (ally.IsDead() || ally.IsDeadTmp()) {
				return;
			}

			//ローテーションスキルを使用できないアブノーマル行動制御
			if (m_StatusEffectMgr.IsActInterceptState("abnml_106") ||
				m_StatusEffectMgr.IsActInterceptState("abnml_43") ||
				m_StatusEffectMgr.IsActInterceptState("abnml_85") ||
				m_StatusEffectMgr.IsActInterceptState("abnml_78") ||
				m_StatusEffectMgr.IsExist("abnml_36") ||
				m_StatusEffectMgr.IsActInterceptState("abnml_64") ||
				m_StatusEffectMgr.IsExist("abnml_57") ||
				m_StatusEffectMgr.IsExist("abnml_50")) {

				return;
			}

			if (!ally.m_RotationSkill.CanUse()) {
				return;
			}

			m_RotationPanel.ShowReserveAction(BattleDefine.SkillGenre.Rotation);

			var rotationSkill = new CRotationSkill(ally.m_RotationSkill);
			// Stored apart from m_ReserveCmds, so cancelling reservations leaves the rotation
			// skill in the action list.
			m_ReserveRSkillCmd = rotationSkill;
			CBattle.m_Instance.m_Action.Entry(rotationSkill);
		}

		public void CancelReservedAction()
		{
			// Reservations made under abnml_57 cannot be cancelled by this method.
			if (m_StatusEffectMgr.IsActInterceptState("abnml_57")) {
				return;
			}

			List<CAllyUnit> units = new List<CAllyUnit>();
			units.Add(this);

			//合体技だったらそのキャラも追加する
			foreach (var comSkillSp in m_ReserveCmds.Where(x => x is CCombinationSkillSp)) {
				// Partners of any reserved combination command, both kinds, are cancelled together
				// with this unit.
				units.AddRange(( comSkillSp as CCombinationSkillSp ).GetUnitList().Where(x => x != this));
			}

			foreach (var combiSkillSimple in m_ReserveCmds.Where(x => x is CCombinationSkillSimple)) {
				units.AddRange(( combiSkillSimple as CCombinationSkillSimple ).GetUnitList().Where(x => x != this));
			}

			//各ユニットの予約を取り消す
			foreach (var unit in units) {
				for (var i = 0; i < m_ReserveCmds.Count; ++i) {
					// Each unit's queued commands are removed from the action list before its own
					// list is cleared and its panel reset.
					CBattle.m_Instance.m_Action.Delete(unit.m_ReserveCmds[i]);
				}
				unit.m_ReserveCmds.Clear();
				unit.m_RotationPanel.CancelReservedAction();
				unit.m_RotationPanel.ShowSkillShortcut();
				unit.m_RotationPanel.HiddenActOrder();
			}

			//予約しているキャラが一キャラもいなかったら全取り消しボタンを非表示
			if (CUnitManager.m_Instance.GetTmpFrontUnit().Where(x => x != null && x.m_ReserveCmds.Count > 0).Count() == 0) {
				//全取り消しボタンのOff
				CBattleUI.m_Instance.m_BtlUiAllAttackButton.Enable();
				CBattleUI.m_Instance.m_BtlUiAllCancelButton.Hidden();
			}

			// 予約がローテーションスキルのみなら、ローテーションロックを解除する
			if (CBattle.m_Instance.m_Action.IsReservedOnlyRotationSkill() == true &&
				CUnitManager.m_Instance.m_bDecisionRotation == false) {
				CBattle.m_Instance.GetBtlUiRotationPanelGroup().DelRotationLock();
			}

			// 味方に予約がないとき
			var bSetting = true;
			foreach (var Unit in CUnitManager.m_Instance.GetTmpFrontUnit()) {
				// A second check that ignores units under abnml_57: if no other front unit holds a
				// real reservation, the cancel-all button is hidden.
				if (Unit != null && !Unit.m_StatusEffectMgr.IsActInterceptState("abnml_57")) {
					if (Unit.IsReserved()) {
						bSetting = false;
						break;
					}
				}
			}

			if (bSetting) {
				// 全取り消しボタン非表示
				CBattleUI.m_Instance.m_BtlUiAllCancelButton.Hidden();
			}

			foreach (var Unit in CUnitManager.m_Instance.m_AllyUnits) {
				var Ally = Unit as CAllyUnit;
				Ally?.m_RotationPanel.ApplyCombinationSkillIcon();
			}
		}

		//行動予約されているか
		public bool IsReserved()
		{
			//ローテーションスキルは無視する
			foreach (var abstractCmd in m_ReserveCmds) {
				// Null entries and rotation-skill commands do not count as a reservation.
				if (abstractCmd != null && !(abstractCmd is CRotationSkill)) {
					return true;
				}
			}

			return false;
		}

		protected override IEnumerator _PlayKnockback()
		{
			//現在のスケールを取得
			var scale = new Vector3(m_SkeletonAnimation.skeleton.ScaleX, Mathf.Abs(m_SkeletonAnimation.skeleton.ScaleY), 1.0f);
			var posAdj = new Vector3(0.0f, 0.0f, 0.0f);
			PlayEffect("cmn_hit_smash", "center", scale, posAdj, CBattle.m_BtlSpeed);

			Play("dmg_a", false);
			// The damage animation plays once, and the looping idle is queued to follow it.
			PlayAdd("idle_a", true);

			//4fr待つ
			float waitTime = 4.0f / SelbeDex.CSystem.GetFps() / CBattle.m_BtlSpeed;
			// Frame waits are converted to real seconds from the system FPS and battle speed: 4
			// frames at 60 fps and speed 2 is about 0.033 s. WaitForSecondsRealtime ignores
			// Time.timeScale.
			yield return new WaitForSecondsRealtime(waitTime);

			var pos = m_Spine.transform.position;
			pos.x += 3.5f;

			// The unit is pushed 3.5 units along x, then after six more frames moved back by the
			// same amount to its starting x.
			m_Spine.transform.position = pos;


			//6fr待つ
			waitTime = 6.0f / SelbeDex.CSystem.GetFps() / CBattle.m_BtlSpeed;
			yield return new WaitForSecondsRealtime(waitTime);

			pos.x += -1.0f * 3.5f;

			m_Spine.transform.position = pos;
		}

		/// <summary>
		/// 行動予約番号設定
		/// </summary>
		/// <param name="i_OrderLast"></param>
		/// <returns></returns>
		void SetReservedNo(bool i_OrderLast = false)
		{
			// Marks which numbers front-row units already hold, this unit's own current number
			// included. A held number must not exceed the front-row count, because it is used as
			// an array index.
			var units = CUnitManager.m_Instance.GetTmpFrontUnit();
			var resvNo = new bool[units.Count];
			foreach (var (Value, Index) in units.Select((Value, Index) => (Value, Index))) {
				if (Value != null && Value.m_ReservedNo > 0) {
					resvNo[Value.m_ReservedNo - 1] = true;
				}
			}

			//行動予約番号を設定する 1~
			if (i_OrderLast) {
				for (var i = resvNo.Length - 1; i >= 0; --i) {
					if (resvNo[i] == false) {
						m_ReservedNo = i + 1;
						break;
					}
				}
			} else {
				for (var i = 0; i < resvNo.Length; ++i) {
					if (resvNo[i] == false) {
						m_ReservedNo = i + 1;
						break;
					}
				}
			}
		}

		/// <summary>
		/// この対象は合体技の発動条件から除外される。
		/// </summary>
		/// <returns></returns>
		public override bool IsActImpossibleCombinationSkill()
		{
			//行動不能と合体技のみ不能なアブノーマルがある
			if (m_Param.IsDead() ||
				IsActImpossible() ||
				m_StatusEffectMgr.IsExist("abnml_50") ||
				m_StatusEffectMgr.IsExist("abnml_36") ||
				m_StatusEffectMgr.IsActInterceptState("abnml_57") ||
				m_StatusEffectMgr.IsActInterceptState("abnml_113") ||
				!CUnitManager.m_Instance.GetTmpFrontUnit().Contains(this) ||
				m_ReservedNo > 0) {
				// The unit is excluded when dead, unable to act, under any listed abnormal state,
				// outside the front row, or already holding a reservation number.
				return true;
			} else {
				return false;
			}
		}

		/// <summary>
		/// バトル中の行動実績
		/// </summary>
		public class Achievement
		{
			/// <summary>
			/// 使用必殺技の合計回数
			/// </summary>
			public long m_UsedSpSkillCount { get; set; }

			/// <summary>
			/// 使用ローテーションスキルの合計回数
			/// </summary>
			public long m_UsedRSkillCount { get; set; }

			/// <summary>
			/// 使用アクティブスキルの合計回数
			/// </summary>
			public long m_UsedASkillCount { get; set; }

			/// <summary>
			/// 使用通常攻撃の合計回数
			/// </summary>
			public long m_UsedNormalAtkCount { get; set; }

			/// <summary>
			/// 与えた最大ダメージ
			/// </summary>
			public long m_MaxDamage { get; set; }

			/// <summary>
			/// All five keys are read unconditionally, and they are the same keys GetData writes,
			/// so a saved dictionary round-trips.
			/// </summary>
			public void SetData(JsonNode i_Json)
			{
				m_UsedSpSkillCount = i_Json["ss_count"].Get<long>();
				m_UsedRSkillCount = i_Json["rs_count"].Get<long>();
				m_UsedASkillCount = i_Json["as_count"].Get<long>();
				m_UsedNormalAtkCount = i_Json["normal_count"].Get<long>();
				m_MaxDamage = i_Json["atack_max"].Get<long>();
			}

			public Dictionary<string, object> GetData()
			{
				var data = new Dictionary<string, object>() {
				{ "ss_count", m_UsedSpSkillCount },
				{ "rs_count", m_UsedRSkillCount },
				{ "as_count", m_UsedASkillCount },
				{ "normal_count", m_UsedNormalAtkCount },
				{ "atack_max", m_MaxDamage }
				};
				return data;
			}
		}

		//合体技判定用
		public struct ArgsCombinationTrg
		{
			/// <summary>
			/// The unit being checked; slot 0 is the executing unit.
			/// </summary>
			public CAllyUnit m_Unit;  // ユニット
			/// <summary>
			/// True when this participant blocks the combination.
			/// </summary>
			public bool m_Ng;       // 除外チェック
		}
	}
}
