/*
 * Loads tap effect records from a JSON array into a table keyed by m_sID. Each record has an
 * effect file name, a default flag, an integer wait value and a display date pair. Initialize
 * clears and refills the shared table, and GetData then looks a record up by ID, returning null
 * when it is absent.
 */
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DGeneralTapEffectData : CMasterDataBase
	{
		public string m_sFile;

		public bool m_bDefaltFlag;

		public int m_iRandomWait;

		/// <summary>
		/// Raw disp_sd and disp_ed strings, neither parsed nor checked against each other.
		/// </summary>
		public string m_sDispStartDate;

		public string m_sDispEndDate;
	}

	public class DGeneralTapEffect : CMasterRoot
	{
		private Dictionary<string, DGeneralTapEffectData> m_Data = new Dictionary<string, DGeneralTapEffectData>();

		public static DGeneralTapEffect m_Instance = new DGeneralTapEffect();

		public override void Initialize(JsonNode i_JsonNode)
		{
			this.m_Data.Clear();
			int num = i_JsonNode.Count;
			int num2 = 0;
			while (num2 < num)
			{
				DGeneralTapEffectData dGeneralTapEffectData = this.DataInit(i_JsonNode[num2]);
				// A repeated ID makes Add throw, with the earlier rows already kept.
				this.m_Data.Add(dGeneralTapEffectData.m_sID, dGeneralTapEffectData);
				num2++;
			}
		}

		private DGeneralTapEffectData DataInit(JsonNode i_JsonNode)
		{
			DGeneralTapEffectData dGeneralTapEffectData = new DGeneralTapEffectData();
			JsonNode jsonNode = i_JsonNode;
			dGeneralTapEffectData.LoadBase(jsonNode);
			dGeneralTapEffectData.m_sFile = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "eff_file");
			dGeneralTapEffectData.m_bDefaltFlag = SelbeDex.CJsonNodeCtr.GetBool(jsonNode, "defa_flag");
			dGeneralTapEffectData.m_iRandomWait = SelbeDex.CJsonNodeCtr.GetInt(jsonNode, "rdm_wt");
			dGeneralTapEffectData.m_sDispStartDate = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "disp_sd");
			dGeneralTapEffectData.m_sDispEndDate = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "disp_ed");
			return dGeneralTapEffectData;
		}

		/// <summary>
		/// Null for an unknown ID or a null m_Instance.
		/// </summary>
		public static DGeneralTapEffectData GetData(string i_ID)
		{
			if (DGeneralTapEffect.m_Instance == null)
			{
				return null;
			}
			DGeneralTapEffectData result;
			DGeneralTapEffect.m_Instance.m_Data.TryGetValue(i_ID, out result);
			return result;
		}
	}
}
