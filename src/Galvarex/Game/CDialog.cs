/*
 * Describes one dialog: its layout type, title, body text, button labels and end callback, and
 * holds which button was pressed. Both constructors go through Initialize, which resets the
 * selection to BTN_NONE and registers the object with CDialogMgr; the finalizer removes it again.
 * A title can be given as text or as an ETitle, whose position picks a message key that
 * DSystemMessage turns into the displayed title. EBtn and EBtnType give names to the integer
 * button codes kept in m_SelectBtn.
 */
using System;
using UnityEngine;

namespace Galvarex.Game
{
    #region dialog definition
    public class CDialog
    {
        public enum ETitle
        {
            Confirmation,   // 確認
            Error, // エラー
            SkipConf,
            CostOver,
            RegisterEnd,
            PartyError,
            BtlRetry,

            /// <summary>
            /// _Max counts the members and has no entry in TitleString, so only the seven members
            /// before it can be passed as a title.
            /// </summary>
            _Max
        }

        /// <summary> ダイアログボタン定義 </summary>
        public const int BTN_NONE = -1;
        public const int BTN_OK = 0;
        public const int BTN_CANCEL = 1;
        public const int BTN_RETRY = 2;
        public const int BTN_TITLE = 3;
        public const int BTN_BTL_RETRY = 4;
        public const int BTN_USER1 = 5;
        public const int BTN_USER2 = 6;

        /// <summary> 押されたボタン (m_SelectBtn の値) </summary>
        public enum EBtn
        {
            No = BTN_NONE,
            Ok = BTN_OK,
            Cancel = BTN_CANCEL,
            Retry = BTN_RETRY,
            Title = BTN_TITLE,
            BtlRetry = BTN_BTL_RETRY,
            UserString0 = BTN_USER1,
            UserString1 = BTN_USER2,
        }

        /// <summary> UserString ダイアログのボタン (m_SelectBtn の値) </summary>
        public enum EBtnType
        {
            Button1 = BTN_USER1,
            Button2 = BTN_USER2,
        }

        /// <summary> 通信エラーの表示レベル: None はダイアログを出さない </summary>
        public enum EInformationType
        {
            None = 0,
            Notice,     // お知らせ
            ErrorMsg,   // エラー
        }

        public string m_Title { get; private set; }
        public string m_Detail { get; private set; }
        /// <summary>
        /// Holds a BTN_* code; it starts at BTN_NONE (-1) and stays there until a pressed button's
        /// code is written here.
        /// </summary>
        public int m_SelectBtn { get; set; }
        public EType m_Type { get; private set; }
        public string[] m_ButtonString = new string[2];

        /// <summary>
        /// Keys are matched to ETitle by position: entry n is the key for the member whose value is
        /// n, so both lists must grow together.
        /// </summary>
        readonly string[] TitleString = { "M0001_01", "M0001_02", "M0001_03", "M0001_04", "M0001_05", "M0001_06", "M0001_09", };

        public bool m_SeOff { get; private set; }
        public bool m_AutoResize { get; set; }
        public System.Action<CDialog> m_EndCallBack { get; private set; }

        public enum EType
        {
            OK,
            OkCancel,
            RetryTitle,
            BtlRetryCancel,
            Title,
            UserString,
            None,
        }

        public CDialog(EType i_Type, ETitle i_TitleNo, string i_Detail, Action<CDialog> i_EndCallBack = null, string button1 = "", string button2 = "", bool i_bSeOff = false)
        {
            Initialize(i_Type, Galvarex.MD.DSystemMessage.GetMessage(TitleString[(int)i_TitleNo]), i_Detail, i_EndCallBack, button1, button2, i_bSeOff);
        }

        public CDialog(EType i_Type, string i_Title, string i_Detail, Action<CDialog> i_EndCallBack = null, string button1 = "", string button2 = "", bool i_bSeOff = false)
        {
            Initialize(i_Type, i_Title, i_Detail, i_EndCallBack, button1, button2, i_bSeOff);
        }

        ~CDialog()
        {
            CDialogMgr.Remove(this);
        }

        #region 外部処理用
        public void Initialize(EType i_Type, string i_Title, string i_Detail, Action<CDialog> i_EndCallBack, string button1, string button2, bool i_SeOff)
        {
            m_SelectBtn = CDialog.BTN_NONE;
            m_Type = i_Type;
            m_Title = i_Title;
            m_Detail = i_Detail;
            m_SeOff = i_SeOff;

            m_EndCallBack = i_EndCallBack;
            // These are the two user buttons' labels; both constructors default them to empty
            // strings.
            m_ButtonString[0] = button1;
            m_ButtonString[1] = button2;

            m_AutoResize = false;

            CDialogMgr.Set(this);
        }

        #endregion
    }
    #endregion

}
