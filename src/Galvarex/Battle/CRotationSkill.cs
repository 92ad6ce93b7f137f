/*
 * Builds a skill command from a rotation skill parameter and the unit it holds.
 */
using Galvarex.Unit;

namespace Galvarex.Battle {
    public class CRotationSkill : CSkillCommand {
        private bool m_bNg;
        public CRotationSkill(Skill.CRotationSkillParam i_SkillPrm) : base(i_SkillPrm, i_SkillPrm.m_Unit) {

        }

        ~CRotationSkill() {
        }
    }
}
