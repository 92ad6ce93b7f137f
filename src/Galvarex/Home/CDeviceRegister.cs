/*
 * Runs the scene where a player links the current account to a password so that it can be
 * recovered elsewhere. Start fetches the mission list to learn whether a password is already set.
 * It then loops the confirm and method windows until the user declines or a sub-flow sets mIsEnd,
 * and finally moves to the home screen with argument 1. The password path registers and connects
 * the ID and password with DASC, sends an MD5 hex condition value, and saves the password locally
 * once everything succeeds. DialogBox is also called by the recovery scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DeviceKit;
using UnityEngine.UI;
using Galvarex.Game;
using Galvarex.Network;

namespace Galvarex.Home
{
    public class CDeviceRegister : MonoBehaviour, IRegisteredState
    {
        [SerializeField] private Canvas mCanvasDialog;
        [SerializeField] private Canvas mCanvasBase;

        public bool mIsAlreadyRegisteredPassword = false;
        public bool mIsAlreadyRegisteredTORVATRAAccount = false;

        /// <summary>
        /// Reset on each loop pass and checked after the method window closes, which decides
        /// whether the confirm window reopens.
        /// </summary>
        private bool    mIsEnd = false;

        /// <summary>
        /// This scene is entered by selecting the DeviceRegister home mode rather than by queuing a
        /// scene task.
        /// </summary>
        public static void SceneSetting()
        {
            CHomeMode.SetNextMode(CHomeMode.EMode.DeviceRegister);
        }

        public bool IsAlreadyRegisteredPassword()
        {
            return mIsAlreadyRegisteredPassword;
        }

        public bool IsAlreadyRegisteredTORVATRAAccount()
        {
            return mIsAlreadyRegisteredTORVATRAAccount;
        }

        private IEnumerator Start()
        {
            CCanvasOrder.SetPriority(mCanvasDialog, CCanvasOrder.EPriority.NetworkDebug);

            // The move to home runs after every outcome, including an early stop on a network
            // error.
            yield return _RegisterDevice();
            
            // ホーム画面(チュートリアル)へ
            CHomeTop.SceneSetting(1);
        }

        private IEnumerator _RegisterDevice()
        {
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
            CNetworkRequest.ReqApiMissionList();
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

            // ERRORならそのままEND
            if (CNetworkRequest.isStatusError == true)
            {
                // A failed mission list request ends the flow before any window opens.
                yield break;
            }
            // The already-set flag comes from the mission list response, so it is never true
            // before that request succeeds.
            mIsAlreadyRegisteredPassword = CMission.CheckReponseBeginner1_7();

            // TORVATRA/FANZA players count as already having a linked account.
            if (Platform.IsTORVATRAGamePlayer() == true)
            {
                // This is the only place the flag is set; it is never cleared afterwards.
                mIsAlreadyRegisteredTORVATRAAccount = true;
            }

            while (true)
            {
                // Cleared here so a result from an earlier pass cannot end this one.
                mIsEnd = false;
                // 情報引継確認
                var confirmWindow = CConfirmRegisterDevice.Open(mCanvasDialog.transform.Find("SafeArea"), 1);
                yield return confirmWindow.Exec();
                var blIsOk = confirmWindow.mResult == CConfirmRegisterDevice.Result.Ok;
                confirmWindow.Destroy();

                if (blIsOk == true)
                {
                    var method = CSelectRegisterMethod.Open(this, mCanvasDialog.transform.Find("SafeArea"));
                    yield return method.Exec();

                    switch (method.mResult)
                    {
                        case CSelectRegisterMethod.Result.Password:
                            yield return _RegisterPassword();
                            break;

                        case CSelectRegisterMethod.Result.TORVATRAAccount:
                            yield return _RegisterTORVATRAAccount();
                            break;

                        case CSelectRegisterMethod.Result.Cancel:
                        default:
                            // Nothing
                            break;
                    }

                    method.Destroy();
                    // Loops back to the confirm window unless the chosen sub-flow set mIsEnd;
                    // Cancel and the TORVATRA path never set it.
                    if (mIsEnd == true)
                    {
                        break;
                    }
                }
                else
                {
                    // ホーム画面へ
                    break;
                }
            }
        }

        /// <summary>
        /// Outcomes: an already-set password, a cancelled window or a VERIFY_FAILED connect leave
        /// mIsEnd false. Every other path, including a failed register call and any other connect
        /// error, reaches mIsEnd = true.
        /// </summary>
        private IEnumerator _RegisterPassword()
        {
            // Returns with mIsEnd false, so the loop reopens the confirm window.
            if (mIsAlreadyRegisteredPassword == true)
            {
                yield return DialogBox("確認", "このプレイヤーはすでに\nパスワード設定済みです。");
                yield break;
            }

            // パスワード入力
            var passwdwnd = CPasswordWindow.Open(mCanvasDialog.transform.Find("SafeArea"));
            yield return passwdwnd.Exec();
            if (passwdwnd.mResult == CPasswordWindow.Result.Cancel)
            {
                passwdwnd.Destroy();
                yield break;
            }
            string password = passwdwnd.mPassword;
            passwdwnd.Destroy();

            // プレイヤーIDパスワード登録処理
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
            // The account is identified by the current player's short ID.
            CNetworkRequest.ReqDascIdPwRegister(CGameWork.m_PlayerData.m_PlayerShortID, password);
            yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
            if (CNetworkRequest.isStatusError == false)
            {
                // 成功したら接続処理
                CNetworkRequest.ReqDascIdPwConnect(CGameWork.m_PlayerData.m_PlayerShortID, password);

                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
                if (CNetworkRequest.isStatusError == false)
                {
                    string bp1_07 = "bp1_07";

                    string md5_hash = "";
                    using (var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
                    {
                        // The hash of the fixed ASCII string is written as two lowercase hex
                        // digits per byte, e.g. byte 0x0A as "0a", giving 32 characters.
                        var hashBytes = md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(bp1_07));
                        var sb = new System.Text.StringBuilder();
                        foreach (var b in hashBytes) sb.Append(b.ToString("x2"));
                        md5_hash = sb.ToString();
                    }

                    CNetworkRequest.ReqApiConditionConnect(md5_hash);
                    yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
                    if (CNetworkRequest.isStatusError == false)
                    {
                        // The password is stored locally only after register, connect and the
                        // condition call have all succeeded.
                        CUserRegistrationInfo.Save(password);

                        var donewnd = CConfirmFinalNotice.Open(mCanvasDialog.transform.Find("SafeArea"));
                        yield return donewnd.Exec();
                        donewnd.Destroy();
                    }
                    else
                    {
                        // A failed condition call undoes the ID and password connection, yet the
                        // method still ends with mIsEnd true.
                        CNetworkRequest.ReqDascIdPwDisconnect(CGameWork.m_PlayerData.m_PlayerShortID, password);
                        yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
                    }
                }
                else if (CNetworkRequest.errorCode == "DAS.CONNECT.ALREADY_CONNECTED")
                {
                    // An account that is already connected is treated as success: the same
                    // condition hash is sent and its result is not checked.
                    yield return DialogBox("確認", "このプレイヤーはすでに\nパスワード設定済みです。");
                    yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

                    string md5_hash = "";
                    using (var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider())
                    {
                        var hashBytes = md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes("bp1_07"));
                        var sb = new System.Text.StringBuilder();
                        foreach (var b in hashBytes) sb.Append(b.ToString("x2"));
                        md5_hash = sb.ToString();
                    }
                    CNetworkRequest.ReqApiConditionConnect(md5_hash);
                    yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
                }
                else if (CNetworkRequest.errorCode == "DASC.IDPW.VERIFY_FAILED")
                {
                    yield return DialogBox("確認", $"このプレイヤーはすでに\nパスワード設定済みです。\n正しいパスワードを設定してください。");
                    // A wrong password for an existing registration keeps the loop going, so the
                    // user can try again.
                    mIsEnd = false;
                    yield break;
                }
            }

            // 成功（すでに接続済み含む）なら画面を抜ける
            mIsEnd = true;
        }

        /// <summary>
        /// Only a player whose password is set sees a read-only window with their name, rank and
        /// ten-digit ID; otherwise nothing happens. Either way mIsEnd stays false.
        /// </summary>
        private IEnumerator _RegisterTORVATRAAccount()
        {
            // DMMアカウント連携
            if (mIsAlreadyRegisteredPassword == true)
            {
                CDeviceRecover.RecoverDetail detail = new CDeviceRecover.RecoverDetail();
                detail.name = CGameWork.m_PlayerData.m_Name;
                detail.rank = CGameWork.m_PlayerData.m_Rank;
                var confirm = CRecoverConfirmWindow.OpenDisable(string.Format("{0:0000000000}", CGameWork.m_PlayerData.m_PlayerShortID), detail, mCanvasDialog.transform.Find("SafeArea"));
                yield return confirm.Exec();
                confirm.Destroy();
                yield break;
            }
        }

        /// <summary>
        /// Shows an OK dialog and finishes when its callback fires; the captured dialogRunning
        /// local links the callback to the WaitWhile below.
        /// </summary>
        public static IEnumerator DialogBox(string title, string detail)
        {
            bool dialogRunning = true;
            var dialog = new CDialog
            (
                CDialog.EType.OK,
                title,
                detail,
                (dlg) =>
                {
                    dialogRunning = false;
                },
                "",
                ""
            );

            // ボタン入力待ち
            yield return new WaitWhile(() => dialogRunning);
        }
    }
}
