/*
 * Loads serial code group rows, each holding a title, a display priority, display and exchange
 * date strings, and a precautions text. Initialize parses every JSON element through DataInit,
 * records its array position in m_iIndex and stores the row under its ID. GetData serves lookups
 * from the static m_Instance.
 */
using SelbeDex.Json;
using System.Collections.Generic;

namespace Galvarex.MD
{
    public class DSerialCodeGroupData : CMasterDataBase
    {
        /// <summary>
        /// Initialize assigns this from the loop counter, so it reflects order in the source array.
        /// DataInit alone leaves it at 0.
        /// </summary>
        public int m_iIndex;                //list index
        public string m_sTitle;             //シリアルコード系統タイトル // serial_code_group_title
        public int m_iDispPriority;         //disp_priority // 表示優先度
        public string m_sDispStartDate;     //表示開始日時 // disp_sd
        public string m_sDispEndDate;       //表示終了日時 // disp_ed
        public string m_sChangeStartDate;   //交換開始日時 // chg_sd
        public string m_sChangeEndDate;     //交換終了日時 // chg_ed
        public string m_sPrecautions;       //注意事項テロップ // precautions
    }

    public class DSerialCodeGroup : CMasterRoot
    {
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // Each call empties the table before refilling it.
            m_Data.Clear();

            int count = i_JsonNode.Count;

            for (int i = 0; i < count; ++i) {
                DSerialCodeGroupData data = DataInit(i_JsonNode[i]);
                // The index is set before Add, so a row whose ID is a duplicate throws without
                // being stored.
                data.m_iIndex = i;
                m_Data.Add(data.m_sID, data);
            }
        }

        private DSerialCodeGroupData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            var data = new DSerialCodeGroupData();
            var node = i_JsonNode;

            data.LoadBase(node);
            data.m_sTitle = SelbeDex.CJsonNodeCtr.GetString(node, "serial_code_group_title");
            data.m_iDispPriority = SelbeDex.CJsonNodeCtr.GetInt(node, "disp_priority");
            data.m_sDispStartDate = SelbeDex.CJsonNodeCtr.GetString(node, "disp_sd");
            data.m_sDispEndDate = SelbeDex.CJsonNodeCtr.GetString(node, "disp_ed");
            data.m_sChangeStartDate = SelbeDex.CJsonNodeCtr.GetString(node, "chg_sd");
            data.m_sChangeEndDate = SelbeDex.CJsonNodeCtr.GetString(node, "chg_ed");
            // The precautions text is stored exactly as read.
            data.m_sPrecautions = SelbeDex.CJsonNodeCtr.GetString(node, "precautions");

            return data;
        }

        public static DSerialCodeGroupData GetData(string i_ID)
        {
            if (m_Instance == null)
            {
                return null;
            }
            DSerialCodeGroupData ret = null;
            // An unknown ID gives null, and a null i_ID throws.
            m_Instance.m_Data.TryGetValue(i_ID, out ret);

            return ret;
        }

        private Dictionary<string, DSerialCodeGroupData> m_Data = new Dictionary<string, DSerialCodeGroupData>();
        public static DSerialCodeGroup m_Instance = new DSerialCodeGroup();
    }
}
