/*
 * Builds an event screen whose tabs each hold one box gacha, one exchange shop or one mission
 * group, as the event's mother data places them. _Setup, started from Init, writes every
 * configured entry into its tab slot and fetches the needed lists behind a tap block. It then
 * opens the tab named by CEventMain.mFirstViewTabID, or the first one. Each list response rebuilds
 * its own data (mBoxGacha, mExchange or mMissions) and raises mUpdate, after which Update rebuilds
 * the visible tab. Draws and resets use the same wait, send and wait pattern, then fetch data
 * again; mReady keeps Update idle until setup has finished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Galvarex.Adv;
using Galvarex.Home;
using Galvarex.MD;
using Galvarex.Network;
using SelbeDex;
using SelbeDex.Json;
using UnityEngine;

namespace Galvarex.Game
{
    /// <summary>
    /// ボックスガチャ・交換所イベント
    /// The tabs come from the event mother table: each gacha, shop and mission entry sits at its
    /// tab position. The data of every tab is fetched from the server when the screen opens and
    /// again after each draw; a reset fetches the gacha list again, an exchange the shop list and
    /// a mission receive the mission list.
    /// </summary>
    public class CEventBoxGacha : CEventMenu
    {
        /// <summary>
        /// Content kind of one tab slot. None is the default value of every array slot, so a tab
        /// with no configured entry shows none of the three content roots.
        /// </summary>
        enum EContent
        {
            None,
            BoxGacha,       // ボックスガチャ
            Exchange,       // 交換所
            Mission,        // ミッション
        }

        /// <summary>タブ位置ごとの内容</summary>
        EContent[] mTabContent;
        /// <summary>タブ位置ごとの参照ID (ガチャグループ・ショップ・ミッショングループ)</summary>
        string[] mTabID;
        /// <summary>
        /// Kind of the tab now shown. It is None until OnTab runs and for an out-of-range index,
        /// and every switch on it in DispContent, _InitContent and Update then does nothing.
        /// </summary>
        EContent mCurrentContent = EContent.None;

        /// <summary>
        /// Content roots found once by child name in Init. A missing child leaves its field null,
        /// which DispContent tolerates through its null-conditional calls.
        /// </summary>
        Transform mBoxGachaRoot;
        Transform mExchangeRoot;
        Transform mMissionRoot;

        /// <summary>
        /// Current step of the box gacha, replaced by each gacha list response. It stays null until
        /// a response lists a step-up for one of this screen's group IDs, and the draw, the content
        /// build and the per-frame update all check for that.
        /// </summary>
        CBoxGachaContent mBoxGacha;
        /// <summary>
        /// Starts as an empty list so the exchange tab can be built before the shop response
        /// arrives. OnListResponseShop swaps in a whole new list rather than editing this one.
        /// </summary>
        CEventExchangeItemList mExchange = new CEventExchangeItemList();
        /// <summary>
        /// Mission content keyed by mission group ID, the same ID stored in mTabID for a mission
        /// tab, so a tab finds its own group with mTabID[mCurrentTabIndex].
        /// </summary>
        Dictionary<string, CMission.MissionContent> mMissions = new Dictionary<string, CMission.MissionContent>();
        /// <summary>
        /// Set only at the end of _Setup, after the tab group exists and the first tab is built.
        /// Until then Update returns at once, even if responses have already raised mUpdate.
        /// </summary>
        bool mReady = false;

        /// <summary>
        /// イベントメニュー初期化
        /// </summary>
        public override void Init(CEventMain main, Transform header)
        {
            base.Init(main, header);
            // The content roots are looked up once and kept for the life of the menu. The side
            // windows and the gacha button, in contrast, are found again by name each time they
            // are used.
            mBoxGachaRoot = base.transform.Find("Content_Box_Gacha");
            mExchangeRoot = base.transform.Find("Content_Exchange");
            mMissionRoot = base.transform.Find("Content_Mission");
            // Setup runs as a coroutine, so Init returns at once, and tab building waits for
            // CommonInit and the server lists.
            StartCoroutine(_Setup());
        }

        IEnumerator _Setup()
        {
            yield return CommonInit();

            // タブの並びを母テーブルから作る
            DEventMotherData mother = mEventMain.mEventMotherData;
            // At least one slot is made even when the mother data gives a count of zero or less,
            // so the arrays and the tab group are never empty. Example: m_iTabQuantity 0 gives one
            // slot, which stays None unless some entry sits at position 0.
            int tab_num = Math.Max(1, mother.m_iTabQuantity);
            mTabContent = new EContent[tab_num];
            mTabID = new string[tab_num];
            // Kinds are placed in the order gacha, shop, mission. If two entries claim the same
            // position, the later kind overwrites the earlier one in both arrays.
            _SetTab(mother.m_Gacha, EContent.BoxGacha);
            _SetTab(mother.m_Shop, EContent.Exchange);
            _SetTab(mother.m_Mission, EContent.Mission);

            // Taps are blocked while every tab's list is fetched, and released before the tab
            // group is built.
            CBtnTapNg.Set(true);
            yield return _LoadAll();
            CBtnTapNg.Set(false);

            // 最初に見せるタブ: 指定のIDがあればそのタブ
            int initial = Math.Max(0, Array.IndexOf(mTabID, CEventMain.mFirstViewTabID));
            // IndexOf gives -1 when no slot holds the requested ID, and Math.Max turns that into
            // tab 0. Example: slots {g1, s1} with s1 requested give tab 1, and a request for x9
            // gives tab 0.
            CreateTabGroup(base.transform.Find("Tab"), tab_num, initial);
            // OnTab is called directly, so the first tab is shown and built without a tap. mReady
            // is raised only after that, so Update starts from a built tab.
            OnTab(initial);
            mReady = true;
        }

        /// <summary>
        /// Writes the kind and ID of each entry into the slot at its tab position. A null array,
        /// meaning no entries of that kind, leaves every slot as it is.
        /// </summary>
        void _SetTab(DEventMotherData.CTabContents[] i_Contents, EContent i_Type)
        {
            if (i_Contents == null)
            {
                return;
            }
            foreach (var content in i_Contents)
            {
                // Entries without an ID or outside the tab count are not shown.
                if (string.IsNullOrEmpty(content.m_sID) || content.m_iTabPosition < 0 || content.m_iTabPosition >= mTabContent.Length)
                {
                    continue;
                }
                // The kind and the ID are always written together, so the two arrays stay aligned
                // slot by slot.
                mTabContent[content.m_iTabPosition] = i_Type;
                mTabID[content.m_iTabPosition] = content.m_sID;
            }
        }

        /// <summary>
        /// True when at least one slot holds the given kind. _LoadAll uses it to skip server
        /// requests for kinds this event has no tab for.
        /// </summary>
        bool _HasContent(EContent i_Type)
        {
            return Array.IndexOf(mTabContent, i_Type) >= 0;
        }

        /// <summary>
        /// 全タブのデータを取得
        /// </summary>
        IEnumerator _LoadAll()
        {
            // Waits for any request already in flight, so the requests below do not start on top
            // of it.
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
            // The needed requests are issued one after the other, with no wait between them here.
            // Each callback rebuilds its own data and raises mUpdate.
            if (_HasContent(EContent.BoxGacha))
            {
                CNetworkRequest.ReqApiGachaListForEvent(OnListResponseGacha);
            }
            if (_HasContent(EContent.Exchange))
            {
                CNetworkRequest.ReqApiShopListForEvent(OnListResponseShop);
            }
            if (_HasContent(EContent.Mission))
            {
                CNetworkRequest.ReqApiMissionListForEvent(OnListResponseMission);
            }
            // The coroutine ends only once nothing is connecting, so callers that yield on it
            // resume after all the requests have finished.
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
        }

        /// <summary>
        /// 内部タブ切り替え
        /// </summary>
        public override void OnTab(int index)
        {
            // An index outside the slots, or a call before the arrays exist, gives None, which
            // hides every content root.
            mCurrentContent = (mTabContent != null && index >= 0 && index < mTabContent.Length) ? mTabContent[index] : EContent.None;
            // Roots are switched before the content is built, so the build runs on the root that
            // has just become active.
            DispContent(true);
            _InitContent();
        }

        /// <summary>
        /// 表示切り替え
        /// </summary>
        public override void DispContent(bool sw)
        {
            // Each element is active only when the menu is shown (sw) and the current kind owns
            // it. DispContent(false) therefore hides every root and side window at once.
            mBoxGachaRoot?.gameObject.SetActive(sw && mCurrentContent == EContent.BoxGacha);
            base.transform.Find("Gacha_Button")?.gameObject.SetActive(sw && mCurrentContent == EContent.BoxGacha);
            base.transform.Find("Window_Possess_Gacha_Item")?.gameObject.SetActive(sw && mCurrentContent == EContent.BoxGacha);
            mExchangeRoot?.gameObject.SetActive(sw && mCurrentContent == EContent.Exchange);
            base.transform.Find("Window_Possess_Item")?.gameObject.SetActive(sw && mCurrentContent == EContent.Exchange);
            mMissionRoot?.gameObject.SetActive(sw && mCurrentContent == EContent.Mission);
        }

        void _InitContent()
        {
            // The event ID is passed as the title to every content builder.
            string title = mEventMain.mEventMotherData.m_sEventID;
            switch (mCurrentContent)
            {
                case EContent.BoxGacha:
                    // Until gacha data has arrived, the gacha tab stays empty. The later response
                    // raises mUpdate, and Update builds the tab then.
                    if (mBoxGacha != null)
                    {
                        ContentInitBoxGacha(mBoxGachaRoot, base.transform.Find("Window_Possess_Gacha_Item"), base.transform.Find("Gacha_Button"), mBoxGacha, title);
                    }
                    break;
                case EContent.Exchange:
                    ContentInitExchange(mExchangeRoot, base.transform.Find("Window_Possess_Item"), mExchange, title);
                    break;
                case EContent.Mission:
                    CMission.MissionContent mission;
                    // A mission tab finds its group by the ID of the selected tab. A group the
                    // response left out, or one with no DMissionGroup row, leaves the tab unbuilt.
                    if (mMissions.TryGetValue(mTabID[mCurrentTabIndex], out mission))
                    {
                        ContentInitMission(mMissionRoot, mission);
                    }
                    break;
            }
        }

        void Update()
        {
            // Nothing runs until _Setup has finished, so early responses only leave mUpdate raised
            // for the first frame after setup.
            if (!mReady)
            {
                return;
            }
            // データを取り直した後は表示を作り直す
            if (mUpdate)
            {
                // One raised flag gives one rebuild, of the tab now shown only. Other tabs are
                // rebuilt when OnTab selects them.
                mUpdate = false;
                _InitContent();
            }
            // 1フレームに1行ずつ作る
            switch (mCurrentContent)
            {
                case EContent.BoxGacha:
                    if (mBoxGacha != null) ContentUpdateBoxGacha(mBoxGachaRoot);
                    break;
                case EContent.Exchange:
                    ContentUpdateExchange(mExchangeRoot);
                    break;
                case EContent.Mission:
                    // Same guard as _InitContent: a mission tab whose group has no content gets no
                    // per-frame update.
                    if (mMissions.ContainsKey(mTabID[mCurrentTabIndex])) ContentUpdateMission();
                    break;
            }
            VoiceCheck();
        }

        /// <summary>
        /// Item taps mean something only on the exchange tab; on other tabs they are ignored.
        /// </summary>
        public override void OnItemBase(int index)
        {
            if (mCurrentContent == EContent.Exchange)
            {
                OnBaseExchange(index);
            }
        }

        /// <summary>
        /// A detail tap opens the box gacha or exchange detail for the same index. A mission tab
        /// ignores it.
        /// </summary>
        public override void OnItemDetail(int index)
        {
            if (mCurrentContent == EContent.BoxGacha)
            {
                OnDetailBoxGacha(index);
            }
            else if (mCurrentContent == EContent.Exchange)
            {
                OnDetailExchange(index);
            }
        }

        //==============================================================================
        // ボックスガチャ
        //==============================================================================
        /// <summary>
        /// ガチャ一覧の受信
        /// Each group of this event lists its step-ups ("gacha_step_up": id, index, executable);
        /// the box of the current step carries what is left in it as "main_items" and
        /// "common_items" (id, item_id, remain_num).
        /// </summary>
        public void OnListResponseGacha(JsonNode json)
        {
            // A response without a valid "gachas" list leaves both mBoxGacha and mUpdate
            // untouched.
            if (!json.KeyIsValid("gachas") || !json["gachas"].IsList())
            {
                return;
            }
            JsonNode gachas = json["gachas"];
            for (int i = 0; i < gachas.Count; i++)
            {
                string group_id = gachas[i]["gacha_gr_id"].GetString();
                // Groups that sit on no tab of this screen, or that have no step-up data, are
                // skipped.
                if (mTabID == null || Array.IndexOf(mTabID, group_id) < 0 || !gachas[i].KeyIsValid("gacha_step_up"))
                {
                    continue;
                }
                JsonNode stepup = gachas[i]["gacha_step_up"];
                for (int j = 0; j < stepup.Count; j++)
                {
                    // Only the first step-up entry of a matching group is used, because the break
                    // below ends the inner loop after it. With several matching groups, the last
                    // one in the list wins, since each overwrites mBoxGacha.
                    var content = new CBoxGachaContent(stepup[j]["id"].GetString(), stepup[j]["index"].GetInt());
                    content.mGachaGroupID = group_id;
                    // A box without "main_items" or "common_items" keeps those lists as the
                    // CBoxGachaContent constructor left them.
                    if (stepup[j].KeyIsValid("main_items"))
                    {
                        content.mCurrentBoxMainItems = CBoxGachaContent.CreateItems(stepup[j]["main_items"]);
                    }
                    if (stepup[j].KeyIsValid("common_items"))
                    {
                        content.mCurrentBoxCommonItems = CBoxGachaContent.CreateItems(stepup[j]["common_items"]);
                    }
                    mBoxGacha = content;
                    break;
                }
            }
            // mUpdate is raised even when no group matched. In that case the tab is rebuilt from
            // the previous mBoxGacha.
            mUpdate = true;
        }

        /// <summary>
        /// ボックスガチャを回す
        /// The draw's answer lists what was drawn ("lottery": pack id, item id; is_new for a character newly
        /// held). After the draw every tab is fetched again, a new character plays its join story as a
        /// gacha draw's does (CGachaNewJoin), and the prizes are listed (one piece a draw) until OK is pressed.
        /// </summary>
        public IEnumerator _ExecBoxGacha(int count, string gachaID)
        {
            // Without gacha data there is nothing to draw, and the buttons and the back handling
            // are left as they are.
            if (mBoxGacha == null)
            {
                yield break;
            }
            // Back navigation and the gacha buttons stay disabled through the whole sequence,
            // including join stories and the prize dialog. They are enabled again only at the end
            // of this coroutine.
            mEnableBack = false;
            DisableGachaButtons();
            CBtnTapNg.Set(true);

            // Both lists are filled by the response callback and read after the request has
            // finished. They start empty, so a draw whose callback adds nothing shows no story and
            // no dialog.
            var drawn = new List<CBoxGachaItem>();
            var joined = new List<string>();
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
            // The draw is sent with the group, step-up ID and progress of the current mBoxGacha,
            // and count as the number of draws.
            CNetworkRequest.ReqApiGachaStepupBox(mBoxGacha.mGachaGroupID, mBoxGacha.mGachaStepupData.m_sID, mBoxGacha.mCurrentProgress, count, json =>
            {
                // The number of "lottery" entries bounds the loop, and each entry becomes one
                // CBoxGachaItem in the order drawn.
                int num = CJsonNodeCtr.GetListCount(json, "lottery");
                for (int i = 0; i < num; i++)
                {
                    JsonNode prize = json["lottery"][i];
                    var item = new CBoxGachaItem(gachaID, prize["id"].GetString(), prize["item_id"].GetString());
                    drawn.Add(item);
                    // Only character prizes flagged is_new are queued for a join story. A
                    // character already held, or any other prize, is only listed.
                    if (item.mType == CBoxGachaItem.Type.Character && CJsonNodeCtr.GetBool(prize, "is_new"))
                    {
                        joined.Add(prize["item_id"].GetString());
                    }
                }
            });
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

            // On error nothing is fetched again and taps are unblocked at once. Whatever the
            // callback collected is still shown below.
            if (!CNetworkRequest.isStatusError)
            {
                // 所持アイテムと全タブを取り直す
                CNetworkRequest.ReqApiPlayerGets(true);
                // The holdings request is sent just before _LoadAll, which first waits for that
                // request to finish connecting.
                yield return _LoadAll();
            }
            CBtnTapNg.Set(false);

            // 新規キャラの加入イベント
            foreach (string chara_id in joined)
            {
                // New characters are handled one at a time. The loop waits first for the scene
                // player to start and then for the join flow to report its end, so stories never
                // overlap.
                CGachaNewJoin.Create(mEventMain.mCanvasDialog, chara_id, 100);
                while (!CAdv.IsPlaying())
                {
                    yield return null;
                }
                yield return new WaitUntil(() => CGachaNewJoin.IsEnd());
            }
            // 引いた景品
            if (drawn.Count > 0)
            {
                // The prize dialog comes only after every join story has ended.
                yield return _ShowPrizes(drawn);
            }

            // The buttons are enabled from mBoxGacha as it is now, which the refetch above may
            // have replaced with the next step.
            EnableGachaButtons(mBoxGacha);
            mEnableBack = true;
        }

        /// <summary>
        /// 引いた景品の一覧 (景品ごとに名前と個数): the game's common dialog, until its OK
        /// </summary>
        IEnumerator _ShowPrizes(List<CBoxGachaItem> drawn)
        {
            // 1回に1個: 同じ景品はまとめて個数を出す (引いた順)
            var names = new List<string>();
            // names keeps the order in which prizes were first seen and counts keeps their
            // tallies, so each prize gets one line. Example: drawn A, B, A gives the lines "A ×2"
            // and "B ×1".
            var counts = new Dictionary<string, int>();
            foreach (var item in drawn)
            {
                if (!counts.ContainsKey(item.Name))
                {
                    names.Add(item.Name);
                    counts[item.Name] = 0;
                }
                counts[item.Name]++;
            }
            var lines = new List<string>();
            foreach (string name in names)
            {
                lines.Add(string.Format("{0} ×{1}", name, counts[name]));
            }
            // One OK dialog shows all the lines joined by newlines. The coroutine returns once the
            // dialog manager reports that nothing is open.
            new CDialog(CDialog.EType.OK, CDialog.ETitle.Confirmation, string.Join("\n", lines), null);
            yield return new WaitWhile(() => CDialogMgr.IsOpen());
        }

        /// <summary>
        /// ボックスのリセット
        /// </summary>
        public IEnumerator OnLotteryReset(string gacha_group_id, string gacha_stepup_id, int progress)
        {
            // A reset follows the same pattern as a draw: block back and taps, wait for a free
            // connection, send, then wait for the reply.
            mEnableBack = false;
            CBtnTapNg.Set(true);

            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
            CNetworkRequest.ReqApiGachaStepupReset(gacha_group_id, gacha_stepup_id, progress);
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

            // After a successful reset, only the gacha list is fetched again. On error the old box
            // stays shown.
            if (!CNetworkRequest.isStatusError)
            {
                CNetworkRequest.ReqApiGachaListForEvent(OnListResponseGacha);
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
            }

            CBtnTapNg.Set(false);
            mEnableBack = true;
        }

        //==============================================================================
        // 交換所
        //==============================================================================
        /// <summary>
        /// 交換所の受信 ("shops": id, normal_product: id, count, is_new)
        /// </summary>
        public void OnListResponseShop(JsonNode json)
        {
            // A fresh list is built and assigned only at the end, so the tab never sees a
            // half-filled list.
            var list = new CEventExchangeItemList();
            int shop_count = CJsonNodeCtr.GetListCount(json, "shops");
            for (int i = 0; i < shop_count; i++)
            {
                JsonNode shop = json["shops"][i];
                string shop_id = shop["id"].GetString();
                if (mTabID == null || Array.IndexOf(mTabID, shop_id) < 0)
                {
                    continue;
                }
                // Each matching shop overwrites mShopSettingData. With several shops on this
                // screen, the list keeps the last shop's setting, while all their products are
                // added to the one list.
                list.mShopSettingData = DShopSetting.GetData(shop_id);
                int product_count = CJsonNodeCtr.GetListCount(shop, "normal_product");
                for (int p = 0; p < product_count; p++)
                {
                    JsonNode product = shop["normal_product"][p];
                    // Products without a DShopProductGroup row are left out.
                    if (DShopProductGroup.GetData(product["id"].GetString()) == null)
                    {
                        continue;
                    }
                    var item = CEventExchangeItem.Create(product["id"].GetString());
                    // 交換済み数を引いた残り (上限なしは0のまま)
                    item.mRemain = Math.Max(0, item.mCapacity - CJsonNodeCtr.GetLong(product, "count"));
                    item.mIsNew = CJsonNodeCtr.GetBool(product, "is_new");
                    item.SetBuyable();
                    list.mItems.Add(item);
                }
            }
            // Currencies are set up after all items have been added, from the whole list.
            list.SetupCurrenciesFromItems();
            mExchange = list;
            mUpdate = true;
        }

        //==============================================================================
        // ミッション
        //==============================================================================
        /// <summary>
        /// ミッション一覧の受信 ("mission_list", as on the mission screen)
        /// </summary>
        public void OnListResponseMission(JsonNode json)
        {
            // The dictionary is cleared before it is filled again. A group missing from this
            // response loses its content, and its tab stays unbuilt until the next response.
            mMissions.Clear();
            int group_count = CJsonNodeCtr.GetListCount(json, "mission_list");
            for (int i = 0; i < group_count; i++)
            {
                JsonNode group = json["mission_list"][i];
                string group_id = group.GetString("mission_group");
                if (mTabID == null || Array.IndexOf(mTabID, group_id) < 0)
                {
                    continue;
                }
                var content = new CMission.MissionContent();
                content.mMissionGroup = DMissionGroup.GetData(group_id);
                // Groups without a DMissionGroup row are skipped.
                if (content.mMissionGroup == null)
                {
                    continue;
                }
                content.mIsReleased = group.GetBool("released");
                content.mMissionGroupPossessionID = group.GetString("possession_id");
                content.mIsCompleted = group.GetBool("completed");
                content.mIsRecieved = group.GetBool("received");
                // The group's start and end dates are read with DateTime.MinValue and
                // DateTime.MaxValue passed as the default values.
                content.mStart = content.mMissionGroup.m_sStartDate.GetDate(DateTime.MinValue);
                content.mEnd = content.mMissionGroup.m_sEndDate.GetDate(DateTime.MaxValue);
                content.mIsNew = group.GetBool("is_new");

                int mission_count = group.GetListCount("mission");
                for (int j = 0; j < mission_count; j++)
                {
                    JsonNode node = group["mission"][j];
                    var reward = new CMission.Reward();
                    // Missions without a DMissionSetting row are skipped. mIndex below still
                    // records j, so indexes in mMissionSettings can have gaps.
                    reward.mMission = DMissionSetting.GetData(node.GetString("mission_id"));
                    if (reward.mMission == null)
                    {
                        continue;
                    }
                    reward.mObtained = node.GetBool("received");
                    reward.mMissionPossessionID = node.GetString("possession_id");
                    reward.mReleased = node.GetBool("released");
                    reward.mEnd = node.GetDateTime("end_dt");
                    // A mission's end is capped at its group's end, and the earlier of the two is
                    // kept. Example: a mission ending on day 20 in a group ending on day 15 gets
                    // day 15.
                    reward.mEnd = reward.mEnd < content.mEnd ? reward.mEnd : content.mEnd;
                    reward.mWhole = node.GetLong("all");
                    reward.mProgress = node.GetLong("progress");
                    // ?. gives null when the reward group has no row. Such a mission, or one whose
                    // reward array is empty, is skipped below.
                    reward.mRewards = DItemRewardGroup.GetData(reward.mMission.m_sRewardID)?.GetConstantRewards();
                    if (reward.mRewards == null || reward.mRewards.Length == 0)
                    {
                        continue;
                    }
                    reward.mIsNew = node.GetBool("is_new");
                    // mIndex keeps the position in the server's list, not the position in
                    // mMissionSettings.
                    reward.mIndex = j;
                    content.mMissionSettings.Add(reward);
                }
                // The indexer overwrites any earlier entry for the same group ID.
                mMissions[group_id] = content;
            }
            mUpdate = true;
        }

        /// <summary>
        /// ミッション報酬受け取り後: 一覧を取り直す
        /// </summary>
        public void OnMissionReceive(JsonNode json)
        {
            // After a receive, the whole mission list is fetched again, and OnListResponseMission
            // rebuilds every group and raises mUpdate.
            CNetworkRequest.ReqApiMissionListForEvent(OnListResponseMission);
        }
    }
}
