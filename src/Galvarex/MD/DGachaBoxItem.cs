/*
 * Loads gacha box item sets from a JSON array and stores them by m_sID for GetData. Each element
 * gives a relation string and an item_id_table whose rows become CItem pairs of item ID and
 * amount. Initialize clears the shared table first, so calling it again swaps in the new data
 * instead of merging with the old.
 */
using System;
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
	public class DGachaBoxItemData : CMasterDataBase
	{
		/// <summary>
		/// One row of item_id_table: which item, and how many of it.
		/// </summary>
		public class CItem
		{
			public string m_sItemID;

			public int m_iAmount;
		}

		public string m_sRelation;

		public DGachaBoxItemData.CItem[] m_Items;
	}

	public class DGachaBoxItem : CMasterRoot
	{
		private Dictionary<string, DGachaBoxItemData> m_Data = new Dictionary<string, DGachaBoxItemData>();

		public static DGachaBoxItem m_Instance = new DGachaBoxItem();

		public override void Initialize(JsonNode i_JsonNode)
		{
			this.m_Data.Clear();
			int num = i_JsonNode.Count;
			int num2 = 0;
			while (num2 < num)
			{
				DGachaBoxItemData dGachaBoxItemData = this.DataInit(i_JsonNode[num2]);
				this.m_Data.Add(dGachaBoxItemData.m_sID, dGachaBoxItemData);
				num2++;
			}
		}

		private DGachaBoxItemData DataInit(JsonNode i_JsonNode)
		{
			DGachaBoxItemData dGachaBoxItemData = new DGachaBoxItemData();
			JsonNode jsonNode = i_JsonNode;
			dGachaBoxItemData.LoadBase(jsonNode);
			dGachaBoxItemData.m_sRelation = SelbeDex.CJsonNodeCtr.GetString(jsonNode, "relation");
			int listCount = SelbeDex.CJsonNodeCtr.GetListCount(jsonNode, "item_id_table");
			// A zero count yields the shared empty array rather than null, so m_Items can always
			// be iterated. For example, a table of three rows gives a three-slot array, filled in
			// row order by the loop below.
			dGachaBoxItemData.m_Items = ((listCount != 0) ? new DGachaBoxItemData.CItem[listCount] : Array.Empty<DGachaBoxItemData.CItem>());
			for (int i = 0; i < listCount; i++)
			{
				dGachaBoxItemData.m_Items[i] = new DGachaBoxItemData.CItem();
				JsonNode jsonNode2 = jsonNode["item_id_table"][i];
				dGachaBoxItemData.m_Items[i].m_sItemID = SelbeDex.CJsonNodeCtr.GetString(jsonNode2, "item_id");
				dGachaBoxItemData.m_Items[i].m_iAmount = SelbeDex.CJsonNodeCtr.GetInt(jsonNode2, "amount");
			}
			return dGachaBoxItemData;
		}

		public static DGachaBoxItemData GetData(string i_ID)
		{
			if (DGachaBoxItem.m_Instance == null)
			{
				return null;
			}
			DGachaBoxItemData result;
			DGachaBoxItem.m_Instance.m_Data.TryGetValue(i_ID, out result);
			return result;
		}
	}
}
