/*
 * Builds an ID-keyed table of reward group records from a JSON array, each with lot settings,
 * display fields and a list of reward entries. Initialize clears the static instance's table and
 * adds one record per row. DataInit fills the flat fields, then walks the rwd_table array into
 * CReward objects carrying an ID, a minimum, a maximum and a rate. GetData returns a record or
 * null.
 */
namespace Galvarex.MD
{
using System.Collections.Generic;
using SelbeDex;
using SelbeDex.Json;

public class DItemRewardGroup : CMasterRoot
{
    public override void Initialize(JsonNode i_JsonNode)
    {
        this.m_Data.Clear();

        int l_Count = i_JsonNode.Count;
        for(int l_Index = 0; l_Index < l_Count; ++l_Index)
        {
            DItemRewardGroupData l_Data = DataInit(i_JsonNode[l_Index]);
            // Dictionary.Add throws on a repeated ID, ending the load with the earlier groups
            // kept.
            this.m_Data.Add(l_Data.m_sID, l_Data);
        }
    }

    private DItemRewardGroupData DataInit(JsonNode i_JsonNode)
    {
        DItemRewardGroupData l_Data = new DItemRewardGroupData();
        var l_JsonNode = i_JsonNode;
        JsonNode l_tempNode = null;
        int l_listCount = 0;
        l_Data.LoadBase(l_JsonNode);

        // The lot count and win limit are stored as strings, not parsed to numbers.
        l_Data.m_sLotCnt = CJsonNodeCtr.GetString(l_JsonNode, "lot_cnt");
        l_Data.m_sLotSlct = CJsonNodeCtr.GetString(l_JsonNode, "lot_type");
        l_Data.m_sLotWinLimit = CJsonNodeCtr.GetString(l_JsonNode, "lot_win_limit");
        l_Data.m_sDispType = CJsonNodeCtr.GetString(l_JsonNode, "disp_type");
        l_Data.m_sWrapImg = CJsonNodeCtr.GetString(l_JsonNode, "wrap_image");
        l_Data.m_sName = CJsonNodeCtr.GetString(l_JsonNode, "name");
        l_Data.m_sImg = CJsonNodeCtr.GetString(l_JsonNode, "img");
        string l_rewardStr = "rwd_table";
        l_listCount = CJsonNodeCtr.GetListCount(l_JsonNode, l_rewardStr);
        // A count of 0 gives the shared empty array rather than null, so callers can iterate
        // m_Reward without a null check.
        l_Data.m_Reward = (l_listCount == 0) ? System.Array.Empty<DItemRewardGroupData.CReward>(): new DItemRewardGroupData.CReward[l_listCount];
        for (int l_i = 0; l_i < l_listCount; l_i++)
        {
            l_Data.m_Reward[l_i] = new DItemRewardGroupData.CReward();
            // The loop index matches both the JSON array position and the m_Reward slot, so
            // entries keep their source order.
            l_tempNode = l_JsonNode[l_rewardStr][l_i];
            l_Data.m_Reward[l_i].m_sID = CJsonNodeCtr.GetString(l_tempNode, "rwd");
            l_Data.m_Reward[l_i].m_iMin = CJsonNodeCtr.GetInt(l_tempNode, "min");
            l_Data.m_Reward[l_i].m_iMax = CJsonNodeCtr.GetInt(l_tempNode, "max");
            l_Data.m_Reward[l_i].m_pRate = CJsonNodeCtr.GetPercent(l_tempNode, "rate");
        }

        return l_Data;
    }

    public static DItemRewardGroupData GetData(string i_ID)
    {
        if(m_Instance == null)
        {
            return null;
        }
        m_Instance.m_Data.TryGetValue(i_ID, out DItemRewardGroupData l_Data);
        return l_Data;
    }



    private Dictionary<string, DItemRewardGroupData> m_Data = new Dictionary<string, DItemRewardGroupData>();

    public static DItemRewardGroup m_Instance = new DItemRewardGroup();
}
}
