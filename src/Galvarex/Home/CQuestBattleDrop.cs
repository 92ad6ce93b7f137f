/*
 * Holds the latest drop table from an API response in one static list and answers lookups by
 * battle ID. SetResponse clears m_lstDrop and rebuilds it from the "drops" array, creating one
 * CDrop per entry from its string fields and three ID arrays. GetDropItem, EnemyExist and
 * ItemDropExist scan the entries in order and compare m_strBattleID, so they only see data from
 * the most recent SetResponse call.
 */
using SelbeDex;
using System.Collections.Generic;
using Galvarex.MD;
using SelbeDex.Json;

namespace Galvarex.Home {
    /// <summary>
    /// 専用クエストドロップ管理クラス
    /// </summary>
    public class CQuestBattleDrop {
        /// <summary>
        /// This list is shared static state that SetResponse replaces wholesale; it is empty until
        /// the first response arrives.
        /// </summary>
        public static List<CDrop> m_lstDrop = new List<CDrop>();
        /// <summary>
        /// ドロップデータ
        /// </summary>
        public class CDrop {
            public string m_strGroupID; // グループID
            public string m_strWorldID; // ワールドID
            public string m_strStgaeID; // ステージID
            public string m_strQuestID; // クエストID
            public string m_strBattleID; // バトルID
            public List<string> m_lstDropID; // ドロップアイテムID
            public List<string> m_lstFragID; // フラグメントID
            public List<string> m_lstEnemyID; // 出現エネミーID

            public CDrop(JsonNode i_Json) {
                m_strGroupID = CJsonNodeCtr.GetString(i_Json, "group_id");
                m_strWorldID = CJsonNodeCtr.GetString(i_Json, "world_id");
                m_strStgaeID = CJsonNodeCtr.GetString(i_Json, "stgae_id");
                m_strQuestID = CJsonNodeCtr.GetString(i_Json, "quest_id");
                m_strBattleID = CJsonNodeCtr.GetString(i_Json, "battle_id");

                // Each of the three ID arrays is copied element by element into a new list, using
                // the GetListCount of the same key as the loop bound.
                m_lstDropID = new List<string>();
                JsonNode Nodes = i_Json["drop_id"];
                int iCnt = i_Json["drop_id"].GetListCount();

                for (int i = 0; i < iCnt; i++) {
                    m_lstDropID.Add(Nodes[i].GetString());
                }

                m_lstFragID = new List<string>();
                Nodes = i_Json["fragment_id"];
                iCnt = i_Json["fragment_id"].GetListCount();

                for (int i = 0; i < iCnt; i++) {
                    m_lstFragID.Add(Nodes[i].GetString());
                }

                m_lstEnemyID = new List<string>();
                Nodes = i_Json["enemy_id"];
                iCnt = i_Json["enemy_id"].GetListCount();

                for (int i = 0; i < iCnt; i++) {
                    m_lstEnemyID.Add(Nodes[i].GetString());
                }
            }
        }

        /// <summary>
        /// ドロップ情報設定
        /// </summary>
        /// <param name="i_Json">API情報</param>
        public static void SetResponse(JsonNode i_Json) {
            // Clearing first means each response replaces the table rather than appending to it.
            m_lstDrop.Clear();

            JsonNode Nodes = i_Json["drops"];
            int iCnt = Nodes.GetListCount();

            for (int i = 0; i < iCnt; i++) {
                m_lstDrop.Add(new CDrop(Nodes[i]));
            }
        }

        public static List<string> GetDropItem(string str_battle_id) {
            CDrop drop;
            // Returns the stored drop ID list of the first entry whose battle ID matches, or null
            // when no entry matches. The caller receives the same List object held by the entry,
            // so changing it changes m_lstDrop.
            List<string> rst_list = null;
            for (int i = 0; i < m_lstDrop.Count; i++) {
                drop = m_lstDrop[i];
                if (drop.m_strBattleID == str_battle_id) {
                    rst_list = drop.m_lstDropID;
                    break;
                }
            }
            return rst_list;
        }

        /// <summary>
        /// ドロップデータ内に指定のエネミーが存在するかどうか
        /// </summary>
        public static bool EnemyExist(string str_battle_id, string enemy_id) {
            CDrop drop;
            for (int i = 0; i < m_lstDrop.Count; i++) {
                drop = m_lstDrop[i];
                // Unlike GetDropItem, this loop checks every entry with a matching battle ID, not
                // only the first.
                if (drop.m_strBattleID == str_battle_id) {
                    foreach (string id in drop.m_lstEnemyID) {
                        if (id == enemy_id) {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// ドロップアイテム内に指定のアイテムが存在するかどうか
        /// </summary>
        public static bool ItemDropExist(string str_battle_id, DItemRewardData reward_data) {
            CDrop drop;
            for (int i = 0; i < m_lstDrop.Count; i++) {
                drop = m_lstDrop[i];
                if (drop.m_strBattleID == str_battle_id) {
                    // A match is looked for in the drop list for Item rewards and in the fragment
                    // list for Fragment rewards; any other reward type never matches, so the
                    // result is false.
                    switch (reward_data.m_eRewardType) {
                        case DItemRewardData.RewardType.IllusionStone:
                            // This continue moves on to the next entry of the for loop, so an
                            // IllusionStone reward can never return true.
                            continue;
                        case DItemRewardData.RewardType.Item:
                            foreach (string item_id in drop.m_lstDropID) {
                                if (item_id == reward_data.m_sItemID) {
                                    return true;
                                }
                            }
                            // This break leaves only the switch, so later entries with the same
                            // battle ID are still searched.
                            break;
                        case DItemRewardData.RewardType.Fragment:
                            foreach (string fragment_id in drop.m_lstFragID) {
                                if (fragment_id == reward_data.m_sFragmentID) {
                                    return true;
                                }
                            }
                            break;
                    }
                }
            }

            return false;
        }
    }
}
