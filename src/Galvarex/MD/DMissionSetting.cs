/*
 * Parses mission setting master records from a JSON array into a static table keyed by ID.
 * Initialize clears the table and calls DataInit for each element. DataInit copies the base
 * fields, then the reward group, display period, condition IDs, colour choice, text and
 * transition, all as strings. GetData returns the record, or null for an unknown ID.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    // データ
    public class DMissionSettingData : CMasterDataBase
    {
        public string m_sRewardID;			// 報酬グループID
        /// <summary>
        /// Display start and end are kept as unparsed strings from mis_sd and mis_ed.
        /// </summary>
        public string m_sMisStartDate;		// 表示開始日時
        public string m_sMisEndDate;		// 表示終了日時
        /// <summary>
        /// The display, release and clear conditions are stored as the raw strings read; nothing
        /// here looks them up.
        /// </summary>
        public string m_sMisDispCond;		// 表示条件
        public string m_sMisRelCond;		// リリース条件
        public string m_sClearCond;			// クリア条件
        public string m_sBgColorSelect;		// 背景カラーセレクト
        public string m_sMisTxt;			// 表示文言
        public string m_sTransition;		// トランジション
	}

    public class DMissionSetting : CMasterRoot
    {
        public static DMissionSetting m_Instance = new DMissionSetting();

        // データ
        private Dictionary<string, DMissionSettingData> m_Data = new Dictionary<string, DMissionSettingData>();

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
                DMissionSettingData Data = DataInit( i_JsonNode[i] );
                // A repeated or null ID makes Add throw, leaving the table partly refilled.
                m_Data.Add( Data.m_sID, Data );
            }
        }

        /// <summary>
        /// データ初期化
        /// </summary>
        private DMissionSettingData DataInit( JsonNode i_JsonNode )
        {
            DMissionSettingData Data = new DMissionSettingData();
            JsonNode pJsonNode = i_JsonNode;

            // 基底クラスの読込
            Data.LoadBase( pJsonNode );

            // Each field comes from its own key, so reordering these reads changes nothing.
            Data.m_sRewardID        = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "rwd_id" );
            Data.m_sMisStartDate    = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "mis_sd" );
            Data.m_sMisEndDate      = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "mis_ed" );
            Data.m_sMisDispCond     = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "mis_disp_cond" );
            Data.m_sMisRelCond      = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "mis_rel_cond" );
            Data.m_sClearCond       = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "mis_clr_cond" );
            Data.m_sBgColorSelect   = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "bg_color_slct" );
            Data.m_sMisTxt          = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "mis_txt" );
            Data.m_sTransition      = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "transition" );

            return Data;
        }

        /// <summary>
        /// データの取得
        /// </summary>
        public static DMissionSettingData GetData( string i_ID )
        {
            if( m_Instance == null ){ return null; }

            DMissionSettingData data;
            // TryGetValue leaves data null on a miss, and that null is returned.
            m_Instance.m_Data.TryGetValue( i_ID, out data );

            return data;
        }
    }
}
