/*
 * Loads purchasable product groups from a JSON array into an ID-keyed table and decides whether
 * each group is on sale at a given time. Initialize clears the static instance's table and fills
 * it row by row through DataInit, which reads display, price, limit, sale-window and per-platform
 * product ID fields. IsWithinThePeriod converts the stored start and end strings with
 * _StringToDateTime and compares them with the caller's time. GetData returns one record and
 * GetDataAll returns the whole table.
 */
using System.Collections.Generic;
using SelbeDex;
using System;
using SelbeDex.Json;

namespace Galvarex.MD
{
public class DShopBuyProductGroupData : CMasterDataBase
{
    public string m_sProdGroupName;
    public string m_sItemRewardGroupID;
    public string m_sBonusItemRewardGroupID;
    public string m_sProdAppealImg;
    public string m_sProdAppealTxt;
    public string m_sListThumbImg;
    public int m_iCurrencyQuantity = 0;
    public int m_iBuyLimit = 0;
    public string m_sBuyLimitResetType;
    public bool m_bLotBuyingFlag = false;
    public int m_iProdDispPriority = 0;
    public string m_sSaleStartDate;
    public string m_sSaleEndDate;
    public bool m_bBadge = false;
    public bool m_bSaleFlag = false;
    public string m_sProductIos;
    public string m_sProductAndroid;
    public string m_sProductTorvatra;
    public string m_sSbProductIos;
    public string m_sSbProductAndroid;
    public string m_sSbProductTorvatra;

    /// <summary>
    /// Only the TORVATRA product ID is returned, whatever platform the game is running on.
    /// </summary>
    public string GetProductID()
    {
        return(m_sProductTorvatra);
    }

    /// <summary>
    /// Both bounds are inclusive because each check needs a strictly positive number of seconds.
    /// Example: a start one second after now gives 1 and returns false. Now equal to the start
    /// gives 0 and passes. Now equal to the end also gives 0 and passes.
    /// </summary>
    public bool IsWithinThePeriod(DateTime now_time)
    {
        // now_time is passed as the fallback for each parse. If CTime.GetDate returns that
        // fallback, the bound equals now and cannot exclude it.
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
    /// Slashes become hyphens and underscores become spaces before parsing, so dates written with
    /// those separators reach GetDate in hyphen-and-space form. The input must be non-null, since
    /// Replace is called on it.
    /// </summary>
    private DateTime _StringToDateTime(string str_time, DateTime default_date)
    {
        str_time = str_time.Replace("/","-").Replace("_"," ");
        return SelbeDex.CTime.GetDate(str_time, default_date);
    }
}

public class DShopBuyProductGroup : CMasterRoot
{
    public override void Initialize(JsonNode i_JsonNode)
    {
        this.m_Data.Clear();

        int l_Count = i_JsonNode.Count;
        for(int l_Index = 0; l_Index < l_Count; ++l_Index)
        {
            DShopBuyProductGroupData l_Data = DataInit(i_JsonNode[l_Index]);
            // A repeated ID makes Dictionary.Add throw, stopping the load partway.
            this.m_Data.Add(l_Data.m_sID, l_Data);
        }
    }

    private DShopBuyProductGroupData DataInit(JsonNode i_JsonNode)
    {
        DShopBuyProductGroupData l_Data = new DShopBuyProductGroupData();
        var l_JsonNode = i_JsonNode;
        l_Data.LoadBase(l_JsonNode);
        l_Data.m_sProdGroupName = CJsonNodeCtr.GetString(l_JsonNode, "prod_gr_name");
        l_Data.m_sItemRewardGroupID = CJsonNodeCtr.GetString(l_JsonNode, "item_rwd_gr_id");
        l_Data.m_sBonusItemRewardGroupID = CJsonNodeCtr.GetString(l_JsonNode, "bns_item_rwd_gr_id");
        l_Data.m_sProdAppealImg = CJsonNodeCtr.GetString(l_JsonNode, "prob_apl_img");
        l_Data.m_sProdAppealTxt = CJsonNodeCtr.GetString(l_JsonNode, "prob_apl_txt");
        l_Data.m_sListThumbImg = CJsonNodeCtr.GetString(l_JsonNode, "list_tmb_img");
        l_Data.m_iCurrencyQuantity = CJsonNodeCtr.GetInt(l_JsonNode, "ccy_qty");
        l_Data.m_iBuyLimit = CJsonNodeCtr.GetInt(l_JsonNode, "buy_lim");
        l_Data.m_sBuyLimitResetType = CJsonNodeCtr.GetString(l_JsonNode, "buy_lim_rst_type");
        // The lot buying, badge and sale flags are read as booleans, while the limit reset type
        // stays a string.
        l_Data.m_bLotBuyingFlag = CJsonNodeCtr.GetBool(l_JsonNode, "lot_buying_flag");
        l_Data.m_iProdDispPriority = CJsonNodeCtr.GetInt(l_JsonNode, "prod_disp_priority");
        l_Data.m_sSaleStartDate = CJsonNodeCtr.GetString(l_JsonNode, "sale_sd");
        l_Data.m_sSaleEndDate = CJsonNodeCtr.GetString(l_JsonNode, "sale_ed");
        l_Data.m_bBadge = CJsonNodeCtr.GetBool(l_JsonNode, "bge");
        l_Data.m_bSaleFlag = CJsonNodeCtr.GetBool(l_JsonNode, "sale_flag");
        l_Data.m_sProductIos = CJsonNodeCtr.GetString(l_JsonNode, "product_ios");
        l_Data.m_sProductAndroid = CJsonNodeCtr.GetString(l_JsonNode, "product_android");
        l_Data.m_sProductTorvatra = CJsonNodeCtr.GetString(l_JsonNode, "product_torvatra");
        l_Data.m_sSbProductIos = CJsonNodeCtr.GetString(l_JsonNode, "sb_product_ios");
        l_Data.m_sSbProductAndroid = CJsonNodeCtr.GetString(l_JsonNode, "sb_product_android");
        l_Data.m_sSbProductTorvatra = CJsonNodeCtr.GetString(l_JsonNode, "sb_product_torvatra");

        return l_Data;
    }

    public static DShopBuyProductGroupData GetData(string i_ID)
    {
        if(m_Instance == null)
        {
            return null;
        }
        m_Instance.m_Data.TryGetValue(i_ID, out DShopBuyProductGroupData l_Data);
        return l_Data;
    }

    /// <summary>
    /// Returns the instance's own dictionary rather than a copy. Changes a caller makes alter the
    /// table GetData reads, and a later Initialize clears what the caller holds.
    /// </summary>
    public static Dictionary<string, DShopBuyProductGroupData> GetDataAll()
    {
        if(m_Instance == null)
        {
            return null;
        }

        return m_Instance.m_Data;
    }

    private Dictionary<string, DShopBuyProductGroupData> m_Data = new Dictionary<string, DShopBuyProductGroupData>();

    public static DShopBuyProductGroup m_Instance = new DShopBuyProductGroup();
}
}
