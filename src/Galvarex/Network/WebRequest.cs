/*
 * Sends JSON POST requests to the game server as UnityWebRequest coroutines and runs the device
 * registration and access-token login sequence. Init reads the viewer id and one-time token from
 * the command line, loads stored auth keys, then either registers the device or requests a token;
 * each completion callback stores results in static fields and may start the next request. Every
 * request passes through CoWebApiWithSessionCheck, which can send the player back to Title once
 * the daily start time has passed, or refresh an expired token, before CoWebApi sends it. The
 * static isInitDone, isInitError and isInitTitleTop flags report login progress, and the error
 * dialog's retry choice makes CoWebApi resend the same param.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Assertions;
using Galvarex.Home;
using SelbeDex;
using Galvarex.Game;
using DeviceKit;
using Galvarex.MD;
using SelbeDex.Json;


namespace Galvarex.Network
{
	//====================================================
	/*
	＞WebRequest
	Webに対するCURLリクエストを管理し、WebRequestHandlerを通してレスポンスを受け取る
	*/
	//===================================================
	public class WebRequest : MonoBehaviour
	{
		/// <summary>
		/// Sent as the store platform header on every request.
		/// </summary>
		public const string storePlatform = "dmmgamesstore";
		/// <summary>
		/// Sent in both the device OS header and the device OS name header.
		/// </summary>
		public const string deviceOSName = "windows";

		/// <summary>
		/// Set from the /viewer_id command-line argument and appended by AuthKeySuffix, so stored
		/// keys are kept per viewer.
		/// </summary>
		public static long mViewerID = 0;
		public string mAuthKeySuffix = "ghr_auth";
		/// <summary>
		/// Base URL that every CreateParam variant prefixes to the API path; Init and Entry replace
		/// it.
		/// </summary>
		public string mServerUrl = "https://develop-app.example";

		//DMMアカウント用
		public static Dictionary<string, object> mTORVATRAProviderInfo = new Dictionary<string, object>();

		public static string mSecretKey = null; // シークレットキー
		public static string mDeviceId = null; // デバイスID
		/// <summary>
		/// While non-null it is sent as "das &lt;token&gt;" in the Authorization header; an empty
		/// string still sends that header but counts as logged out for AccessTokenIsValid and
		/// IsOverDateLine.
		/// </summary>
		public static string mAccessToken = null; // アクセストークン
		public static string mPlayerId = null; // プレイヤーID

		// 再初期化されないように保存しておく
		public static string mOnetimeToken = "";

		/// <summary>
		/// Read by OnGetAccessTokenCallback before it sets isInitDone.
		/// </summary>
		private static bool setInitDone = true;
		/// <summary>
		/// ErrorDialog reads this: after init, choosing title returns to Title itself, before init
		/// it only raises isInitTitleTop.
		/// </summary>
		public static bool isInitDone = false;
		public static bool isInitError = false;
		public static bool isInitTitleTop = false;

		/// <summary>
		/// Written only when CoWebApi sees a network or HTTP error; success and timeouts leave the
		/// previous values.
		/// </summary>
		public static long mResponseCode = 0;
		public static string mResponseMes = null;

		/// <summary>
		/// IsExpire compares DateTime.Now with this. MaxValue blocks any refresh until the first
		/// token arrives, after which OnGetAccessTokenCallback sets it 20 seconds before the
		/// server's expiry.
		/// </summary>
		public static DateTime mExpiredTime = DateTime.MinValue;

		//通信タイムアウト時間
		//Web.Dll_webclient.cs にも同じものがあり、合わせる必要
		public static long mTimeoutMilliseconds = 60 * 1000;

		//リクエスト終了から一定期間待機して終了させる。UI操作用
		public static DateTime mPreviousRequestTime = DateTime.MinValue;


		/// <summary>
		/// One instance is shared by CoWebApi and the completion callback: CoWebApi sets mTimeOut,
		/// ErrorDialog sets mRetry, and CoWebApi reads mRetry after the callback ends to decide
		/// whether to resend.
		/// </summary>
		public class CompleteParam
        {
			public bool mTimeOut = false;
			public bool mRetry = false;
		};

		/// <summary>
		/// The callback is a coroutine; CoWebApi yields on it inside its using block, so the
		/// UnityWebRequest stays undisposed until the callback finishes.
		/// </summary>
		public delegate System.Collections.IEnumerator CompleteCallback(CNetworkRequest.STACK_WEBREQ sWebReq, WebRequestHandler webReqHander, CompleteParam compParam);

		//デイリーチャレンジ、期間限定イベント（デイリー）、クラスマッチ、君は借金（滞在時間）の期限切れ終了をしない
		public static void DiscardTimeoutTime()
		{
			// An expiry one hour in the past makes IsExpire true, so the next request first
			// fetches a fresh token.
			mExpiredTime = DateTime.Now-new TimeSpan(1,0,0);
		}

		//2022.2.23 Verからログイン前の通信が弾かれなくなったため、タイムを進める処理を削除
		public static void ResetDateline()
        {
			// MinValue makes the next IsOverDateLine only record the server time and return false.
			mPreviousRequestTime = DateTime.MinValue;
		}

		/// <summary>
		/// Checks presence only, not mExpiredTime.
		/// </summary>
		public static bool AccessTokenIsValid()
		{
			//メンテナンス中などはaccesToken入らないのでfalseのときも
			return !string.IsNullOrEmpty(mAccessToken);
		}

		/// <summary>
		/// Resets the same login state as Init but skips command-line parsing and stored keys, then
		/// posts /pass/entry/index with the caller's stack request and callback. Because the token
		/// is null and expiry is MaxValue, the session check sends it without a date-line block or
		/// token refresh.
		/// </summary>
		public void Entry(CNetworkRequest.STACK_WEBREQ wr, string url, string authKeySuffix, CompleteCallback completeCallBack)
		{
			isInitError = false;

			mPreviousRequestTime = DateTime.MinValue;

			mServerUrl = url;
			mAuthKeySuffix = authKeySuffix;
			mAccessToken = null;

			// プレイヤーID
			mPlayerId = null;

			// アクセストークンは初期化時に無効にしておく
			mExpiredTime = DateTime.MaxValue;

			WebParam param = CreateParam("/pass/entry/index");
			WebApi(wr, param, (CompleteCallback)completeCallBack);
		}

		/// <summary>
		/// Only the prefix is matched and the value is the text after the first '=', e.g.
		/// "/viewer_id=42" gives 42; a later matching argument overwrites an earlier one. The
		/// dictionary is then sent as provider_info in the TORVATRA requests.
		/// </summary>
		public static void InitTORVATRAEnvironment()
        {
			string[] arrayArgs = System.Environment.GetCommandLineArgs();
			foreach (string params1 in arrayArgs)
			{
				if (params1.StartsWith("/viewer_id"))
				{
					mViewerID = int.Parse(params1.Split('=')[1]);
				}
				else if (params1.StartsWith("/onetime_token"))
				{
					mOnetimeToken = params1.Split('=')[1];
				}
			}

			mTORVATRAProviderInfo["torvatra_viewer_id"] = mViewerID;
			mTORVATRAProviderInfo["torvatra_onetime_token"] = mOnetimeToken;
		}

		/// <summary>
		/// Command-line parsing must come first because AuthKeySuffix includes mViewerID. An empty
		/// stored player id from CNetworkRequest leads to registration; otherwise the stored device
		/// id is used to request a token.
		/// </summary>
		public void Init(string url, string authKeySuffix)
		{
			InitTORVATRAEnvironment();

			isInitError = false;
			isInitDone = false;

			isInitTitleTop = false;

			mPreviousRequestTime = DateTime.MinValue;

			mServerUrl = url;
			mAuthKeySuffix = authKeySuffix;
			mAccessToken = null;

			// プレイヤーID
			mPlayerId = null;

			// アクセストークンは初期化時に無効にしておく
			mExpiredTime = DateTime.MaxValue;

			// Loads the stored secret key and device id into the statics, keyed by suffix, e.g.
			// "key" with viewer 42 becomes "key-42".
			DeviceKit.App.GetAuthKeys(out mSecretKey, out mDeviceId, AuthKeySuffix(mAuthKeySuffix));
			if(CNetworkRequest.GetPlayerID() == "")
			{
				RegisterDeviceTORVATRA();
			}
			else
            {
				GetAccessTokenTORVATRA();
			}
		}

		public static string AuthKeySuffix(string auth)
		{
			return string.Format("{0}-{1}", auth, mViewerID);
		}

		public static string GetDeviceID()
		{
			return mDeviceId;
		}

		//====================================================
		/*
		＞CreateParam
		接続に必要情報を用意する
		接続先パスを埋め込む
		*/
		//===================================================
		public WebParam CreateParam(string api)
		{
			// The buffer handler keeps the response body as text, which the callbacks read through
			// GetContent and downloadHandler.text.
			return new WebParam(mServerUrl + api, new DownloadHandlerBuffer());
		}

		//====================================================
		/*
		＞CreateParamAssetBundle
		接続に必要情報を用意する
		アセットバンドル関係はあとから利用するファイルを指定する
		*/
		//===================================================
		public WebParam CreateParamAssetBundle(string api, Hash128 hash, uint crc)
		{
			// Unity uses the hash as the cache version and the crc to check the downloaded bundle.
			return new WebParam(mServerUrl + api, new DownloadHandlerAssetBundle(mServerUrl + api, hash, crc));
		}

		//====================================================
		/*
		＞CreateParamAudioClip
		接続に必要情報を用意する
		Audio関係はあとから利用するファイルを指定する
		*/
		//===================================================
		public WebParam CreateParamAudioClip(string api, AudioType audioType)
		{
			// Decodes the response into an AudioClip of the given audio type.
			return new WebParam(mServerUrl + api, new DownloadHandlerAudioClip(mServerUrl + api, audioType));
		}


		public WebParam CreateParamFile(string api, string path)
		{
			// Writes the response body straight to the file at path instead of keeping it in
			// memory.
			return new WebParam(mServerUrl + api, new DownloadHandlerFile(path));
		}

		//====================================================
		/*
		＞CreateParamTexture
		接続に必要情報を用意する
		Texture関係はあとから利用するファイルを指定する
		*/
		//===================================================
		public WebParam CreateParamTexture(string api, bool readble)
		{
			// readble decides whether the downloaded texture stays readable from script.
			return new WebParam(mServerUrl + api, new DownloadHandlerTexture(readble));
		}

		/// <summary>
		/// Removes the stored keys under the suffix built from the argument and the current viewer
		/// id, then clears the in-memory ids and token.
		/// </summary>
		public void DeleteDeviceId(string authKeySuffix)
		{
			DeviceKit.App.DeleteAuthKeys(AuthKeySuffix(authKeySuffix));
			mSecretKey = null;
			mDeviceId = null;
			mAccessToken = null;
			mPlayerId = null;
		}

		//====================================================
		/*
		＞WebApi
		Web通信開始
		*/
		//===================================================
		public void WebApi(WebParam param, CompleteCallback completeCallBack = null, System.Action<WebRequestHandler> getProgressCallback = null, bool drawConnect=true)
		{
			// 通信の最中はアクセストークンも有効
			StartCoroutine(CoWebApiWithSessionCheck(null, param, completeCallBack, getProgressCallback, drawConnect));
		}

		/// <summary>
		/// sWebReq is passed on to the completion callback, and it is marked as errored if the
		/// date-line check stops the request.
		/// </summary>
		public void WebApi(CNetworkRequest.STACK_WEBREQ sWebReq, WebParam param, CompleteCallback completeCallBack = null, System.Action<WebRequestHandler> getProgressCallback = null, bool drawConnect=true)
		{
			// 通信の最中はアクセストークンも有効
			StartCoroutine(CoWebApiWithSessionCheck(sWebReq, param, completeCallBack, getProgressCallback, drawConnect));
		}

		//通信専用スタック構造から来た場合はこちら
		public void WebApi(CNetworkRequest.STACK_WEBREQ sWebReq)
        {
			//伝令スタックとフィールドが一致
			// 通信の最中はアクセストークンも有効
			StartCoroutine(CoWebApiWithSessionCheck(sWebReq, sWebReq.param, sWebReq.completeCallBack, sWebReq.getProgressCallback, sWebReq.drawConnect));
		}

		/// <summary>
		/// Checks run in a fixed order: the daily date line first, then token expiry, then the real
		/// request. A date-line stop ends here, so the param is never sent.
		/// </summary>
		public IEnumerator CoWebApiWithSessionCheck(CNetworkRequest.STACK_WEBREQ sWebReq, WebParam param, CompleteCallback completeCallBack = null, System.Action<WebRequestHandler> getProgressCallback = null, bool drawConnect=true)
		{
			//リクエスト終了時間が一定以上間隔が開いており、タイトルへ戻す必要がある場合
			if (IsOverDateLine(param))
			{
				//2022.2.23 Verからログイン前の通信が弾かれなくなったため、タイムを進める処理を削除
				mPreviousRequestTime = DateTime.MinValue;

				// Waits for the dialog to close and for the fade to finish before switching to
				// Title, cancelling pending API connections and marking the stack request as
				// errored.
				yield return CDeviceRegister.DialogBox(DSystemMessage.GetMessage("M0001_01"), DSystemMessage.GetMessage("M0020_01"));
				CFade.FadeOut(Color.black, 0.5f);
				yield return new WaitWhile(() => !CFade.IsEnd());
				CScene.SetMode("Title");
				CNetworkRequest.CancelApiConnection();
				sWebReq.SetStatus(CNetworkRequest.ENetStatus.Error);
				yield break;
			}
			//アクセストークンが有効期限に達している場合
			else if(IsExpire())
            {
				// The refresh always uses the TORVATRA token endpoint with the stored provider
				// info and device id.
				WebParam _param = CreateParam("/das/torvatra/v1/access_token");
				_param["provider_info"] = mTORVATRAProviderInfo;
				_param["device_id"] = mDeviceId;
				// Yielding here stores the new token in mAccessToken before the original request
				// builds its Authorization header.
				yield return CoWebApi(sWebReq, _param, new WebRequest.CompleteCallback(OnGetAccessTokenCallback));
			}

			//通常通り　通信処理
			yield return CoWebApi(sWebReq, param, completeCallBack, getProgressCallback, drawConnect);
		}


		//====================================================
		/*
		＞CoWebApi
		実際に通信をしているコルーチン
		現状のWeb通信結果ではエラーの判別ができないが、入れ子構造取っ払いたいから今はそのままで
		*/
		//===================================================
		IEnumerator CoWebApi(CNetworkRequest.STACK_WEBREQ sWebReq, WebParam param, CompleteCallback completeCallBack = null, System.Action<WebRequestHandler> getProgressCallback = null, bool drawConnect = true)
		{
			// A fresh instance per attempt; a retry builds its own in the recursive call.
			CompleteParam comp_param = new CompleteParam();
			using (var request = new UnityWebRequest(param.mUrl, "POST"))
			{
				// The param is serialized as the JSON POST body.
				string json = MiniJSON.Json.Serialize(param);
				// Start time in milliseconds for the timeout check in the polling loop.
				uint start_time = SelbeDex.CTime.GetTimeMillis();

				if(drawConnect)
                {
					//通信中アニメーションランダム
					CNowConnect.Open();
				}

				request.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(json));

				// レスポンスを受け取るDownloadHandlerを指定する
				request.downloadHandler = param.mDownloadHandler;
				request.SetRequestHeader("Content-Type", "application/json");

				// アクセストークンが存在するのであれば、リクエストヘッダに追加する
				if (mAccessToken != null)
				{
					// Added whenever the token is non-null, including the empty string set by
					// GetAccessToken.
					request.SetRequestHeader("Authorization", "das " + mAccessToken);
				}

				request.SetRequestHeader("X-Galnovo-Store-Platform", storePlatform);
				request.SetRequestHeader("X-Galnovo-Device-OS", deviceOSName);
				request.SetRequestHeader("X-Galnovo-Device-Name", SystemInfo.deviceModel);
				request.SetRequestHeader("X-Galnovo-Device-OS-Name", deviceOSName);
				// The request id and URL are kept in CNetworkRequest after sending.
				Guid uuid = Guid.NewGuid();
				request.SetRequestHeader("X-Galnovo-Request-ID", uuid.ToString());
				request.SetRequestHeader("client-version", 
					CSystem.GetAppVersion());

				WebRequestHandler requestHandler = new WebRequestHandler(request);

				request.SendWebRequest();

				CNetworkRequest.previousRequestID = uuid.ToString();
				CNetworkRequest.previousRequestURL = param.mUrl;

				// Polls once per frame. Errors are checked before isDone, so a finished request
				// with an HTTP error status is reported as an error. With the default 60000 ms and
				// a start at 1000 ms, the loop reports a timeout once the clock passes 61000.
				while (true)
				{
					if (request.isNetworkError || request.isHttpError)
					{
						if (drawConnect)
						{
							CNowConnect.Close();
						}
						mResponseCode = request.responseCode;
						mResponseMes = request.error;
						break;
					}

					// タイムアウトした
					if ((CTime.GetTimeMillis() - start_time) > mTimeoutMilliseconds)
					{
						if (drawConnect)
						{
							CNowConnect.Close();
						}

						// Only the flag is set; the request runs on until the using block disposes
						// it after the callback.
						comp_param.mTimeOut = true;
						break;
					}

					// 問題無ければ成功
					if (request.isDone)
					{
						// Both branches leave the loop; the only difference is whether the
						// connecting indicator is closed.
						if (drawConnect==false)
						{
							//処理を続ける
							break;
						}

						CNowConnect.Close();

						//成功へと
						break;
					}

					// The progress callback runs after each yielded frame, so it never runs on the
					// frame the loop exits.
					yield return null;

					// 呼び出し側で通信中ループ内の処理をやりたい（=通信のアニメーションをしたい）のでコールバックを呼ぶ
					if (getProgressCallback != null)
						getProgressCallback(requestHandler);
				}

				// The callback itself decides how to treat errors and timeouts from the handler
				// flags and comp_param; without a callback they are silently dropped.
				if (completeCallBack != null)
					yield return completeCallBack(sWebReq, requestHandler, comp_param);
			}

			//リトライがされた場合
			if (comp_param.mRetry)
			{
				// The param is reset and sent again with the indicator shown, recursing once per
				// retry the player chooses.
				param.Reset();

				//やり直し
				yield return CoWebApi(sWebReq, param, completeCallBack, getProgressCallback, true);
			}
		}

		//====================================================
		/*
		＞RegisterDevice
		device idがなかったので発行
		*/
		//===================================================
		private void RegisterDevice()
		{
			// Posts the stored secret key; the callback saves the issued ids and requests a token.
			WebParam param = CreateParam("/das/register");
			param["secret_key"] = mSecretKey;
			WebApi(param, new CompleteCallback(OnRegisterDeviceCallback));
		}

		//-----------------------------------------------------
		//ここ以下はRequestのコールバック関数

		//====================================================
		/*
		＞OnRegisterDeviceCallback
		device id発行したので保存
		*/
		//===================================================
		IEnumerator OnRegisterDeviceCallback(CNetworkRequest.STACK_WEBREQ sWebReq, WebRequestHandler requestHandler, CompleteParam compParam)
		{
			// Any failure sets isInitError and shows a dialog; there is no automatic resend except
			// through the dialog's retry.
			if (requestHandler.isNetworkError || requestHandler.isHttpError || compParam.mTimeOut)
			{
				//リトライなし　強制タイトル
				isInitError = true;
				// _GetErrorMessage assigns all three out values, so these initial values are
				// replaced.
				CDialog.EType type = CDialog.EType.RetryTitle;
				string error_title = DSystemMessage.GetMessage("M0001_08");
				string error_str;
				_GetErrorMessage(requestHandler, compParam, out error_title, out error_str, out type);

				yield return ErrorDialog(error_str, compParam, dialogType: type, dialogTitle: error_title);

				//2022.2.23 Verからログイン前の通信が弾かれなくなったため、タイムを進める処理を削除
			}
			else
			{
				// The response must hold device_id and player_id as strings.
				Dictionary<string, object> result = requestHandler.GetContent<Dictionary<string, object>>();
				mDeviceId = (string)result["device_id"];
				mPlayerId = (string)result["player_id"];

				// Persisted so a later Init finds them through GetAuthKeys.
				DeviceKit.App.SetAuthKeys(mSecretKey, mDeviceId, AuthKeySuffix(mAuthKeySuffix));

				GetAccessToken();
			}
		}

		//====================================================
		/*
		＞GetAccessToken
		access tokenの取得
		*/
		//===================================================
		private void GetAccessToken()
		{
			// Empty rather than null, so AccessTokenIsValid reports no token while the request is
			// pending.
			mAccessToken = "";
			WebParam param = CreateParam("/das/access_token");
			param["secret_key"] = mSecretKey;
			param["device_id"] = mDeviceId;
			WebApi(param, new CompleteCallback(OnGetAccessTokenCallback));
		}

		//====================================================
		/*
		＞OnGetAccessTokenCallback
		access token取得
		*/
		//===================================================
		public IEnumerator OnGetAccessTokenCallback(CNetworkRequest.STACK_WEBREQ sWebReq, WebRequestHandler requestHandler, CompleteParam compParam)
		{
			// Shared by every token request, both initial and refresh.
			if (requestHandler.isNetworkError || requestHandler.isHttpError || compParam.mTimeOut)
            {
				isInitError = true;
				CDialog.EType type = CDialog.EType.RetryTitle;
				string error_title = DSystemMessage.GetMessage("M0001_08");
				string error_str;
				_GetErrorMessage(requestHandler, compParam, out error_title, out error_str, out type);

				yield return ErrorDialog(error_str, compParam, dialogType: type, dialogTitle : error_title);

				//2022.2.23 Verからログイン前の通信が弾かれなくなったため、タイムを進める処理を削除

			}
			else
            {
				Dictionary<string, object> result = requestHandler.GetContent<Dictionary<string, object>>();

				mAccessToken = (string)result["access_token"];
				// expires_in is in seconds and must deserialize as a long; 20 seconds are removed
				// as a margin and the rest turned into ticks. Example: 3600 gives 3580 s,
				// 35,800,000,000 ticks, so expiry is 59 min 40 s from now.
				mExpiredTime = DateTime.Now + new TimeSpan((((long)result["expires_in"] - 20/*マージン*/) * 1/*秒*/ * 10000000L/*100ナノ秒=10^7*/));
			}

            // setInitDone is held false while OnAddDeviceTORVATRACallback fetches its token. In that
            // case isInitDone is set only after sign-up finishes. A retry also leaves it unset,
            // because the repeated request sets it.
            if (setInitDone && !compParam.mRetry)
            {
				isInitDone = true;
			}
		}


		//====================================================
		/*
		＞_GetErrorMessage
		エラーダイアログ用にリクエストハンダラから
		タイトルとメッセージと表示処理の種類を引っ張ってくる
		*/
		//===================================================
		private void _GetErrorMessage(WebRequestHandler requestHandler, CompleteParam compParam, out string error_title, out string error_str, out CDialog.EType dialogType)
        {
			// Defaults kept unless the body below says otherwise.
			error_title = DSystemMessage.GetMessage("M0001_08");
			dialogType = CDialog.EType.RetryTitle;

			// A timeout returns before reading the body, so no error code is checked.
			if (compParam.mTimeOut)
			{
				error_str = "タイムアウト";
				return;
			}

			// Replaced only if the body parses and its code matches below.
			error_str = DSystemMessage.GetMessage("M0001");
			string logWork = "Error(" + requestHandler.Request.responseCode + "): " + requestHandler.Request.error; ;
			string strBody = requestHandler.Request.downloadHandler.text;

			//JONS読み込んでお知らせがあるのを確認する
			string errorCode = "";
			JsonNode body = null;
			try
			{
				// Any exception, such as a non-JSON body, is swallowed and the defaults remain.
				body = JsonNode.Parse(strBody, false);
				if (body.KeyIsValid("error_code"))
				{
					errorCode = body["error_code"].GetString();
				}

				// The table is looked up even when no error_code was found, and a table entry
				// takes priority over the maintenance check.
				DNetworkInfoData data = DNetworkInfo.GetData(errorCode);
				if (data != null)
				{
					logWork = data.m_sInfoMessage;
					error_str = logWork;
					error_title = data.m_sInfoTitle;

					//BANを食らったらタイトルに戻す
					if (errorCode == "DAS.AUTHENTICATION.BANNED")
					{
						// A ban switches the dialog type from RetryTitle to CDialog.EType.None.
						dialogType = CDialog.EType.None;
					}
					
				}
				else if(errorCode == "GHR.MAINTENANCE" || errorCode == "GHR.EMERGENCY_MAINTENANCE")
                {
					//メンテナンス
					dialogType = CDialog.EType.None;
					// Used for both maintenance codes when the table has no entry for them.
					error_str = "ただいまメンテナンス中です。\nメンテナンスの終了まで\nもうしばらくお待ちください。";
					error_title = "メンテナンス中";
				}
			}
			catch (System.Exception)
			{

			}

			// Outside the try, so this replaces the message even when the table matched, while
			// keeping the title.
			if (errorCode == "DASC.TORVATRA.ONETIME_TOKEN_EXPIRED")
			{
				error_str = "認証エラーが発生しました。\nアプリを再起動してください。";

				dialogType = CDialog.EType.None;
			}
		}

		//=====================================================
		/*
		＞IsOverDateLine
		前回のアクセスからデイリーの開始時刻を越えたかどうかを判定する。
		通信をかけていい潮時か
		*/
		//=====================================================
		private bool IsOverDateLine(WebParam param)
        {
			//通信をしていなければ無条件でOK
			if (mPreviousRequestTime == DateTime.MinValue)
            {
				// The first request after startup or ResetDateline only records the server time.
				mPreviousRequestTime = CNetworkRequest.serverTime;
				return false;
			}

			//ログイン前なら触らせる
			if (string.IsNullOrEmpty(mAccessToken))
            {
				// Before login, requests are never blocked.
				mPreviousRequestTime = CNetworkRequest.serverTime;
				return false;
			}

			//チュートリアルが終わっていないなら触らせる
			if(!CGameWork.IsTutorialClear("tutorial_character_enhancement"))
            {
				// Until that tutorial is cleared, requests are never blocked.
				mPreviousRequestTime = CNetworkRequest.serverTime;
				return false;
			}


			//URLによっては除外する
			List<string> reList = new List<string>();
			// Any pattern match exempts the URL. Patterns ending in $ need the path to end there;
			// the leading .* lets the match start anywhere. Exempt requests return before
			// mPreviousRequestTime is updated.
			reList.Add(".*/friend/request$");//フレンド
			reList.Add(".*/quest/end$");
			reList.Add(".*/quest/continue$");
			reList.Add(".*/quest/retire$");
			reList.Add(".*/quest/clear$");
			reList.Add(".*/das/.*");//device認証関係は弾かない
			reList.Add(".*/dasc/.*");//DASのチーム
			reList.Add(".*/pas/.*");
			reList.Add(".*/shop/exec$");//ショップで購入するスタミナ回復・・・初回チュートリアルで死ぬため
			reList.Add(".*/tutorial/register$");//アバター名保存
			reList.Add(".*/condition/character$");//撫でる
			// Without $, this matches any URL containing /condition/heroine.
			reList.Add(".*/condition/heroine");

			foreach (string re in reList)
			{
				if (Regex.IsMatch(param.mUrl, re))
				{
					//無条件通信
					return false;
				}
			}

			//==================================================
			//判定作戦①

			//デイリーの開始時間
			TimeSpan start_time;
			// The config value is parsed as a TimeSpan, e.g. "05:00:00" gives 5 h; a missing or
			// unparsable value falls back to 04:00:00.
			if (!TimeSpan.TryParse(DConstDef.GetString("daily_start_time", ""), out start_time))
			{
				start_time = new TimeSpan(4, 00, 00);//4時00分00秒
			}
			// Start time on the calendar day of the previous request.
			DateTime begin = new DateTime(mPreviousRequestTime.Year, mPreviousRequestTime.Month, mPreviousRequestTime.Day, start_time.Hours, start_time.Minutes, start_time.Seconds);

			//今の時間が開始時刻よりも未来に行っているなら
			//開始時刻を明日の時刻に進める
			if (mPreviousRequestTime >= begin)
			{
				// If the previous request was at or after that day's start, the next boundary is
				// the following day. Example: previous request day D at 10:00 with a 04:00 start
				// gives day D+1 at 04:00, so a server time of D+1 04:30 is over; previous request
				// D 03:00 gives D 04:00, so D 04:01 is over.
				begin = new DateTime(mPreviousRequestTime.Year, mPreviousRequestTime.Month, mPreviousRequestTime.Day, start_time.Hours, start_time.Minutes, start_time.Seconds) + new TimeSpan(1, 0, 0, 0);
			}

			//開始時刻を明日の時刻として
			//NowがBeginよりも未来にいるかどうか
			bool over = CNetworkRequest.serverTime >= begin;

			//2022.2.23 Verからログイン前の通信が弾かれなくなったため、タイムを進める処理を削除
			if (!over)
			{
				// The time advances only while not over, so once over, every checked request stays
				// blocked until mPreviousRequestTime is reset.
				mPreviousRequestTime = CNetworkRequest.serverTime;
			}

			return over;
		}

		//====================================================
		/*
		＞GetDasError
		DAS通信依頼失敗の理由を出す
		URL取得で必要
		*/
		//===================================================
		private string GetDasError(WebRequestHandler requestHandler)
        {
			// Returns an empty string when the body can't be parsed or has no error_code.
			string strBody = requestHandler.Request.downloadHandler.text;

			//JONS読み込んでお知らせがあるのを確認する
			JsonNode body = null;
			string errorCode = "";
			try
			{
				body = JsonNode.Parse(strBody, false);
				if (body.KeyIsValid("error_code"))
				{
					errorCode = body["error_code"].GetString();//PLAYER_EXISTSなのだが・・・
				}
			}
			catch (System.Exception)
			{

			}
			return errorCode;
		}


		//DMM系=============================================
		//====================================================
		/*
		＞RegisterDeviceTORVATRA
		device idがなかったので発行
		*/
		//===================================================
		private void RegisterDeviceTORVATRA()
		{
			// Sends only the provider info, not the secret key.
			WebParam param = CreateParam("/das/torvatra/v1/register");
			param["provider_info"] = mTORVATRAProviderInfo;
			WebApi(param, new CompleteCallback(OnRegisterDeviceTORVATRACallback));
		}

		//-----------------------------------------------------
		//ここ以下はRequestのコールバック関数

		//====================================================
		/*
		＞OnRegisterDeviceTORVATRACallback
		device id発行したので保存
		*/
		//===================================================
		IEnumerator OnRegisterDeviceTORVATRACallback(CNetworkRequest.STACK_WEBREQ sWebReq, WebRequestHandler requestHandler, CompleteParam compParam)
		{
			//DMMにて登録済みなら
			if (requestHandler.isHttpError && GetDasError(requestHandler) == "DAS.PROVIDER.PLAYER_EXISTS")
            {
				//登録したらもう一度tokenをもらいに
				AddDeviceTORVATRA();//device idもらいました
				//DMMにて通信者登録をしてtoken取得
			}
			else if (requestHandler.isNetworkError || requestHandler.isHttpError || compParam.mTimeOut)
			{

				//リトライなし　強制タイトル
				isInitError = true;
				// Reached for any failure other than an HTTP error whose body code is
				// DAS.PROVIDER.PLAYER_EXISTS; that case instead calls AddDeviceTORVATRA to attach
				// this device to the existing player.
				CDialog.EType type = CDialog.EType.RetryTitle;
				string error_title = DSystemMessage.GetMessage("M0001_08");
				string error_str;
				_GetErrorMessage(requestHandler, compParam, out error_title, out error_str, out type);

				yield return ErrorDialog(error_str, compParam, dialogType: type, dialogTitle: error_title);

				//2022.2.23 Verからログイン前の通信が弾かれなくなったため、タイムを進める処理を削除
			}
			else
			{
				// A new player was created, so the issued ids are saved and a token is requested.
				Dictionary<string, object> result = requestHandler.GetContent<Dictionary<string, object>>();
				mDeviceId = (string)result["device_id"];
				mPlayerId = (string)result["player_id"];

				DeviceKit.App.SetAuthKeys(mSecretKey, mDeviceId, AuthKeySuffix(mAuthKeySuffix));


				GetAccessTokenTORVATRA();
			}
		}

		//====================================================
		/*
		＞GetAccessTokenTORVATRA
		access tokenの取得
		*/
		//===================================================
		private void GetAccessTokenTORVATRA()
		{
			// OnGetAccessTokenCallback stores the token and, unless setInitDone is false or a
			// retry is pending, sets isInitDone.
			WebParam param = CreateParam("/das/torvatra/v1/access_token");
			param["provider_info"] = mTORVATRAProviderInfo;
			param["device_id"] = mDeviceId;
			WebApi(param, new CompleteCallback(OnGetAccessTokenCallback));
		}

		//====================================================
		/*
		＞AddDeviceTORVATRA
		DMMデータからプレイヤー情報をとって来て、Device Idのみ受領する
		*/
		//===================================================
		private void AddDeviceTORVATRA()
		{
			// The same provider dictionary is sent as both provider_info and connect_info.
			WebParam param = CreateParam("/dasc/torvatra/v1/torvatra/v1/add_device");
			param["provider_info"] = mTORVATRAProviderInfo;
			param["connect_info"] = mTORVATRAProviderInfo;
			WebApi(param, new CompleteCallback(OnAddDeviceTORVATRACallback));
		}

		/// <summary>
		/// On success, saves the ids, fetches a token with setInitDone held false, then runs
		/// sign-up and player fetch through CNetworkRequest before setting isInitDone itself.
		/// </summary>
		IEnumerator OnAddDeviceTORVATRACallback(CNetworkRequest.STACK_WEBREQ sWebReq, WebRequestHandler requestHandler, CompleteParam compParam)
		{
			if (requestHandler.isNetworkError || requestHandler.isHttpError || compParam.mTimeOut)
			{

				//リトライなし　強制タイトル
				isInitError = true;
				CDialog.EType type = CDialog.EType.RetryTitle;
				string error_title = DSystemMessage.GetMessage("M0001_08");
				string error_str;
				_GetErrorMessage(requestHandler, compParam, out error_title, out error_str, out type);

				yield return ErrorDialog(error_str, compParam, dialogType: type, dialogTitle: error_title);

				//2022.2.23 Verからログイン前の通信が弾かれなくなったため、タイムを進める処理を削除
			}
			else
			{

				Dictionary<string, object> result = requestHandler.GetContent<Dictionary<string, object>>();
				mDeviceId = (string)result["device_id"];
				mPlayerId = (string)result["player_id"];

				DeviceKit.App.SetAuthKeys(mSecretKey, mDeviceId, AuthKeySuffix(mAuthKeySuffix));

				//2回通信せんといかん
				setInitDone = false;
				// Through the session check, with a null token and MaxValue expiry this goes
				// straight to CoWebApi.
				WebParam param = CreateParam("/das/torvatra/v1/access_token");
				param["provider_info"] = mTORVATRAProviderInfo;
				param["device_id"] = mDeviceId;
				// Yields the whole token request, including its callback, so the token is set
				// before sign-up starts.
				yield return CoWebApiWithSessionCheck(null, param, new CompleteCallback(OnGetAccessTokenCallback), null, true);


				//アカウント不足してるので必要なものを取る
				setInitDone = true;

				//3回目
				CNetworkRequest.STACK_WEBREQ wr = CNetworkRequest.ReqApiSignUp();
				// Each stack request is started and then waited on until it leaves the connecting
				// state.
				CNetworkRequest.m_Instance.StartWebRequest(wr);
				yield return new WaitWhile(() => wr.isStatusConnecting);

				// The player fetch runs only after a successful sign-up, and the short player id
				// is saved only if both succeed, so a later Init takes the token path.
				if (!wr.isStatusError)
				{
					wr = CNetworkRequest.ReqApiPlayerGets();
					CNetworkRequest.m_Instance.StartWebRequest(wr);
					yield return new WaitWhile(() => wr.isStatusConnecting);

					if (!wr.isStatusError)
					{
						CNetworkRequest.SavePlayerID(CGameWork.m_PlayerData.m_PlayerShortID.ToString());
						CNetworkRequest.SaveNameSetting(false);
					}
				}

				// Set whether or not sign-up and player fetch succeeded.
				isInitDone = true;
			}
		}


		//=====================================================
		/*
		＞IsExpire
		*/
		//=====================================================
		public static bool IsExpire()
		{
			// Uses the local clock, not server time; while expiry is MaxValue this is never true.
			return DateTime.Now > mExpiredTime;
		}

		//通信でエラー
		IEnumerator ErrorDialog(string errorStr, CompleteParam compParam, CDialog.EType dialogType = CDialog.EType.RetryTitle, string dialogTitle = "ネットワークエラー")
		{
			// _bTitle records a title choice made after init, so the scene change runs once the
			// wait ends.
			bool _bTitle = false;
			isInitTitleTop = false;

			// Waits until m_SelectBtn is 2 (retry) or 3 (title).
			CDialog dlg = new CDialog(dialogType, dialogTitle, errorStr);

			//ダイアログ+コルーチン
			//処理を再開するのはダイアログが選ばれてからだぞ
			yield return new WaitWhile(() =>
			{
				//リトライが選択された
				if (dlg.m_SelectBtn == 2)
				{
					//ここに入ってないと止まる
					compParam.mRetry = true;
					// On retry before init, the error flag is cleared so code watching isInitError
					// doesn't treat the resend as failed.
					if(isInitDone == false)
                    {
						isInitError = false;
					}
					return false;
				}
				//タイトルが選択された
				if (dlg.m_SelectBtn == 3)
				{
					// After init, return to Title here; before init, only raise isInitTitleTop for
					// other code to act on.
					if (isInitDone)
                    {
						_bTitle = true;
					}
                    else
                    {
						isInitTitleTop = true;
					}
					return false;
				}

				//ダイアログの閉じるボタンや何か動きがあるまで待つ
				return true;
			});

			// Fades to black and waits for the fade before switching to Title.
			if (_bTitle)
			{
				CFade.FadeOut(Color.black, 0.5f);
				yield return new WaitWhile(() => !CFade.IsEnd());
				CScene.SetMode("Title");
			}
		}
	}
}
