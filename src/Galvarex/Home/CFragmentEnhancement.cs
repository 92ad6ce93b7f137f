/*
 * Runs the fragment enhancement screen as a per-frame state machine. Start finds the scene's
 * canvases and loads the fragment list, the top view, the material picker and the confirm dialog.
 * Update then moves m_Mode from the list to the top view, material selection, an optional
 * confirmation, the reinforce request with its production, and the result panel, and back to the
 * top. All fragment data is read through the shared static CEnhancementFragments list: the target
 * by m_strSelectID, the materials by the unique IDs in m_lstSelect. Every button registered here
 * goes to _PushButton, and static options from SceneSetting must be set before Start reads them.
 */
using System.Collections;
using System.Collections.Generic;
using Obdanor.Feature;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using SelbeDex;
using Galvarex.Game;
using Galvarex.Network;
using Galvarex.Adv;
using Galvarex.MD;

namespace Galvarex.Home
{
    /// <summary>
    /// Runs as a component in the enhancement scene. Start sets m_Instance to this object, so it
    /// points at the instance started most recently.
    /// </summary>
    public class CFragmentEnhancement : CAssetBundleCollectorMonoBehaviour
    {
        /// <summary>
        /// Chosen through SceneSetting. It decides which CFragmentList type Start creates. It also
        /// decides whether picking a fragment returns at once (PartySetting) or opens the
        /// enhancement top view.
        /// </summary>
        public enum CallType
        {
            Normal,     // 通常
            PartySetting,// パーティ設定
            Possession,  // 個別フラグメント編成
        }

        private Obdanor.Feature.CButtonCtr                    m_BtnCtr = new Obdanor.Feature.CButtonCtr();
        private Obdanor.Feature.CButtonCtr                    m_BtnCtr2 = new Obdanor.Feature.CButtonCtr();
        /// <summary>
        /// Filled in Start with the top and material-list roots only. RESULT is never stored, so
        /// only TOP and LIST may be looked up here.
        /// </summary>
        private Dictionary<UI_TYPE, Transform>              m_dicUI = new Dictionary<UI_TYPE, Transform>();
        /// <summary>
        /// Assigned in Start.
        /// </summary>
        public static CFragmentEnhancement                  m_Instance;
        /// <summary>
        /// Unique IDs of the materials used up by enhancements finished during the current target
        /// visit. _BackKey passes them to CFragmentList.Restart, and they are cleared each time a
        /// new target is picked from the list.
        /// </summary>
        private List<string>                                m_lstConsumed = new List<string>();

        /// <summary>
        /// One object reused across enhancements; SetResultParam overwrites its fields before each
        /// result panel opens.
        /// </summary>
        private CFragmentEnhancementResult.CParameter m_ResultParam = new CFragmentEnhancementResult.CParameter();
        /// <summary>
        /// Release limit read from the constant table in Start, defaulting to 0. SetFooterUI keeps
        /// strengthen disabled for a target at its level cap whose release count has reached this
        /// value.
        /// </summary>
        public int m_LimitBreakMax;
        /// <summary>
        /// Keys under which buttons are stored in m_BtnCtr. Several also match the names of the
        /// child objects they are registered for, so renaming a key can break a Find call.
        /// </summary>
        private static readonly string m_strBackBtn = "Btn_Back_Horizontal";
        private static readonly string m_strMenuBtn = "Btn_Menu";
        private static readonly string m_strEventAllBtn = "Btn_Event_or_All";
        private static readonly string m_strSortBtn = "Btn_Sort";
        private static readonly string m_strFillterBtn = "Btn_Filter";
        private static readonly string m_strLargeSmallBtn = "Btn_Large_to_Small";
        private static readonly string m_strFragmentDetailBtn = "Btn_Fragment_Detail";
        private static readonly string m_strGuideBtn = "Btn_Guide";
        private static readonly string m_strStrengthBtn = "Btn_Strengthen";
        private static readonly string m_strSelectCancelBtn = "Btn_Select_Cancel";
        private static readonly string m_strSelectMaterial = "Img_Raycast_Area";
        private static readonly string m_strLockBtn = "Btn_Lock";
        /// <summary>
        /// Used both by the guide button and by the first-boot check in SetTopUI.
        /// </summary>
        private const string GENERAL_GUIDE_ID = "guide_fragment_reinforcement";

        /// <summary>
        /// Sent through ReqApiTutorialRegister in REINFORCE_0 when the enhance made at STEP_19
        /// finishes.
        /// </summary>
        public static string TutorialCheckID = "tutorial_fragment_enhancement";

        /// <summary>
        /// States of the Update loop. Each *_DETAIL_WAIT state waits for the detail scene to load,
        /// and the matching *_DETAIL state waits for it to unload. REINFORCE_0, REINFORCE_1,
        /// REINFORCE_2 and RESULT run in this order after an enhance starts.
        /// </summary>
        private enum MODE
        {
            NONE,
            ENHANCE_LIST,
            TOP,
            SELECT_MATERIAL,
            CONFIRM,
            REINFORCE_0,
            REINFORCE_1,
            REINFORCE_2,
            RESULT,
            TOP_DETAIL_WAIT,
            LIST_DETAIL_WAIT,
            TOP_DETAIL,
            LIST_DETAIL,
        }

        MODE m_Mode;

        Transform m_Canvas;
        Transform m_CanvasList;

        CFragmentList m_EnhanceList;

        /// <summary>
        /// Index of the target in CEnhancementFragments.m_lstParam. It is looked up again after
        /// each enhance because removing materials can move it.
        /// </summary>
        int m_SelectIndex;
        /// <summary>
        /// Unique ID of the target fragment. Every Set*Info method and the footer checks resolve it
        /// with GetParam.
        /// </summary>
        string m_strSelectID;
        /// <summary>
        /// Unique IDs of the chosen materials, in slot order. Null until the picker first returns.
        /// SetFooterUI disables strengthen and cancel while it is null or empty.
        /// </summary>
        List<string> m_lstSelect;

        Sprite m_sprPlus;

        /// <summary>
        /// Total exp of the current materials, computed on picker OK and shown as the gained-exp
        /// figure by SetAfterInfo.
        /// </summary>
        long m_AddExp;
        /// <summary>
        /// Coin cost of the pending enhance, shown in the footer and subtracted from the player's
        /// coins in REINFORCE_2.
        /// </summary>
        long m_Cost;

        GameObject m_EnhancementResultUI;
        CFragmentEnhancementResult m_EnhancementResult;

        CFragmentMaterialSelect m_MaterialSelect;

        CEnhancementProduction m_Production;
        /// <summary>
        /// Frame countdown for REINFORCE_2; REINFORCE_1 sets it to 8.
        /// </summary>
        int m_ProdWait;

        /// <summary>
        /// SetMaterialUI recomputes these from the current selection. If any is true, strengthen
        /// opens the confirm dialog with one warning line per flag instead of enhancing at once.
        /// </summary>
        bool m_bRarity4Include;
        bool m_bEquipInclude;
        bool m_bReleaseInclude;

        CDialog m_Dialog;
        GameObject m_EnhConfirmDialogUI;
        CFragmentEnhConfirm m_EnhConfirmDialog;

        /// <summary>
        /// Stays false until Start has built the UI and yielded one frame, so Update never sees
        /// half-built state.
        /// </summary>
        bool m_bStartEnd;

        enum UI_TYPE
        {
            TOP,
            LIST,
            RESULT,
        }

        // チュートリアル.
        private enum TUTORIAL
        {
            /// <summary>
            /// STEP_NONE means no tutorial. The steps STEP_07, 09, 12, 14, 16 and 18 only forward
            /// to the next waiting step. STEP_END is the only step at which _BackKey is allowed
            /// through.
            /// </summary>
            STEP_NONE,
            STEP_05,
            STEP_06,
            STEP_07,
            STEP_08,
            STEP_09,
            STEP_10,
            STEP_11,
            STEP_12,
            STEP_13,
            STEP_14,
            STEP_15,
            STEP_15_,
            STEP_16,
            STEP_17,
            STEP_18,
            STEP_19,
            STEP_20,
            STEP_END,
        }
        /// <summary>
        /// While it is anything but STEP_NONE, _BackKey and slot taps are restricted.
        /// </summary>
        TUTORIAL m_Tutorial = TUTORIAL.STEP_NONE;
        /// <summary>
        /// PlayTutorialAdv sets this false when it starts and true after the adv scene closes.
        /// Steps 06, 11, 15_ and 20 wait for it.
        /// </summary>
        bool m_bTutorialAdvEnd = false;
        // カーソル参照用.
        CTutorialCursor m_TutorialCursor = null;

        //--------------------------------------

        // 起動オプション.
        static int m_DrawPriority = 0;
        /// <summary>
        /// These statics carry the launch options across the scene change. SceneSetting writes them
        /// before this scene starts, and Start and Update read them.
        /// </summary>
        static CallType m_CallType = CallType.Normal;
        /// <summary>
        /// Handed to CHomeMode.DelSubMode when a party-setting pick returns; the END exit does not
        /// use it.
        /// </summary>
        static CHomeMode.ModeChangeCallBack m_ModeBackCallBack = null;
        // 戻り値.
        public static string m_DecisionFragmentPossID;
        //--------------------------------------

        struct SAME
        {
            /// <summary>
            /// A same-ID material whose level is above the target's. It keeps the material's index
            /// in m_lstSelect and its level, so the highest one can supply the cost rates.
            /// </summary>
            public int m_Index;
            public int m_Level;
        }

        /// <summary>
        /// Returns true unconditionally. So SetTopUI binds the Android back key, and the tutorial
        /// entry in ENHANCE_LIST is not taken.
        /// </summary>
        public static bool IsTutorialClear()
        {
            return true;
        }

        /// <summary>
        /// Replaces the current home mode with this screen at draw priority 0. It clears the
        /// callback and the returned possession ID.
        /// </summary>
        public static void SceneSetting(CallType i_CallType = CallType.Normal)
        {
            m_DrawPriority = 0;
            m_CallType = i_CallType;
            m_ModeBackCallBack = null;
            m_DecisionFragmentPossID = "";
            CHomeMode.SetNextMode(CHomeMode.EMode.FragmentEnhancement);
        }
        /// <summary>
        /// Opens this screen as a sub mode over the current one, drawn at i_Priority.
        /// i_ModeBackCallBack is passed to DelSubMode when a party-setting pick finishes.
        /// </summary>
        public static void SceneSetting(int i_Priority, CallType i_CallType = CallType.Normal, CHomeMode.ModeChangeCallBack i_ModeBackCallBack = null)
        {
            m_DrawPriority = i_Priority;
            m_CallType = i_CallType;
            m_ModeBackCallBack = i_ModeBackCallBack;
            m_DecisionFragmentPossID = "";
            CHomeMode.AddSubMode(CHomeMode.EMode.FragmentEnhancement);
        }

        /// <summary>
        /// After the base teardown, it forces a garbage collection and unloads assets that nothing
        /// references any more.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            System.GC.Collect();
            Resources.UnloadUnusedAssets();
        }

        /// <summary>
        /// Builds the whole UI in one frame, then yields once before setting m_bStartEnd. Update
        /// therefore starts its work on the following frame.
        /// </summary>
        IEnumerator Start()       // 初期化１
        {
            m_Instance = this;

            // フラグメント上限ブレイク回数
            m_LimitBreakMax = (int)DConstDef.GetInteger("fragment_break_limit_max", 0);

            // Scans the root objects of this object's own scene. Canvas, CanvasList and
            // Canvas_Dialog must all exist, because later lines call Find on each of them.
            Scene scene = SceneManager.GetSceneByName(gameObject.scene.name);
            GameObject[] lstRootObj = scene.GetRootGameObjects();
            Transform canvas = null;
            for (int i = 0; i < lstRootObj.Length; i++)
            {
                if (lstRootObj[i].name == "Canvas")
                {
                    m_Canvas = lstRootObj[i].transform;
                    // Both visible canvases take the priority passed to SceneSetting; the dialog
                    // canvas keeps its own.
                    CCanvasOrder.SetPriority(m_Canvas, m_DrawPriority);
                }
                else if (lstRootObj[i].name == "CanvasList")
                {
                    m_CanvasList = lstRootObj[i].transform;
                    CCanvasOrder.SetPriority(m_CanvasList, m_DrawPriority);
                }
                else if (lstRootObj[i].name == "Canvas_Dialog")
                {
                    canvas = lstRootObj[i].transform;
                }
            }

            //----------------------------------------------------------------------------

            CResource.LoadPrefab("Object_List.prefab", "Object_List", m_CanvasList.Find("SafeArea"), UtDefine.EAssetBundleType.UI_Common);
            {
                // The filter background, top view and material list are loaded under the main
                // canvas's SafeArea. The two views are then found by path for m_dicUI.
                Transform contents = m_Canvas.Find("SafeArea");

                CResource.LoadPrefab("BG_Filter.prefab", "BG_Filter", contents, UtDefine.EAssetBundleType.UI_Common);
                CResource.LoadPrefab("fragment_set_top.prefab", "fragment_set_top", contents, UtDefine.EAssetBundleType.UI_Fragment);
                CResource.LoadPrefab("fragment_set_List.prefab", "fragment_set_List", contents, UtDefine.EAssetBundleType.UI_Fragment);

                m_dicUI[UI_TYPE.TOP] = m_Canvas.Find("SafeArea/fragment_set_top");
                m_dicUI[UI_TYPE.LIST] = m_Canvas.Find("SafeArea/fragment_set_List");

                // The picker component is added to the list view itself and initialised against
                // the main canvas.
                m_MaterialSelect = m_dicUI[UI_TYPE.LIST].gameObject.AddComponent<CFragmentMaterialSelect>();
                m_MaterialSelect.Init(m_Canvas);
            }
            {
                // The confirm dialog is created under the dialog canvas, with its controller added
                // on the loaded object.
                m_EnhConfirmDialogUI = CResource.LoadPrefab("Window_Dialog_Fragment_Enh_Confirm.prefab", "Window_Dialog_Fragment_Enh_Confirm",
                    canvas.Find("SafeArea"), UtDefine.EAssetBundleType.UI_Fragment).gameObject;

                m_EnhConfirmDialog = m_EnhConfirmDialogUI.AddComponent<CFragmentEnhConfirm>();
                m_EnhConfirmDialog.Init(m_Canvas);
            }

            //-------------------------------------------

            m_sprPlus = m_dicUI[UI_TYPE.TOP].Find("Top/Item_Slots/Img_Item_Slot_01/Img_Plus").gameObject.GetComponent<Image>().sprite;

            //-------------------------------------------

            m_BtnCtr.Initialize(this.m_Canvas.gameObject.GetComponent<RectTransform>());

            // The main canvas stays hidden while the list is in front. Picking a target turns it
            // on, and _BackKey turns it off again.
            m_Canvas.gameObject.SetActive(false);

            //-------------------------------------------

            m_EnhanceList = gameObject.AddComponent<CFragmentList>();
            // PartySetting creates the party-setting list, Possession the browsing list, and
            // Normal the enhance list.
            if (m_CallType == CallType.PartySetting)
            {
                m_EnhanceList.Init(this, CFragmentList.TYPE.F_PARTY_SETTING, m_CanvasList);
            }
            else if (m_CallType == CallType.Possession)
            {
                m_EnhanceList.Init(this, CFragmentList.TYPE.F_BROWSING, m_CanvasList);
            }
            else
            {
                m_EnhanceList.Init(this, CFragmentList.TYPE.F_ENHANCE, m_CanvasList);
            }

            // After CEnhancementFragments.Set, the image asset bundle of each entry in m_lstParam
            // is opened.
            CEnhancementFragments.Set();

            List<CEnhancementFragments.CParameter> lstParam = CEnhancementFragments.m_lstParam;
            for (int i = 0; i < lstParam.Count; i++)
            {
                OpenFragmentImageAssetBundle(lstParam[i].m_Fragment.m_Data);
            }

            // Update begins in the list state once m_bStartEnd is set.
            m_Mode = MODE.ENHANCE_LIST;

            yield return null;

            m_bStartEnd = true;
        }

        void Update()
        {
            // Nothing runs until Start has finished.
            if (!m_bStartEnd)
            {
                return;
            }

            switch (m_Mode)
            {
                case MODE.ENHANCE_LIST:
                    {
                        // Polls the list each frame for a fragment pick, a detail request or the
                        // exit.
                        CFragmentList.RESULT lr = m_EnhanceList.GetResult();
                        if (lr == CFragmentList.RESULT.SELECTED) // 取扱選択
                        {
                            m_SelectIndex = m_EnhanceList.GetSelectedIndex();
                            m_strSelectID = m_EnhanceList.GetSelectID();

                            // In party setting no enhancement happens. The picked fragment's
                            // possession ID is stored for the caller, and the sub mode closes with
                            // the saved callback.
                            if (m_CallType == CallType.PartySetting)
                            {
                                // フラグメント設定では、ここでフラグメントを返して終了.
                                m_DecisionFragmentPossID = CEnhancementFragments.GetParam(m_strSelectID).m_Fragment.m_PossessionID;
                                CHomeMode.DelSubMode(m_ModeBackCallBack);

                                m_Mode = MODE.NONE;
                                return;
                            }

                            // Fills the top view for a new target with no materials. MakeAfter
                            // with 0 exp and 0 level sum builds the preview that SetAfterInfo then
                            // reads, so these two calls must stay in this order.
                            m_Canvas.gameObject.SetActive(true);

                            m_AddExp = 0;

                            SetTopUI();

                            SetMaterialUI();

                            SetBaseInfo();

                            SetBeforeInfo();

                            CEnhancementFragments.MakeAfter(m_strSelectID, 0, 0);

                            SetAfterInfo(0);

                            SetFooterUI(0);

                            // Consumed IDs are kept per target visit, so they reset here.
                            m_lstConsumed.Clear();

                            m_Mode = MODE.TOP;
                            ChangeUI(m_Mode);

                            // Tutorial処理.
                            if (IsTutorialClear() == false)
                            {
                                // The list's tutorial type picks the entry step. Type 1 starts at
                                // the first talk (STEP_05), type 2 at STEP_10 and type 3 at
                                // STEP_15. Types 2 and 3 play their talk on the first TOP frame
                                // where no cursor is active.
                                if (m_EnhanceList.m_TutorialType == 1)
                                {
                                    m_Tutorial = TUTORIAL.STEP_05;
                                }
                                else if (m_EnhanceList.m_TutorialType == 2)
                                {
                                    m_Tutorial = TUTORIAL.STEP_10;
                                }
                                else if (m_EnhanceList.m_TutorialType == 3)
                                {
                                    m_Tutorial = TUTORIAL.STEP_15;
                                }
                                else
                                {
                                    m_Tutorial = TUTORIAL.STEP_NONE;
                                }
                            }
                            //------------------------------

                        }
                        else if (lr == CFragmentList.RESULT.DETAIL) // Info
                        {
                            // Opens the detail sub mode for the tapped fragment; LIST_DETAIL_WAIT
                            // then tracks that scene.
                            m_strSelectID = m_EnhanceList.GetSelectID();
                            CFragmentDetail.SetFragment(CEnhancementFragments.GetParam(m_strSelectID).m_Fragment);
                            CHomeMode.AddSubMode(CHomeMode.EMode.FragmentDetail);

                            m_Mode = MODE.LIST_DETAIL_WAIT;
                        }
                        else if (lr == CFragmentList.RESULT.END)
                        {
                            // Exit: party setting closes the sub mode without the callback, and
                            // the other call types go back to the home top screen.
                            if (m_CallType == CallType.PartySetting)
                            {
                                CHomeMode.DelSubMode();
                            }
                            else
                            {
                                CHomeTop.SceneSetting();
                            }
                            m_Mode = MODE.NONE;
                        }
                    }
                    break;
                case MODE.TOP:
                    {
                        // Tutorial処理.
                        Tutorial();

                        // Tutorial steps run before the buttons are polled each TOP frame. Button
                        // presses reach _PushButton through m_BtnCtr.
                        m_BtnCtr.Update();
                    }
                    break;
                case MODE.SELECT_MATERIAL:
                    {
                        // Waits until the picker has closed and no network request is in flight.
                        if (m_MaterialSelect.IsEnd() && CNetworkRequest.isStatusConnecting == false)
                        {
                            // Drops protected fragments (m_PrtcFlag 1) from both the selection and
                            // the picker. The indices are sorted in descending order so each
                            // RemoveAt leaves the rest valid: with protected entries at 1 and 3,
                            // index 3 goes first, then 1.
                            List<int> lstRemove = new List<int>();
                            m_lstSelect = m_MaterialSelect.GetSelectMaterial();
                            for (int i = 0; i < m_lstSelect.Count; i++)
                            {
                                if (CEnhancementFragments.GetParam(m_lstSelect[i]).m_Fragment.m_PrtcFlag == 1)
                                {
                                    lstRemove.Add(i);
                                }
                            }
                            lstRemove.Sort( delegate(int a, int b)
                                    {
                                        return b - a;
                                    }
                            );
                            for (int i=0;i<lstRemove.Count;i++)
                            {
                                int nIndex = lstRemove[i];
                                m_MaterialSelect.Deselect(m_lstSelect[nIndex]);
                                m_lstSelect.RemoveAt(nIndex);
                            }
                            // The slots are redrawn with the filtered selection whether the picker
                            // closed with back or with OK.
                            SetMaterialUI();

                            // Back returns to the top without recomputing exp, cost or the
                            // preview.
                            if (m_MaterialSelect.IsBack())
                            {
                                m_Mode = MODE.TOP;
                                ChangeUI(m_Mode);
                            }
                            else if (m_MaterialSelect.IsOk())
                            {
                                // Each material is found by unique ID in m_lstParam. It adds its
                                // rarity base exp, plus 10 for each level above 1, plus its own
                                // stored exp.
                                CEnhancementFragments.CParameter param = CEnhancementFragments.GetParam(m_strSelectID);
                                List<SAME> lstSame = new List<SAME>();

                                int level_sum = 0;

                                m_AddExp = 0;
                                for (int n = 0; n < m_lstSelect.Count; n++)
                                {
                                    foreach (CEnhancementFragments.CParameter p in CEnhancementFragments.m_lstParam)
                                    {
                                        if (m_lstSelect[n] == p.m_strUniqueID)
                                        {
                                            // Example: base exp 100, level 3 and stored exp 50
                                            // give 100 + (30 - 10) + 50 = 170 added to m_AddExp.
                                            long get_exp = p.m_RarityData.m_lBasicExp + (p.m_Fragment.m_Lv * 10 - 10);
                                            m_AddExp += get_exp + p.m_Fragment.m_Exp;

                                            // Same-ID copies count toward a release only while the
                                            // target is below its release max. Each adds its own
                                            // release count plus one to level_sum, so copies at
                                            // release 0 and 1 add 3. Copies above the target's
                                            // level are also recorded.
                                            if (param.m_Fragment.m_Data.m_sID == p.m_Fragment.m_Data.m_sID && param.m_Fragment.m_Release < param.m_Fragment.m_ReleaseMax)
                                            {
                                                if (param.m_Fragment.m_Lv < p.m_Fragment.m_Lv)
                                                {
                                                    SAME same = new SAME();
                                                    same.m_Index = n;
                                                    same.m_Level = p.m_Fragment.m_Lv;
                                                    lstSame.Add(same);
                                                }
                                                level_sum += (p.m_Fragment.m_Release + 1);
                                            }
                                            break;
                                        }
                                    }
                                }

                                // Builds the preview in m_AfterParam from the total exp and
                                // level_sum; SetAfterInfo below reads it.
                                CEnhancementFragments.MakeAfter(m_strSelectID, m_AddExp, level_sum);

                                // Without higher-level same-ID copies, cost is (target base exp +
                                // target level × per-level rate) × material count. Example: base
                                // 100, level 5, rate 10 and three materials give (100 + 50) × 3 =
                                // 450.
                                m_Cost = 0;
                                if (lstSame.Count == 0)
                                {
                                    m_Cost = (param.m_RarityData.m_lBasicExp + param.m_Fragment.m_Lv * param.m_RarityData.m_lReinCostLvCom) * m_lstSelect.Count;
                                }
                                else
                                {
                                    // With such copies, the highest-level one supplies base, level
                                    // and rate instead. A descending sort by level puts it at
                                    // index 0, and a single entry needs no sort.
                                    if (2 <= lstSame.Count)
                                    {
                                        lstSame.Sort(delegate (SAME a, SAME b)
                                        {
                                            return b.m_Level - a.m_Level;
                                        }
                                        );
                                    }
                                    int index = lstSame[0].m_Index;
                                    CEnhancementFragments.CParameter comp = CEnhancementFragments.GetParam(m_lstSelect[index]);
                                    m_Cost = (comp.m_RarityData.m_lBasicExp + comp.m_Fragment.m_Lv * comp.m_RarityData.m_lReinCostLvCom) * m_lstSelect.Count;
                                }

                                m_Mode = MODE.TOP;
                                ChangeUI(m_Mode);
                                SetAfterInfo(m_AddExp);
                                SetFooterUI(m_Cost);
                            }
                        }
                    }
                    break;
                case MODE.CONFIRM:
                    {
                        // Waits for the confirm dialog. OK runs the same request and production
                        // setup as the no-warning path in _PushButton. Cancel re-enables the
                        // buttons that strengthen disabled.
                        if (m_EnhConfirmDialog.IsEnd())
                        {
                            if (m_EnhConfirmDialog.IsOk())
                            {
                                // While another request is connecting, the mode stays CONFIRM and
                                // this check repeats on a later frame.
                                if (CNetworkRequest.isStatusConnecting == false)
                                {
                                    // The server call takes possession IDs, while the production
                                    // takes unique IDs.
                                    string[] selected = GetSelectPossessionIDs();

                                    CEnhancementFragments.CParameter param = CEnhancementFragments.GetParam(m_strSelectID);
                                    CNetworkRequest.ReqApiFragmentReinforce(param.m_Fragment.m_PossessionID, selected);

                                    // The production component is added the first time and reused
                                    // for later enhances.
                                    if (m_Production == null)
                                    {
                                        m_Production = gameObject.AddComponent<CEnhancementProduction>();
                                    }
                                    m_Production.InitFragment(this, m_Canvas.Find("SafeArea"), param, GetSelectIds());

                                    m_Mode = MODE.REINFORCE_0;
                                }
                            }
                            else
                            {
                                m_BtnCtr.Enable(true);

                                m_Mode = MODE.TOP;
                            }
                        }
                    }
                    break;
                case MODE.REINFORCE_0:
                    {
                        // Waits for the reinforce request to finish without an error flag. While
                        // an error is flagged the mode stays here.
                        if (CNetworkRequest.isStatusConnecting == false && CNetworkRequest.isStatusError == false)
                        {
                            // チュートリアル終了登録.
                            if(m_Tutorial == TUTORIAL.STEP_19)
                            {
                                // 終了したので登録.
                                CNetworkRequest.ReqApiTutorialRegister(TutorialCheckID);
                            }

                            // The result prefab is loaded now and kept inactive until REINFORCE_1
                            // adds its controller. Clearing m_TutorialCursor here is the signal
                            // that steps 10, 15 and 19 wait for to know the enhance went through.
                            m_EnhancementResultUI = CResource.LoadPrefab("fragment_power_up_result.prefab", "fragment_power_up_result", m_Canvas.Find("SafeArea"), UtDefine.EAssetBundleType.UI_Fragment);
                            m_EnhancementResultUI.SetActive(false);
                            if(m_TutorialCursor != null)
                            {
                                m_TutorialCursor.Deactivate();
                                m_TutorialCursor = null;
                            }

                            // Starts the production that was prepared when the request was sent.
                            m_Production.Open();
                            m_Mode = MODE.REINFORCE_1;
                        }
                    }
                    break;
                case MODE.REINFORCE_1:
                    {
                        // When the production ends, the before/after panel is hidden, the result
                        // data is filled and the result panel opens. The next state then waits
                        // eight frames.
                        if (m_Production.IsEnd())
                        {
                            m_ProdWait = 8;
                            SetBottomActive(false);

                            // SetResultParam reads its before values from the target's current
                            // entry in CEnhancementFragments. It must run before the AfterToNow
                            // and Delete calls that REINFORCE_2 makes.
                            SetResultParam();
                            m_EnhancementResult = m_EnhancementResultUI.AddComponent<CFragmentEnhancementResult>();
                            m_EnhancementResult.Open(m_ResultParam);
                            m_Mode = MODE.REINFORCE_2;
                        }
                    }
                    break;
                case MODE.REINFORCE_2:
                    {
                        // Prefix decrement: starting from 8, the count reaches 0 on the eighth
                        // REINFORCE_2 frame, which then finalizes.
                        if (--m_ProdWait == 0)
                        {
                            m_Production.DispOff();

                            // AfterToNow and Delete(m_lstSelect) update the shared list for the
                            // finished enhance. The target is then found again by its m_bSelect
                            // flag and its index passed to the list view, because removals ahead
                            // of it change its position.
                            CEnhancementFragments.AfterToNow();

                            CEnhancementFragments.Delete(m_lstSelect);

                            for (int i = 0; i < CEnhancementFragments.m_lstParam.Count; i++)
                            {
                                if (CEnhancementFragments.m_lstParam[i].m_bSelect)
                                {
                                    m_SelectIndex = i;
                                    m_EnhanceList.SetSelectIndex(m_SelectIndex);
                                    break;
                                }
                            }

                            //-------------------------------

                            foreach (string s in m_lstSelect)
                            {
                                // Consumed IDs are kept for the list's Restart on back.
                                m_lstConsumed.Add(s);
                            }

                            // The selection is cleared before the refresh so the slots and footer
                            // show an empty selection.
                            m_MaterialSelect.SelectedClear();
                            m_lstSelect.Clear();

                            m_AddExp = 0;
                            // Coins are reduced locally by the cost that was shown, and floored at
                            // zero.
                            CGameWork.m_PlayerData.m_Coins -= m_Cost;
                            if (CGameWork.m_PlayerData.m_Coins < 0)
                            {
                                CGameWork.m_PlayerData.m_Coins = 0;
                            }

                            m_Cost = 0;

                            // Rebuilds the top view for the updated target in the same order used
                            // on first selection.
                            SetTopUI();

                            SetMaterialUI();

                            SetBaseInfo();

                            SetBeforeInfo();

                            CEnhancementFragments.MakeAfter(m_strSelectID, 0, 0);

                            SetAfterInfo(0);

                            SetFooterUI(0);

                            // The result panel opened in REINFORCE_1 is still up; RESULT waits for
                            // it.
                            m_MaterialSelect.Clean();
                            m_Mode = MODE.RESULT;
                        }
                    }
                    break;
                case MODE.RESULT:
                    {
                        // When the panel closes its object is destroyed, so REINFORCE_0 loads a
                        // fresh one for the next enhance. The buttons disabled by the strengthen
                        // press are enabled again.
                        if (m_EnhancementResult.IsEnd())
                        {
                            Destroy(m_EnhancementResultUI);
                            m_EnhancementResult = null;

                            m_BtnCtr.Enable(true);
                            SetFooterUI(0);

                            m_Mode = MODE.TOP;
                        }
                    }
                    break;
                case MODE.LIST_DETAIL_WAIT:
                    {
                        // Waits for the detail scene to load before watching for it to close.
                        // Otherwise the unload check would pass before the scene ever opened.
                        Scene scene = SceneManager.GetSceneByName("FragmentDetail");
                        if (scene.IsValid())
                        {
                            m_Mode = MODE.LIST_DETAIL;
                        }
                    }
                    break;
                case MODE.TOP_DETAIL_WAIT:
                    {
                        Scene scene = SceneManager.GetSceneByName("FragmentDetail");
                        if (scene.IsValid())
                        {
                            m_Mode = MODE.TOP_DETAIL;
                        }
                    }
                    break;
                case MODE.TOP_DETAIL:
                case MODE.LIST_DETAIL:
                    {
                        {
                            Scene scene = SceneManager.GetSceneByName("FragmentDetail");
                            // The detail scene is gone. A list detail returns to the list. A top
                            // detail redraws the top icon from the current entry and returns to
                            // TOP.
                            if (scene.IsValid() == false)
                            {
                                if (m_Mode == MODE.LIST_DETAIL)
                                {
                                    m_EnhanceList.ReturnDetail();
                                    m_Mode = MODE.ENHANCE_LIST;
                                }
                                else
                                {
                                    CFragmentList.SetFragmentIcon(m_dicUI[UI_TYPE.TOP].Find("Top/Icon_Fragment_224x224_v_NoRare/Object"),
                                        CEnhancementFragments.GetParam(m_strSelectID), CSortDialog.Method.Unassign);
                                    m_Mode = MODE.TOP;
                                }
                            }
                        }
                    }
                    break;
            }
        }
        /// <summary>
        /// Shared by the header back button and, when bound in SetTopUI, the Android back key.
        /// </summary>
        void _BackKey()
        {
            {// Tutorial対応  
                // During the tutorial, back is ignored until STEP_END. At STEP_END it ends the
                // tutorial, removes the cursor and goes on as a normal back.
                if (m_Tutorial != TUTORIAL.STEP_NONE)
                {
                    // チュートリアル中は、チュートリアル答えのボタンしかおせない.
                    if (m_Tutorial != TUTORIAL.STEP_END)
                    {
                        return;
                    }
                    else
                    {
                        {// チュートリアル終了.
                            m_Tutorial = TUTORIAL.STEP_NONE;

                            if(m_TutorialCursor != null)
                            {
                                m_TutorialCursor.Deactivate();
                                m_TutorialCursor = null;
                            }
                        }
                    }
                }
            }

            // Acts only when the back button is interactable and the mode is TOP.
            if (!m_BtnCtr.GetButton(m_strBackBtn).IsInteractable())
            {
                return;
            }

            if (m_Mode != MODE.TOP)
            {
                return;
            }

            // Discards the selection, clears the picker and footer, hides the top view and
            // restarts the list with the consumed IDs before returning to ENHANCE_LIST.
            if (m_lstSelect != null)
            {
                m_lstSelect.Clear();
            }

            m_MaterialSelect.Reset();
            SetMaterialUI();
            SetFooterUI(0);

            m_Canvas.gameObject.SetActive(false);
            m_EnhanceList.Restart(m_lstConsumed);

            CSound.PlaySE(10001);

            m_Mode = MODE.ENHANCE_LIST;
        }
        /// <summary>
        /// Handles every button registered in m_BtnCtr, branching on its key.
        /// </summary>
        void _PushButton(Obdanor.Feature.CButton i_Btn)
        {
            string key = i_Btn.m_Key;

            // BackKey.
            if (key == m_strBackBtn)
            {
                _BackKey();
            }
            // GuideKey.
            else if (key == m_strGuideBtn)
            {
                CGuideWindow.Create(GENERAL_GUIDE_ID); // 汎用ガイドウィンドウ表示.
                CSound.PlaySE(10000);
            }
            //　詳細画面を見る
            else if (key == m_strFragmentDetailBtn)
            {
                // Opens the detail sub mode for the target; TOP_DETAIL_WAIT then tracks that
                // scene.
                CFragmentDetail.SetFragment(CEnhancementFragments.GetParam(m_strSelectID).m_Fragment);
                CHomeMode.AddSubMode(CHomeMode.EMode.FragmentDetail);
                CSound.PlaySE(10000);

                m_Mode = MODE.TOP_DETAIL_WAIT;
            }
            //　強化(十分)
            else if (key == m_strStrengthBtn)
            {
                // Needs a non-empty selection and no request in flight. All buttons are disabled
                // first, and only a cancelled confirm or a closed result panel enables them again.
                if (CNetworkRequest.isStatusConnecting == false && m_lstSelect.Count != 0)
                {
                    m_BtnCtr.Enable(false);

                    // One warning line is added for each flag SetMaterialUI set. Any warning sends
                    // the flow through the confirm dialog.
                    string add = "";
                    if (m_bEquipInclude)
                    {
                        add += "<color=#FF0000>装備中のフラグメントが含まれています。</color>\n";
                    }
                    if (m_bRarity4Include)
                    {
                        add += "<color=#FF0000>★4以上のフラグメントが含まれています。</color>\n";
                    }
                    if (m_bReleaseInclude)
                    {
                        add += "<color=#FF0000>断片解放されたフラグメントが含まれています。</color>\n";
                    }

                    if (0 < add.Length)
                    {
                        {
                            add += "\n本当によろしいですか？\n※実行すると選択中のフラグメントは失われます。";

                            m_EnhConfirmDialog.Open(add);
                            m_Mode = MODE.CONFIRM;
                        }
                    }
                    else
                    {
                        // With no warnings, the request goes out at once with the materials'
                        // possession IDs, the production is prepared with their unique IDs, and
                        // the mode waits in REINFORCE_0.
                        string[] selected = GetSelectPossessionIDs();

                        CEnhancementFragments.CParameter param = CEnhancementFragments.GetParam(m_strSelectID);
                        CNetworkRequest.ReqApiFragmentReinforce(param.m_Fragment.m_PossessionID, selected);
                        
                        if (m_Production == null)
                        {
                            m_Production = gameObject.AddComponent<CEnhancementProduction>();
                        }
                        m_Production.InitFragment(this, m_Canvas.Find("SafeArea"), param, GetSelectIds());

                        CSound.PlaySE(10000);

                        m_Mode = MODE.REINFORCE_0;
                    }
                }
            }
            //　選択を解除し戻る
            else if (key == m_strSelectCancelBtn)
            {
                // Clears the selection here and in the picker, then resets the preview to the
                // no-material state.
                CSound.PlaySE(10001);

                m_lstSelect.Clear();
                SetMaterialUI();
                SetFooterUI(0);

                if(m_MaterialSelect != null)
                {
                    m_MaterialSelect.Reset();
                }

                CEnhancementFragments.MakeAfter(m_strSelectID, 0, 0);
                m_AddExp = 0;
                SetAfterInfo(0);
            }
            // 素材をタップ
            else if (key == m_strSelectMaterial)
            {
                // During the tutorial, slot taps only work at the steps that wait for a selection:
                // 08, 13 and 17.
                bool bClick = true;

                // チュートリアル会話時はクリックさせない.
                {// Tutorial対応  
                    if (m_Tutorial != TUTORIAL.STEP_NONE)
                    {
                        // チュートリアル状態で選択可能状態のときのみ、選択可能にするよ.
                        if (m_Tutorial == TUTORIAL.STEP_08 || m_Tutorial == TUTORIAL.STEP_13 || m_Tutorial == TUTORIAL.STEP_17)
                        {
                            bClick = true;
                        }
                        else
                        {
                            bClick = false;
                        }

                    }
                }

                if(bClick)
                {
                    CSound.PlaySE(10000);
                    m_Mode = MODE.SELECT_MATERIAL;
                    ChangeUI(m_Mode);
                    // The second argument tells the picker whether nothing is selected yet.
                    // Opening the picker also removes any tutorial cursor on the slots.
                    m_MaterialSelect.Open(m_strSelectID, m_lstSelect == null || m_lstSelect.Count == 0);

                    if(m_TutorialCursor != null)
                    {
                        m_TutorialCursor.Deactivate();
                        m_TutorialCursor = null;
                    }
                }
                
            }
        }

        /// <summary>
        /// TOP shows only the top view and SELECT_MATERIAL only the list. Callers pass just these
        /// two modes.
        /// </summary>
        void ChangeUI(MODE mode)
        {
            m_dicUI[UI_TYPE.TOP].gameObject.SetActive(mode == MODE.TOP);
            m_dicUI[UI_TYPE.LIST].gameObject.SetActive(mode == MODE.SELECT_MATERIAL);
        }

        /// <summary>
        /// Shows or hides the before/after panel; REINFORCE_1 hides it while the result panel is
        /// up.
        /// </summary>
        public void SetBottomActive(bool b_active)
        {
            Transform bottom = m_dicUI[UI_TYPE.TOP].Find("Bottom");
            bottom.gameObject.SetActive(b_active);
        }

        private void SetTopUI()
        {
            // Runs on every target selection; the GetButtonObj checks keep each button from being
            // registered twice.
            Transform contents = m_dicUI[UI_TYPE.TOP].Find("Header_Title");
            contents.Find("Title/Img_Base_Pos").gameObject.SetActive(false);
            contents.Find("Content_Btn_Header").gameObject.SetActive(false);

            // チュートリアルクリアしたよ.
            if (IsTutorialClear())
            {
                {// Tutorial用の戻るボタン表示.
                    // "Btn_Back_Horizontal" : 成長画面の戻るボタンを表示.

                    if (m_BtnCtr.GetButtonObj(m_strBackBtn) == null)
                    {
                        // With the tutorial cleared, the Android back key is bound to _BackKey as
                        // well as the on-screen button.
                        m_BtnCtr.AddButton(m_strBackBtn, contents.Find(m_strBackBtn).gameObject, _PushButton);

                        // バックキーボタン登録
                        m_BtnCtr.GetButton(m_strBackBtn).SetAndroidBackKey(() =>
                        {
                            _BackKey();
                        }
                        );
                    }
                }
            }
            else
            {
                if (m_BtnCtr.GetButtonObj(m_strBackBtn) == null)
                {
                    m_BtnCtr.AddButton(m_strBackBtn, contents.Find(m_strBackBtn).gameObject, _PushButton);
                }
            }

            
            contents.Find(m_strMenuBtn).gameObject.SetActive(false);

            // The guide button is always shown and registered once.
            GameObject button = contents.Find("Title/Btn_Guide").gameObject;
            button.SetActive(true);
            if (m_BtnCtr.GetButtonObj(m_strGuideBtn) == null)
            {
                m_BtnCtr.AddButton(m_strGuideBtn, button, _PushButton);
            }

            //--------------------------------------------------------------
            // 汎用ガイドウィンドウ表示.
            if (CGuideWindow.IsFirstBoot(GENERAL_GUIDE_ID))
            {
                // The guide window also opens by itself the first time, as
                // CGuideWindow.IsFirstBoot reports.
                CGuideWindow.Create(GENERAL_GUIDE_ID);
            }
            //--------------------------------------------------------------
        }
        /// <summary>
        /// Fills the target's name, icon, rarity stars, release pips and cost.
        /// </summary>
        private void SetBaseInfo()
        {
            CEnhancementFragments.CParameter param = CEnhancementFragments.GetParam(m_strSelectID);
            Transform contents = m_dicUI[UI_TYPE.TOP].Find("Top");

            if (m_BtnCtr.GetButtonObj(m_strFragmentDetailBtn) == null)
            {
                m_BtnCtr.AddButton(m_strFragmentDetailBtn, contents.Find(m_strFragmentDetailBtn).gameObject, _PushButton);
            }
            contents.Find("Txt_Frg_Name").gameObject.GetComponent<TextMeshProUGUI>().text = param.m_Fragment.m_Data.m_sName;
            Transform icon = contents.Find("Icon_Fragment_224x224_v_NoRare/Object");
            CFragmentList.SetFragmentIcon(icon, param, CSortDialog.Method.Unassign);
            // The limit and rarity badges of the shared icon are hidden, and its button is
            // disabled below.
            icon.Find("Icon_Limit").gameObject.SetActive(false);
            icon.Find("Icon_Rare").gameObject.SetActive(false);
            contents.Find("Icon_Fragment_224x224_v_NoRare").gameObject.GetComponent<Button>().enabled = false;

            Transform stars = contents.Find("Stars");
            // Shows the first GetRank() star children: rank 3 lights children 0 to 2.
            for (int i = 0; i < stars.childCount; i++)
            {
                stars.GetChild(i).gameObject.SetActive(i < param.m_RarityData.GetRank());
            }

            Transform limit_break = contents.Find("LimitBreak");
            // Release pips are children 4 to 7. All four are hidden, then the first m_Release are
            // shown, so release 2 lights children 4 and 5.
            for (int i=0;i<4;i++)
            {
                limit_break.GetChild(4 + i).gameObject.SetActive(false);
            }
            for (int i = 0; i < param.m_Fragment.m_Release; i++)
            {
                limit_break.GetChild(4 + i).gameObject.SetActive(true);
            }

            contents.Find("Txt_Cost_Num").gameObject.GetComponent<TextMeshProUGUI>().text = param.m_RarityData.m_iCost.ToString();

        }
        private void SetMaterialUI()
        {
            Transform contents = m_dicUI[UI_TYPE.TOP].Find("Top");
            GameObject slot_all = contents.Find("Item_Slots/Img_Raycast_Area").gameObject;
            // The raycast area over all slots is the single button that opens the picker.
            if (m_BtnCtr.GetButtonObj(m_strSelectMaterial) == null)
            {
                m_BtnCtr.AddButton(m_strSelectMaterial, slot_all, _PushButton);
            }
            // The information band shows only while nothing is selected.
            bool b_sel = m_lstSelect == null || m_lstSelect.Count == 0;
            contents.Find("Item_Slots/Img_Information_band").gameObject.SetActive(b_sel);

            Transform slots = contents.Find("Item_Slots");
            int selected = 0;

            m_bRarity4Include   = false;
            m_bEquipInclude     = false;
            m_bReleaseInclude   = false;
            // Thirty slots, named Img_Item_Slot_01 to _30 through the {0:00} padding. An icon
            // prefab is loaded into an empty slot once and reused on later calls.
            for (int i = 1; i <= 30; i++)
            {
                Transform icon = slots.Find(string.Format("Img_Item_Slot_{0:00}/icon", i));
                icon.gameObject.GetComponent<RectTransform>().anchoredPosition3D = new Vector3(0, 0, 0);
                GameObject obj = icon.childCount == 0 ?
                    CResource.LoadPrefab("Icon_Fragment_224x224.prefab", "Icon_Fragment_224x224", icon, UtDefine.EAssetBundleType.UI_Common) :
                    icon.GetChild(0).gameObject;

                // Slots are filled in selection order and the rest hidden. Only base, thumbnail
                // and frame stay visible on each icon.
                if (!b_sel && selected < m_lstSelect.Count)
                {
                    obj.SetActive(true);
                    Transform frag = obj.transform.Find("Object");
                    CEnhancementFragments.CParameter param = CEnhancementFragments.GetParam(m_lstSelect[selected++]);
                    CFragmentList.SetFragmentIcon(frag, param, CSortDialog.Method.Unassign);
                    foreach (Transform t in frag)
                    {
                        t.gameObject.SetActive(t.name == "Base" || t.name == "Icon_Thumbnail" || t.name == "Frame");
                    }

                    // Warning flags: rank 4 or higher, equipped as fragment or support, or any
                    // release.
                    if (4 <= param.m_RarityData.GetRank())
                    {
                        m_bRarity4Include = true;
                    }
                    if (param.m_Fragment.m_FragmEquip || param.m_Fragment.m_SupportEquip)
                    {
                        m_bEquipInclude = true;
                    }
                    if (param.m_Fragment.m_Release != 0)
                    {
                        m_bReleaseInclude = true;
                    }

                }
                else
                {
                    obj.SetActive(false);
                }
            }
        }
        /// <summary>
        /// Fills the before panel from the target's current values.
        /// </summary>
        private void SetBeforeInfo()
        {
            CEnhancementFragments.CParameter param = CEnhancementFragments.GetParam(m_strSelectID);
            // True when the target has reached its release max. It picks the complete label and
            // the level-2 skill texts.
            bool b_limit1 = param.m_Fragment.m_Release == param.m_Fragment.m_ReleaseMax;
            Transform contents = m_dicUI[UI_TYPE.TOP].Find("Bottom/Before");

            bool b_max = param.m_Fragment.m_Lv == param.m_Fragment.m_LvMax;
            // Exp still needed for the next level, or 0 at max level.
            long next_lv_exp = b_max ? 0 : param.GetNextLevelExp() - param.m_Fragment.m_Exp;
            contents.Find("Txt_Next_Num").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(next_lv_exp);

            // The bar shows progress within the current level. With level thresholds 100 and 300
            // and exp 200, fill is 100 / 200 = 0.5. At max level the divisor is forced to 0 and
            // the bar empties.
            float     exp = (float)param.m_Fragment.m_Exp - (float)param.GetNowLevelExp();
            float next_lv = (float)param.GetNextLevelExp() - (float)param.GetNowLevelExp();
            if (b_max)
            {
                next_lv = 0.0f;
            }
            contents.Find("Img_Exp_Bar_01").gameObject.GetComponent<Image>().fillAmount = next_lv == 0 ? 0 : exp / next_lv;

            // m_iMaxLevel is indexed by release count and gives the level cap at the current
            // release. Reaching it shows the max markers.
            bool b_Break = param.m_Fragment.m_Lv == param.m_RarityData.m_iMaxLevel[param.m_Fragment.m_Release];
            contents.Find("Img_Exp_Bar_01/Img_Exp_Bar_Max").gameObject.SetActive(b_Break);

            contents.Find("Img_Txt_Max").gameObject.SetActive(b_Break);

            int lv_max = param.m_RarityData.m_iMaxLevel[param.m_Fragment.m_Release];
            contents.Find("Txt_Lv_Limit_Num").gameObject.GetComponent<TextMeshProUGUI>().text = lv_max.ToString();
            contents.Find("Txt_Lv_Now_Num").gameObject.GetComponent<TextMeshProUGUI>().text = param.m_Fragment.m_Lv.ToString();

            // Exactly one of the two release labels is shown.
            contents.Find("Img_Txt_LimitBreak").gameObject.SetActive(!b_limit1);
            contents.Find("Img_Txt_LimitBreak_Complete").gameObject.SetActive(b_limit1);

            Transform limit_break = contents.Find("LimitBreak");
            for (int i = 0; i < 4; i++)
            {
                limit_break.GetChild(4 + i).gameObject.SetActive(false);
            }
            for (int i = 0; i < param.m_Fragment.m_Release; i++)
            {
                limit_break.GetChild(4 + i).gameObject.SetActive(true);
            }

            // Stats are shown in the order HP, attack, defence, special attack, special defence.
            contents.Find("Txt_Hp_Num").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(param.m_Fragment.m_Hp);
            contents.Find("Txt_Atk_Num").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(param.m_Fragment.m_PhyAtk);
            contents.Find("Txt_Df_Num").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(param.m_Fragment.m_PhyDef);
            contents.Find("Txt_Sp_Num").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(param.m_Fragment.m_SpeAtk);
            contents.Find("Txt_Sp_Df_Num").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(param.m_Fragment.m_SpeDef);

            string strInfo = "";
            // Lists the info of each skill at level 2 once fully released, otherwise at level 1,
            // from its first candidate. Skills without setting data are skipped.
            foreach (CFragments.CParameter.CSkill skill in param.m_Fragment.m_Skills)
            {
                if (b_limit1)
                {
                    if (skill.m_Lv != 2)
                    {
                        continue;
                    }
                }
                else
                {
                    if (skill.m_Lv != 1)
                    {
                        continue;
                    }
                }

                DSkillSettingData skillinfo = DSkillSetting.GetData(skill.m_Candidate[0]);
                if (skillinfo != null)
                {
                    strInfo += skillinfo.m_sInfo + "\n";
                }
            }
            contents.Find("Description/Scroll View/Viewport/Content/Txt_Description").gameObject.GetComponent<TextMeshProUGUI>().text = strInfo;
        }
        /// <summary>
        /// Fills the after panel from m_AfterParam, which MakeAfter must have rebuilt for the
        /// current selection. add_exp is only displayed.
        /// </summary>
        private void SetAfterInfo(long add_exp)
        {
            CEnhancementFragments.CParameter bef = CEnhancementFragments.GetParam(m_strSelectID);
            CEnhancementFragments.CParameter aft = CEnhancementFragments.m_AfterParam;

            // Same full-release test as SetBeforeInfo, applied to the preview.
            bool b_limit1 = aft.m_Fragment.m_Release == aft.m_Fragment.m_ReleaseMax;
            Transform contents = m_dicUI[UI_TYPE.TOP].Find("Bottom/After");

            //--------------------------------------------
            Color white = new Color(1, 1, 1, 1);
            Color yellow = new Color(0xFD / 255.0f, 0xE3 / 255.0f, 0x48 / 255.0f, 1);
            TextMeshProUGUI txt = contents.Find("Txt_Get_Num").gameObject.GetComponent<TextMeshProUGUI>();
            txt.text = string.Format("{0}", CString.ChangeCommaNumberL(add_exp));
            // Values that rise are yellow, the others white.
            txt.color = 0 < add_exp ? yellow : white;

            float exp = (float)aft.m_Fragment.m_Exp - (float)aft.GetNowLevelExp();
            float next_lv = (float)aft.GetNextLevelExp() - (float)aft.GetNowLevelExp();
            contents.Find("Img_Exp_Bar_01_y").gameObject.GetComponent<Image>().fillAmount = next_lv == 0 ? 0 : exp / next_lv;

            // The inner bar shows the before progress only when the preview keeps the same level.
            // After a level-up it is 0 and only the after bar remains.
            float exp2 = (float)bef.m_Fragment.m_Exp - (float)bef.GetNowLevelExp();
            float next_lv2 = (float)bef.GetNextLevelExp() - (float)bef.GetNowLevelExp();
            float amount = 0.0f;    // ゲージの表示がなくならないようにする.
            if (bef.m_Fragment.m_Lv == aft.m_Fragment.m_Lv)
            {// 合成してもレベル上昇してないよ.
                amount =  next_lv2 == 0 ? 0 : exp2 / next_lv2;
            }
            contents.Find("Img_Exp_Bar_01_y/Img_Exp_Bar_01_g").gameObject.GetComponent<Image>().fillAmount = amount;

            // As in SetBeforeInfo, the cap comes from m_iMaxLevel at the preview's release count.
            bool b_break = aft.m_Fragment.m_Lv == aft.m_RarityData.m_iMaxLevel[aft.m_Fragment.m_Release];
            contents.Find("Img_Exp_Bar_Max").gameObject.SetActive(b_break);
            contents.Find("Img_Txt_Max").gameObject.SetActive(b_break);

            TextMeshProUGUI l_txt = contents.Find("Txt_Lv_Limit_Num").gameObject.GetComponent<TextMeshProUGUI>();
            // The cap turns yellow when the preview gains a release, and the level turns yellow
            // when it rises.
            l_txt.text = aft.m_RarityData.m_iMaxLevel[aft.m_Fragment.m_Release].ToString();
            l_txt.color = bef.m_Fragment.m_Release < aft.m_Fragment.m_Release ? yellow : white;

            TextMeshProUGUI b_txt = contents.Find("Txt_Lv_Now_Num").gameObject.GetComponent<TextMeshProUGUI>();
            b_txt.text = aft.m_Fragment.m_Lv.ToString();
            b_txt.color = bef.m_Fragment.m_Lv < aft.m_Fragment.m_Lv ? yellow : white;

            Transform limit_break = contents.Find("LimitBreak");
            for (int i = 0; i < 4; i++)
            {
                limit_break.GetChild(4 + i).gameObject.SetActive(false);
            }
            for (int i = 0; i < aft.m_Fragment.m_Release; i++)
            {
                limit_break.GetChild(4 + i).gameObject.SetActive(true);
            }
            
            // Three label states: below the release max shows Off, reaching the max with this
            // enhance shows On, already at the max shows Complete.
            if (aft.m_Fragment.m_Release < aft.m_Fragment.m_ReleaseMax)
            {
                contents.Find("Img_Txt_LimitBreak_Off").gameObject.SetActive(true);
                contents.Find("Img_Txt_LimitBreak_On").gameObject.SetActive(false);
                contents.Find("Img_Txt_LimitBreak_Complete").gameObject.SetActive(false);
            }
            else if (bef.m_Fragment.m_Release < aft.m_Fragment.m_Release && b_limit1)
            {
                contents.Find("Img_Txt_LimitBreak_Off").gameObject.SetActive(false);
                contents.Find("Img_Txt_LimitBreak_On").gameObject.SetActive(true);
                contents.Find("Img_Txt_LimitBreak_Complete").gameObject.SetActive(false);
            }
            else if (bef.m_Fragment.m_Release == aft.m_Fragment.m_Release && b_limit1)
            {
                contents.Find("Img_Txt_LimitBreak_Off").gameObject.SetActive(false);
                contents.Find("Img_Txt_LimitBreak_On").gameObject.SetActive(false);
                contents.Find("Img_Txt_LimitBreak_Complete").gameObject.SetActive(true);
            }

            // Both arrays are read by index in the same stat order as the five label names.
            int[] bef_param = bef.GetParam();
            int[] aft_param = aft.GetParam();
            string[] strParamCtrlID = new string[] { "Txt_Hp_Num", "Txt_Atk_Num", "Txt_Df_Num", "Txt_Sp_Num", "Txt_Sp_Df_Num" };
            for (int i=0;i< strParamCtrlID.Length;i++)
            {
                TextMeshProUGUI txt_param = contents.Find(strParamCtrlID[i]).gameObject.GetComponent<TextMeshProUGUI>();
                txt_param.text = CString.ChangeCommaNumberL(aft_param[i]);
                txt_param.color = bef_param[i] < aft_param[i] ? yellow : white;
            }

            string strInfo = "";
            foreach (CFragments.CParameter.CSkill skill in aft.m_Fragment.m_Skills)
            {
                if (b_limit1)
                {
                    if (skill.m_Lv != 2)
                    {
                        continue;
                    }
                }
                else
                {
                    if (skill.m_Lv != 1)
                    {
                        continue;
                    }
                }

                DSkillSettingData skillinfo = DSkillSetting.GetData(skill.m_Candidate[0]);
                if(skillinfo != null)
                {
                    strInfo += skillinfo.m_sInfo + "\n";
                }
            }

            GameObject objOff = contents.Find("Description/Scroll View/Viewport/Content/Txt_Description_off").gameObject;
            GameObject objOn = contents.Find("Description/Scroll View/Viewport/Content/Txt_Description_on").gameObject;
            // The text goes to the on field only when this enhance completes the release,
            // otherwise to the off field.
            if (b_limit1 && bef.m_Fragment.m_Release < aft.m_Fragment.m_Release)
            {// ブレイク画像の場合.
                objOff.SetActive(false);
                objOn.SetActive(true);
                TextMeshProUGUI txt_param = objOn.GetComponent<TextMeshProUGUI>();
                txt_param.text = strInfo;
            }
            else
            {
                objOff.SetActive(true);
                objOn.SetActive(false);
                TextMeshProUGUI txt_param = objOff.GetComponent<TextMeshProUGUI>();
                txt_param.text = strInfo;
            }

        }
        /// <summary>
        /// Registers the footer buttons once, enables or disables strengthen and cancel, and shows
        /// the cost, coins and attention lines.
        /// </summary>
        private void SetFooterUI(long cost)
        {
            Transform footer = m_dicUI[UI_TYPE.TOP].Find("Footer");
            {
                if (m_BtnCtr.GetButtonObj(m_strStrengthBtn) == null)
                {
                    m_BtnCtr.AddButton(m_strStrengthBtn, footer.Find("Content_Total/Btn_Strengthen").gameObject, _PushButton);
                }
                if (m_BtnCtr.GetButtonObj(m_strSelectCancelBtn) == null)
                {
                    m_BtnCtr.AddButton(m_strSelectCancelBtn, footer.Find("Content_Total/Btn_Select_Cancel").gameObject, _PushButton);
                }

                Transform contents = footer.Find("Content_Total");

                CEnhancementFragments.CParameter param = CEnhancementFragments.GetParam(m_strSelectID);

                bool b_can_select = true;   // 選択が可能か、選択解除ボタンの活性不活性用
                bool b_can_press = true;    // クリックが可能か、強化ボタン可能不可能用
                //----------------------------------------------
                // 選択解除ボタンの活性不活性判定
                if (m_lstSelect == null || m_lstSelect.Count == 0)
                {// 選択数が０だよ.
                    // Cancel needs a selection. Strengthen also needs enough coins. If the target
                    // is at its level cap, it further needs a release count below m_LimitBreakMax
                    // and at least one same-ID material.
                    b_can_press = false;
                    b_can_select = false;
                }
                else if (CGameWork.m_PlayerData.m_Coins < cost)
                {// コスト足りないね.
                    b_can_press = false;
                }
                else
                {
                    if (param.IsLevelLimit())
                    {
                        if (param.m_Fragment.m_Release < m_LimitBreakMax)
                        {
                            // Example: a capped target with no copy of itself among the materials
                            // leaves b_can_break true and strengthen off.
                            bool b_can_break = true;
                            foreach (string m_strID in m_lstSelect)
                            {
                                CEnhancementFragments.CParameter comp = CEnhancementFragments.GetParam(m_strID);
                                if (comp != null)
                                {
                                    if (comp.m_Fragment.m_Data.m_sID == param.m_Fragment.m_Data.m_sID)
                                    {
                                        b_can_break = false;
                                        break;
                                    }
                                }
                            }

                            if (b_can_break)
                            {
                                b_can_press = false;
                            }
                        }
                        else
                        {
                            b_can_press = false;
                        }
                    }
                }

                // Enables or disables only these two buttons; other buttons keep their state.
                m_BtnCtr.Enable(m_strStrengthBtn, b_can_press);
                m_BtnCtr.Enable(m_strSelectCancelBtn, b_can_select);

                //----------------------------------------------

                contents.Find("Attention/Text_Attention/Level").gameObject.SetActive(param.IsLevelLimit());
                // The fragment note shows only when the target is capped and can still be
                // released.
                contents.Find("Attention/Text_Attention/Fragment").gameObject.SetActive(param.IsLevelLimit() && param.m_Fragment.m_Release < param.m_Fragment.m_ReleaseMax);
                bool b_sel = m_lstSelect == null || m_lstSelect.Count == 0;
                contents.Find("Attention/Text_Attention/ItemSelect").gameObject.SetActive(b_sel);
                // Cost and coin stock are both written every call. The stock number exists twice,
                // once for the short-of-coins case.
                contents.Find("Num_Use_Op").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(cost);
                contents.Find("Num_Stock_Op_Lack").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(CGameWork.m_PlayerData.m_Coins);
                contents.Find("Num_Stock_Op").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(CGameWork.m_PlayerData.m_Coins);
                // Short of coins swaps in the lack number and the coin note. With a selection and
                // enough coins the normal number shows. With no selection only the coin note is
                // hidden.
                if (CGameWork.m_PlayerData.m_Coins < cost)
                {
                    contents.Find("Num_Stock_Op_Lack").gameObject.SetActive(true);
                    contents.Find("Num_Stock_Op").gameObject.SetActive(false);
                    contents.Find("Attention/Text_Attention/Op").gameObject.SetActive(true);
                }
                else if (b_sel == false)
                {
                    contents.Find("Num_Stock_Op").gameObject.SetActive(true);
                    contents.Find("Num_Stock_Op_Lack").gameObject.SetActive(false);
                    contents.Find("Attention/Text_Attention/Op").gameObject.SetActive(false);
                }
                else
                {
                    contents.Find("Attention/Text_Attention/Op").gameObject.SetActive(false);
                }
                // The campaign note is always hidden here.
                contents.Find("Attention/Campaign").gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Maps each selected unique ID to its possession ID for the server request. An ID missing
        /// from m_lstParam leaves null in its slot.
        /// </summary>
        private string[] GetSelectPossessionIDs()
        {
            string[] selected = new string[m_lstSelect.Count];
            for (int i = 0; i < selected.Length; i++)
            {
                foreach (CEnhancementFragments.CParameter param in CEnhancementFragments.m_lstParam)
                {
                    if (param.m_strUniqueID == m_lstSelect[i])
                    {
                        selected[i] = param.m_Fragment.m_PossessionID;
                        break;
                    }
                }
            }
            return selected;
        }

        /// <summary>
        /// Returns the selected unique IDs found in m_lstParam, in selection order, with null for
        /// any that are missing.
        /// </summary>
        private string[] GetSelectIds()
        {
            string[] selected = new string[m_lstSelect.Count];
            for (int i = 0; i < selected.Length; i++)
            {
                foreach (CEnhancementFragments.CParameter param in CEnhancementFragments.m_lstParam)
                {
                    if (param.m_strUniqueID == m_lstSelect[i])
                    {
                        selected[i] = param.m_strUniqueID;
                        break;
                    }
                }
            }
            return selected;
        }

        /// <summary>
        /// Fills m_ResultParam from the target's current entry as "before" and from
        /// CGameWork.m_FragmentReinforce.m_After as "after".
        /// </summary>
        private void SetResultParam()
        {
            CEnhancementFragments.CParameter before = CEnhancementFragments.GetParam(m_strSelectID);
            CEnhancementFragments.CParameter after = new CEnhancementFragments.CParameter(CGameWork.m_FragmentReinforce.m_After);

            m_ResultParam.m_strID                 = before.m_Fragment.m_Data.m_sID;
            // m_Exp holds the before level floor, the before exp, the exp gained (after minus
            // before) and the after next-level threshold. m_Level holds the before level, the
            // after level and the after cap.
            m_ResultParam.m_Exp[0]                = before.GetNowLevelExp();
            m_ResultParam.m_Exp[1]                = before.m_Fragment.m_Exp;
            m_ResultParam.m_Exp[2]                = after.m_Fragment.m_Exp - before.m_Fragment.m_Exp;
            m_ResultParam.m_Exp[3]                = after.GetNextLevelExp();
            m_ResultParam.m_Level[0]              = before.m_Fragment.m_Lv;
            m_ResultParam.m_Level[1]              = after.m_Fragment.m_Lv;
            m_ResultParam.m_Level[2]              = after.m_RarityData.m_iMaxLevel[after.m_Fragment.m_Release];
            m_ResultParam.m_LimitBreak[0]         = before.m_Fragment.m_Release;
            m_ResultParam.m_LimitBreak[1]         = after.m_Fragment.m_Release;
            m_ResultParam.m_BeforeParam[0]        = before.m_Fragment.m_Hp;
            m_ResultParam.m_BeforeParam[1]        = before.m_Fragment.m_PhyAtk;
            m_ResultParam.m_BeforeParam[2]        = before.m_Fragment.m_PhyDef;
            m_ResultParam.m_BeforeParam[3]        = before.m_Fragment.m_SpeAtk;
            m_ResultParam.m_BeforeParam[4]        = before.m_Fragment.m_SpeDef;
            m_ResultParam.m_AfterParam[0]         = after.m_Fragment.m_Hp;
            m_ResultParam.m_AfterParam[1]         = after.m_Fragment.m_PhyAtk;
            m_ResultParam.m_AfterParam[2]         = after.m_Fragment.m_PhyDef;
            m_ResultParam.m_AfterParam[3]         = after.m_Fragment.m_SpeAtk;
            m_ResultParam.m_AfterParam[4]         = after.m_Fragment.m_SpeDef;
            m_ResultParam.m_BeforeSkill           = before.m_Fragment.m_Skills;
            m_ResultParam.m_AfterSkill            = after.m_Fragment.m_Skills;
            // The exp table comes from the before fragment's exp ID.
            m_ResultParam.m_ExpData               = DFragmentExp.GetData(before.m_Fragment.m_Data.m_sExpID);
            m_ResultParam.m_RarityData            = before.m_RarityData;
        }

        /// <summary>
        /// チュートリアル.
        /// </summary>
        private void Tutorial()
        {
            // Advances at most one step per TOP frame. 05 plays a talk. 06 waits for it, points at
            // the slots and marks a material. 08 waits for the pick and points at strengthen. 10
            // waits for REINFORCE_0 to clear the cursor and plays the next talk. 11 to 13 and 15_
            // to 17 repeat this. 19 plays the last talk, and 20 points at back.
            switch (m_Tutorial)
            {
                // 開始.
                case TUTORIAL.STEP_05:
                    {
                        // StartCoroutine runs PlayTutorialAdv up to its first yield at once. So
                        // m_bTutorialAdvEnd is already false when STEP_06 checks it.
                        StartCoroutine(PlayTutorialAdv("tutorial_1202"));

                        m_Tutorial = TUTORIAL.STEP_06;
                    }
                    break;
                // チュートリアル会話他.
                case TUTORIAL.STEP_06:
                    {
                        if (m_bTutorialAdvEnd == true)
                        {
                            //----選択フラグメント
                            // カーソル.
                            {
                                // 対象オブジェクト.
                                GameObject objTarget = m_dicUI[UI_TYPE.TOP].Find("Top/Item_Slots").gameObject;

                                // 矢印あてたいGameObjectを登録.
                                CTutorialCursor.FrameDescription desc = CTutorialCursor.FrameDescription.NewDescription(
                                    CTutorialCursor.FrameType.Box,
                                    new Vector2(50, 50),
                                    Vector2.zero
                                    );
                                // Cursor below the slot area; a slot tap or REINFORCE_0 removes
                                // it.
                                m_TutorialCursor = CTutorialCursor.Activate(objTarget, CTutorialCursor.Position.Bottom, null, 0.5f, desc);
                            }
                            // フラグメント閃光追加.
                            { 
                                List<string> lstFragmentID = new List<string>();
                                
                                lstFragmentID.Add("fra010002");// イブ

                                // Tells the picker which fragment ID to mark for this step.
                                m_MaterialSelect.SetTutorialMaterial(lstFragmentID);
                            }

                            // Goes straight to the step that waits for the pick.
                            m_Tutorial = TUTORIAL.STEP_08;
                        }
                    }
                    break;
                // チュートリアル会話後.
                case TUTORIAL.STEP_07:
                    {   // 上に同じ.
                        m_Tutorial = TUTORIAL.STEP_08;
                    }
                    break;
                case TUTORIAL.STEP_08:
                    {
                        // Moves on once the picker reports a finished selection.
                        if(m_MaterialSelect.IsSelectFinish())
                        {
                            // 強化矢印
                            //----強化ボタン
                            {
                                // 対象オブジェクト.
                                CButton btn = m_BtnCtr.GetButton(m_strStrengthBtn);

                                // 矢印あてたいGameObjectを登録.
                                CTutorialCursor.FrameDescription desc = CTutorialCursor.FrameDescription.NewDescription(
                                    CTutorialCursor.FrameType.Box,
                                    new Vector2(50, 50),
                                    Vector2.zero
                                    );
                                m_TutorialCursor = CTutorialCursor.Activate(btn, CTutorialCursor.Position.Top, null, 0.5f, desc);
                            }
                            // STEP_10 waits until REINFORCE_0 clears this cursor.
                            m_Tutorial = TUTORIAL.STEP_10;
                        }
                    }
                    break;
                // 選択中.
                case TUTORIAL.STEP_09:
                    {
                        m_Tutorial = TUTORIAL.STEP_10;
                    }
                    break;
                // 強化したよ後.
                case TUTORIAL.STEP_10:
                    {
                        // A null cursor means REINFORCE_0 has removed the strengthen cursor, so
                        // the enhance went through.
                        if (m_TutorialCursor == null)
                        {// 強化終了したよ.
                            {
                                // 強化達成後チュートリアル.
                                StartCoroutine(PlayTutorialAdv("tutorial_1203"));

                                // STEP_11 waits for this talk to end.
                                m_Tutorial = TUTORIAL.STEP_11;
                            }
                        }
                    }
                    break;
                case TUTORIAL.STEP_11:
                    {
                        if(m_bTutorialAdvEnd)
                        {
                            //----選択フラグメント
                            // カーソル.
                            {
                                // 対象オブジェクト.
                                GameObject objTarget = m_dicUI[UI_TYPE.TOP].Find("Top/Item_Slots").gameObject;

                                // 矢印あてたいGameObjectを登録.
                                CTutorialCursor.FrameDescription desc = CTutorialCursor.FrameDescription.NewDescription(
                                    CTutorialCursor.FrameType.Box,
                                    new Vector2(50, 50),
                                    Vector2.zero
                                    );
                                m_TutorialCursor = CTutorialCursor.Activate(objTarget, CTutorialCursor.Position.Bottom, null, 0.5f, desc);
                            }
                            // フラグメント閃光追加.
                            {
                                List<string> lstFragmentID = new List<string>();
                                // The second round marks a different fragment ID.
                                lstFragmentID.Add("fra010001");// スレイブ

                                m_MaterialSelect.SetTutorialMaterial(lstFragmentID);
                            }

                            // STEP_13 repeats the pick-then-strengthen wait.
                            m_Tutorial = TUTORIAL.STEP_13;
                        }
                    }
                    break;
                case TUTORIAL.STEP_12:
                    {   // 上に同じ.
                        m_Tutorial = TUTORIAL.STEP_13;
                    }
                    break;
                case TUTORIAL.STEP_13:
                    {
                        if(m_MaterialSelect.IsSelectFinish())
                        {
                            // 強化矢印
                            //----強化ボタン
                            {
                                // 対象オブジェクト.
                                CButton btn = m_BtnCtr.GetButton(m_strStrengthBtn);

                                // 矢印あてたいGameObjectを登録.
                                CTutorialCursor.FrameDescription desc = CTutorialCursor.FrameDescription.NewDescription(
                                    CTutorialCursor.FrameType.Box,
                                    new Vector2(50, 50),
                                    Vector2.zero
                                    );
                                m_TutorialCursor = CTutorialCursor.Activate(btn, CTutorialCursor.Position.Top, null, 0.5f, desc);
                            }
                            // STEP_15 waits for this round's enhance.
                            m_Tutorial = TUTORIAL.STEP_15;
                        }
                    }
                    break;
                // 選択中.
                case TUTORIAL.STEP_14:
                    {
                        m_Tutorial = TUTORIAL.STEP_15;
                    }
                    break;
                // 強化したよ後.
                case TUTORIAL.STEP_15:
                    {
                        if (m_TutorialCursor == null)
                        {// 強化終了したよ.
                            {
                                // ブレイク達成後チュートリアル.
                                StartCoroutine(PlayTutorialAdv("tutorial_1204"));

                            }

                            // STEP_15_ is a separate value so the third round can wait for this
                            // talk.
                            m_Tutorial = TUTORIAL.STEP_15_;
                        }
                    }
                    break;
                case TUTORIAL.STEP_15_:
                    {
                        if (m_bTutorialAdvEnd)
                        {
                            //----選択フラグメント
                            // カーソル.
                            {
                                // 対象オブジェクト.
                                GameObject objTarget = m_dicUI[UI_TYPE.TOP].Find("Top/Item_Slots").gameObject;

                                // 矢印あてたいGameObjectを登録.
                                CTutorialCursor.FrameDescription desc = CTutorialCursor.FrameDescription.NewDescription(
                                    CTutorialCursor.FrameType.Box,
                                    new Vector2(50, 50),
                                    Vector2.zero
                                    );
                                m_TutorialCursor = CTutorialCursor.Activate(objTarget, CTutorialCursor.Position.Bottom, null, 0.5f, desc);
                            }
                            //----フラグメント閃光の演出登録
                            {
                                List<string> lstFragmentID = new List<string>();
                                // Three entries of one ID for the third round.
                                lstFragmentID.Add("fra010001");// スレイブ
                                lstFragmentID.Add("fra010001");// スレイブ
                                lstFragmentID.Add("fra010001");// スレイブ

                                m_MaterialSelect.SetTutorialMaterial(lstFragmentID);
                            }

                            // STEP_17 is the last selection step that accepts slot taps.
                            m_Tutorial = TUTORIAL.STEP_17;
                        }
                    }
                    break;
                case TUTORIAL.STEP_16:
                    {
                        m_Tutorial = TUTORIAL.STEP_17;
                    }
                    break;
                // チュートリアル会話後.
                case TUTORIAL.STEP_17:
                    {
                        if(m_MaterialSelect.IsSelectFinish())
                        {
                            // 強化矢印
                            //----強化ボタン
                            {
                                // 対象オブジェクト.
                                CButton btn = m_BtnCtr.GetButton(m_strStrengthBtn);

                                // 矢印あてたいGameObjectを登録.
                                CTutorialCursor.FrameDescription desc = CTutorialCursor.FrameDescription.NewDescription(
                                    CTutorialCursor.FrameType.Box,
                                    new Vector2(50, 50),
                                    Vector2.zero
                                    );
                                m_TutorialCursor = CTutorialCursor.Activate(btn, CTutorialCursor.Position.Top, null, 0.5f, desc);
                            }
                            // At STEP_19 the next finished enhance also registers the tutorial in
                            // REINFORCE_0.
                            m_Tutorial = TUTORIAL.STEP_19;
                        }
                    }
                    break;
                // 選択中.
                case TUTORIAL.STEP_18:
                    {
                        m_Tutorial = TUTORIAL.STEP_19;
                    }
                    break;
                // 強化したよ後.
                case TUTORIAL.STEP_19:
                    {
                        // A null cursor means the enhance at this step went through; the final
                        // talk plays.
                        if (m_TutorialCursor == null)
                        {// 強化終了したよ.
                            {
                                // ブレイク達成後チュートリアル.
                                StartCoroutine(PlayTutorialAdv("tutorial_1205"));
                            }

                            // STEP_20 waits for the final talk before pointing at back.
                            m_Tutorial = TUTORIAL.STEP_20;
                        }
                    }
                    break;
                case TUTORIAL.STEP_20:
                    {
                        // チュートリアル終了.

                        if (m_bTutorialAdvEnd)
                        {
                            //-------戻るボタン
                            {
                                // 対象オブジェクト.
                                CButton btn = m_BtnCtr.GetButton(m_strBackBtn);

                                // 矢印あてたいGameObjectを登録.
                                CTutorialCursor.FrameDescription desc = CTutorialCursor.FrameDescription.NewDescription(
                                    CTutorialCursor.FrameType.Box,
                                    new Vector2(258, 58),
                                    new Vector2(100, 0)
                                    );
                                // A wider frame, offset to the right, around the back button;
                                // _BackKey removes it at STEP_END.
                                m_TutorialCursor = CTutorialCursor.Activate(btn, CTutorialCursor.Position.Bottom, null, 0.5f, desc);
                            }

                            // From STEP_END, only back is accepted, and it ends the tutorial.
                            m_Tutorial = TUTORIAL.STEP_END;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Plays one tutorial adv scene and sets m_bTutorialAdvEnd around it.
        /// </summary>
        IEnumerator PlayTutorialAdv(string str_id)
        {
            m_bTutorialAdvEnd = false;

            // The Tutorial task is added before the adv starts and removed only after the Adv
            // scene is gone.
            CScene.AddTask("Tutorial");
            CAdv.SceneSettingTutorial(2102, str_id);
            // Polled once per frame until the Adv scene no longer exists.
            yield return new WaitWhile(() => CScene.IsExist("Adv"));
            CScene.Del("Tutorial");

            // Releases whichever tutorial step is waiting on the talk.
            m_bTutorialAdvEnd = true;
        }
    }
}
