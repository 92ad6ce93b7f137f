/*
 * Drives the home screen's mode transitions as a static state machine with one base mode, a stack
 * of sub-modes layered over it, and a pending handle for the next change. SetNextMode, AddSubMode
 * and DelSubMode record the target, callbacks and flags, then start a coroutine on
 * CHome.m_Instance. That coroutine fades to black, runs FadeOutAfter, swaps scenes using the
 * m_ModeInfo table and fades back in. m_CorotineExe blocks new requests until the running
 * transition clears it, and the coroutines read m_Flag, the callback fields and
 * m_ExeSubModeLoading as shared state. Initialize must run first to create the handles and set
 * FADE_TIME.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Galvarex.Game;
using Galvarex.Adv;

namespace Galvarex.Home
{
	/* ------------------------------------------------------------
		画面遷移
	 */
	public class CHomeMode
	{
		// フェード用時間
		public static int FADE_TIME;

		// シーン管理クラスの作り直し
		// ・サブシーンを使用しないで、サブ画面は完全に別物表示（一応戻れる
		// ・その関係で、一旦 シーン再生成 を入れる

		// Modeの種類
		public enum EMode
		{
			/// <summary>
			/// Index 0 of m_ModeInfo; _ClearMode skips handlers in this mode, so a None handler
			/// owns no scenes.
			/// </summary>
			None,						// 無し（ホーム以外の画面)
			Top,						// トップ
			Party,						// クエストセットメニュー
			CharacterSelect,			// ユニットキャラクター選択
			FragmentSelect,				// ギフト選択
			WorldMap,					// クエスト
			Support,					// サポーター一覧
			SupportSet,					// サポーターセットメニュー
			Preparation,				// 助力申請
			/// <summary>
			/// Handled specially in FadeOut: instead of loading a home scene, every mode is cleared
			/// and CHome.GoBattleSceneSetting is called.
			/// </summary>
			BattleStart,				// バトルスタート（ホーム以外の画面）
			FriendList,					// フレンド
			Mission,					// ミッション
			Gacha,						// 召喚
			GachaSequence,				// 召喚演出
			Library,					// 図鑑
			ItemList,					// 所持アイテム
			PresentBox,					// プレゼントBOX
			HeroFragment,				// 英雄の紋章
			GameSetting,				// ゲーム設定
			PlayerProfile,				// プレイヤープロフィール
			Information,				// お知らせ
			APRecovery,					// APたま使用
			CharacterEnhancement,		// キャラ強化
			SkillEnhancement,			// キャラスキル強化
			Rebuild,					// 再誕
			Extension,					// タイムリミット拡張
			CharacterDetail,			// キャラ詳細
			FragmentEnhancement,		// 武具強化
			FragmentDetail,				// 武具詳細
			ShopBilling,				// 課金ショップ
			ShopExchange,				// 交換所
			FragmentSell,				// 武具売却
			Search,						// 検索
			LoginBonus,					// ログインボーナス
			DeviceRegister,				// デバイス登録
			Help,						// ヘルプ
			SerialCode,					// シリアルコード
			EventMain,					// イベントメインメニュー

			/// <summary>
			/// m_ModeInfo is indexed by (int)EMode, so it must hold exactly one entry per value
			/// before this one, in the same order.
			/// </summary>
			_Max,						// 最大数
		};
		public enum EStatus
		{
			None,
			BackTitle,
		};
		/// <summary>
		/// Passed to every coroutine callback; after a fade-out callback in FadeOutAfter,
		/// m_ChangeNextMode is read back so the callback can redirect a pending change.
		/// </summary>
		public class CParamater
		{
			public CHomeMode.EStatus m_Status;
			public CHomeMode.EMode m_ChangeNextMode;

			public CParamater()
			{
				m_Status = CHomeMode.EStatus.None;
				m_ChangeNextMode = CHomeMode.EMode.None;
			}
		};

		// モード変更の種類
		public enum ModeTransType
		{
			// 通常のモード変更
			Change = 0,

			// サブモードの削除時に、前サブモードに戻る
			DelSub,
		};

		// フェードアウト終了時のコールバック
		public delegate void ModeChangeCallBack();
		/// <summary>
		/// Coroutine callbacks are run with yield return, so the transition waits for them to
		/// finish before it continues.
		/// </summary>
		public delegate IEnumerator ModeChangeCallBack_Coroutine(CParamater i_Status);

		/* -----------------------------------
			モード情報
		*/
		public class CModeInfo
		{
			/* 生成するシーン */
			public string m_Name;

			/* ロードタスク */
			public string[] m_LoadTask;

			/* 削除時一緒に削除して欲しいタスク（メニュー以外のタスク） */
			public string[] m_RemoveTask;

			/* 表示キャンバスフラグ */
			public int m_HomeActiveCanvas;

			/* フッター種類 */
			public int m_NgFooter;
		};
		/// <summary>
		/// Looked up by (int)EMode. m_Name is the scene added with CScene.AddTask and deleted on
		/// clear, m_LoadTask scenes are added after it one frame apart, and m_RemoveTask scenes are
		/// deleted with it if they exist. The four CharacterEnhancement entries fill the slots for
		/// CharacterEnhancement, SkillEnhancement, Rebuild and Extension, which all load the same
		/// scene.
		/// </summary>
		public static CModeInfo[] m_ModeInfo = new CModeInfo[] {
			// 無し
			new CModeInfo() {
				m_Name = "",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 0,
				m_NgFooter = 0,
			},
			// トップ 
			new CModeInfo() {
				m_Name = "HomeTop",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 63,
				m_NgFooter = 1,
			},
			// クエストセット
			new CModeInfo() {
				m_Name = "HomeParty",
				m_LoadTask = new string[] { "HomePartySetting", },
				m_RemoveTask = new string[] { "HomePartySetting", },
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// ユニットキャラクター選択
			new CModeInfo() {
				m_Name = "HomeCharacterSelect",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// ギフト選択
			new CModeInfo() {
				m_Name = "HomeFragmentSelect",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// クエスト
			new CModeInfo() {
				m_Name = "HomeWorldMap",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 26,
				m_NgFooter = 0,
			},
			// サポーター一覧
			new CModeInfo() {
				m_Name = "HomeSupport",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// サポーターセット
			new CModeInfo() {
				m_Name = "HomeSupportSet",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// 助力申請
			new CModeInfo() {
				m_Name = "HomePreparation",
				m_LoadTask = new string[] { "HomePartySetting", },
				m_RemoveTask = new string[] { "HomePartySetting", },
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// バトルスタート
			new CModeInfo() {
				m_Name = "",
				m_LoadTask = null,
				m_HomeActiveCanvas = 0,
				m_NgFooter = 0,
			},
			// フレンド
			new CModeInfo() {
				m_Name = "FriendList",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// ミッション
			new CModeInfo() {
				m_Name = "Mission",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 25,
				m_NgFooter = 0,
			},
			// ガチャメニュー
			new CModeInfo() {
				m_Name = "GachaMenu",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = CHomeMode.FLAG_MOMENT_FADEOUT,
			},
			// ガチャシーケンス
			new CModeInfo() {
				m_Name = "GachaSequence",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 0,
				m_NgFooter = CHomeMode.FLAG_MOMENT_FADEOUT,
			},
			// 図鑑
			new CModeInfo() {
				m_Name = "Library",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// 所持アイテム
			new CModeInfo() {
				m_Name = "ItemList",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// プレゼントボックス
			new CModeInfo() {
				m_Name = "PresentBox",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 25,
				m_NgFooter = 0,
			},
			// 英雄の紋章
			new CModeInfo() {
				m_Name = "HeroFragment",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// ゲーム設定
			new CModeInfo() {
				m_Name = "GameSetting",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// プレイヤープロフィール
			new CModeInfo() {
				m_Name = "PlayerProfile",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 25,
				m_NgFooter = 0,
			},
			// お知らせ
			new CModeInfo() {
				m_Name = "Information",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 25,
				m_NgFooter = 0,
			},
			// APたま
			new CModeInfo() {
				m_Name = "APRecovery",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 25,
				m_NgFooter = 0,
			},
			// キャラ強化
			// キャラスキル強化
			// キャラ再誕
			// キャラ拡張
			new CModeInfo() {
				m_Name = "CharacterEnhancement",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			new CModeInfo() {
				m_Name = "CharacterEnhancement",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			new CModeInfo() {
				m_Name = "CharacterEnhancement",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			new CModeInfo() {
				m_Name = "CharacterEnhancement",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// キャラ詳細
			new CModeInfo() {
				m_Name = "CharacterDetail",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// ギフト強化
			new CModeInfo() {
				m_Name = "FragmentEnhancement",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// ギフト詳細
			new CModeInfo() {
				m_Name = "FragmentDetail",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// 課金ショップ
			new CModeInfo() {
				m_Name = "ShopBilling",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// 交換所
			new CModeInfo() {
				m_Name = "ShopExchange",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// ギフトの売却
			new CModeInfo() {
				m_Name = "FragmentSell",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// 検索
			new CModeInfo() {
				m_Name = "Search",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
			// ログインボーナス
			new CModeInfo() {
				m_Name = "LoginBonus",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 0,
				m_NgFooter = 0,
			},
			// デバイス登録
			new CModeInfo() {
				m_Name = "DeviceRegister",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 1,
				m_NgFooter = 0,
			},
			// ヘルプ
			new CModeInfo() {
				m_Name = "Help",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 25,
				m_NgFooter = 0,
			},
			// シリアルコード入力
			new CModeInfo() {
				m_Name = "SerialCode",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 25,
				m_NgFooter = 0,
			},
			// イベント
			new CModeInfo() {
				m_Name = "EventMain",
				m_LoadTask = null,
				m_RemoveTask = null,
				m_HomeActiveCanvas = 24,
				m_NgFooter = 0,
			},
		};

		// モード変更時に強制削除するシーン
		static private string[] ModeChangeDeleteScene = new string[] {
			"HomeIllustTask",
			"SerialCodeReceiveDlg",
			"SerialCodeRewardList",
			"FragmentOverDialog",
			"APRecovery",
		};

		/* コールバック関数 */
		static private ModeChangeCallBack m_FadeOutEndCallBack = null;
		/// <summary>
		/// Run in FadeOutAfter after the menus close. Each accepted request overwrites both the
		/// plain and the coroutine slot, so only the callbacks passed to the latest accepted call
		/// run.
		/// </summary>
		static private ModeChangeCallBack_Coroutine m_FadeOutEndCallBack_Coroutine = null;

		/// <summary>
		/// Run in FadeIn after the new scene and its load tasks are added but before the fade-in.
		/// SetNextMode clears them, so only AddSubMode supplies them.
		/// </summary>
		static private ModeChangeCallBack m_FadeInPrevCallBack = null;
		static private ModeChangeCallBack_Coroutine m_FadeInPrevCallBack_Coroutine = null;

		/* モードハンドル */
		public class CHandler
		{
			/// <summary>
			/// The mode, plus the handle number returned to the caller that requested it.
			/// </summary>
			public CHomeMode.EMode m_Mode;
			public int m_Counter;

			/// <summary>
			/// Run by DelSubMode_Fade when the sub-mode above this handler is removed and this
			/// handler becomes the top again.
			/// </summary>
			public CHomeMode.ModeChangeCallBack m_ReturnCallBack;
			public CHomeMode.ModeChangeCallBack_Coroutine m_ReturnCallBack_Coroutine;

			public CHandler()
			{
				m_Mode = CHomeMode.EMode.None;
				m_Counter = 0;
				m_ReturnCallBack = null;
				m_ReturnCallBack_Coroutine = null;
			}
		};

		/// <summary>
		/// Base mode beneath the sub-mode stack; its scene stays loaded while sub-modes are shown
		/// over it.
		/// </summary>
		static private CHandler m_NowMode = null;		// 現在のモード
		/// <summary>
		/// Target of SetNextMode; FadeIn copies it into m_NowMode and then resets it to None.
		/// </summary>
		static private CHandler m_NextMode = null;		// 今回かえたいモード

		/// <summary>
		/// Held here until FadeIn pushes it onto m_SubMode, so GetNowMode keeps reporting the old
		/// top during the fade-out.
		/// </summary>
		static private CHandler m_AddSubMode = null;    // 追加したいモード
		/// <summary>
		/// The last element is the visible mode and the first one removed by DelSubMode.
		/// </summary>
		static private List<CHandler> m_SubMode = new List<CHandler>();		// サブモード

		/* コルーチン実行中フラグ */
		public static bool m_CorotineExe = false;
		/// <summary>
		/// True from an accepted AddSubMode until its FadeIn ends; while it is set, FadeOut and
		/// FadeIn take the sub-mode path.
		/// </summary>
		static private bool m_ExeSubModeLoading = false;

		/* モードハンドルカウンタ */
		static int m_ModeHandleCounter = 0;

		/* フラグ（ビット演算で全部入り） */
		static int m_Flag = 0;
		/// <summary>
		/// Bits for m_Flag, combined with |, and each request replaces m_Flag as a whole. Example:
		/// FLAG_NOFADEOUT | FLAG_NO_BGM_CHANGE is 4 | 32 = 36, which skips the fade-out and keeps
		/// the BGM when FadeIn runs. The two menu bits are checked only on a normal FadeIn, and
		/// MENU_OPEN wins if both are set.
		/// </summary>
		public const int FLAG_MODE_CHANGE_MENU_OPEN = (1<<0);
		public const int FLAG_MODE_CHANGE_QUEST_OPEN = (1<<1);
		public const int FLAG_NOFADEOUT = (1<<2);					// フェードアウト無し
		public const int FLAG_NOFADEIN = (1 << 3);                  // フェードイン無し
		/// <summary>
		/// Only shortens the fade-out to 0; the fade-in still uses FADE_TIME.
		/// </summary>
		public const int FLAG_MOMENT_FADEOUT = (1<<4);              // 一瞬フェードアウト（フェード中以外見せてはいけないものが出るとき）
		public const int FLAG_NO_BGM_CHANGE = (1 << 5);				// BGM切り替え無し
		/// <summary>
		/// Read in FadeOutAfter; when set, CHome.SubMenuClose is skipped but CHome.MenuClose still
		/// runs.
		/// </summary>
		public const int FLAG_SUB_MENU_CLOSE_NG = (1 << 6);				// サブメニューを閉じない

		/// <summary>
		/// Starts a fresh session without a busy check, resetting the handles, stack, counter and
		/// flags. The first mode is placed in m_NextMode so that InitCoroutine's FadeIn switches
		/// into it on the normal path. Example: if GetFps returns 60, FADE_TIME is 20; integer
		/// division gives 16 for 50.
		/// </summary>
		static public void Initialize( EMode i_Mode, ModeChangeCallBack_Coroutine i_CallBack_Coroutine, int i_Flag = 0)
		{
			// フェード用時間初期化
			FADE_TIME = SelbeDex.CSystem.GetFps() / 3;

			// Handle 1 belongs to the initial mode, so the first accepted SetNextMode or
			// AddSubMode returns 2.
			m_ModeHandleCounter = 1;
			m_NowMode = new CHandler();
			m_NextMode = new CHandler();
			m_NextMode.m_Mode = i_Mode;
			m_NextMode.m_Counter = m_ModeHandleCounter;

			// 初期化なのでサブモードは空とする
			m_SubMode.Clear();

			// コルーチン実行中フラグ
			m_CorotineExe = false;
			m_ExeSubModeLoading = false;

			// フラグ代入
			m_Flag = i_Flag;

			// 画面へったくれの状況を作らないように、初期化処理前に黒画面にしておく

			// f画面を真っ暗に（フレーム制御）
			CFade.FadeOut(
				new Color(0, 0, 0, 1),
				0
			);

			// コルーチン起動		
			SelbeDex.CSystem.CoroutineStart(InitCoroutine(i_CallBack_Coroutine));
		}

		/// <summary>
		/// Runs the caller's setup coroutine while the screen is already black, then starts FadeIn,
		/// which reads m_NextMode, loads the first mode's scenes and fades in.
		/// </summary>
		static private IEnumerator InitCoroutine(ModeChangeCallBack_Coroutine i_CallBack_Coroutine)
		{
			// 中核を担う特殊なメニュー等の作成を行う
			if (i_CallBack_Coroutine != null)
			{
				CParamater param = new CParamater();
				yield return i_CallBack_Coroutine(param);
			}

			// フェードイン
			IEnumerator func = FadeIn();
			// The busy flag is set only after this start and is cleared when FadeIn ends, so
			// requests are not blocked while the setup callback above runs.
			CHome.m_Instance.StartCoroutine(func);

			// コルーチン実行中フラグ
			m_CorotineExe = true;
		}

		/* ---------------------------------
			モード変更（その場での置き換え・戻れない）
		 */
		static public int SetNextMode(EMode i_Next) { return _SetNextMode(i_Next, null, null, 0); }
		static public int SetNextMode(EMode i_Next, int i_Flag) { return _SetNextMode(i_Next, null, null, i_Flag); }
		static public int SetNextMode(EMode i_Next, ModeChangeCallBack i_FadeOutEndCallBack) { return _SetNextMode(i_Next, i_FadeOutEndCallBack, null, 0); }
		static public int SetNextMode(EMode i_Next, ModeChangeCallBack i_FadeOutEndCallBack, int i_Flag) { return _SetNextMode(i_Next, i_FadeOutEndCallBack, null, i_Flag); }
		static public int SetNextMode(EMode i_Next, ModeChangeCallBack_Coroutine i_FadeOutEndCallBack) { return _SetNextMode(i_Next, null, i_FadeOutEndCallBack, 0); }
		static public int SetNextMode(EMode i_Next, ModeChangeCallBack_Coroutine i_FadeOutEndCallBack, int i_Flag) { return _SetNextMode(i_Next, null, i_FadeOutEndCallBack, i_Flag); }

		/// <summary>
		/// Accepts a replacing change only when no transition is running and returns the new
		/// handle; when busy it returns -1 and changes no state. FadeIn later clears the base mode
		/// and every sub-mode, so nothing can be returned to. Both fade-in-prev callbacks are
		/// cleared because this path takes none.
		/// </summary>
		static private int _SetNextMode(EMode i_Next, ModeChangeCallBack i_FadeOutEndCallBack, ModeChangeCallBack_Coroutine i_FadeOutEndCallBack_Coroutine, int i_Flag)
		{
			if (m_CorotineExe == false)
			{
				// The counter advances only for accepted requests.
				m_ModeHandleCounter++;

				// フラグ代入
				m_Flag = i_Flag;

				// モードチェンジ
				m_NextMode.m_Mode = i_Next;
				m_NextMode.m_Counter = m_ModeHandleCounter;

				m_FadeOutEndCallBack = i_FadeOutEndCallBack;
				m_FadeOutEndCallBack_Coroutine = i_FadeOutEndCallBack_Coroutine;
				m_FadeInPrevCallBack = null;
				m_FadeInPrevCallBack_Coroutine = null;

				// ボイス停止処理
				if (CAdv.IsPlaying() == true)
				{
					// Adv voice is stopped at request time, before the fade starts; FadeOutAfter
					// stops game voices after the fade.
					CAdv.CharaStop();
				}

				// 開始
				IEnumerator func = FadeOut();
				CHome.m_Instance.StartCoroutine(func);

				// コルーチン実行中フラグ
				m_CorotineExe = true;

				// Example: after Initialize the counter is 1, so this returns 2. A second call
				// made before FadeIn finishes returns -1 and leaves the counter at 2.
				return m_NextMode.m_Counter;
			}

			return -1;
		}


		/// <summary>
		/// Reports the visible mode: the top sub-mode if there is one, else the base mode, and None
		/// before Initialize. During an AddSubMode fade-out the new sub-mode is not yet counted.
		/// </summary>
		static public EMode GetNowMode()
		{
			if (m_NowMode == null)
			{
				return EMode.None;
			}

			if (m_SubMode.Count != 0)
			{
				return m_SubMode[m_SubMode.Count - 1].m_Mode;
			}
			else
			{
				return m_NowMode.m_Mode;
			}
		}


		/* ---------------------------------
			モード追加（追加したモードから戻すことが出来る）
		 */
		static public int AddSubMode(EMode i_AddSubMode , int i_Flag = 0)
		{
			// This overload passes no callbacks, but it still overwrites the current top's return
			// callbacks with null.
			return _AddSubMode(i_AddSubMode, null, null, null, null, null, null, i_Flag);
		}

		static public int AddSubMode(
			EMode i_AddSubMode,
			ModeChangeCallBack i_FadeOutEndCallBack,
			ModeChangeCallBack i_FadeInPrevCallBack,
			ModeChangeCallBack i_ReturnCallBack ,
			int i_Flag = 0)
		{
			return _AddSubMode(i_AddSubMode, i_FadeOutEndCallBack , null, i_FadeInPrevCallBack, null , i_ReturnCallBack, null, i_Flag);
		}

		static public int AddSubMode(
			EMode i_AddSubMode,
			ModeChangeCallBack_Coroutine i_FadeOutEndCallBack,
			ModeChangeCallBack_Coroutine i_FadeInPrevCallBack,
			ModeChangeCallBack_Coroutine i_ReturnCallBack,
			int i_Flag = 0)
		{
			return _AddSubMode(i_AddSubMode, null, i_FadeOutEndCallBack, null, i_FadeInPrevCallBack, null, i_ReturnCallBack, i_Flag);
		}

		/// <summary>
		/// Layers a mode over the current one. The return callbacks are stored on the current top,
		/// which is the stack's last element or m_NowMode, so they run when this new sub-mode is
		/// later removed. The new handler waits in m_AddSubMode instead of the stack, and FadeIn
		/// pushes it after the fade-out. Returns the handle, or -1 if a transition is running.
		/// </summary>
		static private int _AddSubMode(
			EMode i_AddSubMode,
			ModeChangeCallBack i_FadeOutEndCallBack,
			ModeChangeCallBack_Coroutine i_FadeOutEndCallBack_Coroutine,
			ModeChangeCallBack i_FadeInPrevCallBack,
			ModeChangeCallBack_Coroutine i_FadeInPrevCallBack_Coroutine,
			ModeChangeCallBack i_ReturnCallBack,
			ModeChangeCallBack_Coroutine i_ReturnCallBack_Coroutine,
			int i_Flag
		)
		{
			if( m_CorotineExe == false )
			{
				// 戻りCallBack記録
				_SetNowModeReturnCallBack(i_ReturnCallBack, i_ReturnCallBack_Coroutine);

				m_ModeHandleCounter++;

				// 次のハンドル作成（サブモードではあるけど、すぐに本モードとして使われる可能性があるので m_SubMode には積まず一旦保管しておく）
				m_AddSubMode = new CHandler();
				m_AddSubMode.m_Mode = i_AddSubMode;
				m_AddSubMode.m_Counter = m_ModeHandleCounter;

				m_FadeOutEndCallBack = i_FadeOutEndCallBack;
				m_FadeOutEndCallBack_Coroutine = i_FadeOutEndCallBack_Coroutine;
				m_FadeInPrevCallBack = i_FadeInPrevCallBack;
				m_FadeInPrevCallBack_Coroutine = i_FadeInPrevCallBack_Coroutine;

				// フラグ代入
				m_Flag = i_Flag;

				// 開始
				IEnumerator func = FadeOut();
				CHome.m_Instance.StartCoroutine(func);

				// コルーチン実行中フラグ（背景表示を変える処理は、作成後）
				m_CorotineExe = true;
				// Makes FadeOut skip the network sends and the BattleStart handling, and makes
				// FadeIn push m_AddSubMode instead of replacing m_NowMode.
				m_ExeSubModeLoading = true;

				return m_AddSubMode.m_Counter;
			}

			return -1;
		}


		/* ---------------------------------
			追加したモードから戻す
		 */
		static public void DelSubMode(int i_Flag = 0)
		{
			_DelSubMode(null, null, i_Flag);
		}

		static public void DelSubMode(ModeChangeCallBack i_FadeOutEndCallBack, int i_Flag = 0)
		{
			_DelSubMode(i_FadeOutEndCallBack, null, i_Flag);
		}

		static public void DelSubMode(ModeChangeCallBack_Coroutine i_FadeOutEndCallBack, int i_Flag = 0)
		{
			_DelSubMode(null, i_FadeOutEndCallBack, i_Flag);
		}

		/// <summary>
		/// Removes the top sub-mode. If a transition is running or the stack is empty it does
		/// nothing and reports nothing, so m_SubMode is never empty when DelSubMode_Fade starts.
		/// The fade-in-prev callbacks are not reset here because DelSubMode_Fade does not read
		/// them.
		/// </summary>
		static private void _DelSubMode(ModeChangeCallBack i_FadeOutEndCallBack, ModeChangeCallBack_Coroutine i_FadeOutEndCallBack_Coroutine, int i_Flag)
		{
			if( m_CorotineExe == false && m_SubMode.Count > 0 )
			{
				m_FadeOutEndCallBack = i_FadeOutEndCallBack;
				m_FadeOutEndCallBack_Coroutine = i_FadeOutEndCallBack_Coroutine;

				// フラグ代入
				m_Flag = i_Flag;

				// 開始
				IEnumerator func = DelSubMode_Fade();
				CHome.m_Instance.StartCoroutine(func);

				// コルーチン実行中フラグ（背景表示を変える処理は、作成後）
				m_CorotineExe = true;
			}
		}


		/* ---------------------------------
			戻り時のコールバック設定
		 */
		static public void SetNowModeReturnCallBack(ModeChangeCallBack i_ReturnCallBack)
		{
			_SetNowModeReturnCallBack(i_ReturnCallBack, null);
		}

		static public void SetNowModeReturnCallBack(ModeChangeCallBack_Coroutine i_ReturnCallBack)
		{
			_SetNowModeReturnCallBack(null, i_ReturnCallBack);
		}

		/// <summary>
		/// Writes both callback slots, so the form not given is cleared. Example: at Top with an
		/// empty stack, AddSubMode(Mission, ..., ret) stores ret on m_NowMode; a later DelSubMode
		/// removes Mission, finds m_NowMode as the new top and runs ret.
		/// </summary>
		static private void _SetNowModeReturnCallBack(ModeChangeCallBack i_ReturnCallBack, ModeChangeCallBack_Coroutine i_ReturnCallBack_Coroutine)
		{
			if( m_SubMode.Count != 0 )
			{
				// サブモード実行中にサブモードを呼ぶと、このルートに来る
				// サブモード→サブモード
				m_SubMode[m_SubMode.Count - 1].m_ReturnCallBack = i_ReturnCallBack;
				m_SubMode[m_SubMode.Count - 1].m_ReturnCallBack_Coroutine = i_ReturnCallBack_Coroutine;
			}
			else
			{
				// 本モード→サブモード
				m_NowMode.m_ReturnCallBack = i_ReturnCallBack;
				m_NowMode.m_ReturnCallBack_Coroutine = i_ReturnCallBack_Coroutine;
			}
		}


		/* コルーチン----------------------------------------------------------------------------------------------------------------------
		*/

		/* ---------------------------------
			フェードアウト
		*/
		static private IEnumerator FadeOut()
		{
			// Shared fade-out for SetNextMode and AddSubMode; it lasts FADE_TIME unless
			// FLAG_MOMENT_FADEOUT makes it 0.
			if ((m_Flag & FLAG_NOFADEOUT) == 0)
			{
				// 画面を暗く
				CFade.FadeOutFrame(
					new Color(0, 0, 0, 1),
					(m_Flag & FLAG_MOMENT_FADEOUT) == 0 ? FADE_TIME : 0
				);

				// 1フレーム目をスキップしないと、画面が暗くなっていない
				yield return null;

				// Checks CFade.IsEnd each frame until the fade has finished.
				yield return new WaitWhile(() => !CFade.IsEnd());
			}

			// ビルド中のものを停止させるのはここが正しい
			if ( m_ExeSubModeLoading == false )
			{
				// On this path no FadeIn is started, so m_CorotineExe stays true and m_NextMode
				// keeps BattleStart after this coroutine ends.
				if (m_NextMode.m_Mode == EMode.BattleStart)
				{
					// バトルスタート
					_ClearModeAll();

					// バトルに戻った時、ホーム空間のシーンがあると重なってしまうので除外
					m_NowMode.m_Mode = EMode.None;

					CHome.GoBattleSceneSetting(false);
				}
				else
				{
					// Read before any clear, so it is the top sub-mode if one is shown, and only
					// that screen's data is sent. Example: FragmentDetail over Party sends only
					// CFragmentDetail's request.
					EMode a_currentMode = GetNowMode();
					if (a_currentMode == EMode.Party || a_currentMode == EMode.Preparation)
					{
						// パーティの情報を送信
						yield return CHomePartySetting.SetNetworkRequest();
					}
					else if (a_currentMode == EMode.SupportSet)
					{
						// サポーターの情報を送信
						yield return CHomeSupportSet.SetNetworkRequest();
					}
					else if (a_currentMode == EMode.FragmentDetail)
					{
						// 武具詳細
						yield return CFragmentDetail.SetNetworkRequest();

					}
					else if (a_currentMode == EMode.FragmentSelect)
					{
						// ギフト選択
						yield return CHomeFragmentSelect.SetNetworkRequest();
					}
					else if (a_currentMode == EMode.FragmentEnhancement)
					{
						// 強化
						yield return CFragmentList.SetNetworkRequest();
						// Enhancement sends two requests in sequence, the list first and then the
						// material selection.
						yield return CFragmentMaterialSelect.SetNetworkRequest();
					}
					else if (a_currentMode == EMode.FragmentSell)
					{
						// ギフト売却
						yield return CFragmentSellList.SetNetworkRequest();
					}
					else if (a_currentMode == EMode.CharacterDetail)
					{
						// キャラクター詳細
						yield return CCharacterDetail.SetNetworkRequest();
					}


					// Closes menus and runs the fade-out callbacks, which may redirect m_NextMode
					// before FadeIn reads it.
					yield return FadeOutAfter();

					// フェードイン
					IEnumerator func = FadeIn();
					CHome.m_Instance.StartCoroutine(func);
				}
			}
			else
			{
				// サブモードのロード中にもう一回サブモードのロードをしようとしているので置き換える

				yield return FadeOutAfter();

				// フェードイン
				IEnumerator func = FadeIn();
				// Sub-mode path: the base mode and the stack stay loaded and no network request is
				// sent.
				CHome.m_Instance.StartCoroutine(func);
			}
		}

		/* ---------------------------------
			フェードメイン処理
		*/
		static private IEnumerator FadeOutAfter()
		{
			// 目的コルーチンを動かす前にメニューを閉じておいてあげる
			CHome.MenuClose(true);
			if ((m_Flag & FLAG_SUB_MENU_CLOSE_NG) == 0)
			{
				CHome.SubMenuClose(true);
			}

			// 前回のものをクリアする
			CHome.ResetDrawPriority();

			// メニューボタンを初期位置に移動
			CHome.ResetMenuBtnPosition();

			// ボイス停止処理
			CGameVoice.StopAll();

			// The plain callback runs before the coroutine one when both are set; the public
			// overloads pass only one of them.
			if (m_FadeOutEndCallBack != null)
			{
				m_FadeOutEndCallBack();
			}

			if (m_FadeOutEndCallBack_Coroutine != null)
			{
				CParamater param = new CParamater();
				yield return m_FadeOutEndCallBack_Coroutine(param);

				// 戻り行き先をチェンジ
				if ( param.m_ChangeNextMode != EMode.None )
				{
					// The redirect affects only the normal change path, because FadeIn reads
					// m_NextMode only when it is not loading a sub-mode.
					m_NextMode.m_Mode = param.m_ChangeNextMode;

					// ホームに戻ってくる時、シーンを組み立てなおさせる
					if (m_NextMode.m_Mode == EMode.Top)
					{
						CHomeTop.SceneSettingCallHomeMode();
					}
				}
			}
		}

		/* ---------------------------------
			フェードイン
		*/
		static private IEnumerator FadeIn()
		{
			// タイトルに戻る場合は、処理を省略してコルーチン終了
			if (SelbeDex.CScene.IsExist("Title") == true)
			{
				// Returns before any mode switch and leaves m_CorotineExe and m_ExeSubModeLoading
				// as they were.
				yield break;
			}

			EMode setMode = EMode.None;

			// Normal path: every loaded mode is cleared, then m_NextMode becomes the base mode
			// with no return callbacks.
			if( m_ExeSubModeLoading == false )
			{
				// モード切り替え
				setMode = m_NextMode.m_Mode;

				_ClearModeAll();

				m_NowMode.m_Mode = m_NextMode.m_Mode;
				m_NowMode.m_Counter = m_NextMode.m_Counter;

				m_NowMode.m_ReturnCallBack = null;
				m_NowMode.m_ReturnCallBack_Coroutine = null;

				// 次のモード　初期化
				m_NextMode.m_Mode = EMode.None;
			}
			else
			{
				// サブモードのセット
				setMode = m_AddSubMode.m_Mode;
				// The handle is pushed only now, just as its scene is added; the scenes beneath it
				// are kept.
				m_SubMode.Add(m_AddSubMode);
			}

			// Canvas and footer values come straight from the table and are set before the scene
			// is added.
			CHome.SetCanvasActive(m_ModeInfo[(int)setMode].m_HomeActiveCanvas);

			CHome.SetFooterBtnActive(m_ModeInfo[(int)setMode].m_NgFooter);

			// Adds the mode's main scene, then waits a frame before the BGM change and the load
			// tasks.
			SelbeDex.CScene.AddTask(m_ModeInfo[(int)setMode].m_Name, null, false);
			yield return null;

			if ((m_Flag & FLAG_NO_BGM_CHANGE) == 0)
			{
				// On both paths the BGM follows the target mode unless FLAG_NO_BGM_CHANGE is set.
				CHome.BgmPlay(setMode, ModeTransType.Change);
			}

			// ロードタスク
			if (m_ModeInfo[(int)setMode].m_LoadTask != null)
			{
				// Load tasks are added one frame apart; Party and Preparation both add
				// HomePartySetting here.
				foreach (string name in m_ModeInfo[(int)setMode].m_LoadTask)
				{
					SelbeDex.CScene.AddTask(name, null, false);
					yield return null;
				}
			}

			// Fade-in-prev callbacks run after all scenes are requested and before the menus open
			// and the fade-in starts.
			if(m_FadeInPrevCallBack != null)
			{
				m_FadeInPrevCallBack();
			}

			if (m_FadeInPrevCallBack_Coroutine != null)
			{
				CParamater param = new CParamater();
				yield return m_FadeInPrevCallBack_Coroutine(param);
			}

			// ロード終了後に行いたいものがあれば実施
			if (m_ExeSubModeLoading == false)
			{
				// メニューを開く
				if ((m_Flag & FLAG_MODE_CHANGE_MENU_OPEN) != 0)
				{
					CHome.MenuOpen();
				}
				else if ((m_Flag & FLAG_MODE_CHANGE_QUEST_OPEN) != 0)
				{
					CHome.OpenQuestMenu();
				}
			}


			/* まとめて指示を出したものがフェードインし終わるのを待つ */
			yield return null;

			// f画面を明るく
			if ((m_Flag & FLAG_NOFADEIN) == 0)
			{
				CFade.FadeInFrame(
					new Color(0, 0, 0, 0),
					FADE_TIME
				);

				yield return new WaitWhile(() => !CFade.IsEnd());
			}

			// Clearing both flags ends the transition, and from here a new request is accepted.
			m_CorotineExe = false;
			m_ExeSubModeLoading = false;
		}

		/* ---------------------------------
			サブモードを削除して前のモードに戻す
		*/
		static private IEnumerator DelSubMode_Fade()
		{
			// Fades out and runs FadeOutAfter while the sub-mode is still on top, then pops it.
			// Adding the sub-mode never cleared the restored mode's scene, so that scene is not
			// added again; only the canvas, footer and BGM are reset.
			if ((m_Flag & FLAG_NOFADEOUT) == 0)
			{
				// 画面を暗く
				CFade.FadeOutFrame(
					new Color(0, 0, 0, 1),
					(m_Flag & FLAG_MOMENT_FADEOUT) == 0 ? FADE_TIME : 0
				);

				// 1フレーム目をスキップしないと、画面が暗くなっていない
				yield return null;

				yield return new WaitWhile(() => !CFade.IsEnd());
			}

			// メニュー閉じる
			yield return FadeOutAfter();

			// 現在のモードを削除する
			int a_count = m_SubMode.Count - 1;
			// Deletes the top sub-mode's scene plus any forced-delete and remove-task scenes that
			// currently exist.
			_ClearMode(m_SubMode[a_count]);

			m_SubMode.RemoveAt(a_count);

			// 戻すモードを計算する
			CHandler setMode = m_NowMode;
			// The new top is the previous sub-mode, or m_NowMode if the stack is now empty, and
			// its stored return callbacks run next.
			if (m_SubMode.Count != 0)
			{
				setMode = m_SubMode[m_SubMode.Count - 1];
			}

			// 戻りコールバック実行
			if (setMode.m_ReturnCallBack != null)
			{
				// Runs before the canvas, footer and BGM are reset, and the coroutine form is
				// waited on.
				setMode.m_ReturnCallBack();
			}
			if (setMode.m_ReturnCallBack_Coroutine != null)
			{
				CParamater param = new CParamater();
				yield return setMode.m_ReturnCallBack_Coroutine(param);
			}

			// 背景やメニューのキャンバスアクティブなど再設定
			CHome.SetCanvasActive(m_ModeInfo[(int)setMode.m_Mode].m_HomeActiveCanvas);

			// フッターの種類を変える
			CHome.SetFooterBtnActive(m_ModeInfo[(int)setMode.m_Mode].m_NgFooter);

			// BGM再生
			CHome.BgmPlay(setMode.m_Mode, ModeTransType.DelSub);

			// 2フレームかかるので少し待つ
			yield return null;
			yield return null;

			// f画面を明るく
			if ((m_Flag & FLAG_NOFADEIN) == 0)
			{
				CFade.FadeInFrame(
					new Color(0, 0, 0, 0),
					FADE_TIME
				);
				yield return new WaitWhile(() => !CFade.IsEnd());
			}

			// コルーチン実行終了
			m_CorotineExe = false;
		}

		/* ---------------------------------
			終了処理
		*/
		static public void Final()
		{
			// 全モードを削除する
			_ClearModeAll();
		}

		/* ---------------------------------
			全モードを削除する
		*/
		static private void _ClearModeAll()
		{
			// Deletes every sub-mode's scenes and then the base mode's, leaving an empty stack and
			// a None base.
			foreach( var sub in m_SubMode )
			{
				_ClearMode(sub);
			}
			m_SubMode.Clear();
			_ClearMode(m_NowMode);
			m_NowMode.m_Mode = EMode.None;
		}

		/* ---------------------------------
			モードを渡してクリアー
		*/
		static private void _ClearMode(CHandler i_Handler)
		{
			// A None handler owns no scene, so nothing is deleted and the forced-delete list is
			// not checked.
			if (i_Handler.m_Mode != EMode.None)
			{
				List<string> a_deleteTask = new List<string>();
				// The mode's own scene is listed without an existence check, while the forced and
				// remove-task scenes are listed only when CScene.IsExist finds them. Example:
				// clearing Party lists HomeParty, any of the five forced scenes that exist, and
				// HomePartySetting if it exists.
				a_deleteTask.Add(m_ModeInfo[(int)i_Handler.m_Mode].m_Name);
				foreach (var scene_name in ModeChangeDeleteScene)
				{
					if (SelbeDex.CScene.IsExist(scene_name))
					{
						a_deleteTask.Add(scene_name);
					}
				}

				if (m_ModeInfo[(int)i_Handler.m_Mode].m_RemoveTask != null)
				{
					foreach (string name in m_ModeInfo[(int)i_Handler.m_Mode].m_RemoveTask)
					{
						if (SelbeDex.CScene.IsExist(name))
						{
							a_deleteTask.Add(name);
						}
					}
				}

				// All collected scenes are deleted in one DelList call.
				SelbeDex.CScene.DelList(a_deleteTask);
			}
		}
	}
}
