/*
 * Loads help entries from a JSON array into a table keyed by m_sID. Each entry is tied to a group
 * ID and carries a title, body text, a display order, a new-badge flag and a badge date pair.
 * GetData(string) returns one entry. GetData() hands out the whole table, so gathering the entries
 * of one group and ordering them is done by whoever walks it.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DGeneralHelpTextData : CMasterDataBase
	{
		/// <summary>
		/// Read from gr_id as a plain string; no lookup here checks that such a group exists.
		/// </summary>
		public string m_sGroupID;

		public string m_sTitle;

		public string m_sText;

		public int m_iDispOrder;

		public bool m_bNewBadge;

		public string m_sBadgeDispStartDate;

		public string m_sBadgeDispEndDate;
	}

	public class DGeneralHelpText : CMasterRoot
	{
		private Dictionary<string, DGeneralHelpTextData> m_Data = new Dictionary<string, DGeneralHelpTextData>();

		public static DGeneralHelpText m_Instance = new DGeneralHelpText();

		public override void Initialize(JsonNode i_JsonNode)
		{
			this.m_Data.Clear();
			int num = i_JsonNode.Count;
			int num2 = 0;
			while (num2 < num)
			{
				DGeneralHelpTextData dGeneralHelpTextData = this.DataInit(i_JsonNode[num2]);
				this.m_Data.Add(dGeneralHelpTextData.m_sID, dGeneralHelpTextData);
				num2++;
			}
		}

		private DGeneralHelpTextData DataInit(JsonNode i_JsonNode)
		{
			DGeneralHelpTextData dGeneralHelpTextData = new DGeneralHelpTextData();
			JsonNode jsonNode = i_JsonNode;
			dGeneralHelpTextData.LoadBase(jsonNode);
			dGeneralHelpTextData.m_sGroupID = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "gr_id");
			dGeneralHelpTextData.m_sTitle = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "help_ttl");
			dGeneralHelpTextData.m_sText = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "help_txt");
			dGeneralHelpTextData.m_iDispOrder = SelbeDex.CJsonNodeCtr.GetInt(jsonNode, "disp_ord");
			dGeneralHelpTextData.m_bNewBadge = SelbeDex.CJsonNodeCtr.GetBool(jsonNode, "new_bge");
			dGeneralHelpTextData.m_sBadgeDispStartDate = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "bge_disp_sd");
			dGeneralHelpTextData.m_sBadgeDispEndDate = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "bge_disp_ed");
			return dGeneralHelpTextData;
		}

		public static DGeneralHelpTextData GetData(string i_ID)
		{
			if (DGeneralHelpText.m_Instance == null)
			{
				return null;
			}
			DGeneralHelpTextData result;
			DGeneralHelpText.m_Instance.m_Data.TryGetValue(i_ID, out result);
			return result;
		}

		/// <summary>
		/// Gives the live dictionary itself, or null if m_Instance is null. A later Initialize
		/// clears this same object.
		/// </summary>
		public static Dictionary<string, DGeneralHelpTextData> GetData()
		{
			return DGeneralHelpText.m_Instance?.m_Data;
		}
	}
}
