/*
 * Loads rows of a JSON array into an ID-keyed table of character or heroine parameter items and
 * builds a display name for each. Initialize clears the table held by the single static instance
 * and fills it through DataInit, which copies each row's base fields and five named keys. The
 * static GetData reads from that table afterwards. GetName resolves a setting name through the
 * heroine or character tables, so it returns more than the info text only once those tables are
 * loaded.
 */
using System.Collections.Generic;
using SelbeDex;
using SelbeDex.Json;

namespace Galvarex.MD
{
public class DItemCharaAddParamData : CMasterDataBase
{
    public string m_sInfo;
    public string m_sSelectCharacterID;
    public string m_sSelectHeroineID;
    public string m_sApplyParamSlect;
    public int m_iQty = 0;

    /// <summary>
    /// The heroine ID takes priority. When it is non-empty, the character branch is skipped even if
    /// the heroine lookup fails, and only the info text is returned. Only the first set ID of the
    /// heroine or character is used. Example: a setting name "A" with info "B" gives "A B".
    /// </summary>
    public string GetName()
    {
        if (!string.IsNullOrEmpty(m_sSelectHeroineID))
        {
            var l_DHeroineData = DHeroine.GetData(m_sSelectHeroineID);
            if (l_DHeroineData != null)
            {
                var l_HeroineSetData = DHeroineSetting.GetData(l_DHeroineData.m_sHeroineSetID[0]);
                if (l_HeroineSetData != null)
                {
                    return l_HeroineSetData.m_sName + " " + m_sInfo;
                }
            }
        }
        else if (!string.IsNullOrEmpty(m_sSelectCharacterID))
        {
            var l_DCharaData = DCharacter.GetData(m_sSelectCharacterID);
            if (l_DCharaData != null)
            {
                var l_CharaSetData = DCharacterSetting.GetData(l_DCharaData.m_sCharaSetID[0]);
                if (l_CharaSetData != null)
                {
                    return l_CharaSetData.m_sName + " " + m_sInfo;
                }
            }
        }
        return m_sInfo;

    }
}

public class DItemCharaAddParam : CMasterRoot
{
    public override void Initialize(JsonNode i_JsonNode)
    {
        this.m_Data.Clear();

        int l_Count = i_JsonNode.Count;
        for(int l_Index = 0; l_Index < l_Count; ++l_Index)
        {
            DItemCharaAddParamData l_Data = DataInit(i_JsonNode[l_Index]);
            // Dictionary.Add throws on a duplicate ID, so a repeated ID stops the load with the
            // earlier rows already stored.
            this.m_Data.Add(l_Data.m_sID, l_Data);
        }
    }

    private DItemCharaAddParamData DataInit(JsonNode i_JsonNode)
    {
        DItemCharaAddParamData l_Data = new DItemCharaAddParamData();
        var l_JsonNode = i_JsonNode;
        l_Data.LoadBase(l_JsonNode);
        l_Data.m_sInfo = CJsonNodeCtr.GetString(l_JsonNode, "item_info");
        l_Data.m_sSelectCharacterID = CJsonNodeCtr.GetString(l_JsonNode, "slct_character_id");
        l_Data.m_sSelectHeroineID = CJsonNodeCtr.GetString(l_JsonNode, "slct_heroine_id");
        l_Data.m_sApplyParamSlect = CJsonNodeCtr.GetString(l_JsonNode, "apply_param_slect");
        l_Data.m_iQty = CJsonNodeCtr.GetInt(l_JsonNode, "qty");

        return l_Data;
    }

    /// <summary>
    /// Returns null when the instance has been set to null or the ID is absent. A null ID throws
    /// from TryGetValue.
    /// </summary>
    public static DItemCharaAddParamData GetData(string i_ID)
    {
        if(m_Instance == null)
        {
            return null;
        }
        m_Instance.m_Data.TryGetValue(i_ID, out DItemCharaAddParamData l_Data);
        return l_Data;
    }



    private Dictionary<string, DItemCharaAddParamData> m_Data = new Dictionary<string, DItemCharaAddParamData>();

    public static DItemCharaAddParam m_Instance = new DItemCharaAddParam();
}
}
