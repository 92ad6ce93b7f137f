/*
 * Loads fixed guest character setups keyed by ID. Each holds a character ID, level and image, an
 * avatar scale, IDs for the normal attack, usu effect and voice pack, five ex stat integers, rs
 * and ss skill levels, fragment data and a friend point value. The two nested lists, as_lv_table
 * and ps_learn_table, become CASkill and CPSkill arrays in source order. Initialize must run
 * before GetData, and each run replaces the whole table.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    public class DQuestFixedGuestData : CMasterDataBase
    {
        /// <summary>
        /// One element of as_lv_table: a level and an enh value. Its position in m_ASkill matches
        /// its position in the list.
        /// </summary>
        public class CASkill
        {
            public int m_iLv;
            public int m_iEnh;
        }
        /// <summary>
        /// One element of ps_learn_table: a learned flag and an enh value.
        /// </summary>
        public class CPSkill
        {
            public bool m_bLearn;
            public int m_iEnh;
        }
        public string m_sCharaID;
        public int m_iCharaLv;
        public string m_sCharaImg;
        /// <summary>
        /// Holds a float filled by GetPercent, not by a plain numeric read, so any conversion of
        /// the stored value happens in that helper.
        /// </summary>
        public float m_pAvaterScale;
        public string m_sNormalAttackID;
        public string m_sUsuEffectID;
        public string m_sVoicePackID;
        public int m_iExHp;
        public int m_iExPhyAtk;
        public int m_iExPhyDef;
        public int m_iExSpeAtk;
        public int m_iExSpeDef;
        public CASkill[] m_ASkill;
        public int m_iRSkillLv;
        public int m_iRSkillEnh;
        public int m_iSSkillLv;
        public int m_iSSkillEnh;
        public CPSkill[] m_PSkill;
        public string m_sFragmentID;
        public int m_iFragmentLv;
        public int m_iFragmentRelCount;
        public int m_iGetFriendPoint;
    }

    public class DQuestFixedGuest : CMasterRoot
    {
        static public DQuestFixedGuest m_Instance = new DQuestFixedGuest();

        private Dictionary <string, DQuestFixedGuestData> m_Data = new Dictionary<string, DQuestFixedGuestData>();

        public override void Initialize( JsonNode i_JsonNode )
        {
            // A duplicate ID throws from Add and leaves only the earlier guests loaded.
            m_Data.Clear();
            {
                int l_Count = i_JsonNode.Count;

                for( int l_i = 0; l_i < l_Count; ++l_i )
                {
                    var l_Data = DataInit( i_JsonNode[ l_i ] );

                    m_Data.Add( l_Data.m_sID, l_Data );
                }
            }
            return ;
        }

        private DQuestFixedGuestData DataInit( JsonNode i_JsonNode )
        {
            var l_MasterData = new DQuestFixedGuestData();
            JsonNode l_MasterDataTemp = i_JsonNode;
            JsonNode l_Node = null;
            int l_iCount = 0;
			
            l_MasterData.LoadBase( l_MasterDataTemp );
            l_MasterData.m_sCharaID = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "chara_id" );
            l_MasterData.m_iCharaLv = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "chara_lv" );
            l_MasterData.m_sCharaImg = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "chara_img" );
            // The avatar_scale value goes through GetPercent before it is stored as a float.
            l_MasterData.m_pAvaterScale = SelbeDex.CJsonNodeCtr.GetPercent( l_MasterDataTemp, "avatar_scale" );
            l_MasterData.m_sNormalAttackID = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "nor_atk_id" );
            l_MasterData.m_sUsuEffectID = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "usu_eff_id" );
            l_MasterData.m_sVoicePackID = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "vo_pack_id" );
            l_MasterData.m_iExHp = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "ex_hp" );
            l_MasterData.m_iExPhyAtk = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "ex_phy_atk" );
            l_MasterData.m_iExPhyDef = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "ex_phy_def" );
            l_MasterData.m_iExSpeAtk = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "ex_spe_atk" );
            l_MasterData.m_iExSpeDef = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "ex_spe_def" );

			{
                // The list count sizes m_ASkill, and a count of zero gives an empty array rather
                // than null. Each slot gets a new CASkill filled from the element at the same
                // index.
                string l_ListName = "as_lv_table";
				l_iCount = SelbeDex.CJsonNodeCtr.GetListCount( l_MasterDataTemp, l_ListName );

				l_MasterData.m_ASkill = ( l_iCount == 0 ? new DQuestFixedGuestData.CASkill[0] : new DQuestFixedGuestData.CASkill[ l_iCount ] );

				for( int i = 0; i < l_iCount; ++i )
				{
					l_MasterData.m_ASkill[ i ] = new DQuestFixedGuestData.CASkill();

					l_Node = l_MasterDataTemp[ l_ListName ][ i ];

					l_MasterData.m_ASkill[ i ].m_iLv = SelbeDex.CJsonNodeCtr.GetInt( l_Node, "as_lv" );
					l_MasterData.m_ASkill[ i ].m_iEnh = SelbeDex.CJsonNodeCtr.GetInt( l_Node, "as_enh" );
				}
			}

            // The rs and ss skills are single level and enh pairs read directly, not lists like
            // the as and ps skills.
            l_MasterData.m_iRSkillLv = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "rs_lv" );
            l_MasterData.m_iRSkillEnh = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "rs_enh" );
            l_MasterData.m_iSSkillLv = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "ss_lv" );
            l_MasterData.m_iSSkillEnh = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "ss_enh" );

			{
                // Same pattern as the as list. l_iCount and l_Node are reused, and zero entries
                // give an empty m_PSkill.
                string l_ListName = "ps_learn_table";
				l_iCount = SelbeDex.CJsonNodeCtr.GetListCount( l_MasterDataTemp, l_ListName );

				l_MasterData.m_PSkill = ( l_iCount == 0 ? new DQuestFixedGuestData.CPSkill[0] : new DQuestFixedGuestData.CPSkill[ l_iCount ] );

				for( int i = 0; i < l_iCount; ++i )
				{
					l_MasterData.m_PSkill[ i ] = new DQuestFixedGuestData.CPSkill();

					l_Node = l_MasterDataTemp[ l_ListName ][ i ];

					l_MasterData.m_PSkill[ i ].m_bLearn = SelbeDex.CJsonNodeCtr.GetBool( l_Node, "ps_learn" );
					l_MasterData.m_PSkill[ i ].m_iEnh = SelbeDex.CJsonNodeCtr.GetInt( l_Node, "ps_enh" );
				}
			}

            // The fragment fields are filled from keys spelled flagm_, and the friend point from
            // gein_frnd_pt.
            l_MasterData.m_sFragmentID = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "flagm_id" );
            l_MasterData.m_iFragmentLv = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "flagm_lv" );
            l_MasterData.m_iFragmentRelCount = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "flagm_rel_cnt" );
            l_MasterData.m_iGetFriendPoint = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "gein_frnd_pt" );

            return l_MasterData;
        }

        /// <summary>
        /// Returns null for a missing instance or an unknown ID; a null ID throws from TryGetValue.
        /// </summary>
        static public DQuestFixedGuestData GetData( string i_ID )
        {
			if( m_Instance == null )
			{
				return null;
			}

			DQuestFixedGuestData l_Data = null;

            m_Instance.m_Data.TryGetValue( i_ID, out l_Data );

            return l_Data;
        }
	}
}
