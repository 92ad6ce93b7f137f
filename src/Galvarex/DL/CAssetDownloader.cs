/*
 * Downloads game content files into per-type folders under the persistent data path and checks
 * them against a local contents index, which is saved to disk in a masked form with a trailing
 * checksum. A single MonoBehaviour instance runs everything from Update through a MODE state
 * machine. Callers start a phase (load the index, check local files, fetch manifest JSONs, build a
 * full diff list, download), then poll IsDone, IsError and IsCancel. Files move through reserve,
 * active, done and error lists, and no more than DL_MAX transfers are started at once. Each file
 * is a nested DOWNLOAD whose own Update runs resume probing, HTTP or local reading, size and MD5
 * checks, and JSON parsing; each successful managed download is written back into the index
 * straight away.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

using Galvarex.Game;
using Galvarex.MD;

using SelbeDex;
using TMPro;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Linq;
using SelbeDex.Json;

namespace Galvarex.DL
{
	// CAssetDownloader.FILE
	// 
	// アセットダウンロード処理を行うクラス
	public class CAssetDownloader : MonoBehaviour
	{
		/// <summary>
		/// The child "Canvas" found in Awake; it is shown only while the downloader is using its
		/// own fallback gauge.
		/// </summary>
		private GameObject m_Canvas = null;
		/// <summary>
		/// The fallback gauge under the canvas. StartDownload, StartDownloadAll and SceneDownload
		/// attach it when no gauge parent has been set.
		/// </summary>
		static public GameObject m_LocalNowLoading = null;

		/// <summary>
		/// Set when the downloader attached the fallback gauge itself, so that END_1 knows to
		/// detach it and hide the canvas again.
		/// </summary>
		private bool m_EndNull = false;
		public GameObject m_DownloadObj = null;
		private Image m_PercentGage = null;
		private TextMeshProUGUI m_PercentText = null;
		/// <summary>
		/// When false, SetActiveGage ignores requests to hide the gauge, so it stays visible
		/// between phases.
		/// </summary>
		public bool m_bGageAutoOff = true;
		/// <summary>
		/// Added to both the numerator and the denominator of UpdateGage's size-based percentage;
		/// every shown start path resets it to zero.
		/// </summary>
		private long m_OtherAlreadyDownloadSize = 0;

		[NonSerialized] private GameObject m_DebugObj = null;
		[NonSerialized] private Text m_DebugGageText = null;
		[NonSerialized] private Transform m_DebugText = null;

		/// <summary>
		/// The one live instance; Awake refuses a second one and OnDestroy clears it.
		/// </summary>
		private static CAssetDownloader m_Instance = null;
		/// <summary>
		/// Counts idle passes after a phase has nothing left to do. It is shared by
		/// ExecuteDownload, CheckLocalContents and END_1, and is reset whenever m_DlEnd is seen.
		/// </summary>
		private int m_Wait = 0;
		/// <summary>
		/// Applied as the request timeout only on the HEAD probe and on a resumed GET. Fresh GETs
		/// from StartDL rely on the stall check in DOWNLOAD.Update, which restarts its clock each
		/// time downloadedBytes changes.
		/// </summary>
		private static int m_TimeOut = 30;	// タイムアウト時間(秒単位で指定)。0以下はタイムアウトなしです。

		/// <summary>
		/// Limits how many DOWNLOAD items ExecuteDownload keeps active; SetDownloadMax overwrites
		/// it together with CHECK_TASK_MAX.
		/// </summary>
		static private int DL_MAX = 3;			// アセットの同時ダウンロード数
		static private int CHECK_TASK_MAX = 4;	// ローカル上にあるアセットのチェックを行う数

		//--------- 動作に必要な情報

		// ダウンロード先の場所を示す情報
		private static Dictionary<DOWNLOAD.TYPE, string> m_NetworkPath = new Dictionary<DOWNLOAD.TYPE, string>();
		/// <summary>
		/// After SetStoragePath this always ends with '/', so the subfolder names in m_NameOfType
		/// can be appended directly.
		/// </summary>
		private static string m_StoragePath = null;			// ゲーム端末上の格納場所(subdirectoryは含まない)
		// ダウンロード先のサブディレクトリ名称
		private static string[] m_NameOfType = new string[]
		{
			"AssetBundles",     // assetbundle
			"Sound",            // sound
			"Movie",			// movie
			"Other",			// other
			"MasterData"		// masterdatafile
		};
		// 固有キー名
		private static string[] m_NameOfKey = new string[]
		{
			"assetbundle",      // assetbundle
			"sound",            // sound
			"movie",			// movie
			"other",            // other
		};
		// バイナリにまとまっているファイルの拡張子
		private static string[] m_PacExtention = new string[]
		{
			".arc", ".acb", ".awb", ".usm"
		};

		//--------- ローカルのコンテンツ一覧情報
		public const string m_LocalInfoFileName = "contents";
		/// <summary>
		/// Storage path plus "contents". The same string also names the key under which each
		/// manifest lists its files, with md5 and size per file.
		/// </summary>
		private string m_LocalInfoFilePath = null;
		/// <summary>
		/// Starts as the placeholder and is replaced by the index's "version" on load;
		/// SaveContentsJson writes it back into the index.
		/// </summary>
		private static string m_Version = START_VERSION;
		/// <summary>
		/// Sum of the cluster-rounded sizes of the planned downloads; ExecuteDownload scales it by
		/// m_Progress to get m_ProgressSize.
		/// </summary>
		public long m_DownLoadSize = 0L;
		/// <summary>
		/// Extra storage needed for the planned files. ExecuteDownload lowers it as each file
		/// succeeds, so a retry only checks free space for what is left.
		/// </summary>
		public long m_DifferenceSize = 0L;
		private long m_ProgressSize = 0L;
		private float m_Progress = 0.0f;
		/// <summary>
		/// Local index. Each top-level key from m_NameOfKey maps a file name to the manifest info
		/// it was downloaded with, and "version" holds m_Version.
		/// </summary>
		private static JsonNode m_LocalInfo = null;
		const string START_VERSION = "----";
		private static string m_UpdateVersion = null;
		/// <summary>
		/// Set to done+error over all four lists during the local check, and to 1 when that check
		/// finishes.
		/// </summary>
		public static float m_ContentsCheckPercent = 0f; //ローカルコンテンツチェック進捗

		//--------- ダウンロード管理
		private List<DOWNLOAD> m_Reserve = new List<DOWNLOAD>();	// ダウンロード予約リスト
		/// <summary>
		/// During the local check, entry i here belongs to the MD5 task at index i of m_CheckTask;
		/// both lists are added to and removed from together.
		/// </summary>
		private List<DOWNLOAD> m_Download = new List<DOWNLOAD>();	// ダウンロード処理中のリスト
		/// <summary>
		/// LOAD_CONTENTS and GET_JSON_DL read the parsed JSON from these items and then drain the
		/// list.
		/// </summary>
		public List<DOWNLOAD> m_Done = new List<DOWNLOAD>();		// ダウンロード完了のリスト
		/// <summary>
		/// While this list is not empty, ExecuteDownload starts no new transfers; items already in
		/// flight run to completion.
		/// </summary>
		private List<DOWNLOAD> m_Error = new List<DOWNLOAD>();		// ネットワークエラーのあったリスト

		/// <summary>
		/// Also written while CreateLumpList builds the list, so the same value covers both list
		/// building and downloading.
		/// </summary>
		public static float m_DownloadPercent = 0.0f;	// ダウンロードの総進捗度（0.0f ～ 1.0f）

		/// <summary>
		/// Manifests keyed by the file name of the item they were fetched by. Each has a "contents"
		/// map and may have a "resource" name index and an "encryption" key.
		/// </summary>
		public Dictionary<string, JsonNode> m_DlInfo = new Dictionary<string, JsonNode>();
		/// <summary>
		/// MD5 tasks for the local check, kept parallel to m_Download.
		/// </summary>
		private List<Task<string>> m_CheckTask = new List<Task<string>>();
		/// <summary>
		/// True between phases. The first ExecuteDownload or CheckLocalContents call of a phase
		/// resets m_Wait and clears this flag; the flag is set again when the phase ends.
		/// </summary>
		private bool m_DlEnd = true;

		/// <summary>
		/// Polled each frame through m_SelectBtn: 0 is OK, 1 is Cancel, and any other value keeps
		/// the state waiting.
		/// </summary>
		private CDialog m_Dialog = null;
		private bool m_Cancel = false;

		private MODE m_Mode = MODE.NONE;
		/// <summary>
		/// Background task that builds the reserve list for LOCAL_CHECK; it is disposed and nulled
		/// once it completes.
		/// </summary>
		private Task m_Task = null;
		/// <summary>
		/// Set by CreateLumpList when it has walked every manifest entry; CREATE_LIST_ALL_WAIT
		/// waits for it.
		/// </summary>
		private bool m_Complete = false;
		private bool m_CheckLocalContants = false;
		/// <summary>
		/// Manifest URLs that GET_JSON turns into JSON-parsing DOWNLOAD items.
		/// </summary>
		private List<string> m_JsonFileName = null;
		/// <summary>
		/// When true, list building stops at END without downloading, so the caller can read the
		/// sizes and counts first.
		/// </summary>
		private bool m_CheckDownloadAll = false;
		/// <summary>
		/// Set by StartDownloadAllMode so that CHECK_FREE_SPACE goes straight to DOWNLOAD_ALL when
		/// space is enough.
		/// </summary>
		private bool m_SkipDialog = false;

		/// <summary>
		/// Start value of the running sum in both SaveContentsJson and LoadContents; the two must
		/// use the same value or a saved index will not load back.
		/// </summary>
		private const ushort CHECKSUM = 36106;	// ファイルダウンロードエラーチェック用データ

		public static CAssetDownloader Instance { get { return m_Instance; } }

		//--------- 各処理
		private void Awake()
		{
			// A second instance destroys only this component, not its GameObject, and leaves the
			// first instance registered.
			if(m_Instance != null)
			{
				Destroy(this);
				return;
			}

			m_Instance = this;

			// The canvas stays hidden until a download needs the fallback gauge.
			m_Canvas = transform.Find("Canvas").gameObject;
			m_Canvas.SetActive(false);
			CCanvasOrder.SetPriority(m_Canvas, CCanvasOrder.EPriority.NowLoading);

			m_LocalNowLoading = m_Canvas.transform.Find("Titl_Download_Bar").gameObject;
			m_LocalNowLoading.SetActive(true);

			//初期化
			SetStoragePath(UnityEngine.Application.persistentDataPath);

			//既存ファイルチェック
			if (System.IO.File.Exists(m_LocalInfoFilePath))
			{
				// An index file exists. It is read through a DOWNLOAD whose URL is the local path;
				// SetContentsJsonParse makes Start decode the file with LoadContents and then
				// parse it. The item goes straight into m_Download, so the ExecuteDownload call in
				// LOAD_CONTENTS picks it up.
				DOWNLOAD dl = new DOWNLOAD(m_LocalInfoFilePath, true);
				dl.SetContentsJsonParse();
				dl.Start();
				m_Download.Add(dl);

				m_Mode = MODE.LOAD_CONTENTS;
			}
			else
			{
				// Without a saved index, start from an empty one, so every manifest entry later
				// counts as not stored.
				ResetContents();
			}
		}

		private void OnDestroy()
		{
			// Clears the singleton only if this object is the registered one; a rejected duplicate
			// leaves it untouched.
			if (m_Instance == this)
				m_Instance = null;
		}

		/// <summary> 最大ダウンロード数を設定(プロセッサ数に合わせて設定)
		/// </summary>
		public static void SetDownloadMax()
		{
			// mag is zero, so the result is the processor count clamped to 4..10: 2 cores give 4,
			// 8 give 8, 16 give 10. The local-check task limit is set to the same value.
			int processorCount = SystemInfo.processorCount;
			int min = 4;
			int max = 10;
			double mag = 0.0d;
			DL_MAX = Mathf.Clamp(processorCount + (int)(mag + 0.5d), min, max);
			CHECK_TASK_MAX = DL_MAX;
		}

		public static bool IsPackFile(string filename)
		{
			// The EndsWith test is case-sensitive; GetNameToAssetBundle passes a lowered name.
			for(int i = 0; i < m_PacExtention.Length; i++)
				if(filename.EndsWith(m_PacExtention[i])) return true;

			return false;
		}

		static public string GetVersion()
		{
			return m_Version;
		}

		public static void SetNewVersion(string n)
		{
			m_UpdateVersion = n;
		}

		/// <summary>タスクの終了確認
		/// </summary>
		public static bool CheckTask(System.Threading.Tasks.Task task, string method)
		{
			// Returns false only for a faulted task; a task that was cancelled or that ran to
			// completion gives true. The method argument is not used in the result.
			bool ret = true;
			// A task that ended by throwing reports false.
			if (task.Exception != null)
			{
				ret = false;
			}
			return ret;
		}

		private void Clear()
		{
			// Resets the lists, sizes and progress, but not m_Mode, m_Wait, m_DlEnd or
			// m_OtherAlreadyDownloadSize.
			m_Reserve.Clear();
			m_Download.Clear();
			m_Done.Clear();
			m_Error.Clear();
			m_DownLoadSize = 0L;
			m_DifferenceSize = 0L;
			m_ProgressSize = 0L;
			m_Progress = 0.0f;
			m_DownloadPercent = 0.0f;
		}

		/// <summary> 名称を求める
		/// </summary>
		public static string GetPlatformDirectryName()
		{
			// Maps player and editor platform names that start with OSX, Windows or IPhone to
			// build folder names; others, such as Android, pass through unchanged.
			string name = Application.platform.ToString();
			if (name.StartsWith("OSX")) name = "StandaloneOSX";
			else if (name.StartsWith("Windows")) name = "StandaloneWindows64";
			else if (name.StartsWith("IPhone")) name = "iOS";

			return name;
		}

		/// <summary> タイムアウト時間を設定する
		/// 指定の秒数以上変化がなければ、そのダウンロードをタイムアウトとする
		/// </summary>
		public static void SetTimeoutSecond(int i_Time)
		{
			m_TimeOut = i_Time;
		}

		public void SetGageParent(GameObject obj, GameObject debug,bool gageAutoOff = true)
		{
			// Passing null detaches the gauge. A non-null object must contain the child paths used
			// below, because GetComponent is called on the result of Find.
			m_DownloadObj = obj;
			m_DebugObj = debug;
			m_bGageAutoOff = gageAutoOff;
			m_OtherAlreadyDownloadSize = 0L;
			if (m_DownloadObj != null)
			{
				m_DownloadObj.SetActive(false);
				// The title screen's gauge sits deeper in the hierarchy than the generic layout,
				// so the child paths depend on the object's name.
				if (m_DownloadObj.name == "Title_Download")
				{
					m_PercentGage = m_DownloadObj.transform.Find("Titl_Download_ShipIcon/Titl_Download_Bar/Base_Gauge/Gauge").GetComponent<Image>();
					m_PercentText = m_DownloadObj.transform.Find("Titl_Download_ShipIcon/Titl_Download_Bar/Text_Percentage/Text_PercentageNumber").GetComponent<TextMeshProUGUI>();
				}
				else
				{
					m_PercentGage = m_DownloadObj.transform.Find("Base_Gauge/Gauge").GetComponent<Image>();
					m_PercentText = m_DownloadObj.transform.Find("Text_Percentage/Text_PercentageNumber").GetComponent<TextMeshProUGUI>();
				}
				// A newly attached gauge starts empty and hidden until ClearGage or SetActiveGage
				// shows it.
				m_PercentGage.fillAmount = 0.0f;
				m_PercentText.text = "";
			}
			else
			{
				m_PercentGage = null;
				m_PercentText = null;
			}
		}

		private void SetActiveGage(bool a)
		{
			// ゲージ表示オンのまま、非表示にさせたくない場合
			if (a == false)
			{
				if (m_bGageAutoOff == false)
				{
					return;
				}
			}

			if (m_DownloadObj != null)
			{
				if (m_DownloadObj.activeSelf != a)
				{
					m_DownloadObj.SetActive(a);
				}
			}
		}

		/// <summary> 保存場所決定
		/// </summary>
		private void SetStoragePath(string spath)
		{
			//Directory名の修正と存在確認
			m_StoragePath = spath.Replace('\\', '/');
			// A failure to create the root folder is ignored here; later file operations fail
			// instead.
			try
			{
				if (!Directory.Exists(m_StoragePath))
				{
					Directory.CreateDirectory(m_StoragePath);
				}
			}
			catch (Exception)
			{

			}

			// Adds the trailing slash, for example ".../files" becomes ".../files/", so
			// m_LocalInfoFilePath and GetStoragePath can concatenate plainly.
			if (m_StoragePath[m_StoragePath.Length - 1] != '/') m_StoragePath += "/";
			m_LocalInfoFilePath = m_StoragePath + m_LocalInfoFileName;

			//ローカルコンテンツ保存ディレクトリを作成しておく
			for (int i = 0; i < m_NameOfType.Length; i++)
			{
				try
				{
					// CreateDirectory does nothing for a folder that already exists. This runs
					// once in Awake, so ClearCache leaves a deleted folder absent.
					Directory.CreateDirectory(Path.Combine(m_StoragePath, m_NameOfType[i]));
				}
				catch (Exception)
				{

				}
			}
		}

		private static string GetStoragePath(DOWNLOAD.TYPE type, string filename)
		{
			// m_NameOfType is indexed by the TYPE enum order; for example SOUND and "bgm.acb" give
			// storage + "Sound/bgm.acb". OUT_OF_CONTROLE has no entry.
			return m_StoragePath + m_NameOfType[(int)type] + "/" + filename;
		}

		private static string GetStoragePath(string filename)
		{
			// The type comes from the extension, so this overload never resolves to the master
			// data folder.
			DOWNLOAD.TYPE type = DOWNLOAD.GetExtOfType(filename);
			return m_StoragePath + m_NameOfType[(int)type] + "/" + filename;
		}

		/// <summary> ダウンロード先を決める
		/// </summary>
		public static void SetNetworkPath(DOWNLOAD.TYPE type, string path)
		{
			// Ensures a trailing slash. An asset bundle base "root" becomes "root/" + platform
			// folder + "/", so later code can append file names directly.
			if (path[path.Length - 1] != '/') path += "/";

			// CreateDownload and CreateLumpList index m_NetworkPath directly, so a path must be
			// set for every type they meet before lists are built.
			if (type == DOWNLOAD.TYPE.ASSETBUNDLE)
			{
				//プラットフォーム名付加
				m_NetworkPath[type] = path + GetPlatformDirectryName() + "/";
			}
			else
			{
				m_NetworkPath[type] = path;
			}
		}

		public static string GetNetworkPath(DOWNLOAD.TYPE type)
		{
			string path = "";
			// Returns null when no path was set for the type, because TryGetValue writes the
			// default value.
			m_NetworkPath.TryGetValue(type, out path);
			return path;
		}

		/// <summary> キャッシュをクリアする
		/// </summary>
		public static void ClearCache(DOWNLOAD.TYPE type)
		{
			// Does nothing until the storage path is known; otherwise deletes the whole type
			// folder and everything in it.
			if (m_StoragePath == null) return;

			string path = m_StoragePath + m_NameOfType[(int)type];
			if (Directory.Exists(path) == true)
			{
				Directory.Delete(path, true);
			}
		}

		public static void ClearCache()
		{
			// Indices 0..3 cover ASSETBUNDLE, SOUND, MOVIE and OTHER, so master data files are
			// kept.
			for (int i = 0; i < 4; i++)
			{
				ClearCache((DOWNLOAD.TYPE)i);
			}
		}

		//------------------------------------------------------------------------------

		/// <summary> コンテンツ情報をリセットする
		/// </summary>
		public void ResetContents()
		{
			NetworkReachability nowState = Application.internetReachability;
			// Both branches replace the index with an empty dictionary, whatever the network
			// state.
			switch (nowState)
			{
				case NetworkReachability.NotReachable:
					{
						// 通信無し
						m_LocalInfo = new JsonNode(new Dictionary<string, object>());
						break;
					}
				case NetworkReachability.ReachableViaLocalAreaNetwork:
				case NetworkReachability.ReachableViaCarrierDataNetwork:
				default:
					{
						// どこからか通信有り
						m_LocalInfo = new JsonNode(new Dictionary<string, object>());
						break;
					}
			}
			// An empty index counts as checked, so IsCheckLocalContants reports true right away.
			m_CheckLocalContants = true;
		}

		/// <summary> 渡したリストを配下のファイル群を全てダウンロードする
		/// </summary>
		public void StartDownload(DOWNLOAD dl)
		{
			// Without an attached gauge, the fallback gauge is used and the canvas is shown;
			// m_EndNull makes END_1 undo both.
			if (m_DownloadObj == null)
			{
				SetGageParent(m_LocalNowLoading, null);
				m_Canvas.SetActive(true);
				m_EndNull = true;
			}
			Clear();
			ClearGage(true, "ダウンロード中です");
			m_DownloadPercent = 0.0f;
			// DOWNLOAD mode runs ExecuteDownload on this one-item list until it finishes, then
			// goes through END.
			m_Reserve = new List<DOWNLOAD> {dl};
			m_Mode = MODE.DOWNLOAD;
		}

		public void StartDownload(List<DOWNLOAD> dl)
		{
			if (m_DownloadObj == null)
			{
				SetGageParent(m_LocalNowLoading, null);
				m_Canvas.SetActive(true);
				m_EndNull = true;
			}
			Clear();
			ClearGage(true, "ダウンロード中です");
			m_DownloadPercent = 0.0f;
			// The caller's list is used as it is, not copied, so it is emptied as items start.
			m_Reserve = dl;
			m_Mode = MODE.DOWNLOAD;
		}

		/// <summary> 現状のファイルをチェックを開始する
		/// </summary>
		public void StartCheckLocalContants()
		{
			Clear();
			ClearGage(true, "しばらくおまちください");
			// LOCAL_CHECK builds the check list on a worker thread and then hashes each indexed
			// file against its recorded md5.
			m_Mode = MODE.LOCAL_CHECK;
		}

		public bool IsCheckLocalContants()
		{
			return m_CheckLocalContants;
		}

		/// <summary> Jsonファイルのリストを受け取りダウンロードを開始する
		/// </summary>
		public void StartDownloadJsonFileName(List<string> jsonFilename)
		{
			Clear();
			ClearGage(true, "ダウンロード中です");
			m_DownloadPercent = 0.0f;
			// GET_JSON turns each name into a JSON-parsing DOWNLOAD and fills m_DlInfo when all
			// succeed.
			m_JsonFileName = jsonFilename;
			m_Mode = MODE.GET_JSON;
		}

		public void RetryDownloadJsonFileName()
		{
			ClearGage(true, "ダウンロード中です");
			// Failed manifests go back to the reserve. The state goes straight to GET_JSON_DL, so
			// GET_JSON does not add them twice, and items already in m_Done are merged together
			// with the retried ones.
			for (int i = 0; i < m_Error.Count; i++)
			{
				m_Reserve.Add(m_Error[i]);
			}
			m_Error.Clear();
			m_Mode = MODE.GET_JSON_DL;
		}

		/// <summary> 容量確認から、総ダウンロードファイルサイズを取得する
		/// </summary>
		public long GetFreeSpaceCheckSize()
		{
			return m_DifferenceSize;
		}

		/// <summary> 総ダウンロードファイルサイズを取得する
		/// </summary>
		public long GetDownloadSize()
		{
			// Counts rounded sizes of pending and failed items only; active and finished items are
			// left out.
			long size = 0L;

			for (int i = 0; i < m_Reserve.Count; i++)
			{
				size += m_Reserve[i].m_FileSize4096;
			}

			for (int i = 0; i < m_Error.Count; i++)
			{
				size += m_Error[i].m_FileSize4096;
			}

			return size;
		}

		/// <summary> 総ダウンロードファイル数を取得する
		/// </summary>
		public int GetDownloadCount()
		{
			return m_Reserve.Count;
		}

		public List<DOWNLOAD> GetUpdateList()
		{
			List<DOWNLOAD> list = new List<DOWNLOAD>();

			// m_New is false only after CalcFileSize, which CreateLumpList calls for files already
			// indexed whose md5 has changed.
			for (int i = 0; i < m_Reserve.Count; i++)
			{
				if (m_Reserve[i].m_New == false)
				{
					list.Add(m_Reserve[i]);
				}
			}

			return list;
		}

		public int InsertMasterData(List<CDownloadData.CMasterInfo> list)
		{

			// Master data items go ahead of whatever was already reserved. m_DifferenceSize is
			// recomputed over both lists, while m_DownLoadSize is left as it was.
			List<DOWNLOAD> reserve = m_Reserve;
			m_Reserve = new List<DOWNLOAD>();

			m_DifferenceSize = 0L;

			for (int i = 0; i < list.Count; i++)
			{
				m_DifferenceSize += list[i].m_DL.m_DifferenceFileSize;
				m_Reserve.Add(list[i].m_DL);
			}

			for (int i = 0; i < reserve.Count; i++)
			{
				m_DifferenceSize += reserve[i].m_DifferenceFileSize;
				m_Reserve.Add(reserve[i]);
			}

			return m_Reserve.Count;
		}

		/// <summary> ダウンロードリストを作成し一括ダウンロードを開始する
		/// </summary>
		public void StartDownloadAll()
		{
			// Needs at least one network path, and either the storage path or manifest names.
			if (m_NetworkPath.Count == 0 || (m_StoragePath == null && m_JsonFileName == null))
				return;

			// The fallback gauge is attached, but unlike StartDownload the canvas is not activated
			// here.
			if (m_DownloadObj == null)
			{
				SetGageParent(m_LocalNowLoading, null);
				m_EndNull = true;
			}
			m_CheckDownloadAll = false;
			m_SkipDialog = false;
			Clear();
			m_Cancel = false;
			m_OtherAlreadyDownloadSize = 0L;
			ClearGage(true, "しばらくおまちください");
			m_Mode = MODE.CREATE_LIST_ALL;
		}

		/// <summary> ダウンロードリストを作成しダウンロード実行はしない
		/// </summary>
		public void StartCheckDownloadAll()
		{
			if (m_NetworkPath.Count == 0 || (m_StoragePath == null && m_JsonFileName == null))
				return;

			// Unlike StartDownloadAll, no fallback gauge is attached, so without a caller-set
			// gauge nothing is shown.
			m_CheckDownloadAll = true;
			Clear();
			m_Cancel = false;
			m_OtherAlreadyDownloadSize = 0L;
			ClearGage(true, "しばらくおまちください");
			m_Mode = MODE.CREATE_LIST_ALL;
		}

		public void StartDownloadAllMode(Transform t = null)
		{
			// Continues a list built by StartCheckDownloadAll from the space check. The
			// confirmation dialog is skipped, but the not-enough-space dialog can still appear.
			m_SkipDialog = true;
			m_Mode = MODE.CHECK_FREE_SPACE;
		}

		/// <summary> ダウンロード中チェック
		/// </summary>
		public bool IsNowDownloading()
		{
			return m_Mode == MODE.DOWNLOAD_ALL || m_Mode == MODE.DOWNLOAD;
		}

		/// <summary> ダウンロードのリトライ
		/// </summary>
		public void RetryDownload()
		{
			// Failed items are appended to the reserve; an item with a temp path may resume from
			// its partial file when it starts again.
			for (int i = 0; i < m_Error.Count; i++)
			{
				m_Reserve.Add(m_Error[i]);
			}
			m_Error.Clear();
			m_Mode = MODE.DOWNLOAD;
		}

		/// <summary> 一括ダウンロードが終わっているか
		/// </summary>
		public bool IsDone()
		{
			// True only when the state machine is idle. After a successful phase, END_1 waits
			// three frames first; after an error, END goes idle at once.
			return m_Mode == MODE.NONE;
		}

		/// <summary> ダウンロードにエラーがあったか
		/// </summary>
		public bool IsError()
		{
			return m_Error.Count > 0;
		}

		/// <summary> ダウンロードがキャンセルされたか
		/// </summary>
		public bool IsCancel()
		{
			return m_Cancel;
		}

		/// <summary> サウンドファイルのダウンロードパスを取得
		/// </summary>
		public static string GetDownloadSoundPath(string name)
		{
			// Returns the name unchanged unless the index lists name+".acb" under the sound key.
			// In that case it returns the stored path built from the bare name, for example
			// "bgm01" gives storage + "Sound/bgm01".
			if (m_LocalInfo == null) return name;

			string key = m_NameOfKey[(int)DOWNLOAD.TYPE.SOUND];
			if (m_LocalInfo.KeyIsValid(key) == false) return name;

			JsonNode sound = m_LocalInfo[key];

			string bin = name + ".acb";
			if (sound.KeyIsValid(bin) == false) return name;

			return GetStoragePath(DOWNLOAD.TYPE.SOUND, name);
		}

		/// <summary> シーンダウンロードを行う
		/// </summary>
		public static IEnumerator SceneDownload(List<string> files,bool dispNowLoading = true)
		{
			// Maps resource names to bundle files and keeps only files that CreateDownload finds
			// missing or outdated; if none remain, the coroutine ends at once.
			List<string> assetbundle = GetNameToAssetBundle(files);

			if (assetbundle == null) yield break;
			List<DOWNLOAD> downloadList = new List<DOWNLOAD>();

			CAssetDownloader cAssetDl = Instance;

			for (int i = 0; i < assetbundle.Count; i++)
			{
				DOWNLOAD dl = CreateDownload(assetbundle[i]);
				if (dl != null) downloadList.Add(dl);
			}
			if (downloadList.Count == 0) yield break;

			// The canvas stays hidden during the space check and is shown only once the download
			// starts.
			GameObject canvas = cAssetDl.transform.Find("Canvas").gameObject;
			canvas.SetActive(false);
			if (dispNowLoading && cAssetDl.m_DownloadObj == null)
			{
				cAssetDl.SetGageParent(m_LocalNowLoading, null);
			}

			cAssetDl.Clear();
			cAssetDl.m_Reserve = downloadList;
			cAssetDl.ClearGage(true, "しばらくおまちください");
			bool forceing = false;

			// Local states: 0 checks space and starts, 1 waits, 10 waits on the error dialog, 11
			// waits on the space dialog; -1 leaves the loop.
			int mode = 0;
			CDialog dialog = null;
			while (mode >= 0)
			{
				switch (mode)
				{
					case 0:
						// 越えているかチェック
						cAssetDl.m_DifferenceSize = 0L;
						cAssetDl.m_DownLoadSize = 0L;	
						foreach (DOWNLOAD dllist in cAssetDl.m_Reserve)
						{
							cAssetDl.m_DifferenceSize += dllist.m_DifferenceFileSize;
							cAssetDl.m_DownLoadSize += dllist.m_FileSize4096;
						}
						long device_size = 1024 * 1024;
						// Bytes are rounded up and turned into MB: a difference of 5,242,880 bytes
						// gives (5,242,880+1023)/1,048,576, about 5.001.
						double dl_size = (double)(cAssetDl.m_DifferenceSize + 1023L) / device_size;
						double free_space = CFile.GetFreeDiscSpaceMB();

						if (forceing || free_space < dl_size)
						{
							// This dialog only has OK; OK goes back to state 0, which checks
							// again, so the loop repeats until space is enough.
							dialog = CreateNotFreeSpaceDialog(CDialog.EType.OK, dl_size, free_space);
							mode = 11;
							break;
						}
						// Puts the shared instance in DOWNLOAD mode; its Update advances the
						// transfers while this coroutine polls IsDone.
						cAssetDl.StartDownloadEveryTime();
						if (dispNowLoading)
						{
							//ダウンロードサイズでパーセントだと表示のめり込みが気になるため表示の編集
							cAssetDl.SetActiveGage(true);
							canvas.SetActive(true);
							// These font sizes and positions are written to the shared fallback
							// gauge and persist for later users of it.
							m_LocalNowLoading.transform.Find("Text_Percentage").GetComponent<TextMeshProUGUI>().fontSize = 22.0f;
							var percentNumber = m_LocalNowLoading.transform.Find("Text_Percentage/Text_PercentageNumber");
							(percentNumber as RectTransform).anchoredPosition3D = new Vector3(-23.0f, 32.0f, 0.0f);
							(percentNumber as RectTransform).sizeDelta = new Vector2(130.0f, 22.0f);
							percentNumber.GetComponent<TextMeshProUGUI>().fontSize = 22f;
							
						}
						mode = 1;
						break;
					case 1:
						if (cAssetDl.IsDone())
						{
							//エラーの場合
							if (cAssetDl.IsError())
							{
								// Error dialog with OK only; OK calls RetryDownload and returns to
								// state 0, which checks space and starts again.
								dialog = new CDialog(CDialog.EType.OK, CDialog.ETitle.Error,
												"ダウンロードに失敗しました。",
												null, "", "", false);
								mode = 10;
							}
							else
							{
								mode = -1;
							}
						}
						break;
					case 10:
						if (dialog.m_SelectBtn == 0)// OK
						{
							cAssetDl.RetryDownload();
							mode = 0;
						}
						break;
					case 11:
						if (dialog.m_SelectBtn == 0)// OK
						{
							mode = 0;
						}
						break;
				}
				yield return null;
			}

			// One more frame before teardown clears the lists, detaches the gauge and hides the
			// canvas.
			yield return null;

			cAssetDl.Clear();
			cAssetDl.SetGageParent(null, null);
			canvas.SetActive(false);

		}

		/// <summary> サウンドダウンロード用
		/// </summary>
		public void StartDownloadEveryTime()
		{
			// Starts DOWNLOAD mode on whatever m_Reserve holds, so the caller must fill the
			// reserve first.
			m_OtherAlreadyDownloadSize = 0L;
			m_Mode = MODE.DOWNLOAD;
		}

		public static CDialog CreateNotFreeSpaceDialog(CDialog.EType type, double dl_size, double free_space)
		{
			// Text comes from DSystemMessage. When the lookup returns the "Not Found" text, the
			// built-in format is used, where {0:0.00} turns 5.000976 into "5.00".
			string text = DSystemMessage.GetMessage("M0017_04");
			string displayText = null;
			//取得に失敗したら従前の処理
			if (text == "Not Found")
			{
				text = "ストレージの空き容量が足りません。\n【ダウンロードサイズ：{0:0.00}MB】";
				displayText = string.Format(text, dl_size);
			}
			else
			{
				displayText = string.Format(text, dl_size);
			}
			return new CDialog(type, DSystemMessage.GetMessage("M0017_01"),
								displayText,
								null, "", "", false);
		}



		/// <summary> データが足りないと指示された場合の緊急DL処理
		/// </summary>
		public static void BlockDownload(string ArcName)
		{
			//リモート設定なら無視
			if (CFile.GetLoadPriority() == CFile.LoadPriority.Local || CFile.GetLoadPriority() == CFile.LoadPriority.Remote1)
			{
				return;
			}

			//指定のチュートリアルがクリアしていなければ通信はしない
			if (CGameWork.IsTutorialClear("tutorial_dl_start") == false)
			{
				return;
			}

			// Builds the list as SceneDownload does, but replaces the shared reserve and runs
			// synchronously.
			List<string> files = new List<string>();
			files.Add(ArcName);

			List<string> dllist = GetNameToAssetBundle(files);

			if (dllist == null) return;
			List<DOWNLOAD> downloadList = new List<DOWNLOAD>();

			CAssetDownloader cAssetDl = Instance;

			for (int i = 0; i < dllist.Count; i++)
			{
				DOWNLOAD dl = CreateDownload(dllist[i]);
				if (dl != null) downloadList.Add(dl);
			}
			if (downloadList.Count == 0) return;

			cAssetDl.Clear();
			cAssetDl.m_Reserve = downloadList;

			cAssetDl.StartDownloadEveryTime();
			// The loop holds the caller until IsDone, so no frame advances meanwhile. Update is
			// called directly, with a 10 ms sleep between passes, and ends after the idle passes
			// that ExecuteDownload and END_1 wait out.
			while (true)
			{
				cAssetDl.Update();
				if (cAssetDl.IsDone())
				{
					break;
				}
				System.Threading.Thread.Sleep(10);
			}
			cAssetDl.Clear();
		}

		static public string CreateLogColor(string color, string txt)
		{
			// Returns the text unchanged; the color argument is ignored.
			return txt;
		}

		public static List<string> GetNameToAssetBundle(string filename)
		{
			Dictionary<string, JsonNode> dlinfo = Instance.m_DlInfo;
			// Returns null until manifests are loaded; the name is lowered so that it matches the
			// manifest keys.
			if (dlinfo == null || dlinfo.Count == 0) return null;
			string _filename = filename.ToLower();

			if (IsPackFile(_filename))		// バイナリファイル名で検索
			{
				DOWNLOAD.TYPE type = DOWNLOAD.GetExtOfType(_filename);
				foreach (string n in dlinfo.Keys)
				{
					// Sound files are searched only in manifests whose key contains "Sound",
					// movies only in ones containing "Movie", and everything else only in
					// manifests containing neither.
					switch (type)
					{
						case DOWNLOAD.TYPE.SOUND:
							if (n.IndexOf("Sound") == -1) continue;
							break;

						case DOWNLOAD.TYPE.MOVIE:
							if (n.IndexOf("Movie") == -1) continue;
							break;

						default:
							if (n.IndexOf("Sound") >= 0 || n.IndexOf("Movie") >= 0) continue;
							break;
					}


					JsonNode node = dlinfo[n][m_LocalInfoFileName];
					if (node.KeyIsValid(_filename))
					{
						string bin = _filename;
						List<string> ret = new List<string>{ bin };
						// A matched .acb also brings its .awb partner when the same manifest lists
						// it: "voice.acb" gives ["voice.acb", "voice.awb"].
						if (bin.EndsWith(".acb"))
						{
							bin = Path.ChangeExtension(bin, ".awb");
							if (node.KeyIsValid(bin))
							{
								ret.Add(bin);
							}
						}
						return ret;
					}
				}
			}
			else	// リソース名で検索
			{
				// The extension is the text after the last dot, and a name with no dot uses the
				// literal "non extension".
				string[] rs = _filename.Split(new char[] { '.' });
				string ext = rs.Length > 1 ? rs[rs.Length - 1] : "non extension";
				foreach (string n in dlinfo.Keys)
				{
					if (n.IndexOf("Movie") >= 0) continue;
					var pathDict = dlinfo[n];

					if (pathDict.KeyIsValid("resource"))
					{
						JsonNode resource = pathDict["resource"];
						if(resource.KeyIsValid(ext))
						{
							JsonNode ext_dict = resource[ext];
							// Bucket key is the first and last characters of the text before the
							// first dot: "chara01.prefab" looks in resource["prefab"]["c-1"].
							string acs = rs[0].Substring(0, 1) + "-" + rs[0].Substring(rs[0].Length - 1, 1);
							if (ext_dict.KeyIsValid(acs))
							{
								var index_node = ext_dict[acs];

								if (index_node.KeyIsValid(_filename))
								{
									// The stored number indexes the manifest's contents key list,
									// so it relies on GetKeys returning the same order the index
									// was built with.
									int boader = index_node[_filename].GetInt();
									JsonNode bundle = pathDict[m_LocalInfoFileName];
									string bin = bundle.GetKeys()[boader];
									List<string> ret = new List<string>{ bin };
									if (bin.EndsWith(".acb"))
									{
										bin = Path.ChangeExtension(bin, ".awb");    // オーディオデータ
										if (bundle.KeyIsValid(bin))
										{
											ret.Add(bin);
										}
									}
									return ret;
								}
							}
						}
					}
				}
			}

			return null;
		}

		public static List<string> GetNameToAssetBundle(List<string> resources)
		{
			// Results keep first-seen order with duplicates removed, and null is returned when
			// nothing matched.
			List<string> ret = new List<string>();

			foreach (string name in resources)
			{
				List<string> list = GetNameToAssetBundle(name);
				if (list != null)
				{
					for (int i = 0; i < list.Count; i++)
					{
						if(ret.Contains(list[i]) == false)
						{
							ret.Add(list[i]);
						}
					}
				}
			}

			if (ret.Count <= 0) return null;

			return ret;
		}

		private static DOWNLOAD CreateDownload (string ArcName)
		{
			// Lookups use the lowered name, while the URL below keeps the caller's spelling.
			string name = ArcName.ToLower();
			DOWNLOAD dl = null;

			Dictionary<string, JsonNode> dlinfo = Instance.m_DlInfo;

			foreach (string n in dlinfo.Keys)
			{
				JsonNode node = dlinfo[n][m_LocalInfoFileName];
				if (node.KeyIsValid(name))
				{
					JsonNode fileinfo = node[name];

					DOWNLOAD.TYPE type = DOWNLOAD.GetExtOfType(name);
					// Returns null when the index has the same md5 and the stored file exists with
					// exactly the listed size. It also gives null when no manifest lists the name.
					if (m_LocalInfo.KeyIsValid(m_NameOfKey[(int)type]))
					{
						JsonNode local = m_LocalInfo[m_NameOfKey[(int)type]];
						if (local.KeyIsValid(name))
						{
							string l_md5 = local[name]["md5"].GetString();
							string f_md5 = fileinfo["md5"].GetString();
							if (l_md5 == f_md5)
							{
								string path = GetStoragePath(type, name);
								if (File.Exists(path))
								{
									FileInfo temp = new FileInfo(path);
									long size = fileinfo["size"].GetLong();
									if (temp.Length == size)
									{
										return null;
									}
								}
							}
						}
					}
					// unload is true, so Init closes a loaded bundle or sound of the same name
					// before its file is replaced.
					dl = new DOWNLOAD(m_NetworkPath[type] + ArcName, fileinfo, true);
					// For a manifest with an "encryption" key, the URL gets "_" plus the file's
					// md5.
					if (dlinfo[n].KeyIsValid("encryption"))
					{
						dl.AddURL_MD5();
					}
					// Resume-capable temp name: a matching partial file from an earlier attempt
					// can be continued.
					dl.SetTempName(true);
					break;
				}
			}
			return dl;
		}

		//------------------------------------------------------------------------------
		public void Update()
		{
			switch (m_Mode)
			{
				// コンテンツLoad開始
				case MODE.LOAD_CONTENTS:
					//ダウンロード実行
					if (ExecuteDownload(true)) break;

					// The index load has finished; its single item came from Awake.
					m_DlEnd = true;

					if (IsError())
					{
						// An index that fails its checksum or does not parse means the stored
						// files cannot be trusted, so the four type folders are wiped and the
						// index starts empty.
						ClearCache();
						m_Error.Clear();
						ResetContents();
					}
					else
					{
						// Index loaded: the parsed JSON becomes the live index and its "version"
						// becomes m_Version.
						m_LocalInfo = m_Done[0].m_Json;
						m_Version = m_LocalInfo["version"].GetString();
						m_Done.Clear();
					}

					m_Mode = MODE.NONE;
					break;

				// 現状のファイルをチェック
				case MODE.LOCAL_CHECK:
					if (m_Task == null)
					{
						m_ContentsCheckPercent = 0.0f;
						// CreateLocalContentsList calls Clear and fills m_Reserve on the worker
						// thread; the main thread only polls the task until it completes.
						m_Task = Task.Run(() =>
						{
							CreateLocalContentsList();
						});
					}
					else if (m_Task.IsCompleted)
					{
						// The task result is not acted on; the check moves on even if building the
						// list threw.
						CheckTask(m_Task, "CreateLocalContentsList()");
						m_Task.Dispose();
						m_Task = null;
						m_Mode = MODE.LOCAL_CHECK_1;
					}
					break;

				case MODE.LOCAL_CHECK_1:
					//ローカルチェック実行
					if (CheckLocalContents()) break;

					m_DlEnd = true;
					SetActiveGage(false);
					// The index is saved only when entries were removed for missing or mismatched
					// files.
					if (m_Error.Count > 0)
					{
						SaveContentsJson();
					}
					m_ContentsCheckPercent = 1.0f;
					m_CheckLocalContants = true;
					m_Mode = MODE.NONE;

					break;

				// Jsonファイルダウンロード開始
				case MODE.GET_JSON:
					for (int i = 0; i < m_JsonFileName.Count; i++)
					{
						// SetJsonParse overrides the save path with the "JSON" marker, so the body
						// stays in memory and is parsed after the transfer.
						DOWNLOAD dl = new DOWNLOAD(m_JsonFileName[i], true);
						dl.SetJsonParse();
						m_Reserve.Add(dl);
					}
					m_Mode = MODE.GET_JSON_DL;
					break;

				case MODE.GET_JSON_DL:
					//ダウンロード実行
					if (ExecuteDownload()) break;

					m_DlEnd = true;
					if (IsError())
					{
						m_Mode = MODE.END;
						break;
					}

					// Each manifest is stored under its file name, so fetching the same name again
					// replaces the earlier manifest.
					for (int i = 0; i < m_Done.Count; i++)
					{
						m_DlInfo[m_Done[i].m_FileName] = m_Done[i].m_Json;
					}
					m_Done.Clear();

					m_Mode = MODE.END;

					break;

				// ダウンロードリストを作成開始
				// Json読み込み済で
				case MODE.CREATE_LIST_ALL:
					m_Complete = false;
					// CreateLumpList is started by name as a coroutine and sets m_Complete when it
					// ends.
					StartCoroutine("CreateLumpList");
					m_Mode = MODE.CREATE_LIST_ALL_WAIT;
					break;

				case MODE.CREATE_LIST_ALL_WAIT:
					UpdateGage();
					if(m_Complete == false)
					{
						break;
					}

					// A check-only run, or a list with nothing to fetch, ends without any dialog.
					if(m_CheckDownloadAll || m_Reserve.Count == 0)
					{
						m_CheckDownloadAll = false;
						m_Mode = MODE.END;
						break;
					}

					m_Mode = MODE.CHECK_FREE_SPACE;
					// The goto runs the space check in the same frame instead of waiting for the
					// next Update.
					goto case MODE.CHECK_FREE_SPACE;

				//空き容量と比較
				case MODE.CHECK_FREE_SPACE:
					long device_size = 1024 * 1024;
					// Same MB conversion as in SceneDownload, applied to the remaining difference
					// size.
					double dl_size = (double)(GetFreeSpaceCheckSize() + 1023L) / device_size;
					double free_space = CFile.GetFreeDiscSpaceMB();
					if (free_space < dl_size)
					{
						// OK repeats the check, so the user can free space and try again; Cancel
						// ends with IsCancel true.
						m_Dialog = CreateNotFreeSpaceDialog(CDialog.EType.OkCancel, dl_size, free_space);
						m_Mode = MODE.CHECK_FREE_SPACE_DIALOG;
						break;
					}
					if(m_SkipDialog)
					{
						m_SkipDialog = false;
						ClearGage(true, "しばらくおまちください");
						m_Mode = MODE.DOWNLOAD_ALL;
						break;
					}
					long dl_SizeUnit = GetDownloadSize();
					double dl_sizeMB = dl_SizeUnit / (1024.0 * 1024.0);
					// The confirmation shows at least 0.01 MB: 8,000 bytes (below 10,240) show
					// 0.01, and 3,145,728 bytes show 3.00.
					if (dl_SizeUnit < 10 * 1024)
					{
						dl_sizeMB = 0.01d;
					}

					m_Dialog = new CDialog(CDialog.EType.OkCancel, DSystemMessage.GetMessage("M0017_01"),
						string.Format(DSystemMessage.GetMessage("M0017_02"), dl_sizeMB),
						null, "", "", false);
					m_Mode = MODE.INQUIRY_DOWNLOAD_ALL;
					break;

				// ダウンロード可否の返答
				case MODE.CHECK_FREE_SPACE_DIALOG:
					if (m_Dialog.m_SelectBtn == 0)
					{
						m_Mode = MODE.CHECK_FREE_SPACE;
						break;
					}
					if (m_Dialog.m_SelectBtn != 1) break;
					m_Cancel = true;
					m_Mode = MODE.END;
					break;

				// ダウンロード可否の返答
				case MODE.INQUIRY_DOWNLOAD_ALL:
					// The gauge is hidden while the dialog is waiting and shown again by ClearGage
					// once OK is chosen.
					SetActiveGage(false);
					if (m_Dialog.m_SelectBtn == 0)
					{
						ClearGage(true, "しばらくおまちください");
						m_Mode = MODE.DOWNLOAD_ALL;
						break;
					}
					if (m_Dialog.m_SelectBtn != 1) break;
					m_Cancel = true;
					m_Mode = MODE.END;
					break;

				// ダウンロード開始
				case MODE.DOWNLOAD_ALL:
					//ダウンロード実行
					if (ExecuteDownload()) break;



					m_DlEnd = true;
					if (IsError())
					{
						// OK moves the failed items back and downloads again; Cancel ends with
						// IsCancel true.
						m_Dialog = new CDialog(CDialog.EType.OkCancel, CDialog.ETitle.Error,
								"ダウンロードに失敗しました。\n\nリトライしますか？",
								null, "", "", false);
						m_Mode = MODE.ERROR_DOWNLOAD_ALL;
						break;
					}

					m_Mode = MODE.END;
					break;

				// ダウンロード失敗
				case MODE.ERROR_DOWNLOAD_ALL:
					if (m_Dialog.m_SelectBtn == 0)// OK
					{
						RetryDownload();
						m_Mode = MODE.DOWNLOAD_ALL;
						break;
					}
					if (m_Dialog.m_SelectBtn != 1) break;
					m_Cancel = true;
					m_Mode = MODE.END;
					break;

				// ダウンロードの実行
				case MODE.DOWNLOAD:
					//ダウンロード実行
					if (ExecuteDownload()) break;

					// This mode ends at END whether or not items failed; callers check IsError
					// themselves.
					m_DlEnd = true;
					m_Mode = MODE.END;
					break;

				// ダウンロード終了
				case MODE.END:
					// With errors, the state goes idle at once; otherwise END_1 waits a few frames
					// before hiding the gauge.
					if (m_Error.Count > 0)
					{
						SetActiveGage(false);
						m_Mode = MODE.NONE;
					}
					else
					{
						m_Wait = 0;
						m_Mode = MODE.END_1;
					}
					break;

				// アセットの状態をチェック
				case MODE.END_1:
					m_Wait++;
					// Three END_1 passes go by; a fallback gauge attached by this class is
					// detached and its canvas hidden.
					if (m_Wait >= 3)
					{
						SetActiveGage(false);
						if (m_EndNull)
						{
							SetGageParent(null, null,true);
							m_Canvas.SetActive(false);
							m_EndNull = false;
						}
						m_Mode = MODE.NONE;
						break;
					}
					break;
			}
		}

		private void SaveContentsJson()
		{
			// Runs after every successful managed download, so a batch rewrites the whole file
			// once per file.
			m_LocalInfo.Set("version", m_Version);

			string dst = m_LocalInfo.Serialize();
			byte[] data = CZlib.Encode(Encoding.UTF8.GetBytes(dst));

			//簡易的な暗号化
			var random = new CRandom();
			// Seeded with the encoded length, which LoadContents can rebuild as the file length
			// minus the two trailing bytes.
			random.SetSeed((uint)data.Length);

			// The ushort sum wraps around; the low byte of the running sum is added to each data
			// byte, with byte wrap-around.
			ushort sum = CHECKSUM;
			for (int i = 0; i < data.Length; i++)
			{
				sum += (ushort)(random.Rand() & 0xFFFF);
				data[i] += (byte)(sum & 0xFF);
			}

			FileStream writer = File.Open(m_LocalInfoFilePath, FileMode.Create, FileAccess.Write);
			writer.Write(data, 0, data.Length);

			// チェックサム情報の挿入
			byte[] sumByte = BitConverter.GetBytes(sum);
			writer.Write(sumByte, 0, sumByte.Length);
			writer.Close();
		}

		private static byte[] LoadContents(string path)
		{
			ushort sum = 0;
			// Used only as a two-byte buffer sized to a ushort.
			byte[] sumByte = BitConverter.GetBytes(sum);

			FileStream reader = File.Open(path, FileMode.Open);
			// A file no longer than the two-byte trailer cannot hold any data, so null is
			// returned.
			if (reader.Length <= sumByte.Length)
			{
				reader.Close();
				return null;
			}

			byte[] data = new byte[reader.Length - sumByte.Length];
			reader.Read(data, 0, data.Length);
			reader.Read(sumByte, 0, sumByte.Length);

			reader.Close();

			var random = new CRandom();
			random.SetSeed((uint)(data.Length ));

			sum = CHECKSUM;
			// Rebuilds the same sequence as SaveContentsJson and subtracts it, which undoes the
			// masking byte for byte.
			for (int i = 0; i < data.Length; i++)
			{
				sum += (ushort)(random.Rand() & 0xFFFF);
				data[i] -= (byte)(sum & 0xFF);
			}

			// The rebuilt sum must equal the stored trailer; a truncated or altered file gives
			// null, and LOAD_CONTENTS then treats the load as failed.
			if (BitConverter.ToUInt16(sumByte, 0) != sum)
			{
				return null;
			}

			byte[] json = CZlib.Decode(data);
			if (json == null) return null;

			return json;
		}

		private void CreateLocalContentsList()
		{
			// Runs on a worker thread. Each indexed file becomes a DOWNLOAD whose URL is the bare
			// name, with unload false, so nothing loaded is closed and the save path resolves into
			// the storage folder.
			Clear();

			for (int i = 0; i < m_NameOfKey.Length; i++)
			{
				if (m_LocalInfo.KeyIsValid(m_NameOfKey[i]))
				{
					JsonNode node = m_LocalInfo[m_NameOfKey[i]];
					List<string> keys = node.GetKeys();
					for (int j = 0; j < keys.Count; j++)
					{
						DOWNLOAD dl = new DOWNLOAD(keys[j], node[keys[j]], false);
						m_Reserve.Add(dl);
					}
				}
			}
		}

		private bool CheckLocalContents()
		{
			if (m_DlEnd)
			{
				m_Wait = 0;
				m_DlEnd = false;
			}

			// Completed MD5 tasks are taken in place; index i names the same file in m_CheckTask
			// and m_Download.
			for (int i = 0; i < m_CheckTask.Count;)
			{
				if (m_CheckTask[i].IsCompleted == false)
				{
					i++;
					continue;
				}
				string md5 = m_CheckTask[i].Result;

				m_CheckTask[i].Dispose();
				m_CheckTask[i] = null;
				m_CheckTask.RemoveAt(i);

				DOWNLOAD dl = m_Download[i];
				m_Download.RemoveAt(i);

				// A matching hash marks the file good. A mismatch, or null for a missing file,
				// drops the file from the index.
				if (md5 == dl.m_FileInfo["md5"].GetString())
				{
					m_Done.Add(dl);
				}
				else
				{
					m_Error.Add(dl);

					//ファイルがないか不一致だから、LocalContentsから除去する
					string key = m_NameOfKey[(int)dl.m_Type];
					JsonNode bundle = m_LocalInfo[key];
					bundle.Remove(dl.m_FileName);
					m_LocalInfo.Set(key, bundle);

					string path = dl.m_SavePath.Substring(m_StoragePath.Length);

					// The file is deleted only when it existed; a missing file returns null and
					// has nothing to delete.
					if (md5 != null)
					{
						File.Delete(dl.m_SavePath);
					}
				}
			}

			while (m_Reserve.Count > 0)
			{
				// No more than CHECK_TASK_MAX hashes run at once; the rest wait for later frames.
				if (m_Download.Count >= CHECK_TASK_MAX) break; //だめだったら時間差回して待つ

				DOWNLOAD dl = m_Reserve[0];
				m_Reserve.RemoveAt(0);

				// The lambda captures the loop-local dl, so each task hashes its own file.
				m_CheckTask.Add(Task.Run(() => { return dl.CalcMD5(); }));
				m_Download.Add(dl);
			}

			int maxFil = m_Reserve.Count + m_Download.Count + m_Done.Count + m_Error.Count;
			int curFil = m_Done.Count + m_Error.Count;

			if( maxFil != 0 )
			{
				// For example, 3 checked out of 12 gives 0.25.
				m_ContentsCheckPercent = curFil / (float)maxFil;
			}

			m_Progress = (float)curFil / (float)(m_Reserve.Count + m_Download.Count + m_Done.Count + m_Error.Count);
			UpdateGage();

			bool ret = m_Reserve.Count > 0 || m_Download.Count > 0;
			// Once nothing is pending, the method returns true for four more calls and false on
			// the fifth.
			if (ret == true) return ret;

			m_Wait++;
			return m_Wait < 5;
		}

		private IEnumerator CreateLumpList()
		{
			// First counts every manifest entry so that progress can be shown as a fraction of the
			// total.
			int maxContents = 0;
			int progress = 0;
			foreach (JsonNode v in m_DlInfo.Values)
			{
				JsonNode dl = v[m_LocalInfoFileName];
				
				maxContents += dl.Count;
			}
			
			System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
			float checkMaxPer = 1f;

			foreach (JsonNode v in m_DlInfo.Values)
			{
				// Manifests with an "encryption" key get md5-suffixed URLs for all their files.
				bool add_url_md5 = false;
				if (v.KeyIsValid("encryption"))
				{
					add_url_md5 = true;
				}

				JsonNode dlList = v[m_LocalInfoFileName];
				var c = dlList.GetKeys();
				foreach (string n in c)
				{
					JsonNode fileinfo = dlList[n];
					// Entries marked "every" are left out of the bulk list; CreateDownload, used
					// by SceneDownload and BlockDownload, does not check that key.
					if (fileinfo.KeyIsValid("every")) continue;

					DOWNLOAD dl = null;
					DOWNLOAD.TYPE type = DOWNLOAD.GetExtOfType(n);

					if (m_LocalInfo.KeyIsValid(m_NameOfKey[(int)type]))
					{
						JsonNode local = m_LocalInfo[m_NameOfKey[(int)type]];
						// A file the index does not list is fetched in full and may resume from an
						// earlier partial file.
						if (local.KeyIsValid(n) == false)
						{
							dl = new DOWNLOAD(m_NetworkPath[type] + n, fileinfo, true);
							if (add_url_md5)
							{
								dl.AddURL_MD5();
							}

							dl.SetTempName(true);
						}
						else
						{
							var v1 = local[n];
							// An indexed file is fetched again only when its md5 differs; matching
							// entries add nothing to the list.
							if (fileinfo["md5"].GetString() != v1["md5"].GetString())
							{
								dl = new DOWNLOAD(m_NetworkPath[type] + n, fileinfo, true);
								// Only the growth counts toward space: a new size of 10,000
								// (12,288 rounded) over an old 5,000 (8,192 rounded) needs 4,096;
								// a smaller file needs 0.
								dl.CalcFileSize(v1["size"].GetLong());
								if (add_url_md5)
								{
									dl.AddURL_MD5();
								}

								// No resume: this deletes both the stored file and any temp file
								// while the list is being built, before any download starts.
								dl.SetTempName(false);
							}
						}
					}
					else
					{
						// No index section exists yet for this type, so every file of the type is
						// fetched.
						dl = new DOWNLOAD(m_NetworkPath[type] + n, fileinfo, true);
						if (add_url_md5)
						{
							dl.AddURL_MD5();
						}
						dl.SetTempName(true);
					}

					if (dl != null)
					{
						m_DownLoadSize += dl.m_FileSize4096;
						m_DifferenceSize += dl.m_DifferenceFileSize;
						m_Reserve.Add(dl);
					}

					//一応こみこみ進捗ゲージに変えてみる
					m_Progress = (float)(++progress) / (float)maxContents * checkMaxPer;
					m_DownloadPercent = m_Progress;

					// Yields to the next frame once about 16 ms have passed, so building a long
					// list does not freeze a frame.
					if (sw.ElapsedMilliseconds >= 16.0f)
					{
						yield return null;
						sw.Restart();
					}
				}
			}

			m_Complete = true;
		}

		/// <summary> ダウンロードを進める
		/// true = 処理中, false = 処理完了
		/// </summary>
		private bool ExecuteDownload(bool gageUpdate = true, bool otherUse = false)
		{
			// Each call polls the active items, files finished ones as done or failed, starts more
			// items from the reserve, and updates progress. It returns true while the phase is
			// still running.
			if (m_DlEnd)
			{
				m_Wait = 0;
				m_DlEnd = false;
			}

			for (int i = 0; i < m_Download.Count;)
			{
				// DOWNLOAD.Update returns true once the item has reached a final state.
				if (m_Download[i].Update() == false)
				{
					i++;
					continue;
				}

				DOWNLOAD dl = m_Download[i];
				// Disposing frees the request and file stream; the status, JSON and file info stay
				// readable.
				dl.Dispose();
				m_Download.RemoveAt(i);

				if (dl.IsSuccess())
				{
					m_Done.Add(dl);
					// The space still needed shrinks by the rounded size of each finished file.
					m_DifferenceSize -= dl.m_DifferenceFileSize;

					// 管理対象ならローカルのコンテンツ一覧に登録して保存する
					if (dl.IsOutOfControle() == false)
					{
						// Managed types are recorded and saved per file, so an interrupted batch
						// keeps the files that already finished.
						string key = m_NameOfKey[(int)dl.m_Type];
						if (m_LocalInfo.KeyIsValid(key))
						{
							JsonNode bundle = m_LocalInfo[key];
							bundle.Set(dl.m_FileName, dl.m_FileInfo);
							m_LocalInfo.Set(key, bundle);
						}
						else
						{
							JsonNode bundle = new JsonNode(new Dictionary<string, object>());
							bundle.Set(dl.m_FileName, dl.m_FileInfo);
							m_LocalInfo.Set(key, bundle);
						}
						SaveContentsJson();
					}
				}
				else
				{
					m_Error.Add(dl);
				}
			}

			// エラーがなければ次のダウンロードを開始する
			while (m_Error.Count == 0 && m_Reserve.Count > 0 && m_Download.Count < DL_MAX)
			{
				// Start may finish at once, for example when a complete temp file already matches;
				// the next Update then reports it done.
				m_Reserve[0].Start();
				m_Download.Add(m_Reserve[0]);
				m_Reserve.RemoveAt(0);
			}

			// Finished items count 1, active items their fraction and failed items 0: 2 done, 1
			// active at 0.5 and 1 waiting give 2.5/4 = 0.625.
			float progress = m_Done.Count;
			foreach (DOWNLOAD download in m_Download)
			{
				progress += download.m_DownloadProgress;
			}
			float total = m_Reserve.Count + m_Download.Count + m_Done.Count + m_Error.Count;
			m_Progress = progress / total;
			m_DownloadPercent = m_Progress;

			if (m_DownLoadSize > 0L)
			{
				// Byte progress is estimated as total size times the item-based fraction, not read
				// from the actual bytes received.
				m_ProgressSize = (long)((double)m_DownLoadSize * (double)m_Progress);
			}
			else
			{
				m_ProgressSize = 0L;
			}

			if (gageUpdate)
			{
				UpdateGage(otherUse);
			}

			// With errors, the phase ends as soon as in-flight items drain, skipping the idle
			// passes below.
			if (m_Error.Count > 0)
			{
				return m_Download.Count > 0;
			}

			bool ret = m_Reserve.Count > 0 || m_Download.Count > 0;
			if (ret == true) return ret;

			// Same idle wait as CheckLocalContents: four extra true results, then false.
			m_Wait++;
			return m_Wait < 5;
		}

		private void ClearGage(bool show = true, string title = "")
		{
			// Goes through SetActiveGage, so a hide is dropped when auto-off is disabled; fill and
			// text are reset either way.
			SetActiveGage(show);

			if (m_PercentGage != null) m_PercentGage.fillAmount = 0.0f;
			if (m_PercentText != null) m_PercentText.text = null;
		}

		/// <summary> ゲージの更新
		/// </summary>
		private void UpdateGage(bool otherUse = false)
		{
			if(otherUse == false)
			{
				// Item-based percentage: 0.625 shows as "62.50".
				if ( m_PercentGage != null ) m_PercentGage.fillAmount = m_Progress;
				if ( m_PercentText != null )
				{
					//非表示になっていたら復帰 
					if (m_PercentText.gameObject.activeSelf == false) m_PercentText.gameObject.SetActive(true);

					m_PercentText.text = ( m_Progress * 100.0f ).ToString( "0.00" );
				}
				return;
			}

			// ダウンロードで既に保存済みのアセットファイルを除いた合計サイズ
			long maxSize = m_DownLoadSize + m_OtherAlreadyDownloadSize;
			// Size-based percentage: 4 MB done of 8 MB, plus 2 MB already present on both sides,
			// gives 6/10 = 0.6.
			float percent = (float)((double)(m_ProgressSize + m_OtherAlreadyDownloadSize) / (double)maxSize);

			if( m_PercentGage != null ) m_PercentGage.fillAmount = percent;
			if( m_PercentText != null ) m_PercentText.text = ( percent * 100.0f ).ToString( "0.00" );
		}

		//============================================================
		public class DOWNLOAD : IDisposable
		{
			/// <summary>
			/// One file's transfer and verification. Start begins it, the owner calls Update each
			/// frame until it returns true, then reads IsSuccess and disposes it.
			/// </summary>
			public TYPE m_Type { get; set; }                // ダウンロードの種類
			private STAT m_Stat = STAT.NONE; 		// ダウンロードの状態
			/// <summary>
			/// Time of the last change in received bytes; the stall timeout is measured from it.
			/// </summary>
			private DateTime m_Time;							// 通信開始時間

			//----------
			public string m_URL;            // URL
			public string m_SavePath;       // 端末上のパス
			public string m_FileName;       // ファイル名
			public long m_FileSize = 0;     // ファイルのサイズ 端末にファイルがない場合は、ダウンロード中にこの値は書き換わる
			/// <summary>
			/// Size rounded up to whole 4096-byte clusters: 5,000 becomes 8,192, 4,096 stays 4,096,
			/// and 0 stays 0.
			/// </summary>
			public long m_FileSize4096 = 0;		// 格納時にクラスタの倍数になるサイズ 
			/// <summary>
			/// Extra storage this file needs. It equals the rounded size for a new file;
			/// CalcFileSize reduces it by the size of the older copy.
			/// </summary>
			public long m_DifferenceFileSize = 0;
			/// <summary>
			/// Last downloadedBytes value seen; a change restarts the stall timer.
			/// </summary>
			private long m_ReadFileSize = 0;

			/// <summary>
			/// Manifest entry for the file; "md5" and "size" drive resume, verification and index
			/// updates.
			/// </summary>
			public JsonNode m_FileInfo = null; // ファイルの固有情報
			/// <summary>
			/// A JSON item's transfer fills its progress up to 0.75, and parsing fills the rest.
			/// </summary>
			private const float JSON_PER_MAX = 0.75f;

			//--UI
			public float m_DownloadProgress = 0.0f;  // ダウンロードの進捗度（0.0f ～ 1.0f）
			public string m_Error = null;              // エラーだった場合の内容

			public JsonNode m_Json = null;			// アセットのファイル情報
			private Task<JsonNode> m_Task = null;
			/// <summary>
			/// The MASTERDATA state polls and frees this task, so it must be set by the time Update
			/// reaches that state.
			/// </summary>
			public Task m_TaskMaster = null;
			//--Web
			private UnityWebRequest m_Request = null;				// HttpRequest
			private UnityWebRequestAsyncOperation m_Async = null;	// HttpAsync

			//--File
			private FileStream m_FileStream = null;
			/// <summary>
			/// Pending whole-file read for items whose URL is a local path.
			/// </summary>
			private Task<int> m_Await = null;

			/// <summary>
			/// Whole-file bytes for local reads and for the decoded index.
			/// </summary>
			private byte[] m_ReadByte = null;

			//--保存用
			public string m_TmpPath;
			/// <summary>
			/// Whether Start should try to continue a partial temp file; Start and SetTempName
			/// clear it when no usable partial file exists.
			/// </summary>
			public bool m_Resume;

			/// <summary>
			/// Negative values are failures and 1..5 are in progress. IsDone treats NONE as
			/// finished, so an item that was never started reports done.
			/// </summary>
			public enum STAT
			{
				NONE = 0,       // 初期
				RESUME = 1,     // 再開チェック
				CONNECTIONG = 2,	// 通信開始
				CHECK = 3,      // ファイルの妥当性チェック中状態
				MASTERDATA = 4,
				PARSEJSON = 5,      // Jsonファイルのパース処理中

				SUCCESS = 6,        // 正常終了

				ERROR_HTTP = -1,    // ネットワークエラー
				ERROR_NETWORK = -2,	// ネットワークエラー
				ERROR_FAILURE = -3, // 受信したファイルの整合性が不正

				ERROR_JSON = -10,   // Jsonのパースに失敗
			}

			/// <summary>
			/// Order must match m_NameOfType, and the first four entries also match the index keys
			/// in m_NameOfKey.
			/// </summary>
			public enum TYPE
			{
				ASSETBUNDLE,    // アセットバンドル
				SOUND,          // サウンド
				MOVIE,			// ムービー
				OTHER,          // その他
				MASTERDATA,		// マスタデータ
				OUT_OF_CONTROLE,
			}

			public bool IsOutOfControle()
			{
				// These types are never written into the local index when they succeed.
				return m_Type == TYPE.MASTERDATA || m_Type == TYPE.OUT_OF_CONTROLE;
			}

			public bool IsTypeAssetBundle()
			{
				return m_Type == TYPE.ASSETBUNDLE;
			}

			public bool IsTypeSound()
			{
				return m_Type == TYPE.SOUND;
			}

			public bool IsTypeMovie()
			{
				return m_Type == TYPE.MOVIE;
			}

			public bool IsTypeOther()
			{
				return m_Type == TYPE.OTHER;
			}

			public bool IsTypeMasterData()
			{
				return m_Type == TYPE.MASTERDATA;
			}

			public bool IsDownload()
			{
				return m_Stat == STAT.RESUME || m_Stat == STAT.CONNECTIONG;
			}

			public bool IsDone()
			{
				// Only the in-progress range 1..5 counts as not done; errors, NONE and SUCCESS all
				// end the item.
				if (m_Stat >= STAT.RESUME && m_Stat <= STAT.PARSEJSON) return false;
				return true;
			}

			public bool IsSuccess()
			{
				return m_Stat == STAT.SUCCESS;
			}

			public bool IsError()
			{
				return m_Stat < STAT.NONE;
			}

			public string GetString()
			{
				return m_Request.downloadHandler.text;
			}

			public void SetAbort()
			{
				m_Request.Abort();
			}

			public void Dispose()
			{
				if (m_Request != null)
				{
					m_Request.Dispose();
					m_Request = null;
				}
				if (m_FileStream != null)
				{
					m_FileStream.Dispose();
					m_FileStream = null;
				}
			}

			/// <summary>
			/// Decides by extension, ignoring case: "Voice.AWB" is SOUND. MASTERDATA and
			/// OUT_OF_CONTROLE are never returned.
			/// </summary>
			public static TYPE GetExtOfType(string name)
			{
				string file = name.ToLower();
				if (file.EndsWith(".arc"))
				{
					return TYPE.ASSETBUNDLE;
				}
				else if (file.EndsWith(".acb") || file.EndsWith(".awb"))
				{
					return TYPE.SOUND;
				}
				else if (file.EndsWith(".usm"))
				{ 
					return TYPE.MOVIE;
				}
				else
				{
					return TYPE.OTHER;
				}
			}

			private void Init(string url, bool unload = false)
			{
				m_URL = url;
				// The file name is the last path segment of the URL.
				m_FileName = System.IO.Path.GetFileName(m_URL);
				m_Type = GetExtOfType(m_FileName);
				if (unload)
				{
					// With unload requested, and unless the load priority is Remote1, the loaded
					// bundle or sound of the same name is closed first so its file can be
					// replaced.
					if (CFile.GetLoadPriority() != CFile.LoadPriority.Remote1)
					{
						if (IsTypeAssetBundle())
						{
							CAssetBundleMgr.Close(m_FileName, true, true, false);
						}
						else if (IsTypeSound())
						{
							String soundName = System.IO.Path.GetFileNameWithoutExtension(m_FileName);
							if (CSound.IsBgmLoad(soundName))
							{
								CSound.BgmUnload(soundName);
							}
							else if (CSound.IsSeLoad(soundName))
							{
								CSound.SeUnload(soundName);
							}
							else if (CSound.IsVoiceLoad(soundName))
							{
								CSound.VoiceUnload(soundName);
							}
						}
					}
				}
			}

			/// <summary>
			/// True for a file not stored before; CalcFileSize sets it to false.
			/// </summary>
			public bool m_New = true;
			/// <summary> コンストラクタ
			/// </summary>
			public DOWNLOAD(string url, bool save = true)
			{
				Init(url);
				// Without save, the path stays null and the body remains in the request's own
				// handler.
				if (save)
				{
					m_SavePath = GetStoragePath(m_Type, m_FileName);
				}
			}
			/// <summary> コンストラクタ
			/// </summary>
			public DOWNLOAD(string url, JsonNode info, bool unload)
			{
				Init(url, unload);
				m_SavePath = GetStoragePath(m_Type, m_FileName);
				m_FileInfo = info;

				// Without a "size" key, both size fields stay zero and the file adds nothing to
				// size totals.
				if (info != null && info.KeyIsValid("size"))
				{
					long s = info["size"].GetLong();
					m_FileSize4096 = (s + 4095L) / 4096L * 4096L;
					m_DifferenceFileSize = m_FileSize4096;
				}
			}

			/// <summary> コンストラクタ
			/// </summary>
			public DOWNLOAD(CDownloadData.CMasterInfo info)
			{
				// Master data gets a generated file info holding its hash and size, so the same
				// size and md5 checks apply as for other files.
				m_Type = TYPE.MASTERDATA;
				m_FileName = info.m_FileName;
				m_URL = GetNetworkPath(m_Type) + m_FileName;
				m_SavePath = GetStoragePath(m_Type, m_FileName);

				m_FileInfo = new JsonNode(new Dictionary<string, object>());
				m_FileInfo.Set("md5", info.m_Hash);
				m_FileInfo.Set("size", info.m_DataSize);

				m_FileSize4096 = info.m_FormatSize;
				m_DifferenceFileSize = m_FileSize4096;
			}

			public void AddURL_MD5()
			{
				// Only network URLs that have an md5 get the suffix: name "a.arc" becomes "a.arc_"
				// plus the md5.
				if (m_URL.StartsWith("http"))
				{
					if (m_FileInfo.KeyIsValid("md5"))
					{
						m_URL = m_URL + "_" + m_FileInfo["md5"].GetString();
					}
				}
			}

			public string GetWriteFilePath()
			{
				// Writes go to the temp path once SetTempName has set one; CheckStart later moves
				// the temp file onto the final path.
				if (m_TmpPath == null)
				{
					return m_SavePath;
				}
				return m_TmpPath;
			}

			public void SetTempName(bool resume)
			{
				string directry = Path.GetDirectoryName(m_SavePath);
				// The temp prefix is CSecurity.EncodeMD5 of the reversed file name ("a.arc"
				// reversed is "cra.a"); the suffix is the expected md5.
				string encode = CSecurity.EncodeMD5(new string(Path.GetFileName(m_SavePath).Reverse().ToArray()));
				string temp_file = new string(m_FileInfo["md5"].GetString().ToArray());
				m_TmpPath = directry + "/" + encode + "_" + temp_file;
				m_TmpPath = m_TmpPath.Replace('\\', '/');
				m_Resume = resume;
				// Without resume, both the stored file and any temp file are removed so the
				// download starts from nothing.
				if (resume == false)
				{
					DeleteFile();
					return;
				}

				// With resume, the finished file is removed and only the temp file can be
				// continued.
				if (File.Exists(m_SavePath))
				{
					File.Delete(m_SavePath);
				}

				string[] files = Directory.GetFiles(directry, encode + "_*");
				if (files.Length == 0)
				{
					m_Resume = false;
					return;
				}

				int count = 0;
				for (int i = 0; i < files.Length; i++)
				{
					String path = files[i].Replace('\\', '/');
					// The exact temp file is kept unless it is already larger than the expected
					// size.
					if (path == m_TmpPath)
					{
						FileInfo info = new FileInfo(path);
						long size = m_FileInfo["size"].GetLong();
						if (info.Length > size)
						{
							File.Delete(path);
						}
						else
						{
							count++;
						}
						continue;
					}

					// Splitting the whole returned path on '_' gives two parts only when the
					// underscore before the md5 is the only one; any other count deletes the file,
					// as does a suffix with a different md5.
					String[] temp = files[i].Split(new char[] { '_' });
					if (temp.Length != 2)
					{
						File.Delete(path);
						continue;
					}
					if (temp[1] != temp_file)
					{
						File.Delete(path);
					}
				}

				// Resume only when exactly one matching temp file survived.
				if (count != 1)
				{
					m_Resume = false;
				}
			}

			public void CalcFileSize(long size)
			{
				// Rounds the old size to clusters. With the new rounded size at 12,288 and an old
				// file of 5,000 (8,192), the difference becomes 4,096; it never goes below 0.
				size = ((size + 4095L) / 4096L) * 4096L;
				m_DifferenceFileSize = m_FileSize4096 > size ? m_FileSize4096 - size : 0;
				m_New = false;
			}

			public void SetJsonParse()
			{
				// The "JSON" marker keeps the body in memory, sends the item to PARSEJSON after
				// transfer, and keeps it out of the index.
				m_SavePath = "JSON";
				m_Type = TYPE.OUT_OF_CONTROLE;
			}
			public void SetContentsJsonParse()
			{
				// The "CONTENTS_JSON" marker makes Start read the URL as the local index file
				// through LoadContents.
				m_SavePath = "CONTENTS_JSON";
				m_Type = TYPE.OUT_OF_CONTROLE;
			}

			/// <summary> 処理開始
			/// </summary>
			public void Start()
			{
				m_DownloadProgress = 0.0f;
				m_ReadFileSize = 0L;
				// Network URLs download; any other URL is read as a local file path.
				if (m_URL.StartsWith("http"))
				{
					// 最初は同じファイルがあるかチェック

					if (m_Resume)
					{
						string path = GetWriteFilePath();
						m_Resume = File.Exists(path);
						if (m_Resume)
						{
							long size = m_FileInfo["size"].GetLong();
							FileInfo temp = new FileInfo(path);
							// A temp file larger than expected is discarded. One of exactly the
							// expected size is hashed; if it matches, it is moved into place and
							// the item succeeds without any request.
							if (temp.Length > size)
							{
								DeleteFile();
								m_Resume = false;
							}
							else if (temp.Length == size)
							{
								string md5 = CalcMD5toPath(path);
								string hash = m_FileInfo["md5"].GetString();
								if (md5 == hash)
								{
									m_FileSize = size;
									if (m_TmpPath != null && File.Exists(m_TmpPath))
									{
										if (File.Exists(m_SavePath))
										{
											File.Delete(m_SavePath);
										}

										File.Move(m_TmpPath, m_SavePath);
									}
									m_DownloadProgress = 1.0f;
									m_Stat = STAT.SUCCESS;
									return;
								}

								DeleteFile();
								m_Resume = false;
							}
						}
					}

					if (m_Resume)
					{
						// A HEAD request with a small Range probes whether the server answers 206
						// Partial Content, that is, whether it supports resuming.
						m_Request = new UnityWebRequest(m_URL, "HEAD");
						m_Request.timeout = m_TimeOut;
						m_Request.SetRequestHeader("Range", "bytes=" + 10 + "-" + 20);
						m_Async = m_Request.SendWebRequest();
						m_Stat = STAT.RESUME;
					}
					else
					{
						StartDL();
					}
				}
				else
				{
					// キャッシュファイルからデータを読む
					if (m_SavePath == "CONTENTS_JSON")
					{
						// The decoded index is parsed in PARSEJSON; a null result means the size,
						// trailer or decode check failed.
						m_ReadByte = LoadContents(m_URL);
						if (m_ReadByte != null)
						{
							m_DownloadProgress = JSON_PER_MAX;
							m_Stat = STAT.PARSEJSON;
						}
						else
						{
							m_Stat = STAT.ERROR_JSON;
						}
					}
					else
					{
						m_FileStream = new FileStream(m_URL, FileMode.Open, FileAccess.Read);
						m_FileSize = m_FileStream.Length;
						m_ReadByte = new byte[m_FileSize];
						// The whole file is read in one async call; CONNECTIONG watches the stream
						// position for progress.
						m_Await = m_FileStream.ReadAsync(m_ReadByte, 0, (int)m_FileSize);
						m_Stat = STAT.CONNECTIONG;
					}
				}
			}

			private void StartDL()
			{
				// Saved items stream straight to the temp or final path. JSON and null-path items
				// keep the default handler so the body can be read from memory.
				m_Request = UnityWebRequest.Get(m_URL);
				m_Time = DateTime.Now;
				if (m_SavePath != null)
				{
					if (m_SavePath != "JSON")
					{
						m_Request.downloadHandler = new DownloadHandlerFile(GetWriteFilePath());
					}
				}
				m_Async = m_Request.SendWebRequest();
				m_Stat = STAT.CONNECTIONG;
			}

			public string CalcMD5(bool calc=true)
			{
				// With calc false, it returns the manifest md5 when the size matches, "ignore
				// size" when it does not, "Ok" without file info, and null when the file is
				// missing.
				if (calc)
				{
					return CalcMD5toPath(m_SavePath);
				}
				else if (File.Exists(m_SavePath))
				{
					if (m_FileInfo != null)
					{
						FileInfo info = new FileInfo(this.m_SavePath);
						long l = this.m_FileInfo["size"].GetLong();
						if (info.Length != l)
						{
							return "ignore size";
						}
						return this.m_FileInfo["md5"].GetString();
					}
					return "Ok";
				}
				return null;
			}

			public static string CalcMD5toPath(string path)
			{
				// Returns the lowercase hex digest (32 characters for MD5), or null for a missing
				// file.
				if (File.Exists(path))
				{
					using (MD5CryptoServiceProvider md5CryptoServiceProvider = new MD5CryptoServiceProvider())
					{
						using (FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read))
						{
							return GetHashString(md5CryptoServiceProvider.ComputeHash(fileStream));
						}
					}
				}
				return null;
			}

			private static string GetHashString(byte[] hash)
			{
				StringBuilder stringBuilder = new StringBuilder();
				foreach (byte b in hash)
				{
					stringBuilder.Append(b.ToString("x2"));
				}
				return stringBuilder.ToString();
			}

			private void DeleteFile()
			{
				// The "JSON" marker is not a real path, so it is never deleted.
				if (m_SavePath != null && m_SavePath != "JSON")
				{
					if (File.Exists(m_SavePath))
					{
						File.Delete(m_SavePath);
					}
				}
				// リトライ用のファイルもここで削除する
				if (m_TmpPath != null)
				{
					if (File.Exists(m_TmpPath))
					{
						File.Delete(m_TmpPath);
					}
				}

			}
			//---------------------------------------------------------
			private void CheckStart()
			{
				// The temp file replaces the final file first, so the checks below inspect the
				// path the game will load from.
				if (m_TmpPath != null && File.Exists(m_TmpPath))
				{
					if (File.Exists(m_SavePath))
					{
						File.Delete(m_SavePath);
					}

					File.Move(m_TmpPath, m_SavePath);
				}
				if (m_Stat == STAT.SUCCESS)
				{
					if (File.Exists(m_SavePath))
					{
						if (m_FileInfo != null)
						{
							FileInfo temp = new FileInfo(m_SavePath);
							m_FileSize = temp.Length;

							long size = m_FileInfo["size"].GetLong();
							// A size mismatch fails the item; with the size right, the md5 is
							// compared unless the manifest's hash is empty.
							if (m_FileSize != size)
							{
								m_Stat = STAT.ERROR_FAILURE;
							}
							else
							{
								string hash = m_FileInfo["md5"].GetString();
								if (hash != "" && CalcMD5() != hash)
								{
									m_Stat = STAT.ERROR_FAILURE;
								}
							}
						}
						else
						{
							FileInfo temp = new FileInfo(m_SavePath);
							m_FileSize = temp.Length;
						}
					}
					else
					{
						m_Stat = STAT.ERROR_FAILURE;
					}
				}
				if (IsError())
				{
					ErrorLog();
				}
			}

			/// <summary>
			/// ConditionalAttribute keeps calls to this method only in builds that define
			/// UNITY_DEBUG.
			/// </summary>
			[System.Diagnostics.Conditional("UNITY_DEBUG")]
			private void ErrorLog()
			{
			}

			/// <summary> 処理を進める
			/// true = 処理完了, false = 処理中
			/// </summary>
			public bool Update()
			{
				switch (m_Stat)
				{
					case STAT.RESUME:
						if (m_Async.isDone)
						{
							// A failed probe ends the item as an error; a 404 also deletes the
							// partial file so the next attempt starts fresh.
							if (m_Request.isHttpError)
							{
								m_Error = m_Request.error;
								m_Stat = STAT.ERROR_HTTP;
							}
							else if (m_Request.isNetworkError)
							{
								m_Error = m_Request.error;
								m_Stat = STAT.ERROR_NETWORK;
							}
							if (IsError())
							{
								if (m_Error.IndexOf("404 Not Found") >= 0) DeleteFile();
								m_Request.Dispose();
								m_Request = null;
								break;
							}

							bool resume = (m_Request.responseCode == 206);
							if (resume)
							{
								long size = m_FileInfo["size"].GetLong();
								string path = GetWriteFilePath();
								FileInfo info = new FileInfo(path);
								// The temp file already holds the full size, so the item is
								// finished and verified by CheckStart without another transfer.
								if (info.Length >= size)
								{
									m_Request.Dispose();
									m_Request = null;
									resume = false;
									m_DownloadProgress = 1.0f;
									m_Stat = STAT.SUCCESS;
									CheckStart();
									break;

								}
							}

							m_Request.Dispose();
							m_Request = null;

							if (resume)
							{
								m_Request = UnityWebRequest.Get(m_URL);
								m_Time = DateTime.Now;
								m_Request.timeout = m_TimeOut;
								string path = GetWriteFilePath();
								// Appends to the partial file from its current length: 3,000 bytes
								// stored gives "bytes=3000-".
								m_Request.downloadHandler = new DownloadHandlerFile(path, true);

								FileInfo info = new FileInfo(path);
								string str = "bytes=" + info.Length + "-";

								m_Request.SetRequestHeader("Range", str);
								m_Async = m_Request.SendWebRequest();
								m_Stat = STAT.CONNECTIONG;
							}
							else
							{
								StartDL();
							}
						}
						break;

					case STAT.CONNECTIONG:
						if (m_Request != null)
						{
							float per = m_SavePath != "JSON" ? 1.0f : JSON_PER_MAX;
							m_DownloadProgress = m_Request.downloadProgress * per;
							if (m_Async.isDone == false)
							{
								// タイムアウトがあるならここの時間待つ
								long nowSize = (long)m_Request.downloadedBytes;
								// Any change in received bytes restarts the timer. After m_TimeOut
								// seconds without change, the request is aborted and then finishes
								// as an error.
								if (m_ReadFileSize != nowSize)
								{
									m_ReadFileSize = nowSize;
									m_Time = DateTime.Now;
								}
								else if (m_TimeOut > 0)
								{
									if ((DateTime.Now - m_Time).TotalSeconds >= m_TimeOut)
									{
										m_Request.Abort();
									}
								}
								break;
							}

							m_DownloadProgress = per;
							
							// HTTP errors are checked before network errors; anything else counts
							// as success before the file checks.
							if (m_Request.isHttpError)
							{
								m_Error = m_Request.error;
								m_Stat = STAT.ERROR_HTTP;
							}
							else if (m_Request.isNetworkError)
							{
								m_Error = m_Request.error;
								m_Stat = STAT.ERROR_NETWORK;
							}
							else
							{
								m_Stat = STAT.SUCCESS;
							}

							if (IsError())
							{
								// ファイルのパスが間違っていると404エラーが返ってくる
								// Notfoundならスマートフォン上のファイルをデリートする

								if (m_Error.IndexOf("404 Not Found") >= 0) DeleteFile();
								m_Request.Dispose();
								m_Request = null;
								break;
							}
							// JSON items stay in memory and go on to parsing.
							if (m_SavePath == "JSON")
							{
								m_Stat = STAT.PARSEJSON;
							}
							else if (m_SavePath != null)
							{
								m_Request.Dispose();
								m_Request = null;

								// Saved files are moved into place and verified; master data then
								// waits in MASTERDATA for its task.
								CheckStart();
								if (IsError() == false)
								{
									if (IsTypeMasterData())
									{
										m_Stat = STAT.MASTERDATA;
										CDownloadData.UpdateMaster(this);
									}
								}
							}
						}
						else if (m_FileStream != null)
						{
							float per = m_SavePath != "JSON" ? 1.0f : JSON_PER_MAX;
							// Progress follows the stream position, scaled by the per-kind
							// maximum.
							m_DownloadProgress = (float)((double)m_FileStream.Position / (double)m_FileSize) * per;
							if (m_Await.IsCompleted)
							{
								m_DownloadProgress = per;
								m_Stat = STAT.SUCCESS;
								if (m_SavePath == "JSON")
								{
									m_Stat = STAT.PARSEJSON;
								}
							}
						}
						break;

					case STAT.CHECK:
						string hash = m_FileInfo["md5"].GetString();
						if (hash != "")
						{
							if (CalcMD5() != hash)
							{
								m_Stat = STAT.ERROR_FAILURE;
							}
							else
							{
								m_Stat = STAT.SUCCESS;
							}
						}
						break;

					// Succeeds once the master data task has finished, without checking how it
					// ended.
					case STAT.MASTERDATA:
						if (m_TaskMaster.IsCompleted)
						{
							m_TaskMaster.Dispose();
							m_TaskMaster = null;
							m_Stat = STAT.SUCCESS;
						}
						break;

					case STAT.PARSEJSON:
						if (m_Task == null)
						{
							// The body comes from the request's in-memory handler or, for local
							// and index reads, from m_ReadByte.
							byte[] data = null;
							if (m_Request != null)
							{
								data = m_Request.downloadHandler.data;
							}
							else
							{
								data = m_ReadByte;
							}

							string json = Encoding.UTF8.GetString(data);
							// Text starting with this marker is passed through CSecurity.Decrypt
							// before parsing.
							if (json.StartsWith("003")) json = CSecurity.Decrypt(json);
							m_Task = Task.Run(() =>
							{
								return JsonNode.Parse(json, false);
							});
						}
						else
						{
							// Progress is nudged by 0.1 per frame while parsing: 0.75, 0.85, 0.95,
							// and then it stops below 1.
							if(m_DownloadProgress < 0.95f)
							{
								if((m_DownloadProgress += 0.1f) > 1f)
								{
									m_DownloadProgress = 1f;
								}
							}

							if (m_Task.IsCompleted == false)
							{
								break;
							}

							m_DownloadProgress = 1f;
							string f = "CAssetDownloader.DOWNLOAD：Json.Parse(" + m_FileName + ")";
							// A parse that threw goes to ERROR_JSON.
							if (CheckTask(m_Task, f))
							{
								m_Json = m_Task.Result;
								m_Stat = STAT.SUCCESS;

								// For this one manifest name, one entry is removed from its
								// contents map before anything uses it.
								if (m_FileName == "!Galvarex.json")
								{
									var contents = m_Json[m_LocalInfoFileName].Get<Dictionary<string, object>>();
									if (contents.ContainsKey("stage_icon.arc"))
									{
										contents.Remove("stage_icon.arc");
									}
								}
							}
							else
							{
								m_Stat = STAT.ERROR_JSON;
							}
							m_Task.Dispose();
							m_Task = null;

							// Frees the request, or the file stream and its buffer, once parsing
							// is over.
							if (m_Request != null)
							{
								m_Request.Dispose();
								m_Request = null;
							}
							else if (m_FileStream != null)
							{
								m_FileStream.Close();
								m_FileStream = null;
								m_ReadByte = null;
							}
						}
						break;
				}

				// Reports whether the item has reached a final state, not whether it succeeded.
				return IsDone();
			}
		}

		/// <summary>
		/// Update handles the states from LOAD_CONTENTS to END_1; the numeric values follow the
		/// order of the phases.
		/// </summary>
		private enum MODE         // アセットダウンロードの動作モード
		{
			ERROR = -1,       // エラー

			NONE = 0,       // 初期

			LOAD_CONTENTS = 1,

			LOCAL_CHECK = 2,
			LOCAL_CHECK_1 = 3,
			LOCAL_CHECK_2 = 4,
			GET_JSON = 5,			// Jsonをダウンロードする

			GET_JSON_DL = 6,		// Jsonをダウンロードする

			CREATE_LIST_ALL = 7,	// ダウンロード用リスト作成中
			CREATE_LIST_ALL_WAIT = 8,

			CHECK_FREE_SPACE = 9,	//空き容量チェック
			CHECK_FREE_SPACE_DIALOG = 10,	//空き容量チェック

			INQUIRY_DOWNLOAD_ALL = 11,
			DOWNLOAD_ALL = 12,
			ERROR_DOWNLOAD_ALL = 13,

			DOWNLOAD = 14,
			END = 15,

			END_1 = 16,
		}
	}
}
