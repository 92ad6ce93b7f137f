/*
 * Loads loading-animation records from a JSON array into a table keyed by m_sID. Each record has
 * an animation file name, a default flag, an integer wait value and a display start and end date
 * pair. The table lives on the static m_Instance, so a call to Initialize replaces it for every
 * reader, and GetData returns one record by ID.
 */
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DGeneralLoadingAnimationData : CMasterDataBase
	{
		public string m_sFile;

		/// <summary>
		/// Only the raw flag from defa_flag. Nothing here picks a default record or checks that
		/// just one record has it set.
		/// </summary>
		public bool m_bDefaltFlag;

		public int m_iRandomWait;

		public string m_sDispStartDate;

		public string m_sDispEndDate;
	}

	public class DGeneralLoadingAnimation : CMasterRoot
	{
		private Dictionary<string, DGeneralLoadingAnimationData> m_Data = new Dictionary<string, DGeneralLoadingAnimationData>();

		public static DGeneralLoadingAnimation m_Instance = new DGeneralLoadingAnimation();

		public override void Initialize(JsonNode i_JsonNode)
		{
			this.m_Data.Clear();
			int num = i_JsonNode.Count;
			int num2 = 0;
			while (num2 < num)
			{
				DGeneralLoadingAnimationData dGeneralLoadingAnimationData = this.DataInit(i_JsonNode[num2]);
				this.m_Data.Add(dGeneralLoadingAnimationData.m_sID, dGeneralLoadingAnimationData);
				num2++;
			}
		}

		private DGeneralLoadingAnimationData DataInit(JsonNode i_JsonNode)
		{
			DGeneralLoadingAnimationData dGeneralLoadingAnimationData = new DGeneralLoadingAnimationData();
			JsonNode jsonNode = i_JsonNode;
			dGeneralLoadingAnimationData.LoadBase(jsonNode);
			dGeneralLoadingAnimationData.m_sFile = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "anime_file");
			dGeneralLoadingAnimationData.m_bDefaltFlag = SelbeDex.CJsonNodeCtr.GetBool(jsonNode, "defa_flag");
			dGeneralLoadingAnimationData.m_iRandomWait = SelbeDex.CJsonNodeCtr.GetInt(jsonNode, "rdm_wt");
			dGeneralLoadingAnimationData.m_sDispStartDate = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "disp_sd");
			dGeneralLoadingAnimationData.m_sDispEndDate = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "disp_ed");
			return dGeneralLoadingAnimationData;
		}

		/// <summary>
		/// A missing ID and a null m_Instance both give null. A null i_ID makes TryGetValue throw.
		/// </summary>
		public static DGeneralLoadingAnimationData GetData(string i_ID)
		{
			if (DGeneralLoadingAnimation.m_Instance == null)
			{
				return null;
			}
			DGeneralLoadingAnimationData result;
			DGeneralLoadingAnimation.m_Instance.m_Data.TryGetValue(i_ID, out result);
			return result;
		}
	}
}
