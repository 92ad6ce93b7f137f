/*
 * Loads skill effect detail records from a JSON array and serves them by ID through the static
 * m_Instance. Initialize clears the dictionary and passes each array element to DataInit. DataInit
 * calls LoadBase and then copies about thirty flat fields: IDs, flags, percentages, min/max pairs,
 * turn counts and animation and sound keys. GetData returns the stored record, or null when the
 * instance is missing or the ID is unknown. Because every lookup goes through m_Instance,
 * Initialize must have been called on that object first.
 */
using SelbeDex.Json;
using _jsonNodeCtr = SelbeDex.CJsonNodeCtr;

namespace Galvarex.MD
{
    /// <summary>
    /// スキル効果追加 詳細設定 DataReader
    /// </summary>
    public class DSkillEffectDetail : CMasterRoot
    {
        /// <summary>
        /// Maps each record's m_sID to the record built for it. It is replaced as a whole on each
        /// Initialize call and is never changed by lookups.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, DSkillEffectDetailData> m_Data = new System.Collections.Generic.Dictionary<string, DSkillEffectDetailData>();

        /// <summary>
        /// Processes elements in array order. A repeated or null m_sID makes Dictionary.Add throw,
        /// which ends the load with only the earlier records present.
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
                DSkillEffectDetailData t_Node	= DataInit( i_JsonNode[t_Index] );
                // Append
                m_Data.Add( t_Node.m_sID, t_Node );
            }
        }

        /// <summary>
        /// Data Initialize
        /// </summary>
        private DSkillEffectDetailData DataInit( JsonNode i_JsonNode )
        {
            // Data
            DSkillEffectDetailData t_Node	= new DSkillEffectDetailData();
            // Base Load
            t_Node.LoadBase( i_JsonNode );
            // Member
            var	t_JsonNode	= i_JsonNode;
            // Fields are read one key at a time from the same element node, so changing or
            // reordering one line does not affect the others.
            t_Node.m_sTargetID		= _jsonNodeCtr.GetString( t_JsonNode, "skill_eff_tgt_id" );
            t_Node.m_sEffSelectID	= _jsonNodeCtr.GetString( t_JsonNode, "skill_eff_slct" );
            t_Node.m_sKillerEffSelect=_jsonNodeCtr.GetString( t_JsonNode, "skill_kil_eff_slct" );
            t_Node.m_sModeEffSelect	= _jsonNodeCtr.GetString( t_JsonNode, "skill_mode_eff_slct" );
            t_Node.m_sModeCondID	= _jsonNodeCtr.GetString( t_JsonNode, "skill_eff_cond_id" );
            t_Node.m_sAddDetailID	= _jsonNodeCtr.GetString( t_JsonNode, "add_effect_detail" );
            // The two flags are read as booleans. What a missing key yields depends on GetBool.
            t_Node.m_bEffSub		= _jsonNodeCtr.GetBool( t_JsonNode, "skill_eff_sub" );
            t_Node.m_bEffNotCan		= _jsonNodeCtr.GetBool( t_JsonNode, "skill_eff_not_can" );
            // Grant and occurrence probabilities are both read through GetPercent, so they share
            // whatever scale that helper uses.
            t_Node.m_pEffGrantProb	= _jsonNodeCtr.GetPercent( t_JsonNode, "skill_eff_grant_prob" );
            t_Node.m_pEffOccProb	= _jsonNodeCtr.GetPercent( t_JsonNode, "skill_eff_occ_prob" );
            t_Node.m_sAttachEffID	= _jsonNodeCtr.GetString( t_JsonNode, "skill_attach_eff_id" );
            // The character table becomes a string array, keeping the order of the JSON list.
            t_Node.m_sSkillEffChar	= _jsonNodeCtr.GetStringList( t_JsonNode, "skill_eff_char_table" );
            // Each min/max pair is read independently, and nothing here checks that min does not
            // exceed max. For example, qty_max 3 with qty_min 5 is stored exactly as given.
            t_Node.m_iEffQtyMax		= _jsonNodeCtr.GetInt( t_JsonNode, "skill_eff_qty_max" );
            t_Node.m_iEffQtyMin		= _jsonNodeCtr.GetInt( t_JsonNode, "skill_eff_qty_min" );
            t_Node.m_pEffProbMax	= _jsonNodeCtr.GetPercent( t_JsonNode, "skill_eff_prob_max" );
            t_Node.m_pEffProbMin	= _jsonNodeCtr.GetPercent( t_JsonNode, "skill_eff_prob_min" );
            // Effect amounts and counts use long rather than int, so values above int range load
            // without overflow.
            t_Node.m_lEffMax		= _jsonNodeCtr.GetLong( t_JsonNode, "skill_eff_max" );
            t_Node.m_lEffMin		= _jsonNodeCtr.GetLong( t_JsonNode, "skill_eff_min" );
            t_Node.m_lEffCountMax	= _jsonNodeCtr.GetLong( t_JsonNode, "skill_eff_cnt_max" );
            t_Node.m_lEffCountMin	= _jsonNodeCtr.GetLong( t_JsonNode, "skill_eff_cnt_min" );
            t_Node.m_lEffMulAtkCountMax = _jsonNodeCtr.GetLong( t_JsonNode, "skill_eff_mul_atk_cnt_max" );
            t_Node.m_lEffMulAtkCountMin = _jsonNodeCtr.GetLong( t_JsonNode, "skill_eff_mul_atk_cnt_min" );
            t_Node.m_iEffTurnMax	= _jsonNodeCtr.GetInt( t_JsonNode, "skill_eff_turn_max" );
            t_Node.m_iEffTurnMin	= _jsonNodeCtr.GetInt( t_JsonNode, "skill_eff_turn_min" );
            t_Node.m_iEffDelayTurn	= _jsonNodeCtr.GetInt( t_JsonNode, "skill_eff_delay_turn" );
            t_Node.m_iHitCount		= _jsonNodeCtr.GetInt( t_JsonNode, "skill_hit_cnt" );
            // The per-hit damage rate is kept as a raw string and is not parsed here.
            t_Node.m_sHitCountDmgRate=_jsonNodeCtr.GetString( t_JsonNode, "skill_hit_cnt_dmg_rate" );
            t_Node.m_sSkillLbSlct	= _jsonNodeCtr.GetString( t_JsonNode, "skill_lb_slct" );
            t_Node.m_sGenAniID		= _jsonNodeCtr.GetString( t_JsonNode, "skill_gen_ani_id" );
            t_Node.m_bAniBlankFlag  = _jsonNodeCtr.GetBool( t_JsonNode, "ani_blank_flag" );
            t_Node.m_sHitSe			= _jsonNodeCtr.GetString( t_JsonNode, "hit_se" );
            t_Node.m_sEffTgtItemID		= _jsonNodeCtr.GetString( t_JsonNode, "skill_eff_tgt_item_id" );

            // End
            return t_Node;
        }

        /// <summary>
        /// Get Data
        /// </summary>
        /// <param name="i_ID">DataID</param>
        public static DSkillEffectDetailData GetData( string i_ID )
        {
            // Not Create
            if( m_Instance == null )	{ return null; }

            // Data
            DSkillEffectDetailData	t_Data;
            // End
            m_Instance.m_Data.TryGetValue( i_ID, out t_Data );
            
            // End
            return t_Data;
        }

        /// <summary>
        /// Master Instance
        /// </summary>
        public static DSkillEffectDetail m_Instance = new DSkillEffectDetail();

    }
}
