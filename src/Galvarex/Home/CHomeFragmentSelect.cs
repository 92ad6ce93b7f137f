/*
 * Lets the player pick fragments for one target character, either for a party slot or for a
 * support party. The static SceneSettingParty or SceneSettingSupport call stores its settings in
 * static fields, clears the previous result and adds the FragmentSelect sub mode; Start later
 * reads those statics. Start builds one entry per owned fragment, filters and sorts them, and a
 * coroutine rebuilds the icon list whenever m_IconLoadUpdate is raised, yielding a frame after
 * every 10 ms of work. A tap either selects or releases a fragment (up to m_SelectMax) or, in
 * bundle-lock mode, toggles its lock flag; lock changes are sent to the server while the screen
 * closes. The result stays readable in the static m_SelectInfo and m_DecisionProcess.
 */
namespace Galvarex.Home
{
    using DG.Tweening;
    using Galvarex;
    using Galvarex.Battle;
    using Galvarex.Game;
    using Galvarex.Home;
    using Galvarex.MD;
    using Galvarex.Network;
    using Obdanor.Feature;
    using SelbeDex;
    using static SelbeDex.UtDefine;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Only one instance is kept at a time, and it can be reached through m_Instance. As an
    /// ISortAndFilterHandler it receives OnChangeSort and OnChangeFilter from m_SortAndFilter, and
    /// each of these rebuilds the icon list.
    /// </summary>
    public class CHomeFragmentSelect : CAssetBundleCollectorMonoBehaviour, ISortAndFilterHandler
    {
        /// <summary>
        /// Every button on this screen is registered here under a string key, and _PushButton and
        /// _OnLongPressButton switch on that key. All list icons share FragmentIconBtnKey and are
        /// told apart by the CFragmentInfo attached as the button's param object.
        /// </summary>
        public Obdanor.Feature.CButtonCtr m_BtnCtr = new Obdanor.Feature.CButtonCtr();

        /// <summary>
        /// Awake sets this, and OnDestroy clears it only for the same object. When it is null, the
        /// static SetNetworkRequest and SetTutorial wrappers do nothing.
        /// </summary>
        public static CHomeFragmentSelect m_Instance;

        private const string BackBtnKey = "BackBtnKey";
        private const string TargetCharacterBtnKey = "TargetCharacterBtnKey";
        private const string TargetFragmentBtnKey = "TargetFragmentBtnKey";
        private const string OkBtnKey = "OkBtnKey";
        private const string CancelBtnKey = "CancelBtnKey";
        private const string SortBtnKey = "SortBtnKey";
        private const string FilterBtnKey = "FilterBtnKey";
        private const string AscDesBtnKey = "AscDesBtnKey";
        private const string AllLockBtnKey = "AllLockBtnKey";
        private const string RemoveBtnKey = "RemoveBtnKey";
        /// <summary>
        /// All fragment icons are registered under this one key, so m_BtnCtr.GetButton cannot reach
        /// a single icon; the icons are reached through CFragmentInfo.m_IconButton instead.
        /// </summary>
        private const string FragmentIconBtnKey = "FragmentIconBtnKey";

        /// <summary>
        /// Holds the fragments whose lock flag differs from its value when the list was built.
        /// SwitchLock adds an entry on the first toggle and removes it on the second, so toggling
        /// twice leaves nothing to send.
        /// </summary>
        public List<CFragmentInfo> m_LockChangeList = new List<CFragmentInfo>();

        [SerializeField]
        private Transform m_BgCanvas;
        [SerializeField]
        private Transform m_BaseCanvas;
        [SerializeField]
        private Transform m_SafeArea;
        [SerializeField]
        private Transform m_DialogCanvas;
        private GameObject m_BgObj;
        /// <summary>
        /// This is the root of the loaded Fragment_Select_List prefab, and every Find path below is
        /// relative to it. Start assigns it before any lookup, and _InitSortSettings, SetStatus and
        /// the icon loader all depend on it.
        /// </summary>
        public Transform m_FragmentSelectListTrans;
        private GameObject m_BackBtnObj;

        /// <summary>
        /// This is the left-hand icon of the fragment already fitted to the target character. It is
        /// hidden when the target possession ID is empty.
        /// </summary>
        private Transform m_TargetFragmentTrans;
        /// <summary>
        /// Stays null when there is no target fragment or its possession ID no longer resolves. The
        /// icon loader skips the matching entry so that it is not listed twice.
        /// </summary>
        private CFragments.CParameter m_TargetFragmentsParam;
        private GameObject m_TargetFragmentLockObj;
        private Transform m_TargetCharaTrans;
        private CCharacters.CParameter m_TragetCharacterParam;

        /// <summary>
        /// These are found only in Party mode. SetCost returns before touching them in Support
        /// mode.
        /// </summary>
        private TextMeshProUGUI m_CostTmp;
        private TextMeshProUGUI m_CostOverTmp;

        public bool m_bInitEnd;
        public CFragmentInfo[] m_FragmentInfo;
        public List<CFragmentInfo> m_FilteredList;
        /// <summary>
        /// Mirrors the switch state of the all-lock button. While it is true, a tap on an icon
        /// toggles the lock instead of selecting.
        /// </summary>
        public bool m_bBundleLock;

        /// <summary>
        /// Static, and not cleared in OnDestroy, so the picks stay readable after this object is
        /// gone. Each SceneSetting call clears it, and so do sort and filter changes.
        /// </summary>
        public static List<CSelectInfo> m_SelectInfo = new List<CSelectInfo>();

        private bool m_bTutorial;

        private static Type m_Type;
        private static bool m_bFixedParty;
        private static int m_DrawPriority;
        /// <summary>
        /// This is the largest number of picks allowed. A value of 1 changes the behaviour: Cancel
        /// is hidden, a new tap replaces the pick, and SetCost counts the cost difference against
        /// the current target.
        /// </summary>
        private static int m_SelectMax;
        public static string m_TargetFragmentProssID;
        public static string m_TargetCharaProssID;
        /// <summary>
        /// Reset to an empty string by both SceneSetting calls. Set to "back", "ok" or "remove"
        /// just before the sub mode is deleted, so it records how the screen was left.
        /// </summary>
        public static string m_DecisionProcess;
        /// <summary>
        /// Invoked at the end of _BackCoroutine, after the lock request has finished. It may be
        /// null, because the parameter defaults to null.
        /// </summary>
        private static CHomeMode.ModeChangeCallBack m_ModeBackCallBack;

        /// <summary>
        /// Created in _InitSortSettings. It holds the current sort mode, order and filter flags
        /// read by _GetFileteredList and the icon loader, and OnDestroy calls SaveSettings on it.
        /// </summary>
        public CSortAndFilterSupport m_SortAndFilter;
        /// <summary>
        /// Acts as a one-shot trigger for _FragmentIconLoadCoroutineMainLoop. Setting it true
        /// starts a rebuild, or aborts the rebuild in progress and starts over.
        /// </summary>
        private bool m_IconLoadUpdate;

        public CHomeFragmentSelect()
        {
        }
        /// <summary>
        /// Must run before the sub mode's Start, since Start reads every static set here. The
        /// previous selection and decision are cleared before AddSubMode, so no result from an
        /// earlier visit leaks into this one.
        /// </summary>
        public static void SceneSettingParty(int i_Priority, bool i_bFixedParty, string i_NowTragetFragmentProssID, string i_TragetCharaProssID, int i_SelectMax, CHomeMode.ModeChangeCallBack i_ModeBackCallBack = null)
        {
            m_Type = Type.Party;
            m_bFixedParty = i_bFixedParty;
            m_DrawPriority = i_Priority;
            m_TargetFragmentProssID = i_NowTragetFragmentProssID;
            m_TargetCharaProssID = i_TragetCharaProssID;
            m_SelectMax = i_SelectMax;
            m_ModeBackCallBack = i_ModeBackCallBack;

            m_SelectInfo.Clear();
            m_DecisionProcess = "";

            CHomeMode.AddSubMode(CHomeMode.EMode.FragmentSelect);
        }

        /// <summary>
        /// Support mode never uses the fixed party, so m_bFixedParty is forced false. With
        /// Type.Support, SetCost returns early, the cost block is hidden, and IsOrganization always
        /// returns false.
        /// </summary>
        public static void SceneSettingSupport(int i_Priority, string i_NowTragetFragmentProssID, string i_TragetCharaProssID, int i_SelectMax, CHomeMode.ModeChangeCallBack i_ModeBackCallBack = null)
        {
            m_Type = Type.Support;
            m_bFixedParty = false;
            m_DrawPriority = i_Priority;
            m_TargetFragmentProssID = i_NowTragetFragmentProssID;
            m_TargetCharaProssID = i_TragetCharaProssID;
            m_SelectMax = i_SelectMax;
            m_ModeBackCallBack = i_ModeBackCallBack;

            m_SelectInfo.Clear();
            m_DecisionProcess = "";

            CHomeMode.AddSubMode(CHomeMode.EMode.FragmentSelect);
        }

        /// <summary>
        /// With no live instance the null-conditional yields null, which in a Unity coroutine only
        /// waits one frame.
        /// </summary>
        public static IEnumerator SetNetworkRequest()
        {
            yield return m_Instance?._SetNetworkRequest();
        }

        /// <summary>
        /// Splits the pending lock changes by each fragment's current flag: 0 goes to the unlock
        /// list, anything else to the lock list. For example, a fragment toggled from unlocked to
        /// locked has flag 1 and is sent as a lock. Nothing is requested when the list is empty.
        /// </summary>
        private IEnumerator _SetNetworkRequest()
        {
            List<string> lock_poss_id = new List<string>();
            List<string> unlock_poss_id = new List<string>();
            foreach (CHomeFragmentSelect.CFragmentInfo info in m_LockChangeList)
            {
                if (info.m_Param.m_PrtcFlag == 0)
                {
                    unlock_poss_id.Add(info.m_Param.m_PossessionID);
                }
                else
                {
                    lock_poss_id.Add(info.m_Param.m_PossessionID);
                }
            }
            if (0 < m_LockChangeList.Count)
            {
                // Waits for any request already in flight, so that this one is not issued while
                // another is still connecting.
                yield return new WaitWhile(() => { return CNetworkRequest.isStatusConnecting; });

                CNetworkRequest.ReqApiFragmentProtect(lock_poss_id.ToArray(), unlock_poss_id.ToArray());

                // Waits for this request to finish, so the caller that yields on this coroutine
                // resumes only after the server has answered.
                yield return new WaitWhile(() => { return CNetworkRequest.isStatusConnecting; });
            }
        }

        /// <summary>
        /// A second instance removes only its own component with Destroy(this), not its GameObject,
        /// and leaves the registered instance in place.
        /// </summary>
        private void Awake()
        {
            if (m_Instance != null)
            {
                Destroy(this);
                return;
            }
            m_Instance = this;
        }

        /// <summary>
        /// 終了処理.
        /// </summary>
        private void OnDestroy()
        {
            base.OnDestroy();

            // ソート設定一時保存.
            m_SortAndFilter.SaveSettings();

            // The check makes sure that destroying some other instance never clears the registered
            // one.
            if (m_Instance == this)
            {
                m_Instance = null;
            }

            // Runs a forced collection and unloads unused assets after the screen closes, to free
            // the icon sprites and bundles this screen loaded.
            GC.Collect();
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// ソートの初期設定.
        /// </summary>
        private void _InitSortSettings()
        {
            // The sort, filter and appearance dialogs ship inside the list prefab. They are
            // reparented to m_DialogCanvas, which Start sets to Dialog priority, so they draw
            // above the list. Start must have loaded the prefab already, and this must run before
            // _GetFileteredList, which reads the settings held by m_SortAndFilter.
            Transform sort_dialog_trans = m_FragmentSelectListTrans.Find("Window_Dialog_Sort");
            sort_dialog_trans.SetParent(m_DialogCanvas);

            Transform filter_dialog_trans = m_FragmentSelectListTrans.Find("Window_Dialog_Filter");
            filter_dialog_trans.SetParent(m_DialogCanvas);

            Transform appearance_dialog_trans = m_FragmentSelectListTrans.Find("Window_Dialog_Appearance_Title");
            appearance_dialog_trans.SetParent(m_DialogCanvas);

            m_SortAndFilter = new CSortAndFilterSupport(m_BtnCtr, this);

            // Connects the sort dialog to the header's sort button and its large-to-small order
            // button; the fragment-setting usage picks the sort choices.
            m_SortAndFilter.SetSortComponent(CSortDialog.Usage.FragmentSetting,
                sort_dialog_trans.gameObject.AddComponent<CSortDialog>(),
                m_FragmentSelectListTrans.Find("Header_Title_Fragment_Select_v/Content_Btn_Header/Btn_Sort"),
                m_FragmentSelectListTrans.Find("Header_Title_Fragment_Select_v/Content_Btn_Header/Btn_Large_to_Small"));

            // Connects the filter dialog and the opus appearance dialog to the header's filter
            // button.
            m_SortAndFilter.SetFilterComponent(
                CFilterDialog.TYPE.FRAGMENT_PARTYSETTING,
                filter_dialog_trans.gameObject.AddComponent<CFilterDialog>(),
                appearance_dialog_trans.gameObject.AddComponent<COpusFilterDialog>(),
                m_FragmentSelectListTrans.Find("Header_Title_Fragment_Select_v/Content_Btn_Header/Btn_Filter"));
        }

        /// <summary>
        /// 初期化.
        /// </summary>
        private void Start()
        {
            // The order matters here. The statics from SceneSetting set the canvas priority and
            // the targets, the list prefab is loaded before any Find, m_BtnCtr is initialised
            // before buttons are added, and m_FragmentInfo is built before filtering. The sort
            // settings exist before the first filtered list, and the loader flag is raised before
            // its coroutine starts.
            Transform trans = null;

            // Canvas Priority.
            CCanvasOrder.SetPriority(m_BgCanvas, m_DrawPriority);
            // The base canvas draws one step above the background, and the dialog canvas's parent
            // Canvas is raised to Dialog priority.
            CCanvasOrder.SetPriority(m_BaseCanvas, m_DrawPriority + 1);
            CCanvasOrder.SetPriority(m_DialogCanvas.gameObject.GetComponentInParent<Canvas>(), CCanvasOrder.EPriority.Dialog);

            // BGカバーオブジェクトを生成
            m_BgObj = CResource.LoadPrefab("BG_Filter.prefab", "BG_Filter", m_BgCanvas, UtDefine.EAssetBundleType.UI_Common);
            // Tints the shared background filter image white for this screen.
            m_BgObj.GetComponent<Image>().color = Color.white;

            m_FragmentSelectListTrans = SelbeDex.CResource.LoadPrefab("BattlePreparation/Fragment_Select_List.prefab", "Fragment_Select_List", m_SafeArea, UtDefine.EAssetBundleType.UI_Battle).transform;

            // 戻るボタン.
            m_BackBtnObj = m_FragmentSelectListTrans.Find("Header_Title_Fragment_Select_v/Btn_Back_Horizontal").gameObject;

            // ホームへボタンは無効にする.
            m_FragmentSelectListTrans.Find("Header_Title_Fragment_Select_v/Btn_Menu").gameObject.SetActive(false);

            // 任意のフラグメント
            m_TargetFragmentTrans = m_FragmentSelectListTrans.transform.Find("Contents/Left/Base/Fragment/Icon_Fragment_232x232_Var_Set");
            // UpdateLockIcon shows or hides this each frame from the target fragment's lock flag.
            m_TargetFragmentLockObj = m_TargetFragmentTrans.transform.Find("Object/Icon_Lock").gameObject;

            // 任意のキャラ
            m_TargetCharaTrans = m_FragmentSelectListTrans.transform.Find("Contents/Left/Base/Icon_Chara_232x232_Var_Set");
            // This may be null when the possession ID does not resolve, and
            // LoadTargetCharacterIcon skips the icon in that case.
            m_TragetCharacterParam = CCharacters.Get_ByPossID(m_TargetCharaProssID);
            LoadTargetCharacterIcon();

            trans = m_FragmentSelectListTrans.transform.Find("Contents/Left/Base/Fragment/Icon_Blank_232x232_Variant_Select");
            // The blank placeholder slot stays visible but does not react to clicks.
            trans.GetComponent<Button>().enabled = false;

            // Must run before any AddButton call below.
            m_BtnCtr.Initialize(m_BaseCanvas.GetComponent<RectTransform>());

            CButton btn = null;

            trans = m_FragmentSelectListTrans.transform.Find("Header_Title_Fragment_Select_v/Btn_Back_Horizontal");
            btn = m_BtnCtr.AddButton(BackBtnKey, trans.gameObject, _PushButton);
            // The hardware back key follows the same path as the Back button, except that it does
            // nothing once SetTutorial has been called.
            btn.SetAndroidBackKey(() =>
            {
                if (m_bTutorial == false)
                {
                    _OnBack();
                }
            });


            // The target character and target fragment only react to a long press, which opens
            // their detail view.
            m_BtnCtr.AddButton(TargetCharacterBtnKey, m_TargetCharaTrans.gameObject, null, null, null, null, _OnLongPressButton, null);
            m_BtnCtr.AddButton(TargetFragmentBtnKey, m_TargetFragmentTrans.gameObject, null, null, null, null, _OnLongPressButton, null);

            trans = m_FragmentSelectListTrans.transform.Find("Contents/Right/Btn/Btn_Set_Ok");
            btn = m_BtnCtr.AddButton(OkBtnKey, trans.gameObject, _PushButton);
            // OK and Cancel start disabled. The icon tap handler enables them once at least one
            // fragment is picked.
            btn.Interactable(false);

            trans = m_FragmentSelectListTrans.transform.Find("Contents/Right/Btn/Btn_Set_Cancel");
            btn = m_BtnCtr.AddButton(CancelBtnKey, trans.gameObject, _PushButton);
            btn.Interactable(false);
            // With a single pick allowed, a new tap replaces the old one, so the Cancel button is
            // hidden.
            if (m_SelectMax == 1)
            {
                trans.gameObject.SetActive(false);
            }


            trans = m_FragmentSelectListTrans.transform.Find("Contents/Right/Scroll View/Viewport/Content/Btn_Remove");
            btn = m_BtnCtr.AddButton(RemoveBtnKey, trans.gameObject, _PushButton);
            // An empty target ID means no fragment is fitted yet, so there is nothing to remove.
            if (m_TargetFragmentProssID == "")
            {
                btn.Interactable(false);
            }

            trans = m_FragmentSelectListTrans.transform.Find("Header_Title_Fragment_Select_v/Content_Btn_Header/Btn_Lock");
            btn = m_BtnCtr.AddButton(AllLockBtnKey, trans.gameObject, _PushButton);
            // The Switch form makes the button keep an on/off state, which _PushButton reads as
            // m_bButtonSwitch.
            btn.SetAnimeForm(CButton.EAnimeForm.Switch);

            // パーティー設定_フラグメント所持一覧_所持パラメータを格納
            m_FragmentInfo = new CFragmentInfo[CFragments.m_ListParam.Count];
            // Creates one entry per owned fragment, in the order of CFragments.m_ListParam.
            // SetSortParams runs on each entry before the first sort.
            for (int ii = 0; ii < CFragments.m_ListParam.Count; ii++)
            {
                m_FragmentInfo[ii] = new CFragmentInfo();
                m_FragmentInfo[ii].m_Param = CFragments.m_ListParam[ii];
                m_FragmentInfo[ii].m_bDraw = true;
                m_FragmentInfo[ii].SetSortParams();
            }

            // Needs m_FragmentSelectListTrans, because it ends with SetStatus filling the left
            // stat panel.
            SetTargetFragment(m_TargetFragmentProssID);

            // Party mode shows the running cost against the player's m_PartyCost, for example
            // "/30". Support mode hides the whole cost block.
            if (m_Type == Type.Party)
            {
                trans = m_FragmentSelectListTrans.Find("Contents/Right/Btn/Total_Cost/Txt_Max_Num");
                trans.GetComponent<TextMeshProUGUI>().text = string.Format("/{0}", CGameWork.m_PlayerData.m_PartyCost);

                trans = m_FragmentSelectListTrans.Find("Contents/Right/Btn/Total_Cost/Txt_Now_Num");
                m_CostTmp = trans.GetComponent<TextMeshProUGUI>();

                trans = m_FragmentSelectListTrans.Find("Contents/Right/Btn/Total_Cost/Txt_Now_Num_Over");
                m_CostOverTmp = trans.GetComponent<TextMeshProUGUI>();
            }
            else
            {
                m_FragmentSelectListTrans.Find("Contents/Right/Btn/Total_Cost").gameObject.SetActive(false);
            }

            _InitSortSettings();

            // The first filtered list uses the settings that m_SortAndFilter just loaded.
            m_FilteredList = _GetFileteredList();

            // Raising the flag before starting the coroutine makes its first wait pass at once, so
            // the icons are built on the coroutine's first run.
            m_IconLoadUpdate = true;
            StartCoroutine(_FragmentIconLoadCoroutineMainLoop());

            // Set last, so that a true value means every reference above has been assigned.
            m_bInitEnd = true;
        }

        /// <summary>
        /// Update is called once per frame
        /// </summary>
        private void Update()
        {
            // The button controller, the character reference check, the lock icons and the cost
            // total are refreshed every frame, so changes made elsewhere (for example lock flags
            // or party data) show without an explicit refresh.
            m_BtnCtr.Update();
            Update_ReferenceChange();
            UpdateLockIcon();
            SetCost();
        }

        private void Update_ReferenceChange()
        {

            // Looks up the character again by its possession ID. A different object, compared by
            // reference, means the character data was replaced, so the cached parameter is swapped
            // and the icon is redrawn.
            CCharacters.CParameter param = CCharacters.Get_ByPossID(m_TragetCharacterParam.m_PossessionID);
            if (m_TragetCharacterParam != param)
            {
                m_TragetCharacterParam = param;
                LoadTargetCharacterIcon();
            }
        }

        private void LoadTargetCharacterIcon()
        {
            // The character's illustration bundle is opened before the icon changes, so the icon
            // change can find its image.
            if (m_TragetCharacterParam != null)
            {
                OpenCharacterImageAssetBundle(m_TragetCharacterParam, CGameDefine.ECharaAssetBundle.Illust);
                CIconUtility.ChangeCharaIcon(m_TargetCharaTrans, m_TragetCharacterParam, false, false);
            }
        }

        private void SetTargetFragment(string i_FragmentPossID)
        {

            // Cleared first, so an unknown or empty ID leaves no stale target behind for the
            // loader's skip check or for UpdateLockIcon.
            m_TargetFragmentsParam = null;
            // An empty ID hides the target icon and shows the character's base stats with zero
            // bonuses.
            if (i_FragmentPossID == "")
            {
                m_TargetFragmentTrans.gameObject.SetActive(false);
                SetStatus(null);
                return;
            }
            m_TargetFragmentTrans.gameObject.SetActive(true);

            m_TargetFragmentsParam = CFragments.Get_ByPossID(i_FragmentPossID);
            if (m_TargetFragmentsParam != null)
            {
                DFragmentData frgm_data = DFragment.GetData(m_TargetFragmentsParam.m_ID);
                if (frgm_data != null)
                {
                    OpenFragmentImageAssetBundle(frgm_data);
                    // A non-zero protect flag is passed so the icon is drawn with its lock.
                    CIconUtility.ChangeFragmentIcon(m_TargetFragmentTrans, frgm_data, false, m_TargetFragmentsParam.m_PrtcFlag != 0, false);

                    {
                        // Shows "COST n", taking n from the rarity table for the fragment's
                        // rarity, for example "COST 4". It is skipped when the text object or the
                        // rarity entry is missing.
                        Transform txt_cost_trans = m_TargetFragmentTrans.Find("Object/Text_Cost");
                        if (txt_cost_trans)
                        {
                            if (txt_cost_trans.gameObject.activeSelf == false)
                            {
                                txt_cost_trans.gameObject.SetActive(true);
                            }

                            TextMeshProUGUI tmp = txt_cost_trans.GetComponent<TextMeshProUGUI>();
                            DFragmentRarityData rarity = DFragmentRarity.GetData(frgm_data.m_sRarity);
                            if (tmp && rarity != null)
                            {
                                tmp.text = string.Format("COST {0}", rarity.m_iCost);
                            }
                        }
                    }
                }
            }
            SetStatus(m_TargetFragmentsParam);
        }

        private void SetIconFragment(CFragmentInfo i_FragmentInfo)
        {
            // Turns on the "set" badge when this fragment is already fitted somewhere in the
            // current normal party, fixed party or support party. It only ever switches the badge
            // on and never hides it.
            if (m_Type == Type.Party)
            {
                if (m_bFixedParty == false)
                {
                    CPartyData party_data = CGameWork.m_PartyData[CGameWork.m_PartyNo];

                    for (int i = 0; i < party_data.m_Formation.Length; i++)
                    {
                        if (party_data.m_Formation[i].m_FrgPossID == i_FragmentInfo.m_Param.m_PossessionID)
                        {
                            i_FragmentInfo.m_IconRootTrans.Find("Object/Text_Status_Set").gameObject.SetActive(true);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < CFixedParty.m_Info.m_Formation.Length; i++)
                    {
                        CFixedParty.CFormation formation = CFixedParty.m_Info.m_Formation[i];
                        if (formation.m_Parameter.m_Fragment != null)
                        {
                            if (formation.m_Parameter.m_Fragment.m_PossessionID == i_FragmentInfo.m_Param.m_PossessionID)
                            {
                                i_FragmentInfo.m_IconRootTrans.Find("Object/Text_Status_Set").gameObject.SetActive(true);
                            }
                        }
                    }
                }
            }
            else if (m_Type == Type.Support)
            {
                // Support slots without a fragment are skipped before their possession ID is
                // compared.
                foreach (CHomeSupportSet.CParty.CFormation formation in CHomeSupportSet.m_Party[CHomeSupportSet.m_PartyNo].m_Formation)
                {
                    if (formation.m_Person.m_Fragment == null) continue;
                    if (formation.m_Person.m_Fragment.m_PossessionID == i_FragmentInfo.m_Param.m_PossessionID)
                    {
                        i_FragmentInfo.m_IconRootTrans.Find("Object/Text_Status_Set").gameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// アイコン選択を追加.
        /// </summary>
        private void AddIconSelect(CFragmentInfo i_FragmentInfo)
        {
            // A null entry is ignored, so nothing is added to m_SelectInfo.
            if (i_FragmentInfo == null) return;

            // ボタンのアニメーションを選択中に変更する
            i_FragmentInfo.m_IconButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Selected);
            // All four button states are mapped to the Selected clip, so the icon stays
            // highlighted whether it is idle, pressed or hovered.
            i_FragmentInfo.m_IconButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Selected, CBtnAnimeData.EAnimeType.Selected);
            i_FragmentInfo.m_IconButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Pressed, CBtnAnimeData.EAnimeType.Selected);
            i_FragmentInfo.m_IconButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Highlighted, CBtnAnimeData.EAnimeType.Selected);

            // 選択リストに追加
            CSelectInfo select_info = new CSelectInfo();
            // Each pick is stored both by reference and by possession ID. IsAlreadySelect matches
            // on the ID, while ReleaseIconSelect matches on the reference.
            select_info.m_FragmentInfo = i_FragmentInfo;
            select_info.m_FragmentPossID = i_FragmentInfo.m_Param.m_PossessionID;
            select_info.m_CounterBatchObj = i_FragmentInfo.m_IconRootTrans.Find("Object/Badge_Select_Num").gameObject;
            select_info.m_CounterBatchText = i_FragmentInfo.m_IconRootTrans.Find("Object/Badge_Select_Num/Text_Num").GetComponent<TextMeshProUGUI>();
            m_SelectInfo.Add(select_info);

            BadchDrawReset();
        }

        /// <summary>
        /// アイコン選択を解放.
        /// </summary>
        private void ReleaseIconSelect(CFragmentInfo i_FragmentInfo)
        {
            // Looks up the pick by its CFragmentInfo reference and does nothing if that fragment
            // is not selected. Each state gets its own clip back, the counter badge is hidden, and
            // the entry is removed.
            CSelectInfo select_info = m_SelectInfo.Find(a => a.m_FragmentInfo == i_FragmentInfo);
            if (select_info != null)
            {
                // ボタンのアニメーションを通常に戻す
                select_info.m_FragmentInfo.m_IconButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal, CBtnAnimeData.EAnimeType.Normal);
                select_info.m_FragmentInfo.m_IconButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Selected, CBtnAnimeData.EAnimeType.Selected);
                select_info.m_FragmentInfo.m_IconButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Pressed, CBtnAnimeData.EAnimeType.Pressed);
                select_info.m_FragmentInfo.m_IconButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Highlighted, CBtnAnimeData.EAnimeType.Highlighted);

                if (select_info.m_CounterBatchObj.activeSelf)
                {
                    select_info.m_CounterBatchObj.SetActive(false);
                }
                m_SelectInfo.Remove(select_info);

                BadchDrawReset();
            }
        }

        /// <summary>
        /// 全てのアイコン選択を解放.
        /// </summary>
        private void AllReleaseIconSelect()
        {
            // Always releases the first entry. ReleaseIconSelect removes exactly that entry, so
            // the count drops by one on each pass until the list is empty.
            while (m_SelectInfo.Count != 0)
            {
                ReleaseIconSelect(m_SelectInfo[0].m_FragmentInfo);
            }
        }

        /// <summary>.
        /// すでに選ばれているか.
        /// </summary>
        private bool IsAlreadySelect(string i_PossID)
        {
            // Compares by possession ID, so the check still works for an entry whose icon object
            // has since been rebuilt.
            return (m_SelectInfo.Find(a => a.m_FragmentPossID == i_PossID) != null);
        }

        private void BadchDrawReset()
        {
        }

        /// <summary>
        /// プレイヤーはパーテイに編成中.
        /// </summary>
        private bool IsOrganization(CFragments.CParameter i_FragParam)
        {
            // Returns true when the fragment's possession ID is fitted in any slot of the current
            // normal party or fixed party. In Support mode it always returns false.
            if (m_Type == Type.Party)
            {
                if (m_bFixedParty == false)
                {
                    CPartyData party_data = CGameWork.m_PartyData[CGameWork.m_PartyNo];

                    for (int i = 0; i < party_data.m_Formation.Length; i++)
                    {
                        if (party_data.m_Formation[i].m_FrgPossID == i_FragParam.m_PossessionID)
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < CFixedParty.m_Info.m_Formation.Length; i++)
                    {
                        CFixedParty.CFormation formation = CFixedParty.m_Info.m_Formation[i];
                        if (formation.m_Parameter.m_Fragment != null)
                        {
                            if (formation.m_Parameter.m_Fragment.m_PossessionID == i_FragParam.m_PossessionID)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// コスト.
        /// </summary>
        private void SetCost()
        {
            // Support mode has no cost labels, so nothing is computed there.
            if(m_Type == Type.Support)
            {
                return;
            }

            // Sums the cost of the current party first, then adds the picks. The loop reads slots
            // 0 to 6 of the formation.
            int now_cost = 0;

            // パーティ.
            for (int i = 0; i < 7; i++)
            {
                // A slot counts its character cost and, only if it has a character, its fragment
                // cost as well. In a fixed party, slots of frame type FIX_FRAME_ADD_CHARA add
                // nothing.
                CCharacters.CParameter chara_param = null;
                CFragments.CParameter frgm_param = null;
                if (m_bFixedParty == false)
                {
                    int party_no = CGameWork.m_PartyNo;
                    CPartyData.CFormation org = CGameWork.m_PartyData[party_no].m_Formation[i];
                    chara_param = CCharacters.Get_ByPossID(org.m_ChrPossID);
                    frgm_param = CFragments.Get_ByPossID(org.m_FrgPossID);
                }
                else
                {
                    chara_param = CFixedParty.m_Info.m_Formation[i].m_Parameter.m_Character;
                    frgm_param = CFixedParty.m_Info.m_Formation[i].m_Parameter.m_Fragment;
                }

                if (chara_param != null)
                {
                    if (m_bFixedParty == false)
                    {
                        now_cost += chara_param.m_RarityData.m_iCharaCost;
                    }
                    else
                    {
                        if (CFixedParty.m_Info.m_Formation[i].m_FrameType != DQuestDefine.FIX_FRAME_ADD_CHARA)
                        {
                            now_cost += chara_param.m_RarityData.m_iCharaCost;
                        }
                    }
                    if (frgm_param != null)
                    {
                        if (m_bFixedParty == false)
                        {
                            now_cost += frgm_param.m_RarityData.m_iCost;
                        }
                        else
                        {
                            if (CFixedParty.m_Info.m_Formation[i].m_FrameType != DQuestDefine.FIX_FRAME_ADD_CHARA)
                            {
                                now_cost += frgm_param.m_RarityData.m_iCost;
                            }
                        }
                    }
                }
            }

            CFragments.CParameter param;
            foreach (CSelectInfo select in m_SelectInfo)
            {
                param = CFragments.Get_ByPossID(select.m_FragmentPossID);
                if (param != null)
                {
                    // A pick already in the party is skipped, since the party loop already counted
                    // that item.
                    if (IsOrganization(param))
                    {
                        continue;
                    }
                    // With a single pick, the pick replaces the target fragment. Only the
                    // difference is added, because the target's own cost was already counted in
                    // the party loop.
                    if (m_SelectMax == 1)
                    {
                        // 差し替えの場合.
                        if (string.IsNullOrEmpty(m_TargetFragmentProssID))
                        {
                            // フラグメント未編成の場合.
                            now_cost += param.m_RarityData.m_iCost;
                        }
                        else
                        {
                            // フラグメント交換の場合.
                            CFragments.CParameter nowfrgm_param = CFragments.Get_ByPossID(m_TargetFragmentProssID);
                            // For example, a party total of 20 that includes a target of cost 3,
                            // plus a pick of cost 5, gives 20 + (5 − 3) = 22. If the target ID no
                            // longer resolves, the full cost of 5 is added instead.
                            if(nowfrgm_param == null)
                            {
                                now_cost += param.m_RarityData.m_iCost;
                            }
                            else
                            {
                                now_cost += param.m_RarityData.m_iCost - nowfrgm_param.m_RarityData.m_iCost;
                            }
                        }
                    }
                    else
                    {
                        // 差し替えでない場合.
                        now_cost += param.m_RarityData.m_iCost;
                    }
                }
            }

            // Both labels get the same number, and only one of them is visible at a time. The over
            // label is shown only when the total is strictly greater than m_PartyCost, so a total
            // of 30 against a cap of 30 still uses the normal label.
            m_CostTmp.text = string.Format("{0}", now_cost);
            m_CostOverTmp.text = string.Format("{0}", now_cost);
            if (now_cost > CGameWork.m_PlayerData.m_PartyCost)
            {
                if (m_CostTmp.gameObject.activeSelf)
                {
                    m_CostTmp.gameObject.SetActive(false);
                }
                if (!m_CostOverTmp.gameObject.activeSelf)
                {
                    m_CostOverTmp.gameObject.SetActive(true);
                }
            }
            else
            {
                if (!m_CostTmp.gameObject.activeSelf)
                {
                    m_CostTmp.gameObject.SetActive(true);
                }
                if (m_CostOverTmp.gameObject.activeSelf)
                {
                    m_CostOverTmp.gameObject.SetActive(false);
                }
            }
        }
        /// <summary>
        /// パラメータ.
        /// </summary>
        private void SetStatus(CFragments.CParameter i_FragParam)
        {
            // Fills the left panel for the target character. Each total is the current max plus
            // the enhancement, and HP also adds intimacy. Each bonus shows the given fragment's
            // value in yellow, or "(+0)" when i_FragParam is null.
            CCharacters.CParameter CharaParam = CCharacters.Get_ByPossID(m_TargetCharaProssID);

            // 基礎ステータス.
            Transform chara_stats_trans = m_FragmentSelectListTrans.Find("Contents/Left/Base/Content_Paramater");
            chara_stats_trans.Find("Paramater_1/Cost/Paramater/Num_Total"  ).GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumber(                             CharaParam.m_RarityData.m_iCharaCost)        ;
            chara_stats_trans.Find("Paramater_1/Cost/Paramater/Num_Bonus"  ).GetComponent<TextMeshProUGUI>().text = "<color=#FDE247>(+" + SelbeDex.CString.ChangeCommaNumber(i_FragParam == null ?           0 : i_FragParam.m_Cost) + ")</color>";
            chara_stats_trans.Find("Paramater_1/HP/Paramater/Num_Total"    ).GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumber(CharaParam.m_CurrentHpMax    + CharaParam.m_EnhancedHp     + CharaParam.m_IntimacyHp    );
            chara_stats_trans.Find("Paramater_1/HP/Paramater/Num_Bonus"    ).GetComponent<TextMeshProUGUI>().text = "<color=#FDE247>(+" + SelbeDex.CString.ChangeCommaNumber(i_FragParam == null ?           0 : i_FragParam.m_Hp  ) + ")</color>";
            chara_stats_trans.Find("Paramater_2/Physical_Atk/Paramater/Num_Total" ).GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumber(CharaParam.m_CurrentPhyAtkMax + CharaParam.m_EnhancedPhyAtk             );
            chara_stats_trans.Find("Paramater_2/Physical_Atk/Paramater/Num_Bonus" ).GetComponent<TextMeshProUGUI>().text = "<color=#FDE247>(+" + SelbeDex.CString.ChangeCommaNumber(i_FragParam == null ?           0 : i_FragParam.m_PhyAtk    ) + ")</color>";
            chara_stats_trans.Find("Paramater_2/Physical_Def/Paramater/Num_Total" ).GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumber(CharaParam.m_CurrentPhyDefMax + CharaParam.m_EnhancedPhyDef             );
            chara_stats_trans.Find("Paramater_2/Physical_Def/Paramater/Num_Bonus" ).GetComponent<TextMeshProUGUI>().text = "<color=#FDE247>(+" + SelbeDex.CString.ChangeCommaNumber(i_FragParam == null ?           0 : i_FragParam.m_PhyDef    ) + ")</color>";
            chara_stats_trans.Find("Paramater_3/Special_Atk/Paramater/Num_Total").GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumber(CharaParam.m_CurrentSpeAtkMax + CharaParam.m_EnhancedSpeAtk             );
            chara_stats_trans.Find("Paramater_3/Special_Atk/Paramater/Num_Bonus").GetComponent<TextMeshProUGUI>().text = "<color=#FDE247>(+" + SelbeDex.CString.ChangeCommaNumber(i_FragParam == null ?           0 : i_FragParam.m_SpeAtk    ) + ")</color>";
            chara_stats_trans.Find("Paramater_3/Special_Def/Paramater/Num_Total").GetComponent<TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumber(CharaParam.m_CurrentSpeDefMax + CharaParam.m_EnhancedSpeDef             );
            chara_stats_trans.Find("Paramater_3/Special_Def/Paramater/Num_Bonus").GetComponent<TextMeshProUGUI>().text = "<color=#FDE247>(+" + SelbeDex.CString.ChangeCommaNumber(i_FragParam == null ?           0 : i_FragParam.m_SpeDef    ) + ")</color>";

            // フラグメント名.
            m_FragmentSelectListTrans.Find("Contents/Left/Base/Fragment_Info/Text_Name").GetComponent<TextMeshProUGUI>().text = (i_FragParam == null) ? "" : i_FragParam.m_Data.m_sName;

            // 補足説明.
            TextMeshProUGUI skill_text = m_FragmentSelectListTrans.Find("Contents/Left/Base/Fragment_Info/Scroll View/Viewport/Content/Text_Information").GetComponent<TextMeshProUGUI>();
            // With no fragment, the name and the skill description are both cleared.
            if (i_FragParam == null)
            {
                skill_text.text = "";
            }
            else
            {
                // A fully released fragment (m_Release equal to m_ReleaseMax) lists its level-2
                // skills; any other fragment lists its level-1 skills.
                bool max = (i_FragParam.m_Release == i_FragParam.m_ReleaseMax);
                int cnt = 0;
                string work_text = "";
                foreach (CFragments.CParameter.CSkill data in i_FragParam.m_Skills)
                {
                    if (max)
                    {
                        if (data.m_Lv != 2) continue;
                    }
                    else
                    {
                        if (data.m_Lv != 1) continue;
                    }
                    // Only the first candidate of each skill is described. A missing skill entry
                    // is skipped without leaving an empty line, because cnt counts only the texts
                    // actually appended. Two found skills A and B give "A\nB".
                    DSkillSettingData skill_data = DSkillSetting.GetData(data.m_Candidate[0]);
                    if (skill_data != null)
                    {
                        if (cnt != 0)
                        {
                            work_text += "\n";
                        }
                        work_text += skill_data.m_sInfo;
                        cnt++;
                    }
                }
                skill_text.text = work_text;
            }
        }

        //====================================================================================
        // リユーススプライト.
        //====================================================================================
        private CIconUtility.CReuseSprite m_ReuseSprite = new CIconUtility.CReuseSprite();
        /// <summary>
        /// Opens the fragment's image bundle (m_sImage plus ".arc"), then loads its icon and rarity
        /// sprites into m_ReuseSprite at most once per file name, and finally redraws the icon with
        /// its lock state. The cache is replaced with a new one at the start of each loader pass.
        /// </summary>
        private void FragmentIconLoad(
            CFragments.CParameter i_FragmentParam,
            DFragmentData i_FragmentData,
            Transform i_RootTrans)
        {
            string bundle_name = i_FragmentData.m_sImage + ".arc";
            CheckOpenAssetBundle(bundle_name);

            // フラグメント.
            {
                (string, string) resure_name = CIconUtility.GetFragmentReuseFileName(i_FragmentParam);
                if (!string.IsNullOrEmpty(resure_name.Item1))
                {
                    // When no entry matches, Find on the list of tuples returns the default tuple,
                    // whose Item2 is null, and that is how a missing sprite is detected.
                    if (m_ReuseSprite.m_Icon.Find(a => a.Item1 == resure_name.Item1).Item2 == null)
                    {
                        m_ReuseSprite.m_Icon.Add((resure_name.Item1, CResource.LoadSpriteCreate(resure_name.Item1, UtDefine.EAssetBundleType.Fragment, 0.5f, 0.5f, 1)));
                    }
                }
                if (!string.IsNullOrEmpty(resure_name.Item2))
                {
                    if (m_ReuseSprite.m_Rarity.Find(a => a.Item1 == resure_name.Item2).Item2 == null)
                    {
                        m_ReuseSprite.m_Rarity.Add((resure_name.Item2, CResource.LoadSpriteCreate(resure_name.Item2, UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1)));
                    }
                }
            }

            CIconUtility.ChangeFragmentIcon(i_RootTrans, i_FragmentData, false, i_FragmentParam.m_PrtcFlag != 0, false);
        }
        /// <summary>
        /// 反応不可能コルーチンから反応可能状態にするための待機コルーチン.
        /// </summary>
        private IEnumerator _FragmentIconLoadCoroutineMainLoop()
        {
            // Runs for the lifetime of this object. Each pass waits for m_IconLoadUpdate and
            // clears it at once, so a new request raised during the build is seen at the check
            // inside the loop below.
            while (true)
            {
                yield return new WaitWhile(() => { return !m_IconLoadUpdate; });
                m_IconLoadUpdate = false;

                // FragmentInfoのアイコンオブジェクトをもとに戻す処理を挟む
                Transform trans = m_FragmentSelectListTrans.transform.Find("Contents/Right/Scroll View/Viewport/Content");
                // Destroys every child of the list content except the first, which includes the
                // icons and the hidden template from the previous pass. Unity's Destroy takes
                // effect only at the end of the frame.
                for (int i = trans.childCount - 1; i >= 1; i--)
                {
                    Destroy(trans.GetChild(i).gameObject);
                }

                m_ReuseSprite = new CIconUtility.CReuseSprite();

                // With no owned fragments, unused assets are freed and the loop goes back to
                // waiting.
                if (m_FragmentInfo.Length == 0)
                {
                    Resources.UnloadUnusedAssets();
                    continue;
                }
                // This is a time budget per frame. Once 10 ms have passed since the last yield,
                // the loop yields one frame. If each icon took 3 ms, the yield would come after
                // the fourth icon, at 12 ms.
                const uint WaitCountMillis = 10;
                uint OldMillis = CTime.GetTimeMillis();

                Transform content_trans = m_FragmentSelectListTrans.transform.Find("Contents/Right/Scroll View/Viewport/Content");

                // The template is loaded once and kept inactive. Each icon is a clone of it, and
                // the next pass destroys the template together with the clones.
                GameObject frame_obj = CResource.LoadPrefab("Icon_Fragment_224x224.prefab", "Icon_Fragment", content_trans, UtDefine.EAssetBundleType.UI_Common);
                frame_obj.SetActive(false);

                for (int i = 0; i < m_FilteredList.Count; ++i)
                {
                    // A new rebuild request stops this pass. The flag is still true, so the outer
                    // wait passes at once and the list is rebuilt from the start.
                    if (m_IconLoadUpdate == true)
                    {
                        break;
                    }
                    CFragmentInfo info = m_FilteredList[i];

                    // The fragment already fitted to the target is shown on the left and is left
                    // out of the list.
                    if (m_TargetFragmentsParam != null && info.m_Param.m_PossessionID == m_TargetFragmentsParam.m_PossessionID)
                    {
                        continue;
                    }
                    GameObject obj = null;
                    obj = CGameObjCtr.Clone(frame_obj, content_trans);
                    obj.name = "Icon_Fragment";
                    obj.SetActive(true);
                    // The icon's transform and lock object are stored on the entry, where
                    // SetBundleLock, SwitchLock and UpdateLockIcon later find them.
                    info.m_IconRootTrans = obj.transform;
                    info.m_LockIconObj = info.m_IconRootTrans.Find("Object/Icon_Lock").gameObject;
                    DFragmentData frgm_data = DFragment.GetData(info.m_Param.m_ID);
                    if (frgm_data != null)
                    {
                        FragmentIconLoad(info.m_Param, frgm_data, obj.transform);
                        CIconUtility.SetSortModeText(obj.transform, m_SortAndFilter.mSortMode, info.m_Param);
                        if (m_Type == Type.Party)
                        {
                            Transform txt_cost_trans = obj.transform.Find("Object/Text_Cost");
                            if (txt_cost_trans)
                            {
                                if (txt_cost_trans.gameObject.activeSelf == false)
                                {
                                    txt_cost_trans.gameObject.SetActive(true);
                                }

                                TextMeshProUGUI tmp = txt_cost_trans.GetComponent<TextMeshProUGUI>();
                                DFragmentRarityData rarity = DFragmentRarity.GetData(frgm_data.m_sRarity);
                                if (tmp && rarity != null)
                                {
                                    tmp.text = string.Format("COST {0}", rarity.m_iCost);
                                }
                            }
                        }
                        else
                        {
                            // In Support mode the cost text is hidden rather than filled.
                            obj.transform.Find("Object/Text_Cost")?.gameObject.SetActive(false);
                        }

                        // Every icon is registered under the shared key, with its entry attached
                        // so the tap handlers can find it. _RemoveIconButtons unregisters these
                        // buttons before the next rebuild.
                        CButton btn = m_BtnCtr.AddButton(FragmentIconBtnKey, obj, _PushButton, null, null, null, _OnLongPressButton, null);
                        btn.SetParamObject(info);
                        info.m_IconButton = btn;

                        SetIconFragment(info);
                    }

                    // 指定時間内に読み込んでいたら停止.
                    if (CTime.GetTimeMillis() - OldMillis >= WaitCountMillis)
                    {
                        yield return null;
                        OldMillis = CTime.GetTimeMillis();
                    }
                }
                // Runs after a full pass or an aborted one, so sprites left over from destroyed
                // icons can be freed.
                Resources.UnloadUnusedAssets();
            }
        }

        /// <summary>
        /// 一番最新に入手したフラグメント情報を取得.
        /// </summary>
        /// <returns></returns>
        public CFragmentInfo GetLatestFragmentInfo()
        {
            // Returns the entry with the largest m_FragmDate. On a tie the earlier entry in the
            // array is kept, and the result is null when no fragments are owned.
            CFragmentInfo info = null;
            foreach (var data in m_FragmentInfo)
            {
                if (info == null)
                {
                    info = data;
                    continue;
                }
                if (data.m_Param.m_FragmDate > info.m_Param.m_FragmDate)
                {
                    info = data;
                }
            }
            return info;
        }

        /// <summary>
        /// 指定したフラグメント情報のパラメータを取得.
        /// </summary>
        /// <returns></returns>
        public CFragmentInfo GetFragmentInfo(string i_FragmentID)
        {
            // Matches on the master data ID m_ID, not the possession ID. When several owned copies
            // share that ID, the first in array order is returned, and null is returned when none
            // match.
            CFragmentInfo info = null;
            foreach (var data in m_FragmentInfo)
            {
                if (data.m_Param.m_ID == i_FragmentID)
                {
                    info = data;
                    break;
                }
            }
            return info;
        }

        /// <summary>
        /// ロックアイコンを更新する.
        /// </summary>
        private void UpdateLockIcon()
        {
            // Keeps the lock icons in line with each m_PrtcFlag and only calls SetActive when the
            // state differs. Unity's == treats destroyed objects as null, so entries whose icons
            // were destroyed by the loader are skipped.
            if (m_TargetFragmentsParam != null
             && m_TargetFragmentLockObj != null)
            {
                if (m_TargetFragmentsParam.m_PrtcFlag == 0
                 && m_TargetFragmentLockObj.activeSelf == true)
                {
                    m_TargetFragmentLockObj.SetActive(false);
                }
                else if (m_TargetFragmentsParam.m_PrtcFlag != 0
                 && m_TargetFragmentLockObj.activeSelf == false)
                {
                    m_TargetFragmentLockObj.SetActive(true);
                }
            }

            foreach (var info in m_FragmentInfo)
            {
                if (info.m_Param != null && info.m_LockIconObj != null)
                {
                    if (info.m_Param.m_PrtcFlag == 0
                     && info.m_LockIconObj.activeSelf == true)
                    {
                        info.m_LockIconObj.SetActive(false);
                    }
                    else if (info.m_Param.m_PrtcFlag != 0
                     && info.m_LockIconObj.activeSelf == false)
                    {
                        info.m_LockIconObj.SetActive(true);
                    }
                }
            }
        }
        /// <summary>
        /// ロックをONにした場合の黒フィルター表示.
        /// </summary>
        public void SetBundleLock(bool i_On)
        {
            // Shows or hides the dark filter only on the icons of locked fragments; unlocked icons
            // keep their look whatever the value of i_On.
            foreach (var info in m_FragmentInfo)
            {
                if (info.m_Param != null && info.m_LockIconObj != null)
                {
                    if (info.m_Param.m_PrtcFlag != 0)
                    {
                        info.m_IconRootTrans.Find("Object/Icon_Thumbnail/Filter").gameObject.SetActive(i_On);
                    }
                }
            }
        }

        /// <summary>
        /// ロックのON/OFFをトグルする.
        /// </summary>
        public void SwitchLock(CFragmentInfo i_FragmentInfo)
        {
            // Toggles the flag only locally: 0 becomes 1, and any non-zero value becomes 0. The
            // icon and filter follow at once, and the server is told only when _SetNetworkRequest
            // runs on the way out.
            CFragmentInfo info = i_FragmentInfo;
            if (info.m_Param == null || info.m_LockIconObj == null) return;

            // ロックオブジェクトの状態を反転し、パラメータを更新.
            GameObject filter_obj = info.m_IconRootTrans.Find("Object/Icon_Thumbnail/Filter").gameObject;
            if (info.m_Param.m_PrtcFlag == 0)
            {
                info.m_LockIconObj.SetActive(true);
                filter_obj.SetActive(true);
                info.m_Param.m_PrtcFlag = 1;
            }
            else
            {
                info.m_LockIconObj.SetActive(false);
                filter_obj.SetActive(false);
                info.m_Param.m_PrtcFlag = 0;
            }
            if (m_LockChangeList.Find(a => a == info) == null)
            {
                m_LockChangeList.Add(info);
            }
            else
            {
                m_LockChangeList.Remove(info);
            }
        }


        /// <summary>
        /// Passed to DelSubMode by every exit path. It sends the pending lock changes and waits for
        /// them to finish before it invokes the mode-back callback.
        /// </summary>
        private IEnumerator _BackCoroutine(CHomeMode.CParamater i_Status)
        {
            yield return _SetNetworkRequest();
            m_ModeBackCallBack?.Invoke();
        }

        /// <summary>
        /// After this call the Android back key is ignored. The Back button itself still works.
        /// </summary>
        public static void SetTutorial()
        {
            m_Instance?._SetTutorial();
        }

        private void _SetTutorial()
        {
            m_bTutorial = true;
        }

        /// <summary>
        /// Records "back" as the decision, then closes the sub mode through _BackCoroutine.
        /// </summary>
        private void _OnBack()
        {
            m_DecisionProcess = "back";
            // SE.
            CHomeMode.DelSubMode(_BackCoroutine);
        }

        private void _PushButton(CButton i_Btn)
        {
            switch (i_Btn.m_Key)
            {
                case BackBtnKey:
                    {
                        _OnBack();
                        break;
                    }
                // The picks stay in m_SelectInfo as the result, with "ok" as the decision.
                case OkBtnKey:
                    {
                        m_DecisionProcess = "ok";
                        // SE.
                        CHomeMode.DelSubMode(_BackCoroutine);
                        break;
                    }
                // Clears every pick, disables OK and Cancel, and puts the target fragment's stats
                // back in the panel.
                case CancelBtnKey:
                    {
                        m_BtnCtr.GetButton(OkBtnKey).Interactable(false);
                        i_Btn.Interactable(false);
                        AllReleaseIconSelect();
                        SetStatus(m_TargetFragmentsParam);
                        break;
                    }
                // Closes with "remove". This button is only interactable when a target fragment
                // existed at Start.
                case RemoveBtnKey:
                    {
                        m_DecisionProcess = "remove";
                        // SE.
                        CHomeMode.DelSubMode(_BackCoroutine);
                        break;
                    }
                case AllLockBtnKey:
                    {
                        // Copies the switch state and applies the dark filter to locked icons.
                        // While the switch is on, icon taps toggle locks instead of selecting.
                        m_bBundleLock = i_Btn.m_bButtonSwitch;
                        SetBundleLock(m_bBundleLock);
                        break;
                    }
                case FragmentIconBtnKey:
                    {
                        CFragmentInfo info = (CFragmentInfo)i_Btn.GetParamObject();
                        // In bundle-lock mode a tap only toggles the lock; the selection, the OK
                        // and Cancel buttons and the stat panel are left unchanged.
                        if (m_bBundleLock)
                        {
                            SwitchLock(info);
                        }
                        else
                        {
                            // Tapping a picked icon releases it, and the panel goes back to the
                            // target's stats. Tapping an unpicked icon while there is room adds it
                            // and previews its stats.
                            if (IsAlreadySelect(info.m_Param.m_PossessionID))
                            {
                                ReleaseIconSelect(info);
                                SetStatus(m_TargetFragmentsParam);
                            }
                            else if (m_SelectInfo.Count < m_SelectMax)
                            {
                                AddIconSelect(info);
                                SetStatus(info.m_Param);
                            }
                            else if (m_SelectMax == 1)
                            {
                                // With a single pick allowed, the old pick is swapped for the new
                                // one. With a larger limit that is already reached, for example 3
                                // picks of 3, a confirmation dialog with message M0011_02 is shown
                                // and nothing changes.
                                ReleaseIconSelect(m_SelectInfo[0].m_FragmentInfo);
                                SetStatus(m_TargetFragmentsParam);
                                AddIconSelect(info);
                                SetStatus(info.m_Param);
                            }
                            else
                            {
                                new CDialog(CDialog.EType.OK, CDialog.ETitle.Confirmation, DSystemMessage.GetMessage("M0011_02"));
                            }

                            // OK and Cancel become interactable exactly when at least one pick
                            // remains.
                            CButton btn = m_BtnCtr.GetButton(OkBtnKey);
                            CButton btn2 = m_BtnCtr.GetButton(CancelBtnKey);

                            if (m_SelectInfo.Count == 0)
                            {
                                btn.Interactable(false);
                                btn2.Interactable(false);
                            }
                            else
                            {
                                btn.Interactable(true);
                                btn2.Interactable(true);
                            }
                        }
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            // Back and Cancel play the cancel sound. Every other key, including icon taps and lock
            // taps, plays the OK sound.
            if (i_Btn.m_Key == BackBtnKey || i_Btn.m_Key == CancelBtnKey)
            {
                // SE.
                CSound.PlaySE(CSnddef.SE_CANCEL);
            }
            else if (i_Btn.m_Key == FragmentIconBtnKey)
            {
                // SE.
                CSound.PlaySE(CSnddef.SE_OK);
            }
            else if (i_Btn.m_Key == FilterBtnKey)
            {
                // SE.
                CSound.PlaySE(CSnddef.SE_OK);
            }
            else
            {
                // SE.
                CSound.PlaySE(CSnddef.SE_OK);
            }
        }

        /// <summary>
        /// A long press opens a character or fragment detail sub mode at priority 1200, after
        /// opening the fragment's image bundle where needed. A target character that no longer
        /// resolves is ignored silently.
        /// </summary>
        private void _OnLongPressButton(CButton i_Btn)
        {
            switch (i_Btn.m_Key)
            {
                case TargetCharacterBtnKey:
                {
                    CCharacters.CParameter param = CCharacters.Get_ByPossID(m_TargetCharaProssID);
                    if (param == null)
                    {
                        return;
                    }
                    CSound.PlaySE(CSnddef.SE_OK);
                    CCharacterDetail.SetCharacter(param);
                    CCharacterDetail.SetPriority(1200);
                    CHomeMode.AddSubMode(CHomeMode.EMode.CharacterDetail);
                    return;
                }
                case TargetFragmentBtnKey:
                {
                    OpenFragmentImageAssetBundle(m_TargetFragmentsParam.m_Data);
                    CSound.PlaySE(CSnddef.SE_OK);
                    CFragmentDetail.SetFragment(m_TargetFragmentsParam);
                    CFragmentDetail.SetPriority(1200);
                    CHomeMode.AddSubMode(CHomeMode.EMode.FragmentDetail);
                    return;
                }
                case FragmentIconBtnKey:
                {
                    CFragmentInfo info = (CFragmentInfo)i_Btn.GetParamObject();
                    OpenFragmentImageAssetBundle(info.m_Param.m_Data);
                    CSound.PlaySE(CSnddef.SE_OK);
                    CFragmentDetail.SetFragment(info.m_Param);
                    CFragmentDetail.SetPriority(1200);
                    CHomeMode.AddSubMode(CHomeMode.EMode.FragmentDetail);
                    return;
                }
            }
        }

        /// <summary>
        /// ソート設定が更新されたときのコールバック.
        /// </summary>
        /// <param name="method">ソートメソッド</param>
        /// <param name="order">昇順 OR 降順</param>
        public void OnChangeSort(CSortDialog.Method method, CSortOrderButton.Order order)
        {
            // The picks are dropped without restoring their button clips, because those icons are
            // unregistered here and destroyed by the next loader pass. The list is then filtered
            // and sorted again, and the loader is restarted.
            m_SelectInfo.Clear();
            m_BtnCtr.GetButton(OkBtnKey).Interactable(false);
            m_BtnCtr.GetButton(CancelBtnKey).Interactable(false);
            _RemoveIconButtons();
            m_FilteredList = _GetFileteredList();
            _RestartIcon();
        }

        /// <summary>
        /// フィルター設定が更新されたときのコールバック.
        /// </summary>
        /// <param name="rarity">レアリティ.</param>
        /// <param name="characterType">キャラクターフィルター.</param>
        /// <param name="parameter">ステータスタイプ.</param>
        /// <param name="attack_category">技属性.</param>
        /// <param name="opus_category">オーパス フィルタリング設定.</param>
        /// <param name="fragm_release">解放度タイプ.</param>
        /// <param name="fragm_type">タイプ.</param>
        public void OnChangeFilter(CFilterDialog.RarityFlag rarity,
                                   CFriendFilter.FilterType characterType,
                                   CFilterDialog.ParameterFlag parameter,
                                   CFilterDialog.AttackCategoryFlag attack_category,
                                   HashSet<string> opus_category,
                                   CFilterDialog.FragmentReleaseFlag fragm_release,
                                   CFilterDialog.FragmentTypeFlag fragm_type)
        {
            // The dialog's values are not read from these arguments. _GetFileteredList takes the
            // current flags from m_SortAndFilter instead, and the picks are reset the same way as
            // in OnChangeSort.
            m_SelectInfo.Clear();
            m_BtnCtr.GetButton(OkBtnKey).Interactable(false);
            m_BtnCtr.GetButton(CancelBtnKey).Interactable(false);
            _RemoveIconButtons();
            m_FilteredList = _GetFileteredList();
            _RestartIcon();
        }

        /// <summary>
        /// 画面上に存在する Icon_Fragment_224x224 Prefab が持つボタンコンポーネントを削除します.
        /// </summary>
        private void _RemoveIconButtons()
        {
            // Unregisters the icon buttons of the current filtered list from m_BtnCtr, while the
            // GameObjects themselves are left for the loader to destroy. It returns early when no
            // list has been built yet.
            if (m_FilteredList == null)
            {
                return;
            }
            foreach (CFragmentInfo info in m_FilteredList)
            {
                if (info.m_IconButton != null)
                {
                    m_BtnCtr.DelButton(info.m_IconButton);
                }
            }
        }

        /// <summary>
        /// _FragmentIconLoadCoroutineMainLoop() の動作を復活させます.
        /// (m_IconLoadUpdate = true するだけ)
        /// </summary>
        private void _RestartIcon()
        {
            // Only raises the flag. The running loader notices it at its next wait or at its check
            // inside the loop.
            m_IconLoadUpdate = true;
        }

        /// <summary>
        /// 現在の設定に基づいて、ソート・フィルタリングを行った所持キャラクターリストを取得します.
        /// </summary>
        private GalvarexSortbleList<CFragmentInfo> _GetFileteredList()
        {
            // Keeps an entry only when it matches all four filters: rarity, release level, type
            // flag and opus category. It then sorts the kept entries by the current sort mode and
            // order. The result is a new list, and m_FragmentInfo keeps its original order.
            GalvarexSortbleList<CFragmentInfo> ret = new GalvarexSortbleList<CFragmentInfo>();

            foreach (CFragmentInfo info in m_FragmentInfo)
            {
                if (!CFilterDialog.IsMatchRarity(m_SortAndFilter.mRarity, info.m_Param.m_Data.m_sRarity)) continue;
                if (!CFilterDialog.IsMatchFragmentRelease(m_SortAndFilter.mFragmentRelease, info.m_Param.m_Release)) continue;
                if (!CFilterDialog.IsMatchFragmentType(m_SortAndFilter.mFragmentType, info.m_Param.m_Data.m_bRfmtFlag)) continue;
                if (!CFilterDialog.IsMatchOpusCategory(m_SortAndFilter.mOpusFilter, info.m_Param.m_Data.m_sOpusCatID)) continue;

                ret.Add(info);
            }

            ret.Sort(m_SortAndFilter.mSortMode, m_SortAndFilter.mOrder);

            return ret;
        }

        /// <summary>
        /// フラグメント情報.
        /// </summary>
        public class CFragmentInfo : GalvarexSortableFragment
        {
            /// <summary>
            /// Starts null. The loader sets it when the icon is built, and it points to a destroyed
            /// object once a later pass clears the list.
            /// </summary>
            public Transform m_IconRootTrans = null;
            public GameObject m_LockIconObj = null;
            public CButton m_IconButton = null;
            public bool m_bDraw;
            public bool m_bSelect;
        }

        /// <summary>
        /// 選択されているフラグメント.
        /// </summary>
        public class CSelectInfo
        {
            /// <summary>
            /// The possession ID stays valid after the icon is rebuilt. The other fields refer to
            /// the icon that existed when the fragment was picked.
            /// </summary>
            public string m_FragmentPossID;
            public CFragmentInfo m_FragmentInfo;
            public GameObject m_CounterBatchObj;
            public TextMeshProUGUI m_CounterBatchText;
        }

        /// <summary>
        /// Chosen by the SceneSetting call. It decides how costs, the "set" badges and party
        /// membership are checked.
        /// </summary>
        private enum Type
        {
            Party,
            Support,
        }
    }
}
