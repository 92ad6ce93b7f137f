/*
 * Checks whether a navigation target from DTransition master data can be used now, and performs
 * the jump. Check looks up the entry and, where it names a reinforce, quest or friend campaign, or
 * an event without a select key, compares server time with that record's period. Exec switches on
 * the entry's select key to open a scene or home mode. Notify shows the entry's guide text in an
 * OK dialog. Check also leaves the last period it read in the static m_StartDate and m_EndDate.
 */
using Galvarex.MD;
using Galvarex.Network;
using System;
using UnityEngine;

namespace Galvarex.Game
{
    public class CTransition
    {
        public enum Result
        {
            OK = 0,

            NG,

            DATE_BEFORE,

            DATE_AFTER,
        }

        /// <summary>
        /// Returns NG when the entry or its linked record is missing. Only the first non-empty link
        /// among reinforce, quest, friend and event is checked. The start is inclusive and the end
        /// exclusive: a time equal to the start is OK, and a time equal to the end is DATE_AFTER.
        /// </summary>
        public static Result Check(string id)
        {
            var transitionData = DTransition.GetData(id);

            var now = CNetworkRequest.serverTime;

            if (transitionData == null)
            {
                return Result.NG;
            }

            // ここから除外リスト
            if (id == "ex_rebuild")
            {
                return Result.OK;
            }

            // ここから期間チェック
            if (!string.IsNullOrEmpty(transitionData.m_sCpReinforceID))
            {
                var cpData = DCampaignReinforceBonus.GetData(transitionData.m_sCpReinforceID);
                if (cpData == null)
                {
                    return Result.NG;
                }

                // The static fields are written only on the branches that check a period, so after
                // an early return they hold whatever the last such check stored.
                m_StartDate = SelbeDex.CTime.GetDate(cpData.m_sStartDate);
                m_EndDate = SelbeDex.CTime.GetDate(cpData.m_sEndDate);
                if (now < m_StartDate)
                {
                    return Result.DATE_BEFORE;
                }
                if (now >= m_EndDate)
                {
                    return Result.DATE_AFTER;
                }
            }
            else if (!string.IsNullOrEmpty(transitionData.m_sCpQuestID))
            {
                var cpData = DCampaignQuest.GetData(transitionData.m_sCpQuestID);
                if (cpData == null)
                {
                    return Result.NG;
                }

                m_StartDate = SelbeDex.CTime.GetDate(cpData.m_sStartDate);
                m_EndDate = SelbeDex.CTime.GetDate(cpData.m_sEndDate);
                if (now < m_StartDate)
                {
                    return Result.DATE_BEFORE;
                }
                if (now >= m_EndDate)
                {
                    return Result.DATE_AFTER;
                }
            }
            else if (!string.IsNullOrEmpty(transitionData.m_sCpFriendID))
            {
                var cpData = DCampaignFriend.GetData(transitionData.m_sCpFriendID);
                if (cpData == null)
                {
                    return Result.NG;
                }

                m_StartDate = SelbeDex.CTime.GetDate(cpData.m_sStartDate);
                m_EndDate = SelbeDex.CTime.GetDate(cpData.m_sEndDate);
                if (now < m_StartDate)
                {
                    return Result.DATE_BEFORE;
                }
                if (now >= m_EndDate)
                {
                    return Result.DATE_AFTER;
                }
            }
            else if (!string.IsNullOrEmpty(transitionData.m_sEventID) && string.IsNullOrEmpty(transitionData.m_sTransitionSelect))
            {
                var cpData = DEvent.GetData(transitionData.m_sEventID);
                if (cpData == null)
                {
                    return Result.NG;
                }

                m_StartDate = SelbeDex.CTime.GetDate(cpData.m_EventStartDate);
                m_EndDate = SelbeDex.CTime.GetDate(cpData.m_EventEndDate);
                if (now < m_StartDate)
                {
                    return Result.DATE_BEFORE;
                }

                if (now >= m_EndDate)
                {
                    return Result.DATE_AFTER;
                }
            }

            return Result.OK;
        }

        /// <summary>
        /// The entry must exist, because its fields are read without a null check.
        /// </summary>
        public static void Exec(string id)
        {
            var transitionData = DTransition.GetData(id);
            var selectID = transitionData.m_sTransitionSelect;

            // Keys with no matching case, including a null key, go to default.
            switch (selectID)
            {
                case "party": // パーティ編成
                    Galvarex.Home.CHomeParty.SceneSetting();
                    break;

                case "support": // サポート編成
                    Galvarex.Home.CHomeSupportSet.SceneSetting();
                    break;

                case "character_enhancement": // キャラクター強化
                    Galvarex.Home.CCharacterEnhancement.SceneSetting(Galvarex.Home.CCharacterEnhancement.CallType.Normal, Galvarex.Home.CHomeMode.EMode.CharacterEnhancement);
                    break;

                case "skill_enhancement": // スキル強化
                    Galvarex.Home.CHomeMode.SetNextMode(Galvarex.Home.CHomeMode.EMode.SkillEnhancement);
                    break;

                case "rebuild": // リビルド
                    Galvarex.Home.CHomeMode.SetNextMode(Galvarex.Home.CHomeMode.EMode.Rebuild);
                    break;

                case "ex_rebuild": // エクステンション
                    Galvarex.Home.CHomeMode.SetNextMode(Galvarex.Home.CHomeMode.EMode.Extension);
                    break;

                case "fragment_enhancement": // 創魔強化
                    Galvarex.Home.CFragmentEnhancement.SceneSetting(Galvarex.Home.CFragmentEnhancement.CallType.Normal);
                    break;

                case "fragment_sale": // 創魔売却
                    Galvarex.Home.CHomeMode.SetNextMode(Galvarex.Home.CHomeMode.EMode.FragmentSell);
                    break;
                     
                case "present_box": // プレゼントボックス
                    // Present box and friend list are opened with a wait callback passed alongside
                    // the mode.
                    Galvarex.Home.CHomeMode.SetNextMode(Galvarex.Home.CHomeMode.EMode.PresentBox, Galvarex.Home.CPresentBox.WaitNetworkRequest);
                    break;

                case "friend": // フレンド
                    Galvarex.Home.CHomeMode.SetNextMode(Galvarex.Home.CHomeMode.EMode.FriendList, Galvarex.Home.CFriendList.WaitNetworkRequest);
                    break;

                case "character_book": // キャラクター図鑑
                    Galvarex.Home.CLibrary.SceneSetting(Galvarex.Home.CLibrary.Mode.Character, false);
                    break;

                case "fragment_book": // 創魔図鑑
                    Galvarex.Home.CLibrary.SceneSetting(Galvarex.Home.CLibrary.Mode.Fragment, false);
                    break;

                case "opus_book": // 作品図鑑
                    Galvarex.Home.CLibrary.SceneSetting(Galvarex.Home.CLibrary.Mode.Product, false);
                    break;

                case "story_book": // ストーリー閲覧
                    Galvarex.Home.CLibrary.SceneSetting(Galvarex.Home.CLibrary.Mode.Story, false);
                    break;

                case "item_list": // アイテム一覧
                    Galvarex.Home.CHomeMode.SetNextMode(Galvarex.Home.CHomeMode.EMode.ItemList);
                    break;

                case "setting": // ゲーム設定
                    Galvarex.Home.CHomeGameSetting.SceneSetting();
                    break;

                case "player_profile": // player_profile
                    Galvarex.Home.CHomeMode.SetNextMode(Galvarex.Home.CHomeMode.EMode.PlayerProfile);
                    break;

                case "data_relation": // アカウント連携
                    Galvarex.Home.CDeviceRegister.SceneSetting();
                    break;

                case "help": // ヘルプ
                    CHelp.SceneSetting();
                    break;

                case "gacha": // ガチャ
                    // The gacha menu opens on the entry's gacha id.
                    Galvarex.Home.CGachaMenu.SceneSetting(transitionData.m_sGachaID);
                    break;

                case "quest": // クエスト
                    Galvarex.Home.CHomeTop.SceneSetting(2);
                    break;
                          
                case "search": // 検索
                    Galvarex.Home.CHomeMode.SetNextMode(Galvarex.Home.CHomeMode.EMode.Search);
                    break;

                case "info": // インフォメーション
                    {
                        // The information webview runs as a coroutine started through CSystem.
                        SelbeDex.CSystem.CoroutineStart
                        (
                            Galvarex.Home.CWebViewPopup.OpenInformationWebview(transitionData.m_sInfomationID)
                        );
                    }
                    break;

                case "event_top": // イベント
                    CEventMain.SceneSetting(transitionData.m_sEventID, "", false, null);
                    break;

                case "quest_group": // クエスト
                    {
                        string group_id = transitionData.m_sGroupID;
                        // The quest menu is opened first, so GetQuestSelect can return its select
                        // screen. The sub-quest tab and sheet are chosen only when that screen
                        // exists.
                        Galvarex.Home.CHome.OpenQuestMenu();

                        Galvarex.Home.CHomeQuestSelect quest_select = Galvarex.Home.CHome.GetQuestSelect();
                        if (quest_select != null)
                        {
                            quest_select.SubQuestTabSelect();
                            quest_select.SubQuestTopSheetSelect(group_id, "");
                        }
                    }
                    break;
                case "quest_world":
                    {
                        // The world id is turned into a quest group id and stored in the battle
                        // data before the world scene is set up. The map type is set to Normal
                        // after that.
                        string group_id = CQuestSearch.GetWorldIdToGroupId(transitionData.m_sWorldID);
                        CGameWork.m_BattleData.m_QuestGroupID = group_id;
                        Galvarex.Home.CHomeWorld.SceneSetting(true);
                        CGameWork.m_WorldMapData.m_Type = CWorldMapData.EType.Normal;
                    }
                    break;

                default: // ヒロイン
                    // Default acts only for the id "heroine". It shows the heroine's detail as a
                    // sub mode with priority 1200; any other unmatched key does nothing.
                    if (id == "heroine")
                    {
                        CCharacters.CParameter heroine_id = CCharacters.GetHeroine();
                        Galvarex.Home.CCharacterDetail.SetCharacter(heroine_id, false);
                        Galvarex.Home.CCharacterDetail.SetPriority(1200);
                        Galvarex.Home.CHomeMode.AddSubMode(Galvarex.Home.CHomeMode.EMode.CharacterDetail, 0);
                    }
                    break;
            }
        }

        /// <summary>
        /// Start of the period read by the most recent dated check in Check.
        /// </summary>
        public static DateTime m_StartDate;

        /// <summary>
        /// Exclusive end of the same period.
        /// </summary>
        public static DateTime m_EndDate;

        /// <summary>
        /// Does nothing when the entry has no guide text. Otherwise it plays the notification sound
        /// and creates an OK confirmation dialog with that text. The entry must exist.
        /// </summary>
        public static void Notify(string id)
        {
            var transitionData = DTransition.GetData(id);
            string guide_txt = transitionData.m_sGuideText;
            if (!string.IsNullOrEmpty(guide_txt))
            {
                CSound.PlaySE(CSnddef.SE_NOTIFICATION, false);
                new CDialog(CDialog.EType.OK, CDialog.ETitle.Confirmation, guide_txt, null, "", "", false);
            }
        }
    }
}
