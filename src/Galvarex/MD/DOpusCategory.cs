/*
 * Parses opus category master records from a JSON array into a static table keyed by ID.
 * Initialize clears the table and adds one DOpusCategoryData per element, with category, sort and
 * sort hash read as strings. GetData(string) returns one record, or null for an unknown ID.
 * GetData() hands out the whole table.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    // データ
    public class DOpusCategoryData : CMasterDataBase
    {
	    public string m_sOpusCategory;	// カテゴリ
	    public string m_sSort;			// ソート
	    /// <summary>
	    /// Kept as the raw string from sort_hash. Nothing here computes or checks it against
	    /// m_sSort.
	    /// </summary>
	    public string m_sSortHash;		// ソートハッシュ
	}

    public class DOpusCategory : CMasterRoot
    {
        public static DOpusCategory m_Instance = new DOpusCategory();

        // データ
        private Dictionary<string, DOpusCategoryData> m_Data = new Dictionary<string, DOpusCategoryData>();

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
                DOpusCategoryData Data = DataInit( i_JsonNode[i] );
                // Add throws on a repeated or null ID, and the table stays partly filled.
                m_Data.Add( Data.m_sID, Data );
            }
        }

        /// <summary>
        /// データ初期化
        /// </summary>
        private DOpusCategoryData DataInit( JsonNode i_JsonNode )
        {
            DOpusCategoryData Data = new DOpusCategoryData();
            JsonNode pJsonNode = i_JsonNode;

            // 基底クラスの読込
            Data.LoadBase( pJsonNode );

            Data.m_sOpusCategory = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "opus_category" );
            Data.m_sSort = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "sort" );
            Data.m_sSortHash = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "sort_hash" );

            return Data;
        }

        /// <summary>
        /// データの取得
        /// </summary>
        public static DOpusCategoryData GetData( string i_ID )
        {
            if( m_Instance == null ){ return null; }

            DOpusCategoryData data;
            m_Instance.m_Data.TryGetValue( i_ID, out data );

            return data;
        }

        /// <summary>
        /// Returns the live table, not a copy, so changes made by a caller alter what
        /// GetData(string) later finds. The null-conditional yields null when m_Instance is null.
        /// </summary>
        public static Dictionary<string, DOpusCategoryData> GetData()
        {
	        return m_Instance?.m_Data;
		}
    }
}
