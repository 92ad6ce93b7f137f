/*
 * Drives the reward screen shown after a battle, from the first reward icons through event mission
 * points to the Retry and OK buttons. The nested Parameter class turns the server's result JSON
 * into drop rewards, coin totals, event mission progress and support data. Through the
 * BattleResult sequence interface it attaches a Reward component and passes itself in through
 * Initialize. Start builds the item lists, buttons and hidden mission panel, and Update then runs
 * a state machine held in mSequence. Coroutines for the mission list, the point count-up, retry
 * and the friend request popup share that field and advance it from states Update leaves alone.
 * BattleResult learns the screen is finished when IsEnd sees Idle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

using System;
using System.Text;
using SelbeDex.Json;

namespace Galvarex.Battle.Result
{
    /// <summary>
    /// Initialize must run before Unity calls Start, because Start reads mParam and mBattleResult
    /// at once; Parameter.SetGameObject does this right after AddComponent.
    /// </summary>
    public class Reward : MonoBehaviour
    {
        /// <summary>
        /// Steps of the screen, in rough order of use. OpenWait2, WaitFriendRequest and BtlRetry
        /// have no case in Update, so while mSequence holds one of them Update returns at once and
        /// a coroutine is what moves the state on.
        /// </summary>
        private enum Sequence {
            RewardIn,
            Open,
            OpenWait1,
            OpenWait2,
            WaitFriendRequest,
            EndWait,
            CloseWait, // ウィンドウを閉じるのを待つ
            BtlRetry, // リトライしますを押した時はBattleResultを閉じない
            Idle
        }

        /// <summary>
        /// An enum field starts at its first member, RewardIn, so IsEnd stays false from the moment
        /// the component is added.
        /// </summary>
        private Sequence mSequence;
        private BattleResult mBattleResult;
        public Parameter mParam;
        private Animator mAnimatorOp;
        private Obdanor.Feature.CButton mRewardCountChangeButton;
        private Animator mAnimatorItemGroup;
        private Animator mAnimatorMission;
        private Animator mAnimatorUnderButton;
        private Obdanor.Feature.CButtonCtr mButtonControl;

        /// <summary>
        /// Together with mOpenFirstRewardIndex, this marks how far the Open step has revealed each
        /// list; a list is done when its index reaches the list's Count.
        /// </summary>
        private int mOpenRewardIndex; // 現在開け中のアイテム配列番号

        private int mOpenFirstRewardIndex; // 現在開け中の初回報酬アイテム配列番号

        /// <summary>
        /// Frame counter used by the Open step to reveal icons on even frames; it is reset to zero
        /// when RewardIn ends.
        /// </summary>
        private int mUpdateCounter;
        private Transform mRewardRoot;
        private Transform mFirstRewardRoot;
        private Transform mUnderButton;
        /// <summary>
        /// Written by _OnButton and read in the EndWait step; the retry coroutine sets it back to
        /// None when the player backs out.
        /// </summary>
        private ButtonResult mButtonResult = ButtonResult.None;

        private Button mRewardToNextButton;
        /// <summary>
        /// Set by the full-screen tap button. Each step treats it differently: Open uses it to
        /// reveal every icon at once, OpenWait1 to start the mission result, and the point count-up
        /// to jump to the final value.
        /// </summary>
        private bool mOnRewardNext;

        private bool mCurrentIconDispIsPossession; // アイテム数を所持数表示にしているか
        /// <summary>
        /// Filled by _SetupRewardIcon in the same order as mParam.mRewards, so an index into one
        /// matches the other.
        /// </summary>
        private List<Galvarex.Game.CRewardItemBox> mRewardItemBox;
        private List<Galvarex.Game.CRewardItemBox> mFirstRewardItemBox;
        private List<Galvarex.Game.CRewardItemBox> mMissionRewardItemBox;
        private Transform mMission;
        private TMP_Text mMissionCurrent;

        /// <summary>
        /// Target anchored y of the mission reward content; _MoveToOpenedIcon eases the content
        /// toward it.
        /// </summary>
        private float mEventRewardsScrollPosition;
        /// <summary>
        /// Largest scroll offset of the mission reward list, computed from the row count in
        /// _CreateMissionRewardList.
        /// </summary>
        private float mEventRewardsScrollHeight;

        private float mMissionListCountupTime;
        /// <summary>
        /// Start time and length of the point count-up in _SetupMissionReward; a tap pulls the
        /// start time far into the past to finish it.
        /// </summary>
        private float mMissionPointCountupTime;
        private float mMissionCountupLength;

        /// <summary>
        /// Row indices whose reach mark should light up; _CheckReachMark shows them after the
        /// scroll settles and then empties the list.
        /// </summary>
        private List<int> mReachMarkCheck;

        private RectTransform mEventRewardScroll;
        private FriendRequestPopup mFriendRequestPopup;
        /// <summary>
        /// Makes sure the player data request in _OnButton is sent only on the first Retry press.
        /// </summary>
        private bool mReqestPlayerGet = false;
        /// <summary>
        /// Only looked up in the layout without first-clear rewards; it stays null otherwise, so
        /// every use checks for null.
        /// </summary>
        private Image mItemListMask;

        /// <summary>
        /// Stores the owning BattleResult and the parsed data; nothing else happens until Start.
        /// </summary>
        public void Initialize(BattleResult parentInstance, Parameter param)
        {
            mBattleResult = parentInstance;
            mParam = param;
        }

        /// <summary>
        /// Polled through the Parameter's ISequenceParameter.IsEnd.
        /// </summary>
        public bool IsEnd()
        {
            return mSequence == Sequence.Idle;
        }

        /// <summary>
        /// Start.
        /// </summary>
        private void Start()
        {
            mReachMarkCheck = new List<int>();
            mReachMarkCheck.Clear();

            // Every button on this screen is registered with this controller, and it is pumped by
            // mButtonControl.Update in the OpenWait1 and EndWait steps.
            mButtonControl = new Obdanor.Feature.CButtonCtr();
            mButtonControl.Initialize(mBattleResult.mCanvas as RectTransform);

            mCurrentIconDispIsPossession = true;
            mUpdateCounter = 0;

            // OP
            mAnimatorOp = transform.Find("Op").gameObject.GetComponent<Animator>();
            // Setting "stay" before "in" lets the coin panel play its entry animation from its
            // resting state.
            mAnimatorOp.SetTrigger("stay");
            mAnimatorOp.SetTrigger("in");

            // With no first-clear rewards the single "Total" list is used; otherwise the
            // "FirstClear" layout shows drops and first-clear rewards in two lists side by side.
            if (mParam.mFirstRewards.Count == 0) {
                var total = transform.Find("Total").gameObject;
                mAnimatorItemGroup = total.GetComponent<Animator>();
                total.SetActive(true);
                transform.Find("FirstClear").gameObject.SetActive(false);

                mRewardRoot = transform.Find("Total/ItemList");
                mRewardRoot.gameObject.SetActive(true);

                // An empty list lets _OnSwitchIconDispMode loop over first-clear boxes without a
                // null check in this layout.
                mFirstRewardItemBox = new List<Galvarex.Game.CRewardItemBox>();

                // While icons are revealed the mask takes raycasts so the list can't be dragged;
                // the Open step turns this off once every icon is shown.
                mItemListMask = mRewardRoot.Find("Scroll View/Viewport/Mask")?.GetComponent<Image>();
                if (mItemListMask) {
                    mItemListMask.raycastTarget = true;
                }
                // The scroll view's own image must not take raycasts, or it would catch taps meant
                // for the item icons.
                var scroll_image = mRewardRoot.Find("Scroll View")?.GetComponent<Image>();
                if (scroll_image) {
                    scroll_image.raycastTarget = false;
                }
            } else {
                var firstClear = transform.Find("FirstClear").gameObject;
                mAnimatorItemGroup = firstClear.GetComponent<Animator>();
                firstClear.SetActive(true);
                transform.Find("Total").gameObject.SetActive(false);

                mRewardRoot = transform.Find("FirstClear/Drop/ItemList");
                mFirstRewardRoot = transform.Find("FirstClear/Clear/ItemList");
                // Depends on mFirstRewardRoot being assigned on the line above.
                _SetupFirstRewardIcon();

                var scroll_image = mRewardRoot.Find("Scroll View")?.GetComponent<Image>();
                if (scroll_image) {
                    scroll_image.raycastTarget = false;
                }
                scroll_image = mFirstRewardRoot.Find("Scroll View")?.GetComponent<Image>();
                if (scroll_image) {
                    scroll_image.raycastTarget = false;
                }
            }

            // to next button
            mRewardToNextButton = _CreateFullsizeButton(transform, "TouchToNext");
            // As the first sibling it is drawn beneath the other children, so icons and buttons on
            // top still receive their own taps.
            mRewardToNextButton.gameObject.transform.SetSiblingIndex(0);

            // icon
            mOnRewardNext = false;
            _SetupRewardIcon();
            // Starting both indexes at their list counts marks every icon as already revealed, so
            // the first Open frame moves straight to the next step. The boxes are created in the
            // Opened state, and the one-by-one reveal in Update only handles indexes below these
            // counts.
            mOpenRewardIndex = mParam.mRewards.Count;
            mOpenFirstRewardIndex = mParam.mFirstRewards.Count;

            //　獲得Op
            transform.Find("Op/Op_Get/Num_Ep").gameObject.GetComponent<TMP_Text>().text = "+" + SelbeDex.CString.ChangeCommaNumberL(mParam.mOpAdd);
            transform.Find("Op/Ep_Possession/Num_Ep").gameObject.GetComponent<TMP_Text>().text = SelbeDex.CString.ChangeCommaNumberL(mParam.mOpTotal);

            {   // under button
                mUnderButton = transform.Find("Btn_Under");
                mAnimatorUnderButton = mUnderButton.gameObject.GetComponent<Animator>();
                // The bottom buttons stay hidden until every reward icon has been shown.
                mUnderButton.gameObject.SetActive(false);

                // リトライボタン
                {
                    // The button key is how _OnButton tells Retry, OK and the display switch
                    // apart, since all three share one callback.
                    var but = mButtonControl.AddButton(KeyRetry, mUnderButton.Find("Rematch").gameObject,
                        _OnButton, null,null,null,null,null);
                    // When retry isn't allowed the button object is hidden, not just disabled.
                    if (IsRetryable()) {
                        but?.Interactable(true);
                    } else {
                        but?.m_GameObj?.SetActive(false);
                    }
                }

                {   // OK button
                    var but = mButtonControl.AddButton(KeyOk, mUnderButton.Find("Ok").gameObject,
                        _OnButton, null, null, null,null,null);
                }

                // チケットボタン
                mUnderButton.Find("Ticket")?.gameObject.SetActive(false);
            }

            // ミッションリザルト
            transform.Find("mission/Point/Next").gameObject.SetActive(false);

            {   // 「報酬表示切り替え」
                // Kept so Open can enable it later and OpenWait1 can hide it. It stays disabled
                // while icons are revealed.
                mRewardCountChangeButton = mButtonControl.AddButton(KeyDispChange, transform.Find("Btn_Change_Anim/Btn_Change").gameObject,
                    _OnButton, null, null, null, null, null);
                mRewardCountChangeButton.Interactable(false);
            }

            // mission
            mMission = transform.Find("mission");
            mAnimatorMission = mMission.gameObject.GetComponent<Animator>();
            // The mission panel stays hidden until OpenWait1 starts the mission result.
            mMission.gameObject.SetActive(false);

            // Update begins by waiting for the item group's entry animation.
            mSequence = Sequence.RewardIn;

            if (!mParam.mHasEventReward) {
                // イベントがないので、次に行くボタンは非表示。お疲れ様ボタンは表示してしまう
                mBattleResult.SwitchTouchToNext(false);
            }
        }

        /// <summary>
        /// リトライ可能なら
        /// </summary>
        private bool IsRetryable() {
            // バトルシーンに入っているとき
            var world_scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName("Battle");
            if (world_scene.IsValid() == false) {
                return false;
            }

            var quest_data = Galvarex.MD.DQuest.GetData(Game.CGameWork.m_BattleData.m_QuestID);
            // A copy is made so that removing empty slots leaves the master data array untouched.
            var quest_battle_list = new List<string>(quest_data.m_sBtlID);

            // バトルリスト
            quest_battle_list.RemoveAll(s =>
            {
                // Empty slots are dropped so the last real battle is compared. For example,
                // ["b1","b2",""] becomes ["b1","b2"], and retry needs the current battle ID to be
                // "b2".
                return string.IsNullOrEmpty(s);
            });

            // クエストのバトルリストが空
            if (quest_battle_list.Count == 0) {
                return false;
            }

            // クリア後も残るクエストでないとリトライできない
            if (quest_data.m_sAfterClearCondition != "remain") {
                return false;
            }

            // クエストが初回クリア
            if (mParam.mIsFirstClear) {
                return false;
            }

            // バトルリストの最後のバトル
            return (quest_battle_list[quest_battle_list.Count - 1] == Game.CGameWork.m_BattleData.m_BtlID);
        }

        /// <summary>
        /// Update.
        /// </summary>
        private void Update()
        {
            // Counts every frame in every state, but only the Open step reads it.
            ++mUpdateCounter;

            switch (mSequence) {
                default:
                    return;
                case Sequence.RewardIn:
                    // The intro is finished when the item group animator has stopped playing.
                    if (mAnimatorItemGroup.IsPlaying())
                        return;
                    mAnimatorItemGroup.SetTrigger("stay");
                    mSequence = Sequence.Open;
                    mUpdateCounter = 0;
                    mOnRewardNext = false;
                    // RewardIn is entered only once, so this listener is added only once.
                    mRewardToNextButton.onClick.AddListener(() =>
                    {
                        mOnRewardNext = true;
                    });
                    break;
                case Sequence.Open:
                    // Both lists fully revealed: unlock scrolling, enable the count switch if any
                    // item counts were computed, then take either the event mission path or the
                    // bottom button path.
                    if ((mParam.mRewards.Count <= mOpenRewardIndex) && (mParam.mFirstRewards.Count <= mOpenFirstRewardIndex)) {
                        if (mItemListMask != null) {
                            mItemListMask.raycastTarget = false;
                        }
                        mRewardCountChangeButton.Interactable(mParam.mNeedRewardCountChange);
                        if (mParam.mHasEventReward) {
                            // スクロール部分を触らせないようにする加工
                            RectTransform viewport = mRewardRoot.Find("Scroll View/Viewport") as RectTransform;
                            RectTransform content = mRewardRoot.Find("Scroll View/Viewport/Content") as RectTransform;
                            // When the content is shorter than the viewport there is nothing to
                            // scroll, so the viewport stops taking raycasts.
                            if (viewport.rect.height > content.rect.height) {
                                // スクロールする程表示量がないので、ViewportのImageのraycastTargetをOFF
                                Image im = viewport.GetComponent<Image>();
                                if (im) {
                                    im.raycastTarget = false;
                                }
                            }

                            // ミッションへ
                            mSequence = Sequence.OpenWait1;
                            break;
                        } else {
                            // アイテム開封が終わったらまずは下部ボタンを表示する
                            mUnderButton.gameObject.SetActive(true);
                            // The same bool and trigger are set when the mission flow ends, so
                            // both paths bring in the buttons the same way.
                            mAnimatorUnderButton.SetBool("half_or_all", true);
                            mAnimatorUnderButton.SetTrigger("in");
                            // When a friend request is due, the popup opens after a short delay
                            // and the coroutine then moves the state to EndWait.
                            if (_IsNeedFriendRequest()) {
                                mSequence = Sequence.WaitFriendRequest;
                                StartCoroutine(_OpenDelayFriendRequest());
                            } else {
                                mSequence = Sequence.EndWait;
                            }
                            break;
                        }
                    }

                    // アイテム表示
                    if ((mUpdateCounter % 2) == 0) {
                        bool se_play = false;
                        if (mParam.mRewards.Count > mOpenRewardIndex) {
                            se_play = true;
                            // 演出開始
                            mRewardItemBox[mOpenRewardIndex].Open();
                            ++mOpenRewardIndex;
                        }

                        if (mParam.mFirstRewards.Count > mOpenFirstRewardIndex) {
                            se_play = true;
                            // 演出開始
                            mFirstRewardItemBox[mOpenFirstRewardIndex].Open();
                            ++mOpenFirstRewardIndex;
                        }

                        // The sound plays once per reveal frame, even when both lists revealed an
                        // icon on that frame.
                        if (se_play) {
                            Game.CSound.PlaySE(10008, false);
                        }
                    }
                    // A tap reveals every remaining icon at once. The completion check at the top
                    // of this case then moves the state on next frame.
                    if (mOnRewardNext) {
                        while (mOpenFirstRewardIndex < mParam.mFirstRewards.Count) {
                            mFirstRewardItemBox[mOpenFirstRewardIndex].OpenImmediate();
                            ++mOpenFirstRewardIndex;
                        }

                        while (mOpenRewardIndex < mParam.mRewards.Count) {
                            mRewardItemBox[mOpenRewardIndex].OpenImmediate();
                            ++mOpenRewardIndex;
                        }
                        // すぐシーケンスは進めない
                    }
                    break;

                // Also re-entered from _SetupMissionReward for each further mission, with
                // mOnRewardNext already true, so that pass starts without a new tap.
                case Sequence.OpenWait1: {
                    // Pumping the button controller here keeps item detail buttons working while
                    // the screen waits for the tap.
                    mButtonControl.Update();

                    if (!mOnRewardNext) {
                        break;
                    }

                    // ここでウィンドウを閉じる
                    mAnimatorItemGroup.SetTrigger("out");
                    mAnimatorOp.SetTrigger("out");

                    // ミッションリザルトを開始
                    mMission.gameObject.SetActive(true);
                    // When mEventGetCount is zero the mission animator gets two extra triggers
                    // before "in_01".
                    if (mParam.mEventGetCount == 0) {
                        mAnimatorMission.SetTrigger("in_02");
                        mAnimatorMission.SetTrigger("1st_stay");
                    }
                    mAnimatorMission.SetTrigger("in_01");
                    // The full-screen "next" stays available only if another event mission follows
                    // this one.
                    mBattleResult.SwitchTouchToNext(mParam.IsNextEventMission());

                    var _ = mParam.mEventMission[mParam.mEventMissionNow];
                    var point_text = transform.Find("mission/Reward/Text_Get_Max");
                    // When no reward was reached in this mission, a message is shown in place of
                    // the list. Which message depends on whether any reward is still ahead.
                    if (mParam.mEventRewardsGet.Count == 0) {
                        point_text?.gameObject.SetActive(true);
                        string msg = "";
                        if (mParam.mEventRewardsNext.Count == 0) {
                            msg = Galvarex.MD.DSystemMessage.GetMessage("M0028_01");
                        } else {
                            msg = Galvarex.MD.DSystemMessage.GetMessage("M0028_02");
                        }
                        point_text.GetComponent<TextMeshProUGUI>().text = msg;
                    } else {
                        point_text?.gameObject.SetActive(false);
                        for (int i = 0; i < mParam.mEventRewardsGet.Count; ++i) {
                            if (mParam.mEventRewardsGet[i].point > mParam.mEventPrev) {
                                break;
                            }

                            _OpenEventReward(i);
                        }
                    }

                    _SetupNextEventReward();

                    // 報酬数表示切り替えボタン非表示
                    mRewardCountChangeButton.m_GameObj.SetActive(false);

                    // The enumerator is stored so OK can stop the list build midway; the list
                    // build and the point count-up run side by side.
                    mCreateMissionRewardList = _CreateMissionRewardList();
                    StartCoroutine(_SetupMissionReward());
                    StartCoroutine(mCreateMissionRewardList);

                    // OpenWait2 has no Update case, so _SetupMissionReward picks the next state
                    // when the count-up ends.
                    mSequence = Sequence.OpenWait2;
                    // すぐシーケンスは進めない
                    mOnRewardNext = false;
                    break;
                }

                #region イベントリザルト中
                case Sequence.EndWait:
                    // The popup's own buttons are registered on mButtonControl, so this pump also
                    // drives the friend request popup.
                    mButtonControl.Update();
                    if ((mFriendRequestPopup != null) && mFriendRequestPopup.IsEnd()) {
                        // フレンド申請の完了タイミングは、Update中に消す
                        Destroy(mFriendRequestPopup.gameObject);
                        mFriendRequestPopup = null;
                    }

                    switch (mButtonResult) {
                        case ButtonResult.Retry: {
                            // BtlRetry has no Update case, so button presses are no longer pumped
                            // while the retry dialog and checks run.
                            StartCoroutine(_RetryCoroutine());
                            mSequence = Sequence.BtlRetry;
                        }
                        break;
                        case ButtonResult.Ok: {
                            _Close();
                            mSequence = Sequence.CloseWait;
                            // The exit status tells BattleResult to leave the result screen rather
                            // than retry the battle.
                            BattleResult.mExitStatus = BattleResult.ExitStatus.Exit;
                        }
                        break;
                    }
                    break;
                case Sequence.CloseWait: {
                    // PlayingなAnimatorは下部ボタンのみ
                    if (!mAnimatorUnderButton.IsPlaying() && Game.CFade.IsEnd()) {
                        mSequence = Sequence.Idle;
                    }
                    break;
                }
                #endregion
            }
        }

        /// <summary>
        /// Runs from the BtlRetry state. Every way out either goes back to EndWait with the button
        /// result cleared, or closes the screen with a Retry exit status.
        /// </summary>
        private IEnumerator _RetryCoroutine() {
            var quest_data = Galvarex.MD.DQuest.GetData(Game.CGameWork.m_BattleData.m_QuestID);
            var battle_data = Galvarex.MD.DQuestBattle.GetData(Game.CGameWork.m_BattleData.m_BtlID);
            // Without quest or battle data the AP cost can't be worked out, so the retry is
            // dropped and the buttons work again.
            if (quest_data == null || battle_data == null) {
                mSequence = Sequence.EndWait;
                mButtonResult = ButtonResult.None;
                yield break;
            }

            // リトライ要求連打によるバグ防止
            yield return new WaitWhile(() => Network.CNetworkRequest.isStatusConnecting);

            // AP量を更新する
            Network.CNetworkRequest.ReqApiCampaign();
            yield return new WaitWhile(() => Network.CNetworkRequest.isStatusConnecting);
            Home.CApInfo.SetHealTime();
            int use_ap = Game.CGameWork.GetBattleUseAp(quest_data, battle_data);
            // リトライしますか？
            string message = Galvarex.MD.DSystemMessage.Format("M0021_01", new object[] { use_ap, Game.CGameWork.m_PlayerData.m_Ap });
            // Dialog.CDialog shows itself when created, and the coroutine waits for the dialog
            // manager to close it. A selection of 1 means the player backed out.
            var dlg = new Game.CDialog(Game.CDialog.EType.BtlRetryCancel, Game.CDialog.ETitle.BtlRetry,
                message, null);
            yield return new WaitWhile(() => Game.CDialogMgr.IsOpen());
            if (dlg.m_SelectBtn == 1) {
                // 離脱
                mSequence = Sequence.EndWait;
                mButtonResult = ButtonResult.None;
                yield break;
            }

            // With too little AP the AP recovery scene is pushed. After it closes, retry goes
            // ahead only if recovery happened and AP now covers the cost.
            if (Game.CGameWork.m_PlayerData.m_Ap < use_ap) {
                // AP回復に向かう
                string ap_rec_scene = "APRecovery";
                SelbeDex.CScene.AddTask(ap_rec_scene, null, /* AddMenu */ false);
                yield return new WaitWhile(() => SelbeDex.CScene.IsExist(ap_rec_scene));

                // まだ回復できない
                if (Home.CAPRecovery.m_bNotRecovery) {
                    mSequence = Sequence.EndWait;
                    mButtonResult = ButtonResult.None;
                }
                else if (Game.CGameWork.m_PlayerData.m_Ap < use_ap) {
                    mSequence = Sequence.EndWait;
                    mButtonResult = ButtonResult.None;
                }
                else {
                    _Close();
                    mSequence = Sequence.CloseWait;
                    BattleResult.mExitStatus = BattleResult.ExitStatus.Retry;
                }
                yield break;
            }

            _Close();
            mSequence = Sequence.CloseWait;
            BattleResult.mExitStatus = BattleResult.ExitStatus.Retry;
        }

        /// <summary>
        /// _setupRewardIcon.
        /// </summary>
        private void _SetupRewardIcon()
        {
            //アイテム合計
            Transform content = mRewardRoot.Find("Scroll View/Viewport/Content");
            // Each reward gets a CRewardItemBox added to one child of the list content. The first
            // child is the template, so the content needs at least one child.
            mRewardItemBox = new List<Game.CRewardItemBox>();
            // Clones are added only when there are too few children. For example, 2 children and 5
            // rewards give 3 clones; spare children are hidden below.
            if (content.childCount < mParam.mRewards.Count) {
                int instantiate_number = mParam.mRewards.Count - content.childCount;
                var clone_gameobject = content.GetChild(0).gameObject;
                for (int i = 0; i < instantiate_number; ++i) {
                    UnityEngine.Object.Instantiate(clone_gameobject, content);
                }
            }
            for (int i = 0; i < content.childCount; ++i) {
                var child_gameobject = content.GetChild(i).gameObject;
                if (i < mParam.mRewards.Count) {
                    var box = child_gameobject.AddComponent<Galvarex.Game.CRewardItemBox>();
                    // The matching asset bundle is opened before the box is set up, so the icon
                    // image can load. Reward types with no case here still get a box, but it is
                    // never set up.
                    switch (mParam.mRewards[i].reward.m_eRewardType) {
                        case Galvarex.MD.DItemRewardData.RewardType.Item:
                            mBattleResult.OpenItemIconAssetBundle(Galvarex.MD.DItemSetting.GetData(mParam.mRewards[i].reward.m_sItemID));
                            box.InitItem(Game.CRewardItemBox.State.Opened,
                                mParam.mRewards[i].reward.m_sItemID, mParam.mRewards[i].count, mParam.mRewards[i].extra);
                            // Gives the box the owned count computed in SetupCurrentPossession,
                            // which the display switch can show.
                            box.SetPossessionAnimation(mParam.mRewards[i].currentPossession);
                            break;
                        case Galvarex.MD.DItemRewardData.RewardType.Character:
                            mBattleResult.OpenCharacterImageAssetBundle(Galvarex.MD.DCharacter.GetData(mParam.mRewards[i].reward.m_sCharaID), 0);
                            box.InitCharacter(Game.CRewardItemBox.State.Opened,
                                mParam.mRewards[i].reward.m_sCharaID, 0, 0);
                            break;
                        case Galvarex.MD.DItemRewardData.RewardType.Fragment:
                            mBattleResult.OpenFragmentImageAssetBundle(Galvarex.MD.DFragment.GetData(mParam.mRewards[i].reward.m_sFragmentID));
                            box.InitFragment(Game.CRewardItemBox.State.Opened,
                                mParam.mRewards[i].reward.m_sFragmentID, false, false, false, mParam.mRewards[i].count, mParam.mRewards[i].extra);
                            break;
                        case Galvarex.MD.DItemRewardData.RewardType.IllusionStone:
                            mBattleResult.OpenIllusionStoneAssetBundle(Galvarex.MD.DItemIllusionStone.GetData(mParam.mRewards[i].reward.m_sIllsStnID));
                            box.InitStone(Game.CRewardItemBox.State.Opened,
                                mParam.mRewards[i].reward.m_sIllsStnID, mParam.mRewards[i].count, mParam.mRewards[i].extra);
                            break;
                    }

                    mRewardItemBox.Add(box);
                    // Only drop rewards get a detail button; first-clear icons have none.
                    _SetupItemDetailButton(child_gameobject, mParam.mRewards[i]);
                }

                child_gameobject.SetActive(i < mParam.mRewards.Count);
            }
        }

        /// <summary>
        /// Every detail button shares the key "itemDetail" and carries its Possession as a
        /// parameter object, which _OnItemDetail reads back.
        /// </summary>
        private void _SetupItemDetailButton(GameObject go, Parameter.Possession pos) {
            // 詳細ボタン
            var button = mButtonControl.AddButton("itemDetail", go.transform.Find("Image").gameObject, _OnItemDetail, null, null, null, null, null);
            button.SetParamObject(pos);
        }
        private void _OnItemDetail(Obdanor.Feature.CButton btn) {
            // Detail windows open only while the screen is idle on a list: waiting for the tap
            // after the reveal, or at the final buttons.
            if (mSequence != Sequence.EndWait && mSequence != Sequence.OpenWait1) {
                return;
            }

            var item = btn.GetParamObject() as Parameter.Possession;
            if (item == null) {
                return;
            }

            // The fragment detail uses the sort order of the enclosing canvas plus one, so it
            // draws above this screen.
            int canvasLayer = gameObject.GetComponentInParent<Canvas>().sortingOrder;

            switch (item.reward.m_eRewardType) {
                case Galvarex.MD.DItemRewardData.RewardType.Item:
                    Game.CSound.PlaySE(10000, false);
                    StartCoroutine(Game.CItemDetailWindow.Open(Galvarex.MD.DItemSetting.GetData(item.reward.m_sItemID), mBattleResult.mResultContents));
                    break;
                case Galvarex.MD.DItemRewardData.RewardType.IllusionStone:
                    Game.CSound.PlaySE(10000, false);
                    StartCoroutine(Game.CItemDetailWindow.Open(Galvarex.MD.DItemIllusionStone.GetData(item.reward.m_sIllsStnID), mBattleResult.mResultContents));
                    break;
                case Galvarex.MD.DItemRewardData.RewardType.Fragment:
                    Galvarex.Game.CSound.PlaySE(10000, false);
                    Galvarex.Home.CFragmentDetail.SetPriority(canvasLayer + 1);
                    Galvarex.Home.CFragmentDetail.SetFragment(Galvarex.MD.DFragment.GetData(item.reward.m_sFragmentID));
                    // The two callbacks switch this screen's viewport images off and back on
                    // through SwitchMenu, while the fragment detail scene is in use.
                    Galvarex.Home.CFragmentDetail.SceneSettingFromBattle(() => SwitchMenu(false), () => SwitchMenu(true));
                    break;
                case Galvarex.MD.DItemRewardData.RewardType.ParameterBonus:
                    // 絆
                    break;
                case Galvarex.MD.DItemRewardData.RewardType.Character:
                    // 未対応
                    break;
            }
        }

        /// <summary>
        /// _setupFirstRewardIcon.
        /// </summary>
        private void _SetupFirstRewardIcon()
        {
            //アイテム合計
            Transform content = mFirstRewardRoot.Find("Scroll View/Viewport/Content");
            // Same build as _SetupRewardIcon, but for first-clear rewards, with other set-up flags
            // for characters and fragments, and without detail buttons.
            mFirstRewardItemBox = new List<Game.CRewardItemBox>();
            if (content.childCount < mParam.mFirstRewards.Count) {
                int instantiate_number = mParam.mFirstRewards.Count - content.childCount;
                var clone_gameobject = content.GetChild(0).gameObject;
                for (int i = 0; i < instantiate_number; ++i) {
                    UnityEngine.Object.Instantiate(clone_gameobject, content);
                }
            }
            for (int i = 0; i < content.childCount; ++i) {
                var child_gameobject = content.GetChild(i).gameObject;
                if (i < mParam.mFirstRewards.Count) {
                    var box = child_gameobject.AddComponent<Galvarex.Game.CRewardItemBox>();
                    switch (mParam.mFirstRewards[i].reward.m_eRewardType) {
                        case Galvarex.MD.DItemRewardData.RewardType.Item:
                            mBattleResult.OpenItemIconAssetBundle(Galvarex.MD.DItemSetting.GetData(mParam.mFirstRewards[i].reward.m_sItemID));
                            box.InitItem(Game.CRewardItemBox.State.Opened,
                                mParam.mFirstRewards[i].reward.m_sItemID, mParam.mFirstRewards[i].count, mParam.mFirstRewards[i].extra);
                            box.SetPossessionAnimation(mParam.mFirstRewards[i].currentPossession);
                            break;
                        case Galvarex.MD.DItemRewardData.RewardType.Character:
                            mBattleResult.OpenCharacterImageAssetBundle(Galvarex.MD.DCharacter.GetData(mParam.mFirstRewards[i].reward.m_sCharaID), 0);
                            box.InitCharacter(Game.CRewardItemBox.State.Opened,
                                mParam.mFirstRewards[i].reward.m_sCharaID, 0, 0, true, true);
                            break;
                        case Galvarex.MD.DItemRewardData.RewardType.Fragment:
                            mBattleResult.OpenFragmentImageAssetBundle(Galvarex.MD.DFragment.GetData(mParam.mFirstRewards[i].reward.m_sFragmentID));
                            box.InitFragment(Game.CRewardItemBox.State.Opened,
                                mParam.mFirstRewards[i].reward.m_sFragmentID, false, true, true, mParam.mFirstRewards[i].count, mParam.mFirstRewards[i].extra);
                            break;
                        case Galvarex.MD.DItemRewardData.RewardType.IllusionStone:
                            mBattleResult.OpenIllusionStoneAssetBundle(Galvarex.MD.DItemIllusionStone.GetData(mParam.mFirstRewards[i].reward.m_sIllsStnID));
                            box.InitStone(Game.CRewardItemBox.State.Opened,
                                mParam.mFirstRewards[i].reward.m_sIllsStnID, mParam.mFirstRewards[i].count, mParam.mFirstRewards[i].extra);
                            break;
                    }

                    mFirstRewardItemBox.Add(box);
                }

                child_gameobject.SetActive(i < mParam.mFirstRewards.Count);
            }
        }

        /// <summary>
        /// Running instance of _CreateMissionRewardList; it is null once the build finishes or
        /// after OK stops it.
        /// </summary>
        private IEnumerator mCreateMissionRewardList;
        private IEnumerator _CreateMissionRewardList() {
            Transform contents = transform.Find("mission/Reward/Scroll View/Viewport/Content");
            // The scroll position is reset to the top each time, because this runs again for every
            // event mission.
            mEventRewardScroll = contents as RectTransform;
            mEventRewardsScrollPosition = 0;
            mEventRewardScroll.anchoredPosition3D = new Vector3(0, mEventRewardsScrollPosition, 0);

            mMissionRewardItemBox = new List<Game.CRewardItemBox>();

            int count = 0;
            // Child 0 is the row template for clones. It is hidden when the mission reached no
            // rewards.
            var clone = contents.GetChild(0).gameObject;
            clone.SetActive(mParam.mEventRewardsGet.Count > 0);
            // Walks over whichever is larger, the rewards or the existing rows. Rows left from an
            // earlier mission with more rewards are hidden in the else branch.
            for (int i = 0; i < Math.Max(mParam.mEventRewardsGet.Count, contents.childCount); ++i) {
                Transform t = null;
                if (i < contents.childCount) {
                    t = contents.GetChild(i);
                } else {
                    t = UnityEngine.Object.Instantiate(clone, contents).transform;
                }

                if (i < mParam.mEventRewardsGet.Count) {
                    ++count;
                    t.gameObject.SetActive(true);
                    var box_object = t.Find("item_ProvisionalImage").gameObject;
                    var box = box_object.GetComponent<Game.CRewardItemBox>();
                    // Rows reused from an earlier mission already carry a box, so one is only
                    // added when it is missing.
                    if (box == null) {
                        box = box_object.AddComponent<Game.CRewardItemBox>();
                    }
                    mBattleResult.OpenRewardIconAssetBundle(mParam.mEventRewardsGet[i].reward);
                    box.InitRewardGroup(Game.CRewardItemBox.State.Opened, mParam.mEventRewardsGet[i].reward);
                    box.SetGet(false);
                    mMissionRewardItemBox.Add(box);

                    t.transform.Find("Icon_achievement_clear").gameObject.SetActive(false);        // 報酬表示

                    _CheckEventReward(i, false);
                    t.transform.Find("Text_Pt").gameObject.GetComponent<TMP_Text>().text = SelbeDex.CString.ChangeCommaNumberL(mParam.mEventRewardsGet[i].point) + "pt";
                    t.transform.Find("Text_ItemName").gameObject.GetComponent<TMP_Text>().text = mParam.mEventRewardsGet[i].Name;

                    // count is always 1 after the increment, so the build yields after every row,
                    // one row per frame.
                    if (count >= 1) {
                        count = 0;
                        // 1件ごとにフレームを区切る
                        yield return null;
                    }
                }else {
                    t.gameObject.SetActive(false);
                }
            }
            // Rows are 164 units tall. For example, 6 rows and a 500-high view give 6 × 164 − 4 −
            // 500 = 480 as the furthest scroll.
            mEventRewardsScrollHeight = (mParam.mEventRewardsGet.Count * 164 - (2 * 2)) - ((transform.Find("mission/Reward/Scroll View")) as RectTransform).sizeDelta.y;

            mMissionListCountupTime = Time.time;

            long diff = mParam.mEventPrev;

            // 到達マーク点灯
            for (int i = 0; i < mParam.mEventRewardsGet.Count; ++i) {
                // A row is reached when its point is at most the new total. Each reached row is
                // opened and queued for a reach mark, and the scroll target follows the last
                // reached row.
                if (mParam.mEventRewardsGet[i].point <= (diff + mParam.mEventAdd)) {
                    _OpenEventReward(i);

                    mReachMarkCheck.Add(i);

                    //　スクロールさせるところ
                    mEventRewardsScrollPosition = Mathf.Max(0, Mathf.Min(mEventRewardsScrollHeight, ((i - 1) * 164)));
                }
            }

            //最下層のパネルだった場合の処置
            float goal = mEventRewardsScrollPosition;

            // The list scrolls toward the target a step each frame until it arrives, and only then
            // are the reach marks shown.
            yield return new WaitWhile(() =>
            {
                //スクロールさせる
                float remaining = _MoveToOpenedIcon();

                //点灯した時に一番下に該当するパネルのスクロールが終わるまで待つ
                mEventRewardsScrollPosition = goal;
                return remaining != 0.0f;
            });

            _CheckReachMark();

            // Clearing the field tells OK there is no running build left to stop.
            mCreateMissionRewardList = null;
        }

        // ポイントの加算演出を行います
        private IEnumerator _SetupMissionReward() {
            // 次の獲得ポイントを表示切り替え
            Transform next = transform.Find("mission/Point/Next");
            next.gameObject.SetActive(false);

            //ミッションのイベントのポイント名を取得する
            var item_setting = Galvarex.MD.DItemSetting.GetData(mParam.mMissionStep.m_sTarget);
            mParam.mEventName = item_setting.m_sName;
            mMissionCurrent = transform.Find("mission/Point/Total/Text_Total").gameObject.GetComponent<TMP_Text>();
            mMissionCurrent.text = SelbeDex.CString.ChangeCommaNumberL(mParam.mEventPrev) + "pt";
            transform.Find("mission/Point/Get/Text_EventName").gameObject.GetComponent<TMP_Text>().text = mParam.mEventName;
            transform.Find("mission/Point/Get/Text_Acquisition").gameObject.GetComponent<TMP_Text>().text = "+" + SelbeDex.CString.ChangeCommaNumberL(mParam.mEventAdd) + "pt";

            // The count-up waits for the mission panel's entry animation to finish.
            yield return new WaitWhile(()=> mAnimatorMission.IsPlaying());

            mMissionPointCountupTime = Time.time;
            // The count-up takes half a second per unit of mEventGetCount plus one; for example, 2
            // gives 1.5 seconds.
            mMissionCountupLength = (mParam.mEventGetCount + 1) * 0.5f;

            yield return new WaitWhile(() =>
            {
                float rate = Math.Max(0, Math.Min(1, (Time.time - mMissionPointCountupTime) / mMissionCountupLength));
                // The shown value runs from the old total to the new one. With prev 1200, add 800
                // and a rate of 0.25, it shows 1400.
                long diff = mParam.mEventPrev + (long)((double)rate * mParam.mEventAdd);
                mMissionCurrent.text = SelbeDex.CString.ChangeCommaNumberL(diff) + "pt";

                if (rate >= 1) {
                    return false;
                }

                if (mOnRewardNext) {
                    mOnRewardNext = false;
                    // Moving the start time far back makes the rate clamp to 1 on the next check,
                    // so the final value is shown and the wait ends.
                    mMissionPointCountupTime -= 10000; // 即終了
                }
                return true;
            });

            // Counts how many reached rewards lie within the new total, in ascending point order,
            // and stores the count as the progress.
            for (int i = 0; i < mParam.mEventRewardsGet.Count; ++i) {
                if (mParam.mEventRewardsGet[i].point <= (mParam.mEventPrev + mParam.mEventAdd)) {
                    mParam.mEventRewardProgress = i + 1;
                }
                else {
                    break;
                }
            }
            next.gameObject.SetActive(true);

            // Fills the "next reward" panel, using the current mission's lists.
            _SetupNextEventReward();

            // これでマスク外し
            mAnimatorMission.Play("res_reward_mission_in_02", 0, 0);

            // NextEventMission moves the parameter to the next mission and refills its lists.
            // OpenWait1 then rebuilds the panel, and the preset tap makes it start at once.
            if (mParam.NextEventMission()) {
                mSequence = Sequence.OpenWait1;
                mOnRewardNext = true;
            }
            else {
                if (_IsNeedFriendRequest()) {
                    StartCoroutine(_OpenDelayFriendRequest());
                    mSequence = Sequence.WaitFriendRequest;
                }
                else {
                    mSequence = Sequence.EndWait;
                }
            }

            // 下ボタンアップ
            mUnderButton.gameObject.SetActive(!mParam.IsNextEventMission());
            mAnimatorUnderButton.SetBool("half_or_all", true);
            mAnimatorUnderButton.SetTrigger("in");
        }

        // リストチェックの更新
        private void _CheckEventReward(int index, bool sw) {
            // Each row's checkbox is a pair of icons, and exactly one of the two is visible.
            Transform keys = transform.Find("mission/Reward/Scroll View/Viewport/Content").GetChild(index).Find("Icon_CheckBox");
            keys.Find("Icon_Off").gameObject.SetActive(!sw);
            keys.Find("Icon_On").gameObject.SetActive(sw);
        }

        /// <summary>
        /// イベントアイテムの演出を開始させる(開けるようにしてあげる)
        /// </summary>
        /// <param name="index">List<EventReward>.Index</param>
        private void _OpenEventReward(int index) {
            // Rows and boxes share indices with mEventRewardsGet, so the list build must have
            // created this row's box first.
            Transform keys = transform.Find("mission/Reward/Scroll View/Viewport/Content").GetChild(index);
            if (mParam.mEventRewardsGet[index].reward != null) {
                _CheckEventReward(index, true);
                keys.Find("item_ProvisionalImage/Possession_Count").gameObject.SetActive(false);
            }
            mMissionRewardItemBox[index].Open();
        }

        // 次の獲得アイテムを表示
        private void _SetupNextEventReward() {
            //次の獲得アイテムが存在しない場合には"-"で表示する
            if (mParam.mEventRewardsNext.Count > 0) {
                transform.Find("mission/Point/Next/Text_Next").gameObject.GetComponent<TMP_Text>().text =
                    SelbeDex.CString.ChangeCommaNumberL(mParam.mEventRewardsNext[0].point) + "pt";
                var reward_group = mParam.mEventRewardsNext[0].reward;
                var rewards = reward_group.GetConstantRewards();
                var item_name = transform.Find("mission/Point/Next/Text_ItemName").gameObject.GetComponent<TMP_Text>();
                item_name.text = mParam.mEventRewardsNext[0].Name;
                if (rewards.Length > 0) {
                    // 文言調整
                    var item_data = Galvarex.MD.DItemSetting.GetData(rewards[0].Item1.m_sItemID);
                    // Items whose category starts with "op" get the count appended without the "×"
                    // sign; all others get "×count".
                    if (item_data != null && item_data.m_sCategorySelect.StartsWith("op")) {
                        item_name.text += $"　{rewards[0].Item2}";
                    } else {
                        item_name.text += $"　×{rewards[0].Item2}";
                    }
                }

                mBattleResult.OpenRewardIconAssetBundle(reward_group);

                var icon = transform.Find("mission/Point/Next/Icon/Icon_Item_160x160").gameObject;
                // A group with exactly one constant reward shows that reward's own icon. Any other
                // group shows the group's thumbnail image.
                if (rewards.Length == 1) {
                    // 報酬がひとつの時
                    var r = rewards[0].Item1;
                    // dictionaryが返したデータか、サーバから送られた報酬なのでRewardTypeはDItemRewardData.RewardTypeに含まれている
                    switch (r.m_eRewardType) {
                        case Galvarex.MD.DItemRewardData.RewardType.Item:
                            var setting = Galvarex.MD.DItemSetting.GetData(r.m_sItemID);
                            if (setting != null) {
                                mBattleResult.OpenItemIconAssetBundle(setting);
                                Galvarex.Game.CIconUtility.ChangeRewardToItem160x160(icon.transform, setting);
                            }
                            break;
                        case Galvarex.MD.DItemRewardData.RewardType.Character:
                            var charaData = Galvarex.MD.DCharacter.GetData(r.m_sCharaID);
                            if (charaData != null && Galvarex.MD.DCharacterSetting.GetData(charaData.m_sCharaSetID[0]) != null) {
                                mBattleResult.OpenCharacterImageAssetBundle(charaData, 0);
                                Galvarex.Game.CIconUtility.ChangeRewardToChara160x160(icon.transform, charaData, 0, 0, false, false);
                            }
                            break;
                        case Galvarex.MD.DItemRewardData.RewardType.Fragment:
                            var fragData = Galvarex.MD.DFragment.GetData(r.m_sFragmentID);
                            if (fragData != null) {
                                mBattleResult.OpenFragmentImageAssetBundle(fragData);
                                Galvarex.Game.CIconUtility.ChangeRewardToFragment160x160(icon.transform, fragData, false, false, false);
                            }
                            break;
                        case Galvarex.MD.DItemRewardData.RewardType.IllusionStone:
                            var stoneData = Galvarex.MD.DItemIllusionStone.GetData(r.m_sIllsStnID);
                            if (stoneData != null) {
                                mBattleResult.OpenIllusionStoneAssetBundle(Galvarex.MD.DItemIllusionStone.GetData(r.m_sIllsStnID));
                                Galvarex.Game.CIconUtility.ChangeRewardToStone160x160(icon.transform, stoneData);
                            }
                            break;
                    }
                    var anim = icon.transform.GetComponent<Animator>();
                    // The open animation is jumped to its end and applied with Update(0), then the
                    // animator is turned off so the icon stays in its opened pose.
                    anim.Play("com_icon_item_open", 0, 1.0f);
                    anim.Update(0);
                    anim.enabled = false;
                }
                else {
                    Galvarex.Game.CIconUtility.ChangeRewardToItem160x160AsThumbnail(
                        icon.transform,
                        reward_group.m_sImg);
                }
            }
            else {
                // With nothing left to reach, the panel shows "-", an empty name and no icon.
                transform.Find("mission/Point/Next/Text_Next").gameObject.GetComponent<TMP_Text>().text = "-";
                transform.Find("mission/Point/Next/Text_ItemName").gameObject.GetComponent<TMP_Text>().text = "";
                transform.Find("mission/Point/Next/Icon").gameObject.SetActive(false);
            }
        }

        // 到達マークの更新
        private void _CheckReachMark() {
            if (mReachMarkCheck.Count == 0)
                return;

            foreach (int i in mReachMarkCheck) {
                // Each row's reach mark becomes visible once the scroll has settled.
                transform.Find("mission/Reward/Scroll View/Viewport/Content").GetChild(i).Find("Icon_achievement_clear").gameObject.SetActive(true);
            }

            mReachMarkCheck.Clear();
        }

        /// <summary>
        /// Moves the content 30% of the remaining distance on each call and snaps once it is within
        /// one unit. For example, going from 0 to 480 gives 144, then 244.8, and so on.
        /// </summary>
        private float _MoveToOpenedIcon() {
            Vector3 position = mEventRewardScroll.anchoredPosition3D;
            position = Vector3.Lerp(position, new Vector3(0, mEventRewardsScrollPosition, 0), 0.3f);
            if (Mathf.Abs(position.y - mEventRewardsScrollPosition) < 1.0f) {
                position.y = mEventRewardsScrollPosition;
            }
            mEventRewardScroll.anchoredPosition3D = position;
            // 残りの距離を返す
            return Mathf.Abs(position.y - mEventRewardsScrollPosition);
        }

        /// <summary>
        /// A friend request needs three things: battles can be entered, the server asked for one,
        /// and support character data exists for this battle.
        /// </summary>
        private bool _IsNeedFriendRequest() {
            // バトルできない
            if (!mBattleResult.mIsBattleEnable) {
                return false;
            }
            // サーバからのフラグが無い
            if (!mParam.mNeedFriendRequest) {
                return false;
            }
            // 援助キャラ無かったら
            if (string.IsNullOrEmpty(Game.CGameWork.m_BattleData.m_SupportCharacterJson)) {
                return false;
            }
            return true;
        }

        private IEnumerator _OpenDelayFriendRequest() {
            // The short wait gives the bottom buttons time to start their entrance before the
            // popup opens.
            yield return new WaitForSeconds(0.3f);
            Game.CSound.PlaySE(10004, false);
            // The popup is given the button controller, so its buttons are pumped by EndWait's
            // mButtonControl.Update.
            mFriendRequestPopup = FriendRequestPopup.Create(Game.CGameWork.m_BattleData.m_SupportCharacterJson, mParam.mSupportType, mBattleResult.mResultContents, mButtonControl, mBattleResult, this);
            // EndWait polls the popup and destroys it once it reports its end.
            mSequence = Sequence.EndWait;

        }

        private enum ButtonResult {
            RetryWithTicket,
            Retry,
            Ok,
            None
        }

        #region CallBack
        private const string KeyRetryWithTicket = "RetryWithTicket";
        private const string KeyRetry = "Retry";
        private const string KeyOk = "Ok";

        private const string KeyDispChange = "DispChange";
        
        private void _OnButton(Obdanor.Feature.CButton button) {
            switch (button.m_Key) {
                case KeyRetry: {
                        // A retry press is ignored while a request is in flight. This stops a
                        // second press from starting another retry flow.
                        if (Network.CNetworkRequest.isStatusConnecting) {
                            return;
                        }

                        Game.CSound.PlaySE(10000, false);
                        mButtonResult = ButtonResult.Retry;

                        if (mReqestPlayerGet== false ) {
                            Network.CNetworkRequest.ReqApiPlayerGets(true);

                        }
                        mReqestPlayerGet = true;
                    }
                    break;
                case KeyOk: {
                        // Stopping the list build means its end steps, the scroll and the reach
                        // marks, are skipped when the screen closes.
                        if (mCreateMissionRewardList != null) {
                            StopCoroutine(mCreateMissionRewardList);
                            mCreateMissionRewardList = null;
                        }

                        Game.CSound.PlaySE(10000, false);
                        mButtonResult = ButtonResult.Ok;
                    }
                    break;
                case KeyDispChange: {
                        // 数表示切り替え
                        Game.CSound.PlaySE(10002, false);
                        _OnSwitchIconDispMode();
                    }
                    break;
                }
        }
        #endregion

        private void _OnSwitchIconDispMode() {
            // Every box in both lists is switched to the same mode, so drops and first-clear
            // rewards always match.
            mCurrentIconDispIsPossession = !mCurrentIconDispIsPossession;

            foreach (var box in mRewardItemBox) {
                box.SwitchDispPossession(mCurrentIconDispIsPossession);
            }
            foreach (var box in mFirstRewardItemBox) {
                box.SwitchDispPossession(mCurrentIconDispIsPossession);
            }
        }

        /// <summary>
        /// Create a button that has background.
        /// </summary>
        /// <returns>The button.</returns>
        /// <param name="parent">Parent.</param>
        /// <param name="name">Name.</param>
        private Button _CreateFullsizeButton(Transform parent, string name)
        {
            // The object is created with a RectTransform and a Button; the Image added below is
            // what lets the button take raycasts.
            GameObject obj = new GameObject(name, new System.Type[] { typeof(RectTransform), typeof(Button) });
            obj.transform.SetParent(parent);

            // Common settings of RectTransform
            var rt = obj.GetComponent<RectTransform>();
            // Anchors at 0 and 1 with zero offsets stretch the rectangle to fill its parent.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.rotation = Quaternion.identity;
            rt.localScale = Vector3.one;

            Button btn = obj.GetComponent<Button>();
            btn.image = obj.AddComponent<Image>();
            {   // 念のために透明で設定しておく
                // Every state colour is fully transparent, so the button takes taps without ever
                // drawing anything.
                btn.colors = new ColorBlock() {
                    disabledColor = new Color(0f, 0f, 0f, 0f),
                    highlightedColor = new Color(0f, 0f, 0f, 0f),
                    normalColor = new Color(0f, 0f, 0f, 0f),
                    pressedColor = new Color(0f, 0f, 0f, 0f),
                    selectedColor = new Color(0f, 0f, 0f, 0f)
                };
            }

            return btn;
        }

        /// <summary>
        /// Plays the exit animations for whichever panels are showing: the mission panel on the
        /// event path, or the item list and coin panel on the other path.
        /// </summary>
        private void _Close() {
            mAnimatorUnderButton.SetTrigger("out");
            mAnimatorUnderButton.SetTrigger("stay");

            if (mParam.mHasEventReward) {
                mAnimatorMission.SetTrigger("out");
                mAnimatorMission.SetTrigger("stay");
            } else {
                mAnimatorItemGroup.SetTrigger("out");
                mAnimatorOp.SetTrigger("out");
            }

            // The screen fades to black only when this is BattleResult's last sequence; CloseWait
            // waits for that fade.
            if (mBattleResult.IsEndOfSequence()) {
                Galvarex.Game.CFade.FadeOut(Color.black, 0.5f);
            }
        }

        /// <summary>
        /// Turns the viewport and mask images on or off; it is used while the fragment detail is
        /// open over this screen.
        /// </summary>
        public void SwitchMenu(bool sw) {
            Image image = mRewardRoot.Find("Scroll View/Viewport")?.gameObject.GetComponent<Image>();
            if (image) {
                image.enabled = sw;
            }

            image = mRewardRoot.Find("Scroll View/Viewport/Mask")?.gameObject.GetComponent<Image>();
            if (image) {
                image.enabled = sw;
            }
        }

        /// <summary>
        /// Holds the data parsed from the result JSON and connects the Reward component to
        /// BattleResult's sequence flow.
        /// </summary>
        public class Parameter : BattleResult.ISequenceParameter {
            public List<Possession> mFirstRewards;
            public List<Possession> mRewards;
            public List<EventMission> mEventMission;        //ミッションイベント群
            public int mEventMissionNow;                    //現在のミッションイベント
            public List<EventReward> mEventRewardsGet;      //今回獲得したイベント報酬群
            public List<EventReward> mEventRewardsNext;     //次報酬
            public int mEventRewardProgress;                //イベント進行過程
            public Galvarex.MD.DMissionStepData mMissionStep;   //ミッションイベント報酬群
            public Reward mUpdateTask;
            public long mOpAdd;
            public long mOpTotal;
            public bool mHasEventReward;
            public long mEventAdd;                  //イベント増加値
            public long mEventPrev;                 //イベント以前値
            public int mEventGetCount;
            public string mEventName;               //イベント名称
            public bool mNeedFriendRequest;
            public bool mNeedRewardCountChange;   // アイテムの所持数表示切り替えを有効にするか
            public string mSupportType;

            public bool mIsFirstClear;
            public int mCurrentFriendNum;

            BattleResult.Sequence BattleResult.ISequenceParameter.CurrentSequence() {
                return BattleResult.Sequence.Reward;
            }

            string BattleResult.ISequenceParameter.GetPrefab() {
                return "RewardConfirmation.prefab";
            }

            void BattleResult.ISequenceParameter.SetGameObject(BattleResult instance, GameObject go) {
                // The component is created here and Initialize is called before Unity's Start runs
                // on it.
                mUpdateTask = go.AddComponent<Reward>();
                mUpdateTask.Initialize(instance, this);
            }

            bool BattleResult.ISequenceParameter.IsEnd() {
                return mUpdateTask.IsEnd();
            }

            // 表示対象のアイテム報酬について、獲得後の所持数を格納する
            public void SetupCurrentPossession() {
                mNeedRewardCountChange = false;

                // Keys are item IDs and values are running totals. Only item rewards whose
                // category is shown in the item list are added.
                var workpot = new Dictionary<string, long>();

                // まずはアイテム報酬でありかつカテゴリが対応しているものを抜いて辞書に挿入
                foreach (var r in mFirstRewards) {
                    if (r.reward.m_eRewardType == Galvarex.MD.DItemRewardData.RewardType.Item 
                        && !workpot.ContainsKey(r.reward.m_sItemID) && Galvarex.Home.CItemList.IsShowCategory(r.reward.m_sItemID)) {
                        workpot[r.reward.m_sItemID] = Galvarex.Game.CGameWork.GetItemCount(r.reward.m_sItemID);
                    }
                }
                foreach (var r in mRewards) {
                    if (r.reward.m_eRewardType == Galvarex.MD.DItemRewardData.RewardType.Item
                        && !workpot.ContainsKey(r.reward.m_sItemID) && Galvarex.Home.CItemList.IsShowCategory(r.reward.m_sItemID)) {
                        workpot[r.reward.m_sItemID] = Galvarex.Game.CGameWork.GetItemCount(r.reward.m_sItemID);
                    }
                }

                // アイテムの現在量に獲得個数を加算する
                foreach (var r in mFirstRewards) {
                    if (workpot.ContainsKey(r.reward.m_sItemID)) {
                        workpot[r.reward.m_sItemID] += r.count;
                        workpot[r.reward.m_sItemID] += r.extra;
                    }
                }
                foreach (var r in mRewards) {
                    if (workpot.ContainsKey(r.reward.m_sItemID)) {
                        workpot[r.reward.m_sItemID] += r.count;
                        workpot[r.reward.m_sItemID] += r.extra;
                    }
                }

                // 挿入したものにpossessionをいれる
                foreach (var r in mFirstRewards) {
                    if (workpot.ContainsKey(r.reward.m_sItemID)) {
                        r.currentPossession = workpot[r.reward.m_sItemID];
                        _LimitCheck(r);
                    }
                }
                foreach (var r in mRewards) {
                    if (workpot.ContainsKey(r.reward.m_sItemID)) {
                        r.currentPossession = workpot[r.reward.m_sItemID];
                        _LimitCheck(r);
                    }
                }
                    
                // The count switch is enabled only when at least one item total was computed.
                mNeedRewardCountChange = workpot.Count > 0;
            }

            /// <summary>
            /// 所持数を上限数で制限する
            /// </summary>
            /// <param name="item"></param>
            private void _LimitCheck(Possession item) {
                // The cap comes from the reward data's GetMax, so a computed total never shows
                // above the item's limit.
                long max = item.reward.GetMax();
                if (item.currentPossession > max) {
                    item.currentPossession = max;
                }
            }

            /// <summary>
            /// Call before the screen opens: Reward.Start reads the lists, coin values and flags
            /// set here.
            /// </summary>
            public void Init(JsonNode json) {
                mCurrentFriendNum = 0;

                if (json.KeyIsValid("friend")) {
                    mCurrentFriendNum = json["friend"].GetInt();
                }

                if (json.KeyIsValid("coin")) {
                    JsonNode coin = json["coin"];
                    long before = coin["before"].GetLong();
                    mOpTotal = coin["after"].GetLong();
                    // The gain is after minus before; for example, before 1000 and after 1500 give
                    // +500.
                    mOpAdd = mOpTotal - before;
                }

                mFirstRewards = new List<Possession>();
                mRewards = new List<Possession>();

                {
                    if (json.KeyIsValid("common_clear_reward")) {
                        JsonNode rewards = json["common_clear_reward"];
                        for (int index = 0; index < rewards.Count; ++index) {
                            JsonNode reward_item = rewards[index];
                            var info = new Possession();
                            info.reward = Galvarex.MD.DItemReward.GetData(reward_item["id"].GetString());
                            // Rewards whose data has m_bLoseFlag set are left out of the list.
                            if (info.reward.m_bLoseFlag)
                                continue;

                            info.count = reward_item["number"].GetLong();
                            // A missing "addition" field counts as zero extra.
                            info.extra = reward_item["addition"] != null ? reward_item["addition"].GetLong() : 0;
                            // -1 stays as the value for rewards that SetupCurrentPossession
                            // doesn't compute.
                            info.currentPossession = -1;
                            mRewards.Add(info);
                        }
                    }

                    // Drops are grouped by the server; each group's "objects" are flattened into
                    // mRewards after the common clear rewards.
                    if (json.KeyIsValid("drops_reward")) {
                        JsonNode drops_rewards = json["drops_reward"];
                        for (int index = 0; index < drops_rewards.Count; ++index) {
                            JsonNode drops_reward = drops_rewards[index];
                            if (drops_reward.KeyIsValid("objects")) {
                                JsonNode objects = drops_reward["objects"];
                                for (int obj_index = 0; obj_index < objects.Count; ++obj_index) {
                                    JsonNode reward_item = objects[obj_index];
                                    var info = new Possession();
                                    info.reward = Galvarex.MD.DItemReward.GetData(reward_item["id"].GetString());
                                    if (info.reward.m_bLoseFlag)
                                        continue;
                                    info.count = reward_item["number"].GetLong();
                                    info.extra = reward_item["addition"] != null ? reward_item["addition"].GetLong() : 0;
                                    info.currentPossession = -1;
                                    mRewards.Add(info);
                                }
                            }
                        }
                    }
                }

                mEventMission = new List<EventMission>();

                if (json.KeyIsValid("event")) {
                    JsonNode event_json = json["event"];
                    for (int i = 0; i < event_json.Count; ++i) {
                        EventMission missionstep = new EventMission();
                        JsonNode mission_json = event_json[i];
                        missionstep.missionstepId = mission_json["mission_step_id"].GetString();
                        missionstep.pointBefore = mission_json["point_before"].GetInt();
                        missionstep.pointAfter = mission_json["point_after"].GetInt();

                        mEventMission.Add(missionstep);
                    }
                }

                if (mEventMission.Count > 0) {
                    mEventRewardsGet = new List<EventReward>();
                    mEventRewardsNext = new List<EventReward>();
                    // Starting at -1 lets NextEventMission advance to mission 0 and fill its
                    // lists.
                    mEventMissionNow = -1;
                    NextEventMission();
                }

                mIsFirstClear = SelbeDex.CJsonNodeCtr.GetBool(json, "battle_first_clear");

                // 報酬を表示順に並び替える
                mRewards.Sort();

                mHasEventReward = mEventMission.Count > 0;

                mNeedFriendRequest = false;
                if (json.KeyIsValid("support")) {
                    JsonNode support = json["support"];
                    if (support.KeyIsValid("kind")) {
                        // A friend request needs the "ordinary" kind and a non-empty support type,
                        // checked just below.
                        mNeedFriendRequest = (support["kind"].GetString() == "ordinary");    // 通常のサポートならフレンド申請
                    }
                    // サポート種別
                    if (support.KeyIsValid("support_type")) {
                        mSupportType = support["support_type"].GetString();
                    }
                    // サポート種別が無い時
                    if (string.IsNullOrEmpty(mSupportType)) {
                        mNeedFriendRequest = false;
                    }
                }

                SetupCurrentPossession();
            }

            private bool isSetSupportCharacter() {
                try {
                    // CGameWorkのm_BattleData.m_Unitsに存在するデータが対象キャラとなる
                    var user = Galvarex.Game.CGameWork.m_BattleData.m_Units[Galvarex.Game.CGameWork.m_BattleData.m_SupportIndex];
                    if (user.m_Character == null) {
                        return false;
                    }

                    if (user.m_Character.m_strID == "fmp_bntry_001") {
                        // 存在しない
                        return false;
                    }

                    return true;
                } catch (Exception) {

                }

                return false;
            }

            public bool IsExist() {
                return true;
            }

            #region 汎用アイテム報酬範囲制限

            /// <summary>
            /// Sorted by result sort rank, lowest first. Equal ranks go by the value from
            /// GetTreasureChestFilename, higher first, and then by reward ID.
            /// </summary>
            public class Possession : IComparable {
                public Galvarex.MD.DItemRewardData reward;
                public long count;
                public long extra;
                public long currentPossession;

                int IComparable.CompareTo(object _other) {
                    var other = _other as Possession;
                    int l = this.reward.GetResultSortRank();
                    int r = other.reward.GetResultSortRank();
                    if (l == r) {
                        int lp;
                        this.reward.GetTreasureChestFilename(out lp);
                        int rp;
                        other.reward.GetTreasureChestFilename(out rp);
                        if (lp == rp) {
                            return this.reward.m_sID.CompareTo(other.reward.m_sID);
                        }
                        // Reversed subtraction puts the larger value first; for example, lp 2 and
                        // rp 5 give 3, so the other entry comes first.
                        return rp - lp;
                    }
                    return l - r;
                }
            }

            /// <summary>
            /// Lower numbers come first, in bands: one specific item gets 0, then fragments (100 −
            /// rank), then "enh_reb" items (200 − rank), then other items (300 − rank), and
            /// everything else gets 400.
            /// </summary>
            public static int _RewardPriority(Galvarex.MD.DItemRewardData r) {
                if (r.m_eRewardType == Galvarex.MD.DItemRewardData.RewardType.Item && r.m_sItemID == "mat01010001") {
                    return 0;
                }

                if (r.m_eRewardType == Galvarex.MD.DItemRewardData.RewardType.Fragment) {
                    int fragment_rank = Galvarex.MD.DFragmentRarity.GetData(Galvarex.MD.DFragment.GetData(r.m_sFragmentID).m_sRarity).GetRank();
                    // A higher rarity rank gives a smaller number; for example, rank 3 gives 97.
                    return 100 - fragment_rank;
                }

                if (r.m_eRewardType == Galvarex.MD.DItemRewardData.RewardType.Item) {
                    string[] categories = new string[] { "enh_reb" };
                    var data = Galvarex.MD.DItemSetting.GetData(r.m_sItemID);
                    int item_rank = Galvarex.MD.DItemRarity.GetData(data.m_sRarityID).GetRank();
                    if (Array.IndexOf(categories, data.m_sCategorySelect) >= 0) {
                        return 200 - item_rank;
                    }
                    return 300 - item_rank;
                }
                return 400;
            }
            #endregion

            #region イベントミッション報酬
            public class EventMission {
                public string missionstepId;
                public int pointBefore;
                public int pointAfter;
            }
            public class EventReward {
                public Galvarex.MD.DItemRewardGroupData reward;
                public long point;
                /// <summary>
                /// A group with exactly one constant reward takes that reward's name; any other
                /// group uses its own name.
                /// </summary>
                public string Name {
                    get {
                        var rewards = reward.GetConstantRewards();
                        if (rewards.Length == 1) {
                            return rewards[0].Item1.GetNameAndDetail(out _, false);
                        }
                        return reward.m_sName;
                    }
                }
                public string Image {
                    get {
                        var rewards = reward.GetConstantRewards();
                        if (rewards.Length == 1) {
                            return rewards[0].Item1.m_sDropImg;
                        }
                        return reward.m_sImg;
                    }
                }
            }
            public class CharacterInstanceData {
                public Galvarex.MD.DCharacterData mCharacterData;
                public Galvarex.MD.DCharacterSettingData mSettingData;
                public int mLimitbreakProgress;
                public bool mIsLocked;
                public bool mIsNew;
                public CharacterInstanceData(Galvarex.MD.DCharacterData data) {
                    var r = new System.Random();
                    mCharacterData = data;
                    mSettingData = Galvarex.MD.DCharacterSetting.GetData(data.m_sCharaSetID[0]);
                    mLimitbreakProgress = 0;
                    mIsLocked = r.Next(0, 3) == 0;
                    mIsNew = r.Next(0, 3) == 0;
                }
            }

            /// <summary>
            /// For example, with 3 missions this is true while the current index is 0 or 1, and
            /// false at 2.
            /// </summary>
            public bool IsNextEventMission() {
                return mEventMissionNow < (mEventMission.Count - 1);
            }

            /// <summary>
            /// Returns false without changing anything when no mission is left. Otherwise it clears
            /// both the Get and Next lists before filling them for the next mission.
            /// </summary>
            public bool NextEventMission() {
                if (!IsNextEventMission()) {
                    return false;
                }

                mEventRewardsGet.Clear();
                mEventRewardsNext.Clear();

                ++mEventMissionNow;
                EventMission missionstep = mEventMission[mEventMissionNow];

                //mission_step_id についてるデータを取得して
                //データの中にあるm_RewardGroupIDに関わる内容を取得しに行く
                mMissionStep = Galvarex.MD.DMissionStep.GetData(missionstep.missionstepId);
                if (mMissionStep != null) {
                    for (int i = 0; i < mMissionStep.m_Reward.Length; ++i) {
                        // Rewards at or below pointBefore were reached earlier and are dropped.
                        // The rest go to Get if within pointAfter and to Next otherwise. For
                        // example, with before 100 and after 350, rewards at 100, 200, 300 and 400
                        // give Get [200, 300] and Next [400].
                        if (mMissionStep.m_Reward[i].m_iPoint > missionstep.pointBefore) {
                            var eventreward = new EventReward();
                            eventreward.reward = Galvarex.MD.DItemRewardGroup.GetData(mMissionStep.m_Reward[i].m_sRewardGroupID);
                            eventreward.point = mMissionStep.m_Reward[i].m_iPoint;

                            if (mMissionStep.m_Reward[i].m_iPoint > missionstep.pointAfter) {
                                mEventRewardsNext.Add(eventreward);
                            } else {
                                mEventRewardsGet.Add(eventreward);
                            }
                        }
                    }

                    // Both lists go in ascending point order, which the row layout, the progress
                    // count and the next-reward panel rely on.
                    mEventRewardsGet.Sort((a, b) => a.point > b.point ? 1 : -1);
                    mEventRewardsNext.Sort((a, b) => a.point > b.point ? 1 : -1);
                }

                mEventPrev = missionstep.pointBefore;
                // For the example above, mEventPrev becomes 100 and mEventAdd becomes 250.
                mEventAdd = missionstep.pointAfter - missionstep.pointBefore;

                return true;
            }
            #endregion
        }
    }
}
