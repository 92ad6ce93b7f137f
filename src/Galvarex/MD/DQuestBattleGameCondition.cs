/*
 * Loads battle game-condition records from a JSON array into a dictionary keyed by ID. DataInit
 * reads a condition-count sum and a display string, then builds one row per element of
 * "count_table". Each row has an integer count and string type, target, data type, value and
 * range. Initialize clears before refilling, and GetData serves lookups from the shared instance,
 * returning null for IDs not loaded.
 */
using SelbeDex.Json;
namespace Galvarex.MD
{
    public class DQuestBattleGameConditionData : CMasterDataBase
    {
        /// <summary>
        /// One count_table row; value and range stay strings, so any numeric comparison has to
        /// parse them first.
        /// </summary>
        public class CCond
        {
            public int m_iCount;          // カウント値：count
            public string m_sType;            // 種類：type
            public string m_sTargetID;        // 対象ID：tgt_id
            public string m_sDataType;        // データ種類：deta_type
            public string m_sValue;           // 比較値：value
            public string m_sRange;           // 比較値の指定範囲：range
        }

        /// <summary>
        /// Read on its own, separately from the table; nothing here compares it with m_Cond.Length.
        /// </summary>
        public int m_iCondCntSum;     // 達成条件の数：cond_cnt_sum
        public string m_sGameCondDisp;    // 達成条件表示：game_cond_disp
        public CCond[] m_Cond;        // 使われているTable
    }

    public class DQuestBattleGameCondition : CMasterRoot
    {
        public static DQuestBattleGameCondition m_Instance = new DQuestBattleGameCondition();

        private System.Collections.Generic.Dictionary<string, DQuestBattleGameConditionData> m_Data =
            new System.Collections.Generic.Dictionary<string, DQuestBattleGameConditionData>();

        //===============================================================
        public override void Initialize(JsonNode i_JsonNode)
        {
            // Clearing first lets Initialize reload without Add throwing on IDs already stored.
            this.m_Data.Clear();

            int l_c = i_JsonNode.Count;
            for (int i = 0; i < l_c; i++)
            {
                DQuestBattleGameConditionData l_d = this.DataInit(i_JsonNode[i]);

                // A duplicate or null ID throws here, leaving the entries added before it.
                this.m_Data.Add(l_d.m_sID, l_d);
            }
        }

        private DQuestBattleGameConditionData DataInit(JsonNode i_JsonNode)
        {
            DQuestBattleGameConditionData l_Data = new DQuestBattleGameConditionData();

            JsonNode l_JsonNode = i_JsonNode;
            JsonNode l_node = null;
            int count = 0;

            l_Data.LoadBase(l_JsonNode);

            l_Data.m_iCondCntSum = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "cond_cnt_sum");
            l_Data.m_sGameCondDisp = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "game_cond_disp");

            {
                string table_name = "count_table";
                // The count sizes m_Cond and bounds the loop; a count of zero gives the shared
                // empty array.
                count = SelbeDex.CJsonNodeCtr.GetListCount(l_JsonNode, table_name);

                l_Data.m_Cond = 0 == count
                    ? System.Array.Empty<DQuestBattleGameConditionData.CCond>()
                    : new DQuestBattleGameConditionData.CCond[count];

                for (int i = 0; i < count; i++)
                {
                    l_Data.m_Cond[i] = new DQuestBattleGameConditionData.CCond();
                    l_node = l_JsonNode[table_name][i];

                    l_Data.m_Cond[i].m_iCount = SelbeDex.CJsonNodeCtr.GetInt(l_node, "count");
                    l_Data.m_Cond[i].m_sType = SelbeDex.CJsonNodeCtr.GetString(l_node, "type");
                    l_Data.m_Cond[i].m_sTargetID = SelbeDex.CJsonNodeCtr.GetString(l_node, "tgt_id");
                    // Read from the key spelled deta_type.
                    l_Data.m_Cond[i].m_sDataType = SelbeDex.CJsonNodeCtr.GetString(l_node, "deta_type");
                    l_Data.m_Cond[i].m_sValue = SelbeDex.CJsonNodeCtr.GetString(l_node, "value");
                    l_Data.m_Cond[i].m_sRange = SelbeDex.CJsonNodeCtr.GetString(l_node, "range");
                }
            }

            return l_Data;
        }

        //===============================================================
        public static DQuestBattleGameConditionData GetData(
           string i_ID)
        {
            if (null == m_Instance)
            {
                return null;
            }

            DQuestBattleGameConditionData l_data = null;
            // An unknown ID leaves l_data null and returns null; a null ID throws.
            m_Instance.m_Data.TryGetValue(i_ID, out l_data);

            return l_data;
        }
    }
}
