/*
 * Loads the search list master, one DSearchSettingData per search. Each row holds display, badge,
 * schedule, count-limit, banner, time and reward settings, plus a release condition key.
 * Initialize runs DataInit on every element of the JSON array and stores the results by ID, and
 * GetData looks them up through the static m_Instance. Values are read with GetString, GetInt or
 * GetBool and kept as read, so schedule strings and time_req are not parsed.
 */
using SelbeDex.Json;
using System.Collections.Generic;

namespace Galvarex.MD
{
    //------------------------------------
    // 探索：一覧	// search_setting
    //------------------------------------
    public class DSearchSettingData : CMasterDataBase
    {
        public string m_sName;              //探索名 // search_name
        public int m_sDispPriority;         //disp_priority // 表示優先度
        public bool m_bBadge;               //バッジ表示フラグ // bge
        public string m_sBadgeDispPrd;      //バッジ非活性条件 // bge_disp_prd
        public string m_sStartDate;         //開始時間 // search_sd
        public string m_sEndDate;           //終了時間 // search_ed
        public string m_sTimeZone;          //時限 // tz
        public string m_sWeekly;            //曜日 // wky
        public int m_iCountLimit;           //探索回数制限 // cnt_lim
        public string m_sCountLimitReset;   //回数制限リセット日時 // cnt_lim_rst
        public string m_sBannerImg;         //search_bnr_img // 探索ボタンに表示する画像の名称
        public string m_sTimeReq;           //探索に必要となる時間 // time_req
        /// <summary>
        /// The max and min intimacy rewards are read independently. Nothing in this class checks
        /// how the two relate to each other.
        /// </summary>
        public int m_iIntimacyRewardMax;    //探索報酬：親密度：最大配布数 // int_rwd_max
        public int m_iIntimacyRewardMin;    //探索報酬：親密度：最小配布数 // int_rwd_min
        public string m_sRewardGroupID;     //探索報酬グループ // rwd_gr_id
        /// <summary>
        /// This is stored as a plain string. The class never looks it up in any other table,
        /// DSearchReleaseCondition included.
        /// </summary>
        public string m_sReleaseCond;       // 解放条件 // rel_cond
    }

    public class DSearchSetting : CMasterRoot
    {
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // Each call rebuilds the dictionary from scratch. Two rows with the same ID make Add
            // throw.
            m_Data.Clear();

            int count = i_JsonNode.Count;

            for (int i = 0; i < count; ++i) {
                DSearchSettingData data = DataInit(i_JsonNode[i]);
                m_Data.Add(data.m_sID, data);
            }
        }

        private DSearchSettingData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            var data = new DSearchSettingData();
            var node = i_JsonNode;

            data.LoadBase(node);
            data.m_sName = SelbeDex.CJsonNodeCtr.GetString(node, "search_name");
            data.m_sDispPriority = SelbeDex.CJsonNodeCtr.GetInt(node, "disp_priority");
            data.m_bBadge = SelbeDex.CJsonNodeCtr.GetBool(node, "bge");
            data.m_sBadgeDispPrd = SelbeDex.CJsonNodeCtr.GetString(node, "bge_disp_prd");
            data.m_sStartDate = SelbeDex.CJsonNodeCtr.GetString(node, "search_sd");
            data.m_sEndDate = SelbeDex.CJsonNodeCtr.GetString(node, "search_ed");
            data.m_sTimeZone = SelbeDex.CJsonNodeCtr.GetString(node, "tz");
            data.m_sWeekly = SelbeDex.CJsonNodeCtr.GetString(node, "wky");
            // The limit and its reset setting are read separately: cnt_lim as an integer, while
            // cnt_lim_rst stays a string.
            data.m_iCountLimit = SelbeDex.CJsonNodeCtr.GetInt(node, "cnt_lim");
            data.m_sCountLimitReset = SelbeDex.CJsonNodeCtr.GetString(node, "cnt_lim_rst");
            data.m_sBannerImg = SelbeDex.CJsonNodeCtr.GetString(node, "search_bnr_img");
            data.m_sTimeReq = SelbeDex.CJsonNodeCtr.GetString(node, "time_req");
            data.m_iIntimacyRewardMax = SelbeDex.CJsonNodeCtr.GetInt(node, "int_rwd_max");
            data.m_iIntimacyRewardMin = SelbeDex.CJsonNodeCtr.GetInt(node, "int_rwd_min");
            data.m_sRewardGroupID = SelbeDex.CJsonNodeCtr.GetString(node, "rwd_gr_id");
            data.m_sReleaseCond = SelbeDex.CJsonNodeCtr.GetString(node, "rel_cond");

            return data;
        }

        public static DSearchSettingData GetData(string i_ID)
        {
            if (m_Instance == null)
            {
                return null;
            }
            DSearchSettingData ret = null;
            // Returns null for an unknown ID. A null i_ID makes TryGetValue throw
            // ArgumentNullException.
            m_Instance.m_Data.TryGetValue(i_ID, out ret);

            return ret;
        }

        /// <summary>
        /// Keyed by the ID that LoadBase sets inside DataInit, which is why DataInit must finish
        /// before Add runs in Initialize.
        /// </summary>
        private Dictionary<string, DSearchSettingData> m_Data = new Dictionary<string, DSearchSettingData>();
        public static DSearchSetting m_Instance = new DSearchSetting();
    }
}
