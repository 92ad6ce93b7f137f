/*
 * Loads fixed party records keyed by ID. Each record turns its frame_slct_table list into an array
 * of CParty entries, each pairing a frame_slct string with a qst_fix_chara string. Initialize
 * clears the table and refills it from a JSON array, throwing on a duplicate ID. GetData returns
 * one record, or null when the instance is missing or the ID is unknown.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    public class DQuestFixedPartyData : CMasterDataBase
    {
        /// <summary>
        /// One element of frame_slct_table; both values are kept as raw strings.
        /// </summary>
        public class CParty
        {
            public string m_sFrameSelect;
            public string m_sCharacter;
        }
        /// <summary>
        /// Has the same length and order as frame_slct_table, and is empty rather than null when
        /// the list has no elements.
        /// </summary>
        public CParty[] m_Party;
    }

    public class DQuestFixedParty : CMasterRoot
    {
        static public DQuestFixedParty m_Instance = new DQuestFixedParty();

        private Dictionary <string, DQuestFixedPartyData> m_Data = new Dictionary<string, DQuestFixedPartyData>();

        public override void Initialize( JsonNode i_JsonNode )
        {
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

        private DQuestFixedPartyData DataInit( JsonNode i_JsonNode )
        {
            var l_MasterData = new DQuestFixedPartyData();
            JsonNode l_MasterDataTemp = i_JsonNode;
            JsonNode l_Node = null;
            int l_iCount = 0;
			
            l_MasterData.LoadBase( l_MasterDataTemp );

			{
                // The list count sizes the array, and each slot is newly allocated and filled from
                // the element at the same index.
                string l_ListName = "frame_slct_table";
				l_iCount = SelbeDex.CJsonNodeCtr.GetListCount( l_MasterDataTemp, l_ListName );

				l_MasterData.m_Party = ( l_iCount == 0 ? new DQuestFixedPartyData.CParty[0] : new DQuestFixedPartyData.CParty[ l_iCount ] );

				for( int i = 0; i < l_iCount; ++i )
				{
					l_MasterData.m_Party[ i ] = new DQuestFixedPartyData.CParty();

					l_Node = l_MasterDataTemp[ l_ListName ][ i ];

					l_MasterData.m_Party[ i ].m_sFrameSelect = SelbeDex.CJsonNodeCtr.GetString( l_Node, "frame_slct" );
					// m_sCharacter is filled from the qst_fix_chara key, not one named after the
					// field.
					l_MasterData.m_Party[ i ].m_sCharacter = SelbeDex.CJsonNodeCtr.GetString( l_Node, "qst_fix_chara" );
				}
			}

            return l_MasterData;
        }

        /// <summary>
        /// A null ID throws from TryGetValue instead of returning null.
        /// </summary>
        static public DQuestFixedPartyData GetData( string i_ID )
        {
			if( m_Instance == null )
			{
				return null;
			}

			DQuestFixedPartyData l_Data = null;

            m_Instance.m_Data.TryGetValue( i_ID, out l_Data );

            return l_Data;
        }
	}
}
