#define _EXCEPTION

using System.Collections.Generic;
using SelbeDex;
using SelbeDex.Json;

namespace Galvarex
{
	namespace MD
	{
		public class DCampaignReinforceBonus : CMasterRoot
		{
			private Dictionary<string, DCampaignReinforceBonusData> m_Data = new Dictionary<string, DCampaignReinforceBonusData>();

			public override void Initialize(JsonNode i_JsonNode)
			{
				m_Data.Clear();

				int max = i_JsonNode.Count;
				for ( int i = 0; i < max; ++i )
				{
					DCampaignReinforceBonusData data = DataInit(i_JsonNode[i]);
					m_Data.Add(data.m_sID, data);
				}
			}

			private DCampaignReinforceBonusData DataInit(JsonNode i_JsonNode)
			{
				DCampaignReinforceBonusData tData = new DCampaignReinforceBonusData();

				JsonNode jsonNode = i_JsonNode;

				tData.LoadBase( jsonNode );
				tData.m_sTgtCharaID = CJsonNodeCtr.GetString( jsonNode, "cp_tgt_chara_id" );
				tData.m_sAllChara = CJsonNodeCtr.GetString( jsonNode, "cp_all_chara" );
				tData.m_sTgtFragmentID = CJsonNodeCtr.GetString( jsonNode, "cp_tgt_flagm_id" );
				tData.m_sAllFragment = CJsonNodeCtr.GetString( jsonNode, "cp_all_flagm" );
				tData.m_pSuccessProb = CJsonNodeCtr.GetPercent( jsonNode, "cp_scs_prob" );
				tData.m_pGreatSuccessProb = CJsonNodeCtr.GetPercent( jsonNode, "cp_gr_scs_prob" );
				tData.m_pSuperSuccessProb = CJsonNodeCtr.GetPercent( jsonNode, "cp_spr_scs_prob" );
				tData.m_sStartDate = CJsonNodeCtr.GetString( jsonNode, "cp_sd" );
				tData.m_sEndDate = CJsonNodeCtr.GetString( jsonNode, "cp_ed" );
				tData.m_sRelCond = CJsonNodeCtr.GetString( jsonNode, "cp_rel_cond" );
				tData.m_sText = CJsonNodeCtr.GetString( jsonNode, "cp_txt" );
				tData.m_sEventID = CJsonNodeCtr.GetString( jsonNode, "cp_event_id" );

				return tData;
			}

			public static DCampaignReinforceBonusData GetData( string i_ID )
			{
#if _EXCEPTION
				if ( m_Instance == null )
				{
					return null;
				}
#endif
				DCampaignReinforceBonusData ret;
				m_Instance.m_Data.TryGetValue( i_ID, out ret );
				return ret;
			}

			public static Dictionary<string, DCampaignReinforceBonusData> GetData()
			{
				return m_Instance.m_Data;
			}

			public static DCampaignReinforceBonus m_Instance = new DCampaignReinforceBonus();
		}
	}
}
