/*
 * Loads enemy action change records keyed by ID. Each record's target_table list becomes an array
 * of CContents entries, each holding five raw strings. Initialize clears and rebuilds the table,
 * and GetData looks up one record by ID. No value is parsed or validated at load time, so any
 * interpretation of the strings is left to the code that reads them.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    public class DQuestBattleEnemyActChangeData : CMasterDataBase
    {
        /// <summary>
        /// One element of target_table. All five values stay as strings exactly as GetString
        /// returned them.
        /// </summary>
        public class CContents
        {
            public string m_sTraget;
            public string m_sType;
            public string m_sDataType;
            public string m_sValue;
            public string m_sRange;
        }
        /// <summary>
        /// Has the same length and order as target_table in the source element.
        /// </summary>
        public CContents[] m_Contents;
    }

    public class DQuestBattleEnemyActChange : CMasterRoot
    {
        static public DQuestBattleEnemyActChange m_Instance = new DQuestBattleEnemyActChange();

        private Dictionary <string, DQuestBattleEnemyActChangeData> m_Data = new Dictionary<string, DQuestBattleEnemyActChangeData>();

        public override void Initialize( JsonNode i_JsonNode )
        {
            // Clearing first makes a repeat Initialize replace earlier records. A duplicate ID
            // throws from Add partway through the loop.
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

        private DQuestBattleEnemyActChangeData DataInit( JsonNode i_JsonNode )
        {
            var l_MasterData = new DQuestBattleEnemyActChangeData();
            JsonNode l_MasterDataTemp = i_JsonNode;
            JsonNode l_Node = null;
            int l_iCount = 0;
			
            l_MasterData.LoadBase( l_MasterDataTemp );

			{
                // The list count sizes m_Contents, and a count of zero gives an empty array rather
                // than null. Each slot is newly allocated before its fields are read, so no entry
                // is shared between slots.
                string l_ListName = "target_table";
				l_iCount = SelbeDex.CJsonNodeCtr.GetListCount( l_MasterDataTemp, l_ListName );

				l_MasterData.m_Contents = ( l_iCount == 0 ? new DQuestBattleEnemyActChangeData.CContents[0] : new DQuestBattleEnemyActChangeData.CContents[ l_iCount ] );

				for( int i = 0; i < l_iCount; ++i )
				{
					l_MasterData.m_Contents[ i ] = new DQuestBattleEnemyActChangeData.CContents();

					l_Node = l_MasterDataTemp[ l_ListName ][ i ];

					l_MasterData.m_Contents[ i ].m_sTraget = SelbeDex.CJsonNodeCtr.GetString( l_Node, "target" );
					l_MasterData.m_Contents[ i ].m_sType = SelbeDex.CJsonNodeCtr.GetString( l_Node, "type" );
					// m_sDataType is filled from the key spelled deta_type.
					l_MasterData.m_Contents[ i ].m_sDataType = SelbeDex.CJsonNodeCtr.GetString( l_Node, "deta_type" );
					l_MasterData.m_Contents[ i ].m_sValue = SelbeDex.CJsonNodeCtr.GetString( l_Node, "value" );
					l_MasterData.m_Contents[ i ].m_sRange = SelbeDex.CJsonNodeCtr.GetString( l_Node, "range" );
				}
			}

            return l_MasterData;
        }

        /// <summary>
        /// Returns null when the instance is missing or the ID is absent; a null ID throws from
        /// TryGetValue.
        /// </summary>
        static public DQuestBattleEnemyActChangeData GetData( string i_ID )
        {
			if( m_Instance == null )
			{
				return null;
			}

			DQuestBattleEnemyActChangeData l_Data = null;

            m_Instance.m_Data.TryGetValue( i_ID, out l_Data );

            return l_Data;
        }
	}
}
