/*
 * Shows the terms-of-service agreement dialog and records the player's choice. Start loads the
 * dialog prefab under this object and routes its four buttons to one handler, with agree and
 * recover locked. Pressing the terms button opens the agreement page and unlocks both. Agree,
 * recover and cancel each store a Result in the static m_Result and delete the TermsOfService
 * scene.
 */
using Galvarex.Game;
using Galvarex.Home;
using Galvarex.MD;
using Obdanor.Feature;
using SelbeDex;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex.Title
{
    /// <summary>
    /// 利用規約クラス
    /// </summary>
    public class CTermsOfService : MonoBehaviour
    {
        //----------------------------------------------------------------
        // 定数
        //----------------------------------------------------------------
        private const string            TermsOfServiceBtnKey = "TermsOfServiceBtnKey";
        /// <summary>
        /// Each key routes a press to its case in _PushButton.
        /// </summary>
        private const string            AgreeBtnKey = "AgreeBtnKey";
        private const string            CancelBtnKey = "CancelBtnKey";
        private const string            RecoverBtnKey = "RecoverBtnKey";

        // 結果
        public enum Result
        {
            Agree = 0,              // 同意
            Recover,                // データを引き継ぐ
            Cancel                  // キャンセル
        };


        //----------------------------------------------------------------
        // フィールド
        //----------------------------------------------------------------
        private Transform           m_DialogTrans;
        private CButtonCtr          m_BtnCtr = new CButtonCtr();
        private CButton             m_AgreeButton;
        private CButton             m_RecoverButton;

        /// <summary>
        /// Static, so the choice outlives this object once its scene is deleted. Before any press
        /// it holds the default value 0, which is Agree.
        /// </summary>
        public static Result        m_Result;


        /// <summary>
        /// 開始
        /// </summary>
        void Start()
        {
            m_DialogTrans = CResource.LoadPrefabTrans("Window_Dialg_Agreement.prefab", "Window_Dialg_Agreement", transform, SelbeDex.UtDefine.EAssetBundleType.UI_Title).transform;
            m_BtnCtr.Initialize(GetComponent<RectTransform>());
            m_BtnCtr.AddButton(TermsOfServiceBtnKey, m_DialogTrans.Find("window/Btn_Agreement/button_agreement").gameObject, _PushButton);
            m_AgreeButton = m_BtnCtr.AddButton(AgreeBtnKey, m_DialogTrans.Find("window/Btn/button_ok").gameObject, _PushButton);
            // Agree and recover stay unusable until the terms button has been pressed at least
            // once.
            m_AgreeButton.Interactable(false);
            m_RecoverButton = m_BtnCtr.AddButton(RecoverBtnKey, m_DialogTrans.Find("window/Btn/button_recover").gameObject, _PushButton);
            m_RecoverButton.Interactable(false);
            m_BtnCtr.AddButton(CancelBtnKey, m_DialogTrans.Find("window/Btn/button_cancel").gameObject, _PushButton);
        }

        //-------------------------------------------------------------
        // 更新
        //-------------------------------------------------------------
        void Update()
        {
            m_BtnCtr.Update();
        }

        /// <summary>
        /// ボタンが押された
        /// </summary>
        /// <param name="i_Btn"></param>
        private void _PushButton(CButton i_Btn)
        {
            switch (i_Btn.m_Key)
            {
                // 利用規約ボタンが押された
                case TermsOfServiceBtnKey:
                    CSound.PlaySE(10000);

                    string uri = "";
                    // TORVATRA players get their own agreement address; any other platform uses
                    // the default key.
                    if(Galvarex.Network.Platform.IsTORVATRAGamePlayer() == true)
                    {
                        uri = DConstDef.GetString("prod_webview_agreement_torvatra", "");
                    }
                    else
                    {
                        uri = DConstDef.GetString("prod_webview_agreement", "");
                    }
                    Uri web;
                    // The web view opens only when the setting parses as an absolute URI.
                    // Otherwise the page is skipped.
                    if (Uri.TryCreate(uri, UriKind.Absolute, out web) == true)
                    {
                        CWebViewPopup.Create(uri, "利用規約", "", "", "", null);
                    }
                    // The buttons are unlocked whether or not the page opened.
                    m_AgreeButton.Interactable(true);
                    m_RecoverButton.Interactable(true);
                    break;

                // 同意ボタンが押された
                case AgreeBtnKey:
                    CSound.PlaySE(10000);
                    // The result is stored before the scene is deleted, so it is in place once
                    // this dialog is gone.
                    m_Result = Result.Agree;
                    CScene.Del("TermsOfService");
                    break;

                // データ引継ぎボタンが押された
                case RecoverBtnKey:
                    CSound.PlaySE(10000);
                    m_Result = Result.Recover;
                    CScene.Del("TermsOfService");
                    break;

                // キャンセルボタンが押された
                case CancelBtnKey:
                    // Cancel plays a different sound ID from the other three buttons.
                    CSound.PlaySE(10001);
                    m_Result = Result.Cancel;
                    CScene.Del("TermsOfService");
                    break;
            }
        }
    }
}
