/*
 * Maps caution text IDs to their text. Initialize fills the table from a JSON array, and it is
 * read through the static GetData, which returns null for an unknown ID or a null m_Instance.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DGachaCautionTextData : CMasterDataBase
	{
		public string m_sCautionText;
	}

	public class DGachaCautionText : CMasterRoot
	{
		private Dictionary<string, DGachaCautionTextData> m_Data = new Dictionary<string, DGachaCautionTextData>();

		public static DGachaCautionText m_Instance = new DGachaCautionText();

		public override void Initialize(JsonNode i_JsonNode)
		{
			this.m_Data.Clear();
			int num = i_JsonNode.Count;
			int num2 = 0;
			while (num2 < num)
			{
				DGachaCautionTextData dGachaCautionTextData = this.DataInit(i_JsonNode[num2]);
				// Each ID may appear once in the source array. A repeat makes Add throw and stops
				// loading partway, with the earlier rows kept.
				this.m_Data.Add(dGachaCautionTextData.m_sID, dGachaCautionTextData);
				num2++;
			}
		}

		private DGachaCautionTextData DataInit(JsonNode i_JsonNode)
		{
			DGachaCautionTextData dGachaCautionTextData = new DGachaCautionTextData();
			JsonNode jsonNode = i_JsonNode;
			dGachaCautionTextData.LoadBase(jsonNode);
			// Beyond what LoadBase takes, only caution_text is read.
			dGachaCautionTextData.m_sCautionText = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "caution_text");
			return dGachaCautionTextData;
		}

		public static DGachaCautionTextData GetData(string i_ID)
		{
			if (DGachaCautionText.m_Instance == null)
			{
				return null;
			}
			DGachaCautionTextData result;
			DGachaCautionText.m_Instance.m_Data.TryGetValue(i_ID, out result);
			return result;
		}
	}
}
