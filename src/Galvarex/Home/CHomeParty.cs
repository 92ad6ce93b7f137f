/*
 * The home-mode party organization screen, plus a rename window and the data holders its panels
 * use. CHomeParty is a single-instance component: SceneSetting has CHomeMode fetch party data
 * before the mode starts, Start loads the prefabs and registers buttons, and Update pumps the
 * buttons and recomputes the party cost every frame. Leaving the screen runs _ErrorDialog, which
 * rejects a party over the cost cap or with no characters before returning to the top screen.
 * CHomePartyName edits the current party's name through an input field and a server word check.
 * The remaining classes hold objects and state in seven slots, matching the seven formation slots
 * walked by the cost loops.
 */
namespace Galvarex.Home
{
    using Obdanor.Feature;
    using SelbeDex;
    using System.Collections;
    using System.Collections.Generic;
    using TMPro;
    using Galvarex.Game;
    using Galvarex.Battle;
    using Galvarex.MD;
    using Galvarex.Network;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;
    using Cinemachine;

    public class CHomeParty : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; the static wrappers below do nothing, or return a
        /// default, while it is null.
        /// </summary>
        public static CHomeParty m_Instance = null;

        // ボタン生成用キー
        public const string GUIDE_ID = "guide_party"; // ガイドID
        /// <summary>
        /// Buttons are registered in Start under the key constants below, and the controller must
        /// be updated each frame from Update.
        /// </summary>
        public CButtonCtr m_BtnCtr = new CButtonCtr();
        public const string GuideBtnKey = "GuideBtnKey";
        public const string ChangelocationBtnKey = "ChangelocationBtnKey";
        public const string StatusBtnKey = "StatusBtnKey";
        public const string OrganizationBtnKey = "OrganizationBtnKey";
        public const string BackBtnKey = "BackBtnKey";


        [SerializeField] private Transform m_BgCanvas = null;
        [SerializeField] private Transform m_BaseCanvas = null;
        [SerializeField] private Transform m_SafeArea = null;
        GameObject m_BgObj = null;
        public Transform m_OrganizationTrans = null;
        public GameObject m_BackBtnObj = null;
        Canvas m_ChangelocationBtnCanvas = null;
        Canvas m_StatusBtnCanvas = null;
        TextMeshProUGUI m_CostTmp = null;
        public bool m_bTutorial = false;
        public bool m_bGuideOpen = false;


        /// <summary>
        /// Registers the party mode with CHomeMode and passes StartNetworkRequest as the coroutine
        /// to run for the transition.
        /// </summary>
        public static void SceneSetting()
        {
            CHomeMode.SetNextMode(CHomeMode.EMode.Party, StartNetworkRequest);
        }


        /// <summary>
        /// Waits out any request already in flight, issues the party fetch, then waits again, so
        /// the coroutine ends only once the connecting flag clears; the parameter is not used here.
        /// </summary>
        static IEnumerator StartNetworkRequest(CHomeMode.CParamater i_Paramater)
        {
            yield return new WaitWhile(() => { return CNetworkRequest.isStatusConnecting; });

            CNetworkRequest.ReqApiPartyGets();

            yield return new WaitWhile(() => { return CNetworkRequest.isStatusConnecting; });
        }


        /// <summary>
        /// Keeps a single instance: a duplicate destroys only this component, not its GameObject,
        /// and returns before it can overwrite m_Instance.
        /// </summary>
        void Awake()
        {
            if (m_Instance != null)
            {
                Destroy(this);
                return;
            }
            m_Instance = this;
        }

        void OnDestroy()
        {
            // Only the registered instance clears the static, so destroying a rejected duplicate
            // leaves the live instance reachable.
            if (m_Instance == this)
            {
                m_Instance = null;
            }
        }

        /// <summary>
        /// Order matters: the button controller is initialized before any AddButton call, and
        /// m_CostTmp is assigned at the end, because Update's SetCost dereferences it.
        /// </summary>
        void Start()
        {
            CCanvasOrder.SetPriority(m_BgCanvas, CCanvasOrder.EPriority.Home_Party_Bg);
            CCanvasOrder.SetPriority(m_BaseCanvas, CCanvasOrder.EPriority.Home_Party_Base);

            CHome.SetMenuBtnPosition(new Vector2(8.0f, -8.0f));


            m_BgObj = CResource.LoadPrefab("BG_Filter.prefab", "BG_Filter", m_BgCanvas, SelbeDex.UtDefine.EAssetBundleType.UI_Common);
            m_BgObj.GetComponent<Image>().color = Color.white;

            // 編成シーン配置
            m_OrganizationTrans = CResource.LoadPrefab("BattlePreparation/Party_Organization.prefab", "Party_Organization", m_SafeArea, SelbeDex.UtDefine.EAssetBundleType.UI_Battle).transform;

            // The two switch buttons get their own canvases at sort order 1001, so
            // _SetBtnCanvasPriority can move them independently of the base canvas.
            m_ChangelocationBtnCanvas = CGameObjCtr.AddChildCanvas(m_OrganizationTrans.Find("Btn_Organization/Btn_Changelocation").gameObject, 1001, true);
            m_StatusBtnCanvas = CGameObjCtr.AddChildCanvas(m_OrganizationTrans.Find("Btn_Organization/Btn_Status").gameObject, 1001, true);

            m_BackBtnObj = CResource.LoadPrefab("Btn_Back_Horizontal.prefab", "Btn_Back_Horizontal", m_SafeArea, SelbeDex.UtDefine.EAssetBundleType.UI_Common);

            // ボタンコントローラ初期化
            m_BtnCtr.Initialize(m_BaseCanvas.GetComponent<RectTransform>());

            Transform _trans;

            _trans = m_OrganizationTrans.Find("Btn_Organization/Btn_Changelocation");
            m_BtnCtr.AddButton(ChangelocationBtnKey, _trans.gameObject, _PushButton).SetAnimeForm(CButton.EAnimeForm.Switch);

            _trans = m_OrganizationTrans.Find("Btn_Organization/Btn_Status");
            m_BtnCtr.AddButton(StatusBtnKey, _trans.gameObject, _PushButton).SetAnimeForm(CButton.EAnimeForm.Switch);

            _trans = m_OrganizationTrans.Find("Btn_Organization/Btn_Organization");
            m_BtnCtr.AddButton(OrganizationBtnKey, _trans.gameObject, _PushButton);

            // ヘルプボタン
            _trans = m_OrganizationTrans.Find("Panel_Name/Btn_Guide");
            m_BtnCtr.AddButton(GuideBtnKey, _trans.gameObject, _PushButton);

            // Opens the guide automatically only when CGuideWindow reports a first visit for this
            // guide ID.
            if (CGuideWindow.IsFirstBoot(GUIDE_ID))
            {
                CGuideWindow.Create(GUIDE_ID);
            }

            // The Android back key is ignored while m_bTutorial is set, but the on-screen back
            // button goes through _PushButton, which does not check that flag.
            m_BtnCtr.AddButton(BackBtnKey, m_BackBtnObj, _PushButton)
                .SetAndroidBackKey(
                () =>
                {
                    if (m_bTutorial == false)
                    {
                        _PushBackBtn();
                    }
                });

            // コスト表示
            _trans = m_OrganizationTrans.Find("TotalCost/Text_TotalCost");
            // The cost cap is written once here; only the current cost text is refreshed each
            // frame.
            _trans.GetComponent<TextMeshProUGUI>().text = $"{CGameWork.m_PlayerData.m_PartyCost}";

            _trans = m_OrganizationTrans.Find("TotalCost/Text_OrganizationCost");
            m_CostTmp = _trans.GetComponent<TextMeshProUGUI>();

        }

        void Update()
        {
            m_BtnCtr.Update();

            // Recomputing every frame lets edits made through CHomePartySetting show up without
            // any change notification.
            SetCost();
        }


        /// <summary>
        /// Static entry point that does nothing without an instance; the priority enum is cast to
        /// int for the overload used below.
        /// </summary>
        public static void SetBtnCanvasPriority(CCanvasOrder.EPriority i_Priority)
        {
            m_Instance?._SetBtnCanvasPriority(i_Priority);
        }
        void _SetBtnCanvasPriority(CCanvasOrder.EPriority i_Priority)
        {
            CCanvasOrder.SetPriority(m_ChangelocationBtnCanvas, (int)i_Priority);
            CCanvasOrder.SetPriority(m_StatusBtnCanvas, (int)i_Priority);
        }


        /// <summary>
        /// Sums costs over the seven slots, skipping guest support slots and slots whose possession
        /// ID resolves to no character. A fragment's cost counts only in a slot that also holds a
        /// character. Example: characters costing 10 and 15, the first with a fragment costing 5,
        /// plus one guest slot, gives 10 + 5 + 15 = 30.
        /// </summary>
        int CalcPartyCost(int i_PartyNo)
        {
            CPartyData _party_data = CGameWork.m_PartyData[i_PartyNo];
            int _cost = 0;

            for (int i = 0; i < 7; i++)
            {
                CPartyData.CFormation _form = _party_data.m_Formation[i];
                if (_form.IsGuestSupport()) continue;

                CCharacters.CParameter _char_ref = CCharacters.Get_ByPossID(_form.m_ChrPossID);

                if (_char_ref != null)
                {
                    _cost += _char_ref.m_RarityData.m_iCharaCost;
                    CFragments.CParameter _frag_prm = CFragments.Get_ByPossID(_form.m_FrgPossID);
                    if (_frag_prm != null)
                    {
                        _cost += _frag_prm.m_Cost;
                    }
                }
            }
            return _cost;
        }


        /// <summary>
        /// The warning color applies only when the cost is strictly above the cap: with a cap of
        /// 100, a cost of 100 keeps the normal color and 101 turns red.
        /// </summary>
        void SetCost()
        {
            int _cost = CalcPartyCost(CGameWork.m_PartyNo);
            m_CostTmp.text = $"{_cost}";

            if (_cost > CGameWork.m_PlayerData.m_PartyCost)
            {
                    m_CostTmp.color = new Color32(251, 62, 103, 255);
                }
            else
            {
                    m_CostTmp.color = new Color32(30, 40, 98, 255);
            }
        }


        /// <summary>
        /// Returns true when no non-guest slot holds a resolvable character, so a party holding
        /// only guests counts as empty.
        /// </summary>
        bool CheckZeroParty(int i_PartyNo)
        {
            CPartyData _party_data = CGameWork.m_PartyData[i_PartyNo];
            int _isCharacter = 0;

            for (int i = 0; i < 7; i++)
            {
                CPartyData.CFormation _form = _party_data.m_Formation[i];
                if (_form.IsGuestSupport()) continue;

                CCharacters.CParameter _char_ref = CCharacters.Get_ByPossID(_form.m_ChrPossID);

                if (_char_ref != null) _isCharacter++;
            }
            if (_isCharacter == 0) return true;

            return false;
        }


        /// <summary>
        /// None means the check was skipped (no instance, or a mode coroutine running), Error means
        /// a check failed, and OK means both checks passed.
        /// </summary>
        public enum ErrorResult
        {
            None,
            Error,
            OK,
        }


        /// <summary>
        /// i_bOpen only decides whether a failing check shows a dialog; the result is returned
        /// either way.
        /// </summary>
        public static ErrorResult ErrorDialog(bool i_bOpen)
        {
            if (m_Instance != null)
            {
                return m_Instance._ErrorDialog(i_bOpen);
            }
            return ErrorResult.None;
        }
        ErrorResult _ErrorDialog(bool i_bOpen)
        {
            // While a CHomeMode coroutine runs, validation is skipped and None is returned;
            // _PushBackBtn then returns true without changing scene.
            if (CHomeMode.m_CorotineExe) return ErrorResult.None;

            // コストオーバーチェック
            if (CalcPartyCost(CGameWork.m_PartyNo) > CGameWork.m_PlayerData.m_PartyCost)
            {
                if (i_bOpen)
                {
                    new CDialog(CDialog.EType.OK, CDialog.ETitle.CostOver, DSystemMessage.GetMessage("M0011_03"));
                }
                return ErrorResult.Error;
                
            }

            // ０人チェック
            if (CheckZeroParty(CGameWork.m_PartyNo))
            {
                if (i_bOpen)
                {
                    new CDialog(CDialog.EType.OK, CDialog.ETitle.PartyError, DSystemMessage.GetMessage("M0011_04"));
                }
                return ErrorResult.Error;
            }

            return ErrorResult.OK;
        }

        /// <summary>
        /// Forces the relocation switch off through the controller; this relies on the button
        /// having been registered in Start.
        /// </summary>
        public static void ChangelocationBtnOff()
        {
            m_Instance?._ChangelocationBtnOff();
        }
        void _ChangelocationBtnOff()
        {
            m_BtnCtr.GetButton(ChangelocationBtnKey).SetSwitch(false);
        }


        public static void SetTutorial()
        {
            m_Instance?._SetTutorial();
        }
        void _SetTutorial()
        {
            m_bTutorial = true;
        }

        
        /// <summary>
        /// Returns false when no instance exists, otherwise the result of _PushBackBtn.
        /// </summary>
        public static bool PushBackBtn()
        {
            if (!m_Instance) return false;
            return m_Instance._PushBackBtn();
        }
        /// <summary>
        /// Returns false only on Error, after playing the error sound. OK returns to the top screen
        /// through CHomeTop.SceneSetting(0), and None returns true with no scene change.
        /// </summary>
        bool _PushBackBtn()
        {
            var _ret = _ErrorDialog(true);
            if (_ret == ErrorResult.OK)
            {
                CHomeTop.SceneSetting(0);
            }
            else if (_ret == ErrorResult.Error)
            {
                CSound.PlaySE(CSnddef.SE_ERROR);
                return false;
            }
            return true;
        }

        
        void _PushButton(CButton i_Btn)
        {
            // 編成変更時は反応しない
            if (CHomePartySetting.IsPanelSwiping()) return;

            switch (i_Btn.m_Key)
            {
                case ChangelocationBtnKey:
                    // m_bButtonSwitch holds the switch state after the press: off ends arrangement
                    // mode, and on starts it with the back button object passed along.
                    if (!i_Btn.m_bButtonSwitch)
                    {
                        CHomePartySetting.SetArrangementChangeOff();
                    }
                    else
                    {
                        CHomePartySetting.SetArrangementChangeOn(m_BackBtnObj);
                    }
                    CSound.PlaySE(CSnddef.SE_OK);
                    break;
                case StatusBtnKey:
                    if (CHomePartySetting.IsDrawStatus())
                    {
                        CHomePartySetting.SetStatusDraw(false);
                    }
                    else
                    {
                        CHomePartySetting.SetStatusDraw(true);
                    }
                    CSound.PlaySE(CSnddef.SE_OK);
                    break;
                case OrganizationBtnKey:
                    CHomePartySetting.SetDissolutionOrLump();
                    CSound.PlaySE(CSnddef.SE_OK);
                    break;
                case GuideBtnKey:
                    // The flag stops a second guide window from stacking; the close callback
                    // passed to Create clears it.
                    if (m_bGuideOpen) break;

                    m_bGuideOpen = true;
                    CGuideWindow.Create(GUIDE_ID, () => { m_bGuideOpen = false; });
                    CSound.PlaySE(CSnddef.SE_OK);
                    break;
                case BackBtnKey:
                    // The cancel sound plays whenever _PushBackBtn returns true, including the
                    // skipped-check case, while its error path plays its own sound.
                    if (_PushBackBtn())
                    {
                        CSound.PlaySE(CSnddef.SE_CANCEL);
                    }
                    break;
            }
        }
    }




    /// <summary>
    /// Rename window for the party selected by CGameWork.m_PartyNo; the name is written back only
    /// from the OK or default paths, and the window closes by deleting its "HomePartyName" scene.
    /// </summary>
    public class CHomePartyName : MonoBehaviour
    {
        const string OKBtnKey = "OKBtnKey";
        const string DefaultBtnKey = "DefaultBtnKey";
        const string CancelBtnKey = "CancelBtnKey";

        [SerializeField] Transform m_CanvasTrans = null;
        GameObject m_NameSetWindowObj = null;

        TMP_InputField m_InputFieldComp = null;
        TextMeshProUGUI m_InputFieldTmp = null;
        TextMeshProUGUI m_InputGuideTmp = null;
        CInputFieldTmpCtr m_InputFieldTmpCtr = null;

        CButtonCtr m_BtnCtr = new CButtonCtr();


        void Start()
        {
            CCanvasOrder.SetPriority(m_CanvasTrans, CCanvasOrder.EPriority.Home_Menu_Btm);

            string _party_name = CGameWork.m_PartyData[CGameWork.m_PartyNo].m_Name;


            // 名称設定ウィンドウ
            m_NameSetWindowObj = CResource.LoadPrefab("BattlePreparation/Window_Party_Name_Change.prefab", "Window_Party_Name_Change", m_CanvasTrans, SelbeDex.UtDefine.EAssetBundleType.UI_Battle);

            m_InputFieldComp = m_NameSetWindowObj.transform.Find("window/Input_Field").GetComponent<TMP_InputField>();
            // Caps names at 12 characters, and rich text is turned off on both labels so tags
            // typed by the user show literally.
            m_InputFieldComp.characterLimit = 12;
            m_InputFieldTmp = m_InputFieldComp.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            m_InputFieldTmp.richText = false;
            // The live text stays hidden until the field is selected; until then the guide label
            // stands in for it.
            m_InputFieldTmp.enabled = false;
            m_InputGuideTmp = m_InputFieldComp.transform.Find("Text_Default").GetComponent<TextMeshProUGUI>();
            m_InputGuideTmp.richText = false;

            // コントローラ初期化
            m_InputFieldTmpCtr = new CInputFieldTmpCtr(m_InputFieldComp, _party_name, null, InputingText);
            m_InputFieldTmpCtr.SetNewLineNg(true);
            m_InputFieldTmpCtr.SetLineType_MultiLineNewLine();

            m_InputFieldComp.onSelect.AddListener((string a) => _OnSelect());
            m_InputFieldComp.onDeselect.AddListener((string a) => _OnDeselect());

            m_InputGuideTmp.gameObject.SetActive(true);
            // Copies the text component's content into the guide label, so the unfocused window
            // shows the field's current text.
            m_InputGuideTmp.text = m_InputFieldTmp.text;



            // ボタンコントローラ初期化
            m_BtnCtr.Initialize(m_CanvasTrans.GetComponent<RectTransform>());

            Transform _trans;
            _trans = m_NameSetWindowObj.transform.Find("window/Btn/button_ok");
            m_BtnCtr.AddButton(OKBtnKey, _trans.gameObject, _PushButton);

            _trans = m_NameSetWindowObj.transform.Find("window/Btn/button_default");
            m_BtnCtr.AddButton(DefaultBtnKey, _trans.gameObject, _PushButton);

            _trans = m_NameSetWindowObj.transform.Find("window/Btn/button_cancel");
            m_BtnCtr.AddButton(CancelBtnKey, _trans.gameObject, _PushButton)
                .SetAndroidBackKey(() => _PushCancelBtn());

        }

        void Update()
        {
            m_BtnCtr.Update();
        }

        /// <summary>
        /// Disables OK when the field is empty or, per CString.CheckAllSpace, only spaces; "   "
        /// disables it and " a" enables it. The null check covers calls made before the OK button
        /// is registered later in Start.
        /// </summary>
        string InputingText(string i_Text)
        {
            CButton _button = m_BtnCtr.GetButton(OKBtnKey);
            if (_button != null)
            {
                if (m_InputFieldComp.text.Length == 0 || CString.CheckAllSpace(m_InputFieldComp.text))
                {
                    _button.Interactable(false);
                }
                else
                {
                    _button.Interactable(true);
                }
            }

            return i_Text;
        }

        void _OnSelect()
        {
            m_InputFieldTmp.enabled = true;
            m_InputGuideTmp.gameObject.SetActive(false);
        }

        /// <summary>
        /// Reverses _OnSelect and copies the edited text into the guide label, so the unfocused
        /// field still shows what was typed.
        /// </summary>
        void _OnDeselect()
        {
            m_InputFieldTmp.enabled = false;
            m_InputGuideTmp.gameObject.SetActive(true);
            m_InputGuideTmp.text = m_InputFieldTmp.text;
        }


        /// <summary>
        /// Reads the decided text before waiting, so the request uses the name as it was when OK
        /// was pressed. Only error codes PAR_420 and PAR_421 stop the coroutine and leave the
        /// window open; every other outcome, including other errors, stores the name and closes.
        /// </summary>
        IEnumerator NameSetting()
        {
            string set_name = m_InputFieldTmpCtr.GetDecidedText();

            yield return new WaitWhile(() => { return CNetworkRequest.isStatusConnecting; });

            CNetworkRequest.ReqApiWordCheck("party", set_name);

            yield return new WaitWhile(() => { return CNetworkRequest.isStatusConnecting; });

            if (CNetworkRequest.isStatusError)
            {
                if (CNetworkRequest.errorCode == "PAR_420" || CNetworkRequest.errorCode == "PAR_421")
                {
                    yield break;
                }
            }

            CGameWork.m_PartyData[CGameWork.m_PartyNo].m_Name = set_name;

            CScene.Del("HomePartyName");

        }

        void _PushCancelBtn()
        {
            CScene.Del("HomePartyName");
        }

        void _PushButton(CButton i_Btn)
        {
            switch (i_Btn.m_Key)
            {
                case OKBtnKey:
                    StartCoroutine(NameSetting());
                    break;
                case DefaultBtnKey:
                    // Stores an empty name and closes the window without a server word check.
                    CGameWork.m_PartyData[CGameWork.m_PartyNo].m_Name = "";
                    CScene.Del("HomePartyName");
                    break;
                case CancelBtnKey:
                    _PushCancelBtn();
                    break;
            }

            // Sound follows the key alone: cancel for the cancel button, and the OK sound for the
            // others, before the word check has finished.
            if (i_Btn.m_Key == CancelBtnKey)
            {
                CSound.PlaySE(CSnddef.SE_CANCEL);
            }
            else
            {
                CSound.PlaySE(CSnddef.SE_OK);
            }
        }
    }
    #region 編成の格納用クラス
    // キャラクター情報
    public class CHomeCharaInfo
    {
        public GameObject m_RootObj = null;
        public CHomeCharaCoreInfo m_CoreChr = new CHomeCharaCoreInfo();
    }

    // キャラクター情報
    public class CHomeCharaCoreInfo
    {
        public GameObject m_TogetherObj = null;
        public RectTransform m_TogetherRT = null;
        public GameObject m_ChrTopObj = null;
        public Image m_ChrIllustImage = null;
        public CCharacters.CParameter m_Character = null;
        public GameObject m_SupportDrawObj = null;
        public GameObject m_FixedDrawObj = null;
        public bool m_bGuest = false;

    }

    // パネル情報
    public class CHomePartyPanelInfo
    {
        // Panel設定
        public GameObject m_PanelObj = null;
        public RectTransform m_PanelRT = null;
        /// <summary>
        /// Seven slots whose elements stay null until assigned; SetCharacterInfo needs the slot's
        /// CHomeCharaInfo and its m_RootObj to be set already.
        /// </summary>
        public CHomeCharaInfo[] m_Character = new CHomeCharaInfo[7];
        public float m_SwipeStartX = 0.0f;
        public bool m_bDataChange = false;
        /// <summary>
        /// Reparents the core's RectTransform under the slot root, replaces the slot's core info,
        /// then sets the anchored position, which is applied after reparenting and so is relative
        /// to the new parent.
        /// </summary>
        public void SetCharacterInfo( int i_Index, CHomeCharaCoreInfo i_CoreInfo, Vector2 i_AnchorePos)
        {
            i_CoreInfo.m_TogetherRT.SetParent(m_Character[i_Index].m_RootObj.transform);
            m_Character[i_Index].m_CoreChr = i_CoreInfo;

            // キャラクターの位置設定
            m_Character[i_Index].m_CoreChr.m_TogetherRT.anchoredPosition = i_AnchorePos;
        }
    }

    // 配置転換格納用クラス
    public class CHomePartyArrangementData
    {
        public RectTransform m_MovingRT = null;
        public RectTransform m_HitingRT = null;
        public GameObject m_MovingOrgParentObject = null;
        public int m_MovingIndex = 0;
        public Vector2 m_MovingStartPos = new Vector2(0.0f, 0.0f);
        public Vector2 m_AnchoredPos = new Vector2(0.0f, 0.0f);
        public int m_HitIndex = 0;

        /// <summary>
        /// Seven entries, one per formation slot; the m_PosMove elements are null until assigned.
        /// </summary>
        public SelbeDex.CPos2Move[] m_PosMove = new SelbeDex.CPos2Move[7];
        public Vector2[] m_InitPos = new Vector2[7];

        public bool m_bAlignmentAction = false;
        public bool m_bChangeAction = false;
    }
    #endregion
}
