/*
 * Loads home background image records from a JSON array, keyed by m_sID. Each record has an image
 * name, a default flag, an integer wait value and a display date pair. Initialize must run first:
 * it empties the shared table and re-adds every element, and GetData then returns one record by
 * ID, or null.
 */
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DGeneralHomeBgImageData : CMasterDataBase
	{
		public string m_sImage;

		public bool m_bDefaltFlag;

		/// <summary>
		/// Read with GetInt from rdm_wt and kept as is; this class applies no range to it.
		/// </summary>
		public int m_iRandomWait;

		public string m_sDispStartDate;

		public string m_sDispEndDate;
	}

	public class DGeneralHomeBgImage : CMasterRoot
	{
		private Dictionary<string, DGeneralHomeBgImageData> m_Data = new Dictionary<string, DGeneralHomeBgImageData>();

		public static DGeneralHomeBgImage m_Instance = new DGeneralHomeBgImage();

		public override void Initialize(JsonNode i_JsonNode)
		{
			this.m_Data.Clear();
			int num = i_JsonNode.Count;
			int num2 = 0;
			while (num2 < num)
			{
				DGeneralHomeBgImageData dGeneralHomeBgImageData = this.DataInit(i_JsonNode[num2]);
				// IDs must be unique. Add throws on a repeat, after the earlier rows are already
				// stored.
				this.m_Data.Add(dGeneralHomeBgImageData.m_sID, dGeneralHomeBgImageData);
				num2++;
			}
		}

		private DGeneralHomeBgImageData DataInit(JsonNode i_JsonNode)
		{
			DGeneralHomeBgImageData dGeneralHomeBgImageData = new DGeneralHomeBgImageData();
			JsonNode jsonNode = i_JsonNode;
			dGeneralHomeBgImageData.LoadBase(jsonNode);
			dGeneralHomeBgImageData.m_sImage = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "home_bg_img");
			dGeneralHomeBgImageData.m_bDefaltFlag = SelbeDex.CJsonNodeCtr.GetBool(jsonNode, "defa_flag");
			dGeneralHomeBgImageData.m_iRandomWait = SelbeDex.CJsonNodeCtr.GetInt(jsonNode, "rdm_wt");
			dGeneralHomeBgImageData.m_sDispStartDate = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "disp_sd");
			dGeneralHomeBgImageData.m_sDispEndDate = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "disp_ed");
			return dGeneralHomeBgImageData;
		}

		public static DGeneralHomeBgImageData GetData(string i_ID)
		{
			if (DGeneralHomeBgImage.m_Instance == null)
			{
				return null;
			}
			DGeneralHomeBgImageData result;
			DGeneralHomeBgImage.m_Instance.m_Data.TryGetValue(i_ID, out result);
			return result;
		}
	}
}
