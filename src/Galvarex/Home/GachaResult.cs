/*
 * Shows the gacha result screen and reports to its owner, through IsEnd and IsRestart, whether the
 * player closed it or asked to draw again. CGachaResult loads its prefab and a separate
 * item-detail window, then its Start coroutine works in a fixed order: wait for the network, pick
 * the restart buttons, fill in the bonus medal line, build one prize icon per frame, wait for the
 * intro animation, then show the tutorial cursor, the present-box notice and the review prompt.
 * Prizes that were converted into items, or that raised a special skill level above 1, get a
 * CGachaResultIconChange or CGachaResultSpSkillChange component. That component loops a 5-second
 * cross-fade between the original icon and the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Obdanor.Feature;
using Galvarex.Network;
using Galvarex.MD;
using Galvarex.Game;
using SelbeDex;

// ガチャ結果表示画面
namespace Galvarex.Home
{

    /// <summary>
    /// Created through Create, which calls Init right after AddComponent, before Unity runs Start.
    /// That is why mPrizes, mGachaMenu and mButtonControl are already set when the Start coroutine
    /// begins.
    /// </summary>
    public class CGachaResult : MonoBehaviour
    {
        private const string TutorialID2 = "tutorial_0403";

        /// <summary>
        /// Keys passed to DSystemMessage for the bonus medal line and the present-box fragment
        /// notice.
        /// </summary>
        private const string SysMesMedalGet = "M0016_07";
        private const string SysMesFragmentNotify = "M0016_08";

        /// <summary>
        /// Tutorial ID used as a flag for the review prompt. Start only looks for a review prize
        /// while this ID is not cleared, and it registers the ID after prompting.
        /// </summary>
        private const string CheckReviewID = "tutorial_store_review";
        private const string SysMesReviewTitle = "M0016_09";
        private const string SysMesReviewMessage = "M0016_10";

        private CButtonCtr                   mButtonControl;
        private CAnimation                   mAnimation;
        private List<CGachaPrize>            mPrizes;
        /// <summary>
        /// Set by _OnOk or by a confirmed restart, and polled by the owner through IsEnd; mRestart
        /// tells the two apart.
        /// </summary>
        private bool                         mEndStatus;
        private bool                         mRestart;
        /// <summary>
        /// Filled by _CheckRestartEnable from mGachaMenu.IsRestartEnable. The count, 1 or 10,
        /// decides which continue button is shown.
        /// </summary>
        private bool                         mIsRestartEnable;
        private bool                         mAlreadySeRequested;
        private int                          mRestartCount;
        private CGachaMenu                   mGachaMenu;
        private CTutorialCursor              mTutorialCursor;
        private CItemDetailWindow            mItemDetailWindow;
        private Texture2D                    mCapture;
        private bool                         mIsNotifyPresentBoxDialog;
        private bool                         mIsNeedReview;
        /// <summary>
        /// True while a restart confirm popup is open, so repeated taps on a continue button do not
        /// open a second one.
        /// </summary>
        private bool                         mConfirmActive = false;

        /// <summary>
        /// Plays the open sound and instantiates both the result list and the item-detail window
        /// under the same root. The detail window is therefore not a child of this object, which is
        /// why OnDestroy destroys it separately.
        /// </summary>
        public static CGachaResult Create(CGachaMenu menu, List<CGachaPrize> prizes, Transform root)
        {
            CSound.PlaySE(CSnddef.SE_OPEN);

            CGachaResult script = CResource.LoadPrefab(
              "Gacha_Result_List.prefab",
              "Gacha_Result_List",
              root,
              SelbeDex.UtDefine.EAssetBundleType.UI_Gacha).
              AddComponent<CGachaResult>();

            CItemDetailWindow itemDetail = CResource.LoadPrefab(
              "Window_Dialg_Item_Detail.prefab",
              "Window_Dialg_Item_Detail",
              root,
              SelbeDex.UtDefine.EAssetBundleType.UI_ItemList).
              AddComponent<CItemDetailWindow>();

            script.Init(menu, prizes, itemDetail);

            return script;
        }

        private void Init(CGachaMenu menu, List<CGachaPrize> prizes, CItemDetailWindow itemDetailWindow)
        {
            mGachaMenu = menu;
            mEndStatus = false;
            mRestart = false;
            mConfirmActive = false;
            mPrizes = prizes;
            mItemDetailWindow = itemDetailWindow;
            // Hidden until an item icon is tapped; _OnItemDetail opens it.
            mItemDetailWindow?.gameObject.SetActive(false);

            mButtonControl = new CButtonCtr();
            // Buttons are registered against the parent Canvas, and Update forwards every frame to
            // this controller.
            mButtonControl.Initialize(GetComponentInParent<Canvas>().transform as RectTransform);

            // The intro animation starts here, and Start later waits for it to finish before
            // registering the result buttons.
            mAnimation = new CAnimation(GetComponent<Animator>(), false);
            mAnimation.SetInOut("gca_result_in", "gca_result_out");
            mAnimation.PlayIn();
        }

        /// <summary>
        /// Each yield fixes the order of steps. The result buttons are registered only after the
        /// icons are built and the intro animation has ended, and the review prompt waits until the
        /// fragment notice dialog is closed.
        /// </summary>
        private IEnumerator Start()
        {
            // reset
            transform.Find("Bonus_Obj").gameObject.SetActive(false);
            // Both groups start hidden; _CheckRestartEnable then turns on exactly one of them.
            transform.Find("Buttons").gameObject.SetActive(false);
            transform.Find("Btn_OK").gameObject.SetActive(false);

            // request
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

            _CheckRestartEnable();
            _SetupAdditionalItems();

            // One icon per frame. Prize index i goes to the anchor child named with i+1 padded to
            // two digits, so index 0 goes to "01" and index 9 to "10".
            for (int i = 0; i < mPrizes.Count; ++i)
            {
                _SetupIcon(i);
                yield return null;
            }

            // 結果表示未完了待ち
            yield return new WaitWhile(() => mAnimation.IsPlaying());

            // This is the lone OK button shown when restart is unavailable. Its CButton is kept so
            // the tutorial cursor can point at it.
            var result_ok = mButtonControl.AddButton("ok", transform.Find("Btn_OK").gameObject, _OnOk);

            // The cursor step runs only during the tutorial, and only when the menu reached the
            // AfterInfo stage.
            if (mGachaMenu.mIsTutorial && mGachaMenu.mTutorialProgress == CGachaMenu.TutorialProgress.AfterInfo)
            {
                CTutorialCursor.FrameDescription description = CTutorialCursor.FrameDescription.NewDescription(
                    CTutorialCursor.FrameType.Box,
                    new Vector2(50, 50),
                    Vector2.zero);
                // The cursor stays non-interactable until the menu's tutorial wait finishes.
                // Progress is then set to End.
                mTutorialCursor = CTutorialCursor.Activate(result_ok, CTutorialCursor.Position.Top, null, 0.5f, description);
                mTutorialCursor.SetInteractable(false);
                yield return new WaitForSeconds(0.3f); // シェーダ強制指定回避
                yield return mGachaMenu.WaitTutorial();
                mTutorialCursor.SetInteractable(true);
                mGachaMenu.mTutorialProgress = CGachaMenu.TutorialProgress.End;
            }

            // button
            mButtonControl.AddButton("ok", transform.Find("Buttons/Btn_OK").gameObject, _OnOk);
            // Both continue buttons share _OnRestart, and only one of them is ever visible, as
            // decided by _CheckRestartEnable.
            mButtonControl.AddButton("restart", transform.Find("Buttons/Btn_Continue_10").gameObject, _OnRestart);
            mButtonControl.AddButton("restart", transform.Find("Buttons/Btn_Continue_01").gameObject, _OnRestart);

            // レビュー判定
            mIsNeedReview = false;
            // チュートリアル以外のみ
            if (!CGameWork.IsTutorialClear(CheckReviewID))
            {
                // レア度５所持時にレビュー
                foreach (var prize in mPrizes)
                {
                    // Any single prize with rarity "cr5" sets the flag, and later prizes cannot
                    // clear it.
                    if (prize.Rarity == "cr5")
                    {
                        mIsNeedReview = true;
                    }
                }
            }

            // 贈物箱断片獲得お知らせ
            mIsNotifyPresentBoxDialog = false;
            // Start waits here until the OK callback clears mIsNotifyPresentBoxDialog, so the
            // review dialog cannot open on top of this notice.
            if (DoesSendPresentBoxFragment())
            {
                mIsNotifyPresentBoxDialog = true;
                new CDialog(CDialog.EType.OK, CDialog.ETitle.Confirmation, DSystemMessage.GetMessage(SysMesFragmentNotify), (dlg) => {
                    mIsNotifyPresentBoxDialog = false;
                });

                yield return new WaitWhile(() => mIsNotifyPresentBoxDialog);
            }

            // 評価要求
            if (mIsNeedReview)
            {
                // The review dialog is not awaited. CheckReviewID is registered right away, with a
                // wait for any pending request before it and after it, so the requests never
                // overlap.
                _ShowReview();

                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

                CNetworkRequest.ReqApiTutorialRegister(CheckReviewID);

                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
            }
        }

        // 評価要求
        private void _ShowReview()
        {
            new CDialog(
                CDialog.EType.UserString, 
                DSystemMessage.GetMessage(SysMesReviewTitle), 
                DSystemMessage.GetMessage(SysMesReviewMessage), 
                (dlg) =>
                {
                    // Only a selection of 5 calls CGameManager.OpenReview; any other choice just
                    // closes the dialog. The two strings passed below are the button labels.
                    if (dlg.m_SelectBtn == 5)
                    {
                        CGameManager.OpenReview();
                    }
                },
                "レビューする", 
                "いいえ",
                false
            );
        }

        private void Update()
        {
            // mButtonControl is null until Init runs.
            mButtonControl?.Update();
        }

        /// <summary>
        /// Create parents the detail window to root and not to this object, so it would outlive the
        /// result screen unless it is destroyed here.
        /// </summary>
        private void OnDestroy()
        {
            // 詳細ウィンドウは遷移と無関係のためGachaResult解放時に破棄
            Destroy(mItemDetailWindow.gameObject);
        }

        /// <summary>
        /// Builds the icon for prize index, using the matching anchor and vfx node; for example,
        /// index 2 uses "03" and "vfx_change_03". Change items take priority: because of the else,
        /// a prize that has both items and a special level above 1 shows only the item change.
        /// </summary>
        private void _SetupIcon(int index)
        {
            var anchor = transform.Find(string.Format("{0:00}", (index + 1)));
            var icon = CResource.LoadPrefab("Icon_Item_160x160.prefab", "icon", anchor);

            icon.GetComponent<Animator>().enabled = false;
            mPrizes[index].SetupIcon(icon.transform);

            // チェンジアイテム適用
            if (mPrizes[index].mItems.Length > 0)
            {
                // The last argument makes the change component fade the Fragment node instead of
                // the Chara node.
                CGachaResultIconChange.SetChangeItem(icon.transform, mPrizes[index].mItems, transform.Find(string.Format("vfx_change_{0:00}", (index + 1))), mPrizes[index].mType == CGachaPrize.Type.Fragment);
                _PlayItemChangeSe();
            }
            // スペシャルスキルLvUp表示
            else
            if (mPrizes[index].mSpecialLevel > 1)
            {
                CGachaResultSpSkillChange.SetChangeSpSkill(icon.transform, mPrizes[index].mSpecialLevel, transform.Find(string.Format("vfx_change_{0:00}", (index + 1))));
                _PlaySpUpSe();
            }

            // Only characters with a possession ID get a tappable detail button. The prize index
            // is stored on the button so the handler can find the prize again.
            if (mPrizes[index].mType == CGachaPrize.Type.Chara && !string.IsNullOrEmpty(mPrizes[index].mPossessionID))
            {
                var button_obj = icon.transform.Find("Image").gameObject;
                var button = button_obj.GetComponent<Button>();

                button.enabled = true;
                mButtonControl.AddButton("chara", button_obj, _OnCharacterDetail).SetParamInt(index);
            }
            // フラグメント詳細
            if (mPrizes[index].mType == CGachaPrize.Type.Fragment && !string.IsNullOrEmpty(mPrizes[index].mPossessionID))
            {
                var button_obj = icon.transform.Find("Image").gameObject;
                var button = button_obj.GetComponent<Button>();

                button.enabled = true;
                mButtonControl.AddButton("fragment", button_obj, _OnFragmentDetail).SetParamInt(index);
            }
            // Item prizes are tappable without a possession check, because their detail is looked
            // up by mID.
            if (mPrizes[index].mType == CGachaPrize.Type.Item)
            {
                var button_obj = icon.transform.Find("Image").gameObject;
                var button = button_obj.GetComponent<Button>();

                button.enabled = true;
                mButtonControl.AddButton("item", button_obj, _OnItemDetail).SetParamInt(index);
            }
        }

        /// <summary>
        /// Shows the bonus medal line for the gacha button that was pressed. It reads the common
        /// gacha data by mGachaCommonID, the medal count for mButtonIndex and the medal item ID. If
        /// no button was executed, the ID is empty or the count is 0, the bonus block is hidden.
        /// </summary>
        private void _SetupAdditionalItems()
        {
            var bonus = transform.Find("Bonus_Obj");
            string items = "";
            int num = 0;
            ExecGachaButton execGachaButton = mGachaMenu.mExecGachaButton;
            if (execGachaButton != null)
            {
                DGachaCommonData data = DGachaCommon.GetData(execGachaButton.mGachaCommonID);
                num = data.m_Gacha[execGachaButton.mButtonIndex].m_iGetMedalNum;
                items = data.m_sBonusMedal;
            }

            // エラー
            if (string.IsNullOrEmpty(items) || num == 0)
            {
                bonus.gameObject.SetActive(false);
                return;
            }

            bonus.gameObject.SetActive(true);
            // アイテムデータを取得
            var itemData = DItemSetting.GetData(items);
            // メダル画像のプリロード
            mGachaMenu.OpenItemIconAssetBundle(itemData);

            // アイコン画像を取得
            var iconSprite = SelbeDex.CResource.LoadSpriteCreate("Item/" + itemData.m_sIcon + ".png", SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon);
            // 画像変更
            bonus.Find("Bonus_Text/Img_Icon_01").gameObject.GetComponent<Image>().sprite = iconSprite;

            // アイテム名
            var itemName = DItemSetting.GetData(items).m_sName;
            // The item name and the medal count are inserted into the SysMesMedalGet text.
            bonus.Find("Bonus_Text/Text_Bonus").gameObject.GetComponent<TMP_Text>().text = DSystemMessage.Format(SysMesMedalGet, itemName, num);
        }

        /// <summary>
        /// Polled by the owner. It becomes true after OK or after a confirmed restart; use
        /// IsRestart to tell which.
        /// </summary>
        public bool IsEnd()
        {
            return mEndStatus;
        }

        public bool IsRestart()
        {
            return mRestart;
        }

        /// <summary>
        /// Clears mRestart, so OK always ends without restarting, and removes the tutorial cursor
        /// if one was shown.
        /// </summary>
        private void _OnOk(CButton btn)
        {
            mRestart = false;
            CSound.PlaySE(CSnddef.SE_OK);
            mEndStatus = true;
            mTutorialCursor?.Deactivate();
        }

        /// <summary>
        /// Finds the owned character by the prize's possession ID. If no match is found, the tap
        /// does nothing, not even the sound.
        /// </summary>
        private void _OnCharacterDetail(CButton btn)
        {
            var index = btn.GetParamInt();
            var character = CCharacters.m_lstParam.Find(a => a.m_PossessionID == mPrizes[index].mPossessionID);
            if (character == null)
            {
                return;
            }
            CSound.PlaySE(CSnddef.SE_OK);

            CCharacterDetail.SetCharacter(character);
            CHomeMode.AddSubMode(CHomeMode.EMode.CharacterDetail, () => { }, null, () => { });
        }

        // フラグメント詳細(ポップアップ)
        private void _OnFragmentDetail(CButton btn)
        {
            var index = btn.GetParamInt();
            var fragment = CFragments.m_ListParam.Find(a => a.m_PossessionID == mPrizes[index].mPossessionID);
            if (fragment == null)
            {
                return;
            }
            CSound.PlaySE(CSnddef.SE_OK);

            CFragmentDetail.SetFragment(fragment);
            CHomeMode.AddSubMode(CHomeMode.EMode.FragmentDetail, () => { }, null, () => { });
        }

        /// <summary>
        /// Items are looked up by the prize's mID, not by possession ID. Nothing opens if the
        /// detail window failed to load.
        /// </summary>
        private void _OnItemDetail(CButton btn)
        {
            var index = btn.GetParamInt();
            mItemDetailWindow?.Open(DItemSetting.GetData(mPrizes[index].mID));
        }

        /// <summary>
        /// Only a restart count of exactly 1 or 10 shows the continue group with the matching
        /// button. For example, a count of 10 shows Buttons and Btn_Continue_10 and hides
        /// Btn_Continue_01. Any other count, or restart being unavailable, falls through to the
        /// lone Btn_OK.
        /// </summary>
        private void _CheckRestartEnable()
        {
            mIsRestartEnable = mGachaMenu.IsRestartEnable(out mRestartCount);
            if (mIsRestartEnable)
            {
                if (mRestartCount == 1 || mRestartCount == 10)
                {
                    transform.Find("Buttons").gameObject.SetActive(true);
                    transform.Find("Btn_OK").gameObject.SetActive(false);
                    transform.Find("Buttons/Btn_Continue_10").gameObject.SetActive(mRestartCount == 10);
                    transform.Find("Buttons/Btn_Continue_01").gameObject.SetActive(mRestartCount == 1);
                    return;
                }
            }

            transform.Find("Buttons").gameObject.SetActive(false);
            transform.Find("Btn_OK").gameObject.SetActive(true);
        }

        // 再ガチャ要求 確認ポップアップ
        private void _OnRestart(CButton btn)
        {
            if (mConfirmActive)
            {
                return;
            }
            CSound.PlaySE(CSnddef.SE_OK);

            mConfirmActive = true;
            StartCoroutine(Confirm());
        }

        // 再ガチャ要求
        private void _OnRestartExecute(CButton btn)
        {
            // Confirm calls this with null; the button argument is not read.
            mRestart = true;
            mEndStatus = true;
            mTutorialCursor?.Deactivate();
        }

        // 再ガチャ確認ポップアップ
        private IEnumerator Confirm()
        {
            // Opens the confirm popup for the menu button that matches the last executed one. Ok
            // ends the screen as a restart. Cancel and Shop release mConfirmActive so the player
            // can try again, and Shop also opens the billing sub mode.
            yield return CGachaConfirmPopup.Open(transform.parent, mGachaMenu.GetSameButton(mGachaMenu.mExecGachaButton), false);
            switch (CGachaConfirmPopup.GetResult())
            {
                // 引く
                case CGachaConfirmPopup.Result.Ok:
                    _OnRestartExecute(null);
                    break;

                // キャンセル
                case CGachaConfirmPopup.Result.Cancel:
                    mConfirmActive = false;
                    break;

                // ショップ
                case CGachaConfirmPopup.Result.Shop:
                    mConfirmActive = false;
                    CHomeMode.AddSubMode(CHomeMode.EMode.ShopBilling, () => { }, null, () => { });
                    break;
            }
        }

        // 引くボタン押したら、その時の画面のスクショ画像をキャプチャ画面に挿入
        public void _SetupCapture(Camera cam)
        {
            // Captures at half the screen size; for example, 1920x1080 gives 960x540.
            var width = Screen.width / 2;
            var height = Screen.height / 2;
            mCapture = new Texture2D(width, height, TextureFormat.ARGB32, false);
            mCapture.wrapMode = TextureWrapMode.Clamp;

            RenderTexture renderTexture = new RenderTexture(width, height, 24);
            RenderTexture old = cam.targetTexture;
            // The camera renders into the temporary texture once, then its previous target is
            // restored so normal rendering continues.
            cam.targetTexture = renderTexture;
            cam.Render();
            cam.targetTexture = old;

            var before = RenderTexture.active;
            // ReadPixels copies from RenderTexture.active, so the render texture is made active
            // for the copy and the previous one is restored afterwards.
            RenderTexture.active = renderTexture;
            mCapture.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
            mCapture.Apply();
            RenderTexture.active = before;
            renderTexture.Release();

            Image capture = transform.Find("capture").gameObject.GetComponent<Image>();
            capture.sprite = Sprite.Create(mCapture, new Rect(0, 0, mCapture.width, mCapture.height), new Vector2(0.5f, 0.5f));
            // Set to white so the captured sprite is shown without a tint.
            capture.color = Color.white;
        }

        /// <summary>
        /// Returns true at the first fragment prize that has no possession ID and no change items.
        /// Start uses this to decide whether to show the present-box fragment notice.
        /// </summary>
        private bool DoesSendPresentBoxFragment()
        {
            foreach (var prize in mPrizes)
            {
                if (prize.mType == CGachaPrize.Type.Fragment && string.IsNullOrEmpty(prize.mPossessionID) && prize.mItems.Length == 0)
                {
                    return true;
                }
            }

            return false;
        }

        private void _PlayItemChangeSe()
        {
        }

        private void _PlaySpUpSe()
        {
        }
    }

    /// <summary>
    /// Added at runtime to a prize icon whose prize was converted into items. Init prepares the
    /// nodes to fade, then UpdateTask runs for the icon's lifetime. Every 5 seconds it swaps
    /// between the original character or fragment and the items, and shows one item per cycle when
    /// there are several.
    /// </summary>
    public class CGachaResultIconChange : CAssetBundleCollectorMonoBehaviour
    {
        private CanvasGroup mCanvasGroupChara;
        private CanvasGroup mCanvasGroupItem;
        private CanvasGroup mCanvasGroupPossession;
        private ItemCount[] mItems;
        /// <summary>
        /// Index of the item to show the next time the item side starts to fade in; it wraps around
        /// mItems.
        /// </summary>
        private int mDrawIndex;
        /// <summary>
        /// The item alpha from the previous frame. A change from 0 to a value above 0 marks the
        /// moment to swap in the next item.
        /// </summary>
        private float mPreviousItemAlpha;
        private float mBaseTime;
        private bool mFirstTime = true;
        private Transform mVfxNode;

        public static void SetChangeItem(Transform node, (string, long)[] items, Transform vfxNode, bool isFragment)
        {
            node.gameObject.AddComponent<CGachaResultIconChange>().Init(items, vfxNode, isFragment);
        }

        /// <summary>
        /// The item node, the Chara or Fragment node and Possession_Count each get a CanvasGroup,
        /// added if missing, so that UpdateTask can fade them through alpha alone.
        /// </summary>
        public void Init((string, long)[] items, Transform vfxNode, bool isFragment)
        {
            // 時間は5秒
            var target_item = transform.Find("Image/Img_Icon/Item");
            mCanvasGroupItem = target_item.gameObject.GetComponent<CanvasGroup>();
            if (mCanvasGroupItem == null)
            {
                mCanvasGroupItem = target_item.gameObject.AddComponent<CanvasGroup>();
            }

            // フラグメント判定
            string fragment_path = "Image/Img_Icon/" + (isFragment ? "Fragment" : "Chara");
            var target_chara = transform.Find(fragment_path);
            mCanvasGroupChara = target_chara.gameObject.GetComponent<CanvasGroup>();
            if (mCanvasGroupChara == null)
            {
                mCanvasGroupChara = target_chara.gameObject.AddComponent<CanvasGroup>();
            }

            var target_possession = transform.Find("Possession_Count");
            mCanvasGroupPossession = target_possession.gameObject.GetComponent<CanvasGroup>();
            if (mCanvasGroupPossession == null)
            {
                mCanvasGroupPossession = target_possession.gameObject.AddComponent<CanvasGroup>();
            }

            mVfxNode = vfxNode;

            mItems = new ItemCount[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                mItems[i] = new ItemCount();
                mItems[i].item = DItemSetting.GetData(items[i].Item1);
                mItems[i].count = items[i].Item2;
            }
            // With a single item, the icon and count are set once here. With more than one,
            // UpdateTask sets them each time the item side starts to appear.
            if (mItems.Length == 1)
            {
                OpenItemIconAssetBundle(mItems[0].item);
                CIconUtility.ChangeItemListIcon(target_item, mItems[0].item);
                CIconUtility.SetRewardIconPossession(transform, -1, mItems[0].count);
            }

            if (mItems.Length > 0)
            {
                transform.Find("Possession_Count")?.gameObject.SetActive(true);
            }

            // Each icon gets its own material with the shine shader on the item thumbnail.
            var material = new Material(Shader.Find("Galvarex/UISimpleShine"));
            transform.Find("Image/Img_Icon/Item/Icon_Thumbnail").gameObject.GetComponent<Image>().material = material;

            target_item.gameObject.SetActive(true);

            mDrawIndex = 0;
            // The possession count starts invisible and then fades in together with the item side.
            mCanvasGroupPossession.alpha = 0;

            StartCoroutine(UpdateTask());
        }

        private IEnumerator UpdateTask()
        {
            // 切り替わるまでのウェイト
            yield return new WaitForSeconds(1.0f);
            // The vfx node is shown at the moment of the switch; a missing vfx_change_NN child
            // leaves it null and it is skipped.
            mVfxNode?.gameObject.SetActive(true);

            // SE
            CSound.PlaySE("SE_1206_new_gacha16");

            // Shifting the base back 2.5 seconds starts the cycle at phase 2.5, so the items
            // appear right after the one-second wait instead of 2.3 seconds later.
            mBaseTime = Time.time - 2.5f;
            while (true)
            {
                float time = (Time.time - mBaseTime) / 5.0f;
                // Wraps the elapsed time into the range 0 to 5. For example, 7.3 s gives 1.46,
                // which becomes 0.46 × 5 = 2.3.
                time = (time - Mathf.Floor(time)) * 5.0f;

                float alpha = 1.0f;
                // Original side alpha over the cycle: 1 until 2.3, a linear fade to 0 by 2.5, 0
                // until 4.8, then a linear rise back to 1 at 5.
                if (time < 2.3f)
                {
                    alpha = 1.0f;
                }
                else 
                if (time < 2.5f)
                {
                    // For example, a phase of 2.4 gives (2.5 − 2.4) / 0.2 = 0.5.
                    alpha = (2.5f - time) / 0.20000005f;
                }
                else
                if (time < 4.8f)
                {
                    alpha = 0;
                }
                else
                {
                    alpha = 1.0f - (5.0f - time) / 0.19999981f;
                }

                mCanvasGroupChara.alpha = alpha;

                // On the first frame the original is fully hidden, its node is marked once as
                // converted. The mark stays for the rest of the loop, even when the original fades
                // back in.
                if (mFirstTime && alpha == 0)
                {
                    _AddCharacterNodeToInfo();
                    mFirstTime = false;
                }

                float alpha2 = 1.0f - alpha;
                // The item side has just started to appear, so the next item is shown and the
                // index advances; with 3 items the order is 0, 1, 2, 0, and so on. The very first
                // frame already qualifies, because mPreviousItemAlpha starts at 0.
                if (mPreviousItemAlpha == 0 && alpha2 > 0 && mItems.Length > 1)
                {
                    OpenItemIconAssetBundle(mItems[mDrawIndex].item);
                    CIconUtility.ChangeItemListIcon(transform.Find("Image/Img_Icon/Item"), mItems[mDrawIndex].item);
                    CIconUtility.SetRewardIconPossession(transform, -1, mItems[mDrawIndex].count);
                    mDrawIndex = (mDrawIndex + 1) % mItems.Length;
                }
                mPreviousItemAlpha = alpha2;

                // The item and its count always fade opposite to the original, so the two sides
                // add up to full opacity.
                mCanvasGroupItem.alpha = alpha2;
                mCanvasGroupPossession.alpha = alpha2;

                yield return null;
            }
        }

        // キャラ、フラグメント追加
        private void _AddCharacterNodeToInfo()
        {
            mCanvasGroupChara.transform.Find("Text_convert").gameObject.SetActive(true);
            // Dims the original thumbnail to 65% grey and shows the conversion text.
            mCanvasGroupChara.transform.Find("Icon_Thumbnail").gameObject.GetComponent<Image>().color = new Color(0.65f, 0.65f, 0.65f, 1.0f);
        }
    }

    /// <summary>
    /// Added to a character icon whose prize raised its special skill level. It uses the same
    /// 5-second phase curve as CGachaResultIconChange. Instead of swapping icons, it darkens the
    /// character while the level-up panel fades in, then reverses.
    /// </summary>
    public class CGachaResultSpSkillChange : MonoBehaviour
    {
        private CanvasGroup mCanvasGroupSkill;
        private Image mCharacterThumbnail;
        private Image mCharacterBase;
        private TMP_Text mSpecialUpString;
        private bool mFirstTime = true;
        private float mBaseTime;
        private Transform mVfxNode;

        public static void SetChangeSpSkill(Transform node, int current_level, Transform vfxNode)
        {
            node.gameObject.AddComponent<CGachaResultSpSkillChange>().Init(current_level, vfxNode);
        }

        /// <summary>
        /// The panel shows the level before and after the gain; for example, current_level 3 shows
        /// 2 and 3.
        /// </summary>
        public void Init(int current_level, Transform vfxNode)
        {
            mVfxNode = vfxNode;

            mBaseTime = Time.time;
            mCanvasGroupSkill = transform.Find("Image/Img_Icon/Chara/Icon_Sp").gameObject.GetComponent<CanvasGroup>();
            mSpecialUpString = transform.Find("Image/Img_Icon/Chara/txt_spup").gameObject.GetComponent<TMP_Text>();
            mCharacterThumbnail = transform.Find("Image/Img_Icon/Chara/Icon_Thumbnail").gameObject.GetComponent<Image>();
            mCharacterBase = transform.Find("Image/Img_Icon/Chara/Base").gameObject.GetComponent<Image>();
            // The skill panel is activated but stays transparent until the first fade out of the
            // character.
            mCanvasGroupSkill.alpha = 0;
            mCanvasGroupSkill.gameObject.SetActive(true);

            transform.Find("Image/Img_Icon/Chara/Icon_Sp/Txt_Sp_LvUp/txt_befor_num").gameObject.GetComponent<TMP_Text>().text = (current_level - 1).ToString();
            transform.Find("Image/Img_Icon/Chara/Icon_Sp/Txt_Sp_LvUp/txt_after_num").gameObject.GetComponent<TMP_Text>().text = current_level.ToString();
            transform.Find("Image/Img_Icon/Chara/Icon_Sp/img_blk").gameObject.SetActive(false);

            StartCoroutine(UpdateTask());
        }

        private IEnumerator UpdateTask()
        {
            // 切り替わるまでのウェイト
            yield return new WaitForSeconds(1.0f);
            mVfxNode?.gameObject.SetActive(true);

            // SE
            CSound.PlaySE("SE_1206_new_gacha16");

            // Same offset as the item change: the cycle starts at phase 2.5, so the level-up panel
            // shows right after the one-second wait.
            mBaseTime = Time.time - 2.5f;
            while (true)
            {
                float time = (Time.time - mBaseTime) / 5.0f;
                time = (time - Mathf.Floor(time)) * 5.0f;

                float alpha = 1.0f;
                if (time < 2.3f)
                {
                    alpha = 1.0f;
                }
                else if (time < 2.5f)
                {
                    alpha = (2.5f - time) / 0.20000005f;
                }
                else
                if (time < 4.8f)
                {
                    alpha = 0;
                }
                else
                {
                    alpha = 1.0f - (5.0f - time) / 0.19999981f;
                }

                // An alpha of 1 gives the normal white tint and an alpha of 0 gives 0.288 grey;
                // for example, 0.5 gives about 0.644.
                Color color_new = Color.Lerp(new Color(0.288f, 0.288f, 0.288f, 1.0f), Color.white, alpha);
                mCharacterThumbnail.color = color_new;
                mCharacterBase.color = color_new;

                // The txt_spup label fades together with the character, while the skill panel
                // below fades the other way.
                mSpecialUpString.color = new Color(1, 1, 1, alpha);

                // At the first fully faded frame, txt_spup is activated once. After that, its
                // alpha follows the cycle.
                if (mFirstTime && alpha == 0)
                {
                    _AddCharacterNodeToInfo();
                    mFirstTime = false;
                }

                float alpha2 = 1.0f - alpha;
                mCanvasGroupSkill.alpha = alpha2;

                yield return null;
            }
        }

        // スペシャルスキル、レベルアップ表示
        private void _AddCharacterNodeToInfo()
        {
            mSpecialUpString.gameObject.SetActive(true);
        }
    }
}
