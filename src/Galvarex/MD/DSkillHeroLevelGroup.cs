/*
 * Loads hero skill level group records from a JSON array into a static dictionary keyed by record
 * ID, and serves lookups by ID. A record holds its hs_id_table level entries plus level-limit and
 * timer values. Initialize clears the dictionary and rebuilds it from the array one element at a
 * time with DataInit. Lookups before any load return null.
 */
using SelbeDex.Json;
namespace Galvarex.MD {
	/// <summary>
	/// MasterData_Skill
	/// </summary>
	public class DSkillHeroLevelGroupData : CMasterDataBase{
		public CLv[] m_Lv;

		public int m_iHsLvLimRelSet;	// hs_lv_lim_rel_set
		public string m_sHsLvLimTimerEna;	// hs_lv_lim_timer_ena
		public string m_sHsTimerEna;	// hs_timer_ena
		public string m_sHsTimerDis;	// hs_timer_dis

		/// <summary>
		/// Implements ILeveledSkillOrRandomSkill by returning its two fields, so these entries can
		/// be read alongside other groups' level entries.
		/// </summary>
		public class CLv : ILeveledSkillOrRandomSkill {
			public string m_sID;				// hs_id
			public string m_sRandomID;			// hs_rdm_id

			public string SkillID => m_sID;
			public string RandomSkillID => m_sRandomID;
		}
	}

	/// <summary>
	/// MasterData_Skill
	/// </summary>
	public class DSkillHeroLevelGroup : CMasterRoot {
		// Data Getter

		// <ID, Data>
		private System.Collections.Generic.Dictionary<string, DSkillHeroLevelGroupData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillHeroLevelGroupData>();
		public static DSkillHeroLevelGroup m_Instance = new DSkillHeroLevelGroup();

		public override void Initialize(JsonNode i_JsonNode) {
			m_Data.Clear();

			for(int iMax = i_JsonNode.Count, iCnt = 0; iCnt < iMax; iCnt++){
				DSkillHeroLevelGroupData data = DataInit(i_JsonNode[iCnt]);
				// Dictionary.Add throws when two rows share an ID or an ID is null, leaving only
				// the rows before it loaded.
				m_Data.Add(data.m_sID, data);
			}
		}

		// Data Setter
		private DSkillHeroLevelGroupData DataInit(JsonNode i_JsonNode){
			// Inside DataInit this local m_Data hides the dictionary field and names the record
			// being built.
			DSkillHeroLevelGroupData m_Data = new DSkillHeroLevelGroupData();
			JsonNode nodeSrc = i_JsonNode;
			JsonNode nodeChr = null;
			m_Data.LoadBase(nodeSrc);

			string nodeKey;
			int list_Num = 0;

			// hs_id_table / MLv[] [DSkillHeroLevelGroupData.CLv[]]
			nodeKey = "hs_id_table";
			list_Num = SelbeDex.CJsonNodeCtr.GetListCount(nodeSrc, nodeKey);
			// Zero entries gives the shared empty array, so m_Lv is never null here.
			if(list_Num == 0) m_Data.m_Lv = System.Array.Empty<DSkillHeroLevelGroupData.CLv>();
			else m_Data.m_Lv = new DSkillHeroLevelGroupData.CLv[list_Num];
			for(int paramLoop = 0; paramLoop < list_Num; paramLoop ++) {
				m_Data.m_Lv[paramLoop] = new DSkillHeroLevelGroupData.CLv();
				nodeChr = nodeSrc[nodeKey][paramLoop];

				// hs_id
				m_Data.m_Lv[paramLoop].m_sID = SelbeDex.CJsonNodeCtr.GetString(nodeChr, "hs_id");

				// hs_rdm_id
				m_Data.m_Lv[paramLoop].m_sRandomID = SelbeDex.CJsonNodeCtr.GetString(nodeChr, "hs_rdm_id");
			}

			// hs_lv_lim_rel_set
			m_Data.m_iHsLvLimRelSet = SelbeDex.CJsonNodeCtr.GetInt(nodeSrc, "hs_lv_lim_rel_set");

			// hs_lv_lim_timer_ena
			m_Data.m_sHsLvLimTimerEna = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "hs_lv_lim_timer_ena");

			// hs_timer_ena
			m_Data.m_sHsTimerEna = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "hs_timer_ena");

			// hs_timer_dis
			m_Data.m_sHsTimerDis = SelbeDex.CJsonNodeCtr.GetString(nodeSrc, "hs_timer_dis");

			return m_Data;
		}

		public static DSkillHeroLevelGroupData GetData(string i_ID) {
			// Null comes back when m_Instance is null or the ID has no entry.
			if(m_Instance == null) return default(DSkillHeroLevelGroupData);
			DSkillHeroLevelGroupData data;
			m_Instance.m_Data.TryGetValue(i_ID, out data);
			return data;
		}
	}
}
