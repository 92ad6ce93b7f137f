/*
 * Loads passive skill setting group records from a JSON array into a static dictionary keyed by
 * record ID. A record holds its rs_id_table level entries, two timer values and an event ID, with
 * no level-limit fields. Initialize clears and refills the dictionary through DataInit, and
 * GetData returns null until then. DSkillRotationLevelGroup reads the same rs_ key names from the
 * node it is given.
 */
using SelbeDex.Json;
namespace Galvarex.MD {
	/// <summary>
	/// MasterData_Skill
	/// </summary>
	public class DSkillPassiveSettingGroupData : CMasterDataBase{
		public CLv[] m_Lv;

		public string m_sRsTimerEna;		// rs_timer_ena
		public string m_sRsTimerDis;		// rs_timer_dis

		public string m_sEventID;	// event_id

		/// <summary>
		/// Its interface properties hand back the two fields unchanged.
		/// </summary>
		public class CLv : ILeveledSkillOrRandomSkill {
			public string m_sID;				// rs_id
			public string m_sRandomID;			// rs_rdm_id

			public string SkillID => m_sID;
			public string RandomSkillID => m_sRandomID;
		}
	}

	/// <summary>
	/// MasterData_Skill
	/// </summary>
	public class DSkillPassiveSettingGroup : CMasterRoot {
		// Data Getter

		// <ID, Data>
		private System.Collections.Generic.Dictionary<string, DSkillPassiveSettingGroupData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillPassiveSettingGroupData>();
		public static DSkillPassiveSettingGroup m_Instance = new DSkillPassiveSettingGroup();

		public override void Initialize(JsonNode i_JsonNode) {
			m_Data.Clear();

			for(int iMax = i_JsonNode.Count, iCnt = 0; iCnt < iMax; iCnt++){
				DSkillPassiveSettingGroupData data = DataInit(i_JsonNode[iCnt]);
				// A duplicate or null ID makes Add throw; records read earlier stay, and the rest
				// are lost.
				m_Data.Add(data.m_sID, data);
			}
		}

		// Data Setter
		private DSkillPassiveSettingGroupData DataInit(JsonNode i_JsonNode){
			DSkillPassiveSettingGroupData m_Data = new DSkillPassiveSettingGroupData();
			JsonNode nodeSrc = i_JsonNode;
			JsonNode nodeChr = null;
			m_Data.LoadBase(nodeSrc);

			string nodeKey;
			int list_Num = 0;

			// rs_id_table / MLv[] [DSkillPassiveSettingGroupData.CLv[]]
			nodeKey = "rs_id_table";
			list_Num = SelbeDex.CJsonNodeCtr.GetListCount(nodeSrc, nodeKey);
			// No entries yields the shared empty array rather than null.
			if(list_Num == 0) m_Data.m_Lv = System.Array.Empty<DSkillPassiveSettingGroupData.CLv>();
			else m_Data.m_Lv = new DSkillPassiveSettingGroupData.CLv[list_Num];
			for(int paramLoop = 0; paramLoop < list_Num; paramLoop ++) {
				m_Data.m_Lv[paramLoop] = new DSkillPassiveSettingGroupData.CLv();
				nodeChr = nodeSrc[nodeKey][paramLoop];

				// rs_id
				m_Data.m_Lv[paramLoop].m_sID = SelbeDex.CJsonNodeCtr.GetString(nodeChr, "rs_id");

				// rs_rdm_id
				m_Data.m_Lv[paramLoop].m_sRandomID = SelbeDex.CJsonNodeCtr.GetString(nodeChr, "rs_rdm_id");
			}

			// rs_timer_ena
			m_Data.m_sRsTimerEna = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "rs_timer_ena");

			// rs_timer_dis
			m_Data.m_sRsTimerDis = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "rs_timer_dis");

			// event_id
			m_Data.m_sEventID = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "event_id");

			return m_Data;
		}

		public static DSkillPassiveSettingGroupData GetData(string i_ID) {
			// Returns null when m_Instance is null or the ID is missing.
			if(m_Instance == null) return default(DSkillPassiveSettingGroupData);
			DSkillPassiveSettingGroupData data;
			m_Instance.m_Data.TryGetValue(i_ID, out data);
			return data;
		}
	}
}
