/*
 * Runs the device-recovery scene, in which a player takes over an existing account on this device.
 * Start raises the dialog canvas priority, runs _RecoverDevice, then deletes the "DeviceRecover"
 * scene however the flow ended. The flow accepts the terms, logs in unless the player is a
 * TORVATRA game player, and asks for confirmation and a method. The password path then registers a
 * fresh GUID key with DASC and reads back the static recovery data and detail. Every request first
 * waits for CNetworkRequest.isStatusConnecting to clear, because one shared status reports both
 * progress and errors.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Galvarex.Game;
using Galvarex.Network;
using SelbeDex.Json;

namespace Galvarex.Home
{
    /// <summary>
    /// Passes itself to CSelectRegisterMethod.Open, and the two flag getters below report its
    /// registration state.
    /// </summary>
    public class CDeviceRecover : MonoBehaviour, IRegisteredState
    {
        /// <summary>
        /// Each window in this flow is opened under this canvas's "SafeArea" child; Start sets the
        /// canvas to the NetworkDebug priority.
        /// </summary>
        [SerializeField] private Canvas mCanvasDialog;

        /// <summary>
        /// Identity of the account being recovered; IsValid requires both ids to be non-empty.
        /// </summary>
        public class RecoverData
        {
            public string device_id = "";
            public string player_id = "";

            public bool IsValid()
            {
                if (string.IsNullOrEmpty(device_id)) return false;
                if (string.IsNullOrEmpty(player_id)) return false;
                return true;
            }
        }
        /// <summary>
        /// Static, so it is not tied to a scene object; it stays null until the first SetResponse
        /// call.
        /// </summary>
        public static RecoverData mRecoverData = null;

        /// <summary>
        /// Name and rank shown in the recovery confirmation; a rank of 0 or below, including the
        /// default when "rank" is missing, makes it invalid.
        /// </summary>
        public class RecoverDetail
        {
            public string name = "";
            public int rank = 0;

            public bool IsValid()
            {
                if (rank <= 0) return false;
                return true;
            }
        }
        public static RecoverDetail mRecoverDetail = null;

        public bool mIsAlreadyRegisteredPassword = false;
        public bool mIsAlreadyRegisteredTORVATRAAccount = false;
        /// <summary>
        /// Set by _TermsOfServices; _RecoverDevice stops right after the terms step if it is still
        /// false.
        /// </summary>
        public bool mIsTermsOfServicesAccepted = false;

        /// <summary>
        /// Blocks button taps before queuing the scene; _TermsOfServices lifts the block once the
        /// flow starts.
        /// </summary>
        public static void SceneSetting()
        {
            CBtnTapNg.Set(true);
            SelbeDex.CScene.AddTask("DeviceRecover", null);
        }

        /// <summary>
        /// Always replaces the stored object, so a missing key leaves "" rather than an earlier
        /// value; a response with only "device_id" gives data whose IsValid is false.
        /// </summary>
        public static void SetResponse(JsonNode json)
        {
            mRecoverData = new RecoverData();
            if (json.KeyIsValid("device_id")) mRecoverData.device_id = json["device_id"].GetString();
            if (json.KeyIsValid("player_id")) mRecoverData.player_id = json["player_id"].GetString();
        }

        /// <summary>
        /// Both outs are set to "" first so callers get defined values on failure; returns true
        /// only when data exists and both ids are non-empty.
        /// </summary>
        public static bool TryGetRecoverData(out string device_id, out string player_id)
        {
            device_id = "";
            player_id = "";

            if (mRecoverData == null) return false;
            if (!mRecoverData.IsValid()) return false;
            device_id = mRecoverData.device_id;
            player_id = mRecoverData.player_id;
            return true;
        }

        /// <summary>
        /// The object is filled before it is assigned, so the static field never holds a half-read
        /// detail; a missing "rank" leaves 0, which TryGetRecoverDetail rejects.
        /// </summary>
        public static void SetDetailResponse(JsonNode json)
        {
            var data = new RecoverDetail();
            if (json.KeyIsValid("name")) data.name = json["name"].GetString();
            if (json.KeyIsValid("rank")) data.rank = json["rank"].GetInt();
            mRecoverDetail = data;
        }

        /// <summary>
        /// Hands out a copy, so callers can edit the result without touching the stored detail.
        /// </summary>
        public static bool TryGetRecoverDetail(out RecoverDetail detail)
        {
            detail = null;
            if (mRecoverDetail == null) return false;
            if (!mRecoverDetail.IsValid()) return false;
            detail = new RecoverDetail();
            detail.name = mRecoverDetail.name;
            detail.rank = mRecoverDetail.rank;
            return true;
        }

        /// <summary>
        /// Reads the logged-in player's name and rank from CGameWork rather than a response; fails
        /// only when no player ID is stored.
        /// </summary>
        public static bool TryGetCurrentDetail(out RecoverDetail detail)
        {
            detail = null;
            if (string.IsNullOrEmpty(CNetworkRequest.GetPlayerID())) return false;
            detail = new RecoverDetail();
            detail.name = CGameWork.m_PlayerData.m_Name;
            detail.rank = CGameWork.m_PlayerData.m_Rank;
            return true;
        }

        public bool IsAlreadyRegisteredPassword()
        {
            return mIsAlreadyRegisteredPassword;
        }

        public bool IsAlreadyRegisteredTORVATRAAccount()
        {
            return mIsAlreadyRegisteredTORVATRAAccount;
        }

        /// <summary>
        /// Scene removal follows the flow whether it completed, was cancelled or stopped on an
        /// error.
        /// </summary>
        private IEnumerator Start()
        {
            CCanvasOrder.SetPriority(mCanvasDialog, CCanvasOrder.EPriority.NetworkDebug);

            yield return _RecoverDevice();

            SelbeDex.CScene.Del("DeviceRecover");
        }

        private IEnumerator _RecoverDevice()
        {
            // 初期化
            mIsTermsOfServicesAccepted = false;

            // 利用規約
            yield return _TermsOfServices();
            // Stops the whole flow, with no message, when the terms were not accepted.
            if (mIsTermsOfServicesAccepted == false)
            {
                yield break;
            }

            // 初期化
            mIsAlreadyRegisteredPassword = false;

            // TORVATRA/FANZAプレイヤーはログイン不要
            if (Platform.IsTORVATRAGamePlayer() == false)
            {
                // TORVATRA/FANZAプレイヤーじゃなければログイン処理
                // Master取得
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
                // Non-TORVATRA players log in first, using the current server URL and auth key
                // suffix.
                CNetworkRequest.ReqApiStart(CNetworkRequest.nowServerUrl, CNetworkRequest.nowServerAuthKeySuffix);

                // Gets完了待ち
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
                // ERRORならそのままEND
                if (CNetworkRequest.isStatusError == true)
                {
                    // An error from Start ends the flow silently, and Start then deletes the
                    // scene.
                    yield break;
                }
                // Getsが完了してもPlayerIDがなかった場合はそのままEND
                if (WebRequest.AccessTokenIsValid() == false)
                {
                    // A Start that completes without a valid access token also ends the flow.
                    yield break;
                }

                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
                // A stored player ID means this device already has an account, so its player data
                // is fetched before the recovery windows open.
                if (string.IsNullOrEmpty(CNetworkRequest.GetPlayerID()) == false)
                {
                    // プレイヤー情報を取得
                    CNetworkRequest.ReqApiPlayerGets(true);
                    
                    // Gets完了待ち
                    yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
                    // ERRORならそのままEND
                    if (CNetworkRequest.isStatusError == true)
                    {
                        yield break;
                    }
                }
            }
            else
            {
                // TORVATRA/FANZAプレイヤーの場合はログインせず遷移なのでここでAuthKey取得して、このメソッドの後の処理でDASAuthがPlayeridを返してくれるのを待つ
                WebRequest.InitTORVATRAEnvironment();
            }
            

            // 引継ぎ確認
            var confirmWindow = CConfirmRegisterDevice.Open(mCanvasDialog.transform.Find("SafeArea"), 2);
            yield return confirmWindow.Exec();
            // The result is copied out before Destroy so it can be tested after the window is
            // gone.
            var blIsOk = confirmWindow.mResult == CConfirmRegisterDevice.Result.Ok;
            confirmWindow.Destroy();
            if (blIsOk == false)
            {
                yield break;
            }

            // 再利用方法確認
            var method = CSelectRegisterMethod.Open(this, mCanvasDialog.transform.Find("SafeArea"));
            yield return method.Exec();
            // Password and TORVATRAAccount run their sub-flows before the selector is destroyed, so it
            // stays open underneath them.
            switch (method.mResult)
            {
                case CSelectRegisterMethod.Result.Password:
                    yield return _RecoverPassword();
                    break;
                case CSelectRegisterMethod.Result.TORVATRAAccount:
                    yield return _RecoverTORVATRAAccount();
                    break;
                case CSelectRegisterMethod.Result.Cancel:
                default:
                    // Nothing
                    break;
            }
            // Destroyed only after the chosen sub-flow returns, for every result including Cancel.
            method.Destroy();
        }

        /// <summary>
        /// Repeats ID and password entry until DASC accepts a new device key and the player inquiry
        /// succeeds. Then it confirms the player and stores the new keys, ID and password. Finally
        /// it re-runs Start and switches to the Title scene.
        /// </summary>
        private IEnumerator _RecoverPassword()
        {
            // プレイヤーID・パスワード入力ループ
            string id = "";
            string pw = "";
            long pid_int = 0;
            string new_secret_key = "";
            for (; ; )
            {
                // id and pw are passed back in on each retry, so the window shows the previous
                // input.
                var window = CIdPwWindow.Open(mCanvasDialog.transform.Find("SafeArea"), id, pw);
                yield return window.Exec();
                // Cancel leaves recovery with nothing saved.
                if (window.mResult == CIdPwWindow.Result.Cancel)
                {
                    yield break;
                }
                id = window.mID;
                pw = window.mPassword;
                window.Destroy();

                // プレイヤーIDチェック
                if (long.TryParse(id, out pid_int) == false)
                {
                    // A non-numeric ID such as "12a" fails TryParse and gets the same wrong ID or
                    // password message as a server rejection, then the entry window reopens.
                    yield return CDeviceRegister.DialogBox("引き継ぎ失敗", "プレイヤーIDかパスワードの\nどちらかが間違っています。");
                    continue;
                }
                if (string.IsNullOrEmpty(CNetworkRequest.GetPlayerID()) == false)
                { 
                    // The current short ID is zero-padded to ten digits, so for 1234 only
                    // "0000001234" is caught as the player's own ID, not "1234"; the check runs
                    // only when a player ID is stored.
                    if (id == string.Format("{0:0000000000}", CGameWork.m_PlayerData.m_PlayerShortID))
                    { 
                        yield return CDeviceRegister.DialogBox("引き継ぎ失敗", "プレイ中のプレイヤーIDです。");
                        continue;
                    }
                }

                // 新しいシークレットキー生成
                System.Guid gui = System.Guid.NewGuid();
                // Each attempt generates a new random GUID string, and the one from the successful
                // pass is the key saved later.
                new_secret_key = gui.ToString();

                // DASCに登録
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
                CNetworkRequest.ReqDascIdPwAddDevice(pid_int, pw, new_secret_key);
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
                // ERRORならループ
                if (CNetworkRequest.isStatusError == true)
                {
                    // Codes starting with "DASC.IDPW." count as wrong credentials and allow a
                    // retry; any other code is shown as-is and ends recovery.
                    if (CNetworkRequest.errorCode.StartsWith("DASC.IDPW."))
                    {
                        // パスワードがおかしいなら、入力ループ
                        yield return CDeviceRegister.DialogBox("引き継ぎ失敗", "プレイヤーIDかパスワードの\nどちらかが間違っています。");
                        continue;
                    }
                    else
                    {
                        yield return CDeviceRegister.DialogBox("引き継ぎ失敗", CNetworkRequest.errorCode);
                        yield break;
                    }
                }

                // プレイヤーデータ取得 認証キーが変わるので、Start実行
                CNetworkRequest.ReqApiStart(CNetworkRequest.nowServerUrl, CNetworkRequest.nowServerAuthKeySuffix);
                // Start is re-run because the DASC step changes the auth key; the inquiry for the
                // entered player ID comes after it.
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
                CNetworkRequest.ReqApiPlayerInquiry(pid_int);
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
                // ERRORならループ
                if (CNetworkRequest.isStatusError == true)
                {
                    // An inquiry error goes back to entry with no message, and the next pass
                    // registers yet another key.
                    continue;
                }

                // Reached only when both the DASC registration and the inquiry succeeded.
                break;
            }

            // プレイヤー情報取得
            RecoverDetail detail;
            // A missing detail or a rank of 0 or below ends recovery silently, before anything is
            // written.
            if (TryGetRecoverDetail(out detail) == false)
            {
                yield break;
            }

            // 取得確認ウィンドウ
            var confirm = CRecoverConfirmWindow.OpenConfirm(id, detail, mCanvasDialog.transform.Find("SafeArea"));
            yield return confirm.Exec();
            if (confirm.mResult == CRecoverConfirmWindow.Result.Cancel)
            {
                yield break;
            }
            confirm.Destroy();

            // 引き継ぎたいセーブデータを取得
            string device_id;
            string player_id;
            // Missing data or an empty id ends the flow here with nothing saved and no message.
            if (TryGetRecoverData(out device_id, out player_id))
            {
                // 新しいデバイスIDで上書き
                WebRequest.mDeviceId = device_id;
                // The save directory is created before the auth keys and other save files are
                // written.
                SelbeDex.CFile.MakeDirectory(SelbeDex.CFile.EAccessType.Persisten, CGameDefine.SAVE_DATA_DIRECTORY);
                DeviceKit.App.SetAuthKeys(new_secret_key, device_id, WebRequest.AuthKeySuffix(CNetworkRequest.nowServerAuthKeySuffix));
                // long.Parse cannot fail here because id already passed TryParse; the round trip
                // drops leading zeros, so "0000001234" is saved as "1234".
                CNetworkRequest.SavePlayerID(long.Parse(id).ToString());
                CNetworkRequest.SaveNameSetting(true);

                // パスワード保存
                CUserRegistrationInfo.Save(pw);

                // 引継ぎが完了しました
                var complatewnd = CConfirmFinalNotice.OpenComplete(mCanvasDialog.transform.Find("SafeArea"));
                yield return complatewnd.Exec();
                complatewnd.Destroy();

                // プレイヤー情報を取得
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
                CNetworkRequest.ReqApiStart(CNetworkRequest.nowServerUrl, CNetworkRequest.nowServerAuthKeySuffix); // ゲーム起動時のみ認証キーのユーザ名末尾を変えるので再度Startを発行してもらう
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

                // Fades to black over 0.5 and waits for the fade to end before switching to Title
                // mode.
                CFade.FadeOut(Color.black, 0.5f);
                yield return new WaitWhile(() => CFade.IsEnd() == false);

                SelbeDex.CScene.SetMode("Title", null);
            }
        }

        /// <summary>
        /// Returns at once, so choosing this method ends recovery with nothing changed.
        /// </summary>
        private IEnumerator _RecoverTORVATRAAccount()
        {
            // dmm引き継ぎのAPIがまだ出てないため、引継ぎはできない
            yield break;
        }

        /// <summary>
        /// Accepts the terms with no window and re-enables the taps that SceneSetting blocked.
        /// </summary>
        private IEnumerator _TermsOfServices()
        {
            mIsTermsOfServicesAccepted = true;
            CBtnTapNg.Set(false);
            yield break;
        }
    }
}
