/*
 * Loads active-skill level group records from a JSON array into a dictionary keyed by record ID,
 * and looks them up by ID. The dictionary starts empty, so GetData returns null until Initialize
 * has run. Initialize clears the dictionary held by the static m_Instance, turns each array
 * element into a record with DataInit, and adds it. Each later call therefore replaces everything
 * loaded before.
 */
using SelbeDex.Json;
namespace Galvarex.MD {
	public class DSkillActiveLevelGroupData : CMasterDataBase {
		public CLv[] m_Lv;
		public int m_iAsLvLimRelSet;
		public string m_sAsLvLimTimerEna;
		public string m_sAsTimerEna;
		public string m_sAsTimerDis;
	
		/// <summary>
		/// The interface properties only return the two fields, so code can read level entries from
		/// different group types the same way.
		/// </summary>
		public class CLv : ILeveledSkillOrRandomSkill {
			public string m_sID;				//MLv[].as_id
			public string m_sRandomID;			//MLv[].as_rdm_id

			public string SkillID => m_sID;
			public string RandomSkillID => m_sRandomID;
		}
	}

	public class DSkillActiveLevelGroup : CMasterRoot {
		// Data Getter

		// <ID, Data>
		private System.Collections.Generic.Dictionary<string, DSkillActiveLevelGroupData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillActiveLevelGroupData>();
		public static DSkillActiveLevelGroup m_Instance = new DSkillActiveLevelGroup();

		public override void Initialize(JsonNode i_JsonNode) {
			m_Data.Clear();

			// Dictionary.Add throws on a duplicate or null ID. That ends the loop and leaves the
			// table holding only the records added before the failing one.
			for(int iMax = i_JsonNode.Count, iCnt = 0; iCnt < iMax; iCnt++){
				DSkillActiveLevelGroupData data = DataInit(i_JsonNode[iCnt]);
				m_Data.Add(data.m_sID, data);
			}
		}

		// Data Setter
		private DSkillActiveLevelGroupData DataInit(JsonNode i_JsonNode){
			DSkillActiveLevelGroupData m_Data = new DSkillActiveLevelGroupData();
			JsonNode nodeSrc = i_JsonNode;
			m_Data.LoadBase(nodeSrc);

			string nodeKey;
			JsonNode pNode = null;
			int list_Num = 0;

			// as_id_table / MLv[] [DSkillActiveLevelGroupData.CLv[]]
			nodeKey = "as_id_table";
			list_Num = SelbeDex.CJsonNodeCtr.GetListCount(nodeSrc, nodeKey);
			// A count of zero stores the shared empty array rather than null, so callers can loop
			// over m_Lv without a null check.
			if(list_Num == 0) m_Data.m_Lv = System.Array.Empty<DSkillActiveLevelGroupData.CLv>();
			else m_Data.m_Lv = new DSkillActiveLevelGroupData.CLv[list_Num];
			for(int paramLoop = 0; paramLoop < list_Num; paramLoop ++) {
				m_Data.m_Lv[paramLoop] = new DSkillActiveLevelGroupData.CLv();
				pNode = nodeSrc[nodeKey][paramLoop];

				// as_id
				m_Data.m_Lv[paramLoop].m_sID = SelbeDex.CJsonNodeCtr.GetString(pNode, "as_id");

				// as_rdm_id
				m_Data.m_Lv[paramLoop].m_sRandomID = SelbeDex.CJsonNodeCtr.GetString(pNode, "as_rdm_id");
			}

			// as_lv_lim_rel_set
			m_Data.m_iAsLvLimRelSet = SelbeDex.CJsonNodeCtr.GetInt(nodeSrc, "as_lv_lim_rel_set");

			// as_lv_lim_timer_ena
			m_Data.m_sAsLvLimTimerEna = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "as_lv_lim_timer_ena");

			// as_timer_ena
			m_Data.m_sAsTimerEna = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "as_timer_ena");

			// as_timer_dis
			m_Data.m_sAsTimerDis = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "as_timer_dis");

			return m_Data;
		}

		public static DSkillActiveLevelGroupData GetData(string i_ID) {
			// The result is null when m_Instance has been set to null, and also when TryGetValue
			// finds no entry for the ID.
			if(m_Instance == null) return default(DSkillActiveLevelGroupData);
			DSkillActiveLevelGroupData data = null;
			m_Instance.m_Data.TryGetValue(i_ID, out data);
			return data;
		}
	}
}
