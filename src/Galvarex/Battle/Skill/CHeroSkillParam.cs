/*
 * A hero skill parameter owned by a new CHeroUnit, with no use cap. Its charge and cool counters
 * start at their maxima, so the skill cannot be used until charge time reaches zero.
 */
using Galvarex.Unit;

namespace Galvarex.Battle.Skill
{
    public class CHeroSkillParam : AbstractSkillParam
    {
        public CHeroSkillParam(string[] i_ID, string i_GroupID, int i_Level) : base(i_ID, i_GroupID, new CHeroUnit(), i_Level, new int[i_ID.Length], Game.CGameVoice.Category.none, false)
        {
            SetHeroSkillParam();
            m_UsedLimit     = 0;
            // The maxima are copied after SetHeroSkillParam runs, so the counters start from
            // whatever that call leaves in them.
            m_CoolTime      = m_CoolTimeMax;
            m_ChargeTime    = m_ChargeTimeMax;
        }

        public override string GetLogName()
        {
            return  "【"+(m_bSpecialSkill == true ? "必殺技" : "ギフトスキル")+"】["+ m_Name + "]";
        }
        public override string GetLogActivation()
        {
            return  "【"+(m_bSpecialSkill == true ? "必殺技" : "ギフトスキル")+"】["+ m_Name + "] 開始";
        }

        public override void SetChargeTime()
        {
            m_ChargeTime    = m_ChargeTimeMax;
        }

        public override void SetCoolTime()
        {
            m_CoolTime      = m_CoolTimeMax;
        }

        /// <summary>
        /// A limit of 0 means no cap. The first use waits for charge time to reach zero and later
        /// uses wait for cool time. For example, with a limit of 2 and 2 uses, it returns false.
        /// </summary>
        public override bool CanUse()
        {
            if(m_UsedLimit == 0 || m_UsedCount < m_UsedLimit)
            {
                if((m_UsedCount == 0 && m_ChargeTime == 0) || (m_UsedCount > 0 && m_CoolTime == 0))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
