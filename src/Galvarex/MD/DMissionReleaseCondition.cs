/*
 * Parses mission release condition records into a static table keyed by ID. Each record holds
 * point-scoring conditions and the total needed. Initialize clears the table and runs DataInit on
 * each JSON element. DataInit reads the check timing, counter and total, then builds one CCond per
 * point_table entry in list order. GetData returns the record, or null for an unknown ID.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    // データ
    public class DMissionReleaseConditionData : CMasterDataBase
    {
	    /// <summary>
	    /// Has the same fields as DMissionConditionData.CCond but is a separate nested type, so
	    /// values of one cannot be assigned to the other.
	    /// </summary>
	    public class CCond
	    {
	        public int m_iPoint;				// 条件毎付与pt
	        public string m_sType;          	// 条件判定処理指示
	        public string m_sValidate;			// 条件判定法指示
	        public string m_sArg1;				// 条件判定用設定値1
	        public string m_sArg2;				// 条件判定用設定値2
	        public string m_sArg3;				// 条件判定用設定値3
	        public string m_sArg4;				// 条件判定用設定値4
	    }

        // データ
        public string m_sCheckTiming;			// クリアチェックのタイミング
        /// <summary>
        /// Stored exactly as GetInt returns it from check_counter.
        /// </summary>
        public int m_iCheckCounter;				// チェックカウンタ
        public int m_iTotalPoint;				// 条件クリアに必要なptの総量
        public CCond[] m_Cond;					// 条件
    }

    public class DMissionReleaseCondition : CMasterRoot
    {
        public static DMissionReleaseCondition m_Instance = new DMissionReleaseCondition();

        // データ
        private Dictionary<string, DMissionReleaseConditionData> m_Data = new Dictionary<string, DMissionReleaseConditionData>();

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
                DMissionReleaseConditionData Data = DataInit( i_JsonNode[i] );
                // A repeated or null ID throws here, and the cleared table is left holding only
                // earlier records.
                m_Data.Add( Data.m_sID, Data );
            }
        }

        /// <summary>
        /// データ初期化
        /// </summary>
        private DMissionReleaseConditionData DataInit( JsonNode i_JsonNode )
        {
            DMissionReleaseConditionData Data = new DMissionReleaseConditionData();
            JsonNode pJsonNode = i_JsonNode;
            // Points at the current point_table element during the loop and is reset before the
            // loop starts.
            JsonNode pRewardJsonNode = null;
            int cnt = 0;

            // 基底クラスの読込
            Data.LoadBase( pJsonNode );

            Data.m_sCheckTiming = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "check_timing" );
            Data.m_iCheckCounter = SelbeDex.CJsonNodeCtr.GetInt( pJsonNode, "check_counter" );
            // Not checked against the sum of the m_iPoint values. A total of 10 over conditions
            // worth 3 and 4 loads without complaint.
            Data.m_iTotalPoint = SelbeDex.CJsonNodeCtr.GetInt( pJsonNode, "total_point" );

            {
                string key = "point_table";
                pRewardJsonNode = null;
                cnt = SelbeDex.CJsonNodeCtr.GetListCount( pJsonNode, key );
                // No entries gives the shared empty array, so m_Cond is not null. Otherwise each
                // slot gets a new CCond in the loop before its fields are set.
                Data.m_Cond = 0 == cnt ? System.Array.Empty<DMissionReleaseConditionData.CCond>() : new DMissionReleaseConditionData.CCond[cnt];
                for ( int i = 0; i < cnt; i++ )
                {
                    Data.m_Cond[i] = new DMissionReleaseConditionData.CCond();

                    // i stays below cnt, the count read from the same key, so the index is inside
                    // the list.
                    pRewardJsonNode = pJsonNode[key][i];
                    Data.m_Cond[i].m_iPoint         = SelbeDex.CJsonNodeCtr.GetInt( pRewardJsonNode, "point" );
                    Data.m_Cond[i].m_sType          = SelbeDex.CJsonNodeCtr.GetString( pRewardJsonNode, "type" );
                    Data.m_Cond[i].m_sValidate      = SelbeDex.CJsonNodeCtr.GetString( pRewardJsonNode, "validate" );
                    Data.m_Cond[i].m_sArg1          = SelbeDex.CJsonNodeCtr.GetString( pRewardJsonNode, "arg1" );
                    Data.m_Cond[i].m_sArg2          = SelbeDex.CJsonNodeCtr.GetString( pRewardJsonNode, "arg2" );
                    Data.m_Cond[i].m_sArg3          = SelbeDex.CJsonNodeCtr.GetString( pRewardJsonNode, "arg3" );
                    Data.m_Cond[i].m_sArg4          = SelbeDex.CJsonNodeCtr.GetString( pRewardJsonNode, "arg4" );
                }
            }

            return Data;
        }

        /// <summary>
        /// データの取得
        /// </summary>
        public static DMissionReleaseConditionData GetData( string i_ID )
        {
            if( m_Instance == null ){ return null; }

            DMissionReleaseConditionData data;
            // Returns null for an unknown ID. TryGetValue throws ArgumentNullException if i_ID is
            // null.
            m_Instance.m_Data.TryGetValue( i_ID, out data );

            return data;
        }
    }
}
