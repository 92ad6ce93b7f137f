/*
 * Loads shop settings from a JSON array into an ID-keyed table. Each entry has a name, type, event
 * ID, banner, priority, sale window, release condition, and three lists of IDs for detail, product
 * and buy product records. Initialize clears the static instance's table and fills it through
 * DataInit. IsWithinThePeriod parses the sale start and end strings and tests a given time against
 * them, inclusive at both ends. GetData(string) returns one setting, and the parameterless GetData
 * returns the whole table.
 */
using System.Collections.Generic;
using SelbeDex;
using System;
using SelbeDex.Json;

namespace Galvarex.MD
{
public class DShopSettingData : CMasterDataBase
{
    public string m_sName;
    public string m_sType;
    public string m_sEventID;
    public string m_sBannerImg;
    /// <summary>
    /// The display priority is kept as a string here, unlike the int priority fields in the product
    /// group records.
    /// </summary>
    public string m_sDispPriority;
    public string m_sSaleStartDate;
    public string m_sSaleEndDate;
    public string m_sRelCond;
    /// <summary>
    /// The three ID arrays start null and are set from GetStringList in DataInit. They hold IDs
    /// only and are not resolved against the other tables here.
    /// </summary>
    public string[] m_sDetail = null;
    public string[] m_sProductGroup = null;
    public string[] m_sBuyProductGroup = null;

    /// <summary>
    /// A start after now_time or an end before it returns false. Example: now equal to the start
    /// gives a zero span, which is not above 0, so the shop counts as open.
    /// </summary>
    public bool IsWithinThePeriod(DateTime now_time)
    {
        DateTime l_start_time = _StringToDateTime(m_sSaleStartDate, now_time);
        DateTime l_end_time = _StringToDateTime(m_sSaleEndDate, now_time);
        
        TimeSpan l_TimeSpan = l_start_time - now_time;
        if(0 < l_TimeSpan.TotalSeconds)
        {
            return false;
        }
        
        l_TimeSpan = now_time - l_end_time;
        if(0 < l_TimeSpan.TotalSeconds)
        {
            return false;
        }
         
        return true;
    }

    /// <summary>
    /// Replaces slashes with hyphens and underscores with spaces, then parses with now_time as the
    /// fallback. The string must be non-null.
    /// </summary>
    private DateTime _StringToDateTime(string str_time, DateTime default_date)
    {
        str_time = str_time.Replace("/","-").Replace("_"," ");
        return SelbeDex.CTime.GetDate(str_time, default_date);
    }
}

public class DShopSetting : CMasterRoot
{
    public override void Initialize(JsonNode i_JsonNode)
    {
        this.m_Data.Clear();

        int l_Count = i_JsonNode.Count;
        for(int l_Index = 0; l_Index < l_Count; ++l_Index)
        {
            DShopSettingData l_Data = DataInit(i_JsonNode[l_Index]);
            // A repeated ID throws from Dictionary.Add and ends the load with the earlier settings
            // kept.
            this.m_Data.Add(l_Data.m_sID, l_Data);
        }
    }

    private DShopSettingData DataInit(JsonNode i_JsonNode)
    {
        DShopSettingData l_Data = new DShopSettingData();
        var l_JsonNode = i_JsonNode;
        l_Data.LoadBase(l_JsonNode);
        l_Data.m_sName = CJsonNodeCtr.GetString(l_JsonNode, "shop_name");
        l_Data.m_sType = CJsonNodeCtr.GetString(l_JsonNode, "shop_type");
        l_Data.m_sEventID = CJsonNodeCtr.GetString(l_JsonNode, "shop_event_id");
        l_Data.m_sBannerImg = CJsonNodeCtr.GetString(l_JsonNode, "shop_bnr_img");
        l_Data.m_sDispPriority = CJsonNodeCtr.GetString(l_JsonNode, "disp_priority");
        l_Data.m_sSaleStartDate = CJsonNodeCtr.GetString(l_JsonNode, "sale_sd");
        l_Data.m_sSaleEndDate = CJsonNodeCtr.GetString(l_JsonNode, "sale_ed");
        l_Data.m_sRelCond = CJsonNodeCtr.GetString(l_JsonNode, "shop_rel_cond");
        l_Data.m_sDetail = CJsonNodeCtr.GetStringList(l_JsonNode, "detail_table");
        l_Data.m_sProductGroup = CJsonNodeCtr.GetStringList(l_JsonNode, "product_table");
        l_Data.m_sBuyProductGroup = CJsonNodeCtr.GetStringList(l_JsonNode, "buy_product_table");
        return l_Data;
    }

    public static DShopSettingData GetData(string i_ID)
    {
        if(m_Instance == null)
        {
            return null;
        }
        m_Instance.m_Data.TryGetValue(i_ID, out DShopSettingData l_Data);
        return l_Data;
    }

    /// <summary>
    /// Returns the live internal dictionary, or null through ?. when the instance is null. Callers
    /// share it with GetData(string) and see it cleared by a later Initialize.
    /// </summary>
    public static Dictionary<string, DShopSettingData> GetData()
    {
        return m_Instance?.m_Data;
    }


    private Dictionary<string, DShopSettingData> m_Data = new Dictionary<string, DShopSettingData>();

    public static DShopSetting m_Instance = new DShopSetting();
}
}
