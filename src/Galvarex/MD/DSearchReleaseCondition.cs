/*
 * Holds release conditions for searches. Each row has a total point and a point_table of
 * conditions, and each condition has a point, a type, a validate flag and up to four argument
 * keys. Initialize parses the JSON array row by row through DataInit into a dictionary keyed by
 * ID, and GetData serves rows through the static m_Instance. The conditions are only stored here
 * as strings and integers; nothing in this class evaluates them.
 */
using System.Collections.Generic;

namespace Galvarex.MD
{
    public class DSearchReleaseConditionData : CMasterDataBase
    {
        public int m_iTotalPoint; // 各条件におけるポイント合計値

        public class CCond
        {
            public int m_iPoint;  // 満たせない場合に加算されるポイント
            public string m_sType;  // 条件判定を行う際に使用する条件のタイプ
            public string m_sValidate;  // 条件判定を行う際に使用する正常系判定か異常系判定かの区分
            public string m_sArg1;  // 条件種別が参照するパラメータのキー
            public string m_sArg2;  // 条件種別が参照するパラメータのキー
            public string m_sArg3;  // 条件種別が参照するパラメータのキー
            public string m_sArg4;  // 条件種別が参照するパラメータのキー
        }

        /// <summary>
        /// DataInit builds this from point_table in list order. It is the shared empty array when
        /// the list is empty, and is never null.
        /// </summary>
        public CCond[] m_Cond;
    }

    public class DSearchReleaseCondition : CMasterRoot
    {
        public override void Initialize(SelbeDex.Json.JsonNode i_JsonNode)
        {
            // Clearing before the loop replaces any earlier load. A duplicate ID makes Add throw
            // with the table only partly filled.
            m_Data.Clear();

            int count = i_JsonNode.Count;

            for (int i = 0; i < count; ++i) {
                DSearchReleaseConditionData data = DataInit(i_JsonNode[i]);
                m_Data.Add(data.m_sID, data);
            }
        }

        private DSearchReleaseConditionData DataInit(SelbeDex.Json.JsonNode i_JsonNode)
        {
            var data = new DSearchReleaseConditionData();
            var node = i_JsonNode;
            SelbeDex.Json.JsonNode childnode = null;
            int count = 0;

            data.LoadBase(node);
            // total_point is read as given and is not recomputed from the m_iPoint values below,
            // so the two can disagree if the data does.
            data.m_iTotalPoint = SelbeDex.CJsonNodeCtr.GetInt(node, "total_point");

            string listPath = "point_table";
            count = SelbeDex.CJsonNodeCtr.GetListCount(node, listPath);
            if(count == 0)
            {
                data.m_Cond = System.Array.Empty<DSearchReleaseConditionData.CCond>();
            }
            else
            {
                data.m_Cond = new DSearchReleaseConditionData.CCond[count];
                for (int i = 0; i < count; ++i)
                {
                    data.m_Cond[i] = new DSearchReleaseConditionData.CCond();
                    // node[listPath] is indexed afresh for each element; childnode only carries
                    // the current element between the reads below.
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

        public static DSearchReleaseConditionData GetData(string i_ID)
        {
            if (m_Instance == null)
            {
                return null;
            }
            DSearchReleaseConditionData ret = null;
            m_Instance.m_Data.TryGetValue(i_ID, out ret);

            return ret;
        }
        private Dictionary<string, DSearchReleaseConditionData> m_Data = new Dictionary<string, DSearchReleaseConditionData>();
        public static DSearchReleaseCondition m_Instance = new DSearchReleaseCondition();
    }
}
