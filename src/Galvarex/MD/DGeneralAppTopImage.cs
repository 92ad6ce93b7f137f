/*
 * Loads app top image records from a JSON array into a table keyed by m_sID. Each record holds an
 * image name, a default flag, an integer wait value and a display start and end date pair.
 * Initialize empties the table before filling it, and GetData returns a record by ID, or null.
 */
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DGeneralAppTopImageData : CMasterDataBase
	{
		public string m_sImage;

		public bool m_bDefaltFlag;

		public int m_iRandomWait;

		/// <summary>
		/// The dates stay as unparsed strings from disp_sd and disp_ed; nothing here checks that
		/// the start precedes the end.
		/// </summary>
		public string m_sDispStartDate;

		public string m_sDispEndDate;
	}

	public class DGeneralAppTopImage : CMasterRoot
	{
		private Dictionary<string, DGeneralAppTopImageData> m_Data = new Dictionary<string, DGeneralAppTopImageData>();

		public static DGeneralAppTopImage m_Instance = new DGeneralAppTopImage();

		public override void Initialize(JsonNode i_JsonNode)
		{
			this.m_Data.Clear();
			int num = i_JsonNode.Count;
			int num2 = 0;
			while (num2 < num)
			{
				DGeneralAppTopImageData dGeneralAppTopImageData = this.DataInit(i_JsonNode[num2]);
				// A repeated ID in the array makes Add throw, after the earlier rows are already
				// stored.
				this.m_Data.Add(dGeneralAppTopImageData.m_sID, dGeneralAppTopImageData);
				num2++;
			}
		}

		private DGeneralAppTopImageData DataInit(JsonNode i_JsonNode)
		{
			DGeneralAppTopImageData dGeneralAppTopImageData = new DGeneralAppTopImageData();
			JsonNode jsonNode = i_JsonNode;
			dGeneralAppTopImageData.LoadBase(jsonNode);
			dGeneralAppTopImageData.m_sImage = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "app_top_img");
			dGeneralAppTopImageData.m_bDefaltFlag = SelbeDex.CJsonNodeCtr.GetBool(jsonNode, "defa_flag");
			dGeneralAppTopImageData.m_iRandomWait = SelbeDex.CJsonNodeCtr.GetInt(jsonNode, "rdm_wt");
			dGeneralAppTopImageData.m_sDispStartDate = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "disp_sd");
			dGeneralAppTopImageData.m_sDispEndDate = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "disp_ed");
			return dGeneralAppTopImageData;
		}

		public static DGeneralAppTopImageData GetData(string i_ID)
		{
			if (DGeneralAppTopImage.m_Instance == null)
			{
				return null;
			}
			DGeneralAppTopImageData result;
			DGeneralAppTopImage.m_Instance.m_Data.TryGetValue(i_ID, out result);
			return result;
		}
	}
}
