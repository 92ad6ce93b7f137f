/*
 * Holds gacha box voice records loaded from a JSON array, keyed by m_sID; each record names a
 * voice group, a voice ID and an emotion. GetData finds one record by ID. SelectGroupData gathers
 * every record of one group by scanning the whole table.
 */
using System;
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DGachaBoxVoiceData : CMasterDataBase
	{
		public string m_sVoiceGroupID;

		public string m_sVoiceID;

		public string m_sEmotion;
	}

	public class DGachaBoxVoice : CMasterRoot
	{
		private Dictionary<string, DGachaBoxVoiceData> m_Data = new Dictionary<string, DGachaBoxVoiceData>();

		public static DGachaBoxVoice m_Instance = new DGachaBoxVoice();

		public override void Initialize(JsonNode i_JsonNode)
		{
			this.m_Data.Clear();
			int num = i_JsonNode.Count;
			int num2 = 0;
			while (num2 < num)
			{
				DGachaBoxVoiceData dGachaBoxVoiceData = this.DataInit(i_JsonNode[num2]);
				this.m_Data.Add(dGachaBoxVoiceData.m_sID, dGachaBoxVoiceData);
				num2++;
			}
		}

		private DGachaBoxVoiceData DataInit(JsonNode i_JsonNode)
		{
			DGachaBoxVoiceData dGachaBoxVoiceData = new DGachaBoxVoiceData();
			JsonNode jsonNode = i_JsonNode;
			dGachaBoxVoiceData.LoadBase(jsonNode);
			dGachaBoxVoiceData.m_sVoiceGroupID = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "voice_gr_id");
			dGachaBoxVoiceData.m_sVoiceID = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "voice_id");
			dGachaBoxVoiceData.m_sEmotion = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "emotion");
			return dGachaBoxVoiceData;
		}

		public static DGachaBoxVoiceData GetData(string i_ID)
		{
			if (DGachaBoxVoice.m_Instance == null)
			{
				return null;
			}
			DGachaBoxVoiceData result;
			DGachaBoxVoice.m_Instance.m_Data.TryGetValue(i_ID, out result);
			return result;
		}

		/// <summary>
		/// Cost grows with the table size, since every record is compared. Matching uses string
		/// equality, so case must agree, and a null group_id matches records whose group ID is
		/// null. Results follow the dictionary's enumeration order rather than any sort, and no
		/// match gives an empty array.
		/// </summary>
		public static DGachaBoxVoiceData[] SelectGroupData(string group_id)
		{
			if (DGachaBoxVoice.m_Instance == null || DGachaBoxVoice.m_Instance.m_Data == null)
			{
				return Array.Empty<DGachaBoxVoiceData>();
			}
			List<DGachaBoxVoiceData> list = new List<DGachaBoxVoiceData>();
			foreach (KeyValuePair<string, DGachaBoxVoiceData> datum in DGachaBoxVoice.m_Instance.m_Data)
			{
				if (datum.Value.m_sVoiceGroupID == group_id)
				{
					list.Add(datum.Value);
				}
			}
			return list.ToArray();
		}
	}
}
