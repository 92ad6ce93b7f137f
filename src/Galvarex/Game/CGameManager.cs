/*
 * Boots the game and runs per-frame upkeep for the whole app. Awake turns off logging, records the
 * main thread ID, adds a manager object for purchases, creates the MasterData directory and starts
 * time management at 30. Start initializes the remaining systems, registers the two scene change
 * callbacks and queues the BootLoad scene. Update pumps asset bundles, effects and the back key,
 * and switches to Logo once BootLoad has removed itself. It also runs an incremental garbage
 * collection slice of 3,000,000 ns, which is 3 ms, every frame.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Scripting;
using System.Collections.Generic;
using System.Collections;
using Obdanor;
using Obdanor.Feature;
using Galvarex.MD;
using Galvarex.DL;
using SelbeDex;
using DeviceKit;
using Purchase;

namespace Galvarex.Game
{
	public class CGameManager : MonoBehaviour
	{	
		/**
		 * 変数を定義.
		 */

		[SerializeField] private Transform m_TapEffectCanvas;
		public enum ESeq
		{
			None = 0,

			BootLoading,
		}
		public const string m_SceneName = "GameManager";
		/// <summary>
		/// Zero until Awake stores the ID of the thread that runs Awake.
		/// </summary>
		public static int m_MainThreadID = 0; // Main スレッド ID

		public static CRandom m_SysRand = new CRandom();
		public static CRandom m_BtlRand = new CRandom();

		private ESeq m_Seq = ESeq.None;



		void Awake()
		{
			// ログをすべて無効化する(uGUIのためにManagedStrippinglevelをoffにしているため).
			Debug.unityLogger.logEnabled = false;

			// メインスレッド ID を場合
			m_MainThreadID = System.Threading.Thread.CurrentThread.ManagedThreadId;

			// ダウンロードのスレッド数を設定.
			CAssetDownloader.SetDownloadMax();


			// DMMで購入処理を呼び出すため.
			GameObject dmmmanager = new GameObject("TORVATRAManager");
			dmmmanager.AddComponent<CDMMManager>();

			// 開始時にプラットフォーム依存のログと警告を表示.
			PlatformLog();

			CFile.MakeDirectory(CFile.EAccessType.Persisten, "MasterData/");

			// 時間管理初期化.
			CSystem.Initialize(30, this);
		}



		// 初期化.
		void Start()
		{
			CGameWork.Initialize();


			CInput.SetMultiTouch(false);

			// StreamingAsset初期化.
			CStreamingAsset.Initialize();

			// リソース初期化.
			CResource.Initialize(this);

			// 日本語フォント文字初期化.
			CFontCharacter.Initialize("Glyphs");
		

			// シーン管理初期化.
			CScene.Initialize(SceneChangeUnloadCommonCallBack, SceneChangeBeforeLoadCallBack);
			// Registers this component under the name GameManager. Of the callbacks passed just
			// above, the unload one runs on scene changes and the before-load one is a coroutine
			// that chooses the load priority.
			CScene.SetManager(m_SceneName,this);



			// 音声管理初期化.
			CSound.Inialize(2);


			// 通信管理初期化.
			CNowConnect.Initialize();
			// ロード中管理初期化.
			CNowLoading.Initialize();

			
			// UVスクロールの速度.
			GlobalUvScroll.SetSpeed(1.0f);


			// With an empty root the network paths are just suffixes: a platform directory named X
			// gives /X, and sound and movie use /Sound and /Movie.
			string root = "";

			// ダウンロード情報登録.
			string platform_dir = CAssetDownloader.GetPlatformDirectryName();
			string Asset_Path = root + "/" + platform_dir;
			CAssetDownloader.SetNetworkPath( CAssetDownloader.DOWNLOAD.TYPE.ASSETBUNDLE , Asset_Path );

			string sound_Path = root + "/Sound";
			CAssetDownloader.SetNetworkPath( CAssetDownloader.DOWNLOAD.TYPE.SOUND , sound_Path );

			string movie_Path = root + "/Movie";
			CAssetDownloader.SetNetworkPath( CAssetDownloader.DOWNLOAD.TYPE.MOVIE , movie_Path );



			// 開始シーン.
			CScene.AddTask("BootLoad");
			m_Seq = ESeq.BootLoading;
		}



		// 更新.
		void Update()
		{
			CAssetBundleMgr.Update();
			CEffect.Update();

            Obdanor.Feature.CAndroidBackKey.FrameUpdate();


			// シーケンス.
			switch( m_Seq )
			{
				case ESeq.BootLoading:		// OBB展開,ローカルroot取得(BootLoadNextSeq.cs).
					// BootLoad deletes its own scene when loading ends, so its absence means boot
					// is complete. Resetting m_Seq to None makes Logo get set only once.
					if( !CScene.IsExist("BootLoad") )
					{
						CScene.SetMode("Logo");
						m_Seq = ESeq.None;
					}
					break;
			}

			// GC.Collect　ガベージコレクションを行い待機に使用している不要なメモリ領域を解放します.
			// 引数：処理にかける時間をナノ秒単位で指定可能.
			// 引数省略時:ガベージコレクションの予想処理時間/経過時間に基づき適切に時間が動的に定められる.
			GarbageCollector.CollectIncremental(1000000 * 3);
		}



		void LateUpdate()
		{
			// Runs after all Update calls of the frame, so multi-push state is cleared once per
			// frame.
			CButtonCtr.ClearMultiPush();
		}



		// シーン変更によるアンロード呼び出し.
		public static void SceneChangeUnloadCommonCallBack(bool stopNowLoading)
		{
			//適当に一元管理に switch
			CBtnTapNg.Set(false);

			//NowLoadingはアプリケーション終了時にも殺したい
			if(stopNowLoading) {
				// The loading display closes only when asked to. The remaining steps always stop
				// voices and sounds, unload sounds, turn off multi-touch and close asset bundles.
				CNowLoading.Close();
			}

			CGameVoice.StopAll();
			CSound.AllStop();

			CSound.AllUnload(false);

			CInput.SetMultiTouch(false);

			// CAssetBundleを解放.
			CAssetBundleMgr.CloseAll( false , true );
		}



		// シーンロード前呼び出し.
		public static IEnumerator SceneChangeBeforeLoadCallBack(string i_PrevScene,string i_NextScene)
		{
			// 1280*720からデバイスにあった解像度にリサイズしているが、説明画面のみフィットサイズのまま表示している為、
			// シーンロード前に黒枠を白にしておく(シーンロードの下限1.5秒があるのでUIはこちらで白にすること).
			BorderMask.SetBorderColor(Color.white);

			// Title always switches to LocalOnly and reloads resident data. Entry, Logo and
			// OpMovie do so only when the priority is not Download, so a session in Download keeps
			// it. Download forces LocalOnly without reloading resident data. Any other scene
			// switches to Download and reloads, but only when not already in Download. Example:
			// another scene after Title moves LocalOnly to Download and reloads, while a further
			// move between such scenes changes nothing.
			CFile.LoadPriority NowLoadPriority = CFile.GetLoadPriority();


			// 遷移先のシーンの取得優先順を取得.
			if (i_NextScene == "Title" || i_NextScene == "Entry" || i_NextScene == "Logo" || i_NextScene == "OpMovie")
			{
				// エントリーとタイトルまでは常にLocalAssetLoad.(もしくは現在ローカル読み込みで起動されているとき、ローカルを維持する.)

				if (i_NextScene == "Title" || NowLoadPriority != CFile.LoadPriority.Download)
				{
					CFile.SetLoadPriority(CFile.LoadPriority.LocalOnly);

					// Bundles and the cache are cleared after the priority changes and before
					// CResident.Load reloads resident data.
					CAssetBundleMgr.CloseAll(true, false);
					CAssetBundleMgr.CacheClear();

					// エントリーとタイトルのみ、アンロードする.
					CSound.AllUnload(true);


					//---
					yield return null;

					yield return CResident.Load();

				}
			}
			else
			{
				// ダウンロード画面への切り替え時はロードが許可されていて、フラグを切り替える必要がない場合、何もしない.
				if (i_NextScene == "Download")
				{
					// ローカルに強制設定.
					CFile.SetLoadPriority(CFile.LoadPriority.LocalOnly);

					CGameVoice.StopAll();
					CSound.AllStop();

					//---
					yield return null;

					CAssetBundleMgr.CloseAll(true, false);
					CAssetBundleMgr.CacheClear();

					CSound.AllUnload(true);

					yield return null;
				}
				// ダウンロード中のシーンからダウンロードシーン以外になった場合は切り替えを許可する.
				else
				{
					if (NowLoadPriority != CFile.LoadPriority.Download)
					{
						// ダウンロードを許可.
						CFile.SetLoadPriority(CFile.LoadPriority.Download);

						CAssetBundleMgr.CloseAll(true, false);
						CAssetBundleMgr.CacheClear();

						CSound.AllUnload(true);

						//---
						yield return null;

						yield return CResident.Load();
					}
				}
			}


			yield break;
		}



		//PCでは、縦横解像度を変更.
		[RuntimeInitializeOnLoadMethod]
		private static void InitializePC(){
			int _width = 1280;
			int _height = 720;

			// Marked to run when the runtime loads, with no platform check here. It requests a
			// 1280 by 720 window, not full screen, at 30 Hz.
			Screen.SetResolution(_width, _height, false, 30);
		}



		//グーグルプレイにスマホから誘導するためのもの（現行仕様では項目に存在していない）.
		public static void OpenStorePage()
		{
		}

		public static void OpenReview()
		{
		}

		//汎用：指定したストアページURLを開く処理.
		public static void OpenStorePage(string i_StoreUrl)
		{
			// A null or empty URL is ignored.
			if(!string.IsNullOrEmpty(i_StoreUrl))
			{	//指定したURLを開く.
				Application.OpenURL(i_StoreUrl);
			}
		}

		private void PlatformLog()
		{
		}
	}
}
