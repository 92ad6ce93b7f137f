/*
 * Loads skill fragment level group records from a JSON array into a static dictionary keyed by
 * record ID, and looks them up by ID. A record keeps its fs_id_table entries in array order, along
 * with level-limit and timer values and an event ID. Initialize clears the dictionary and calls
 * DataInit once per array element. GetData returns null until that has run.
 */
using SelbeDex.Json;
namespace Galvarex.MD {
	public class DSkillFragmentLevelGroupData : CMasterDataBase {
		public CLv[] m_Lv;
		public int m_iFsLvLimRelSet;
		public string m_sFsLvLimTimerEna;
		public string m_sFsTimerEna;
		public string m_sFsTimerDis;
		public string m_sEventID;
	
		/// <summary>
		/// The SkillID and RandomSkillID properties just return the two fields. They let callers
		/// handle these entries through the shared interface.
		/// </summary>
		public class CLv : ILeveledSkillOrRandomSkill {
			public string m_sID;				//MLv[].fs_id
			public string m_sRandomID;			//MLv[].fs_rdm_id

			public string SkillID => m_sID;
			public string RandomSkillID => m_sRandomID;
		}
	}

	public class DSkillFragmentLevelGroup : CMasterRoot {
		// Data Getter

		// <ID, Data>
		private System.Collections.Generic.Dictionary<string, DSkillFragmentLevelGroupData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillFragmentLevelGroupData>();
		public static DSkillFragmentLevelGroup m_Instance = new DSkillFragmentLevelGroup();

		public override void Initialize(JsonNode i_JsonNode) {
			m_Data.Clear();

			for(int iMax = i_JsonNode.Count, iCnt = 0; iCnt < iMax; iCnt++){
				DSkillFragmentLevelGroupData data = DataInit(i_JsonNode[iCnt]);
				// Add throws for a repeated or null ID, stopping the load partway with earlier
				// records kept.
				m_Data.Add(data.m_sID, data);
			}
		}

		// Data Setter
		private DSkillFragmentLevelGroupData DataInit(JsonNode i_JsonNode){
			// This local named m_Data hides the dictionary field inside DataInit, so every m_Data
			// below refers to the new record.
			DSkillFragmentLevelGroupData m_Data = new DSkillFragmentLevelGroupData();
			JsonNode nodeSrc = i_JsonNode;
			m_Data.LoadBase(nodeSrc);

			string nodeKey;
			JsonNode pNode = null;
			int list_Num = 0;

			// fs_id_table / MLv[] [DSkillFragmentLevelGroupData.CLv[]]
			nodeKey = "fs_id_table";
			list_Num = SelbeDex.CJsonNodeCtr.GetListCount(nodeSrc, nodeKey);
			// An empty list leaves m_Lv as the shared zero-length array instead of null.
			if(list_Num == 0) m_Data.m_Lv = System.Array.Empty<DSkillFragmentLevelGroupData.CLv>();
			else m_Data.m_Lv = new DSkillFragmentLevelGroupData.CLv[list_Num];
			for(int paramLoop = 0; paramLoop < list_Num; paramLoop ++) {
				m_Data.m_Lv[paramLoop] = new DSkillFragmentLevelGroupData.CLv();
				pNode = nodeSrc[nodeKey][paramLoop];

				// fs_id
				m_Data.m_Lv[paramLoop].m_sID = SelbeDex.CJsonNodeCtr.GetString(pNode, "fs_id");

				// fs_rdm_id
				m_Data.m_Lv[paramLoop].m_sRandomID = SelbeDex.CJsonNodeCtr.GetString(pNode, "fs_rdm_id");
			}

			// fs_lv_lim_rel_set
			m_Data.m_iFsLvLimRelSet = SelbeDex.CJsonNodeCtr.GetInt(nodeSrc, "fs_lv_lim_rel_set");

			// fs_lv_lim_timer_ena
			m_Data.m_sFsLvLimTimerEna = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "fs_lv_lim_timer_ena");

			// fs_timer_ena
			m_Data.m_sFsTimerEna = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "fs_timer_ena");

			// fs_timer_dis
			m_Data.m_sFsTimerDis = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "fs_timer_dis");

			// event_id
			m_Data.m_sEventID = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "event_id");

			return m_Data;
		}

		public static DSkillFragmentLevelGroupData GetData(string i_ID) {
			// The result is null when m_Instance is null or TryGetValue finds nothing.
			if(m_Instance == null) return default(DSkillFragmentLevelGroupData);
			DSkillFragmentLevelGroupData data;
			m_Instance.m_Data.TryGetValue(i_ID, out data);
			return data;
		}
	}
}
