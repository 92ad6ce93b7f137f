/*
 * Declares the fields of one skill effect detail record on top of CMasterDataBase. The type has no
 * methods, so nothing in it reads JSON or checks its values.
 */
namespace Galvarex.MD {
	public class DSkillEffectDetailData : CMasterDataBase{
		public string m_sTargetID;
		public string m_sEffSelectID;
		public string m_sKillerEffSelect;
		public string m_sModeEffSelect;
		public string m_sModeCondID;
		public string m_sAddDetailID;
		public bool m_bEffSub;
		public bool m_bEffNotCan;
		public float m_pEffGrantProb;
		public float m_pEffOccProb;
		public string m_sAttachEffID;
		public string[] m_sSkillEffChar;
		/// <summary>
		/// The paired Max and Min fields are independent values; nothing in this type requires Max
		/// to be at least Min.
		/// </summary>
		public int m_iEffQtyMax;
		public int m_iEffQtyMin;
		public float m_pEffProbMax;
		public float m_pEffProbMin;
		public long m_lEffMax;
		public long m_lEffMin;
		public long m_lEffCountMax;
		public long m_lEffCountMin;
		public long m_lEffMulAtkCountMax;
		public long m_lEffMulAtkCountMin;
		public int m_iEffTurnMax;
		public int m_iEffTurnMin;
		public int m_iEffDelayTurn;
		public int m_iHitCount;
		public string m_sHitCountDmgRate;
		public string m_sSkillLbSlct;
		public string m_sGenAniID;
		public bool m_bAniBlankFlag;
		public string m_sHitSe;
		public string m_sEffTgtItemID;
	}
}
