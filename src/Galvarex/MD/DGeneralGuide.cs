/*
 * Loads guide records from a JSON array into a table keyed by m_sID for lookup with GetData. Each
 * record is a list of guide image names plus a single flag.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DGeneralGuideData : CMasterDataBase
	{
		public string[] m_sGuideImg;

		public bool m_b1stTransDispFlag;
	}

	public class DGeneralGuide : CMasterRoot
	{
		private Dictionary<string, DGeneralGuideData> m_Data = new Dictionary<string, DGeneralGuideData>();

		public static DGeneralGuide m_Instance = new DGeneralGuide();

		public override void Initialize(JsonNode i_JsonNode)
		{
			this.m_Data.Clear();
			int num = i_JsonNode.Count;
			int num2 = 0;
			while (num2 < num)
			{
				DGeneralGuideData dGeneralGuideData = this.DataInit(i_JsonNode[num2]);
				this.m_Data.Add(dGeneralGuideData.m_sID, dGeneralGuideData);
				num2++;
			}
		}

		private DGeneralGuideData DataInit(JsonNode i_JsonNode)
		{
			DGeneralGuideData dGeneralGuideData = new DGeneralGuideData();
			JsonNode jsonNode = i_JsonNode;
			dGeneralGuideData.LoadBase(jsonNode);
			dGeneralGuideData.m_sGuideImg = SelbeDex.CJsonNodeCtr.GetStringList(jsonNode, "guide_img_table");
			// The JSON key is 1st_disp_ts_flag, with its words in a different order from the field
			// name, so searching for one will not find the other.
			dGeneralGuideData.m_b1stTransDispFlag = SelbeDex.CJsonNodeCtr.GetBool(jsonNode, "1st_disp_ts_flag");
			return dGeneralGuideData;
		}

		/// <summary>
		/// Returns null for an unknown ID or a null m_Instance.
		/// </summary>
		public static DGeneralGuideData GetData(string i_ID)
		{
			if (DGeneralGuide.m_Instance == null)
			{
				return null;
			}
			DGeneralGuideData result;
			DGeneralGuide.m_Instance.m_Data.TryGetValue(i_ID, out result);
			return result;
		}
	}
}
