/*
 * Loads enemy normal-attack master rows from a JSON array into a dictionary keyed by row ID, and
 * serves them through a static lookup. Initialize walks the array. DataInit copies each row's base
 * fields and its named keys into a DEnemyNormalAttackData. GetData reads from the shared
 * m_Instance, so lookups only see rows after Initialize has run on that same instance.
 */
using System.Collections.Generic;

namespace Galvarex.MD
{
    public class DEnemyNormalAttackData : CMasterDataBase
    {
        public string m_sAtkCategory;   // atk_cat
        public string m_sAtkRange;      // atk_range
        public string m_sMotion;        // motion
        /// <summary>
        /// This is the only field read as an integer. m_sHitCntDmgRate next to it is kept as raw
        /// text and is not parsed here.
        /// </summary>
        public int m_iHitCnt;           // hit_cnt
        public string m_sHitEff;        // hit_eff
        public string m_sHitSe;         // hit_se
        public string m_sHitCntDmgRate; // hit_cnt_dmg_rate
        public string m_sTimeline;      // timeline
    }

    public class DEnemyNormalAttack : CMasterRoot
    {
        private DEnemyNormalAttackData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            var data = new DEnemyNormalAttackData();
            var node = i_JsonNode;

            data.LoadBase(node);
            data.m_sAtkCategory = SelbeDex.CJsonNodeCtr.GetString(node, "atk_cat");
            data.m_sAtkRange = SelbeDex.CJsonNodeCtr.GetString(node, "atk_range");
            data.m_sMotion = SelbeDex.CJsonNodeCtr.GetString(node, "motion");
            data.m_iHitCnt = SelbeDex.CJsonNodeCtr.GetInt(node, "hit_cnt");
            data.m_sHitEff = SelbeDex.CJsonNodeCtr.GetString(node, "hit_eff");
            data.m_sHitSe = SelbeDex.CJsonNodeCtr.GetString(node, "hit_se");
            data.m_sHitCntDmgRate = SelbeDex.CJsonNodeCtr.GetString(node, "hit_cnt_dmg_rate");
            data.m_sTimeline = SelbeDex.CJsonNodeCtr.GetString(node, "timeline");

            return data;
        }

        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // Clearing first lets Initialize be called again to replace the whole table. A
            // repeated ID in one array makes Add throw, leaving only the rows read before it.
            m_Data.Clear();

            int count = i_JsonNode.Count;

            for (int i = 0; i < count; ++i) {
                DEnemyNormalAttackData data = DataInit(i_JsonNode[i]);
                m_Data.Add(data.m_sID, data);
            }
        }

        public static DEnemyNormalAttackData GetData(string i_ID)
        {
            if (m_Instance == null)
            {
                return null;
            }
            DEnemyNormalAttackData ret = null;
            // A missing ID leaves ret null, so callers get null rather than an exception. A null
            // i_ID makes TryGetValue throw ArgumentNullException.
            m_Instance.m_Data.TryGetValue(i_ID, out ret);

            return ret;
        }
        private Dictionary<string, DEnemyNormalAttackData> m_Data = new Dictionary<string, DEnemyNormalAttackData>();
        public static DEnemyNormalAttack m_Instance = new DEnemyNormalAttack();
    }
}
