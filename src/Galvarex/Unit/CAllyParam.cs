/*
 * Holds an ally unit's battle parameters: base stats and ranks read from heroine or character
 * master data, the skill parameter objects, and an SP gauge. A constructor fills the stats through
 * SetHeroineData or SetCharacterData, picking one by whether m_Heroine equals 1. SetSkill then
 * builds the active, support, rotation, special and passive skills, either from master data or
 * from the battle unit record. SetData and SetSkillData overwrite HP, SP and skill timers from
 * JSON by list position, so the skill lists must already exist in the matching order. During
 * battle, AddSP and SetSpAdditionalTmp move SP in gauge steps, and the two cool-time updates
 * advance skill timers unless certain status effects are active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvarex.Battle.Skill;
using Galvarex.Game;
using Galvarex.MD;
using UnityEngine;
using Galvarex.Battle;
using Galvarex.Battle.UI;
using SelbeDex.Json;

namespace Galvarex.Unit
{
	/// <summary>
	/// Ally-side parameter set built on CCommonParam. It adds six personal ranks, SP state and the
	/// skill collections, and reaches its own unit by casting m_Unit to CAllyUnit.
	/// </summary>
	public class CAllyParam : CCommonParam
	{
		/// <summary>
		/// Size of one SP gauge segment. AddSP and SetSpAdditionalTmp round a total up to the next
		/// multiple of this value when its remainder falls in 9900..9999, so 19950 becomes 20000.
		/// </summary>
		public const int SP_GAUGE_MAX = 10000;
		/// <summary>
		/// Default SP ceiling of three gauges (30000 / 10000 = 3). SetSkill replaces m_SpMax with
		/// the special skill's m_MaxSp times 100 only when it finds a special skill.
		/// </summary>
		public const int SP_MAX = 30000;

		// ターン経過数.
		public int m_Turn;
		// 英雄区分.
		public int m_Heroine	{ get; protected set; }
		// キャラクターレベル.
		public int m_Lv			{ get; private set; }
		// キャラクターレベルMAX.
		public int m_LvMax		{ get; }
		// 再生数.
		public int m_Rebuild	{ get; protected set; }
		// エクス.
		public int m_ExLv		{ get; private set; }


		// SP補正.
		public int			m_SpDealtCorrection		{ get; private set; }


		// 精神.
		private int m_Spi{ get; set; }
		// 知略.
		private int m_Cou{ get; set; }
		// 命中.
		private int m_Con{ get; set; }
		// 回避.
		private int m_Res{ get; set; }
		// 技量.
		private int m_Dex{ get; set; }
		// 幸運.
		private int m_Luc{ get; set; }


		// 球体覇気付与量.
		public float        m_Sphere        { get; private set; }
		// SP.
		public int          m_Sp			{ get; private set; }
		// SP(UIで使用).
		public int          m_SpUI         	{ get; set; }
		// SP最大値.
		public int          m_SpMax        { get; private set; } = SP_MAX;
		// 新規追加SP.
		public int          m_SpAdditionalTmp	{ get; private set; }


		// アクティブスキルリスト.
		public List<CActiveSkillParam> m_ActiveSkill { get; protected set; } = new List<CActiveSkillParam>();
		// サポートスキルリスト.
		public List<CSupportSkillParam> m_SupportSkill { get; protected set; } = new List<CSupportSkillParam>();
		// コンビネーションスキルリスト.
		public List<CCombinationSkillParam> m_CombinationSkill { get; private set; }
		// 回転スキル.
		public CRotationSkillParam m_RotationSkill { get; private set; }
		// 特技スキル.
		public CSpecialSkillParam m_SpecialSkill { get; protected set; }


		/////////////////////////////////////////////////////

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="i_Unit">ユニット.</param>
		/// <param name="i_SrcData">原始データ.</param>
		public CAllyParam(CAllyUnit i_Unit, CBattleData.CUnit i_SrcData) : base(i_Unit, i_Unit.m_ID, i_Unit.m_BaseID)
		{
			// Both constructors start from the same defaults: SP correction 1, level 1 with a cap
			// of 50, SP at zero with no pending addition, and an empty combination list that this
			// class never adds to.
			m_SpDealtCorrection		= 1;
			m_Lv		= 1;
			m_LvMax		= 50;
			m_SpMax		= SP_MAX;
            ResetSP();
            m_SpAdditionalTmp = 0;
            m_CombinationSkill	= new List<CCombinationSkillParam>();


			// An m_Heroine value of 1 selects heroine master data. Any other value, including 0,
			// selects character data.
			m_Heroine = i_SrcData.m_Character.m_Heroine;
			if (m_Heroine == 1)
			{
				// 英雄データ設定.
				SetHeroineData(i_SrcData.m_Character.m_HeroineData, i_SrcData.m_Character.m_HeroineSettingData);
			}
			else
			{
				// キャラクターデータ設定.
				SetCharacterData(i_SrcData.m_Character.m_Data, i_SrcData.m_Character.m_SettingData);
			}

			// Level is taken from the battle record after the data setter has run; the setters do
			// not touch m_Lv.
			m_Lv = i_SrcData.m_Character.m_Lv;
			
			// These stats overwrite what SetHeroineData or SetCharacterData just filled in, so the
			// record's current max plus its enhanced and intimacy bonuses is what is kept. For
			// example, 1200 + 150 + 30 gives an m_HpMax of 1380. The HP bonuses are cast to long,
			// so that sum is done in 64 bits.
			m_HpMax			= i_SrcData.m_Character.m_CurrentHpMax		+ (long)i_SrcData.m_Character.m_EnhancedHp		+ (long)i_SrcData.m_Character.m_IntimacyHp;
			m_PhyAtk		= i_SrcData.m_Character.m_CurrentPhyAtkMax	+ i_SrcData.m_Character.m_EnhancedPhyAtk	+ i_SrcData.m_Character.m_IntimacyPhyAtk;
			m_SpeAtk		= i_SrcData.m_Character.m_CurrentSpeAtkMax	+ i_SrcData.m_Character.m_EnhancedSpeAtk	+ i_SrcData.m_Character.m_IntimacySpeAtk;
			m_PhyDef		= i_SrcData.m_Character.m_CurrentPhyDefMax	+ i_SrcData.m_Character.m_EnhancedPhyDef	+ i_SrcData.m_Character.m_IntimacyPhyDef;
			m_SpeDef		= i_SrcData.m_Character.m_CurrentSpeDefMax	+ i_SrcData.m_Character.m_EnhancedSpeDef	+ i_SrcData.m_Character.m_IntimacySpeDef;
            // Rebuild count and Ex level are set only here, from the battle record; the other
            // constructor does not set them.
            m_Rebuild = i_SrcData.m_Character.m_Rebuild;
            m_ExLv = i_SrcData.m_Character.m_ExLv;

            // HP and its UI copy start full, using GetHpMax after the sums above. SetUIStatus then
            // syncs the UI values, which includes copying m_Sp into m_SpUI.
            m_Hp = m_HpUI = GetHpMax();
			SetUIStatus();

		}

		/// <summary>
		/// コンストラクタ.
		/// </summary>
		/// <param name="i_Unit">ユニット.</param>
		/// <param name="i_ID">ID.</param>
		/// <param name="i_BaseID">BaseID.</param>
		/// <param name="i_Heroine">英雄かどうか.</param>
		public CAllyParam(CAllyUnit i_Unit, string i_ID, string i_BaseID, int i_Heroine) : base(i_Unit, i_ID, i_BaseID)
		{
			// Builds the object without a battle record. The heroine flag is passed in, and master
			// data is looked up by ID instead of being read from a record.
			m_Heroine	= i_Heroine;
			m_SpDealtCorrection		= 1;
			m_Lv		= 1;
			m_LvMax		= 50;
			m_SpMax		= SP_MAX;
			ResetSP();
			m_SpAdditionalTmp	= 0;
			m_CombinationSkill	= new List<CCombinationSkillParam>();


			if (m_Heroine==1)
			{
				// 英雄データ設定.
				DHeroineData data = DHeroine.GetData(m_BaseID);
				// Setting data is keyed by m_ID, while the base data is keyed by m_BaseID.
				DHeroineSettingData setting_data = DHeroineSetting.GetData(m_ID);
				SetHeroineData(data, setting_data);
			}
			else
			{
				// キャラクターデータ設定.
				DCharacterData data = DCharacter.GetData(m_BaseID);
				DCharacterSettingData setting_data = DCharacterSetting.GetData(m_ID);
				SetCharacterData(data, setting_data);
			}

			// Stats stay exactly as the data setter left them, so level stays 1 and no enhanced or
			// intimacy bonuses are added.
			m_Hp = m_HpUI = GetHpMax();
			SetUIStatus();

		}

		/// <summary>
		/// 英雄固有データ設定.
		/// </summary>
		/// <param name="i_Data">原始データ.</param>
		/// <param name="i_SettingData">原始データ.</param>
		public void SetHeroineData(DHeroineData i_Data, DHeroineSettingData i_SettingData)
		{
			// With no data, only the type, the attack category and a 0.05 critical rate are set.
			// The type lookup below still runs for that fixed type, so its rate is added on top of
			// 0.05.
			if (i_Data==null)
			{
				m_TypeID		= "type_braver";
				m_AtkCategory	= BattleDefine.AtkCategory.Physical;
				m_CriticalIncidence = 0.05f;
			}
			else
			{
				// キャラ固有.
				{
					//属性.
					m_KindID = i_Data.m_sKindID;
					//陣営.
					m_TypeID = i_Data.m_sTypeID;
					//性別.
					m_SexID = i_Data.m_sSexID;

					//球体覇気.
					m_Sphere = i_Data.m_iSphBasicVal;

					//会心.
					m_CriticalIncidence += i_Data.m_pBasicCrtRate;

					// 精神.
					m_Spi = i_Data.m_iSpi;
					// 知略.
					m_Cou = i_Data.m_iCou;
					// 命中.
					m_Con = i_Data.m_iCon;
					// 回避.
					m_Res = i_Data.m_iRes;
					// 技量.
					m_Dex = i_Data.m_iDex;
					// 幸運.
					m_Luc = i_Data.m_iLuc;
					// ステータス.
					m_HpMax		= i_Data.m_iHpMax;
                    // HP and its UI copy are set to the master max here, so a call to this method
                    // after damage also refills HP.
                    m_Hp = m_HpUI = i_Data.m_iHpMax;
					m_PhyAtk	= i_Data.m_iPhyAtkMax;
					m_SpeAtk	= i_Data.m_iSpeAtkMax;
					m_PhyDef	= i_Data.m_iPhyDefMax;
					m_SpeDef	= i_Data.m_iSpeDefMax;
				}

				// 属性.
				if (i_Data.m_Align != null)
				{
					// A non-null alignment list replaces the array with a new one of the same
					// length; a null list leaves the earlier array in place. Heroine data supplies
					// the main and sub IDs through m_sMain and m_sSub.
					m_AlignmentID = new Alignment[i_Data.m_Align.Length];
					for (var i = 0; i < m_AlignmentID.Length; ++i)
					{
						m_AlignmentID[i].m_MainID	= i_Data.m_Align[i].m_sMain;
						m_AlignmentID[i].m_SubID	= i_Data.m_Align[i].m_sSub;
					}
				}

				// 特性.
				if (i_Data.m_sPecID != null)
				{
					// The IDs are copied into a new array, so later writes to m_PeculiarID's
					// elements do not change the master data's array.
					m_PeculiarID = new String[i_Data.m_sPecID.Length];
					Array.Copy(i_Data.m_sPecID, m_PeculiarID, i_Data.m_sPecID.Length);
				}

				// 役割属性.
				if (i_Data.m_Role != null)
				{
					// Only each role entry's ID is kept, in source order.
					m_RoleID = new string[i_Data.m_Role.Length];
					for (var i = 0; i < i_Data.m_Role.Length; ++i)
					{
						m_RoleID[i] = i_Data.m_Role[i].m_sID;
					}
				}

				// 作者.
				m_AuthorID = i_Data.m_sAutID;

				// 攻撃区分.
				if (i_Data.m_sAtkCat == DCharacterDefine.DMG_CATEGORY_PHYSICAL)
				{
					m_AtkCategory = BattleDefine.AtkCategory.Physical;
				}
				else if (i_Data.m_sAtkCat == DCharacterDefine.DMG_CATEGORY_SPECIAL)
				{
					m_AtkCategory = BattleDefine.AtkCategory.Special;
				}
				else if (i_Data.m_sAtkCat == DCharacterDefine.DMG_CATEGORY_MULTIPLE)
				{
					m_AtkCategory = BattleDefine.AtkCategory.Multiple;
				}
				else if (i_Data.m_sAtkCat == DCharacterDefine.DMG_CATEGORY_HERESY)
				{
					m_AtkCategory = BattleDefine.AtkCategory.Heresy;
				}
				else
				{
					// A category string that matches none of the four constants falls back to
					// Multiple, the same result as the explicit multiple case.
					m_AtkCategory = BattleDefine.AtkCategory.Multiple;
				}
			}

			// キャラクタータイプ固有.
			DCharacterTypeData typeData = DCharacterType.GetData(m_TypeID);
			// The type's critical rate is added after the base rate. For example, a base of 0.05
			// plus a type rate of 0.03 adds 0.08 to whatever m_CriticalIncidence held before this
			// call. Heroine rarity comes from the settings data below, not from i_Data.
			if (typeData != null)
			{
				//会心.
				m_CriticalIncidence += typeData.m_pCrtRateVal;
			}

			// 設定データ.
			if (i_SettingData != null)
			{
				//レアリティ.
				m_Rarity = i_SettingData.m_sRarityID;
				// 名前.
				m_Name = i_SettingData.m_sName;
				// 声優.
				m_VoiceActorID = i_SettingData.m_sVoActID;
				// イラストレーター.
				m_IllustratorID = i_SettingData.m_sIllustratorID;
			}

		}

		/// <summary>
		/// キャラ固有データ設定.
		/// </summary>
		/// <param name="i_Data">原始データ.</param>
		/// <param name="i_SettingData">原始データ.</param>
		public void SetCharacterData(DCharacterData i_Data, DCharacterSettingData i_SettingData)
		{
			// Follows the same steps as SetHeroineData, with three differences: rarity is read
			// from the character data rather than the settings, alignment uses m_sID and m_sSubID,
			// and role entries use m_ID.
			if (i_Data==null)
			{
				m_TypeID		= "type_braver";
				m_AtkCategory	= BattleDefine.AtkCategory.Physical;
				m_CriticalIncidence = 0.05f;
			}
			else
			{
				// キャラ固有.
				{
					//属性.
					m_KindID = i_Data.m_sKindID;
					//陣営.
					m_TypeID = i_Data.m_sTypeID;
					//性別.
					m_SexID = i_Data.m_sSexID;

					//レアリティ.
					m_Rarity = i_Data.m_sRarityID;

					//球体覇気.
					m_Sphere = i_Data.m_iSphBasicVal;

					//会心.
					m_CriticalIncidence += i_Data.m_pBasicCrtRate;

					// 精神.
					m_Spi = i_Data.m_iSpi;
					// 知略.
					m_Cou = i_Data.m_iCou;
					// 命中.
					m_Con = i_Data.m_iCon;
					// 回避.
					m_Res = i_Data.m_iRes;
					// 技量.
					m_Dex = i_Data.m_iDex;
					// 幸運.
					m_Luc = i_Data.m_iLuc;
					// ステータス.
					m_HpMax		= i_Data.m_iHpMax;
					// Like the heroine path, this resets current HP and its UI copy to the master
					// max.
					m_Hp = m_HpUI = i_Data.m_iHpMax;
					m_PhyAtk	= i_Data.m_iPhyAtkMax;
					m_SpeAtk	= i_Data.m_iSpeAtkMax;
					m_PhyDef	= i_Data.m_iPhyDefMax;
					m_SpeDef	= i_Data.m_iSpeDefMax;
				}

				// 属性.
				if (i_Data.m_Align != null)
				{
					m_AlignmentID = new Alignment[i_Data.m_Align.Length];
					for (var i = 0; i < m_AlignmentID.Length; ++i)
					{
						m_AlignmentID[i].m_MainID	= i_Data.m_Align[i].m_sID;
						m_AlignmentID[i].m_SubID	= i_Data.m_Align[i].m_sSubID;
					}
				}

				// 特性.
				if (i_Data.m_sPecID != null)
				{
					m_PeculiarID = new String[i_Data.m_sPecID.Length];
					Array.Copy(i_Data.m_sPecID, m_PeculiarID, i_Data.m_sPecID.Length);
				}

				// 役割属性.
				if (i_Data.m_Role != null)
				{
					m_RoleID = new string[i_Data.m_Role.Length];
					for (var i = 0; i < i_Data.m_Role.Length; ++i)
					{
						m_RoleID[i] = i_Data.m_Role[i].m_ID;
					}
				}

				// 作者.
				m_AuthorID = i_Data.m_sAutID;

				// 攻撃区分.
				if (i_Data.m_sAtkCat == DCharacterDefine.DMG_CATEGORY_PHYSICAL)
				{
					m_AtkCategory = BattleDefine.AtkCategory.Physical;
				}
				else if (i_Data.m_sAtkCat == DCharacterDefine.DMG_CATEGORY_SPECIAL)
				{
					m_AtkCategory = BattleDefine.AtkCategory.Special;
				}
				else if (i_Data.m_sAtkCat == DCharacterDefine.DMG_CATEGORY_MULTIPLE)
				{
					m_AtkCategory = BattleDefine.AtkCategory.Multiple;
				}
				else if (i_Data.m_sAtkCat == DCharacterDefine.DMG_CATEGORY_HERESY)
				{
					m_AtkCategory = BattleDefine.AtkCategory.Heresy;
				}
				else
				{
					m_AtkCategory = BattleDefine.AtkCategory.Multiple;
				}
			}

			// キャラクタータイプ固有.
			DCharacterTypeData	typeData = DCharacterType.GetData(m_TypeID);
			if (typeData!=null)
			{
				//会心.
				m_CriticalIncidence += typeData.m_pCrtRateVal;
			}

			// 設定データ.
			if (i_SettingData != null)
			{
				// 名前.
				m_Name = i_SettingData.m_sName;
				// 声優.
				m_VoiceActorID = i_SettingData.m_sVoActID;
				// イラストレーター.
				m_IllustratorID = i_SettingData.m_sIllustratorID;
			}
		}

		/// <summary>
		/// Overwrites HP, SP and their UI copies from the JSON keys Hp, HpUI, Sp and SpUI, and
		/// marks the unit dead when HP is zero or less. SetUIStatus runs last and copies m_Sp into
		/// m_SpUI, so the SpUI value read here does not survive.
		/// </summary>
		public void SetData(JsonNode i_Json)
		{
			m_Hp = i_Json["Hp"].GetInt();
			m_HpUI = i_Json["HpUI"].GetInt();
			m_Sp = i_Json["Sp"].GetInt();
			m_SpUI = i_Json["SpUI"].GetInt();
			if (m_Hp <= 0)
			{
				SetDead();
			}
			SetUIStatus();
		}

		public void SetRebuild(int i_Rebuild)
		{
			m_Rebuild = i_Rebuild;
		}

		/// <summary>
		/// Applies per-skill timers from JSON by list position. Before this runs, SetSkill must
		/// have built every skill list with at least as many entries as the JSON arrays, in the
		/// same order. It must also have set m_SpecialSkill and m_RotationSkill.
		/// </summary>
		public void SetSkillData(JsonNode i_Json)
		{
			m_NormalAttackID = i_Json["NormalAttack"].GetString();
			// Select pairs each JSON element with its index, and that index picks the skill at the
			// same position in m_ActiveSkill.
			foreach (var skill_json in i_Json["ActiveSkill"].Select(( Value, Index) =>new { Value, Index }))
			{
				var skill=m_ActiveSkill[skill_json.Index];
				skill.m_CoolTime = skill_json.Value["CoolTime"].GetInt();
				skill.m_ChargeTime = skill_json.Value["ChargeTime"].GetInt();
				skill.m_UsedCount = skill_json.Value["UsedCount"].GetInt();
				skill.m_PreCT = skill_json.Value["PreCT"].GetInt();
				// SingleTarget is cleared and then rebuilt, so it holds only the keys in this
				// JSON. Each key maps to the unit that CBattle resolves from the stored value.
				skill.m_TmpSingleTarget.Clear();
				foreach (var key in skill_json.Value["SingleTarget"].GetKeys())
                {
					AbstractUnit unit= CBattle.m_Instance.GetUnit(skill_json.Value["SingleTarget"][key]);
					skill.m_TmpSingleTarget.Add(key, unit);
				}

				//target
				foreach (var target_json in skill_json.Value["Targets"].Select(( Value, Index) =>new { Value, Index }))
				{
					// The target entry at position n is applied to effect n only when that entry
					// itself holds more than n items. SetTarget receives the effect's own
					// m_TargetID together with the entry.
					if (target_json.Index < target_json.Value.Count)
					{
						var effect = skill.m_Effects[target_json.Index].m_SkillEffect;
						effect.SetTarget(effect.m_TargetID, target_json.Value);
					}
				}
			}

			foreach (var skill_json in i_Json["SupportSkill"].Select((Value, Index) => new { Value, Index }))
			{
				var skill = m_SupportSkill[skill_json.Index];
				skill.m_CoolTime = skill_json.Value["CoolTime"].GetInt();
				skill.m_ChargeTime = skill_json.Value["ChargeTime"].GetInt();
				skill.m_UsedCount = skill_json.Value["UsedCount"].GetInt();
				skill.m_PreCT = skill_json.Value["PreCT"].GetInt();
			}

			foreach (var skill_json in i_Json["CombinationSkill"].Select((Value, Index) => new { Value, Index }))
			{
				var skill = m_CombinationSkill[skill_json.Index];
				skill.m_CoolTime = skill_json.Value["CoolTime"].GetInt();
				skill.m_ChargeTime = skill_json.Value["ChargeTime"].GetInt();
				skill.m_UsedCount = skill_json.Value["UsedCount"].GetInt();
				skill.m_PreCT = skill_json.Value["PreCT"].GetInt();
			}

			{
				var skill = m_SpecialSkill;
				skill.m_CoolTime = i_Json["SpecialSkill"]["CoolTime"].GetInt();
				skill.m_ChargeTime = i_Json["SpecialSkill"]["ChargeTime"].GetInt();
				skill.m_UsedCount = i_Json["SpecialSkill"]["UsedCount"].GetInt();
				skill.m_PreCT = i_Json["SpecialSkill"]["PreCT"].GetInt();
				// Special skill targets follow the same position rule as the active skill targets
				// above.
				foreach (var target_json in i_Json["SpecialSkill"]["Targets"].Select((Value, Index) => new { Value, Index }))
				{
					if (target_json.Index < target_json.Value.Count)
					{
						var effect = skill.m_Effects[target_json.Index].m_SkillEffect;
						effect.SetTarget(effect.m_TargetID, target_json.Value);
					}
				}
			}

			// Passive skills get no timers here. Only effective targets are added, addressed by
			// skill index, effect index and entry.
			foreach (var skill_json in i_Json["PassiveSkill"].Select((Value, Index) => new { Value, Index }))
			{
				//effective targets
				foreach (var target_json in skill_json.Value["EffectiveTarget"].Select((Value, Index) => new { Value, Index }))
				{
					foreach (var effect_json in target_json.Value.Select((Value, Index) => new { Value, Index }))
					{
						// An entry with a CAllyUnit key holds an integer index into m_AllyUnits,
						// and an entry with a CEnemyUnit key holds a string ID passed to
						// GetEnemyUnit. Entries with neither key are skipped. Units are appended
						// to m_EffectiveTarget without clearing it first.
						if (effect_json.Value.KeyIsValid("CAllyUnit") == true)
						{
							int unit_id = effect_json.Value["CAllyUnit"].GetInt();
							CAllyUnit ally = CUnitManager.m_Instance.m_AllyUnits[unit_id] as CAllyUnit;
							m_PassiveSkill[skill_json.Index].m_Effects[target_json.Index].m_SkillEffect.m_EffectiveTarget.Add(ally);
						}
						else if (effect_json.Value.KeyIsValid("CEnemyUnit") == true)
						{
							string unit_id = effect_json.Value["CEnemyUnit"].GetString();
							CEnemyUnit enemy = CUnitManager.m_Instance.GetEnemyUnit(unit_id);
							m_PassiveSkill[skill_json.Index].m_Effects[target_json.Index].m_SkillEffect.m_EffectiveTarget.Add(enemy);
						}
					}
				}
			}

			{
				// The rotation skill, like the special skill, is a single object, so its JSON is
				// read as one object rather than an array.
				var skill = m_RotationSkill;
				skill.m_CoolTime = i_Json["RotationSkill"]["CoolTime"].GetInt();
				skill.m_ChargeTime = i_Json["RotationSkill"]["ChargeTime"].GetInt();
				skill.m_UsedCount = i_Json["RotationSkill"]["UsedCount"].GetInt();
				skill.m_PreCT = i_Json["RotationSkill"]["PreCT"].GetInt();
			}
		}


		/// <summary>
		/// スキルセット.
		/// </summary>
		/// <param name="i_Unit">ユニットデータ.</param>
		public void SetSkill(CBattleData.CUnit i_Unit)
		{
			// Reads m_Heroine and m_BaseID, so it runs after a constructor. With a null i_Unit,
			// master data is looked up again; otherwise the record's data is used. Each call
			// appends to the active, support and passive lists rather than replacing them.
			if(m_Heroine == 1)
			{
				DHeroineData data = (i_Unit == null) ? DHeroine.GetData(m_BaseID) : i_Unit.m_Character.m_HeroineData;
				// This settings lookup uses m_Unit.m_Param.m_ID rather than this object's own
				// m_ID.
				DHeroineSettingData setting_data = (i_Unit == null) ? DHeroineSetting.GetData(m_Unit.m_Param.m_ID) : i_Unit.m_Character.m_HeroineSettingData;

				SetHeroineSkill(i_Unit, data, setting_data);
			}
			else
			{
				DCharacterData data = (i_Unit == null) ? DCharacter.GetData(m_BaseID) : i_Unit.m_Character.m_Data;
				DCharacterSettingData setting_data = (i_Unit == null) ? DCharacterSetting.GetData(m_Unit.m_Param.m_ID) : i_Unit.m_Character.m_SettingData;

				SetCharacterSkill(i_Unit, data, setting_data);
			}
		}

		/// <summary>
		/// スキルセット.
		/// </summary>
		/// <param name="i_Unit">ユニットデータ.</param>
		/// <param name="i_Data">キャラクターデータ.</param>
		/// <param name="i_SettingData">キャラクター設定データ.</param>
		private void SetHeroineSkill(CBattleData.CUnit i_Unit, DHeroineData i_Data, DHeroineSettingData i_SettingData)
		{
			// The normal attack ID is set only when settings data exists. It comes from the
			// settings when there is no battle record, and otherwise through CGameWork from the
			// record's character.
			if(i_SettingData != null)
			{
				if(i_Unit == null)
				{
					m_NormalAttackID = m_NormalAttackID = i_SettingData.m_sNorAtkID;
				}
				else
				{
					m_NormalAttackID = CGameWork.GetCharaNormalAttackID(i_Unit.m_Character);
				}
			}

			// With no master data, a fixed skill set is built: two active skills on voice slots 1
			// and 2, one support skill on slot 3, and fixed rotation and special skills. m_SpMax
			// keeps its earlier value.
			if (i_Data==null)
			{
				// Tempデータ.
				{
					// アクティブスキル.
					{
						var tmp_param = new CActiveSkillParam(new string[] {"1"}, "", this.m_Unit, 0, new int[]{0}, CGameVoice.Category.active_skill_1, false);
						this.m_ActiveSkill.Add(tmp_param);
					}
					// アクティブスキル.
					{
						var tmp_param = new CActiveSkillParam(new string[] {"2"}, "", this.m_Unit, 0, new int[]{0}, CGameVoice.Category.active_skill_2, false);
						this.m_ActiveSkill.Add(tmp_param);
					}
					// サポートスキル.
					{
						var tmp_param = new CSupportSkillParam(new string[] {"3"}, "", this.m_Unit, 0, new int[]{0}, CGameVoice.Category.active_skill_3);
						this.m_SupportSkill.Add(tmp_param);
					}
					// 回転スキル.
					{
						var tmp_param = new CRotationSkillParam(new string[] {"rot_dal_tohka_001_lv01"}, "rot_dal_tohka_001", m_Unit, 0, new int[]{0}, CGameVoice.Category.rotation_skill, true);
						this.m_RotationSkill = tmp_param;
					}
					// 特技スキル.
					{
						var tmp_param = new CSpecialSkillParam(new string[] {"spe_dal_tohka_001_lv01"},"spe_dal_tohka_001", m_Unit, 0, new int[]{0}, true);
						this.m_SpecialSkill = tmp_param;
					}
				}
			}
			else
			{
				// Master path: every skill is built at level 1, so the first entry (m_Lv[0]) of
				// each level group is used.
				if(i_Unit == null)
				{
					DSkillRotationLevelGroupData rotation_data;
					int rotation_level;
					DSkillSpecialLevelGroupData special_data;
					
					//アクティブスキル.
					foreach (var skill_data in i_Data.m_ASkill ?? Enumerable.Empty<DHeroineData.CASkill>())
                    {
						// Empty IDs are skipped. AddActiveSkill files each remaining ID into the
						// active or support list according to its genre.
						if (string.IsNullOrEmpty(skill_data.m_sID) == false)
						{
							// レベルは強制的に１、強化値は０.
							AddActiveSkill(skill_data.m_sID, 1, 0);
						}
					}

					// 回転スキル.
					rotation_data = DSkillRotationLevelGroup.GetData(i_Data.m_sRSkillID);
					rotation_level = 1;
					// A missing rotation group falls back to fixed IDs. This fallback passes {-1}
					// as the int array, where the found case passes {0}.
					if (rotation_data == null)
					{
						var tmp_param = new CRotationSkillParam(new string[] {"rot_dal_tohka_001_lv01"}, "rot_dal_tohka_001", m_Unit, 0, new int[]{-1}, CGameVoice.Category.rotation_skill, true);
						this.m_RotationSkill = tmp_param;
					}
					else
					{
						var tmp_param = new CRotationSkillParam(new string[] {rotation_data.m_Lv[rotation_level-1].m_sID}, rotation_data.m_sID, m_Unit, 0, new int[]{0}, CGameVoice.Category.rotation_skill, false);
						this.m_RotationSkill = tmp_param;
					}

					//特技.
					special_data = DSkillSpecialLevelGroup.GetData(i_Data.m_sSpSkillID);
					if (special_data == null)
					{
						var tmp_param = new CSpecialSkillParam(new string[] {"spe_dal_tohka_001_lv01"}, "spe_dal_tohka_001", m_Unit, 0, new int[]{0}, true);
						this.m_SpecialSkill = tmp_param;
					}
					else
					{
						int special_level = 1;
						var tmp_param = new CSpecialSkillParam(new string[] {special_data.m_Lv[special_level-1].m_sID}, special_data.m_sID, m_Unit, 0, new int[]{0}, false);
						this.m_SpecialSkill = tmp_param;

						// The SP cap follows the special skill only when one is found; for
						// example, an m_MaxSp of 200 gives 20000, which is two gauges. The
						// fallback branch above leaves m_SpMax unchanged.
						m_SpMax = m_SpecialSkill.m_MaxSp * 100;
					}

					// パッシブスキル.
					foreach (var skill_data in i_Data.m_PSkill ?? Enumerable.Empty<DHeroineData.CPSkill>())
                    {
						// Passive IDs with no setting group are skipped. Found ones are built at
						// level 1 from the group's first level entry.
						DSkillPassiveSettingGroupData passive_data = DSkillPassiveSettingGroup.GetData(skill_data.m_sID);
						if (passive_data != null)
						{
							int passive_level = 1;
							CPassiveSkillParam param = new CPassiveSkillParam(new string[] {passive_data.m_Lv[passive_level-1].m_sID}, skill_data.m_sID, m_Unit, passive_level, new int[]{0}, CPassiveSkillParam.Type.Passive);
							m_PassiveSkill.Add(param);
						}

					}
				}
				else
				{
					//アクティブスキル.
					foreach (var skill_data in i_Unit.m_Character.m_lstASkill ?? Enumerable.Empty<CCharacters.CParameter.CActiveSkill>())
                    {
						// Battle-record path: an active skill is added only when it has an ID, at
						// least one candidate, and is released.
						if (string.IsNullOrEmpty(skill_data.m_strSkillID) == false && skill_data.m_SkillCandidates.Length != 0 && skill_data.m_bReleased == true)
						{
							AddActiveSkill(skill_data);
						}
					}

					// 回転スキル.
					if (i_Unit.m_Character.m_RSkill != null && i_Unit.m_Character.m_RSkill.m_SkillCandidates.Length != 0)
					{
						// Rotation and special skills come from the record when they have
						// candidates. Otherwise they use the same fixed fallback IDs, and the
						// rotation fallback again passes {-1}.
						var tmp_param = new CRotationSkillParam(i_Unit.m_Character.m_RSkill, m_Unit, CGameVoice.Category.rotation_skill);
						this.m_RotationSkill = tmp_param;
					}
					else
					{
						var tmp_param = new CRotationSkillParam(new string[] {"rot_dal_tohka_001_lv01"}, "rot_dal_tohka_001", m_Unit, 0, new int[]{-1}, CGameVoice.Category.rotation_skill, true);
						this.m_RotationSkill = tmp_param;
					}

					//特技.
					if (i_Unit.m_Character.m_SSkill != null && i_Unit.m_Character.m_SSkill.m_SkillCandidates.Length != 0)
					{
						var tmp_param = new CSpecialSkillParam(i_Unit.m_Character.m_SSkill, m_Unit);
						this.m_SpecialSkill = tmp_param;

						m_SpMax = m_SpecialSkill.m_MaxSp * 100;
					}
					else
					{
						var tmp_param = new CSpecialSkillParam(new string[] {"spe_dal_tohka_001_lv01"}, "spe_dal_tohka_001", m_Unit, 0, new int[]{0}, true);
						this.m_SpecialSkill = tmp_param;
					}

					// パッシブスキル.
					foreach (var skill_data in i_Unit.m_Character.m_lstPSkill ?? Enumerable.Empty<CCharacters.CParameter.CPassiveSkill>())
                    {
						// A passive is added only when it has candidates and is released, and the
						// level passed is 1.
						if (skill_data.m_SkillCandidates.Length != 0 && skill_data.m_bReleased == true)
						{
							CPassiveSkillParam param = new CPassiveSkillParam(skill_data, m_Unit, 1);
							m_PassiveSkill.Add(param);
						}
					}
				}
			}

		}

		/// <summary>
		/// スキルセット.
		/// </summary>
		/// <param name="i_Unit">ユニットデータ.</param>
		/// <param name="i_Data">キャラクターデータ.</param>
		/// <param name="i_SettingData">キャラクター設定データ.</param>
		private void SetCharacterSkill(CBattleData.CUnit i_Unit, DCharacterData i_Data, DCharacterSettingData i_SettingData)
		{
			// Follows the same flow as SetHeroineSkill over character data types. Apart from field
			// names such as m_ID, the one value difference is that the rotation fallbacks here
			// pass {0} instead of {-1}.
			if(i_SettingData != null)
			{
				if(i_Unit == null)
				{
					m_NormalAttackID = m_NormalAttackID = i_SettingData.m_sNorAtkID;
				}
				else
				{
					m_NormalAttackID = CGameWork.GetCharaNormalAttackID(i_Unit.m_Character);
				}
			}

			if (i_Data==null)
			{
				// Tempデータ.
				{
					// アクティブスキル.
					{
						var tmp_param = new CActiveSkillParam(new string[] {"1"}, "", this.m_Unit, 0, new int[]{0}, CGameVoice.Category.active_skill_1, false);
						this.m_ActiveSkill.Add(tmp_param);
					}
					// アクティブスキル.
					{
						var tmp_param = new CActiveSkillParam(new string[] {"2"}, "", this.m_Unit, 0, new int[]{0}, CGameVoice.Category.active_skill_2, false);
						this.m_ActiveSkill.Add(tmp_param);
					}
					// サポートスキル.
					{
						var tmp_param = new CSupportSkillParam(new string[] {"3"}, "", this.m_Unit, 0, new int[]{0}, CGameVoice.Category.active_skill_3);
						this.m_SupportSkill.Add(tmp_param);
					}
					// 回転スキル.
					{
						var tmp_param = new CRotationSkillParam(new string[] {"rot_dal_tohka_001_lv01"}, "rot_dal_tohka_001", m_Unit, 0, new int[]{0}, CGameVoice.Category.rotation_skill, true);
						this.m_RotationSkill = tmp_param;
					}
					// 特技スキル.
					{
						var tmp_param = new CSpecialSkillParam(new string[] {"spe_dal_tohka_001_lv01"},"spe_dal_tohka_001", m_Unit, 0, new int[]{0}, true);
						this.m_SpecialSkill = tmp_param;
					}
				}
			}
			else
			{
				if(i_Unit == null)
				{
					DSkillRotationLevelGroupData rotation_data;
					int rotation_level;
					DSkillSpecialLevelGroupData special_data;
					
					//アクティブスキル.
					foreach (var skill_data in i_Data.m_ASkill ?? Enumerable.Empty<DCharacterData.CASkill>())
                    {
						if (string.IsNullOrEmpty(skill_data.m_ID) == false)
						{
							// レベルは強制的に１、強化値は０.
							AddActiveSkill(skill_data.m_ID, 1, 0);
						}
					}

					// 回転スキル.
					rotation_data = DSkillRotationLevelGroup.GetData(i_Data.m_sRSkillID);
					rotation_level = 1;
					if (rotation_data == null)
					{
						var tmp_param = new CRotationSkillParam(new string[] {"rot_dal_tohka_001_lv01"}, "rot_dal_tohka_001", m_Unit, 0, new int[]{0}, CGameVoice.Category.rotation_skill, true);
						this.m_RotationSkill = tmp_param;
					}
					else
					{
						var tmp_param = new CRotationSkillParam(new string[] {rotation_data.m_Lv[rotation_level-1].m_sID}, rotation_data.m_sID, m_Unit, 0, new int[]{0}, CGameVoice.Category.rotation_skill, false);
						this.m_RotationSkill = tmp_param;
					}

					//特技.
					special_data = DSkillSpecialLevelGroup.GetData(i_Data.m_sSpSkillID);
					if (special_data == null)
					{
						var tmp_param = new CSpecialSkillParam(new string[] {"spe_dal_tohka_001_lv01"}, "spe_dal_tohka_001", m_Unit, 0, new int[]{0}, true);
						this.m_SpecialSkill = tmp_param;
					}
					else
					{
						int special_level = 1;
						var tmp_param = new CSpecialSkillParam(new string[] {special_data.m_Lv[special_level-1].m_sID}, special_data.m_sID, m_Unit, 0, new int[]{0}, false);
						this.m_SpecialSkill = tmp_param;

						m_SpMax = m_SpecialSkill.m_MaxSp * 100;
					}

					// パッシブスキル.
					foreach (var skill_data in i_Data.m_PSkill ?? Enumerable.Empty<DCharacterData.CPSkill>())
                    {
						DSkillPassiveSettingGroupData passive_data = DSkillPassiveSettingGroup.GetData(skill_data.m_ID);
						if (passive_data != null)
						{
							int passive_level = 1;
							CPassiveSkillParam param = new CPassiveSkillParam(new string[] {passive_data.m_Lv[passive_level-1].m_sID}, skill_data.m_ID, m_Unit, passive_level, new int[]{0}, CPassiveSkillParam.Type.Passive);
							m_PassiveSkill.Add(param);
						}

					}
				}
				else
				{
					//アクティブスキル.
					foreach (var skill_data in i_Unit.m_Character.m_lstASkill ?? Enumerable.Empty<CCharacters.CParameter.CActiveSkill>())
                    {
						if (string.IsNullOrEmpty(skill_data.m_strSkillID) == false && skill_data.m_SkillCandidates.Length != 0 && skill_data.m_bReleased == true)
						{
							AddActiveSkill(skill_data);
						}
					}

					// 回転スキル.
					if (i_Unit.m_Character.m_RSkill != null && i_Unit.m_Character.m_RSkill.m_SkillCandidates.Length != 0)
					{
						var tmp_param = new CRotationSkillParam(i_Unit.m_Character.m_RSkill, m_Unit, CGameVoice.Category.rotation_skill);
						this.m_RotationSkill = tmp_param;
					}
					else
					{
						var tmp_param = new CRotationSkillParam(new string[] {"rot_dal_tohka_001_lv01"}, "rot_dal_tohka_001", m_Unit, 0, new int[]{0}, CGameVoice.Category.rotation_skill, true);
						this.m_RotationSkill = tmp_param;
					}

					//特技.
					if (i_Unit.m_Character.m_SSkill != null && i_Unit.m_Character.m_SSkill.m_SkillCandidates.Length != 0)
					{
						var tmp_param = new CSpecialSkillParam(i_Unit.m_Character.m_SSkill, m_Unit);
						this.m_SpecialSkill = tmp_param;

						m_SpMax = m_SpecialSkill.m_MaxSp * 100;
					}
					else
					{
						var tmp_param = new CSpecialSkillParam(new string[] {"spe_dal_tohka_001_lv01"}, "spe_dal_tohka_001", m_Unit, 0, new int[]{0}, true);
						this.m_SpecialSkill = tmp_param;
					}

					// パッシブスキル.
					foreach (var skill_data in i_Unit.m_Character.m_lstPSkill ?? Enumerable.Empty<CCharacters.CParameter.CPassiveSkill>())
                    {
						if (skill_data.m_SkillCandidates.Length != 0 && skill_data.m_bReleased == true)
						{
							CPassiveSkillParam param = new CPassiveSkillParam(skill_data, m_Unit, 1);
							m_PassiveSkill.Add(param);
						}
					}
				}
			}

		}

		/// <summary>
		/// Resolves a level group ID to one skill at the given level, reading m_Lv[i_Level-1] so
		/// that level 1 is index 0, and files it by genre. It returns false only for an unknown
		/// group. A missing setting or a different genre adds nothing but still returns true.
		/// </summary>
		private bool AddActiveSkill(string i_ID, int i_Level, int i_Enhance)
		{
			DSkillActiveLevelGroupData skill_data = DSkillActiveLevelGroup.GetData(i_ID);

			if (skill_data == null)
			{
				return false;
			}
			// コンテーナ.
			var category_container = Array.AsReadOnly(new CGameVoice.Category[] {CGameVoice.Category.active_skill_1, CGameVoice.Category.active_skill_2, CGameVoice.Category.active_skill_3});
			// スキル位置.
			int skill_position = this.m_ActiveSkill.Count + this.m_SupportSkill.Count;
		
			// The voice category depends on how many skills are already in both lists. The first
			// skill added gets active_skill_1, the second active_skill_2 and the third
			// active_skill_3, whichever list each one goes to.
			String id = skill_data.m_Lv[i_Level-1].m_sID;

			var dSetting = DSkillSetting.GetData(id);
			if(dSetting != null)
			{
				if (dSetting.m_sGenre == DSkillDefine.SKILL_GENRE_ACTIVE)
				{
					var tmp_param = new CActiveSkillParam(new string[] {id}, skill_data.m_sID, m_Unit, i_Level, new int[]{i_Enhance}, category_container[skill_position], false);
					this.m_ActiveSkill.Add(tmp_param);
				}
				else if (dSetting.m_sGenre == DSkillDefine.SKILL_GENRE_SUPPORT)
				{
					var tmp_param = new CSupportSkillParam(new string[] {id}, skill_data.m_sID, m_Unit, i_Level, new int[]{i_Enhance}, category_container[skill_position]);
					this.m_SupportSkill.Add(tmp_param);
				}
			}

			return true;
		}

		/// <summary>
		/// Record-based version. It returns without adding anything when the candidate list is
		/// empty, and uses the same slot numbering as the ID-based overload.
		/// </summary>
		private void AddActiveSkill(CCharacters.CParameter.CActiveSkill i_Skill)
		{
			if (i_Skill.m_SkillCandidates.Length == 0)
			{
				return;
			}
			// コンテーナ.
			var category_container = Array.AsReadOnly(new CGameVoice.Category[] {CGameVoice.Category.active_skill_1, CGameVoice.Category.active_skill_2, CGameVoice.Category.active_skill_3});
			// スキル位置.
			int skill_position = this.m_ActiveSkill.Count + this.m_SupportSkill.Count;

			// Only the first candidate decides the genre. If that candidate has no setting entry,
			// nothing is added.
			var dSetting = DSkillSetting.GetData(i_Skill.m_SkillCandidates[0]);
			if (dSetting != null && dSetting.m_sGenre == DSkillDefine.SKILL_GENRE_ACTIVE)
			{
				var tmp_param = new CActiveSkillParam(i_Skill, m_Unit, category_container[skill_position], false);
				this.m_ActiveSkill.Add(tmp_param);
			}
			else if (dSetting != null && dSetting.m_sGenre == DSkillDefine.SKILL_GENRE_SUPPORT)
			{
				var tmp_param = new CSupportSkillParam(i_Skill, m_Unit, category_container[skill_position]);
				this.m_SupportSkill.Add(tmp_param);
			}
		}

		/// <summary>
		/// 味方キャラオブジェクトを取得する.
		/// </summary>
		/// <returns>味方キャラオブジェクト.</returns>
		public CAllyUnit GetUnit()
		{
			// Returns null when m_Unit is not a CAllyUnit.
			return m_Unit as CAllyUnit;
		}

		#region パーソナル補正.
		/// <summary>
		/// Each personal getter maps its rank (1 to 10) through _GetPersonalCorrect, except luck,
		/// which has its own table.
		/// </summary>
		public float GetSpi()
		{
			return this._GetPersonalCorrect(this.m_Spi);
		}
		public float GetCou()
		{
			return this._GetPersonalCorrect(this.m_Cou);
		}
		public float GetCon()
		{
			return this._GetPersonalCorrect(this.m_Con);
		}
		public float GetRes()
		{
			return this._GetPersonalCorrect(this.m_Res);
		}
		public float GetDex()
		{
			return this._GetPersonalCorrect(this.m_Dex);
		}
		public float GetLuc()
		{
			// Luck falls as rank rises: rank 1 gives 0.05, rank 8 gives 0.01 and rank 10 gives
			// 0.0. Ranks outside 1..10 return 0.05, the rank 1 value.
			float[]	rank_correct = new float[]{0.05f, 0.045f, 0.04f, 0.035f, 0.03f, 0.025f, 0.02f, 0.01f, 0.005f, 0.0f};
			if (this.m_Luc < 1 || this.m_Luc > rank_correct.Length)
			{
				return rank_correct[0];
			}
			return rank_correct[this.m_Luc-1];
		}

		private float _GetPersonalCorrect(int i_Rank)
		{
			// Rank n reads entry n-1, so rank 1 gives -0.05, rank 5 gives 0.0 and rank 10 gives
			// 0.05. Ranks below 1 or above 10 return the rank 1 value, -0.05.
			float[]	rank_correct = new float[]{-0.05f, -0.03f, -0.02f, -0.01f, 0.0f, 0.01f, 0.02f, 0.03f, 0.04f, 0.05f};
			if (i_Rank < 1 || i_Rank > rank_correct.Length)
			{
				return rank_correct[0];
			}
			return rank_correct[i_Rank-1];
		}

		/// <summary>
		/// These getters use the second table below. Luck joins the same rising scale here instead
		/// of the falling table that GetLuc uses.
		/// </summary>
		public float GetSpiAbnormal()
		{
			return this._GetPersonalCorrectAbnormal(this.m_Spi);
		}
		public float GetCouAbnormal()
		{
			return this._GetPersonalCorrectAbnormal(this.m_Cou);
		}
		public float GetConAbnormal()
		{
			return this._GetPersonalCorrectAbnormal(this.m_Con);
		}
		public float GetResAbnormal()
		{
			return this._GetPersonalCorrectAbnormal(this.m_Res);
		}
		public float GetDexAbnormal()
		{
			return this._GetPersonalCorrectAbnormal(this.m_Dex);
		}
		public float GetLucAbnormal()
		{
			return this._GetPersonalCorrectAbnormal(this.m_Luc);
		}

		private float _GetPersonalCorrectAbnormal(int i_Rank)
		{
			// Rank 1 gives 0.0. From rank 2 onward the value rises by 0.5 per rank, from 1.0 at
			// rank 2 to 5.0 at rank 10. Out-of-range ranks return 0.0.
			float[]	rank_correct = new float[]{0.0f, 1.0f, 1.5f, 2.0f, 2.5f, 3.0f, 3.5f, 4.0f, 4.5f, 5.0f};
			if (i_Rank < 1 || i_Rank > rank_correct.Length)
			{
				return rank_correct[0];
			}
			return rank_correct[i_Rank-1];
		}
		#endregion

		/// <summary>
		/// Adds i_Add to SP and returns the change actually applied after rounding and clamping.
		/// i_Add is passed by ref and is rewritten only when rounding raises the gain, so callers
		/// see the rounded amount but not the clamped one. While the status effect checked first is
		/// active, nothing changes and 0 is returned.
		/// </summary>
		public int AddSP(ref int i_Add)
		{
			// 異常　封印.
			if (this.GetUnit().m_StatusEffectMgr.IsActInterceptState("abnml_85"))
			{
				return 0;
			}

			// before holds the starting SP, so both the rewritten i_Add and the return value can
			// be computed as differences from it.
			int before = m_Sp;
			m_Sp += i_Add;

			// ゲージが９９００ 〜 ９９９９に入る場合で、さらに覇気増却が給われる場合なら、
			// レベルアップ当たり標準値に自動的にシフトし、シフトした値だけさらに加える

			int Remainder = m_Sp % CAllyParam.SP_GAUGE_MAX;
			int Quotient = m_Sp / CAllyParam.SP_GAUGE_MAX;

			// Example: SP 9800 plus 150 gives 9950, with remainder 9950 and quotient 0, so SP
			// becomes 10000 and i_Add becomes 200. A negative total has a negative remainder in
			// C#, so it is never rounded up and is raised to 0 below instead.
			if (9900 <= Remainder && Remainder <= 9999)
			{
				m_Sp = (Quotient + 1) * CAllyParam.SP_GAUGE_MAX;
				i_Add = m_Sp - before;
			}

			// Clamping runs after rounding, so a rounded value above the cap is cut back. For
			// example, with a cap of 29500, a total of 29950 rounds up to 30000 and is then
			// clamped to 29500.
			if (m_Sp > m_SpMax)
			{
				m_Sp = m_SpMax;
			}
			if (m_Sp < 0)
			{
				m_Sp = 0;
			}

			// Returns the net change. For example, from 29800 with i_Add 500 and a cap of 30000,
			// SP ends at 30000 and 200 is returned, while i_Add stays 500.
			return m_Sp - before;
        }

		/// <summary>
		/// Sets SP directly, skipping the status check, the rounding and both clamps.
		/// </summary>
		public void ForceSetSP(int i_Sp)
		{
			this.m_Sp = i_Sp;
		}

		public void ResetSP()
        {
			m_Sp = 0;
		}

		/// <summary>
		/// Computes a pending SP addition for display without changing m_Sp, and pushes it to the
		/// unit's rotation panel when one exists. The same status check that blocks AddSP leaves
		/// the previous pending value in place.
		/// </summary>
		public void SetSpAdditionalTmp(int i_Value)
		{
			// 異常　封印.
			if (this.GetUnit().m_StatusEffectMgr.IsActInterceptState("abnml_85"))
			{
				return;
			}

			m_SpAdditionalTmp = i_Value;
			if (m_SpAdditionalTmp < 0)
			{
				m_SpAdditionalTmp = 0;
			}
			// The pending amount is clamped to the range 0..(m_SpMax - m_Sp) before rounding. For
			// example, SP 28000 with a value of 5000 and a cap of 30000 gives 2000.
			if ((m_Sp + m_SpAdditionalTmp) > m_SpMax)
			{
				m_SpAdditionalTmp = m_SpMax - m_Sp;
			}

			// ゲージが９９００ 〜 ９９９９に入る場合で、さらに覇気増却が給われる場合なら、
			// レベルアップ当たり標準値に自動的にシフトし、シフトした値だけさらに加える

			int SpUI = m_Sp + m_SpAdditionalTmp;

			int Remainder = SpUI % CAllyParam.SP_GAUGE_MAX;
			int Quotient = SpUI / CAllyParam.SP_GAUGE_MAX;

			// Rounding is applied to the previewed total. SP 5000 with a value of 4950 gives 9950,
			// which rounds up to 10000, so the pending amount becomes 5000, the same amount AddSP
			// would add.
			if (9900 <= Remainder && Remainder <= 9999)
			{
				SpUI = (Quotient + 1) * CAllyParam.SP_GAUGE_MAX;
				m_SpAdditionalTmp = SpUI - m_Sp;
			}

			// ApplySpBarSync receives the final pending amount. Without a rotation panel, the
			// value is only stored.
			if (this.GetUnit().m_RotationPanel != null)
			{
				this.GetUnit().m_RotationPanel.ApplySpBarSync(m_SpAdditionalTmp, true);
			}
		}

		/// <summary>
		/// Advances charge and cool time for the active, support, special and combination skills,
		/// and sets m_bHealCT on each skill it updates. Any of the first four status effects stops
		/// the whole update. The next check blocks only the active and support skills.
		/// </summary>
		public void UpdateFrontCoolTime()
		{
			// 異常　回復不可.
			if (this.GetUnit().m_StatusEffectMgr.IsActInterceptState("abnml_43") ||
				this.GetUnit().m_StatusEffectMgr.IsActInterceptState("abnml_64") ||
				this.GetUnit().m_StatusEffectMgr.IsActInterceptState("abnml_85") ||
				this.GetUnit().m_StatusEffectMgr.IsActInterceptState("abnml_78"))
			{
				return;
			}

			// クールタイム回復不可.
			if (this.GetUnit().m_StatusEffectMgr.IsActInterceptState("abnml_99") != true)
			{
				for(int i = 0; i < m_ActiveSkill.Count; i++)
				{
					m_ActiveSkill[i].UpdateChargeTime();
					m_ActiveSkill[i].UpdateCoolTime();
					m_ActiveSkill[i].m_bHealCT = true;
				}
				for(int i = 0; i < m_SupportSkill.Count; i++)
				{
					m_SupportSkill[i].UpdateChargeTime();
					m_SupportSkill[i].UpdateCoolTime();
					m_SupportSkill[i].m_bHealCT = true;
				}
			}


			// The special skill's timers run whenever the first check passes, even while the
			// active and support timers are blocked.
			m_SpecialSkill.UpdateChargeTime();
			m_SpecialSkill.UpdateCoolTime();
			m_SpecialSkill.m_bHealCT = true;

			// 異常　連携スキル使用不可.
			if (this.GetUnit().m_StatusEffectMgr.IsActInterceptState("abnml_113") != true)
			{
				// A combination skill is updated only when IsCombination returns true and its own
				// status effect is absent.
				for(int i = 0; i < m_CombinationSkill.Count; i++)
				{
					if(m_CombinationSkill[i].IsCombination())
					{
						m_CombinationSkill[i].UpdateChargeTime();
						m_CombinationSkill[i].UpdateCoolTime();
						m_CombinationSkill[i].m_bHealCT = true;
					}
				}
			}
		}

		/// <summary>
		/// Does the same for the rotation skill only. The same four status effects stop it, and a
		/// separate effect blocks only the rotation timers.
		/// </summary>
		public void UpdateBackCoolTime()
		{
			// 異常　回復不可.
			if (this.GetUnit().m_StatusEffectMgr.IsActInterceptState("abnml_43") ||
				this.GetUnit().m_StatusEffectMgr.IsActInterceptState("abnml_64") ||
				this.GetUnit().m_StatusEffectMgr.IsActInterceptState("abnml_85") ||
				this.GetUnit().m_StatusEffectMgr.IsActInterceptState("abnml_78"))
			{
				return;
			}

			// クールタイム回復不可.
			if (this.GetUnit().m_StatusEffectMgr.IsActInterceptState("abnml_106") != true)
			{
				this.m_RotationSkill.UpdateChargeTime();
				this.m_RotationSkill.UpdateCoolTime();
				this.m_RotationSkill.m_bHealCT = true;
			}
		}

		/// <summary>
		/// クールタイム回復を可能にする.
		/// </summary>
		public void EnabledHealCT()
		{
			// Sets the flag on the active, support, special and rotation skills; combination
			// skills are not touched.
			for(int i = 0; i < m_ActiveSkill.Count; i++)
			{
				m_ActiveSkill[i].m_bHealCT = true;
			}
			for(int i = 0; i < m_SupportSkill.Count; i++)
			{
				m_SupportSkill[i].m_bHealCT = true;
			}
			this.m_SpecialSkill.m_bHealCT = true;
			this.m_RotationSkill.m_bHealCT = true;
		}

		/// <summary>
		/// アクティブスキル(サポートスキル以外)使用判定.
		/// </summary>
		/// <returns></returns>
		public bool CanUseActiveSkill(string i_ID, out CActiveSkillParam o_Data)
		{
			// o_Data stays null when no active skill matches. Support skills are not searched.
			o_Data = null;

			foreach(var skill in m_ActiveSkill)
			{
				// Matches on the first candidate's ID only and returns CanUse of the first match,
				// so later entries with the same ID are never checked.
				if(skill.m_Candidate[0].m_ID == i_ID)
				{
					o_Data = skill;
					return skill.CanUse();
				}
			}

			return false;
		}

		/// <summary>
		/// アクティブスキル(サポートスキル以外)使用判定.
		/// </summary>
		/// <returns></returns>
		public bool CanUseActiveSkill(string i_ID)
		{
			// Overload for callers that need only the result and not the matched skill.
			CActiveSkillParam o_Data;
			return CanUseActiveSkill(i_ID, out o_Data);
		}

		/// <summary>
		/// 回転スキル使用判定.
		/// </summary>
		/// <returns></returns>
		public bool CanUseRotationSkill()
		{
			// Reads m_RotationSkill directly, so SetSkill must have run first.
			return m_RotationSkill.CanUse();
		}

		/// <summary>
		/// スキルリストを取得する.
		/// </summary>
		public List<AbstractSkillParam> GetActSptSkill()
		{
			// Builds a new list on each call: active skills first, then support skills, then the
			// whole list is reordered using the master data.
			List<AbstractSkillParam> ret = new List<AbstractSkillParam>();

			for(int i = 0; i < m_ActiveSkill.Count; i++)
			{
				ret.Add(m_ActiveSkill[i]);
			}

			for(int i = 0; i < m_SupportSkill.Count; i++)
			{
				ret.Add(m_SupportSkill[i]);
			}

			// 英雄か英雄以外かでソートバックが違う.
			if(m_Heroine == 1)
			{
				// The sort key is the position of each skill's m_GroupID in the master m_ASkill
				// list, and a group not in that list counts as position 0. For example, with a
				// list of [A, B, C], a B skill sorts after an A skill. Missing master data makes
				// every comparison return 0.
				ret.Sort((skill_a, skill_b) => {
					DHeroineData data = DHeroine.GetData(m_BaseID);
					if(data == null)
					{
						return 0;
					}
					int index_a = 0; int index_b = 0;
					foreach(var pair in (data.m_ASkill ?? Enumerable.Empty<DHeroineData.CASkill>()).Select((Value, Index) => new { Value, Index }))
					{
						if(pair.Value.m_sID == skill_a.m_GroupID)
						{
							index_a = pair.Index;
						}
						if(pair.Value.m_sID == skill_b.m_GroupID)
						{
							index_b = pair.Index;
						}
					}
					return index_a >= index_b ? 1 : -1;
				});
			}
			else
			{
				// Same ordering, using the character master data and its m_ID field.
				ret.Sort((skill_a, skill_b) => {
					DCharacterData data = DCharacter.GetData(m_BaseID);
					if(data == null)
					{
						return 0;
					}
					int index_a = 0; int index_b = 0;
					foreach(var pair in (data.m_ASkill ?? Enumerable.Empty<DCharacterData.CASkill>()).Select((Value, Index) => new { Value, Index }))
					{
						if(pair.Value.m_ID == skill_a.m_GroupID)
						{
							index_a = pair.Index;
						}
						if(pair.Value.m_ID == skill_b.m_GroupID)
						{
							index_b = pair.Index;
						}
					}
					return index_a >= index_b ? 1 : -1;
				});
			}
			return ret;
		}

		/// <summary>
		/// Runs the base UI sync, then copies m_Sp into m_SpUI, which replaces any UI-only SP value
		/// set earlier.
		/// </summary>
		override public void SetUIStatus()
		{
			base.SetUIStatus();
			m_SpUI = m_Sp;
		}
	}

	
}
