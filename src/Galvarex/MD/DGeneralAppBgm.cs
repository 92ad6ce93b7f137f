/*
 * Loads app BGM records from a JSON array into a table keyed by m_sID and looks them up one at a
 * time by ID. Each record carries a file name, a default flag, an integer wait value, a
 * destination string, and a display window whose start and end stay as raw strings.
 */
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DGeneralAppBgmData : CMasterDataBase
	{
		public string m_sFile;

		public bool m_bDefaltFlag;

		public int m_iRandomWait;

		public string m_sDestination;

		/// <summary>
		/// The display dates are kept exactly as the JSON gives them. No parsing or range check
		/// happens here, so any comparison against the current time must parse them first.
		/// </summary>
		public string m_sDispStartDate;

		public string m_sDispEndDate;
	}

	public class DGeneralAppBgm : CMasterRoot
	{
		private Dictionary<string, DGeneralAppBgmData> m_Data = new Dictionary<string, DGeneralAppBgmData>();

		public static DGeneralAppBgm m_Instance = new DGeneralAppBgm();

		public override void Initialize(JsonNode i_JsonNode)
		{
			this.m_Data.Clear();
			int num = i_JsonNode.Count;
			int num2 = 0;
			while (num2 < num)
			{
				DGeneralAppBgmData dGeneralAppBgmData = this.DataInit(i_JsonNode[num2]);
				this.m_Data.Add(dGeneralAppBgmData.m_sID, dGeneralAppBgmData);
				num2++;
			}
		}

		private DGeneralAppBgmData DataInit(JsonNode i_JsonNode)
		{
			DGeneralAppBgmData dGeneralAppBgmData = new DGeneralAppBgmData();
			JsonNode jsonNode = i_JsonNode;
			dGeneralAppBgmData.LoadBase(jsonNode);
			dGeneralAppBgmData.m_sFile = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "bgm_file");
			dGeneralAppBgmData.m_bDefaltFlag = SelbeDex.CJsonNodeCtr.GetBool(jsonNode, "defa_flag");
			dGeneralAppBgmData.m_iRandomWait = SelbeDex.CJsonNodeCtr.GetInt(jsonNode, "rdm_wt");
			dGeneralAppBgmData.m_sDestination = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "dest");
			dGeneralAppBgmData.m_sDispStartDate = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "disp_sd");
			dGeneralAppBgmData.m_sDispEndDate = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "disp_ed");
			return dGeneralAppBgmData;
		}

		/// <summary>
		/// Null for a missing ID as well as for a null m_Instance.
		/// </summary>
		public static DGeneralAppBgmData GetData(string i_ID)
		{
			if (DGeneralAppBgm.m_Instance == null)
			{
				return null;
			}
			DGeneralAppBgmData result;
			DGeneralAppBgm.m_Instance.m_Data.TryGetValue(i_ID, out result);
			return result;
		}
	}
}
