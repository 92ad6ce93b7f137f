/*
 * Loads coin products from a JSON array into an ID-keyed table. Each product has a store product
 * ID, a platform, paid and free coin counts, a description, a KPI name and a promotion flag.
 * DataInit accepts two row layouts, choosing per row between the plain and the alternative key
 * names. GetData looks up by record ID, and GetData2 scans for a matching store product ID.
 */
using System.Collections.Generic;
using SelbeDex;
using SelbeDex.Json;

namespace Galvarex.MD
{
public class DShopFifoCoinProductData : CMasterDataBase
{
    public string m_sProductID;
    public string m_sPlatform;
    public int m_iPaidCoin = 0;
    public int m_iFreeCoin = 0;
    public string m_sDescription;
    public string m_sKpiName;
    public bool m_bIsApplePromotion = false;
}

public class DShopFifoCoinProduct : CMasterRoot
{
    public override void Initialize(JsonNode i_JsonNode)
    {
        this.m_Data.Clear();

        int l_Count = i_JsonNode.Count;
        for(int l_Index = 0; l_Index < l_Count; ++l_Index)
        {
            DShopFifoCoinProductData l_Data = DataInit(i_JsonNode[l_Index]);
            // A repeated record ID throws here and stops the load.
            this.m_Data.Add(l_Data.m_sID, l_Data);
        }
    }

    private DShopFifoCoinProductData DataInit(JsonNode i_JsonNode)
    {
        DShopFifoCoinProductData l_Data = new DShopFifoCoinProductData();
        var l_JsonNode = i_JsonNode;
        l_Data.LoadBase(l_JsonNode);
        l_Data.m_sProductID = CJsonNodeCtr.GetString(l_JsonNode, "product_id");
        // Reads platform when the row has that key, and store_platform otherwise.
        l_Data.m_sPlatform = l_JsonNode.KeyIsValid("platform")
            ? CJsonNodeCtr.GetString(l_JsonNode, "platform")
            : CJsonNodeCtr.GetString(l_JsonNode, "store_platform");
        l_Data.m_iPaidCoin = l_JsonNode.KeyIsValid("paid_coin")
            ? CJsonNodeCtr.GetInt(l_JsonNode, "paid_coin")
            : CJsonNodeCtr.GetInt(l_JsonNode, "additional_paid_coin");
        // Free coins use the same layout test as paid coins, keyed on paid_coin. A row with
        // paid_coin reads free_coin, and a row without it reads additional_free_coin.
        l_Data.m_iFreeCoin = l_JsonNode.KeyIsValid("paid_coin")
            ? CJsonNodeCtr.GetInt(l_JsonNode, "free_coin")
            : CJsonNodeCtr.GetInt(l_JsonNode, "additional_free_coin");
        l_Data.m_sDescription = CJsonNodeCtr.GetString(l_JsonNode, "description");
        l_Data.m_sKpiName = CJsonNodeCtr.GetString(l_JsonNode, "kpi_name");
        l_Data.m_bIsApplePromotion = CJsonNodeCtr.GetBool(l_JsonNode, "is_apple_promotion");
        return l_Data;
    }

    public static DShopFifoCoinProductData GetData(string i_ID)
    {
        if(m_Instance == null)
        {
            return null;
        }
        m_Instance.m_Data.TryGetValue(i_ID, out DShopFifoCoinProductData l_Data);
        return l_Data;
    }

    /// <summary>
    /// Scans every record and returns the first whose product ID equals the argument under string
    /// ==. When several records match, which one is returned depends on dictionary enumeration
    /// order. Returns null when nothing matches or the instance is null.
    /// </summary>
    public static DShopFifoCoinProductData GetData2(string i_ProductID)
    {
        if (m_Instance == null)
        {
            return null;
        }

        foreach (var v in m_Instance.m_Data)
        {
            if (v.Value.m_sProductID == i_ProductID)
            {
                return v.Value;
            }
        }

        return null;
    }


    private Dictionary<string, DShopFifoCoinProductData> m_Data = new Dictionary<string, DShopFifoCoinProductData>();

    public static DShopFifoCoinProduct m_Instance = new DShopFifoCoinProduct();
}
}
