/*
 * Loads enemy entries, each holding an enemy_size string and a list of enemy param IDs, keyed by
 * record ID. Each entry also records its zero-based position in the source array. Initialize must
 * run before lookups. GetData(string) returns one entry, and GetData() hands back the whole table.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    public class DQuestBattleEnemyData : CMasterDataBase
    {
        /// <summary>
        /// 並び順
        /// </summary>
        public int m_iIndex;
        public string m_sEnemySize;
        public string[] m_sEnemyParamID;
    }

    public class DQuestBattleEnemy : CMasterRoot
    {
        static public DQuestBattleEnemy m_Instance = new DQuestBattleEnemy();

        private Dictionary <string, DQuestBattleEnemyData> m_Data = new Dictionary<string, DQuestBattleEnemyData>();

        public override void Initialize( JsonNode i_JsonNode )
        {
            m_Data.Clear();
            {
                int l_Count = i_JsonNode.Count;

                for( int l_i = 0; l_i < l_Count; ++l_i )
                {
                    var l_Data = DataInit( i_JsonNode[ l_i ] );

                    // The index is set after DataInit, from the loop counter. It is therefore the
                    // position in the JSON array (the third element gets 2), and it survives the
                    // dictionary's lack of a guaranteed enumeration order.
                    l_Data.m_iIndex = l_i;

                    // A duplicate ID throws here and leaves the table partly filled.
                    m_Data.Add( l_Data.m_sID, l_Data );
                }
            }
            return ;
        }

        private DQuestBattleEnemyData DataInit( JsonNode i_JsonNode )
        {
            var l_MasterData = new DQuestBattleEnemyData();
            JsonNode l_MasterDataTemp = i_JsonNode;
			
            l_MasterData.LoadBase( l_MasterDataTemp );
            l_MasterData.m_sEnemySize = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "enemy_size" );
            l_MasterData.m_sEnemyParamID = SelbeDex.CJsonNodeCtr.GetStringList( l_MasterDataTemp, "enemy_param_id_table" );

            return l_MasterData;
        }

        /// <summary>
        /// Returns null for a missing instance or an unknown ID; a null ID throws from TryGetValue.
        /// </summary>
        static public DQuestBattleEnemyData GetData( string i_ID )
        {
			if( m_Instance == null )
			{
				return null;
			}

			DQuestBattleEnemyData l_Data = null;

            m_Instance.m_Data.TryGetValue( i_ID, out l_Data );

            return l_Data;
        }

        /// <summary>
        /// Returns the internal dictionary itself, not a copy. A caller's edits change what every
        /// later lookup sees, and the next Initialize clears it in place.
        /// </summary>
        static public Dictionary<string, DQuestBattleEnemyData> GetData()
        {
			if( m_Instance == null )
			{
				return null;
			}

            return m_Instance.m_Data;
        }
	}
}
