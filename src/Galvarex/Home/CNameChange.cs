/*
 * A dialog for changing a name. Open shows it with the old name in an input field whose change
 * callback enables the change button only for a new, non-blank name of at most 10 characters.
 * Cancel and change both hide the object and set the close flag. Change also copies the decided
 * text and sets the changed flag, so the caller polls IsClose, then IsChanged and GetName. Init
 * must run before Open, because Open uses the input field that Init finds.
 */
using Obdanor.Feature;
using SelbeDex;
using UnityEngine;

using Galvarex.Game;

namespace Galvarex.Home
{
    public class CNameChange : MonoBehaviour
    {
        //----------骨格----------//
        //ボタンコントローラ
        CButtonCtr m_BtnCtr = new CButtonCtr();

        //ボタンのキー値
        string m_strCancelBtn = "button_cancel";
        string m_strChangeBtn = "button_change";

        //変更前の名前
        string m_strBeforeName;

        //入力フィールドコントローラ
        CInputFieldTmpCtr m_InputFieldTmpCtr;
        TMPro.TMP_InputField m_tmpInputField;

        //初回判定
        bool m_bFirst;

        //入力された名前
        string m_strName;

        //戻る判定
        bool m_bClose;

        //変更判定
        bool m_bChanged;



        //----------関数----------//
        //パブリック関数

        //名前ゲッター
        public string GetName() { return m_strName; }
        

        //戻る判定ゲッター
        public bool IsClose() { return m_bClose; }


        //変更判定ゲッター
        public bool IsChanged() { return m_bChanged; }


        //初期化
        public void Init(Transform canvas)
        {
            //ボタンコントローラ初期化
            m_BtnCtr.Initialize(canvas.gameObject.GetComponent<RectTransform>());

            //オブジェクト
            m_tmpInputField = transform.Find("window/Input_Field").gameObject.GetComponent<TMPro.TMP_InputField>();
            // Hides the Text_Default child once, at Init, rather than on each Open.
            transform.Find("window/Input_Field/Text_Default").gameObject.SetActive(false);
        }


        //開始
        public void Open(string str_name)
        {
            //変更前名前
            m_strBeforeName = str_name;

            //オブジェクト有効化
            gameObject.SetActive(true);

            //初期化
            m_bClose = false;
            m_bChanged = false;

            //入力フィールド
            m_InputFieldTmpCtr = new CInputFieldTmpCtr(m_tmpInputField, m_strBeforeName, null, InputingText);
            // Disabling the change button waits for Update. On the first Open, Start registers the
            // buttons before the first Update runs, so GetButton finds the button.
            m_bFirst = true;

            //SE
            CSound.PlaySE(CSnddef.SE_OPEN);
        }



        //プライベート関数
        void Start()
        {
            //ボタン登録
            m_BtnCtr.AddButton(m_strCancelBtn, transform.Find("window/Btn/button_cancel").gameObject, _PushButton);
            m_BtnCtr.AddButton(m_strChangeBtn, transform.Find("window/Btn/button_change").gameObject, _PushButton);
        }

        
        void Update()
        {
            //初期化が初回だったら変更しないボタンを非アクティブにする
            if (m_bFirst)
            {
                m_bFirst = false;

                string str = m_InputFieldTmpCtr.GetDecidedText();

                m_BtnCtr.GetButton(m_strChangeBtn).Interactable(false);
            }

            //ボタンコントローラ更新
            m_BtnCtr.Update();
        }


        //ボタン押下時処理
        void _PushButton(CButton i_Btn)
        {
            //ボタン別
            switch (i_Btn.m_Key)
            {
                case "button_cancel":
                    CSound.PlaySE(CSnddef.SE_CLOSE);
                    m_bClose = true;
                    gameObject.SetActive(false);
                    break;

                case "button_change":
                    CSound.PlaySE(CSnddef.SE_OPEN);

                    //入力した名前を新規適用
                    m_strName = m_InputFieldTmpCtr.GetDecidedText();

                    m_bClose = true;
                    m_bChanged = true;
                    gameObject.SetActive(false);
                    break;
            }
        }


        //入力フォーム入力中処理
        string InputingText(string str_text)
        {
            //決定ボタンの表示可能判定初期化
            bool Interactable = false;

            //表示可能判定
            if (str_text != m_strBeforeName && str_text.Length != 0 && str_text.Length <= 10 && str_text.Replace(" ", "").Replace("　", "").Length != 0)
            {
                Interactable = true;
            }

            //ボタン
            m_BtnCtr.GetButton(m_strChangeBtn).Interactable(Interactable);

            return str_text;
        }
    }
}
