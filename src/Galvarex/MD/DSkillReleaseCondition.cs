/*
 * Loads skill release condition records. Each record has a total point threshold and a list of
 * conditions, each with a point value, a type, a validate value and four string arguments.
 * Initialize fills a dictionary keyed by ID from a JSON array through DataInit. DataInit calls
 * LoadBase, reads total_point, then builds one CCond per entry of "point_table". GetData returns
 * records through the static m_Instance and returns null for an unknown ID.
 */
using SelbeDex.Json;
using _jsonNodeCtr = SelbeDex.CJsonNodeCtr;

namespace Galvarex.MD
{
    /// <summary>
    /// スキル解放条件 Data
    /// </summary>
    public class DSkillReleaseConditionData : CMasterDataBase
    {
        /// <summary>
        /// 解放条件閾値
        /// </summary>
        public int							m_iTotalPoint;
        /// <summary>
        /// 解放条件
        /// </summary>
        public CCond[]						m_Cond;
        /// <summary>
        /// 解放条件
        /// </summary>
        public class CCond
        {
            /// <summary>
            /// 解放ポイント
            /// </summary>
            public int 							m_iPoint;
            /// <summary>
            /// 解放条件
            /// </summary>
            public string 							m_sType;
            /// <summary>
            /// 武器強化
            /// </summary>
            public string 							m_sValidate;
            /// <summary>
            /// 引数１
            /// </summary>
            public string 							m_sArg1;
            /// <summary>
            /// 引数２
            /// </summary>
            public string 							m_sArg2;
            /// <summary>
            /// 引数３
            /// </summary>
            public string 							m_sArg3;
            /// <summary>
            /// 引数４
            /// </summary>
            public string 							m_sArg4;
        }
    }

    /// <summary>
    /// スキル解放条件 DataReader
    /// </summary>
    public class DSkillReleaseCondition : CMasterRoot
    {
        /// <summary>
        /// Release condition records keyed by m_sID, replaced as a whole on each Initialize call.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, DSkillReleaseConditionData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillReleaseConditionData>();

        /// <summary>
        /// Adds one record per array element in order. A duplicate or null ID makes Add throw,
        /// leaving the earlier records in the dictionary.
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
                DSkillReleaseConditionData t_Node	= DataInit( i_JsonNode[t_Index] );
                // Append
                m_Data.Add( t_Node.m_sID, t_Node );
            }
        }

        /// <summary>
        /// Data Initialize
        /// </summary>
        private DSkillReleaseConditionData DataInit( JsonNode i_JsonNode )
        {
            // Data
            DSkillReleaseConditionData t_Node	= new DSkillReleaseConditionData();
            // Base Load
            t_Node.LoadBase( i_JsonNode );
            // Member
            var							t_JsonNode	= i_JsonNode;
            JsonNode t_JBuff			= null;
            int								t_Qty		= 0;
            // The threshold is stored apart from the per-condition points. Nothing in this reader
            // compares the two.
            t_Node.m_iTotalPoint		= _jsonNodeCtr.GetInt( t_JsonNode, "total_point" );
            string	t_Cond				= "point_table";
            t_Qty						= _jsonNodeCtr.GetListCount( t_JsonNode, t_Cond );
            // With no entries, m_Cond is the shared empty array rather than null. Otherwise it has
            // one slot per list entry.
            t_Node.m_Cond				= t_Qty == 0 ? System.Array.Empty<DSkillReleaseConditionData.CCond>() : new DSkillReleaseConditionData.CCond[t_Qty];
            for( int indexCond = 0 ; indexCond < t_Qty ; indexCond++ )
            {
                t_Node.m_Cond[indexCond]	= new DSkillReleaseConditionData.CCond();
                // Slot i is read from point_table[i]. For instance, a two-entry table gives
                // m_Cond[0] and m_Cond[1] in list order.
                t_JBuff						= t_JsonNode[t_Cond][indexCond];
                // Only the point is an int. The type, validate value and arguments stay strings
                // for the code that evaluates each condition type.
                t_Node.m_Cond[indexCond].m_iPoint			= _jsonNodeCtr.GetInt( t_JBuff, "point" );
                t_Node.m_Cond[indexCond].m_sType			= _jsonNodeCtr.GetString( t_JBuff, "type" );
                t_Node.m_Cond[indexCond].m_sValidate		= _jsonNodeCtr.GetString( t_JBuff, "validate" );
                t_Node.m_Cond[indexCond].m_sArg1			= _jsonNodeCtr.GetString( t_JBuff, "arg1" );
                t_Node.m_Cond[indexCond].m_sArg2			= _jsonNodeCtr.GetString( t_JBuff, "arg2" );
                t_Node.m_Cond[indexCond].m_sArg3			= _jsonNodeCtr.GetString( t_JBuff, "arg3" );
                t_Node.m_Cond[indexCond].m_sArg4			= _jsonNodeCtr.GetString( t_JBuff, "arg4" );
            }

            // End
            return t_Node;
        }

        /// <summary>
        /// Get Data
        /// </summary>
        /// <param name="i_ID">DataID</param>
        public static DSkillReleaseConditionData GetData( string i_ID )
        {
            // Not Create
            if( m_Instance == null )	{ return null; }

            // Data
            DSkillReleaseConditionData	t_Data;
            // End
            m_Instance.m_Data.TryGetValue( i_ID, out t_Data );
            
            // End
            return t_Data;
        }

        /// <summary>
        /// Master Instance
        /// </summary>
        public static DSkillReleaseCondition m_Instance = new DSkillReleaseCondition();

    }
}
