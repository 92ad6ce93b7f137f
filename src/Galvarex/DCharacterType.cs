#define _EXCEPTION


using System.Collections.Generic;

using SelbeDex;
using SelbeDex.Json;

namespace Galvarex
{
	namespace MD
	{
		public class DCharacterType : CMasterRoot
		{
			private Dictionary<string, DCharacterTypeData> m_Data = new Dictionary<string, DCharacterTypeData>();

			public override void Initialize(JsonNode i_JsonNode)
			{
				m_Data.Clear();

				int max = i_JsonNode.Count;
				for ( int i = 0; i < max; ++i )
				{
					DCharacterTypeData data = DataInit(i_JsonNode[i]);
					data.m_iIndex = i;
					m_Data.Add(data.m_sID, data);
				}
			}

			private DCharacterTypeData DataInit(JsonNode i_JsonNode)
			{
				DCharacterTypeData tData = new DCharacterTypeData();

				JsonNode jsonNode = i_JsonNode;

				tData.LoadBase( jsonNode );
				tData.m_iDistpPriority = CJsonNodeCtr.GetInt( jsonNode, "disp_priority" );
				tData.m_sTypeName = CJsonNodeCtr.GetString( jsonNode, "type_name" );
				tData.m_sTypeSpell = CJsonNodeCtr.GetString( jsonNode, "type_spelling" );
				tData.m_pBraverMag = CJsonNodeCtr.GetPercent( jsonNode, "braver_mag" );
				tData.m_pShooterMag = CJsonNodeCtr.GetPercent( jsonNode, "shooter_mag" );
				tData.m_pPenetratorMag = CJsonNodeCtr.GetPercent( jsonNode, "penetrator_mag" );
				tData.m_pMysticMag = CJsonNodeCtr.GetPercent( jsonNode, "mystic_mag" );
				tData.m_pStriderMag = CJsonNodeCtr.GetPercent( jsonNode, "strider_mag" );
				tData.m_pCrusherMag = CJsonNodeCtr.GetPercent( jsonNode, "crusher_mag" );
				tData.m_pTrickstarMag = CJsonNodeCtr.GetPercent( jsonNode, "trickstar_mag" );
				tData.m_pIgniteMag = CJsonNodeCtr.GetPercent( jsonNode, "ignite_mag" );
				tData.m_pExtendMag = CJsonNodeCtr.GetPercent( jsonNode, "extend_mag" );
				tData.m_pVariableMag = CJsonNodeCtr.GetPercent( jsonNode, "variable_mag" );
				tData.m_pNeutralMag = CJsonNodeCtr.GetPercent( jsonNode, "neutral_mag" );
				tData.m_pAllMag = CJsonNodeCtr.GetPercent( jsonNode, "all_mag" );
				tData.m_pCrtRateVal = CJsonNodeCtr.GetPercent( jsonNode, "crt_rate_val" );
				tData.m_pSphEffiCom = CJsonNodeCtr.GetPercent( jsonNode, "sph_effi_com" );
				tData.m_pSpAbsCom = CJsonNodeCtr.GetPercent( jsonNode, "sp_abs_com" );
				tData.m_pTypeAtkCom = CJsonNodeCtr.GetPercent( jsonNode, "type_atk_com" );
				tData.m_pTypeDefCom = CJsonNodeCtr.GetPercent( jsonNode, "type_def_com" );
				tData.m_sTypeIcon1_2 = CJsonNodeCtr.GetString( jsonNode, "type_icon_1_2" );
				tData.m_sTypeIcon3 = CJsonNodeCtr.GetString( jsonNode, "type_icon_3" );
				tData.m_sTypeIcon4_5 = CJsonNodeCtr.GetString( jsonNode, "type_icon_4_5" );

				tData.InitMagData();

				return tData;
			}

			public static DCharacterTypeData GetData( string i_ID )
			{
#if _EXCEPTION
				if ( m_Instance == null )
				{
					return null;
				}
#endif
				DCharacterTypeData ret;
				m_Instance.m_Data.TryGetValue( i_ID, out ret );
				return ret;
			}

			public static DCharacterType m_Instance = new DCharacterType();
		}
	}
}
