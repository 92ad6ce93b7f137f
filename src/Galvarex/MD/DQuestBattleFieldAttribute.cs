/*
 * Loads field attribute records keyed by ID, each holding a single string read from the
 * field_attri key. Initialize clears the table and refills it from a JSON array. GetData returns
 * the record for an ID, or null when none is loaded.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    public class DQuestBattleFieldAttributeData : CMasterDataBase
    {
        /// <summary>
        /// m_sFieldAttr is filled from the key spelled field_attri.
        /// </summary>
        public string m_sFieldAttr;
    }

    public class DQuestBattleFieldAttribute : CMasterRoot
    {
        static public DQuestBattleFieldAttribute m_Instance = new DQuestBattleFieldAttribute();

        private Dictionary <string, DQuestBattleFieldAttributeData> m_Data = new Dictionary<string, DQuestBattleFieldAttributeData>();

        public override void Initialize( JsonNode i_JsonNode )
        {
            // Because the table is cleared first, a second Initialize drops everything from the
            // first. A duplicate ID throws from Add.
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

        private DQuestBattleFieldAttributeData DataInit( JsonNode i_JsonNode )
        {
            var l_MasterData = new DQuestBattleFieldAttributeData();
            JsonNode l_MasterDataTemp = i_JsonNode;
			
            l_MasterData.LoadBase( l_MasterDataTemp );
            l_MasterData.m_sFieldAttr = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "field_attri" );

            return l_MasterData;
        }

        /// <summary>
        /// A null ID throws from TryGetValue.
        /// </summary>
        static public DQuestBattleFieldAttributeData GetData( string i_ID )
        {
			if( m_Instance == null )
			{
				return null;
			}

			DQuestBattleFieldAttributeData l_Data = null;

            m_Instance.m_Data.TryGetValue( i_ID, out l_Data );

            return l_Data;
        }
	}
}
