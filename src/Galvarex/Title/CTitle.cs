using Galvarex.Adv;
using Galvarex.Battle.Result;
using Galvarex.DL;
using Galvarex.Game;
using Galvarex.Home;
using Galvarex.MD;
using Galvarex.Network;
using Galvarex.Title;
using SelbeDex;
using System.Collections;
using TMPro;
using UnityEngine;
using DeviceKit;
using Obdanor.Feature;
using UnityEngine.UI;
using SelbeDex.Json;

namespace Galvarex.Title {
	/// <summary>
	/// タイトルクラス
	/// </summary>
	public class CTitle : MonoBehaviour {
		/// <summary>
		/// シーケンス
		/// </summary>
		enum ESeq
		{
			None,
			Network_Init,
			UserCheck,
			TutorialCheck,          //チュートリアルチェック
			FirstStartWait,			//1回目の開始 - バトルシーンへ
			ContinueCheck,			//コンティニューチェック
			ContinueLoad,			//コンティニューリロード
			ContinueLoadCallLogBo,  //コンティニュー中にログボ呼ばれたか
			Tutorial_DownloadStart_Regist,	//ダウンロード開始。1回目から引いてきました
			Network_GetDownloadInfo_Start,
			Network_GetDownloadInfo,
			Download_Size_Dialog,
			LoginbonusGet,
			FadeOut,
			Network_DebugSet,
		};

		// Instance
		public static CTitle	m_Instance = null;

		/// <summary>
		/// ボタンディクショナリ
		/// </summary>
		readonly CButtonCtr		m_BtnCtr = new();
		const	string			TouchStartBtnKey = "TouchStartBtnKey";
		const	string			MenuBtnKey = "MenuBtnKey";
		const	string			CoopBtnKey = "CoopBtnKey";
		const	string			CacheClearBtnKey = "CacheClearBtnKey";

		// MainRect
		[SerializeField] Transform			m_MainTrans	= null;							// canvas
		Transform			m_AppTopTrans = null;
		Transform			m_VersionTrans = null;

		// Fader
		GameObject			m_TapNgFilter = null;

		// Dialog
		CDialog				m_Dialog = null;
						
		// Touch
		bool				m_GotoBattle = false;
		bool				m_GotoDownload = false;
		bool				m_GoTutorailWorld = false;
		ESeq				m_Seq = ESeq.None;

		Transform m_CacheClearTrans = null;
		Transform m_CooperationTrans = null;

		/// <summary>
		/// 遷移先
		/// </summary>
		public enum NextMode
		{
			Battle,
			Download,
			Tutorial,
			Home,
		};

		/// <summary>
		/// チュートリアル処理後
		/// </summary>
		enum TotorialTrans
		{
			None,
			FirstStart,			//はじめて
			Continue,			//コンティニュー
			World,              //ワールド
			DLStartRegist,      //常駐ダウンロード開始
		};

		/// <summary>
		/// 遷移先を格納
		/// </summary>
		NextMode	m_NextMode = NextMode.Battle;

		/// <summary>
		/// チュートリアルスキップ済み
		/// </summary>
		bool		m_bTutorialSkip = false;

		/// <summary>
		///! Initialize
		/// </summary>
		void Awake()
		{
			// Only one title may act at a time. A second copy removes just this component, not its
			// GameObject, and leaves the first instance in m_Instance.
			if(m_Instance != null) {
				Destroy(this);
				return;
			}
			m_Instance = this;
		}

		/// <summary>
		/// 破棄直前
		/// </summary>
		void OnDestroy()
		{
			// Clear the static only when it points at this object, so a rejected duplicate being
			// destroyed cannot clear the live instance.
			if(m_Instance == this) {
				m_Instance = null;
			}
		}

		/// <summary>
		/// Start
		/// </summary>
		void Start()
		{
			//認証キーを読んでデバイスIDを設定しておく
			if(!string.IsNullOrEmpty(CNetworkRequest.nowServerAuthKeySuffix)) {
				// The device id has to be set from the auth keys before the option data is loaded.
				// When no id comes back, the option data is left unloaded here.
				WebRequest.InitTORVATRAEnvironment();
				DeviceKit.App.GetAuthKeys(out string token, out string deviceId, WebRequest.AuthKeySuffix(CNetworkRequest.nowServerAuthKeySuffix));
				if(!string.IsNullOrEmpty(deviceId)) {
					WebRequest.mDeviceId = deviceId;
					CGameWork.LoadOptionData(false);
				}
			}

			CCanvasOrder.SetPriority(gameObject, CCanvasOrder.EPriority.Title_Main);

			m_AppTopTrans = CResource.LoadPrefabTrans("Title_Base.prefab", "Title_Base", m_MainTrans, UtDefine.EAssetBundleType.UI_Title).transform;
			GameObject AppTop	= m_AppTopTrans.Find("Title_Objects/Btn_start").gameObject;
			m_VersionTrans		= m_AppTopTrans.Find("Title_Objects/Version_ID_Text");

			Transform cacheClear = m_AppTopTrans.Find("Title_Objects/Btn_CacheClear");
			m_CacheClearTrans = cacheClear;

			GameObject coop = m_AppTopTrans.Find("Title_Objects/Btn_Cooperation").gameObject;
			m_CooperationTrans = coop.transform;

			GameObject menu = m_AppTopTrans.Find("Title_Objects/Btn_Menu").gameObject;
			// The menu button is placed at (80, -20) from its anchor, whatever position the prefab
			// gives it.
			CGameObjCtr.SetRectTransformPosXY(menu.GetComponent<RectTransform>(), new Vector2(80, -20));

			// FadeInされないようにNGフィルター必要だった
			m_TapNgFilter = CGameObjCtr.CreateCanvasImage(m_MainTrans, "TapNgFilter");
			RectTransform		TapNgFilterRT = m_TapNgFilter.GetComponent<RectTransform>();

			CGameObjCtr.SetRectTransformAnchor(m_TapNgFilter, Vector2.zero, Vector2.one);
			CGameObjCtr.SetRectTransformPivot(m_TapNgFilter, new Vector2(0.5f, 0.5f));
			CGameObjCtr.SetRectTransformPosXY(m_TapNgFilter, new Vector2(0, 0));
			CGameObjCtr.SetRectTransformSize(m_TapNgFilter, new Vector2(0, 0));
			m_TapNgFilter.GetComponent<Image>().color = new Color(0, 0, 0, 0);
			m_TapNgFilter.SetActive(false);

			m_VersionTrans.Find("Text_VersionNumber").GetComponent<TextMeshProUGUI>().text	= CSystem.GetAppVersion();
			
			//ユーザーIDを表示
			SetDrawPlayerID();

			// btn
			m_BtnCtr.Initialize(GetComponent<RectTransform>());
			m_BtnCtr.AddButton(TouchStartBtnKey, AppTop, _PushButton).ChangeAnimeClip(CBtnAnimeData.EAnimeType.Highlighted, CBtnAnimeData.EAnimeType.Normal);
			m_BtnCtr.AddButton(MenuBtnKey, menu, _PushButton);
			m_BtnCtr.AddButton(CoopBtnKey, coop, _PushButton);
			m_BtnCtr.AddButton(CacheClearBtnKey, cacheClear.Find("CacheClear").gameObject, _PushButton);

			//Coop非表示
			m_CooperationTrans.gameObject.SetActive(false);

			//Menu
			SetMenuInit();

			// bgm
			CSound.PlayBGM(0, 60 , 0 , true ,false );

			// fade
			CFade.FadeIn(Color.black , 0.5f );

			// network
			WebRequest.ResetDateline();
		}


		/// <summary>
		/// Update
		/// </summary>
		void Update()
		{
			m_BtnCtr.Update();

			// Each state runs once per frame and either waits (break) or moves on. ESeq.None means
			// idle: nothing advances until the start button sets UserCheck.
			switch(m_Seq) {
			case ESeq.Network_Init:
				// TopTrans on any network error drops back to the idle title, and the player must
				// tap start again.
				if(CNetworkRequest.isStatusConnecting == true) break;
				if(CNetworkRequest.isStatusError == true) {
					TopTrans();
					break;
				}

				// ユーザーデータをチェックする
				CFile.MakeDirectory(CFile.EAccessType.Persisten, CGameDefine.SAVE_DATA_DIRECTORY);
				// An existing option file is loaded. Without one, the defaults are written first
				// so later loads find a file.
				if(CGameWork.IsOptionDataExist(false) == true)	CGameWork.LoadOptionData(false);
				else											CGameWork.SaveOptionData(false);
				CScene.AddTask("UserCheck", null );
				m_Seq = ESeq.UserCheck;
				break;
			case ESeq.UserCheck:
				// ユーザーチェック終了まち
				if(CScene.IsExist("UserCheck") == true) break;
				if(CUserCheck.m_Result == CUserCheck.Result.OK) {
					m_Seq = ESeq.TutorialCheck;
				} else if(CUserCheck.m_Result == CUserCheck.Result.TosRecover) {
					// q->a) DMMのauth情報をgetdeviceへ登録する
					WebRequest.ResetDateline();
					CDeviceRecover.SceneSetting();
					TopTrans();
				} else {
					TopTrans();
				}
				break;
			case ESeq.TutorialCheck:
				// CheckTutorial starts the matching tutorial coroutine itself. This state only
				// decides what the title sequence does meanwhile.
				TotorialTrans toto = CheckTutorial();
				if(toto == TotorialTrans.None) {
					m_Seq = ESeq.ContinueCheck;
				}else if(toto == TotorialTrans.DLStartRegist) {
					//常駐ダウンロード開始
					if(CNetworkRequest.isStatusConnecting) break;
					CNetworkRequest.ReqApiTutorialRegister("tutorial_dl_start");
					m_Seq = ESeq.Tutorial_DownloadStart_Regist;
				} else if(toto == TotorialTrans.World) {
					//ワールドへ移動
					m_GoTutorailWorld = true;
					CFade.FadeOut(new Color(0, 0, 0, 1), 0.5f);
					m_Seq = ESeq.FadeOut;
				} else if(toto == TotorialTrans.FirstStart) {
					//戦闘シーンへ
					m_Seq = ESeq.FirstStartWait;
				}else {
					// Continue and any other value land here. The state machine goes idle while
					// ContinueLoadCoroutine, if one was started, carries on the flow by itself.
					TopTrans();
				}
				break;
			case ESeq.FirstStartWait:
				if(!m_bTutorialSkip) break;
				m_Seq = ESeq.Network_GetDownloadInfo_Start;
				break;
			case ESeq.Tutorial_DownloadStart_Regist:
				if(CNetworkRequest.isStatusConnecting) break;
				if(CNetworkRequest.isStatusError) {
					TopTrans();
					break;
				}
				// After registering "tutorial_dl_start", CheckTutorial is run again. With that
				// flag now cleared it normally returns None, which leads into ContinueCheck.
				m_Seq = ESeq.TutorialCheck;
				break;
			case ESeq.ContinueCheck:
				// When the saved version has no "continue_data_version", "0" is compared against
				// the server's continue version.
				string continueVersion = "0";
				JsonNode version = CNetworkRequest.GetSaveDownloadVersion();
				if(version != null && version.KeyIsValid("continue_data_version")) {
					continueVersion = version["continue_data_version"].GetString();
				}

				// Continue data saved under another version is thrown away instead of being
				// offered for resuming.
				if(continueVersion != CNetworkRequest.continueVersion) {
					// コンティニューファイルが存在する場合はコンティニューデータを削除して、通信に入る
					if(CGameWork.IsContinueDataExist(false)) CGameWork.RemoveContinueData(false);
					m_Seq = ESeq.Network_GetDownloadInfo_Start;
				} else {
					// コンティニュー確認ダイアログ
					if(CGameWork.IsContinueDataExist(false)) {
						m_Dialog = new CDialog(CDialog.EType.OkCancel, CDialog.ETitle.Confirmation, DSystemMessage.GetMessage("M0012_01"), null, "", "", false);
						m_Seq = ESeq.ContinueLoad;
					} else {
						m_Seq = ESeq.Network_GetDownloadInfo_Start;
					}
				}
				break;
			case ESeq.ContinueLoad:
				// The dialog is polled each frame. The state holds until Yes or No is chosen; any
				// other value keeps waiting.
				if(m_Dialog.m_SelectBtn == CDialog.BTN_OK){
					// コンティニューロード
					m_GotoBattle = true;
					CGameWork.LoadContinueData(false);

					//チュートリアル実行済みかどうか
					if(!CGameWork.IsTutorialClear(CFragmentEnhancement.TutorialCheckID)){
						CFade.FadeOut(new Color(0, 0, 0, 1), 0.5f);
						m_Seq = ESeq.FadeOut;
					} else {
						m_Seq = ESeq.ContinueLoadCallLogBo;
					}
				}else if(m_Dialog.m_SelectBtn == CDialog.BTN_CANCEL){
					// ファイルを削除して、通信に入る
					m_GotoBattle = false;
					// The battle result save file is removed together with the continue data, so a
					// declined resume leaves neither behind.
					CGameWork.RemoveContinueData(false);
					BattleResult.SaveFileRemove();
					m_Seq = ESeq.Network_GetDownloadInfo_Start;
				}
				break;
			case ESeq.ContinueLoadCallLogBo:
				// The login bonus call is delayed until no other request is in flight.
				if(CNetworkRequest.isStatusConnecting == true) break;

				//ログインボーナスのチェック
				//全取得が済んでいる場合をチェックする
				//リザルトからコンティニューデータでの処理になるのでここで実行
				CNetworkRequest.ReqApiLoginbonusGet(true);
				m_Seq = ESeq.LoginbonusGet;
				break;
			case ESeq.Network_GetDownloadInfo_Start:
				//DL画面到達処理開始
				CDownloadData.PlayDownloadStartSeq(true, true);
				m_Seq = ESeq.Network_GetDownloadInfo;
				break;
			case ESeq.Network_GetDownloadInfo:
				// メンテナンス知らせ待ちスキップ
				if(!CDownloadData.m_bStartSeqPlayEnd) break;

				//結果から次のシーケンスを選ぶ
				if(CDownloadData.m_StartSeqResult == CDownloadData.StartSeqResult.OK){
					CDownload.m_DownloadMaster = true;
					m_GotoDownload = true;
					CFade.FadeOut(new Color(0, 0, 0, 1), 0.5f);
					m_Seq = ESeq.FadeOut;
				}
				//BAN
				else if(CDownloadData.m_StartSeqResult == CDownloadData.StartSeqResult.CANCEL) {
					TopTrans();
				}else{
					CFade.FadeOut(new Color(0, 0, 0, 1), 0.5f);
					m_Seq = ESeq.FadeOut;
				}

				break;
			case ESeq.LoginbonusGet:
				//ログボをチェック処理
				if(CNetworkRequest.isStatusConnecting == true) break;

				CFade.FadeOut(new Color(0, 0, 0, 1), 0.5f);
				m_Seq = ESeq.FadeOut;
				break;
			case ESeq.FadeOut:
				if(CFade.IsEnd() == true) {
					// The flags are checked in a fixed order: battle resume first, then download,
					// then tutorial world, then Home. m_GotoBattle wins if more than one is set.
					if(m_GotoBattle == true){
						StartCoroutine(_ContinueQuest());
						// The coroutine owns the scene change from here; going idle stops this
						// branch from starting it again next frame.
						m_Seq = ESeq.None;
						break;
					}
					else if(m_GotoDownload == true){
						// ダウンロードシーンへ
						_SetNextMode(NextMode.Download);
						break;
					}
					else if(m_GoTutorailWorld == true){
						// チュートリアルからのクエスト開始は特殊
						_SetNextMode(NextMode.Tutorial);
						break;
					}
					else{
						// ホームへ
						_SetNextMode(NextMode.Home);
						break;
					}
				}
				break;
			}
		}

		/// <summary>
		/// スリープしないようにして..._Nowait 通信終了後に呼ぶ。
		/// </summary>
		public void TopTrans()
		{
			// Returns the title to its idle, tappable state. Any coroutine already running keeps
			// going.
			m_TapNgFilter.SetActive(false);
			m_Seq = ESeq.None;
		}

		/// <summary>
		/// タイトル全て表示
		/// 状態遷移から
		/// </summary>
		/// <param name="i_bOn"></param>
		public static void TitleAllDraw(bool i_bOn)
		{
			// Does nothing when no title instance exists.
			m_Instance?._TitleAllDraw(i_bOn);
		}
		public void _TitleAllDraw(bool i_bOn)
		{
			GameObject countCrl = m_AppTopTrans.Find("Title_Objects").gameObject;
			GameObject toppref = m_AppTopTrans.Find("app_top_default/Title_Logo").gameObject;

			if(i_bOn) {
				countCrl.SetActive(true);
				toppref.SetActive(true);
			} else {
				countCrl.SetActive(false);
				toppref.SetActive(false);
			}
		}

		/// <summary>
		/// ボタン
		/// </summary>
		/// <param name="i_Btn"></param>
		void _PushButton(CButton i_Btn)
		{
			// Button presses are ignored while the cache-clear or device-recover scene is open
			// over the title.
			if(CScene.IsExist("CacheClear")) return;
			if(CScene.IsExist("DeviceRecover")) return;

			switch(i_Btn.m_Key) {
			case TouchStartBtnKey:
				// A press during a request is dropped, so UserCheck never starts while a request
				// is running.
				if(CNetworkRequest.isStatusConnecting) return;
				CSound.PlaySE(CSnddef.SE_OK);
				WebRequest.ResetDateline();

				//Touchでスリープしないようにする
				m_TapNgFilter.SetActive(true);

				// ユーザーデータをチェック
				CFile.MakeDirectory(CFile.EAccessType.Persisten, CGameDefine.SAVE_DATA_DIRECTORY);
				if(CGameWork.IsOptionDataExist(false) == true)	CGameWork.LoadOptionData(false);
				else											CGameWork.SaveOptionData(false);
				CScene.AddTask("UserCheck" , null );
				m_Seq = ESeq.UserCheck;
				break;
			case MenuBtnKey:
				CSound.PlaySE(CSnddef.SE_OK);
				m_MenuObj.SetActive(true);
				break;
			case CoopBtnKey:
				WebRequest.ResetDateline();
				CSound.PlaySE(CSnddef.SE_OK);
				CDeviceRecover.SceneSetting();
				break;
			case CacheClearBtnKey:
				CSound.PlaySE(CSnddef.SE_OK);
				CScene.AddTask("CacheClear", null);
				break;
			}
		}
		/// <summary>
		/// 各画面へ
		/// </summary>
		/// <returns></returns>
		IEnumerator _ContinueQuest()
		{
			// Picks the resume point stored in the continue data. Positions not listed here start
			// nothing.
			switch(CGameWork.m_SaveData.m_Header.m_Position) {
			case CContinueData.ContinuePosition.BtlStartAdv: {
					// Each server step is flagged in the save data and saved right after it
					// succeeds. A resume after an interruption then skips steps already done
					// instead of sending them again.
					if(!CGameWork.m_SaveData.m_bConditionCharacter) {
						yield return CHome.GetCondiitonCharacter4Battle();
						// On an error or mode change the coroutine stops without saving the flag,
						// so the step runs again on the next resume. The title sequence stays
						// idle.
						if(CNetworkRequest.isStatusError || CNetworkRequest.isModeChange) yield break;
						CGameWork.m_SaveData.m_bConditionCharacter = true;
						CGameWork.SaveContinueData(false);
					}
					if(!CGameWork.m_SaveData.m_bQuestSure) {
						// Wait for any running request first, so the quest request is not sent
						// over it.
						yield return new WaitWhile(() => { return CNetworkRequest.isStatusConnecting; });
						// おみくじ判定
						CNetworkRequest.ReqApiQuestSure();
						yield return new WaitWhile(() => { return CNetworkRequest.isStatusConnecting; });
						if(CNetworkRequest.isStatusError || CNetworkRequest.isModeChange) yield break;
						CGameWork.m_SaveData.m_bQuestSure = true;
						CGameWork.SaveContinueData(false);
					}

					CContinueStart.SceneSetting(CContinueData.ContinuePosition.BtlStartAdv);
				}
				break;
			case CContinueData.ContinuePosition.BtlEndAdv:
				CContinueStart.SceneSetting(CContinueData.ContinuePosition.BtlEndAdv);
				break;
			case CContinueData.ContinuePosition.Battle: {
					if(!CGameWork.m_SaveData.m_bConditionCharacter) {
						yield return CHome.GetCondiitonCharacter4Battle();
						if(CNetworkRequest.isStatusError || CNetworkRequest.isModeChange) yield break;
						CGameWork.m_SaveData.m_bConditionCharacter = true;
						CGameWork.SaveContinueData(false);
					}
					if(!CGameWork.m_SaveData.m_bQuestSure) {
						yield return new WaitWhile(() => { return CNetworkRequest.isStatusConnecting; });
						// おみくじ判定
						CNetworkRequest.ReqApiQuestSure();
						yield return new WaitWhile(() => { return CNetworkRequest.isStatusConnecting; });
						if(CNetworkRequest.isStatusError || CNetworkRequest.isModeChange) yield break;
						CGameWork.m_SaveData.m_bQuestSure = true;
						CGameWork.SaveContinueData(false);
					}

					_SetNextMode(NextMode.Battle);
				}
				break;
			}
		}

		/// <summary>
		/// シーン遷移設定
		/// </summary>
		/// <param name="i_NextMode"></param>
		void _SetNextMode( NextMode i_NextMode )
		{
			switch(i_NextMode) {
			case NextMode.Battle:
				CScene.SetMode("Battle");
				break;
			case NextMode.Download:
				// ダウンロード画面へ遷移する
				CShopBilling.m_bHasDataDownload = true;
				CScene.SetMode("Download");
				break;
			case NextMode.Tutorial:
				CHome.SceneSetting(CHome.TransType.Title_World);
				break;
			case NextMode.Home:
				CHome.SceneSetting(CHome.TransType.Title);
				break;
			}
		}

		/// <summary>
		/// ユーザIdを表示リストに挿入
		/// </summary>
		public static void SetDrawPlayerID()
		{
			m_Instance?._SetDrawPlayerID();
		}
		void _SetDrawPlayerID()
		{
			string userID = CNetworkRequest.GetPlayerID();
			var textUser = m_VersionTrans.Find("Text_IDNumber").GetComponent<TextMeshProUGUI>();
			// With no player id, the label is blanked rather than showing zeros.
			if(string.IsNullOrEmpty(userID)) {
				textUser.text = "";
				return;
			}else {
				// Pads to 10 digits, e.g. "12345" becomes "0000012345". Ids of 10 or more
				// characters are shown unchanged.
				textUser.text = userID.PadLeft(10, '0');
			}
		}

		#region menu
		const	string	Menu_TwitterBtnKey			= "Menu_TwitterBtnKey";
		const	string	Menu_OfficialHPBtnKey		= "Menu_OfficialHPBtnKey";
		const	string	Menu_InquiryBtnKey			= "Menu_InquiryBtnKey";
		const	string	Menu_CloseBtnKey			= "Menu_CloseBtnKey";
		GameObject		m_MenuObj					= null;

		/// <summary>
		/// メニューの初期化
		/// </summary>
		void SetMenuInit()
		{
			// The menu is built once, hidden, and shown or hidden again by the buttons. Its
			// buttons share m_BtnCtr with the title buttons.
			m_MenuObj = CResource.LoadPrefab("Window_Dialg_Menu.prefab", "Window_Dialg_Menu", m_MainTrans, UtDefine.EAssetBundleType.UI_Title);
			Transform menuOverlay		= m_MenuObj.transform;
			m_MenuObj.SetActive(false);

			// btn
			Transform trans				= menuOverlay.Find("window/Title_Menu_List/Btn_Twitter");
			m_BtnCtr.AddButton(Menu_TwitterBtnKey, trans.gameObject, _PushButtonMenu);
			trans						= menuOverlay.Find("window/Title_Menu_List/Btn_Official_HP");
			m_BtnCtr.AddButton(Menu_OfficialHPBtnKey, trans.gameObject, _PushButtonMenu);
			trans						= menuOverlay.Find("window/Title_Menu_List/Btn_Inquiry");
			m_BtnCtr.AddButton(Menu_InquiryBtnKey, trans.gameObject, _PushButtonMenu);
			trans						= menuOverlay.Find("window/button_close");
			m_BtnCtr.AddButton(Menu_CloseBtnKey, trans.gameObject, _PushButtonMenu);
		}
		/// <summary>
		/// メニュー ボタン
		/// </summary>
		/// <param name="i_Btn"></param>
		void _PushButtonMenu(CButton i_Btn)
		{
			switch(i_Btn.m_Key) {
			case Menu_TwitterBtnKey:	// ツイッター
				CSystem.OpenURL(DConstDef.GetString("twitter_url", ""));
				CSound.PlaySE(CSnddef.SE_OK);
				break;
			case Menu_OfficialHPBtnKey:	// 公式HP
				CSystem.OpenURL(DConstDef.GetString("official_url", ""));
				CSound.PlaySE(CSnddef.SE_OK);
				break;
			case Menu_InquiryBtnKey:	// お問い合わせ
				CHelpMainMenu.LaunchInquiryMail();
				CSound.PlaySE(CSnddef.SE_OK);
				break;
			case Menu_CloseBtnKey:		// ウィンドウを閉じる
				m_MenuObj.SetActive(false);
				CSound.PlaySE(10004);
				break;
			}
		}
		#endregion

		/// <summary>
		/// チュートリアル○○Adv||Battle からの復帰先
		/// </summary>
		/// <returns></returns>
		TotorialTrans CheckTutorial()
		{
			// The flags are checked in play order, and the first one not cleared decides the
			// result. None means every tutorial step up to "tutorial_dl_start" is cleared.
			TotorialTrans trans = TotorialTrans.None;

			//----------------------------------
			//チュートリアルの最初、ここからスタートすれば最初はチュートリアルから始める
			if(!CGameWork.IsTutorialClear("tutorial_start")){
				// すべてのチュートリアルが未終了のときコルーチン呼んでください。
				StartCoroutine(TutorialStartCoroutine());
				trans = TotorialTrans.FirstStart;
				return trans;
			}

			//戦闘前演出からの起動
			else if(!CGameWork.IsTutorialClear("tutorial_battle01_adv_before")){
				// Inside a tutorial battle stage, an interrupted session is resumed from its
				// continue data instead of starting that stage over.
				if(CGameWork.IsContinueDataExist(false) == true){
					// n回目のチュートリアルが中断してたらから始める
					StartCoroutine(ContinueLoadCoroutine());
					trans = TotorialTrans.Continue;
				}else{
					StartCoroutine(FirstStartCoroutine());
					trans = TotorialTrans.FirstStart;
				}
				return trans;
			}

			//通常戦闘からの起動
			else if(!CGameWork.IsTutorialClear("tutorial_battle01")){
				if(CGameWork.IsContinueDataExist(false) == true){
					// n回目のチュートリアルが中断してたらから始める
					StartCoroutine(ContinueLoadCoroutine());
					trans = TotorialTrans.Continue;
				}else{
					StartCoroutine(FirstBattleCoroutine());
					trans = TotorialTrans.FirstStart;
				}
				return trans;
			}
			//戦闘後演出からの起動
			else if(!CGameWork.IsTutorialClear("tutorial_battle01_adv_after")){
				if(CGameWork.IsContinueDataExist(false) == true){
					// n回目のチュートリアルが中断してたらから始める
					StartCoroutine(ContinueLoadCoroutine());
					trans = TotorialTrans.Continue;
				}else{
					StartCoroutine(FirstAfterAdvCoroutine());
					trans = TotorialTrans.FirstStart;
				}
				return trans;
			}

			//そしてワールドへ
			else if(!CGameWork.IsTutorialClear("tutorial_world_01")){
				// The World steps start no coroutine. They set the fixed quest and let the title
				// fade out to the tutorial world.
				trans = TotorialTrans.World;
				CTutorial.SetFixedBattleQuestID("tutorial_battle_01001");
				return trans;
			}

			//----------------------------------
			//2回目の戦闘、戦闘前演出からの起動
			else if(!CGameWork.IsTutorialClear("tutorial_battle_adv_before")){
				if(CGameWork.IsContinueDataExist(false) == true){
					// n回目のチュートリアルが中断してたらから始める
					StartCoroutine(ContinueLoadCoroutine());
					trans = TotorialTrans.Continue;
				}else{
					StartCoroutine(SecondStartCoroutine());
					trans = TotorialTrans.FirstStart;
				}
				return trans;
			}

			//通常戦闘からの起動
			else if(!CGameWork.IsTutorialClear("tutorial_battle")){
				if(CGameWork.IsContinueDataExist(false) == true){
					// n回目のチュートリアルが中断してたらから始める
					StartCoroutine(ContinueLoadCoroutine());
					trans = TotorialTrans.Continue;
				}else{
					StartCoroutine(SecondBattleCoroutine());
					trans = TotorialTrans.FirstStart;
				}
				return trans;
			}
			//戦闘後演出からの起動
			else if(!CGameWork.IsTutorialClear("tutorial_battle_adv_after")){
				if(CGameWork.IsContinueDataExist(false) == true){
					// n回目のチュートリアルが中断してたらから始める
					StartCoroutine(ContinueLoadCoroutine());
					trans = TotorialTrans.Continue;
				}else{
					StartCoroutine(SecondAfterAdvCoroutine());
					trans = TotorialTrans.FirstStart;
				}
				return trans;
			}

			//そしてワールドへ
			else if(!CGameWork.IsTutorialClear("tutorial_world_02")){
				trans = TotorialTrans.World;
				CTutorial.SetFixedBattleQuestID("tutorial_battle_02001");
				return trans;
			}

			//----------------------------------
			//3回目の戦闘、戦闘前演出からの起動
			else if(!CGameWork.IsTutorialClear("tutorial_battle02_adv_before")){
				if(CGameWork.IsContinueDataExist(false) == true){
					// n回目のチュートリアルが中断してたらから始める
					StartCoroutine(ContinueLoadCoroutine());
					trans = TotorialTrans.Continue;
				}else{
					StartCoroutine(ThirdStartCoroutine());
					trans = TotorialTrans.FirstStart;
				}
				return trans;
			}

			//通常戦闘からの起動
			else if(!CGameWork.IsTutorialClear("tutorial_battle02")){
				if(CGameWork.IsContinueDataExist(false) == true){
					// n回目のチュートリアルが中断してたらから始める
					StartCoroutine(ContinueLoadCoroutine());
					trans = TotorialTrans.Continue;
				}else{
					StartCoroutine(ThirdBattleCoroutine());
					trans = TotorialTrans.FirstStart;
				}
				return trans;
			}
			//戦闘後演出からの起動
			else if(!CGameWork.IsTutorialClear("tutorial_battle02_adv_after")){
				if(CGameWork.IsContinueDataExist(false) == true){
					// n回目のチュートリアルが中断してたらから始める
					StartCoroutine(ContinueLoadCoroutine());
					trans = TotorialTrans.Continue;
				}else{
					StartCoroutine(ThirdAfterAdvCoroutine());
					trans = TotorialTrans.FirstStart;
				}
				return trans;
			}
			//バトル3の後
			//常駐DL前お知らせ予約登録
			else if(!CGameWork.IsTutorialClear("tutorial_dl_start")) {
				trans = TotorialTrans.DLStartRegist;
				return trans;
			}

			return trans;
		}








		//チュートリアル用コルーチン-------------------------------------
		IEnumerator TutorialStartCoroutine()
		{
			//T0001
			CDialog dlg = new(
				CDialog.EType.UserString,
				DSystemMessage.GetMessage("M0012_02"),
				DSystemMessage.GetMessage("M0012_03"),
				null,
				DSystemMessage.GetMessage("M0012_04"),
				DSystemMessage.GetMessage("M0012_05")
				);

			// The coroutine waits while m_SelectBtn is -1, which means no button has been chosen
			// yet.
			yield return new WaitWhile(() => { 
				return dlg.m_SelectBtn == -1; 
			});
			// Choosing 5 runs the skip path, which flags the tutorial as skipped and refreshes the
			// tutorial list. Only this path sets m_bTutorialSkip. Any value other than 5 or 6 ends
			// with nothing done.
			if(dlg.m_SelectBtn == 5) {
				CSound.PlaySE(CSnddef.SE_OK);
				//スキップ
				yield return new WaitWhile(() => {
					return CNetworkRequest.isStatusConnecting;
				});
				CNetworkRequest.ReqApiTutorialSkip();
				yield return new WaitWhile(() => {
					return CNetworkRequest.isStatusConnecting;
				});
				CNetworkRequest.ReqApiTutorialList();
				yield return new WaitWhile(() => {
					return CNetworkRequest.isStatusConnecting;
				});
				m_bTutorialSkip = true;
				yield break;
			} else if(dlg.m_SelectBtn == 6) {
				//Tutorial開始
				CSound.PlaySE(10001);

				//TutorialStart進んだ登録
				yield return new WaitWhile(() => {
					return CNetworkRequest.isStatusConnecting;
				});
				// "tutorial_start" is registered before the first battle begins, so on a later
				// launch CheckTutorial goes on to the next step.
				CNetworkRequest.ReqApiTutorialRegister("tutorial_start");
				yield return new WaitWhile(() => {
					return CNetworkRequest.isStatusConnecting;
				});

				//------------------------------
				yield return FirstStartCoroutine();//ゴール->Battle
				yield break;
			}

			yield break;
		}

		//１回目の場合-------------------------
		IEnumerator FirstStartCoroutine()
		{
			yield return CTutorial.FixedBattleStart("tutorial_battle_01001");
			// The Start and Battle variants differ only in the last argument passed to
			// SetBattleSceneData.
			yield return CHome.SetBattleSceneData(-1, true, false, true, false);
		}
		IEnumerator FirstBattleCoroutine()
		{
			yield return CTutorial.FixedBattleStart("tutorial_battle_01001");
			yield return CHome.SetBattleSceneData(-1, true, false, true, true);
		}
		IEnumerator FirstAfterAdvCoroutine()
		{
			var prom = CTutorial.BattleAfterAdvStart("tutorial_battle_01001");
			yield return prom;
			// After the post-battle story, battle end processing runs on the stored battle id.
			CPlayCallAdv.BattleEnd(CGameWork.m_BattleData.m_BtlID, true);
		}

		//2回目の場合-------------------------
		IEnumerator SecondStartCoroutine()
		{
			yield return CTutorial.FixedBattleStart("tutorial_battle_02001");
			yield return CHome.SetBattleSceneData(-1, true, false, true, false);
		}
		IEnumerator SecondBattleCoroutine()
		{
			yield return CTutorial.FixedBattleStart("tutorial_battle_02001");
			yield return CHome.SetBattleSceneData(-1, true, false, true, true);
		}
		IEnumerator SecondAfterAdvCoroutine()
		{
			var prom = CTutorial.BattleAfterAdvStart("tutorial_battle_02001");
			yield return prom;
			CPlayCallAdv.BattleEnd(CGameWork.m_BattleData.m_BtlID, true);
		}


		//3回目の場合-------------------------
		IEnumerator ThirdStartCoroutine()
		{
			yield return CTutorial.FixedBattleStart("tutorial_battle_03001");
			yield return CHome.SetBattleSceneData(-1, true, false, true, false);
		}
		IEnumerator ThirdBattleCoroutine()
		{
			yield return CTutorial.FixedBattleStart("tutorial_battle_03001");
			yield return CHome.SetBattleSceneData(-1, true, false, true, true);
		}
		IEnumerator ThirdAfterAdvCoroutine()
		{
			var prom = CTutorial.BattleAfterAdvStart("tutorial_battle_03001");
			yield return prom;
			CPlayCallAdv.BattleEnd(CGameWork.m_BattleData.m_BtlID, true);
		}

		//プレイデータロード
		IEnumerator ContinueLoadCoroutine()
		{
			//処理前暗転
			CGameWork.LoadContinueData(false);
			// The continue data is loaded first, then the screen fades to black and the fade must
			// finish before _ContinueQuest reads the stored position.
			CFade.FadeOut(new Color(0, 0, 0, 1), 0.5f);
			yield return new WaitWhile(() => { return !CFade.IsEnd();});

			//データ内容から行先が変わる
			yield return _ContinueQuest();
		}
	}
}
