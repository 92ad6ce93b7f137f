/*
 * Skill effect subtype that builds a root effect with no parent.
 */
using UnityEngine;
using Galvarex.MD;

namespace Galvarex.Battle.Skill
{
    public class CAtatchSkillEffect : CSkillEffect
    {
        public CAtatchSkillEffect( string i_ID, AbstractSkillParam i_SkillParam ) : base( i_ID, i_SkillParam, (CSkillEffect)null )
        {
        }
    }
}
