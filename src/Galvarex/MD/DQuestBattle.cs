/*
 * Loads quest battle master records from a JSON array into a dictionary keyed by record ID, and
 * serves lookups through one static instance. Initialize must run before any lookup: it empties
 * the table, then turns each array element into a DQuestBattleData through DataInit and adds it
 * under its ID. DataInit reads a long run of flat fields, plus two nested lists,
 * lim_btl_unq_chara_table and adm_cre_gst_chara_id_table, into arrays of small entry objects.
 * GetData and GetCsmAPMax read through m_Instance, so they see whatever the latest Initialize call
 * loaded.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    public class DQuestBattle : CMasterRoot
    {
        /// <summary>
        /// Shared instance that every static accessor reads. It is a public, non-readonly field, so
        /// outside code can replace it or set it to null; GetData checks for that.
        /// </summary>
        static public DQuestBattle m_Instance = new DQuestBattle();

        /// <summary>
        /// Holds one record per ID. Keys are unique because Initialize inserts with Add.
        /// </summary>
        private Dictionary <string, DQuestBattleData> m_Data = new Dictionary<string, DQuestBattleData>();

        /// <summary>
        /// Rebuilds the table from scratch, so calling it again replaces earlier data instead of
        /// merging. If two elements share an ID, Dictionary.Add throws on the second one. The
        /// elements before it stay loaded and those after it are never read.
        /// </summary>
        public override void Initialize( JsonNode i_JsonNode )
        {
            m_Data.Clear();
            {
                // The element count is read once, and each element is then fetched by its position
                // in the array.
                int l_Count = i_JsonNode.Count;

                for( int l_i = 0; l_i < l_Count; ++l_i )
                {
                    var l_Data = DataInit( i_JsonNode[ l_i ] );

                    m_Data.Add( l_Data.m_sID, l_Data );
                }
            }
            return ;
        }

        /// <summary>
        /// Builds one record from one JSON element. DataInit assigns no ID itself, so the key that
        /// Initialize reads is whatever the base type holds after LoadBase.
        /// </summary>
        private DQuestBattleData DataInit( JsonNode i_JsonNode )
        {
            var l_MasterData = new DQuestBattleData();
            JsonNode l_MasterDataTemp = i_JsonNode;
            JsonNode l_Node = null;
            int l_iCount = 0;
			
            l_MasterData.LoadBase( l_MasterDataTemp );
            // wave_id_table is read as a whole string array rather than one string.
            l_MasterData.m_sWaveID = SelbeDex.CJsonNodeCtr.GetStringList( l_MasterDataTemp, "wave_id_table" );
            l_MasterData.m_iCsmAP = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "csm_ap" );
            l_MasterData.m_sHeroSkillOff = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "hs_off" );
            l_MasterData.m_sContinue = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "cont" );
            // The reward amounts are read as long, unlike the int AP and limit fields.
            l_MasterData.m_lClrRwdHeroExp = SelbeDex.CJsonNodeCtr.GetLong( l_MasterDataTemp, "clr_rwd_hero_exp" );
            l_MasterData.m_lClrRwdHeroFragExp = SelbeDex.CJsonNodeCtr.GetLong( l_MasterDataTemp, "clr_rwd_hero_flag_exp" );
            l_MasterData.m_lClrRwdIntExp = SelbeDex.CJsonNodeCtr.GetLong( l_MasterDataTemp, "clr_rwd_int_exp" );
            l_MasterData.m_lClrRwdEp = SelbeDex.CJsonNodeCtr.GetLong( l_MasterDataTemp, "clr_rwd_ep" );
            l_MasterData.m_sBtlStartAdv = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "btl_start_adv" );
            l_MasterData.m_sBtlEndAdv = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "btl_end_adv" );
            l_MasterData.m_sFieldBgID = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "field_bg_id" );
            l_MasterData.m_sRecdLv = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "recd_lv" );
            l_MasterData.m_sArrEnemyTypeDisp = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "arr_enemy_type_disp" );
            l_MasterData.m_sForcedDispEnemyType = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "forced_disp_enemy_type" );

			{
                // Nested list handling: the list count is read first and sizes the array. Then
                // each slot gets a new CLimitBtl filled from the element node at the same index. A
                // count of zero yields an empty array rather than null, so callers can loop over
                // m_LimitBtl without a null check.
                string l_ListName = "lim_btl_unq_chara_table";
				l_iCount = SelbeDex.CJsonNodeCtr.GetListCount( l_MasterDataTemp, l_ListName );

				l_MasterData.m_LimitBtl = ( l_iCount == 0 ? new DQuestBattleData.CLimitBtl[0] : new DQuestBattleData.CLimitBtl[ l_iCount ] );

				for( int i = 0; i < l_iCount; ++i )
				{
					l_MasterData.m_LimitBtl[ i ] = new DQuestBattleData.CLimitBtl();

					// The list is looked up by name again on every pass, and the element is read
					// by index; l_Node is reused across iterations.
					l_Node = l_MasterDataTemp[ l_ListName ][ i ];

					l_MasterData.m_LimitBtl[ i ].m_sUnqChara = SelbeDex.CJsonNodeCtr.GetString( l_Node, "lim_btl_unq_chara" );
					l_MasterData.m_LimitBtl[ i ].m_sUnqCharaID = SelbeDex.CJsonNodeCtr.GetString( l_Node, "lim_btl_unq_chara_id" );
					l_MasterData.m_LimitBtl[ i ].m_sUnqHeroineID = SelbeDex.CJsonNodeCtr.GetString( l_Node, "lim_btl_unq_heroine_id" );
				}
			}

            l_MasterData.m_sLimBtlFmtNop = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "lim_btl_fmt_nop" );
            // The _ul and _ll integer pairs are read separately for each of the nop, sex and opus
            // groups. Nothing here checks them against each other.
            l_MasterData.m_iLimBtlFmtNopUl = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "lim_btl_fmt_nop_ul" );
            l_MasterData.m_iLimBtlFmtNopLl = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "lim_btl_fmt_nop_ll" );
            l_MasterData.m_sLimBtlFmtSex = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "lim_btl_fmt_sex" );
            l_MasterData.m_sLimBtlFmtSexID = SelbeDex.CJsonNodeCtr.GetStringList( l_MasterDataTemp, "lim_btl_fmt_sex_id_table" );
            l_MasterData.m_iLimBtlFmtSexUl = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "lim_btl_fmt_sex_ul" );
            l_MasterData.m_iLimBtlFmtSexLl = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "lim_btl_fmt_sex_ll" );
            l_MasterData.m_sLimBtlFmtOpus = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "lim_btl_fmt_opus" );
            l_MasterData.m_sLimBtlFmtOpusID = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "lim_btl_fmt_opus_id" );
            l_MasterData.m_iLimBtlFmtOpusUl = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "lim_btl_fmt_opus_ul" );
            l_MasterData.m_iLimBtlFmtOpusLl = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "lim_btl_fmt_opus_ll" );
            l_MasterData.m_sLimInfo = SelbeDex.CJsonNodeCtr.GetStringList( l_MasterDataTemp, "lim_info_table" );
            l_MasterData.m_bAdmCreQstDispOnly = SelbeDex.CJsonNodeCtr.GetBool( l_MasterDataTemp, "adm_cre_gst_disp_only" );
			
			{
                // Same pattern as the earlier list, with two strings per entry. l_iCount and
                // l_Node are reused after the first list finished with them.
                string l_ListName = "adm_cre_gst_chara_id_table";
				l_iCount = SelbeDex.CJsonNodeCtr.GetListCount( l_MasterDataTemp, l_ListName );

				l_MasterData.m_AdmCreGst = ( l_iCount == 0 ? new DQuestBattleData.CAdmCreGst[0] : new DQuestBattleData.CAdmCreGst[ l_iCount ] );

				for( int i = 0; i < l_iCount; ++i )
				{
					l_MasterData.m_AdmCreGst[ i ] = new DQuestBattleData.CAdmCreGst();

					l_Node = l_MasterDataTemp[ l_ListName ][ i ];

					l_MasterData.m_AdmCreGst[ i ].m_sCharaID = SelbeDex.CJsonNodeCtr.GetString( l_Node, "adm_cre_gst_chara_id" );
					l_MasterData.m_AdmCreGst[ i ].m_sUnkDisp = SelbeDex.CJsonNodeCtr.GetString( l_Node, "adm_cre_gst_unk_disp" );
				}
			}

            l_MasterData.m_sAdmCrePartyID = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "adm_cre_party_id" );
            // The three count-limit integers are read last. Their order here has no effect,
            // because each key is read independently.
            l_MasterData.m_iClrCntLim = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "clr_cnt_lim" );
            l_MasterData.m_iChalCntLim = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "chal_cnt_lim" );
            l_MasterData.m_iCntRstDays = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "cnt_rst_days" );

            return l_MasterData;
        }

        /// <summary>
        /// Returns null when the instance is missing or the ID was never loaded. A null ID makes
        /// TryGetValue throw ArgumentNullException.
        /// </summary>
        static public DQuestBattleData GetData( string i_ID )
        {
			if( m_Instance == null )
			{
				return null;
			}

			DQuestBattleData l_Data = null;

            m_Instance.m_Data.TryGetValue( i_ID, out l_Data );

            return l_Data;
        }

        /// <summary>
        /// 消費AP最大値を取得
        /// </summary>
        public static int GetCsmAPMax()
        {
            // Starts at 0, so an empty table, or one whose AP values are all zero or negative,
            // returns 0.
            int l_Max = 0;

            //全クエストのAPから最大値を探す
            foreach( var d in m_Instance.m_Data )
            {
                if( l_Max < d.Value.m_iCsmAP )
                {
                    l_Max = d.Value.m_iCsmAP;
                }
            }
            return l_Max;
        }
    }
}
