/*
 * Loads rows of a JSON array into an ID-keyed table of stone pack records, each pointing to a
 * stone ID with a quantity and a pack image. Initialize rebuilds the static instance's table from
 * scratch, DataInit reads one row, and GetData returns a record or null.
 */
using System.Collections.Generic;
using SelbeDex;
using SelbeDex.Json;

namespace Galvarex.MD
{
public class DItemIllusionStonePackData : CMasterDataBase
{
    public string m_sIlsStnID;
    public int m_iIlsStnQty = 0;
    public string m_sIlsStnPackImg;
}

public class DItemIllusionStonePack : CMasterRoot
{
    public override void Initialize(JsonNode i_JsonNode)
    {
        this.m_Data.Clear();

        int l_Count = i_JsonNode.Count;
        for(int l_Index = 0; l_Index < l_Count; ++l_Index)
        {
            DItemIllusionStonePackData l_Data = DataInit(i_JsonNode[l_Index]);
            // A repeated ID throws from Dictionary.Add and stops the load partway.
            this.m_Data.Add(l_Data.m_sID, l_Data);
        }
    }

    private DItemIllusionStonePackData DataInit(JsonNode i_JsonNode)
    {
        DItemIllusionStonePackData l_Data = new DItemIllusionStonePackData();
        var l_JsonNode = i_JsonNode;
        l_Data.LoadBase(l_JsonNode);
        // Holds only the ID. The pack record does not resolve it against the stone table.
        l_Data.m_sIlsStnID = CJsonNodeCtr.GetString(l_JsonNode, "ils_stn_id");
        l_Data.m_iIlsStnQty = CJsonNodeCtr.GetInt(l_JsonNode, "ils_stn_qty");
        l_Data.m_sIlsStnPackImg = CJsonNodeCtr.GetString(l_JsonNode, "ils_stn_pack_img");

        return l_Data;
    }

    /// <summary>
    /// Returns null when the ID is missing or the instance is null.
    /// </summary>
    public static DItemIllusionStonePackData GetData(string i_ID)
    {
        if(m_Instance == null)
        {
            return null;
        }
        m_Instance.m_Data.TryGetValue(i_ID, out DItemIllusionStonePackData l_Data);
        return l_Data;
    }



    private Dictionary<string, DItemIllusionStonePackData> m_Data = new Dictionary<string, DItemIllusionStonePackData>();

    public static DItemIllusionStonePack m_Instance = new DItemIllusionStonePack();
}
}
