/*
 * Holds the battle parameters of a rotation skill; the log text calls it a special move when
 * m_bSpecialSkill is set. The constructor reads the activation timing from the first candidate's
 * setting row, and ACT_TIMING lists the known timing codes. For ally units, charge and cool timers
 * advance only while the unit is alive and not in CUnitManager's temporary front-unit list. Every
 * timer reset or advance refreshes the ally's rotation panel. For non-ally units, these overrides
 * do nothing.
 */
using System;
using UnityEngine;
using static Galvarex.Game.CCharacters.CParameter;
using Galvarex.Unit;
using Galvarex.MD;
using Galvarex.Game;
using static Galvarex.Game.CGameVoice;

namespace Galvarex.Battle.Skill
{
	/// <summary>
	/// ローテーションスキル
	/// </summary>
	public class CRotationSkillParam : AbstractSkillParam
	{
		/// <summary>
		/// 発動タイミングリスト
		/// </summary>
		public static readonly string[] ACT_TIMING = new string[]
		{
			"rst_1",	// 邀撃
			"rst_2",	// 反撃
			"rst_3",	// 支援攻撃
			"rst_4",	// 援護
		};

		/// <summary>
		/// ローテーションスキル発動タイミング
		/// </summary>
		public string	m_ActTiming { get; private set; }

		public override string GetLogName()
		{
			string id = m_Unit.m_Param.GetParamID();
			return "【"+(m_bSpecialSkill?"必殺技":"Rスキル")+"】["+id+":"+m_Unit.m_Param.GetName()+":"+m_Name+"]";
		}
		public override string GetLogActivation()
		{
			string id = m_Unit.m_Param.GetParamID();
			return "【"+(m_bSpecialSkill?"必殺技":"Rスキル")+"】["+id+":"+m_Unit.m_Param.GetName()+":"+m_Name+"] 開始";
		}

		/// <summary>
		/// The base constructor finishes first. After that, candidates the source skill does not
		/// mark as overwritten get m_Enhanced -1.
		/// </summary>
		public CRotationSkillParam( CRotateSkill i_Skill, AbstractUnit i_Unit, CGameVoice.Category i_VoiceCategory )
			: this( i_Skill.m_SkillCandidates, i_Skill.m_strSkillID, i_Unit, i_Skill.m_Lv, i_Skill.m_Enh, i_VoiceCategory, false )
		{
			for(int i = 0; i < m_Candidate.Length; ++i){
				if( !i_Skill.IsOverWrite(i) ){
					m_Candidate[i].m_Enhanced = -1;
				}
			}
		}

		/// <summary>
		/// i_Dummy reaches only SetRotationSkillParam; the base constructor always receives false.
		/// </summary>
		public	CRotationSkillParam( string[] i_ID, string i_GroupID, AbstractUnit i_Unit, int i_Level, int[] i_Enhanced, CGameVoice.Category i_VoiceCategory , bool i_Dummy)
			: base( i_ID, i_GroupID, i_Unit, i_Level, i_Enhanced, i_VoiceCategory, false )
		{
			m_UsedLimit = 0;

			SetRotationSkillParam( i_Dummy );

			// The timing comes from candidate 0 only, whatever the other candidates hold.
			DSkillSettingData setting = DSkillSetting.GetData( m_Candidate[0].m_ID );
			m_ActTiming = setting.m_sRotTiming;
        }

        public override void	SetChargeTime()
		{
			CAllyUnit ally = m_Unit as CAllyUnit;
			if( ally != null ){
				m_ChargeTime		= m_ChargeTimeMax;
				if( ally.m_RotationPanel ) {
					ally.m_RotationPanel.ApplyRotationSkillInfo( -1 );
				}

			}
		}

		public override void	UpdateChargeTime()
		{
			CAllyUnit ally = m_Unit as CAllyUnit;
			if( ally != null ){
				if( ally.m_Param.IsDead() ) {
					return;
				}
				// A unit in the temporary front list keeps its timer frozen; only units outside
				// that list progress.
				if( CUnitManager.m_Instance.GetTmpFrontUnit().Contains( ally ) ) {
					return;
				}

				base.UpdateChargeTime();

				// The panel is refreshed after the base update so that it shows the new remaining
				// time.
				if( ally.m_RotationPanel ) {
					ally.m_RotationPanel.ApplyRotationSkillInfo( -1 );
				}
			}
		}

		public override void	SetCoolTime()
		{
			CAllyUnit ally = m_Unit as CAllyUnit;
			if( ally != null ){
				m_CoolTime		= m_CoolTimeMax;
				if( ally.m_RotationPanel ) {
					ally.m_RotationPanel.ApplyRotationSkillInfo( -1 );
				}
			}
		}

		public override void	UpdateCoolTime()
		{
			CAllyUnit ally = m_Unit as CAllyUnit;
			if( ally != null ){
				if( ally.m_Param.IsDead() ) {
					return;
				}
				if( CUnitManager.m_Instance.GetTmpFrontUnit().Contains( ally ) ) {
					return;
				}
				base.UpdateCoolTime();


                if( ally.m_RotationPanel ) {
					ally.m_RotationPanel.ApplyRotationSkillInfo( -1 );
				}
			}
		}
	}
}
