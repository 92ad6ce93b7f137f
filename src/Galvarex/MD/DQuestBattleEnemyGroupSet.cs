/*
 * Loads records that each hold four gpos ID strings and an enemy_arr_cnt integer, keyed by record
 * ID. Initialize clears the table and adds each array element under its ID, throwing on a
 * duplicate ID. GetData returns the matching record, or null when the instance is missing or the
 * ID is unknown.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    public class DQuestBattleEnemyGroupSetData : CMasterDataBase
    {
        /// <summary>
        /// The four slots are separate fields rather than an array, so the count is fixed at four.
        /// They are filled from gpos_id_1 through gpos_id_4 in that order.
        /// </summary>
        public string m_sGposID1;
        public string m_sGposID2;
        public string m_sGposID3;
        public string m_sGposID4;
        /// <summary>
        /// Read independently of the four ID fields. Nothing here checks it against how many of
        /// them are set.
        /// </summary>
        public int m_iEnemyArrCnt;
    }

    public class DQuestBattleEnemyGroupSet : CMasterRoot
    {
        static public DQuestBattleEnemyGroupSet m_Instance = new DQuestBattleEnemyGroupSet();

        private Dictionary <string, DQuestBattleEnemyGroupSetData> m_Data = new Dictionary<string, DQuestBattleEnemyGroupSetData>();

        public override void Initialize( JsonNode i_JsonNode )
        {
            // Clearing first makes a repeat load replace the previous records instead of adding to
            // them.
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

        private DQuestBattleEnemyGroupSetData DataInit( JsonNode i_JsonNode )
        {
            var l_MasterData = new DQuestBattleEnemyGroupSetData();
            JsonNode l_MasterDataTemp = i_JsonNode;
			
            l_MasterData.LoadBase( l_MasterDataTemp );
            l_MasterData.m_sGposID1 = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "gpos_id_1" );
            l_MasterData.m_sGposID2 = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "gpos_id_2" );
            l_MasterData.m_sGposID3 = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "gpos_id_3" );
            l_MasterData.m_sGposID4 = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "gpos_id_4" );
            l_MasterData.m_iEnemyArrCnt = SelbeDex.CJsonNodeCtr.GetInt( l_MasterDataTemp, "enemy_arr_cnt" );

            return l_MasterData;
        }

        /// <summary>
        /// A null ID throws from TryGetValue, and an unknown ID returns null.
        /// </summary>
        static public DQuestBattleEnemyGroupSetData GetData( string i_ID )
        {
			if( m_Instance == null )
			{
				return null;
			}

			DQuestBattleEnemyGroupSetData l_Data = null;

            m_Instance.m_Data.TryGetValue( i_ID, out l_Data );

            return l_Data;
        }
	}
}
