/*
 * Loads special skill level group records from a JSON array into a static dictionary keyed by
 * record ID, and serves lookups by ID. A record holds its ss_id_table level entries in array
 * order, plus level-limit and timer values. Initialize clears the dictionary and calls DataInit
 * for each element, so GetData returns null for every ID until it has run.
 */
using SelbeDex.Json;
namespace Galvarex.MD {
	public class DSkillSpecialLevelGroupData : CMasterDataBase {
		public CLv[] m_Lv;
		public int m_iSsLvLimRelSet;
		public string m_sSsLvLimTimerEna;
		public string m_sSsTimerEna;
		public string m_sSsTimerDis;
	
		/// <summary>
		/// The SkillID and RandomSkillID properties simply return the two fields, for callers using
		/// the shared interface.
		/// </summary>
		public class CLv : ILeveledSkillOrRandomSkill {
			public string m_sID;				//MLv[].ss_id
			public string m_sRandomID;			//MLv[].ss_rdm_id

			public string SkillID => m_sID;
			public string RandomSkillID => m_sRandomID;
		}
	}

	public class DSkillSpecialLevelGroup : CMasterRoot {
		// Data Getter

		// <ID, Data>
		private System.Collections.Generic.Dictionary<string, DSkillSpecialLevelGroupData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillSpecialLevelGroupData>();
		public static DSkillSpecialLevelGroup m_Instance = new DSkillSpecialLevelGroup();

		public override void Initialize(JsonNode i_JsonNode) {
			m_Data.Clear();

			for(int iMax = i_JsonNode.Count, iCnt = 0; iCnt < iMax; iCnt++){
				DSkillSpecialLevelGroupData data = DataInit(i_JsonNode[iCnt]);
				// Dictionary.Add throws on a duplicate or null ID. That stops loading with only
				// the earlier records present.
				m_Data.Add(data.m_sID, data);
			}
		}

		// Data Setter
		private DSkillSpecialLevelGroupData DataInit(JsonNode i_JsonNode){
			// This local named m_Data hides the dictionary field and holds the record being
			// filled.
			DSkillSpecialLevelGroupData m_Data = new DSkillSpecialLevelGroupData();
			JsonNode nodeSrc = i_JsonNode;
			m_Data.LoadBase(nodeSrc);

			string nodeKey;
			JsonNode pNode = null;
			int list_Num = 0;

			// ss_id_table / MLv[] [DSkillSpecialLevelGroupData.CLv[]]
			nodeKey = "ss_id_table";
			list_Num = SelbeDex.CJsonNodeCtr.GetListCount(nodeSrc, nodeKey);
			// A zero count stores the shared empty array so m_Lv is not null.
			if(list_Num == 0) m_Data.m_Lv = System.Array.Empty<DSkillSpecialLevelGroupData.CLv>();
			else m_Data.m_Lv = new DSkillSpecialLevelGroupData.CLv[list_Num];
			for(int paramLoop = 0; paramLoop < list_Num; paramLoop ++) {
				m_Data.m_Lv[paramLoop] = new DSkillSpecialLevelGroupData.CLv();
				pNode = nodeSrc[nodeKey][paramLoop];

				// ss_id
				m_Data.m_Lv[paramLoop].m_sID = SelbeDex.CJsonNodeCtr.GetString(pNode, "ss_id");

				// ss_rdm_id
				m_Data.m_Lv[paramLoop].m_sRandomID = SelbeDex.CJsonNodeCtr.GetString(pNode, "ss_rdm_id");
			}

			// ss_lv_lim_rel_set
			m_Data.m_iSsLvLimRelSet = SelbeDex.CJsonNodeCtr.GetInt(nodeSrc, "ss_lv_lim_rel_set");

			// ss_lv_lim_timer_ena
			m_Data.m_sSsLvLimTimerEna = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "ss_lv_lim_timer_ena");

			// ss_timer_ena
			m_Data.m_sSsTimerEna = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "ss_timer_ena");

			// ss_timer_dis
			m_Data.m_sSsTimerDis = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "ss_timer_dis");

			return m_Data;
		}

		public static DSkillSpecialLevelGroupData GetData(string i_ID) {
			// Null is returned when m_Instance is null or no record has this ID.
			if(m_Instance == null) return default(DSkillSpecialLevelGroupData);
			DSkillSpecialLevelGroupData data;
			m_Instance.m_Data.TryGetValue(i_ID, out data);
			return data;
		}
	}
}
