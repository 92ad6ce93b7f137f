/*
 * Drives a home-screen quest detail panel with two tabs: quest info and enemy info. Initialize
 * must run first. It finds the panel's child objects by path, registers the tab and challenge
 * buttons, and hides the panel. Setting then loads a quest and its battle and rebuilds every
 * section from them: title, clear or challenge limit, first-clear rewards, restrictions, enemy
 * class icons, and the drop and enemy lists. The two lists are built by frame-spread coroutines,
 * and each can be cancelled through a shared flag object. Update runs the buttons, the skip-ticket
 * widget and the AP readout each frame, and stops while a blocking dialog is open. The challenge
 * button writes the chosen quest into CGameWork.m_BattleData and picks the next scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Galvarex;
using Galvarex.Adv;
using Galvarex.Game;
using Galvarex.MD;
using Obdanor.Feature;
using SelbeDex;

namespace Galvarex.Home
{
    /// <summary>
    /// A MonoBehaviour that also collects asset bundles, so the icon loaders can open the bundles
    /// they need before they create sprites.
    /// </summary>
    public class CHomeQuestDetail : CAssetBundleCollectorMonoBehaviour
    {
        /// <summary>
        /// Tabs of the detail panel; Max counts the real tabs and is not a tab itself.
        /// </summary>
        public enum ETab
        {
            QuestInfo = 0,
            EnemyInfo,
            Max
        }
        /// <summary>
        /// Which limit the panel shows and enforces: a cap on clears or a cap on challenges. It
        /// picks the dialog text when the cap is reached.
        /// </summary>
        public enum LimitType
        {
            Clear = 0,
            Challenge,
        }
        /// <summary>
        /// Cancellation token for the icon coroutines. The starter keeps a reference and sets
        /// m_bBreak, and the running coroutine checks it before each icon and stops.
        /// </summary>
        public class CCoroutineHandler
        {
            public bool m_bBreak;
        }
        /// <summary>
        /// Button controller key for the challenge button; _PushButtonDetail compares against it to
        /// route presses.
        /// </summary>
        private const string Detail_ChallengeBtnKey = "DetailChallengeBtnKey";
        /// <summary>
        /// Keys for the tab buttons, in ETab order: index 0 is quest info, index 1 is enemy info.
        /// </summary>
        private readonly string[] TabBtnKey = {
            "DetailTabQuestInfoBtnKey",
            "DetailTabEnemyInfoBtnKey"
        };
        public Transform m_DetailTrans = null;
        private Transform m_CanvasTrans = null;
        /// <summary>
        /// Controller for every button on the panel: the tabs, the challenge button, the
        /// first-clear reward slots and the drop icons.
        /// </summary>
        private CButtonCtr m_BtnCtr = null;  
        private string m_QuestGroupID;
        private string m_QuestWorldID;
        private string m_QuestStageID;
        public DQuestData m_QuestData = null;
        private DQuestBattleData m_BattleData = null;
        /// <summary>
        /// Text object showing "cost/current AP". It is refreshed only when either number changes.
        /// </summary>
        private Transform m_ApTrans = null;
        /// <summary>
        /// Last values written to the AP text. They are set to -1 at start so the first valid
        /// update always writes.
        /// </summary>
        private int m_PrevNowAp;
        private int m_PrevUseAp;
        private CQuestList.Type m_QuestListType;
        /// <summary>
        /// Skip-ticket widget, rebuilt on every Setting. Its ticket count multiplies the AP cost
        /// and blocks the challenge button when above 1.
        /// </summary>
        private CSkipTicket m_SkipTicket = null;
        /// <summary>
        /// Blocking dialog. While it is non-null, Update skips all button handling until OK is
        /// chosen.
        /// </summary>
        private CDialog m_Dialog = null;
        /// <summary>
        /// True when the quest's clear or challenge cap is reached. The challenge button is then
        /// shown disabled and only opens a notice.
        /// </summary>
        private bool m_bQuestLimit = false;
        private LimitType m_QuestLimitType = LimitType.Clear;
        public bool m_bTutorial = false;
        /// <summary>
        /// Set when the challenge button is pressed in tutorial mode; nothing else happens in that
        /// case.
        /// </summary>
        public bool m_bTutorialChallengePush = false;
        /// <summary>
        /// Static, so the selected tab is shared by all instances and carries over between Setting
        /// calls. A hidden quest resets it to QuestInfo.
        /// </summary>
        private static ETab    m_Tab        = ETab.QuestInfo;
        /// <summary>
        /// Handlers of the drop and enemy coroutines now running. They are kept so a rebuild can
        /// cancel the old coroutine.
        /// </summary>
        private CCoroutineHandler m_DropCroutineHandler = null;
        private CCoroutineHandler m_EnemyCroutineHandler = null;
        private CButtonCtr m_RewardBtnCtr = null;

        //初期化
        public void Initialize(Transform i_CanvasTrans, Transform i_DetailTrans)
        {
            // Finds the panel parts, registers the buttons and leaves the panel hidden. Setting
            // must follow before the panel shows a quest.
            Transform work_trans;

            m_BtnCtr = new CButtonCtr();

            m_DetailTrans = i_DetailTrans;
            m_CanvasTrans = i_CanvasTrans;

            m_DetailTrans.gameObject.SetActive(false);

            m_bQuestLimit = false;

            m_ApTrans = m_DetailTrans.Find("Base/Ap/Num_Ap");
            m_PrevNowAp = -1;
            m_PrevUseAp = -1;
            // No quest is loaded yet, so only the button state part of UpdateAp can run here. It
            // null-checks the challenge button, which is not registered yet.
            UpdateAp();

            //ボタンコントローラ初期化
            m_BtnCtr.Initialize(m_CanvasTrans.GetComponent<RectTransform>());

            //クエスト情報ボタン登録
            work_trans = m_DetailTrans.Find("Base/Tab_L");
            // The tab buttons use the one-way switch animation, so SetTabDetail can turn each one
            // on or off through SetSwitch.
            m_BtnCtr.AddButton(TabBtnKey[0], work_trans.gameObject, _PushButtonDetail).SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
            //敵構成情報ボタン登録
            work_trans = m_DetailTrans.Find("Base/Tab_R");
            m_BtnCtr.AddButton(TabBtnKey[1], work_trans.gameObject, _PushButtonDetail).SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);

            //挑戦ボタン登録
            work_trans = m_DetailTrans.Find("Base/Btn_Challange");

            m_BtnCtr.AddButton(Detail_ChallengeBtnKey, work_trans.gameObject, _PushButtonDetail);

            // Registers the three first-clear reward slots as buttons. SetItemReward later fills
            // them with content.
            InitItemReward();

            m_Dialog = null;

        }

        //ボタン上のセッティング
        public void Setting(string i_GroupID, string i_WorldID, string i_StageID, string i_QuestID, string i_BattleID)
        {
            // Looks up the quest and battle records by ID and forwards them. If no quest is found,
            // the other overload returns at once and the panel keeps its previous content.
            Setting(i_GroupID, i_WorldID, i_StageID, DQuest.GetData(i_QuestID), DQuestBattle.GetData(i_BattleID));
        }

        //ボタンセッティング
        public void Setting(string i_GroupID, string i_WorldID, string i_StageID, DQuestData i_QuestData, DQuestBattleData i_BattleData)
        {
            // The battle data may be null here; only the quest is required to proceed.
            if (i_QuestData == null)
            {
                return;
            }
            m_QuestGroupID = i_GroupID;
            m_QuestWorldID = i_WorldID;
            m_QuestStageID = i_StageID;
            m_QuestData = i_QuestData;
            m_BattleData = i_BattleData;

            // Type None means the quest is not yet on the player's quest list. Such a quest is
            // shown as hidden throughout the panel.
            m_QuestListType = CQuestList.GetType(CQuestList.Category.Quest, i_QuestData.m_sID);

            //クエストタイトル
            TextMeshProUGUI work_title = m_DetailTrans.Find("Base/Title").GetComponent<TextMeshProUGUI>();
            if (m_QuestListType == CQuestList.Type.None)
            {
                work_title.text = "？？？？";
            }
            else
            {
                work_title.text = m_QuestData.m_sQuestTitle;
            }


            Transform work_limit_trans = m_DetailTrans.Find("Base/Text_Rest_Challange");
            TextMeshProUGUI work_limit_name = work_limit_trans.GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI work_limit_num = m_DetailTrans.Find("Base/Text_Rest_Challange/Num_Challange").GetComponent<TextMeshProUGUI>();
            m_bQuestLimit = false;
            // Quests without a clear or challenge cap hide the limit line; m_bQuestLimit then
            // stays false.
            if (CQuestLimit.IsClearAndChallenge(m_QuestData, m_BattleData) == false)
            {
                work_limit_trans.gameObject.SetActive(false);
            }
            else
            {
                var (suLimNum, suNowClear, suLimChallenge, suNowChallenge) = CQuestLimit.GetClearAndChallengeCount(m_QuestData, m_BattleData);
                work_limit_trans.gameObject.SetActive(true);
                // A nonzero clear cap takes priority over the challenge cap. For example, a clear
                // cap of 5 with 2 clears shows "2/5" under the clear-limit label.
                if (suLimNum != 0)
                {
                    //クリア回数制限
                    m_QuestLimitType = LimitType.Clear;
                    work_limit_name.text = DSystemMessage.GetMessage("M0018_02");
                    work_limit_num.text = $"{suNowClear}/{suLimNum}";
                }
                else
                {
                    //挑戦回数制限
                    m_QuestLimitType = LimitType.Challenge;
                    work_limit_name.text = DSystemMessage.GetMessage("M0018_01");
                    work_limit_num.text = $"{suNowChallenge}/{suLimChallenge}";
                }
                // The reached flag is computed separately from the displayed counts and drives
                // both the button look and the notice dialog.
                m_bQuestLimit = CQuestLimit.IsClearAndChallengeLimit(m_QuestData, m_BattleData);
            }

            CButton work_challange_btn = m_BtnCtr.GetButton(Detail_ChallengeBtnKey);
            if (m_bQuestLimit)
            {
                work_challange_btn.ChangeAnimeClipTogatherDisabled();
            }
            else
            {
                work_challange_btn.ChangeAnimeClipTogatherUndo();
            }
            
            Transform secret_trans = m_DetailTrans.Find("Base/Close_Quest");
            // A hidden quest shows the cover and skips the enemy and drop lists entirely, so any
            // lists from a previous quest stay in place under the cover.
            if (m_QuestListType == CQuestList.Type.None)
            {
                secret_trans.gameObject.SetActive(true);
                m_Tab = ETab.QuestInfo;
            }
            else
            {
                secret_trans.gameObject.SetActive(false);
                //敵構成のセッティング
                SetEnemyInfo();
                //ドロップデータのセッティング
                SetDropInfo();
            }

            //報酬アイテムのセッティング
            SetItemReward();

            //回数制限のセッティング
            SetQuestLimit();

            //敵出現情報のセッティング
            SetEnemyAppea();

            Transform work_trans = m_DetailTrans.Find("Base/Ticket_Skip");
            // A new skip-ticket widget is built for each quest. From then on its ticket count
            // feeds UpdateAp and the challenge handler.
            m_SkipTicket = new CSkipTicket(this, work_trans, m_CanvasTrans.GetComponent<RectTransform>(), m_QuestGroupID, m_QuestWorldID, m_QuestStageID, i_QuestData, i_BattleData);

            //作成したボタンを初期化
            SetTabDetail(m_Tab);
        }

        /// <summary>
        /// Each frame: if a dialog is open, it only waits for OK and clears it. Otherwise it runs
        /// both button sources and refreshes the AP line.
        /// </summary>
        public void Update()
        {
            if (m_Dialog != null)
            {
                if (m_Dialog.m_SelectBtn == Galvarex.Game.CDialog.BTN_OK)
                {
                    m_Dialog = null;
                }
                return;
            }
            m_BtnCtr?.Update();
            m_SkipTicket?.Update();

            UpdateAp();
        }

        public void SetActive(bool i_bActive)
        {
            m_DetailTrans.gameObject.SetActive(i_bActive);
        }

        public bool IsActive()
        {
            // Uses activeInHierarchy, so a hidden parent also makes the panel count as inactive.
            return m_DetailTrans.gameObject.activeInHierarchy;
        }

        //タブの詳細表示
        private void SetTabDetail(ETab i_Tab)
        {
            // Shows the content of the chosen tab, hides the other one, and sets the two tab
            // buttons to match.
            CButton work_btn;
            Transform work_trans;

            work_trans = m_DetailTrans.Find("Base/Content_Tab_L");
            Transform work_trans2 = m_DetailTrans.Find("Base/Content_Tab_R");

            work_btn = m_BtnCtr.GetButton(TabBtnKey[0]);
            CButton button_switch_btn = m_BtnCtr.GetButton(TabBtnKey[1]);
            if (i_Tab == ETab.QuestInfo)
            {

                work_btn.SetSwitch(true);
                work_trans.gameObject.SetActive(true);

                button_switch_btn.SetSwitch(false);
                work_trans2.gameObject.SetActive(false);

            }
            else
            {

                work_btn.SetSwitch(false);
                work_trans.gameObject.SetActive(false);

                button_switch_btn.SetSwitch(true);
                work_trans2.gameObject.SetActive(true);
            }
            // Stored in the static field, so the next Setting reopens the same tab.
            m_Tab = i_Tab;

        }

        //AP表示更新
        void UpdateAp()
        {
            // Defaults to one run before the skip-ticket widget exists, so the cost shown equals a
            // single battle.
            int count = 1;
            if(m_SkipTicket != null)
            {
                count = m_SkipTicket.GetUseTicketCount();
            }
            if(m_QuestData != null && m_BattleData != null)
            {
                //消費AP表示
                if (m_ApTrans != null)
                {
                    // Total cost is per-battle AP times ticket count. For example, 10 AP with 3
                    // tickets gives 30, shown as "30/current AP".
                    int total = CGameWork.GetBattleUseAp(m_QuestData, m_BattleData) * count;
                    //前回の数値と今回の数値が違うときは変更する
                    if (m_PrevUseAp != total || m_PrevNowAp != CGameWork.m_PlayerData.m_Ap)
                    {
                        m_ApTrans.GetComponent<TextMeshProUGUI>().text = $"{total}/{CGameWork.m_PlayerData.m_Ap}";
                        m_PrevUseAp = total;
                        m_PrevNowAp = CGameWork.m_PlayerData.m_Ap;
                    }
                }

            }
            CButton work_btn;
            work_btn = m_BtnCtr.GetButton(Detail_ChallengeBtnKey);
            if (work_btn != null)
            {
                // The limit wins over the ticket count. Without a limit, the button stays active
                // only at exactly one ticket and looks disabled for any other count.
                if (m_bQuestLimit)
                {
                    work_btn.ChangeAnimeClipTogatherDisabled();
                }
                else
                {
                    if (count == 1)
                    {
                        work_btn.ChangeAnimeClipTogatherUndo();
                    }
                    else
                    {
                        work_btn.ChangeAnimeClipTogatherDisabled();
                    }
                }
            }

        }

        //フィールドへ戻る場合の設定
        private void NoneBattleReqest()
        {
            // Used when the battle record has no battle. It skips the support and preparation
            // scenes and moves the home mode straight to BattleStart.
            CHome.GoBattleContinueData(false);
            CHomeMode.SetNextMode(CHomeMode.EMode.BattleStart);
        }

        //クエスト決定
        public void DecisionQuest(bool i_bBtlRetry, int i_Flag = 0)
        {
            // Expects CGameWork.m_BattleData to be filled already, as _PushButtonDetail does. The
            // group lookup below reads that shared data, not this panel's fields.
            if (m_BattleData.IsBattleExist())
            {
                DQuestGroupData work_group = DQuestGroup.GetData(CGameWork.m_BattleData.m_QuestGroupID);
                // Sub-group quests started outside HomeTop, or starts made while the support or
                // preparation scene is already loaded, take the direct battle path instead of
                // opening a new setup scene.
                if ((work_group != null
                        && work_group.m_sDispSelect == DQuestDefine.GROUP_SUB
                        && !CScene.IsExist("HomeTop"))
                    || CScene.IsExist("HomeSupport")
                    || CScene.IsExist("HomePreparation"))
                {
                    //バトル関連を終了させる
                    CHomeTop.SceneSettingGoBattle(0);
                }
                else
                {
                    // Fixed battles open the preparation scene; all others open support selection.
                    // i_Flag is passed to either one.
                    string scene_name = CGameWork.m_BattleData.IsFixedBattle() ? "HomePreparation" : "HomeSupport";
                    if (scene_name == "HomePreparation")
                        CHomePreparation.SceneSetting(null, null, i_Flag);
                    else
                        CHomeSupport.SceneSetting(true, i_bBtlRetry, i_Flag);
                }
            }
            else
            {
                //戦闘なしの場合は、次のシーンへ
                NoneBattleReqest();
            }
            
        }

        //押した場合の処理
        private void _PushButtonDetail(CButton i_Btn)
        {
            // Routes presses by button key: the two tabs switch content with a sound, and the
            // challenge key starts the quest flow.
            if (i_Btn.m_Key == TabBtnKey[0])
            {
                SetTabDetail(ETab.QuestInfo);
                //クエスト情報を見る事が出来ます
                CSound.PlaySE(10002);
            }
            else if (i_Btn.m_Key == TabBtnKey[1])
            {
                SetTabDetail(ETab.EnemyInfo);
                //敵情報を見る事が出来ます。
                CSound.PlaySE(10002);
            }
            else if (i_Btn.m_Key == Detail_ChallengeBtnKey)
            {
                // At the cap, it shows a clear-cap or challenge-cap notice through m_Dialog, which
                // also pauses Update, and it starts nothing.
                if (m_bQuestLimit)
                {
                    if(m_QuestLimitType == LimitType.Clear)
                    {
                        m_Dialog= new CDialog(CDialog.EType.OK, DSystemMessage.GetMessage("M0018_13"), DSystemMessage.GetMessage("M0018_14"), null);
                    }
                    else 
                    {
                        m_Dialog = new CDialog(CDialog.EType.OK, DSystemMessage.GetMessage("M0018_15"), DSystemMessage.GetMessage("M0018_16"), null);
                    }
                    return;
                }
                if (m_bTutorial)
                {
                    m_bTutorialChallengePush = true;
                }
                else
                {
                    // Two or more skip tickets ask the player to reset the ticket count instead of
                    // starting. This dialog works through its callback and is not kept in
                    // m_Dialog.
                    if(m_SkipTicket.GetUseTicketCount()>= 2)
                    {
                        new CDialog(CDialog.EType.OkCancel,
                            DSystemMessage.GetMessage("M0018_05"),
                            DSystemMessage.GetMessage("M0018_06"),
                            (CDialog a) =>
                            {
                                if(a.m_SelectBtn == Galvarex.Game.CDialog.BTN_OK)
                                {
                                    m_SkipTicket.UseTicketCountClear();
                                }
                                return;
                            });
                        
                    }else
                    {
                        // Compares the single-run cost against maximum AP, not current AP. Only a
                        // quest that can never be afforded is refused here, and the early return
                        // also skips the start sound.
                        int su_useTotal = CGameWork.GetBattleUseAp(m_QuestData, m_BattleData);
                        //スタミナが足りない場合は何もしない
                        if (CGameWork.m_PlayerData.m_ApMax < su_useTotal)
                        {
                            m_Dialog = new CDialog(CDialog.EType.OK, DSystemMessage.GetMessage("M0018_03"), DSystemMessage.GetMessage("M0018_04"), null);
                            return;
                        }

                        //挑戦するクエスト情報をセット
                        CGameWork.m_BattleData.m_QuestGroupID = m_QuestGroupID;
                        CGameWork.m_BattleData.m_WorldID = m_QuestWorldID;
                        CGameWork.m_BattleData.m_StageID = m_QuestStageID;
                        CGameWork.m_BattleData.m_QuestID = m_QuestData.m_sID;
                        CGameWork.m_BattleData.m_BtlID = (m_BattleData == null) ? ("") : (m_BattleData.m_sID);

                        DecisionQuest(false);

                    }

                    //アドベンチャー再生中なら停止させる（チュートリアル）
                    if (CAdv.IsPlaying())
                        CAdv.SetEnd();
                }
                //クエスト出発する
                CSound.PlaySE(10000);

            }
        }

        //ドロップ情報をセットする
        private void SetDropInfo()
        {
            //ドロップ
            Transform work_trans = m_DetailTrans.Find("Base/Content_Tab_R/Drop_Reward/Scroll View/Viewport/Content");

            // Drop icons are built only after the "tutorial_dl_start" tutorial is cleared; before
            // that, the list is only emptied.
            bool flg = false;
            if (CGameWork.IsTutorialClear("tutorial_dl_start"))
                flg = true;

            // Cancels any coroutine still filling this list, so it stops before adding more icons
            // to the content being rebuilt.
            if (m_DropCroutineHandler != null)
            {
                m_DropCroutineHandler.m_bBreak = true;
            }
            m_DropCroutineHandler = null;
            // Starts at child 2 to keep the first two children. The coroutine looks up its two
            // template icons by name under this same root.
            for (int i = 2; i < work_trans.childCount; i++)
            {
                CGameObjCtr.Destory(work_trans.GetChild(i).gameObject);
            }

            if (flg == false)
                return;

            m_DropCroutineHandler = new CCoroutineHandler();
            // Uses a fresh handler, so setting the break flag on the old one never stops this new
            // run.
            StartCoroutine(LoadDropItemCoroutine(work_trans, m_DropCroutineHandler));
        }

        /// <summary>
        /// Hides both templates, then clones one icon per drop entry, one per frame. Drops the
        /// player has already obtained from this battle get a real, clickable item icon; the rest
        /// get the secret icon.
        /// </summary>
        public IEnumerator LoadDropItemCoroutine(Transform i_RootTrans, CCoroutineHandler i_Handler)
        {
            GameObject org_secret_icon = i_RootTrans.Find("Icon_Secret_128x128").gameObject;
            org_secret_icon.SetActive(false);
            GameObject org_item_icon = i_RootTrans.Find("Icon_Item_128x128").gameObject;
            org_item_icon.SetActive(false);

            List<DItemRewardData> list = CIconUtility.GetDropIconList(m_BattleData);

            foreach (DItemRewardData reward in list)
            {
                // Checked before each clone, so a cancelled run stops within one frame of the
                // rebuild.
                if (i_Handler.m_bBreak == true)
                {
                    break;
                }

                bool open_flg = false;
                if (CQuestBattleDrop.ItemDropExist(m_BattleData.m_sID, reward))
                {
                    open_flg = true;
                }

                GameObject I_game;
                if (open_flg == false)
                {
                    I_game = CGameObjCtr.Clone(org_secret_icon, i_RootTrans);
                }
                else
                {
                    I_game = CGameObjCtr.Clone(org_item_icon, i_RootTrans);

                    SetOpenDropIcon(I_game.transform, reward);

                }
                I_game.SetActive(true);

                // Waits one frame per icon to spread the cloning and asset loading over several
                // frames.
                yield return null;
            }
        }

        /// <summary>
        /// Makes a cloned drop icon clickable, with the reward as its parameter, and fills it by
        /// reward type. Each type opens its matching asset bundle before the box is set up.
        /// </summary>
        public void SetOpenDropIcon(Transform i_Root, DItemRewardData i_Reward)
        {
            i_Root.gameObject.AddComponent<Button>();

            // Every drop icon shares the "drop_button" key. _DropPushButton tells them apart only
            // by the attached reward object.
            m_BtnCtr.AddButton("drop_button", i_Root.gameObject, _DropPushButton).SetParamObject(i_Reward);

            //報酬データ
            CRewardItemBox work = i_Root.gameObject.GetComponent<CRewardItemBox>();
            // Reuses an existing reward box on the clone if there is one and adds one only when
            // missing.
            if (!work)
                work = i_Root.gameObject.AddComponent<CRewardItemBox>();

            CRewardItemBox.State state = CRewardItemBox.State.QuestInfo;

            //ドロップ情報
            switch (i_Reward.m_eRewardType)
            {
                case DItemRewardData.RewardType.Item:
                    {
                        OpenItemIconAssetBundle(DItemSetting.GetData(i_Reward.m_sItemID));
                        work.InitItem(state, i_Reward.m_sItemID, -1, 0);
                        break;
                    }
                case DItemRewardData.RewardType.Character:
                    {
                        OpenCharacterImageAssetBundle(DCharacter.GetData(i_Reward.m_sCharaID));
                        work.InitCharacter(state, i_Reward.m_sCharaID, 0, 0, false, false);
                        break;
                    }
                case DItemRewardData.RewardType.Fragment:
                    {
                        OpenFragmentImageAssetBundle(DFragment.GetData(i_Reward.m_sFragmentID));
                        work.InitFragment(state, i_Reward.m_sFragmentID, false, false, false, -1, 0);
                        break;
                    }
                case DItemRewardData.RewardType.IllusionStone:
                    {
                        OpenIllusionStoneAssetBundle(DItemIllusionStone.GetData(i_Reward.m_sIllsStnID));
                        work.InitStone(state, i_Reward.m_sIllsStnID, -1, 0);
                        break;
                    }
            }
        }

        //ドロップのボタン
        private void _DropPushButton(CButton i_Btn)
        {
            // Opens a detail window only for item and illusion-stone drops; character and fragment
            // drops do nothing when pressed.
            DItemRewardData data = (DItemRewardData)i_Btn.GetParamObject();

            switch (data.m_eRewardType)
            {
                case DItemRewardData.RewardType.Item:
                    {

                        // The window is opened under the nearest CSafeArea ancestor, with 19999
                        // passed along. Without such an ancestor, nothing opens and no sound
                        // plays.
                        CSafeArea safe_area = m_DetailTrans.gameObject.GetComponentInParent<CSafeArea>();
                        if (safe_area != null)
                        {
                            CSound.PlaySE(10000);
                            StartCoroutine(CItemDetailWindow.Open(DItemSetting.GetData(data.m_sItemID), safe_area.transform, 19999));
                        }
                        break;
                    }
                case DItemRewardData.RewardType.IllusionStone:
                    {
                        CSafeArea safe_area = m_DetailTrans.gameObject.GetComponentInParent<CSafeArea>();
                        if (safe_area != null)
                        {
                            CSound.PlaySE(10000);
                            StartCoroutine(CItemDetailWindow.Open(DItemIllusionStone.GetData(data.m_sIllsStnID), safe_area.transform, 19999));
                        }
                        break;
                    }
            }
        }
        //敵情報をセットする
        private void SetEnemyInfo()
        {
            // Same rebuild pattern as SetDropInfo: gated on the same tutorial, cancels the old
            // coroutine, keeps the first two children and starts a fresh one.
            Transform work_trans = m_DetailTrans.Find("Base/Content_Tab_R/Enemy_Type/Scroll View/Viewport/Content");

            bool flg = false;
            if (CGameWork.IsTutorialClear("tutorial_dl_start"))
                flg = true;

            if(m_EnemyCroutineHandler != null)
            {
                m_EnemyCroutineHandler.m_bBreak = true;
            }
            m_EnemyCroutineHandler = null;

            for (int i = 2; i < work_trans.childCount; i++)
            {
                CGameObjCtr.Destory(work_trans.GetChild(i).gameObject);
            }

            if (flg == false)
                return;

            m_EnemyCroutineHandler = new CCoroutineHandler();
            StartCoroutine(LoadEnemyCoroutine(work_trans, m_EnemyCroutineHandler));

        }



        /// <summary>
        /// Clones one icon per enemy pack, one per frame. A pack is revealed if any of the enemy
        /// IDs in its sub list has been met in this battle; otherwise it shows the secret icon.
        /// </summary>
        public IEnumerator LoadEnemyCoroutine(Transform i_RootTrans, CCoroutineHandler i_Handler)
        {
            GameObject org_secret_icon = i_RootTrans.Find("Icon_Secret_128x128").gameObject;
            org_secret_icon.SetActive(false);
            GameObject org_enemy_icon = i_RootTrans.Find("Icon_Enemy_128x128").gameObject;
            org_enemy_icon.SetActive(false);

            List<(DQuestBattleData.CEnemyPackData, List<string>)> list = CIconUtility.GetIconEnemyList(m_BattleData);

            foreach((DQuestBattleData.CEnemyPackData pack, List<string> sub_list) in list)
            {
                if(i_Handler.m_bBreak == true)
                {
                    break;
                }
                bool open_flg = false;
                for (int i = 0; i < sub_list.Count; i++)
                {
                    //敵のデータがある場合
                    if (CQuestBattleDrop.EnemyExist(m_BattleData.m_sID, sub_list[i]))
                    {
                        open_flg = true;
                        break;
                    }
                }
               

                GameObject I_game;
                if (open_flg == false)
                {
                    I_game = CGameObjCtr.Clone(org_secret_icon, i_RootTrans);
                }
                else
                {
                    I_game = CGameObjCtr.Clone(org_enemy_icon, i_RootTrans);
                    //画像取得
                    string asset_name = pack.m_Param.m_sEnemyBone;
                    if (!string.IsNullOrEmpty(pack.m_Param.m_sBtlEnemyImg))
                    {
                        asset_name = pack.m_Param.m_sBtlEnemyImg;
                    }
                    CheckOpenAssetBundle(asset_name + "_illust.arc");
                    Sprite work_sprite = null;
                    // Enemies without a character kind use "<base>/<base>_icon.png" from the enemy
                    // icon bundle; those with one use "<base>/<base>_ene.png" from the character
                    // icons. For example, base "x" gives "x/x_icon.png".
                    if (string.IsNullOrEmpty(pack.m_Param.m_sCharaKindID))
                    {
                        work_sprite = CResource.LoadSpriteCreate(asset_name + "/" + asset_name + "_icon.png", UtDefine.EAssetBundleType.EnemyIcon);
                    }
                    else
                    {
                        work_sprite = CResource.LoadSpriteCreate(asset_name + "/" + asset_name + "_ene.png", UtDefine.EAssetBundleType.Character_Icon);
                    }
                    I_game.transform.Find("Enemy_Face_Image").GetComponent<Image>().sprite = work_sprite;

                    //クラスのアイコンをセットする
                    DCharacterTypeData work_type = DCharacterType.GetData(pack.m_Param.m_sTypeID);
                    if (work_type != null)
                    {
                        string data_asset_name = "";
                        // Picks the class icon by color: "copper" uses the 1_2 icon, "silver" the
                        // 3 icon, and any other value, including an empty one, uses the 4_5 icon.
                        switch (pack.m_Param.m_sTypeIconColor)
                        {
                            case "copper":
                                data_asset_name = work_type.m_sTypeIcon1_2;
                                break;
                            case "silver":
                                data_asset_name = work_type.m_sTypeIcon3;
                                break;
                            default:
                                data_asset_name = work_type.m_sTypeIcon4_5;
                                break;
                        }
                        data_asset_name = "Class/" + data_asset_name + ".png";
                        I_game.transform.Find("Icon_Type").GetComponent<Image>().sprite = CResource.LoadSpriteCreate(data_asset_name, UtDefine.EAssetBundleType.UI_Data_Common_Icon);

                    }
                    else
                    {
                        // An unknown type ID hides the class badge instead of leaving the
                        // template's sprite on it.
                        I_game.transform.Find("Icon_Type").gameObject.SetActive(false);
                    }
                }

                I_game.SetActive(true);

                yield return null;
            }
        }

        /// <summary>
        /// Fills the quest-info tab's row of up to three enemy class icons, or shows the secret
        /// text instead.
        /// </summary>
        private void SetEnemyAppea()
        {
            int icon_max = 3;
            Transform parent = m_DetailTrans.Find("Base/Content_Tab_L/Enemy_Type");
            Transform icon_trans = parent.Find("Content_Type");
            GameObject secret_obj = parent.Find("Text_Secret").gameObject;
            //出現モンスターアイコン
            for (int i = 0; i < 4; i++)
            {
                // Hides all four slots first, so slots left over from a previous quest never stay
                // visible.
                icon_trans.GetChild(i).gameObject.SetActive(false);
            }

            //隠し
            if (m_QuestListType == CQuestList.Type.None)
            {
                secret_obj.SetActive(true);
                return;
            }
            //表示設定がdisplayの場合はモンスターのアイコンの表示ではなく、テキストの表示に切り替える
            if (m_BattleData.m_sArrEnemyTypeDisp != "display")
            {
                secret_obj.SetActive(false);
                // Asks the helper for at most icon_max entries, and each entry's file name becomes
                // "Class/<name>.png".
                List<CIconUtility.CEnemyIconInfo> list = CIconUtility.GetTypeIconEnemyNoRarityid(m_BattleData, icon_max);

                int index = 0;
                foreach (CIconUtility.CEnemyIconInfo data in list)
                {
                    Transform work_trans = icon_trans.GetChild(index);
                    work_trans.gameObject.SetActive(true);
                    if (index == icon_max)
                        break;

                    work_trans.GetComponent<Image>().sprite = CResource.LoadSpriteCreate("Class/" + data.m_FileName + ".png", UtDefine.EAssetBundleType.UI_Data_Common_Icon);
                    index++;
                }
            }
            else
            {
                secret_obj.SetActive(true);
            }
        }
        
        /// <summary>
        /// Writes up to four restriction lines as "・"-prefixed text. It stops at the first empty
        /// entry and shows Text_Nothing when no line was written.
        /// </summary>
        private void SetQuestLimit()
        {
            int limit_max = 4;
            Transform parent = m_DetailTrans.Find("Base/Content_Tab_L/Quest_Limit");
            Transform limit_trans = parent.Find("Content_Limit");
            GameObject sercet_obj = parent.Find("Text_Secret").gameObject;

            if (m_QuestListType == CQuestList.Type.None)
            {
                limit_trans.gameObject.SetActive(false);
                sercet_obj.SetActive(true);
                return;
            }

            limit_trans.gameObject.SetActive(true);
            sercet_obj.SetActive(false);

            string[] list = m_BattleData.m_sLimInfo;

            int index = 0;
            // The index continues into the hide loop below. For example, with ["A","B",""], rows 0
            // and 1 show "・A" and "・B", the loop stops at 2, and rows 2 and 3 are hidden.
            for (; index < list.Length; index++)
            {
                if (index >= limit_max || string.IsNullOrEmpty(list[index]))
                    break;

                Transform work_trans = limit_trans.GetChild(index);
                work_trans.gameObject.SetActive(true);
                work_trans.GetComponent<TextMeshProUGUI>().text = "・" + list[index];
            }

            parent.Find("Text_Nothing").gameObject.SetActive(index == 0);

            for (; index < limit_max; index++)
            {
                limit_trans.GetChild(index).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Turns the first three children of the reward row into buttons. Each one carries its slot
        /// index, which _ItemRewardPushButton uses to find the reward again.
        /// </summary>
        private void InitItemReward()
        {
            m_RewardBtnCtr = new CButtonCtr();

            //ボタンコントローラ初期化
            m_BtnCtr.Initialize(m_CanvasTrans.GetComponent<RectTransform>());

            Transform parent = m_DetailTrans.Find("Base/Content_Tab_L/Firsttime_Reward/Content_Reward");

            for (int i = 0; i < 3; ++i)
            {
                Transform work_trans = parent.GetChild(i);
                work_trans.gameObject.AddComponent<Button>();
                m_BtnCtr.AddButton("reward_button", work_trans.gameObject, _ItemRewardPushButton).SetParamInt(i);
            }
        }

        /// <summary>
        /// Fills the first-clear reward slots from the quest's reward group, up to three. It marks
        /// each one as obtained if the quest is on the cleared list, and hides unused slots.
        /// </summary>
        private void SetItemReward()
        {
            Transform parent = m_DetailTrans.Find("Base/Content_Tab_L/Firsttime_Reward/Content_Reward");
            GameObject sercet_obj = m_DetailTrans.Find("Base/Content_Tab_L/Firsttime_Reward/Text_Secret").gameObject;

            // Hidden quests hide all three slots and show the secret text instead.
            if (m_QuestListType == CQuestList.Type.None)
            {
                for (int i = 0; i < 3; i++)
                {
                    parent.GetChild(i).gameObject.SetActive(false);
                }

                sercet_obj.SetActive(true);
                return;
            }

            for (int i = 0; i < 3; ++i)
            {
                parent.GetChild(i).gameObject.SetActive(true);
            }
            sercet_obj.SetActive(false);

            (DItemRewardData reward, long n_num)[] rewardList = System.Array.Empty<(DItemRewardData reward, long n_num)>();

            // A quest without a reward group ID keeps the empty array, so every slot is hidden by
            // the loop at the end.
            if (!string.IsNullOrEmpty(m_QuestData.m_sFirstClearReward))
            {
                rewardList = DItemRewardGroup.GetData(m_QuestData.m_sFirstClearReward).GetConstantRewards();
            }

            int index = 0;
            for (; index < rewardList.Length; ++index)
            {
                if (index >= 3)
                    break;

                Transform work_trans = parent.GetChild(index);
                CRewardItemBox work = work_trans.gameObject.GetComponent<CRewardItemBox>();
                if (work == null)
                {
                    work = work_trans.gameObject.AddComponent<CRewardItemBox>();
                }

                OpenRewardIconAssetBundle(rewardList[index].reward);
                work.InitReward(CRewardItemBox.State.QuestInfo, rewardList[index].reward, rewardList[index].n_num, 0);
                //クエストリストにクリアした場合はGETをオンにする
                bool bClearFlag = CQuestList.ExistId(CQuestList.Category.Quest, CQuestList.Type.Clear, m_QuestData.m_sID);
                work.SetGet(bClearFlag);
            }
            // Hides every remaining child of the row. For example, with one reward, slots 1 and 2
            // are hidden.
            for (; index < parent.childCount; ++index)
            {
                parent.GetChild(index).gameObject.SetActive(false);
            }
        }

        private void _ItemRewardPushButton(CButton i_Btn)
        {
            // Rebuilds the reward list on each press instead of caching it, and maps the stored
            // slot index into it. A slot beyond the list does nothing.
            int index = i_Btn.GetParamInt();
            (DItemRewardData reward, long n_num)[] rewardList = System.Array.Empty<(DItemRewardData reward, long n_num)>();

            if (!string.IsNullOrEmpty(m_QuestData.m_sFirstClearReward))
            {
                rewardList = DItemRewardGroup.GetData(m_QuestData.m_sFirstClearReward).GetConstantRewards();
            }

            if (index < rewardList.Length)
            {
                CSafeArea safe_area = m_DetailTrans.gameObject.GetComponentInParent<CSafeArea>();

                if (safe_area != null)
                {
                    // Only item and illusion-stone rewards open a detail window, under the nearest
                    // CSafeArea with 19999 passed. Other reward types are ignored.
                    if (rewardList[index].reward.m_eRewardType == DItemRewardData.RewardType.Item)
                    {
                        CSound.PlaySE(10000);
                        StartCoroutine(CItemDetailWindow.Open(DItemSetting.GetData(rewardList[index].reward.m_sItemID), safe_area.transform, 19999));
                    }
                    else if (rewardList[index].reward.m_eRewardType == DItemRewardData.RewardType.IllusionStone)
                    {
                        CSound.PlaySE(10000);
                        StartCoroutine(CItemDetailWindow.Open(DItemIllusionStone.GetData(rewardList[index].reward.m_sIllsStnID), safe_area.transform, 19999));

                    }
                }
            }
        }
    }
}
