/*
 * Loads illustrator master records from a JSON array into a static table keyed by ID and answers
 * lookups from it. Initialize clears the table and adds one DIllustratorData per element, filled
 * by DataInit from the base fields and ill_name. While the singleton exists, GetData does not
 * return null for an unknown ID; it returns a new record with an empty name.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    // データ
    public class DIllustratorData : CMasterDataBase
    {
	    public string m_sIllName;		// イラストレータテキスト
    }

    public class DIllustrator : CMasterRoot
    {
        public static DIllustrator m_Instance = new DIllustrator();

        // データ
        private Dictionary<string, DIllustratorData> m_Data = new Dictionary<string, DIllustratorData>();

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize( JsonNode i_JsonNode )
        {
            m_Data.Clear();

            // データの登録
            int iCnt = i_JsonNode.Count;
            for ( int i = 0; i < iCnt; i++ )
            {
                DIllustratorData Data = DataInit( i_JsonNode[i] );
                // Throws on a repeated or null ID. The table was already cleared, so it is left
                // holding only the earlier records.
                m_Data.Add( Data.m_sID, Data );
            }
        }

        /// <summary>
        /// データ初期化
        /// </summary>
        private DIllustratorData DataInit( JsonNode i_JsonNode )
        {
            DIllustratorData Data = new DIllustratorData();
            JsonNode pJsonNode = i_JsonNode;

            // 基底クラスの読込
            Data.LoadBase( pJsonNode );

            Data.m_sIllName = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "ill_name" );

            return Data;
        }

        /// <summary>
        /// データの取得
        /// </summary>
        public static DIllustratorData GetData( string i_ID )
        {
            if( m_Instance == null ){ return null; }

            DIllustratorData data;
            // TryGetValue throws ArgumentNullException for a null i_ID, so the fallback below
            // covers only IDs that are absent.
            if( !m_Instance.m_Data.TryGetValue( i_ID, out data ) )
            {
				// The fallback record is not added to the table, so each miss builds a new object
				// with an empty name and an unset ID.
				data = new DIllustratorData() { m_sIllName = "" };
			}

            return data;
        }
    }
}
