/*
 * Loads skill combination condition records from a JSON array and looks them up by ID. Each record
 * keeps, in array order, the condition entries from its type1_table list, each a type string with
 * its parameter string. Initialize clears the static instance's dictionary and refills it, so
 * GetData sees only the most recent load.
 */
using SelbeDex.Json;
namespace Galvarex.MD {
	public class DSkillCombinationConditionData : CMasterDataBase{
		public CCond[] m_Cond1;
	
		public class CCond {
			public string m_sType;				//MCond1[].type1
			public string m_sParam;      		//MCond1[].type1_param
		}
	}

	public class DSkillCombinationCondition : CMasterRoot {
		// Data Getter

		// <ID, Data>
		private System.Collections.Generic.Dictionary<string, DSkillCombinationConditionData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillCombinationConditionData>();
		public static DSkillCombinationCondition m_Instance = new DSkillCombinationCondition();

		public override void Initialize(JsonNode i_JsonNode) {
			m_Data.Clear();

			for(int iMax = i_JsonNode.Count, iCnt = 0; iCnt < iMax; iCnt++){
				DSkillCombinationConditionData data = DataInit(i_JsonNode[iCnt]);
				// A repeated or null ID makes Add throw. Records read before that point stay in
				// the table, and the rest are never added.
				m_Data.Add(data.m_sID, data);
			}
		}

		// Data Setter
		private DSkillCombinationConditionData DataInit(JsonNode i_JsonNode){
			DSkillCombinationConditionData m_Data = new DSkillCombinationConditionData();
			JsonNode nodeSrc = i_JsonNode;
			JsonNode nodeChr = null;
			m_Data.LoadBase(nodeSrc);

			string nodeKey;
			int list_Num = 0;

			// type1_table / MCond1[] [DSkillCombinationConditionData.CCond[]]
			nodeKey = "type1_table";
			list_Num = SelbeDex.CJsonNodeCtr.GetListCount(nodeSrc, nodeKey);
			// With no entries, m_Cond1 is the shared zero-length array, never null.
			if(list_Num == 0) m_Data.m_Cond1 = System.Array.Empty<DSkillCombinationConditionData.CCond>();
			else m_Data.m_Cond1 = new DSkillCombinationConditionData.CCond[list_Num];
			for(int paramLoop = 0; paramLoop < list_Num; paramLoop ++) {
				m_Data.m_Cond1[paramLoop] = new DSkillCombinationConditionData.CCond();
				nodeChr = nodeSrc[nodeKey][paramLoop];

				// type1
				m_Data.m_Cond1[paramLoop].m_sType = SelbeDex.CJsonNodeCtr.GetString(nodeChr, "type1");

				// type1_param
				m_Data.m_Cond1[paramLoop].m_sParam = SelbeDex.CJsonNodeCtr.GetString(nodeChr, "type1_param");
			}
			return m_Data;
		}

		public static DSkillCombinationConditionData GetData(string i_ID) {
			// The result is null either when m_Instance is null or when the ID is not in the
			// table.
			if(m_Instance == null) return default(DSkillCombinationConditionData);
			DSkillCombinationConditionData data;
			m_Instance.m_Data.TryGetValue(i_ID, out data);
			return data;
		}
	}
}
