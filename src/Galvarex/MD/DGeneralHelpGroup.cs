/*
 * Loads help groups from a JSON array into a table keyed by m_sID. Each group has a name, a
 * display order, a new-badge flag and a badge display date pair. GetData(string) fetches one
 * group, and GetData() exposes the whole table for callers that list groups.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DGeneralHelpGroupData : CMasterDataBase
	{
		public string m_sGroupName;

		/// <summary>
		/// Stored as read. The dictionary keeps no order by it, so callers listing groups must sort
		/// on it themselves.
		/// </summary>
		public int m_iDispOrder;

		public bool m_bNewBadge;

		public string m_sBadgeDispStartDate;

		public string m_sBadgeDispEndDate;
	}

	public class DGeneralHelpGroup : CMasterRoot
	{
		private Dictionary<string, DGeneralHelpGroupData> m_Data = new Dictionary<string, DGeneralHelpGroupData>();

		public static DGeneralHelpGroup m_Instance = new DGeneralHelpGroup();

		public override void Initialize(JsonNode i_JsonNode)
		{
			this.m_Data.Clear();
			int num = i_JsonNode.Count;
			int num2 = 0;
			while (num2 < num)
			{
				DGeneralHelpGroupData dGeneralHelpGroupData = this.DataInit(i_JsonNode[num2]);
				this.m_Data.Add(dGeneralHelpGroupData.m_sID, dGeneralHelpGroupData);
				num2++;
			}
		}

		private DGeneralHelpGroupData DataInit(JsonNode i_JsonNode)
		{
			DGeneralHelpGroupData dGeneralHelpGroupData = new DGeneralHelpGroupData();
			JsonNode jsonNode = i_JsonNode;
			dGeneralHelpGroupData.LoadBase(jsonNode);
			dGeneralHelpGroupData.m_sGroupName = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "gr_name");
			dGeneralHelpGroupData.m_iDispOrder = SelbeDex.CJsonNodeCtr.GetInt(jsonNode, "disp_ord");
			dGeneralHelpGroupData.m_bNewBadge = SelbeDex.CJsonNodeCtr.GetBool(jsonNode, "new_bge");
			dGeneralHelpGroupData.m_sBadgeDispStartDate = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "bge_disp_sd");
			dGeneralHelpGroupData.m_sBadgeDispEndDate = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "bge_disp_ed");
			return dGeneralHelpGroupData;
		}

		public static DGeneralHelpGroupData GetData(string i_ID)
		{
			if (DGeneralHelpGroup.m_Instance == null)
			{
				return null;
			}
			DGeneralHelpGroupData result;
			DGeneralHelpGroup.m_Instance.m_Data.TryGetValue(i_ID, out result);
			return result;
		}

		/// <summary>
		/// Returns the live, unsorted dictionary, or null when m_Instance is null because of the
		/// null-conditional; callers must handle both cases. Mutating the dictionary changes what
		/// GetData(string) later returns.
		/// </summary>
		public static Dictionary<string, DGeneralHelpGroupData> GetData()
		{
			return DGeneralHelpGroup.m_Instance?.m_Data;
		}
	}
}
