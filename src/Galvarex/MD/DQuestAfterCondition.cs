/*
 * Builds an in-memory table of condition records from a JSON array and serves them by string ID.
 * Initialize empties the dictionary, then hands each array element to DataInit. DataInit fills the
 * base fields, three scalar settings and an array of condition rows read from the "point_table"
 * list, and the result is stored under its m_sID. GetData reads the same dictionary through the
 * shared static instance, so Initialize must have run on m_Instance before lookups find anything.
 */
using SelbeDex.Json;
namespace Galvarex.MD
{
    public class DQuestAfterConditionData : CMasterDataBase
    {
        /// <summary>
        /// One row of point_table, filled field by field by DataInit; the four arguments stay
        /// strings whatever they hold.
        /// </summary>
        public class CCond
        {
            public int m_iPoint;        // ポイント：point
            public string m_sType;      // 種類：type
            public string m_sValidate;  // 検証対象：validate
            public string m_sArg1;      // 引数1：arg1
            public string m_sArg2;      // 引数2：arg2
            public string m_sArg3;      // 引数3：arg3
            public string m_sArg4;      // 引数4：arg4
        }

        public string m_sCheckTiming;   // チェックタイミング：check_timing
        public int m_iCheckCounter;     // チェックカウンタ：check_counter
        public int m_iTotalPoint;       // 目標ポイント：total_point
        /// <summary>
        /// Not null after DataInit: a count of zero gives the shared empty array, so loops over it
        /// need no null check.
        /// </summary>
        public CCond[] m_Cond;          // 検証条件表
    }

    public class DQuestAfterCondition : CMasterRoot
    {
        /// <summary>
        /// Shared instance behind the static GetData; lookups only see data loaded into this
        /// object.
        /// </summary>
        public static DQuestAfterCondition m_Instance = new DQuestAfterCondition();

        /// <summary>
        /// Keyed by each record's m_sID with the default ordinal comparer, so IDs that differ only
        /// in case are separate entries.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, DQuestAfterConditionData> m_Data =
            new System.Collections.Generic.Dictionary<string, DQuestAfterConditionData>();

        //===============================================================
        public override void Initialize(JsonNode i_JsonNode)
        {
            // Clearing first lets Initialize run again with a fresh table; without it, a reload
            // would throw on the first ID already present.
            this.m_Data.Clear();

            int l_c = i_JsonNode.Count;
            for (int i = 0; i < l_c; i++)
            {
                DQuestAfterConditionData l_d = this.DataInit(i_JsonNode[i]);

                // Add throws on a duplicate or null ID, which stops the load and keeps only the
                // entries added before it.
                this.m_Data.Add(l_d.m_sID, l_d);
            }
        }

        private DQuestAfterConditionData DataInit(JsonNode i_JsonNode)
        {
            DQuestAfterConditionData l_Data = new DQuestAfterConditionData();

            JsonNode l_JsonNode = i_JsonNode;
            JsonNode l_node = null;
            int count = 0;

            // DataInit assigns no ID itself, so the key Initialize uses is whatever LoadBase sets.
            l_Data.LoadBase(l_JsonNode);

            l_Data.m_sCheckTiming = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "check_timing");
            l_Data.m_iCheckCounter = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "check_counter");
            l_Data.m_iTotalPoint = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "total_point");

            {
                string table_name = "point_table";
                // The row count sizes the array and bounds the loop, so each row index from 0 to
                // count-1 is read once.
                count = SelbeDex.CJsonNodeCtr.GetListCount(l_JsonNode, table_name);

                l_Data.m_Cond = 0 == count
                    ? System.Array.Empty<DQuestAfterConditionData.CCond>()
                    : new DQuestAfterConditionData.CCond[count];

                for (int i = 0; i < count; i++)
                {
                    l_Data.m_Cond[i] = new DQuestAfterConditionData.CCond();
                    // Each row is fetched by indexing the table node again with i; for a count of
                    // 3 this reads rows 0, 1 and 2.
                    l_node = l_JsonNode[table_name][i];

                    l_Data.m_Cond[i].m_iPoint = SelbeDex.CJsonNodeCtr.GetInt(l_node, "point");
                    l_Data.m_Cond[i].m_sType = SelbeDex.CJsonNodeCtr.GetString(l_node, "type");
                    l_Data.m_Cond[i].m_sValidate = SelbeDex.CJsonNodeCtr.GetString(l_node, "validate");
                    l_Data.m_Cond[i].m_sArg1 = SelbeDex.CJsonNodeCtr.GetString(l_node, "arg1");
                    l_Data.m_Cond[i].m_sArg2 = SelbeDex.CJsonNodeCtr.GetString(l_node, "arg2");
                    l_Data.m_Cond[i].m_sArg3 = SelbeDex.CJsonNodeCtr.GetString(l_node, "arg3");
                    l_Data.m_Cond[i].m_sArg4 = SelbeDex.CJsonNodeCtr.GetString(l_node, "arg4");
                }
            }

            return l_Data;
        }

        //===============================================================
        public static DQuestAfterConditionData GetData(
           string i_ID)
        {
            // Covers m_Instance being set to null, since the field is public and writable.
            if (null == m_Instance)
            {
                return null;
            }

            DQuestAfterConditionData l_data = null;
            // TryGetValue leaves l_data null for an unknown ID, so callers get null rather than an
            // exception; a null ID still throws.
            m_Instance.m_Data.TryGetValue(i_ID, out l_data);

            return l_data;
        }
    }
}
