/*
 * Loads grid position records keyed by ID, each holding two integer coordinates read from x_axis
 * and z_axis. Initialize rebuilds the table from a JSON array, and GetData returns one record, or
 * null when the instance is missing or the ID is unknown.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    public class DQuestBattleGridPositionData : CMasterDataBase
    {
        /// <summary>
        /// Only the x and z axes are stored; there is no third coordinate field.
        /// </summary>
        public int m_iXAxis;
        public int m_iZAxis;
    }

    public class DQuestBattleGridPosition : CMasterRoot
    {
        static public DQuestBattleGridPosition m_Instance = new DQuestBattleGridPosition();

        private Dictionary <string, DQuestBattleGridPositionData> m_Data = new Dictionary<string, DQuestBattleGridPositionData>();

        public override void Initialize( JsonNode i_JsonNode )
        {
            // Clearing first makes reloading replace old positions. A duplicate ID throws from Add
            // partway through.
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

        private DQuestBattleGridPositionData DataInit( JsonNode i_JsonNode )
        {
            var l_MasterData = new DQuestBattleGridPositionData();
            JsonNode l_MasterDataTemp = i_JsonNode;
			
            l_MasterData.LoadBase( l_MasterDataTemp );
            l_MasterData.m_iXAxis = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "x_axis" );
            l_MasterData.m_iZAxis = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "z_axis" );

            return l_MasterData;
        }

        /// <summary>
        /// A null ID throws from TryGetValue.
        /// </summary>
        static public DQuestBattleGridPositionData GetData( string i_ID )
        {
			if( m_Instance == null )
			{
				return null;
			}

			DQuestBattleGridPositionData l_Data = null;

            m_Instance.m_Data.TryGetValue( i_ID, out l_Data );

            return l_Data;
        }
	}
}
