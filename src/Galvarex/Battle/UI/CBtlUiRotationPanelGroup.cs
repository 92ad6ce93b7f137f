using Galvarex.Game;
using Galvarex.Unit;
using Obdanor.Feature;
using SelbeDex;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SelbeDex.Json;
using static Galvarex.Unit.CUnitManager;
using static SelbeDex.UtDefine;
using static UnityEngine.RectTransformUtility;

namespace Galvarex.Battle.UI
{
    public class CBtlUiRotationPanelGroup : MonoBehaviour
    {
		/// <summary>
		/// Layout of one on-screen slot: anchored position, scale and alpha at rest, plus the
		/// distance the panel travels when a full scroll step pushes it toward its right
		/// (m_RegionR) or left (m_RegionL) neighbour slot.
		/// </summary>
		public struct SPanelFirstInfo
		{
			public float m_PosX;
			public float m_PosY;
			public float m_Scale;
			public float m_Alpha;
			public float m_RegionR;
			public float m_RegionL;
		}
		/// <summary>
		/// Slot table indexed by ring position relative to m_CenterPanelStartIndex, not by unit.
		/// Slots 0 to 2 are the front three at full scale and alpha. Slots 3 to 6 are side slots at
		/// 0.8 scale and 0.6 alpha. For most slots the region values equal the gap to the
		/// neighbour, e.g. slot 0 at 654 with RegionR 370 reaches slot 1 at 1024, and with RegionL
		/// 338 reaches slot 6 at 316.
		/// </summary>
		public readonly SPanelFirstInfo[] m_PanelInfo = new SPanelFirstInfo[]
		{
			new SPanelFirstInfo { m_PosX = 654.0f, m_PosY = -184.0f, m_Scale = 1.0f, m_Alpha = 1.0f, m_RegionR = 370.0f, m_RegionL = 338.0f},
			new SPanelFirstInfo { m_PosX = 1024.0f, m_PosY = -184.0f, m_Scale = 1.0f, m_Alpha = 1.0f, m_RegionR = 370.0f, m_RegionL = 370.0f},
			new SPanelFirstInfo { m_PosX = 1394.0f, m_PosY = -184.0f, m_Scale = 1.0f, m_Alpha = 1.0f, m_RegionR = 338.0f, m_RegionL = 370.0f},

			new SPanelFirstInfo { m_PosX = 1732.0f, m_PosY = -184.0f, m_Scale = 0.8f, m_Alpha = 0.6f, m_RegionR = 300.0f, m_RegionL = 338.0f},
			new SPanelFirstInfo { m_PosX = 2032.0f, m_PosY = -184.0f, m_Scale = 0.8f, m_Alpha = 0.6f, m_RegionR = 300.0f, m_RegionL = 300.0f},
			new SPanelFirstInfo { m_PosX =   16.0f, m_PosY = -184.0f, m_Scale = 0.8f, m_Alpha = 0.6f, m_RegionR = 300.0f, m_RegionL = 300.0f},
			new SPanelFirstInfo { m_PosX =  316.0f, m_PosY = -184.0f, m_Scale = 0.8f, m_Alpha = 0.6f, m_RegionR = 338.0f, m_RegionL = 300.0f},
		};
        [SerializeField] GameObject m_CanvasObj = null;
        [SerializeField] RectTransform m_UICanvas = null;
        /// <summary>
        /// Main panel camera; used for screen-space conversion and for placing the skill choice
        /// window. Its viewport rect is recomputed in _SetCameraStatus and copied to both outside
        /// cameras.
        /// </summary>
        [SerializeField] Camera m_CenterCamera = null;
        /// <summary>
        /// Positioned one visible width to the left of the centre camera in _SetCameraStatus.
        /// </summary>
        [SerializeField] Camera m_OutSideLeftCamera = null;
        /// <summary>
        /// Positioned one visible width to the right of the centre camera in _SetCameraStatus.
        /// </summary>
        [SerializeField] Camera m_OutSideRightCamera = null;

        //=========================================================================
        // private変数
        //=========================================================================
		[SerializeField] private CSafeArea m_SafeArea = null;  // セーフエリア
        /// <summary>
        /// Size of the panel ring; the literal 7 used in several index expressions below must stay
        /// equal to it.
        /// </summary>
        private const int ALLY_UNIT_COUNT          = 7;
        /// <summary>
        /// Drag distance in canvas units that moves the ring by one slot; it equals the spacing of
        /// the front slots (654, 1024, 1394).
        /// </summary>
        private const float PANEL_SCROLL_SIZE      = 370f;
        private const float PANEL_CAMERA_SIZE      = 1920.0f;
        /// <summary>
        /// Reference width of the whole panel group; the group scale is the screen width,
        /// normalised to a 1080 height, divided by this value.
        /// </summary>
        private const float PANEL_GROUP_WIDTH_SIZE = 2338.56f;
        /// <summary>
        /// Reference height used to normalise Screen.height when computing the group scale.
        /// </summary>
        private const float PANEL_BASE_HEIGHT      = 1080.0f;
        /// <summary>
        /// Edge margin in unscaled canvas units; scaled by the group scale, it is trimmed from each
        /// side of the centre viewport and added to the side camera offsets.
        /// </summary>
        private const float PanelOutSizeW          = 16f;
        /// <summary>
        /// Depth of the centre camera captured in Start so SetCameraDepthDefault can restore it
        /// after SetCameraDepth.
        /// </summary>
        private float m_DefaultCenterCameraDepth;
        /// <summary>
        /// Update counts frames, so status effect icons advance once every 180 frames.
        /// </summary>
        private const int STATUS_EFFECT_ICON_SWITCH_TIME = 180;
        /// <summary>
        /// Length of one fade half of the abnormal icon blink, passed to CPos1Move.Move.
        /// </summary>
        private const int ABNORMAL_ICON_SWITCH_TIME = 60;
		/// <summary>
		/// Frame counter for the status icon cycle; Update resets it to 0 at the threshold.
		/// </summary>
		public int m_StatusEffectIconTime { get; private set; }
        /// <summary>
        /// Blink value that Update drives back and forth between 0 and 1 and hands to every panel
        /// each frame.
        /// </summary>
        public CPos1Move m_AbnormalIconAlpha { get; private set; } = new CPos1Move();
		/// <summary>
		/// Set by PanelScrollOrder or _OnPress while a _RotationAction is running. Each inner loop
		/// of that coroutine checks it after its yield and breaks out, so the outer loop starts
		/// over in the mode the flags now select.
		/// </summary>
		private bool m_bCoroutineRestart { get; set; }
        /// <summary>
        /// When true, the next pass of _RotationAction runs a scripted move of m_ScrollOrderMoveX
        /// instead of following the finger.
        /// </summary>
        private bool m_bScrollOrderRestart { get; set; }
        /// <summary>
        /// Signed distance a scroll order still has to travel, already corrected for the partial
        /// offset held in m_MovingX.
        /// </summary>
        private float m_ScrollOrderMoveX { get; set; }

        // スクロール情報
        private struct SPanelScrollInfo
        {
            /// <summary>
            /// Last touch x in canvas units; each manual-drag frame moves the ring by the
            /// difference from this value.
            /// </summary>
            public float m_OldX;
            /// <summary>
            /// Offset within the current step. _UpdatePositionScale wraps it by PANEL_SCROLL_SIZE,
            /// so after each call it lies strictly between -370 and 370.
            /// </summary>
            public float m_MovingX;
        }
        private SPanelScrollInfo m_PanelScrollInfo;
        /// <summary>
        /// Panel objects indexed by ally unit index (not by slot); button keys and m_AllyUnits use
        /// the same index.
        /// </summary>
        private GameObject[] m_Panel                    = new GameObject[ALLY_UNIT_COUNT];
        /// <summary>
        /// Holds one button per panel, keyed by the unit index as a string; handlers parse the key
        /// back with int.Parse.
        /// </summary>
        private CButtonCtr m_BtnCtr                     = new CButtonCtr();
        private RectTransform m_CanvasRectTransform     = null;
        /// <summary>
        /// Overlay shown by SetRotationLock; it also plays the lock notice when a locked drag is
        /// attempted.
        /// </summary>
        private GameObject m_RotationLock               = null;
        /// <summary>
        /// Tween whose per-frame position differences drive order, flick and snap moves.
        /// </summary>
        private CPos1Move m_PanelScrollMoveX        = null;
        private CInput m_Input = null;
        /// <summary>
        /// Canvas size seen on the last layout pass; a change triggers the camera and scale
        /// recalculation.
        /// </summary>
        private Vector2 m_CameraCanvasSize = Vector2.zero;
        /// <summary>
        /// Safe area size seen on the last layout pass, compared the same way.
        /// </summary>
        private Vector2 m_SafeAreaSize = Vector2.zero;
        /// <summary>
        /// Touch x at press time; _CheckRotationStart measures the 30-unit drag threshold from it.
        /// </summary>
        private float m_ScrollStartPosX { get; set; } = 0.0f;
        private bool m_CheckScrollStart { get; set; } = false;
        /// <summary>
        /// When set, a pending _CheckRotationStart exits on its next frame without starting a
        /// scroll; _OnClick and _OnDoubleClick set it.
        /// </summary>
        private bool m_CheckScrollStart_End { get; set; } = false;
        /// <summary>
        /// Handle of the running _CheckRotationStart, or null; _OnLongPress uses it to stop the
        /// check.
        /// </summary>
        private Coroutine m_CheckStartCoroutine = null;
        /// <summary>
        /// True once a scripted, flick or snap move has begun; taps are ignored while it is set,
        /// and _RotationActionEnd clears it.
        /// </summary>
        public bool m_bAutoScrolling { get; private set; } = false;
        /// <summary>
        /// True from the start of any _RotationAction until _RotationActionEnd finishes or hands
        /// over to a new order.
        /// </summary>
        public bool m_bScrolling { get; private set; } = false;
        public bool m_bForceScrolling { get; private set; } = false;
        /// <summary>
        /// Passed through a scroll order; when true, _RotationActionEnd calls ReserveRotationSkill.
        /// It is reset to true after every finished scroll.
        /// </summary>
        public bool m_bReserveSkill { get; private set; } = true;
        /// <summary>
        /// While set, drags only show the lock notice and never rotate the ring.
        /// </summary>
        public bool m_bPanelLock { get; private set; } = false;
        public bool m_ClickInvalid { get; set; } = false;
        public bool m_DoubleClickInvalid { get; set; } = false;
        public bool m_PressInvalid { get; set; } = false;
        public bool m_LongPressInvalid { get; set; } = false;
        /// <summary>
        /// Unit index of the panel sitting in slot 0; the front three are this index and the next
        /// two, modulo 7.
        /// </summary>
        private int m_CenterPanelStartIndex = 0;
        /// <summary>
        /// Set only at the very end of Start, after panels, buttons, icons and resumed commands are
        /// all in place.
        /// </summary>
        public bool m_bInitializeEnd = false;

        //=========================================================================
        // Unity Base
        //=========================================================================
        private void Awake()
        {
            // スクロール管理
            m_PanelScrollMoveX = new CPos1Move();

            // 開始ユニット
            m_CenterPanelStartIndex = 0;

            // 状態異常アイコン切り替え用
            m_StatusEffectIconTime = 0;
        }
        /// <summary>
        /// Runs as a coroutine so it can wait for the unit manager and for asset loads. Panels must
        /// exist before the resume data, layout and buttons touch them, and icons must load before
        /// resumed commands are applied.
        /// </summary>
        private IEnumerator Start()
        {
            // Unitの生成待ち
            yield return new WaitWhile(() => !CUnitManager.m_Instance.m_bInitializeEnd);

            // パネル作成
            GameObject empty_orign = null;
            // The shared cell prefab is loaded once and instantiated for every occupied slot
            // below.
            var resource = CResource.LoadAsync(
                "RotationPanel/RotationPanelCell.prefab",
                EAssetBundleType.UI_Battle
                );
            yield return new WaitWhile(() => !resource.IsDone());

            // Creates one panel per ally slot so m_Panel has no null entries. Empty slots get the
            // empty prefab, which is loaded the first time and cloned for the rest.
            for (int i = 0; i < ALLY_UNIT_COUNT; ++i)
            {
                if (CUnitManager.m_Instance.m_AllyUnits[i] == null)
                {
                    if (empty_orign == null)
                    {
                        // The first empty slot loads the empty prefab and keeps it as the template
                        // for later empty slots.
                        m_Panel[i] 
                            = empty_orign 
                            = CResource.LoadPrefab("RotationPanel/RotationPanelEmpty.prefab", $"RotationPanel{i + 1}", transform, EAssetBundleType.UI_Battle);
                        CGameObjCtr.SetLayerRecursively(UtDefine.ELayer.RotationPanel, empty_orign);
                    }
                    else
                    {
                        // Clones copy the template, but the layer is still set on each clone
                        // explicitly.
                        m_Panel[i] = CGameObjCtr.Clone(empty_orign, transform);
                        CGameObjCtr.SetLayerRecursively(UtDefine.ELayer.RotationPanel, m_Panel[i]);
                    }
                    continue;
                }
                // Occupied slots take their panel from the shared cell resource, named by the
                // 1-based slot number.
                m_Panel[i] = resource.LoadPrefab($"RotationPanel{i + 1}", transform);
                CGameObjCtr.SetLayerRecursively(UtDefine.ELayer.RotationPanel, m_Panel[i]);
            }
            // Created hidden; only SetRotationLock shows it.
            m_RotationLock = CResource.LoadPrefab("RotationPanel/RotationLock.prefab", "RotationLock", transform, EAssetBundleType.UI_Battle);
            m_RotationLock.SetActive(false);
            // Camera Depth
            m_DefaultCenterCameraDepth     = m_CenterCamera.depth;
            // RectTranform(Canvas)
            m_CanvasRectTransform = this.m_CanvasObj.GetComponent<RectTransform>();
            // continue情報から必要な情報を取得
            if (CBattle.m_Instance.m_bContinueInit)
            {
                //  継続で先頭が3名の位置から始まるかどうか
                var resume_data = CBattleResume.GetBattleData(CBattleResume.BattleKey.Rotation);
                // Restores which unit sat in slot 0 when the battle was saved, so the layout below
                // starts from it.
                int centerIndex = resume_data["TmpFrontUnitIndex"].GetInt();
                m_CenterPanelStartIndex = centerIndex;

                // Restores the saved lock state. DelRotationLock leaves the lock set when three or
                // fewer ally entries are non-null.
                if (resume_data["Lock"].GetBool())
                {
                    SetRotationLock();
                }
                else
                {
                    DelRotationLock();
                }

				// フレンドの回転ロック妨害
				if (CBattle.m_Instance.m_RotationLockObstructCount > 0)
				{
					// An active obstruct count forces the lock even when the saved state was
					// unlocked.
					SetRotationLock();
				}
            }

            // 初期位置に全体を移動
            for (int panelIndex = 0; panelIndex < ALLY_UNIT_COUNT; ++panelIndex)
            {
                // Slot panelIndex receives the unit (start + slot) mod 7. For example, with start
                // 5, slot 0 gets panel 5, slot 1 gets panel 6 and slot 2 gets panel 0.
                int targetInfoIndex     = (m_CenterPanelStartIndex + panelIndex) % 7;
                RectTransform transform = m_Panel[targetInfoIndex].GetComponent<RectTransform>();
                if (transform)
                {
                    CGameObjCtr.SetRectTransformPosition(transform, new Vector3(m_PanelInfo[panelIndex].m_PosX, m_PanelInfo[panelIndex].m_PosY, 0.0f));
                    CGameObjCtr.SetRectTransformScale(transform, new Vector3(m_PanelInfo[panelIndex].m_Scale, m_PanelInfo[panelIndex].m_Scale, 1.0f));
                }
                CanvasGroup canvasGroup = m_Panel[targetInfoIndex].transform.GetComponent<CanvasGroup>();
                if (canvasGroup)
                {
                    canvasGroup.alpha = m_PanelInfo[panelIndex].m_Alpha;
                }

				// Slots 0 to 2 are the front row, whose panels show the selection frame effect.
				var flag = panelIndex == 0 || panelIndex == 1 || panelIndex == 2;
                // 先頭枠3ユニットは選択枠エフェクトの表示
                var select_eff_obj = m_Panel[targetInfoIndex].transform.Find("EffectFrontSelect");
				if(select_eff_obj != null)
				{
					select_eff_obj.gameObject.SetActive(flag);
					if (flag)
					{
						// The idle selection animation restarts from time 0 so all front panels
						// show in sync.
						var select_animator = m_Panel[targetInfoIndex].transform.Find("EffectFrontSelect").GetComponent<Animator>();
						select_animator.enabled = true;
						select_animator.Play("EffectFrontSelect_select_idle", 0, 0f);
					}
				}
            }
            // 操作準備
            m_Input = new CInput();
            // Flick detection measures over the canvas rect, so flick speeds are relative to it.
            m_Input.FlickActiveOn(m_CanvasRectTransform);
            // ボタン関係の管理
            m_BtnCtr.Initialize(m_CanvasRectTransform);
            // Panels without a "Button" child get no handlers, and their taps are never seen.
            for (int i = 0; i < ALLY_UNIT_COUNT; ++i)
            {
                var btn_obj = m_Panel[i].transform.Find("Button");
                if (btn_obj == null)
                {
                    continue;
                }
                m_BtnCtr.AddButton(
                    $"{i}",
                    btn_obj.gameObject,
                    _OnClick,
                    _OnPress,
                    null,
                    null,
                    _OnLongPress,
                    _OnDoubleClick
                    );
            }
            // Lays out cameras and scale once before the first Update, while icons are still
            // loading.
            _SetCameraStatus();

            // Waits for every character illustration to load and be applied before resumed
            // commands run.
            yield return SetCharacterIcon();

            // Clears any restart request raised before a scroll could start.
            m_bCoroutineRestart = false;
            // Continue
            if (CBattle.m_Instance.m_bContinueInit)
            {
				// ReserveSkill差し込み
				// 実行可能なものは実行したうえでリストにreserveする処理を順繰り払い出し
				List<object> list_cmd = new List<object>();
				// Reserved rotation skills are collected separately from other commands, which are
				// placed in list_cmd by their saved "Index" so they are re-entered in the original
				// order.
				var rskill_dict = new List<Dictionary<string, object>>();

				for (int i = 0; i < ALLY_UNIT_COUNT; i++)
				{
					var tmpUnit = CUnitManager.m_Instance.m_AllyUnits[i];
					if (tmpUnit is CAllyUnit allyUnit)
					{
                        // Existing reserves are cleared so the resumed ones are not added on top
                        // of them.
                        allyUnit.m_ReserveCmds.Clear();
						// Resume entries are indexed by ally slot, matching m_AllyUnits.
						var node_list = CBattleResume.GetBattleData(CBattleResume.BattleKey.AllyUnits);
                        
						foreach (JsonNode json_node in node_list[i]["ReserveCmds"])
						{
							var dict = new Dictionary<string, object>();

							// Position this command originally had in the global action queue.
							int cmd_idx = json_node["Index"].GetInt(); // 本来何個目か

							dict.Add("AllyIndex", i);
							dict.Add("JsonNode", json_node);

							// Reserve Rotationパネル操作だった場合
							if (json_node.KeyIsValid("CRotationSkill"))
							{
								// Rotation skills are replayed before the command list and take no
								// queue position.
								rskill_dict.Add(dict);
								continue;
							}

							// Reserve Combinationかそれ以外だった場合
							// 空の配列を挟んで位置を合わせる

							if (json_node.KeyIsValid("CCombinationSkill"))
							{
								// Combination entries with a negative value are dropped; their
								// queue position is left as null.
								if (json_node["CCombinationSkill"].GetInt() < 0)
								{
									continue;
								}
							}

							// コマンド配列はエントリー数分しかないので、足りていないならNullで補完
							while (cmd_idx >= list_cmd.Count)
							{
								// Pads the list so cmd_idx can be written. For example, with Count
								// 1 and cmd_idx 3, two nulls are added and one more makes Count 4.
								// Gaps that stay null later become Entry(null).
								list_cmd.Add(null);
							}

							// A later command with the same saved index replaces the earlier one.
							list_cmd[cmd_idx] = dict;
						}
					}
				}

                // パネル操作できなければ待機
                yield return new WaitWhile(() =>
                {
                    // Resumed commands need each ally's panel link, so waiting continues while any
                    // CAllyUnit has no m_RotationPanel.
                    foreach (var unit in CUnitManager.m_Instance.m_AllyUnits)
                    {
						if (unit is CAllyUnit allyUnit)
						{
							if (allyUnit.m_RotationPanel == null)
							{
								return true;
							}
						}
					}
                    return false;
                });

				// ReserveRotation発行
				foreach (var dict in rskill_dict)
				{
					// Rotation reserves are applied first, then the command list in queue order.
					var ally_index = (int)dict["AllyIndex"];
					var tmpUnit = CUnitManager.m_Instance.m_AllyUnits[ally_index];
					if (tmpUnit is CAllyUnit allyUnit)
					{
						allyUnit.SetReserveCmd((JsonNode)dict["JsonNode"]);
					}
				}

				// ReserveBattleCommand流し込み
				foreach (Dictionary<string, object> cmd_dict in list_cmd)
				{
					// Empty positions still enter a null action, so later commands keep their
					// original queue index.
					if (cmd_dict == null)
					{
						CBattle.m_Instance.m_Action.Entry(null);
						continue;
					}

					var ally_index = (int)cmd_dict["AllyIndex"];
					var tmpUnit = CUnitManager.m_Instance.m_AllyUnits[ally_index];

					if (tmpUnit is CAllyUnit allyUnit)
					{
						allyUnit.SetReserveCmd((JsonNode)cmd_dict["JsonNode"]);
					}

				}
            }


			// Other systems poll this flag; nothing before this point may depend on it being true.
			m_bInitializeEnd = true;
            // ローディング進捗
            CBattle.m_Instance.AddLoadProgress(0.1f);
		}
        /// <summary>
        /// Runs every frame: button input first, then a cheap camera check that only recalculates
        /// on size change, then the two icon timers.
        /// </summary>
        private void Update()
        {
            // Button
            m_BtnCtr.Update();
            // カメラ調整
            _SetCameraStatus();
            // ステータスアイコン
            ++m_StatusEffectIconTime;
            // Every 180 frames each panel that has a CBtlUiRotationPanel steps its status effect
            // icon once.
            if (m_StatusEffectIconTime >= STATUS_EFFECT_ICON_SWITCH_TIME)
            {
                foreach (var rawPanel in m_Panel)
                {
                    if (rawPanel == null)
                    {
                        continue;
                    }
                    var panel = rawPanel.GetComponent<CBtlUiRotationPanel>();
                    if (panel == null)
                    {
                        continue;
                    }
                    panel.UpdateStatusEffectIcon(true);
                }
                m_StatusEffectIconTime = 0;
            }

            // 状態異常アイコン
            bool switch_bool = false;
            // Advances the blink tween. When it comes to rest at 0 it fades up and flags a switch
            // for that single frame; when it rests at 1 it fades down. If it rests on any other
            // value, no new fade starts.
            m_AbnormalIconAlpha.Update();
			if (m_AbnormalIconAlpha.IsMove() == false)
			{
				if (m_AbnormalIconAlpha.GetPos() == 0.0f)
				{
					m_AbnormalIconAlpha.Move(1.0f, ABNORMAL_ICON_SWITCH_TIME, CCounter.EType.Decele);
                    switch_bool = true;
				}
				else if (m_AbnormalIconAlpha.GetPos() == 1.0f)
				{
					m_AbnormalIconAlpha.Move(0.0f, ABNORMAL_ICON_SWITCH_TIME, CCounter.EType.Accele);
				}
			}
            foreach (var rawPanel in m_Panel)
            {
                if (rawPanel == null)
                {
                    continue;
                }
                var panel = rawPanel.GetComponent<CBtlUiRotationPanel>();
                if (panel == null)
                {
                    continue;
                }
                // Every panel gets the current blink alpha each frame; switch_bool is true only on
                // frames where a fade-up begins.
                panel.UpdateAbnormalIcon(switch_bool, m_AbnormalIconAlpha.GetPos());
            }
        }

        //=========================================================================
        // public Method
        //=========================================================================

        public GameObject GetUnitPanel(int i_UnitIndex)
        {
            // Looks up by ally unit index; out-of-range indices return null instead of throwing.
            if (i_UnitIndex < 0 || i_UnitIndex >= ALLY_UNIT_COUNT)
            {
                return null;
            }
            return m_Panel[i_UnitIndex];
        }

        /// <summary>
        /// Unit index currently in slot 0; _RotationActionEnd compares it with the unit manager's
        /// front index.
        /// </summary>
        public int GetCenterStartUnit()
        {
            return (m_CenterPanelStartIndex);
        }

        /// <summary>
        /// Scrolls the ring so i_UnitIndex reaches slot 0, taking the shorter direction. Forward
        /// matches give a negative move, which raises the start index. For example, with start 2
        /// and target 4, the forward search matches at step 2, the order is -740 and two steps move
        /// the start to 4. With target 0, the backward search matches at step 2 and +740 moves the
        /// start back to 0.
        /// </summary>
        public void PanelScrollOrder(int i_UnitIndex, bool i_bForced = true, bool i_bLock = false, bool i_bReserveSkill = false)
        {
            // インデックスの範囲チェック
            if (i_UnitIndex < 0 || i_UnitIndex >= 7)
            {
                return;
            }

            // 移動する量を決定
            int target_match = 0;
            // Forward search: the target one to three places after slot 0.
            int search_match = m_CenterPanelStartIndex;
            for (int match = 1; match <= 3; match++)
            {
                int checkIndex = (search_match + match) % ALLY_UNIT_COUNT;
                if (i_UnitIndex == checkIndex)
                {
                    target_match = -match;
                    break;
                }
            }
            // The backward search runs only when the forward search failed. A target equal to the
            // current start matches neither, so the order becomes 0 plus any partial offset.
            if (target_match == 0)
            {
                for (int match = 1; match <= 3; match++)
                {
                    int checkIndex = search_match - match;
                    if (checkIndex < 0)
                    {
                        checkIndex += ALLY_UNIT_COUNT;
                    }
                    if (i_UnitIndex == checkIndex)
                    {
                        target_match = match;
                        break;
                    }
                }
            }
            // Subtracting the partial offset already applied makes the scripted move end exactly
            // on a slot boundary.
            m_ScrollOrderMoveX = (float)target_match * PANEL_SCROLL_SIZE;
            m_ScrollOrderMoveX -= m_PanelScrollInfo.m_MovingX;

            m_bScrollOrderRestart  = true;
            m_bForceScrolling      = i_bForced;
            m_bReserveSkill        = i_bReserveSkill;
            // A running coroutine is told to restart, and m_bScrollOrderRestart makes it switch to
            // the scripted move. Otherwise a fresh coroutine starts from a zero offset.
            if (m_bScrolling)
            {
                m_bCoroutineRestart = true;
            }
            else
            {
                m_PanelScrollInfo.m_MovingX = 0.0f;
                m_bScrolling = true;
                CSystem.CoroutineStart(this, _RotationAction(i_bLock));
            }
        }

        //=========================================================================
        // private Method
        //=========================================================================
        private void _SetCameraStatus()
        {
            // Recomputes group scale, camera viewports and dependent markers only when the canvas
            // size or safe area size changed since the last pass.
            float canvas_w = m_UICanvas.sizeDelta.x;
            float canvas_h = m_UICanvas.sizeDelta.y;
            float rate = canvas_w / canvas_h;

            Vector2 safe_area_size = m_SafeArea.GetRect().size;
            if (m_CameraCanvasSize.x != canvas_w || m_CameraCanvasSize.y != canvas_h || m_SafeAreaSize.x != safe_area_size.x || m_SafeAreaSize.y != safe_area_size.y)
            {
                // 現在の解像度に合わせて拡大率を調整
                // カメラのorthographicSize*2が現在のサイズとなるので、1080を基準にheightとwidthからそれぞれ拡大率を計算
                var safe_area_size_rate = m_SafeArea.GetSizeRate();

                var screen_scale = 1.0f;
                // Canvasの高さからこのUIの高さの比較で拡大率を調整
                // （こうしないとCancas側で拡大すると大きさはこのUIなのに枠外のUI(スキルIcon等)だけ拡大しテンドンである）
                var rate_canvas_height = (float)Screen.height;
                // Example at 1920x1080: rate_panel is 1, so screen_scale is 1920 / 2338.56, about
                // 0.821. The whole group shrinks so the reference width fits the screen.
                var rate_panel = PANEL_BASE_HEIGHT / rate_canvas_height;
                screen_scale = Screen.width * rate_panel / PANEL_GROUP_WIDTH_SIZE;

                // セーフエリアの影響を考慮してUI全体の大きさを調整
                if (safe_area_size_rate.x != 1.0f)
                {
                    // A safe area narrower than the screen shrinks the group by the same width
                    // ratio.
                    screen_scale *= safe_area_size_rate.x;
                }
                var rectTransfrom = this.GetComponent<RectTransform>();
                CGameObjCtr.SetRectTransformScale(rectTransfrom, new Vector3(screen_scale, screen_scale, 1.0f));

                m_SafeAreaSize = safe_area_size;
                // Other battle UI placed relative to this group is repositioned after the scale
                // change.
                CBattleUI.m_Instance.m_BtlUiAllAttackButton?.SetPosition();
                CBattleUI.m_Instance.m_BtlUiAllCancelButton?.SetPosition();
                CBattleUI.m_Instance.m_BtlUiTurnSkipButton?.SetPosition();
                CBattleTutorial.m_Instance?.UpdateMarkerPos();

                // ターゲットマーカー位置補正
                if (CUnitManager.m_Instance != null && CUnitManager.m_Instance.m_FrontEnemyUnits != null)
                {
                    // Enemy info UIs re-adjust their positions to the new scale.
                    foreach (CEnemyUnit enemyUnit in CUnitManager.m_Instance.m_FrontEnemyUnits)
                    {
                        CEnemyParam enemyParam = enemyUnit.m_Param as CEnemyParam;
                        if (enemyParam != null)
                        {
                            enemyParam.m_InfoUI.SetAdjustPos();
                        }
                    }
                }
                if (CBattleUI.m_Instance.m_TargetMarker != null)
                {
                    // Both target markers are moved to the currently marked unit under the new
                    // layout.
                    CBattleUI.m_Instance.m_TargetMarker.transform.localPosition =
                        CBattleUI.m_Instance.GetMarkerPosition(CTarget.m_MarkingUnit);
                }
                if (CBattleUI.m_Instance.m_TargetLockMarker != null)
                {
                    CBattleUI.m_Instance.m_TargetLockMarker.transform.localPosition =
                        CBattleUI.m_Instance.GetMarkerPosition(CTarget.m_MarkingUnit);
                }
                CBtlUiTargetSelect.m_Instance?.UpdateMarkerPos();

                // カメラ
                // パネルが切れないように、カメラサイズ（画面で可視化で内範囲）は切れない幅に固定
                // パネルの移動範囲も見える範囲から以上にずれないように制限
                m_CameraCanvasSize.x = canvas_w;
                m_CameraCanvasSize.y = canvas_h;

                // UICanvasのサイズからカメラサイズを決定
                float center_scale = m_OutSideLeftCamera.orthographicSize * rate * 2.0f;
                // orthographicSize * 2 is the visible height in world units, so multiplying by the
                // canvas aspect gives the visible width.
                float side_pos = 0.0f;

                // CenterCameraの有効化部分を調整
                float edge_w = PanelOutSizeW * screen_scale / canvas_w;
                // Centres the viewport in the safe area and trims the scaled edge margin from both
                // sides. With a full safe area and screen_scale 0.821 on a 1920 canvas, edge_w is
                // about 0.0068, giving x about 0.0068 and width about 0.986.
                float center_rect_x = ((1.0f - safe_area_size_rate.x) / 2.0f) + edge_w;
                float center_rect_w = safe_area_size_rate.x - (edge_w * 2.0f);
                m_CenterCamera.rect = new Rect(center_rect_x, 0.0f, center_rect_w, 1.0f);

                // OutSideLeftCameraの有効化部分を調整
                Transform LeftCamTransform = m_OutSideLeftCamera.GetComponent<Transform>();
                // The left camera shares the centre viewport but sits one visible width plus
                // margin to the left, floored to whole units.
                m_OutSideLeftCamera.rect = m_CenterCamera.rect;
                side_pos = -center_scale * m_OutSideLeftCamera.rect.width;
                LeftCamTransform.localPosition = new Vector3(Mathf.Floor(side_pos - (PanelOutSizeW * screen_scale)), 0.0f, 0.0f);

                // OutSideRightCameraの有効化部分を調整
                Transform RightCamTransform = m_OutSideRightCamera.GetComponent<Transform>();
                m_OutSideRightCamera.rect = m_CenterCamera.rect;
                // Reads the left camera's rect width, which was just copied from the centre
                // camera, so both sides mirror each other.
                side_pos = center_scale * m_OutSideLeftCamera.rect.width;
                RightCamTransform.localPosition = new Vector3(Mathf.Floor(side_pos + (PanelOutSizeW * screen_scale)), 0.0f, 0.0f);
            }
        }
        /// <summary>
        /// Applies one horizontal delta. It advances m_CenterPanelStartIndex each time the
        /// accumulated offset passes a full step, then lays out all seven panels. A positive delta
        /// lowers the start index, a negative one raises it. For example, with offset 300 and delta
        /// +100, the offset becomes 400, wraps to 30, and start 0 becomes 6.
        /// </summary>
        private void _UpdatePositionScale(float i_MoveX)
        {
            // A zero delta changes nothing, so layout is skipped.
            if (i_MoveX == 0.0f)
            {
                return;
            }
            m_PanelScrollInfo.m_MovingX += i_MoveX;
            float pos_work = 0.0f;
            while (true)
            {
                // Only the bound in the direction of travel is checked, which keeps the offset
                // strictly between -370 and 370.
                if (i_MoveX > 0.0f)
                {
                    if (m_PanelScrollInfo.m_MovingX < PANEL_SCROLL_SIZE)
                    {
                        break;
                    }
                    m_PanelScrollInfo.m_MovingX -= PANEL_SCROLL_SIZE;
                    if (m_CenterPanelStartIndex == 0)
                    {
                        m_CenterPanelStartIndex = (ALLY_UNIT_COUNT - 1);
                    }
                    else
                    {
                        --m_CenterPanelStartIndex;
                    }
                }
                else
                {
                    if (m_PanelScrollInfo.m_MovingX > -PANEL_SCROLL_SIZE)
                    {
                        break;
                    }
                    m_PanelScrollInfo.m_MovingX += PANEL_SCROLL_SIZE;
                    ++m_CenterPanelStartIndex;
                    m_CenterPanelStartIndex %= ALLY_UNIT_COUNT;
                }
            }
            // Fraction of a step between -1 and 1; negative means the ring is partway toward the
            // left neighbours.
            pos_work = m_PanelScrollInfo.m_MovingX / PANEL_SCROLL_SIZE;
            for (int panelIndex = 0; panelIndex < ALLY_UNIT_COUNT; ++panelIndex)
            {
                int targetInfoIndex             = (m_CenterPanelStartIndex + panelIndex) % 7;
                RectTransform panelTransform    = m_Panel[targetInfoIndex].transform.GetComponent<RectTransform>();
                CanvasGroup panelCanvasGroup    = m_Panel[targetInfoIndex].transform.GetComponent<CanvasGroup>();

                // 通知するX位置を確定
                float pos_work2 = m_PanelInfo[panelIndex].m_PosX;
                // Position is interpolated toward the neighbour slot. For slot 1 at -0.5 the x is
                // 1024 - 0.5 * 370 = 839.
                if (pos_work < 0.0f)
                {
                    pos_work2 += pos_work * m_PanelInfo[panelIndex].m_RegionL;
                }
                else
                {
                    pos_work2 += pos_work * m_PanelInfo[panelIndex].m_RegionR;
                }
                
                // 全体の座標を更新
                CGameObjCtr.SetRectTransformPosition(panelTransform, new Vector3(pos_work2, m_PanelInfo[panelIndex].m_PosY, 0.0f));

                // ScaleとAlpha値
                float scaling = 1.0f;
                float alpha = 1.0f;
                float scToolShow = 1.0f;
                // Slot 0 shrinks toward side style while moving left, and slot 2 while moving
                // right. Slots 3 and 6 grow only when moving toward the front. Slot 1 stays full,
                // and slots 4 and 5 stay at side style. scToolShow is the shortcut icon
                // visibility. For example, slot 3 at -0.5 gets scale 0.9, alpha 0.8 and shortcuts
                // at 0.5.
                if (panelIndex == 0)
                {
                    if (pos_work < 0.0f)
                    {
                        // 移動中で画面外の場合
                        scaling = 1.0f + (0.2f * pos_work);
                        alpha = 1.0f + (0.4f * pos_work);
                        scToolShow = 1.0f + pos_work;
                    }
                }
				else if (panelIndex == 2)
				{
					if (pos_work > 0.0f)
					{
						// 移動中で画面外の場合
						scaling = 1.0f - (0.2f * pos_work);
						alpha = 1.0f - (0.4f * pos_work);
						scToolShow = 1.0f - pos_work;
					}
				}
				else if(panelIndex == 3)
                {
                    // 移動中は端のパネルがマイナス方向に移動する
                    if (pos_work < 0.0f)
                    {
                        scaling = 0.8f - (0.2f * pos_work);
                        alpha = 0.6f - (0.4f * pos_work);
                        scToolShow = -pos_work;
                    }
                    // マイナス方向に少しでも移動すると画面外に見切れるパネルがある為、
                    // そのパネルの影響を受けないようにありえない値にする
                    else
                    {
                        scaling = 0.8f;
                        alpha = 0.6f;
                        scToolShow = 0.0f;
                    }
                }
                else if(panelIndex == 6)
                {
                    // 移動中は端のパネルがプラス方向に移動する
                    if (pos_work > 0.0f)
                    {
                        scaling = 0.8f + (0.2f * pos_work);
                        alpha = 0.6f + (0.4f * pos_work);
                        scToolShow = pos_work;
                    }
                    // プラス方向に少しでも移動すると画面外に見切れるパネルがある為、
                    // そのパネルの影響を受けないようにありえない値にする
                    else
                    {
                        scaling = 0.8f;
                        alpha = 0.6f;
                        scToolShow = 0.0f;
                    }
                }
                else if(panelIndex == 1)
                {
                    scaling = 1.0f;
                    alpha = 1.0f;
                    scToolShow = 1.0f;
                }
                else
                {
                    // 画面外に見切れる可能性のあるパネルの初期値
                    scaling = 0.8f;
                    alpha = 0.6f;
                    scToolShow = 0.0f;
                }

                // 値制限
                if (scaling > 1.0f) scaling = 1.0f;
                else if (scaling < 0.8f) scaling = 0.8f;
                // Keeps values in their rest ranges: scale 0.8 to 1, alpha 0.6 to 1, and shortcut
                // visibility 0 to 1.
                if (alpha > 1.0f) alpha = 1.0f;
                else if (alpha < 0.6f) alpha = 0.6f;
                if (scToolShow > 1.0f) scToolShow = 1.0f;
                else if (scToolShow < 0.0f) scToolShow = 0.0f;

                // 更新
                panelCanvasGroup.alpha = alpha;
                CGameObjCtr.SetRectTransformScale(panelTransform, new Vector3(scaling, scaling, 1.0f));

                // ShortCutSkillIcons のみ特殊処理
                // 外周で活性化
                var shortcut_obj = m_Panel[targetInfoIndex].transform.Find("ShortCutSkillIcons");
                // Shortcut icons accept touches only at exactly full visibility, so they cannot be
                // tapped while a panel is between slots.
                if (shortcut_obj != null)
                {
                    CanvasGroup canvasGroup = null;
                    canvasGroup = shortcut_obj.GetComponent<CanvasGroup>();
                    canvasGroup.alpha = scToolShow;
                    if( canvasGroup.alpha == 1.0f )
                    {
                        canvasGroup.blocksRaycasts = true;
                    }
                    else
                    {
                        canvasGroup.blocksRaycasts = false;
                    }
                }
            }
        }

        /// <summary>
        /// Polls every frame after a press and decides whether it becomes a drag. Touch release or
        /// the end flag abandons it. Once the finger has moved 30 canvas units from the press
        /// point, it either shows the lock notice and stops, or hands over to _RotationAction.
        /// </summary>
        private IEnumerator _CheckRotationStart()
        {
            while (true)
            {
                m_Input.Update();
                if (m_CheckScrollStart_End || m_Input.IsTouchEnd())
                {
                    // 本来のスクロールへ戻る
                    m_CheckScrollStart = false;
                    m_CheckScrollStart_End = false;
                    m_CheckStartCoroutine = null;
                    yield break;
                }

                // Touch x is multiplied by the canvas width, the same conversion used for
                // m_ScrollStartPosX, so the two are comparable.
                float move_pos = m_Input.GetTouchPosition().x * m_CanvasRectTransform.sizeDelta.x;
                if (Mathf.Abs(move_pos - m_ScrollStartPosX) >= 30.0f)
                {
                    // ロック中なら回転ロック通知を出す
					if (m_bPanelLock)
					{
						// With no obstruct count the plain lock swipe plays; otherwise the count
						// is written into the overlay and the obstruct version plays.
						var rot_lock_num = CBattle.m_Instance.m_RotationLockObstructCount;

						if(rot_lock_num == 0)
						{
							m_RotationLock.GetComponent<Animator>().Play("btl_rotation_lock_swipe", 0, 0f);
						}
						else
						{
							var num_text = (m_RotationLock.transform.Find("Base/Txt_Turn_Num").GetComponent<TMPro.TextMeshProUGUI>());
							num_text.text = $"{rot_lock_num}";

							m_RotationLock.GetComponent<Animator>().Play("btl_rotation_swipe_enemy", 0, 0f);
						}
						m_CheckStartCoroutine = null;
						yield break;
					}
					else // 回転
					{
						// Skill shortcuts on every panel are disabled before rotation starts.
						foreach (var rawPanel in m_Panel)
						{
							if (rawPanel == null)
							{
								continue;
							}
							var panel = rawPanel.GetComponent<CBtlUiRotationPanel>();
							if (panel == null)
							{
								continue;
							}
							panel.DisableSkillShortcut();
						}
						break;
					}
                }
                yield return null;
            }
            // スクロール開始判定
            m_PanelScrollInfo.m_OldX = m_Input.GetTouchPosition().x * m_CanvasRectTransform.sizeDelta.x;
            m_PanelScrollInfo.m_MovingX = 0.0f;
            m_bScrolling = true;
            m_CheckScrollStart = false;
            // Drag-started rotations never apply the lock on completion.
            CSystem.CoroutineStart(this, _RotationAction(false));
            m_CheckStartCoroutine = null;
        }
        /// <summary>
        /// Runs one rotation until the ring rests on a slot boundary. It first disables the skill
        /// choice and hero buttons. Each outer pass either plays a scripted order or follows the
        /// finger and then flicks and snaps. Whenever m_bCoroutineRestart is seen after a yield,
        /// the pass is abandoned and the outer loop runs again with the current flags.
        /// </summary>
        private IEnumerator _RotationAction(bool i_bLock)
        {
            if (CBattleUI.m_Instance.m_SkillChoiceWindow != null)
            {
                CBattleUI.m_Instance.m_SkillChoiceWindow.GetComponent<CBtlUiSkillChoice>().DisableButton();
            }
            if (CBattleUI.m_Instance.m_BtlUiHeroSkillButton != null)
            {
                CBattleUI.m_Instance.m_BtlUiHeroSkillButton.DisableHeroBtn(true);
                CBattleUI.m_Instance.m_BtlUiHeroSkillButton.DisableHeroSkillBtn();
            }
            // ループ
            while (true)
            {
                // Cleared at the top of each pass so only requests made during this pass end it.
                m_bCoroutineRestart = false;
                // まずは慣性で移動する量を決定
                if (m_bScrollOrderRestart)
                {
                    // A zero order means the ring is already aligned, so it goes straight to the
                    // end handling.
                    if (m_ScrollOrderMoveX == 0.0f)
                    {
                        break;
                    }
                    //============================================
                    // コマンドでキャラを中央に持ってくる
                    // ============================================
                    float work0 = m_ScrollOrderMoveX;
                    // The tween runs from 0 to the order distance; feeding each frame's position
                    // difference into _UpdatePositionScale applies exactly the ordered distance in
                    // total.
                    float work1 = 0.5f;
                    CCounter.EType work2 = CCounter.EType.Decele;
                    m_PanelScrollMoveX.Set(0.0f);
                    m_PanelScrollMoveX.MoveTime(work0, work1, work2);
                    m_bAutoScrolling = true;
                    while (true)
                    {
                        if (m_PanelScrollMoveX.IsMove() == false)
                        {
                            break;
                        }
                        float old_pos_x = m_PanelScrollMoveX.GetPos();
                        m_PanelScrollMoveX.Update();
                        float new_pos_x = m_PanelScrollMoveX.GetPos();
                        _UpdatePositionScale(new_pos_x - old_pos_x);
                        yield return null;
                        // Restart is checked after the yield so the frame's layout is complete
                        // before switching modes.
                        if (m_bCoroutineRestart)
                        {
                            break;
                        }
                    }
                    // A finished scripted move needs no snap, because PanelScrollOrder made the
                    // distance land on a boundary.
                    if (m_bCoroutineRestart == false)
                    {
                        break;
                    }
                }
                else
                {
                    // ============================================
                    //  手動スクロール
                    // ============================================
                    while (true)
                    {
                        // Manual mode follows the finger until touch release; each frame moves by
                        // the change from the previous touch x.
                        m_Input.Update();
                        if (m_Input.IsTouchEnd())
                        {
                            break;
                        }
                        float move_pos = m_Input.GetTouchPosition().x * m_CanvasRectTransform.sizeDelta.x;
                        float b = move_pos - m_PanelScrollInfo.m_OldX;
                        m_PanelScrollInfo.m_OldX = move_pos;

                        // 次の位置を設定
                        _UpdatePositionScale(b);

                        // 終了チェック
                        yield return null;
                        if (m_bCoroutineRestart)
                        {
                            break;
                        }
                    }
                    if (m_bCoroutineRestart == false)
                    {
                        // ============================================
                        // フリック
                        // ============================================
                        m_bAutoScrolling = true;
                        // After release the move counts as automatic, so taps stay ignored through
                        // the flick and the snap.
                        if (m_Input.IsFlick())
                        {
                            CInput.EDir4 dir = m_Input.GetFlickDir();
                            if (dir == CInput.EDir4.Left || dir == CInput.EDir4.Right)
                            {
                                float speed_x = m_Input.GetFlickSpeed().x;
                                // Flick distance is canvas width times flick speed times 6, played
                                // over 0.75 with deceleration.
                                float work0 = CBattleUI.m_CanvasWidth * speed_x * 6.0f;

                                m_PanelScrollMoveX.Set(0.0f);
                                m_PanelScrollMoveX.MoveTime(work0, 0.75f, CCounter.EType.Decele);
                                while (true)
                                {
                                    if (m_PanelScrollMoveX.IsMove() == false)
                                    {
                                        break;
                                    }
                                    float old_pos_x = m_PanelScrollMoveX.GetPos();
                                    m_PanelScrollMoveX.Update();
                                    float new_pos_x = m_PanelScrollMoveX.GetPos();
                                    _UpdatePositionScale(new_pos_x - old_pos_x);
                                    yield return null;
                                    if (m_bCoroutineRestart)
                                    {
                                        break;
                                    }
                                }
                                if (m_bCoroutineRestart)
                                {
                                    // An interrupted flick restarts the outer loop without
                                    // snapping.
                                    continue;
                                }
                            }
                        }

                        // ============================================
                        // 移動終了するように調整
                        // ============================================
                        // 中心を左に
                        float work1 = m_PanelScrollInfo.m_MovingX;
                        // The snap tween starts at the current partial offset so that position
                        // differences continue smoothly from it.
                        m_PanelScrollMoveX.Set(work1);
                        float work2 = 0.2f;
                        CCounter.EType work3 = CCounter.EType.Decele;
                        // 調整する必要なし
                        if (work1 == 0.0f || work1 == PANEL_SCROLL_SIZE || work1 == -PANEL_SCROLL_SIZE)
                        {
                            // Already aligned, so end immediately without a snap tween.
                            _RotationActionEnd(i_bLock);
                            yield break;
                        }
                        // 戻す
                        else if (work1 > 0.0f && work1 <= (PANEL_SCROLL_SIZE * 0.5f))
                        {
                            // Offsets up to half a step return to 0. For example, 100 goes back,
                            // while 200 is past 185 and advances to 370, and the wrap then shifts
                            // the start index by one.
                            m_PanelScrollMoveX.MoveTime(0.0f, work2, work3);
                        }
                        // 進める
                        else if (work1 > 0.0f)
                        {
                            m_PanelScrollMoveX.MoveTime(PANEL_SCROLL_SIZE, work2, work3);
                        }
                        // 戻す
                        else if (work1 < 0.0f && work1 >= -(PANEL_SCROLL_SIZE * 0.5f))
                        {
                            m_PanelScrollMoveX.MoveTime(0.0f, work2, work3);
                        }
                        // 進める
                        else
                        {
                            m_PanelScrollMoveX.MoveTime(-PANEL_SCROLL_SIZE, work2, work3);
                        }
                        // 更新
                        while (true)
                        {
                            if (m_PanelScrollMoveX.IsMove() == false)
                            {
                                break;
                            }

                            // 次の位置を設定
                            float old_pos_x = m_PanelScrollMoveX.GetPos();
                            m_PanelScrollMoveX.Update();
                            float new_pos_x = m_PanelScrollMoveX.GetPos();
                            _UpdatePositionScale(new_pos_x - old_pos_x);

                            // 終了チェック
                            yield return null;
                            if (m_bCoroutineRestart)
                            {
                                break;
                            }
                        }
                        if (m_bCoroutineRestart == false)
                        {
                            break;
                        }
                    }
                }
            }
            // Reached after a scripted move completes, after a snap completes, or after a zero
            // order.
            _RotationActionEnd(i_bLock);
        }
        /// <summary>
        /// Settles a finished rotation. It re-enables hero buttons and closes the skill choice when
        /// the front changed. If no living ally is in the front three, it orders another scroll and
        /// returns early. Otherwise it marks the front, applies the lock, grays the front on or
        /// off, reserves rotation skills, and shows or hides the skip button.
        /// </summary>
        private void _RotationActionEnd(bool i_bLock)
        {
            // ヒーロースキルボタンの有効化
            CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.EnableHeroBtn();
            CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.EnableHeroSkillBtn();
            // 先頭が変わった場合
            if (CUnitManager.m_Instance.m_TmpFrontTopIdx != m_CenterPanelStartIndex)
            {
                // スキル選択肢を削除する
                m_UICanvas.GetComponent<CBattleUI>().RemoveSkillChoiceWindow();
                CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.Close();
            }
            else if (CBattleUI.m_Instance.m_SkillChoiceWindow != null)
            {
                CBattleUI.m_Instance.m_SkillChoiceWindow.GetComponent<CBtlUiSkillChoice>().EnableButton();
            }
            // パネルのスクロールが終了したので、味方が先頭枠に一人もいない場合
            // 生きている味方ユニットの一番前について、再度パネルのスクロール開始
            bool living_ally_exists_in_front_rotation_area = false;
            var units = CUnitManager.m_Instance.m_AllyUnits;
            // The front three wrap around the ring; for example, start 5 checks units 5, 6 and 0.
            for (int i = m_CenterPanelStartIndex; i < m_CenterPanelStartIndex + 3; i++)
            {
                int unit_index = i % ALLY_UNIT_COUNT;
                var unit = units[unit_index];
                if (unit != null && !unit.m_Param.IsDead())
                {
                    living_ally_exists_in_front_rotation_area = true;
                    break;
                }
            }

            if (living_ally_exists_in_front_rotation_area)
            {
                // ====================================================
                // ターゲット選択待機
                // ====================================================
                CUnitManager.m_Instance.StartRotationUnit(m_CenterPanelStartIndex, false);
                // Only panels in the new front three show the selection frame; all others hide it.
                for (int panelIndex = 0; panelIndex < ALLY_UNIT_COUNT; ++panelIndex)
                {
                    bool flag = panelIndex == (m_CenterPanelStartIndex + 0) % ALLY_UNIT_COUNT
                                || panelIndex == (m_CenterPanelStartIndex + 1) % ALLY_UNIT_COUNT
                                || panelIndex == (m_CenterPanelStartIndex + 2) % ALLY_UNIT_COUNT;
                    // 先頭枠は選択枠エフェクトの表示
                    var selectEffectObj = m_Panel[panelIndex].transform.Find("EffectFrontSelect");
                    if (selectEffectObj != null)
                    {
                        selectEffectObj.gameObject.SetActive(flag);
                        var select_animator = m_Panel[panelIndex].transform.Find("EffectFrontSelect").GetComponent<Animator>();
                        select_animator.enabled = true;
                        // 選択状態の場合のみ表示
                        if (flag)
                        {
                            select_animator.Play("EffectFrontSelect_select_idle", 0, 0f);
                        }
                    }
                }
            }
            else
            {
                // ====================================================
                // 先頭3つ以外から、一番前のユニットを探す
                // ====================================================
                int found_index = -1;
                // Alternates ahead (slots 3, 4, 5, 6) and behind (start -1, -2, -3). For example,
                // start 2 checks 5, 1, 6, 0, and the last three entries repeat earlier ones. If
                // nothing is alive, found_index is left at the last entry checked.
                int[] check_dir_order = new int[] {
                    (m_CenterPanelStartIndex + 3 + 0) % ALLY_UNIT_COUNT, (m_CenterPanelStartIndex - 1 + ALLY_UNIT_COUNT) % ALLY_UNIT_COUNT,
                    (m_CenterPanelStartIndex + 3 + 1) % ALLY_UNIT_COUNT, (m_CenterPanelStartIndex - 2 + ALLY_UNIT_COUNT) % ALLY_UNIT_COUNT,
                    (m_CenterPanelStartIndex + 3 + 2) % ALLY_UNIT_COUNT, (m_CenterPanelStartIndex - 3 + ALLY_UNIT_COUNT) % ALLY_UNIT_COUNT,
                    (m_CenterPanelStartIndex + 3 + 3) % ALLY_UNIT_COUNT,
                };
                for (int idx = 0; idx < check_dir_order.Length; idx++)
                {
                    found_index = check_dir_order[idx];
                    var unit = units[found_index];
                    if (unit != null && !unit.m_Param.IsDead())
                    {
                        // A unit found ahead (even position) is placed in slot 2 rather than slot
                        // 0, so the ring turns less. For example, found 5 gives start 3, with
                        // front 3, 4, 5. A unit found behind becomes the start itself.
                        var order_parity = idx % 2;
                        if (order_parity == 0)
                        {
                            // 前方向で見つかった場合は回転し過ぎないように見えるindexに合わせる
                            found_index = (found_index + 7 - 2) % 7;
                        }
                        break;
                    }
                }

                // ====================================================
                // 戦闘不能ユニットを強制的に先頭へ
                // ====================================================
                m_bScrollOrderRestart       = false;
                // Scroll flags are cleared so the PanelScrollOrder below starts a fresh coroutine
                // instead of flagging a restart on this one.
                m_bForceScrolling = false;
                m_bScrolling = false;
                m_bAutoScrolling = false;
                m_PanelScrollInfo.m_MovingX = 0.0f;        // 中途半端な端数を取り除く

                CUnitManager.m_Instance.StartRotationUnit(found_index, false);
                // The lock and reserve choices are carried into the new order. The remaining
                // end-of-scroll steps run when that order finishes and this method is called
                // again.
                PanelScrollOrder(found_index, true, i_bLock, m_bReserveSkill);
                return;
            }
            // ====================================================
            // スクロール終了
            // ====================================================
            m_bScrollOrderRestart       = false;
            // Normal finish: all scroll state returns to idle before the lock and front-row
            // updates.
            m_bScrolling = false;
            m_bAutoScrolling = false;
            m_PanelScrollInfo.m_MovingX = 0.0f;
            if (i_bLock)
            {
                SetRotationLock();
            }

            // Counts living allies in the front three and how many of them cannot choose an
            // action. The skip button appears only when every one of them is unselectable. At
            // least one is living here, so the count is never 0.
            int dead_num = 0;
            int ally_in_rotation_panel_count = 0;
            // 全員の行動が出来ない状態なら スキップボタンを表示し、全員のグレイを解除しない
            for (int i = m_CenterPanelStartIndex; i < m_CenterPanelStartIndex + 3; i++)
            {
                int unit_index = i % ALLY_UNIT_COUNT;
                var unit = units[unit_index];
                if (unit is CAllyUnit allyUnit && !allyUnit.m_Param.IsDead())
                {
                    ++ally_in_rotation_panel_count;

                    if (allyUnit.IsActUnselectable())
                    {
                        ++dead_num;
                    }
                	else
                    {
                        // Only living allies that can still act lose their gray overlay.
                        allyUnit.m_RotationPanel.GrayOff();
					}
                }
            }

            if (m_bReserveSkill)
            {
                CUnitManager.m_Instance.ReserveRotationSkill();
            }

            if (dead_num == ally_in_rotation_panel_count)
            {
                CBattleUI.m_Instance.ShowTurnSkipButton();
            }
            else
            {
                CBattleUI.m_Instance.HiddenTurnSkipButton();
            }
            // Completion sound, played once per finished rotation.
            CSound.PlaySE(20000);
            m_bForceScrolling = false;
            // Reserve goes back to its default for the next rotation; the force flag is cleared as
            // well.
            m_bReserveSkill = true;
        }
        /// <summary>
        /// Tap handler with three modes: picking an ally target, acting while a skill choice window
        /// is open, and the normal front-row tap. Taps are ignored while any scroll is running.
        /// </summary>
        private void _OnClick(CButton i_Btn)
        {
            if (m_ClickInvalid)
            {
                return;
            }
            if (m_bAutoScrolling || m_bScrolling || m_bForceScrolling)
            {
                return;
            }

            var uiBattle = m_UICanvas.GetComponent<CBattleUI>();

            // Button keys are unit indices written as strings when the buttons were registered.
            int unit_index = int.Parse(i_Btn.m_Key);
            CAllyUnit unit = CUnitManager.m_Instance.m_AllyUnits[unit_index] as CAllyUnit;
            if (unit == null)
            {
                return;
            }
            // 敵ターゲット用
            if (CBattleUI.m_Instance.m_TargetSelectWindow)
            {
                // While the player info screen is open, taps on targets are ignored.
                if (CScene.IsExist("BtlPlayerInfoTask")) return;

                if (unit.m_Param.IsDead())
                {
                    return;
                }
                // Only single-ally selection modes accept a panel tap as the target.
                if(CBtlUiTargetSelect.m_Instance.GetNowSelectMode() == CBtlUiTargetSelect.SelectMode.SingleAllyFront
                    || CBtlUiTargetSelect.m_Instance.GetNowSelectMode() == CBtlUiTargetSelect.SelectMode.SingleAllyBack
                    || CBtlUiTargetSelect.m_Instance.GetNowSelectMode() == CBtlUiTargetSelect.SelectMode.SingleAllyAndEnemy)
                {
                    CBtlUiTargetSelect.m_Instance.SetTarget(unit);
                    CSound.PlaySE(10002);
                }
            }
            // スキル選択肢が表示されているとき
            else if (uiBattle.m_bOpenSkillChoice)
            {
                // 選択したパネルが一番前以外か 戦闘不能だった場合は選択肢を削除する
                if (!CUnitManager.m_Instance.GetTmpFrontUnit().Contains(unit)
                    || unit.m_Param.IsDead())
                {
                    // A tap on a non-front or dead panel closes the window, and nothing is
                    // reserved.
                    CBattleUI.m_Instance.RemoveSkillChoiceWindow();
                    CSound.PlaySE(10001);
                    return;
                }
                // 同じパネルをクリックされたらスキルの通常攻撃を予約する
                else if (unit == uiBattle.m_SkillChoiceWindow.GetComponent<CBtlUiSkillChoice>().m_Unit)
                {
                    // Tapping the unit that owns the open window reserves a normal attack, unless
                    // that unit cannot act, then closes the window.
                    if (!unit.IsActUnselectable())
                    {
                        unit.ReserveNormalAttack(false, true);
                        CSound.PlaySE(10002);
                    }
                    else
                    {
                        CSound.PlaySE(10001);
                    }
                    CBattleUI.m_Instance.RemoveSkillChoiceWindow();
                    return;
                }
                else
                {
                    // 違うパネルだった場合はそのパネルのスキル選択肢を開く。
                    if (unit.m_ReserveCmds.Count == 0 || unit.m_StatusEffectMgr.IsActInterceptState("abnml_57"))
					{
                        // Another front unit gets its own window only if it has nothing reserved
                        // or is in the "abnml_57" state; OpenSkillChoiceWindow closes the current
                        // one first.
                        StartCoroutine(OpenSkillChoiceWindow(m_Panel[unit_index].transform, m_CenterCamera, unit));

                        CSound.PlaySE(10004);
                    }
                    else
                    {
                        CBattleUI.m_Instance.RemoveSkillChoiceWindow();
                        CSound.PlaySE(10001);
                    }
                    return;
                }
            }
            else
            {
                // ユニットが戦闘不能なら何もせずに終了
                if (unit.m_Param.IsDead())
                {
                    // Normal mode accepts only living front-row units during the player's command
                    // phase.
                    return;
                }
                // 一番前以外のパネルがクリックされたらパネルスクロール中とみなし処理しない
                if (!CUnitManager.m_Instance.GetTmpFrontUnit().Contains(unit))
                {
                    return;
                }
                // プレイヤーのターンじゃなければそもそもスキル選択肢の生成自体を行わないようにする(それ以外の地点で編成扱わせないように)
                if (!(CBattle.m_Instance.m_PvESequence.m_State is PlayerCommandState))
                {
                    return;
                }

                // 入力を受け付けようとした時にオートと同時に来た場合は先に、検知完了のコールをする
                if (m_CheckStartCoroutine != null)
					m_CheckScrollStart_End = true;

				// A pending drag check has just been told to stop, so a tap that is also a short
				// press does not start a scroll.
				if (CScene.IsExist("BtlPlayerInfoTask")) return;

                CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.Close();

                // 行動予約してないか、AbnormalState "Skill Selection oppertune" にあれば パネルに対応して、スキル選択肢生成を開く
                if ((unit.m_ReserveCmds.Count == 0 || unit.m_StatusEffectMgr.IsActInterceptState("abnml_57")))
				{
                    StartCoroutine(OpenSkillChoiceWindow(m_Panel[unit_index].transform, m_CenterCamera, unit));

                    CSound.PlaySE(10004);
                }
                else// それ以外なら前のスクロールの行動予約をキャンセルする
                {
                    // Tapping a front unit that already has reserves cancels them instead of
                    // opening a window.
                    unit.CancelReservedAction();
                    CSound.PlaySE(10001);
                }
            }


            // Reached from the target-select path and from the normal path; paths that return
            // early play no animation.
            Animator click_animator = m_Panel[unit_index].GetComponent<Animator>();

            click_animator.enabled = true;

            click_animator.Play("click_Panel", 0, 0.0f);

            Animator select_animator = m_Panel[unit_index].transform.Find("EffectFrontSelect").GetComponent<Animator>();
            select_animator.gameObject.SetActive(true);
            select_animator.enabled = true;
            select_animator.Play("EffectFrontSelect_click", 0, 0.0f);
            // チュートリアルステップ進行の為のコールバック
            CBattleTutorial.m_Instance.m_PanelClickCB?.Invoke();
            // The tutorial callback fires once and is then cleared.
            CBattleTutorial.m_Instance.m_PanelClickCB = null;
        }
        /// <summary>
        /// Double tap on a living, selectable front unit during the player's command phase commits
        /// a normal attack. With a choice window open it only reserves when nothing is reserved,
        /// then closes the window. Otherwise it also skips hero and support skill effects.
        /// </summary>
        private void _OnDoubleClick(CButton i_Btn)
        {
            if (m_DoubleClickInvalid)
            {
                return;
            }
            int unit_index = int.Parse(i_Btn.m_Key);
            CAllyUnit unit = CUnitManager.m_Instance.m_AllyUnits[unit_index] as CAllyUnit;
            if(unit == null)
            {
                return;
            }

            if (unit.m_Param.IsDead())
            {
                return;
            }

            // 一番前以外のパネルがクリックされたらパネルスクロール中とみなし処理しない
            if (!CUnitManager.m_Instance.GetTmpFrontUnit().Contains(unit))
            {
                return;
            }

            // プレイヤーのターンじゃなければそもそもスキル選択肢の生成自体を行わないようにする(それ以外の地点で編成扱わせないように)
            if (!(CBattle.m_Instance.m_PvESequence.m_State is PlayerCommandState))
            {
                return;
            }

            // ターゲット選択中ならスキルチョイス・通常攻撃確定動作不可
            if (CBattleUI.m_Instance.m_TargetSelectWindow)
            {
                return;
            }

            // 行動選択不能なパネル
            if (unit.IsActUnselectable())
            {
                return;
            }

            if (m_bAutoScrolling || m_bScrolling || m_bForceScrolling)
            {
                return;
            }

            // 実行中のパネル停止系コルーチンがあれば　スクロール操作値を有効化
            if (m_CheckStartCoroutine != null)
                m_CheckScrollStart_End = true;


            // スキル選択肢表示中は 早送り 発生しない
            if (m_UICanvas.GetComponent<CBattleUI>().m_bOpenSkillChoice)
            {
				// With nothing reserved, a normal attack is reserved; either way the window
				// closes.
				if (unit.m_ReserveCmds.Count == 0)
				{
					unit.ReserveNormalAttack(false, true);

					// スキルチョイスを非表示
					CBattleUI.m_Instance.RemoveSkillChoiceWindow();

					CSound.PlaySE(10001);

					return;
				}

				// スキルチョイスを非表示
				CBattleUI.m_Instance.RemoveSkillChoiceWindow();

				CSound.PlaySE(10001);

				return;
			}
            // 早送りが発生しないならキャンセル
            if (!CBattle.m_Instance.m_Action.SkipHeroSkillEffect())
            {
                // If no hero skill effect could be skipped, the double tap changes nothing.
                return;
            }

            CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.Close();
			// Existing reserves are dropped so the normal attack replaces them.
			unit.CancelReservedAction();

			unit.ReserveNormalAttack(false, true);

            Animator animator = m_Panel[unit_index].GetComponent<Animator>();

            animator.enabled = true;

            animator.Play("click_Panel", 0, 0.0f);

            // Support skill effects are skipped after the attack is reserved.
            CBattle.m_Instance.m_Action.SkipSupportSkillEffect();

            CSound.PlaySE(10002);
        }



        /// <summary>
        /// Long press opens the player info task for this unit when idle, during the command phase
        /// and with no choice window open. It also stops any pending drag check.
        /// </summary>
        private void _OnLongPress(CButton i_Btn)
        {
            if (m_LongPressInvalid)
            {
                return;
            }
            if (m_bAutoScrolling || m_bScrolling || m_bForceScrolling)
            {
                return;
            }

            // パネル情報表示UI表示中は反応しない
            if (CScene.IsExist("BtlPlayerInfoTask"))
            {
                return;
            }

            int unit_index = int.Parse(i_Btn.m_Key);
            var unit_res = CUnitManager.m_Instance.m_AllyUnits[unit_index] as CAllyUnit;
            if (unit_res == null)
            {
                return;
            }

            // スキル選択肢他、操作種別選択中は表示しない
            if (CBattleUI.m_Instance.m_bOpenSkillChoice)
            {
                return;
            }
            if (!(CBattle.m_Instance.m_PvESequence.m_State is PlayerCommandState))
            {
                return;
            }

            CBattleUI.m_Instance.m_BtlUiHeroSkillButton?.Close();
            CScene.AddTask("BtlPlayerInfoTask");

            // Lists allies starting from the pressed unit and wrapping around, skipping nulls. For
            // example, pressing 5 with seven slots gives 5, 6, 0, 1, 2, 3, 4. The captured
            // unit_index advances unit_num times and so ends at its starting value, giving the
            // same order on every call.
            CBtlPlayerInfo.m_SetUnitCallBack = () => 
            {
                var ret_units = new List<AbstractUnit>();
                var unit_num = CUnitManager.m_Instance.m_AllyUnits.Count;

                for (int i = 0; i < unit_num; ++i)
                {
					var _Unit = CUnitManager.m_Instance.m_AllyUnits[unit_index];
					if (_Unit != null)
                    {
						ret_units.Add(_Unit);
					}
                    ++unit_index;
                    unit_index %= unit_num;
                }

                return ret_units;
            };

            // Stopping the check keeps a press that became a long press from turning into a drag.
            if (m_CheckStartCoroutine != null)
            {
                CSystem.CoroutineStop(this, m_CheckStartCoroutine);
                m_CheckStartCoroutine = null;
            }

            CSound.PlaySE(10004);


        }
        /// <summary>
        /// Press handler that begins scroll detection. It does nothing while a target select screen
        /// exists, outside the command phase, or during a forced scroll. When locked, it only
        /// starts the check, which then shows the lock notice. When unlocked during an automatic
        /// move, it grabs the ring by reseeding the touch x and restarting the coroutine into
        /// manual mode.
        /// </summary>
        private void _OnPress(CButton i_Btn, PointerEventData i_EventData)
        {
            if (m_PressInvalid)
            {
                return;
            }
            var uiBattle = m_UICanvas.GetComponent<CBattleUI>();
            // 敵ターゲット用
            if (CBtlUiTargetSelect.m_Instance != null)
            {
                return;
            }

            if (!(CBattle.m_Instance.m_PvESequence.m_State is PlayerCommandState))
            {
                return;
            }

            if (m_bForceScrolling == false)
            {
                if (m_bPanelLock)
                {
                    if (m_bScrolling == false)
                    {
                        // スクロール開始位置を記憶
                        m_ScrollStartPosX = m_Input.GetTouchPosition().x * m_CanvasRectTransform.sizeDelta.x;
                        // 移動開始チェック
                        m_CheckScrollStart = true;
                        m_CheckStartCoroutine = CSystem.CoroutineStart(this, _CheckRotationStart());
                    }
                }
                else
                {
                    // Clearing the order flag makes the restarted pass follow the finger instead
                    // of resuming the order.
                    m_bScrollOrderRestart = false;
                    if (m_bScrolling)
                    {
                        m_PanelScrollInfo.m_OldX = m_Input.GetTouchPosition().x * m_CanvasRectTransform.sizeDelta.x;
                        m_bCoroutineRestart = true;
                    }
                    else
                    {
                        // スクロール開始位置を記憶
                        m_ScrollStartPosX = m_Input.GetTouchPosition().x * m_CanvasRectTransform.sizeDelta.x;
                        // 移動開始チェック
                        m_CheckScrollStart = true;
                        m_CheckStartCoroutine = CSystem.CoroutineStart(this, _CheckRotationStart());
                    }
                }
            }
        }

        //----------------------------------------------------------------
        /// <summary>
        /// 指定UnitPanelのスクリーン座標を渡す
        /// </summary>
        /// <param name="i_PanelIndex">パネルのインデックス</param>
        /// <returns>スクリーン座標</returns>
        //----------------------------------------------------------------
        public Vector3 GetScreenSpacePoint(int i_PanelIndex)
        {

            // Converts the panel's world position through the centre camera relative to the battle
            // canvas rect.
            return CCamera.ConvertWorldSpaceToScreenSpacePoint(m_CenterCamera, m_Panel[i_PanelIndex].transform.position, CBattleUI.m_CanvasRectTransform, null);
        }

        /// <summary>
        /// Loads the rotation illustration for each occupied ally slot, waits for all loads,
        /// assigns the sprites, then releases the load handles.
        /// </summary>
        private IEnumerator SetCharacterIcon()
        {
            var icon_resources = new ResourceAsync[ALLY_UNIT_COUNT];
            for (int i = 0; i < ALLY_UNIT_COUNT; ++i)
            {
                // Unity's bool conversion skips panels without a RectTransform.
                if (m_Panel[i].GetComponent<RectTransform>() == false)
                {
                    continue;
                }
				if (CUnitManager.m_Instance.m_AllyUnits[i] is not CAllyUnit unit)
				{
					continue;
				}

				var path = Galvarex.Game.CGameWork.GetCharaIllustFileName(Galvarex.Game.CGameDefine.EIllust.Rotaition, unit.m_Unit.m_Character);
				// Units sharing an illustration path reuse one load handle instead of loading
				// again.
				var same_idx = System.Array.FindIndex(icon_resources, x => x != null && x.m_FileName == path);

				// 同じ対象別途で読み込んで居たらそのResourceを使う
				if (same_idx >= 0)
				{
					icon_resources[i] = icon_resources[same_idx];
				}
				else // 読み込んでない場合はあたらしく生成
				{
					icon_resources[i] = CResource.LoadAsync(path, EAssetBundleType.UI_Charcter_Icon);
				}
			}
            yield return new WaitWhile(() =>
            {
                foreach (var icon_r in icon_resources)
                {
                    if (icon_r != null && icon_r.IsDone() == false)
                    {
                        return true;
                    }
                }
                return false;
            });
            for (int i = 0; i < ALLY_UNIT_COUNT; ++i)
            {
                if (m_Panel[i].GetComponent<RectTransform>() == false)
                {
                    continue;
                }
				if (CUnitManager.m_Instance.m_AllyUnits[i] is not CAllyUnit unit)
				{
					continue;
				}

				// A sprite is created per slot, even when the handle is shared.
				var sprite = icon_resources[i].CreateSprite();
                var icon_img = m_Panel[i].transform.Find("CharacterImage").GetComponent<UnityEngine.UI.Image>();
                icon_img.sprite = sprite;

			}
            // いらないバンドルを解除
            foreach (var icon_res in icon_resources)
            {
                // Handles are released after every sprite has been created; empty slots hold null
                // and are skipped.
                icon_res?.ClearReferences();
            }
            icon_resources = null;
        }

        //----------------------------------------------------------------
        /// <summary>
        /// パネルを隠す
        /// </summary>
        //----------------------------------------------------------------
        public void Hidden()
        {
            // Only the canvas is disabled; Update keeps running and scrolls can still continue.
            m_CanvasObj.GetComponent<Canvas>().enabled = false;
        }
        //----------------------------------------------------------------
        /// <summary>
        /// パネルを表示する
        /// </summary>
        //----------------------------------------------------------------
        public void Show()
        {
            m_CanvasObj.GetComponent<Canvas>().enabled = true;
        }

        /// <summary>
        /// Sets the lock flag, shows the overlay and plays a sound. The entry animation depends on
        /// whether an obstruct count is active, in which case the count is written into the
        /// overlay.
        /// </summary>
        public void SetRotationLock()
        {
            m_bPanelLock = true;
            m_RotationLock.SetActive(true);

            CSound.PlaySE(20001);
            // 個数count数分け
            var rot_lock_num = CBattle.m_Instance.m_RotationLockObstructCount;
            if (rot_lock_num == 0) // 自分だけの場合
            {
                m_RotationLock.GetComponent<Animator>().Play("btl_rotation_lock_in_normal", 0, 0f);
            }
            else
            {
				var num_text = m_RotationLock.transform.Find("Base/Txt_Turn_Num").GetComponent<TMPro.TextMeshProUGUI>();
				num_text.text = $"{rot_lock_num}";

				m_RotationLock.GetComponent<Animator>().Play("btl_rotation_lock_in", 0, 0f);
			}
		}

        /// <summary>
        /// The lock stays when three or fewer ally entries are non-null; the count includes dead
        /// units, because only null is filtered.
        /// </summary>
        public void DelRotationLock()
        {
            var units = CUnitManager.m_Instance.m_AllyUnits;
            var alive_units = units.Where(x => x != null);
            var alive_units_num = alive_units.Count();
            if(alive_units_num <= 3)
            {
                return;
            }

            m_bPanelLock = false;
			m_RotationLock.SetActive(false);
		}

		public void HiddenRotationLockUI()
		{
            // Hides the overlay only; m_bPanelLock is unchanged, so drags remain blocked.
            m_RotationLock.SetActive(false);
		}

        //----------------------------------------------------------------
        //! パネルを開いてスキル選択肢を表示する
        /*!
         * @param i_PanelTransform　対象パネル
         * @param i_RotationCamera　ローテーション用のカメラ
         * @param i_Unit　　対象のユニット
         */
         //----------------------------------------------------------------
        public IEnumerator OpenSkillChoiceWindow(Transform i_PanelTransform, Camera i_RotationCamera, AbstractUnit i_Unit)
        {
            // An open window is closed first, and creation waits until the UI reports it closed,
            // so two windows never overlap.
            var uiBattle = m_UICanvas.GetComponent<CBattleUI>();

            //      選択ウィンドウ表示中なら一旦消してから作る
            if (uiBattle.m_bOpenSkillChoice)
            {
                uiBattle.RemoveSkillChoiceWindow();
                yield return new WaitWhile(() =>
                {
                    return uiBattle.m_bOpenSkillChoice;
                });
            }

            uiBattle.CreateSkillChoiceWindow(i_PanelTransform, i_RotationCamera, i_Unit);
        }

        public void SetCameraDepthDefault()
        {
            // Restores the depth captured in Start.
            m_CenterCamera.depth = m_DefaultCenterCameraDepth;
        }
        public void SetCameraDepth( float i_Depth )
        {
            m_CenterCamera.depth = i_Depth;
        }

        //----------------------------------------------------------------
        /// <summary>
        /// m_CenterCameraの視点からWorldPositionをScreenPositionに変換
        /// </summary>
        /// <param name="i_Position">worldPosition</param>
        /// <returns></returns>
        //----------------------------------------------------------------
        public Vector3 WorldToScreenPoint( Vector3 i_Position )
        {
            // Screen point as seen by the centre camera, the same camera the panels are drawn
            // with.
            return RectTransformUtility.WorldToScreenPoint(m_CenterCamera, i_Position);
        }

        //----------------------------------------------------------------
        /// <summary>
        /// パネルオブジェクトを有効化する
        /// </summary>
        //----------------------------------------------------------------
        public void EnableBtn()
        {
            // Switches touch for all registered panel buttons at once.
            m_BtnCtr.EnableTouch(true);
        }
        public void EnableBtn(GameObject i_Obj)
        {
            // Objects that are not registered buttons are ignored.
            CButton btn = m_BtnCtr.GetButton(i_Obj);
            if (btn == null)
            {
                return;
            }
            btn.Enable(true);
        }

        //----------------------------------------------------------------
        /// <summary>
        /// パネルオブジェクトを無効化する
        /// </summary>
        //----------------------------------------------------------------
        public void DisableBtn()
        {
            // Blocks touch for every panel button; individual buttons keep their own enabled
            // state.
            m_BtnCtr.EnableTouch(false);
        }
        public void DisableBtn(GameObject i_Obj)
        {
            // Objects that are not registered buttons are ignored.
            CButton btn = m_BtnCtr.GetButton(i_Obj);
            if (btn == null)
            {
                return;
            }
            btn.Enable(false);
        }
    }
}
