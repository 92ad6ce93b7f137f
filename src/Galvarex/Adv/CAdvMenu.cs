/*
 * Runs the adventure menu: one toggle button slides a window of skip, auto, log, hide and
 * fast-forward buttons in and out, and the auto and fast flags it keeps are read and changed by
 * other code through static wrappers around one registered instance. Start loads the menu prefab
 * under the safe area, finds child transforms by path, and registers every button with one
 * controller that Update polls each frame. Every press goes to _PushButton, which dispatches on
 * the button's string key. Fast mode doubles Time.timeScale and also raises the auto flag, and
 * ending it restores both. Static calls do nothing, or return false, while no instance is
 * registered.
 */
using UnityEngine;
using UnityEngine.UI;
using Obdanor.Feature;
using Galvarex.Game;

namespace Galvarex.Adv
{
public class CAdvMenu : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; every static method forwards through it.
    /// </summary>
    private static CAdvMenu m_Instance ;

    /// <summary>
    /// Seconds of black fade-out before the story is ended by Skip; SkipCoroutine waits for this
    /// fade to finish.
    /// </summary>
    private const float SKIP_FADE_TIME = 0.5f;              // スキップフェードの時間
    /// <summary>
    /// Keys identify buttons in m_BtnCtr, and _PushButton compares them with string equality, so
    /// each value must stay unique.
    /// </summary>
    private const string MenuBtnKey = "MenuBtnKey";         // メニューボタンキー
    private const string SkipBtnKey = "SkipBtnKey";         // スキップボタンキー
    private const string AutoBtnKey = "AutoBtnKey";         // オートボタンキー
    private const string LogBtnKey = "LogBtnKey";           // ログボタンキー
    private const string HiddenBtnKey = "HiddenBtnKey";     // ウインドウ非表示ボタンキー
    private const string HiddenBackBtnKey = "HiddenBackBtnKey";     // ウインドウ表示ボタンキー
    private const string FastBtnKey = "FastBtnKey";         // 早送りボタンキー
    [SerializeField]
    private Transform m_RootCanvasTrans = null;             // アドベンチャーのルートキャンバス
    [SerializeField]
    private Transform m_SafeArea = null;                    // セーフエリアルート

    private CButtonCtr m_BtnCtr = new CButtonCtr();         // ボタン管理
    private Transform m_RootTrans = null;                   // アドベンチャーメニュールート
    private Transform m_WindowTrans = null;                 // ウインドウルート
    private Transform m_MenuBtnTrans = null;                // メニューボタンルート
    private Transform m_CursorOpen = null;                  // メニューボタン開カーソル
    private Transform m_CursorClose = null;                 // メニューボタン閉カーソル
    private Transform m_ActiveCursorOpen = null;            // アクティブメニューボタン開カーソル
    private Transform m_ActiveCursorClose = null;           // アクティブメニューボタン閉カーソル
    private CAnimeInOut m_AnimeInOut = null;                // ウインドウアニメション
    /// <summary>
    /// True while the menu window is slid in; the menu button sets it and _SetMenuSlideOut clears
    /// it.
    /// </summary>
    private bool m_bAnimeIn = false;                        // アニメインフラグ
    
    private GameObject m_HiddenBackObj = null;              // 非表示時の戻りボタンオブジェクト

    private bool m_bAutoMode = false;                       // オートモードフラグ
    private bool m_bFastMode = false;                       // 早送りモードフラグ
    /// <summary>
    /// Gates both _SetAutoMode and _SetFastMode, and is changed only by Start and FastModeEnable.
    /// </summary>
    private bool m_CanFastMode = true;                      // 早送り可否モードフラグ
    private CanvasGroup m_WindowCanvasGroup = null;         // ウインドウキャンバスグループ

    //======================================================================

    void Awake()
    {
        // A second instance destroys only this component, not its GameObject, and leaves the first
        // one registered.
        if (m_Instance != null)
        {
            UnityEngine.Object.Destroy(this);
            return;
        }
        m_Instance = this;
    }

    void OnDestroy()
    {
        // Clears the static only when this is the registered instance, so destroying a rejected
        // duplicate does not unregister the live one.
        if(m_Instance == this)
        {
            m_Instance = null;
        }
    }

    void Start()
    {
        // In simple mode no menu UI is built, so every transform field and m_AnimeInOut stays
        // null.
        if(CAdv.IsSimpleAdv())
        {
            return;
        }

        Transform trans = null;
        SelbeDex.UtDefine.EAssetBundleType assetType = SelbeDex.UtDefine.EAssetBundleType.UI_Adv;
        // アドベンチャーメニューリスト
        m_RootTrans = SelbeDex.CResource.LoadPrefabTrans("Adv_Menu_List.prefab", "Adv_Menu_List", m_SafeArea, assetType);
        // Menu canvas sits 120 above the adventure base priority; the hidden-back canvas uses 200
        // so that it is drawn over the menu.
        CCanvasOrder.SetPriority(m_RootTrans, (CCanvasOrder.EPriority)(CGameWork.m_AdvPriority + 120));

        // ウインドウ
        m_WindowTrans = m_RootTrans.Find("Window");
        // The window starts inactive, and the first menu-button press activates it.
        m_WindowTrans.gameObject.SetActive(false);
        m_WindowCanvasGroup =m_WindowTrans.GetComponent<CanvasGroup>();

        // メニューボタン
        m_MenuBtnTrans = m_RootTrans.Find("Btn_Menu_Adv");
        m_CursorOpen = m_MenuBtnTrans.Find("Btn_Normal/Base_Normal/Cursor_Open");
        m_CursorClose = m_MenuBtnTrans.Find("Btn_Normal/Base_Normal/Cursor_Close");
        m_ActiveCursorOpen = m_MenuBtnTrans.Find("Btn_Active/Base_Active/Cursor_Open");
        m_ActiveCursorClose = m_MenuBtnTrans.Find("Btn_Active/Base_Active/Cursor_Close");
        m_ActiveCursorOpen.gameObject.SetActive(true);
        m_ActiveCursorClose.gameObject.SetActive(false);

        m_CanFastMode = true;

        // メニューボタン
        m_BtnCtr.Initialize(SelbeDex.CGameObjCtr.GetParentCanvasRectTransform(gameObject, true));
        m_BtnCtr.AddButton(MenuBtnKey, m_MenuBtnTrans.gameObject, _PushButton);

        // スキップボタン
        trans = m_WindowTrans.Find("Base/Btn_Menu_Category/Btn_Skip");
        m_BtnCtr.AddButton(SkipBtnKey, trans.gameObject, _PushButton);

        // オートボタン
        trans = m_WindowTrans.Find("Base/Btn_Menu_Category/Btn_Auto");
        // Switch form makes the button toggle, and _PushButton reads its m_bButtonSwitch to decide
        // on or off.
        m_BtnCtr.AddButton(AutoBtnKey, trans.gameObject, _PushButton).SetAnimeForm(CButton.EAnimeForm.Switch);

        // ログボタン
        trans = m_WindowTrans.Find("Base/Btn_Menu_Category/Btn_Log");
        m_BtnCtr.AddButton(LogBtnKey, trans.gameObject, _PushButton);

        // ウインドウ非表示ボタン
        trans = m_WindowTrans.Find("Base/Btn_Menu_Category/Btn_Hidden");
        m_BtnCtr.AddButton(HiddenBtnKey, trans.gameObject, _PushButton);

        // 早送りンボタン
        trans = m_WindowTrans.Find("Base/Btn_Menu_Category/Btn_Fast_Forward");
        m_BtnCtr.AddButton(FastBtnKey, trans.gameObject, _PushButton).SetAnimeForm(CButton.EAnimeForm.Switch);

        // アニメションイン/アウト
        m_AnimeInOut = new CAnimeInOut(this, m_WindowTrans.GetComponent<Animator>(), "adv_menu_act_in", "adv_menu_act_out");

        m_bAnimeIn = false;

        CreateHiddenDrawRect();
    }

    private void CreateHiddenDrawRect()
    {
        // Parented to the root canvas rather than the safe area, so the layer can cover the whole
        // screen.
        m_HiddenBackObj = SelbeDex.CGameObjCtr.CreateCanvasImage(m_RootCanvasTrans, "HiddenBack");
        if(m_HiddenBackObj)
        {
            var rectTransform = m_HiddenBackObj.GetComponent<RectTransform>();

            SelbeDex.CGameObjCtr.SetRectTransformPivot(rectTransform, new Vector2(0.5f, 0.5f));
            // Anchors 0..1 with zero size delta stretch the rect to exactly fill its parent.
            SelbeDex.CGameObjCtr.SetRectTransformAnchor(rectTransform, new Vector2(0.0f, 0.0f), new Vector2(1.0f, 1.0f));
            SelbeDex.CGameObjCtr.SetRectTransformPosition(rectTransform, new Vector3(0.0f, 0.0f, 0.0f));
            SelbeDex.CGameObjCtr.SetRectTransformSize(rectTransform, new Vector2(0.0f, 0.0f));            

            // 非表示警護レイは色が透明(画面全域)    
            var img = m_HiddenBackObj.GetComponent<Image>();
            // Alpha 0 leaves it invisible while its Image still receives taps anywhere on screen.
            img.color = new Color(1.0f, 1.0f, 1.0f, 0.0f);

            var btn = m_HiddenBackObj.AddComponent<Button>();
            btn.transition = Selectable.Transition.None;
            
            m_BtnCtr.AddButton(HiddenBackBtnKey, m_HiddenBackObj, _PushButton);

            // A separate canvas at base plus 200 puts this catch-all layer above the menu at base
            // plus 120.
            var order = CCanvasOrder.CreateCanvas(rectTransform.transform, (CCanvasOrder.EPriority)(CGameWork.m_AdvPriority + 200), true);
            
            // Stays inactive until the Hidden button shows it.
            m_HiddenBackObj.SetActive(false);
        }
    }
    
    void Update()
    {
        if(CAdv.IsSimpleAdv())
        {
            return;
        }
        // Button presses are detected here, so _PushButton runs inside Update.
        m_BtnCtr.Update();
    }

    //======================================================================

    public static bool IsAutoMode()
    {
        if (m_Instance == null)
        {
            return(false);
        }
        return(m_Instance._IsAutoMode());
    }
    private bool _IsAutoMode()
    {
        return m_bAutoMode;
    }

    public static void SetAutoMode()
    {
        if(m_Instance != null)
        {
            m_Instance._SetAutoMode();
        }
    }
    private void _SetAutoMode()
    {
        // Auto mode is refused while fast-forward is disabled.
        if(!m_CanFastMode)
        {
            return;
        }

        if(CAdv.IsSimpleAdv())
        {
            return;
        }
        m_bAutoMode = true;
    }

    public static void SetAutoModeEnd()
    {
        if(m_Instance != null)
        {
            m_Instance._SetAutoModeEnd();
        }
    }

    private void _SetAutoModeEnd()
    {
        // Also turns off the Auto button's switch so its look matches the cleared flag.
        m_bAutoMode = false;
        m_BtnCtr.GetButton(AutoBtnKey).SetSwitch(false);
    }

    public static bool IsFastMode()
    {
        if (m_Instance == null)
        {
            return(false);
        }
        return(m_Instance._IsFastMode());
    }

    private bool _IsFastMode()
    {
        return m_bFastMode;
    }

    public static void FastModeEnable(bool flag)
    {
        if (m_Instance != null)
        {
            m_Instance._FastModeEnable(flag);
        }
    }

    private void _FastModeEnable(bool flag)
    {
        if (CAdv.IsSimpleAdv())
        {
            return;
        }

        // Only stores the permission and dims the button to 30% alpha with raycasts off; a fast
        // mode already running is not ended here.
        m_CanFastMode = flag;

        CanvasGroup lCanvasGroup = m_WindowTrans.Find("Base/Btn_Menu_Category/Btn_Fast_Forward").gameObject.GetComponent<CanvasGroup>();
        lCanvasGroup.alpha = flag ? 1.00f : 0.30f;
        lCanvasGroup.blocksRaycasts = flag;        
    }

    public static void SetFastMode()
    {
        if(m_Instance != null)
        {
            m_Instance._SetFastMode();
        }
    }
    private void _SetFastMode()
    {
        if(!m_CanFastMode)
        {
            return;
        }

        if(CAdv.IsSimpleAdv())
        {
            return;
        }
        
        // Closes the menu first, then ends auto, which also turns the Auto button switch off.
        _SetMenuSlideOut();
        if(IsAutoMode())
        {
            SetAutoModeEnd();
        }
        // Time.timeScale is global, so all scaled time runs at double speed, including
        // WaitForSeconds waits.
        Time.timeScale = 2.0f;
        // Auto is raised again after being ended above, so IsAutoMode reports true for the whole
        // of fast mode while the Auto button stays off.
        m_bAutoMode = true;
        m_bFastMode = true;
    }

    public static void SetFastModeEnd()
    {
        if(m_Instance != null)
        {
            m_Instance._SetFastModeEnd();
        }
    }
    private void _SetFastModeEnd()
    {
        if(CAdv.IsSimpleAdv())
        {
            return;
        }
        // Auto is cleared too because _SetFastMode raised it.
        m_bAutoMode = false;
        m_bFastMode = false;
        Time.timeScale = 1.0f;
        m_BtnCtr.GetButton(FastBtnKey).SetSwitch(false);

        m_bAutoMode = false;
        m_bFastMode = false;
    }

    public static void SetMenuSlideOut()
    {
        if(m_Instance != null)
        {
            m_Instance._SetMenuSlideOut();
        }
    }
    private void _SetMenuSlideOut()
    {
        // When the menu is already out this does nothing, so repeated calls are harmless.
        if(m_bAnimeIn)
        {
            m_CursorOpen.gameObject.SetActive(true);
            m_CursorClose.gameObject.SetActive(false);
            m_ActiveCursorOpen.gameObject.SetActive(true);
            m_ActiveCursorClose.gameObject.SetActive(false);
            // Raycasts are blocked before the out animation so the window cannot be clicked while
            // it slides away.
            m_WindowCanvasGroup.blocksRaycasts = false;
            m_AnimeInOut.PlayOut(null);
            m_bAnimeIn = false;
        }
    }

    public static bool GetMenuSlide()
    {
        // Returns false when no instance is registered.
        return m_Instance?._GetMenuSlide() ?? false;
    }

    private bool _GetMenuSlide()
    {
        return m_bAnimeIn;
    }


    //======================================================================

    private void _PushButton(CButton i_Btn)
    {
        // Every press plays the same click sound before dispatch.
        CSound.PlaySE(10002);

        string key = i_Btn.m_Key;
        if(key == MenuBtnKey)                           // MenuButton
        {
            // The first press activates the window and asks the animator wrapper to keep its
            // state.
            if(!m_WindowTrans.gameObject.activeInHierarchy)
            {
                m_WindowTrans.gameObject.SetActive(true);
                m_AnimeInOut.SetKeepState(true);
            }

            // Toggles between slide-in with close cursors and slide-out with open cursors.
            if (!m_bAnimeIn)
            {
                m_CursorOpen.gameObject.SetActive(false);
                m_CursorClose.gameObject.SetActive(true);
                m_ActiveCursorOpen.gameObject.SetActive(false);
                m_ActiveCursorClose.gameObject.SetActive(true);
                m_WindowCanvasGroup.blocksRaycasts = true;
                m_AnimeInOut.PlayIn(null);
                m_bAnimeIn = true;
            }
            else
            {
                _SetMenuSlideOut();
            }
        }
        else if(key == SkipBtnKey)                      // Skip Button
        {
            // OkCancel dialog; only button index 0 starts the fade and then the end coroutine.
            CDialog dailog = new CDialog(CDialog.EType.OkCancel, CDialog.ETitle.SkipConf, "このストーリーをスキップしますか？", (dlg) => 
            {
                if (dlg.m_SelectBtn == 0)
                {
                    CFade.FadeOut(Color.black, SKIP_FADE_TIME);
                    SelbeDex.CSystem.CoroutineStart(this, SkipCoroutine());
                }
            });
        }

        else if(key == AutoBtnKey)                      // Auto Button
        {
            // Ignored while the log is open. Fast mode is ended first because it also holds the
            // auto flag. Example: fast on, Auto pressed on, so timeScale returns to 1, the Fast
            // switch goes off, auto becomes true and the menu slides out.
            if(!CAdvLog.GetLogActive())
            {
                SetFastModeEnd();
                m_bAutoMode = i_Btn.m_bButtonSwitch;
                if(i_Btn.m_bButtonSwitch)
                {
                    _SetMenuSlideOut();
                }
            }
        }
        else if(key == LogBtnKey)                       // Log Button
        {
            // Both modes end before the log toggles; because timeScale is already back to 1, the
            // 0.2 s wait in CloseCoroutine runs at normal speed.
            SetAutoModeEnd();
            SetFastModeEnd();

            SelbeDex.CSystem.CoroutineStart(this, CloseCoroutine());
            if (CAdvLog.GetLogActive())
            {
                CAdvLog.LogClose();
            }
            else
            {
                CAdvLog.LogOpen();
            }
        }
        else if(key == HiddenBtnKey)                     // Hidden Button
        {
            // Hides the menu root and the message and choice layers, then shows the transparent
            // full-screen button as the only way back.
            m_RootTrans.gameObject.SetActive(false);
            CAdvMes.SetHidden(true);
            CAdvChoice.SetHidden(true);

            m_HiddenBackObj.SetActive(true);
        }
        else if (key == HiddenBackBtnKey)                // Show Button
        {
            // Undoes the Hidden button in reverse order.
            m_HiddenBackObj.SetActive(false);
            m_RootTrans.gameObject.SetActive(true);
            CAdvMes.SetHidden(false);
            CAdvChoice.SetHidden(false);
        }
        else if(key == FastBtnKey)                      // Fast Button
        {
            // The switch state chosen by the press decides on or off, but only while the log is
            // closed and fast mode is allowed.
            if(!CAdvLog.GetLogActive() && m_CanFastMode)
            {
                if(i_Btn.m_bButtonSwitch)
                {
                    SetFastMode();
                }
                else
                {
                    SetFastModeEnd();
                }
            }
        }
    }

    private System.Collections.IEnumerator SkipCoroutine()
    {
        // Polls CFade each frame and ends the adventure with argument 0 only after the fade
        // completes.
        yield return new WaitWhile(() => CFade.IsEnd() == false);
        CAdv.SetEnd(0);
    }

    private System.Collections.IEnumerator CloseCoroutine()
    {
        _SetMenuSlideOut();
        // Waits long enough for the slide-out to begin before the whole menu list is deactivated.
        yield return new WaitForSeconds(0.2f);
        _AdvMenuListEnable(false);
    }

    public static void AdvMenuListEnable(bool _enable)
    {
        if(m_Instance != null)
        {
            m_Instance._AdvMenuListEnable(_enable);
        }
    }

    private void _AdvMenuListEnable(bool _enable)
    {
        // m_RootTrans is null when Start returned early in simple mode.
        if (m_RootTrans != null)
        {
            m_RootTrans.gameObject.SetActive(_enable);
        }
    }

    public static void DialogClose()
    {
        if(m_Instance != null)
        {
            m_Instance._DialogClose();
        }
    }
    private void _DialogClose()
    {
        // Forwards to the dialog manager to close the dialog that is currently shown.
        CDialogMgr.Close();
    }
}
}
