/*
 * Loads skill combination level group records from a JSON array into one static dictionary. It
 * offers two lookups over it: by record ID, and by the condition ID each record names. A record
 * holds its level entries (skill ID and random skill ID), level-limit and timer values, a
 * condition ID and a priority weight. Initialize must run before either lookup finds anything, and
 * each call replaces the whole table.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD {
	public class DSkillCombinationLevelGroupData : CMasterDataBase {
		public CLv[] m_Lv;
		public int m_iCsLvLimRelSet;
		public string m_sCsLvLimTimerEna;
		public string m_sCsTimerEna;
		public string m_sCsTimerDis;
		public string m_sCsCondID;
		public int m_iCsPriorityWt;

		/// <summary>
		/// Unlike the level entry types of the other groups here, this one does not implement
		/// ILeveledSkillOrRandomSkill, so it offers only its two fields.
		/// </summary>
		public class CLv {
			public string m_sID;				//MLv[].cs_id
			public string m_sRandomID;          //MLv[].cs_rdm_id
		}
	}

	public class DSkillCombinationLevelGroup : CMasterRoot {
		// Data Getter

		// <ID, Data>
		private Dictionary<string, DSkillCombinationLevelGroupData> m_Data = new Dictionary<string, DSkillCombinationLevelGroupData>();
		public static DSkillCombinationLevelGroup m_Instance = new DSkillCombinationLevelGroup();

		public override void Initialize(JsonNode i_JsonNode) {
			m_Data.Clear();

			for(int iMax = i_JsonNode.Count, iCnt = 0; iCnt < iMax; iCnt++){
				DSkillCombinationLevelGroupData data = DataInit(i_JsonNode[iCnt]);
				// Add throws on a duplicate or null ID, leaving a partly filled table.
				m_Data.Add(data.m_sID, data);
			}
		}

		// Data Setter
		private DSkillCombinationLevelGroupData DataInit(JsonNode i_JsonNode){
			DSkillCombinationLevelGroupData m_Data = new DSkillCombinationLevelGroupData();
			JsonNode nodeSrc = i_JsonNode;
			m_Data.LoadBase(nodeSrc);

			string nodeKey;
			JsonNode pNode = null;
			int list_Num = 0;

			// cs_id_table / MLv[] [DSkillCombinationLevelGroupData.CLv[]]
			nodeKey = "cs_id_table";
			list_Num = SelbeDex.CJsonNodeCtr.GetListCount(nodeSrc, nodeKey);
			// Zero entries gives the shared empty array, not null.
			if(list_Num == 0) m_Data.m_Lv = System.Array.Empty<DSkillCombinationLevelGroupData.CLv>();
			else m_Data.m_Lv = new DSkillCombinationLevelGroupData.CLv[list_Num];
			for(int paramLoop = 0; paramLoop < list_Num; paramLoop ++) {
				m_Data.m_Lv[paramLoop] = new DSkillCombinationLevelGroupData.CLv();
				pNode = nodeSrc[nodeKey][paramLoop];

				// cs_id
				m_Data.m_Lv[paramLoop].m_sID = SelbeDex.CJsonNodeCtr.GetString(pNode, "cs_id");

				// cs_rdm_id
				m_Data.m_Lv[paramLoop].m_sRandomID = SelbeDex.CJsonNodeCtr.GetString(pNode, "cs_rdm_id");
			}

			// cs_lv_lim_rel_set
			m_Data.m_iCsLvLimRelSet = SelbeDex.CJsonNodeCtr.GetInt(nodeSrc, "cs_lv_lim_rel_set");

			// cs_lv_lim_timer_ena
			m_Data.m_sCsLvLimTimerEna = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "cs_lv_lim_timer_ena");

			// cs_timer_ena
			m_Data.m_sCsTimerEna = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "cs_timer_ena");

			// cs_timer_dis
			m_Data.m_sCsTimerDis = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "cs_timer_dis");

			// cs_cond_id
			m_Data.m_sCsCondID = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "cs_cond_id");

			// cs_priority_wt
			m_Data.m_iCsPriorityWt = SelbeDex.CJsonNodeCtr.GetInt(nodeSrc, "cs_priority_wt");

			return m_Data;
		}

		public static DSkillCombinationLevelGroupData GetData(string i_ID) {
			if(m_Instance == null) return default(DSkillCombinationLevelGroupData);
			DSkillCombinationLevelGroupData data;
			m_Instance.m_Data.TryGetValue(i_ID, out data);
			return data;
		}

		public static List<DSkillCombinationLevelGroupData> GetDataByCondID(string i_CondID) {
			// Scans every record, so the cost grows with the table. Each call returns a new list:
			// empty when nothing matches, and null only when m_Instance is null. List order
			// follows dictionary enumeration.
			if(m_Instance == null) return default(List<DSkillCombinationLevelGroupData>);
			List<DSkillCombinationLevelGroupData> data = new List<DSkillCombinationLevelGroupData>();
			foreach(var pair in m_Instance.m_Data){
				// String inequality compares by value. For example, a null i_CondID matches
				// exactly the records whose m_sCsCondID is null.
				if(pair.Value.m_sCsCondID != i_CondID) continue;
				data.Add(pair.Value);
			}
			return data;
		}
	}
}
