/*
 * Holds one character type row read by DCharacterType, including per-type magnification values.
 * DataInit calls InitMagData last, after all of those fields are set, so m_MagData reflects the
 * loaded values.
 */
#define _EXCEPTION

using System.Collections.Generic;

namespace Galvarex
{
	namespace MD
	{
		public class DCharacterTypeData : CMasterDataBase
		{
			/// <summary>
			/// Position of the row in the source array. Initialize sets it after DataInit returns.
			/// </summary>
			public int m_iIndex;
			public int m_iDistpPriority;
			public string m_sTypeName;
			public string m_sTypeSpell;
			public float m_pBraverMag;
			public float m_pShooterMag;
			public float m_pPenetratorMag;
			public float m_pMysticMag;
			public float m_pStriderMag;
			public float m_pCrusherMag;
			public float m_pTrickstarMag;
			public float m_pIgniteMag;
			public float m_pExtendMag;
			public float m_pVariableMag;
			public float m_pNeutralMag;
			public float m_pAllMag;
			public float m_pCrtRateVal;
			public float m_pSphEffiCom;
			public float m_pSpAbsCom;
			public float m_pTypeAtkCom;
			public float m_pTypeDefCom;
			public string m_sTypeIcon1_2;
			public string m_sTypeIcon3;
			public string m_sTypeIcon4_5;
			/// <summary>
			/// Null until InitMagData runs, and only this class can assign it.
			/// </summary>
			public Dictionary<string, float> m_MagData { get; private set; }
			
			public void InitMagData()
			{
				Dictionary<string, float> tDic = new Dictionary<string, float>();

				tDic.Add( "", 0 );
				// Each key pairs a type code with its magnification field. Add throws if a key
				// repeats.
				tDic.Add( "type_braver", m_pBraverMag );
				tDic.Add( "type_shooter", m_pShooterMag );
				tDic.Add( "type_penetrator", m_pPenetratorMag );
				tDic.Add( "type_mystic", m_pMysticMag );
				tDic.Add( "type_strider", m_pStriderMag );
				tDic.Add( "type_crusher", m_pCrusherMag );
				tDic.Add( "type_trickstar", m_pTrickstarMag );
				tDic.Add( "type_ignite", m_pIgniteMag );
				tDic.Add( "type_extend", m_pExtendMag );
				tDic.Add( "type_variable", m_pVariableMag );
				tDic.Add( "type_neutral", m_pNeutralMag );
				tDic.Add( "type_all", m_pAllMag );

				// The dictionary is filled before assignment, and each call replaces the previous
				// one.
				m_MagData = tDic;
			}
		}
	}
}
