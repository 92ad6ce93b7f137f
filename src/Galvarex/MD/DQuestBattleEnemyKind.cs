/*
 * Loads enemy kind records, each holding only base fields and a name, from a JSON array into a
 * dictionary keyed by ID. Initialize clears before refilling, and GetData returns the record for
 * an ID from the shared instance, or null when none matches.
 */
using SelbeDex.Json;
namespace Galvarex.MD
{
    public class DQuestBattleEnemyKindData : CMasterDataBase
    {
        public string m_sName;  // 名称：kind_name

    }

    public class DQuestBattleEnemyKind : CMasterRoot
    {
        public static DQuestBattleEnemyKind m_Instance = new DQuestBattleEnemyKind();

        private System.Collections.Generic.Dictionary<string, DQuestBattleEnemyKindData> m_Data =
            new System.Collections.Generic.Dictionary<string, DQuestBattleEnemyKindData>();

        //===============================================================
        public override void Initialize(JsonNode i_JsonNode)
        {
            this.m_Data.Clear();

            int l_c = i_JsonNode.Count;
            for (int i = 0; i < l_c; i++)
            {
                DQuestBattleEnemyKindData l_d = this.DataInit(i_JsonNode[i]);

                // A repeated or null ID makes Add throw and stops the load partway.
                this.m_Data.Add(l_d.m_sID, l_d);
            }
        }

        private DQuestBattleEnemyKindData DataInit(JsonNode i_JsonNode)
        {
            DQuestBattleEnemyKindData l_Data = new DQuestBattleEnemyKindData();

            JsonNode l_JsonNode = i_JsonNode;

            l_Data.LoadBase(l_JsonNode);

            l_Data.m_sName = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "kind_name");

            return l_Data;
        }

        //===============================================================
        public static DQuestBattleEnemyKindData GetData(
           string i_ID)
        {
            // Covers m_Instance being reassigned to null through the public field.
            if (null == m_Instance)
            {
                return null;
            }

            DQuestBattleEnemyKindData l_data = null;
            // Returns null for an unknown ID; a null ID throws here.
            m_Instance.m_Data.TryGetValue(i_ID, out l_data);

            return l_data;
        }
    }
}
