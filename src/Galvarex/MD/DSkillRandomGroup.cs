/*
 * Loads random-group skill records. Each carries display text, icon, timing, SP and use-limit
 * values, plus a list of member skill IDs. The data class exposes those fields as read-only
 * properties for ISkillUISupport. Its Genre property has no field of its own and is taken from
 * DSkillSetting for the first member skill. Initialize reads a JSON array into a dictionary keyed
 * by ID through DataInit, and GetData serves records through the static m_Instance.
 */
using SelbeDex.Json;
using _jsonNodeCtr = SelbeDex.CJsonNodeCtr;

namespace Galvarex.MD
{
    /// <summary>
    /// スキル詳細データ（ランダムグループ） Data
    /// </summary>
    public class DSkillRandomGroupData : CMasterDataBase, ISkillUISupport
    {
        /// <summary>
        /// スキル名称
        /// </summary>
        public string							m_sName;
        /// <summary>
        /// スキルルビ
        /// </summary>
        public string							m_sRuby;
        /// <summary>
        /// スキル解説
        /// </summary>
        public string							m_sInfo;
        /// <summary>
        /// スキルアイコン
        /// </summary>
        public string							m_sIcon;
        /// <summary>
        /// チャージタイム(秒)
        /// </summary>
        public int							    m_iChargeTime;
        /// <summary>
        /// クールタイム(秒)
        /// </summary>
        public int							    m_iCoolTime;
        /// <summary>
        /// SP
        /// </summary>
        public int							    m_iSP;
        /// <summary>
        /// 使用回数上限
        /// </summary>
        public int							    m_iUseLimit;
        /// <summary>
        /// スキルID
        /// </summary>
        public string							[]m_sSkillID;

        /// <summary>
        /// スキル名称
        /// </summary>
        public string Name
        {
            get { return m_sName; }
        }

        /// <summary>
        /// スキルルビ
        /// </summary>
        public string NameRuby
        {
            get { return m_sRuby; }
        }

        /// <summary>
        /// スキル解説
        /// </summary>
        public string Info
        {
            get { return m_sInfo; }
        }

        /// <summary>
        /// スキルアイコン
        /// </summary>
        public string Icon
        {
            get { return m_sIcon; }
        }

        /// <summary>
        /// チャージタイム(秒)
        /// </summary>
        public int ChargeTime
        {
            get { return m_iChargeTime; }
        }

        /// <summary>
        /// クールタイム(秒)
        /// </summary>
        public int CoolTime
        {
            get { return m_iCoolTime; }
        }

        /// <summary>
        /// SP
        /// </summary>
        public int Sp
        {
            get { return m_iSP; }
        }

        /// <summary>
        /// 使用回数上限
        /// </summary>
        public int Limit
        {
            get { return m_iUseLimit; }
        }

        /// <summary>
        /// 種別
        /// </summary>
        public string Genre
        {
            // Genre is derived on each read rather than stored, so it follows whatever
            // DSkillSetting currently holds.
            get
            {
                // An empty skill list returns the empty string instead of indexing element 0.
                if( m_sSkillID.Length == 0 )	{ return ""; }
                // Only the first skill ID decides the genre. For the list ["a","b"], the result is
                // DSkillSetting.GetData("a").Genre. That ID must exist in DSkillSetting, because
                // the result of GetData is dereferenced directly.
                return DSkillSetting.GetData( m_sSkillID[0] ).Genre;
            }
        }


    }

    /// <summary>
    /// スキル詳細データ（ランダムグループ） DataReader
    /// </summary>
    public class DSkillRandomGroup : CMasterRoot
    {
        /// <summary>
        /// Random group records keyed by m_sID, written only by Initialize.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, DSkillRandomGroupData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillRandomGroupData>();

        /// <summary>
        /// Adds records in array order after clearing. A duplicate or null ID throws from Add and
        /// keeps only the earlier records.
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
                DSkillRandomGroupData t_Node	= DataInit( i_JsonNode[t_Index] );
                // Append
                m_Data.Add( t_Node.m_sID, t_Node );
            }
        }

        /// <summary>
        /// Data Initialize
        /// </summary>
        private DSkillRandomGroupData DataInit( JsonNode i_JsonNode )
        {
            // Data
            DSkillRandomGroupData t_Node	= new DSkillRandomGroupData();
            // Base Load
            t_Node.LoadBase( i_JsonNode );
            // Member
            var	t_JsonNode	= i_JsonNode;
            // Every key in this table carries the "skill_rdm_" prefix, and each must match the
            // JSON exactly.
            t_Node.m_sName				= _jsonNodeCtr.GetString( t_JsonNode, "skill_rdm_name" );
            t_Node.m_sRuby				= _jsonNodeCtr.GetString( t_JsonNode, "skill_rdm_ruby" );
            t_Node.m_sInfo				= _jsonNodeCtr.GetString( t_JsonNode, "skill_rdm_info" );
            t_Node.m_sIcon				= _jsonNodeCtr.GetString( t_JsonNode, "skill_rdm_icon" );
            // Charge time, cool time, SP and use limit are read as ints. The data class labels the
            // two times as seconds.
            t_Node.m_iChargeTime		= _jsonNodeCtr.GetInt( t_JsonNode, "skill_rdm_cht" );
            t_Node.m_iCoolTime			= _jsonNodeCtr.GetInt( t_JsonNode, "skill_rdm_cot" );
            t_Node.m_iSP				= _jsonNodeCtr.GetInt( t_JsonNode, "skill_rdm_sp" );
            t_Node.m_iUseLimit			= _jsonNodeCtr.GetInt( t_JsonNode, "skill_rdm_lim" );
            // The member skill IDs keep their list order. Genre depends on that order because it
            // reads the first ID.
            t_Node.m_sSkillID			= _jsonNodeCtr.GetStringList( t_JsonNode, "skill_id_table" );

            // End
            return t_Node;
        }

        /// <summary>
        /// Get Data
        /// </summary>
        /// <param name="i_ID">DataID</param>
        public static DSkillRandomGroupData GetData( string i_ID )
        {
            // Not Create
            if( m_Instance == null )	{ return null; }

            // Data
            DSkillRandomGroupData	t_Data;
            // End
            m_Instance.m_Data.TryGetValue( i_ID, out t_Data );
            
            // End
            return t_Data;
        }

        /// <summary>
        /// Master Instance
        /// </summary>
        public static DSkillRandomGroup m_Instance = new DSkillRandomGroup();

    }
}
