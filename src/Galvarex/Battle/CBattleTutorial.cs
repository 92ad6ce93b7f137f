/*
 * Runs the scripted tutorial inside battles. It acts only when the battle ID is one of four
 * tutorial battles whose tutorial flag is not yet cleared. Start loads the tutorial script pack
 * and the cursor and frame prefabs. The battle then calls StartCommandPhase, CancelAutoMode and
 * StartPlayerActionPhase, which pick a coroutine from the battle ID, wave, turn and the step ID in
 * m_TutorialID. Each coroutine locks input, plays Adv script scenes, waits for the highlighted
 * action and advances m_TutorialID, so a resumed battle continues from the saved step. Each
 * highlight helper has a matching Del helper that undoes it, and SetFreeSelect unlocks input.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Galvarex.Adv;
using Galvarex.Battle.UI;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;
using Galvarex.Unit;
using SelbeDex;
using SelbeDex.Json;

namespace Galvarex.Battle
{
    /// <summary>
    /// チュートリアル用のクラス
    /// 基本的にチュートリアルまで処理
    /// </summary>
    public class CBattleTutorial : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it is null whenever no tutorial object is
        /// alive in the scene.
        /// </summary>
        public static CBattleTutorial m_Instance { get; private set; }
        public enum Kind
        {
            Part1,  // 戦闘チュートリアル
            Part2,  // チュートリアルその2
            Part3,  // チュートリアルその3
            Part4,  // チュートリアルその4
        }
        // --------------------------------------------------------------------
        public  int m_Progress       { get; private set; } = 0;        // 現在の進行度
        /// <summary>
        /// When true, ShowUIFilter, HiddenUIFilter and HiddenUIFilterFadeOut hide the dim filter
        /// instead of showing it. Start sets it for non-tutorial battles and SetFreeSelect sets it
        /// when a script hands control back; ForbiddenFreeSelect clears it at the start of every
        /// scripted coroutine.
        /// </summary>
        public  bool m_bFreeSelect   { get; private set; } = false;    // 戦闘ユニットの位置情報など全ての表示場所を選択可能にするフレグ(戦闘開始時はフィルター処理がされて配置の説明を行うため画面が暗い ※オート戦闘可能になればfalse)
        /// <summary>
        /// Set only in _CoroutinePart1Turn4PlayerAction while the tutorial_0120 script plays over a
        /// frozen rotation cut-in; other battle code can read it to hold its own cut-in flow.
        /// </summary>
        public  bool m_bStopRotationCutin { get; private set; } = false;   // ローテーションキャラ用のカットイン停止フラグ
        /// <summary>
        /// Raised after the rotation cut-in explanation and lowered once the tutorial_0121 script
        /// closes, so the turn end waits for the explanation of the special skill.
        /// </summary>
        public  bool m_bStopTurnEnd       { get; private set; } = false;   // ターンエンド演出を一時停止させるフラグ
        public  bool m_bStopDeadDirection { get; private set; } = false;   // 撤退ユニットの演出を一時停止させるフラグ
        /// <summary>
        /// True only while the tutorial_1416 script explains the paused heal display in
        /// _CoroutinePart4Turn1PlayerAction.
        /// </summary>
        public  bool m_bStopSkillCommand  { get; private set; } = false;   // スキルコマンド入力を一時的に止めるフラグ
        /// <summary>
        /// Current tutorial step. An empty string means no step has run yet. Start restores it from
        /// resume data, and the dispatch methods compare it against lists of step IDs to choose
        /// both the coroutine and the block inside it. Coroutines often set the next ID before
        /// waiting on the player, so an interrupted battle resumes at the block being taught.
        /// </summary>
        public  string    m_TutorialID    { get; private set; } = "";     // チュートリアルID
        /// <summary>
        /// One entry per enemy info UI that SetEmphasisSpine moves out of its parent;
        /// DelEmphasisSpine restores every entry and empties the list.
        /// </summary>
        private List<CHierarchyPositionMemorizer> m_UIMemorizer = new List<CHierarchyPositionMemorizer>();  // チュートリアル進行中の親子関係記憶
        /// <summary>
        /// Holds the hierarchy of the one spine transform, or the enemy "Sphere" root, whose layer
        /// was changed for highlighting; DelEmphasisSpine restores it.
        /// </summary>
        private CHierarchyPositionMemorizer m_SpineMemorizer = new CHierarchyPositionMemorizer();           // チュートリアル進行中の親子関係記憶
        /// <summary>
        /// Hierarchy of the rotation panel group before SetEmphasisRotationPanelGroup moves it next
        /// to the UI filter; DelEmphasisRotationPanelGroup restores it.
        /// </summary>
        private CHierarchyPositionMemorizer m_RotationPanelGroupMemorizer = new CHierarchyPositionMemorizer();
        /// <summary>
        /// Child canvases that SetEmphasisUI adds to raise objects above the filter; DelEmphasisUI
        /// destroys them and clears the list.
        /// </summary>
        private List<Canvas> m_EmphasisUICanvas = new List<Canvas>();
        /// <summary>
        /// Child canvases that SetEmphasisRotationPanel adds; DelEmphasisRotationPanel destroys
        /// them and clears the list.
        /// </summary>
        private List<Canvas> m_EmphasisRotationCanvas = new List<Canvas>();
        /// <summary>
        /// Becomes true at the end of Start on both paths, the non-tutorial early exit and the full
        /// prefab load, so other code can wait on it before using this object.
        /// </summary>
        public  bool     m_bInitializeEnd { get; set; } = false;
        /// <summary>
        /// Coroutines set this to a delegate that disables the rotation panel buttons after a unit
        /// has a reserved command. This class only assigns it and does not invoke it.
        /// </summary>
        public  UnityAction m_ReservedCB { get; set; } = null;
        /// <summary>
        /// Set to a delegate that runs when a highlighted enemy spine is tapped, usually to disable
        /// that spine again; this class only assigns it.
        /// </summary>
        public  UnityAction m_SpineClickCB { get; set; } = null;
        /// <summary>
        /// Set to a delegate that clears the rotation panel highlight once the highlighted panel is
        /// clicked; this class only assigns it.
        /// </summary>
        public  UnityAction m_PanelClickCB { get; set; } = null;
        /// <summary>
        /// Set in the hero skill step to clear the UI highlight when the hero skill button is
        /// pressed; this class only assigns it.
        /// </summary>
        public  UnityAction m_HeroButtonClickCB { get; set; } = null;
        [SerializeField] private Canvas m_BackCanvas = null;
        [SerializeField] private Canvas m_UICanvas = null;
        [SerializeField] private Canvas m_RotationCanvas = null;
        /// <summary>
        /// Extra camera that SetEmphasisSpine and SetEmphasisSphere switch on to draw units on the
        /// TargetSelect3D layer above the dim filters.
        /// </summary>
        [SerializeField] private GameObject m_MapCamera = null;
        /// <summary>
        /// Background filter that ShowSpineFilter tints black at half alpha.
        /// </summary>
        [SerializeField] private GameObject m_BackFilter = null;
        /// <summary>
        /// Dim overlay for UI steps. Its alpha is 0.5 when shown and 0 when hidden.
        /// _CoroutinePart4W2T1Command also clones it into the player info scene.
        /// </summary>
        [SerializeField] private GameObject m_UIFilter = null;
        /// <summary>
        /// Overlay that dims the screen behind a highlighted rotation panel. Its raycast target is
        /// switched off so it does not catch clicks.
        /// </summary>
        [SerializeField] private GameObject m_RotationFilter = null;
        /// <summary>
        /// Arrow for UI targets. It lives under m_UICanvas until ShowArrowUI moves it under a
        /// target, and HiddenArrow moves it back.
        /// </summary>
        private GameObject m_ArrowCursor = null;
        /// <summary>
        /// Clone of the UI arrow placed under the back canvas SafeArea. It is positioned in canvas
        /// local coordinates to point at spines.
        /// </summary>
        private GameObject m_SpineArrowCursor = null;
        private GameObject m_SquareFrame = null;
        private GameObject m_CircleFrame = null;
        /// <summary>
        /// Alpha of this group shows or hides the square frame without deactivating it, so the
        /// frame keeps its place in the hierarchy.
        /// </summary>
        private CanvasGroup m_SquareFrameCanvasGroup = null;
        private CanvasGroup m_CircleFrameCanvasGroup = null;
        private Animator m_ArrowAniamtor = null;
        /// <summary>
        /// Unit whose marker position UpdateMarkerPos follows. Set by SetEmphasisSpine when an
        /// arrow is shown and cleared by DelEmphasisSpine.
        /// </summary>
        private AbstractUnit m_ArrowAttachUnit = null;
        /// <summary>
        /// True after ShowArrow2Sphere has placed the spine arrow over the enemy group, so
        /// UpdateMarkerPos recomputes that placement.
        /// </summary>
        private bool m_bArrowSphere = false;
        /// <summary>
        /// ゲームをスキップできない戦闘
        /// </summary>
        public static bool IsResultSkip(string i_BtlID)
        {
            // Returns true for exactly one battle ID, the first tutorial battle; every other ID
            // gives false.
            return i_BtlID == "ma_010001_01001_1";
        }
        /// <summary>
        /// データなしの戦闘開始可能、戦闘前チュートリアルに言葉
        /// </summary>
        public static bool IsTutorialBattle(string i_BtlID)
        {
            // Each of the four battle IDs is paired with its own tutorial flag. The result is true
            // only while that flag is uncleared, so replaying a cleared tutorial battle runs as a
            // normal fight. The second ID is paired with "tutorial_battle", which has no number
            // suffix.
            if (i_BtlID == "ma_010001_01001_1" && CGameWork.IsTutorialClear("tutorial_battle01") == false)
            {
                return true;
            }
            else if (i_BtlID == "ma_010001_02001_1" && CGameWork.IsTutorialClear("tutorial_battle") == false)
            {
                return true;
            }
            else if (i_BtlID == "ma_010001_03001_1" && CGameWork.IsTutorialClear("tutorial_battle02") == false)
            {
                return true;
            }
            else if (i_BtlID == "ma_010002_05001_1" && CGameWork.IsTutorialClear("tutorial_battle04") == false)
            {
                return true;
            }
            else
            {
                // Any other battle ID, or a listed one whose flag is already cleared, is not a
                // tutorial battle.
                return false;
            }
        }
        /// <summary>
        /// チュートリアル終了信号を送る
        /// </summary>
        public static IEnumerator SendTutorialComplete()
        {
            // Picks the tutorial flag to register from the current battle ID. Each branch waits
            // while a network request is in flight, sends the register request, then waits again,
            // so the calling coroutine resumes only after the request finishes. A battle ID
            // outside the four sends nothing.
            if (CGameWork.m_BattleData.m_BtlID == "ma_010001_01001_1")
            {
                // チュートリアル戦闘
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting == true);
                CNetworkRequest.ReqApiTutorialRegister("tutorial_battle01");
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting == true);
            }
            else if(CGameWork.m_BattleData.m_BtlID == "ma_010001_02001_1")
            {
                // チュートリアル戦闘その2
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting == true);
                CNetworkRequest.ReqApiTutorialRegister("tutorial_battle");
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting == true);
            }
            else if(CGameWork.m_BattleData.m_BtlID == "ma_010001_03001_1")
            {
                // チュートリアル戦闘その3
                CGameWork.m_OptionData.m_bSkillChoiceConfirm = true;
                // For the third tutorial battle, the skill choice confirm option is switched on
                // and saved locally before the flag is registered.
                CGameWork.SaveOptionData(false);
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting == true);
                CNetworkRequest.ReqApiTutorialRegister("tutorial_battle02");
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting == true);
            }
            else if(CGameWork.m_BattleData.m_BtlID == "ma_010002_05001_1")
            {
                // チュートリアル戦闘その4
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting == true);
                CNetworkRequest.ReqApiTutorialRegister("tutorial_battle04");
                yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting == true);
            }
        }
        private void Awake()
        {
            // Set in Awake so the instance exists before any Start runs, including the Start that
            // waits on the battle UI below.
            m_Instance = this;
        }
        private IEnumerator Start()
        {
            // The battle UI must be fully initialized first, because the prefabs below are
            // parented to its canvases and resume data is read after it.
            yield return new WaitWhile(() => CBattleUI.m_Instance == null || CBattleUI.m_Instance.m_bInitializeEnd == false);
            // For a non-tutorial battle the object deactivates itself. Every public entry point
            // then returns early on activeSelf, and free selection is on so the filter helpers
            // keep the dim overlay off.
            if(IsTutorialBattle(CBattle.m_Instance.m_BattleID) == false)
            {
                m_bFreeSelect = true;
                gameObject.SetActive(false);
                m_bInitializeEnd = true;
                yield break;
            }
            // Opens the tutorial archive and points the Adv system at the tutorial script pack.
            // With the next mode set to Battle, each script scene returns to this battle when it
            // closes.
            CAdvAssetBundle.OpenOtherArc("adv_tutorial.arc");
            CGameWork.m_AdvScriptPack = new CPack("tutorial.bytes", UtDefine.EAssetBundleType.AdvScript);
            CGameWork.m_AdvNextMode = CGameWork.EAdvNextMode.Battle;
            // Each yield return null spreads the prefab loading over separate frames.
            yield return null;
            int layer = LayerMask.NameToLayer("Tutorial");
            // プレハブ読み込み
            m_ArrowCursor = CResource.LoadPrefab("Tutorial_Cursor.prefab", "Tutorial_Cursor", m_UICanvas.transform, UtDefine.EAssetBundleType.UI_Common);
            // The UI arrow's animator is taken here so ShowArrowUI can play a named cursor
            // animation and step it at once.
            m_ArrowAniamtor = m_ArrowCursor.GetComponent<Animator>();
            m_ArrowAniamtor.enabled = true;
            m_ArrowCursor.SetLayer(layer, true);
            // The arrow starts hidden and appears only when ShowArrowUI activates it.
            m_ArrowCursor.SetActive(false);
            // Spine用も作る
            m_SpineArrowCursor = CGameObjCtr.Clone(m_ArrowCursor, m_BackCanvas.transform.Find("SafeArea"));
            m_SpineArrowCursor.name = "Arrow";
            yield return null;
            // プレハブ読み込み
            m_SquareFrame = CResource.LoadPrefab("Tutorial_Frame.prefab", "Tutorial_Frame", m_UICanvas.transform, UtDefine.EAssetBundleType.UI_Common);
            m_SquareFrame.SetLayer(layer, true);
            // Only the inner "obj" child is faded through its CanvasGroup; alpha 0 keeps the frame
            // present but invisible until SetSquareFrame sets it to 1.
            m_SquareFrameCanvasGroup = m_SquareFrame.transform.Find("obj").GetComponent<CanvasGroup>();
            m_SquareFrameCanvasGroup.alpha = 0.0f;
            yield return null;
            m_CircleFrame = CResource.LoadPrefab("Tutorial_Frame_Circle.prefab", "Tutorial_Frame_Circle", m_UICanvas.transform, UtDefine.EAssetBundleType.UI_Common);
            m_CircleFrame.SetLayer(layer, true);
            m_CircleFrameCanvasGroup = m_CircleFrame.transform.Find("obj").GetComponent<CanvasGroup>();
            m_CircleFrameCanvasGroup.alpha = 0.0f;
            yield return null;
            {
                // Resume data stores the step reached before an interruption. When present,
                // m_TutorialID is restored so the dispatch methods skip steps already shown;
                // otherwise it stays empty and each tutorial starts from its first step.
                JsonNode json = CBattleResume.GetBattleData(CBattleResume.BattleKey.Tutorial);
                if (json != null)
                {
                    m_TutorialID = json.GetString();
                }
            }
            // Marks initialization done only after every prefab and the resume step are ready.
            m_bInitializeEnd = true;
        }
        private void OnDestroy()
        {
            // Clears the static so later callers do not reach a destroyed object.
            m_Instance = null;
        }
        void Update()
        {
        }
        /// <summary>
        /// 次の段階へ
        /// </summary>
        public void Next()
        {
            // Increments the progress counter by one with no upper bound.
            ++m_Progress;
        }

        /// <summary>
        /// コマンド受付の開始を知らせる
        /// </summary>
        public void StartCommandPhase()
        {
            // Inactive means this is not a tutorial battle, see Start.
            if (gameObject.activeSelf == false) return;
            // In the first tutorial battle the step ID alone picks the turn script. Each group
            // holds the IDs that one coroutine sets or resumes from. tutorial_0122 sits with the
            // turn-4 group because the turn-3 action coroutine ends by setting it. An ID in no
            // group, such as tutorial_0112, starts nothing.
            if (CGameWork.m_BattleData.m_BtlID == "ma_010001_01001_1")
            {
                if (m_TutorialID == "" || m_TutorialID == "tutorial_0101" || m_TutorialID == "tutorial_0102" || m_TutorialID == "tutorial_0103")
                {
                    StartCoroutine(_CoroutinePart1Turn1Command());
                }
                else if (m_TutorialID == "tutorial_0104" || m_TutorialID == "tutorial_0105" || m_TutorialID == "tutorial_0106" || m_TutorialID == "tutorial_0107" || m_TutorialID == "tutorial_0108" || m_TutorialID == "tutorial_0109")
                {
                    StartCoroutine(_CoroutinePart1Turn2Command());
                }
                else if (m_TutorialID == "tutorial_0110" || m_TutorialID == "tutorial_0111")
                {
                    StartCoroutine(_CoroutinePart1Turn3Command());
                }
                else if (m_TutorialID == "tutorial_0122" || m_TutorialID == "tutorial_0114" || m_TutorialID == "tutorial_0115" || m_TutorialID == "tutorial_0116" || m_TutorialID == "tutorial_0117" || m_TutorialID == "tutorial_0118" || m_TutorialID == "tutorial_0119" || m_TutorialID == "tutorial_0120" || m_TutorialID == "tutorial_0121")
                {
                    StartCoroutine(_CoroutinePart1Turn4Command());
                }
            }
            else if (CGameWork.m_BattleData.m_BtlID == "ma_010001_02001_1")
            {
                // The second tutorial battle has no scripted command phase, so all input opens at
                // once.
                SetFreeSelect();
            }
            else if (CGameWork.m_BattleData.m_BtlID == "ma_010001_03001_1")
            {
                // Only wave 1, turn 1 of the third tutorial battle is scripted; later turns, or a
                // resume past tutorial_0303, open free selection.
                if (CBattle.m_Instance.m_WaveNow == 1 && CBattle.m_Instance.m_Turn == 1)
                {
                    if (m_TutorialID == "" || m_TutorialID == "tutorial_0301" || m_TutorialID == "tutorial_0302" || m_TutorialID == "tutorial_0303")
                    {
                        StartCoroutine(_CoroutinePart2Turn1Command());
                    }
                    else
                    {
                        SetFreeSelect();
                    }
                }
                else
                {
                    SetFreeSelect();
                }
            }
            else if (CGameWork.m_BattleData.m_BtlID == "ma_010002_05001_1")
            {
                // The fourth tutorial battle scripts wave 1 and wave 2 separately. Wave 2 is
                // scripted only at step tutorial_1411, which the wave-1 player action coroutine
                // leaves behind. For any other wave none of these branches runs.
                if(CBattle.m_Instance.m_WaveNow == 1)
                {
                    if (m_TutorialID == "" || m_TutorialID == "tutorial_1406" || m_TutorialID == "tutorial_1407" || m_TutorialID == "tutorial_1408" || m_TutorialID == "tutorial_1409"
                        || m_TutorialID == "tutorial_1409" || m_TutorialID == "tutorial_1410" || m_TutorialID == "tutorial_1415")
                    {
                        StartCoroutine(_CoroutinePart4W1T1Command());
                    }
                    else
                    {
                        SetFreeSelect();
                    }
                }
                else if(CBattle.m_Instance.m_WaveNow == 2)
                {
                    if (m_TutorialID == "tutorial_1411")
                    {
                        StartCoroutine(_CoroutinePart4W2T1Command());
                    }
                    else
                    {
                        SetFreeSelect();
                    }
                }
            }
        }
        /// <summary>
        /// オートモードをやめるタイミング
        /// </summary>
        public void CancelAutoMode()
        {
            // Called when auto mode should stop. It resets the all-attack button under the same
            // battle, wave, turn and step conditions in which StartCommandPhase starts a scripted
            // command coroutine.
            if (gameObject.activeSelf == false) return;
            if (CGameWork.m_BattleData.m_BtlID == "ma_010001_01001_1")
            {
                if (m_TutorialID == "" || m_TutorialID == "tutorial_0101" || m_TutorialID == "tutorial_0102" || m_TutorialID == "tutorial_0103")
                {
                    CBattleUI.m_Instance.m_BtlUiAllAttackButton.ResetButton();
                }
                else if (m_TutorialID == "tutorial_0104" || m_TutorialID == "tutorial_0105" || m_TutorialID == "tutorial_0106" || m_TutorialID == "tutorial_0107" || m_TutorialID == "tutorial_0108" || m_TutorialID == "tutorial_0109")
                {
                    CBattleUI.m_Instance.m_BtlUiAllAttackButton.ResetButton();
                }
                else if (m_TutorialID == "tutorial_0110" || m_TutorialID == "tutorial_0111")
                {
                    CBattleUI.m_Instance.m_BtlUiAllAttackButton.ResetButton();
                }
                else if (m_TutorialID == "tutorial_0122" || m_TutorialID == "tutorial_0114" || m_TutorialID == "tutorial_0115" || m_TutorialID == "tutorial_0116" || m_TutorialID == "tutorial_0117"
                    || m_TutorialID == "tutorial_0118" || m_TutorialID == "tutorial_0119" || m_TutorialID == "tutorial_0120" || m_TutorialID == "tutorial_0121")
                {
                    CBattleUI.m_Instance.m_BtlUiAllAttackButton.ResetButton();
                }
            }
            else if (CGameWork.m_BattleData.m_BtlID == "ma_010001_02001_1")
            {
            }
            else if (CGameWork.m_BattleData.m_BtlID == "ma_010001_03001_1")
            {
                if (CBattle.m_Instance.m_WaveNow == 1 && CBattle.m_Instance.m_Turn == 1)
                {
                    if (m_TutorialID == "" || m_TutorialID == "tutorial_0301" || m_TutorialID == "tutorial_0302" || m_TutorialID == "tutorial_0303")
                    {
                        // The all-attack button is reset only for the scripted first turn; other
                        // turns of this battle keep auto mode.
                        CBattleUI.m_Instance.m_BtlUiAllAttackButton.ResetButton();
                    }
                }
            }
            else if (CGameWork.m_BattleData.m_BtlID == "ma_010002_05001_1")
            {
                if (CBattle.m_Instance.m_WaveNow == 1)
                {
                    if (m_TutorialID == "" || m_TutorialID == "tutorial_1406" || m_TutorialID == "tutorial_1407" || m_TutorialID == "tutorial_1408" || m_TutorialID == "tutorial_1409"
                        || m_TutorialID == "tutorial_1409" || m_TutorialID == "tutorial_1410" || m_TutorialID == "tutorial_1415")
                    {
                        CBattleUI.m_Instance.m_BtlUiAllAttackButton.ResetButton();
                    }
                }
                else if(CBattle.m_Instance.m_WaveNow == 2)
                {
                    if(m_TutorialID == "tutorial_1411")
                    {
                        CBattleUI.m_Instance.m_BtlUiAllAttackButton.ResetButton();
                    }
                }
            }
        }
        /// <summary>
        /// プレイヤーのコマンド入力終了
        /// </summary>
        public void StartPlayerActionPhase()
        {
            // Only three step IDs start a scripted action phase: tutorial_0111, tutorial_0120 and
            // tutorial_1416. Each is the ID a command coroutine leaves when the player finishes
            // input, so the explanation runs during that same turn's actions.
            if (gameObject.activeSelf == false) return;
            if (CGameWork.m_BattleData.m_BtlID == "ma_010001_01001_1")
            {
                if (m_TutorialID == "tutorial_0111")
                {
                    StartCoroutine(_CoroutinePart1Turn3PlayerAction());
                }
                else if (m_TutorialID == "tutorial_0120")
                {
                    StartCoroutine(_CoroutinePart1Turn4PlayerAction());
                }
            }
            else if(CGameWork.m_BattleData.m_BtlID == "ma_010002_05001_1")
            {
                if (CBattle.m_Instance.m_WaveNow == 1 && CBattle.m_Instance.m_Turn == 1)
                {
                    if (m_TutorialID == "tutorial_1416")
                    {
                        StartCoroutine(_CoroutinePart4Turn1PlayerAction());
                    }
                }
            }
        }



        /// <summary>
        /// セグメント0　アルバートのチュートリアル
        /// </summary>
        IEnumerator _CoroutinePart1Turn1Command()
        {
            // Locks free selection first, so the filter helpers below dim the screen instead of
            // hiding it.
            ForbiddenFreeSelect();
            // 前列の味方ユニットをすべて取得
            List<AbstractUnit> units = new List<AbstractUnit>();
            // Gathers the front allies and front enemies, then disables their spine UI and long
            // presses so only the highlighted rotation panels respond.
            units.AddRange(CUnitManager.m_Instance.GetTmpFrontUnit());
            units.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits.ToList());
            CBtlUiSpine.m_Instance.Disable(units);
            foreach (AbstractUnit unit in units)
            {
                if(unit != null)
                {
                    unit.m_Selectable.m_LongPressInvalid = true;
                }
            }
            // The rotation panel group is kept once because its press flags are changed here and
            // restored by SetFreeSelect or later steps.
            var btn = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
            List<CAllyUnit> front_ally = CUnitManager.m_Instance.GetTmpFrontUnit();

            m_TutorialID = "tutorial_0101";
            // The script file comes from the tutorial master data entry for the step ID. If the
            // entry is missing, the null-conditional yields null and the file name becomes just
            // ".bin".
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            // Opens the Adv scene for this step; the wait on the next lines holds until that scene
            // is gone, which is how every step waits for its script to finish.
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            ShowUIFilter();
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            // アルバートのローテーションパネルを強調する
            SetEmphasisRotationPanel(front_ally[0].m_RotationPanel.gameObject, true);
            // ローテーションパネルのボタンを使用しないようにする
            btn.m_PressInvalid = true;
            // Press and long press on the group are turned off, so the only way forward is the
            // click that opens a single panel.
            btn.m_LongPressInvalid = true;
            // ローテーション選択中はオートRecも止める
            var cmd_state = CBattle.m_Instance.m_PvESequence.m_State as PlayerCommandState;
            if (cmd_state != null)
            {
                cmd_state.m_bUpdate = false;
            }
            // ローテーションウィンドウが消えるときの処理をチュートリアルボタン無効化に置き換え
            m_ReservedCB = delegate ()
            {
                // The reserved callback disables the group's buttons, so after the first choice
                // the player cannot open another panel before the next step.
                CBattle.m_Instance.GetBtlUiRotationPanelGroup().DisableBtn();
            };
            // A unit's m_ReservedNo stays 0 until a command is reserved for it, so this waits for
            // the player to choose a command for the first front ally.
            yield return new WaitWhile(() => { return front_ally[0].m_ReservedNo == 0; });
            // Real-time seconds ignore the time scale, so the half-second pause also holds when
            // battle speed is changed.
            yield return new WaitForSecondsRealtime(0.5f);
            DelEmphasisRotationPanel(true);

            // Steps run in a fixed order: tutorial_0101, then tutorial_0102, then a silent third
            // reservation. tutorial_0103 is not set here.
            m_TutorialID = "tutorial_0102";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            // バートのローテーションパネルを強調する
            SetEmphasisRotationPanel(front_ally[1].m_RotationPanel.gameObject, true);
            // The reserved callback is assigned again for each unit, so the same disable runs
            // after each of the three choices.
            m_ReservedCB = delegate ()
            {
                CBattle.m_Instance.GetBtlUiRotationPanelGroup().DisableBtn();
            };
            yield return new WaitWhile(() => { return front_ally[1].m_ReservedNo == 0; });
            yield return new WaitForSecondsRealtime(0.5f);
            DelEmphasisRotationPanel(true);

            // The third front ally gets a highlight and a wait but no script.
            SetEmphasisRotationPanel(front_ally[2].m_RotationPanel.gameObject, true);
            m_ReservedCB = delegate ()
            {
                CBattle.m_Instance.GetBtlUiRotationPanelGroup().DisableBtn();
            };
            yield return new WaitWhile(() => { return front_ally[2].m_ReservedNo == 0; });
            yield return new WaitForSecondsRealtime(0.5f);
            DelEmphasisRotationPanel(true);
            // After all three units have reservations, every panel button returns and the filter
            // turns transparent.
            CBattle.m_Instance.GetBtlUiRotationPanelGroup().EnableBtn();
            HiddenUIFilter();
            // cmd_stateだけを使うためにSetFreeSelect()を使わない
            if (cmd_state != null)
            {
                // Only the command state's update flag is restored here instead of calling
                // SetFreeSelect, so spine and long press locks stay for the later turns.
                cmd_state.m_bUpdate = true;
            }
            // Jumps to tutorial_0104, so the next command phase dispatches to
            // _CoroutinePart1Turn2Command.
            m_TutorialID = "tutorial_0104";
        }
        /// <summary>
        /// セグメント1　アルバート＆バート＆クリフォードの特殊スキルのチュートリアル
        /// </summary>
        IEnumerator _CoroutinePart1Turn2Command()
        {
            // Same input lock as the turn-1 script, with double clicks on the rotation group also
            // switched off below.
            ForbiddenFreeSelect();
            // 前列の味方ユニットをすべて取得
            List<AbstractUnit> units = new List<AbstractUnit>();
            units.AddRange(CUnitManager.m_Instance.GetTmpFrontUnit());
            units.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits.ToList());
            CBtlUiSpine.m_Instance.Disable(units);
            // キャラを長押しできないようにする
            foreach (AbstractUnit unit in units)
            {
                if (unit != null)
                {
                    unit.m_Selectable.m_LongPressInvalid = true;
                }
            }
            // ローテーションウィンドウの動作を停止
            var btn = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
            List<CAllyUnit> front_ally = CUnitManager.m_Instance.GetTmpFrontUnit();
            // All three gesture types on the rotation group are disabled; panel buttons are opened
            // one at a time by SetEmphasisRotationPanel later.
            btn.m_DoubleClickInvalid = true;
            btn.m_PressInvalid = true;
            btn.m_LongPressInvalid = true;

            // Runs for steps 0104 to 0108. It plays the script of whatever step was stored, then
            // continues through fixed steps 0105 to 0109. A resume at 0109 skips this block and
            // goes straight to the block below.
            if (m_TutorialID == "tutorial_0104" || m_TutorialID == "tutorial_0105" || m_TutorialID == "tutorial_0106" || m_TutorialID == "tutorial_0107" || m_TutorialID == "tutorial_0108")
            {
                CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
                CAdv.SceneSettingTutorial(0, m_TutorialID);
                ShowUIFilter();
                // 後ろの敵の特殊カウントを強調
                CEnemyUnit enemy_unit = CUnitManager.m_Instance.m_FrontEnemyUnits.Last();
                CEnemyParam enemy_param = enemy_unit.m_Param as CEnemyParam;
                // The false argument means SetEmphasisUI does not place its own arrow.
                SetEmphasisUI(new GameObject[] { enemy_param.m_InfoUI.GetSpSkillCount() }, false);
                yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
                // Passing true keeps the dim filter on after the highlight canvases are removed.
                DelEmphasisUI(true);
                // 敵をタップできるようにする
                SetEmphasisSpine(enemy_unit, true);
                // Only this one enemy's spine UI is enabled, so it is the only unit that can be
                // tapped.
                CBtlUiSpine.m_Instance.Enable(new List<AbstractUnit>() { enemy_unit });
                // After the tap this disables that enemy again, so a second tap does not change
                // the target.
                m_SpineClickCB = delegate ()
                {
                    CBtlUiSpine.m_Instance.Disable(new List<AbstractUnit>() { enemy_unit });
                };
                // CTarget.m_MarkingUnit becomes this enemy once the player has marked it as the
                // target.
                yield return new WaitWhile(() => { return CTarget.m_MarkingUnit != enemy_unit; });
                DelEmphasisSpine(false);
                DelEmphasisUI(true);
                m_TutorialID = "tutorial_0105";
                CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
                CAdv.SceneSettingTutorial(0, m_TutorialID);
                // The target marker shown over the chosen enemy is highlighted for the
                // tutorial_0105 script.
                SetEmphasisUI(new GameObject[] { CBattleUI.m_Instance.m_TargetMarker }, false);
                yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
                DelEmphasisUI(true);
                m_TutorialID = "tutorial_0106";
                CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
                CAdv.SceneSettingTutorial(0, m_TutorialID);
                yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
                // バートのローテーションパネルを開く
                SetEmphasisRotationPanel(front_ally[1].m_RotationPanel.gameObject, true);
                // Clicking the highlighted panel clears its highlight and restores the filter
                // before the skill choice window opens.
                m_PanelClickCB = delegate ()
                {
                    DelEmphasisRotationPanel(true);
                };
                // The skill choice window exists only while a unit's panel is open, so its
                // appearance means the player opened the panel.
                yield return new WaitWhile(() => { return CBattleUI.m_Instance.m_SkillChoiceWindow == null; });
                m_TutorialID = "tutorial_0107";
                CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
                CAdv.SceneSettingTutorial(0, m_TutorialID);
                CBtlUiSkillChoice skill_choice = CBattleUI.m_Instance.m_SkillChoiceWindow.GetComponent<CBtlUiSkillChoice>();
                // Skill buttons stay disabled while the tutorial_0107 and tutorial_0108 scripts
                // explain the window, and are enabled again once the explanation ends.
                skill_choice.DisableButton();
                // Index 1 is the second skill icon in the choice window; the scripts explain this
                // one before the player picks it.
                GameObject skill_icon = skill_choice.GetSkillIcon(1);
                SetEmphasisUI(new GameObject[] { skill_icon.transform.Find("On/SkillIcon/Icon_Su_200x200").gameObject }, false);
                // Panel buttons are disabled again so no other panel can open while the window is
                // on screen.
                CBattle.m_Instance.GetBtlUiRotationPanelGroup().DisableBtn();
                yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
                DelEmphasisUI(true);
                m_TutorialID = "tutorial_0108";
                CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
                CAdv.SceneSettingTutorial(0, m_TutorialID);
                SetEmphasisUI(new GameObject[] { skill_icon.transform.Find("On/Img_icn_Time").gameObject, skill_icon.transform.Find("On/Txt_skill_Num").gameObject }, false);
                yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
                DelEmphasisUI(true);
                // From here skill_icon is the inner icon image, not the whole entry, so both the
                // highlight and the arrow target the image.
                skill_icon = skill_icon.transform.Find("On/SkillIcon/Icon_Su_200x200").gameObject;
                SetEmphasisUI(new GameObject[] { skill_icon }, false);
                ShowArrowUI(skill_icon, new Vector2(100.0f, 0.0f), "Tutorial_Cursor_1");
                skill_choice.EnableButton();
                // The step moves to 0109 before the player chooses, so an interruption resumes in
                // the block below.
                m_TutorialID = "tutorial_0109";
                // キャラをタップできないようにする
                foreach (AbstractUnit unit in units)
                {
                    // Clicks and long presses on all gathered units are blocked, so choosing the
                    // highlighted skill is the only action left.
                    unit.m_Selectable.m_ClickInvalid = true;
                    unit.m_Selectable.m_LongPressInvalid = true;
                }
                // The window closes when the skill has been chosen.
                yield return new WaitWhile(() => { return CBattleUI.m_Instance.m_SkillChoiceWindow != null; });
                DelEmphasisUI(true);
                HiddenUIFilter();
                // Two real-time seconds pass before the next block starts.
                yield return new WaitForSecondsRealtime(2.0f);
            }
            // Also entered directly when the battle resumes at step 0109.
            if (m_TutorialID == "tutorial_0109")
            {
                CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
                CAdv.SceneSettingTutorial(0, m_TutorialID);
                ShowUIFilter();
                yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
                foreach (AbstractUnit unit in units)
                {
                    // Unit clicks are allowed again, but their spine UI stays disabled, so taps on
                    // units still do nothing during the panel steps.
                    unit.m_Selectable.m_ClickInvalid = false;
                }
                CBtlUiSpine.m_Instance.Disable(units);
                // 前列の各ユニットで選ばせるスキルの番号
                int[] skill_index = new int[] { 0, 0, 1 };
                // Walks the front allies with their positions. skill_index gives the icon to pick
                // for each: the first two units take icon 0 and the third takes icon 1. With fewer
                // than three front allies, only that many entries are used.
                foreach (var item in front_ally.Select((value, index) => new { Value = value, Index = index }))
                {
                    // Buttons are enabled first; SetEmphasisRotationPanel then disables every
                    // panel but the highlighted one, leaving a single clickable panel.
                    CBattle.m_Instance.GetBtlUiRotationPanelGroup().EnableBtn();
                    SetEmphasisRotationPanel(item.Value.m_RotationPanel.gameObject, true);
                    m_PanelClickCB = delegate ()
                    {
                        DelEmphasisRotationPanel(true);
                    };
                    yield return new WaitWhile(() => { return CBattleUI.m_Instance.m_SkillChoiceWindow == null; });
                    // Looks up the icon for this unit's position from skill_index.
                    GameObject icon = CBattleUI.m_Instance.m_SkillChoiceWindow.GetComponent<CBtlUiSkillChoice>().GetSkillIcon(skill_index[item.Index]);
                    icon = icon.transform.Find("On/SkillIcon/Icon_Ac_200x200").gameObject;
                    SetEmphasisUI(new GameObject[] { icon }, false);
                    ShowArrowUI(icon, new Vector2(100.0f, 0.0f), "Tutorial_Cursor_1");
                    // Once the window is open, all panel buttons are disabled so the player can
                    // only choose in the window.
                    CBattle.m_Instance.GetBtlUiRotationPanelGroup().DisableBtn();
                    yield return new WaitWhile(() => { return CBattleUI.m_Instance.m_SkillChoiceWindow != null; });
                    DelEmphasisUI(true);
                }
                // The fade runs as its own coroutine, so the wait on the next line starts at once.
                StartCoroutine(HiddenUIFilterFadeOut());
                // The target select window opened by the last skill must close before the step
                // counts as done.
                yield return new WaitWhile(() => { return CBattleUI.m_Instance.m_TargetSelectWindow != null; });
                // Step 0110 makes the next command phase run _CoroutinePart1Turn3Command.
                m_TutorialID = "tutorial_0110";
            }
        }
        /// <summary>
        /// セグメント1　アルバートのSPスキル要素のチュートリアル
        /// </summary>
        IEnumerator _CoroutinePart1Turn3Command()
        {
            // Locks input and dims the screen before the all-attack explanation.
            ForbiddenFreeSelect();
            // 前列の味方ユニットをすべて取得
            List<AbstractUnit> units = new List<AbstractUnit>();
            List<CAllyUnit> front_ally = CUnitManager.m_Instance.GetTmpFrontUnit();
            units.AddRange(front_ally);
            units.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits.ToList());
            CBtlUiSpine.m_Instance.Disable(units);
            // キャラをタップできないようにする
            foreach (AbstractUnit unit in units)
            {
                if (unit != null)
                {
                    unit.m_Selectable.m_LongPressInvalid = true;
                }
            }
            // ローテーションウィンドウの動作を停止
            var g = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
            // Every panel button is disabled and all gestures are blocked; in this step the
            // all-attack button is the only control.
            g.DisableBtn();
            g.m_DoubleClickInvalid = true;
            g.m_PressInvalid = true;
            g.m_LongPressInvalid = true;
            // A resume at any other step skips the whole explanation and leaves input locked until
            // the player acts.
            if (m_TutorialID == "tutorial_0110")
            {
                CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
                CAdv.SceneSettingTutorial(0, m_TutorialID);
                ShowUIFilter();
                yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
                SetEmphasisUI(new GameObject[]{ CBattleUI.m_Instance.m_BtlUiAllAttackButton.gameObject }, false);
                // アルバートの特殊カウント表示上にカーソルを表示
                var rt = CBattleUI.m_Instance.m_BtlUiAllAttackButton.gameObject.GetComponent<RectTransform>();
                Vector2 ppp = new Vector2();
                // The arrow is offset by half the scaled button width. For a width of 200 at scale
                // 1 it sits 100 units to the right.
                ppp.x += rt.rect.width * (rt.localScale.x / 2.0f);
                ShowArrowUI(CBattleUI.m_Instance.m_BtlUiAllAttackButton.gameObject, ppp, "Tutorial_Cursor_1");
                // アルバートが特殊予約に入るまで待つ
                yield return new WaitWhile(() => { return front_ally.Where(x => x.m_ReservedNo == 0).Count() > 0; });
                // False removes the dim filter as the highlight ends, so the actions play
                // undimmed.
                DelEmphasisUI(false);
                // Set after input ends so StartPlayerActionPhase runs
                // _CoroutinePart1Turn3PlayerAction this turn.
                m_TutorialID = "tutorial_0111";
            }
        }
        /// <summary>
        /// セグメント1　ローテーションとSPスキルのチュートリアル
        /// </summary>
        IEnumerator _CoroutinePart1Turn4Command()
        {
            // This turn uses every ally, back row included, because the step teaches moving a
            // back-row unit to the front.
            ForbiddenFreeSelect();
            // 味方ユニットをすべて取得
            List<AbstractUnit> units = new List<AbstractUnit>();
            units.AddRange(CUnitManager.m_Instance.m_AllyUnits);
            units.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits.ToList());
            CBtlUiSpine.m_Instance.Disable(units);
            foreach (AbstractUnit unit in units)
            {
                if (unit != null)
                {
                    unit.m_Selectable.m_LongPressInvalid = true;
                }
            }
            var rotation_panel_group = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
            // Click, double click and long press on the group are blocked; press is cleared later
            // for the drag.
            rotation_panel_group.m_ClickInvalid = true;
            rotation_panel_group.m_DoubleClickInvalid = true;
            rotation_panel_group.m_LongPressInvalid = true;
            // Always starts at tutorial_0122, whatever turn-4 step was stored.
            m_TutorialID = "tutorial_0122";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            // The arrow and frame use element 1 of the sphere info objects, so the array needs at
            // least two entries.
            GameObject[] target_info = CBattleUI.m_Instance.m_BtlUiInfoPanel.GetSphereInfo();
            SetEmphasisUI(target_info, false);
            ShowArrowUI(target_info[1], new Vector2(50.0f, 0.0f), "Tutorial_Cursor_1");
            ShowUIFilter();
            // The frame is 200 by 100 and sits 25 units right of the second sphere info object.
            SetSquareFrame(target_info[1].transform, new Vector2(25.0f, 0.0f), new Vector2(200.0f, 100.0f));
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            DelEmphasisUI(true);
            DelSquareFrame();
            // ローテーションパネル群を操作できるようにする
            rotation_panel_group.EnableBtn();
            // One frame passes between enabling the buttons and allowing presses, so presses start
            // on the next frame.
            yield return null;
            rotation_panel_group.m_PressInvalid = false;
            SetEmphasisRotationPanel(rotation_panel_group.gameObject, false);
            // The camera depth is saved because it is raised below and must be put back after the
            // drag.
            float src_depth = m_RotationCanvas.worldCamera.depth;
            int layer = LayerMask.NameToLayer("RotationPanelShadow");
            // The rotation canvas moves to the RotationPanelShadow layer and its camera renders
            // only that layer. The mask 1 << layer has that single bit set.
            m_RotationCanvas.gameObject.SetLayer(layer, true);
            m_RotationCanvas.worldCamera.cullingMask = 1 << layer;
            m_RotationCanvas.worldCamera.depth = 50.9f;
            foreach (CAllyUnit unit in CUnitManager.m_Instance.m_AllyUnits)
            {
                if (unit != null)
                {
                    // SetEmphasisRotationPanel disabled every panel button, so each ally's button
                    // is enabled again for the drag.
                    rotation_panel_group.EnableBtn(unit.m_RotationPanel.transform.Find("Button").gameObject);
                }
            }
            ShowArrowUI(rotation_panel_group.gameObject, new Vector2(), "Tutorial_Cursor_5");
            // 後列から前列へ入れるユニット
            CAllyUnit back2front_unit = CUnitManager.m_Instance.m_AllyUnits[3] as CAllyUnit;
            Vector3 arrow_pos = back2front_unit.m_RotationPanel.transform.position;
            // The arrow x is the panel position minus half its width.
            arrow_pos.x -= back2front_unit.m_RotationPanel.GetComponent<RectTransform>().rect.width / 2.0f;
            RectTransform group_rt = rotation_panel_group.GetComponent<RectTransform>();
            arrow_pos.y = group_rt.transform.position.y;
            // The arrow y is the group's position plus half its scaled height. For a height of 400
            // at scale 0.8 that adds 160.
            arrow_pos.y += group_rt.rect.height * rotation_panel_group.gameObject.transform.localScale.y * 0.5f;
            m_ArrowCursor.transform.position = arrow_pos;
            // The all-attack button is disabled during the drag so the turn cannot be ended before
            // the move.
            CBattleUI.m_Instance.m_BtlUiAllAttackButton.Disable(true);
            // Done once the chosen unit is the last entry of the temporary front line.
            yield return new WaitWhile(() => { return back2front_unit != CUnitManager.m_Instance.GetTmpFrontUnit().Last(); });
            rotation_panel_group.DisableBtn();
            rotation_panel_group.m_PressInvalid = true;
            HiddenArrow();
            DelEmphasisRotationPanel(true);
            // The depth and the layer are restored, but the layer is set to RotationPanel rather
            // than to a saved value.
            m_RotationCanvas.worldCamera.depth = src_depth;
            layer = LayerMask.NameToLayer("RotationPanel");
            m_RotationCanvas.gameObject.SetLayer(layer, true);
            m_RotationCanvas.worldCamera.cullingMask = 1 << layer;
            // Destroy in Unity takes effect at the end of the frame, so this waits until the
            // highlight canvas is really gone from the group before the next highlight.
            yield return new WaitWhile(() => { return rotation_panel_group.GetComponent<Canvas>() != null; });
            // SP表示を強調
            GameObject sp_info = back2front_unit.m_RotationPanel.transform.Find("SPInfo").gameObject;
            // The circle frame and arrow point at the moved unit's SPInfo child for 1.5 seconds.
            SetCircleFrame(sp_info.transform, new Vector2(0.0f, 0.0f));
            SetEmphasisRotationPanel(sp_info, true);
            ShowArrowUI(sp_info, new Vector2(70.0f, 80.0f), "Tutorial_Cursor_1");
            yield return new WaitForSecondsRealtime(1.5f);
            DelEmphasisRotationPanel(true);
            DelCircleFrame();
            // The all-attack button disabled before the drag is enabled again.
            CBattleUI.m_Instance.m_BtlUiAllAttackButton.Enable();
            // ローテーションパネル群を上へ移動
            CPos1Move move = new CPos1Move();
            // The move runs from 0 to 1 in 20 linear steps.
            move.Set(0.0f);
            move.Move(1.0f, 20, CCounter.EType.Linear);
            Vector3 org_pos = rotation_panel_group.transform.localPosition;
            // Each check of this WaitWhile advances the move and sets y to the saved y plus 380
            // times its position; at 0.5 that adds 190. The lambda reads the variable move, so
            // giving it a new CPos1Move later changes what this same wait animates.
            WaitWhile wait = new WaitWhile(() =>
            {
                move.Update();
                Vector3 pos = rotation_panel_group.transform.localPosition;
                pos.y = org_pos.y + 380.0f * move.GetPos();
                rotation_panel_group.transform.localPosition = pos;
                return move.IsMove();
            });
            yield return wait;
            SetEmphasisRotationPanel(sp_info, true);
            SetCircleFrame(sp_info.transform, new Vector2(0.0f, 0.0f));
            ShowArrowUI(sp_info, new Vector2(70.0f, 80.0f), "Tutorial_Cursor_1");
            // Steps 0114 to 0119 run in order, each highlighting one part of the raised panels
            // while its script plays.
            m_TutorialID = "tutorial_0114";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            DelEmphasisRotationPanel(true);
            DelCircleFrame();
            // Index 0 of the ally list is the panel at the top of the group.
            CAllyUnit top_unit = CUnitManager.m_Instance.m_AllyUnits[0] as CAllyUnit;
            SetEmphasisRotationPanel(top_unit.m_RotationPanel.gameObject, true);
            // The frame size is the panel sizeDelta plus its scale times (−20, 60), component by
            // component. A (300, 100) panel at scale 1 gives a (280, 160) frame.
            SetSquareFrame(top_unit.m_RotationPanel.transform, new Vector2(), top_unit.m_RotationPanel.GetComponent<RectTransform>().sizeDelta + (Vector2)top_unit.m_RotationPanel.transform.localScale * new Vector2(-20.0f, 60.0f));
            CanvasGroup rotation_panel_canvas_group = top_unit.m_RotationPanel.GetComponent<CanvasGroup>();
            // The panel's alpha is forced to 1 so it is fully visible in the highlight, and the
            // saved value is put back after tutorial_0115.
            float src_alpha = rotation_panel_canvas_group.alpha;
            rotation_panel_canvas_group.alpha = 1.0f;
            yield return new WaitForSecondsRealtime(1.5f);
            m_TutorialID = "tutorial_0115";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            DelEmphasisRotationPanel(true);
            DelSquareFrame();
            rotation_panel_canvas_group.alpha = src_alpha;
            // The "Tasks" child of the moved unit is highlighted without an arrow.
            SetEmphasisRotationPanel(back2front_unit.m_RotationPanel.transform.Find("Tasks").gameObject, false);
            m_TutorialID = "tutorial_0116";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            DelEmphasisRotationPanel(true);
            // Index 4 is another ally whose "RotationSkillInfo" child is highlighted, so the ally
            // list needs at least five entries.
            CAllyUnit rotation_unit = CUnitManager.m_Instance.m_AllyUnits[4] as CAllyUnit;
            SetEmphasisRotationPanel(rotation_unit.m_RotationPanel.transform.Find("RotationSkillInfo").gameObject, false);
            m_TutorialID = "tutorial_0117";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            DelEmphasisRotationPanel(true);
            SetEmphasisRotationPanel(back2front_unit.m_RotationPanel.transform.Find("Tasks").gameObject, false);
            m_TutorialID = "tutorial_0118";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            DelEmphasisRotationPanel(true);
            sp_info = back2front_unit.m_RotationPanel.transform.Find("SPInfo").gameObject;
            SetEmphasisRotationPanel(sp_info, true);
            SetCircleFrame(sp_info.transform, new Vector2(0.0f, 0.0f));
            ShowArrowUI(sp_info, new Vector2(70.0f, 80.0f), "Tutorial_Cursor_1");
            m_TutorialID = "tutorial_0119";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            DelEmphasisRotationPanel(true);
            DelCircleFrame();
            // ローテーションパネル群を元の位置へ戻す
            move = new CPos1Move();
            // The new move runs from 1 back to 0. Reset on the wait lets the same object run
            // again, now stepping the new move.
            move.Set(1.0f);
            move.Move(0.0f, 20, CCounter.EType.Linear);
            wait.Reset();
            yield return wait;
            // The final position is set to the saved one exactly, so no offset from the last step
            // remains.
            rotation_panel_group.transform.localPosition = org_pos;
            SetEmphasisRotationPanel(back2front_unit.m_RotationPanel.gameObject, true);
            // Only the moved unit's button is enabled; click is allowed a frame later.
            rotation_panel_group.EnableBtn(back2front_unit.m_RotationPanel.transform.Find("Button").gameObject);
            yield return null;
            rotation_panel_group.m_ClickInvalid = false;
            // The click clears the highlight and blocks the group again, so just this one panel
            // opens.
            m_PanelClickCB = delegate ()
            {
                DelEmphasisRotationPanel(true);
                rotation_panel_group.DisableBtn();
                rotation_panel_group.m_ClickInvalid = true;
            };
            yield return new WaitWhile(() => { return CBattleUI.m_Instance.m_SkillChoiceWindow == null; });
            // The special skill icon of the open window is highlighted, with the arrow placed half
            // its width to the right.
            GameObject sp_skill_icon = CBattleUI.m_Instance.m_SkillChoiceWindow.GetComponent<CBtlUiSkillChoice>().GetSpecialSkillIcon();
            SetEmphasisUI(new GameObject[] { sp_skill_icon }, false);
            ShowArrowUI(sp_skill_icon, new Vector2(sp_skill_icon.GetComponent<RectTransform>().rect.width / 2.0f, 0.0f), "Tutorial_Cursor_1");
            CBattle.m_Instance.GetBtlUiRotationPanelGroup().DisableBtn();
            // The moved unit has reserved its special skill once m_ReservedNo is no longer 0.
            yield return new WaitWhile(() => { return back2front_unit.m_ReservedNo == 0; });
            DelEmphasisUI(true);
            SetEmphasisUI(new GameObject[] { CBattleUI.m_Instance.m_BtlUiAllAttackButton.gameObject }, false);
            var rt = CBattleUI.m_Instance.m_BtlUiAllAttackButton.gameObject.GetComponent<RectTransform>();
            Vector2 ppp = new Vector2();
            ppp.x += rt.rect.width * (rt.localScale.x / 2.0f);
            ShowArrowUI(CBattleUI.m_Instance.m_BtlUiAllAttackButton.gameObject, ppp, "Tutorial_Cursor_1");
            // The step is set before the final wait, so the action phase of this turn runs
            // _CoroutinePart1Turn4PlayerAction.
            m_TutorialID = "tutorial_0120";
            // Waits until every current front ally has a reservation, which the all-attack button
            // gives.
            yield return new WaitWhile(() => { return CUnitManager.m_Instance.GetTmpFrontUnit().Where(x => x.m_ReservedNo == 0).Count() > 0; });
            DelEmphasisUI(false);
            // Input opens from here; the action coroutine locks it again when it starts.
            SetFreeSelect();
        }
        /// <summary>
        /// セグメント3　ヒーロースキルのチュートリアル
        /// </summary>
        IEnumerator _CoroutinePart2Turn1Command()
        {
            // Locks input and blocks clicks on every front unit, so the hero skill button is the
            // only target.
            ForbiddenFreeSelect();
            // 前列の味方ユニットをすべて取得
            List<AbstractUnit> units = new List<AbstractUnit>();
            List<CAllyUnit> front_ally = CUnitManager.m_Instance.GetTmpFrontUnit();
            units.AddRange(front_ally);
            units.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits.ToList());
            CBtlUiSpine.m_Instance.Disable(units);
            // キャラをタップできないようにする
            foreach (AbstractUnit unit in units)
            {
                if (unit != null)
                {
                    unit.m_Selectable.m_ClickInvalid = true;
                    unit.m_Selectable.m_LongPressInvalid = true;
                }
            }
            // ローテーションウィンドウの動作を停止
            var rotation_panel_group = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
            // The whole rotation group is disabled with every gesture blocked; a target selection
            // below may open it briefly.
            rotation_panel_group.DisableBtn();
            rotation_panel_group.m_ClickInvalid = true;
            rotation_panel_group.m_DoubleClickInvalid = true;
            rotation_panel_group.m_PressInvalid = true;
            rotation_panel_group.m_LongPressInvalid = true;
            // An empty ID also enters, so a first run starts at tutorial_0301.
            if (m_TutorialID == "" || m_TutorialID == "tutorial_0301")
            {
                m_TutorialID = "tutorial_0301";
                CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
                CAdv.SceneSettingTutorial(0, m_TutorialID);
                ShowUIFilter();
                yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
                // ヒーロースキルボタンを強調
                GameObject target = CBattleUI.m_Instance.m_BtlUiHeroSkillButton.gameObject;
                // False means the arrow is placed by the explicit call below, not by
                // SetEmphasisUI.
                SetEmphasisUI(new GameObject[] { target }, false);
                RectTransform rt = target.GetComponent<RectTransform>();
                // Cursor 4 sits below the button's center by half its scaled height.
                ShowArrowUI(CBattleUI.m_Instance.m_BtlUiHeroSkillButton.gameObject, new Vector2(0.0f, -(rt.rect.height * rt.localScale.y) / 2.0f), "Tutorial_Cursor_4");
                // Pressing the hero button clears the highlight and keeps the filter on.
                m_HeroButtonClickCB = delegate ()
                {
                    DelEmphasisUI(true);
                };
                // First the button must report opened, then its open animation must reach the stay
                // state, so the icon is in place before it is highlighted.
                yield return new WaitWhile(() => { return CBattleUI.m_Instance.m_BtlUiHeroSkillButton.m_Opend == false; });
                yield return new WaitWhile(() => { return CBattleUI.m_Instance.m_BtlUiHeroSkillButton.IsOpenStayAnime() == false; });
                // スキルアイコンを強調
                target = CBattleUI.m_Instance.m_BtlUiHeroSkillButton.GetSkillIcon(0);
                SetEmphasisUI(new GameObject[] { target }, false);
                rt = target.GetComponent<RectTransform>();
                // The arrow goes to the icon's lower-left corner, half its scaled width left and
                // half its scaled height down.
                ShowArrowUI(target, new Vector2(-(rt.rect.width * rt.localScale.x) / 2.0f, -(rt.rect.height * rt.localScale.y) / 2.0f), "Tutorial_Cursor_4");
                // Set before the choice, so an interruption after this point resumes in the block
                // below.
                m_TutorialID = "tutorial_0302";
                // With the skill choice confirm option on, the confirm window's OK button is
                // highlighted and the step waits for the hero skill window to close.
                if (CGameWork.m_OptionData.m_bSkillChoiceConfirm)
                {
                    yield return new WaitWhile(() => { return CBattleUI.m_Instance.m_BtlUiHeroSkillButton.IsOpenConfirmWindow() == false; });
                    DelEmphasisUI(true);
                    GameObject ok_button = CBattleUI.m_Instance.m_BtlUiHeroSkillButton.GetOKButtonTutorial();
                    SetEmphasisUI(new GameObject[] { ok_button }, false);
                    ShowArrowUI(ok_button, new Vector2(ok_button.GetComponent<RectTransform>().rect.width / 2.0f, 0.0f), "Tutorial_Cursor_1");
                    // Closing the confirm window clears the OK button highlight.
                    CBattleUI.m_Instance.m_BtlUiHeroSkillButton.AddConfirmCloseCallback(delegate ()
                    {
                        DelEmphasisUI(true);
                    });
                    yield return new WaitWhile(() => { return CBattleUI.m_Instance.m_BtlUiHeroSkillButton.m_Opend; });
                }
                else
                {
                    yield return new WaitWhile(() => { return CBattleUI.m_Instance.m_BtlUiHeroSkillButton.m_Opend; });
                }
                // If the skill needs a target, the filter is hidden and the rotation buttons are
                // opened so the player can pick it. Click is allowed one frame later.
                if (CBattleUI.m_Instance.m_TargetSelectWindow != null)
                {
                    m_UIFilter.SetActive(false);
                    DelEmphasisUI(false);
                    rotation_panel_group.EnableBtn();
                    yield return null;
                    rotation_panel_group.m_ClickInvalid = false;
                }
                yield return new WaitWhile(() => { return CBattleUI.m_Instance.m_TargetSelectWindow != null; });
                // After targeting, the filter returns and the group is blocked again.
                m_UIFilter.SetActive(true);
                rotation_panel_group.DisableBtn();
                rotation_panel_group.m_ClickInvalid = true;
                // Waits for the hero skill effect to finish before the next script.
                yield return new WaitWhile(() => { return CBattle.m_Instance.m_Action.IsHeroSkillDirection(); });
            }
            // Also entered directly when resuming at 0302 or 0303.
            if (m_TutorialID == "tutorial_0302" || m_TutorialID == "tutorial_0303")
            {
                CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
                CAdv.SceneSettingTutorial(0, m_TutorialID);
                ShowUIFilter();
                yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
                m_TutorialID = "tutorial_0303";
                CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
                CAdv.SceneSettingTutorial(0, m_TutorialID);
                // The ID moves to 0304 as soon as the 0303 script is loaded. A later command
                // phase, or a resume, then falls through to SetFreeSelect.
                m_TutorialID = "tutorial_0304";
                yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
                SetFreeSelect();
            }
            // Unit click and long-press locks set at the start are removed; this runs for every
            // step ID, including those that skipped both blocks.
            foreach (AbstractUnit unit in units)
            {
                if (unit != null)
                {
                    unit.m_Selectable.m_ClickInvalid = false;
                    unit.m_Selectable.m_LongPressInvalid = false;
                }
            }
        }
        /// <summary>
        /// セグメント1　アルバートのノーマルアタック演出のチュートリアル
        /// </summary>
        IEnumerator _CoroutinePart1Turn3PlayerAction()
        {
            // Runs during the action phase after step 0111.
            ForbiddenFreeSelect();
            List<CAllyUnit> front_ally = CUnitManager.m_Instance.GetTmpFrontUnit();   // 味方
            CNormalAttack natk_cmd = null;
            // ↑の演出が終わるまで待つ
            yield return new WaitWhile(() =>
            {
                natk_cmd = CBattle.m_Instance.m_Action.GetNowAction() as CNormalAttack;
                // Waits until the current action is a normal attack by the third front ally and
                // all its hits are finished. The lambda stores the cast into natk_cmd each time it
                // is checked.
                return natk_cmd == null || natk_cmd.m_ActUnit != front_ally[2] || natk_cmd.IsAllHitEnd() == false;
            });
            // The extra 0.6 seconds lets the hit result show before the pause.
            yield return new WaitForSecondsRealtime(0.6f);
            // 演出を停止
            natk_cmd = CBattle.m_Instance.m_Action.GetNowAction() as CNormalAttack;
            // The attack and the action processor are both paused so the scene freezes for the
            // explanation.
            natk_cmd.Pause();
            CBattle.m_Instance.m_Action.PauseProcess();
            // ダメージ表示機能を一時停止(※全てのキャラクターを取得しているわけではないため、もしかしたら表示されているかもしれない)
            Transform ui_value_tf = CBattleUI.m_Instance.GetUnitAttachRoot().transform.Find("UIValue");
            // Each damage value under UIValue is paused; children without CBtlUiValue are skipped
            // by the null-conditional call.
            for (int i = 0; i < ui_value_tf.childCount; ++i)
            {
                ui_value_tf.GetChild(i).GetComponent<CBtlUiValue>()?.Pause();
            }
            // 説明UIを前に移動
            SetEmphasisUI(new GameObject[] { ui_value_tf.gameObject }, false);
            // The enemy group is highlighted without an arrow while the damage values are
            // explained.
            SetEmphasisSphere(false);
            // 開始
            m_TutorialID = "tutorial_0111";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            // The UI highlight is removed, and the enemy group becomes the focus for
            // tutorial_0112.
            DelEmphasisUI(true);
            m_TutorialID = "tutorial_0112";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            ShowUIFilter();
            // SetEmphasisSphere with true also places the spine arrow and square frame around the
            // enemy group.
            SetEmphasisSphere(true);
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            // 次の説明
            m_TutorialID = "tutorial_0113";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            GameObject[] target_info = CBattleUI.m_Instance.m_BtlUiInfoPanel.GetSphereInfo();
            SetEmphasisUI(target_info, false);
            ShowArrowUI(target_info[1], new Vector2(50.0f, 0.0f), "Tutorial_Cursor_1");
            // The sphere arrow flag is cleared and the spine arrow hidden, so UpdateMarkerPos
            // stops re-aiming it while the info panel is explained.
            m_bArrowSphere = false;
            m_SpineArrowCursor.SetActive(false);
            SetSquareFrame(target_info[1].transform, new Vector2(25.0f, 0.0f), new Vector2(200.0f, 100.0f));
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            DelEmphasisUI(false);
            // DelEmphasisSpine also restores the layer the enemy "Sphere" root had before it was
            // highlighted.
            DelEmphasisSpine(false);
            DelSquareFrame();
            // 再生
            natk_cmd.Resume();
            // The attack and the damage values resume in the same order they were paused.
            CBattle.m_Instance.m_Action.ResumeProcess();
            // ダメージ表示機能を再生
            for (int i = 0; i < ui_value_tf.childCount; ++i)
            {
                ui_value_tf.GetChild(i).GetComponent<CBtlUiValue>()?.Resume();
            }
            // Step 0122 makes the next command phase run _CoroutinePart1Turn4Command.
            m_TutorialID = "tutorial_0122";
        }
        /// <summary>
        /// セグメント1　アルバートの必殺技演出のチュートリアル
        /// </summary>
        IEnumerator _CoroutinePart1Turn4PlayerAction()
        {
            // Runs during the action phase after step 0120.
            ForbiddenFreeSelect();
            List<CAllyUnit> front_ally = CUnitManager.m_Instance.GetTmpFrontUnit();
            // cutinの名前が"RotationSkillInfo:"から始まっているものを選択する
            Transform child = null;
            // The rotation cut-in is found by name under the battle UI SafeArea.
            Transform ui_safe_area = CBattleUI.m_CanvasRectTransform.Find("SafeArea");
            // Scans the SafeArea children each frame until one has "RotationSkillInfo:" in its
            // name. The lambda returns as soon as one matches, so child is left on that match.
            yield return new WaitWhile(() =>
            {
                for (int i = 0; i < ui_safe_area.childCount; ++i)
                {
                    child = ui_safe_area.GetChild(i);
                    if (child.name.Contains("RotationSkillInfo:"))
                    {
                        return false;
                    }
                }
                return true;
            });
            // A short 0.2-second pause before the cut-in is frozen.
            yield return new WaitForSecondsRealtime(0.2f);
            SetEmphasisUI(new GameObject[]{ child.gameObject }, false);
            // Animator speed 0 freezes the cut-in in place; it is set back to 1 after the script.
            child.gameObject.GetComponent<Animator>().speed = 0;
            m_bStopRotationCutin = true;
            m_TutorialID = "tutorial_0120";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            child.gameObject.GetComponent<Animator>().speed = 1.0f;
            m_bStopRotationCutin = false;
            DelEmphasisUI(false);
            // From here the turn end waits until the special skill explanation is done.
            m_bStopTurnEnd = true;
            CSpecialSkill spskl_cmd = null;
            // 必殺技の演出が待機状態を抜けるまで待つ
            yield return new WaitWhile(() =>
            {
                // Waits until the current action is a special skill that has left its wait state,
                // so the script starts while its effect plays.
                spskl_cmd = CBattle.m_Instance.m_Action.GetNowAction() as CSpecialSkill;
                if (spskl_cmd == null) return true;
                if (spskl_cmd.m_bWait == true) return true;
                return false;
            });
            // 説明
            m_TutorialID = "tutorial_0121";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            ShowUIFilter();
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            // Lowering the flag lets the turn end that was held back continue.
            m_bStopTurnEnd = false;
        }
        /// <summary>
        /// セグメント4-5 ウェイブ1 ターン1 コマンド入力時
        /// </summary>
        IEnumerator _CoroutinePart4W1T1Command()
        {
            // Runs at wave 1 for steps 1406 to 1410, 1415 and an empty ID, but it always restarts
            // at tutorial_1406.
            ForbiddenFreeSelect();
            // 前列の味方ユニットをすべて取得
            List<AbstractUnit> units = new List<AbstractUnit>();
            List<CAllyUnit> front_ally = CUnitManager.m_Instance.GetTmpFrontUnit();
            units.AddRange(front_ally);
            units.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits.ToList());
            CBtlUiSpine.m_Instance.Disable(units);
            // ローテーションウィンドウの動作を停止
            var rotation_panel_group = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
            // The whole rotation group is disabled; only the support unit's panel is opened later.
            rotation_panel_group.DisableBtn();
            rotation_panel_group.m_ClickInvalid = true;
            rotation_panel_group.m_DoubleClickInvalid = true;
            rotation_panel_group.m_PressInvalid = true;
            rotation_panel_group.m_LongPressInvalid = true;

            // キャラをタップできないようにする
            foreach (AbstractUnit unit in units)
            {
                if (unit != null)
                {
                    // Long press is blocked on all front units so the status screen cannot open
                    // during this lesson.
                    unit.m_Selectable.m_LongPressInvalid = true;
                }
            }
            m_TutorialID = "tutorial_1406";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            ShowUIFilter();
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            m_TutorialID = "tutorial_1407";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            // シューターを選択する
            var enemeis= CUnitManager.m_Instance.m_FrontEnemyUnits.Where(x => x.m_Param.m_TypeID == "type_shooter");
            // Uses the first front enemy of type "type_shooter", or the front enemy at index 1
            // when none has that type.
            CEnemyUnit regist_enemy = enemeis.Count() > 0 ? enemeis.First() : CUnitManager.m_Instance.m_FrontEnemyUnits[1];
            var enemy_param = regist_enemy.m_Param;
            SetEmphasisSpine(regist_enemy, true);
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            // 敵をタップできるようにする
            CBtlUiSpine.m_Instance.Enable(new List<AbstractUnit>() { regist_enemy });
            // Tapping clears the highlights and disables that enemy again.
            m_SpineClickCB = delegate ()
            {
                DelEmphasisUI(true);
                DelEmphasisSpine(true);
                CBtlUiSpine.m_Instance.Disable(new List<AbstractUnit>() { regist_enemy });
            };
            // Waits until the player has marked the chosen enemy as the target.
            yield return new WaitWhile(() => { return CTarget.m_MarkingUnit != regist_enemy; });
            // 回復?
            CAllyUnit support_unit = null;
            // Looks for the first ally whose kind ID is "sly_zlgds"; if none exists, support_unit
            // stays null.
            foreach (var item in CUnitManager.m_Instance.m_AllyUnits)
            {
                var unit = item as CAllyUnit;
                if (unit != null && unit.m_Param.m_KindID == "sly_zlgds")
                {
                    support_unit = unit;
                    break;
                }
            }
            // The support unit's ClassInfo child is highlighted with a circle frame, with the
            // arrow half its width right and 35 units up.
            if(support_unit != null)
            {
                var tf = support_unit.m_RotationPanel.transform.Find("ClassInfo").gameObject;
                SetEmphasisRotationPanel(tf, false);
                ShowArrowUI(tf, new Vector2(tf.GetComponent<RectTransform>().rect.width / 2.0f, 35));
                SetCircleFrame(tf.transform, new Vector2(0.0f, 0.0f));
            }
            // The half-second pause stops the tap that marked the enemy from also counting as the
            // next tap.
            yield return new WaitForSecondsRealtime(0.5f);   // ボタンアクションが続けて実行されないようにする
            CInput input = new CInput();
            // Any touch ending anywhere on screen moves on; it does not need to land on the
            // highlighted object.
            yield return new WaitWhile(() => { return input.GetTouch() != CInput.ETouchInfo.Ended; });
            m_TutorialID = "tutorial_1408";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            DelEmphasisRotationPanel(true);
            DelCircleFrame();
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            m_TutorialID = "tutorial_1409";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            // ブレイブを選択する
            var enemies = CUnitManager.m_Instance.m_FrontEnemyUnits.Where(x => x.m_Param.m_TypeID == "type_braver");
            // Uses the first front enemy of type "type_braver", or index 0 when none has that
            // type.
            CEnemyUnit advantage_enemy = enemies.Count() > 0 ? enemies.First() : CUnitManager.m_Instance.m_FrontEnemyUnits[0];
            var advantage_enemy_param = advantage_enemy.m_Param;
            SetEmphasisSpine(advantage_enemy, true);
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            // 敵をタップ出来るようにする
            m_SpineClickCB = delegate ()
            {
                DelEmphasisUI(true);
                DelEmphasisSpine(true);
                CBtlUiSpine.m_Instance.Disable(new List<AbstractUnit>() { advantage_enemy });
            };
            // The click callback is set before the spine is enabled, so the first tap already runs
            // it.
            CBtlUiSpine.m_Instance.Enable(new List<AbstractUnit>() { advantage_enemy });
            yield return new WaitWhile(() => { return CTarget.m_MarkingUnit != advantage_enemy; });

            if (support_unit != null)
            {
                var tf = support_unit.m_RotationPanel.transform.Find("ClassInfo").gameObject;
                SetEmphasisRotationPanel(tf, false);
                ShowArrowUI(tf, new Vector2(tf.GetComponent<RectTransform>().rect.width / 2.0f, 35));
                SetCircleFrame(tf.transform, new Vector2(0.0f, 0.0f));
            }
            yield return new WaitForSecondsRealtime(0.5f);   // ボタンアクションが続けて実行されないようにする
            // The same CInput object waits for the next touch to end.
            yield return new WaitWhile(() => { return input.GetTouch() != CInput.ETouchInfo.Ended; });
            m_TutorialID = "tutorial_1410";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            DelEmphasisRotationPanel(true);
            DelCircleFrame();
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            // 回復ローテを開く
            SetEmphasisRotationPanel(support_unit.m_RotationPanel.gameObject, true);
            // Only the support unit's button is enabled. Click and double click are allowed one
            // frame later.
            rotation_panel_group.EnableBtn(support_unit.m_RotationPanel.transform.Find("Button").gameObject);
            yield return null;
            rotation_panel_group.m_ClickInvalid = false;
            rotation_panel_group.m_DoubleClickInvalid = false;
            // ローテーションウィンドウが消えるときの処理をチュートリアルボタン無効化に置き換え
            m_ReservedCB = delegate ()
            {
                // After the reservation the group is disabled and its clicks blocked again.
                CBattle.m_Instance.GetBtlUiRotationPanelGroup().DisableBtn();
                rotation_panel_group.m_ClickInvalid = true;
                rotation_panel_group.m_DoubleClickInvalid = true;
            };
            // Waits for a reservation on the support unit, then half a second for its window to
            // close.
            yield return new WaitWhile(() => { return support_unit.m_ReservedNo == 0; });
            yield return new WaitForSecondsRealtime(0.5f);   // ローテーションウィンドウの表示がされなくなるまで
            DelEmphasisRotationPanel(true);
            // この先からオート戦闘を使って、進めるようにする
            m_TutorialID = "tutorial_1415";
            // From tutorial_1415 on, the lesson is finished with the all-attack button.
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            SetEmphasisUI(new GameObject[] { CBattleUI.m_Instance.m_BtlUiAllAttackButton.gameObject }, false);
            // アルバートの特殊カウント表示上にカーソルを表示
            var rt = CBattleUI.m_Instance.m_BtlUiAllAttackButton.gameObject.GetComponent<RectTransform>();
            Vector2 ppp = new Vector2();
            ppp.x += rt.rect.width * (rt.localScale.x / 2.0f);
            // Same arrow placement as the earlier all-attack steps, half the scaled button width
            // to the right.
            ShowArrowUI(CBattleUI.m_Instance.m_BtlUiAllAttackButton.gameObject, ppp, "Tutorial_Cursor_1");
            // アルバートが特殊予約に入るまで待つ
            yield return new WaitWhile(() => { return front_ally.Where(x => x != null && x.m_ReservedNo == 0).Count() > 0; });
            DelEmphasisUI(false);
            foreach (AbstractUnit unit in units)
            {
                if (unit != null)
                {
                    // Long press is allowed again on all units.
                    unit.m_Selectable.m_LongPressInvalid = false;
                }
            }
            // Step 1416 makes this turn's action phase run _CoroutinePart4Turn1PlayerAction.
            m_TutorialID = "tutorial_1416";
        }
        /// <summary>
        /// セグメント4-5 ウェイブ1 ターン1 プレイヤーアクション時
        /// </summary>
        IEnumerator _CoroutinePart4Turn1PlayerAction()
        {
            // Runs during the action phase after step 1416.
            ForbiddenFreeSelect();
            List<CAllyUnit> front_ally = CUnitManager.m_Instance.GetTmpFrontUnit();   // 味方
            // 回復
            CAllyUnit support_unit = null;
            // Finds the support unit with the same kind ID search as the command coroutine; it
            // stays null when no ally matches.
            foreach (var item in CUnitManager.m_Instance.m_AllyUnits)
            {
                var unit = item as CAllyUnit;
                if (unit != null && unit.m_Param.m_KindID == "sly_zlgds")
                {
                    support_unit = unit;
                    break;
                }
            }
            yield return new WaitForSecondsRealtime(0.2f);
            CNormalAttack natk_cmd = null;
            // ↑の演出が終わるまで待つ
            yield return new WaitWhile(() =>
            {
                natk_cmd = CBattle.m_Instance.m_Action.GetNowAction() as CNormalAttack;
                // Waits until the current action is a normal attack by the support unit with all
                // hits finished.
                return natk_cmd == null || natk_cmd.m_ActUnit != support_unit || natk_cmd.IsAllHitEnd() == false;
            });
            yield return new WaitForSecondsRealtime(0.5f);
            // Raised before the pause, so skill commands wait while the heal display is explained.
            m_bStopSkillCommand = true;
            natk_cmd = CBattle.m_Instance.m_Action.GetNowAction() as CNormalAttack;
            natk_cmd.Pause();
            ///演出中の回復表示を無効化///
            {
                // Each value display under UIValue is paused. Its top info text is compared with
                // system message "M0008_12", and only matching labels are collected for
                // highlighting. Children without CBtlUiValue or without that text object are
                // skipped.
                Transform ui_value_tf = CBattleUI.m_Instance.GetUnitAttachRoot().transform.Find("UIValue");
                List < GameObject > ignition = new List<GameObject>();
                for (int i = 0; i < ui_value_tf.childCount; ++i)
                {
                    var component = ui_value_tf.GetChild(i).GetComponent<CBtlUiValue>();
                    if (component == null) continue;
                    component.Pause();
                    // かっこ悪いけど、回復表示の検査・・・
                    var ignition_text = component.transform.Find("obj/ValueInfoText_Top/Text_Info_Top");
                    if (ignition_text == null) continue;
                    var str_group = ignition_text.GetComponent<TMPro.TextMeshProUGUI>();
                    if (str_group.text == MD.DSystemMessage.GetMessage("M0008_12"))
                    {
                        ignition.Add(ignition_text.gameObject);
                    }
                }
                // All matching labels are raised together; an empty array raises nothing but still
                // turns on the filter.
                SetEmphasisUI(ignition.ToArray(), false);
            }
            m_TutorialID = "tutorial_1416";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            // False removes the filter, then the flag is lowered and the attack resumes.
            DelEmphasisUI(false);
            m_bStopSkillCommand = false;
            natk_cmd.Resume();
            /// 再生 ///
            {
                // The value displays are looked up again and each one is resumed.
                Transform ui_value_tf = CBattleUI.m_Instance.GetUnitAttachRoot().transform.Find("UIValue");
                for (int i = 0; i < ui_value_tf.childCount; ++i)
                {
                    ui_value_tf.GetChild(i).GetComponent<CBtlUiValue>()?.Resume();
                }
            }
            SetFreeSelect();
            // Step 1411 makes the wave-2 command phase run _CoroutinePart4W2T1Command.
            m_TutorialID = "tutorial_1411";
        }
        /// <summary>
        /// セグメント4-5 ウェイブ2 ターン1 コマンド入力時
        /// </summary>
        IEnumerator _CoroutinePart4W2T1Command()
        {
            // Runs at wave 2 only for step 1411.
            ForbiddenFreeSelect();
            // 前列の味方ユニットをすべて取得
            List<AbstractUnit> units = new List<AbstractUnit>();
            List<CAllyUnit> front_ally = CUnitManager.m_Instance.GetTmpFrontUnit();
            units.AddRange(front_ally);
            units.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits.ToList());
            CBtlUiSpine.m_Instance.Disable(units);
            // ローテーションウィンドウの動作を停止
            var rotation_panel_group = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
            // The rotation group is blocked in every way; long press on the support panel is
            // opened later.
            rotation_panel_group.DisableBtn();
            rotation_panel_group.m_ClickInvalid = true;
            rotation_panel_group.m_DoubleClickInvalid = true;
            rotation_panel_group.m_PressInvalid = true;
            rotation_panel_group.m_LongPressInvalid = true;
            m_TutorialID = "tutorial_1411";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            ShowUIFilter();
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            // ドルフの敵状態入手用ローテを開く
            var show_status_enemy = CUnitManager.m_Instance.m_FrontEnemyUnits[0];
            // The front enemy at index 0 is the one whose status screen is opened.
            var skill_info_param = show_status_enemy.m_Param;
            SetEmphasisSpine(show_status_enemy, true);
            // The spine arrow is raised 150 units above the marker position that SetEmphasisSpine
            // gave it.
            var arrow_translate = m_SpineArrowCursor.transform.localPosition;
            // spineのアレだと位置が合わないので調整
            arrow_translate.y += 150.0f;
            m_SpineArrowCursor.transform.localPosition = arrow_translate;
            // Plays cursor animation 6 from its start on the spine arrow.
            m_SpineArrowCursor.GetComponent<Animator>().Play("Tutorial_Cursor_6", 0, 0.0f);
            CBtlUiSpine.m_Instance.Enable(new List<AbstractUnit>() { show_status_enemy });
            // Waits for the BtlPlayerInfoTask scene, which opens when the enemy's status is shown.
            yield return new WaitWhile(() => { return CScene.IsExist("BtlPlayerInfoTask") == false; });
            DelEmphasisUI(true);
            DelEmphasisSpine(true);
            CBtlUiSpine.m_Instance.Disable(new List<AbstractUnit>() { show_status_enemy });
            // The scene is fetched by name. The wait holds until it is loaded, then one more frame
            // gives its objects time to start.
            UnityEngine.SceneManagement.Scene player_info_scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName("BtlPlayerInfoTask");
            yield return new WaitWhile(() => { return player_info_scene.isLoaded == false; });
            yield return null;
            m_TutorialID = "tutorial_1412";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            GameObject filter = null;
            CBtlPlayerInfo player_info = null;
            // Searches the scene's root objects for the first CBtlPlayerInfo, highlights its enemy
            // attack category and frames it at 150 by 110.
            var roots = player_info_scene.GetRootGameObjects();
            foreach (var go in roots)
            {
                player_info = go.GetComponent<CBtlPlayerInfo>();
                if (player_info != null)
                {
                    // 敵の属性を教えてくれるところを映し出す
                    var obj = player_info.GetEnemyAtkCategory();
                    SetEmphasisUI(new GameObject[] { obj }, false);
                    SetSquareFrame(obj.transform, new Vector2(0.0f, 0.0f), new Vector2(150.0f, 110.0f));
                    // The dim filter is cloned into that scene root and stretched over it by
                    // setting both offsets to zero.
                    filter = CGameObjCtr.Clone(m_UIFilter, go.transform);
                    var rt = filter.GetComponent<RectTransform>();
                    rt.offsetMax = new Vector2(0.0f, 0.0f);
                    rt.offsetMin = new Vector2(0.0f, 0.0f);
                    break;
                }
            }
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            DelEmphasisUI(true);
            DelSquareFrame();
            if(player_info != null)
            {
                // Free selection is true only for the duration of the EnableBackButton call, then
                // locked again.
                m_bFreeSelect = true;
                player_info.EnableBackButton();
                m_bFreeSelect = false;
                SetEmphasisUI(new GameObject[] { player_info.m_BackObj }, false);
                var rt = player_info.m_BackObj.GetComponent<RectTransform>();
                // Cursor 3 points at the back button, half its width right and one full height
                // down.
                ShowArrowUI(player_info.m_BackObj, new Vector2(rt.rect.width / 2.0f, -rt.rect.height), "Tutorial_Cursor_3");
            }
            // Waits until the status scene is closed.
            yield return new WaitWhile(() => { return CScene.IsExist("BtlPlayerInfoTask"); });
            m_TutorialID = "tutorial_1413";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);
            // 操主信頼ローテを開いていいようにする
            foreach (var item in CUnitManager.m_Instance.m_AllyUnits)
            {
                var unit = item as CAllyUnit;
                if (unit != null)
                {
                    unit.m_RotationPanel.DisableSkillShortcut();
                }
            }
            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            // クリフォードの操主信頼ローテを開く
            CAllyUnit support_unit = null;
            // Finds the first ally with kind ID "sly_zlgds" again; if none is found, the highlight
            // and long press below are skipped.
            foreach (var item in CUnitManager.m_Instance.m_AllyUnits)
            {
                var unit = item as CAllyUnit;
                if (unit != null && unit.m_Param.m_KindID == "sly_zlgds")
                {
                    support_unit = unit;
                    break;
                }
            }
            if (support_unit != null)
            {
                SetEmphasisRotationPanel(support_unit.m_RotationPanel.gameObject, true);
                // The UI arrow is raised 70 units above where SetEmphasisRotationPanel put it and
                // plays cursor animation 6.
                var arrow_translate_tf = m_ArrowCursor.transform.localPosition;
                // spineのアレだと位置が合わないので調整
                arrow_translate_tf.y += 70.0f;
                m_ArrowCursor.transform.localPosition = arrow_translate_tf;
                m_ArrowAniamtor.Play("Tutorial_Cursor_6", 0, 0.0f);
                // Only the support panel's button is enabled, and long press is allowed one frame
                // later.
                rotation_panel_group.EnableBtn(support_unit.m_RotationPanel.transform.Find("Button").gameObject);
                yield return null;// ボタン割り込み防止
                rotation_panel_group.m_LongPressInvalid = false;
            }
            // Waits for the status scene to open again, this time for the support unit.
            yield return new WaitWhile(() => { return CScene.IsExist("BtlPlayerInfoTask") == false; });
            DelEmphasisRotationPanel(true);
            rotation_panel_group.DisableBtn();
            rotation_panel_group.m_LongPressInvalid = true;
            // The scene is fetched by name again because the earlier struct refers to the closed
            // instance.
            player_info_scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName("BtlPlayerInfoTask");
            yield return new WaitWhile(() => { return player_info_scene.isLoaded == false; });
            yield return null;
            // Cleared so a null check after the loop shows whether this second search found the
            // info component.
            player_info = null;
            roots = player_info_scene.GetRootGameObjects();
            foreach (var go in roots)
            {
                player_info = go.GetComponent<CBtlPlayerInfo>();
                if (player_info != null)
                {
                    // 自分の情報を教えてくれるところを映し出す
                    var obj = player_info.GetCharacterAtkCategory();
                    SetEmphasisUI(new GameObject[] { obj }, false);
                    SetSquareFrame(obj.transform, new Vector2(0.0f, 0.0f), new Vector2(150.0f, 110.0f));
                    filter = CGameObjCtr.Clone(m_UIFilter, go.transform);
                    var rt = filter.GetComponent<RectTransform>();
                    rt.offsetMax = new Vector2(0.0f, 0.0f);
                    rt.offsetMin = new Vector2(0.0f, 0.0f);
                    break;
                }
            }
            m_TutorialID = "tutorial_1414";
            CGameWork.m_AdvScriptFileName = MD.DTutorial.GetData(m_TutorialID)?.m_sAdvFile + ".bin";
            CAdv.SceneSettingTutorial(0, m_TutorialID);

            yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
            DelEmphasisUI(false);
            // The square frame is hidden by alpha only; it stays parented to the status screen
            // object.
            m_SquareFrameCanvasGroup.alpha = 0.0f;
            if (filter != null)
            {
                // Destroys the filter clone made in the second status scene.
                Destroy(filter);
            }
            // 操主信頼ローテを閉じるようにする
            foreach (var item in CUnitManager.m_Instance.m_AllyUnits)
            {
                var unit = item as CAllyUnit;
                if (unit != null)
                {
                    // Restores each ally panel's skill shortcut that was disabled during the
                    // lesson.
                    unit.m_RotationPanel.ApplySkillShortcut();
                }
            }
            SetFreeSelect();
            if (player_info != null)
            {
                // The status screen's back button is enabled under free selection so the player
                // can leave.
                player_info.EnableBackButton();
            }
            // The final step ID stays tutorial_1414; no wave-2 coroutine is dispatched for it
            // later.
            m_TutorialID = "tutorial_1414";
        }
        /// <summary>
        /// ローテションパネルを演出用パネルにする
        /// </summary>
        private void SetEmphasisRotationPanel(GameObject i_EmphasisObj, bool i_bShowArrow, int i_PriorityOffset = 0)
        {
            int layer = LayerMask.NameToLayer("Tutorial");
            // The tutorial UI canvas must be enabled for the arrow placed below to render.
            m_UICanvas.enabled = true;
            CBtlUiRotationPanelGroup btn = CBattle.m_Instance.GetBtlUiRotationPanelGroup();

            Canvas parent = CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>();
            Canvas group = btn.GetComponentInParent<Canvas>();
            // The battle UI camera is placed one step below the rotation canvas camera, so the
            // panel draws over the battle UI.
            CBattleUI.m_Instance.SetCameraDepth(group.worldCamera.depth - 1.0f);
            // The UI filter goes transparent and the rotation filter dims the screen instead.
            HiddenUIFilter();
            ShowRotationFilter();
            // ボタン削除
            foreach(CAllyUnit item in CUnitManager.m_Instance.m_AllyUnits)
            {
                // Every other panel's button is disabled. If the highlighted object is a panel
                // child rather than a panel, every panel is disabled.
                if (item == null) continue;
                if (i_EmphasisObj == item.m_RotationPanel.gameObject) continue;
                btn.DisableBtn(item.m_RotationPanel.transform.Find("Button").gameObject);
            }

            // ローテーションパネルように一時的なキャンバスを制作
            Canvas canvas = CGameObjCtr.AddChildCanvas(i_EmphasisObj, 2103 + i_PriorityOffset, true);
            canvas.sortingLayerID = m_UICanvas.sortingLayerID;
            m_EmphasisRotationCanvas.Add(canvas);
            // With an arrow it points at the object from 200 right and 50 up; without one any
            // shown arrow is hidden.
            if (i_bShowArrow)
            {
                ShowArrowUI(i_EmphasisObj, new Vector2(200.0f, 50.0f), "Tutorial_Cursor_1");
            }
            else
            {
                HiddenArrow();
            }
        }
        /// <summary>
        /// ローテションパネル演出を打ち切る
        /// </summary>
        /// <param name="i_BackFilter">通常フィルター</param>
        private void DelEmphasisRotationPanel(bool i_BackFilter)
        {
            CBtlUiRotationPanelGroup btn = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
            Canvas parent = CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>();
            Canvas group = btn.GetComponentInParent<Canvas>();
            // Undoes the camera depth change and re-enables every panel button.
            CBattleUI.m_Instance.SetCameraDepthDefault();
            HiddenRotationFilter();
            btn.EnableBtn();
            foreach (var item in m_EmphasisRotationCanvas)
            {
                // The raycaster is destroyed with its canvas, since GraphicRaycaster requires a
                // Canvas on the same object.
                GraphicRaycaster raycaster = item.GetComponent<GraphicRaycaster>();
                if (raycaster != null)
                {
                    Destroy(raycaster);
                }
                Destroy(item);
            }
            // Cleared so the next highlight starts with an empty list.
            m_EmphasisRotationCanvas.Clear();
            // True keeps the dim filter on, false leaves it transparent.
            if (i_BackFilter)
            {
                ShowUIFilter();
            }
            else
            {
                HiddenUIFilter();
            }
            HiddenArrow();
        }
        /// <summary>
        /// ローテーションパネルのグループを演出用ローテーションパネル群にする
        /// </summary>
        private void SetEmphasisRotationPanelGroup()
        {
            var btn = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
            int layer = LayerMask.NameToLayer("Tutorial");
            m_UICanvas.enabled = true;
            // Saves the group's place in the hierarchy, then moves it and its children onto the
            // Tutorial layer.
            m_RotationPanelGroupMemorizer.Save(btn.transform);
            btn.gameObject.SetLayer(layer, true);
            var parentCanvasRect = CGameObjCtr.GetParentCanvasRectTransform(btn.transform.gameObject, true);
            var pp = btn.transform.position;
            // The group's world position goes to screen space with its old canvas camera, then
            // into the local space of m_UICanvas, so it stays in the same place on screen after
            // the move.
            var pos = RectTransformUtility.WorldToScreenPoint(parentCanvasRect.GetComponent<Canvas>().worldCamera, pp);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(m_UICanvas.GetComponent<RectTransform>(), pos, m_UICanvas.worldCamera, out Vector2 pos2);
            btn.transform.SetParent(m_UIFilter.transform.parent);
            // The group takes the filter's sibling index, which moves the filter one place later.
            btn.transform.SetSiblingIndex(m_UIFilter.transform.GetSiblingIndex());
            btn.transform.localPosition = pos2;
            ShowUIFilter();
        }
        /// <summary>
        /// ローテーションパネルのグループの演出を解除
        /// </summary>
        private void DelEmphasisRotationPanelGroup(bool i_BackFilter)
        {
            var btn = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
            int layer = LayerMask.NameToLayer("Tutorial");
            // Restores the saved hierarchy; with true the dim filter is shown after.
            m_RotationPanelGroupMemorizer.Restore();
            if (i_BackFilter)
            {
                ShowUIFilter();
            }
        }
        /// <summary>
        /// その他の演出用UIにする
        /// </summary>
        private void SetEmphasisUI(GameObject[] i_EmphasisObj, bool i_ShowArrow)
        {
            int layer = LayerMask.NameToLayer("UI");
            m_UICanvas.enabled = true;
            m_UICanvas.gameObject.SetLayer(layer, true);
            // The tutorial canvas renders through the battle UI canvas's camera, and that camera
            // is set to draw only the UI layer.
            m_UICanvas.renderMode = RenderMode.ScreenSpaceCamera;
            m_UICanvas.worldCamera = CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera;
            m_UICanvas.worldCamera.cullingMask = 1 << (LayerMask.NameToLayer("UI"));
            for(int i = 0; i < i_EmphasisObj.Length; ++i)
            {
                var go = i_EmphasisObj[i];
                // Each object gets a child canvas at sort order 2103 on the tutorial canvas's
                // sorting layer, which draws it above the filter.
                var canvas = CGameObjCtr.AddChildCanvas(go, 2103, true);
                m_EmphasisUICanvas.Add(canvas);
                canvas.sortingLayerID = m_UICanvas.sortingLayerID;
            }
            if (i_ShowArrow)
            {
                // With an arrow it goes to the first object's upper-right area: half the scaled
                // width right and half the scaled height plus 50 up. A 200 by 100 object at scale
                // 1 gives (100, 100).
                var rt = i_EmphasisObj[0].GetComponent<RectTransform>();
                Vector2 ppp = new Vector2();
                ppp.x += rt.rect.width * (rt.localScale.x / 2.0f);
                ppp.y += rt.rect.height * rt.localScale.y / 2.0f + 50.0f;
                ShowArrowUI(i_EmphasisObj[0], ppp, "Tutorial_Cursor_1");
            }
            ShowUIFilter();
        }
        /// <summary>
        /// その他の演出用UIの演出を解除
        /// </summary>
        public void DelEmphasisUI(bool i_BackFilter)
        {
            // Destroys every highlight canvas and its raycaster, then hides the arrow. True keeps
            // the filter dim and false makes it transparent.
            foreach(var canvase in m_EmphasisUICanvas)
            {
                GraphicRaycaster raycaster = canvase.GetComponent<GraphicRaycaster>();
                if (raycaster != null)
                {
                    Destroy(raycaster);
                }
                Destroy(canvase);
            }
            m_EmphasisUICanvas.Clear();
            HiddenArrow();
            if (i_BackFilter)
            {
                ShowUIFilter();
            }
            else
            {
                HiddenUIFilter();
            }
        }
        /// <summary>
        /// アルバート用操作説明する矢印を表示させる
        /// </summary>
        private void ShowArrowUI(GameObject i_Attach, Vector2 i_PosOffset, string i_AnimeName = "Tutorial_Cursor_1")
        {
            // Activates the UI arrow if it is hidden.
            if (m_ArrowCursor.activeSelf == false)
            {
                m_ArrowCursor.SetActive(true);
            }
            // The arrow becomes a child of the target, so the offset is relative to the target's
            // anchors and the arrow moves with it.
            m_ArrowCursor.transform.SetParent(i_Attach.transform);
            m_ArrowCursor.GetComponent<RectTransform>().anchoredPosition3D = i_PosOffset;
            // As last sibling it draws over the target's other children.
            m_ArrowCursor.transform.SetAsLastSibling();
            m_ArrowAniamtor.Play(i_AnimeName, 0);
            // Update(0) evaluates the animation at once, so the first frame already shows the new
            // pose.
            m_ArrowAniamtor.Update(0.0f);
        }
        /// <summary>
        /// 操作説明する矢印を表示させる
        /// </summary>
        private void ShowArrowWorld(GameObject i_Attach, Vector2 i_PosOffset, string i_AnimeName = "Tutorial_Cursor_1")
        {
            // Shows the spine arrow and hides the UI arrow, so only one arrow is visible.
            m_SpineArrowCursor.SetActive(true);
            m_ArrowCursor.SetActive(false);
            Vector2 world_pos = i_Attach.transform.localPosition;
            // Starts at the target's local position; both callers then replace it with a position
            // in battle UI canvas space.
            m_SpineArrowCursor.transform.localPosition = world_pos;
            m_SpineArrowCursor.transform.SetAsLastSibling();
            if (string.IsNullOrEmpty(i_AnimeName) == false)
            {
                Animator animator = m_SpineArrowCursor.GetComponent<Animator>();
                animator.Play("Tutorial_Cursor_1", 0);
                animator.Update(0.0f);
            }
        }
        /// <summary>
        /// 操作説明する矢印を非表示
        /// チュートリアル終了時とコマンド終了時に使用
        /// </summary>
        private void HiddenArrow()
        {
            // The UI arrow goes back under m_UICanvas with a zero offset, so it is not left under
            // a highlighted object that may be destroyed or moved.
            m_SpineArrowCursor.SetActive(false);
            m_ArrowCursor.transform.SetParent(m_UICanvas.transform);
            m_ArrowCursor.GetComponent<RectTransform>().anchoredPosition3D = new Vector3();
            m_ArrowCursor.SetActive(false);
        }
        /// <summary>
        /// スパインの演出
        /// </summary>
        private void SetEmphasisSpine(AbstractUnit i_EmphasisObj, bool i_ShowArrow)
        {
            int layer = LayerMask.NameToLayer("TargetSelect3D");
            m_MapCamera.SetActive(true);
            // The map camera copies the battle map camera, then draws only TargetSelect3D at depth
            // 61 with depth-only clearing, so the units render over the scene and the filters.
            var camera = m_MapCamera.GetComponent<Camera>();
            camera.CopyFrom(CBattle.m_Instance.m_BtlMap.GetCamera());
            camera.cullingMask = 1 << (LayerMask.NameToLayer("TargetSelect3D"));
            camera.depth = 61.0f;
            camera.clearFlags = CameraClearFlags.Depth;
            camera.allowHDR = false;
            // The spine's hierarchy is saved before its layer changes so DelEmphasisSpine can put
            // it back.
            m_SpineMemorizer.Save(i_EmphasisObj.m_Spine.transform);
            i_EmphasisObj.m_Spine.SetLayer(layer, true);
            // For an enemy, its info UI moves under the back canvas SafeArea and its old place is
            // saved. For an ally, the dim filter is shown instead.
            if(i_EmphasisObj is CEnemyUnit)
            {
                CEnemyParam enemy = i_EmphasisObj.m_Param as CEnemyParam;
                CHierarchyPositionMemorizer ui_memorizer = new CHierarchyPositionMemorizer();
                ui_memorizer.Save(enemy.m_InfoUI.transform);
                m_UIMemorizer.Add(ui_memorizer);
                enemy.m_InfoUI.transform.SetParent(m_BackCanvas.transform.Find("SafeArea"));
            }
            else
            {
                ShowUIFilter();
            }
            HiddenRotationFilter();
            if (i_ShowArrow)
            {
                // The unit is recorded for UpdateMarkerPos, and the spine arrow goes to the unit's
                // marker position.
                m_ArrowAttachUnit = i_EmphasisObj;
                ShowArrowWorld(i_EmphasisObj.m_Spine, new Vector2(), "Tutorial_Cursor_1");
                m_SpineArrowCursor.transform.localPosition = CBattleUI.m_Instance.GetMarkerPosition(i_EmphasisObj);
            }
        }
        /// <summary>
        /// スパインの演出解除
        /// </summary>
        private void DelEmphasisSpine(bool i_BackFilter)
        {
            // Restores the spine and every moved info UI, then hides the arrows and turns off the
            // map camera. True keeps the filter dim.
            m_SpineMemorizer.Restore();
            foreach(var item in m_UIMemorizer)
            {
                item.Restore();
            }
            m_UIMemorizer.Clear();
            HiddenArrow();
            m_ArrowAttachUnit = null;
            if (i_BackFilter)
            {
                ShowUIFilter();
            }
            else
            {
                HiddenUIFilter();
            }
            m_MapCamera.SetActive(false);
        }

        /// <summary>
        /// スパイン＆UI＆特殊UIの演出
        /// </summary>
        private void SetEmphasisSphere(bool i_ShowArrow)
        {
            // Same camera setup as SetEmphasisSpine, but at depth 91.
            int layer = LayerMask.NameToLayer("TargetSelect3D");
            m_MapCamera.SetActive(true);
            var camera = m_MapCamera.GetComponent<Camera>();
            camera.CopyFrom(CBattle.m_Instance.m_BtlMap.GetCamera());
            camera.cullingMask = 1 << (LayerMask.NameToLayer("TargetSelect3D"));
            // 3D演出はこれでいい
            camera.depth = 91.0f;
            camera.clearFlags = CameraClearFlags.Depth;
            camera.allowHDR = false;
            // Enemyパーティ全員光らせる.┐(´～｀)┌
            var target = CUnitManager.m_Instance.m_EnemySpinesParent.Find("Sphere");
            m_SpineMemorizer.Save(target);
            target.gameObject.SetLayer(layer, true);
            ShowUIFilter();
            if (i_ShowArrow)
            {
                ShowArrow2Sphere();
            }
        }
        /// <summary>
        /// 矢印を特殊に合わせる
        /// </summary>
        private void ShowArrow2Sphere()
        {
            // Reads the child positions of the enemy "Sphere" root. The running sum becomes their
            // average, and the children with the lowest and highest x become left and right; i ==
            // 0 seeds both. For x values of −2, 0 and 3, left is −2, right is 3 and the average x
            // is 1/3.
            var sphere = CUnitManager.m_Instance.m_EnemySpinesParent.Find("Sphere");
            Vector3 center = new Vector3();
            Vector3 left = new Vector3();
            Vector3 right = new Vector3();
            for (int i = 0; i < sphere.childCount; ++i)
            {
                Transform enemy = sphere.GetChild(i);
                center += enemy.position;
                if (i == 0 || left.x > enemy.position.x)
                {
                    left = enemy.position;
                }
                if (i == 0 || right.x < enemy.position.x)
                {
                    right = enemy.position;
                }
            }
            center /= sphere.childCount;
            // Before conversion, the center is lifted 0.5 world units.
            center.y += 0.5f;
            {
                Vector3 pos = left;
                // Each point goes from world to screen with the map camera, then into the battle
                // UI canvas's local space.
                Vector3 screenPoint = RectTransformUtility.WorldToScreenPoint(CBattle.m_Instance.m_BtlMap.GetCamera(), pos);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(CBattleUI.m_CanvasRectTransform, screenPoint, CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera, out Vector2 localPos);
                left = localPos;
            }
            {
                Vector3 pos = right;
                Vector3 screenPoint = RectTransformUtility.WorldToScreenPoint(CBattle.m_Instance.m_BtlMap.GetCamera(), pos);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(CBattleUI.m_CanvasRectTransform, screenPoint, CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera, out Vector2 localPos);
                right = localPos;
            }
            // The spine arrow is shown, and its position is set below from the converted points.
            ShowArrowWorld(sphere.gameObject, new Vector3());
            {
                Vector3 pos = center;
                Vector3 screenPoint = RectTransformUtility.WorldToScreenPoint(CBattle.m_Instance.m_BtlMap.GetCamera(), pos);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(CBattleUI.m_CanvasRectTransform, screenPoint, CBattleUI.m_CanvasRectTransform.GetComponent<Canvas>().worldCamera, out Vector2 localPos);
                localPos.y += 50.0f;
                // The arrow goes 50 units above the converted center, with x set to the midpoint
                // between the left and right points.
                localPos.x = (right.x + left.x) / 2.0f;
                m_SpineArrowCursor.transform.localPosition = localPos;
            }
            m_UICanvas.enabled = true;
            // The frame sits 85 below the arrow. Its width is 140 plus the left-to-right span, so
            // a 300-unit span gives 440, and its height is 190.
            SetSquareFrame(m_SpineArrowCursor.transform, new Vector2(0.0f, -85.0f), new Vector2(140.0f + (right.x - left.x), 190.0f));
            // Set so UpdateMarkerPos keeps recomputing this placement.
            m_bArrowSphere = true;
        }
        /// <summary>
        /// UIの四角
        /// </summary>
        private void SetSquareFrame(Transform i_Parent, Vector2 i_Pos, Vector2 i_Size)
        {
            // Moves the frame under the target and shows it, then sets its offset and size in the
            // parent's anchor space.
            m_SquareFrame.transform.SetParent(i_Parent);
            m_SquareFrameCanvasGroup.alpha = 1.0f;
            RectTransform rt = m_SquareFrame.GetComponent<RectTransform>();
            rt.anchoredPosition3D = i_Pos;
            rt.sizeDelta = i_Size;
        }
        /// <summary>
        /// UIの四角 削除
        /// </summary>
        private void DelSquareFrame()
        {
            // Moves the frame back under the tutorial canvas and hides it by alpha.
            m_SquareFrame.transform.SetParent(m_UICanvas.transform);
            m_SquareFrameCanvasGroup.alpha = 0.0f;
        }
        /// <summary>
        /// UIの丸
        /// </summary>
        private void SetCircleFrame(Transform i_Parent, Vector2 i_Pos)
        {
            // Moves the circle under the target at the given offset and shows it; its size is
            // kept.
            m_CircleFrame.transform.SetParent(i_Parent);
            m_CircleFrameCanvasGroup.alpha = 1.0f;
            var rt = m_CircleFrame.GetComponent<RectTransform>();
            rt.anchoredPosition3D = i_Pos;
        }
        /// <summary>
        /// UIの丸 削除
        /// </summary>
        private void DelCircleFrame()
        {
            // Moves the circle back under the tutorial canvas and hides it by alpha.
            m_CircleFrame.transform.SetParent(m_UICanvas.transform);
            m_CircleFrameCanvasGroup.alpha = 0.0f;
        }
        /// <summary>
        /// スパイン演出用フィルター開始
        /// </summary>
        private void ShowSpineFilter()
        {
            // Tints the back filter black at half alpha and activates it only when the UI filter
            // is inactive.
            var image = m_BackFilter.GetComponent<Image>();
            image.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
            if (m_UIFilter.activeSelf == false)
            {
                m_BackFilter.SetActive(true);
            }
        }
        /// <summary>
        /// スパイン演出用フィルター
        /// </summary>
        private void HiddenSpineFilter()
        {
            var image = m_BackFilter.GetComponent<Image>();
            image.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
            if (m_UIFilter.activeSelf == false)
            {
                m_BackFilter.SetActive(true);
            }
        }
        /// <summary>
        /// UI演出用フィルター開始 α0.5
        /// </summary>
        private void ShowUIFilter()
        {
            // In free selection the filter is switched off instead, so no scripted step can dim a
            // player-controlled screen.
            if (m_bFreeSelect)
            {
                if (m_UIFilter.activeSelf == true)
                {
                    m_UIFilter.SetActive(false);
                }
                return;
            }
            // Black at half alpha, and activated if it was inactive.
            var image = m_UIFilter.GetComponent<Image>();
            image.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
            if (m_UIFilter.activeSelf == false)
            {
                m_UIFilter.SetActive(true);
            }
        }
        /// <summary>
        /// UI演出用フィルター終了 α0
        /// </summary>
        private void HiddenUIFilter()
        {
            // Same free-selection rule as ShowUIFilter.
            if (m_bFreeSelect)
            {
                if (m_UIFilter.activeSelf == true)
                {
                    m_UIFilter.SetActive(false);
                }
                return;
            }
            var image = m_UIFilter.GetComponent<Image>();
            // Alpha 0 makes the filter invisible, but the object stays active.
            image.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            if (m_UIFilter.activeSelf == false)
            {
                m_UIFilter.SetActive(true);
            }
        }
        /// <summary>
        /// UI演出用フィルター終了 フェードアウト
        /// </summary>
        private IEnumerator HiddenUIFilterFadeOut()
        {
            // In free selection the filter is just switched off and no fade runs.
            if (m_bFreeSelect)
            {
                if (m_UIFilter.activeSelf == true)
                {
                    m_UIFilter.SetActive(false);
                }
                yield break;
            }
            if (m_UIFilter.activeSelf == false)
            {
                m_UIFilter.SetActive(true);
            }
            Image image = m_UIFilter.GetComponent<Image>();
            CPos1Move filter_fade = new CPos1Move();
            // Fades from the current alpha to 0 in 6 linear steps, one step for each check of the
            // wait.
            filter_fade.Set(image.color.a);
            filter_fade.Move(0.0f, 6, CCounter.EType.Linear);
            yield return new WaitWhile(() => {
                filter_fade.Update();
                image.color = new Color(0f, 0f, 0f, filter_fade.GetPos());
                return filter_fade.IsMove();
            });
        }
        /// <summary>
        /// ローテーションウィンドウ演出用フィルター開始 α0.5
        /// </summary>
        private void ShowRotationFilter()
        {
            Image image = m_RotationFilter.GetComponent<Image>();
            image.color = new Color(0.0f, 0.0f, 0.0f, 0.5f);
            // The rotation filter never takes raycasts, so it dims without blocking clicks on the
            // panels.
            image.raycastTarget = false;
            if (m_RotationFilter.activeSelf == false)
            {
                m_RotationFilter.SetActive(true);
            }
        }
        /// <summary>
        /// ローテーションウィンドウ演出用フィルター終了
        /// </summary>
        private void HiddenRotationFilter()
        {
            Image image = m_RotationFilter.GetComponent<Image>();
            // Also keeps the filter active at alpha 0 rather than deactivating it.
            image.raycastTarget = false;
            image.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
            if (m_RotationFilter.activeSelf == false)
            {
                m_RotationFilter.SetActive(true);
            }
        }
        private void SetFreeSelect()
        {
            // Sets the flag first, so later filter calls keep the overlay off. All front units'
            // spine UI and every rotation gesture are enabled again.
            m_bFreeSelect = true;
            m_UIFilter.SetActive(false);
            List<AbstractUnit> units = new List<AbstractUnit>();
            List<CAllyUnit> front_ally = CUnitManager.m_Instance.GetTmpFrontUnit();
            units.AddRange(front_ally);
            units.AddRange(CUnitManager.m_Instance.m_FrontEnemyUnits.ToList());
            CBtlUiSpine.m_Instance.Enable(units);
            // ローテーションウィンドウの動作を再開
            var group = CBattle.m_Instance.GetBtlUiRotationPanelGroup();
            group.EnableBtn();
            group.m_ClickInvalid = false;
            group.m_DoubleClickInvalid = false;
            group.m_PressInvalid = false;
            group.m_LongPressInvalid = false;
        }
        private void ForbiddenFreeSelect()
        {
            // The flag is cleared before HiddenUIFilter is called, so it takes the non-free branch
            // and leaves the filter active at alpha 0. With the flag still true, it would switch
            // off the filter that was just activated.
            m_bFreeSelect = false;
            m_UIFilter.SetActive(true);
            HiddenUIFilter();
        }
        public void UpdateMarkerPos()
        {
            // Recomputes the enemy group arrow and frame while that highlight is active.
            if (m_bArrowSphere)
            {
                ShowArrow2Sphere();
            }
            if (m_ArrowAttachUnit != null)
            {
                // Moves the UI arrow to the marker position of the unit recorded by
                // SetEmphasisSpine.
                m_ArrowCursor.transform.localPosition = CBattleUI.m_Instance.GetMarkerPosition(m_ArrowAttachUnit);
            }
        }
    }
}
