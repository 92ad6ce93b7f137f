/*
 * Loads rows of a JSON array into an ID-keyed table of stone item records, each holding a name,
 * info text, an icon image and a paid flag kept as a string. Initialize clears the table held by
 * the single static instance and adds one record per row through DataInit. GetData then looks up
 * records by ID.
 */
using System.Collections.Generic;
using SelbeDex;
using SelbeDex.Json;

namespace Galvarex.MD
{
public class DItemIllusionStoneData : CMasterDataBase
{
    public string m_sName;
    public string m_sInfo;
    public string m_sIconImg;
    public string m_sPaidStnFlag;
}

public class DItemIllusionStone : CMasterRoot
{
    public override void Initialize(JsonNode i_JsonNode)
    {
        this.m_Data.Clear();

        int l_Count = i_JsonNode.Count;
        for(int l_Index = 0; l_Index < l_Count; ++l_Index)
        {
            DItemIllusionStoneData l_Data = DataInit(i_JsonNode[l_Index]);
            // A duplicate ID makes Dictionary.Add throw, ending the load with the earlier rows
            // kept.
            this.m_Data.Add(l_Data.m_sID, l_Data);
        }
    }

    private DItemIllusionStoneData DataInit(JsonNode i_JsonNode)
    {
        DItemIllusionStoneData l_Data = new DItemIllusionStoneData();
        var l_JsonNode = i_JsonNode;
        l_Data.LoadBase(l_JsonNode);
        l_Data.m_sName = CJsonNodeCtr.GetString(l_JsonNode, "illu_stn_name");
        l_Data.m_sInfo = CJsonNodeCtr.GetString(l_JsonNode, "illu_stn_info");
        l_Data.m_sIconImg = CJsonNodeCtr.GetString(l_JsonNode, "illu_stn_icon_img");
        l_Data.m_sPaidStnFlag = CJsonNodeCtr.GetString(l_JsonNode, "paid_stn_flag");

        return l_Data;
    }

    /// <summary>
    /// Returns null for an absent ID or a null instance. A null ID throws from TryGetValue.
    /// </summary>
    public static DItemIllusionStoneData GetData(string i_ID)
    {
        if(m_Instance == null)
        {
            return null;
        }
        m_Instance.m_Data.TryGetValue(i_ID, out DItemIllusionStoneData l_Data);
        return l_Data;
    }



    private Dictionary<string, DItemIllusionStoneData> m_Data = new Dictionary<string, DItemIllusionStoneData>();

    public static DItemIllusionStone m_Instance = new DItemIllusionStone();
}
}
