/*
 * Loads skill combination setting records from a JSON array into a static dictionary keyed by
 * record ID. Each record holds a level group ID, a condition ID, a priority weight and a
 * registration order. Initialize clears and refills the table, and GetData returns the record for
 * an ID, or null.
 */
using SelbeDex.Json;
namespace Galvarex.MD {
	/// <summary>
	/// MasterData_Skill
	/// </summary>
	public class DSkillCombinationSettingData : CMasterDataBase{
		public string m_sCsLevelID;		// cs_lv_id
		public string m_sCsCondID;		// cs_cond_id
		/// <summary>
		/// Filled from cs_priority_wt, the same key that DSkillCombinationLevelGroupData reads into
		/// m_iCsPriorityWt.
		/// </summary>
		public int m_iCsPriorityWait;	// cs_priority_wt
		public int m_iRegistrationOrder;// registration_order

	}

	/// <summary>
	/// MasterData_Skill
	/// </summary>
	public class DSkillCombinationSetting : CMasterRoot {
		// Data Getter

		// <ID, Data>
		private System.Collections.Generic.Dictionary<string, DSkillCombinationSettingData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillCombinationSettingData>();
		public static DSkillCombinationSetting m_Instance = new DSkillCombinationSetting();

		public override void Initialize(JsonNode i_JsonNode) {
			m_Data.Clear();

			for(int iMax = i_JsonNode.Count, iCnt = 0; iCnt < iMax; iCnt++){
				DSkillCombinationSettingData data = DataInit(i_JsonNode[iCnt]);
				// A duplicate or null ID makes Add throw. Earlier rows remain and later rows are
				// skipped.
				m_Data.Add(data.m_sID, data);
			}
		}

		// Data Setter
		private DSkillCombinationSettingData DataInit(JsonNode i_JsonNode){
			DSkillCombinationSettingData m_Data = new DSkillCombinationSettingData();
			JsonNode nodeSrc = i_JsonNode;
			m_Data.LoadBase(nodeSrc);

			// cs_lv_id
			m_Data.m_sCsLevelID = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "cs_lv_id");

			// cs_cond_id
			m_Data.m_sCsCondID = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "cs_cond_id");

			// cs_priority_wt
			m_Data.m_iCsPriorityWait = SelbeDex.CJsonNodeCtr.GetInt(nodeSrc, "cs_priority_wt");

			// registration_order
			m_Data.m_iRegistrationOrder = SelbeDex.CJsonNodeCtr.GetInt(nodeSrc, "registration_order");

			return m_Data;
		}

		public static DSkillCombinationSettingData GetData(string i_ID) {
			// Returns null when m_Instance is null or the ID is unknown.
			if(m_Instance == null) return default(DSkillCombinationSettingData);
			DSkillCombinationSettingData data;
			m_Instance.m_Data.TryGetValue(i_ID, out data);
			return data;
		}
	}
}
