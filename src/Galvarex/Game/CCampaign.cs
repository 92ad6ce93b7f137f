/*
 * Holds the player's current campaigns in three static lists and answers which of them apply to a
 * quest, a quest group or enhancement. Set rebuilds the lists from a server JSON node and resolves
 * each entry's id against master data, so it must run before any query; the query methods only
 * read those lists. Quest and friend campaigns are matched to a quest ID through the same scope
 * rules (all quests, group, world, stage or exact quest), and matches are wrapped in CInformation
 * records tagged by Type. Enhancement queries compare each stored end time with the server clock
 * instead of matching a quest.
 */
using SelbeDex.Json;
namespace Galvarex.Game
{
    /// <summary>
    /// 各キャンペーン
    /// </summary>
    public class CCampaign
    {
        /// <summary>
        /// キャンペーン種別
        /// </summary>
        public enum Type
        {
            Quest = 0,  // クエスト
            Friend,     // チュートリアルガチャ絆ボーナス
            Reinforce,  // 強化
        }

        /// <summary>
        /// 情報
        /// </summary>
        public class CInformation
        {
            /// <summary>キャンペーン種別</summary>
            public Type m_Type = Type.Quest;
            /// <summary>クエスト</summary>
            public CQuest m_QuestCamp = null;
            /// <summary>フレンド</summary>
            public CFriend m_FriendCamp = null;
            /// <summary>強化</summary>
            public CReinforce m_ReinforceCamp = null;
        }

        /// <summary>
        /// フレンド
        /// </summary>
        public class CFriend
        {
            /// <summary>マスタデータ</summary>
            public Galvarex.MD.DCampaignFriendData m_Data = null;
            /// <summary>終了時間</summary>
            public System.DateTime m_EndTime;
        }
        
        /// <summary>
        /// クエスト
        /// </summary>
        public class CQuest
        {
            /// <summary>マスタデータ</summary>
            public Galvarex.MD.DCampaignQuestData m_Data = null;
            /// <summary>終了時間</summary>
            public System.DateTime m_EndTime;
        }

        /// <summary>
        /// 強化
        /// </summary>
        public class CReinforce
        {
            /// <summary>マスタデータ</summary>
            public Galvarex.MD.DCampaignReinforceBonusData m_Data = null;
            /// <summary>終了時間</summary>
            public System.DateTime m_EndTime;
        }

        /// <summary>フレンド</summary>
        public static System.Collections.Generic.List<CFriend> m_FriendList = new System.Collections.Generic.List<CFriend>();
        /// <summary>クエスト</summary>
        public static System.Collections.Generic.List<CQuest> m_QuestList = new System.Collections.Generic.List<CQuest>();
        /// <summary>強化</summary>
        public static System.Collections.Generic.List<CReinforce> m_ReinforceList = new System.Collections.Generic.List<CReinforce>();

        /// <summary>
        /// セット
        /// </summary>
        public static void Set(JsonNode i_Json)
        {
            // All three lists are emptied first, so each call replaces the previous campaign set
            // rather than adding to it. A key that is absent from the JSON leaves its list empty.
            m_ReinforceList.Clear();
            m_QuestList.Clear();
            m_FriendList.Clear();

            // 強化
            if (i_Json.KeyIsValid("reinforce"))
            {
                var js_reinforce_list = i_Json["reinforce"];
                var reinforce_count = js_reinforce_list.GetListCount();
                for (int i = 0; i < reinforce_count; i++)
                {
                    // Data
                    var reinforce = new CReinforce();
                    // The id is looked up in the enhancement master data. An id with no master
                    // entry yields null and the whole entry is dropped, so every stored CReinforce
                    // has a non-null m_Data, which the later query methods dereference without
                    // checks.
                    string id = SelbeDex.CJsonNodeCtr.GetString(js_reinforce_list[i], "id");
                    reinforce.m_Data = Galvarex.MD.DCampaignReinforceBonus.GetData(id);
                    // 終了日時
                    if (reinforce.m_Data != null)
                    {
                        // The end time is read only for kept entries; IsReinforceExist and the
                        // other enhancement checks later compare it against the server time.
                        reinforce.m_EndTime = SelbeDex.CJsonNodeCtr.GetDateTime(js_reinforce_list[i], "end_datetime");
                        m_ReinforceList.Add(reinforce);
                    }
                }
            }

            // クエスト
            if (i_Json.KeyIsValid("quest"))
            {
                var js_quest_list = i_Json["quest"];
                var quest_count = js_quest_list.GetListCount();
                for (int i = 0; i < quest_count; i++)
                {
                    // Data
                    var quest = new CQuest();
                    // The same id-to-master resolution as for enhancement: unknown quest campaign
                    // ids are skipped, which keeps m_Data non-null for IsQuestCampaignOpen and
                    // GetCampaignUseApPer.
                    string id = SelbeDex.CJsonNodeCtr.GetString(js_quest_list[i], "id");
                    quest.m_Data = Galvarex.MD.DCampaignQuest.GetData(id);
                    // 終了日時
                    if (quest.m_Data != null)
                    {
                        quest.m_EndTime = SelbeDex.CJsonNodeCtr.GetDateTime(js_quest_list[i], "end_datetime");
                        m_QuestList.Add(quest);
                    }
                }
            }

            // フレンド
            if (i_Json.KeyIsValid("friend"))
            {
                var js_friend_list = i_Json["friend"];
                var friend_count = js_friend_list.GetListCount();
                for (int i = 0; i < friend_count; i++)
                {
                    // Data
                    var friend = new CFriend();
                    // Friend entries follow the same rule. IsFriendCampaignOpen reads m_Data
                    // fields directly and depends on this filtering.
                    string id = SelbeDex.CJsonNodeCtr.GetString(js_friend_list[i], "id");
                    friend.m_Data = Galvarex.MD.DCampaignFriend.GetData(id);
                    // 終了日時
                    if (friend.m_Data != null)
                    {
                        friend.m_EndTime = SelbeDex.CJsonNodeCtr.GetDateTime(js_friend_list[i], "end_datetime");
                        m_FriendList.Add(friend);
                    }
                }
            }
        }


        /// <summary>
        /// キャンペーンリストを取得
        /// </summary>
        public static System.Collections.Generic.List<CInformation> GetInfoList_QuestAndFriend(string i_QuestID)
        {
            // Quest campaign entries come first in the result, followed by friend entries, each
            // group in the order of its static list. An empty list is returned when nothing
            // matches.
            var info_list = new System.Collections.Generic.List<CInformation>();

            var qinfo_list = GetQuestInfoList(i_QuestID);
            if (qinfo_list.Count != 0)
                info_list.AddRange(qinfo_list);

            var finfo_list = GetFriendInfoList(i_QuestID);
            if (finfo_list.Count != 0)
                info_list.AddRange(finfo_list);

            return info_list;
        }

        /// <summary>
        /// キャンペーンリストを取得
        /// </summary>
        public static System.Collections.Generic.List<CInformation> GetInfoList_QuestAndFriend_Group(string i_GroupID)
        {
            // Group variant of the method above, with the same quest-then-friend ordering, but a
            // campaign counts if it matches any active quest in the group.
            var info_list = new System.Collections.Generic.List<CInformation>();

            var qinfo_list = GetQuestInfoList_Group(i_GroupID);
            if (qinfo_list.Count != 0)
                info_list.AddRange(qinfo_list);

            var finfo_list = GetFriendInfoList_Group(i_GroupID);
            if (finfo_list.Count != 0)
                info_list.AddRange(finfo_list);

            return info_list;
        }

        
        /// <summary>
        /// 絆キャンペーン開催中か？
        /// </summary>
        public static bool IsFriendCampaignOpen(CFriend i_FriendCampaign, string i_QuestID)
        {
            // The decision rests only on the campaign's target scope; m_EndTime is not read here.
            // m_Data is assumed non-null, which Set ensures for every listed entry.
            var data = i_FriendCampaign.m_Data;

            // 全てのクエストが対象
            if (data.m_bAllQuest)
                return true;

            // クエストのグループワールドステージIDを分解
            (string groupID, string worldId, string stageId) = CQuestSearch.GetQuestIdToGWSId(i_QuestID);
            // クエスト群
            if (string.IsNullOrEmpty(data.m_sQuestGroupID) == false && data.m_sQuestGroupID == groupID)
                return true;
            // ワールド
            if (string.IsNullOrEmpty(data.m_sWorldID) == false && data.m_sWorldID == worldId)
                return true;
            // ステージ
            if (string.IsNullOrEmpty(data.m_sStageID) == false && data.m_sStageID == stageId)
                return true;
            // クエスト
            if (string.IsNullOrEmpty(data.m_sQuestID) == false && data.m_sQuestID == i_QuestID)
                return true;

            // Reached only when no scope field is set or none equals its part of the quest ID. The
            // checks are an OR: a campaign with only m_sWorldID set matches every quest whose
            // world part equals it, whatever its group, stage or quest ID. An empty field never
            // matches, so a campaign with no fields set and m_bAllQuest false applies to no quest.
            return false;
        }

        /// <summary>
        /// 絆キャンペーン開催中か？
        /// </summary>
        public static bool IsFriendCampaignOpen(string i_QuestID)
        {
            // Returns true at the first friend campaign whose scope covers the quest. With no
            // friend campaigns the result is false.
            if (m_FriendList.Count > 0)
            {
                foreach (var friend in m_FriendList)
                {
                    if(IsFriendCampaignOpen(friend, i_QuestID))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 絆キャンペーンリストを取得
        /// </summary>
        public static System.Collections.Generic.List<CInformation> GetFriendInfoList(string i_QuestID)
        {
            // リストを作る
            var info_list = new System.Collections.Generic.List<CInformation>();
            // フレンド
            if (m_FriendList.Count > 0)
            {
                foreach(var friend in m_FriendList)
                {
                    // Every matching campaign gets its own CInformation with only m_FriendCamp
                    // set; the other two references stay null.
                    if (IsFriendCampaignOpen(friend, i_QuestID))
                    {
                        var info = new CInformation();
                        info.m_Type = Type.Friend;
                        info.m_FriendCamp = friend;
                        info_list.Add(info);
                    }
                }
            }
            return info_list;
        }

        
        /// <summary>
        /// 絆キャンペーンリストを取得
        /// </summary>
        public static System.Collections.Generic.List<CInformation> GetFriendInfoList_Group(string i_GroupID)
        {
            var info_list = new System.Collections.Generic.List<CInformation>();
            if (m_FriendList.Count > 0)
            {
                // The group is expanded to its currently active quest IDs, and a campaign is
                // reported if it covers any one of them.
                var quest_id_list = CQuestList.GetActiveQuestIDList(i_GroupID);

                foreach (var friend in m_FriendList)
                {
                    foreach (var quest_id in quest_id_list)
                    {
                        if (IsFriendCampaignOpen(friend, quest_id))
                        {
                            var info = new CInformation();
                            info.m_Type = Type.Friend;
                            info.m_FriendCamp = friend;
                            info_list.Add(info);
                            // Stops at the first matching quest, so each campaign is added at most
                            // once however many quests of the group it covers. If the group has no
                            // active quests, nothing is added.
                            break;
                        }
                    }
                }
            }
            return info_list;
        }

        /// <summary>
        /// クエスト開催中か？
        /// </summary>
        public static bool IsQuestCampaignOpen(CQuest i_QuestCampaign, string i_QuestID)
        {
            // The same scope rules as IsFriendCampaignOpen, applied to quest campaign master data.
            // The end time is likewise not checked, and m_Data must be non-null.
            var data = i_QuestCampaign.m_Data;

            // 全てのクエストが対象
            if (data.m_bAllQuest)
                return true;

            // クエストのグループワールドステージIDを分解
            (string groupID, string worldId, string stageId) = CQuestSearch.GetQuestIdToGWSId(i_QuestID);
            // クエスト群
            if (string.IsNullOrEmpty(data.m_sQuestGroupID) == false && data.m_sQuestGroupID == groupID)
                return true;
            // ワールド
            if (string.IsNullOrEmpty(data.m_sWorldID) == false && data.m_sWorldID == worldId)
                return true;
            // ステージ
            if (string.IsNullOrEmpty(data.m_sStageID) == false && data.m_sStageID == stageId)
                return true;
            // クエスト
            if (string.IsNullOrEmpty(data.m_sQuestID) == false && data.m_sQuestID == i_QuestID)
                return true;

            // False when no scope field matches its part of the quest ID; any single match above
            // is enough for true.
            return false;
        }

        /// <summary>
        /// クエスト開催中か？
        /// </summary>
        public static bool IsQuestCampaignOpen(string i_QuestID)
        {
            // True at the first quest campaign that covers the quest ID, false for an empty list.
            if (m_QuestList.Count > 0)
            {
                foreach (var quest in m_QuestList)
                {
                    if (IsQuestCampaignOpen(quest, i_QuestID))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// クエストキャンペーンリストを取得
        /// </summary>
        public static System.Collections.Generic.List<CInformation> GetQuestInfoList(string i_QuestID)
        {
            // リストを作る
            var info_list = new System.Collections.Generic.List<CInformation>();
            // クエスト
            if (m_QuestList.Count > 0)
            {
                foreach (var quest in m_QuestList)
                {
                    // Each covering campaign yields one record tagged Type.Quest with only
                    // m_QuestCamp set.
                    if (IsQuestCampaignOpen(quest, i_QuestID))
                    {
                        var info = new CInformation();
                        info.m_Type = Type.Quest;
                        info.m_QuestCamp = quest;
                        info_list.Add(info);
                    }
                }
            }
            return info_list;
        }

        
        /// <summary>
        /// クエストキャンペーンリストを取得
        /// </summary>
        public static System.Collections.Generic.List<CInformation> GetQuestInfoList_Group(string i_GroupID)
        {
            var info_list = new System.Collections.Generic.List<CInformation>();
            if (m_QuestList.Count > 0)
            {
                // The same expansion as GetFriendInfoList_Group: the group's active quest IDs are
                // tested one by one.
                var quest_id_list = CQuestList.GetActiveQuestIDList(i_GroupID);

                foreach (var quest in m_QuestList)
                {
                    foreach (var quest_id in quest_id_list)
                    {
                        if (IsQuestCampaignOpen(quest, quest_id))
                        {
                            var info = new CInformation();
                            info.m_Type = Type.Quest;
                            info.m_QuestCamp = quest;
                            info_list.Add(info);
                            // At most one record per campaign, even when several quests in the
                            // group match.
                            break;
                        }
                    }
                }
            }
            return info_list;
        }
        
        /// <summary>
        /// キャンペーン使用AP率を取得
        /// </summary>
        public static float GetCampaignUseApPer(string i_QuestID)
        {
            // 999 serves as a starting value so that the first matching campaign's multiplier
            // replaces it. is_exist_camp records whether any campaign did.
            float return_value = 999f;
            bool is_exist_camp = false;

            GetQuestInfoList(i_QuestID);

            // クエスト
            foreach (var quest in m_QuestList)
            {
                // Campaigns with a multiplier of 0 are skipped; they can neither lower the result
                // nor count as a match.
                if(quest.m_Data.m_pApMag != 0)
                {
                    if (IsQuestCampaignOpen(quest, i_QuestID))
                    {
                        // When several covering campaigns apply, the smallest multiplier wins
                        // rather than a product: with 0.5 and 0.8 the result is 0.5.
                        if (quest.m_Data.m_pApMag < return_value)
                            return_value = quest.m_Data.m_pApMag;
                        is_exist_camp = true;
                    }
                }
            }


            // With no covering campaign that has a non-zero multiplier, 1 is returned as a neutral
            // factor instead of the 999 starting value.
            if (!is_exist_camp)
                return_value = 1f;


            return return_value;

        }

        /// <summary>
        /// 強化キャンペーンリストを取得
        /// </summary>
        public static System.Collections.Generic.List<CInformation> GetReinforceInfoList()
        {
            // リストを作る
            var info_list = new System.Collections.Generic.List<CInformation>();
            // 強化
            foreach (var reinforce in m_ReinforceList)
            {
                // Every stored enhancement campaign is wrapped, with no check of end time or
                // target, unlike the Exist methods below.
                var info = new CInformation();
                info.m_Type = Type.Reinforce;
                info.m_ReinforceCamp = reinforce;
                info_list.Add(info);
            }
            return info_list;
        }

        /// <summary>
        /// 強化キャンペーンが存在するか
        /// </summary>
        public static bool IsReinforceExist()
        {
            // 強化
            foreach (var reinforce in m_ReinforceList)
            {
                // The comparison is inclusive, so a campaign still counts at the exact instant of
                // its end time. Entries whose end time has passed stay in the list until the next
                // Set.
                if (Galvarex.Network.CNetworkRequest.serverTime <= reinforce.m_EndTime)
                {
                    return true;
                }
            }
            // False when the list is empty or every campaign has ended.
            return false;
        }

        /// <summary>
        /// 強化キャンペーンでキャラクターが強化されるか
        /// </summary>
        public static bool IsCharacterReinforceExist()
        {
            // 強化
            foreach (var reinforce in m_ReinforceList)
            {
                if (Galvarex.Network.CNetworkRequest.serverTime <= reinforce.m_EndTime)
                {
                    //全てのキャラクター
                    // 対象キャラクターあり
                    if (reinforce.m_Data.m_sAllChara == "ON" || !string.IsNullOrEmpty(reinforce.m_Data.m_sTgtCharaID))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// 強化キャンペーンで遺産が強化されるか
        /// </summary>
        public static bool IsFragmentReinforceExist()
        {
            // 強化
            foreach (var reinforce in m_ReinforceList)
            {
                if (Galvarex.Network.CNetworkRequest.serverTime <= reinforce.m_EndTime)
                {
                    //全ての遺産
                    // 対象遺産あり
                    if (reinforce.m_Data.m_sAllFragment == "ON" || !string.IsNullOrEmpty(reinforce.m_Data.m_sTgtFragmentID))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

    }
}
