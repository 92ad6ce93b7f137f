/*
 * Loads skill level-up condition records. Each record has a total point threshold and a list of
 * point-weighted conditions with a type, a validate value and four string arguments. Initialize
 * reads a JSON array into a dictionary keyed by ID through DataInit. DataInit runs LoadBase, reads
 * total_point, then builds one CCond per entry of "point_table" in list order. GetData returns
 * records from the static m_Instance, and returns null when the ID is unknown or the instance is
 * null.
 */
using SelbeDex.Json;
using _jsonNodeCtr = SelbeDex.CJsonNodeCtr;

namespace Galvarex.MD
{
    /// <summary>
    /// スキルレベルアップ条件 Data
    /// </summary>
    public class DSkillLevelUpConditionData : CMasterDataBase
    {
        /// <summary>
        /// レベルアップ条件閾値
        /// </summary>
        public int							m_iTotalPoint;
        /// <summary>
        /// レベルアップ条件
        /// </summary>
        public CCond[]						m_Cond;
        /// <summary>
        /// レベルアップ条件
        /// </summary>
        public class CCond
        {
            /// <summary>
            /// レベルアップポイント
            /// </summary>
            public int 							m_iPoint;
            /// <summary>
            /// レベルアップ条件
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
    /// スキルレベルアップ条件 DataReader
    /// </summary>
    public class DSkillLevelUpCondition : CMasterRoot
    {
        /// <summary>
        /// Each loaded record keyed by m_sID, replaced as a whole on each Initialize call.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, DSkillLevelUpConditionData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillLevelUpConditionData>();

        /// <summary>
        /// Adds one record per array element. A repeated or null ID makes Add throw, which stops
        /// the load with the earlier records kept.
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
                DSkillLevelUpConditionData t_Node	= DataInit( i_JsonNode[t_Index] );
                // Append
                m_Data.Add( t_Node.m_sID, t_Node );
            }
        }

        /// <summary>
        /// Data Initialize
        /// </summary>
        private DSkillLevelUpConditionData DataInit( JsonNode i_JsonNode )
        {
            // Data
            DSkillLevelUpConditionData t_Node	= new DSkillLevelUpConditionData();
            // Base Load
            t_Node.LoadBase( i_JsonNode );
            // Member
            var							t_JsonNode	= i_JsonNode;
            JsonNode t_JBuff			= null;
            int								t_Qty		= 0;
            // The threshold is read separately from the per-condition points. This method does not
            // sum the points or compare them with it.
            t_Node.m_iTotalPoint		= _jsonNodeCtr.GetInt( t_JsonNode, "total_point" );
            // The same key string is used for counting and for indexing the list, so both always
            // refer to the same table.
            string	t_Cond				= "point_table";
            t_Qty						= _jsonNodeCtr.GetListCount( t_JsonNode, t_Cond );
            // An empty or zero-length table gives the shared empty array, so callers can loop over
            // m_Cond without a null check.
            t_Node.m_Cond				= t_Qty == 0 ? System.Array.Empty<DSkillLevelUpConditionData.CCond>() : new DSkillLevelUpConditionData.CCond[t_Qty];
            for( int indexCond = 0 ; indexCond < t_Qty ; indexCond++ )
            {
                t_Node.m_Cond[indexCond]	= new DSkillLevelUpConditionData.CCond();
                // The element is fetched by position. For three entries, slots 0, 1 and 2 come
                // from point_table[0], [1] and [2] in that order.
                t_JBuff						= t_JsonNode[t_Cond][indexCond];
                t_Node.m_Cond[indexCond].m_iPoint			= _jsonNodeCtr.GetInt( t_JBuff, "point" );
                t_Node.m_Cond[indexCond].m_sType			= _jsonNodeCtr.GetString( t_JBuff, "type" );
                // The validate field and the four arguments are all kept as raw strings. Each
                // condition type decides how they are read.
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
        public static DSkillLevelUpConditionData GetData( string i_ID )
        {
            // Not Create
            if( m_Instance == null )	{ return null; }

            // Data
            DSkillLevelUpConditionData	t_Data;
            // End
            m_Instance.m_Data.TryGetValue( i_ID, out t_Data );
            
            // End
            return t_Data;
        }

        /// <summary>
        /// Master Instance
        /// </summary>
        public static DSkillLevelUpCondition m_Instance = new DSkillLevelUpCondition();

    }
}
