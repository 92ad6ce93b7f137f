/*
 * Reads the skill effect detail list table, one record per JSON array element, and keeps the
 * records in a dictionary keyed by ID for static lookup. DataInit runs LoadBase and then copies
 * seven string fields covering effect info, class, no-duplicate setting, activation animation, hit
 * sound, icon and display text. GetData goes through m_Instance, so Initialize must have loaded
 * that instance before lookups return records.
 */
using SelbeDex.Json;
using _jsonNodeCtr = SelbeDex.CJsonNodeCtr;

namespace Galvarex.MD
{
    /// <summary>
    /// スキル効果追加 詳細設定一覧 Data
    /// </summary>
    public class DSkillEffectDetailListData : CMasterDataBase
    {
        /// <summary>
        /// 効果分類
        /// </summary>
        public string				m_sEffInfo;
        /// <summary>
        /// 同名効果の重複を許可しないか
        /// </summary>
        public string				m_sEffectNoDup;
        /// <summary>
        /// 効果分類
        /// </summary>
        public string				m_sEffClass;
        /// <summary>
        /// 発動時再生アニメーション
        /// </summary>
        public string				m_sGenAni;
        /// <summary>
        /// 命中時再生効果音
        /// </summary>
        public string				m_sHitSe;
        /// <summary>
        /// 効果アイコン
        /// </summary>
        public string				m_sIconImg;
        /// <summary>
        /// 解説
        /// </summary>
        public string				m_sDispText;
    }

    /// <summary>
    /// スキル効果追加 詳細設定一覧 DataReader
    /// </summary>
    public class DSkillEffectDetailList : CMasterRoot
    {
        /// <summary>
        /// Keyed by m_sID. Initialize rebuilds it from scratch, and GetData only reads it.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, DSkillEffectDetailListData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillEffectDetailListData>();

        /// <summary>
        /// Clearing first means a second call replaces the table rather than merging into it. A
        /// duplicate or null ID throws from Add partway through, leaving the earlier entries.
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
                DSkillEffectDetailListData t_Node	= DataInit( i_JsonNode[t_Index] );
                // Append
                m_Data.Add( t_Node.m_sID, t_Node );
            }
        }

        /// <summary>
        /// Data Initialize
        /// </summary>
        private DSkillEffectDetailListData DataInit( JsonNode i_JsonNode )
        {
            // Data
            DSkillEffectDetailListData t_Node	= new DSkillEffectDetailListData();
            // Base Load
            t_Node.LoadBase( i_JsonNode );
            // Member
            var	t_JsonNode	= i_JsonNode;
            // Every field in this table is read with GetString, so any typing of these values
            // happens in code that uses the record.
            t_Node.m_sEffInfo		= _jsonNodeCtr.GetString( t_JsonNode, "effect_info" );
            // The no-duplicate setting is kept as a string rather than a bool, unlike the boolean
            // flags in the effect detail table.
            t_Node.m_sEffectNoDup	= _jsonNodeCtr.GetString( t_JsonNode, "effect_no_dup" );
            t_Node.m_sEffClass		= _jsonNodeCtr.GetString( t_JsonNode, "eff_class" );
            // Animation, sound and icon entries are stored as key strings exactly as they appear
            // in the data.
            t_Node.m_sGenAni		= _jsonNodeCtr.GetString( t_JsonNode, "gen_ani" );
            t_Node.m_sHitSe			= _jsonNodeCtr.GetString( t_JsonNode, "hit_se" );
            t_Node.m_sIconImg		= _jsonNodeCtr.GetString( t_JsonNode, "icon_img" );
            // The display text key is "disp_txt", not "disp_text". Keys must match the JSON
            // exactly.
            t_Node.m_sDispText		= _jsonNodeCtr.GetString( t_JsonNode, "disp_txt" );

            // End
            return t_Node;
        }

        /// <summary>
        /// Get Data
        /// </summary>
        /// <param name="i_ID">DataID</param>
        public static DSkillEffectDetailListData GetData( string i_ID )
        {
            // Not Create
            if( m_Instance == null )	{ return null; }

            // Data
            DSkillEffectDetailListData	t_Data;
            // End
            m_Instance.m_Data.TryGetValue( i_ID, out t_Data );
            
            // End
            return t_Data;
        }

        /// <summary>
        /// Master Instance
        /// </summary>
        public static DSkillEffectDetailList m_Instance = new DSkillEffectDetailList();

    }
}
