/*
 * Loads the campaign quest table from a JSON array into a dictionary keyed by id, exposed through
 * the static m_Instance. Initialize clears the store and passes each array element to DataInit.
 * DataInit reads one key per field in a fixed order: the targeted world, stage, quest and
 * all-quest flag, then the target character and its kind, then the bonus values, and finally the
 * period, display condition, text and event id. GetData finds one row by id, or returns the whole
 * store when called without arguments.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    // @table    : キャンペーンクエスト
    // @path     : Master/T_CampaignQuest.json
    // @class    : DCampaignQuestData
    // @instance : DCampaignQuest.m_Instance
    /// <summary>キャンペーンクエスト</summary>
    public class DCampaignQuestData : CMasterDataBase
    {
        /// <summary>キャンペーンクエストグループID</summary>
        public string m_sQuestGroupID;
        /// <summary>ワールドID</summary>
        public string m_sWorldID;
        /// <summary>ステージID</summary>
        public string m_sStageID;
        /// <summary>クエストID</summary>
        public string m_sQuestID;
        /// <summary>ワールド全対象</summary>
        public bool m_bAllQuest;
        /// <summary>対象キャラID</summary>
        public string m_sTgtCharaID;
        /// <summary>対象キャラの種別</summary>
        public string m_sTgtCharaKindID;
        /// <summary>スタミナ消費量倍化</summary>
        public float m_pApMag;
        /// <summary>断片経験値倍化</summary>
        public float m_pHerofragmentExpMag;
        /// <summary>EP獲得倍化</summary>
        public float m_pClearQuestEpMag;
        /// <summary>知能獲得倍化</summary>
        public float m_pClearQuestIntMag;
        /// <summary>ドロップC確定個数増加</summary>
        public int m_iDropComQty;
        /// <summary>ドロップCドロップ率倍化</summary>
        public float m_pDropComRate;
        /// <summary>チャレンジ回数増加倍化</summary>
        public float m_pChallengeCountMag;
        /// <summary>開始</summary>
        public string m_sStartDate;
        /// <summary>終了</summary>
        public string m_sEndDate;
        /// <summary>表示条件</summary>
        public string m_sReleaseCond;
        /// <summary>テキスト</summary>
        public string m_sText;
        /// <summary>イベントID</summary>
        public string m_sEventID;
    }

    /// <summary>キャンペーンクエスト</summary>
    public class DCampaignQuest : CMasterRoot
    {
        /// <summary>キャンペーンクエスト</summary>
        public static DCampaignQuest m_Instance = new DCampaignQuest();

        /// <summary>プロパティ</summary>
        private  Dictionary<string, DCampaignQuestData> m_Data = new Dictionary<string, DCampaignQuestData>();
        /// <summary>
        /// マスターデータ初期化
        /// </summary>
        public override void Initialize(JsonNode i_JsonNode)
        {
            // Clearing first lets a later Initialize replace the table instead of merging with it.
            m_Data.Clear();

            // Elements are taken by index from 0 up to Count - 1, so the input is treated as an
            // array.
            int iNum = i_JsonNode.Count;
            // キャンペーンクエストデータ取得
            for (int iI = 0; iI < iNum; iI++)
            {
                DCampaignQuestData Data = DataInit(i_JsonNode[iI]);
                // Dictionary.Add throws on a repeated id; rows added before the duplicate remain
                // while later ones are never read.
                m_Data.Add(Data.m_sID, Data);
            }
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        /// <param name="i_JsonNode"></param>
        private DCampaignQuestData DataInit(JsonNode i_JsonNode)
        {
            // m_iDropComQty is the only bonus read with GetInt. The other numeric bonuses
            // (stamina, fragment experience, EP, intelligence, drop rate, challenge count) all go
            // through GetPercent, so changing a key's reader changes how its value is interpreted.
            DCampaignQuestData Data = new DCampaignQuestData();
            JsonNode Node = i_JsonNode;
            // 基底情報をセット.
            Data.LoadBase(Node);
            // キャンペーンクエストグループID
            Data.m_sQuestGroupID = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_qst_gr_id");
            // ワールドID
            Data.m_sWorldID = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_wld_id");
            // ステージID
            Data.m_sStageID = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_stg_id");
            // クエストID
            Data.m_sQuestID = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_qst_id");
            // ワールド全対象
            Data.m_bAllQuest = SelbeDex.CJsonNodeCtr.GetBool(Node, "cp_all_qst");
            // 対象キャラID
            Data.m_sTgtCharaID = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_tgt_chara_id");
            // 対象キャラの種別
            Data.m_sTgtCharaKindID = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_tgt_chara_kind_id");
            // スタミナ消費量倍化
            Data.m_pApMag = SelbeDex.CJsonNodeCtr.GetPercent(Node, "cp_ap_mag");
            // 断片経験値倍化
            Data.m_pHerofragmentExpMag = SelbeDex.CJsonNodeCtr.GetPercent(Node, "cp_hf_exp_mag");
            // EP獲得倍化
            Data.m_pClearQuestEpMag = SelbeDex.CJsonNodeCtr.GetPercent(Node, "cp_acq_ep_mag");
            // 知能獲得倍化
            Data.m_pClearQuestIntMag = SelbeDex.CJsonNodeCtr.GetPercent(Node, "cp_acq_int_mag");
            // ドロップC確定個数増加
            Data.m_iDropComQty = SelbeDex.CJsonNodeCtr.GetInt(Node, "cp_drop_acq_com_qty");
            // ドロップCドロップ率倍化
            Data.m_pDropComRate = SelbeDex.CJsonNodeCtr.GetPercent(Node, "cp_drop_acq_com_rate");
            // チャレンジ回数増加倍化
            Data.m_pChallengeCountMag = SelbeDex.CJsonNodeCtr.GetPercent(Node, "cp_chg_cnt_mag");
            // 開始
            Data.m_sStartDate = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_sd");
            // 終了
            Data.m_sEndDate = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_ed");
            // 表示条件
            Data.m_sReleaseCond = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_rel_cond");
            // テキスト
            Data.m_sText = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_txt");
            // イベントID
            Data.m_sEventID = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_event_id");
            return Data;
        }

        /// <summary>
        /// キャンペーンクエストデータ取得.
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns>指定ID＝string.Emptyの場合はnull,該当するキャンペーンクエストデータが見つからない場合はnull</returns>
        public static DCampaignQuestData GetData(string i_ID)
        {
            // m_Instance is public and can be set to null, and in that case the lookup returns
            // null instead of throwing.
            if (m_Instance == null)
            {
                return null;
            }
            DCampaignQuestData Data = null;
            // TryGetValue leaves Data null when the id is absent and throws ArgumentNullException
            // for a null i_ID.
            m_Instance.m_Data.TryGetValue(i_ID, out Data);
            return Data;
        }

        /// <summary>
        /// キャンペーンクエストデータ全体取得
        /// </summary>
        public static Dictionary<string, DCampaignQuestData> GetData()
        {
            // Hands back the live dictionary, so edits by the caller change the stored table. It
            // reads m_Instance directly and throws NullReferenceException if that field has been
            // set to null.
            return m_Instance.m_Data;
        }
    }
}
