/*
 * Loads skill level-up material records. Each holds a list of required materials, each a material
 * ID and a count, plus a required EP amount. Initialize walks a JSON array and stores each record
 * that DataInit builds in a dictionary keyed by ID. DataInit runs LoadBase, fills the material
 * list from "matl_id_table", then reads req_ep. GetData returns records from the static
 * m_Instance, or null when the ID is not found.
 */
using SelbeDex.Json;
using _jsonNodeCtr = SelbeDex.CJsonNodeCtr;

namespace Galvarex.MD
{
    /// <summary>
    /// スキルレベルアップ素材 Data
    /// </summary>
    public class DSkillLevelUpMaterialData : CMasterDataBase
    {
        /// <summary>
        /// 素材
        /// </summary>
        public CMaterial[]					m_Material;
        /// <summary>
        /// レベルアップEP要求量
        /// </summary>
        public long                         m_lReqEp;
        /// <summary>
        /// 素材
        /// </summary>
        public class CMaterial
        {
            /// <summary>
            /// 素材ID
            /// </summary>
            public string 							m_sMatID;
            /// <summary>
            /// 素材要求量
            /// </summary>
            public int 							    m_iReqNum;
        }
    }

    /// <summary>
    /// スキルレベルアップ素材 DataReader
    /// </summary>
    public class DSkillLevelUpMaterial : CMasterRoot
    {
        /// <summary>
        /// Material records keyed by m_sID. Only Initialize writes to it.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, DSkillLevelUpMaterialData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillLevelUpMaterialData>();

        /// <summary>
        /// Clears, then adds records in array order. A duplicate or null ID throws from Add and
        /// leaves the partial set.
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
                DSkillLevelUpMaterialData t_Node	= DataInit( i_JsonNode[t_Index] );
                // Append
                m_Data.Add( t_Node.m_sID, t_Node );
            }
        }

        /// <summary>
        /// Data Initialize
        /// </summary>
        private DSkillLevelUpMaterialData DataInit( JsonNode i_JsonNode )
        {
            // Data
            DSkillLevelUpMaterialData t_Node	= new DSkillLevelUpMaterialData();
            // Base Load
            t_Node.LoadBase( i_JsonNode );
            // Member
            var							t_JsonNode	= i_JsonNode;
            JsonNode t_JBuff			= null;
            int								t_Qty		= 0;
            // One key string serves both counting and indexing, so the array length always matches
            // the list being read.
            string	t_Material			= "matl_id_table";
            t_Qty						= _jsonNodeCtr.GetListCount( t_JsonNode, t_Material );
            // No entries yields the shared empty array, so m_Material is never null after
            // DataInit.
            t_Node.m_Material			= t_Qty == 0 ? System.Array.Empty<DSkillLevelUpMaterialData.CMaterial>() : new DSkillLevelUpMaterialData.CMaterial[t_Qty];
            for( int indexMaterial = 0 ; indexMaterial < t_Qty ; indexMaterial++ )
            {
                t_Node.m_Material[indexMaterial]	= new DSkillLevelUpMaterialData.CMaterial();
                // Entry i comes from matl_id_table[i]. A table of two materials gives a
                // two-element array in the same order.
                t_JBuff						= t_JsonNode[t_Material][indexMaterial];
                t_Node.m_Material[indexMaterial].m_sMatID	= _jsonNodeCtr.GetString( t_JBuff, "matl_id" );
                t_Node.m_Material[indexMaterial].m_iReqNum	= _jsonNodeCtr.GetInt( t_JBuff, "req_num" );
            }
            // EP is read as a long from the record itself, not from the material list. Its
            // position after the loop has no effect on the result.
            t_Node.m_lReqEp   = _jsonNodeCtr.GetLong( t_JsonNode, "req_ep" );

            // End
            return t_Node;
        }

        /// <summary>
        /// Get Data
        /// </summary>
        /// <param name="i_ID">DataID</param>
        public static DSkillLevelUpMaterialData GetData( string i_ID )
        {
            // Not Create
            if( m_Instance == null )	{ return null; }

            // Data
            DSkillLevelUpMaterialData	t_Data;
            // End
            m_Instance.m_Data.TryGetValue( i_ID, out t_Data );
            
            // End
            return t_Data;
        }

        /// <summary>
        /// Master Instance
        /// </summary>
        public static DSkillLevelUpMaterial m_Instance = new DSkillLevelUpMaterial();

    }
}
