/*
 * Loads battle wave records from a JSON array into a dictionary keyed by ID. Each record holds
 * string IDs for a win condition, music, battle type and wave skill, plus a list of enemy group
 * IDs. No nested row tables are built, so DataInit only reads scalars and one string list.
 * Initialize clears before refilling, and GetData returns the record, or null.
 */
using SelbeDex.Json;
namespace Galvarex.MD
{
    public class DQuestBattleWaveData : CMasterDataBase
    {
        public string m_sWinCondID;           // ゲーム達成条件のID：win_cond_id
        public string m_sBgm;             // BGM：bgm
        public string m_sBtlTypeSelect;   // バトルタイプ選択：btl_type_slct
        public string m_sWaveSkill;       // ウェーブスキル：wave_skill
        public string[] m_sEnemyGroup;    // エネミーグループ：enemy_gr_table
    }

    public class DQuestBattleWave : CMasterRoot
    {
        public static DQuestBattleWave m_Instance = new DQuestBattleWave();

        private System.Collections.Generic.Dictionary<string, DQuestBattleWaveData> m_Data =
            new System.Collections.Generic.Dictionary<string, DQuestBattleWaveData>();

        //===============================================================
        public override void Initialize(JsonNode i_JsonNode)
        {
            // Clearing first lets a reload replace the table instead of throwing on IDs already
            // present.
            this.m_Data.Clear();

            int l_c = i_JsonNode.Count;
            for (int i = 0; i < l_c; i++)
            {
                DQuestBattleWaveData l_d = this.DataInit(i_JsonNode[i]);

                // A duplicate or null ID makes Add throw and ends the load partway.
                this.m_Data.Add(l_d.m_sID, l_d);
            }
        }

        private DQuestBattleWaveData DataInit(JsonNode i_JsonNode)
        {
            DQuestBattleWaveData l_Data = new DQuestBattleWaveData();

            JsonNode l_JsonNode = i_JsonNode;

            l_Data.LoadBase(l_JsonNode);

            l_Data.m_sWinCondID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "win_cond_id");
            l_Data.m_sBgm = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "bgm");
            l_Data.m_sBtlTypeSelect = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "btl_type_slct");
            l_Data.m_sWaveSkill = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "wave_skill");
            // The enemy groups come as a flat string list from GetStringList, not as a table of
            // row objects.
            l_Data.m_sEnemyGroup = SelbeDex.CJsonNodeCtr.GetStringList(l_JsonNode, "enemy_gr_table");

            return l_Data;
        }

        //===============================================================
        public static DQuestBattleWaveData GetData(
           string i_ID)
        {
            if (null == m_Instance)
            {
                return null;
            }

            DQuestBattleWaveData l_data = null;
            // Returns null for an unknown ID; a null ID throws in TryGetValue.
            m_Instance.m_Data.TryGetValue(i_ID, out l_data);

            return l_data;
        }
    }
}
