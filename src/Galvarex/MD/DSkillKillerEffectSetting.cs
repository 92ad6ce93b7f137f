/*
 * Loads skill finishing-effect settings. Each record has display fields, an effect type and a
 * nested list of conditions, each a type and an argument. Initialize reads the JSON array into a
 * dictionary keyed by ID through DataInit. DataInit runs LoadBase, reads the flat strings, then
 * sizes m_Cond from the length of "type_table" and fills one CCond per list entry. GetData serves
 * records through the static m_Instance, so that instance must have been initialized.
 */
using SelbeDex.Json;
using _jsonNodeCtr = SelbeDex.CJsonNodeCtr;

namespace Galvarex.MD
{
    /// <summary>
    /// スキルとどめ演出設定 Data
    /// </summary>
    public class DSkillKillerEffectSettingData : CMasterDataBase
    {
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
        /// <summary>
        /// 効果タイプ
        /// </summary>
        public string 							m_sEffType;
        /// <summary>
        /// 適用条件
        /// </summary>
        public CCond[]						m_Cond;
        /// <summary>
        /// 適用条件
        /// </summary>
        public class CCond
        {
            /// <summary>
            /// 条件種別
            /// </summary>
            public string						m_sType;
            /// <summary>
            /// 条件付加値
            /// </summary>
            public string						m_sArg;
        }
    }

    /// <summary>
    /// スキルとどめ演出設定 DataReader
    /// </summary>
    public class DSkillKillerEffectSetting : CMasterRoot
    {
        /// <summary>
        /// Holds the records keyed by m_sID. Only Initialize writes it.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, DSkillKillerEffectSettingData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillKillerEffectSettingData>();

        /// <summary>
        /// Rebuilds the dictionary in array order. Add throws on a duplicate or null ID, leaving
        /// the records loaded so far.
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
                DSkillKillerEffectSettingData t_Node	= DataInit( i_JsonNode[t_Index] );
                // Append
                m_Data.Add( t_Node.m_sID, t_Node );
            }
        }

        /// <summary>
        /// Data Initialize
        /// </summary>
        private DSkillKillerEffectSettingData DataInit( JsonNode i_JsonNode )
        {
            // Data
            DSkillKillerEffectSettingData t_Node	= new DSkillKillerEffectSettingData();
            // Base Load
            t_Node.LoadBase( i_JsonNode );
            // Member
            var							t_JsonNode	= i_JsonNode;
            // Scratch variables reused for each list entry below.
            JsonNode t_JBuff			= null;
            int								t_Qty		= 0;
            t_Node.m_sEffClass			= _jsonNodeCtr.GetString( t_JsonNode, "eff_class" );
            t_Node.m_sIconImg			= _jsonNodeCtr.GetString( t_JsonNode, "icon_img" );
            t_Node.m_sDispText			= _jsonNodeCtr.GetString( t_JsonNode, "disp_txt" );
            t_Node.m_sEffType			= _jsonNodeCtr.GetString( t_JsonNode, "eff_type" );
            // The table key is kept in a variable so that counting the list and indexing into it
            // both use the same name.
            string	t_Cond				= "type_table";
            t_Qty						= _jsonNodeCtr.GetListCount( t_JsonNode, t_Cond );
            // A zero count uses the shared empty array from Array.Empty instead of allocating one.
            // Any other count allocates exactly that many slots, so m_Cond is never null after
            // DataInit.
            t_Node.m_Cond				= t_Qty == 0 ? System.Array.Empty<DSkillKillerEffectSettingData.CCond>() : new DSkillKillerEffectSettingData.CCond[t_Qty];
            for( int indexCond = 0 ; indexCond < t_Qty ; indexCond++ )
            {
                t_Node.m_Cond[indexCond]	= new DSkillKillerEffectSettingData.CCond();
                // Each slot gets its own CCond before its fields are set. With two table entries,
                // t_Qty is 2 and slot 1 is filled from type_table[1].
                t_JBuff						= t_JsonNode[t_Cond][indexCond];
                t_Node.m_Cond[indexCond].m_sType			= _jsonNodeCtr.GetString( t_JBuff, "type" );
                t_Node.m_Cond[indexCond].m_sArg				= _jsonNodeCtr.GetString( t_JBuff, "arg" );
            }

            // End
            return t_Node;
        }

        /// <summary>
        /// Get Data
        /// </summary>
        /// <param name="i_ID">DataID</param>
        public static DSkillKillerEffectSettingData GetData( string i_ID )
        {
            // Not Create
            if( m_Instance == null )	{ return null; }

            // Data
            DSkillKillerEffectSettingData	t_Data;
            // End
            m_Instance.m_Data.TryGetValue( i_ID, out t_Data );
            
            // End
            return t_Data;
        }

        /// <summary>
        /// Master Instance
        /// </summary>
        public static DSkillKillerEffectSetting m_Instance = new DSkillKillerEffectSetting();

    }
}
