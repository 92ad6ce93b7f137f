/*
 * Loads an ID-keyed table of rarity records from a JSON array and exposes a rank for each through
 * IRarityData. Initialize clears and refills the static instance's table through DataInit, and
 * GetData looks up records by ID.
 */
using System.Collections.Generic;
using SelbeDex;
using SelbeDex.Json;

namespace Galvarex.MD
{
public class DItemRarityData : CMasterDataBase, IRarityData
{
    public string m_sName;
    public string m_sTcImg;

    /// <summary>
    /// The rank is the character count of the rarity name, so a three-character name ranks 3 and
    /// longer names rank higher. The name must be loaded before this is called.
    /// </summary>
    public int GetRank()
    {
        return (m_sName.Length);
    }
}

public class DItemRarity : CMasterRoot
{
    public override void Initialize(JsonNode i_JsonNode)
    {
        this.m_Data.Clear();

        int l_Count = i_JsonNode.Count;
        for(int l_Index = 0; l_Index < l_Count; ++l_Index)
        {
            DItemRarityData l_Data = DataInit(i_JsonNode[l_Index]);
            // A duplicate ID throws here, leaving the earlier rows in the table.
            this.m_Data.Add(l_Data.m_sID, l_Data);
        }
    }

    private DItemRarityData DataInit(JsonNode i_JsonNode)
    {
        DItemRarityData l_Data = new DItemRarityData();
        var l_JsonNode = i_JsonNode;
        l_Data.LoadBase(l_JsonNode);
        l_Data.m_sName = CJsonNodeCtr.GetString(l_JsonNode, "rarity_name");
        l_Data.m_sTcImg = CJsonNodeCtr.GetString(l_JsonNode, "tc_img");

        return l_Data;
    }

    public static DItemRarityData GetData(string i_ID)
    {
        if(m_Instance == null)
        {
            return null;
        }
        m_Instance.m_Data.TryGetValue(i_ID, out DItemRarityData l_Data);
        return l_Data;
    }



    private Dictionary<string, DItemRarityData> m_Data = new Dictionary<string, DItemRarityData>();

    public static DItemRarity m_Instance = new DItemRarity();
}
}
