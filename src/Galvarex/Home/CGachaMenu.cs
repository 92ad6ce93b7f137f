/*
 * Drives the gacha top screen. A static handler turns the gacha list reply into a sorted list of
 * CGachaContent, and GachaMenuMain builds one page per entry inside a horizontally scrolling view.
 * Pages overlap by half a view width and cross-fade with the scroll offset. After each snap the
 * page children are rotated and the view is recentred, so the carousel wraps around without an
 * end. A draw button runs GachaExec, which confirms, sends the request, runs the gacha sequence
 * sub-mode and sets mRestart so GachaMenuMain tears the pages down and rebuilds them. In the
 * tutorial, scrolling is off and the list is cut to the single tutorial gacha.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Galvarex;
using Obdanor;
using Obdanor.Feature;
using SelbeDex;
using TMPro;
using Galvarex.Network;
using Galvarex.MD;
using Galvarex.Game;
using Galvarex.Adv;
using Galvarex.DL;
using SelbeDex.Json;
namespace Galvarex.Home
{
	/// <summary>
	/// Keeps the scroll state machine in instance fields, while the gacha list and the last prizes
	/// live in static fields, so SetGachaListResponse can fill them before any instance exists.
	/// </summary>
	public class CGachaMenu : global::Galvarex.Game.CAssetBundleCollectorMonoBehaviour
	{
		Transform mSafeArea;
		/// <summary>
		/// Set when exactly two contents were duplicated into four; GachaMenuMain then counts only
		/// two pages for the indicator.
		/// </summary>
		private static bool mGachaContentsDouble = false;
		/// <summary>
		/// Filled by SetGachaListResponse and read by the menu; an entry's index here is its page
		/// index and its index in mContentController.
		/// </summary>
		public static List<CGachaContent> mGachaContents = new List<CGachaContent>();
		/// <summary>
		/// Cleared by _OnLottery before each draw.
		/// </summary>
		public static List<CGachaPrize> mLotteryPrizes = new List<CGachaPrize>();
		/// <summary>
		/// Group to open on, set by SceneSetting and cleared again by Start once read.
		/// </summary>
		public static string mPrimaryDispGachaGroupID = "";//XS-ignore
		private const string GuideID = "guide_gacha";
		
		const string TutorialCheckID = "tutorial_gacha";
		const string TutorialID0 = "tutorial_0401";//XS-ignore
		const string TutorialID1 = "tutorial_0402";
		const string TutorialID2 = "tutorial_0403";
		const string TutorialGachaID = "tgc0001_01";
		public enum TutorialProgress
		{
			PrevInfo,
			AfterInfo,
			End,
		}
		/// <summary>
		/// Stays End outside the tutorial; Start sets PrevInfo when the tutorial is not cleared,
		/// and GachaMenuMain moves it to AfterInfo after the first explanation.
		/// </summary>
		public TutorialProgress mTutorialProgress=TutorialProgress.End;
		/// <summary>
		/// Last content-view x used for the cross-fade; the far-off start value makes the first
		/// update that reaches the fade step apply priorities and alphas.
		/// </summary>
		float mBakCurrentContentsPosition = -100000;
		/// <summary>
		/// Number of distinct pages: the content count, or 2 when the list was doubled; scrolling
		/// needs more than one.
		/// </summary>
		int mContentsCount = 4;
		public System.Random mRandom;
		[SerializeField]
		private ScrollRect mScrollRect;//XS-ignore
		[SerializeField]
		private Transform mCanvasDialog;//XS-ignore
		[SerializeField]
		private Transform mCanvasBase;//XS-ignore
		/// <summary>
		/// Blocks carousel scrolling; true while loading, during dialogs, sub-modes and draws, and
		/// until a first-boot guide closes.
		/// </summary>
		bool mDisableScroll = true;
		CButtonCtr mButtonController;
		CButton mReturnButton;
		CButton mSwipeLeft;
		CButton mSwipeRight;
		CButton mGoExchangeButton;
		CButton mGoPickupDetailButton;
		CButton mGoGachaDetailButton;
		CButton mGoProbabilityListButton;
		/// <summary>
		/// Index into mGachaContents of the page on screen; the carousel changes it only when a
		/// snap completes.
		/// </summary>
		int mCurrentGachaIndex = 0;
		/// <summary>
		/// Snap slot 0, 1 or 2, meaning x = 0, -mContentHolizontalSize or twice that; 1 is the
		/// resting centre, 0 the previous page and 2 the next.
		/// </summary>
		int mCurrentSnapIndex = 0;
		/// <summary>
		/// Content index held by the first page child (sibling 1); the centred page holds content
		/// (top + 1) mod count, as _SetupPage arranges.
		/// </summary>
		int mContentCurrentTop = 0;
		public CInput mInput;//XS-ignore
		/// <summary>
		/// Half of the scroll parent's width; every snap slot and page offset is a multiple of it.
		/// Example: width 1080 gives 540.
		/// </summary>
		int mContentHolizontalSize;
		/// <summary>
		/// Range a new touch must fall in for _IsTouch to start a drag.
		/// </summary>
		Rect mTouchableArea = new Rect(0.0f, 0f, 1f, 1f);
		RectTransform mContentView;
		bool mIsTouching = false;
		bool mIsScrollMoving = false;
		bool mIsScrollAutoSnap = false;
		/// <summary>
		/// Time of the last accepted flick or swipe button; IsFlick ignores flicks within one
		/// second of it.
		/// </summary>
		float mPrevFlickTime = -1.0f;
		/// <summary>
		/// Set by GachaExec when a draw finishes; GachaMenuMain waits on it to rebuild the pages.
		/// </summary>
		bool mRestart = false;
		bool mBackupMultiTouchState;
		public bool mIsTutorial = false;//XS-ignore
		bool mGachaExecloopIsRunning = false;//XS-ignore
		/// <summary>
		/// Direction queued by a swipe arrow, consumed once by the next _UpdateScrollPosition.
		/// </summary>
		CInput.EDir4 mSwipeButtonResult = CInput.EDir4.None;
		/// <summary>
		/// Draw buttons registered with mButtonController, kept so the rebuild can unregister them.
		/// </summary>
		List<CButton> mGachaButtons = new List<CButton>();
		string mPrevGachaGroupID = "";
		/// <summary>
		/// Per-page controllers in content order, used for the cross-fade priority and alpha.
		/// </summary>
		List<CGachaContentController> mContentController = new List<CGachaContentController>();//XS-ignore
		/// <summary>
		/// Button of the draw in progress; IsRestartEnable returns false while it is null, and
		/// GachaExec clears it when its loop ends.
		/// </summary>
		public ExecGachaButton mExecGachaButton;
		CTutorialCursor mTutorialCursor;
		ResourceAsync mPreloadBG;
		/// <summary>
		/// Starts the async load at most once per menu instance; GachaExec calls it right after
		/// sending the draw request, so the load overlaps the network wait.
		/// </summary>
		public void PreloadFrontendBG()//XS-ignore
		{
			if (mPreloadBG == null) {
				mPreloadBG = CResource.LoadAsync("Assets/Galvarex/GALVAREX-Effects/GachaData/Directs/gdr_f001.prefab", UtDefine.EAssetBundleType.None);//XS-ignore
			}
		}
		/// <summary>
		/// Returns at once when no load was started, otherwise waits until it completes.
		/// </summary>
		public IEnumerator WaitPreloadBG()//XS-ignore
		{
			if (mPreloadBG == null) {
				yield break;
			}
			yield return new WaitUntil(() => { return mPreloadBG.IsDone(); });
		}
		/// <summary>
		/// Treats "no preload started" as finished, the same as WaitPreloadBG.
		/// </summary>
		public bool IsPreloadBGEnd()//XS-ignore
		{
			if( mPreloadBG == null )
			{
				return true;
			}
			return mPreloadBG.IsDone();
		}
		/// <summary>
		/// Stores the group to open on, then asks CHomeMode to switch to the gacha mode with
		/// WaitNetworkRequest as its loader.
		/// </summary>
		public static void SceneSetting(string primaryDiapGachaGroupID="")//XS-ignore
		{
			mPrimaryDispGachaGroupID = primaryDiapGachaGroupID;
			CHomeMode.SetNextMode(CHomeMode.EMode.Gacha, WaitNetworkRequest, 8);
		}
		/// <summary>
		/// Waits out any running request both before and after asking for the gacha list, so the
		/// mode starts only once the reply has arrived.
		/// </summary>
		public static IEnumerator WaitNetworkRequest(CHomeMode.CParamater p)//XS-ignore
		{
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			CNetworkRequest.ReqApiGachaList();

			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
		}
		/// <summary>
		/// Rebuilds the static list from scratch, so a reply without a gachas list leaves it empty
		/// and GachaMenuMain then returns home.
		/// </summary>
		public static void SetGachaListResponse( JsonNode json )//XS-ignore
		{
			mGachaContents.Clear();
			mGachaContentsDouble = false;

			if (!json.KeyIsValid("gachas"))
				return;
			JsonNode gachas = json["gachas"];
			if (!gachas.IsList())
				return;

			for (int i = 0;i < gachas.Count; i++)
			{
				// Groups the server marks not executable, and groups missing from local master
				// data, are skipped.
				bool is_sale = gachas[i]["executable"].GetBool();
				if (!is_sale)
					continue;
				string group_id = gachas[i]["gacha_gr_id"].GetString();
				DGachaGroupData group_data = DGachaGroup.GetData(group_id);
				if (group_data == null) {
					continue;
				}
				//イベントガチャを除外
				if (string.IsNullOrEmpty(group_data.m_sEventID) ) {
					// Only groups without an event ID get here; each common gacha needs executable
					// and index arrays of equal, non-zero length, with one value per button.
					JsonNode node = gachas[i]["gacha_common"];
					for( int j = 0;j < node.Count; j++ )
					{
						JsonNode b = node[j]["executable"];
						JsonNode c = node[j]["index"];//XS-ignore
						if (b.Count != c.Count) {
							continue;
						}
						if (b.Count == 0) {
							continue;
						}
						// Example: executable [true,false] and index [0,3] give enabled flags
						// {true,false} and counts {0,3}.
						bool[] doEnableButtons = new bool[b.Count];
						int[] doneCountButtons = new int[c.Count];//XS-ignore
						for( int k = 0;k < b.Count; k++ ) {
							doEnableButtons[k] = b[k].GetBool();
							doneCountButtons[k] = c[k].GetInt();
						}
						// A content whose constructor throws is dropped silently, so one bad entry
						// does not stop the rest of the list.
						try {
							CGachaContent content = new CGachaContent( group_id, node[j]["id"].GetString(), doneCountButtons, doEnableButtons );
							mGachaContents.Add( content );
						}
						catch (Exception){ 
						}
					}
					// Each step-up gacha gives one content carrying its step index, and only when
					// it is executable.
					JsonNode stepup = gachas[i]["gacha_step_up"];
					for (int j = 0; j < stepup.Count; j++) {
						bool stepup_doable = stepup[j]["executable"].GetBool();
						if( stepup_doable )
						{
							try {
								CGachaContent content = new CGachaContent(group_id, stepup[j]["id"].GetString(), stepup[j]["index"].GetInt());
								mGachaContents.Add(content);
							}
							catch (Exception) {
							}
						}
					}
				}
			}
				// Sorts ascending by group display priority, then by priority within the group;
				// List.Sort is not stable, so entries that compare equal may come in any order.
				mGachaContents.Sort((CGachaContent left, CGachaContent right) =>
				{
					if ((left.mGachaGroup.m_iDispPriority) != (right.mGachaGroup.m_iDispPriority))
					{
						return (left.mGachaGroup.m_iDispPriority) - (right.mGachaGroup.m_iDispPriority);
					}
					else
					{
						return (left.mData.m_iGroupDispPriority)- (right.mData.m_iGroupDispPriority);
					}
				});
			// With exactly two contents the list becomes A,B,A,B, giving the rotating carousel
			// four pages; the flag lets the menu count only two.
			if( mGachaContents.Count == 2 )
			{
				mGachaContents.Add(mGachaContents[0]);
				mGachaContents.Add(mGachaContents[1]);
				mGachaContentsDouble = true;
			}
		}

		/// <summary>
		/// Restores the multi-touch setting saved in Start.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();
			Input.multiTouchEnabled = mBackupMultiTouchState;
		}

		/// <summary>
		/// Sets up the fixed header and footer, their buttons, the swipe cursor and input, then
		/// starts GachaMenuMain, which does all the page building.
		/// </summary>
		void Start()
		{
			CGachaProbability.mIsRunning = false;
			// The assignment sits inside the condition: mIsTutorial becomes true when the gacha
			// tutorial is not cleared.
			if ( mIsTutorial = !CGameWork.IsTutorialClear(TutorialCheckID) )
			{
				mTutorialProgress = TutorialProgress.PrevInfo;
				CheckOpenAssetBundle("adv_tutorial.arc");
			}
			// Multi-touch stays off while the menu lives; OnDestroy puts back the saved value.
			mBackupMultiTouchState = Input.multiTouchEnabled;
			Input.multiTouchEnabled = false;
			// Takes the requested group and clears the static, so a later entry that skips
			// SceneSetting does not reuse it.
			mPrevGachaGroupID = mPrimaryDispGachaGroupID;
			mPrimaryDispGachaGroupID = "";
			mGachaButtons = new List<CButton>();
			mSafeArea = mCanvasBase.Find("SafeArea");
			GameObject safeArea_fixed = CResource.LoadPrefab("Gacha_FixedArea.prefab", "FixedArea", mSafeArea, UtDefine.EAssetBundleType.UI_Gacha);

			GameObject swipecursor = CResource.LoadPrefab("Cursor_Swipe.prefab", "Cursor_Swipe", mSafeArea, UtDefine.EAssetBundleType.UI_Common);

			mRandom = new System.Random();
			mContentView = mScrollRect.transform.Find("Viewport/Content") as RectTransform;
			mButtonController = new CButtonCtr();
			mButtonController.Initialize(mCanvasBase as RectTransform);
			mReturnButton = mButtonController.AddButton("return", safeArea_fixed.transform.Find("Header_Title_Gacha_Top/Btn_Back_Horizontal").gameObject, _OnReturn);

			// In the tutorial the Android back key is not bound, so the screen can only be left
			// through the marked return button.
			if (!mIsTutorial) {
				mReturnButton?.SetAndroidBackKey(() => { _OnReturn(null); });
			}
			mButtonController.AddButton("shop", safeArea_fixed.transform.Find("Header_Title_Gacha_Top/CurrencyGroup/BillingStone_01/btn_add_stone").gameObject, _OnShop);
			mButtonController.AddButton("Guide", safeArea_fixed.transform.Find("Header_Title_Gacha_Top/Btn_Guide").gameObject, _OnGuide);
			mGoExchangeButton = mButtonController.AddButton("exchange", safeArea_fixed.transform.Find("Footer/Btn_Medal_Change").gameObject, _OnExchange);
			mGoPickupDetailButton = mButtonController.AddButton("pickup", safeArea_fixed.transform.Find("Footer/right_buttons/Btn_Chara_Info").gameObject, _OnPickup);
			mGoGachaDetailButton = mButtonController.AddButton("pickup", safeArea_fixed.transform.Find("Footer/right_buttons/Btn_Gacha_Info").gameObject, _OnDetail);
			mGoProbabilityListButton = mButtonController.AddButton("pickup", safeArea_fixed.transform.Find("Footer/right_buttons/Btn_Discharge_Info").gameObject, _OnDischargeInfo);

			_SetupSwipeCursor();
			CCanvasOrder.SetPriority(mCanvasDialog, CCanvasOrder.EPriority.NetworkDebug);

			// Flick detection is tied to the base canvas; _UpdateScrollPosition polls mInput every
			// frame.
			mInput = new CInput();
			mInput.FlickActiveOn(mCanvasBase as RectTransform);
			StartCoroutine(GachaMenuMain());
		}
		/// <summary>
		/// Each pass builds the whole carousel, fades in, waits for a finished draw (mRestart),
		/// then destroys the pages and loops; it ends only when there is nothing to show.
		/// </summary>
		IEnumerator GachaMenuMain()
		{
			CheckOpenAssetBundle("dal_tohka_001_cmn.arc");//XS-ignore
			CheckOpenAssetBundle("common_effects.arc");
			CheckOpenAssetBundle("gacha_ui.arc");
			CheckOpenAssetBundle("gacha_effects.arc");

			CGuideWindow guide = null;
			//ガイドの表示
			if (CGuideWindow.IsFirstBoot(GuideID) && !mIsTutorial)
			{
				// When the guide is open, its close callback is what first enables scrolling.
				guide = CGuideWindow.Create(GuideID, () =>
				{
					mDisableScroll = false;
				});
			}

			while (true) {
				// The screen is kept black and scrolling blocked while a rebuild is in progress.
				mDisableScroll = true;
				CFade.FadeOut(Color.black, 0);

				while (CNetworkRequest.isStatusConnecting) {
					CFade.FadeOut(Color.black, 0);
					yield return null;
				}
				if (mIsTutorial) {
					if (mTutorialProgress == TutorialProgress.PrevInfo) {
						// First tutorial pass: only the tutorial gacha remains, even if the list
						// had been doubled.
						mGachaContents.RemoveAll( c => c.mGachaID != TutorialGachaID);
						mGachaContentsDouble = false;
					} else if (mTutorialProgress == TutorialProgress.End) {
						CTutorialCursor.FrameDescription desc = CTutorialCursor.FrameDescription.NewDescription(CTutorialCursor.FrameType.Box, new Vector2(258, 58), new Vector2(100, 0));
						mTutorialCursor = CTutorialCursor.Activate(mReturnButton, CTutorialCursor.Position.Bottom, null, 0.5f, desc);
					}
				}
				// Example: four contents give 4; the doubled A,B,A,B list gives 2.
				mContentsCount = mGachaContentsDouble ? 2 : mGachaContents.Count;
				// Each distinct prefab bundle is downloaded once before any page is built.
				List<string> downloadAssetBundles = new List<string>();
				foreach( var c in mGachaContents)
				{
					string ab = c.mPrefabName + ".arc";
					if( !downloadAssetBundles.Contains(ab) )
					{
						downloadAssetBundles.Add(ab);
					}
				}
				yield return CAssetDownloader.SceneDownload(downloadAssetBundles);
				// Nothing to show: in the tutorial the step is registered as cleared, then the
				// menu goes home and the coroutine ends.
				if (mGachaContents.Count == 0) {
					if (mIsTutorial) {
						//表示できるガチャがないときはチュートリアルをクリア扱いにする
						yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
						CNetworkRequest.ReqApiTutorialRegister(TutorialCheckID);
						yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
					}
					mTutorialCursor?.Deactivate();
					CHomeTop.SceneSetting();
					break;
				}
				using ( new CScopedTimer("gacha_top setup")) {
					// Clamps an index left from a previous pass or a shorter list before the coin
					// UI reads it.
					if (mCurrentGachaIndex < 0 || mCurrentGachaIndex >= mContentsCount) {
						mCurrentGachaIndex = 0;
					}
					_SetupCoinUI(mGachaContents[mCurrentGachaIndex]);
					// Pages are added one at a time in list order, so mContentController[i]
					// matches mGachaContents[i].
					mContentController.Clear();
					for (int i = 0; i < mGachaContents.Count; i++) {
						CFade.FadeOut(Color.black, 0);
						using (new CScopedTimer(mGachaContents[i].mGachaID)) {
							yield return _AddContent(mGachaContents[i], i);
						}
					}

					mContentCurrentTop = 0;
					// Each page is sized to the full parent width while the spacing is minus half
					// of it, so neighbours overlap and sit half a width apart, matching the snap
					// step.
					mContentView.gameObject.GetComponent<HorizontalLayoutGroup>().spacing = (mScrollRect.transform.parent as RectTransform).rect.width * -0.5f;
					Rect rect = (mScrollRect.transform.parent as RectTransform).rect;
					Vector2 size = new Vector2(rect.width, rect.height);
					for (int i = 0; i < mContentView.childCount; i++) {
						var rt = mContentView.GetChild(i) as RectTransform;
						rt.sizeDelta = size;
					}

					// Example: width 1080 gives 540, so the slots are x = 0, -540 and -1080.
					mContentHolizontalSize = (int)(mScrollRect.transform.parent as RectTransform).rect.width / 2;
					// Opens on the group shown before the rebuild, or on the one requested through
					// SceneSetting on first entry.
					_SetupPage(mPrevGachaGroupID);
					_SetupCoinUI(mGachaContents[mCurrentGachaIndex]);
					_SetupIndicator();
					_UpdateSwipeCursor();
					_UpdateButtons();
					// With a first-boot guide open, scrolling stays off until its callback runs.
					if (!guide) {
						mDisableScroll = false;
					}
					CFade.FadeIn(Color.black, 0.5f);
					yield return new WaitForSeconds(0.5f);
					// First tutorial pass only: plays the explanation, then turns the cursor on
					// the draw button fully on.
					if (mIsTutorial && mTutorialProgress == TutorialProgress.PrevInfo) {
						yield return WaitTutorial();
						mTutorialCursor?.SetArrow(true);
						mTutorialCursor?.SetFrame(true);
						mTutorialCursor?.SetInteractable(true);
						mTutorialProgress = TutorialProgress.AfterInfo;
					}
				}
				// Blocks until GachaExec finishes a draw; the current page's group is remembered
				// so the rebuild reopens on it.
				yield return new WaitUntil(() => { return mRestart; });
				mRestart = false;
				mPrevGachaGroupID = mGachaContents[mCurrentGachaIndex].mGachaGroup.m_sID;

				// Draw buttons are unregistered and every page is destroyed except child 0, the
				// template that _AddContent clones.
				foreach (var b in mGachaButtons) {
					mButtonController.DelButton(b);
				}
				mGachaButtons.Clear();
				Transform content = mScrollRect.transform.Find("Viewport/Content");
				for (int i = content.childCount - 1; i >= 1; i--) {
					GameObject.Destroy(content.GetChild(i).gameObject);
				}

				//フェードアウトしないでアセットバンドル開放されるのを防ぐため
				CFade.FadeOut(Color.black, 0);
				yield return new WaitForEndOfFrame();
			}
		}
		/// <summary>
		/// PrevInfo plays the button highlight and the first explanation; AfterInfo plays only the
		/// last one; End plays nothing.
		/// </summary>
		public IEnumerator WaitTutorial()//XS-ignore
		{
			switch (mTutorialProgress) {
			case TutorialProgress.PrevInfo:
				yield return WaitTutorialSequence4();
				yield return WaitAdv(TutorialID1);
				break;
			case TutorialProgress.AfterInfo:
				yield return WaitAdv(TutorialID2);
				break;
			default:
				yield break;
			}
		}
		/// <summary>
		/// Missing tutorial data skips the scene; otherwise it starts the scenario and waits until
		/// it stops playing.
		/// </summary>
		IEnumerator WaitAdv(string id)//XS-ignore
		{
			DTutorialData data = DTutorial.GetData(id);
			if (data == null) {
				yield break;
			}
			CAdv.SceneSettingTutorial(2104, data.m_sAdvFile);
			yield return null;
			yield return new WaitWhile(() => CAdv.IsPlaying());
		}
		/// <summary>
		/// Needs mTutorialCursor, which _SetupButton creates for the tutorial gacha's button; the
		/// first draw button is disabled during the one-second highlight.
		/// </summary>
		IEnumerator WaitTutorialSequence4()
		{
			if (mGachaButtons.Count > 0) {
				mGachaButtons[0].Enable(false);
			}
			mTutorialCursor.SetFrame(true);
			mTutorialCursor.SetInteractable(true);
			yield return new WaitForSeconds(1.0f);
			mTutorialCursor.SetFrame(false);
			mTutorialCursor.SetInteractable(false);
			if (mGachaButtons.Count > 0) {
				mGachaButtons[0].Enable(true);
			}
		}
		/// <summary>
		/// Scrolling runs every frame; when the current page changes, the coin header, indicator,
		/// swipe cursor and footer buttons are refreshed.
		/// </summary>
		void Update()
		{
			mButtonController.Update();
			int prev = mCurrentGachaIndex;
			_UpdateScrollPosition();
			if (prev != mCurrentGachaIndex) {
				_SetupCoinUI(mGachaContents[mCurrentGachaIndex]);
				_SwitchIdicator();
				_UpdateSwipeCursor();
				_UpdateButtons();
			}
		}
		/// <summary>
		/// Like the other footer handlers, ignored while a draw runs or the carousel moves;
		/// scrolling stays off until the guide closes.
		/// </summary>
		void _OnGuide(CButton btn)
		{
			if (mGachaExecloopIsRunning) {
				return;
			}
			if (mIsScrollMoving) {
				return;
			}
			mDisableScroll = true;
			CGuideWindow.Create(GuideID, () =>
			{
				mDisableScroll = false;
			});
			//ボタンSE
			CSound.PlaySE(10000);
		}
		/// <summary>
		/// button is null when GachaExec sends the user here from the confirm popup, so no sound
		/// plays then; the return callback shows the menu again and refreshes the currency header.
		/// </summary>
		void _OnShop(CButton button)
		{
			if (mGachaExecloopIsRunning) {
				return;
			}
			if (mIsScrollMoving) {
				return;
			}
			if (button != null)
			{
				//ボタンSE
				CSound.PlaySE(10000);
			}
			mDisableScroll = true;
			//課金モードを追加
			CShopBilling.m_DeleteSceneAtReturn = true;
			CHomeMode.AddSubMode(CHomeMode.EMode.ShopBilling,
				() =>
				{
					//遷移元の非表示
					this.SetVisible(false);
				}, null,
				() =>
				{
					mDisableScroll = false;
					//遷移元の表示
					this.SetVisible(true);
					_SetupCoinUI(mGachaContents[mCurrentGachaIndex]);
				});
		}
		void _OnExchange(CButton button)
		{
			if (mGachaExecloopIsRunning) {
				return;
			}
			if (mIsScrollMoving) {
				return;
			}
			//ボタンSE
			CSound.PlaySE(10000);

			mDisableScroll = true;
			// The exchange shop opened is the one named by the current content's data.
			CShopExchange.m_DeleteSceneAtReturn = true;
			CShopExchange.m_strShopID = mGachaContents[mCurrentGachaIndex].mData.m_sShop;
			CHomeMode.AddSubMode(CHomeMode.EMode.ShopExchange,
				() =>
				{
					//遷移元の非表示
					this.SetVisible(false);
				}, null,
				() =>
				{
					mDisableScroll = false;
					//遷移元の表示
					this.SetVisible(true);
					_SetupCoinUI(mGachaContents[mCurrentGachaIndex]);
				});
		}
		void _OnDischargeInfo(CButton button) {
			if (mGachaExecloopIsRunning) {
				return;
			}
			if (mIsScrollMoving) {
				return;
			}
			//ボタンSE
			CSound.PlaySE(10000);

			mDisableScroll = true;
			// Opens the rate list for the current content; its close callback re-enables
			// scrolling.
			CGachaProbability.Create(mCanvasDialog.Find("SafeArea"), this, mGachaContents[mCurrentGachaIndex].mGachaID, mGachaContents[mCurrentGachaIndex].mGachaGroup.m_sID, () =>{
				mDisableScroll = false;
			});
		}
		void _OnPickup(CButton button)
		{
			if (mGachaExecloopIsRunning) {
				return;
			}
			if (mIsScrollMoving) {
				return;
			}
			//ボタンSE
			CSound.PlaySE(10000);

			// Scrolling stays off until OnPickupEnd runs.
			CGachaPrizeList.Create(mCanvasDialog.Find("SafeArea"), mGachaContents[mCurrentGachaIndex].mPickups, this);//XS-ignore
			mDisableScroll = true;
		}
		/// <summary>
		/// Counterpart of _OnPickup; re-enables scrolling.
		/// </summary>
		public void OnPickupEnd()
		{
			mDisableScroll = false;
		}
		void _OnDetail(CButton button) {
			if (mGachaExecloopIsRunning) {
				return;
			}
			if (mIsScrollMoving) {
				return;
			}
			//ボタンSE
			CSound.PlaySE(10000);

			// Opens the current content's info page in a web view and drops any queued swipe;
			// unlike the other footer handlers it leaves scrolling on.
			string url = mGachaContents[mCurrentGachaIndex].mData.m_sInfo;
			StartCoroutine(CWebViewPopup.OpenInformationWebview(url));
			mSwipeButtonResult = CInput.EDir4.None;
		}
		/// <summary>
		/// Has no guards, so it works even during a draw; hides the tutorial cursor and goes home.
		/// </summary>
		void _OnReturn(CButton button)
		{
			mTutorialCursor?.Deactivate();
			//ボタンSE
			CSound.PlaySE(10001);
			CHomeTop.SceneSetting();
		}
		void _OnLottery(CButton button)
		{
			if (mGachaExecloopIsRunning) {
				return;
			}
			if (mIsScrollMoving) {
				return;
			}
			//ボタンSE
			CSound.PlaySE(10000);

			// Decodes the parameter packed by _SetupButton: content index * 256 + button index.
			// Example: 769 gives content 3, button 1.
			int n = button.GetParamInt();
			int group_index = n / 256;
			int button_index = n % 256;
			int total_count = mGachaContents[group_index].mButtons[button_index].mData.m_iCount;//XS-ignore
			string gachaid = mGachaContents[group_index].mGachaID;
			mLotteryPrizes.Clear();
			StartCoroutine(GachaExec(gachaid, group_index, button_index));
		}
		/// <summary>
		/// Runs one draw and any redraws; the running flag makes a second call exit at once. Every
		/// exit path clears the flag and re-enables scrolling, but only a finished sequence sets
		/// mRestart and so rebuilds the pages.
		/// </summary>
		IEnumerator GachaExec( string gachaid, int gacha_index, int button_index ) {
			if( mGachaExecloopIsRunning )
			{
				yield break;
			}
			mGachaExecloopIsRunning = true;
			mDisableScroll = true;
			// Outside the tutorial the confirm popup decides: Cancel stops, Shop stops and opens
			// the billing shop, and Ok or any other result goes on.
			if (!mIsTutorial) {
				yield return CGachaConfirmPopup.Open(mCanvasDialog.Find("SafeArea"), mGachaContents[gacha_index].mButtons[button_index], mIsTutorial);
				switch ( CGachaConfirmPopup.GetResult() ) {
				case CGachaConfirmPopup.Result.Ok:
					break;
				case CGachaConfirmPopup.Result.Cancel:
					mGachaExecloopIsRunning = false;
					mDisableScroll = false;
					yield break;
				case CGachaConfirmPopup.Result.Shop:
					mGachaExecloopIsRunning = false;
					mDisableScroll = false;
					_OnShop(null);
					yield break;
				default:
					break;
				}
			}
			else
			{
				// The tutorial draw skips confirmation and resets the auto-sell setting first.
				CAutoSellSetting.Reset();
			}
			CSound.SetVolumeBGM(0, 0.0f, 2000);//BGMを止める
			CMissionNotifyManager.Inactive();
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			// Step-up contents use their own request with the stored step index; others send the
			// button index and the auto-sell options.
			if ( !mGachaContents[gacha_index].mIsStepupCommon ) {
				CNetworkRequest.ReqApiGachaExec(mGachaContents[gacha_index].mGachaGroup.m_sID, gachaid, button_index,
					CAutoSellSetting.GetRequestParameter(mGachaContents[gacha_index].mButtons[button_index])
					);
			} else {
				CNetworkRequest.ReqApiGachaStepupCommon(mGachaContents[gacha_index].mGachaGroup.m_sID, mGachaContents[gacha_index].mGachaStepup.m_sID, mGachaContents[gacha_index].mStepupIndex);
			}
			PreloadFrontendBG();
			while ( true )
			{
				yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
				// A failed request ends the draw without mRestart, so the current pages stay and
				// the menu remains usable.
				if ( CNetworkRequest.isStatusError )
				{
					mGachaExecloopIsRunning = false;
					mDisableScroll = false;
					CMissionNotifyManager.Active();
					mTutorialCursor?.Deactivate();
					yield break;
				}
				if (mIsTutorial) {
					//gachaの実行をもってチュートリアル完了とする
					CNetworkRequest.ReqApiTutorialRegister(TutorialCheckID);
				}
				yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
				mTutorialCursor?.Deactivate();
				// Remembers the pressed button, which IsRestartEnable needs while the sequence
				// runs.
				mExecGachaButton = new ExecGachaButton( mGachaContents[gacha_index].mButtons[button_index], button_index );
				CGachaSequence.SetGachaID(this, gachaid);
				// A redraw's answer can come in while the last sequence's DelSubMode still fades; AddSubMode refuses then.
				yield return new WaitWhile(() => CHomeMode.m_CorotineExe);
				// A redraw enters with parameter 4 instead of 0, and the flag is cleared right
				// after so the next entry starts fresh.
				CHomeMode.AddSubMode(CHomeMode.EMode.GachaSequence, CGachaSequence.WaitNetworkRequest, null, OnRetuenMenu, CGachaSequence.mRestart ? 4:0);
				CGachaSequence.mRestart = false;
				// Waits for the sequence scene to exist, one more second, then its end;
				// CGachaSequence.mRestart being set by then means a redraw.
				yield return new WaitUntil(() => CScene.IsExist("GachaSequence"));
				yield return new WaitForSeconds(1);
				yield return new WaitUntil(()=> CGachaSequence.IsEnd());
				if (!CGachaSequence.mRestart)
				{
					break;
				}
				// Redraw: same group, gacha and button, always sent as a normal request, after
				// which the loop waits for the reply again.
				CMissionNotifyManager.Inactive();
				yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
				CNetworkRequest.ReqApiGachaExec(mGachaContents[gacha_index].mGachaGroup.m_sID, gachaid, button_index,CAutoSellSetting.GetRequestParameter(mGachaContents[gacha_index].mButtons[button_index]));
			}
			// mRestart makes GachaMenuMain rebuild the pages.
			mGachaExecloopIsRunning = false;
			mDisableScroll = false;
			mExecGachaButton = null;
			mRestart = true;
		}
		/// <summary>
		/// Return callback of the sequence sub-mode: shows the menu again.
		/// </summary>
		IEnumerator OnRetuenMenu(CHomeMode.CParamater param)
		{
			this.SetVisible(true);
			yield break;
		}
		/// <summary>
		/// A flick counts only if it starts and ends at least 112 units inside both sides of the
		/// safe area and its horizontal speed exceeds 0.05. Example: with a safe area from x 0 to
		/// 1080, both ends must lie within 112..968.
		/// </summary>
		bool IsValidFlick() {
			Rect area1 = mCanvasBase.gameObject.GetComponentInChildren<CSafeArea>().GetRect();
			float min = area1.x + 112.0f;
			float max = area1.x + area1.width - 112.0f;
			Vector2 flickStrtPos = mInput.GetTouchStartPosition();
			Vector2 flickEndPos = mInput.GetTouchEndPosition();
			if (flickStrtPos.x < min) { return false; }
			if (flickStrtPos.x > max) { return false; }
			if (flickEndPos.x < min) { return false; }
			if (flickEndPos.x > max) { return false; }
			return ( Math.Abs(mInput.GetFlickSpeed().x) > 0.05f );
		}
		/// <summary>
		/// Rejects flicks within one second of the last one, or while the carousel moves.
		/// </summary>
		bool IsFlick()
		{
			if (Math.Abs(Time.time - mPrevFlickTime) < 1.0) {
				return false;
			}
			if (mIsScrollMoving) {
				return false;
			}
			bool isFlick = mInput.IsFlick() && IsValidFlick();
			if (isFlick) {
				Vector2 start = mInput.GetTouchStartPosition();
				Vector2 end = mInput.GetTouchEndPosition();
			}

			return isFlick;
		}
		/// <summary>
		/// A drag that has already started stays a touch wherever the finger goes; a new touch is
		/// accepted only when not scrolling and inside mTouchableArea.
		/// </summary>
		bool _IsTouch()
		{
			if (mInput.IsTouch()) {
				if (mIsTouching) {
					return true;
				}
				if (mIsScrollMoving) {
					return false;
				}
				Vector2 pos = mInput.GetTouchPosition();
				if (pos.x < mTouchableArea.x) {
					return false;
				}
				if (pos.x > mTouchableArea.x + mTouchableArea.width) {
					return false;
				}
				if (pos.y < mTouchableArea.y) {
					return false;
				}
				if (pos.y > mTouchableArea.y + mTouchableArea.height) {
					return false;
				}

				return true;
			}
			return false;
		}
		/// <summary>
		/// Moves 40% of the remaining distance per call, so the motion eases in frame by frame.
		/// Example: from 0 toward -540 gives -216, then -345.6, then -423.36.
		/// </summary>
		float _SnapMove(float current, float target)
		{
			return ((target - current) * 0.4f) + current;
		}
		/// <summary>
		/// Per-frame state machine. A drag moves the view freely between 0 and -2*half. On release
		/// the nearest slot is chosen and ScrollRect is turned off while _SnapMove eases toward it.
		/// A flick or swipe arrow instead sets slot 0 or 2 directly. Arriving at slot 0 or 2
		/// rotates the pages and recentres the view on slot 1.
		/// </summary>
		void _UpdateScrollPosition()
		{
			// No scrolling at all in the tutorial, while blocked, or with a single page.
			if (mIsTutorial) {
				return;
			}
			if (mInput == null) {
				return;
			}
			if (mDisableScroll) {
				return;
			}
			if (mContentsCount <= 1) {
				return;
			}
			bool update_content = false;

			mInput.Update();
			bool isFlick = IsFlick();
			bool isSwipeStarted = false;

			if (!mIsScrollAutoSnap )
			{
				if (!mIsScrollMoving)
				{
					// Only starts from rest; the move itself begins next frame, because this frame
					// skips the snap step.
					if ( isFlick || mSwipeButtonResult != CInput.EDir4.None )
					{
						isSwipeStarted = true;
						mPrevFlickTime = Time.time;
						CInput.EDir4 dir;
						if (isFlick) {
							dir = mInput.GetFlickDir();
						} else {
							dir = mSwipeButtonResult;
						}
						mSwipeButtonResult = CInput.EDir4.None;
						// A right swipe targets slot 0, the previous page; a left swipe targets
						// slot 2, the next. Clearing mIsTouching keeps the release step from
						// replacing the target with the nearest slot.
						if (dir == CInput.EDir4.Right) //右にスワイプ
						{
							mCurrentSnapIndex = 0;
							mIsTouching = false;
							//スワイプSE
							CSound.PlaySE(10005);
						} else if (dir == CInput.EDir4.Left) //左にスワイプ
						{
							mCurrentSnapIndex = 2;
							mIsTouching = false;
							//スワイプSE
							CSound.PlaySE(10005);
						}
					}
				}
			}
			if (!isSwipeStarted)
			{
				Vector3 pos = mContentView.anchoredPosition3D;
				// Finger up, or already auto-snapping: ease toward the target slot.
				if (!_IsTouch() || mIsScrollAutoSnap)
				{
					if (mIsTouching) {
						// Release after a drag: the nearest slot is taken from the position, and
						// ScrollRect is turned off so its own motion does not fight the snap.
						mCurrentSnapIndex = _SnapedIndex(pos.x);
						mIsScrollAutoSnap = true;
						mScrollRect.enabled = false;
					}
					float target = mCurrentSnapIndex * (-mContentHolizontalSize);
					if (pos.x != target) {
						mIsScrollMoving = true;
						pos.x = _SnapMove(pos.x, target);
						// Within 2 units the move ends: the pages rotate, the view jumps back to
						// the centre slot and the change is reported.
						if (Mathf.Abs(pos.x - target) < 2) {
							if (mIsScrollMoving) {
								mIsScrollMoving = false;
								pos.x = target;
								_ResetScrollPosition();
								update_content = true;
								pos.x = -mContentHolizontalSize;
								mIsScrollAutoSnap = false;
								mScrollRect.enabled = true;
							}
						}
						mContentView.anchoredPosition3D = pos;
					} else {
						mIsScrollMoving = false;
						// Released exactly on a slot: rotate at once.
						if (mIsTouching) {
							_ResetScrollPosition();
							update_content = true;
							pos.x = -mContentHolizontalSize;
							mContentView.anchoredPosition3D = pos;
							mIsScrollAutoSnap = false;
							mScrollRect.enabled = true;
						} else {
							// A view resting at an edge slot without a touch is also rotated back
							// to the centre.
							if (pos.x == 0 || pos.x == (mContentHolizontalSize * -2)) {
								_ResetScrollPosition();
								update_content = true;
								pos.x = -mContentHolizontalSize;
								mContentView.anchoredPosition3D = pos;
								mIsScrollAutoSnap = false;
								mScrollRect.enabled = true;
							}
						}
					}
					mIsTouching = false;
				} else if(!mIsScrollAutoSnap){
					// While dragging, x is held between the two edge slots, so the view never
					// passes the neighbouring pages.
					if (pos.x <= -mContentHolizontalSize * 2) {
						pos.x = (-mContentHolizontalSize * 2);
					}
					if (pos.x >= 0) {
						pos.x = 0;
					}
					mContentView.anchoredPosition3D = pos;
					mIsTouching = true;
				}
			}
			//数値変更してない場合は以下の処理をしない//XS-ignore
			if( mContentsCount > 1 && mBakCurrentContentsPosition != mContentView.anchoredPosition3D.x )
			{
				// The cross-fade runs only when x changed. The page at the slot index is fully
				// opaque with priority 1, the next page gets priority 2 and an alpha equal to the
				// fractional progress, and all others go transparent. Example: half 540, top 0, x
				// -810 gives current 810, index 1 and fraction 0.5, so content 1 is opaque and
				// content 2 half visible.
				mBakCurrentContentsPosition = mContentView.anchoredPosition3D.x;
				Int32 current = -Mathf.RoundToInt(mContentView.anchoredPosition3D.x);
				Int32 currentIndex = current / mContentHolizontalSize;
				float delta = (float)current / (float)mContentHolizontalSize;
				float floor = delta - Mathf.Floor(delta);
				// Fractions under 2/255 count as 0, so a page resting on a slot leaves its
				// neighbour fully hidden.
				if (floor < (2.0f / 255.0f)) {
					floor = 0.0f;
				}
				Int32 currentContentIndex = (currentIndex + mContentCurrentTop) % mGachaContents.Count;

				for (int i = 0; i < mContentController.Count; i++)
				{
					if ( i == ((currentContentIndex + 1) % mGachaContents.Count))
					{
						mContentController[i].SetPriority(2);
						mContentController[i].SetAlpha(floor);
					}
					else if (i == currentContentIndex)
					{
						mContentController[i].SetPriority(1);
						mContentController[i].SetAlpha(1.0f);
					}
					else
					{
						mContentController[i].SetAlpha(0);
					}
				}
			}
			// Refreshes the UI after a completed snap; Update does the same when the index
			// changed, so both can run in one frame.
			if (update_content)
			{
				//すべて変更する
				_SetupCoinUI(mGachaContents[mCurrentGachaIndex]);
				_SwitchIdicator();
				_UpdateSwipeCursor();
				_UpdateButtons();
			}
		}
		/// <summary>
		/// Rounds -x/half to the nearest slot and clamps it to 0..Count-1. Example: half 540, x
		/// -300 gives 0.56 + 0.5 = 1.06, so slot 1.
		/// </summary>
		int _SnapedIndex(float x)
		{
			int target = (int)((-x / mContentHolizontalSize) + 0.5f);
			return System.Math.Min(mGachaContents.Count - 1, System.Math.Max(target, 0));
		}
		/// <summary>
		/// Hides or shows both canvases and the scroll view; used while a shop or sequence sub-mode
		/// covers the menu.
		/// </summary>
		public void SetVisible( bool sw ){
			//活性/非活性
			mCanvasBase.gameObject.SetActive(sw);
			mCanvasDialog.gameObject.SetActive(sw);
			mScrollRect.transform.parent.gameObject.SetActive(sw);
		}
		/// <summary>
		/// Both arrows share _OnSwipe, which tells them apart by key.
		/// </summary>
		void _SetupSwipeCursor()
		{
			//ボタンここから
			Transform cursor = mCanvasBase.Find("SafeArea/Cursor_Swipe");
			mSwipeRight = mButtonController.AddButton("swipeRight", cursor.Find("Right").gameObject, _OnSwipe);
			mSwipeLeft = mButtonController.AddButton("swipeLeft", cursor.Find("Left").gameObject, _OnSwipe);
			//ボタンここまで
		}
		void _UpdateSwipeCursor()
		{
			Transform cursor = mCanvasBase.Find("SafeArea/Cursor_Swipe");
			// The arrows are hidden when there is only one content; the doubled list still shows
			// them.
			if (mGachaContents.Count <= 1) {
				cursor.gameObject.SetActive(false);
			}
			else
			{
				cursor.gameObject.SetActive(true);
			}
		}
		/// <summary>
		/// The left arrow acts as a right swipe (previous page) and the right arrow as a left swipe
		/// (next page); presses are ignored while moving.
		/// </summary>
		void _OnSwipe(CButton btn)
		{
			if (mIsScrollMoving) {
				return;
			}
			switch (btn.m_Key)
			{
			case "swipeLeft":
				mSwipeButtonResult = CInput.EDir4.Right;
				break;
			case "swipeRight":
				mSwipeButtonResult = CInput.EDir4.Left;
				break;
			default:
				break;
			}
		}
		/// <summary>
		/// Each footer button shows only when the current content has a shop, pickups, an info page
		/// or a rate list.
		/// </summary>
		void _UpdateButtons()
		{
			mGoExchangeButton.m_GameObj.SetActive(!string.IsNullOrEmpty(mGachaContents[mCurrentGachaIndex].mData.m_sShop));
			mGoPickupDetailButton.m_GameObj.SetActive(mGachaContents[mCurrentGachaIndex].mPickups.Length != 0 );
			mGoGachaDetailButton.m_GameObj.SetActive(!string.IsNullOrEmpty(mGachaContents[mCurrentGachaIndex].mData.m_sInfo));
			mGoProbabilityListButton.m_GameObj.SetActive(mGachaContents[mCurrentGachaIndex].mData.m_bProportion);
		}
		/// <summary>
		/// Fills the header currencies for the given content: paid stones, the two free stone
		/// counts summed, and one slot for the item or ticket it costs.
		/// </summary>
		void _SetupCoinUI( CGachaContent content )
		{
			
			Transform ui = mCanvasBase.Find("SafeArea/FixedArea/Header_Title_Gacha_Top/CurrencyGroup");
			GameObject paidStone = ui.Find("BillingStone_01").gameObject;
			paidStone.transform.Find("Text_BillingStone").gameObject.GetComponent<TMP_Text>().text = CString.ChangeCommaNumberL(CGameWork.m_PlayerData.m_PaidStones);
			GameObject allStone = ui.Find("BillingStone_02").gameObject;
			allStone.transform.Find("Text_BillingStone").gameObject.GetComponent<TMP_Text>().text = CString.ChangeCommaNumberL(CGameWork.m_PlayerData.m_ExtraStones + CGameWork.m_PlayerData.m_GameStones);
			GameObject ticket = ui.Find("Ticket").gameObject;
			GameObject friendPoint = ui.Find("FriendPoint").gameObject;
			DItemSettingData itemSetting = DItemSetting.GetData(content.mTicketOrItem);
			// No item setting, or one of these two gacha IDs, hides both item slots.
			if (itemSetting == null || content.mGachaID == "rgc0002_01" || content.mGachaID == "rgc0003_01" ) {//XS-ignore
				ticket.gameObject.SetActive(false);
				friendPoint.gameObject.SetActive(false);
			}
			else
			{
				TMP_Text text;
				Image icon;
				long f = 0;
				// Two configured item IDs read their balances from player data into the shared
				// point slot; any other item shows its inventory count in the ticket slot.
				if (content.mTicketOrItem == DConstDef.GetString("op_id"))//XS-ignore
				{
					ticket.gameObject.SetActive(false);
					friendPoint.gameObject.SetActive(true);
					f = CGameWork.m_PlayerData.m_Coins;
					text = friendPoint.transform.Find("Base/Text_BillingStone").gameObject.GetComponent<TMP_Text>();
					icon = friendPoint.transform.Find("Base/icon").gameObject.GetComponent<Image>();
				}
				else if (content.mTicketOrItem == DConstDef.GetString("friendpoint_id"))//XS-ignore
				{
					ticket.gameObject.SetActive(false);
					friendPoint.gameObject.SetActive(true);
					f = CGameWork.m_PlayerData.m_FriendPoints;
					text = friendPoint.transform.Find("Base/Text_BillingStone").gameObject.GetComponent<TMP_Text>();
					icon = friendPoint.transform.Find("Base/icon").gameObject.GetComponent<Image>();
				}
				else
				{
					ticket.gameObject.SetActive(true);
					friendPoint.gameObject.SetActive(false);
					f = CGameWork.GetItemCount(content.mTicketOrItem);
					text = ticket.transform.Find("Base/Text_BillingStone").gameObject.GetComponent<TMP_Text>();
					icon = ticket.transform.Find("Base/icon").gameObject.GetComponent<Image>();
				}
				text.text = CString.ChangeCommaNumberL(f);
				OpenItemIconAssetBundle(itemSetting);
				string iconPath = "Item/" + itemSetting.m_sIcon + ".png";
				icon.sprite = CResource.LoadSpriteCreate(iconPath,UtDefine.EAssetBundleType.UI_Data_Common_Icon);
			}
			// Stone gachas show the paid and free totals unless they take only one kind; others
			// hide both.
			if (content.IsStone())
			{
				paidStone.SetActive(!content.IsOnlFreeStone());
				allStone.SetActive(!content.IsOnlyPaidStone());
			}
			else
			{
				paidStone.SetActive(false);
				allStone.SetActive(false);
			}
		}
		/// <summary>
		/// Builds one draw button from the prefab the button data picks; the ticket ID it returns
		/// decides the icon and whether the label shows a ticket count.
		/// </summary>
		void _SetupButton( Transform root, CGachaContent content, int content_index, int button_index )
		{
			string ticket;
			CButton btn = null;
			string prefab = content.mButtons[button_index].GetPrefab(out ticket);
			GameObject buttonParent = CResource.LoadPrefab(prefab, "button", root, UtDefine.EAssetBundleType.UI_Gacha);
			// Missing prefab: no button is made for this index.
			if (buttonParent == null) {
				return;
			}
			if (buttonParent.GetComponent<Button>() )
			{
				btn = mButtonController.AddButton("OnLottery", buttonParent, _OnLottery);
				// Packs content and button index into one int that _OnLottery decodes; the button
				// index must stay below 256.
				btn.SetParamInt(content_index * 256 + button_index);
				mGachaButtons.Add(btn);
			}
			// This prefab keeps its own label; every other one shows the price.
			if (prefab != "Btn_Friend_Free_10.prefab") {
				buttonParent.transform.Find("Btn_Active/Base_Active/Text_Normal").gameObject.GetComponent<TMP_Text>().text = CString.ChangeCommaNumber(content.mData.m_Gacha[button_index].m_iPrice);
				buttonParent.transform.Find("Btn_Normal/Base_Normal/Text_Normal").gameObject.GetComponent<TMP_Text>().text = CString.ChangeCommaNumber(content.mData.m_Gacha[button_index].m_iPrice);
			}
			if (!string.IsNullOrEmpty(ticket)) {
				DItemSettingData itemSetting = DItemSetting.GetData(ticket);
				OpenItemIconAssetBundle(itemSetting);
				Sprite iconSprite = CResource.LoadSpriteCreate("Item/" + itemSetting.m_sIcon + ".png",UtDefine.EAssetBundleType.UI_Data_Common_Icon);
				buttonParent.transform.Find("Btn_Active/Base_Active/Icon").gameObject.GetComponent<Image>().sprite = iconSprite;
				buttonParent.transform.Find("Btn_Normal/Base_Normal/Icon").gameObject.GetComponent<Image>().sprite = iconSprite;
				// When the ticket is the content's main ticket, the label shows tickets per draw
				// instead of the price.
				if (ticket == content.mData.m_sTicket) {
					buttonParent.transform.Find("Btn_Active/Base_Active/Text_Normal").gameObject.GetComponent<TMP_Text>().text = CString.ChangeCommaNumber(content.mData.m_Gacha[button_index].m_iTicketNum);
					buttonParent.transform.Find("Btn_Normal/Base_Normal/Text_Normal").gameObject.GetComponent<TMP_Text>().text = CString.ChangeCommaNumber(content.mData.m_Gacha[button_index].m_iTicketNum);
				}
			}
			Transform popMessage = buttonParent.transform.Find("balloon");
			if (popMessage) {
				if (!string.IsNullOrEmpty(content.mButtons[button_index].mData.m_sPopMessage)) {
					popMessage.gameObject.SetActive(true);
					popMessage.Find("img_base/txt_balloon").gameObject.GetComponent<TMP_Text>().text = content.mButtons[button_index].mData.m_sPopMessage;
				} else {
					popMessage.gameObject.SetActive(false);
				}
			}
			// Sold out shows the overlay and disables the button; lacking currency makes it
			// non-interactable unless the button data says it needs a shop, in which case it stays
			// pressable.
			if (!content.mButtons[button_index].mEnable) {
				buttonParent.transform.Find("SoldOut")?.gameObject.SetActive(true);
				btn?.Enable(false);
			} else if (!content.mButtons[button_index].IsEnough() && !content.mButtons[button_index].IsNeedShop()) {
				btn?.Interactable(false);
			}
			// The tutorial cursor targets this button but starts hidden; WaitTutorialSequence4 and
			// GachaMenuMain turn it on.
			if (mIsTutorial && content.mGachaID == TutorialGachaID) {
				CTutorialCursor.FrameDescription desc = CTutorialCursor.FrameDescription.NewDescription(CTutorialCursor.FrameType.Box, new Vector2(54, 54), new Vector2(-8, 10));
				mTutorialCursor = CTutorialCursor.Activate(btn, CTutorialCursor.Position.Top, new Vector2(-9, 0), 0.5f, desc);
				mTutorialCursor.SetArrow(false);
				mTutorialCursor.SetFrame(false);
				mTutorialCursor.SetInteractable(false);
			}
			// Visibility is set last, after all other setup.
			buttonParent.SetActive(content.mButtons[button_index].mDisp);
		}
		/// <summary>
		/// Clones the first dot until there are at least mContentsCount, adds CIndicator where
		/// missing, and shows only the first mContentsCount dots.
		/// </summary>
		void _SetupIndicator()
		{
			Transform ind = mCanvasBase.Find("SafeArea/FixedArea/PageIndicator");
			int diff = mContentsCount - ind.childCount;
			for (int i = 0; i < diff; i++) {
				GameObject.Instantiate(ind.GetChild(0).gameObject, ind);
			}
			for (int i = 0; i < ind.childCount; i++) {
				if (ind.GetChild(i).gameObject.GetComponent<CIndicator>() == false) {
					ind.GetChild(i).gameObject.AddComponent<CIndicator>();
				}
				ind.GetChild(i).gameObject.SetActive(i < mContentsCount);
			}
			_SwitchIdicator();
		}
		/// <summary>
		/// Marks the dot for current mod count; with the doubled list, contents 2 and 3 light dots
		/// 0 and 1.
		/// </summary>
		void _SwitchIdicator()
		{
			Transform ind = mCanvasBase.Find("SafeArea/FixedArea/PageIndicator");
			for (int i = 0; i < mContentsCount; i++) {
				ind.GetChild(i)?.gameObject.GetComponent<CIndicator>()?.Check( i == (mCurrentGachaIndex % mContentsCount));
			}
		}
		/// <summary>
		/// Picks the start page by group ID. If that fails, an ID starting with "fgc" falls back to
		/// the first group with that prefix, and anything else to page 0. It then rotates the pages
		/// until the chosen one sits at top + 1, the centred slot.
		/// </summary>
		void _SetupPage( string target_gacha_group_id )
		{
			mCurrentGachaIndex = mGachaContents.FindIndex( g => g.mGachaGroup.m_sID == target_gacha_group_id );
			if (mCurrentGachaIndex < 0)
			{
				if (target_gacha_group_id.StartsWith("fgc"))
				{
					mCurrentGachaIndex = mGachaContents.FindIndex(g => g.mGachaGroup.m_sID.StartsWith("fgc"));
					if (mCurrentGachaIndex < 0)
					{
						mCurrentGachaIndex = 0;
					}
				}
				else
				{
					mCurrentGachaIndex = 0;
				}
			}
			mCurrentSnapIndex = 1;
			for (int i = 0; i < mContentController.Count; i++)
			{
				if (i == mCurrentGachaIndex)
				{
					mContentController[i].SetPriority(1);
					mContentController[i].SetAlpha(1.0f);
				}
				else
				{
					mContentController[i].SetAlpha(0);
				}
			}
			Transform content = mScrollRect.transform.Find("Viewport/Content");//XS-ignore
			// Example: four contents, top 0, target 3: two rotations leave top 2, so content 3 is
			// centred. Target 0 takes three rotations and leaves top 3.
			for (int i = mContentCurrentTop + 1; i != mCurrentGachaIndex; ) {
				content.GetChild(1).SetSiblingIndex(content.childCount - 1);
				i = (i + 1) % mGachaContents.Count;
				mContentCurrentTop = (mContentCurrentTop + 1) % mGachaContents.Count;
			}
			// Starts at the centre slot, -half.
			mContentView.anchoredPosition3D = new Vector3( -mContentHolizontalSize, 0, 0 );
		}
		/// <summary>
		/// Called when a snap reaches slot 0 or 2; moves one page child to the other end, shifts
		/// top and current index by one, and returns to slot 1.
		/// </summary>
		void _ResetScrollPosition()
		{
			if (mCurrentSnapIndex == 1) {
				return;
			}
			Transform content = mScrollRect.transform.Find("Viewport/Content");//XS-ignore
			int topIndex = mContentCurrentTop;
			if (mCurrentSnapIndex == 0) // 右にスワイプした？
			{
				content.GetChild(content.childCount - 1).SetSiblingIndex(1);

				// Adding Count - 1 instead of subtracting 1 keeps the modulo non-negative; e.g.
				// current 0 of 4 becomes 3.
				mContentCurrentTop = (mContentCurrentTop + (mGachaContents.Count - 1)) % mGachaContents.Count;
				mCurrentGachaIndex = (mCurrentGachaIndex + (mGachaContents.Count - 1)) % mGachaContents.Count;
			} else // 左にスワイプした
			{
				content.GetChild(1).SetSiblingIndex(content.childCount - 1);

				mContentCurrentTop = (mContentCurrentTop + 1) % mGachaContents.Count;
				mCurrentGachaIndex = (mCurrentGachaIndex + 1) % mGachaContents.Count;
			}
			mCurrentSnapIndex = 1;
		}
		/// <summary>
		/// Clones the template page (child 0), loads the content's prefab from its bundle and
		/// instantiates it under the clone, then sets up the buttons and the period labels.
		/// </summary>
		IEnumerator _AddContent(CGachaContent content, int index)
		{
			Transform contentParent = mScrollRect.transform.Find("Viewport/Content");//XS-ignore
			GameObject root = GameObject.Instantiate( contentParent.GetChild(0).gameObject, contentParent );
			root.SetActive(true);
			root.name = string.Format("PageUnit:{0:00}", index);
			string prefabName = "Assets/Galvarex/GALVAREX-Gacha/Prefab/" + content.mPrefabName + ".prefab";
			CheckOpenAssetBundle(content.mPrefabName + ".arc");
			ResourceAsync resAsync = CResource.LoadAsync(prefabName, UtDefine.EAssetBundleType.None);
			yield return new WaitUntil(() => { return resAsync.IsDone(); });

			GameObject gacha = resAsync.LoadPrefab(content.mGachaID, root.transform);
			// On a missing prefab an empty object is used, so the Find calls below return nothing
			// and the page stays blank.
			if (gacha == null) {
				UnityEngine.Debug.Log(prefabName + " not found.");
				prefabName = "RareGacha.prefab";
				gacha = new GameObject("empty", typeof(RectTransform));
				gacha.transform.SetParent(root.transform);
			}
			Transform buttons = gacha.transform.Find("Buttons");
			if (buttons) {
				for (int i = 0; i < content.mButtons.Length; i++) {
					_SetupButton(buttons, content, index, i);
				}
			}
			if (content.mNeedDisplayPeriod) {
				Transform txt_schedule = gacha.transform.Find("txt_schedule");
				if (txt_schedule) {
					txt_schedule.gameObject.SetActive(true);
				}
				Transform txt_period = gacha.transform.Find("txt_schedule_date");
				if (txt_period) {
					txt_period.gameObject.SetActive(true);
					txt_period.GetComponent<TMP_Text>().text = content.mPeriod;
				}
			} else {
				Transform txt_schedule = gacha.transform.Find("txt_schedule");
				if (txt_schedule) {
					txt_schedule.gameObject.SetActive(false);
				}
				Transform txt_period = gacha.transform.Find("txt_schedule_date");
				if (txt_period) {
					txt_period.gameObject.SetActive(false);
				}
			}
			// The controller comes from the cloned template, not from the gacha prefab.
			mContentController.Add(root.GetComponent<CGachaContentController>());
		}
		/// <summary>
		/// Tells whether the drawn button can be drawn again. Not in the tutorial or for step-ups;
		/// the button must still exist, use the same ticket choice, and be shown and enabled; then
		/// the player must afford it. gachaCount gets the button's draw count only once those
		/// checks pass.
		/// </summary>
		public bool IsRestartEnable(out int gachaCount)
		{
			gachaCount = 0;
			if (mIsTutorial) {
				return false;
			}
			if (mExecGachaButton == null) {
				return false;
			}
			CGachaContent content = mGachaContents.Find(c => c.mGachaID == mExecGachaButton.mGachaCommonID);
			if (content == null) {
				return false;
			}
			if (content.mIsStepupCommon) {
				return false;
			}
			if( content.mButtons.Length <= mExecGachaButton.mButtonIndex )
			{
				return false;
			}
			CGachaButton button = content.mButtons[mExecGachaButton.mButtonIndex];
			string dummy;
			string prefab = button.GetPrefab(out dummy);
			//押されたボタンとプレハブが変わっていて、ボタンが使用不可
			if (button.mChangeTicket != mExecGachaButton.mIsChangeTicket) {
				return false;
			}
			if (!button.mDisp) {
				return false;
			}
			if (!button.mEnable) {
				return false;
			}
			gachaCount = button.mData.m_iCount;
			return button.IsEnough();
		}
		/// <summary>
		/// Finds the current button for a previous draw by gacha ID and button index; returns null
		/// when either is gone.
		/// </summary>
		public CGachaButton GetSameButton(ExecGachaButton prevButton)
		{
			CGachaContent content = mGachaContents.Find(c => c.mGachaID == prevButton.mGachaCommonID);
			if (content == null) {
				return null;
			}
			if (content.mButtons.Length <= prevButton.mButtonIndex) {
				return null;
			}
			return content.mButtons[prevButton.mButtonIndex];
		}
		/// <summary>
		/// Returns the prize with the lowest Priority value, and ties keep the earliest. Needs at
		/// least one prize, since prizes[0] is read first.
		/// </summary>
		public static CGachaPrize GetHighestPriority(List<CGachaPrize> prizes)
		{
			CGachaPrize o = prizes[0];
			int priority = o.Priority;
			for (int i = 1; i < prizes.Count; i++) {
				int p = prizes[i].Priority;
				if (priority > p) {
					o = prizes[i];
					priority = p;
				}
			}
			return o;
		}
	};
}
