/*
 * Builds the battle parameters for a skill from either a character's passive skill or a fragment
 * skill. Both routes pass through the general constructor, which looks up the skill setting row
 * and then sets the timers. For an ally whose unit has m_bSkillLv1 set, the lookup starts at the
 * group's level-one ID and follows overwrite links. Otherwise the lookup uses the first
 * candidate's ID directly, and a fixed fallback ID covers a missing row. The timer overrides set
 * both maxima and current values to zero.
 */
using System;
using UnityEngine;
using Galvarex.Unit;
using static Galvarex.Game.CCharacters.CParameter;
using static Galvarex.Game.CFragments.CParameter;
using Galvarex.MD;
using Galvarex.Game;
using static Galvarex.Game.CGameVoice;

namespace Galvarex.Battle.Skill
{
	public class CPassiveSkillParam : AbstractSkillParam
	{
		/// <summary>
		/// タイプ
		/// </summary>
		public enum Type
		{
			Passive = 0,	// パッシブスキル
			Fragment,		// 欠片
		}

		/// <summary>
		/// タイプ
		/// </summary>
		private Type m_Type;

		/// <summary>
		/// The general constructor runs first and has already chosen the setting, so marking
		/// candidates that are not overwritten with -1 here does not affect that choice.
		/// </summary>
		public CPassiveSkillParam( Galvarex.Game.CCharacters.CParameter.CPassiveSkill i_Skill, AbstractUnit i_Unit, int i_Level )
			: this( i_Skill.m_SkillCandidates, i_Skill.m_strSkillID, i_Unit, i_Level, i_Skill.m_Enh, Type.Passive )
		{
			for(int i = 0; i < m_Candidate.Length; ++i)
			{
				if( !i_Skill.IsOverWrite(i) ){
					m_Candidate[i].m_Enhanced = -1;
				}
			}
		}

		/// <summary>
		/// A zero-filled array goes to the general constructor. Every candidate's m_Enhanced is
		/// replaced with the skill's single m_Enh only after that constructor has returned.
		/// </summary>
		public CPassiveSkillParam( CSkill i_Skill, AbstractUnit i_Unit, int i_Level, Type i_Type )
			: this( i_Skill.m_Candidate, i_Skill.m_SkillGroupID, i_Unit, i_Level, new int[i_Skill.m_Candidate.Length], Type.Fragment )
		{
			for(int i = 0; i < m_Candidate.Length; ++i)
			{
				m_Candidate[i].m_Enhanced = i_Skill.m_Enh;
			}
		}

		public CPassiveSkillParam( string[] i_ID, string i_GroupID, AbstractUnit i_Unit, int i_Level, int[] i_Enhanced, Type i_Type )
			: base( i_ID, i_GroupID, i_Unit, i_Level, i_Enhanced, CGameVoice.Category.none, false )
		{
			m_UsedLimit = 0;

			m_Type = i_Type;

			DSkillSettingData setting = null;
			// Only an ally with a non-null unit record can change m_bInitialParam; other units
			// keep the value set by the base class.
			if( m_Unit is CAllyUnit )
			{
				CAllyUnit ally = m_Unit as CAllyUnit;
				if( ally.m_Unit != null ) {
					m_bInitialParam = ally.m_Unit.m_bSkillLv1;
				}
            }

			if( m_bInitialParam ){
				string skillID = "";
				// The start point is entry 0 of the level table, chosen by m_Type, keyed by the
				// group ID.
				switch( m_Type )
				{
					case Type.Passive:
					{
						skillID = DSkillPassiveSettingGroup.GetData( m_GroupID ).m_Lv[0].m_sID;
					}break;

					case Type.Fragment:
					{
						skillID = DSkillFragmentLevelGroup.GetData( m_GroupID ).m_Lv[0].m_sID;
					}break;
				}
				setting = DSkillSetting.GetData( skillID );
				// Takes one overwrite step per enhancement level; for example, m_Enhanced 2
				// follows two m_sOverWriteID links from the level-one row. A value of 0 or -1
				// takes no step. A broken link restarts from the level-one row, and the walk
				// continues from there.
				for(int i = 0; i < m_Candidate[0].m_Enhanced; ++i){
					setting = DSkillSetting.GetData( setting.m_sOverWriteID );
					if( setting == null ){
						setting = DSkillSetting.GetData( skillID );
					}
				}

			}else{
				setting = DSkillSetting.GetData( m_Candidate[0].m_ID );
			}

			// If no row is found, the first candidate's ID is replaced with a fixed ID so that
			// SetSkillData still gets a setting.
			if( setting == null ){
				m_Candidate[0].m_ID = "rot_tohka01_lv01";
				setting = DSkillSetting.GetData( m_Candidate[0].m_ID );
			}

			SetSkillData( setting );

			m_CoolTime = m_CoolTimeMax;
			m_ChargeTime = m_ChargeTimeMax;
		}

		public override string GetLogName()
		{
			string id = m_Unit.m_Param.GetParamID();
			return "【Pスキル】["+id+":"+m_Unit.m_Param.GetName()+":"+m_Name+"]";
		}
		public override string GetLogActivation()
		{
			string id = m_Unit.m_Param.GetParamID();
			return "【Pスキル】["+id+":"+m_Unit.m_Param.GetName()+":"+m_Name+"]";
		}

		/// <summary>
		/// Zeroing the maximum before copying it makes the current charge zero as well.
		/// </summary>
		public override void	SetChargeTime()
		{
			m_ChargeTimeMax = 0;
			m_ChargeTime	= m_ChargeTimeMax;
		}

		public override void	SetCoolTime()
		{
			m_CoolTimeMax = 0;
			m_CoolTime	= m_CoolTimeMax;
		}

		public void				Execute()
		{
		}
	}
}
