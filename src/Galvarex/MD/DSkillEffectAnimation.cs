/*
 * Loads skill-effect hit animation records from a JSON array into a dictionary keyed by record ID
 * and answers lookups through one static instance. Initialize walks the array, and DataInit builds
 * each record by running LoadBase first and then reading the hit animation ID and its color.
 * GetData reads only the dictionary held by m_Instance, so lookups find nothing until Initialize
 * has run on that same instance.
 */
using SelbeDex.Json;
using _jsonNodeCtr = SelbeDex.CJsonNodeCtr;

namespace Galvarex.MD
{
    /// <summary>
    /// スキルエフェクトアニメーション Data
    /// </summary>
    public class DSkillEffectAnimationData : CMasterDataBase
    {
        /// <summary>
        /// 被弾アニメーション
        /// </summary>
        public string 		m_sHitAniID;
        /// <summary>
        /// 被弾アニメーション効果カラー
        /// </summary>
        public UnityEngine.Color	m_cHitAniColor;
    }

    /// <summary>
    /// スキルエフェクトアニメーション DataReader
    /// </summary>
    public class DSkillEffectAnimation : CMasterRoot
    {
        /// <summary>
        /// Holds the loaded records keyed by m_sID. Only Initialize fills it and only GetData reads
        /// it, always through m_Instance.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, DSkillEffectAnimationData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillEffectAnimationData>();

        /// <summary>
        /// Clears earlier contents, then adds one record per array element, in order.
        /// Dictionary.Add throws on a duplicate or null ID, which stops the load and keeps the
        /// records already added.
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
                DSkillEffectAnimationData t_Node	= DataInit( i_JsonNode[t_Index] );
                // Append
                m_Data.Add( t_Node.m_sID, t_Node );
            }
        }

        /// <summary>
        /// Data Initialize
        /// </summary>
        private DSkillEffectAnimationData DataInit( JsonNode i_JsonNode )
        {
            // Data
            DSkillEffectAnimationData t_Node	= new DSkillEffectAnimationData();
            // Base Load
            t_Node.LoadBase( i_JsonNode );
            // Member
            var	t_JsonNode	= i_JsonNode;
            // Both values come from the same element node that LoadBase has just read.
            t_Node.m_sHitAniID		= _jsonNodeCtr.GetString( t_JsonNode, "hit_ani_id" );
            t_Node.m_cHitAniColor	= _jsonNodeCtr.GetColor( t_JsonNode, "hit_ani_color" );

            // End
            return t_Node;
        }

        /// <summary>
        /// Get Data
        /// </summary>
        /// <param name="i_ID">DataID</param>
        public static DSkillEffectAnimationData GetData( string i_ID )
        {
            // Not Create
            if( m_Instance == null )	{ return null; }

            // Data
            DSkillEffectAnimationData	t_Data;
            // End
            m_Instance.m_Data.TryGetValue( i_ID, out t_Data );
            
            // End
            return t_Data;
        }

        /// <summary>
        /// Master Instance
        /// </summary>
        public static DSkillEffectAnimation m_Instance = new DSkillEffectAnimation();

    }
}
