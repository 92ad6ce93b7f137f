/*
 * Loads gacha effect records into a table keyed by m_sID. Each record has a group ID, a name ID,
 * text, a same-rarity integer and a rarity display selection. Callers can fetch one record by ID,
 * or use the parameterless GetData to get the whole table to walk.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DGachaEffectData : CMasterDataBase
	{
		public string m_sGroupID;

		public string m_sNameID;

		public string m_sText;

		/// <summary>
		/// An integer from same_rarity_lot; nothing in this class reads it after loading.
		/// </summary>
		public int m_iSameRarityLot;

		public string m_sSelectDispRarity;
	}

	public class DGachaEffect : CMasterRoot
	{
		private Dictionary<string, DGachaEffectData> m_Data = new Dictionary<string, DGachaEffectData>();

		public static DGachaEffect m_Instance = new DGachaEffect();

		public override void Initialize(JsonNode i_JsonNode)
		{
			this.m_Data.Clear();
			int num = i_JsonNode.Count;
			int num2 = 0;
			while (num2 < num)
			{
				DGachaEffectData dGachaEffectData = this.DataInit(i_JsonNode[num2]);
				this.m_Data.Add(dGachaEffectData.m_sID, dGachaEffectData);
				num2++;
			}
		}

		private DGachaEffectData DataInit(JsonNode i_JsonNode)
		{
			DGachaEffectData dGachaEffectData = new DGachaEffectData();
			JsonNode jsonNode = i_JsonNode;
			dGachaEffectData.LoadBase(jsonNode);
			dGachaEffectData.m_sGroupID = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "eff_gr_id");
			dGachaEffectData.m_sNameID = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "eff_name_id");
			dGachaEffectData.m_iSameRarityLot = SelbeDex.CJsonNodeCtr.GetInt(jsonNode, "same_rarity_lot");
			dGachaEffectData.m_sSelectDispRarity = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "slct_disp_rarity");
			dGachaEffectData.m_sText = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "text");
			return dGachaEffectData;
		}

		public static DGachaEffectData GetData(string i_ID)
		{
			if (DGachaEffect.m_Instance == null)
			{
				return null;
			}
			DGachaEffectData result;
			DGachaEffect.m_Instance.m_Data.TryGetValue(i_ID, out result);
			return result;
		}

		/// <summary>
		/// Hands back the live dictionary, not a copy. Changes a caller makes show up in every
		/// later lookup, and the next Initialize clears the dictionary under anyone still holding
		/// it.
		/// </summary>
		public static Dictionary<string, DGachaEffectData> GetData()
		{
			if (DGachaEffect.m_Instance == null)
			{
				return null;
			}
			return DGachaEffect.m_Instance.m_Data;
		}
	}
}
