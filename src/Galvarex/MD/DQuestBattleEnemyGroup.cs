/*
 * Loads enemy group rows, each keyed by its own ID and carrying the group ID it belongs to. A row
 * also holds an enemy ID, the arr_wt and arr_lim integers, and a list of drop table IDs. GetData
 * fetches one row by its own ID. GetEnemyGroupData gathers all rows that share a group ID by
 * scanning the whole table, because the dictionary is not keyed by group.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    public class DQuestBattleEnemyGroupData : CMasterDataBase
    {
        /// <summary>
        /// Several rows can share this value. It is not the dictionary key, so finding rows by it
        /// needs the scan in GetEnemyGroupData.
        /// </summary>
        public string m_sEnemyGroupID;
        public string m_sEnemyID;
        public int m_iArrWt;
        public int m_iArrlim;
        public string[] m_sDropTableID;
    }

    public class DQuestBattleEnemyGroup : CMasterRoot
    {
        static public DQuestBattleEnemyGroup m_Instance = new DQuestBattleEnemyGroup();

        private Dictionary <string, DQuestBattleEnemyGroupData> m_Data = new Dictionary<string, DQuestBattleEnemyGroupData>();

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

        private DQuestBattleEnemyGroupData DataInit( JsonNode i_JsonNode )
        {
            var l_MasterData = new DQuestBattleEnemyGroupData();
            JsonNode l_MasterDataTemp = i_JsonNode;
			
            l_MasterData.LoadBase( l_MasterDataTemp );
            l_MasterData.m_sEnemyGroupID = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "enemy_gr_id" );
            l_MasterData.m_sEnemyID = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "enemy_id" );
            l_MasterData.m_iArrWt = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "arr_wt" );
            // m_iArrlim is filled from the arr_lim key.
            l_MasterData.m_iArrlim = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "arr_lim" );
            // drop_tab_id_table becomes a string array, which allows more than one drop table per
            // row.
            l_MasterData.m_sDropTableID = SelbeDex.CJsonNodeCtr.GetStringList( l_MasterDataTemp, "drop_tab_id_table" );

            return l_MasterData;
        }

        static public DQuestBattleEnemyGroupData GetData( string i_ID )
        {
			if( m_Instance == null )
			{
				return null;
			}

			DQuestBattleEnemyGroupData l_Data = null;

            m_Instance.m_Data.TryGetValue( i_ID, out l_Data );

            return l_Data;
        }

        /// <summary>
        /// Builds a new list on each call. The result is empty when no row matches and null only
        /// when the instance is missing. The cost grows with the whole table, not with the group
        /// size. The order follows dictionary enumeration, which Dictionary does not guarantee.
        /// </summary>
        static public System.Collections.Generic.IReadOnlyList<DQuestBattleEnemyGroupData> GetEnemyGroupData( string i_EnemyGrID )
        {
			if( m_Instance == null )
			{
				return null;
			}

            List<DQuestBattleEnemyGroupData> l_list = new List<DQuestBattleEnemyGroupData>();

            foreach( var d in m_Instance.m_Data )
            {
                // String == compares ordinally and is case-sensitive, so "G1" does not match "g1".
                // A null argument matches only rows whose group ID is null.
                if( d.Value.m_sEnemyGroupID == i_EnemyGrID )
                {
                    l_list.Add( d.Value );
                }
            }

            return l_list;
        }
    }
}
