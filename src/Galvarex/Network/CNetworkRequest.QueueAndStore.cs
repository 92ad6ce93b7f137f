/*
 * Builds and queues the account, device and store-payment web requests of the CNetworkRequest
 * partial class. Each public static Req method forwards to the shared instance and returns null
 * when there is none. Its private twin creates a WebParam for an endpoint path and fills body
 * fields from WebRequest's static viewer id, one-time token and device id. It then hands the param
 * to AddWebRequest with a response function and a completion coroutine. STACK_WEBREQ carries one
 * queued request, its callbacks and its status, which callers poll. The add-device completion
 * chains an access-token call and a player-data fetch before marking its request done.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using System;
using UnityEngine;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Home;
using DeviceKit;
using SelbeDex.Json;

namespace Galvarex.Network
{
    public partial class CNetworkRequest : MonoBehaviour
    {
        /// <summary>
        /// Single server entry, pairing an endpoint with the auth key suffix used for it.
        /// </summary>
        private readonly CServerInfo[] m_ServerInfo = new CServerInfo[]
        {
            new CServerInfo()
            {
                m_AuthKeySuffix = "production",
                m_Url = "https://production-app.example"
            }
        };

        private string m_EntryURL = "";

        [NonSerialized]
        private string m_ErrorCode = "";

        private string m_PreviousRequestID = "";
        private string m_PreviousRequestURL = "";

        private CCommonInfo m_CommonInfo = new CCommonInfo();

        private List<STACK_WEBREQ> m_StackWebRequest = new List<STACK_WEBREQ>();

        private List<(string, string)> m_DataGetsParam = new List<(string, string)>();

        #region サーバ接続管理
        /// <summary>
        /// 接続先のサーバ情報
        /// </summary>
        public class CServerInfo
        {
            /// <summary>
            /// URL.
            /// </summary>
            public string m_Url;

            /// <summary>
            /// AuthKeySuffix.
            /// </summary>
            public string m_AuthKeySuffix;
        }

        /// <summary>
        /// 全ゲーム共通情報.
        /// </summary>
        public class CCommonInfo
        {
            /// <summary> エラーID </summary>
            public int m_Code;
            /// <summary> エラーレベル </summary>
            public int m_Level;
            /// <summary> エラー表示文字列 </summary>
            public string m_Message;

            /// <summary> マスターデータMD5 </summary>
            public string m_MasterMD5;
            /// <summary> マスターデータURL </summary>
            public string m_MasterURL;
            /// <summary> マスターデータフォルダ </summary>
            public string m_MasterFolder;
            /// <summary> マスターデータバージョン </summary>
            public string m_MasterVersion;

            /// <summary> リソースURL </summary>
            public string m_ResourceURL;
            /// <summary> リソースフォルダ </summary>
            public string m_ResourceFolder;
            /// <summary> リソースバージョン </summary>
            public string m_ResourceVersion;

            /// <summary> サウンドURL </summary>
            public string m_SoundURL;
            /// <summary> サウンドフォルダ </summary>
            public string m_SoundFolder;
            /// <summary> サウンドバージョン </summary>
            public string m_SoundVersion;

            /// <summary> ムービーURL </summary>
            public string m_MovieURL;
            /// <summary> ムービーフォルダ </summary>
            public string m_MovieFolder;
            /// <summary> ムービーバージョン </summary>
            public string m_MovieVersion;

            /// <summary> サーバー時間との差 </summary>
            public System.TimeSpan m_ServerTimeOffset = System.TimeSpan.Zero;

            /// <summary> 引継ぎデータバージョン </summary>
            public string m_ContinueDataVersion = "0";
        }
        #endregion

        #region リクエストキュー
        /// <summary>
        /// 通信状態.
        /// </summary>
        public enum ENetStatus
        {
            None,
            Connecting,
            Error,
            Done,
        }

        /// <summary>
        /// 通信エラー時の制御.
        /// </summary>
        public enum ENetworkErrorBahaviour
        {
            None,
            Ok,
            Retry,
            Back,
            Title,
            PresentBox,
            Close,
            Cancel,
            Store,
            NotAction,
        }

        /// リクエスト処理終了時に呼ぶデリゲート
        public delegate void ResponseFunc(JsonNode i_Json);
        public delegate void ResponseFuncText(JsonNode i_Json, string i_Text);
        public delegate void ResponseFuncEmpty();

        /// <summary>
        /// リクエスト処理スタック.
        /// </summary>
        public class STACK_WEBREQ
        {

#pragma warning disable 1591 // 公開されているメンバーへの XML コメントがありません
            public WebParam param;
#pragma warning restore 1591 // 公開されているメンバーへの XML コメントがありません

            /// <summary>
            /// コールバック処理.
            /// </summary>
            public WebRequest.CompleteCallback completeCallBack;

            /// <summary>
            /// プログレス表示用コールバック処理
            /// </summary>
            public System.Action<WebRequestHandler> getProgressCallback;

            /// <summary>
            /// 接続画面の表示や、遅延表示の制御
            /// </summary>
            public bool drawConnect;

#pragma warning disable 1591 // 公開されているメンバーへの XML コメントがありません
            public string m_Url;
            public string m_Key_suffix;
            /// <summary>
            /// None is the enum's default value, so an instance built by either callback
            /// constructor starts as None until SetStatus changes it. The parameterless constructor
            /// starts as Done instead.
            /// </summary>
            private ENetStatus m_NetStatus;
#pragma warning restore 1591 // 公開されているメンバーへの XML コメントがありません
            /// <summary>
            /// タイトルシーン開始時にリクエスト通信エラーダイアログの戻るボタン有り
            /// </summary>
            public bool m_bTitleSceneErrDialogBackBtn;
            public ResponseFunc m_ResponseFunc;
            public ResponseFuncText m_ResponseFuncText;
            public ResponseFuncEmpty m_ResponseFuncEmpty;

            public long responseCode;

            /// <summary>
            /// 通信ステータスセット
            /// </summary>
            public void SetStatus(ENetStatus stat)
            {
                m_NetStatus = stat;
            }

            /// <summary>
            /// 通信中判定
            /// </summary>
            public bool isWait
            {
                // True only while no status has been set since construction by a callback
                // constructor.
                get { return m_NetStatus == ENetStatus.None; }
            }

            /// <summary>
            /// 通信中判定
            /// </summary>
            public bool isStatusConnecting
            {
                // An unstarted request counts as still connecting, so a WaitWhile on this property
                // keeps waiting until the status becomes Error or Done. The add-device callback
                // relies on this while the player fetch runs.
                get { return m_NetStatus == ENetStatus.None || m_NetStatus == ENetStatus.Connecting; }
            }

            /// <summary>
            /// 通信エラー判定
            /// </summary>
            public bool isStatusError
            {
                get { return m_NetStatus == ENetStatus.Error; }
            }
            
            public string errorCode = "";

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public STACK_WEBREQ()
            {
                // Parameterless instances start as Done, so isStatusConnecting is false and
                // nothing waiting on them blocks.
                m_NetStatus = ENetStatus.Done;
            }

            /// <summary>
            /// GetProgress経由の通信用
            /// </summary>
            /// <param name="_ResponseFunc"></param>
            /// <param name="url"></param>
            /// <param name="_completeCallBack"></param>
            /// <param name="_getProgressCallback"></param>
            /// <param name="_drawConnect"></param>
            public STACK_WEBREQ(ResponseFunc _ResponseFunc, string url, string key_suffix, WebRequest.CompleteCallback _completeCallBack, System.Action<WebRequestHandler> _getProgressCallback, bool _drawConnect)
            {
                m_ResponseFunc = _ResponseFunc;
                m_Url = url;
                m_Key_suffix = key_suffix;
                completeCallBack = _completeCallBack;
                getProgressCallback = _getProgressCallback;
                drawConnect = _drawConnect;
            }

            /// <summary>
            /// GetAssetBundle経由の通信用
            /// </summary>
            /// <param name="_ResponseFunc"></param>
            /// <param name="_param"></param>
            /// <param name="_completeCallBack"></param>
            /// <param name="_getProgressCallback"></param>
            /// <param name="_drawConnect"></param>
            public STACK_WEBREQ(ResponseFunc _ResponseFunc, ResponseFuncText _ResponseFuncText, ResponseFuncEmpty _ResponseFuncEmpty, WebParam _param, WebRequest.CompleteCallback _completeCallBack, System.Action<WebRequestHandler> _getProgressCallback, bool _drawConnect)
            {
                m_ResponseFunc = _ResponseFunc;
                m_ResponseFuncText = _ResponseFuncText;
                m_ResponseFuncEmpty = _ResponseFuncEmpty;
                param = _param;
                completeCallBack = _completeCallBack;
                getProgressCallback = _getProgressCallback;
                drawConnect = _drawConnect;
            }
        }
        #endregion
        #region プレイヤーIDセーブデータ
        /// <summary>
        /// プレイヤーID保存データ.
        /// </summary>
        public class CPlayerInfoSaveData
        {
#pragma warning disable 1591 // 公開されているメンバーへの XML コメントがありません

            public string m_ShortID;
            public bool m_bNameSetting;

#pragma warning restore 1591 // 公開されているメンバーへの XML コメントがありません
        }
        #endregion

        #region Playerリクエスト
        /// <summary>
        /// ID/パスワード連携解除リクエスト
        /// </summary>
        public static STACK_WEBREQ ReqDascIdPwDisconnect(long playerShortID, string password)
        {
            // m_Instance is tested through Unity's object bool conversion, so a destroyed instance
            // also yields null.
            if (m_Instance)
                return m_Instance._ReqDascIdPwDisconnect(playerShortID, password);
            return null;
        }

        /// <summary>
        /// ID/パスワード連携解除リクエスト
        /// </summary>
        STACK_WEBREQ _ReqDascIdPwDisconnect(long playerShortID, string password)
        {
            // The body sends the short id as decimal text in user_id and the password as
            // user_secret. Provider info carries the current viewer id and one-time token, and
            // device_id sits at the top level. No response function is given, so only
            // DascConnectComplete handles the result.
            WebParam param = m_WebRequest.CreateParam("/dasc/torvatra/v1/idpw/v1/disconnect");

            connect_info connectInfo = new connect_info();
            connectInfo.user_id = string.Format("{0}", playerShortID);
            connectInfo.user_secret = password;

            provider_info p = new provider_info();
            p.torvatra_viewer_id = WebRequest.mViewerID;
            p.torvatra_one_time_token = WebRequest.mOnetimeToken;
            param["device_id"] = WebRequest.mDeviceId;
            param["provider_info"] = p;
            param["connect_info"] = connectInfo;

            return AddWebRequest(null, param, DascConnectComplete);
        }

        /// <summary>
        /// デバイス追加リクエスト
        /// </summary>
        public static STACK_WEBREQ ReqDascIdPwAddDevice(long playerShortID, string password, string secret_key)
        {
            if (m_Instance)
                return m_Instance._ReqDascIdPwAddDevice(playerShortID, password, secret_key);
            return null;
        }

        /// <summary>
        /// デバイス追加リクエスト
        /// </summary>
        STACK_WEBREQ _ReqDascIdPwAddDevice(long playerShortID, string password, string secret_key)
        {
            // Same body as the disconnect request minus the top-level device_id. The parsed
            // response is passed to CDeviceRecover.SetResponse.
            WebParam param = m_WebRequest.CreateParam("/dasc/torvatra/v1/idpw/v1/add_device");
            connect_info connectInfo = new connect_info();
            connectInfo.user_id = string.Format("{0}", playerShortID);
            connectInfo.user_secret = password;
            provider_info p = new provider_info();
            p.torvatra_viewer_id = WebRequest.mViewerID;
            p.torvatra_one_time_token = WebRequest.mOnetimeToken;
            param["provider_info"] = p;
            param["connect_info"] = connectInfo;


            return AddWebRequest(_ResponseIdPwAddDevice,param, DascConnectComplete);
        }

        void _ResponseIdPwAddDevice(JsonNode i_Json)
        {
            CDeviceRecover.SetResponse(i_Json);
        }

        /// <summary>
        /// DMM裏アカウント用デバイス追加リクエスト
        /// </summary>
        public static STACK_WEBREQ ReqApiTorvatraAddDeviceFirst()
        {
            if (m_Instance)
                return m_Instance._ReqApiTorvatraAddDeviceFirst();
            return null;
        }

        /// <summary>
        /// DMM裏アカウント用デバイス追加リクエスト
        /// </summary>
        STACK_WEBREQ _ReqApiTorvatraAddDeviceFirst()
        {
            WebParam param = m_WebRequest.CreateParam("/dasc/torvatra/v1/torvatra/v1/add_device");
            provider_info p = new provider_info();
            p.torvatra_viewer_id = WebRequest.mViewerID;
            p.torvatra_one_time_token = WebRequest.mOnetimeToken;

            param["provider_info"] = p;
            // The same provider_info instance goes under both provider_info and connect_info, so
            // both keys serialize the viewer id and one-time token.
            param["connect_info"] = p;

            return AddWebRequest(null, param, OnTORVATRAAddDeviceCallback);
        }

        /// <summary>
        /// Completion handler for the hidden-account add-device call. On failure it shows a dialog
        /// for maintenance or authentication errors and marks the request failed. On success it
        /// stores the returned device and player ids, fetches an access token, then loads player
        /// data before the caller's request is released.
        /// </summary>
        private IEnumerator OnTORVATRAAddDeviceCallback(STACK_WEBREQ sWebReq, WebRequestHandler i_RequestHandler, WebRequest.CompleteParam i_CompParam)
        {
            // A network error, an HTTP error status or a timeout all take this failure branch.
            if (i_RequestHandler.isNetworkError || i_RequestHandler.isHttpError || i_CompParam.mTimeOut)
            {
                if(sWebReq != null)
                {
                    sWebReq.responseCode = i_RequestHandler.responseCode;
                    sWebReq.SetStatus(ENetStatus.Error);
                }
                
                string errorCode = "";
                // Reading the error body is best effort: any exception leaves errorCode empty, and
                // then no dialog is shown.
                try
                {
                    var content = i_RequestHandler.GetContent<Dictionary<string, object>>();
                    if (content != null && content.ContainsKey("error_code"))
                    {
                        errorCode = content["error_code"] as string;
                    }
                }
                catch (Exception)
                {

                }
                if (!string.IsNullOrEmpty(errorCode))
                {
                    // Both maintenance codes show a maintenance dialog.
                    // DAS.CONNECT.DEVICE_DOES_NOT_EXIST shows no dialog. Any other code shows an
                    // authentication error that includes the code.
                    if (errorCode == "GHR.MAINTENANCE" || errorCode == "GHR.EMERGENCY_MAINTENANCE")
                    {
                        string Message = "ただいまメンテナンス中です。\nメンテナンスの終了まで\nもうしばらくお待ちください。";
                        string label = "メンテナンス中";

                        // The built-in maintenance text is replaced by the title and message from
                        // DNetworkInfo when that table has an entry for the code.
                        var data = DNetworkInfo.GetData(errorCode);
                        if (data != null)
                        {
                            Message = data.m_sInfoMessage;
                            label = data.m_sInfoTitle;
                        }

                        yield return ErrorDialog(i_CompParam, Message, label, 1, errorCode);
                    }
                    else if (errorCode == "DAS.CONNECT.DEVICE_DOES_NOT_EXIST")
                    {
                        //デバイスが存在しない場合はリカバリ試行
                    }
                    else
                    {
                        yield return ErrorDialog(i_CompParam, "認証に失敗しました\n" + errorCode, "エラー", 1, errorCode);
                    }
                }

                // Besides the request's own status, this sets the instance-wide m_NetStatus to
                // Error. In every failure path it runs only after any dialog coroutine has
                // finished.
                m_NetStatus = ENetStatus.Error;
                yield break;
            }
            else
            {
                //202にもかかわらずUnityがとる挙動
                //DownloadHandlerにデータを格納しない
                //DownloadHandlerはnullにならない
                //→リトライさせない。
                if (i_RequestHandler.Request.downloadHandler.text != "" && i_RequestHandler.Request.downloadHandler.text != "{}")
                {
                    var j = i_RequestHandler.GetContent<Dictionary<string, object>>();
                    WebRequest.mDeviceId = (string)j["device_id"];
                    WebRequest.mPlayerId = (string)j["player_id"];

                    // Auth keys are reset with the newly returned device id before the
                    // access-token request, which also sends that device id.
                    DeviceKit.App.SetAuthKeys(WebRequest.mSecretKey, WebRequest.mDeviceId, WebRequest.AuthKeySuffix(nowServerAuthKeySuffix));

                    WebParam param = m_WebRequest.CreateParam("/das/torvatra/v1/access_token");
                    param["provider_info"] = WebRequest.mTORVATRAProviderInfo;
                    param["device_id"] = WebRequest.mDeviceId;

                    // Yielding here makes the token call finish before the player fetch starts.
                    yield return m_WebRequest.CoWebApiWithSessionCheck(null, param, m_WebRequest.OnGetAccessTokenCallback);

                    // ReqApiPlayerGets(true) builds the fetch and StartWebRequest sends it. The
                    // wait below lasts while its status is None or Connecting.
                    STACK_WEBREQ wr = ReqApiPlayerGets(true);
                    StartWebRequest(wr);

                    yield return new WaitWhile(() => wr.isStatusConnecting);

                    if(!wr.isStatusError)
                    {
                        // The short id and the name-setting flag are saved only after player data
                        // loaded without error.
                        SavePlayerID(CGameWork.m_PlayerData.m_PlayerShortID.ToString());
                        SaveNameSetting(true);
                        if(sWebReq!=null)
                            sWebReq.SetStatus(ENetStatus.Done);
                    }
                    else
                    {
                        if(sWebReq!=null)
                            sWebReq.SetStatus(ENetStatus.Error);
                    }
                }
                else
                {
                    if(sWebReq!=null)
                        sWebReq.SetStatus(ENetStatus.Done);
                }
            }
        }
        #endregion

        #region Paymentリクエスト
        /// <summary>
        /// ゲームストアリクエスト作成
        /// </summary>
        WebParam _CreateTORVATRAGameStoreParam(string command)
        {
            // Every store request first runs ReqApiDataClear. It then appends its command to the
            // shared store path prefix, for example "purchase/list".
            ReqApiDataClear();
            return m_WebRequest.CreateParam("/pas/dmmgamesstore/v1/" + command);
        }
        
        public static STACK_WEBREQ ReqApiTORVATRAGameStorePurchase(string product_id)
        {
            if (m_Instance)
                return m_Instance._ReqApiTORVATRAGameStorePurchase(product_id);
            return null;
        }

        STACK_WEBREQ _ReqApiTORVATRAGameStorePurchase(string product_id)
        {
            WebParam param = _CreateTORVATRAGameStoreParam("purchase");

            // Store calls send the viewer id and one-time token as top-level fields, while the
            // account calls nest them in provider_info.
            param["torvatra_viewer_id"] = WebRequest.mViewerID;
            param["torvatra_onetime_token"] = WebRequest.mOnetimeToken;
            param["product_id"] = product_id;

            return AddWebRequest(_ResponseTORVATRAGameStorePurchase, param, ApiConnectComplete);
        }

        void _ResponseTORVATRAGameStorePurchase(JsonNode json)
        {
            // When torvatra_payment_id is absent or invalid, null is passed to the purchase
            // manager. The list and update handlers below follow the same rule for their keys.
            Purchase.CDMMManager.Instance.SetPaymentID(json.KeyIsValid("torvatra_payment_id") ? json["torvatra_payment_id"].GetString() : null);
        }

        public static STACK_WEBREQ ReqApiTORVATRAGameStoreList()
        {
            if (m_Instance)
                return m_Instance._ReqApiTORVATRAGameStorePurchaseList();
            return null;
        }

        STACK_WEBREQ _ReqApiTORVATRAGameStorePurchaseList()
        {
            WebParam param = _CreateTORVATRAGameStoreParam("purchase/list");

            param["torvatra_viewer_id"] = WebRequest.mViewerID;
            param["torvatra_onetime_token"] = WebRequest.mOnetimeToken;

            return AddWebRequest(_ResponseTORVATRAGameStorePurchaseList, param, ApiConnectComplete);
        }

        void _ResponseTORVATRAGameStorePurchaseList(JsonNode json)
        {
            Purchase.CDMMManager.Instance.SetPaymentIDList(json.KeyIsValid("purchase_infos") ? json["purchase_infos"] : null);
        }

        public static STACK_WEBREQ ReqApiTORVATRAGameStorePurchaseUpdate(List<string> payment_ids)
        {
            if (m_Instance)
                return m_Instance._ReqApiTORVATRAGameStorePurchaseUpdate(payment_ids);
            return null;
        }

        STACK_WEBREQ _ReqApiTORVATRAGameStorePurchaseUpdate(List<string> payment_ids)
        {
            WebParam param = _CreateTORVATRAGameStoreParam("purchase/update");

            param["torvatra_viewer_id"] = WebRequest.mViewerID;
            param["torvatra_onetime_token"] = WebRequest.mOnetimeToken;
            param["torvatra_payment_ids"] = payment_ids;

            return AddWebRequest(_ResponseTORVATRAGameStorePurchaseUpdate, param, ApiConnectComplete);
        }

        void _ResponseTORVATRAGameStorePurchaseUpdate(JsonNode json)
        {
            Purchase.CDMMManager.Instance.SetStatus(json.KeyIsValid("statuses") ? json["statuses"] : null);
        }

        public static STACK_WEBREQ ReqApiTORVATRAGameStorePurchaseFulFill(string payment_id)
        {
            if (m_Instance)
                return m_Instance._ReqApiTORVATRAGameStorePurchaseFulFill(payment_id);
            return null;
        } //func

        STACK_WEBREQ _ReqApiTORVATRAGameStorePurchaseFulFill(string payment_id)
        {
            WebParam param = _CreateTORVATRAGameStoreParam("fulfill");

            param["device_id"] = WebRequest.mDeviceId;
            // Fulfil sends a list holding exactly one receipt, with the viewer id, token and
            // payment id, and puts device_id at the top level.
            List<Dictionary<string, object>> receipts = new List<Dictionary<string, object>>();
            Dictionary<string, object> rc = new Dictionary<string, object>();
            rc["torvatra_viewer_id"] = WebRequest.mViewerID;
            rc["torvatra_onetime_token"] = WebRequest.mOnetimeToken;
            rc["torvatra_payment_id"] = payment_id;
            receipts.Add(rc);
            param["receipts"] = receipts;

            return AddWebRequest(_ResponseTORVATRAGameStorePurchaseFulFill, param, ApiConnectComplete);
        } //func

        void _ResponseTORVATRAGameStorePurchaseFulFill(JsonNode json)
        {
            Purchase.CDMMManager.Instance.SetFulFill(json);
        }

        public static STACK_WEBREQ ReqApiTORVATRAGameStorePurchaseConsume(string payment_id)
        {
            if (m_Instance)
                return m_Instance._ReqApiTORVATRAGameStorePurchaseConsume(payment_id);
            return null;
        } //func

        STACK_WEBREQ _ReqApiTORVATRAGameStorePurchaseConsume(string payment_id)
        {
            WebParam param = _CreateTORVATRAGameStoreParam("purchase/consume");

            param["torvatra_viewer_id"] = WebRequest.mViewerID;
            param["torvatra_onetime_token"] = WebRequest.mOnetimeToken;
            param["torvatra_payment_id"] = payment_id;

            // No response function is given, so consume results are handled only by
            // ApiConnectComplete.
            return AddWebRequest(null, param, ApiConnectComplete);
        } //func
        #endregion


        #region DMM通信

        /// <summary>
        /// ビューワーIDをサーバへセット
        /// </summary>
        public static STACK_WEBREQ ReqApiVieweridSet(bool i_bDrawConnect = true)
        {
            if (m_Instance)
                return m_Instance._ReqApiVieweridSet(i_bDrawConnect);
            return null;
        }

        /// <summary>
        /// ビューワーIDをサーバへセット
        /// </summary>
        STACK_WEBREQ _ReqApiVieweridSet(bool i_bDrawConnect)
        {
            WebParam param = m_WebRequest.CreateParam("/api/viewerid/set");
            // The viewer id is sent as a string here, while provider_info stores the same value as
            // a long.
            param["viewer_id"] = WebRequest.mViewerID.ToString();

            // i_bDrawConnect is passed through as the request's drawConnect flag, which controls
            // the connecting display.
            return AddWebRequest(null, param, ApiConnectComplete, null, i_bDrawConnect);
        }
        #endregion

        #region DMMからパーティ情報を取得して、セットする関係.
        /// <summary>
        /// パーティ情報.
        /// </summary>
        public class Party
        {
            #region 公開変数
#pragma warning disable 1591 // 公開されているメンバーへの XML コメントがありません

            public int m_No;
            public string m_Name;
            public CPartyData.CFormation[] m_Formation;
#pragma warning restore 1591 // 公開されているメンバーへの XML コメントがありません
            #endregion
        }
        #endregion

        #region キャラクター回復用パラメータ
        /// <summary>
        /// Setter-only properties map onto the request keys "id" and "number". Unset ones are
        /// absent from the dictionary.
        /// </summary>
        public class CItemCureParam : Dictionary<string, object>
        {
            public string m_strItemID
            {
                set { this["id"] = value; }
            }

            public int m_Count
            {
                set { this["number"] = value; }
            }
        }
        #endregion
        #region リクエスト用の辞書
        /// <summary>
        /// Typed request-body dictionaries: each property only writes its key, so properties never
        /// set do not appear in the serialized JSON.
        /// </summary>
        private class connect_info : Dictionary<string, object>
{
            public string user_id
            {
                set { this["user_id"] = value; }
            }

            public string user_secret
            {
                set { this["user_secret"] = value; }
            }
        }

        private class provider_info : Dictionary<string, object>
        {
            /// <summary>
            /// The viewer id is stored as a long under the key "torvatra_viewer_id".
            /// </summary>
            public long torvatra_viewer_id
            {
                set { this["torvatra_viewer_id"] = value; }
            }

            public string torvatra_one_time_token
            {
                // The property name is spelled one_time, but the key written is
                // torvatra_onetime_token, the same key the store calls use.
                set { this["torvatra_onetime_token"] = value; }
            }
        }
        #endregion
    }
}
