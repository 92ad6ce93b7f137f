/*
 * Loads the skill effect duplicate-control settings: each record holds a behavior selection string
 * and a list of effect IDs. Initialize fills a dictionary keyed by record ID from a JSON array
 * through DataInit, and DataInit runs LoadBase before reading the two fields. GetData looks
 * records up through the static m_Instance, returning null for an unknown ID.
 */
using SelbeDex.Json;
using _jsonNodeCtr = SelbeDex.CJsonNodeCtr;

namespace Galvarex.MD
{
    /// <summary>
    /// スキル効果重複制御設定 Data
    /// </summary>
    public class DSkillEffectNoDupSettingData : CMasterDataBase
    {
        /// <summary>
        /// ビヘイビア選択
        /// </summary>
        public string				m_sBehSelect;
        /// <summary>
        /// 効果ID
        /// </summary>
        public string[]				m_sEffID;
    }

    /// <summary>
    /// スキル効果重複制御設定 DataReader
    /// </summary>
    public class DSkillEffectNoDupSetting : CMasterRoot
    {
        /// <summary>
        /// One entry per loaded record, keyed by m_sID and rebuilt on each Initialize call.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, DSkillEffectNoDupSettingData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillEffectNoDupSettingData>();

        /// <summary>
        /// Adds records in array order. A duplicate or null ID throws from Add and leaves only the
        /// records before it.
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
                DSkillEffectNoDupSettingData t_Node	= DataInit( i_JsonNode[t_Index] );
                // Append
                m_Data.Add( t_Node.m_sID, t_Node );
            }
        }

        /// <summary>
        /// Data Initialize
        /// </summary>
        private DSkillEffectNoDupSettingData DataInit( JsonNode i_JsonNode )
        {
            // Data
            DSkillEffectNoDupSettingData t_Node	= new DSkillEffectNoDupSettingData();
            // Base Load
            t_Node.LoadBase( i_JsonNode );
            // Member
            var	t_JsonNode	= i_JsonNode;
            t_Node.m_sBehSelect		= _jsonNodeCtr.GetString( t_JsonNode, "beh_slct" );
            // The effect ID list becomes a string array in the JSON list's order.
            t_Node.m_sEffID			= _jsonNodeCtr.GetStringList( t_JsonNode, "eff_id_table" );

            // End
            return t_Node;
        }

        /// <summary>
        /// Get Data
        /// </summary>
        /// <param name="i_ID">DataID</param>
        public static DSkillEffectNoDupSettingData GetData( string i_ID )
        {
            // Not Create
            if( m_Instance == null )	{ return null; }

            // Data
            DSkillEffectNoDupSettingData	t_Data;
            // End
            m_Instance.m_Data.TryGetValue( i_ID, out t_Data );
            
            // End
            return t_Data;
        }

        /// <summary>
        /// Master Instance
        /// </summary>
        public static DSkillEffectNoDupSetting m_Instance = new DSkillEffectNoDupSetting();

    }
}
