/*
 * Loads enemy action-pattern records from a JSON array into a dictionary keyed by ID and returns
 * them through the static GetData. DataInit handles each element, filling the base fields, the
 * scalar flags and IDs, a string list of target IDs and an array of skill entries from
 * "skill_id_table". Initialize clears earlier contents before filling. GetData looks up the same
 * m_Instance, so records exist only after Initialize has run on that instance, and an unknown ID
 * yields null.
 */
using SelbeDex.Json;
namespace Galvarex.MD
{
    public class DQuestBattleEnemyActPatData : CMasterDataBase
    {
        /// <summary>
        /// One skill_id_table row pairing a skill ID with its priority; positions in m_Skill follow
        /// the row order in the JSON.
        /// </summary>
        public class CSkill
        {
            public string m_sID;            // アクション：skill_id
            public int m_iPriority;         // 優先度：skill_priority
        }
        /// <summary>
        /// Read from the act_priority key, whose name differs from this field's.
        /// </summary>
        public int m_iPriority;
        public bool m_bSkip;                    // 行動スキップ:act_skip
        public int m_iSpfyCondActLim;           // ターン制限:spfy_cond_act_lim
        public string m_sTargetStep;            // 発動タイミング:act_trg_step
        public string m_sChangeID;              // 変更行動ID:act_chg_id
        public bool m_bChangeHiPriority;        // 変更行動の優先度:act_chg_hi_priority
        public bool m_bNoConsumption;           // HP小回復後の回復量ゼロ固定:act_no_csm
        public bool m_bActReturnNormal;         // 基本攻撃を戻すタイミング:act_return_normal
        /// <summary>
        /// Filled by GetStringList from tgt_id_table, a flat list of strings rather than a table of
        /// row objects.
        /// </summary>
        public string[] m_sTargetID;            // ターゲット指定ID:tgt_id_table
        public string m_sNormalAttack;          // 基本攻撃:nor_atk
        public int m_iSpecialSkillAttack;       // スペシャルスキル(特殊スキル):ss_atk
        /// <summary>
        /// Not null after DataInit; zero rows give the shared empty array.
        /// </summary>
        public CSkill[] m_Skill;      			// スキル
    }

    public class DQuestBattleEnemyActPat : CMasterRoot
    {
        public static DQuestBattleEnemyActPat m_Instance = new DQuestBattleEnemyActPat();

        private System.Collections.Generic.Dictionary<string, DQuestBattleEnemyActPatData> m_Data =
            new System.Collections.Generic.Dictionary<string, DQuestBattleEnemyActPatData>();

        //===============================================================
        public override void Initialize(JsonNode i_JsonNode)
        {
            // Clearing first lets a second Initialize replace the table instead of throwing on IDs
            // already present.
            this.m_Data.Clear();

            int l_c = i_JsonNode.Count;
            for (int i = 0; i < l_c; i++)
            {
                DQuestBattleEnemyActPatData l_d = this.DataInit(i_JsonNode[i]);

                // A repeated or null ID makes Add throw, leaving only the entries stored before
                // it.
                this.m_Data.Add(l_d.m_sID, l_d);
            }
        }

        private DQuestBattleEnemyActPatData DataInit(JsonNode i_JsonNode)
        {
            DQuestBattleEnemyActPatData l_Data = new DQuestBattleEnemyActPatData();

            JsonNode l_JsonNode = i_JsonNode;
            JsonNode l_node = null;
            int count = 0;

            // DataInit sets no ID itself, so the dictionary key comes from whatever LoadBase
            // fills.
            l_Data.LoadBase(l_JsonNode);
            l_Data.m_iPriority = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "act_priority");
            l_Data.m_bSkip = SelbeDex.CJsonNodeCtr.GetBool(l_JsonNode, "act_skip");
            l_Data.m_iSpfyCondActLim = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "spfy_cond_act_lim");
            l_Data.m_sTargetStep = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "act_trg_step");
            l_Data.m_sChangeID = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "act_chg_id");
            l_Data.m_bChangeHiPriority = SelbeDex.CJsonNodeCtr.GetBool(l_JsonNode, "act_chg_hi_priority");
            l_Data.m_bNoConsumption = SelbeDex.CJsonNodeCtr.GetBool(l_JsonNode, "act_no_csm");
            l_Data.m_bActReturnNormal = SelbeDex.CJsonNodeCtr.GetBool(l_JsonNode, "act_return_normal");
            l_Data.m_sTargetID = SelbeDex.CJsonNodeCtr.GetStringList(l_JsonNode, "tgt_id_table");
            l_Data.m_sNormalAttack = SelbeDex.CJsonNodeCtr.GetString(l_JsonNode, "nor_atk");
            l_Data.m_iSpecialSkillAttack = SelbeDex.CJsonNodeCtr.GetInt(l_JsonNode, "ss_atk");

            {
                string table_name = "skill_id_table";
                // The count both sizes m_Skill and bounds the loop below, so every row from 0 to
                // count-1 becomes one CSkill.
                count = SelbeDex.CJsonNodeCtr.GetListCount(l_JsonNode, table_name);

                l_Data.m_Skill = 0 == count
                    ? System.Array.Empty<DQuestBattleEnemyActPatData.CSkill>()
                    : new DQuestBattleEnemyActPatData.CSkill[count];

                for (int i = 0; i < count; i++)
                {
                    l_Data.m_Skill[i] = new DQuestBattleEnemyActPatData.CSkill();
                    // Rows are fetched by index from the table node; with two rows, i takes 0 and
                    // 1.
                    l_node = l_JsonNode[table_name][i];

                    l_Data.m_Skill[i].m_sID = SelbeDex.CJsonNodeCtr.GetString(l_node, "skill_id");
                    l_Data.m_Skill[i].m_iPriority = SelbeDex.CJsonNodeCtr.GetInt(l_node, "skill_priority");
                }
            }

            return l_Data;
        }

        //===============================================================
        public static DQuestBattleEnemyActPatData GetData(
           string i_ID)
        {
            // Covers the public static field having been reassigned to null.
            if (null == m_Instance)
            {
                return null;
            }

            DQuestBattleEnemyActPatData l_data = null;
            // An unknown ID leaves l_data null, so the method returns null; a null ID throws
            // inside TryGetValue.
            m_Instance.m_Data.TryGetValue(i_ID, out l_data);

            return l_data;
        }
    }
}
