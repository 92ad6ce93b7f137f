/*
 * Parses mission step master records into a static table keyed by ID. Each record holds target and
 * title text plus a list of rewards reached at point thresholds. Initialize clears the table and
 * runs DataInit on each JSON element. DataInit reads the text fields, then one CReward per entry
 * of pt_table in list order. GetData returns the record, or null for an unknown ID.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    // データ
    public class DMissionStepData : CMasterDataBase
    {
        public string m_sTarget;		// 対象
        public string m_sTitleHead;		// タイトル先頭
        public string m_sTitleTail;		// タイトル末尾
        /// <summary>
        /// One entry per pt_table element, in list order; the entry order is not sorted by points
        /// here.
        /// </summary>
        public CReward[] m_Reward;		// 達成時報酬情報

	    public class CReward
	    {
	        public string m_sRewardGroupID;	// 報酬グループID
	        /// <summary>
	        /// Declared long but filled from GetInt, so loaded values stay within int range.
	        /// </summary>
	        public long m_iPoint;			// 進捗度(pt)
		}
    }

    public class DMissionStep : CMasterRoot
    {
        public static DMissionStep m_Instance = new DMissionStep();

        // データ
        private Dictionary<string, DMissionStepData> m_Data = new Dictionary<string, DMissionStepData>();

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
                DMissionStepData Data = DataInit( i_JsonNode[i] );
                // Throws on a repeated or null ID, leaving the cleared table partly filled.
                m_Data.Add( Data.m_sID, Data );
            }
        }

        /// <summary>
        /// データ初期化
        /// </summary>
        private DMissionStepData DataInit( JsonNode i_JsonNode )
        {
            DMissionStepData Data = new DMissionStepData();
            JsonNode pJsonNode = i_JsonNode;
            JsonNode pRewardJsonNode = null;
            int cnt = 0;

            // 基底クラスの読込
            Data.LoadBase( pJsonNode );

            Data.m_sTarget = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "target" );
            Data.m_sTitleHead = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "title_head" );
            Data.m_sTitleTail = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "title_tail" );

            {
                string key = "pt_table";
                pRewardJsonNode = null;
                cnt = SelbeDex.CJsonNodeCtr.GetListCount( pJsonNode, key );
                // With no entries, m_Reward becomes the shared empty array, not null. Otherwise
                // every slot is filled in the loop below.
                Data.m_Reward = 0 == cnt ? System.Array.Empty<DMissionStepData.CReward>() : new DMissionStepData.CReward[cnt];
                for ( int i = 0; i < cnt; i++ )
                {
                    Data.m_Reward[i] = new DMissionStepData.CReward();

                    pRewardJsonNode = pJsonNode[key][i];
                    // pt and rw are read from the same list element, so each threshold stays
                    // paired with its reward group.
                    Data.m_Reward[i].m_iPoint = SelbeDex.CJsonNodeCtr.GetInt( pRewardJsonNode, "pt" );
                    Data.m_Reward[i].m_sRewardGroupID = SelbeDex.CJsonNodeCtr.GetString( pRewardJsonNode, "rw" );
                }
            }

            return Data;
        }

        /// <summary>
        /// データの取得
        /// </summary>
        public static DMissionStepData GetData( string i_ID )
        {
            if( m_Instance == null ){ return null; }

            DMissionStepData data;
            // Returns null for an unknown ID; a null i_ID throws.
            m_Instance.m_Data.TryGetValue( i_ID, out data );

            return data;
        }
    }
}
