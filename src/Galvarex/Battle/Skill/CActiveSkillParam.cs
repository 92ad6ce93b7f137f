/*
 * Specialises the base skill for active skills, including actives flagged as special: it loads
 * data from the active level group, formats log labels and limits the recast countdowns by unit
 * side. The short constructor unpacks a CParameter.CActiveSkill into the long one, which runs the
 * base constructor and loads the data. Ally skills count down only while the unit is in the unit
 * manager's temporary front list.
 */
using System;
using UnityEngine;
using static Galvarex.Game.CCharacters;
using Galvarex.MD;
using Galvarex.Unit;

/// <summary>
/// アクティブスキルパラメーター
/// </summary>
namespace Galvarex.Battle.Skill
{
    /// <summary>
    /// アクティブスキルパラメーター
    /// </summary>
	public class CActiveSkillParam : AbstractSkillParam
	{
		public CActiveSkillParam( CParameter.CActiveSkill i_Skill, AbstractUnit i_Unit, Galvarex.Game.CGameVoice.Category i_VoiceCategory, bool i_bSpecial = false ) : this( i_Skill.m_SkillCandidates, i_Skill.m_strSkillID, i_Unit, i_Skill.m_Lv, i_Skill.m_Enh, i_VoiceCategory, i_bSpecial )
        {
            // Runs after the chained constructor has already called SetActiveSkillParam, so the -1
            // marks do not affect the data loaded there.
            for( int Lop = 0 ; Lop < m_Candidate.Length ; ++ Lop )
            {
                if( !i_Skill.IsOverWrite( Lop ) )
                {
                    m_Candidate [ Lop ].m_Enhanced = -1;
                }
            }
        }

        public CActiveSkillParam( string[] i_ID, string i_GroupID, AbstractUnit i_Unit, int i_Level, int[] i_Enhanced, Galvarex.Game.CGameVoice.Category i_VoiceCategory, bool i_bSpecial = false) : base(i_ID, i_GroupID, i_Unit, i_Level, i_Enhanced, i_VoiceCategory, i_bSpecial)
        {
            // ACT仕様（使用回数に制限なし）
            m_UsedLimit = 0;

            SetActiveSkillParam();
        }

        public override string GetLogName()
        {
            string id = m_Unit.m_Param.GetParamID();
            return "【" + ( m_bSpecialSkill ? "必殺技" : "Aスキル" ) + "】[" + id + ":" + m_Unit.m_Param.GetName() + ":" + m_Name + "]";
        }

        public override string GetLogActivation()
        {
            string id = m_Unit.m_Param.GetParamID();
            return "【" + ( m_bSpecialSkill ? "必殺技" : "Aスキル" ) + "】[" + id + ":" + m_Unit.m_Param.GetName() + ":" + m_Name + "] 開始";
        }

        #region recast
        public override void SetChargeTime() { m_ChargeTime = m_ChargeTimeMax; }
        /// <summary>
        /// Declared without override, so it hides the base method and this check runs only through
        /// a CActiveSkillParam reference. Units that are neither ally nor enemy never count down.
        /// </summary>
        public void UpdateChargeTime()
        {
            if ((m_Unit is CAllyUnit))
            {
                if (!CUnitManager.m_Instance.GetTmpFrontUnit().Contains( m_Unit as CAllyUnit ) ) { return; }
                base.UpdateChargeTime();
            }
            else
            if ((m_Unit is CEnemyUnit))
            {
                base.UpdateChargeTime();
            }
        }

        public override void SetCoolTime() { m_CoolTime = m_CoolTimeMax; }
        public void UpdateCoolTime()
        {
            if ((m_Unit is CAllyUnit))
            {
                // Dead allies keep their cool time.
                if(m_Unit.m_Param.IsDead() ) { return; }
                if (!CUnitManager.m_Instance.GetTmpFrontUnit().Contains( m_Unit as CAllyUnit ) ) { return; }
                base.UpdateCoolTime();
            }
            else
            if ((m_Unit is CEnemyUnit))
            {
                base.UpdateCoolTime();
            }
        }
        #endregion

    }
}
