/*
 * Loads records keyed by ID, each holding one string read from btl_start_eff. Initialize clears
 * the table and adds each JSON array element under its ID, throwing on a duplicate ID. GetData
 * returns the record, or null when the instance is missing or the ID is unknown.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    public class DQuestBattleTypeDirData : CMasterDataBase
    {
        public string m_sBtlStartEff;
    }

    public class DQuestBattleTypeDir : CMasterRoot
    {
        static public DQuestBattleTypeDir m_Instance = new DQuestBattleTypeDir();

        private Dictionary <string, DQuestBattleTypeDirData> m_Data = new Dictionary<string, DQuestBattleTypeDirData>();

        public override void Initialize( JsonNode i_JsonNode )
        {
            // Clearing first makes a repeat load replace, not merge.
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

        private DQuestBattleTypeDirData DataInit( JsonNode i_JsonNode )
        {
            var l_MasterData = new DQuestBattleTypeDirData();
            JsonNode l_MasterDataTemp = i_JsonNode;
			
            l_MasterData.LoadBase( l_MasterDataTemp );
            l_MasterData.m_sBtlStartEff = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "btl_start_eff" );

            return l_MasterData;
        }

        /// <summary>
        /// A null ID throws from TryGetValue.
        /// </summary>
        static public DQuestBattleTypeDirData GetData( string i_ID )
        {
			if( m_Instance == null )
			{
				return null;
			}

			DQuestBattleTypeDirData l_Data = null;

            m_Instance.m_Data.TryGetValue( i_ID, out l_Data );

            return l_Data;
        }
	}
}
