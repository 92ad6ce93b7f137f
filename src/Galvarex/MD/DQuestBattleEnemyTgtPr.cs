/*
 * Loads target-priority records from a JSON array into a dictionary keyed by ID. Each record holds
 * one integer value and an array of category and detail string pairs built from "category_table".
 * Initialize clears and refills the dictionary through DataInit, and GetData returns a record from
 * the shared instance, or null.
 */
using SelbeDex.Json;
namespace Galvarex.MD
{
    public class DQuestBattleEnemyTgtPrData : CMasterDataBase
    {
        public class CInfo
        {
            public string m_sCategory;        // カテゴリー：category
            public string m_sDetail;          // 詳細：detail
        }

        public int m_iValue;        // 攻撃力などの計算に使用する数値 value

        /// <summary>
        /// Not null after DataInit; zero rows give the shared empty array.
        /// </summary>
        public CInfo[] m_Info;      // 使われているTable
    }

    public class DQuestBattleEnemyTgtPr : CMasterRoot
    {
        public static DQuestBattleEnemyTgtPr m_Instance = new DQuestBattleEnemyTgtPr();

        private System.Collections.Generic.Dictionary<string, DQuestBattleEnemyTgtPrData> m_Data =
            new System.Collections.Generic.Dictionary<string, DQuestBattleEnemyTgtPrData>();

        //===============================================================
        public override void Initialize(JsonNode i_JsonNode)
        {
            // Clearing first lets a reload replace the table rather than throw on existing IDs.
            this.m_Data.Clear();

            int l_c = i_JsonNode.Count;
            for (int i = 0; i < l_c; i++)
            {
                DQuestBattleEnemyTgtPrData l_d = this.DataInit(i_JsonNode[i]);

                // A duplicate or null ID throws and stops the load partway.
                this.m_Data.Add(l_d.m_sID, l_d);
            }
        }

        private DQuestBattleEnemyTgtPrData DataInit(JsonNode i_JsonNode)
        {
            DQuestBattleEnemyTgtPrData l_Data = new DQuestBattleEnemyTgtPrData();

            JsonNode l_JsonNode = i_JsonNode;
            JsonNode l_node = null;
            int count = 0;

            l_Data.LoadBase(l_JsonNode);
            l_Data.m_iValue = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "value");

            {
                string table_name = "category_table";
                // The count sizes m_Info and bounds the loop, so each row from 0 to count-1
                // becomes one CInfo, in JSON order.
                count = SelbeDex.CJsonNodeCtr.GetListCount(l_JsonNode, table_name);

                l_Data.m_Info = 0 == count
                    ? System.Array.Empty<DQuestBattleEnemyTgtPrData.CInfo>()
                    : new DQuestBattleEnemyTgtPrData.CInfo[count];

                for (int i = 0; i < count; i++)
                {
                    l_Data.m_Info[i] = new DQuestBattleEnemyTgtPrData.CInfo();
                    l_node = l_JsonNode[table_name][i];

                    l_Data.m_Info[i].m_sCategory = SelbeDex.CJsonNodeCtr.GetString(l_node, "category");
                    l_Data.m_Info[i].m_sDetail = SelbeDex.CJsonNodeCtr.GetString(l_node, "detail");
                }
            }

            return l_Data;
        }

        //===============================================================
        public static DQuestBattleEnemyTgtPrData GetData(
           string i_ID)
        {
            if (null == m_Instance)
            {
                return null;
            }

            DQuestBattleEnemyTgtPrData l_data = null;
            // Returns null for an unknown ID; a null ID throws.
            m_Instance.m_Data.TryGetValue(i_ID, out l_data);

            return l_data;
        }
    }
}
