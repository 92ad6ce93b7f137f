/*
 * Loads serial code detail rows. Each row has a title, a reward ID, shared and per-player use
 * limits, a parent group ID, a display priority, and display and exchange date strings. Initialize
 * parses each JSON element with DataInit, stamps its position in the array into m_iIndex, and
 * stores it by ID. GetData reads the dictionary of the static m_Instance.
 */
using SelbeDex.Json;
using System.Collections.Generic;

namespace Galvarex.MD
{
    public class DSerialCodeDetailData : CMasterDataBase
    {
        /// <summary>
        /// Set in Initialize rather than in DataInit, so it keeps the source array order, which the
        /// dictionary itself does not guarantee to preserve.
        /// </summary>
        public int m_iIndex;                    //list index
        public string m_sTitle;                 //シリアルコードタイトル // serial_code_title
        public string m_sRewardID;              //シリアルコード報酬ID // serial_code_rwd_id
        public int m_iScodeMaxCnt;              //シリアルコード全体の使用回数上限（全員共通） // scode_max_cnt
        public int m_iPlMaxCnt;                 //呪力全体の使用回数上限（プレイヤー単位） // pl_max_cnt
        /// <summary>
        /// Holds the ID only; it is not resolved against DSerialCodeGroup here.
        /// </summary>
        public string m_sGroupID;               //親グループID // serial_code_group_id
        public int m_iDispPriority;             //表示優先度 // disp_priority
        public string m_sDispStartDate;         //表示開始日時 // disp_sd
        public string m_sDispEndDate;           //表示終了日時 // disp_ed
        public string m_sChangeStartDate;       //交換開始日時 // chg_sd
        public string m_sChangeEndDate;         //交換終了日時 // chg_ed
    }

    public class DSerialCodeDetail : CMasterRoot
    {
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // Clearing first means a reload drops any rows that are missing from the new array.
            m_Data.Clear();

            int count = i_JsonNode.Count;

            for (int i = 0; i < count; ++i) {
                DSerialCodeDetailData data = DataInit(i_JsonNode[i]);
                // For example, the third element gets m_iIndex 2. If an ID repeats, Add throws
                // after the index is set, and that row is not stored.
                data.m_iIndex = i;
                m_Data.Add(data.m_sID, data);
            }
        }

        private DSerialCodeDetailData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            var data = new DSerialCodeDetailData();
            var node = i_JsonNode;

            data.LoadBase(node);
            data.m_sTitle = SelbeDex.CJsonNodeCtr.GetString(node, "serial_code_title");
            data.m_sRewardID = SelbeDex.CJsonNodeCtr.GetString(node, "serial_code_rwd_id");
            data.m_iScodeMaxCnt = SelbeDex.CJsonNodeCtr.GetInt(node, "scode_max_cnt");
            data.m_iPlMaxCnt = SelbeDex.CJsonNodeCtr.GetInt(node, "pl_max_cnt");
            data.m_sGroupID = SelbeDex.CJsonNodeCtr.GetString(node, "serial_code_group_id");
            data.m_iDispPriority = SelbeDex.CJsonNodeCtr.GetInt(node, "disp_priority");
            data.m_sDispStartDate = SelbeDex.CJsonNodeCtr.GetString(node, "disp_sd");
            data.m_sDispEndDate = SelbeDex.CJsonNodeCtr.GetString(node, "disp_ed");
            data.m_sChangeStartDate = SelbeDex.CJsonNodeCtr.GetString(node, "chg_sd");
            data.m_sChangeEndDate = SelbeDex.CJsonNodeCtr.GetString(node, "chg_ed");

            return data;
        }

        public static DSerialCodeDetailData GetData(string i_ID)
        {
            if (m_Instance == null)
            {
                return null;
            }
            DSerialCodeDetailData ret = null;
            // A miss returns null rather than throwing.
            m_Instance.m_Data.TryGetValue(i_ID, out ret);

            return ret;
        }

        private Dictionary<string, DSerialCodeDetailData> m_Data = new Dictionary<string, DSerialCodeDetailData>();
        public static DSerialCodeDetail m_Instance = new DSerialCodeDetail();
    }
}
