/*
 * Loads voice actor master records from a JSON array into a static table keyed by ID and answers
 * lookups from it. Initialize clears the table and adds one DVoiceActorData per element, with the
 * text read from voice_actor. GetData returns null for an unknown ID, unlike the author and
 * illustrator lookups, which return an empty placeholder.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    // データ
    public class DVoiceActorData : CMasterDataBase
    {
        public string m_sVoiceActor;		// 声優テキスト
	}

    public class DVoiceActor : CMasterRoot
    {
        public static DVoiceActor m_Instance = new DVoiceActor();

        // データ
        private Dictionary<string, DVoiceActorData> m_Data = new Dictionary<string, DVoiceActorData>();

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
                DVoiceActorData Data = DataInit( i_JsonNode[i] );
                // Add throws on a repeated or null ID, and earlier records stay loaded in the
                // cleared table.
                m_Data.Add( Data.m_sID, Data );
            }
        }

        /// <summary>
        /// データ初期化
        /// </summary>
        private DVoiceActorData DataInit( JsonNode i_JsonNode )
        {
            DVoiceActorData Data = new DVoiceActorData();
            JsonNode pJsonNode = i_JsonNode;

            // 基底クラスの読込
            Data.LoadBase( pJsonNode );

            Data.m_sVoiceActor = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "voice_actor" );

            return Data;
        }

        /// <summary>
        /// データの取得
        /// </summary>
        public static DVoiceActorData GetData( string i_ID )
        {
            if( m_Instance == null ){ return null; }

            DVoiceActorData data;
            // A miss leaves data null, so callers must check the result; a null i_ID throws.
            m_Instance.m_Data.TryGetValue( i_ID, out data );

            return data;
        }
    }
}
