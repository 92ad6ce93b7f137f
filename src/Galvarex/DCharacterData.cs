/*
 * Holds one character row as DCharacter.DataInit builds it from JSON: IDs, stat caps, string
 * lists, and nested CAlign, CRole, CPSkill and CASkill arrays with one element per table entry.
 */
namespace Galvarex
{
	namespace MD
	{
		public class DCharacterData : CMasterDataBase
		{
			public string m_sKindID;
			public string[] m_sCharaSetID;
			public string m_sRarityID;
			public string m_sTypeID;
			public string m_sSexID;
			public string[] m_sPecID;
			/// <summary>
			/// DataInit always assigns the four nested arrays; a table count of zero gives a
			/// zero-length array, not null.
			/// </summary>
			public CAlign[] m_Align;
			public CRole[]  m_Role;
			public string m_sIntExpID;
			public string m_sCharaExpID;
			public string m_sGrowtCrvID;

			public int m_iHpMax;
			public int m_iPhyAtkMax;
			public int m_iPhyDefMax;
			public int m_iSpeAtkMax;
			public int m_iSpeDefMax;

			public int m_iExHpMax;
			public int m_iExPhyAtkMax;
			public int m_iExPhyDefMax;
			public int m_iExSpeAtkMax;
			public int m_iExSpeDefMax;

			public float m_fSpBasicVal;
			public int m_iSphBasicVal;
			/// <summary>
			/// Read with GetPercent, while m_fSpBasicVal is read with GetFloat.
			/// </summary>
			public float m_pBasicCrtRate;

			public CPSkill[] m_PSkill;
			public string m_sRSkillID;
			public CASkill[] m_ASkill;
			public string m_sGenPurCsID;
			public string m_sSpSkillID;

			public int m_iSpi;
			public int m_iCou;
			public int m_iCon;
			public int m_iRes;
			public int m_iDex;
			public int m_iLuc;

			public string m_sAtkCat;
			public string m_sRebuildMaterialID;
			public string m_sFlavorID;
			public string m_sDebAdvID;
			public string m_sBookID;
			/// <summary>
			/// Filled from the opus_cat_id key.
			/// </summary>
			public string m_sOpusCutID;
			public string m_sAutID;
			public string m_sPlayableFlag;
			public string[] m_sIntReward;
			public string[] m_sSkin;

			public class CAlign
			{
				/// <summary>
				/// Filled from the align and sub_align keys of each align_table entry.
				/// </summary>
				public string m_sID;
				public string m_sSubID;
			}

			public class CRole
			{
				public string m_ID;
				public string m_RelCond;
			}

			public class CPSkill
			{
				public string m_ID;
				public string m_Disp;
				public string m_RelCond;
				public string m_RelCondText;
			}

			public class CASkill
			{
				public string m_ID;
				/// <summary>
				/// Read from as_rel_cond_type, while CPSkill reads ps_rel_cond.
				/// </summary>
				public string m_RelCond;
				public string m_RelCondText;
			}
		}
	}
}
