/*
 * Loads field records keyed by ID, each with a field_img string and two string lists,
 * field_add_file_table and field_attr_table. Initialize rebuilds the table from a JSON array, and
 * GetData returns one record, or null when the instance is missing or the ID is unknown.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    public class DQuestBattleFieldData : CMasterDataBase
    {
        public string m_sFieldImg;
        /// <summary>
        /// Both list fields are string arrays filled by GetStringList, so one field can carry
        /// several entries.
        /// </summary>
        public string[] m_sFieldAddFile;
        public string[] m_sFieldAttr;
    }

    public class DQuestBattleField : CMasterRoot
    {
        static public DQuestBattleField m_Instance = new DQuestBattleField();

        private Dictionary <string, DQuestBattleFieldData> m_Data = new Dictionary<string, DQuestBattleFieldData>();

        public override void Initialize( JsonNode i_JsonNode )
        {
            // A duplicate ID makes Add throw, leaving only the earlier elements loaded.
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

        private DQuestBattleFieldData DataInit( JsonNode i_JsonNode )
        {
            var l_MasterData = new DQuestBattleFieldData();
            JsonNode l_MasterDataTemp = i_JsonNode;
			
            l_MasterData.LoadBase( l_MasterDataTemp );
            l_MasterData.m_sFieldImg = SelbeDex.CJsonNodeCtr.GetString( l_MasterDataTemp, "field_img" );
            l_MasterData.m_sFieldAddFile = SelbeDex.CJsonNodeCtr.GetStringList( l_MasterDataTemp, "field_add_file_table" );
            l_MasterData.m_sFieldAttr = SelbeDex.CJsonNodeCtr.GetStringList( l_MasterDataTemp, "field_attr_table" );

            return l_MasterData;
        }

        /// <summary>
        /// A null ID throws from TryGetValue instead of returning null.
        /// </summary>
        static public DQuestBattleFieldData GetData( string i_ID )
        {
			if( m_Instance == null )
			{
				return null;
			}

			DQuestBattleFieldData l_Data = null;

            m_Instance.m_Data.TryGetValue( i_ID, out l_Data );

            return l_Data;
        }
	}
}
