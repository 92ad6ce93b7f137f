/*
 * Builds a battle skill command from an active skill parameter, handing that parameter and its
 * unit to CSkillCommand.
 */
using UnityEngine;

namespace Galvarex.Battle {
    public class CActiveSkill : CSkillCommand 
    {
        private bool          m_bNg;
        
        /// <summary>
        /// The unit comes from the parameter's own m_Unit field, so the caller passes only the
        /// parameter.
        /// </summary>
        public CActiveSkill(Skill.CActiveSkillParam i_SkillPrm) : base(i_SkillPrm, i_SkillPrm.m_Unit)
        {

        }

        ~CActiveSkill()
        {
        }
    }
}
