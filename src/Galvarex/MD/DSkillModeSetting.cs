/*
 * Loads skill mode settings, each record holding effect info, effect class, icon and display text
 * strings. Initialize fills a dictionary keyed by ID from a JSON array through DataInit, which
 * runs LoadBase and then reads the four strings. GetData returns a record from the static
 * m_Instance, or null if the instance is null or the ID is unknown, so Initialize must have run on
 * m_Instance first.
 */
using SelbeDex.Json;
using _jsonNodeCtr = SelbeDex.CJsonNodeCtr;

namespace Galvarex.MD
{
    /// <summary>
    /// スキルモード設定 Data
    /// </summary>
    public class DSkillModeSettingData : CMasterDataBase
    {
        /// <summary>
        /// 効果分類
        /// </summary>
        public string							m_sEffInfo;
        /// <summary>
        /// 効果分類
        /// </summary>
        public string							m_sEffClass;
        /// <summary>
        /// 効果アイコン
        /// </summary>
        public string							m_sIconImg;
        /// <summary>
        /// 効果解説
        /// </summary>
        public string							m_sDispText;
    }

    /// <summary>
    /// スキルモード設定 DataReader
    /// </summary>
    public class DSkillModeSetting : CMasterRoot
    {
        /// <summary>
        /// Mode setting records keyed by m_sID. Lookups only read it.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, DSkillModeSettingData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillModeSettingData>();

        /// <summary>
        /// Each call discards earlier records and loads the array in order. Add throws on a
        /// repeated or null ID, leaving the records loaded before it.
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
                DSkillModeSettingData t_Node	= DataInit( i_JsonNode[t_Index] );
                // Append
                m_Data.Add( t_Node.m_sID, t_Node );
            }
        }

        /// <summary>
        /// Data Initialize
        /// </summary>
        private DSkillModeSettingData DataInit( JsonNode i_JsonNode )
        {
            // Data
            DSkillModeSettingData t_Node	= new DSkillModeSettingData();
            // Base Load
            t_Node.LoadBase( i_JsonNode );
            // Member
            var	t_JsonNode	= i_JsonNode;
            // All four fields are read with GetString under these exact keys. A misspelled key
            // here leaves the field with whatever GetString returns when a key is missing.
            t_Node.m_sEffInfo			= _jsonNodeCtr.GetString( t_JsonNode, "effect_info" );
            t_Node.m_sEffClass			= _jsonNodeCtr.GetString( t_JsonNode, "eff_class" );
            t_Node.m_sIconImg			= _jsonNodeCtr.GetString( t_JsonNode, "icon_img" );
            t_Node.m_sDispText			= _jsonNodeCtr.GetString( t_JsonNode, "disp_txt" );

            // End
            return t_Node;
        }

        /// <summary>
        /// Get Data
        /// </summary>
        /// <param name="i_ID">DataID</param>
        public static DSkillModeSettingData GetData( string i_ID )
        {
            // Not Create
            if( m_Instance == null )	{ return null; }

            // Data
            DSkillModeSettingData	t_Data;
            // End
            m_Instance.m_Data.TryGetValue( i_ID, out t_Data );
            
            // End
            return t_Data;
        }

        /// <summary>
        /// Master Instance
        /// </summary>
        public static DSkillModeSetting m_Instance = new DSkillModeSetting();

    }
}
