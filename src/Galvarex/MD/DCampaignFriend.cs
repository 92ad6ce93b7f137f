/*
 * Loads the campaign friend table, a JSON array of flat rows, into a dictionary keyed by id,
 * exposed through the static m_Instance. Initialize clears the store and passes each element to
 * DataInit. DataInit copies one JSON key into each field of a DCampaignFriendData, reading the
 * all-quest flag with GetBool and the point multiplier with GetPercent. Callers read the result
 * through two static GetData overloads: one finds a row by id, the other returns the whole store.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    // @table    : キャンペーン協力者
    // @path     : Master/T_CampaignFriend.json
    // @class    : DCampaignFriendData
    // @instance : DCampaignFriend.m_Instance
    /// <summary>キャンペーン協力者</summary>
    public class DCampaignFriendData : CMasterDataBase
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
        /// <summary>キャラID</summary>
        public string m_sTgtFriendCharaID;
        /// <summary>協力ポイント倍化</summary>
        public float m_pFpMag;
        /// <summary>開始</summary>
        public string m_sStartDate;
        /// <summary>終了</summary>
        public string m_sEndDate;
        /// <summary>表示条件</summary>
        public string m_sRelCond;
        /// <summary>テキスト</summary>
        public string m_sText;
        /// <summary>イベントID</summary>
        public string m_sEventID;
    }

    /// <summary>キャンペーン協力者</summary>
    public class DCampaignFriend : CMasterRoot
    {
        /// <summary>キャンペーン協力者</summary>
        public static DCampaignFriend m_Instance = new DCampaignFriend();

        /// <summary>プロパティ</summary>
        private  Dictionary<string, DCampaignFriendData> m_Data = new Dictionary<string, DCampaignFriendData>();
        /// <summary>
        /// マスターデータ初期化
        /// </summary>
        public override void Initialize(JsonNode i_JsonNode)
        {
            // Clearing first makes repeated Initialize calls replace the rows instead of adding to
            // them.
            m_Data.Clear();

            // Rows are read by index from 0 to Count - 1, so the node passed in is treated as an
            // array.
            int iNum = i_JsonNode.Count;
            // キャンペーン協力者データ取得
            for (int iI = 0; iI < iNum; iI++)
            {
                DCampaignFriendData Data = DataInit(i_JsonNode[iI]);
                // A repeated id makes Dictionary.Add throw, so ids must be unique across the
                // array; rows read before the duplicate stay loaded.
                m_Data.Add(Data.m_sID, Data);
            }
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        /// <param name="i_JsonNode"></param>
        private DCampaignFriendData DataInit(JsonNode i_JsonNode)
        {
            // Only the keys read below are taken from the row; other JSON fields are ignored.
            DCampaignFriendData Data = new DCampaignFriendData();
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
            // キャラID
            Data.m_sTgtFriendCharaID = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_tgt_frnd_chara_id");
            // 協力ポイント倍化
            Data.m_pFpMag = SelbeDex.CJsonNodeCtr.GetPercent(Node, "cp_frnd_pt_mag");
            // 開始
            Data.m_sStartDate = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_sd");
            // 終了
            Data.m_sEndDate = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_ed");
            // 表示条件
            Data.m_sRelCond = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_rel_cond");
            // テキスト
            Data.m_sText = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_txt");
            // イベントID
            Data.m_sEventID = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_event_id");
            return Data;
        }

        /// <summary>
        /// キャンペーン協力者データ取得.
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns>指定ID＝string.Emptyの場合はnull,該当するキャンペーン協力者データが見つからない場合はnull</returns>
        public static DCampaignFriendData GetData(string i_ID)
        {
            // m_Instance is a public static field that can be reassigned to null, and in that case
            // this lookup reports nothing found.
            if (m_Instance == null)
            {
                return null;
            }
            DCampaignFriendData Data = null;
            // On a miss Data stays null; a null i_ID makes TryGetValue throw
            // ArgumentNullException.
            m_Instance.m_Data.TryGetValue(i_ID, out Data);
            return Data;
        }

        /// <summary>
        /// キャンペーン協力者データ全体取得
        /// </summary>
        public static Dictionary<string, DCampaignFriendData> GetData()
        {
            // Returns the stored dictionary itself, not a copy, so changes made by the caller
            // alter what later lookups see. Unlike the id overload, it dereferences m_Instance
            // without a null check.
            return m_Instance.m_Data;
        }
    }
}
