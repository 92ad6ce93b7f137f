/*
 * Loads the gacha box master table from a JSON array into a private dictionary keyed by each
 * record's m_sID, and answers single-record lookups by ID. Initialize must run before GetData can
 * find anything: it empties the table, turns each array element into a DGachaBoxData through
 * DataInit, and adds it. All reads go through the static m_Instance, so every caller shares one
 * table, and a reload replaces it for all of them.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DGachaBox : CMasterRoot
	{
		/// <summary>
		/// Keys must be unique. Dictionary.Add in Initialize throws on a repeated ID, and the rows
		/// added before it stay in place.
		/// </summary>
		private Dictionary<string, DGachaBoxData> m_Data = new Dictionary<string, DGachaBoxData>();

		public static DGachaBox m_Instance = new DGachaBox();

		public override void Initialize(JsonNode i_JsonNode)
		{
			this.m_Data.Clear();
			int num = i_JsonNode.Count;
			int num2 = 0;
			while (num2 < num)
			{
				DGachaBoxData dGachaBoxData = this.DataInit(i_JsonNode[num2]);
				this.m_Data.Add(dGachaBoxData.m_sID, dGachaBoxData);
				num2++;
			}
		}

		private DGachaBoxData DataInit(JsonNode i_JsonNode)
		{
			DGachaBoxData dGachaBoxData = new DGachaBoxData();
			JsonNode jsonNode = i_JsonNode;
			dGachaBoxData.LoadBase(jsonNode);
			dGachaBoxData.m_sName = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "gacha_name");
			dGachaBoxData.m_sBgImage = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "bg_img");
			dGachaBoxData.m_bResetFlag = SelbeDex.CJsonNodeCtr.GetBool(jsonNode, "rst_flag");
			dGachaBoxData.m_sEffectGroup = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "eff_gr");
			dGachaBoxData.m_sDispCharacter = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "disp_chara");
			dGachaBoxData.m_sOpenScreen = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "open_screen");
			dGachaBoxData.m_sEventEndTimingSelection = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "event_end_timming_selection");
			dGachaBoxData.m_sOpenScreenEventEnd = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "open_screen_event_end");
			dGachaBoxData.m_sPlayGacha = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "play_gacha");
			dGachaBoxData.m_sMainRewardGet = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "main_rwd_get");
			dGachaBoxData.m_sCCySet = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "ccy_set");
			dGachaBoxData.m_sCCyID = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "ccy_id");
			dGachaBoxData.m_iPrice = SelbeDex.CJsonNodeCtr.GetInt(jsonNode, "price");
			dGachaBoxData.m_sMainRewardsSelect = SelbeDex.CJsonNodeCtr.GetStringList(jsonNode, "main_rwd_slct_table");
			dGachaBoxData.m_sRewardsSelect = SelbeDex.CJsonNodeCtr.GetStringList(jsonNode, "rwd_slct_table");
			return dGachaBoxData;
		}

		/// <summary>
		/// Returns null both when m_Instance has been set to null and when the ID is absent,
		/// because TryGetValue then leaves result at its default. A null i_ID makes TryGetValue
		/// throw.
		/// </summary>
		public static DGachaBoxData GetData(string i_ID)
		{
			if (DGachaBox.m_Instance == null)
			{
				return null;
			}
			DGachaBoxData result;
			DGachaBox.m_Instance.m_Data.TryGetValue(i_ID, out result);
			return result;
		}
	}
}
