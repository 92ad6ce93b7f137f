/*
 * Runs the window for renaming the currently selected support party. Start loads the window prefab
 * under m_CanvasTrans and wires the text field, which is capped at 12 characters with rich text
 * off. It then registers the OK, default and cancel buttons with a CButtonCtr that Update drives.
 * OK starts a server word check of the typed name and stores it in
 * CHomeSupportSet.m_Party[m_PartyNo] only when the check is not rejected. Default stores the
 * default party name. Every successful path, like cancel, closes the "HomeSupportSetName" scene.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using TMPro;

using System.Collections.Generic;
using Obdanor.Feature;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

using SelbeDex;
using Cinemachine;
using Galvarex.Game;
using Galvarex.Home;
using Galvarex.MD;
using Galvarex.Network;
using Obdanor;
using Spine.Unity;
using Spine;

using AnimationState = Spine.AnimationState;


namespace Galvarex.Home
{
    //==============================================================
    /// <summary>
    /// CHomeSupportSetNameで使用するクラス
    /// </summary>
    public class CHomeSupportSetName : MonoBehaviour
    {
        //ボタンのキーを定義する。
        private const string OKBtnKey = "OKBtnKey"; //決定ボタン。
        private const string DefaultBtnKey = "DefaultBtnKey"; //初期値に戻すボタン。
        private const string CancelBtnKey = "CancelBtnKey"; //キャンセルボタン。

        //--------------------------------------------------------------
        //Prefabの取得(シリアライズフィールド)
        [SerializeField] private Transform m_CanvasTrans; //Canvasのtransform

        //--------------------------------------------------------------
        //プログラムで使用するテキストボックスの作成,Prefabから編成
        GameObject m_NameSetWindowObj; //パーティー名変更ウィンド
        TMP_InputField m_InputFieldComp; //InputFieldのコンポーネント
        TextMeshProUGUI m_InputFieldTmp; //InputFieldのテキスト
        TextMeshProUGUI m_InputGuideTmp; //パーティー名のガイド文
        CInputFieldTmpCtr m_InputFieldTmpCtr; //入力文字制限を行うクラス。

        CButtonCtr m_BtnCtr = new CButtonCtr(); //ボタンコントローラ。

        //--------------------------------------------------------------
        private void Start()
        {
            //Canvasの優先順を下に固定する。
            CCanvasOrder.SetPriority(m_CanvasTrans, CCanvasOrder.EPriority.Home_Menu_Btm);

            //パーティー名を初期化させる
            string name = CHomeSupportSet.m_Party[CHomeSupportSet.m_PartyNo].m_Name;


            //パーティー名変更ウインドウの生成
            m_NameSetWindowObj = CResource.LoadPrefab(i_FilePath: "Window_Support_Name_Change.prefab", i_ObjName: "Window_Support_Name_Change",
                        i_Parent: m_CanvasTrans, i_AbType: UtDefine.EAssetBundleType.UI_Support);

            //インプットフィールドのコンポーネント
            m_InputFieldComp = m_NameSetWindowObj.transform.Find("window/Input_Field")
                        .GetComponent<TMP_InputField>();

            m_InputFieldComp.characterLimit = 12;

            //インプットフィールドのテキストコンポーネント
            m_InputFieldTmp = m_InputFieldComp.transform.Find("Text")
                        .GetComponent<TextMeshProUGUI>();
            m_InputFieldTmp.richText = false;

            //パーティーネームのガイド文
            m_InputGuideTmp = m_InputFieldComp.transform.Find("Text_Default")
                        .GetComponent<TextMeshProUGUI>();
            m_InputGuideTmp.richText = false;

            //入力文字制限を行うクラスのインスタンスを作成。

            m_InputFieldTmpCtr = new CInputFieldTmpCtr(
                m_InputFieldComp, name, InputingText: InputingText);
            m_InputFieldTmpCtr.SetNewLineNg(true);
            m_InputFieldTmpCtr.SetLineType_MultiLineNewLine();


            m_InputFieldComp.onSelect.AddListener((string text) => _OnSelect());
            m_InputFieldComp.onDeselect.AddListener((string text) => _OnDeselect());

            // The guide text is shown while the field is not focused, and it mirrors the field
            // text. _OnSelect and _OnDeselect switch between the two.
            m_InputGuideTmp.gameObject.SetActive(true);
            m_InputFieldTmp.enabled = false;
            m_InputGuideTmp.text = m_InputFieldTmp.text;

            //ボタンコントローラ初期化。
            m_BtnCtr.Initialize(m_CanvasTrans.GetComponent<RectTransform>());

            Transform trans = null;

            //決定ボタン。
            trans = m_NameSetWindowObj.transform.Find("window/Btn/button_ok");
            m_BtnCtr.AddButton( OKBtnKey, trans.gameObject,
                    _PushButton);

            //初期値に戻すボタン。
            trans = m_NameSetWindowObj.transform.Find("window/Btn/button_default");
            m_BtnCtr.AddButton( DefaultBtnKey, trans.gameObject,
                    _PushButton);
                    
            //キャンセルボタン。
            trans = m_NameSetWindowObj.transform.Find("window/Btn/button_cancel");
            // The Android back key calls _PushCancelBtn directly, bypassing _PushButton, so it
            // closes the window without playing the cancel sound.
            m_BtnCtr.AddButton( CancelBtnKey, trans.gameObject,
                    _PushButton).SetAndroidBackKey(()=>
                    {
                        _PushCancelBtn();
                    });//キャンセルボタン。

        }

        private void Update()
        {
            m_BtnCtr.Update();
        }

        /// <summary>
        /// テキストが入力されているときのコールバック。
        /// </summary>
        private string InputingText(string i_Text)
        {
            // Enables OK only when the field has at least one character that is not a space. For
            // example, "" or "   " disables it and " a" enables it. The text passed in is returned
            // unchanged.
            CButton btn = m_BtnCtr.GetButton(OKBtnKey);

            if(btn != null)
            {
                if(m_InputFieldComp.text.Length == 0
                || CString.CheckAllSpace(m_InputFieldComp.text))
                {
                    btn.Interactable( false );
                }
                else
                {
                    btn.Interactable( true );
                }
            }

            return i_Text;
        }

        private void _OnSelect()
        {
            m_InputFieldTmp.enabled = true;
            m_InputGuideTmp.gameObject.SetActive(false);
        }

        private void _OnDeselect()
        {
            m_InputFieldTmp.enabled = false;
            m_InputGuideTmp.gameObject.SetActive(true);
            // After editing, the guide label takes over from the hidden text component and shows a
            // copy of what was typed.
            m_InputGuideTmp.text = m_InputFieldTmp.text;
        }

        private IEnumerator NameSetting()
        {
            //名前を設定。
            string set_name = m_InputFieldTmpCtr.GetDecidedText();

            //--------------------------------------------------------------
            //入力された名前をチェックする。

            //通信中でなくなるまで待つ。
            yield return new WaitWhile(()=>
            {
                return CNetworkRequest.isStatusConnecting;
            });

            CNetworkRequest.ReqApiWordCheck(
                        i_Type:"support",
                        i_Word:set_name
                        );


            //受信完了を待つ。
            yield return new WaitWhile(()=>
            {
                return CNetworkRequest.isStatusConnecting;
            });

            // Error codes SUP_410 and SUP_411 stop here, leaving the window open with the name
            // unchanged. No error, or any other error code, falls through to saving the name and
            // closing the window.
            if( CNetworkRequest.isStatusError )
            {
                if( CNetworkRequest.errorCode == "SUP_410" )
                {//有効な単語じゃない。
                    yield break;
                }
                if( CNetworkRequest.errorCode == "SUP_411" )
                {//信仰者名で登録されている単語。
                    yield break;
                }
            }


            //--------------------------------------------------------------
            //決定後のテキストを設定。
            CHomeSupportSet.m_Party[CHomeSupportSet.m_PartyNo].m_Name = set_name;

            //ウインドウを閉じる。
            CScene.Del("HomeSupportSetName");
        }

        private void _PushCancelBtn()
        {
            //ウインドウを閉じる。
            CScene.Del("HomeSupportSetName");
        }


        //--------------------------------------------------------------
        //ボタンを押した時のコールバック
        private void _PushButton(CButton i_Btn)
        {
            switch(i_Btn.m_Key)
            {
                case OKBtnKey:
                    StartCoroutine(NameSetting());
                    break;

                // The default name is saved straight away, without the server word check that OK
                // performs.
                case DefaultBtnKey:
                    CHomeSupportSet.m_Party[CHomeSupportSet.m_PartyNo].m_Name =
                        CHomeSupportSet.GetDefaultPartyName(CHomeSupportSet.m_PartyNo);
                    CScene.Del("HomeSupportSetName");
                    break;

                case CancelBtnKey:
                    _PushCancelBtn();
                    break;
            }

            // Cancel plays a different sound ID from OK and Default. The sound plays after the
            // button's action has started.
            if(i_Btn.m_Key == CancelBtnKey)
            {
                CSound.PlaySE(10001);
            }
            else
            {
                CSound.PlaySE(10000);
            }
        }
    }
}
