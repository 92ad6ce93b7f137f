/*
 * Loads trigger-effect condition records. Each has a condition type, a summed count and a list of
 * counted conditions, each with target, type, data type, value and range strings. Initialize walks
 * a JSON array and stores each record from DataInit in a dictionary keyed by ID. DataInit calls
 * LoadBase, reads the two flat fields, then fills m_Cond from "cond_cnt_table" one entry at a
 * time. GetData reads the dictionary through the static m_Instance.
 */
using SelbeDex.Json;
using _jsonNodeCtr = SelbeDex.CJsonNodeCtr;

namespace Galvarex.MD
{
    /// <summary>
    /// スキル超必殺発動設定条件 Data
    /// </summary>
    public class DSkillTrgEffConditionData : CMasterDataBase
    {
        /// <summary>
        /// 条件種別
        /// </summary>
        public string							m_sCondType;
        /// <summary>
        /// 条件合計（回数）
        /// </summary>
        public int							m_iCondCntSum;
        /// <summary>
        /// 条件
        /// </summary>
        public CCond[]						m_Cond;
        /// <summary>
        /// 条件
        /// </summary>
        public class CCond
        {
            /// <summary>
            /// 条件回数
            /// </summary>
            public int 							m_iCount;
            /// <summary>
            /// 対象
            /// </summary>
            public string 							m_sTarget;
            /// <summary>
            /// 条件
            /// </summary>
            public string 							m_sType;
            /// <summary>
            /// データ種別
            /// </summary>
            public string 							m_sDataType;
            /// <summary>
            /// 条件値
            /// </summary>
            public string 							m_sValue;
            /// <summary>
            /// 範囲
            /// </summary>
            public string 							m_sRange;
        }
    }

    /// <summary>
    /// スキル超必殺発動設定条件 DataReader
    /// </summary>
    public class DSkillTrgEffCondition : CMasterRoot
    {
        /// <summary>
        /// Holds the condition records keyed by m_sID. Only Initialize writes to it.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, DSkillTrgEffConditionData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillTrgEffConditionData>();

        /// <summary>
        /// Clears, then adds records in array order. A duplicate or null ID throws from Add and
        /// ends the load with the records already added.
        /// </summary>
        public override void Initialize( JsonNode i_JsonNode )
        {
            // Initialize
            m_Data.Clear();
            // Count
            int	t_Count	= i_JsonNode.Count;
            // Data
            for( int t_Index = 0 ; t_Index < t_Count ; t_Index++ )
            {
                // Data
                DSkillTrgEffConditionData t_Node	= DataInit( i_JsonNode[t_Index] );
                // Append
                m_Data.Add( t_Node.m_sID, t_Node );
            }
        }

        /// <summary>
        /// Data Initialize
        /// </summary>
        private DSkillTrgEffConditionData DataInit( JsonNode i_JsonNode )
        {
            // Data
            DSkillTrgEffConditionData t_Node	= new DSkillTrgEffConditionData();
            // Base Load
            t_Node.LoadBase( i_JsonNode );
            // Member
            var							t_JsonNode	= i_JsonNode;
            JsonNode t_JBuff			= null;
            int								t_Qty		= 0;
            t_Node.m_sCondType			= _jsonNodeCtr.GetString( t_JsonNode, "cond_type" );
            // The summed count is read as stored. It is not computed from the per-entry cond_cnt
            // values, and nothing here checks that they agree.
            t_Node.m_iCondCntSum		= _jsonNodeCtr.GetInt( t_JsonNode, "cond_cnt_sum" );
            string	t_Cond				= "cond_cnt_table";
            t_Qty						= _jsonNodeCtr.GetListCount( t_JsonNode, t_Cond );
            // A zero count gives the shared empty array. Any other count allocates exactly that
            // many CCond slots.
            t_Node.m_Cond				= t_Qty == 0 ? System.Array.Empty<DSkillTrgEffConditionData.CCond>() : new DSkillTrgEffConditionData.CCond[t_Qty];
            for( int indexCond = 0 ; indexCond < t_Qty ; indexCond++ )
            {
                t_Node.m_Cond[indexCond]	= new DSkillTrgEffConditionData.CCond();
                // Entry i comes from cond_cnt_table[i]. With three entries, m_Cond has length 3 in
                // the same order.
                t_JBuff						= t_JsonNode[t_Cond][indexCond];
                t_Node.m_Cond[indexCond].m_iCount			= _jsonNodeCtr.GetInt( t_JBuff, "cond_cnt" );
                t_Node.m_Cond[indexCond].m_sTarget			= _jsonNodeCtr.GetString( t_JBuff, "target" );
                t_Node.m_Cond[indexCond].m_sType			= _jsonNodeCtr.GetString( t_JBuff, "type" );
                // This key is also spelled "deta_type" and must match the data. The value and
                // range are kept as raw strings.
                t_Node.m_Cond[indexCond].m_sDataType		= _jsonNodeCtr.GetString( t_JBuff, "deta_type" );
                t_Node.m_Cond[indexCond].m_sValue			= _jsonNodeCtr.GetString( t_JBuff, "value" );
                t_Node.m_Cond[indexCond].m_sRange			= _jsonNodeCtr.GetString( t_JBuff, "range" );
            }

            // End
            return t_Node;
        }

        /// <summary>
        /// Get Data
        /// </summary>
        /// <param name="i_ID">DataID</param>
        public static DSkillTrgEffConditionData GetData( string i_ID )
        {
            // Not Create
            if( m_Instance == null )	{ return null; }

            // Data
            DSkillTrgEffConditionData	t_Data;
            // End
            m_Instance.m_Data.TryGetValue( i_ID, out t_Data );
            
            // End
            return t_Data;
        }

        /// <summary>
        /// Master Instance
        /// </summary>
        public static DSkillTrgEffCondition m_Instance = new DSkillTrgEffCondition();

    }
}
