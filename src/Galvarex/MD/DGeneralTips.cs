/*
 * Loads tips records from a JSON array into a table keyed by m_sID. Each tip lists the timings it
 * may show at, plus a title, text, an image, a hero rank range and an apply date pair. GetData
 * returns one tip by ID. GetDataList picks every tip whose timing list names the requested Timing
 * or all.
 */
using System.Collections.Generic;
using UnityEngine;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DGeneralTipsData : CMasterDataBase
	{
		public string[] m_sDispTiming;

		public string m_sSelectDispType;

		public string m_sTipsTitle;

		public string m_sTipsText;

		public string m_sTipsImg;

		public int m_iApplyHeroRankMin;

		public int m_iApplyHeroRankMax;

		public string m_sApplyStartDate;

		public string m_sApplyEndDate;
	}

	public class DGeneralTips : CMasterRoot
	{
		/// <summary>
		/// Member names are compared as text against the strings in disp_timing_table, so renaming
		/// a member breaks matching for data that uses the old name.
		/// </summary>
		public enum Timing
		{
			all,
			login,
			qst_start,
			qst_clear,
			qst_fail,
			dl
		}

		private Dictionary<string, DGeneralTipsData> m_Data = new Dictionary<string, DGeneralTipsData>();

		public static DGeneralTips m_Instance = new DGeneralTips();

		public override void Initialize(JsonNode i_JsonNode)
		{
			this.m_Data.Clear();
			int num = i_JsonNode.Count;
			int num2 = 0;
			while (num2 < num)
			{
				DGeneralTipsData dGeneralTipsData = this.DataInit(i_JsonNode[num2]);
				this.m_Data.Add(dGeneralTipsData.m_sID, dGeneralTipsData);
				num2++;
			}
		}

		private DGeneralTipsData DataInit(JsonNode i_JsonNode)
		{
			DGeneralTipsData dGeneralTipsData = new DGeneralTipsData();
			JsonNode jsonNode = i_JsonNode;
			dGeneralTipsData.LoadBase(jsonNode);
			dGeneralTipsData.m_sDispTiming = SelbeDex.CJsonNodeCtr.GetStringList(jsonNode, "disp_timing_table");
			dGeneralTipsData.m_sSelectDispType = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "slct_disp_type");
			dGeneralTipsData.m_sTipsTitle = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "tips_title");
			dGeneralTipsData.m_sTipsText = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "tips_txt");
			dGeneralTipsData.m_sTipsImg = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "tips_img");
			dGeneralTipsData.m_iApplyHeroRankMin = SelbeDex.CJsonNodeCtr.GetInt(jsonNode, "apply_hero_rank_min");
			dGeneralTipsData.m_iApplyHeroRankMax = SelbeDex.CJsonNodeCtr.GetInt(jsonNode, "apply_hero_rank_max");
			dGeneralTipsData.m_sApplyStartDate = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "apply_sd");
			dGeneralTipsData.m_sApplyEndDate = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "apply_ed");
			return dGeneralTipsData;
		}

		public static DGeneralTipsData GetData(string i_ID)
		{
			if (DGeneralTips.m_Instance == null)
			{
				return null;
			}
			DGeneralTipsData result;
			DGeneralTips.m_Instance.m_Data.TryGetValue(i_ID, out result);
			return result;
		}

		/// <summary>
		/// For each tip, the inner loop stops at the first string that is all or equals the
		/// requested name, so a tip is added at most once even if both appear. For example, timings
		/// login and all with i_Timing dl adds the tip when it reaches all, while asking for
		/// Timing.all returns only tips that list all. Order follows dictionary enumeration, and no
		/// rank or date filter is applied.
		/// </summary>
		public static List<DGeneralTipsData> GetDataList(Timing i_Timing)
		{
			List<DGeneralTipsData> list = new List<DGeneralTipsData>();
			foreach (KeyValuePair<string, DGeneralTipsData> datum in m_Instance.m_Data)
			{
				string[] sDispTiming = datum.Value.m_sDispTiming;
				foreach (string text in sDispTiming)
				{
					if (text == Timing.all.ToString())
					{
						list.Add(datum.Value);
						break;
					}
					if (text == i_Timing.ToString())
					{
						list.Add(datum.Value);
						break;
					}
				}
			}
			return list;
		}
	}
}
