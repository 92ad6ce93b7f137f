/*
 * Holds the total login bonus reward records in a static table keyed by ID, each built by the
 * shared DLoginBonusRewardData.DataInit. Initialize rebuilds the table from a JSON array. GetData
 * returns null for an unknown ID.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    public class DLoginBonusTotal : CMasterRoot
    {
        public static DLoginBonusTotal m_Instance = new DLoginBonusTotal();

        private Dictionary<string, DLoginBonusRewardData> m_Data = new Dictionary<string, DLoginBonusRewardData>();

        // 初期化
        public override void Initialize( JsonNode i_JsonNode )
        {
            m_Data.Clear();

            // データの登録
            int iCnt = i_JsonNode.Count;
            for ( int i = 0; i < iCnt; i++ )
            {
                DLoginBonusRewardData Data = DLoginBonusRewardData.DataInit( i_JsonNode[i] );
                // A repeated or null ID throws here, leaving the cleared table partly refilled.
                m_Data.Add( Data.m_sID, Data );
            }
        }

        // データの取得
        public static DLoginBonusRewardData GetData( string i_ID )
        {
            if ( m_Instance == null ) { return null; }

            DLoginBonusRewardData data;
            m_Instance.m_Data.TryGetValue( i_ID, out data );

            return data;
        }
    }
}
