/*
 * Queues dialog requests and shows them one at a time in a single window that Start clones from
 * m_PrefabObj, so Set and the other calls need Start to have run first. Set appends a CDialog to
 * m_OpenList and fills the window from it only when the window is hidden; later requests wait in
 * the list. A button tap, or the Android back key where a cancel slot exists, writes the slot's
 * EBtn value into the head dialog's m_SelectBtn, runs its m_EndCallBack, removes it and opens the
 * next one, hiding the window when none remain. Every frame, Update keeps the scroll content sized
 * to the body text and, for dialogs with m_AutoResize, grows the window to fit.
 */
using System.Collections.Generic;
using DeviceKit;
using Obdanor.Feature;
using SelbeDex;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Galvarex.Game
{
    //--------------------------------------------------------------
    // ダイアログ管理
    public class CDialogMgr : MonoBehaviour
    {
        //----------------------------
        // インスタンス
        private static CDialogMgr m_Instance;

        //----------------------------
        // ボタン
        CButtonCtr m_BtnCtr = new CButtonCtr();

        //----------------------------
        // ボタンの種類
        const int BUTTON_MAX = 2;

        /// <summary>
        /// Keys under which the two buttons are registered with m_BtnCtr; _PushButton tells the
        /// slots apart by comparing i_Btn.m_Key against them.
        /// </summary>
        const string Button1Key = "Button1Key";
        const string Button2Key = "Button2Key";

        [SerializeField] private GameObject m_PrefabObj;     // プレハブゲームオブジェクト
        private GameObject              m_DialogObj;     // ダイアログのゲームオブジェクト

        /// <summary>
        /// These references are looked up again in every _Open and stay null until the first one,
        /// which is why _ScrollSizeUpdate tests m_DetailRectTrans before using any of them.
        /// </summary>
        private ScrollRect              m_ScrollRect;
        private RectTransform           m_ContentRectTrans;
        private TextMeshProUGUI         m_TitleTMP;     // タイトル
        private TextMeshProUGUI         m_DetailTMP;    // 本文
        private RectTransform           m_DetailRectTrans;  // 本文の長さ

        /// <summary>
        /// Captured from the Viewport rect in _Open; _ScrollSizeUpdate compares the body height
        /// against its y to decide whether scrolling is needed.
        /// </summary>
        private Vector2                 m_ViewportSize;     // Viewportの大きさ
        private Vector2                 m_OldContentsSize;  // 本文の旧の大きさ(変更があるかないか)

        /// <summary>
        /// Base heights read from the prefab in Start; _ResetSize always sets the window and scroll
        /// view to these plus a diff, so growth never compounds across dialogs.
        /// </summary>
        private float m_WindowHeight = 0f;            // 標準のウィンドウの高さ
        private float m_ScrollViewHeight = 0f;        // スクロールビューの高さ

        /// <summary>
        /// Tallest content height already applied to the window for the current dialog. It starts
        /// at the scroll view height, so auto resize only reacts once the content exceeds the
        /// unexpanded scroll view, and _Open resets it.
        /// </summary>
        private float m_ContentHeight = 0f;

        /// <summary>
        /// One button slot: m_No is the CDialog.EBtn value, as int, reported in m_SelectBtn when
        /// the slot is pressed, and the two texts are the label copies for the normal and active
        /// states, which are always given the same string.
        /// </summary>
        public class CButtonData
        {
            public int m_No;
            public GameObject m_GameObject;
            public TextMeshProUGUI m_NormalText;
            public TextMeshProUGUI m_ActiveText;
        }


        /// <summary>
        /// Slot 0 holds the button_ok object and slot 1 the button_cancel object; what each means
        /// for a given dialog comes from m_No, not from the object name.
        /// </summary>
        CButtonData[] m_ButtonData = new CButtonData[BUTTON_MAX];

        //----------------------------
        // ダイアログのリスト
        List<CDialog> m_OpenList = new List<CDialog>();

        //--------------------------------------------------------------
        // インスタンスが作成された瞬間
        private void Awake()
        {
            // インスタンスの登録
            if ( m_Instance) {
                // A second CDialogMgr removes only this component, leaving the first registered
                // instance as the one the static calls reach.
                Destroy(this);
                return;
            }
            m_Instance = this;
        }

        //--------------------------------------------------------------
        // インスタンスが破棄される瞬間
        private void OnDestroy()
        {
            // Clear the static only if it points to this object, so a duplicate destroyed in Awake
            // does not unregister the real instance.
            if ( m_Instance == this) {
                m_Instance = null;
            }
        }

        //----------------------------
        // Use this for initialization
        void Start ()
        {
            //----------------------------
            // キャンバスの順序を設定
            CCanvasOrder.SetPriority(transform,CCanvasOrder.EPriority.Dialog);

            //----------------------------
            // ダイアログのゲームオブジェクトを作成
            m_DialogObj = CGameObjCtr.Clone(m_PrefabObj, transform);
            // The clone starts hidden. _Open shows it, _NextDialogCall and _Close hide it, and
            // _Set reads activeSelf to decide whether a new request opens immediately.
            m_DialogObj.name = "Dialog";
            m_DialogObj.SetActive(false);
            //----------------------------
            // ボタンコントローラーの初期化
            m_BtnCtr.Initialize(GetComponent<RectTransform>());

            // Both slots route taps to _PushButton. The child paths must match the prefab
            // hierarchy; otherwise Find returns null and the member access throws.
            m_ButtonData[0] = new CButtonData();
            m_ButtonData[0].m_GameObject = m_DialogObj.transform.Find("window/Btn/button_ok").gameObject;
            m_ButtonData[0].m_NormalText = m_DialogObj.transform.Find("window/Btn/button_ok/Btn_Normal/Text (TMP)").GetComponent<TextMeshProUGUI>();
            m_ButtonData[0].m_ActiveText = m_DialogObj.transform.Find("window/Btn/button_ok/Btn_Active/Text (TMP)").GetComponent<TextMeshProUGUI>();
            m_BtnCtr.AddButton(Button1Key, m_ButtonData[0].m_GameObject, _PushButton);

            m_ButtonData[1] = new CButtonData();
            m_ButtonData[1].m_GameObject = m_DialogObj.transform.Find("window/Btn/button_cancel").gameObject;
            m_ButtonData[1].m_NormalText = m_DialogObj.transform.Find("window/Btn/button_cancel/Btn_Normal/Text (TMP)").GetComponent<TextMeshProUGUI>();
            m_ButtonData[1].m_ActiveText = m_DialogObj.transform.Find("window/Btn/button_cancel/Btn_Active/Text (TMP)").GetComponent<TextMeshProUGUI>();
            m_BtnCtr.AddButton(Button2Key, m_ButtonData[1].m_GameObject, _PushButton);

            //----------------------------
            // ウィンドウの高さをセット
            m_WindowHeight = (m_DialogObj.transform.Find("window") as RectTransform).sizeDelta.y;
            // Read before any dialog opens, so these are the prefab's unexpanded heights that
            // _ResetSize uses as its base.
            m_ScrollViewHeight = (m_DialogObj.transform.Find("window/Scroll View") as RectTransform).sizeDelta.y;
            m_ContentHeight = m_ScrollViewHeight;
        }

        //----------------------------
        void Update()
        {
            // Body size changes are copied to the content rect first, so _ContentSizeUpdate reads
            // the updated content height in the same frame; button input is handled after both.
            _ScrollSizeUpdate();
            _ContentSizeUpdate();
            m_BtnCtr.Update();
        }

        //----------------------------
        // ダイアログスクロールを考慮したサイズ更新
        void _ScrollSizeUpdate()
        {
            // Null until the first _Open looks up the body text.
            if (m_DetailRectTrans)
            {
                // Runs only when the body height changed, or right after _Open sets
                // m_OldContentsSize to (-1,-1), which makes the first check pass.
                if (m_DetailRectTrans.sizeDelta.y != m_OldContentsSize.y)
                {
                    m_OldContentsSize = m_DetailRectTrans.sizeDelta;

                    // The content rect takes the body's height, with a zero width delta relative
                    // to its anchors.
                    m_ContentRectTrans.sizeDelta = new Vector2(0.0f, m_OldContentsSize.y);

                    // Scrolling is on only when the body is taller than the viewport. For example,
                    // with a viewport 300 high, a body 250 high leaves scrolling off and a body
                    // 420 high turns it on.
                    if (m_DetailRectTrans.sizeDelta.y <= m_ViewportSize.y)
                    {
                        m_ScrollRect.enabled = false;
                    }
                    else
                    {
                        m_ScrollRect.enabled = true;
                    }
                }
            }
        }

        //----------------------------
        void _Open(CDialog i_Dialog)
        {
            CBtnTapNg.SetOneFrame();
            Transform trans = m_DialogObj.transform.Find("window/Text_Title");
            m_TitleTMP = trans.GetComponent<TextMeshProUGUI>();
            m_ScrollRect = m_DialogObj.transform.Find("window/Scroll View").GetComponent<ScrollRect>();
            trans = m_DialogObj.transform.Find("window/Scroll View/Viewport/Content/Text_details");
            m_DetailTMP = trans.GetComponent<TextMeshProUGUI>();
            m_DetailRectTrans = trans.GetComponent<RectTransform>();
            m_ContentRectTrans = m_DialogObj.transform.Find("window/Scroll View/Viewport/Content").GetComponent<RectTransform>();
            // Clears the scroll offset left over from the previous dialog.
            m_ContentRectTrans.anchoredPosition = Vector2.zero;


            var rect = ((RectTransform)(m_DialogObj.transform.Find("window/Scroll View/Viewport")));
            m_ViewportSize = new Vector2(rect.rect.width, rect.rect.height);

            m_TitleTMP.text = i_Dialog.m_Title;
            m_DetailTMP.text = i_Dialog.m_Detail;
            // Auto sizing is switched off on all four labels first, and only the UserString branch
            // turns it back on, so no type inherits the previous dialog's setting.
            m_ButtonData[0].m_NormalText.enableAutoSizing = false;
            m_ButtonData[0].m_ActiveText.enableAutoSizing = false;
            m_ButtonData[1].m_NormalText.enableAutoSizing = false;
            m_ButtonData[1].m_ActiveText.enableAutoSizing = false;

            if ( i_Dialog.m_Type == CDialog.EType.OK) {
                m_ButtonData[0].m_GameObject.SetActive(true);
                m_ButtonData[0].m_No = (int)CDialog.EBtn.Ok;
                m_ButtonData[0].m_NormalText.text = "O　K";
                m_ButtonData[0].m_ActiveText.text = "O　K";
                m_ButtonData[1].m_GameObject.SetActive(false);
                m_ButtonData[1].m_No = (int)CDialog.EBtn.No;
            } else if ( i_Dialog.m_Type == CDialog.EType.OkCancel) {
                m_ButtonData[0].m_GameObject.SetActive(true);
                m_ButtonData[0].m_No = (int)CDialog.EBtn.Ok;
                m_ButtonData[0].m_NormalText.text = "O　K";
                m_ButtonData[0].m_ActiveText.text = "O　K";
                m_ButtonData[1].m_GameObject.SetActive(true);
                m_ButtonData[1].m_No = (int)CDialog.EBtn.Cancel;
                m_ButtonData[1].m_NormalText.text = "キャンセル";
                m_ButtonData[1].m_ActiveText.text = "キャンセル";
                // The back key acts as the cancel slot only for OkCancel and BtlRetryCancel;
                // _NextDialogCall removes this handler before the next dialog opens.
                m_BtnCtr.GetButton(Button2Key).SetAndroidBackKey(() => { _PushButton2Key(); });
            } else if ( i_Dialog.m_Type == CDialog.EType.RetryTitle) {
                m_ButtonData[0].m_GameObject.SetActive(true);
                m_ButtonData[0].m_No = (int)CDialog.EBtn.Retry;
                m_ButtonData[0].m_NormalText.text = "リトライ";
                m_ButtonData[0].m_ActiveText.text = "リトライ";
                m_ButtonData[1].m_GameObject.SetActive(true);
                m_ButtonData[1].m_No = (int)CDialog.EBtn.Title;
                m_ButtonData[1].m_NormalText.text = "タイトル";
                m_ButtonData[1].m_ActiveText.text = "タイトル";
            } else if ( i_Dialog.m_Type == CDialog.EType.Title) {
                m_ButtonData[0].m_GameObject.SetActive(true);
                m_ButtonData[0].m_No = (int)CDialog.EBtn.Title;
                m_ButtonData[0].m_NormalText.text = "タイトル";
                m_ButtonData[0].m_ActiveText.text = "タイトル";
                m_ButtonData[1].m_GameObject.SetActive(false);
                m_ButtonData[1].m_No = (int)CDialog.EBtn.No;
            } else if ( i_Dialog.m_Type == CDialog.EType.BtlRetryCancel) {
                m_ButtonData[0].m_GameObject.SetActive(true);
                m_ButtonData[0].m_No = (int)CDialog.EBtn.BtlRetry;
                m_ButtonData[0].m_NormalText.text = "再　戦";
                m_ButtonData[0].m_ActiveText.text = "再　戦";
                m_ButtonData[1].m_GameObject.SetActive(true);
                m_ButtonData[1].m_No = (int)CDialog.EBtn.Cancel;
                m_ButtonData[1].m_NormalText.text = "キャンセル";
                m_ButtonData[1].m_ActiveText.text = "キャンセル";
                m_BtnCtr.GetButton(Button2Key).SetAndroidBackKey(() => { _PushButton2Key(); });
            } else if (i_Dialog.m_Type == CDialog.EType.UserString) {
                // A null or empty label hides that button; the Length checks below treat a null
                // label as empty.
                m_ButtonData[0].m_GameObject.SetActive(!string.IsNullOrEmpty(i_Dialog.m_ButtonString[0]));
                m_ButtonData[0].m_No = (int) CDialog.EBtn.UserString0;
                m_ButtonData[0].m_NormalText.text = i_Dialog.m_ButtonString[0];
                m_ButtonData[0].m_ActiveText.text = i_Dialog.m_ButtonString[0];
                // A label longer than six characters lets TextMesh Pro shrink it to fit. An
                // 8-character label turns auto sizing on; a 6-character one leaves it off.
                m_ButtonData[0].m_NormalText.enableAutoSizing = (i_Dialog.m_ButtonString[0]?.Length ?? 0)>6;
                m_ButtonData[0].m_ActiveText.enableAutoSizing = (i_Dialog.m_ButtonString[0]?.Length ?? 0)>6;
                m_ButtonData[1].m_GameObject.SetActive(!string.IsNullOrEmpty(i_Dialog.m_ButtonString[1]));
                m_ButtonData[1].m_No = (int) CDialog.EBtn.UserString1;
                m_ButtonData[1].m_NormalText.text = i_Dialog.m_ButtonString[1];
                m_ButtonData[1].m_ActiveText.text = i_Dialog.m_ButtonString[1];
                m_ButtonData[1].m_NormalText.enableAutoSizing = (i_Dialog.m_ButtonString[1]?.Length ?? 0) > 6;
                m_ButtonData[1].m_ActiveText.enableAutoSizing = (i_Dialog.m_ButtonString[1]?.Length ?? 0) > 6;
            } else if ( i_Dialog.m_Type == CDialog.EType.None) {
                // Both slots are hidden, no back-key handler is set and m_No keeps its previous
                // values, so _PushButton has no way to end this dialog.
                m_ButtonData[0].m_GameObject.SetActive(false);
                m_ButtonData[1].m_GameObject.SetActive(false);
            }

            // サイズチェンジ
            m_OldContentsSize = new Vector2(-1f, -1f);
            // A forced size pass before the window is shown, so the content rect and the scroll
            // state already match the new body text.
            _ScrollSizeUpdate();
            m_DialogObj.SetActive(true);
            // Returns the window and scroll view to their base heights, discarding growth from an
            // earlier auto-resized dialog, and restarts the growth threshold.
            _ResetSize(0f);
            m_ContentHeight = m_ScrollViewHeight;
        }

        /// <summary>
        /// Sets the scroll view height to m_ScrollViewHeight + diff and the window height to
        /// m_WindowHeight + diff, keeping both widths; a diff of 0 restores the prefab heights.
        /// </summary>
        void _ResetSize(float diff)
        {
            // スクロールビューサイズ設定
            Vector2 ofs = (m_ScrollRect.transform as RectTransform).sizeDelta;
            ofs.y = m_ScrollViewHeight + diff;
            (m_ScrollRect.transform as RectTransform).sizeDelta = ofs;

            // ウィンドウサイズ設定
            ofs = (m_DialogObj.transform.Find("window") as RectTransform).sizeDelta;
            ofs.y = m_WindowHeight + diff;
            (m_DialogObj.transform.Find("window") as RectTransform).sizeDelta = ofs;
        }


        //----------------------------
        // ダイアログのサイズ更新(本文の長さが変わったらサイズアップする処理)
        void _ContentSizeUpdate()
        {
            // Only the head of m_OpenList is on screen, so its m_AutoResize setting decides
            // whether the window may grow.
            if ( m_OpenList == null || m_OpenList.Count==0) return;
            if ( !m_OpenList[0].m_AutoResize) return;
            float newh = m_ContentRectTrans.sizeDelta.y;

            // The window only grows while a dialog is open, never shrinks. With a base scroll view
            // of 300 and content of 420, diff = 420 - 300 + 10 = 130, so the scroll view becomes
            // 430 and the window its base plus 130. m_ContentHeight becomes 420, so the next
            // growth needs content above 420.
            if ( newh > m_ContentHeight) {
                float diff = newh - m_ScrollViewHeight + 10;
                _ResetSize(diff);
                m_ContentHeight = newh;
            }
        }

        //----------------------------
        // ダイアログの_Close
        public static void Close()
        {
            // No-op when no instance is registered; Set, Remove, IsOpen and UpdateMessageText have
            // the same guard, and IsOpen then returns false.
            if ( !m_Instance) return;
            m_Instance._Close();
        }
        void _Close()
        {
            // Drops every queued request without calling any m_EndCallBack.
            m_OpenList.Clear();
            m_DialogObj.SetActive(false);
        }

        //----------------------------
        // ダイアログに設定
        public static void Set(CDialog i_Dialog)
        {
            if ( !m_Instance) return;
            m_Instance._Set(i_Dialog);
        }
        void _Set(CDialog i_Dialog)
        {
            // The request joins the queue. If a dialog is already showing, it waits until the
            // earlier ones are answered, and _NextDialogCall opens it.
            m_OpenList.Add(i_Dialog);
            if (!m_DialogObj.activeSelf) {
                _Open(i_Dialog);
            }
        }

        //----------------------------
        // リストに登録されているダイアログを削除
        public static void Remove(CDialog i_Dialog)
        {
            if ( !m_Instance) return;
            m_Instance._Remove(i_Dialog);
        }
        void _Remove(CDialog i_Dialog)
        {
            // Only edits the queue; the window and what it shows are left as they are.
            m_OpenList.Remove(i_Dialog);
        }

        //----------------------------
        // ダイアログは開いているかどうか取得
        public static bool IsOpen()
        {
            if ( !m_Instance) return false;
            return m_Instance._IsOpen();
        }
        bool _IsOpen()
        {
            // True while any request is queued, including ones not yet on screen.
            return m_OpenList.Count != 0;
        }

        //----------------------------
        // ダイアログの中身のメッセージをアップデート
        public static void UpdateMessageText( string i_Text)
        {
            if ( !m_Instance) return;
            m_Instance._UpdateMessageText(i_Text);
        }
        void _UpdateMessageText(string i_Text)
        {
            // Replaces the body of the dialog on screen. If the body rect's height changes as a
            // result, the next Update resizes the content and scrolling.
            m_DetailTMP.text = i_Text;
        }

        //----------------------------
        // ボタンを押した処理(Backキー)
        void _PushButton2Key()
        {
            // Back-key path: reports the m_No stored at index (int)CDialog.EBtn.Cancel of
            // m_ButtonData and, unlike _PushButton, plays no sound effect.
            m_OpenList[0].m_SelectBtn = m_ButtonData[(int) CDialog.EBtn.Cancel].m_No;
            if (m_OpenList[0].m_EndCallBack != null) {
                m_OpenList[0].m_EndCallBack(m_OpenList[0]);
            }
            _NextDialogCall();
        }

        //----------------------------
        void _CallSe( int i_SelectBtnNo)
        {
            // Effects play only once "SE_Boot" is loaded. Ok, Retry, Title and BtlRetry share one
            // sound ID and Cancel uses another; other values, such as the UserString buttons, play
            // nothing.
            if ( !CSound.IsSeLoad( "SE_Boot")) return;
            switch ( i_SelectBtnNo) {
                case (int)CDialog.EBtn.Ok:
                case (int)CDialog.EBtn.Retry:
                case (int)CDialog.EBtn.Title:
                case (int)CDialog.EBtn.BtlRetry:
                    CSound.PlaySE(10000);
                    break;
                case (int)CDialog.EBtn.Cancel:
                    CSound.PlaySE(10001);
                    break;
                default:
                    break;
            }
        }


        //----------------------------
        // ボタンを押した処理
        void _PushButton(CButton i_Btn)
        {
            // The callback runs before the dialog is removed, so it still sees the dialog at index
            // 0. A Set made inside the callback is queued behind it and opened by _NextDialogCall.
            switch ( i_Btn.m_Key) {
                case Button1Key:
                    // m_SelectBtn is written before m_EndCallBack runs, so the callback can read
                    // which button ended the dialog.
                    m_OpenList[0].m_SelectBtn = m_ButtonData[0].m_No;
                    if ( !m_OpenList[0].m_SeOff)     _CallSe(m_OpenList[0].m_SelectBtn);
                    if (m_OpenList[0].m_EndCallBack != null) {
                        m_OpenList[0].m_EndCallBack(m_OpenList[0]);
                    }
                    _NextDialogCall();
                    break;
                case Button2Key:
                    m_OpenList[0].m_SelectBtn = m_ButtonData[1].m_No;
                    if ( !m_OpenList[0].m_SeOff)     _CallSe(m_OpenList[0].m_SelectBtn);
                    if (m_OpenList[0].m_EndCallBack != null) {
                        m_OpenList[0].m_EndCallBack(m_OpenList[0]);
                    }
                    _NextDialogCall();
                    break;
            }
        }

        //----------------------------
        // 次のダイアログを呼ぶ
        void _NextDialogCall()
        {
            // Handlers are cleared on both slots so a back-key binding never carries over to the
            // next dialog.
            m_BtnCtr.GetButton(Button1Key)?.DelAndroidBackKey();
            m_BtnCtr.GetButton(Button2Key)?.DelAndroidBackKey();

            _Remove(m_OpenList[0]);

            // 全部表示し終わったのでダイアログを消す
            if (m_OpenList.Count == 0) {
                // The queue is empty, so the window is hidden and stays that way until the next
                // Set.
                m_DialogObj.SetActive(false);
                return;
            }

            // The next queued request becomes the head and is laid out fresh, including the size
            // reset.
            _Open(m_OpenList[0]);
        }

        public static Transform GetDialogRoot()
        {
            // Null when no instance is registered or when Start has not yet created the window.
            return m_Instance?.m_DialogObj?.transform;
        }
    }
}
