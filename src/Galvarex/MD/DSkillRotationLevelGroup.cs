/*
 * Loads rotation skill level group records from a JSON array into a static dictionary keyed by
 * record ID, and looks them up by ID. A record holds its rs_id_table level entries along with
 * level-limit and timer values. Initialize empties the dictionary and adds one record per element
 * through DataInit, so a second call replaces the first load.
 */
using SelbeDex.Json;
namespace Galvarex.MD {
	public class DSkillRotationLevelGroupData : CMasterDataBase {
		public CLv[] m_Lv;
		public int m_iRsLvLimRelSet;
		public string m_sRsLvLimTimerEna;
		public string m_sRsTimerEna;
		public string m_sRsTimerDis;
	
		/// <summary>
		/// The interface properties return the two fields, letting callers treat these entries like
		/// the other groups' level entries.
		/// </summary>
		public class CLv : ILeveledSkillOrRandomSkill {
			public string m_sID;				//MLv[].rs_id
			public string m_sRandomID;			//MLv[].rs_rdm_id

			public string SkillID => m_sID;
			public string RandomSkillID => m_sRandomID;
		}
	}

	public class DSkillRotationLevelGroup : CMasterRoot {
		// Data Getter

		// <ID, Data>
		private System.Collections.Generic.Dictionary<string, DSkillRotationLevelGroupData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillRotationLevelGroupData>();
		public static DSkillRotationLevelGroup m_Instance = new DSkillRotationLevelGroup();

		public override void Initialize(JsonNode i_JsonNode) {
			m_Data.Clear();

			for(int iMax = i_JsonNode.Count, iCnt = 0; iCnt < iMax; iCnt++){
				DSkillRotationLevelGroupData data = DataInit(i_JsonNode[iCnt]);
				// Add throws for a repeated or null ID, leaving a partly filled table.
				m_Data.Add(data.m_sID, data);
			}
		}

		// Data Setter
		private DSkillRotationLevelGroupData DataInit(JsonNode i_JsonNode){
			// This local m_Data hides the dictionary field inside DataInit and refers to the new
			// record.
			DSkillRotationLevelGroupData m_Data = new DSkillRotationLevelGroupData();
			JsonNode nodeSrc = i_JsonNode;
			m_Data.LoadBase(nodeSrc);

			string nodeKey;
			JsonNode pNode = null;
			int list_Num = 0;

			// rs_id_table / MLv[] [DSkillRotationLevelGroupData.CLv[]]
			nodeKey = "rs_id_table";
			list_Num = SelbeDex.CJsonNodeCtr.GetListCount(nodeSrc, nodeKey);
			// m_Lv becomes the shared empty array when the count is zero, never null.
			if(list_Num == 0) m_Data.m_Lv = System.Array.Empty<DSkillRotationLevelGroupData.CLv>();
			else m_Data.m_Lv = new DSkillRotationLevelGroupData.CLv[list_Num];
			for(int paramLoop = 0; paramLoop < list_Num; paramLoop ++) {
				m_Data.m_Lv[paramLoop] = new DSkillRotationLevelGroupData.CLv();
				pNode = nodeSrc[nodeKey][paramLoop];

				// rs_id
				m_Data.m_Lv[paramLoop].m_sID = SelbeDex.CJsonNodeCtr.GetString(pNode, "rs_id");

				// rs_rdm_id
				m_Data.m_Lv[paramLoop].m_sRandomID = SelbeDex.CJsonNodeCtr.GetString(pNode, "rs_rdm_id");
			}

			// rs_lv_lim_rel_set
			m_Data.m_iRsLvLimRelSet = SelbeDex.CJsonNodeCtr.GetInt(nodeSrc, "rs_lv_lim_rel_set");

			// rs_lv_lim_timer_ena
			m_Data.m_sRsLvLimTimerEna = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "rs_lv_lim_timer_ena");

			// rs_timer_ena
			m_Data.m_sRsTimerEna = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "rs_timer_ena");

			// rs_timer_dis
			m_Data.m_sRsTimerDis = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "rs_timer_dis");

			return m_Data;
		}

		public static DSkillRotationLevelGroupData GetData(string i_ID) {
			// Gives null when m_Instance is null or the ID is absent.
			if(m_Instance == null) return default(DSkillRotationLevelGroupData);
			DSkillRotationLevelGroupData data;
			m_Instance.m_Data.TryGetValue(i_ID, out data);
			return data;
		}
	}
}
