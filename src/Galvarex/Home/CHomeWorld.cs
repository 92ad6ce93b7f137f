/*
 * Runs the world map screen inside the home mode: it shows one quest world's map, its stage icons
 * and the roads between them, and lets the player drag and zoom across it. SceneSettingInit or
 * SceneSetting registers a change to the WorldMap mode together with a coroutine. That coroutine
 * refreshes the quest list, picks the first open world of the current quest group and fetches that
 * world's map-change conditions. Start then builds the map, picks the map variant, background
 * music and opening sequence, and creates roads and buttons. Update first advances the opening
 * state machine (first story, first effect, stage appear animation or a plain fade-in), and only
 * once that reaches End does it drive the camera, buttons, symbols and canvas order. The static
 * retry flag and the singleton instance carry state between the static entry points and the scene
 * object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obdanor.Feature;
using UnityEngine;
using Galvarex.Game;
using Galvarex.MD;
using SelbeDex;
using UnityEngine.UI;
using Galvarex.Adv;
using UnityEngine.SceneManagement;
using System.Linq;
using Galvarex.Network;
using TMPro;
using UnityEngine.EventSystems;

namespace Galvarex.Home {
	/// <summary>
	/// Singleton component for the world map screen; the static wrappers forward to m_Instance and
	/// do nothing when no instance exists.
	/// </summary>
	public class CHomeWorld : CAssetBundleCollectorMonoBehaviour {
		/// <summary>
		/// Set by the first instance in Awake and cleared in OnDestroy only while it still points
		/// at that instance, so a duplicate that destroys itself does not wipe the live reference.
		/// </summary>
		public static CHomeWorld m_Instance;

		[SerializeField] private Transform m_MapCanvasTrans;
		[SerializeField] private Transform m_MapRootTrans;
		[SerializeField] private Transform m_StageRoadTrans;
		[SerializeField] private Transform m_StageSymbolTrans;
		[SerializeField] private Transform m_UiCanvasTrans;
		[SerializeField] private Transform m_UiSafeArea;
		[SerializeField] private Transform m_InfoCanvasTrans;
		[SerializeField] private Transform m_InfoSafeArea;
		[SerializeField] private Canvas m_InfoCanvas;

		/* プレハブ */
		private GameObject m_MapObj;
		/// <summary>
		/// Owns the stage icons and the stage-info panel; created in Start, so Update and the
		/// camera helpers rely on Start having run first.
		/// </summary>
		private CHomeWorldStageSymbol m_StageSymbol;

		/* こっちはデータ */
		private DQuestWorldData m_WorldData;

		/* こっちは状態管理 */
		private List<CHomeWorldStageRoad>	m_StageRoad = new();
		/// <summary>
		/// Chosen in Start: Tutorial when CheckWorldTutorial started a tutorial coroutine,
		/// otherwise Main; only Main has work in Update.
		/// </summary>
		private Seq m_Seq;
		/// <summary>
		/// Set by the tutorial coroutines; while it is true _CameraProcessOK returns false, so the
		/// map cannot be dragged or zoomed.
		/// </summary>
		private bool m_bTutorialPlaying;
		/// <summary>
		/// Keeps Update idle until the Start coroutine has finished, including its wait for the
		/// mode coroutine when a quest detail is reopened.
		/// </summary>
		private bool m_Inited;
		/// <summary>
		/// True when the quest just left was a free-type quest and this is not a retry; Start
		/// reopens that stage's quest detail and StartMoveCamera centers on it.
		/// </summary>
		private bool m_bPrevFreeQuest;

		/* ワールドマップ用、再挑戦時の特別フラグ */
		private static	bool	m_bBtlRetry;

		/* マップ上の動作支配 */
		private CRectOperation m_RectOpe = new();
		/// <summary>
		/// Lower bound for the zoom that makes the map cover the canvas; the computed value is
		/// raised to this if smaller.
		/// </summary>
		private const float SCALE_MIN = 0.75f;
		/// <summary>
		/// Upper zoom limit handed to m_RectOpe as the maximum scale.
		/// </summary>
		private const float SCALE_MAX = 1.75f;
		private RectTransform	m_MapRootRT;
		/// <summary>
		/// Last scale written to the map root, so localScale is only rewritten when the scale
		/// changes.
		/// </summary>
		private float			m_PrevScale;
		/// <summary>
		/// Anchored position of the map root at CameraInit; each frame the m_RectOpe offset is
		/// added to it rather than accumulated.
		/// </summary>
		private Vector2			m_StartPos;
		/// <summary>
		/// Size of the Quest_Bg image, read in CameraInit and used both for the zoom limit and for
		/// converting map coordinates to camera offsets.
		/// </summary>
		private Vector2			m_MapSize;

		/* カメラ移動にかかるデフォ時間 */
		private const int AppearWaitTime = 45;
		/// <summary>
		/// AppearWaitTime is counted in Update calls; AppearCameraMoveTime is the time argument for
		/// each camera move between appearing stages.
		/// </summary>
		private const int AppearCameraMoveTime = 20;

		/* stage初回演出関係 */
		private List<CStageAppearWork>	m_StageAppearWork = new();
		/// <summary>
		/// Index of the stage currently being animated; m_NowStageWork reads the list at this index
		/// without a bounds check, so it is only valid while it is below the list count.
		/// </summary>
		private int m_StageAppearIndex;
		private int m_AppearWait;
		/// <summary>
		/// Sub-state of the stage appear animation, advanced by StageAppearUpdate.
		/// </summary>
		private AppearSeq m_AppearSeq;

		/// <summary>
		/// Opening state machine driven by UpdateTrans; its first value is set in CheckFirstTrans.
		/// </summary>
		private TransSeq m_TransSeq;
		/// <summary>
		/// First-visit world flag that FirstEffectCroutine sets once the effect has played; chosen
		/// in CheckFirstTrans together with the map variant.
		/// </summary>
		private CQuestList.WorldFlag m_FirstFlag;
		/// <summary>
		/// True when the world has a first story script and its FirstTransADV flag is not yet set.
		/// </summary>
		private bool m_bFirstAdv;
		private bool m_bFirstEff;
		/// <summary>
		/// True when the loaded effect uses its own prefab; this shortens the effect wait from 10
		/// to 5 seconds.
		/// </summary>
		private bool m_bFirstEff_Event;
		private RenderTexture m_RenderTex;
		private GameObject m_EffObj;
		/// <summary>
		/// Background music name chosen with the map variant in CheckFirstTrans and played by
		/// _PlayBgm and FirstEffectCroutine.
		/// </summary>
		private string m_PlayBgm;
		/// <summary>
		/// Update counter for the short delay of the Normal opening state.
		/// </summary>
		private int m_Wait;
		/// <summary>
		/// Number of stages queued for the appear animation; any value above zero sends the opening
		/// into Appear_Start.
		/// </summary>
		private int m_AppearCount;

		private CButtonCtr m_BtnCtr = new();
		/// <summary>
		/// Button keys registered with m_BtnCtr and matched in _PushButton.
		/// </summary>
		private const string BackBtnKey = "BackBtnKey";
		private const string EventTopBtnKey = "EventTopBtnKey";
		private GameObject m_BackBtnObj;
		private Transform m_EventInfoTrans;

		/// <summary>
		/// A second instance destroys only this component and returns, leaving the first instance
		/// in charge.
		/// </summary>
		private void Awake() {
			if (m_Instance != null) {
				Destroy(this);
				return;
			}
			m_Instance = this;
		}

		// 派生先で破棄時に処理を行いたい場合はOnDestroyするとよい
		private void OnDestroy() {
			base.OnDestroy();

			if (m_Instance == this) {
				m_Instance = null;
			}
		}

		/// <summary>
		/// Entry used with CHomeMode.Initialize; it is the only entry that can set the retry flag,
		/// while SceneSetting always clears it and uses SetNextMode.
		/// </summary>
		public static	void	SceneSettingInit(bool i_bBtlRetry, bool i_bQuestIdDel) {
			m_bBtlRetry = i_bBtlRetry;
			// Clearing the quest ID also makes Start skip the free-quest check, because that check
			// needs a non-empty quest ID.
			if (i_bQuestIdDel) {
				CGameWork.m_BattleData.m_QuestID = "";
				CGameWork.m_BattleData.m_BtlID = "";
			}
			CHomeMode.Initialize(CHomeMode.EMode.WorldMap, new CHomeMode.ModeChangeCallBack_Coroutine(StartCoroutine), 40);
		}
		public static	void	SceneSetting(bool i_bQuestIdDel) {
			m_bBtlRetry = false;
			if (i_bQuestIdDel) {
				CGameWork.m_BattleData.m_QuestID = "";
				CGameWork.m_BattleData.m_BtlID = "";
			}
			CHomeMode.SetNextMode(CHomeMode.EMode.WorldMap, new CHomeMode.ModeChangeCallBack_Coroutine(StartCoroutine), 40);
		}
		/// <summary>
		/// Mode-change coroutine; the delegate type selects this static overload, while calls
		/// elsewhere in the class that pass an IEnumerator still reach
		/// MonoBehaviour.StartCoroutine.
		/// </summary>
		static IEnumerator	StartCoroutine(CHomeMode.CParamater i_Paramater) {
			// Each request here is preceded and followed by a wait on isStatusConnecting, so no
			// request starts while another is in flight and later steps read the updated data.
			yield return new WaitWhile(() => {
				return CNetworkRequest.isStatusConnecting;
			});
			/* 強制リスト更新を行う */
			CNetworkRequest.ReqApiQuestList(true, true);
			yield return new WaitWhile(()=>{
				return CNetworkRequest.isStatusConnecting;
			});
			/* ワールドが開いてない場合、開いてる最上位ワールドに変更する */
			if (m_bBtlRetry == false) {
				DQuestGroupData groupdata = DQuestGroup.GetData(CGameWork.m_BattleData.m_QuestGroupID);
				string	worldid = "";
				// Takes the first non-empty world ID whose list type is not None; for IDs ["",
				// "A", "B"] with A None and B open, the world becomes B.
				for(int i=0; i < groupdata.m_sWorldID.Length; i++) {
					if (groupdata.m_sWorldID[i] == "") {
						continue;
					}
					if (CQuestList.GetType(CQuestList.Category.World, groupdata.m_sWorldID[i]) != CQuestList.Type.None) {
						worldid = groupdata.m_sWorldID[i];
						break;
					}
				}
				// No world is available: an OK dialog is shown, the code waits until a button is
				// chosen (-1 means none yet), and the mode is redirected to Top.
				if (worldid == "") {
					CDialog dlg = new CDialog(CDialog.EType.OK, DSystemMessage.GetMessage("M0027_01"), DSystemMessage.GetMessage("M0027_02"), null);
					yield return new WaitWhile(()=> {
						return dlg.m_SelectBtn == -1;
					});
					i_Paramater.m_ChangeNextMode = CHomeMode.EMode.Top;
					yield break;
				}
				CGameWork.m_BattleData.m_WorldID = worldid;

				/* まずは状態設定だけ行う */
				CGameWork.m_CondSpRel.Clear();

				DQuestWorldData worlddata = DQuestWorld.GetData(CGameWork.m_BattleData.m_WorldID);
				// Gathers the map-2 and map-3 change condition IDs, skipping empty ones, and sends
				// a single request only when at least one exists.
				List<string> world_cond_id = new();
				if (string.IsNullOrEmpty(worlddata.m_sWorldMap2ChangeCondID) == false) {
					world_cond_id.Add(worlddata.m_sWorldMap2ChangeCondID);
				}
				if (string.IsNullOrEmpty(worlddata.m_sWorldMap3ChangeCondID) == false) {
					world_cond_id.Add(worlddata.m_sWorldMap3ChangeCondID);
				}
				if (world_cond_id.Count > 0) {
					yield return new WaitWhile(() => {
						return CNetworkRequest.isStatusConnecting;
					});
					CNetworkRequest.ReqApiConditionSprel(world_cond_id.ToArray());
					yield return new WaitWhile(() => {
						return CNetworkRequest.isStatusConnecting;
					});
				}
			}
		}

		/// <summary>
		/// Runs as a coroutine; Update stays idle until m_Inited is set at the end.
		/// </summary>
		IEnumerator Start() {
			// The free-quest check runs only when not retrying and a quest ID is still set from
			// the previous battle.
			if (m_bBtlRetry == false && string.IsNullOrEmpty(CGameWork.m_BattleData.m_QuestID) == false &&
					DQuest.GetData(CGameWork.m_BattleData.m_QuestID).m_sQuestType == DQuestDefine.TYPE_FREE) {
				/* フリー限定クエストが直前にあったかどうかを確認 */
				m_bPrevFreeQuest = true;
			}

			CCanvasOrder.SetPriority(m_MapCanvasTrans, CCanvasOrder.EPriority.Title_Main);
			CCanvasOrder.SetPriority(m_UiCanvasTrans, CCanvasOrder.EPriority.Home_WorldMap_UI);
			CCanvasOrder.SetPriority(m_InfoCanvasTrans, CCanvasOrder.EPriority.Home_Menu_Btm);

			/* 条件を満たしたワールドIDを取得しておく */
			m_WorldData = DQuestWorld.GetData(CGameWork.m_BattleData.m_WorldID);

			/* マップ生成 */
			m_MapObj = CResource.LoadPrefab("Quest_Bg.prefab", "Quest_Bg", m_MapRootTrans, UtDefine.EAssetBundleType.UI_Quest);
			// Placed first among its siblings under the map root.
			m_MapObj.transform.SetSiblingIndex(0);

			m_StageSymbol = new CHomeWorldStageSymbol(m_MapCanvasTrans, m_InfoCanvasTrans, m_UiCanvasTrans, m_StageSymbolTrans, this);
			m_StageSymbol.Create(m_MapObj.transform);

			/* 確認したルートだけピックアップしておく */
			CHomeWorldStageRoad.PickOut(m_StageSymbol.SymbolData);

			/* cs上、アセットバンドルの区別が可能となったため、マップ読み込みをここで行う */
			string prefix_name = CheckFirstTrans();
			CheckOpenAssetBundle(prefix_name + ".arc");
			// Fills children Quest_Bg1 to Quest_Bg4 with sprites named prefix/prefix_N.png; for
			// prefix P, Quest_Bg3 gets P/P_3.png.
			for (int i = 0; i < 4; ++i) {
				m_MapObj.transform.Find(string.Format("Quest_Bg{0}", i + 1)).GetComponent<Image>().sprite = CResource.Load<Sprite>(string.Format("{0}/{1}_{2}.png", prefix_name, prefix_name, i + 1), UtDefine.EAssetBundleType.QuestMap);
			}
			UiInit();
			// Needs the Quest_Bg image created above, since it reads that image's size.
			CameraInit();

			/* シンボル間の道を生成しとく */
			foreach ((string, string) route in CHomeWorldStageRoad.m_RouteStageList) {
				// 両方シンボルが存在してるケースだけ
				CHomeWorldStageSymbol.CSymbolData st = m_StageSymbol.GetSymbolData(route.Item1);
				CHomeWorldStageSymbol.CSymbolData ed = m_StageSymbol.GetSymbolData(route.Item2);
				// A road is created only when both end symbols exist on this map; other routes are
				// skipped.
				if (st != null && ed != null) {
					CHomeWorldStageRoad road = new CHomeWorldStageRoad(m_MapObj.transform, m_StageRoadTrans, st, ed);
					m_StageRoad.Add(road);
				}
			}
			// CheckWorldTutorial also starts the tutorial coroutine as a side effect.
			if (CheckWorldTutorial()) {
				m_Seq = Seq.Tutorial;
			} else {
				m_Seq = Seq.Main;
			}

			// Retry: open the previous stage and quest, wait for the mode coroutine to finish,
			// then call DecisionQuest to start the same quest again; if the stage has no symbol
			// nothing opens.
			if (m_bBtlRetry) {
				/* 再挑戦状態だったら、強制的に戦闘情報画面を開いた状態にして、検索条件をリセットする */
				var one_symbol = m_StageSymbol.GetSymbolData(CGameWork.m_BattleData.m_StageID);
				if (one_symbol != null) {
					m_StageSymbol.OpenStageInfo(one_symbol);
					m_StageSymbol.m_StageInfo.OpenQuestDetail(CGameWork.m_BattleData.m_QuestID);
					yield return new WaitWhile(() => {
						return CHomeMode.m_CorotineExe;
					});
					/* 再挑戦処理を行う */
					m_StageSymbol.m_StageInfo.m_QuestDetail.DecisionQuest(true, 16);
				}
			} else if (m_bPrevFreeQuest) {
				/* 直前のフリー限定解除で条件満たしていなかったケース */
				var one_symbol = m_StageSymbol.GetSymbolData(CGameWork.m_BattleData.m_StageID);
				if (one_symbol != null) {
					m_StageSymbol.OpenStageInfo(one_symbol);
					m_StageSymbol.m_StageInfo.OpenQuestDetail(CGameWork.m_BattleData.m_QuestID);
					yield return new WaitWhile(() => {
						return CHomeMode.m_CorotineExe;
					});
				}
			}
			m_Inited = true;
		}

		private void Update() {
			if (m_Inited == false) {
				return;
			}
			// UpdateTrans returns true only in the End state, so the camera, buttons and symbols
			// are not updated during any opening sequence.
			if (UpdateTrans()) {
				UpdateCamera();
				UiUpdate();
				m_StageSymbol.Update();
				switch (m_Seq) {
					case Seq.Main: {
						// Info canvas order is 1000 while the home menu is open and 2100 otherwise
						// in world-map mode, and 0 in any other mode; it is only written when it
						// differs.
						if (CHomeMode.GetNowMode() == CHomeMode.EMode.WorldMap) {
							if (CHome.IsMenuOpen()) {
								int ovr = 1000;
								if (m_InfoCanvas.sortingOrder != ovr) {
									CCanvasOrder.SetPriority(m_InfoCanvas, ovr);
								}
							}
							else {
								int ovr = 2100;
								if (m_InfoCanvas.sortingOrder != ovr) {
									CCanvasOrder.SetPriority(m_InfoCanvas, ovr);
								}
							}
						}
						else {
							if (m_InfoCanvas.sortingOrder != 0) {
								CCanvasOrder.SetPriority(m_InfoCanvas, 0);
							}
						}
					}
					break;

					default:
						break;
				}
			}
		}

		static public	void	PlayBgm() {
			// Uses the music chosen in CheckFirstTrans; nothing plays if no instance exists.
			m_Instance?._PlayBgm();
		}
		void	_PlayBgm() {
			CSound.PlayBGM(0, m_PlayBgm, 0, true);
		}
		static public	void	SetCanvasActive(bool i_Sw) {
			m_Instance?._SetCanvasActive(i_Sw);
		}

		void	_SetCanvasActive(bool i_Sw) {
			// The map, UI and info canvases are always switched together.
			m_MapCanvasTrans.gameObject.SetActive(i_Sw);
			m_UiCanvasTrans.gameObject.SetActive(i_Sw);
			m_InfoCanvasTrans.gameObject.SetActive(i_Sw);
		}
		public	float	MapScale {
			get {
				// Current zoom from m_RectOpe; used by CalcMapPosToCameraPos.
				return m_RectOpe.GetScale();
			}
		}
		public	Vector2	MapSize {
			get {
				return m_MapSize;
			}
		}

		/// <summary>
		/// The minimum zoom is the larger of the two axis ratios, so the map covers the canvas; for
		/// a 1920x1080 canvas and a 2000x1500 map, 0.96 beats 0.72, and any result below 0.75 is
		/// raised to 0.75.
		/// </summary>
		public void CameraInit() {
			RectTransform rt = m_MapCanvasTrans.GetComponent<RectTransform>();
			Vector2 canvas_size = rt.sizeDelta;
			m_MapRootRT = m_MapRootTrans.GetComponent<RectTransform>();
			RectTransform img_rt = m_MapRootTrans.Find("Quest_Bg").GetComponent<RectTransform>();
			m_MapSize = img_rt.sizeDelta;
			CSafeArea safe_area = m_UiSafeArea.GetComponent<CSafeArea>();

			// When side masks are needed, the canvas width used for the fit is multiplied by the
			// game-area factor; the height is handled the same way below.
			if (CSafeArea.IsNeedMaskHorizontal(out Rect left, out Rect right)) {
				Vector2 size = CSafeArea.GetGameArea();
				canvas_size.x *= size.x;
			}
			if (CSafeArea.IsNeedMaskVartical(out Rect up, out Rect down)) {
				Vector2 size = CSafeArea.GetGameArea();
				canvas_size.y *= size.y;
			}

			float mlt_scale = 1.0f;
			float max_scale = 1.0f;
			float mlt_x, mlt_y;
			mlt_x = canvas_size.x / m_MapSize.x;
			mlt_y = canvas_size.y / m_MapSize.y;
			if (mlt_x > mlt_y) {
				mlt_scale = mlt_x;
			}
			else {
				mlt_scale = mlt_y;
			}
			if (mlt_scale < SCALE_MIN) {
				mlt_scale = SCALE_MIN;
			}
			max_scale = SCALE_MAX;
			// The callback recenters the camera through StartMoveCamera with a move time of 0.
			m_RectOpe.Initialize(this, rt, safe_area, m_MapSize, mlt_scale, max_scale, 50, true, ()=> {
				/* ポジションが移動したら、移動先を再計算し、移動速度を0に設定する */
				StartMoveCamera();
			});

			m_PrevScale = m_RectOpe.GetScale();
			m_StartPos = m_MapRootRT.anchoredPosition;
		}

		/// <summary>
		/// Centering priority: the previous stage on a retry or after a free quest, then the next
		/// playable stage, then the farthest appeared stage; if none is found the camera stays put.
		/// </summary>
		public	void	StartMoveCamera() {
			CHomeWorldStageSymbol.CSymbolData symbol_data = null;
			/* ステージ情報が開いてる時はそこを中心に開く */
			if (m_bBtlRetry || m_bPrevFreeQuest) {
				symbol_data = m_StageSymbol.GetSymbolData(CGameWork.m_BattleData.m_StageID);
				if (symbol_data != null) {
					SetCameraPosMoveSymbol(symbol_data, 0);
					return;
				}
			}
			/* 次に戦闘できるステージを中心にする */
			symbol_data = m_StageSymbol.GetNextStage();
			if (symbol_data != null) {
				SetCameraPosMoveSymbol(symbol_data, 0);
				return;
			}
			/* 次戦闘できるやつがない場合、初回演出で移動した一番遠いステージにする */
			symbol_data = m_StageSymbol.GetPlayerAppearStage();
			if(symbol_data != null) {
				SetCameraPosMoveSymbol(symbol_data, 0);
				return;
			}
		}

		static	public	bool	CameraProcessOK() {
			if (m_Instance == null) {
				return false;
			}
			return m_Instance._CameraProcessOK();
		}
		/// <summary>
		/// Map drag and zoom are allowed only when no home menu, dialog or stage info is open, no
		/// tutorial is running and the fade has finished.
		/// </summary>
		public bool _CameraProcessOK()  {
			if (CHome.IsMenuOpen()) {
				return false;
			}
			if (CDialogMgr.IsOpen()) {
				return false;
			}
			if (m_StageSymbol.IsStageInfoOpen()) {
				return false;
			}
			if (m_bTutorialPlaying) {
				return false;
			}
			if (CFade.IsEnd() == false) {
				return false;
			}
			return true;
		}

		public	void	UpdateCamera(bool i_Fixed = false) {
			/* 操作の有効非有効 */
			m_RectOpe.SetActive(i_Fixed || _CameraProcessOK());
			m_RectOpe.Update();
			float new_scale = m_RectOpe.GetScale();
			/* 拡大率は毎回みて変わってたら変更しときます */
			if (m_PrevScale != new_scale) {
				m_MapRootRT.localScale = new Vector3(new_scale, new_scale, 1);
				m_PrevScale = new_scale;
			}
			Vector2 new_pos = m_RectOpe.GetMovePosition();
			// The position is rebuilt from the start position plus the current offset each frame,
			// so offsets never accumulate.
			m_MapRootRT.anchoredPosition = new Vector2(m_StartPos.x + new_pos.x, m_StartPos.y + new_pos.y);
		}

		public void	SetScrollPosition(Vector2 i_Pos, int i_Time) {
			m_RectOpe.PositionFixMove(i_Pos, i_Time);
		}

		public void	SetCameraPosMoveSymbol(CHomeWorldStageSymbol.CSymbolData i_SymbolData, int i_Time) {
			float world_x = i_SymbolData.m_Position.x;
			float world_y = i_SymbolData.m_Position.y;
			Vector2 world_pos = CalcMapPosToCameraPos(world_x, world_y);
			SetScrollPosition(world_pos, i_Time);
		}
		/// <summary>
		/// Turns a map point into an offset from the map center, x negated, scaled by the zoom; for
		/// a 2000x1500 map at scale 1.5, the point (1200, 500) gives ((1000-1200)*1.5,
		/// (500-750)*1.5) = (-300, -375).
		/// </summary>
		Vector2	CalcMapPosToCameraPos(float i_MapX, float i_MapY) {
			Vector2 map_size = MapSize;
			float map_scale = MapScale;
			float ret_x = map_size.x / 2 - i_MapX;
			ret_x = ret_x * map_scale;
			float ret_y = i_MapY - map_size.y / 2;
			ret_y = ret_y * map_scale;
			return new Vector2(ret_x, ret_y);
		}

		CStageAppearWork m_NowStageWork {
			get {
				return m_StageAppearWork[m_StageAppearIndex];
			}
		}

		/// <summary>
		/// Queues, in SymbolData order, each stage whose status is Disp or Open and whose Appear
		/// flag is still unset; returns how many were queued.
		/// </summary>
		int StageAppearInit() {
			m_StageAppearWork.Clear();
			foreach (CHomeWorldStageSymbol.CSymbolData data in m_StageSymbol.SymbolData) {
				if (data.m_StatusType == CQuestList.Type.Disp ||
					data.m_StatusType == CQuestList.Type.Open) {
					/* まだ出現してないステージだけ登録する */
					if (CQuestList.IsStageFlag(data.m_StageData.m_sID, CQuestList.StageFlag.Appear) == false) {
						CStageAppearWork work = new CStageAppearWork();
						work.m_SymbolData = data;
						m_StageAppearWork.Add(work);
					}
				}
			}
			return m_StageAppearWork.Count;
		}

		/// <summary>
		/// Only reached through Appear_Start, which is set only when m_AppearCount is above zero,
		/// so index 0 exists here; taps stay blocked until RegistNetwork completes.
		/// </summary>
		void StageAppearStart() {
			/* 操作不可にしておく */
			CBtnTapNg.Set(true);

			/* 初期化シーケンス開始 */
			m_StageAppearIndex = 0;
			m_AppearWait = 0;
			m_AppearSeq = AppearSeq.Start;

			/* 最初のシンボルにカメラを合わせておく */
			SetCameraPosMoveSymbol(m_NowStageWork.m_SymbolData, 1);
			// Each queued stage's icon is hidden, and so is every road touching it, so both can
			// reappear one by one.
			foreach(var work in m_StageAppearWork) {
				/* OFF */
				work.m_SymbolData.m_StgIconTrans.gameObject.SetActive(false);
				foreach(CHomeWorldStageRoad road in m_StageRoad) {
					if (work.m_SymbolData == road.m_StartSymbolData || work.m_SymbolData == road.m_EndSymbolData) {
						road.m_RouteTrans.gameObject.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// Shows only the roads whose other end is already visible; a road to a still-hidden stage
		/// appears later, when that stage's own turn comes. Returns the number of roads shown.
		/// </summary>
		int SetAppearRoad(CHomeWorldStageSymbol.CSymbolData i_SymbolData) {
			int appear_num = 0;
			foreach (CHomeWorldStageRoad road in m_StageRoad) {
				if (road.m_StartSymbolData == i_SymbolData) {
					if (road.m_EndSymbolData.m_StgIconTrans.gameObject.activeSelf == true) {
						/* シンボル出現中じゃないか確認 */
						road.m_RouteTrans.gameObject.SetActive(true);
						++appear_num;
					}
				}
				else if (road.m_EndSymbolData == i_SymbolData) {
					if (road.m_StartSymbolData.m_StgIconTrans.gameObject.activeSelf == true) {
						/* シンボル出現中じゃないか確認 */
						road.m_RouteTrans.gameObject.SetActive(true);
						++appear_num;
					}
				}
			}
			return appear_num;
		}

		/// <summary>
		/// After the last stage, the Appear flag is set for every queued stage and all are sent in
		/// one request; otherwise the camera moves to the next stage.
		/// </summary>
		void SetNextAppear() {
			++m_StageAppearIndex;
			if (m_StageAppearIndex >= m_StageAppearWork.Count) {
				/* 連番で登録情報をまとめて送信する */
				List<(string, int)>	list = new();
				foreach (var work in m_StageAppearWork) {
					int flg_value = CQuestList.SetStageFlag(work.m_SymbolData.m_StageData.m_sID, CQuestList.StageFlag.Appear);
					list.Add((work.m_SymbolData.m_StageData.m_sID, flg_value));
				}
				CNetworkRequest.ReqApiQuestInform(null, list.ToArray());
				m_AppearSeq = AppearSeq.RegistNetwork;
			} else {
				/* Nextカメラ移動＆ステージ表示を行う */
				SetCameraPosMoveSymbol(m_NowStageWork.m_SymbolData, AppearCameraMoveTime);
				m_AppearSeq = AppearSeq.MoveCamera;
			}
		}
		/// <summary>
		/// Walk per stage: MoveCamera until the move ends, show the icon and play a sound, wait 45
		/// updates, then either go to the next stage or show roads and wait 45 more. Returns true
		/// only once, when the final request has finished.
		/// </summary>
		bool StageAppearUpdate() {
			bool retres = false;
			switch (m_AppearSeq) {
				case AppearSeq.Start:
					/* 最初にカメラの初期化だけできるかチェックする */
					UpdateCamera(true);
					if (CFade.IsEnd()) {
						/* カメラの初期化が終了してたからナンバー0の移動から開始する */
						m_AppearSeq = AppearSeq.MoveCamera;
					}
					break;
				case AppearSeq.MoveCamera:
					/* カメラの処理だけは進めたいので */
					UpdateCamera(false);
					if (m_RectOpe.GetMovingFix() == false) {
						/* SE流す */
						CSound.PlaySE(10028, false);
						/* 移動が終了してたので表示する */
						m_NowStageWork.m_SymbolData.m_StgIconTrans.gameObject.SetActive(true);
						/* 同時に次につなげる */
						m_AppearWait = 0;
						m_AppearSeq = AppearSeq.SymbolAppear;
					}
					break;
				case AppearSeq.SymbolAppear:
					/* シンボルが出現した後に一定時間待つ */
					++m_AppearWait;
					if (m_AppearWait >= AppearWaitTime) {
						/* 時間待ちが終了したから、接している表示するシンボルがあるか確認する */
						if (SetAppearRoad(m_NowStageWork.m_SymbolData) == 0) {
							/* なかったから次のシンボルに行く */
							SetNextAppear();
						} else {
							m_AppearWait = 0;
							m_AppearSeq = AppearSeq.RoadAppear;
						}
					}
					break;
				case AppearSeq.RoadAppear:
					++m_AppearWait;
					// After the wait, it also needs no request in flight before moving on.
					if (m_AppearWait >= AppearWaitTime) {
						/* これ以上待っても出てこない可能性もあるから、逆に通信終わってたら次にいくようにする */
						if (CNetworkRequest.isStatusConnecting == false) {
							SetNextAppear();
						}
					}
					break;
				case AppearSeq.RegistNetwork:
					// Taps are unlocked only after the flag request finishes.
					if (CNetworkRequest.isStatusConnecting == false) {
						/* フラグを全部操作した後、サーバ送信を確認したら終了する */
						CBtnTapNg.Set(false);
						retres = true;
					}
					break;

				default:
					break;
			}
			return retres;
		}

		/// <summary>
		/// Picks the map variant in the order 3, then 2, then 1, based on the fetched condition
		/// results; each variant brings its music and, if its first-visit flag is unset, a first
		/// effect. It then sets the opening state in the order story, effect, appear, normal, and
		/// returns the map prefix.
		/// </summary>
		string CheckFirstTrans() {
			CQuestList.GetInformNumber(CQuestList.Category.World, m_WorldData.m_sID);
			string res_prefix = "";
			m_TransSeq = TransSeq.None;
			// Find returns a default tuple when there is no match, whose Item2 is false, so a
			// missing result counts as an unmet condition.
			if (string.IsNullOrEmpty(m_WorldData.m_sWorldMap3ChangeCondID) == false &&
				CGameWork.m_CondSpRel.Find(x => x.Item1 == m_WorldData.m_sWorldMap3ChangeCondID).Item2) {
				res_prefix = m_WorldData.m_sWorldMap3;
				m_PlayBgm = m_WorldData.m_sWorldMapBgm3;
				if (string.IsNullOrEmpty(m_WorldData.m_sWorldMap3ChangeEff) == false && CQuestList.IsWorldFlag(m_WorldData.m_sID, CQuestList.WorldFlag.FirstTrans3) == false) {
					m_FirstFlag = CQuestList.WorldFlag.FirstTrans3;
					m_bFirstEff = true;
				}
			}
			if (string.IsNullOrEmpty(res_prefix) &&
				string.IsNullOrEmpty(m_WorldData.m_sWorldMap2ChangeCondID) == false &&
				CGameWork.m_CondSpRel.Find(x => x.Item1 == m_WorldData.m_sWorldMap2ChangeCondID).Item2) {
				res_prefix = m_WorldData.m_sWorldMap2;
				m_PlayBgm = m_WorldData.m_sWorldMapBgm2;
				if (string.IsNullOrEmpty(m_WorldData.m_sWorldMap2ChangeEff) == false && CQuestList.IsWorldFlag(m_WorldData.m_sID, CQuestList.WorldFlag.FirstTrans2) == false) {
					m_FirstFlag = CQuestList.WorldFlag.FirstTrans2;
					m_bFirstEff = true;
				}
			}
			if (string.IsNullOrEmpty(res_prefix)) {
				res_prefix = m_WorldData.m_sWorldMap1;
				m_PlayBgm = m_WorldData.m_sWorldMapBgm1;

				if (string.IsNullOrEmpty(m_WorldData.m_sFirstTransEff) == false && CQuestList.IsWorldFlag(m_WorldData.m_sID, CQuestList.WorldFlag.FirstTrans1) == false) {
					m_FirstFlag = CQuestList.WorldFlag.FirstTrans1;
					m_bFirstEff = true;
				}
			}
			/* 初回1動画再生のチェック */
			if (string.IsNullOrEmpty(m_WorldData.m_sFirstTransAdv1) == false && CQuestList.IsWorldFlag(m_WorldData.m_sID, CQuestList.WorldFlag.FirstTransADV) == false) {
				m_bFirstAdv = true;
			}
			// Counted here so the appear count is known before the opening state is chosen.
			m_AppearCount = StageAppearInit();
			if (m_bFirstAdv) {
				m_TransSeq = TransSeq.First_ADV_Start;
			} else if (m_bFirstEff) {
				// Music is stopped before the effect; FirstEffectCroutine starts it again
				// afterwards.
				CSound.StopBGM(0);
				m_TransSeq = TransSeq.First_Eff_Start;

			} else if (m_AppearCount > 0) {
				PlayBgm();
				m_TransSeq = TransSeq.Appear_Start;
			} else {
				m_Wait = 0;
				m_TransSeq = TransSeq.Normal;
			}
			return res_prefix;
		}
		/// <summary>
		/// Flows: Normal to None; story start, story, story end, then effect start, Appear_Start or
		/// None; effect start to First_Eff, which has no case and waits for FirstEffectCroutine to
		/// change the state; Appear_Start to Appear_Play to None. None always becomes End.
		/// </summary>
		bool UpdateTrans() {
			bool retres = false;
			switch (m_TransSeq) {
				// Puts symbols and roads into their steady animation state, then the next call
				// returns true.
				case TransSeq.None: {
					m_TransSeq = TransSeq.End;
					m_StageSymbol.SetAnimeKeepState();
					foreach (var route in m_StageRoad) {
						route.m_Animetion.SetKeepState(true);
					}
				}
				break;
				case TransSeq.End:
					retres = true;
					break;
				case TransSeq.Normal: {
					++m_Wait;
					// After 5 updates the music plays and, unless retrying, the screen fades in
					// from black.
					if (m_Wait >= 5) {
						PlayBgm();
						m_TransSeq = TransSeq.Normal;
						if (m_bBtlRetry == false) {
							/* 黒字から開始 */
							CFade.FadeInFrame(Color.black, CSystem.GetFps() / 3);
						}
						m_TransSeq = TransSeq.None;
					}
				}
				break;
				case TransSeq.First_ADV_Start: {
					/* 幕が開くのを待ってからADVシーケンスに移行する */
					if (m_RectOpe.IsInitAlready() && CScene.IsExist("Adv") == false) {
						string adv_pack_name = CGameWork.GetAdvPackName(m_WorldData.m_sFirstTransAdv1);
						string adv_file_name = CGameWork.GetAdvFileName(m_WorldData.m_sFirstTransAdv1);
						CGameWork.m_AdvScriptPack = new CPack(adv_pack_name, UtDefine.EAssetBundleType.AdvScript);
						CGameWork.m_AdvScriptFileName = adv_file_name;
						CGameWork.m_AdvNextMode = CGameWork.EAdvNextMode.Remove;
						/* ADV指定のシーンコール */
						CAdv.SceneSetting(2100, true, () => {
							CFade.FadeOutFrame(Color.black, 0);
						});
						CHome.SetCanvasActive(0);
						SetCanvasActive(false);
						/* 黒字から開始 */
						CFade.FadeInFrame(Color.black, CSystem.GetFps() / 3);
						m_TransSeq = TransSeq.First_ADV;
					}
				}
				break;
				case TransSeq.First_ADV: {
					// Waits until the story scene is gone and no request is in flight, then
					// restores the canvases and records the story as seen on the server.
					if (CScene.IsExist("Adv") == false && CNetworkRequest.isStatusConnecting == false) {
						/* HOMEとワールドマップを開きなおす */
						CHome.SetCanvasActive(26);
						SetCanvasActive(true);
						/* 初回ADVの視聴フラグを登録する */
						int flg_value = CQuestList.SetWorldFlag(m_WorldData.m_sID, CQuestList.WorldFlag.FirstTransADV);
						CNetworkRequest.ReqApiQuestInform(new (string, int)[] { (m_WorldData.m_sID, flg_value) }, null);
						m_TransSeq = TransSeq.First_ADV_Story_End;
					}
				}
				break;
				case TransSeq.First_ADV_Story_End: {
					/* 終了を待つ */
					if (CNetworkRequest.isStatusConnecting == false) {
						if (m_bFirstEff) {
							CSound.StopBGM(0);
							m_TransSeq = TransSeq.First_Eff_Start;
							// Jumps straight into effect setup in the same update rather than
							// waiting a frame.
							goto case TransSeq.First_Eff_Start;
						}
						else if (m_AppearCount > 0) {
							PlayBgm();
							m_TransSeq = TransSeq.Appear_Start;
						}
						else {
							PlayBgm();
							m_TransSeq = TransSeq.None;
						}
					}
				}
				break;
				case TransSeq.First_Eff_Start: {
					if (m_RectOpe.IsInitAlready()) {
						/* 演出をセットする */
						string file_name = "";
						// The effect name follows the first-visit flag; an empty name falls back
						// to "w_start_001".
						if (m_FirstFlag == CQuestList.WorldFlag.FirstTrans1) {
							file_name = m_WorldData.m_sFirstTransEff;
						} else if (m_FirstFlag == CQuestList.WorldFlag.FirstTrans2) {
							file_name = m_WorldData.m_sWorldMap2ChangeEff;
						} else if (m_FirstFlag == CQuestList.WorldFlag.FirstTrans3) {
							file_name = m_WorldData.m_sWorldMap3ChangeEff;
						}

						if (string.IsNullOrEmpty(file_name)) {
							file_name = "w_start_001";
						}

						// Names starting with "w_start_e_" load their own prefab, whose background
						// image name is read from a CComment on bg_root; other names fill the
						// shared title prefab with the world name, number, a child named after the
						// effect and a map sprite.
						if (file_name.StartsWith("w_start_e_")) {
							CheckOpenAssetBundle(file_name + ".arc");
							m_EffObj = CResource.LoadPrefab(file_name + "/Prefabs/" + file_name + ".prefab", "event_first_eff", transform, UtDefine.EAssetBundleType.Event_First_Effect);
							
							string map_name = m_EffObj.transform.Find("timeline_root/bg_root").GetComponent<CComment>().GetText();
							CheckOpenAssetBundle(map_name + ".arc");
							m_EffObj.transform.Find("timeline_root/bg_root/img_bg").GetComponent<SpriteRenderer>().sprite = CResource.LoadSpriteCreate(map_name + ".png", UtDefine.EAssetBundleType.Bg, 0.5f, 0.5f);
							m_bFirstEff_Event = true;
						} else {
							CheckOpenAssetBundle("scenario_title.arc");
							CheckOpenAssetBundle(file_name + ".arc");

							m_EffObj = CResource.LoadPrefab("01WorldStart/w_s_title001.prefab", "first_eff", transform, UtDefine.EAssetBundleType.UI_ScenarioTitle);
							m_EffObj.transform.Find("timeline_root/w_s_text_root/timeline_root/txt_w_name").GetComponent<CTextMeshProExtension>().SetText(m_WorldData.m_sName);
							m_EffObj.transform.Find("timeline_root/w_s_text_root/timeline_root/txt_world_num").GetComponent<TextMeshPro>().SetText(m_WorldData.m_sNumber);
							m_EffObj.transform.Find("timeline_root/effect_root/replace/" + file_name).gameObject.SetActive(true);
							m_EffObj.transform.Find("timeline_root/w_s_bg_root/w_s_bg_timeline_root/map/image").GetComponent<SpriteRenderer>().sprite = CResource.LoadSpriteCreate("wbg_title/" + file_name + ".png", UtDefine.EAssetBundleType.QuestMap, 0.5f, 0.5f);
							m_bFirstEff_Event = false;
						}

						// Canvases are hidden for the effect, and from here FirstEffectCroutine
						// decides the next state.
						PlayEffect_CanvasSwitch(false);
						/* 幕を開け、演出終了待ちのコルーチンを開始する */
						CFade.FadeInFrame(Color.black, CSystem.GetFps() / 3);
						StartCoroutine(FirstEffectCroutine());
						m_TransSeq = TransSeq.First_Eff;
					}
				}
				break;
				case TransSeq.Appear_Start: {
					// Fades in and starts the appear animation once the camera controller is
					// ready.
					if (m_RectOpe.IsInitAlready()) {
						CFade.FadeInFrame(Color.black, CSystem.GetFps() / 3);
						StageAppearStart();
						m_TransSeq = TransSeq.Appear_Play;
					}
				}
				break;
				case TransSeq.Appear_Play: {
					if (StageAppearUpdate()) {
						m_TransSeq = TransSeq.None;
					}
				}
				break;
				default:
					break;
			}
			return retres;
		}

		/// <summary>
		/// The home canvas argument is 26 when showing and 0 when hiding, paired with the world
		/// canvases.
		/// </summary>
		private void PlayEffect_CanvasSwitch(bool i_bSw) {
			if (i_bSw) {
				SetCanvasActive(true);
				CHome.SetCanvasActive(26);
			} else {
				SetCanvasActive(false);
				CHome.SetCanvasActive(0);
			}
		}

		/// <summary>
		/// Waits 10 seconds of app time, or 5 for an effect with its own prefab, then fades out,
		/// destroys the effect, records the flag after any pending request, restores music and
		/// canvases and pauses 1.5 seconds.
		/// </summary>
		IEnumerator FirstEffectCroutine() {
			float start_time = CTime.GetTimeApp();
			yield return new WaitWhile(() => {
				float appday = CTime.GetTimeApp() - start_time;
				float limit_time = 10.0f;
				if (m_bFirstEff_Event) {
					limit_time = 5.0f;
				}
				if (appday > limit_time) {
					return false;
				} else {
					return true;
				}
			});
			/* 暗転する */
			CFade.FadeOut(Color.black, 0.5f);
			yield return new WaitWhile(()=> {
				return CFade.IsEnd() == false;
			});
			CGameObjCtr.Destory(m_EffObj);
			m_EffObj = null;

			int flg_value = CQuestList.SetWorldFlag(m_WorldData.m_sID, m_FirstFlag);
			yield return new WaitWhile(() => {
				return CNetworkRequest.isStatusConnecting ;
			});
			CNetworkRequest.ReqApiQuestInform(new (string, int)[] { (m_WorldData.m_sID, flg_value) }, null);
			yield return new WaitWhile(() => {
				return CNetworkRequest.isStatusConnecting == true;
			});
			CSound.PlayBGM(0, m_PlayBgm, 0, true);
			PlayEffect_CanvasSwitch(true);

			yield return new WaitForSeconds(1.5f);

			/* 場合によってはここから出現シーケンスに入る */
			if (m_AppearCount > 0) {
				m_TransSeq = TransSeq.Appear_Start;
			} else {
				m_TransSeq = TransSeq.None;
				CFade.FadeIn(Color.black, 0.5f);
			}
		}
		/// <summary>
		/// Checks the first pair, then the second; only one tutorial starts, and its coroutine is
		/// launched from here.
		/// </summary>
		bool CheckWorldTutorial() {
			bool retres = false;
			if (CGameWork.IsTutorialClear("tutorial_battle01_adv_after") && CGameWork.IsTutorialClear("tutorial_world_01") == false) {
				StartCoroutine(TutorialCoroutine1());
				retres = true;
			} else if(CGameWork.IsTutorialClear("tutorial_battle_adv_after") && CGameWork.IsTutorialClear("tutorial_world_02") == false) {
				StartCoroutine(TutorialCoroutine2());
				retres = true;
			}
			return retres;
		}

		/// <summary>
		/// Opens with a story, then guides the player with a cursor from the first stage icon to
		/// its first quest and the challenge button, waiting for each step. It then runs a fixed
		/// battle, registers tutorial_world_01 and removes the tutorial task.
		/// </summary>
		IEnumerator TutorialCoroutine1() {
			m_bTutorialPlaying = true;
			/* 初回実行 */
			CScene.AddTask("Tutorial");

			/* 最初の1フレームは空シーンADVを挿入するから */
			yield return null;
			yield return null;

			/* 1つめのアドベンチャー */
			CAdv.SceneSettingTutorial(2105, "tutorial_0201");

			yield return new WaitWhile(() => {
				return CScene.IsExist("Adv");
			});
			CTutorial.SetCursorBox(0, m_StageSymbol.SymbolData[0].m_StgIconTrans.gameObject, new Vector2(0, -20), new Vector2(50, -100), default, CTutorialCursor.Position.Top);
			yield return new WaitWhile(() => {
				/* ステージシンボル選択するまで待つ */
				return m_StageSymbol.m_StageInfo == null;
			});
			CTutorial.CursorBoxDeactivate(0);
			CTutorial.SetCursorBox(0, m_StageSymbol.m_StageInfo.m_QuestList[0].m_GameObject, new Vector2(0, 20), new Vector2(50, 50), default, CTutorialCursor.Position.Top);
			yield return new WaitWhile(() => {
				/* クエスト選択選択するまで待つ */
				return m_StageSymbol.m_StageInfo.m_QuestDetail.IsActive() == false;
			});
			CTutorial.CursorBoxDeactivate(0);
			m_StageSymbol.m_StageInfo.m_QuestDetail.m_bTutorial = true;
			GameObject btn = m_StageSymbol.m_StageInfo.m_QuestDetail.m_DetailTrans.Find("Base/Btn_Challange").gameObject;
			CTutorial.SetCursorBox(0, btn, new Vector2(0, 20), new Vector2(50, 50), default, CTutorialCursor.Position.Top);
			yield return new WaitWhile(() => {
				/* クエスト選択選択するまで待つ */
				return m_StageSymbol.m_StageInfo.m_QuestDetail.m_bTutorialChallengePush == false;
			});
			CTutorial.CursorBoxDeactivate(0);
			yield return CTutorial.FixedBattleStart("tutorial_battle_02001");
			yield return CHome.SetBattleSceneData(-1, true, false, true, false);
			yield return new WaitWhile(() => {
				return CNetworkRequest.isStatusConnecting;
			});
			CNetworkRequest.ReqApiTutorialRegister("tutorial_world_01");
			yield return new WaitWhile(() => {
				return CNetworkRequest.isStatusConnecting;
			});
			CScene.Del("Tutorial");
		}

		/// <summary>
		/// Same steps as TutorialCoroutine1 without the opening story, using a different battle and
		/// registering tutorial_world_02.
		/// </summary>
		IEnumerator TutorialCoroutine2() {
			m_bTutorialPlaying = true;
			/* 初回実行 */
			CScene.AddTask("Tutorial");

			/* 最初の1フレームは空シーンADVを挿入するから */
			yield return null;
			yield return null;

			CTutorial.SetCursorBox(0, m_StageSymbol.SymbolData[0].m_StgIconTrans.gameObject, new Vector2(0, -20), new Vector2(50, -100), default, CTutorialCursor.Position.Top);
			yield return new WaitWhile(() => {
				/* ステージシンボル選択するまで待つ */
				return m_StageSymbol.m_StageInfo == null;
			});
			CTutorial.CursorBoxDeactivate(0);
			CTutorial.SetCursorBox(0, m_StageSymbol.m_StageInfo.m_QuestList[0].m_GameObject, new Vector2(0, 20), new Vector2(50, 50), default, CTutorialCursor.Position.Top);
			yield return new WaitWhile(() => {
				/* クエスト選択選択するまで待つ */
				return m_StageSymbol.m_StageInfo.m_QuestDetail.IsActive() == false;
			});
			CTutorial.CursorBoxDeactivate(0);
			m_StageSymbol.m_StageInfo.m_QuestDetail.m_bTutorial = true;
			GameObject btn = m_StageSymbol.m_StageInfo.m_QuestDetail.m_DetailTrans.Find("Base/Btn_Challange").gameObject;
			CTutorial.SetCursorBox(0, btn, new Vector2(0, 20), new Vector2(50, 50), default, CTutorialCursor.Position.Top);
			yield return new WaitWhile(() => {
				/* クエスト選択選択するまで待つ */
				return m_StageSymbol.m_StageInfo.m_QuestDetail.m_bTutorialChallengePush == false;
			});
			CTutorial.CursorBoxDeactivate(0);
			yield return CTutorial.FixedBattleStart("tutorial_battle_03001");
			yield return CHome.SetBattleSceneData(-1, true, false, true, false);
			yield return new WaitWhile(() => {
				return CNetworkRequest.isStatusConnecting;
			});
			CNetworkRequest.ReqApiTutorialRegister("tutorial_world_02");
			yield return new WaitWhile(() => {
				return CNetworkRequest.isStatusConnecting;
			});
			CScene.Del("Tutorial");
		}

		/// <summary>
		/// Loads the event info panel with its reward item and background image hidden, plus the
		/// back button; without group data it returns before m_BtnCtr is initialized or any button
		/// is registered.
		/// </summary>
		void	UiInit() {
			Transform btn_tran;
			m_EventInfoTrans = CResource.LoadPrefabTrans("Information_Event.prefab", "Information_Event", m_UiSafeArea, UtDefine.EAssetBundleType.UI_Quest);
			m_EventInfoTrans.Find("Reward_Item").gameObject.SetActive(false);
			m_EventInfoTrans.GetComponent<Image>().enabled = false;
			CGameObjCtr.AddChildCanvas(m_EventInfoTrans.gameObject, 100);
			m_BackBtnObj= CResource.LoadPrefab("Btn_Back_Horizontal.prefab", "Btn_Back_Horizontal", m_UiSafeArea, UtDefine.EAssetBundleType.UI_Common);
			DQuestGroupData groupData = DQuestGroup.GetData(CQuestSearch.GetWorldIdToGroupId(m_WorldData.m_sID));
			if (groupData == null) {
				return;
			}

			m_BtnCtr.Initialize(m_UiCanvasTrans.GetComponent<RectTransform>());
			m_BtnCtr.AddButton(BackBtnKey, m_BackBtnObj, _PushButton);
			btn_tran = m_EventInfoTrans.Find("Btn_Event_Top");

			// The event top button is shown and registered only for event groups.
			if (groupData.m_sDispSelect == DQuestDefine.GROUP_EVENT) {
				btn_tran.gameObject.SetActive(true);
				m_BtnCtr.AddButton(EventTopBtnKey, btn_tran.gameObject, _PushButton);
			}
			else {
				btn_tran.gameObject.SetActive(false);
			}
		}

		void	UiUpdate() {
			m_BtnCtr.Update();
		}

		/// <summary>
		/// Back closes the open stage info, or else goes to the home top. Event top opens the
		/// world's event with callbacks that hide and then restore the three canvases, and goes to
		/// the home top when there is no event ID.
		/// </summary>
		void	_PushButton(CButton i_Btn) {
			
			switch (i_Btn.m_Key) {
				case BackBtnKey: {
					if (m_StageSymbol.IsStageInfoOpen()) {
						m_StageSymbol.StageInfoBackKey();
					} else {
						CHomeTop.SceneSetting();
					}
					CSound.PlaySE(10001);
				}
				break;
				case EventTopBtnKey: {
					if (string.IsNullOrEmpty(m_WorldData.m_sEventID) == false) {
						CEventMain.SceneSetting(m_WorldData.m_sEventID, "", true, () => {
							m_MapCanvasTrans.gameObject.SetActive(false);
							m_UiCanvasTrans.gameObject.SetActive(false);
							m_InfoCanvasTrans.gameObject.SetActive(false);
						}, () => {
							m_MapCanvasTrans.gameObject.SetActive(true);
							m_UiCanvasTrans.gameObject.SetActive(true);
							m_InfoCanvasTrans.gameObject.SetActive(true);
						});
					} else {
						CHomeTop.SceneSetting();
					}
					CSound.PlaySE(10000);
				}
				break;
				default:
					break;

			}
		}

		/// <summary>
		/// One queued entry of the appear animation, holding the stage symbol to reveal.
		/// </summary>
		public class CStageAppearWork {
			public CHomeWorldStageSymbol.CSymbolData m_SymbolData;
		}

		/// <summary>
		/// Steps of StageAppearUpdate; None is never assigned in this class.
		/// </summary>
		private enum AppearSeq {
			None = 0,
			Start = 1,
			MoveCamera = 2,
			SymbolAppear = 3,
			RoadAppear = 4,
			RegistNetwork = 5,
		}

		public enum Seq {
			Main = 0,
			Tutorial = 1,
		}

		/// <summary>
		/// States of UpdateTrans; End is the only one in which Update runs the map.
		/// </summary>
		private enum TransSeq {
			None = 0,
			End = 1,
			Normal = 2,
			First_ADV_Start = 3,
			First_ADV = 4,
			First_ADV_Story_End = 5,
			First_Eff_Start = 6,
			First_Eff = 7,
			Appear_Start = 8,
			Appear_Play = 9,
		}
	}
}
