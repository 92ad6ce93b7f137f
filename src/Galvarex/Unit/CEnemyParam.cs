/*
 * Builds and holds one enemy's battle parameters on top of the shared unit parameters. The
 * constructor maps a size string to a unit size, then fills name, stats, resistances and
 * target-select IDs from the enemy master row found by m_ParamID. SetSkill builds the action
 * pattern and skill objects from that same row. SetData(JsonNode) instead restores a saved state:
 * it reloads the row, then lets the JSON override HP, stats, break gauge, skill timers and
 * passive-skill targets. During battle, UpdateCoolTime, EnabledHealCT, DecBreakGauge and the
 * target-correction methods change this state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galvarex.MD;
using Galvarex.Game;
using Galvarex.Battle;
using Galvarex.Battle.Skill;
using Galvarex.Battle.UI;
using SelbeDex.Json;

namespace Galvarex.Unit
{
	public class CEnemyParam : CCommonParam
	{		
		/// <summary>
		/// Pairs a skill with the trigger-step string from the master row; both SetSkill and
		/// SetData(JsonNode) create one only when the row names an arrival skill.
		/// </summary>
		public class PopSkill
		{
			public AbstractSkillParam m_Skill = null;
			public string m_Timing;
		}

		/// <summary>
		/// One active-skill entry with the selection probability and priority read from the master
		/// row or the saved JSON; SSkill below has the same shape for support skills.
		/// </summary>
		public class ASkill
		{
			public CActiveSkillParam m_SkillParam = null;
			public float m_Probability;
			public float m_Priority = 0;
		}

		public class SSkill
		{
			public CSupportSkillParam m_SkillParam = null;
			public float m_Probability;
			public float m_Priority = 0;			
		}

		// スポーン毎にポップする同じ敵を区別する. 同じunitIDを持つ最初のスポーンは0. 2番目は1. ...
		public int m_SameParamNo {
			// SetData() sets this from the unit manager's pop count for this param ID at load
			// time, and SetData(JsonNode) then overwrites it with the saved "SameParamNo".
			get; private set;
		}

		/// <summary>
		/// Lookup key into DQuestBattleEnemyParam; while it is empty SetSkill does nothing and
		/// SetData() finds no row.
		/// </summary>
		public string m_ParamID {
			get; private set;
		} = "";

		public CBtlUiEnemyUI m_InfoUI {
			get; set;
		} = null;

		public CActionPattern m_ActionPattern {
			get; private set;
		} = null;

		/// <summary>
		/// Copied from the row's m_pSpCom, and m_SphereCoef from m_pSphCom; both stay 1 when no row
		/// is found.
		/// </summary>
		public float m_SpCoef {
			get; private set;
		} = 1f;

		public float m_SphereCoef {
			get; private set;
		} = 1f;

		// 接敵時のターゲット補正ID
		public List<string> m_TargetCorrectID {
			// Filled with the row's three target-select IDs in order, whatever their values, each
			// time SetData() finds the row.
			get; private set;
		} = new List<string>();

		// ターゲットの補正値
		public Dictionary<AbstractUnit, int> m_TargetCorrectionValue {
			// Keyed by unit reference; values only grow through AddTargetCorrectionValue until
			// ClearTargetCorrectionValue empties the map.
			get;private set;
		} = new Dictionary<AbstractUnit, int>();

		public List<ASkill> m_ActiveSkill {
			get; protected set;
		} = new List<ASkill>();

		public List<SSkill> m_SupportSkill {
			get; protected set;
		} = new List<SSkill>();

		// ブレイクが発生するかどうか
		public bool m_bStartBreak {
			get; set;
		} = false;

		public int m_BreakGaugeMax {
			get; private set;
		} = 0;

		/// <summary>
		/// Set here only from the saved "BreakGauge" and lowered by DecBreakGauge; m_BreakGaugeMax
		/// is never assigned in this class.
		/// </summary>
		public int m_BreakGauge {
			get; private set;
		} = 0;

		/// <summary>
		/// Stays null unless the master row has a non-empty arrival skill ID.
		/// </summary>
		public PopSkill m_PopSkill {
			get; private set;
		} = null;

		/// <summary>
		/// Replaced by the row's m_sRepelMotionID when SetData() finds the row.
		/// </summary>
		public string m_DeadDirectionName {
			get; set;
		} = DQuestDefine.DEAD_DIRECTION_COMMON_DEATH;

		/// <summary>
		/// Assigned by SetSkill or SetData(JsonNode); UpdateCoolTime and EnabledHealCT use it
		/// without a null check, so one of those must run first.
		/// </summary>
		public AbstractSkillParam m_SpecialSkill {
			get; private set;
		} = null;

		/// <summary>
		/// Copied from the row's m_iActVal, and m_ActionNum from m_iActCnt.
		/// </summary>
		public int m_ActPriority {
			get;private set;
		} = 0;

		public int m_ActionNum {
			get;private set;
		} = 0;

		public int m_ResistAddWeak {
			get;private set;
		} = 0;

		public int m_ResistInstantDeath {
			get;private set;
		} = 0;

		public int m_ResistScald {
			get;private set;
		} = 0;
		
		public int m_ResistFrostbite {
			get;private set;
		} = 0;
		
		public int m_ResistPoison {
			get;private set;
		} = 0;
		
		public int m_ResistLaceration {
			get;private set;
		} = 0;
		
		public int m_ResistParalysis {
			get;private set;
		} = 0;
		
		public int m_ResistStan {
			get;private set;
		} = 0;
		
		public int m_ResistConfusion {
			get;private set;
		} = 0;
		
		public int m_ResistCharm {
			get;private set;
		} = 0;
		
		public int m_ResistBerserk {
			get;private set;
		} = 0;
		
		/// <summary>
		/// Comes from the row field m_iMineralization; the other resistances map one-to-one by
		/// name.
		/// </summary>
		public int m_ResistPetrified {
			get;private set;
		} = 0;
		
		public int m_ResistSleep {
			get;private set;
		} = 0;
		
		public int m_ResistSpSeal {
			get;private set;
		} = 0;
		
		public int m_ResistAsSeal {
			get;private set;
		} = 0;

		/// <summary>
		/// m_ParamID must be set before SetData runs because it is the lookup key. A size string
		/// other than M, L or LL leaves m_Size at whatever the base class set.
		/// </summary>
		public CEnemyParam( CEnemyUnit i_Unit , string i_ID , string i_BaseID , string i_ParamID ,string i_Size )
		:base(i_Unit, i_ID, i_BaseID )
		{
			this.m_ParamID = i_ParamID;
			if( i_Size == DQuestDefine.ENEMY_SIZE_M ){
				m_Size = BattleDefine.UnitSize.M;
			} else if( i_Size == DQuestDefine.ENEMY_SIZE_L ){
				m_Size = BattleDefine.UnitSize.L;
			} else if( i_Size == DQuestDefine.ENEMY_SIZE_LL ){
				m_Size = BattleDefine.UnitSize.LL;
			}

			this.SetData();
		}

		public override string GetName()
		{
			var _Name = this.m_Name;
			// The count is read at call time, so the suffix appears only while more than one enemy
			// with this param ID is popped; for example m_SameParamNo 2 gives 65 + 2 - 1 = 66, the
			// letter 'B'.
			if( CUnitManager.m_Instance.GetPopEnemyParamCount(m_ParamID) > 1){
				_Name += Convert.ToChar(65 + m_SameParamNo - 1);	//アルファベットA-(連番)			
			}

			return _Name;
		}

		public override string GetParamID()
		{
			return m_ParamID;
		}

		/*****************************************
		*		パラメータデータのセット
		*****************************************/
		void SetData()
		{
			// With no row every field keeps its default, but SetUIStatus still runs at the end.
			DQuestBattleEnemyParamData _ParamData = DQuestBattleEnemyParam.GetData(m_ParamID);
			if (_ParamData != null) {
				m_Name = _ParamData.m_sName;
				m_SameParamNo = CUnitManager.m_Instance.GetPopEnemyParamCount(m_ParamID);

				m_KindID = _ParamData.m_sKindID;
				// Falls back to the character kind ID when the kind ID is null or empty.
				if(string.IsNullOrEmpty(m_KindID)){
					m_KindID = _ParamData.m_sCharaKindID;
				}
				m_TypeID = _ParamData.m_sTypeID;
				m_SexID = _ParamData.m_sSexID;
				if( _ParamData.m_sPecID != null ){
					// Copies into a new array, so the unit's peculiar IDs are separate from the
					// master row's array.
					m_PeculiarID = new string[_ParamData.m_sPecID.Length];
					Array.Copy(_ParamData.m_sPecID, m_PeculiarID, _ParamData.m_sPecID.Length);
				}

				if( _ParamData.m_Align != null ){
					m_AlignmentID = new Alignment[_ParamData.m_Align.Length];
					// Each element takes the main and sub ID from the row entry at the same index.
					for(var idx = 0; idx < m_AlignmentID.Length; idx++){
						m_AlignmentID[idx].m_MainID = _ParamData.m_Align[idx].m_sID;
						m_AlignmentID[idx].m_SubID = _ParamData.m_Align[idx].m_sSubID;
					}
				}

				if( _ParamData.m_sRoleID != null){
					m_RoleID = new string[_ParamData.m_sRoleID.Length];
					Array.Copy(_ParamData.m_sRoleID, m_RoleID, _ParamData.m_sRoleID.Length);
				}

				m_OpusCategoryID = _ParamData.m_OpusCatID;

				// HP starts full: current and max both take the row's HP.
				this.m_Hp = this.m_HpMax = _ParamData.m_iHp;
				this.m_PhyAtk = _ParamData.m_iPhyAtk;
				this.m_SpeAtk = _ParamData.m_iSpeAtk;
				this.m_PhyDef = _ParamData.m_iPhyDef;
				this.m_SpeDef = _ParamData.m_iSpeDef;
				this.m_CriticalIncidence = _ParamData.m_pCriticalRate;
				this.m_ActPriority = _ParamData.m_iActVal;
				this.m_ActionNum = _ParamData.m_iActCnt;
				// An unrecognised category string falls back to Multiple, the same as the explicit
				// multiple string.
				if( _ParamData.m_sAtkCategory == DQuestDefine.DMG_CATEGORY_PHYSICAL ){
					m_AtkCategory = BattleDefine.AtkCategory.Physical;
				}else if( _ParamData.m_sAtkCategory == DQuestDefine.DMG_CATEGORY_SPECIAL ){
					m_AtkCategory = BattleDefine.AtkCategory.Special;
				} else if( _ParamData.m_sAtkCategory == DQuestDefine.DMG_CATEGORY_MULTIPLE ){
					m_AtkCategory = BattleDefine.AtkCategory.Multiple;
				} else if( _ParamData.m_sAtkCategory == DQuestDefine.DMG_CATEGORY_HERESY ){
					m_AtkCategory = BattleDefine.AtkCategory.Heresy;
				} else {
					m_AtkCategory = BattleDefine.AtkCategory.Multiple;
				}
				m_TargetCorrectID.Add(_ParamData.m_sTargetSelectID1);
				m_TargetCorrectID.Add(_ParamData.m_sTargetSelectID2);
				m_TargetCorrectID.Add(_ParamData.m_sTargetSelectID3);

				m_SpCoef = _ParamData.m_pSpCom;
				m_SphereCoef = _ParamData.m_pSphCom;

				m_ResistAddWeak = _ParamData.m_iResistAddWeak;
				m_ResistInstantDeath = _ParamData.m_iResistInstantDeath;
				m_ResistScald = _ParamData.m_iScald;
				m_ResistFrostbite = _ParamData.m_iFrostbite;
				m_ResistPoison = _ParamData.m_iPoison;
				m_ResistLaceration = _ParamData.m_iLaceration;
				m_ResistParalysis = _ParamData.m_iParalysis;
				m_ResistStan = _ParamData.m_iStan;
				m_ResistConfusion = _ParamData.m_iConfusion;
				m_ResistCharm = _ParamData.m_iCharm;
				m_ResistBerserk = _ParamData.m_iBerserk;
				m_ResistPetrified = _ParamData.m_iMineralization;
				m_ResistSleep = _ParamData.m_iSleep;
				m_ResistSpSeal = _ParamData.m_iSpSeal;
				m_ResistAsSeal = _ParamData.m_iAsSeal;

				m_DeadDirectionName = _ParamData.m_sRepelMotionID;
			}

			SetUIStatus();	// ゲージの割合のセット
		}

		public void SetData(JsonNode i_Json)
		{
			// The size is read from JSON again because restore does not go through the
			// constructor's size argument.
			string _Size = i_Json["Size"].GetString();
			if( _Size == DQuestDefine.ENEMY_SIZE_M ){
				m_Size = BattleDefine.UnitSize.M;
			} else if( _Size == DQuestDefine.ENEMY_SIZE_L ){
				m_Size = BattleDefine.UnitSize.L;
			} else if( _Size == DQuestDefine.ENEMY_SIZE_LL ){
				m_Size = BattleDefine.UnitSize.LL;
			}
		
			m_ParamID = i_Json["ParamID"].GetString();
			// Reloads the master row first so that every JSON value assigned afterwards overrides
			// the row's value.
			SetData();
			
			m_SameParamNo = i_Json["SameParamNo"].GetInt();
			m_Hp = i_Json["Hp"].GetInt();
			m_HpUI = i_Json["HpUI"].GetInt();
			m_PhyAtk = i_Json["PhyAtk"].GetLong();
			m_SpeAtk = i_Json["SpeAtk"].GetLong();
			m_PhyDef = i_Json["PhyDef"].GetLong();
			m_SpeDef = i_Json["SpeDef"].GetLong();
			m_BreakGauge = i_Json["BreakGauge"].GetInt();

			// A saved HP of zero or less marks the unit dead as soon as it is restored.
			if( m_Hp <= 0 ){
				SetDead();
			}

			var _ParamData = DQuestBattleEnemyParam.GetData(m_ParamID);
			if( _ParamData != null ){
				// Blank pattern IDs are dropped, and a pattern is created only if at least one ID
				// remains; saved pattern state is applied only when the JSON has "ActionPattern".
				var _ActPatternIDList = _ParamData.m_sActPatternID.Where(x => x != "");
				if(_ActPatternIDList.Count() > 0){
					m_ActionPattern = new CActionPattern(this.m_Unit as CEnemyUnit, _ActPatternIDList.ToArray() );
					if(i_Json.KeyIsValid("ActionPattern")){
						m_ActionPattern.SetData(i_Json["ActionPattern"]);
					}
				}

				m_NormalAttackID = _ParamData.m_sNormalAtkID;
			}


			string _SkillID = "";
			// The voice is picked by position, using the list count before each Add: the first
			// skill gets enemy_active_skill_1, the second _2, and so on.
			var _ASkillVoice = Array.AsReadOnly(new[]{ CGameVoice.Category.enemy_active_skill_1, CGameVoice.Category.enemy_active_skill_2, CGameVoice.Category.enemy_active_skill_3, CGameVoice.Category.enemy_active_skill_4});
			// Cleared so that a restore replaces the skill list instead of appending to it.
			m_ActiveSkill.Clear();
			foreach(var _Skill in i_Json["ActiveSkill"]) {
				_SkillID = _Skill["ID"].GetString();
				ASkill _ASkill = new ASkill();
				// ここで、ボイスの種類、選択対象、スキルゲージを無視する
				_ASkill.m_SkillParam = new CActiveSkillParam( new [] {_SkillID}, "", m_Unit , 0 , new int[]{0} , _ASkillVoice[m_ActiveSkill.Count], false);
				// Timer values come from the save, so cool time, charge time, use count and PreCT
				// continue from where they stopped.
				_ASkill.m_SkillParam.m_CoolTime = _Skill["CoolTime"].GetInt();
				_ASkill.m_SkillParam.m_ChargeTime = _Skill["ChargeTime"].GetInt();
				_ASkill.m_SkillParam.m_UsedCount = _Skill["UsedCount"].GetInt();
				_ASkill.m_Probability = _Skill["Probability"].GetFloat();
				_ASkill.m_Priority = _Skill["Priority"].GetInt();
				_ASkill.m_SkillParam.m_PreCT = _Skill["PreCT"].GetInt();
				m_ActiveSkill.Add(_ASkill);
			}

			var _SSkillVoice = Array.AsReadOnly(new[]{ CGameVoice.Category.enemy_support_skill_1, CGameVoice.Category.enemy_support_skill_2, CGameVoice.Category.enemy_support_skill_3, CGameVoice.Category.enemy_support_skill_4});
			m_SupportSkill.Clear();
			foreach(var _Skill in i_Json["SupportSkill"]) {
				_SkillID = _Skill["ID"].GetString();
				SSkill _SSkill = new SSkill();
				_SSkill.m_SkillParam = new CSupportSkillParam( new [] {_SkillID}, "", m_Unit , 0 , new int[]{0} , _SSkillVoice[m_SupportSkill.Count]);
				_SSkill.m_SkillParam.m_CoolTime = _Skill["CoolTime"].GetInt();
				_SSkill.m_SkillParam.m_ChargeTime = _Skill["ChargeTime"].GetInt();
				_SSkill.m_SkillParam.m_UsedCount = _Skill["UsedCount"].GetInt();
				_SSkill.m_Probability = _Skill["Probability"].GetFloat();
				_SSkill.m_Priority = _Skill["Priority"].GetInt();
				_SSkill.m_SkillParam.m_PreCT = _Skill["PreCT"].GetInt();
				m_SupportSkill.Add(_SSkill);
			}

			// 所謂ボス技.
			_SkillID = i_Json["SpecialSkill"]["ID"].GetString();
			// The saved type name, not the master row, decides which param class rebuilds the
			// special skill.
			var _SkillType = i_Json["SpecialSkill"]["Typeof"].GetString();
			if(_SkillType == typeof(CActiveSkillParam).ToString()){
				m_SpecialSkill = new CActiveSkillParam( new [] {_SkillID}, "", m_Unit , 0 , new int[]{0} , CGameVoice.Category.special_skill, false);
				m_SpecialSkill.m_bSpecialSkill = true;
			} else if(_SkillType == typeof(CSpecialSkillParam).ToString()){
				m_SpecialSkill = new CSpecialSkillParam( new [] {_SkillID}, "", m_Unit , 0 , new int[]{0} , false);
			}
			m_SpecialSkill.m_CoolTime = i_Json["SpecialSkill"]["CoolTime"].GetInt();
			m_SpecialSkill.m_ChargeTime = i_Json["SpecialSkill"]["ChargeTime"].GetInt();
			m_SpecialSkill.m_UsedCount = i_Json["SpecialSkill"]["UsedCount"].GetInt();
			m_SpecialSkill.m_PreCT = i_Json["SpecialSkill"]["PreCT"].GetInt();
			
			// Rebuilt only when the save has "PopSkill" and the row names an arrival skill. For
			// the special genre the row's special skill ID is used instead of the arrival ID: it
			// becomes a special-skill param when an animation name is set, otherwise an active
			// skill flagged special.
			if(i_Json.KeyIsValid("PopSkill")&&_ParamData.m_sArrSkill!="")
			{			
				m_PopSkill = new PopSkill();
				DSkillSettingData _DSkillSettingData = DSkillSetting.GetData(_ParamData.m_sArrSkill);
				if(_DSkillSettingData != null) {
					if(_DSkillSettingData.m_sGenre == DSkillDefine.SKILL_GENRE_SPECIAL) {
						if(_ParamData.m_sSpecialSkillAnimeName != "" ){
							m_PopSkill.m_Skill = new CSpecialSkillParam( new [] {_ParamData.m_sSpecialSkillID}, "", m_Unit , 0 , new int[]{0} , false);
						} else {
							m_PopSkill.m_Skill = new CActiveSkillParam( new [] {_ParamData.m_sSpecialSkillID}, "", m_Unit , 0 , new int[]{0} , CGameVoice.Category.enemy_fast_skill, true);
							m_PopSkill.m_Skill.m_bSpecialSkill = true;
						}
					} else if(_DSkillSettingData.m_sGenre == DSkillDefine.SKILL_GENRE_ACTIVE) {
						m_PopSkill.m_Skill = new CActiveSkillParam( new [] {_ParamData.m_sArrSkill}, "", m_Unit , 0 , new int[]{0} , CGameVoice.Category.enemy_fast_skill, false);
					} else if(_DSkillSettingData.m_sGenre == DSkillDefine.SKILL_GENRE_SUPPORT) {
						m_PopSkill.m_Skill = new CSupportSkillParam( new [] {_ParamData.m_sArrSkill}, "", m_Unit , 0 , new int[]{0} , CGameVoice.Category.enemy_fast_skill);
					}

					// The timing comes from the master row; the timers come from the save.
					m_PopSkill.m_Timing = _ParamData.m_sArrSkillTrgStep;
					m_PopSkill.m_Skill.m_CoolTime = i_Json["PopSkill"]["CoolTime"].GetInt();
					m_PopSkill.m_Skill.m_ChargeTime = i_Json["PopSkill"]["ChargeTime"].GetInt();
					m_PopSkill.m_Skill.m_UsedCount = i_Json["PopSkill"]["UsedCount"].GetInt();
					m_PopSkill.m_Skill.m_PreCT = i_Json["PopSkill"]["PreCT"].GetInt();
				}
			}

			// Follows the same genre rules as the arrival skill, but uses the death voice and the
			// row's souvenir skill ID.
			if(i_Json.KeyIsValid("SouvenirSkill")&&_ParamData.m_sSouvenirSkill!="")
			{
				DSkillSettingData _SouvenirSkill = DSkillSetting.GetData(_ParamData.m_sSouvenirSkill);
				if(_SouvenirSkill != null)
				{
					if(_SouvenirSkill.m_sGenre == DSkillDefine.SKILL_GENRE_SPECIAL ) {
						if(_ParamData.m_sSpecialSkillAnimeName != "" ){
							m_SouvenirSkill = new CSpecialSkillParam( new [] {_ParamData.m_sSpecialSkillID}, "", m_Unit , 0 , new int[]{0} , false);
						} else {
							m_SouvenirSkill = new CActiveSkillParam( new [] {_ParamData.m_sSpecialSkillID}, "", m_Unit , 0 , new int[]{0} , CGameVoice.Category.enemy_death_skill, true);
							m_SouvenirSkill.m_bSpecialSkill = true;
						}
					} else if(_SouvenirSkill.m_sGenre == DSkillDefine.SKILL_GENRE_ACTIVE) {
						m_SouvenirSkill = new CActiveSkillParam( new [] {_ParamData.m_sSouvenirSkill}, "", m_Unit , 0 , new int[]{0} , CGameVoice.Category.enemy_death_skill, false);
					} else if(_SouvenirSkill.m_sGenre == DSkillDefine.SKILL_GENRE_SUPPORT) {
						m_SouvenirSkill = new CSupportSkillParam( new [] {_ParamData.m_sSouvenirSkill}, "", m_Unit , 0 , new int[]{0} , CGameVoice.Category.enemy_death_skill);
					}
					m_SouvenirSkill.m_CoolTime = i_Json["SouvenirSkill"]["CoolTime"].GetInt();
					m_SouvenirSkill.m_ChargeTime = i_Json["SouvenirSkill"]["ChargeTime"].GetInt();
					m_SouvenirSkill.m_UsedCount = i_Json["SouvenirSkill"]["UsedCount"].GetInt();
					m_SouvenirSkill.m_PreCT = i_Json["SouvenirSkill"]["PreCT"].GetInt();
				}
			}

			// Each saved passive skill is rebuilt from its ID and added to m_PassiveSkill.
			foreach(var _PassiveSkill in i_Json["PassiveSkill"])
			{
				CPassiveSkillParam _PassiveSkillParam = new CPassiveSkillParam( new [] {_PassiveSkill["ID"].GetString()}, "", m_Unit , 1 , new int[]{0} , CPassiveSkillParam.Type.Passive);
				m_PassiveSkill.Add(_PassiveSkillParam);

				// 有効ターゲットの設定を元に戻す
				var _EffectiveTargetJson = _PassiveSkill["EffectiveTarget"];
				// "EffectiveTarget" holds one list per effect, in the same order as m_Effects.
				// Ally entries point into m_AllyUnits by integer index, and enemy entries are
				// found by string ID through GetEnemyUnit.
				foreach (var _ES in _EffectiveTargetJson.Select( (Value,Index)=>new {Value,Index}))
				{
					foreach( var _Data in _ES.Value.Select( (Value,Index)=>new {Value,Index})) 
					{
						if( _Data.Value.KeyIsValid("CAllyUnit") ) {
							var _AllyID = _Data.Value["CAllyUnit"].GetInt() ;
							CAllyUnit _AllyUnit = CUnitManager.m_Instance.m_AllyUnits[_AllyID] as CAllyUnit;
							_PassiveSkillParam.m_Effects[_ES.Index].m_SkillEffect.m_EffectiveTarget.Add(_AllyUnit);
						} else if( _Data.Value.KeyIsValid("CEnemyUnit") ) {
							var _EnemyID = _Data.Value["CEnemyUnit"].GetString() ;	// こっちは文字列の事故防止版でやろう
							CEnemyUnit _EnemyUnit = CUnitManager.m_Instance.GetEnemyUnit(_EnemyID);
							_PassiveSkillParam.m_Effects[_ES.Index].m_SkillEffect.m_EffectiveTarget.Add(_EnemyUnit);
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds skills from the master row only, with default timers. Nothing happens when
		/// m_ParamID is empty; when the row is missing, only the normal attack ID and a fallback
		/// special skill are set.
		/// </summary>
		public void SetSkill()
		{
			DQuestBattleEnemyParamData _ParamData = DQuestBattleEnemyParam.GetData(m_ParamID);

			if( !string.IsNullOrEmpty(m_ParamID) ) {
				if (_ParamData != null) {
					if( _ParamData.m_sActPatternID != null ){
						var _ActPatternIDList = _ParamData.m_sActPatternID.Where(x => x != "");
						if(_ActPatternIDList.Count() > 0){
							m_ActionPattern = new CActionPattern(this.m_Unit as CEnemyUnit, _ActPatternIDList.ToArray() );
						}
					}

					m_NormalAttackID = _ParamData.m_sNormalAtkID;

					var _ASkillVoice = Array.AsReadOnly(new[]{ CGameVoice.Category.enemy_active_skill_1, CGameVoice.Category.enemy_active_skill_2, CGameVoice.Category.enemy_active_skill_3, CGameVoice.Category.enemy_active_skill_4});
					m_ActiveSkill.Clear();
					if (_ParamData.m_ActiveSkill != null) {
						foreach (var _Skill in _ParamData.m_ActiveSkill) {
							// Blank IDs are skipped before the voice index is taken, so they use
							// no voice slot: IDs "", "a", "b" give "a" voice _1 and "b" voice _2.
							if(_Skill.m_sID==""){continue;}
							ASkill _ASkill = new ASkill();
							// ここで、ボイスの種類、選択対象、スキルゲージを無視する
							_ASkill.m_SkillParam = new CActiveSkillParam( new [] {_Skill.m_sID}, "", m_Unit , 0 , new int[]{0} , _ASkillVoice[m_ActiveSkill.Count], false);
							_ASkill.m_Probability = _Skill.m_pProbability;
							_ASkill.m_Priority = _Skill.m_iPriority;
							m_ActiveSkill.Add(_ASkill);
						}
					}

					var _SSkillVoice = Array.AsReadOnly(new[]{ CGameVoice.Category.enemy_support_skill_1, CGameVoice.Category.enemy_support_skill_2, CGameVoice.Category.enemy_support_skill_3, CGameVoice.Category.enemy_support_skill_4});
					m_SupportSkill.Clear();
					if (_ParamData.m_SupportSkill != null) {
						foreach (var _Skill in _ParamData.m_SupportSkill) {
							if(_Skill.m_sID==""){continue;}
							SSkill _SSkill = new SSkill();
							_SSkill.m_SkillParam = new CSupportSkillParam( new [] {_Skill.m_sID}, "", m_Unit , 0 , new int[]{0} , _SSkillVoice[m_SupportSkill.Count]);
							_SSkill.m_Probability = _Skill.m_pProbability;
							_SSkill.m_Priority = _Skill.m_iPriority;
							m_SupportSkill.Add(_SSkill);
						}
					}
					
					// The special skill's type depends on the row's animation name: non-empty
					// gives a special-skill param, empty gives an active skill flagged special.
					if(_ParamData.m_sSpecialSkillAnimeName != "" ){
						m_SpecialSkill = new CSpecialSkillParam( new [] {_ParamData.m_sSpecialSkillID}, "", m_Unit , 0 , new int[]{0} , false);
					} else {
						m_SpecialSkill = new CActiveSkillParam( new [] {_ParamData.m_sSpecialSkillID}, "", m_Unit , 0 , new int[]{0} , CGameVoice.Category.special_skill, true);
						m_SpecialSkill.m_bSpecialSkill = true;
					}
					if (_ParamData.m_sPassiveSkill != null) {
						foreach (var _Skill in _ParamData.m_sPassiveSkill) {
							if(_Skill==""){continue;}
							CPassiveSkillParam _PassiveSkillParam = new CPassiveSkillParam( new [] {_Skill}, "", m_Unit , 1 , new int[]{0} , CPassiveSkillParam.Type.Passive);
							m_PassiveSkill.Add(_PassiveSkillParam);						
						}
					}

					// Only the active and support genres produce a skill here; the timing is
					// copied whenever the setting row exists.
					if(_ParamData.m_sArrSkill != "")
					{			
						m_PopSkill = new PopSkill();
						DSkillSettingData _DSkillSettingData = DSkillSetting.GetData(_ParamData.m_sArrSkill);
						if(_DSkillSettingData != null) {
							if(_DSkillSettingData.m_sGenre == DSkillDefine.SKILL_GENRE_ACTIVE) {
								m_PopSkill.m_Skill = new CActiveSkillParam( new [] {_ParamData.m_sArrSkill}, "", m_Unit , 0 , new int[]{0} , CGameVoice.Category.enemy_fast_skill, false);
							} else if(_DSkillSettingData.m_sGenre == DSkillDefine.SKILL_GENRE_SUPPORT) {
								m_PopSkill.m_Skill = new CSupportSkillParam( new [] {_ParamData.m_sArrSkill}, "", m_Unit, 0 , new int[]{0}, CGameVoice.Category.enemy_fast_skill);
							}
							m_PopSkill.m_Timing = _ParamData.m_sArrSkillTrgStep;
						}
					}

					if(_ParamData.m_sSouvenirSkill!="")
					{
						DSkillSettingData _SouvenirSkill = DSkillSetting.GetData(_ParamData.m_sSouvenirSkill);
						if(_SouvenirSkill != null) {
							if(_SouvenirSkill.m_sGenre == DSkillDefine.SKILL_GENRE_ACTIVE) {
								m_SouvenirSkill = new CActiveSkillParam( new [] {_ParamData.m_sSouvenirSkill}, "", m_Unit , 0 , new int[]{0} , CGameVoice.Category.enemy_death_skill, false);
							} else if(_SouvenirSkill.m_sGenre == DSkillDefine.SKILL_GENRE_SUPPORT) {
								m_SouvenirSkill = new CSupportSkillParam( new [] {_ParamData.m_sSouvenirSkill}, "", m_Unit , 0 , new int[]{0} , CGameVoice.Category.enemy_death_skill);
							}
						}
					}

				} else {
					m_NormalAttackID = "";

					// With no master row, the special skill falls back to an active skill flagged
					// special unless CSpecialSkill reports data for this unit, in which case it is
					// a special-skill param with an empty ID.
					if (!CSpecialSkill.IsExistSpecialSkillData(m_Unit)) {
						m_SpecialSkill = new CActiveSkillParam( new [] {"10000"}, "", m_Unit , 0 , new int[]{0} , CGameVoice.Category.special_skill, true);
						m_SpecialSkill.m_bSpecialSkill = true;
					} else {
						m_SpecialSkill = new CSpecialSkillParam( new [] {""}, "", m_Unit , 0 , new int[]{0} , false);
					}
				}
			}
		}

		public CEnemyUnit GetUnit()
		{
			// Returns null if the owning unit is not a CEnemyUnit.
			return m_Unit as CEnemyUnit;
		}

		// ブレイクゲージ減少
		public void DecBreakGauge()
		{
			// The unit's position in the front enemy list selects its UI. The null checks on the
			// UI guard the calls below when no UI comes back for that index.
			var _EnemyIndex = CUnitManager.m_Instance.m_FrontEnemyUnits.IndexOf(GetUnit());
			// 起死回生発動できないようにHPを最大値にしておく
			m_Hp = GetBaseHpMax();
			SetUIStatus();
			var _BtlUiEnemy = CBtlUiSpine.m_Instance.GetEnemyUI(_EnemyIndex);
			if( _BtlUiEnemy != null ){
				_BtlUiEnemy.LostBreakIcon();
			}

			// Lowered by one and held at zero: 1 becomes 0, and 0 also stays 0.
			m_BreakGauge-- ;
			if( m_BreakGauge < 0 ) {
				m_BreakGauge = 0;
			}

			if( _BtlUiEnemy != null ) {
				// The HP bar is refreshed only after both the HP reset and the gauge change.
				_BtlUiEnemy.SetEnemyHpBar(true); 
			}
		}

		// スキルCT更新
		public void UpdateCoolTime()
		{
			var _StatusEffectMgr = GetUnit().m_StatusEffectMgr;
			// Skill timers advance only when none of the five listed intercept states is active.
			// Without an action pattern each skill's own timers advance; otherwise the pattern
			// updates its own CT.
			if( !_StatusEffectMgr.IsActInterceptState("abnml_43") &&
				!_StatusEffectMgr.IsActInterceptState("abnml_64") &&
				!_StatusEffectMgr.IsActInterceptState("abnml_85") &&
				!_StatusEffectMgr.IsActInterceptState("abnml_78") &&
				!_StatusEffectMgr.IsActInterceptState("abnml_99")){
				// 行動パターンを使わない場合
				if (m_ActionPattern == null || !m_ActionPattern.IsExist()) {
					for (var i = 0; i < m_ActiveSkill.Count; i++) {
						m_ActiveSkill[i].m_SkillParam.UpdateChargeTime();
						m_ActiveSkill[i].m_SkillParam.UpdateCoolTime();
						m_ActiveSkill[i].m_SkillParam.m_bHealCT = true;
					}
					for (var i = 0; i < m_SupportSkill.Count; i++) {
						m_SupportSkill[i].m_SkillParam.UpdateChargeTime();
						m_SupportSkill[i].m_SkillParam.UpdateCoolTime();
						m_SupportSkill[i].m_SkillParam.m_bHealCT = true;
					}
				} else {
					m_ActionPattern.UpdateCT();
				}
			}
			
			// スキル内でCTを使うため行動スキル毎にCT初期値が異なっているためプリCT更新
			m_SpecialSkill.m_PreCT = m_SpecialSkill.GetCoolTime();

			// 必殺は行動パターンに影響しないため、CTは減る
			m_SpecialSkill.UpdateChargeTime();
			m_SpecialSkill.UpdateCoolTime();
			// The special skill advances even under those states, and its heal flag is set every
			// call.
			m_SpecialSkill.m_bHealCT = true;
		}

		// 行動スキルのCT回復したものにフラグを立てる
		public void EnabledHealCT()
		{
			// Sets the heal flag on every active, support and special skill without touching their
			// timers.
			for (var i = 0; i < m_ActiveSkill.Count; i++) {
				m_ActiveSkill[i].m_SkillParam.m_bHealCT = true;
			}
			for (var i = 0; i < m_SupportSkill.Count; i++) {
				m_SupportSkill[i].m_SkillParam.m_bHealCT = true;
			}
			m_SpecialSkill.m_bHealCT = true;
		}

		// ターゲット補正値を加算
		public void AddTargetCorrectionValue(AbstractUnit i_Unit, int i_Value)
		{
			// Adds to an existing entry or creates one: adding 5 and then 3 for the same unit
			// gives 8.
			if( m_TargetCorrectionValue.ContainsKey(i_Unit) ){
				m_TargetCorrectionValue[i_Unit] += i_Value;
			} else {
				m_TargetCorrectionValue[i_Unit] = i_Value;
			}
		}

		// ターゲット補正値をクリアする
		public void ClearTargetCorrectionValue()
		{
			// Drops every unit's accumulated value at once.
			m_TargetCorrectionValue.Clear();
		}
	}
}
