/*
 * Loads shop detail records from a JSON array into an ID-keyed table. Each record holds a
 * background image, character and heroine references, a list of visit voices, and start and end
 * strings for campaign display and a shop effect. Initialize clears and refills the static
 * instance's table through DataInit, and GetData returns a record by ID or null. The date fields
 * stay raw strings, and nothing here compares them with the current time.
 */
using System.Collections.Generic;
using SelbeDex;
using SelbeDex.Json;

namespace Galvarex.MD
{
public class DShopDetailData : CMasterDataBase
{
    public string m_sDetailSelect;
    public string m_sShopBgImg;
    public string m_sShopChara;
    public string m_sShopHeroine;
    public string[] m_sVisitVoice = null;
    public string m_sCampaignDispStartDate;
    public string m_sCampaignDispEndDate;
    public string m_sShopEffStartDate;
    public string m_sShopEffEndDate;
    public string m_sShopEffID;
}

public class DShopDetail : CMasterRoot
{
    public override void Initialize(JsonNode i_JsonNode)
    {
        this.m_Data.Clear();

        int l_Count = i_JsonNode.Count;
        for(int l_Index = 0; l_Index < l_Count; ++l_Index)
        {
            DShopDetailData l_Data = DataInit(i_JsonNode[l_Index]);
            // A duplicate ID throws from Dictionary.Add, ending the load with the earlier rows
            // stored.
            this.m_Data.Add(l_Data.m_sID, l_Data);
        }
    }

    private DShopDetailData DataInit(JsonNode i_JsonNode)
    {
        DShopDetailData l_Data = new DShopDetailData();
        var l_JsonNode = i_JsonNode;
        l_Data.LoadBase(l_JsonNode);
        l_Data.m_sDetailSelect = CJsonNodeCtr.GetString(l_JsonNode, "shop_detail_slct");
        l_Data.m_sShopBgImg = CJsonNodeCtr.GetString(l_JsonNode, "shop_bg_img");
        l_Data.m_sShopChara = CJsonNodeCtr.GetString(l_JsonNode, "shop_chara");
        l_Data.m_sShopHeroine = CJsonNodeCtr.GetString(l_JsonNode, "shop_heroine");
        // The field starts null, so after loading its value is whatever GetStringList returns for
        // this key.
        l_Data.m_sVisitVoice = CJsonNodeCtr.GetStringList(l_JsonNode, "visit_voice_table");
        l_Data.m_sCampaignDispStartDate = CJsonNodeCtr.GetString(l_JsonNode, "cp_disp_sd");
        l_Data.m_sCampaignDispEndDate = CJsonNodeCtr.GetString(l_JsonNode, "cp_disp_ed");
        // The shop effect window and effect ID are stored separately from the campaign display
        // window.
        l_Data.m_sShopEffStartDate = CJsonNodeCtr.GetString(l_JsonNode, "shop_eff_sd");
        l_Data.m_sShopEffEndDate = CJsonNodeCtr.GetString(l_JsonNode, "shop_eff_ed");
        l_Data.m_sShopEffID = CJsonNodeCtr.GetString(l_JsonNode, "shop_eff_id");

        return l_Data;
    }

    /// <summary>
    /// Returns null when the ID is absent or the instance is null. A null ID throws from
    /// TryGetValue.
    /// </summary>
    public static DShopDetailData GetData(string i_ID)
    {
        if(m_Instance == null)
        {
            return null;
        }
        m_Instance.m_Data.TryGetValue(i_ID, out DShopDetailData l_Data);
        return l_Data;
    }



    private Dictionary<string, DShopDetailData> m_Data = new Dictionary<string, DShopDetailData>();

    public static DShopDetail m_Instance = new DShopDetail();
}
}
