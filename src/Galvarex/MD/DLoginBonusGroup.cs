/*
 * Parses login bonus group master records from a JSON array into a static table keyed by ID.
 * Initialize clears the table, then for each element DataInit loads the base fields through
 * LoadBase and copies every group setting from its own JSON key into a DLoginBonusGroupData.
 * Reward, relation, character, voice and image references are kept as the raw strings read, and
 * nothing here resolves or checks them. GetData returns null for an unknown ID, so callers must
 * test the result before use.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
	// データ
	public class DLoginBonusGroupData : CMasterDataBase  
	{
        public string m_sName;					// グループ名
        public string m_sType;					// ログインボーナスタイプ
        public string m_sDispType;				// ログインボーナス画面の種類
        public bool m_bVipFlag;					// VIPフラグ
        public string m_sRelCondID;				// リリース条件
        /// <summary>
        /// Both coordinates stay as the raw strings from gpos_x and gpos_y. Any conversion to
        /// numbers happens outside this loader.
        /// </summary>
        public string m_sPosX;
        public string m_sPosY;
        /// <summary>
        /// Kept as the string read from rpt with no interpretation at load time.
        /// </summary>
        public string m_sRepeat;
        public string m_sRelationID;			// 前後関係ID
        public string m_sRewardID;				// 普通ボーナス報酬グループID
        public string m_sCharaID;				// 連続ボーナスキャラID
        public string m_sHeroineID;				// 連続ボーナスキャラ用ヒロイン
        /// <summary>
        /// Taken whole from the gtg_voice_table list by GetStringList, one element per entry in the
        /// JSON list's order.
        /// </summary>
        public string[] m_sGreetingVoice;		// キャラ挨拶表示ボイスIDテーブル
        public string m_sRewardVoice;			// 報酬獲得表示ボイスID
        public string m_sNextVoice;				// グループ終了表示ボイスID
        public string m_sFullScreenEff;			// 画面全体に表示するエフェクトID
        public string m_sBgImg;					// グループの背景画像
        public int m_iPriorityWt;				// グループ表示優先度
        public bool m_bTermDispFlag;			// グループ期間内連続獲得未取得フラグ
        /// <summary>
        /// Start and end stay as unparsed strings. No format or start-before-end check is made
        /// here.
        /// </summary>
        public string m_sStartDate;				// グループ開始日時
        public string m_sEndDate;				// グループ終了日時
        public int m_iFtGetDay;					// 初回登録月から獲得対象になる経過日数
    }

    public class DLoginBonusGroup : CMasterRoot
    {
        public static DLoginBonusGroup m_Instance = new DLoginBonusGroup();
        private Dictionary<string, DLoginBonusGroupData> m_Data = new Dictionary<string, DLoginBonusGroupData>();

        // 初期化
        public override void Initialize( JsonNode i_JsonNode )
        {
            m_Data.Clear();

            // データの登録
            int iCnt = i_JsonNode.Count;
            for( int i = 0; i < iCnt; i++ )
            {
                DLoginBonusGroupData Data = DataInit( i_JsonNode[i] );
                // A repeated or null ID makes Dictionary.Add throw partway through, leaving the
                // cleared table only partly refilled.
                m_Data.Add( Data.m_sID, Data );
            }
        }

        // データ初期化
        private DLoginBonusGroupData DataInit( JsonNode i_JsonNode )
        {
            DLoginBonusGroupData Data = new DLoginBonusGroupData();
            JsonNode pJsonNode = i_JsonNode;

            // 基底クラスの読込
            Data.LoadBase( pJsonNode );

            // Each assignment reads its own key, so the order of these lines does not matter. For
            // a key missing from the record, the value depends on what the CJsonNodeCtr getter
            // returns.
            Data.m_sName = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "lb_name" );
            Data.m_sType = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "lb_type" );
            Data.m_sDispType = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "disp_type" );
            Data.m_bVipFlag = SelbeDex.CJsonNodeCtr.GetBool( pJsonNode, "vip_flag" );
            Data.m_sRelCondID = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "rel_cond_id" );
            Data.m_sPosX = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "gpos_x" );
            Data.m_sPosY = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "gpos_y" );
            Data.m_sRepeat = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "rpt" );
            Data.m_sRelationID = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "lb_relation" );
            Data.m_sRewardID = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "lb_reward" );
            Data.m_sCharaID = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "chara_id" );
            Data.m_sHeroineID = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "heroine_id" );
            Data.m_sGreetingVoice = SelbeDex.CJsonNodeCtr.GetStringList( pJsonNode, "gtg_voice_table" );
            Data.m_sRewardVoice = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "red_voice" );
            Data.m_sNextVoice = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "next_voice" );
            Data.m_sFullScreenEff = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "full_scr_eff" );
            Data.m_sBgImg = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "bg_img" );
            Data.m_iPriorityWt = SelbeDex.CJsonNodeCtr.GetInt( pJsonNode, "priority_wt" );
            Data.m_bTermDispFlag = SelbeDex.CJsonNodeCtr.GetBool( pJsonNode, "term_disp_flag" );
            Data.m_sStartDate = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "lb_sd" );
            Data.m_sEndDate = SelbeDex.CJsonNodeCtr.GetString( pJsonNode, "lb_ed" );
            Data.m_iFtGetDay = SelbeDex.CJsonNodeCtr.GetInt( pJsonNode, "ft_get_day" );

            return Data;
        }

        // データの取得
        public static DLoginBonusGroupData GetData( string i_ID )
        {
            if( m_Instance == null ) { return null; }
            DLoginBonusGroupData data;
            // On a miss TryGetValue leaves data null, and that null is returned. There is no empty
            // placeholder as in the author and illustrator lookups.
            m_Instance.m_Data.TryGetValue( i_ID, out data );
            return data;
        }
    }
}
