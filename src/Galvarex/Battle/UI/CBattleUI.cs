/*
 * Builds and drives the battle screen's overlay UI as a singleton MonoBehaviour. Once the unit
 * manager has finished initializing, it loads a fixed set of battle prefabs, instantiates them
 * under serialized parents, and then serves the battle flow's calls to open and close the skill
 * choice, skill confirmation, target select and wave title windows. Damage, heal and status popups
 * are created under the UIValue child of m_UnitAttachRoot and ordered against existing status
 * popups, while total damage popups are queued and shown one after another. Target markers are
 * placed by projecting a unit bone through the battle map camera into SafeArea coordinates. Sphere
 * drops run a phased animation that waits on m_bSpherePoolWait before flying into the info panel,
 * and m_SphereObj tracks live spheres for IsSpherePoolEnd.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Galvarex.Battle.Skill;
using Galvarex.Battle.UI;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Unit;
using SelbeDex;
using UnityEngine;
using UnityEngine.UI;
using UtDefine = SelbeDex.UtDefine;

namespace Galvarex.Battle.UI
{
    /// <summary>
    /// Awake publishes one instance through the static m_Instance, together with static canvas size
    /// fields that other classes read; most instance methods assume Start has already created the
    /// prefabs.
    /// </summary>
    public class CBattleUI : MonoBehaviour
    {
        /// <summary>
        /// Default parent for most loaded panels, buttons and windows, so they follow the safe area
        /// rather than the full canvas.
        /// </summary>
        [SerializeField]
        Transform m_SafeArea;

        /// <summary>
        /// Parent of the hero skill button only, which Start creates only in some battles.
        /// </summary>
        [SerializeField]
        Transform m_HeroSkillButtonGroup;

        /// <summary>
        /// Holds the rotation panel shadow; Show and Hidden toggle the Canvas component on this
        /// object.
        /// </summary>
        [SerializeField]
        Transform m_RotationBackCanvas;

        /// <summary>
        /// Parent of the target select window, kept apart from the safe area.
        /// </summary>
        [SerializeField]
        RectTransform m_TargetCanvasRectTransform;

        /// <summary>
        /// Parent of both target markers and of the child named UIValue, under which every damage,
        /// heal and status popup is created; the popup methods look that child up with Find on each
        /// call, so it must exist.
        /// </summary>
        [SerializeField]
        GameObject m_UnitAttachRoot;

        public GameObject GetUnitAttachRoot()
        {
            return m_UnitAttachRoot;
        }

        // ¥¤¥ó¥¹¥¿¥ó¥¹
        public static CBattleUI m_Instance { get; private set; }

        // GUI¤Î¥­¥ã¥ó¥Ð¥¹¤Î¥µ¥¤¥º
        public static RectTransform m_CanvasRectTransform;
        /// <summary>
        /// Read once in Awake from sizeDelta, so a later canvas resize does not change these
        /// values.
        /// </summary>
        public static float m_CanvasWidth { get; private set; }
        public static float m_CanvasHeight { get; private set; }

        // GUI
        public CBtlUiInfoPanel m_BtlUiInfoPanel { get; private set; }
        public CBtlUiNextEnemyInfo m_BtlUiNextEnemyInfo { get; private set; }
        public CBtlUiTurnSkipButton m_BtlUiTurnSkipButton { get; private set; }
        public CBtlUiAllAttackButton m_BtlUiAllAttackButton { get; private set; }
        public CBtlUiAllCancelButton m_BtlUiAllCancelButton { get; private set; }

        /// <summary>
        /// Non-null from CreateSkillChoiceWindow until the close animation in
        /// _RemoveSkillChoiceWindow has finished; GetBtlUiSkillChoice returns null outside that
        /// span.
        /// </summary>
        public GameObject m_SkillChoiceWindow { get; private set; } // ¥¹¥­¥ë¥Á¥ç¥¤¥¹¥¦¥£¥ó¥É¥¦
        public GameObject m_SkillConfirmWindow { get; private set; } // ¥¹¥­¥ëÈ¯Æ°³ÎÇ§¥¦¥£¥ó¥É¥¦
        /// <summary>
        /// Set when the choice window opens and cleared only after its close animation ends, so it
        /// remains true while the window is closing.
        /// </summary>
        public bool m_bOpenSkillChoice { get; private set; } // ¥¹¥­¥ëÈ¯Æ°³ÎÇ§¥¦¥£¥ó¥É¥¦

        /// <summary>
        /// Depth of the canvas world camera, captured at the end of Start and restored by
        /// SetCameraDepthDefault.
        /// </summary>
        private float m_DefaultCameraDepth;
        private GameObject m_InfoPanel;
        private GameObject m_NextEnemyInfo;
        private GameObject m_TurnSkipButton;

        private GameObject m_AllAttackButton;
        private GameObject m_AllCancelButton;
        private Vector3 m_SkillChoiceScale;

        public CBtlUiHeroSkillButton m_BtlUiHeroSkillButton { get; private set; }
        private GameObject m_HeroSkillButton;

        CHierarchyPositionMemorizer m_RotationPanelHierarchyPositionMemorizer = new CHierarchyPositionMemorizer();
        GameObject m_RotationPanelShadow;

        /// <summary>
        /// Warning text for a target that cannot be selected; it may be null, and the warning
        /// methods check for that.
        /// </summary>
        GameObject m_TargetSelectNgObj;
        /// <summary>
        /// Handle of the running warning coroutine, kept so a repeat call or
        /// HiddenSelectNgFixedTarget can stop it; the coroutine clears it when it finishes
        /// normally.
        /// </summary>
        IEnumerator m_TargetSelectNgEnumerator;

        public GameObject m_TargetSelectWindow { get; private set; } // ¥¿¡¼¥²¥Ã¥ÈÁªÂò¥¦¥£¥ó¥É¥¦

        /// <summary>
        /// Every sphere still in flight from any sphere drop; IsSpherePoolEnd reports true once
        /// this list is empty.
        /// </summary>
        List<GameObject> m_SphereObj;

        public GameObject m_WaveTitleObj { get; private set; }

        public GameObject m_OverkillObj { get; private set; }

        /// <summary>
        /// Becomes true only at the end of Start, after all prefabs have been instantiated and
        /// their requests released.
        /// </summary>
        public bool m_bInitializeEnd { get; set; } = false;
        public GameObject m_TargetMarker { get; private set; }
        public GameObject m_TargetLockMarker { get; private set; }

        /// <summary>
        /// Starts true and holds dropped spheres before their final flight; StartSpherePoolEffect
        /// sets it false, and nothing in this class sets it back to true.
        /// </summary>
        public bool m_bSpherePoolWait { get; set; } = true;

        /// <summary>
        /// Slots in the load array used by Start. Max is the array length, and each member's
        /// ToString is passed to LoadPrefab as the instance name.
        /// </summary>
        private enum Resource
        {
            TargetMarker,//îïñÈî•î≤â¯ìr
            TargetLock,
            TargetLockText,
            InfoPanel,
            NextEnemyInfo,
            HeroSkillButton,
            TurnSkipButton,
            AllAttackButtonNew,
            AllcancelButton,
            RotationPanelCell_Shadow,
            OverkillUI,
            Max,
        };

        // ------------------------------------------------------------------
        // ½é´ü²½½èÍý
        // ------------------------------------------------------------------
        void Awake()
        {
            // Assigned in Awake, so other components can reach the instance before Start finishes
            // loading; the prefab-backed fields stay null until then.
            m_Instance = this;

            // ÂÐ¾ÝÅ¤»ØÄê¤ÎUI¤Î¥ì¥¤¥ä¨Ñ
            m_CanvasRectTransform = transform.GetComponent<RectTransform>();
            m_CanvasWidth = m_CanvasRectTransform.sizeDelta.x;
            m_CanvasHeight = m_CanvasRectTransform.sizeDelta.y;

            // Created in Awake, so the list exists even while Start is still waiting on its loads.
            this.m_SphereObj = new List<GameObject>();
        }

        /// <summary>
        /// FIFO of pending total damage values. The head stays in the list while its popup is
        /// shown, which is how ShowTotalDamage tells that a drain coroutine is already running.
        /// </summary>
        List<long> m_TotalDamageQueue = new List<long>();


        /// <summary>
        /// Runs as a coroutine. It waits for CUnitManager, requests every prefab, waits until all
        /// requests finish, instantiates the prefabs, and only then sets m_bInitializeEnd and
        /// reports 0.1 of load progress to CBattle.
        /// </summary>
        IEnumerator Start()
        {
            // Õâ²Ù¤¬¤«¤«¤é¤Ê¤¯¤Ê¤ë¤Þ¤ÇÂÔµ¡¤¹¤ë
            yield return new WaitWhile(() => CUnitManager.m_Instance.m_bInitializeEnd == false);

            // Every created object except the rotation shadow is moved to this UI layer.
            var layer = LayerMask.NameToLayer("UI");

            // Slots that are never requested stay null; both the wait loop and the release loop
            // skip null entries.
            var resource = new SelbeDex.ResourceAsync[(int)CBattleUI.Resource.Max];
            resource[(int)CBattleUI.Resource.TargetMarker] = SelbeDex.CResource.LoadAsync("information/Target.prefab", UtDefine.EAssetBundleType.UI_Battle);
            resource[(int)CBattleUI.Resource.TargetLock] = SelbeDex.CResource.LoadAsync("information/TargetLock.prefab", UtDefine.EAssetBundleType.UI_Battle);
            resource[(int)CBattleUI.Resource.TargetLockText] = SelbeDex.CResource.LoadAsync("information/TargetLockText.prefab", UtDefine.EAssetBundleType.UI_Battle);
            resource[(int)CBattleUI.Resource.InfoPanel] = SelbeDex.CResource.LoadAsync("information/InfoPanel.prefab", UtDefine.EAssetBundleType.UI_Battle);
            resource[(int)CBattleUI.Resource.NextEnemyInfo] = SelbeDex.CResource.LoadAsync("information/NextEnemyInfo.prefab", UtDefine.EAssetBundleType.UI_Battle);
            // The hero skill button is loaded only when the battle has hero skill params and
            // either the battle ID differs from that one ID or the named tutorial is cleared. The
            // same test guards the instantiation below, and the two must stay identical because
            // the slot is null otherwise.
            if (CBattle.m_Instance.m_HeroSkillParam.Length > 0)
            {
                if (CGameWork.m_BattleData.m_BtlID != "ma_010001_02001_1" || CGameWork.IsTutorialClear("tutorial_battle"))
                {
                    resource[(int)CBattleUI.Resource.HeroSkillButton] = SelbeDex.CResource.LoadAsync("HeroSkillButton/HeroSkillButton.prefab", UtDefine.EAssetBundleType.UI_Battle);
                }
            }
            resource[(int)CBattleUI.Resource.TurnSkipButton] = SelbeDex.CResource.LoadAsync("information/TurnSkipButton.prefab", UtDefine.EAssetBundleType.UI_Battle);
            resource[(int)CBattleUI.Resource.AllAttackButtonNew] = SelbeDex.CResource.LoadAsync("information/AllAttackButtonNew.prefab", UtDefine.EAssetBundleType.UI_Battle);
            resource[(int)CBattleUI.Resource.AllcancelButton] = SelbeDex.CResource.LoadAsync("information/AllcancelButton.prefab", UtDefine.EAssetBundleType.UI_Battle);
            resource[(int)CBattleUI.Resource.RotationPanelCell_Shadow] = SelbeDex.CResource.LoadAsync("RotationPanel/RotationPanelCell_Shadow.prefab", UtDefine.EAssetBundleType.UI_Battle);
            resource[(int)CBattleUI.Resource.OverkillUI] = SelbeDex.CResource.LoadAsync("Value/BattleValueOverkill.prefab", UtDefine.EAssetBundleType.UI_Battle);

            // Polled once per frame until every non-null request reports IsDone; all requests are
            // issued before this wait, so none waits on another.
            yield return new WaitWhile(() =>
            {
                foreach (var itr in resource)
                {
                    if (itr != null && itr.IsDone() == false)
                    {
                        return true;
                    }
                }

                return false;
            });

            // Markers are parented to the unit attach root and start hidden; SetTargetMarker
            // positions them and shows one of them.
            this.m_TargetMarker = resource[(int)CBattleUI.Resource.TargetMarker].LoadPrefab(CBattleUI.Resource.TargetMarker.ToString(), m_UnitAttachRoot.transform);
            this.m_TargetMarker.SetLayer(layer);
            this.m_TargetMarker.SetActive(false);

            this.m_TargetLockMarker = resource[(int)CBattleUI.Resource.TargetLock].LoadPrefab(CBattleUI.Resource.TargetLock.ToString(), m_UnitAttachRoot.transform);
            this.m_TargetLockMarker.SetLayer(layer);
            this.m_TargetLockMarker.SetActive(false);

            // Unlike the other objects, this one is handled with null-conditional calls, and the
            // warning code also accepts it being null.
            this.m_TargetSelectNgObj = resource[(int)CBattleUI.Resource.TargetLockText].LoadPrefab(CBattleUI.Resource.TargetLockText.ToString(), m_SafeArea);
            this.m_TargetSelectNgObj?.SetLayer(layer);
            this.m_TargetSelectNgObj?.SetActive(false);

            // ¾ðÊó¥Ñ¥Í¥ë
            this.m_InfoPanel = resource[(int)CBattleUI.Resource.InfoPanel].LoadPrefab(CBattleUI.Resource.InfoPanel.ToString(), m_SafeArea);
            this.m_InfoPanel.SetLayer(layer);
            this.m_BtlUiInfoPanel = this.m_InfoPanel.GetComponent<CBtlUiInfoPanel>();

            // ¼¡ÅÙÅÐ¾ì¤¹¤ë¼ÔºÑ¤ß¥á¥Ã¥»¡¼¥¸¥¦¥£¥ó¥É¥¦¤òÀ¸À®
            this.m_NextEnemyInfo = resource[(int)CBattleUI.Resource.NextEnemyInfo].LoadPrefab(CBattleUI.Resource.NextEnemyInfo.ToString(), m_SafeArea);
            this.m_NextEnemyInfo.SetLayer(layer);
            this.m_BtlUiNextEnemyInfo = this.m_NextEnemyInfo.GetComponent<CBtlUiNextEnemyInfo>();

            if (CBattle.m_Instance.m_HeroSkillParam.Length > 0)
            {
                if (CGameWork.m_BattleData.m_BtlID != "ma_010001_02001_1" || CGameWork.IsTutorialClear("tutorial_battle"))
                {
                    // °ì°÷Í­¸ú¥¹¥­¥ë¥Ü¥¿¥óÀ¸À®
                    this.m_HeroSkillButton = resource[(int)CBattleUI.Resource.HeroSkillButton].LoadPrefab(CBattleUI.Resource.HeroSkillButton.ToString(), m_HeroSkillButtonGroup);
                    this.m_HeroSkillButton.SetLayer(layer);
                    this.m_BtlUiHeroSkillButton = this.m_HeroSkillButton.GetComponent<CBtlUiHeroSkillButton>();
                }
            }

            // ¥¿¡¼¥óË¼¤Þ¤¹¥Ü¥¿¥ó¤òÀ¸À®
            this.m_TurnSkipButton = resource[(int)CBattleUI.Resource.TurnSkipButton].LoadPrefab(CBattleUI.Resource.TurnSkipButton.ToString(), m_SafeArea);
            this.m_TurnSkipButton.SetLayer(layer);
            this.m_BtlUiTurnSkipButton = this.m_TurnSkipButton.GetComponent<CBtlUiTurnSkipButton>();

            this.m_AllAttackButton = resource[(int)CBattleUI.Resource.AllAttackButtonNew].LoadPrefab(CBattleUI.Resource.AllAttackButtonNew.ToString(), m_SafeArea);
            this.m_AllAttackButton.SetLayer(layer);
            this.m_BtlUiAllAttackButton = this.m_AllAttackButton.GetComponent<CBtlUiAllAttackButton>();

            this.m_AllCancelButton = resource[(int)CBattleUI.Resource.AllcancelButton].LoadPrefab(CBattleUI.Resource.AllcancelButton.ToString(), m_SafeArea);
            this.m_AllCancelButton.SetLayer(layer);
            this.m_BtlUiAllCancelButton = this.m_AllCancelButton.GetComponent<CBtlUiAllCancelButton>();

            // Rotation‘ÎŒóàÊŠOãÌƒZƒ‹‚ö²Á
            this.m_RotationPanelShadow = resource[(int)CBattleUI.Resource.RotationPanelCell_Shadow].LoadPrefab(CBattleUI.Resource.RotationPanelCell_Shadow.ToString(), m_RotationBackCanvas);

            this.m_OverkillObj = resource[(int)CBattleUI.Resource.OverkillUI].LoadPrefab(CBattleUI.Resource.OverkillUI.ToString(), m_SafeArea);
            this.m_OverkillObj.SetLayer(layer);

            // Requests are released only after every instantiation above has used them.
            foreach(var r in resource)
            {
                if(r != null)
                {
                    r.ClearReferences();
                }
            }

            resource = null;

            // ¥«¥Õ¥©¥ë¥ÈÃÍ¤òº¸¤¹¤ë
            var canvas = this.GetComponent<Canvas>();
            // Requires a Canvas with a world camera on this object; the depth saved here is the
            // value SetCameraDepthDefault restores.
            this.m_DefaultCameraDepth = canvas.worldCamera.depth;

            this.m_bInitializeEnd = true;

            // Reported last, so CBattle's load progress advances only once this UI is usable.
            CBattle.m_Instance.AddLoadProgress(0.1f);
        }

        void Update()
        {

        }

        void OnDestroy()
        {
            // Clears the static only while it still points at this object, so destroying an older
            // instance cannot clear a newer one.
            if (CBattleUI.m_Instance == this)
            {
                CBattleUI.m_Instance = null;
            }
        }


        /// <summary>
        /// ¥¹¥­¥ëÁªÂòÎÎ°è¤òÀ¸À®
        /// </summary>
        public void CreateSkillChoiceWindow(Transform i_PanelTransform, Camera i_RotationCamera, AbstractUnit i_Unit)
        {
            // ¥¹¥­¥ëÁªÂò¤¬£²²ó¤Ð¤«¤ê¤Ë¤Ê¤é¤Ê¤¤¤è¤¦¤Ë£²²óÌÜ°Ê¹ß¤ÏµÑ¤å¤é¤Ê¤¤
            if (CBattle.m_Instance.m_Action.SkipHeroSkillEffect() == false)
            {
                return;
            }
            // Reached only when SkipHeroSkillEffect returned true; support skill effects are then
            // skipped as well, and that call's result is ignored.
            CBattle.m_Instance.m_Action.SkipSupportSkillEffect();

            m_bOpenSkillChoice = true;

            UtDefine.EAssetBundleType type;
            string path;

            type = UtDefine.EAssetBundleType.UI_Battle;
            path = "SkillChoice/Skillchoice.prefab";

            // Loaded under the safe area and then moved to the canvas root's transform; this
            // SetParent overload keeps the world position by default.
            m_SkillChoiceWindow = CResource.LoadPrefab(path, "SkillChoiceWindow", this.m_SafeArea, type);
            m_SkillChoiceWindow.transform.SetParent(m_CanvasRectTransform.transform);
            // The chosen unit is handed to the window before the front units' skill shortcuts are
            // disabled.
            m_SkillChoiceWindow.GetComponent<CBtlUiSkillChoice>().m_Unit = i_Unit;

            // Null slots among the front units are skipped; _RemoveSkillChoiceWindow reapplies
            // these shortcuts only when the shortcut option is enabled.
            var unit_array = CUnitManager.m_Instance.GetTmpFrontUnit();
            foreach (var itr in unit_array)
            {
                if (itr != null)
                {
                    itr.m_RotationPanel.DisableSkillShortcut();
                }
            }
        }

        /// <summary>
        /// ¥¹¥­¥ëÁªÂòÎÎ°è¤ò¾Ãµî
        /// </summary>
        private IEnumerator _RemoveSkillChoiceWindow()
        {
            // Returns at once when no window is open, so a second call does nothing.
            if (this.m_SkillChoiceWindow == null)
            {
                yield break;
            }

            var BtlUiRotationPanelGroup = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
            // The rotation panel group's camera depth is reset before the close animation starts,
            // not after it.
            BtlUiRotationPanelGroup.SetCameraDepthDefault();

            // Waits for the window's close animation; the fields below are cleared only once it
            // has finished.
            yield return m_SkillChoiceWindow.GetComponent<CBtlUiSkillChoice>().StartCloseAnime();

            SelbeDex.CGameObjCtr.Destory(m_SkillChoiceWindow, 0f);
            this.m_SkillChoiceWindow = null;
            this.m_bOpenSkillChoice = false;

            // CBtlUiSpine is re-enabled only when no target select window is open; in that case
            // RemoveTargetSelectWindow re-enables it instead.
            if(m_TargetSelectWindow == null)
            {
                CBtlUiSpine.m_Instance.enabled = true;
            }

            // Shortcuts disabled in CreateSkillChoiceWindow come back only when the shortcut
            // option is on.
            if(CGameWork.m_OptionData.m_bSkillShortcut)
            {
                var unit_array = CUnitManager.m_Instance.GetTmpFrontUnit();
                foreach (var itr in unit_array)
                {
                    if (itr != null)
                    {
                        itr.m_RotationPanel.ApplySkillShortcut();
                    }
                }
            }
        }

        public void RemoveSkillChoiceWindow()
        {
            // Runs on this MonoBehaviour, so destroying or disabling this object stops the close
            // sequence partway through.
            StartCoroutine(_RemoveSkillChoiceWindow());
        }

        public CBtlUiSkillChoice GetBtlUiSkillChoice()
        {
            if (this.m_SkillChoiceWindow == null)
            {
                return null;
            }

            return this.m_SkillChoiceWindow.GetComponent<CBtlUiSkillChoice>();
        }

        /// <summary>
        /// ¥¹¥­¥ëÈ¯Æ°³ÎÇ§¥¦¥£¥ó¥É¥¦À¸À®
        /// </summary>
        public void CreateSkillConfirmWindow(AbstractSkillParam i_SkillParam)
        {
            // Only one confirmation window can exist at a time; calls while one is open do nothing
            // until RemoveSkillConfirmWindow runs.
            if (this.m_SkillConfirmWindow != null)
            {
                return;
            }


            UtDefine.EAssetBundleType type;
            string path;

            type = UtDefine.EAssetBundleType.UI_Battle;
            path = "SkillChoice";

            // The prefab is chosen by the parameter's runtime type, and the first matching test
            // wins. Any other type loads nothing and leaves the field null, so SetData is skipped.
            if (i_SkillParam is CActiveSkillParam)
            {
                path += "/Window_SkillConfirmationActive.prefab";
                m_SkillConfirmWindow = SelbeDex.CResource.LoadPrefab(path, "Conf", this.m_SafeArea, type);
            }
            else if (i_SkillParam is CSupportSkillParam)
            {
                path += "/Window_SkillConfirmationSupport.prefab";
                m_SkillConfirmWindow = SelbeDex.CResource.LoadPrefab(path, "Conf", this.m_SafeArea, type);
            }
            else if (i_SkillParam is CCombinationSkillParam)
            {
                path += "/Window_SkillConfirmationCombination.prefab";
                m_SkillConfirmWindow = SelbeDex.CResource.LoadPrefab(path, "Conf", this.m_SafeArea, type);
            }
            else if (i_SkillParam is CSpecialSkillParam)
            {
                path += "/Window_SpecialConfirmation.prefab";
                m_SkillConfirmWindow = SelbeDex.CResource.LoadPrefab(path, "Conf", this.m_SafeArea, type);
            }

            if (m_SkillConfirmWindow != null)
            {
                this.m_SkillConfirmWindow.GetComponent<CBtlUiSkillConfirm>().SetData(i_SkillParam);
            }
        }

        /// <summary>
        /// ¥¹¥­¥ëÈ¯Æ°³ÎÇ§¥¦¥£¥ó¥É¥¦¤ò¾Ãµî
        /// </summary>
        public void RemoveSkillConfirmWindow()
        {
            if (this.m_SkillConfirmWindow == null)
            {
                return;
            }

            // Destroyed with no delay through the library helper; clearing the field lets
            // CreateSkillConfirmWindow create a new window.
            SelbeDex.CGameObjCtr.Destory(m_SkillConfirmWindow, 0f);
            this.m_SkillConfirmWindow = null;
        }

        /// <summary>
        /// ¥¿¡¼¥²¥Ã¥ÈÁªÂò¥¦¥£¥ó¥É¥¦À¸À®
        /// </summary>
        public void CreateTargetSelectWindow(AbstractSkillParam i_SkillParam)
        {
            var path = "information/TargetSelectWindow.prefab";

            // Parented to the target canvas, not the safe area; each call loads a new window and
            // replaces the stored reference.
            this.m_TargetSelectWindow = SelbeDex.CResource.LoadPrefab(path, "TargetSelectWindow", this.m_TargetCanvasRectTransform.transform, SelbeDex.UtDefine.EAssetBundleType.UI_Battle);
            this.m_TargetSelectWindow.transform.GetComponent<CBtlUiTargetSelect>().SetData(i_SkillParam);
        }

        public void CreateWaveTitle()
        {
            var path = "Transition/WaveTitle.prefab";
            this.m_WaveTitleObj = SelbeDex.CResource.LoadPrefab(path, "WaveTitle", this.m_SafeArea, SelbeDex.UtDefine.EAssetBundleType.UI_Battle);

            CSound.PlaySE(20007);
        }
        public void RemoveWaveTitle()
        {
            // Destruction is delegated to the component's own Destroy method, and the reference is
            // dropped straight away.
            this.m_WaveTitleObj.GetComponent<CBtlUiWaveTitle>().Destroy();
            this.m_WaveTitleObj = null;
        }

        /// <summary>
        /// ¥¿¡¼¥²¥Ã¥ÈÁªÂò¥¦¥£¥ó¥É¥¦¤ò¾Ãµî
        /// </summary>
        public void RemoveTargetSelectWindow()
        {
            // Re-enables CBtlUiSpine unconditionally, unlike the skill choice close, which first
            // checks for this window.
            SelbeDex.CGameObjCtr.Destory(m_TargetSelectWindow, 0f);
            this.m_TargetSelectWindow = null;

            CBtlUiSpine.m_Instance.enabled = true;
        }

        /// <summary>
        /// Drains m_TotalDamageQueue one value at a time. The flag from the call that started the
        /// drain applies to every queued value: scale 1.5 with no mid wait when true, and scale 1
        /// with a 1 second mid wait when false. Each value waits 0.5 / m_BtlSpeed real seconds, so
        /// at m_BtlSpeed 2 three queued values take 0.75 s.
        /// </summary>
        private IEnumerator UpdateTotalDamage(bool m_bAllAttack)
        {
            while (m_TotalDamageQueue.Count > 0)
            {
                var scale = m_bAllAttack ? 1.5f : 1f;
                var waitTimeMidSetion = m_bAllAttack ? 0f : 1f;

                CreateTotalDamageValueUI(m_TotalDamageQueue[0], scale, waitTimeMidSetion);

                float wait = 0.5f / CBattle.m_BtlSpeed;

                yield return new WaitForSecondsRealtime(wait);
                // Removed only after the wait, so Count stays at least 1 while a popup is pending
                // and ShowTotalDamage does not start a second drain.
                m_TotalDamageQueue.RemoveAt(0);
            }
            yield break;
        }

        /// <summary>
        /// »¯…â¶ØÆ°´°Î»»þÇÚºÆÕÂª¯„@¥¯¥º„eÉ½¼¨
        /// </summary>
        public void ShowTotalDamage(long i_Value, bool m_bAllAttack = false)
        {
            // Values added while a drain is running are picked up by that drain's while loop.
            m_TotalDamageQueue.Add(i_Value);

            // A Count of 1 after the add means the queue was empty, so no drain coroutine is
            // running yet.
            if (m_TotalDamageQueue.Count == 1)
            {
                StartCoroutine(UpdateTotalDamage(m_bAllAttack));
            }
        }

        /// <summary>
        /// ¥Ð¥È¥ëÃæ¤Î·ë²Ì¤ÎUI¤òÀ¸À®¤¹ü‰
        /// </summary>
        private GameObject CreateTotalDamageValueUI(long i_Value, float i_Speed = 1.0f, float i_WaitTimeMidSetion = 0.0f)
        {
            var path = "Value/BattleValueTotalDamageLayout.prefab";

            GameObject value_ui = SelbeDex.CResource.LoadPrefab(path, "TotalValue", this.m_SafeArea, SelbeDex.UtDefine.EAssetBundleType.UI_Battle);
            value_ui.GetComponent<CBtlUiTotalValue>().SetData(i_Value, i_Speed, i_WaitTimeMidSetion);
            return value_ui;
        }

        public GameObject CreateDamageValueUI(AbstractUnit i_Unit, long i_Value, CBtlUiValue.NumType i_NumType, string i_EffText, CBtlUiValue.FontType i_FontType, bool i_bCrit, bool i_bSmash)
        {
            // Looked up on every call; the load and the child loop below assume the UIValue child
            // exists.
            var attach_root = m_UnitAttachRoot.transform.Find("UIValue");

            // »ÈÍÑ¤¹¤ëÊª¤ÏÂê¼Ò¤ÎÄÌ¾ïÍÑ¥Õ¥©¥ó¥È
            var path = "Value/BattleValueDamageLayout.prefab";

            GameObject new_value = SelbeDex.CResource.LoadPrefab(path, "DamageValue", attach_root, SelbeDex.UtDefine.EAssetBundleType.UI_Battle);
            // The flag after i_bSmash is its negation; the last flag is true here and false in the
            // heal, status and skeleton popups.
            new_value.GetComponent<CBtlUiValue>().SetData(i_Unit, i_Value, i_NumType, i_EffText, i_FontType, null, i_bCrit, i_bSmash, !i_bSmash, true);


            // Moves the new popup to the index of the first child named StatusEffect, the name
            // CreateAddStatusEffectUI passes to LoadPrefab, so that child and the ones after it
            // shift down by one. With children [A, StatusEffect, new], the new popup ends at index
            // 1; if no such child exists, it stays last.
            for (int i = 0; i < attach_root.childCount; i++)
            {
                var t = attach_root.GetChild(i);
                if (t.name != "StatusEffect")
                {
                    continue;
                }

                new_value.transform.SetSiblingIndex(t.GetSiblingIndex());
                break;
            }

            return new_value;
        }

        /// <summary>
        /// Used where only a Spine skeleton is known; it derives the number type, effect text and
        /// font from the attack category and hit type instead of taking them as arguments.
        /// </summary>
        public GameObject CreateDamageValueUI(Spine.Unity.SkeletonAnimation i_SkeletonAnimation, long i_Val, bool i_bCritical, BattleDefine.AtkCategory i_AtkCat, BattleDefine.HitType i_HitType = BattleDefine.HitType.Hit, bool i_bSmash = false)
        {
            //ÁðÈ÷ÍÑ¤ËºîÀ®
            Transform attach_root = m_UnitAttachRoot.transform.Find("UIValue");

            // »ÈÍÑ¤¹¤ëÊª¤ÏÂê¼Ò¤ÎÄÌ¾ïÍÑ¥Õ¥©¥ó¥È
            var path = "Value/BattleValueDamageLayout.prefab";

            // Named HealValue even though it shows damage; here the sibling reordering happens
            // before SetData, the reverse of the unit overload.
            GameObject new_value = SelbeDex.CResource.LoadPrefab(path, "HealValue", attach_root, SelbeDex.UtDefine.EAssetBundleType.UI_Battle);

            for (int i = 0; i < attach_root.childCount; i++)
            {
                var t = attach_root.GetChild(i);
                if (t.name != "StatusEffect")
                {
                    continue;
                }

                new_value.transform.SetSiblingIndex(t.GetSiblingIndex());
                break;
            }


            var value = new_value.GetComponent<CBtlUiValue>();

            // Defaults are a Physical number, no font type and empty text; an attack category
            // outside the three cases keeps Physical.
            var num_type = CBtlUiValue.NumType.Physical;
            var font_type = CBtlUiValue.FontType.None;
            var effect = "";

            switch (i_AtkCat)
            {
                case BattleDefine.AtkCategory.Physical:
                    num_type = CBtlUiValue.NumType.Physical;
                    break;
                case BattleDefine.AtkCategory.Special:
                    num_type = CBtlUiValue.NumType.Special;
                    break;
                case BattleDefine.AtkCategory.Multiple:
                    num_type = CBtlUiValue.NumType.Multiple;
                    break;
                default:
                    break;
            }

            // Weak and Resist keep the number type and add a message. Miss, Avoidance and
            // Invincible use the Resist font and pass NumType None.
            switch (i_HitType)
            {
                case BattleDefine.HitType.Weak:
                    effect = DSystemMessage.GetMessage("M0008_12");
                    font_type = CBtlUiValue.FontType.Weak;
                    break;
                case BattleDefine.HitType.Resist:
                    effect = DSystemMessage.GetMessage("M0008_13");
                    font_type = CBtlUiValue.FontType.DeBuff;
                    break;
                case BattleDefine.HitType.Miss:
                    effect = DSystemMessage.GetMessage("M0008_08");
                    font_type = CBtlUiValue.FontType.Resist;
                    num_type = CBtlUiValue.NumType.None;
                    break;
                case BattleDefine.HitType.Avoidance:
                    effect = DSystemMessage.GetMessage("M0008_14");
                    font_type = CBtlUiValue.FontType.Resist;
                    num_type = CBtlUiValue.NumType.None;
                    break;
                case BattleDefine.HitType.Invincible:
                    effect = DSystemMessage.GetMessage("M0008_15");
                    font_type = CBtlUiValue.FontType.Resist;
                    num_type = CBtlUiValue.NumType.None;
                    break;
                default:
                    break;
            }

            // Passes true then false as the last two flags, where the unit overload passes
            // !i_bSmash then true.
            value.SetData(i_SkeletonAnimation, i_Val, num_type, effect, font_type, null, i_bCritical, i_bSmash, true, false);

            return new_value;
        }


        /// <summary>
        /// Heal popups use NumType Heal with no text or font and are ordered before the first
        /// StatusEffect child, the same as damage popups.
        /// </summary>
        public GameObject CreateHealValueUI(AbstractUnit i_Unit, long i_Value)
        {
            //ÁðÈ÷ÍÑ¤ËºîÀ®
            var attach_root = m_UnitAttachRoot.transform.Find("UIValue");

            // »ÈÍÑ¤¹¤ëÊª¤ÏÂê¼Ò¤ÎÄÌ¾ïÍÑ¥Õ¥©¥ó¥È
            var path = "Value/BattleValueDamageLayout.prefab";

            GameObject new_value = SelbeDex.CResource.LoadPrefab(path, "HealValue", attach_root, SelbeDex.UtDefine.EAssetBundleType.UI_Battle);
            new_value.GetComponent<CBtlUiValue>().SetData(i_Unit, i_Value, CBtlUiValue.NumType.Heal, "", CBtlUiValue.FontType.None, null, false, false, true, false);

            for (int i = 0; i < attach_root.childCount; i++)
            {
                var t = attach_root.GetChild(i);
                if (t.name != "StatusEffect")
                {
                    continue;
                }

                new_value.transform.SetSiblingIndex(t.GetSiblingIndex());
                break;
            }

            return new_value;
        }

        /// <summary>
        /// Same as the unit overload, but keyed to a Spine skeleton instead of a unit.
        /// </summary>
        public GameObject CreateHealValueUI(Spine.Unity.SkeletonAnimation i_SkeletonAnimation, long i_Value)
        {
            //ÁðÈ÷ÍÑ¤ËºîÀ®
            var attach_root = m_UnitAttachRoot.transform.Find("UIValue");

            // »ÈÍÑ¤¹¤ëÊª¤ÏÂê¼Ò¤ÎÄÌ¾ïÍÑ¥Õ¥©¥ó¥È
            var path = "Value/BattleValueDamageLayout.prefab";

            GameObject new_value = SelbeDex.CResource.LoadPrefab(path, "HealValue", attach_root, SelbeDex.UtDefine.EAssetBundleType.UI_Battle);
            new_value.GetComponent<CBtlUiValue>().SetData(i_SkeletonAnimation, i_Value, CBtlUiValue.NumType.Heal, "", CBtlUiValue.FontType.None, null, false, false, true,false);

            for (int i = 0; i < attach_root.childCount; i++)
            {
                var t = attach_root.GetChild(i);
                if (t.name != "StatusEffect")
                {
                    continue;
                }

                new_value.transform.SetSiblingIndex(t.GetSiblingIndex());
                break;
            }

            return new_value;
        }

        /// <summary>
        /// Returns null for a CHeroUnit, so callers must accept null. The popup carries value 0
        /// with NumType None and is not reordered, so it stays the last child.
        /// </summary>
        public GameObject CreateAddStatusEffectUI(AbstractUnit i_Unit, string i_EffText, CBtlUiValue.FontType i_FontType, Sprite i_PopupIcon = null)
        {
            // Ê£¹çËÜ¤ÏÉ½¼¨¤·¤Ê¤¤

            if (i_Unit is CHeroUnit) { return null; }

            // »ÈÍÑ¤¹¤ëÊª¤ÏÂê¼Ò¤ÎÄÌ¾ïÍÑ¥Õ¥©¥ó¥È
            var path = "Value/BattleValueDamageLayout.prefab";
            var new_value = SelbeDex.CResource.LoadPrefab(path, "StatusEffect", this.m_UnitAttachRoot.transform.Find("UIValue"), SelbeDex.UtDefine.EAssetBundleType.UI_Battle);

            new_value.GetComponent<CBtlUiValue>().SetData(i_Unit, 0, CBtlUiValue.NumType.None, i_EffText, i_FontType, i_PopupIcon, false, false, true, false);

            return new_value;
        }

        /// <summary>
        /// Counts every child of UIValue, status popups included, with no distinction by kind.
        /// </summary>
        public int GetUIValueCount()
        {
            var attach_root = m_UnitAttachRoot.transform.Find("UIValue");
            return attach_root.childCount;
        }
        /// <summary>
        /// ±é½Ð¤Î¥Ð¥°¤êÌÁ‚ñ¢å¤àÂÐ¤ËÇÚ¤¨¤¿ÉôÊ¬¡£
        /// </summary>
        public void DestroyUIValue()
        {
            // Destroy is deferred to the end of the frame, so childCount and the indexes stay
            // fixed during the loop and every child gets destroyed; until then GetUIValueCount
            // still counts them.
            var attach_root = m_UnitAttachRoot.transform.Find("UIValue");
            for (int i = 0; i < attach_root.childCount; i++)
            {
                Destroy(attach_root.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// ŠÇˆè†Œ‹¦†Ñ”õŸéŽw’è†‚s‰Â”\ˆ…Œ¾’ÊŽu‰ç
        /// </summary>
        public void ShowSelectNgFixedTarget()
        {
            // Skipped while the target select window is open; the check reads the window through
            // the static m_Instance rather than this.
            if (m_Instance.m_TargetSelectWindow != null)
                return;

            // A running warning is stopped and started again from the beginning, so repeated calls
            // restart the fade.
            if (m_TargetSelectNgEnumerator != null)
                StopCoroutine(m_TargetSelectNgEnumerator);

            m_TargetSelectNgEnumerator = _ShowSelectNgFixedTarget();

            StartCoroutine(m_TargetSelectNgEnumerator);
        }

        public void HiddenSelectNgFixedTarget()
        {
            // Does nothing unless a warning coroutine is tracked; the text is deactivated only in
            // that case.
            if (m_TargetSelectNgEnumerator == null)
                return;

            StopCoroutine(m_TargetSelectNgEnumerator);
            m_TargetSelectNgEnumerator = null;

            m_TargetSelectNgObj?.SetActive(false);
        }

        private IEnumerator _ShowSelectNgFixedTarget()
        {
            // Returns at once when the text object was not created, and m_TargetSelectNgEnumerator
            // then stays set until another call replaces or clears it.
            if (this.m_TargetSelectNgObj == null)
                yield break;

            CSound.PlaySE(10003);

            // alpha moves from 1 to 0, and the text alpha is 1 minus it, so the text fades in.
            // CPos1Move advances only when the WaitWhile predicate calls Update, once per frame,
            // so the fade follows frame count and the 30 is in CPos1Move's own units.
            var alpha = new CPos1Move();
            alpha.Set(1.0f);
            alpha.Move(0.0f, 30, CCounter.EType.Accele2);

            this.m_TargetSelectNgObj.SetActive(true);
            TMPro.TextMeshProUGUI target_ng_tmpro = this.m_TargetSelectNgObj.GetComponent<TMPro.TextMeshProUGUI>();
            this.m_TargetSelectNgObj.transform.Find("Vfx_bg_band_red").GetComponent<ParticleSystem>().Play();

            // Ê¸»ú»äÆ§”Ô
            yield return new WaitWhile(() =>
            {
                alpha.Update();

                Color color = target_ng_tmpro.color;
                color.a = 1.0f - alpha.GetPos();
                target_ng_tmpro.color = color;

                return alpha.IsMove();
            });

            // Holds fully visible for one real-time second, which Time.timeScale does not affect.
            yield return new WaitForSecondsRealtime(1.0f);

            // Moving back from 0 to 1 fades the text out again through the same 1 minus alpha
            // rule.
            alpha.Move(1.0f, 30, CCounter.EType.Decele2);

            yield return new WaitWhile(() =>
            {
                alpha.Update();

                Color color = target_ng_tmpro.color;
                color.a = 1.0f - alpha.GetPos();
                target_ng_tmpro.color = color;

                return alpha.IsMove();
            });

            this.m_TargetSelectNgObj.SetActive(false);
            // Cleared here so HiddenSelectNgFixedTarget does nothing once the warning has ended.
            this.m_TargetSelectNgEnumerator = null;
        }

        /// <summary>
        /// Returns the marker position in the local space of the canvas's SafeArea child. A
        /// head_target bone is used as it is; without one, the root bone is raised by 7.5 for
        /// allies and by 5, 7.5, 8 or 14.5 for enemies of size S, M, L or LL. For example, an L
        /// enemy with root y 2 gives world y 10 before projection; other sizes get no offset.
        /// </summary>
        public Vector2 GetMarkerPosition(AbstractUnit i_Unit)
        {
            Vector2 local_point;

            Vector3 worldPoint;

            if (!i_Unit.GetBonePosition("head_target", out worldPoint))
            {
                i_Unit.GetBonePosition("root", out worldPoint);
                // The ally check comes first, so an ally's size is never consulted.
                if (i_Unit as CAllyUnit != null)
                {
                    worldPoint.y += 7.5f;
                }
                else
                {
                    switch (i_Unit.m_Param.m_Size)
                    {
                        case BattleDefine.UnitSize.S:
                            worldPoint.y += 5.0f;
                            break;
                        case BattleDefine.UnitSize.M:
                            worldPoint.y += 7.5f;
                            break;
                        case BattleDefine.UnitSize.L:
                            worldPoint.y += 8.0f;
                            break;
                        case BattleDefine.UnitSize.LL:
                            worldPoint.y += 14.5f;
                            break;
                        default:
                            break;
                    }
                }
            }

            // World to screen uses the battle map camera, while screen to local uses the canvas's
            // world camera, because the unit and the UI are drawn by different cameras.
            var screenPoint = (Vector3)RectTransformUtility.WorldToScreenPoint(CBattle.m_Instance.m_BtlMap.GetCamera(), worldPoint);

            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_CanvasRectTransform.Find("SafeArea") as RectTransform, screenPoint
                , m_CanvasRectTransform.GetComponent<Canvas>().worldCamera
                , out local_point);

            return local_point;
        }

        /// <summary>
        /// Does nothing while no unit is marked or before Start has created both markers.
        /// </summary>
        public void SetTargetMarker(bool i_Lock)
        {
            if (CTarget.m_MarkingUnit == null)
            {
                return;
            }

            if (this.m_TargetMarker == null)
            {
                return;
            }
            if (this.m_TargetLockMarker == null)
            {
                return;
            }

            // ²óÈò¥·¡¼¥±¥ó¥¹¤Ê¤é¥¿¡¼¥²¥Ã¥ÈÆÃÄê¤µ¤»¤Ê¤¤
            if (CBattle.m_Instance.m_PvESequence.m_State is PlayerCommandState)
            {
                // Outside PlayerCommandState both markers are hidden, but the position and enemy
                // name below are still updated. In that state exactly one marker is shown, the
                // lock marker when i_Lock is true.
                m_TargetMarker.SetActive(!i_Lock);
                m_TargetLockMarker.SetActive(i_Lock);
            }
            else
            {
                HiddenTargetMarker();
            }

            // îïñÈî•î≤â¯ìr‚ÌˆÚ“®‚³‚¹‚é
            if (i_Lock)
            {
                // Only the marker picked by i_Lock is moved; the other keeps its last position.
                m_TargetLockMarker.transform.localPosition = GetMarkerPosition(CTarget.m_MarkingUnit);

            }
            else
            {
                m_TargetMarker.transform.localPosition = GetMarkerPosition(CTarget.m_MarkingUnit);
            }

            // ™Øê‘‚Ì”Ô†‚ð’€‚¦‚é
            if (this.m_BtlUiInfoPanel != null)
                this.m_BtlUiInfoPanel.SetEnemyName(CTarget.m_MarkingUnit.m_Param.GetName());
        }


        /// <summary>
        /// Public entry that re-evaluates the marked unit; the lock result is computed and then
        /// discarded.
        /// </summary>
        public void SetTarget()
        {
            if (CTarget.m_MarkingUnit == null)
            {
                return;
            }

            var is_lock = false;

            SetTarget(out is_lock);
        }

        /// <summary>
        /// Candidates are front enemies that are not null, not dead and not tentatively dead.
        /// Enemies with the most-fixed-target status win; failing that, those with a fixed target;
        /// failing that, every candidate. i_Lock is true whenever a fixed-target tier was used, so
        /// for front [A, B, C] with only B fixed, the set is [B] and i_Lock is true.
        /// </summary>
        private void SetTarget(out bool i_Lock)
        {
            AbstractUnit[] target_array = null;

            // »À¤­¤Æ¤ëÅÔ¤Ï½ü³°¡£ÅÔÍý¸ü¤Ë¹¹¿·
            var temp_list = CUnitManager.m_Instance.m_FrontEnemyUnits;
            var func_alive = temp_list.Where(x => x != null)
                                 .Where(x => x.m_Param.IsDead() == false && x.m_Param.IsDeadTmp() == false)
                                 .ToArray()
                                 ;

            target_array = func_alive;

            // ¶¯À©Ï¢·ëÇ¥¼¨
            i_Lock = false;
            target_array = target_array.Where(x => x.m_StatusEffectMgr.IsExistMostFixedTarget()).ToArray();
            if (target_array.Length == 0)
            {
                target_array = func_alive
                    .Where(x => x.m_StatusEffectMgr.IsExistFixedTarget()).ToArray();
                if (target_array.Length == 0)
                {
                    target_array = func_alive;
                }
                else
                {
                    i_Lock = true;
                }
            }
            else
            {
                i_Lock = true;
            }

            // »À¤ó¤Ç¤¤¤ë¤«¡¢appart‚Îî|¸å¤Ê¤é¼¡¤Îî|¤Ø‚ÌˆÚ“®‚·‚Ê‚¤†^Œ»ì’Œãî|‚ÌˆÚ“®‚Ì‚Ý‘ÎÛ
            if (CTarget.m_MarkingUnit.m_Param.IsDead() || target_array.Contains(CTarget.m_MarkingUnit) == false)
            {
                // The mark moves only when the current unit is dead or outside the chosen set, and
                // then it goes to the first entry whose HP is not 0. If the set is empty or every
                // entry has HP 0, the mark stays where it was. In the example, a mark on A moves
                // to B.
                foreach (var itr in target_array)
                {
                    if (itr.GetHp() == 0)
                        continue;
                    CTarget.SetTargetMarker(itr);
                    return;
                }
            }
        }


        /// <summary>
        /// îïñÈâöÆ°“®
        /// </summary>
        public void ShowTargetMarker()
        {
            if (CTarget.m_MarkingUnit == null)
            {
                return;
            }

            // ¶¯À©Ï¢·ëÇ¥¼¨
            var is_lock = false;

            // SetTarget may first move CTarget's mark; SetTargetMarker then shows the marker that
            // matches the resulting lock state.
            SetTarget(out is_lock);
            SetTargetMarker(is_lock);
        }

        public void HiddenTargetMarker()
        {
            // Null-conditional calls let this run before Start has created the markers.
            m_TargetMarker?.SetActive(false);
            m_TargetLockMarker?.SetActive(false);
        }

        /// <summary>
        /// ¥¹¥Õ¥£¥ó¤ÎÈ¯À¸
        /// </summary>
        /// <param name="i_Unit"></param>
        /// <param name="i_Num"></param>
        public void StartSphereDropEffect(AbstractUnit i_Unit, int i_Num, List<GameObject> i_List)
        {
            // The coroutine runs on CBattle rather than on this object, so disabling this
            // component does not stop it.
            CBattle.m_Instance.StartCoroutine(_StartSphereDropEffect(i_Unit, i_Num, i_List));
        }

        /// <summary>
        /// Animates i_Num spheres in phases: a fall from the unit's center bone to a scattered
        /// goal, a bounce up, a fall back, a wait on m_bSpherePoolWait, and a flight into the info
        /// panel's SphereInfo. The spheres are then destroyed and the sphere value is added once.
        /// When i_List is given, each sphere is appended to it, and this method never removes them
        /// from it.
        /// </summary>
        private IEnumerator _StartSphereDropEffect(AbstractUnit i_Unit, int i_Num, List<GameObject> i_List)
        {
            // Zero or negative counts return before the sound plays, so no sphere value is added
            // either.
            if (i_Num <= 0)
            {
                yield break;
            }

            CSound.PlaySE(20011);

            // Lengths of the three drop phases; max_frame is their sum, 18, and sets how long the
            // horizontal drift lasts.
            var frame = new int[3] { 10, 4, 4 };
            var max_frame = 0;

            foreach (var f in frame)
            {
                max_frame += f;
            }

            var pos_x = new CPos1Move[i_Num];
            var pos_y = new CPos1Move[i_Num];

            var start_pos = new Vector3[i_Num];
            var goal_pos = new Vector3[i_Num];
            var pos = new Vector3();

            var dsp_frame = frame[0];
            // Each phase length is multiplied by m_BtlSpeed and truncated, so at 1.5 the 10
            // becomes 15.
            dsp_frame = (int)(dsp_frame * CBattle.m_BtlSpeed);

            var resouce = "sphere_drp.prefab";
            var parent = CUnitManager.m_Instance.m_EnemySpinesParent.Find("Sphere");
            var add = new GameObject[i_Num];
            for (int i = 0; i < i_Num; i++)
            {
                add[i] = CResource.LoadPrefab(resouce, string.Format("sphere_{0:D3}", i + 1), parent, UtDefine.EAssetBundleType.EnemyDrop);

                if (i_List != null)
                {
                    i_List.Add(add[i]);
                }

                // Registered so IsSpherePoolEnd stays false until this coroutine destroys the
                // sphere.
                m_SphereObj.Add(add[i]);

                var sp_layer = LayerMask.NameToLayer("BattleUnit");
                add[i].SetLayer(sp_layer);
                var sprend = add[i].transform.Find($"root/sphere").GetComponent<SpriteRenderer>();
                // One above the unit mesh's sorting order, so the sphere draws in front of its
                // unit.
                sprend.sortingOrder = i_Unit.m_Spine.GetComponent<MeshRenderer>().sortingOrder + 1;

                i_Unit.GetBonePosition("center", out start_pos[i]);
                add[i].transform.position = start_pos[i];

                // One draw from the battle random source sets both offsets. With rand 7000, x =
                // (0.7 - 0.5) * 5 = 1.0, and the z offset below is 0.05 + 0.7 * 2.5 = 1.8, which
                // is subtracted from z.
                var rand = CGameManager.m_BtlRand.Rand(10000);
                var x = (((int)rand / 10000f) - 0.5f) * 5f;
                goal_pos[i] = i_Unit.m_Spine.transform.position;
                goal_pos[i].x += x;
                // Raised by the sprite's pixel height times its y scale over 200, so a 64 pixel
                // sprite at scale 1 lands 0.32 above the spine's position.
                goal_pos[i].y += sprend.sprite.textureRect.height * sprend.transform.localScale.y / 200;
                x = (0.05f + (((int)rand) / 10000f * 2.5f));
                goal_pos[i].z -= x;

                pos_y[i] = new CPos1Move();
                pos_y[i].Set(start_pos[i].y);
                // Vertical motion uses the scaled dsp_frame with Accele; horizontal motion uses
                // the unscaled 18 with Linear, so x keeps drifting across the later phases.
                pos_y[i].Move(goal_pos[i].y, dsp_frame, CCounter.EType.Accele);

                pos_x[i] = new CPos1Move();
                pos_x[i].Set(start_pos[i].x);
                pos_x[i].Move(goal_pos[i].x, max_frame, CCounter.EType.Linear);
            }

            // Shared predicate for the three drop phases: each frame it steps both movers of every
            // sphere and ends when no vertical mover is still moving. Horizontal motion stops
            // being applied after the third phase, wherever it has reached.
            var wait = new WaitWhile(() =>
            {
                var sts = false;

                for (int i = 0; i < i_Num; i++)
                {
                    pos_y[i].Update();
                    pos_x[i].Update();

                    pos.x = pos_x[i].GetPos();
                    pos.y = pos_y[i].GetPos();
                    pos.z = goal_pos[i].z;

                    add[i].transform.position = pos;


                    if (pos_y[i].IsMove() == true)
                    {
                        sts = true;
                    }
                }

                return sts;
            });

            yield return wait;

            dsp_frame = frame[1];
            dsp_frame = (int)(dsp_frame * CBattle.m_BtlSpeed);

            for (int i = 0; i < i_Num; i++)
            {
                // z holds the drop height, start y minus goal y, and the bounce rises 60% of it
                // from the landing point. Start 3 and goal 1 bounce up to 2.2 and then fall back
                // to 1.
                var z = start_pos[i].y - goal_pos[i].y;
                pos_y[i].Set(add[i].transform.position.y);
                pos_y[i].Move(add[i].transform.position.y + (z * 0.6f), dsp_frame, CCounter.EType.Decele);
            }

            // The same instance is yielded again; its predicate picks up the new vertical targets
            // set just above.
            wait.Reset();
            yield return wait;

            dsp_frame = (int)(frame[2] * CBattle.m_BtlSpeed);
            for (int i = 0; i < i_Num; i++)
            {
                pos_y[i].Set(add[i].transform.position.y);
                pos_y[i].Move(goal_pos[i].y, dsp_frame, CCounter.EType.Accele);
            }

            wait.Reset();
            yield return wait;

            // Every running drop parks here until StartSpherePoolEffect clears the flag; because
            // this class never sets it true again, later drops pass straight through unless a
            // caller resets it.
            wait = new WaitWhile(() =>
            {
                return m_bSpherePoolWait == true;
            });

            yield return wait;

            RectTransform rect_transform;
            { // Í­¸úÃÍ¤È¤ÎºîÍÑ¼¾”t¤Î‘Î
                // SphereInfo is shifted by (26, -26) only long enough to read its world position,
                // then moved back. That point goes to screen space through the canvas camera and
                // back to world space through the battle camera, at a depth equal to the battle
                // camera's absolute z, giving the world point where the spheres end.
                rect_transform = m_InfoPanel.transform.Find("objct/SphereInfo").GetComponent<RectTransform>();

                pos = rect_transform.localPosition;
                pos.x += 26;
                pos.y -= 26;
                rect_transform.localPosition = pos;
                var spos = rect_transform.position;
                var scp = m_CanvasRectTransform.GetComponent<Canvas>().worldCamera.WorldToScreenPoint(spos);
                scp.z = Mathf.Abs(CBattle.m_Instance.m_BtlMap.GetCamera().transform.position.z);
                var end_pos = CBattle.m_Instance.m_BtlMap.GetCamera().ScreenToWorldPoint(scp);

                pos = rect_transform.localPosition;
                pos.x -= 26;
                pos.y += 26;
                rect_transform.localPosition = pos;

                // Í­¸úÃÍ¤Î°ÌÃÖ¤ËºÜ¤Ã¤Æ¤¤¤¯¤è¤¦¤Ë½²
                var move_x = new CPos1Move[add.Length];
                var move_y = new CPos1Move[add.Length];
                var move_z = new CPos1Move[add.Length];

                // A fixed 20 for the final flight, multiplied by m_BtlSpeed like the drop phases.
                dsp_frame = 20;
                dsp_frame = (int)(dsp_frame * CBattle.m_BtlSpeed);

                for (int i = 0; i < add.Length; i++)
                {
                    var target = add[i];

                    move_x[i] = new CPos1Move();
                    move_y[i] = new CPos1Move();
                    move_z[i] = new CPos1Move();
                    move_x[i].Set(target.transform.position.x);
                    move_y[i].Set(target.transform.position.y);
                    move_z[i].Set(target.transform.position.z);

                    move_x[i].Move(end_pos.x, dsp_frame, CCounter.EType.Accele2);
                    move_y[i].Move(end_pos.y, dsp_frame, CCounter.EType.Accele2);
                    move_z[i].Move(end_pos.z, dsp_frame, CCounter.EType.Accele2);
                }

                // Each sphere is stepped only while one of its three axes still moves; the wait
                // ends once no sphere moves.
                wait = new WaitWhile(() =>
                {
                    bool s = false;

                    for (int i = 0; i < add.Length; i++)
                    {
                        var target = add[i];

                        if (move_x[i].IsMove() || move_y[i].IsMove() || move_z[i].IsMove())
                        {
                            move_x[i].Update();
                            move_y[i].Update();
                            move_z[i].Update();

                            pos = target.transform.position;
                            pos.x = move_x[i].GetPos();
                            pos.y = move_y[i].GetPos();
                            pos.z = move_z[i].GetPos();
                            target.transform.position = pos;
                            s = true;
                        }
                    }

                    return s;
                });
            }

            yield return wait;

            // The locals named gameObject and transform hide this component's own properties for
            // the rest of the method. The effect is placed at half the width and minus half the
            // height of SphereInfo's rect and scaled by 50.
            var gameObject = CEffect.Play("ui_sphere_in", rect_transform.transform, 0, CBattle.m_BtlSpeed, "UI");
            var transform = gameObject.transform;
            transform.localPosition = new Vector3(rect_transform.rect.width / 2f, (-rect_transform.rect.height / 2f), 0);
            gameObject.transform.localScale = new Vector3(50, 50, 50);

            CSound.PlaySE(20018);

            // Destroyed and unregistered together, so IsSpherePoolEnd turns true once every
            // running drop has reached this point.
            for (int i = 0; i < add.Length; i++)
            {
                UnityEngine.GameObject.Destroy(add[i]);
                this.m_SphereObj.Remove(add[i]);
            }

            // AddValue is called once per drop regardless of i_Num, and its result is added to the
            // achievement counter.
            var value = CBattle.m_Instance.m_Sphere.AddValue();
            CBattle.m_Instance.m_Achievement.m_SphereGen += value;
        }

        public void StartSpherePoolEffect()
        {
            // Releases every drop coroutine waiting in the pool phase at the same moment.
            this.m_bSpherePoolWait = false;
        }

        public bool IsSpherePoolEnd()
        {
            // Also true before any drop has started, since the list only holds live spheres.
            return this.m_SphereObj.Count == 0;
        }

        public void ShowTurnSkipButton()
        {
            // Returns without effect until Start has created the button.
            if (this.m_TurnSkipButton == null)
            {
                return;
            }

            // Do not show if AllAttack is on
            if(m_BtlUiAllAttackButton.IsAutoMode())
            {
                return;
            }

            // Showing the skip button disables the all-attack button, passing false, and
            // repositions the skip button; HiddenTurnSkipButton re-enables the all-attack button
            // and repositions it.
            this.m_BtlUiTurnSkipButton.Show();

            this.m_BtlUiAllAttackButton.Disable(false);
            this.m_BtlUiTurnSkipButton.SetPosition();
        }

        public void HiddenTurnSkipButton()
        {
            if (this.m_TurnSkipButton == null)
            {
                return;
            }

            this.m_BtlUiTurnSkipButton.Hidden();

            this.m_BtlUiAllAttackButton.Enable();
            this.m_BtlUiAllAttackButton.SetPosition();
        }

        public bool IsShowTurnSkipButton()
        {
            if (this.m_TurnSkipButton == null)
            {
                return false;
            }
            // False before Start has created the button; otherwise the component reports its own
            // state.
            return this.m_BtlUiTurnSkipButton.IsShow();
        }

        public void Show()
        {
            // Toggles only the Canvas component of m_RotationBackCanvas, so the objects under it
            // stay active.
            this.m_RotationBackCanvas.GetComponent<Canvas>().enabled = true;
        }

        public void Hidden()
        {
            this.m_RotationBackCanvas.GetComponent<Canvas>().enabled = false;
        }

        public void SetCameraDepth(float i_Depth)
        {
            var canvas = this.GetComponent<Canvas>();
            // Changes the depth of the camera that renders this canvas; SetCameraDepthDefault
            // restores the value saved in Start.
            canvas.worldCamera.depth = i_Depth;
        }

        public void SetCameraDepthDefault()
        {
            var canvas = this.GetComponent<Canvas>();
            canvas.worldCamera.depth = this.m_DefaultCameraDepth;
        }
    }
}
