/*
 * Loads author master records from a JSON array into a static table keyed by ID and answers
 * lookups from it. Initialize must run before GetData can find anything. It empties the table,
 * builds one DAuthourData per element through DataInit and stores each under its inherited m_sID.
 * While the singleton exists, GetData does not return null for an unknown ID; it returns a fresh
 * record whose author text is empty.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    // データ
    public class DAuthourData : CMasterDataBase
    {
	    public string m_sAuthor;		// authorテキスト
	}

    public class DAuthour : CMasterRoot
    {
        /// <summary>
        /// Public and writable, so GetData checks it for null before touching the table.
        /// </summary>
        public static DAuthour m_Instance = new DAuthour();

        // データ
        private Dictionary<string, DAuthourData> m_Data = new Dictionary<string, DAuthourData>();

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
                DAuthourData Data = DataInit( i_JsonNode[i] );
                // Dictionary.Add throws on a repeated or null ID. Because the table was cleared
                // first, such a throw leaves only the records before it loaded.
                m_Data.Add( Data.m_sID, Data );
            }
        }

        /// <summary>
        /// データ初期化
        /// </summary>
        private DAuthourData DataInit( JsonNode i_JsonNode )
        {
            DAuthourData Data = new DAuthourData();
            JsonNode pJsonNode = i_JsonNode;

            // 基底クラスの読込
            Data.LoadBase( pJsonNode );

            Data.m_sAuthor = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "author" );

            return Data;
        }

        /// <summary>
        /// データの取得
        /// </summary>
        public static DAuthourData GetData( string i_ID )
        {
            if( m_Instance == null ){ return null; }

            DAuthourData data;
            if( !m_Instance.m_Data.TryGetValue( i_ID, out data ) )
            {
				// The placeholder is not stored, so each miss allocates a new one. Its inherited
				// ID fields stay unset.
				data = new DAuthourData() { m_sAuthor = "" };
			}

            return data;
        }
    }
}
