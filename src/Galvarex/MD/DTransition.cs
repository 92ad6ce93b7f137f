/*
 * Loads the transition table from a JSON array into a dictionary keyed by id, reachable through
 * the static m_Instance. Each row is a flat record of string ids naming a target: campaign
 * entries, event, group, world, stage, quest, information, search, mission, gacha, shop,
 * character, heroine. A row also carries a selection transition, a transition value and a guide
 * text. Initialize clears the store and passes each element to DataInit, which copies one JSON key
 * into each field. GetData returns the row for an id.
 */
using System.Collections.Generic;
using SelbeDex.Json;

namespace Galvarex.MD
{
    // @table    : 遷移ID
    // @path     : Master/T_Transition.json
    // @class    : DTransitionData
    // @instance : DTransition.m_Instance
    /// <summary>遷移ID</summary>
    public class DTransitionData : CMasterDataBase
    {
        /// <summary>キャンペーン強化関連ID</summary>
        public string m_sCpReinforceID;
        /// <summary>キャンペーンクエスト関連ID</summary>
        public string m_sCpQuestID;
        /// <summary>キャンペーン協力者関連ID</summary>
        public string m_sCpFriendID;
        /// <summary>イベントID</summary>
        public string m_sEventID;
        /// <summary>組織ID</summary>
        public string m_sGroupID;
        /// <summary>ワールドID</summary>
        public string m_sWorldID;
        /// <summary>ステージID</summary>
        public string m_sStageID;
        /// <summary>クエストID</summary>
        public string m_sQuestID;
        /// <summary>インフォメーションID</summary>
        public string m_sInfomationID;
        /// <summary>サーチID</summary>
        public string m_sSearchID;
        /// <summary>ミッションID</summary>
        public string m_sMissionID;
        /// <summary>ガチャID</summary>
        public string m_sGachaID;
        /// <summary>ショップID</summary>
        public string m_sShopID;
        /// <summary>キャラID</summary>
        public string m_sCharacterID;
        /// <summary>ヒロインID</summary>
        public string m_sHeroineID;
        /// <summary>選択画面遷移</summary>
        public string m_sTransitionSelect;
        /// <summary>遷移</summary>
        public string m_sTransitionCond;
        /// <summary>ガイドテキスト</summary>
        public string m_sGuideText;	
    }

    /// <summary>遷移ID</summary>
    public class DTransition : CMasterRoot
    {
        /// <summary>遷移ID</summary>
        public static DTransition m_Instance = new DTransition();

        /// <summary>プロパティ</summary>
        private  Dictionary<string, DTransitionData> m_Data = new Dictionary<string, DTransitionData>();

        /// <summary>
        /// マスターデータ初期化
        /// </summary>
        public override void Initialize(JsonNode i_JsonNode)
        {
            // Clearing first means each Initialize call replaces the previous transition rows.
            m_Data.Clear();

            // Elements are read by index from 0 to Count - 1, so the node given is treated as an
            // array.
            int iNum = i_JsonNode.Count;
            // 遷移IDデータ取得
            for (int iI = 0; iI < iNum; iI++)
            {
                DTransitionData Data = DataInit(i_JsonNode[iI]);
                // Ids must be unique, since Dictionary.Add throws on a repeat and leaves later
                // rows unread.
                m_Data.Add(Data.m_sID, Data);
            }
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        /// <param name="i_JsonNode"></param>
        private DTransitionData DataInit(JsonNode i_JsonNode)
        {
            // Every field is read with GetString, so all values, ids included, stay strings. The
            // JSON keys are matched literally and differ from some field names: information_id
            // fills m_sInfomationID, and transition_slct fills m_sTransitionSelect.
            DTransitionData Data = new DTransitionData();
            JsonNode Node = i_JsonNode;
            // 基底情報をセット.
            Data.LoadBase(Node);
            // キャンペーン強化関連ID
            Data.m_sCpReinforceID = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_reinforce_id");
            // キャンペーンクエスト関連ID
            Data.m_sCpQuestID = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_quest_id");
            // キャンペーン協力者関連ID
            Data.m_sCpFriendID = SelbeDex.CJsonNodeCtr.GetString(Node, "cp_friend_id");
            // イベントID
            Data.m_sEventID = SelbeDex.CJsonNodeCtr.GetString(Node, "event_id");
            // 組織ID
            Data.m_sGroupID = SelbeDex.CJsonNodeCtr.GetString(Node, "group_id");
            // ワールドID
            Data.m_sWorldID = SelbeDex.CJsonNodeCtr.GetString(Node, "world_id");
            // ステージID
            Data.m_sStageID = SelbeDex.CJsonNodeCtr.GetString(Node, "stage_id");
            // クエストID
            Data.m_sQuestID = SelbeDex.CJsonNodeCtr.GetString(Node, "quest_id");
            // インフォメーションID
            Data.m_sInfomationID = SelbeDex.CJsonNodeCtr.GetString(Node, "information_id");
            // サーチID
            Data.m_sSearchID = SelbeDex.CJsonNodeCtr.GetString(Node, "search_id");
            // ミッションID
            Data.m_sMissionID = SelbeDex.CJsonNodeCtr.GetString(Node, "mission_id");
            // ガチャID
            Data.m_sGachaID = SelbeDex.CJsonNodeCtr.GetString(Node, "gacha_id");
            // ショップID
            Data.m_sShopID = SelbeDex.CJsonNodeCtr.GetString(Node, "shop_id");
            // キャラID
            Data.m_sCharacterID = SelbeDex.CJsonNodeCtr.GetString(Node, "character_id");
            // ヒロインID
            Data.m_sHeroineID = SelbeDex.CJsonNodeCtr.GetString(Node, "heroine_id");
            // 選択画面遷移
            Data.m_sTransitionSelect = SelbeDex.CJsonNodeCtr.GetString(Node, "transition_slct");
            // 遷移
            Data.m_sTransitionCond = SelbeDex.CJsonNodeCtr.GetString(Node, "transition_cond");
            //ガイドテキスト
            Data.m_sGuideText = SelbeDex.CJsonNodeCtr.GetString(Node, "guide_text");
            // The row is returned with whatever each getter produced; this method does no
            // validation or cross-checking between the ids.
            return Data;
        }

        /// <summary>
        /// 遷移IDデータ取得.
        /// </summary>
        /// <param name="i_ID"></param>
        /// <returns>指定ID＝string.Emptyの場合はnull,該当する遷移IDデータが見つからない場合はnull</returns>
        public static DTransitionData GetData(string i_ID)
        {
            // Returns null when the public static m_Instance has been set to null.
            if (m_Instance == null)
            {
                return null;
            }
            DTransitionData Data = null;
            // Data stays null for an unknown id; a null i_ID makes TryGetValue throw
            // ArgumentNullException.
            m_Instance.m_Data.TryGetValue(i_ID, out Data);
            return Data;
        }
    }
}
