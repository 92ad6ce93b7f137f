/*
 * Parses mission group master records from a JSON array into a static table keyed by ID.
 * Initialize clears the table and runs DataInit on each element. DataInit copies the base fields,
 * then the group name, priority, display flags, period, reset settings, images, related IDs and
 * release condition. Finally it collects the mission IDs from mis_id_table in list order. Dates
 * and reference IDs stay as raw strings. GetData returns the record, or null for an unknown ID.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    // データ
    public class DMissionGroupData : CMasterDataBase
    {
        public string m_sName;          // グループ名
        public int m_iPriority;         // グループ優先度
        public string m_sFormat;        // ミッションタイプを表すid
        public bool m_bAfterDisp;       // 完了後表示フラグ
        public bool m_bBadge;           // バッジ表示フラグ
        /// <summary>
        /// Despite the s prefix this holds an int, read with GetInt from bge_disp_prd.
        /// </summary>
        public int m_sBadgeDispPrd;     // バッジ表示期間
        /// <summary>
        /// Start and end dates stay as unparsed strings, with no format or ordering check here.
        /// </summary>
        public string m_sStartDate;     // グループ開始日時
        public string m_sEndDate;       // グループ終了日時
        public int m_iBuffer;           // 日付変更に使用するバッファ量
        public string m_sTimeZone;      // 日付変更に使用するタイムゾーン
        public string m_sWeekly;        // 日付変更に使用するウィークリーリセット日id
        public string m_sCompRwd;       // 全クリア報酬
        /// <summary>
        /// Filled from the mis_info key.
        /// </summary>
        public string m_sMissioInformationID;
        public string m_sInfoImg;
        public string m_sMainImg;
        public string m_sBannerImg;
        public string m_sCharaID;
        public string m_sHeroineID;
        public string m_sReleaseCond;
        /// <summary>
        /// Mission IDs from mis_id_table in list order. An empty table gives a zero-length array,
        /// not null.
        /// </summary>
        public string[] m_sMissionID;
    }

    public class DMissionGroup : CMasterRoot
    {
        public static DMissionGroup m_Instance = new DMissionGroup();

        // データ
        private Dictionary<string, DMissionGroupData> m_Data = new Dictionary<string, DMissionGroupData>();

        // 初期化
        public override void Initialize( JsonNode i_JsonNode )
        {
            m_Data.Clear();

            // データの登録
            int iCnt = i_JsonNode.Count;
            for ( int i = 0; i < iCnt; i++ )
            {
                DMissionGroupData Data = DataInit( i_JsonNode[i] );
                // A repeated or null ID makes Add throw, leaving the table partly filled.
                m_Data.Add( Data.m_sID, Data );
            }
        }

        // データ初期化
        private DMissionGroupData DataInit( JsonNode i_JsonNode )
        {
            DMissionGroupData Data = new DMissionGroupData();
            JsonNode pJsonNode = i_JsonNode;

            // 基底クラスの読込
            Data.LoadBase( pJsonNode );

            Data.m_sName            = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "mis_gr_name" );
            Data.m_iPriority        = SelbeDex.CJsonNodeCtr.GetInt   ( pJsonNode, "mis_priority" );
            Data.m_sFormat          = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "mis_format" );
            Data.m_bAfterDisp       = SelbeDex.CJsonNodeCtr.GetBool  ( pJsonNode, "after_disp" );
            Data.m_bBadge           = SelbeDex.CJsonNodeCtr.GetBool  ( pJsonNode, "bge" );
            Data.m_sBadgeDispPrd    = SelbeDex.CJsonNodeCtr.GetInt   ( pJsonNode, "bge_disp_prd" );
            Data.m_sStartDate       = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "mis_gr_sd" );
            Data.m_sEndDate         = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "mis_gr_ed" );
            Data.m_iBuffer          = SelbeDex.CJsonNodeCtr.GetInt   ( pJsonNode, "buffer" );
            Data.m_sTimeZone        = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "mis_gr_tz" );
            Data.m_sWeekly          = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "mis_gr_weekly" );
            Data.m_sCompRwd         = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "comp_rwd" );
            Data.m_sInfoImg         = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "mis_info_img" );
            Data.m_sMainImg         = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "mis_main_img" );
            Data.m_sBannerImg       = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "mis_banner_img" );
            Data.m_sCharaID         = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "chara_id" );
            Data.m_sHeroineID       = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "heroine_id" );
            Data.m_sReleaseCond     = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "mis_rel_cond" );
            // Read after the image and ID fields, but each read is independent, so the order of
            // these lines does not matter.
            Data.m_sMissioInformationID = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "mis_info" );

            int cnt = SelbeDex.CJsonNodeCtr.GetListCount( pJsonNode, "mis_id_table" );
            // When cnt is 0 this allocates a new zero-length array instead of reusing Array.Empty.
            // Either way the length is 0 and the loop below does nothing.
            Data.m_sMissionID = new string[cnt];
            for ( int i = 0; i < cnt; i++ )
            {
                Data.m_sMissionID[i] = pJsonNode["mis_id_table"][i].GetString();
            }

            return Data;
        }

        // データの取得
        public static DMissionGroupData GetData( string i_ID )
        {
            if ( m_Instance == null ) { return null; }

            DMissionGroupData data;
            // TryGetValue leaves data null on a miss, so callers get null for an unknown ID. A
            // null i_ID throws.
            m_Instance.m_Data.TryGetValue( i_ID, out data );

            return data;
        }
    }
}
