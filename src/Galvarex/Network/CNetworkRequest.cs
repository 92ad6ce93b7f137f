/*
 * Queues web API requests and runs them one at a time through a WebRequest component on the same
 * GameObject. It exposes static accessors for connection status, the selected server and
 * master-data info, and keeps the player's ID and name-setting flag in a JSON save file. The add
 * methods append to m_StackWebRequest, and Update dispatches the head entry. Update then waits in
 * m_Mode 1 until that entry leaves Connecting. ApiConnectComplete reads the body, gunzipping it if
 * needed. Failures become an error dialog with a level and button behaviours. Successes go through
 * the common header handling and the request's callbacks, then a download check. m_NetStatus and
 * m_bDownloadCheck are shared by all of these and pause the queue while either is busy.
 */
using DeviceKit;
using Galvarex.Game;

using Galvarex.MD;
using MiniJSON;
using SelbeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using SelbeDex.Json;

namespace Galvarex.Network
{
	public partial class CNetworkRequest : MonoBehaviour
	{


		public const string SERVER_SAVE_FILE = "Debug/ServerInfo";
		private const string DL_VERSION_FILE = "dlver";

		/// <summary>
		/// Singleton: Awake sets it and OnDestroy clears it. Every static accessor below falls back
		/// to a default value (empty string, None, 0, false or null) while it is null.
		/// </summary>
		public static CNetworkRequest m_Instance = null;


		//----------------------------------------------------------
		private static WebRequest m_WebRequest = null;
		/// <summary>
		/// Start creates this component, so it is null until Start has run. Both dispatch paths,
		/// Update and StartWebRequest, call into it.
		/// </summary>
		public static WebRequest webRequest
		{
			get { return m_WebRequest; }
		}
		//============================================================
		// UI操作ボタン情報
		private System.Action m_CallBack;
		//============================================================
		private int m_ServerNo = 0;                                               // サーバ番号
																				  //============================================================
		private ENetStatus m_NetStatus = ENetStatus.None;                   // 通信制御ステータス.
		/// <summary>
		/// The button behaviour chosen for the current error dialog. ReqApiDataClear resets it to
		/// None before each dispatch.
		/// </summary>
		private ENetworkErrorBahaviour m_NetworkErrorBehaviour = ENetworkErrorBahaviour.None;	// ネットワークエラー動作
		/// <summary>
		/// In the code shown it is only ever reset to false, by ReqApiDataClear. It is read through
		/// isModeChange.
		/// </summary>
		private bool m_bModeChange = false;	// ネットワーク、ディスク関連を利用しているか
		/// <summary>
		/// While true, Update neither dispatches nor completes queue entries, and
		/// isStatusConnecting reports true. ApiConnectComplete skips DownloadCheck when it is
		/// already set.
		/// </summary>
		private bool m_bDownloadCheck = false;
		private bool m_bSinguped = false;

		/// <summary>
		/// Queue state. 0 means idle and ready to send the head entry. 1 means the head has been
		/// sent and is waited on until its own status leaves Connecting.
		/// </summary>
		private int m_Mode = 0;

		private System.Action<string, string> m_DataGetsLoadCallBack;
		private bool i_bQuestListDrarUpdate;
		public List<(string, string, bool)> m_CharaCondResponsData;
		private static string m_TutorialProgressID;

		//============================================================

		//============================================================
		//============================================================
		public static DateTime serverTime
		{
			get
			{
				if (m_Instance)
				{
					// Server time is local time shifted by the offset stored in the common info.
					// Without an instance, plain local time is returned.
					return System.DateTime.Now + m_Instance.m_CommonInfo.m_ServerTimeOffset;
				}
				return System.DateTime.Now;
			}
		}

		//============================================================
		public static string previousRequestID
		{
			// Gives an empty string rather than null when there is no instance, and the setter
			// silently does nothing in that case.
			get { return m_Instance != null ? m_Instance.m_PreviousRequestID : ""; }
			set { if (m_Instance != null) m_Instance.m_PreviousRequestID = value; }
		}
		public static string previousRequestURL
		{
			get { return m_Instance != null ? m_Instance.m_PreviousRequestURL : ""; }
			set { if (m_Instance != null) m_Instance.m_PreviousRequestURL = value; }
		}
		//============================================================
		public static ENetStatus netStatus
		{
			get { return m_Instance ? m_Instance.m_NetStatus : ENetStatus.None; }
		}
		public static bool isStatusNone
		{
			get { return (m_Instance && m_Instance.m_NetStatus == ENetStatus.None); }
		}
		public static void StatusClear()
		{
			if (m_Instance)
			{
				m_Instance.m_NetStatus = ENetStatus.None;
			}
		}
		public static bool isStatusConnecting
		{
			get {
				// Queued entries count as connecting even while m_NetStatus is None, for example
				// in the frame between one request finishing and the next being dispatched.
				if (m_Instance && m_Instance.m_StackWebRequest.Count > 0)
				{
					return true;
				}
				return (m_Instance && (m_Instance.m_NetStatus == ENetStatus.Connecting || m_Instance.m_bDownloadCheck)); 
			}
		}
		/// <summary>
		/// Unlike isStatusConnecting, this checks only m_NetStatus and ignores both the queue and
		/// m_bDownloadCheck.
		/// </summary>
		public static bool isStatusConnecting_NowDownloadChecking
		{
			get { return ( m_Instance && m_Instance.m_NetStatus == ENetStatus.Connecting ); }
		}
		public static bool isStatusError
		{
			get { return (m_Instance && m_Instance.m_NetStatus == ENetStatus.Error); }
		}
		public static bool isModeChange
		{
			get { return (m_Instance && m_Instance.m_bModeChange); }
		}
		public static bool isInitialized
		{
			// Reads WebRequest's static flag, so it works even when there is no instance.
			get { return (WebRequest.isInitDone); }
		}
		public static bool isSignuped
		{
			get { return (m_Instance && m_Instance.m_bSinguped); }
			set { if (m_Instance) m_Instance.m_bSinguped = value; }
		}
		//============================================================
		public static int nowServerNo
		{
			get { return m_Instance ? m_Instance.m_ServerNo : 0; }
		}
		public static string nowServerUrl
		{
			// A non-empty entry URL takes precedence over the server list entry selected by
			// m_ServerNo.
			get { return m_Instance ? ( string.IsNullOrEmpty( m_Instance.m_EntryURL ) ? m_Instance.m_ServerInfo[m_Instance.m_ServerNo].m_Url : m_Instance.m_EntryURL ) : ""; }
		}
		public static string nowServerAuthKeySuffix
		{
			// Indexes m_ServerInfo with m_ServerNo. _SetServerNo resets values at or beyond the
			// list length to 0. An empty suffix here disables every player-info read and write
			// below.
			get { return m_Instance ? m_Instance.m_ServerInfo[m_Instance.m_ServerNo].m_AuthKeySuffix : ""; }
		}
		//============================================================
		public static CServerInfo[] serverInfoList
		{
			get { return m_Instance ? m_Instance.m_ServerInfo : null; }
		}
		//============================================================
		public static string masterMD5
		{
			// The null-conditional gives null, not an empty string, when there is no instance.
			get { return m_Instance?.m_CommonInfo.m_MasterMD5; }
		}
		public static string masterURL
		{
			get { return m_Instance?.m_CommonInfo.m_MasterURL; }
		}
		public static string masterFolder
		{
			get { return m_Instance?.m_CommonInfo.m_MasterFolder; }
		}
		public static string masterVersion
		{
			get { return m_Instance?.m_CommonInfo.m_MasterVersion; }
		}
		public static string continueVersion
		{
			get { return m_Instance?.m_CommonInfo.m_ContinueDataVersion; }
		}
		//============================================================
		public static string errorCode
		{
			get { return m_Instance != null ? m_Instance.m_ErrorCode : ""; }
		}
		public static ENetworkErrorBahaviour NetworkErrorBahaviour
		{
			get { return m_Instance != null ? m_Instance.m_NetworkErrorBehaviour : ENetworkErrorBahaviour.None; }
		}
		//============================================================
		static string GetButtonString( ENetworkErrorBahaviour e )
		{
			// Button label for each dialog behaviour. None and any value not listed give an empty
			// label.
			switch( e )
			{
			case ENetworkErrorBahaviour.Ok:			return "Ｏ Ｋ";
			case ENetworkErrorBahaviour.Retry:		return "リトライ";
			case ENetworkErrorBahaviour.Back:		return "戻 る";
			case ENetworkErrorBahaviour.Title:		return "タイトル";
			case ENetworkErrorBahaviour.PresentBox:	return "プレゼントボックスへ移動";
			case ENetworkErrorBahaviour.Close:		return "閉じる";
			case ENetworkErrorBahaviour.Cancel:		return "キャンセル";
			case ENetworkErrorBahaviour.Store:		return "ストアへ";
			default:								return "";
			}
		}
		//============================================================
		void Awake()
		{
			// A second instance destroys only this component, not its GameObject, so the first
			// instance stays the singleton.
			if( m_Instance != null )
			{
				Destroy( this );
				return;
			}
			m_Instance = this;
		}
		void OnDestroy()
		{
			if( m_Instance == this )
			{
				m_Instance = null;
			}
		}
		void Start()
		{
			m_WebRequest = gameObject.AddComponent<WebRequest>();
			m_NetStatus = ENetStatus.None;
		}
		//============================================================
		STACK_WEBREQ AddWebRequestEntry( ResponseFunc _ResponseFunc, string url, string key_suffix, WebRequest.CompleteCallback _completeCallBack = null, System.Action<WebRequestHandler> _getProgressCallback = null, bool drawConnect = true )
		{
			// Entry variant: the request carries a URL and key suffix, and Update sends any entry
			// with both of them non-null through Entry instead of WebApi.
			STACK_WEBREQ l_Req = new STACK_WEBREQ( _ResponseFunc, url, key_suffix, _completeCallBack, _getProgressCallback, drawConnect );
			m_StackWebRequest.Add( l_Req );
			// When this is the only queued entry and the queue is idle, calling Update directly
			// starts it immediately. Otherwise the per-frame Update reaches it in order.
			if( m_StackWebRequest.Count == 1 && m_Mode == 0 )
			{
				Update();
			}
			return l_Req;
		}
		STACK_WEBREQ AddWebRequest( ResponseFunc _ResponseFunc, WebParam _param, WebRequest.CompleteCallback _completeCallBack = null, System.Action<WebRequestHandler> _getProgressCallback = null, bool i_bDrawConnect = true )
		{
			STACK_WEBREQ l_Req = new STACK_WEBREQ( _ResponseFunc, (ResponseFuncText)null, (ResponseFuncEmpty)null, _param, _completeCallBack, _getProgressCallback, i_bDrawConnect );
			m_StackWebRequest.Add( l_Req );
			if( m_StackWebRequest.Count == 1 && m_Mode == 0 )
			{
				Update();
			}
			return l_Req;
		}
		STACK_WEBREQ AddWebRequest( ResponseFunc _ResponseFunc, ResponseFuncText _ResponseFuncText, ResponseFuncEmpty _ResponseFuncEmpty, WebParam _param, WebRequest.CompleteCallback _completeCallBack = null, System.Action<WebRequestHandler> _getProgressCallback = null, bool drawConnect = true )
		{
			STACK_WEBREQ l_Req = new STACK_WEBREQ( _ResponseFunc, _ResponseFuncText, _ResponseFuncEmpty, _param, _completeCallBack, _getProgressCallback, drawConnect );
			m_StackWebRequest.Add( l_Req );
			if( m_StackWebRequest.Count == 1 && m_Mode == 0 )
			{
				Update();
			}
			return l_Req;
		}
		STACK_WEBREQ AddWebRequest( bool _bTitleSceneErrDialogBackBtn, ResponseFunc _ResponseFunc, WebParam _param, WebRequest.CompleteCallback _completeCallBack = null, System.Action<WebRequestHandler> _getProgressCallback = null, bool drawConnect = true )
		{
			STACK_WEBREQ l_Req = new STACK_WEBREQ( _ResponseFunc, (ResponseFuncText)null, (ResponseFuncEmpty)null, _param, _completeCallBack, _getProgressCallback, drawConnect );
			// Makes the generic failure dialog in ApiConnectComplete offer Back instead of Retry
			// or Title.
			l_Req.m_bTitleSceneErrDialogBackBtn = _bTitleSceneErrDialogBackBtn;
			m_StackWebRequest.Add( l_Req );
			if( m_StackWebRequest.Count == 1 && m_Mode == 0 )
			{
				Update();
			}
			return l_Req;
		}
		/// <summary>
		/// Sends a request directly, bypassing the queue and m_Mode.
		/// </summary>
		public void StartWebRequest( STACK_WEBREQ wr )
		{
			wr.SetStatus( ENetStatus.Connecting );
			m_WebRequest.WebApi( wr );
		}
		//============================================================
		void Update()
		{
			// While Connecting or download-checking, both cases return early. So mode 1 cannot
			// advance until the completion path sets m_NetStatus back to None.
			if( m_NetStatus == ENetStatus.Connecting || m_bDownloadCheck )
			{
				return;
			}
			switch( m_Mode )
			{
			case 0:
				while( m_StackWebRequest.Count > 0 )
				{
					STACK_WEBREQ l_Req = m_StackWebRequest[0];
					// Entries whose isWait is false are dropped without being sent.
					if( !l_Req.isWait )
					{
						m_StackWebRequest.RemoveAt( 0 );
						continue;
					}
					// Clears the previous error state, then sets Connecting so the early return
					// above holds until the completion path resets it.
					ReqApiDataClear();
					ReqApiConnetSetting();
					l_Req.SetStatus( ENetStatus.Connecting );
					if( l_Req.m_Url != null && l_Req.m_Key_suffix != null )
					{
						m_WebRequest.Entry( l_Req, l_Req.m_Url, l_Req.m_Key_suffix, l_Req.completeCallBack );
					}
					else
					{
						m_WebRequest.WebApi( l_Req );
					}
					// Switching to mode 1 stops the head from being sent twice. Example with queue
					// [A, B]: A is sent. Once A is Done it is removed and the mode returns to 0.
					// On the next Update, B is sent.
					m_Mode = 1;
					return;
				}
				break;
			case 1:
				// The head is removed only once its own status is no longer Connecting, which is
				// what lets the next entry go out.
				if( !m_StackWebRequest[0].isStatusConnecting )
				{
					m_StackWebRequest.RemoveAt( 0 );
					m_Mode = 0;
				}
				break;
			}
		}

		// デバッグ用
		[System.Diagnostics.Conditional("UNITY_DEBUG")]
		public static void SetServerNo( int i_No )
		{
			if( m_Instance )
			{
				m_Instance._SetServerNo( i_No );
			}
			return;
		}
		void _SetServerNo( int i_No )
		{
			// Example: with 3 servers, asking for 5 selects server 0.
			if( i_No >= m_ServerInfo.Length )
			{
				m_ServerNo = 0;
				return;
			}
			m_ServerNo = i_No;
			return;
		}
		//============================================================
		//============================================================
		public static string PlayerInfoSaveFileName { get { return CGameDefine.SAVE_DATA_DIRECTORY + "/PlayerInfo.savedata"; } }

		// プレーヤーID保存
		public static void SavePlayerID( string i_PlayerShortID )
		{
			m_Instance?._SavePlayerID( i_PlayerShortID );
		}
		void _SavePlayerID( string i_PlayerShortID )
		{
            // Rewriting the ID keeps any saved name_set value. With no save file, name_set is
            // written as false.
            CPlayerInfoSaveData l_SaveData = LoadPlayerInfo();
			if( nowServerAuthKeySuffix != "" )
			{
				Dictionary<string, object> l_Json = new Dictionary<string, object>();
                if (l_SaveData == null)
                {
                    l_Json.Add("id", i_PlayerShortID);
                    l_Json.Add("name_set", false);
                }
                else
                {
                    l_Json.Add("id", i_PlayerShortID);
                    l_Json.Add("name_set", l_SaveData.m_bNameSetting);
                }
				string l_Directory = Path.GetDirectoryName( PlayerInfoSaveFileName );
				// The directory is created before saving so that the first save on a fresh install
				// has somewhere to write.
				CFile.MakeDirectory( CFile.EAccessType.Persisten, l_Directory );

				string l_Val = Json.Serialize( l_Json );
				CFile.Save( CFile.EAccessType.Persisten, PlayerInfoSaveFileName, l_Val );
			}
		}
		// プレーヤーID取得
		public static string GetPlayerID()
		{
			if( !m_Instance ) return "";
			return m_Instance._GetPlayerID();
		}
		string _GetPlayerID()
		{
            CPlayerInfoSaveData l_SaveData = LoadPlayerInfo();

			return l_SaveData != null ? l_SaveData.m_ShortID : "";
		}


		// プレーヤーID保存
		public static void SaveNameSetting( bool i_bNameSetting )
		{
			m_Instance?._SaveNameSetting( i_bNameSetting );
		}
		void _SaveNameSetting( bool i_bNameSetting)
		{
			CPlayerInfoSaveData l_SaveData = LoadPlayerInfo();
			if( nowServerAuthKeySuffix != "" )
			{
				Dictionary<string, object> l_Json = new Dictionary<string, object>();
				// With no save file the ID is written as empty, and only the name-setting flag
				// carries a value.
				if( l_SaveData == null )
				{
					l_Json.Add("id", "");
					l_Json.Add("name_set", i_bNameSetting);
				}
				else
				{
					l_Json.Add("id", l_SaveData.m_ShortID);
					l_Json.Add("name_set", i_bNameSetting);
				}

				string l_Val = Json.Serialize( l_Json );
				CFile.Save( CFile.EAccessType.Persisten, PlayerInfoSaveFileName, l_Val );
			}
		}
		public static bool IsPlayerNameSetting()
		{
			if( ! m_Instance ) return false;
			return m_Instance._IsPlayerNameSetting();
		}
		bool _IsPlayerNameSetting()
		{
			CPlayerInfoSaveData l_SaveData = LoadPlayerInfo();

			// A missing or unreadable save file counts as not set.
			return l_SaveData != null && l_SaveData.m_bNameSetting;
		}
		// プレーヤーID削除
		public static void RemovePlayerInfo()
		{
			m_Instance?._RemovePlayerInfo();
		}
		void _RemovePlayerInfo()
		{
			if( nowServerAuthKeySuffix != "" )
			{
				CFile.Remove( CFile.EAccessType.Persisten, PlayerInfoSaveFileName );
			}
		}
		// プレーヤーID読み込み
		public static CPlayerInfoSaveData LoadPlayerInfo()
		{
			if( !m_Instance ) return null;
			return m_Instance._LoadPlayerInfo();
		}
		CPlayerInfoSaveData _LoadPlayerInfo()
		{
			if( nowServerAuthKeySuffix != "" )
			{
				string l_FileName = PlayerInfoSaveFileName;
				string l_EncryptData = CFile.Load( CFile.EAccessType.Persisten, l_FileName );
				// A missing or empty file gives null.
				if( string.IsNullOrEmpty( l_EncryptData ) == true ) return null;
				JsonNode l_JSON_PlayerInfo = JsonNode.Parse( l_EncryptData );
				// Content that will not parse is deleted, so later loads return null without
				// trying to parse it again.
				if( l_JSON_PlayerInfo == null )
				{
					CFile.Remove( CFile.EAccessType.Persisten, l_FileName );
					return null;
				}
               
				CPlayerInfoSaveData l_PlayerInfoSave = new CPlayerInfoSaveData();
				l_PlayerInfoSave.m_ShortID    = l_JSON_PlayerInfo.GetString( "id" );
				l_PlayerInfoSave.m_bNameSetting = l_JSON_PlayerInfo.GetBool("name_set");

				return l_PlayerInfoSave;
			}
			else
			{
				return null;
			}
		}

		//============================================================
		public static void ClearDeviceID( string i_AuthKeySuffix )
		{
			m_Instance?._ClearDeviceID( i_AuthKeySuffix );
		}
		void _ClearDeviceID( string i_AuthKeySuffix )
		{
			m_WebRequest.DeleteDeviceId( i_AuthKeySuffix );
		}
		//============================================================
		public static void CancelApiConnection()
		{
			// Resets the status and error fields but leaves the queue untouched. A head entry
			// stays queued until its own status leaves Connecting.
			m_Instance?.ReqApiDataClear();
		}

		/// <summary>
		/// Resets status, mode-change flag, error behaviour and error code together.
		/// </summary>
		void ReqApiDataClear()
		{
			m_NetStatus = ENetStatus.None;
			m_bModeChange = false;
			m_NetworkErrorBehaviour = ENetworkErrorBahaviour.None;
			m_ErrorCode = "";
		}
		void ReqApiConnetSetting()
		{
			m_NetStatus = ENetStatus.Connecting;
		}

		// API接続起動.
		IEnumerator StartApiCoroutine()
		{
			// 初期化待ち.
			while( WebRequest.isInitDone == false && WebRequest.isInitTitleTop == false )
			{
				yield return null;
			}

			// ここで初期化時のエラーチェック.

			// 強制アップデートチェック.
			if( WebRequest.isInitError )
			{
				m_NetStatus = ENetStatus.Error;
			}
			else
			{
				// The login event is sent only when initialisation succeeded.
				AppsFlyerMng.SendLogin();
				m_NetStatus = ENetStatus.None;
			}
		}
		//============================================================
		string _GetResponseBinary( byte[] data )
		{
			// Bodies longer than two bytes that start with the gzip magic bytes 0x1f 0x8b are
			// decompressed before UTF-8 decoding. All other bodies are decoded as UTF-8 directly.
			if( data.Length > 2 && data[0] == 0x1f && data[1] == 0x8b )
			{
				using( MemoryStream msSrc = new MemoryStream( data ) )
				using( MemoryStream msDec = new MemoryStream() )
				using( System.IO.Compression.GZipStream gzip = new System.IO.Compression.GZipStream ( msSrc, System.IO.Compression.CompressionMode.Decompress ) )
				{
					gzip.CopyTo( msDec );
					byte[] decompData = msDec.ToArray();
					return System.Text.Encoding.UTF8.GetString( decompData );
				}
			}
			else
			{
				return System.Text.Encoding.UTF8.GetString( data );
			}
		}
		//============================================================
		string Decompression( string data )
		{
			// Base64, then zlib, then UTF-8. Base64 input that fails to decode gives an empty
			// string.
			byte[] dataSrc      = CString.DecodeBase64( data );
			if(dataSrc == null ) return "";

			byte[] dataUnZip    = CZlib.Decode( dataSrc );
			string resultStr    = System.Text.Encoding.UTF8.GetString(dataUnZip);
			return resultStr;
		}

		string Compression( byte[] data )
		{
			// The reverse of Decompression: zlib, then Base64. A failed compression gives an empty
			// string.
			byte[] dataZip  = CZlib.Encode(data);
			if(dataZip == null ) return "";

			return CString.EncodeBase64(dataZip);
		}
		//============================================================
		void SetEncryptReqParam( ref WebParam i_WebParam )
		{
			
			// 変更前のデータを保存.
			Dictionary<string, object> l_Data = new Dictionary<string, object>( i_WebParam );
			// 暗号圧縮フラグ.
			i_WebParam["compsw"] = 1;
		}
		//============================================================
		IEnumerator ApiConnectComplete( STACK_WEBREQ sWebReq, WebRequestHandler i_RequestHandler, WebRequest.CompleteParam i_CompParam )
		{
			// Failure path, taken for a network error, an HTTP error or a timeout. The body is
			// read as bytes when present and as text otherwise. A parse exception leaves l_JSON
			// null.
			if( i_RequestHandler.isNetworkError || i_RequestHandler.isHttpError || i_CompParam.mTimeOut == true )
			{
				string l_Get = "";
				byte[] data = i_RequestHandler.Request.downloadHandler.data;
				if( data == null )
				{
					l_Get = i_RequestHandler.Request.downloadHandler.text;
				}
				else
				{
					l_Get = _GetResponseBinary( data );
				}
				JsonNode	l_JSON = null;
				try
				{
					l_JSON = JsonNode.Parse(l_Get);
				}
				catch( Exception )
				{

				}
				string l_ErrorCode = "";
				string l_URL = "";
				// The level selects the dialog buttons further down. Level 0 suppresses the dialog
				// entirely.
				int _iLevel = -1;
				string _sMessage = "";
				string _sTitle = DSystemMessage.GetMessage("M0001_08");
				ENetworkErrorBahaviour	l_CallBack0 = ENetworkErrorBahaviour.None;
				ENetworkErrorBahaviour	l_CallBack1 = ENetworkErrorBahaviour.None;
				// Timeout: inside the Entry scene the dialog is level 5 with Retry only. Elsewhere
				// it is level 3 with Retry plus Title.
				if( i_CompParam.mTimeOut == true )
				{
					_sMessage = DSystemMessage.GetMessage("M0001_10");
					if(CScene.IsExist("Entry"))
					{
						_iLevel = 5;
						l_CallBack0 = ENetworkErrorBahaviour.Retry;
					}
					else
					{
						_iLevel = 3;
						l_CallBack0 = ENetworkErrorBahaviour.Retry;
						l_CallBack1 = ENetworkErrorBahaviour.Title;
					}
				}
				else if( i_RequestHandler.isHttpError == true && i_RequestHandler.responseCode / 100 == 5 )
				{
					// 500系はタイトルへ戻す.
					_sMessage = i_RequestHandler.error;
					// 5xx, for example 503 / 100 == 5. The default is level 5 with the handler's
					// error text. A DNetworkInfo entry for error_code overrides the level, message
					// and title. The extra_info level, message and url then override again.
					_iLevel = 5;

					
					DNetworkInfoData l_InfoData = null;
					if( l_JSON != null )
					{
						if( l_JSON.KeyIsValid( "error_code" ) )
						{
							l_ErrorCode = l_JSON["error_code"].GetString();
						}
						l_InfoData = DNetworkInfo.GetData( l_ErrorCode );
						if( l_InfoData != null )
						{
							_iLevel = l_InfoData.m_iInfoLevel;
							_sMessage = l_InfoData.m_sInfoMessage;
							_sTitle = l_InfoData.m_sInfoTitle;
						}
						if( l_JSON.KeyIsValid("extra_info") == true )
						{
							JsonNode l_Info = l_JSON["extra_info"];
							if( l_Info.KeyIsValid( "disp" ) )
							{
								l_Info ["disp"].GetInt();
							}
							if( l_Info.KeyIsValid( "level" ) )
							{
								_iLevel = l_Info ["level"].GetInt();
							}
							if( l_Info.KeyIsValid( "message" ) )
							{
								_sMessage = l_Info ["message"].GetString();
							}
							if( l_Info.KeyIsValid( "url" ) )
							{
								l_URL = l_Info ["url"].GetString();
							}
						}

					}
					if( CScene.IsExist( "Entry" ) )
					{
						l_CallBack0 = ENetworkErrorBahaviour.Retry;
					}
					else
					{
						// Outside the Entry scene, the previous request URL is checked against the
						// purchase manager, which picks a purchase-failure message with Ok or
						// Retry. Any other request goes back to Title.
						if( Purchase.CDMMManager.Instance.Is500ErrorThrough( m_PreviousRequestURL ) == true )
						{
							_sTitle = "";
							_sMessage = "購入に失敗しました。";
							l_CallBack0 = ENetworkErrorBahaviour.Ok;
						}
						else if (Purchase.CDMMManager.Instance.Is500ErrorRetry(m_PreviousRequestURL) == true)
						{
							_sTitle = "";
							_sMessage = "購入に失敗しました。";
							l_CallBack0 = ENetworkErrorBahaviour.Retry;
						}
						else
						{
							l_CallBack0 = ENetworkErrorBahaviour.Title;
						}
					}
				}
				else if( i_RequestHandler.isHttpError == true && i_RequestHandler.responseCode / 100 == 4 )
				{
					// 4xx. While l_bInfo stays true, a code with no DNetworkInfo entry ends in the
					// "Undefined error_code" dialog below.
					bool l_bInfo = true;	// API側で用意してないエラー時、仕方ないのでtsuzukuki側で処理 メンテの時とすぐタイトルに戻る時
					bool l_bTORVATRA = false;

					if( l_JSON != null )
					{
						if( l_JSON.KeyIsValid( "error_code" ) )
						{
							l_ErrorCode = l_JSON["error_code"].GetString();
						}

						DNetworkInfoData l_InfoData = DNetworkInfo.GetData( l_ErrorCode );
						if( l_InfoData != null )
						{
							_iLevel = l_InfoData.m_iInfoLevel;
							_sMessage = l_InfoData.m_sInfoMessage;
							_sTitle = l_InfoData.m_sInfoTitle;
							
							// l_bTORVATRA enables the extra_info overrides. It is set for known
							// codes, the revoked-device code, which borrows the SYS_400 entry, and
							// the maintenance codes, which fall back to built-in level 1 text.
							l_bTORVATRA = true;
						}
						else if( l_ErrorCode == "GHR.AUTHENTICATION.DEVICE_REVOKED" )
						{
							l_InfoData = DNetworkInfo.GetData( "SYS_400" );
							if( l_InfoData != null )
							{
							_iLevel = l_InfoData.m_iInfoLevel;
							_sMessage = l_InfoData.m_sInfoMessage;
							_sTitle = l_InfoData.m_sInfoTitle;
							}
							l_bTORVATRA = true;
						}
						else if( l_ErrorCode == "GHR.MAINTENANCE" || l_ErrorCode == "GHR.EMERGENCY_MAINTENANCE" )
						{
							if( l_InfoData == null )
							{
								_iLevel = 1;
								_sMessage = "ただいまメンテナンス中です。\nメンテナンスの終了まで\nもうしばらくお待ちください。";
								_sTitle = "メンテナンス中";
							}
							l_bTORVATRA = true;
						}
						else if( l_ErrorCode == "insufficient_balances")
						{
							// No dialog here: the request is marked Done carrying the error code
							// and the status goes back to None. Its response callbacks are not
							// invoked.
							if( sWebReq != null )
							{
								sWebReq.errorCode = l_ErrorCode;
								sWebReq.SetStatus( ENetStatus.Done );
							}
							m_ErrorCode = l_ErrorCode;
							m_NetStatus = ENetStatus.None;
							yield break;
						}
						else if(l_ErrorCode == "already_owned")
						{
							// Fixed level 8 with Ok. l_bInfo is false, so the undefined-code
							// fallback is skipped, and extra_info is not applied because
							// l_bTORVATRA stays false.
							_iLevel = 8;
							_sTitle = "購入エラー";
							_sMessage = "購入済のものが残っています。";
							l_CallBack0 = ENetworkErrorBahaviour.Ok;
							l_bInfo = false;
						}
						if( l_bTORVATRA == true && l_JSON.KeyIsValid("extra_info") == true )
						{
							JsonNode l_Info = l_JSON["extra_info"];
							if( l_Info.KeyIsValid( "disp" ) )
							{
								l_Info ["disp"].GetInt();
								// A disp key in extra_info also suppresses the undefined-code
								// fallback.
								l_bInfo = false;
							}
							if( l_Info.KeyIsValid( "level" ) )
							{
								_iLevel = l_Info ["level"].GetInt();
							}
							if( l_Info.KeyIsValid( "url" ) )
							{
								l_URL = l_Info ["url"].GetString();
							} 
							// For these codes, extra_info's message is a comma-separated list of
							// possession IDs. Each ID that resolves adds its character name on its
							// own paragraph after the base message, and IDs that do not resolve
							// are skipped. The level is forced to 2, which shows Ok only.
							if( l_ErrorCode == "QUE_451" ||
								l_ErrorCode == "QUE_452" ||
								l_ErrorCode == "QUE_453" ||
								l_ErrorCode == "QUE_454" )
							{
								string error_characher = "";
								if(l_Info.KeyIsValid("message"))
								{   
									error_characher = l_Info ["message"].GetString();
								}
								string[] ary = error_characher.Split(',');
								if(ary != null)
								{
									foreach(string chara_str in ary)
									{
										CCharacters.CParameter param = CCharacters.Get_ByPossID(chara_str);
										if(param != null)
										{
											// A m_Heroine value of 0 takes the name from
											// m_SettingData; any other value takes it from
											// m_HeroineSettingData.
											string chara_name = (param.m_Heroine == 0) ? param.m_SettingData.m_sName : param.m_HeroineSettingData.m_sName;
											_sMessage = $"{_sMessage}\n\n{chara_name}";
										}
									}
								}
								_iLevel = 2;
							}
							else if( l_Info.KeyIsValid( "message" ) )
							{
								_sMessage = l_Info ["message"].GetString();
							}

						}

						// Maps the level to buttons. Levels outside 1–9 keep whatever behaviours
						// were set earlier. This mapping runs only when the body parsed as JSON.
						switch( _iLevel )
						{
						case 1 :	// エラーのみの表示
							l_CallBack0 = ENetworkErrorBahaviour.None;
							break;
						case 2 :	// OKのみの表示
							l_CallBack0 = ENetworkErrorBahaviour.Ok;
							break;
						case 3 :	// きゃんせるとOK
							l_CallBack0 = ENetworkErrorBahaviour.Ok;
							l_CallBack1 = ENetworkErrorBahaviour.Cancel;
							break;
						case 4 :	// OK-->専用リンクへ
							l_CallBack0 = ENetworkErrorBahaviour.Ok;
							break;
						case 5 :	// OK-->Title画面に戻る
							l_CallBack0 = ENetworkErrorBahaviour.Title;
							break;
						case 6 :	// OK-->ストアへ
							l_CallBack0 = ENetworkErrorBahaviour.Store;
							break;
						//-------------ここからはプレゼント所が違うので気を付けて！
						case 7 :	// 閉じる-->プレゼントへ
							l_CallBack0 = ENetworkErrorBahaviour.PresentBox;
							l_CallBack1 = ENetworkErrorBahaviour.Close;
							break;
						case 8 :
							l_CallBack0 = ENetworkErrorBahaviour.Ok;
							break;
						case 9 : // -->OK　ストアへ
							l_CallBack0 = ENetworkErrorBahaviour.Store;
							l_CallBack1 = ENetworkErrorBahaviour.Cancel;
							break;
						}
						
					}

					DNetworkInfoData l_Data = null;
					l_Data = DNetworkInfo.GetData( l_ErrorCode );
					// Fallback for codes with no DNetworkInfo entry, unless l_bInfo was cleared or
					// the code is the revoked-device one. It shows level 5 with Title, or Retry
					// only inside the Entry scene.
					if( l_bInfo == true && l_Data == null )
					{
						if( l_ErrorCode == "GHR.AUTHENTICATION.DEVICE_REVOKED" ){
						}else{
							_sMessage = "Undefined error_code:" + l_ErrorCode + ".\n" + i_RequestHandler.error;
							_iLevel = 5;
							l_CallBack0 = ENetworkErrorBahaviour.Title;
							if( CScene.IsExist( "Entry" ) )
							{
								l_CallBack0 = ENetworkErrorBahaviour.Retry;
								l_CallBack1 = ENetworkErrorBahaviour.None;
							}
						}
					}
				}
				else
				{
					// Any remaining failure: network errors and HTTP errors outside 4xx and 5xx. A
					// request to the store purchase path gets level 8 with the purchase result
					// message for SUCCESS and Ok.
					if( i_RequestHandler.url.IndexOf( "/pas/dmmgamesstore/v1/" ) >= 0 )
					{
						_iLevel = 8;
						_sMessage = Purchase.PurchaseManager._GetResultMessage( PurchaseModule.Enum.PurchaseResultCode.SUCCESS );
						l_CallBack0 = ENetworkErrorBahaviour.Ok;
					}
					else
					{
						// モード変更はタイトル.
						_sMessage = DSystemMessage.GetMessage("M0001");
						_iLevel = 5;
						// A request queued with the Back flag gets Back. Otherwise the choice is
						// Retry inside the Entry scene, or Title.
						if( sWebReq != null && sWebReq.m_bTitleSceneErrDialogBackBtn == true )
						{
							l_CallBack0 = ENetworkErrorBahaviour.Back;
						}
						else if(CScene.IsExist("Entry"))
						{
							l_CallBack0 = ENetworkErrorBahaviour.Retry;
						}
						else
						{
							l_CallBack0 = ENetworkErrorBahaviour.Title;
						}
					}
				}
				// Stores the HTTP response code and error code on the request so the caller can
				// inspect them.
				if( sWebReq != null )
				{
					sWebReq.responseCode = i_RequestHandler.responseCode;
					sWebReq.errorCode = l_ErrorCode;
				}
				// Level 0 can only come from DNetworkInfo or extra_info. It skips the dialog,
				// marks the request as Error and sets the status back to None.
				if( _iLevel == 0 )
				{
					if( sWebReq != null ) sWebReq.SetStatus( ENetStatus.Error );
					m_NetStatus = ENetStatus.None;
					yield break;
				}
				m_ErrorCode = l_ErrorCode;

				// The request is marked Error only after the dialog coroutine finishes, so Update
				// keeps it at the head of the queue until then.
				yield return ErrorDialog(i_CompParam, _sMessage, _sTitle, _iLevel, l_ErrorCode, l_CallBack0, l_CallBack1, l_URL);
				if( sWebReq != null ) sWebReq.SetStatus( ENetStatus.Error );
			}
			else
			{
				// 通信完了.
				string l_Get = "";
				// Success path: the body is decoded the same way as in the failure path.
				byte[] data = i_RequestHandler.Request.downloadHandler.data;
				if( data == null )
				{
					l_Get = i_RequestHandler.Request.downloadHandler.text;
				}
				else
				{
					l_Get = _GetResponseBinary( data );
				}
				// An empty body or "{}" skips parsing and runs only the request's empty-response
				// callback.
				if( l_Get != "" && l_Get != "{}" )
				{
					JsonNode l_JSON = null;
					try
					{
						l_JSON = JsonNode.Parse( l_Get );
					}
					catch( Exception )
					{

					}
					// A body that will not parse marks the request as Error and sets the status to
					// None, and none of its callbacks run.
					if( l_JSON == null )
					{
						if( sWebReq != null ) sWebReq.SetStatus( ENetStatus.Error );
						m_NetStatus = ENetStatus.None;
						yield break;
					}


					// Common header handling runs before the request's own callbacks, and its
					// result decides whether the download check runs.
					bool l_bResult = _CommonHeaderResponse( l_JSON );

					if( sWebReq != null )
					{
						// Both callbacks can run for one response: one gets the parsed node, the
						// other the node plus the raw text.
						sWebReq.m_ResponseFunc?.Invoke( l_JSON );
						sWebReq.m_ResponseFuncText?.Invoke( l_JSON, l_Get );
					}



					// The request is marked Done only after the download check completes, so the
					// queue does not advance until then.
					if( l_bResult == true && m_bDownloadCheck == false )
					{
						// 完了後にダウンロードの有無をチェック.
						yield return DownloadCheck();
					}
				}
				else
				{
					if( sWebReq != null ) sWebReq.m_ResponseFuncEmpty?.Invoke();
				}
				// Setting Done on the request and None on the status lets Update remove the head
				// and send the next entry.
				if( sWebReq != null ) sWebReq.SetStatus( ENetStatus.Done );
				m_NetStatus = ENetStatus.None;
			}
		}
		//============================================================
	}
}
