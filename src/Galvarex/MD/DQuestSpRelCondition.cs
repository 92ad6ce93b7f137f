/*
 * Builds the special release condition table for quests. Each JSON row becomes a
 * DQuestSpRelConditionData holding check timing, a check counter, a total point and an array of
 * point-weighted conditions read from point_table. Initialize fills the m_Data dictionary by row
 * ID, DataInit does the per-row parsing, and the static GetData looks rows up through m_Instance.
 */
using System.Collections.Generic;

namespace Galvarex.MD
{
    public class DQuestSpRelCondition : CMasterRoot
    {
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // Reloading replaces all rows. A duplicate ID in the array makes Add throw and leaves
            // only the rows read before it.
            m_Data.Clear();

            int count = i_JsonNode.Count;

            for (int i = 0; i < count; ++i) {
                DQuestSpRelConditionData data = DataInit(i_JsonNode[i]);
                m_Data.Add(data.m_sID, data);
            }
        }

        private DQuestSpRelConditionData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            var data = new DQuestSpRelConditionData();
            var node = i_JsonNode;
            SelbeDex.Json.JsonNode childnode = null;
            int count = 0;

            data.LoadBase(node);
            data.m_sCheckTiming = SelbeDex.CJsonNodeCtr.GetString(node, "check_timing");
            data.m_iCheckCounter = SelbeDex.CJsonNodeCtr.GetInt(node, "check_counter");
            data.m_iTotalPoint = SelbeDex.CJsonNodeCtr.GetInt(node, "total_point");

            string listPath = "point_table";
            count = SelbeDex.CJsonNodeCtr.GetListCount(node, listPath);
            // An empty point_table yields the shared empty array, so m_Cond is never null and
            // callers can loop over it without a check.
            if(count == 0)
            {
                data.m_Cond = System.Array.Empty<DQuestSpRelConditionData.CCond>();
            }
            else
            {
                data.m_Cond = new DQuestSpRelConditionData.CCond[count];
                for (int i = 0; i < count; ++i)
                {
                    data.m_Cond[i] = new DQuestSpRelConditionData.CCond();
                    // Each condition reads its own element of point_table, so entry i of m_Cond
                    // matches element i of the JSON list.
                    childnode = node[listPath][i];
                    data.m_Cond[i].m_iPoint = SelbeDex.CJsonNodeCtr.GetInt(childnode, "point");
                    data.m_Cond[i].m_sType = SelbeDex.CJsonNodeCtr.GetString(childnode, "type");
                    data.m_Cond[i].m_sValidate = SelbeDex.CJsonNodeCtr.GetString(childnode, "validate");
                    data.m_Cond[i].m_sArg1 = SelbeDex.CJsonNodeCtr.GetString(childnode, "arg1");
                    data.m_Cond[i].m_sArg2 = SelbeDex.CJsonNodeCtr.GetString(childnode, "arg2");
                    data.m_Cond[i].m_sArg3 = SelbeDex.CJsonNodeCtr.GetString(childnode, "arg3");
                    data.m_Cond[i].m_sArg4 = SelbeDex.CJsonNodeCtr.GetString(childnode, "arg4");
                }
            }

            return data;
        }

        public static DQuestSpRelConditionData GetData(string i_ID)
        {
            if (m_Instance == null)
            {
                return null;
            }
            DQuestSpRelConditionData ret = null;
            // An unknown ID gives null. A null i_ID makes TryGetValue throw.
            m_Instance.m_Data.TryGetValue(i_ID, out ret);

            return ret;
        }
        private Dictionary<string, DQuestSpRelConditionData> m_Data = new Dictionary<string, DQuestSpRelConditionData>();
        public static DQuestSpRelCondition m_Instance = new DQuestSpRelCondition();
    }
}
