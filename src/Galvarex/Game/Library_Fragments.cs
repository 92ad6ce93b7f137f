/*
 * Data holders for an owned hero fragment with its skills, and for a reinforcement result with
 * parameters from before and after.
 */
using SelbeDex;
using Galvarex.MD;
using Galvarex.Battle;

namespace Galvarex.Game
{
	public class CHeroFragment
	{
		public         DHeroFragmentData m_Data;
		public  string            m_PossessionID;
		public  long              m_Exp;
		public  int               m_Lv;
		public  int               m_Enable;
        public         CSkill[]          m_Skills;

		/// <summary>
		/// Always has three slots, each null until assigned. m_Skills starts null.
		/// </summary>
		public         string[]          m_SkillID = new string[3];
		//男女が異なるのでHDが所有するSkillは別にしている.

		public CHeroFragment()
		{

		}

		public class CSkill
		{
			public string     m_SkillGroupID;//HFはスキルIDは確定で所持している.
			public int        m_Lv;
			public int        m_Enh;
			public string[]   m_Candidate;
			public bool       m_Released;
		}
	}

	public class CFragmentReinforce
	{
		public string m_Success;
		public CFragments.CParameter m_Before;
		public CFragments.CParameter m_After;
	}
}
