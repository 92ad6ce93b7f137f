/*
 * Drives the help menu window: Create loads the window prefab, attaches this component and stores
 * the dialog node, then Start builds the background blocker, back button, button controller and in
 * animation. A small state machine gates input: buttons are ignored until the in animation ends
 * (Open to Idle), and the back button moves to End so no further presses are handled. Link buttons
 * open a web view popup with a configured URL chosen by platform, titled with the pressed button's
 * label, and the inquiry button composes a prefilled mail.
 */
using Obdanor;
using SelbeDex;
using System.Collections;
using TMPro;
using UnityEngine;
using Galvarex.MD;

namespace Galvarex.Game
{
	/// <summary>
	/// ヘルプメイン
	/// </summary>
	public class CHelpMainMenu : MonoBehaviour
	{
		/// <summary>ボタン制御</summary>
		private Obdanor.Feature.CButtonCtr mButtonControl;
		/// <summary>アニメーション</summary>
		private SelbeDex.CAnimation mAnimation;
		/// <summary>戻るボタンプレハブ</summary>
		private GameObject mBackBtn = null;
        /// <summary>背景プレハブ</summary>
        private GameObject mBackGround = null;

        //---------------------------------------------------------------------------
        /// <summary>状態</summary>
        private enum State
		{
			/// <summary>開く</summary>
			Open,
			/// <summary>アイドル</summary>
			Idle,
			/// <summary>終了</summary>
			End,
		}
		
		/// <summary>状態</summary>
		private State mState;

        /// <summary>ダイアログノード</summary>
        private Transform mDialogNode = null;

        //---------------------------------------------------------------------------
        /// <summary>ダイアログ作成</summary>
        //! @param root 親ノード
        //! @param dialogNode ウインドウをクリックオプションなどに切り替えるためのダイアログのTransform
        //! @return ダイアログ
        public static CHelpMainMenu Create(Transform root, Transform dialogNode, CHelp parent)
        {
            // The prefab is instantiated under root. Returning null when loading or AddComponent
            // fails lets callers tell that no menu was created.
            var Prefab = CResource.LoadPrefab("Prefabs/OutGame/Help_Guide/Window_Dialg_Help.prefab", "Window_Dialg_Help", root, UtDefine.EAssetBundleType.UI);
            if (Prefab != null)
            {
                var temp = Prefab.AddComponent<CHelpMainMenu>();
                if (temp != null)
                {
                    // Init runs here, before Unity calls Start on the new component, so
                    // mDialogNode is set before Start registers any button that opens a
                    // sub-dialog.
                    temp.Init(dialogNode);
                    return temp;
                }
            }
            return null;
        }

        /// <summary>初期化</summary>
        //! @param dialogNode ダイアログノード
        private void Init(Transform dialogNode)
        {
            mDialogNode = dialogNode;
        }

		//---------------------------------------------------------------------------
		/// <summary>終了時処理</summary>
		private void OnDestroy()
        {
			// Both objects are created under the ancestor CSafeArea rather than under this window,
			// so they would outlive it unless destroyed here.
			Destroy(mBackBtn);
            Destroy(mBackGround);
        }

		//---------------------------------------------------------------------------
		/// <summary>スタート</summary>
		private void Start()
        {
			mState = State.Open;

			// UIブロッカー
			mBackGround = CResource.LoadPrefab("BG_Filter.prefab", "BG_Filter", gameObject.GetComponentInParent<Obdanor.Feature.CSafeArea>().transform, UtDefine.EAssetBundleType.UI_Common);
			// Index 0 puts the blocker first among the safe area's children, so Unity UI draws it
			// behind the window and the other siblings.
			mBackGround.transform.SetSiblingIndex(0);

            // ボタン制御
            mBackBtn = CResource.LoadPrefab("Btn_Back_Horizontal.prefab", "Btn_Back_Horizontal", gameObject.GetComponentInParent<Obdanor.Feature.CSafeArea>().transform, UtDefine.EAssetBundleType.UI_Common);
			mButtonControl = new Obdanor.Feature.CButtonCtr();
			// The controller is scoped to the enclosing Canvas and is polled from Update every
			// frame.
			mButtonControl.Initialize(gameObject.GetComponentInParent<Canvas>().transform as RectTransform);

			// アニメーション
			mAnimation = new SelbeDex.CAnimation(GetComponent<Animator>());
			mAnimation.SetInOut("com_window_submenu_in", "com_window_submenu_out");
			mAnimation.PlayIn();

            // ボタン
            mButtonControl.AddButton("back", mBackBtn, _OnBack).SetAndroidBackKey(() => { _OnBack(null); });
			mButtonControl.AddButton("gameSystem", transform.Find("window/Help_Menu_List/Btn_GameSystem").gameObject, _OnGameSystem);
			mButtonControl.AddButton("agreement", transform.Find("window/Help_Menu_List/Btn_Btn_Agreement").gameObject, _OnAgreement);
            mButtonControl.AddButton("copyright", transform.Find("window/Help_Menu_List/Btn_Btn_Copyright").gameObject, _OnCopyright);
            mButtonControl.AddButton("privacyPolicy", transform.Find("window/Help_Menu_List/Btn_Btn_PrivacyPolicy").gameObject, _OnPrivacyPolicy);
            mButtonControl.AddButton("credit", transform.Find("window/Help_Menu_List/Btn_Credit").gameObject, _OnCredit);
			mButtonControl.AddButton("inquiry", transform.Find("window/Help_Menu_List/Btn_Inquiry").gameObject, _OnInquiry);

			// 状態更新
			StartCoroutine(_OpenWindow());
		}

		//---------------------------------------------------------------------------
		/// <summary>更新</summary>
		private void Update()
		{
			mButtonControl.Update();
		}

		//---------------------------------------------------------------------------
		/// <summary>ウィンドウを開く状態</summary>
		private	IEnumerator _OpenWindow()
		{
			// One frame passes after PlayIn before IsPlaying is polled. Idle is reached only once
			// the in animation stops, and until then every button handler returns early.
			yield return null;
			yield return new WaitWhile(() => mAnimation.IsPlaying());
			mState = State.Idle;
		}

		//---------------------------------------------------------------------------
		/// <summary>ウィンドウを閉じる状態</summary>
		private	IEnumerator _CloseWindow()
		{
			// Runs at once when the coroutine starts, without waiting for the out animation begun
			// by _OnBack.
			Home.CHomeTop.SceneSetting(1);

			yield return null;
		}

		//---------------------------------------------------------------------------
		/// <summary>戻るボタンが押された時</summary>
		/// <param name="btn">ボタン</param>
		private void _OnBack(Obdanor.Feature.CButton btn)
        {
            if (mState != State.Idle)
            {
                return;
            }

            CSound.PlaySE(CSnddef.SE_SELECT);
			mAnimation.PlayOut();
			// Setting End before the close coroutine starts makes every later press, including a
			// repeated back key, return at the Idle check.
			mState = State.End;
			StartCoroutine(_CloseWindow());
        }

		//---------------------------------------------------------------------------
		/// <summary>ゲームシステムボタンが押された時</summary>
		/// <param name="btn">ボタン</param>
		private void _OnGameSystem(Obdanor.Feature.CButton btn)
		{
            if (mState != State.Idle)
            {
                return;
            }

            // サウンド
            CSound.PlaySE(CSnddef.SE_OK);

			CHelpGameSystem.Open(mDialogNode);
		}

		//---------------------------------------------------------------------------
		/// <summary>規約ボタンが押された時</summary>
		/// <param name="btn">ボタン</param>
		private void _OnAgreement(Obdanor.Feature.CButton btn)
		{
            if (mState != State.Idle)
            {
                return;
            }

            // サウンド
            CSound.PlaySE(CSnddef.SE_OK);

            var url = "";

            // The TORVATRA Game Player build reads its own URL key; every other platform uses the
            // shared key.
            if (Network.Platform.IsTORVATRAGamePlayer())
            {
                url = DConstDef.GetString("prod_webview_agreement_torvatra");
            }
            else
            {
                url = DConstDef.GetString("prod_webview_agreement");
            }

            // A value that does not parse as an absolute URI makes the button do nothing beyond
            // the sound already played.
            if (!System.Uri.TryCreate(url, System.UriKind.Absolute, out var urlCheck))
            {
                return;
            }

            // The first TMP_Text under the pressed button supplies the popup title, so the
            // button's label becomes the heading.
            Home.CWebViewPopup.Create(url, btn.m_GameObj.GetComponentInChildren<TMP_Text>().text);
        }

        //---------------------------------------------------------------------------
        /// <summary>著作権表示ボタンが押された時</summary>
        /// <param name="btn">ボタン</param>
        private void _OnCopyright(Obdanor.Feature.CButton btn)
        {
            if (mState != State.Idle)
            {
                return;
            }

            // サウンド
            CSound.PlaySE(CSnddef.SE_OK);

            var url = "";
            // Same key choice as the agreement button: the platform-specific key when the platform
            // check passes, the shared key otherwise.
            if (Network.Platform.IsTORVATRAGamePlayer())
            {
                url = DConstDef.GetString("prod_webview_copyright_torvatra");
            }
            else
            {
                url = DConstDef.GetString("prod_webview_copyright");
            }

            if (!System.Uri.TryCreate(url, System.UriKind.Absolute, out var urlCheck))
            {
                return;
            }

            Home.CWebViewPopup.Create(url, btn.m_GameObj.GetComponentInChildren<TMP_Text>().text);
        }

        //---------------------------------------------------------------------------
        /// <summary>プライバシーポリシーがボタンが押された時</summary>
        /// <param name="btn">ボタン</param>
        private void _OnPrivacyPolicy(Obdanor.Feature.CButton btn)
        {
            if (mState != State.Idle)
            {
                return;
            }
            // サウンド
            CSound.PlaySE(CSnddef.SE_OK);

			var url = "";
			if (Network.Platform.IsTORVATRAGamePlayer())
			{
				url = DConstDef.GetString("prod_webview_privacypolicy_torvatra");
            }
            else
            {
                url = DConstDef.GetString("prod_webview_privacypolicy");
            }

			if ( !System.Uri.TryCreate(url, System.UriKind.Absolute, out var urlCheck))
			{
				return;
			}

            Home.CWebViewPopup.Create(url, btn.m_GameObj.GetComponentInChildren<TMP_Text>().text);
        }

        //---------------------------------------------------------------------------
        /// <summary>クレジットボタンが押された時</summary>
        /// <param name="btn">ボタン</param>
        private void _OnCredit(Obdanor.Feature.CButton btn)
		{
            if ( mState != State.Idle ) { return; }
            // サウンド
            CSound.PlaySE(CSnddef.SE_OK);
			// Unlike the other link buttons, the credit URL has no platform-specific key and goes
			// to the popup without the absolute-URI check.
			Home.CWebViewPopup.Create(DConstDef.GetString("prod_webview_credit"), btn.m_GameObj.GetComponentInChildren<TMP_Text>().text);
		}

		//---------------------------------------------------------------------------
		/// <summary>お問い合わせボタンが押された時</summary>
		/// <param name="btn">ボタン</param>
		private void _OnInquiry(Obdanor.Feature.CButton btn)
		{
            if (mState != State.Idle)
            {
                return;
            }

            // サウンド
            CSound.PlaySE(CSnddef.SE_OK);

			LaunchInquiryMail();
		}

        /// <summary>
        /// Public and static, so it can be called without an open menu. It reads the player ID,
        /// version and player data at call time and hands a mailto URL to the OS.
        /// </summary>
        public static void LaunchInquiryMail()
        {
            string id = Network.CNetworkRequest.GetPlayerID();
            // A null or empty ID becomes empty. Any other ID is zero-padded on the left to ten
            // characters, so 12345 becomes 0000012345, and longer IDs are kept as they are because
            // PadLeft never truncates.
            if (string.IsNullOrEmpty(id))
                id = "";
            else
                id = id.PadLeft(10, '0');

            var versionName = CSystem.GetAppVersion();
            var subject = "お問い合わせ【ファンタジア・リビルド】[" + id + "]";
            var body =
                "■ご記入ください\n" +
                "→\n\n\n\n\n\n\n" +
                "--------- 以下編集不要 ---------\n" +
                "アプリ名：ファンタジア・リビルド\n" +
                "プレイヤー名：" + CGameWork.m_PlayerData.m_Name + "\n" +
                "DLC-Ver：" + versionName + "\n" +
                "プレイヤーＩＤ：" + id + "\n" +
                "ユーザーコード：" + CGameWork.m_PlayerData.m_PlayerID + "\n" +
                "機種・ＯＳ情報：" + SystemInfo.operatingSystem;
            // EscapeDataString percent-encodes the subject and the multi-line body, including
            // Japanese text, newlines, brackets and spaces, so they survive as mailto query
            // values.
            Application.OpenURL("mailto:" + DConstDef.GetString("inquiry_mail") + "?subject=" + System.Uri.EscapeDataString(subject) + "&body=" + System.Uri.EscapeDataString(body));
        }
    }
}
