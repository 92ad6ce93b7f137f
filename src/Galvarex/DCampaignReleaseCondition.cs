#define _EXCEPTION


using System.Collections.Generic;

using SelbeDex;
using SelbeDex.Json;

namespace Galvarex
{
	namespace MD
	{
		public class DCampaignReleaseCondition : CMasterRoot
		{
			private Dictionary<string, DCampaignReleaseConditionData> m_Data = new Dictionary<string, DCampaignReleaseConditionData>();

			public override void Initialize(JsonNode i_JsonNode)
			{
				m_Data.Clear();

				int max = i_JsonNode.Count;
				for ( int i = 0; i < max; ++i )
				{
					DCampaignReleaseConditionData data = DataInit(i_JsonNode[i]);
					m_Data.Add(data.m_sID, data);
				}
			}

			private DCampaignReleaseConditionData DataInit(JsonNode i_JsonNode)
			{
				DCampaignReleaseConditionData tData = new DCampaignReleaseConditionData();

				JsonNode jsonNode = i_JsonNode;
				JsonNode node = null;

				int tmpCount = 0;

				tData.LoadBase( jsonNode );
				tData.m_sCheckTiming = CJsonNodeCtr.GetString( jsonNode, "check_timing" );
				tData.m_iCheckCounter = CJsonNodeCtr.GetInt( jsonNode, "check_counter" );
				tData.m_iTotalPoint = CJsonNodeCtr.GetInt( jsonNode, "total_point" );

				string pointTable = "point_table";
				tmpCount = CJsonNodeCtr.GetListCount( jsonNode, pointTable );
				tData.m_Cond = ((tmpCount == 0) ? new DCampaignReleaseConditionData.CCond[]{} : new DCampaignReleaseConditionData.CCond[tmpCount]);
				for ( int i = 0; i < tmpCount; ++i )
				{
					tData.m_Cond[i] = new DCampaignReleaseConditionData.CCond();
					node = jsonNode[pointTable][i];
					tData.m_Cond[i].m_iPoint = CJsonNodeCtr.GetInt(node, "point");
					tData.m_Cond[i].m_sType = CJsonNodeCtr.GetString(node, "type");
					tData.m_Cond[i].m_sValidate = CJsonNodeCtr.GetString(node, "validate");
					tData.m_Cond[i].m_sArg1 = CJsonNodeCtr.GetString(node, "arg1");
					tData.m_Cond[i].m_sArg2 = CJsonNodeCtr.GetString(node, "arg2");
					tData.m_Cond[i].m_sArg3 = CJsonNodeCtr.GetString(node, "arg3");
					tData.m_Cond[i].m_sArg4 = CJsonNodeCtr.GetString(node, "arg4");
				}


				return tData;
			}

			public static DCampaignReleaseConditionData GetData( string i_ID )
			{
#if _EXCEPTION
				if ( m_Instance == null )
				{
					return null;
				}
#endif
				DCampaignReleaseConditionData ret;
				m_Instance.m_Data.TryGetValue( i_ID, out ret );
				return ret;
			}
			public static DCampaignReleaseCondition m_Instance = new DCampaignReleaseCondition();
		}
	}
}
