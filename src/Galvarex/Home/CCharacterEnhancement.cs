/*
 * Runs the character enhancement screen of the home menu. A player first picks a character from a
 * list, then works in one of four tabs: parameter enhancement, skill enhancement, rebuild or EX
 * rebuild. Start loads the prefabs, finds the three root canvases and opens every character's
 * image bundles. Update then advances a MODE state machine once per frame: list → enhancement
 * panel → server request → production → result → back to the panel. The static SceneSetting
 * overloads must run before the scene so m_CallType and the priority are set. The static response
 * handlers store the before and after character data that the REINFORCE_0 and REBUILD_0 steps
 * read.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;
using Obdanor.Feature;
using Spine.Unity;
using Galvarex;
using Galvarex.Unit;
using Galvarex.Game;
using SelbeDex;
using Galvarex.Adv;
using Galvarex.MD;
using Galvarex.Network;
using SelbeDex.Json;

namespace Galvarex.Home{

	/// <summary>
	/// A single scene controller whose components are added at runtime. Start publishes it through
	/// m_Instance, and every tab component is attached to the UI panels found in Start.
	/// </summary>
	public class CCharacterEnhancement : CAssetBundleCollectorMonoBehaviour
	{
		/// <summary>
		/// Each value is a position in both m_lstFixedBtnName and m_lstFixedBtnDir, so all three
		/// must keep the same order. _PushFixedButton turns a pressed button's name index straight
		/// into this enum.
		/// </summary>
		private enum FixedButton: int
		{
			Back_Horizontal,
			Menu,
			Character_Information,
			Chara,
			Skill,
			Rebuild,
			Extention,
			Strengthen,
			Select_Cancel,
			Guide,
		};

		/// <summary>
		/// States of Update. The *_WAIT states poll until the CharacterDetail scene has loaded. The
		/// numbered groups step through server reply, production, result window and cleanup, one
		/// step per frame at most.
		/// </summary>
		public enum MODE: int
		{
			NONE,
			START,
			ENHANCE_LIST,
			LIST_DETAIL_WAIT,
			LIST_DETAIL,
			ENHANCE,
			ENHANCE_DETAIL_WAIT,
			ENHANCE_DETAIL,
			QUEST_LIST,
			LIMIT_DIALOG,
			REINFORCE_0,
			REINFORCE_1,
			REINFORCE_2,
			SKILLUP_0,
			SKILLUP_1,
			SKILLUP_2,
			SKILLUP_3,
			REBUILD_0,
			REBUILD_1,
			REBUILD_2,
			RESULT,
			GOTO_,
		}

		/// <summary>
		/// The ordinal indexes the header_title array in ChangeMode and the fmenu array in
		/// SetFixedButtonSelected. The order CHARA, SKILL, REBUILD, EX_REBUILD must therefore stay
		/// as it is.
		/// </summary>
		public enum LIST_MODE
		{
			CHARA,
			SKILL,
			REBUILD,
			EX_REBUILD,
		}

		/// <summary>
		/// Decides what a selection in the list does. GameSetting and PartySetting hand back the
		/// chosen possession ID and leave. Possession and Normal open the enhancement panel.
		/// </summary>
		public enum CallType
		{
			// Characterタグから開いた時はこれ
			Normal,
			GameSetting,			// パーティ編成とかで開いた時はこれ
			PartySetting,			// パーティ編成とかで開いた時はこれ
			Possession,             // 一覧とかで開いた時はこれ
		}

		/// <summary>
		/// Steps of the character enhancement tutorial, advanced by ChrTutorial. STEP_NONE is 0,
		/// which is the value IsTutorial tests against.
		/// </summary>
		private enum CHR_TUTORIAL
		{
			STEP_NONE,
			STEP_05,
			STEP_06,
			STEP_07,
			STEP_08,
			STEP_09,
			STEP_10,
			STEP_11,
			STEP_12,
			STEP_END,
		}

		/// <summary>
		/// Steps of the skill tutorial, advanced by SklTutorial. Each step waits on an adventure
		/// scene or on the tutorial cursor being cleared.
		/// </summary>
		private enum SKL_TUTORIAL
		{
			STEP_NONE,
			STEP_04,
			STEP_05,
			STEP_06,
			STEP_07,
			STEP_END,
		}

		/// <summary>
		/// Registered on the server when the STEP_11 enhancement completes. Checked with
		/// IsTutorialClear both to start the tutorial and to bind the hardware back key.
		/// </summary>
		public const string m_strTutorialID = "tutorial_character_enhancement";

		public static CCharacterEnhancement m_Instance = null;
		/// <summary>
		/// The 500 here is only used until Start overwrites it with the item_enhance_lim constant,
		/// which itself falls back to 500.
		/// </summary>
		public static int PARAMETER_MAX = 500;
		/// <summary>
		/// Button keys used by m_BtnCtr. The entry at each position matches the FixedButton value
		/// and the path in m_lstFixedBtnDir at the same position.
		/// </summary>
		private List<string> m_lstFixedBtnName = new List<string> {
				"Btn_Back_Horizontal",
				"Btn_Menu",
				"Btn_Character_Information",
				"Btn_Chara",
				"Btn_Skill",
				"Btn_Rebuild",
				"Btn_Extention",
				"Btn_Strengthen",
				"Btn_Select_Cancel",
				"Btn_Guide",
		};
		/// <summary>
		/// Paths are relative to the ENHANCE panel root (m_dicUI[MODE.ENHANCE]), one path per
		/// button name.
		/// </summary>
		private List<string> m_lstFixedBtnDir = new List<string> {
				"Header_Title/Btn_Back_Horizontal",
				"Header_Title/Btn_Menu",
				"Chara_Strengthen/Character_Info/Content_Chara_Information/Basic_Info/Base/Object/Btn_Character_Information",
				"Chara_Strengthen/Material_List/Content_Btn_Strengthen_Category/Btn_Chara",
				"Chara_Strengthen/Material_List/Content_Btn_Strengthen_Category/Btn_Skill",
				"Chara_Strengthen/Material_List/Content_Btn_Strengthen_Category/Btn_Rebuild",
				"Chara_Strengthen/Material_List/Content_Btn_Strengthen_Category/Btn_Extention",
				"Chara_Strengthen/Material_List/Content_Total/Btn_Strengthen",
				"Chara_Strengthen/Material_List/Content_Total/Btn_Select_Cancel",
				"Header_Title/Title/Btn_Guide",
		};
		/// <summary>
		/// Filled by SetFixedButton. The Menu slot holds null, which keeps each later button at its
		/// FixedButton position for SetFixedButtonSelected.
		/// </summary>
		private List<CButton> m_lstFixedButton = new List<CButton>();
		/// <summary>
		/// Guide window IDs per tab. Used both for the first-visit guide in ENHANCE_LIST and for
		/// the Guide button on the current tab.
		/// </summary>
		private Dictionary<LIST_MODE, string> m_dicGuide = new Dictionary<LIST_MODE, string> {
			{LIST_MODE.CHARA, "guide_chara_reinforcement"},
			{LIST_MODE.SKILL, "guide_skill_reinforcement"},
			{LIST_MODE.REBUILD, "guide_rebuild"},
			{LIST_MODE.EX_REBUILD, "guide_ex_rebuild"},
		};
		private CButtonCtr m_BtnCtr = new CButtonCtr();

		/// <summary>
		/// Read and written by Update, _BackKey, _PushFixedButton and EnhanceExec. Each frame's
		/// behaviour depends entirely on this value.
		/// </summary>
		public MODE m_Mode;                                     // モード
		/// <summary>
		/// Changed only at the very end of ChangeMode. Code inside ChangeMode therefore still sees
		/// the previous tab here.
		/// </summary>
		private LIST_MODE m_ListMode;

		/// <summary>
		/// One content panel per tab. ChangeMode activates exactly one of the four.
		/// </summary>
		private Dictionary<LIST_MODE, Transform> m_dicListUI = new Dictionary<LIST_MODE, Transform>();
		private Transform m_CanvasList;
		private Transform m_Canvas;

		/// <summary>
		/// Only ENHANCE, QUEST_LIST and RESULT are filled, in Start. Looking up any other mode
		/// throws.
		/// </summary>
		private Dictionary<MODE, Transform> m_dicUI = new Dictionary<MODE, Transform>();
		/// <summary>
		/// Added in the START state. Provides the selected index and the tutorial flags
		/// m_bTutorial0803 and m_bTutorial0804.
		/// </summary>
		private CCharacterList m_EnhancementList = null;
		/// <summary>
		/// Created on the first ChangeMode and destroyed by _BackKey, so the next selection builds
		/// it again with the new index.
		/// </summary>
		private CEnhancementCharacterInfo m_CharaInfo = null;
		/// <summary>
		/// Created lazily for the CHARA tab. Unlike the other tab components, _BackKey keeps it and
		/// only resets it.
		/// </summary>
		private CCharacterEnhancementList m_EnhanceList = null;
		private CSkillEnhancement m_SkillEnhance = null;
		private CRebuild m_Rebuild = null;
		private CExRebuild m_ExRebuild = null;
		/// <summary>
		/// A new CEnhancementResult is attached by each EnhanceExec call and destroyed in RESULT or
		/// GOTO_. It is null between runs.
		/// </summary>
		private CEnhancementResult m_Result = null;
		/// <summary>
		/// Added once to this GameObject on the first execution and reused for every later one.
		/// </summary>
		private CEnhancementProduction m_Production = null;
		private Transform m_MaterialListContent;
		/// <summary>
		/// Index into the CEnhancementCharacters list. It is taken from the character list and used
		/// by every tab and by CreateSpine.
		/// </summary>
		private int m_SelectIndex;
		/// <summary>
		/// Set by SetCoinUI. Pressing Strengthen does nothing while the player's coins are below
		/// this value.
		/// </summary>
		public long m_UseCoin;
		/// <summary>
		/// Passed to CCharacterList.Restart when returning to the list. It becomes true after any
		/// execution and also after returning from the detail screen.
		/// </summary>
		private bool m_bReinforced = false;
		/// <summary>
		/// A UI object created in Start that holds the single character Spine model shown in the
		/// rebuild tabs.
		/// </summary>
		public Transform m_SpineParent;
		private CAllyUnit m_AllyUnit;
		private GameObject m_SpineObj = null;

		/// <summary>
		/// Update does nothing until Start has yielded once, so no state runs before all prefabs
		/// and panels exist.
		/// </summary>
		private bool m_bStartEnd = false;
		/// <summary>
		/// Polled in LIMIT_DIALOG. It is kept across frames while the OK press waits for the
		/// network.
		/// </summary>
		private CDialog m_Dialog = null;

		// 編成のクエストUIを使い回す編成から使ってもクエストが出る可能性もあるので
		private GameObject m_QuestListUI = null;

		private CItemDetailWindow m_ItemDetail = null;

		/// <summary>
		/// Messages are chosen by fixed index in SetCoinUI. Index 11 replaces a level error when
		/// parameters can still be raised. Indices 0, 1 and 2 go to the red texts, and the rest go
		/// to the blue text.
		/// </summary>
		private string[] m_strMessageTbl = {
			"アイテムを選択してください。",
			"必要アイテムが不足しています",
			"OPが不足しています",
			"Lv上限に達しているため強化できません",
			"Lvが最大のため強化できません",
			"必要なレベルに達していません",
			"これ以上リビルドできません",
			"これ以上EXリビルドできません",
			"リビルド条件が特殊なキャラのためここでは強化できません",
			"これ以上リビルドできません",
			"このキャラのEXリビルドは解放されていません",
			"パラメータ強化が可能です",
		};

		// アシストチュートリアル
		private CHR_TUTORIAL m_ChrTutorial = CHR_TUTORIAL.STEP_NONE;
		private SKL_TUTORIAL m_SklTutorial = SKL_TUTORIAL.STEP_NONE;
		/// <summary>
		/// Set to false when PlayTutorialAdv starts and to true once the Adv scene is gone. The
		/// tutorial steps wait on it.
		/// </summary>
		private bool m_bTutorialAdvEnd = false;
		/// <summary>
		/// Tutorial steps STEP_08, STEP_11 and SKL STEP_06 wait for this to become null.
		/// REINFORCE_0 and _BackKey clear it.
		/// </summary>
		private CTutorialCursor m_TutorialCursor = null;
		public bool IsStrengthenBtnOn()
		{
			// Reports whether the Strengthen button is currently interactable, as last set by
			// SetCoinUI.
			return m_BtnCtr.GetButton(m_lstFixedBtnName[(int)FixedButton.Strengthen]).IsInteractable();
		}
		public int GetSelectIndex()
		{
			return m_SelectIndex;
		}
		public GameObject GetQuestListUI()
		{
			return m_QuestListUI;
		}
		public CItemDetailWindow GetItemDetail()
		{
			return m_ItemDetail;
		}

		/// <summary>
		/// Handed to CHomeMode.DelSubMode when a character is chosen for GameSetting or
		/// PartySetting.
		/// </summary>
		private static CHomeMode.ModeChangeCallBack m_ModeBackCallBack = null;
		/// <summary>
		/// Canvas draw priority set by SceneSetting. The detail screen opened from the list gets
		/// this value plus 10.
		/// </summary>
		private static int m_DrawPriority = 0;

		/// <summary>
		/// Static, so the value set by SceneSetting before the scene loads is still there when
		/// START runs.
		/// </summary>
		private static CallType m_CallType = CallType.Normal;
		/// <summary>
		/// Cleared by both SceneSetting overloads. Set to the chosen character's possession ID just
		/// before a GameSetting or PartySetting selection returns.
		/// </summary>
		public static string m_DecisionCharaPossID = "";			// キャラ選択終了の結果

		/// <summary>
		/// Written by the static response handlers, then read in REINFORCE_0 and REBUILD_0 once the
		/// request has finished.
		/// </summary>
		public static CCharacters.CParameter m_BeforeCharacter;
		public static CCharacters.CParameter m_AfterCharacter;
		/// <summary>
		/// Success string from the parameter enhancement reply. REINFORCE_0 copies it into the
		/// character info panel.
		/// </summary>
		public static string m_strSuccess;

		public bool IsTutorial()
		{
			// Only the character tutorial counts here. While it is active, the Skill, Rebuild,
			// Extention and Character_Information buttons are ignored.
			return m_ChrTutorial != 0;
		}

		/// -------------------------------------------------------
		///  終了
		/// <summary></summary>
		protected override void OnDestroy()
		{
			// After the base class releases its asset bundles, a forced collection and an unload
			// of unused assets free the memory this screen used.
			base.OnDestroy();
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
		}

		/// -------------------------------------------------------
		/// シーン設定
		/// <summary></summary>
		public static void SceneSetting(CallType i_CallType = CallType.Normal, CHomeMode.EMode mode = CHomeMode.EMode.CharacterEnhancement)
		{
			// Opens the screen as a full home mode. The mode passed in is what START and
			// ENHANCE_LIST later read from CHomeMode.GetNowMode, and only the four enhancement
			// modes have list titles.
			m_DrawPriority = 0;
			m_CallType = i_CallType;
			m_ModeBackCallBack = null;

			m_DecisionCharaPossID = "";

			CHomeMode.SetNextMode(mode);
		}

		/// -------------------------------------------------------
		/// シーン設定
		/// <summary></summary>
		public static void SceneSetting(int i_Priority, CallType i_CallType = CallType.Normal, CHomeMode.ModeChangeCallBack i_ModeBackCallBack = null)
		{
			// Opens the screen as a sub mode over the current one. The priority and the return
			// callback are used when a GameSetting or PartySetting selection ends.
			m_DrawPriority = i_Priority;
			m_CallType = i_CallType;
			m_ModeBackCallBack = i_ModeBackCallBack;

			m_DecisionCharaPossID = "";

			CHomeMode.AddSubMode(CHomeMode.EMode.CharacterEnhancement);
		}

		/// -------------------------------------------------------
		/// 初期化
		/// <summary></summary>
		IEnumerator Start()
		{
			// Runs as a coroutine. m_Instance is set first so other components can reach this
			// screen during loading.
			m_Instance = this;		
			PARAMETER_MAX = (int)DConstDef.GetData("item_enhance_lim").GetInteger(500L);

			CMaterials.Set();

			// シーンのオブジェクト取得
			m_Canvas = null;
			m_CanvasList = null;
			Transform transform_canvas_dialog = null;

			// Searches this scene's root objects for Canvas, CanvasList and Canvas_Dialog by name.
			// The later Find calls assume all three were present.
			UnityEngine.SceneManagement.Scene scene = this.gameObject.scene;
			Scene _scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(scene.name);
			GameObject[] rootgameobjs = _scene.GetRootGameObjects();
			for (int i = 0; i < rootgameobjs.Length; ++i)
			{
				if(rootgameobjs [i].name == "Canvas")
				{
					m_Canvas = rootgameobjs [i].transform;
					CCanvasOrder.SetPriority(m_Canvas, m_DrawPriority);
				}
				else if(rootgameobjs [i].name == "CanvasList")
				{
					m_CanvasList = rootgameobjs[i].transform;
					CCanvasOrder.SetPriority(m_CanvasList, m_DrawPriority);
				}
				else if(rootgameobjs [i].name == "Canvas_Dialog")
				{
					transform_canvas_dialog = rootgameobjs[i].transform;
				}
			}
			// The shared list prefab is loaded into CanvasList with its scroll view and possession
			// count hidden.
			GameObject prefabListUI = CResource.LoadPrefab("Object_List.prefab", "Object_List", m_CanvasList.Find("SafeArea"), UtDefine.EAssetBundleType.UI_Common);
			
			prefabListUI.transform.Find("Scroll View").gameObject.SetActive(false);
			prefabListUI.transform.Find("Title_List_Chara/Base_possession/Text_possession").gameObject.SetActive(false);

			Transform tran = m_Canvas.Find("SafeArea");
			CResource.LoadPrefab("BG_Filter.prefab", "BG_Filter", tran, UtDefine.EAssetBundleType.UI_Common);
			CResource.LoadPrefab("Object_Chara_Strengthen.prefab", "Object_Chara_Strengthen", tran, UtDefine.EAssetBundleType.UI_Chara_Strength);
			// These panels are loaded inactive and shown later by their own flows.
			CResource.LoadPrefab("Quest_Top.prefab", "Quest_Top", tran, UtDefine.EAssetBundleType.UI_Quest).SetActive(false);
			CResource.LoadPrefab("Btn_Back_Horizontal.prefab", "Btn_Back_Horizontal", tran, UtDefine.EAssetBundleType.UI_Common).SetActive(false);
			CResource.LoadPrefab("Strengthen_Result_Character.prefab", "Strengthen_Result_Character", tran, UtDefine.EAssetBundleType.UI_Chara_Strength).SetActive(false);

			m_QuestListUI = CResource.LoadPrefab("Window_Search_Quest_List_Another.prefab", "Window_Search_Quest_List_Another", tran, UtDefine.EAssetBundleType.UI_Chara_Strength);
			m_QuestListUI.SetActive(false);

			// 別Canvasのアイテム詳細ダイアログのロード
			Transform tran_dialog = transform_canvas_dialog.Find("SafeArea");
			// The item detail window lives on the dialog canvas, so it draws above the enhancement
			// panel. Its component is added here and the window starts hidden.
			GameObject itemDetailWindowPrefab = CResource.LoadPrefab("Window_Dialg_Item_Detail.prefab", "Window_Dialg_Item_Detail", tran_dialog, UtDefine.EAssetBundleType.UI_ItemList);
			m_ItemDetail = itemDetailWindowPrefab.AddComponent<CItemDetailWindow>();
			m_ItemDetail.gameObject.SetActive(false);

			// パネルを取得
			m_dicUI[MODE.ENHANCE] = m_Canvas.Find("SafeArea/Object_Chara_Strengthen");
			m_dicUI[MODE.QUEST_LIST] = m_Canvas.Find("SafeArea/Window_Search_Quest_List");
			m_dicUI[MODE.RESULT] = m_Canvas.Find("SafeArea/Strengthen_Result_Character");
			m_dicListUI[LIST_MODE.CHARA] = m_dicUI[MODE.ENHANCE].Find("Chara_Strengthen/Material_List/Content_Chara_Strengthen");
			m_dicListUI[LIST_MODE.SKILL] = m_dicUI[MODE.ENHANCE].Find("Chara_Strengthen/Material_List/Content_Skill_Strengthen");
			m_dicListUI[LIST_MODE.REBUILD] = m_dicUI[MODE.ENHANCE].Find("Chara_Strengthen/Material_List/Content_Rebuild");
			m_dicListUI[LIST_MODE.EX_REBUILD] = m_dicUI[MODE.ENHANCE].Find("Chara_Strengthen/Material_List/Content_Ex_Rebuild");
			// The scroll content that CCharacterEnhancementList.AddListObject fills on every frame
			// of ENHANCE_LIST and ENHANCE.
			m_MaterialListContent = m_dicListUI[LIST_MODE.CHARA].Find("Base/Scroll View/Viewport/Content");

			// Resets the static list counter in CCharacterEnhancementList so this scene's list
			// starts from zero.
			CCharacterEnhancementList.m_SetListCount = 0;

			// アイコンを非表示にするにはイメージをOFFにしないといけない...
			m_dicListUI[LIST_MODE.REBUILD].Find("Rebuild_Chara/Image_Spine").gameObject.GetComponent<Image>().enabled = false;
			m_dicListUI[LIST_MODE.EX_REBUILD].Find("Rebuild_Chara/Image_Spine").gameObject.GetComponent<Image>().enabled = false;

			Transform spineRoot = m_dicUI[MODE.ENHANCE].Find("Chara_Strengthen/Material_List");
			
			// spineの親をuiで作る事で　あとは、CharacterParamCtrl.ScaleCalculationでサイズが調整される
			GameObject spineParent = CGameObjCtr.CreateUI(spineRoot, "Spine");
			
			// Copies anchors, pivot, position, scale and size from Material_List, so the Spine
			// parent covers exactly the same area.
			RectTransform spineRect = spineParent.GetComponent<RectTransform>();
			RectTransform parentRect = spineRoot.gameObject.GetComponent<RectTransform>();
			spineRect.anchorMax = parentRect.anchorMax;
			spineRect.anchorMin = parentRect.anchorMin;
			spineRect.pivot = parentRect.pivot;
			spineRect.anchoredPosition3D = parentRect.anchoredPosition3D;
			spineRect.localScale = parentRect.localScale;
			spineRect.sizeDelta = parentRect.sizeDelta;
			m_SpineParent = spineParent.transform;

			// The button controller works on the main canvas. The canvas stays hidden until a
			// character is chosen in ENHANCE_LIST.
			m_BtnCtr.Initialize(m_Canvas.gameObject.GetComponent<RectTransform>());
			m_Canvas.gameObject.SetActive(false);

			// 編成では事前にキャラ所持数分のスパインを事前に用意し、
			// 「SpineParent」内を非表示で設定しておき、強化モード内でONにして表示
			// 強化画面終了とともにOFFに戻す

			CEnhancementCharacters.Clear();
			foreach(var chr in CCharacters.m_lstParam)
			{
				CEnhancementCharacters.AddCharacter(chr);

				// 全ての画像のアセットバンドルを展開しておく
				int[] reference = new int[10];
				int[] thumbnail = new int[10];
				Galvarex.Game.CGameWork.FillSettingIndex(chr, ref reference, ref thumbnail);
				OpenCharacterImageAssetBundle(chr, 0);
				foreach (int thum in thumbnail)
				{
					if(thum != 0)
					{
						OpenCharacterImageAssetBundle(chr, thum);
					}
				}
			}
			
			// START runs on the first Update after this yield, once m_bStartEnd is true.
			m_Mode = MODE.START;
			yield return null;
			m_bStartEnd = true;
		}

		/// -------------------------------------------------------
		/// 更新
		/// <summary></summary>
		void Update()
		{
			if (!m_bStartEnd)
				return;

			switch(m_Mode){
				// Attaches the character list component and picks its type from m_CallType. Only
				// the Normal call type looks up a title by home mode.
				case MODE.START:
					// キャラ選択シーン開始
					// パラメータの設定を行わないモードを引数に渡す

					m_EnhancementList = gameObject.AddComponent<CCharacterList>();
					if(m_CallType == CallType.GameSetting)
					{
						// キャラ
						m_EnhancementList.Init(this, CCharacterList.TYPE.C_GAME_SETTING, m_CanvasList, "キャラ一覧");
					}
					else if(m_CallType == CallType.PartySetting)
					{
						// キャラ
						m_EnhancementList.Init(this, CCharacterList.TYPE.C_PARTY_SETTING, m_CanvasList, "キャラ一覧");
					}
					else if(m_CallType == CallType.Possession)
					{
						// キャラ
						m_EnhancementList.Init(this, CCharacterList.TYPE.C_BROWSING, m_CanvasList, "キャラ一覧");
					}
					else
					{
						// GetNowMode must be one of these four keys, otherwise the lookup throws.
						Dictionary<CHomeMode.EMode, string> dicModeName = new Dictionary<CHomeMode.EMode, string> {
							{CHomeMode.EMode.CharacterEnhancement, "キャラ強化"},
							{CHomeMode.EMode.SkillEnhancement, "スキル強化"},
							{CHomeMode.EMode.Rebuild, "リビルド"},
							{CHomeMode.EMode.Extension, "EXリビルド"},
						};

						CHomeMode.EMode mode = CHomeMode.GetNowMode();
						m_EnhancementList.Init(this, CCharacterList.TYPE.C_ENHANCE, m_CanvasList, dicModeName[mode]);
					}
					m_Mode = MODE.ENHANCE_LIST;
				break;

				// キャラ選択
				case MODE.ENHANCE_LIST:
					// Refills the material list content each frame, except when the list is only
					// used to pick a character.
					if(m_CallType != CallType.GameSetting && m_CallType != CallType.PartySetting)
					{
						// 使えるアイテムだけにする
						CCharacterEnhancementList.AddListObject(m_MaterialListContent, false);
					}

					// キャラ画面終了
					CCharacterList.RESULT result = m_EnhancementList.GetResult();
					// A detail screen that asked to go to enhancement also lands here. Its static
					// flag is cleared first so it is handled only once.
					if(result == CCharacterList.RESULT.SELECTED || CCharacterDetail.m_bGoToEnhancement == true)
					{
						CCharacterDetail.m_bGoToEnhancement = false;
						// 配置オブジェクト取得
						m_SelectIndex = m_EnhancementList.GetSelectedIndex();

						// The possession ID is read at once from the current index, then the sub
						// mode closes and Update goes idle in NONE.
						if(m_CallType == CallType.GameSetting)
						{
							// ※ここでキャラを取得してしまうとインデックスが変わってしまう事がある
							m_DecisionCharaPossID = CEnhancementCharacters.GetList()[m_SelectIndex].m_strPossessionID;
							CHomeMode.DelSubMode(m_ModeBackCallBack);
							m_Mode = MODE.NONE;
						}
						else if(m_CallType == CallType.PartySetting)
						{
							m_DecisionCharaPossID = CEnhancementCharacters.GetList()[m_SelectIndex].m_strPossessionID;
							CHomeMode.DelSubMode(m_ModeBackCallBack);
							m_Mode = MODE.NONE;
						}
						else
						{
							// ここからフラグをfalseにする
							m_bReinforced = false;
							
							// 使えるアイテムだけにする
							CEnhancementCharacters.MakeAfterParam(m_SelectIndex, 0, new int[5]{0, 0, 0, 0, 0});
							CCharacterEnhancementList.MakeMaterialList();
							// m_EnhanceList exists only when coming back to the list after an
							// earlier selection. It is refreshed for the new index.
							if (m_EnhanceList != null)
							{
								m_EnhanceList.Init3(m_SelectIndex);
							}
							
							m_Canvas.gameObject.SetActive(true);
							
							SetFixedButton();
							SetCoinUI(0);
							CreateSpine();
							
							// Calling ChangeMode for all four tabs creates each tab's component,
							// so the Init2 calls below and the tab buttons never find null. The
							// switch then picks the visible tab.
							ChangeMode(LIST_MODE.CHARA);
							ChangeMode(LIST_MODE.SKILL);
							ChangeMode(LIST_MODE.REBUILD);
							ChangeMode(LIST_MODE.EX_REBUILD);

							CHomeMode.EMode eMode = CHomeMode.GetNowMode();
							switch(eMode)
							{
								case CHomeMode.EMode.CharacterEnhancement:
									ChangeMode(LIST_MODE.CHARA);
									SetCoinUI(0);
								break;
								case CHomeMode.EMode.SkillEnhancement:
									ChangeMode(LIST_MODE.SKILL);
									SetCoinUI(0);
									// The guide window opens automatically only on its first boot,
									// per guide ID.
									if (CGuideWindow.IsFirstBoot(m_dicGuide[LIST_MODE.SKILL]))
									{
										CGuideWindow.Create(m_dicGuide[LIST_MODE.SKILL]);
									}
								break;
								case CHomeMode.EMode.Rebuild:
									ChangeMode(LIST_MODE.REBUILD);
									m_Rebuild.Init2();
									if (CGuideWindow.IsFirstBoot(m_dicGuide[LIST_MODE.REBUILD]))
									{
										CGuideWindow.Create(m_dicGuide[LIST_MODE.REBUILD]);
									}
								break;
								case CHomeMode.EMode.Extension:
									ChangeMode(LIST_MODE.EX_REBUILD);
									m_ExRebuild.Init2();
									if (CGuideWindow.IsFirstBoot(m_dicGuide[LIST_MODE.EX_REBUILD]))
									{
										CGuideWindow.Create(m_dicGuide[LIST_MODE.EX_REBUILD]);
									}
								break;
							}
							SetFixedButtonSelected(m_ListMode);

							// The tutorial adventure bundle is opened before any tutorial step can
							// play it.
							CheckOpenAssetBundle("adv_tutorial.arc");
							// Picks the tutorial start step from the list's flags. If 0804 is set,
							// there is no tutorial. If 0803 is not set, it starts at STEP_05.
							// Otherwise it resumes at STEP_08, whose cursor is already null, so
							// tutorial_0803 plays on the next frame.
							if (m_ListMode == LIST_MODE.CHARA)
							{
								if (!CGameWork.IsTutorialClear(m_strTutorialID))
								{
									if (m_EnhancementList.m_bTutorial0804)
									{
										m_ChrTutorial = CHR_TUTORIAL.STEP_NONE;
									}
									else if (!m_EnhancementList.m_bTutorial0803)
									{
										m_ChrTutorial = CHR_TUTORIAL.STEP_05;
									}
									else
									{
										m_ChrTutorial = CHR_TUTORIAL.STEP_08;
									}
								}
							}

							m_Mode = MODE.ENHANCE;
						}
					}
					// キャラ詳細へ移行
					else if(result == CCharacterList.RESULT.DETAIL)
					{
						// Opens the detail screen above this one (priority +10) and waits in
						// LIST_DETAIL_WAIT for its scene to load.
						CHomeMode.AddSubMode(CHomeMode.EMode.CharacterDetail);

						m_SelectIndex = m_EnhancementList.GetSelectedIndex();
						CCharacterDetail.SetCharacter(CEnhancementCharacters.GetParam(m_SelectIndex).m_CParam);
						CCharacterDetail.SetPriority(m_DrawPriority + 10);
						m_Mode = MODE.LIST_DETAIL_WAIT;
					}
					else if(result == CCharacterList.RESULT.END)
					{
						// Leaving the list closes the sub mode for the two selection call types
						// and goes back to the home top for all others.
						if(m_CallType == CallType.GameSetting || m_CallType == CallType.PartySetting)
						{
							CHomeMode.DelSubMode();
						}
						else
						{
							CHomeTop.SceneSetting();
						}
						m_Mode = MODE.NONE;
					}
				break;

				// 強化画面で画面更新
				case MODE.ENHANCE:
					// m_BtnCtr is updated only in this state, so the fixed buttons respond only
					// while the enhancement panel is idle.
					m_BtnCtr.Update();
					if(m_CallType != CallType.GameSetting && m_CallType != CallType.PartySetting)
					{
						// 使えるアイテムだけにする
						CCharacterEnhancementList.AddListObject(m_MaterialListContent, false);
					}
					
					// キャラ選択
					if (m_EnhanceList != null)
					{
						// Tutorial steps advance only on the CHARA list and while no adventure
						// scene is playing.
						if (CAdv.IsPlaying() == false)
						{
							ChrTutorial();
							SklTutorial();
						}
					}
				break;

				// キャラ詳細へ移行
				case MODE.LIST_DETAIL_WAIT:
					// Waits for the CharacterDetail scene to become valid before hiding the list,
					// so the screen is never left empty.
					Scene scene = SceneManager.GetSceneByName("CharacterDetail");
					if(scene.IsValid())
					{
						m_EnhancementList.DispSw(false);
						m_Mode = MODE.LIST_DETAIL;
					}
				break;

				// キャラ詳細へ移行
				case MODE.ENHANCE_DETAIL_WAIT:
					scene = SceneManager.GetSceneByName("CharacterDetail");
					if(scene.IsValid())
					{
						// 強化一覧を非表示にする
						m_dicUI[MODE.ENHANCE].gameObject.SetActive(false);
						m_Mode = MODE.ENHANCE_DETAIL;
					}
				break;

				// キャラ詳細から帰ってきた
				case MODE.LIST_DETAIL:
				case MODE.ENHANCE_DETAIL:
					// An invalid scene means the detail screen has closed. A request to enhance
					// re-enters ENHANCE_LIST, where the static flag takes the selection branch.
					scene = SceneManager.GetSceneByName("CharacterDetail");
					if(!scene.IsValid())
					{
						// 強化画面へ
						if(CCharacterDetail.m_bGoToEnhancement == true)
						{
							m_Mode = MODE.ENHANCE_LIST;
						}
						else
						{
							// リスト一覧へ戻らない時があるので一旦フラグ
							m_bReinforced = true;

							if(m_Mode == MODE.LIST_DETAIL)
							{
								// 通常一覧へ戻る
								m_EnhancementList.Restart(m_bReinforced);
								m_Mode = MODE.ENHANCE_LIST;
							}
							else
							{
								// Returning to the panel rebuilds the Spine model and restores the
								// current tab's transparency and info panel.
								m_dicUI[MODE.ENHANCE].gameObject.SetActive(true);

								// Spineが消えてしまうので再度作る
								CreateSpine();
								SpineOnOff(m_ListMode);

								m_CharaInfo.ChangeMode(m_ListMode);
								m_Mode = MODE.ENHANCE;
							}
						}
					}
				break;

				case MODE.LIMIT_DIALOG:
					// m_SelectBtn stays -1 until a button is pressed. Pressing OK while a request
					// is running breaks out before m_Dialog is cleared, so the choice is retried
					// next frame.
					if(m_Dialog.m_SelectBtn != -1)
					{
						if(m_Dialog.m_SelectBtn == 0)
						{
							//強化実行
							if(CNetworkRequest.isStatusConnecting)
							{
								break;
							}
							// A false result means no material was chosen, so the panel comes
							// back. On true, EnhanceExec has already set the next mode.
							if (!EnhanceExec())
							{
								m_Mode = MODE.ENHANCE;
							}
						}
						else if(m_Dialog.m_SelectBtn == 1)
						{
							//強化モードに戻す
							m_Mode = MODE.ENHANCE;
						}
						m_Dialog = null;
					}
				break;

				case MODE.REINFORCE_0:
					// Waits until the request has finished without an error. The response handler
					// has filled m_AfterCharacter and m_strSuccess by then.
					if(!CNetworkRequest.isStatusConnecting && !CNetworkRequest.isStatusError)
					{
						// Completing an enhancement at STEP_08 or STEP_11 sets the list flags that
						// the next character selection reads to choose the tutorial start step.
						if(m_ChrTutorial == CHR_TUTORIAL.STEP_08)
						{
							m_EnhancementList.m_bTutorial0803 = true;
						}
						else if(CHR_TUTORIAL.STEP_11 == m_ChrTutorial)
						{
							m_EnhancementList.m_bTutorial0804 = true;
							CNetworkRequest.ReqApiTutorialRegister(m_strTutorialID);
						}
						
						m_CharaInfo.m_CharaParam.m_strSuccess = m_strSuccess;
						CEnhancementCharacters.AfterParamFix(m_AfterCharacter);

						// Clearing the cursor is what lets ChrTutorial leave STEP_08 or STEP_11.
						if (m_TutorialCursor != null)
						{
							m_TutorialCursor.Deactivate();
							m_TutorialCursor = null;
						}

						m_Production.Open();
						m_Mode = MODE.REINFORCE_1;
					}
					break;
				case MODE.REINFORCE_1:
					// The result window is built only after the production has finished.
					if(m_Production.IsEnd())
					{
						m_Result.InitCharacter(m_CharaInfo.m_CharaParam, this);
						m_Result.Open();
						m_Mode = MODE.REINFORCE_2;
					}
				break;
				case MODE.REINFORCE_2:
					// フェード終わるまで待つ
					if(m_Result.IsStarted())
					{
						m_Production.DispOff();
					
						CMaterials.Set();
						m_EnhanceList.UseMaterial();
						CCharacterEnhancementList.MakeMaterialList();
						m_CharaInfo.ChangeMode(m_ListMode);
						SetFixedButtonSelected(m_ListMode);
						m_Mode = MODE.RESULT;
					}
				break;

				case MODE.SKILLUP_0:
					// Completing the skill upgrade at SKL STEP_06 registers that tutorial ID with
					// the server.
					if(!CNetworkRequest.isStatusConnecting && !CNetworkRequest.isStatusError)
					{
						if(m_SklTutorial == SKL_TUTORIAL.STEP_06)
						{
							CNetworkRequest.ReqApiTutorialRegister("tutorial_1303");
						}
						
						m_Production.Open();
						m_Mode = MODE.SKILLUP_1;
					}
				break;
				case MODE.SKILLUP_1:
					if(m_Production.IsEnd())
					{
						m_Result.InitSkill(m_SkillEnhance.m_SkillParam, this);
						m_Result.Open();
						m_Mode = MODE.SKILLUP_2;
					}
				break;
				// Lasts one frame. It only hides the production before waiting for the result to
				// fade out.
				case MODE.SKILLUP_2:
					m_Production.DispOff();
					m_Mode = MODE.SKILLUP_3;
				break;

				case MODE.SKILLUP_3:
					// フェード終わるまで待つ
					if(m_Result.IsModeOut())
					{
						// スキルLvUP
						CMaterials.Set();
						// The skill level is raised locally only after the result window has faded
						// out.
						m_SkillEnhance.SkillLevelUp();
						m_SkillEnhance.Init2();
						m_Mode = MODE.RESULT;
					}
				break;

				case MODE.REBUILD_0:
					if(!CNetworkRequest.isStatusConnecting && !CNetworkRequest.isStatusError)
					{
						if(m_ListMode == LIST_MODE.REBUILD)
						{
							// Fills the result data for rebuild: the character ID, the rebuild
							// level before, and the level cap before and after.
							m_Rebuild.m_RebuildParam.m_strID = m_BeforeCharacter.m_strID;
							m_Rebuild.m_RebuildParam.m_RebuildLevel = m_BeforeCharacter.m_Rebuild;
							m_Rebuild.m_RebuildParam.m_LimitLevel[0] = m_BeforeCharacter.m_LvMax;
							m_Rebuild.m_RebuildParam.m_LimitLevel[1] = m_AfterCharacter.m_LvMax;

							// Points the battle, panel and thumbnail images at the slot whose
							// value equals the new rebuild level, and the last match wins. For
							// example, if m_Rebuild is 2 and reference[3] is 2, m_BattleCharacter
							// and m_CharacterPanel both become 3.
							int[] reference = new int[10];
							int[] thumbnail = new int[10];
							Galvarex.Game.CGameWork.FillSettingIndex(m_AfterCharacter, ref reference, ref thumbnail);
							// 基本的に親側で表示する画像のみ入れ替えられるのでサムネイルを調べて内容が変わっていたらAPIを送る
							int oldBattleIndex = m_AfterCharacter.m_BattleCharacter;
							int oldThumbnailIndex = m_AfterCharacter.m_CharacterThumbnail;
							for(var i = 0; i < thumbnail.Length; i++)
							{
								if (reference[i] == m_AfterCharacter.m_Rebuild)
								{
									m_AfterCharacter.m_BattleCharacter = i;
									m_AfterCharacter.m_CharacterPanel = i;
								}
								if (thumbnail[i] == m_AfterCharacter.m_Rebuild)
								{
									m_AfterCharacter.m_CharacterThumbnail = i;
								}
							}

							// The image request is sent only if the battle or thumbnail index
							// changed. The panel index always follows the battle index.
							if(oldBattleIndex != m_AfterCharacter.m_BattleCharacter ||
								oldThumbnailIndex != m_AfterCharacter.m_CharacterThumbnail)
							{
								CNetworkRequest.ReqApiCharacterImage(m_AfterCharacter.m_PossessionID, m_AfterCharacter.m_BattleCharacter, m_AfterCharacter.m_CharacterPanel, m_AfterCharacter.m_CharacterThumbnail);
							}
						}
						else if(m_ListMode == LIST_MODE.EX_REBUILD)
						{
							m_ExRebuild.m_ExRebuildParam.m_strID = m_BeforeCharacter.m_strID;
							m_ExRebuild.m_ExRebuildParam.m_RebuildLevel = m_BeforeCharacter.m_Rebuild;
							m_ExRebuild.m_ExRebuildParam.m_LimitLevel[0] = m_BeforeCharacter.m_LvMax;
							m_ExRebuild.m_ExRebuildParam.m_LimitLevel[1] = m_AfterCharacter.m_LvMax;
						}
					
						m_Production.Open();
						m_Mode = MODE.REBUILD_1;
					}
				break;
				case MODE.REBUILD_1:
					// Also waits for the network, since REBUILD_0 may have sent the image request.
					if(m_Production.IsEnd() && !CNetworkRequest.isStatusConnecting)
					{
						if(m_ListMode == LIST_MODE.REBUILD)
						{
							m_Result.InitRebuild(m_Rebuild.m_RebuildParam, this);
						}
						else
						{
							m_Result.InitExRebuild(m_ExRebuild.m_ExRebuildParam, this);
							m_ExRebuild.MaterialIconOff();
						}
						m_Result.Open();
						m_Mode = MODE.REBUILD_2;
					}
				break;
				// Lasts one frame. It rebuilds the Spine model because a rebuild can change the
				// battle image.
				case MODE.REBUILD_2:
						// 降臨するとこで使用
						m_Production.DispOff();
	
						CMaterials.Set();
						m_CharaInfo.ChangeMode(m_ListMode, m_SelectIndex);
						SetFixedButtonSelected(m_ListMode);
						CreateSpine();
						m_Mode = MODE.RESULT;
				break;

				// 結果
				case MODE.RESULT:
					// IsModeNone means the result window closed normally. The result component is
					// destroyed so the next EnhanceExec can attach a fresh one.
					if(m_Result.IsModeNone())
					{
						m_BtnCtr.Enable(true);

						if(m_ListMode == LIST_MODE.REBUILD)
						{
							m_SkillEnhance.Init3(m_SelectIndex);
						}

						// 消し忘れずに
						Destroy(m_dicUI[MODE.RESULT].gameObject.GetComponent<CEnhancementResult>());
						m_Result = null;

						if(m_ListMode == LIST_MODE.SKILL)
						{
							m_SkillEnhance.Enable(true);
							m_SkillEnhance.Init2();
						}
						else
						{
							// The CHARA tab consumed its materials in REINFORCE_2, so only the
							// other tabs consume them here. CHARA only clears its selection
							// counts.
							if(m_ListMode != LIST_MODE.CHARA)
							{
								UseMaterial();
							}
							SetCoinUI(0);
							if(m_ListMode == LIST_MODE.CHARA)
							{
								m_EnhanceList.CountClear();
							}
						}
						m_CharaInfo.ChangeMode(m_ListMode, m_SelectIndex);
						SetFixedButtonSelected(m_ListMode);
						
						m_Mode = MODE.ENHANCE;
					}
				else if(m_Result.IsGoToRebuild() || m_Result.IsGoToCharacterEnhancement() || m_Result.IsGoToExRebuild())
				{
					// フェードアウト
					m_BtnCtr.Enable(true);
					CFade.FadeOutFrame(Color.black, CSystem.GetFps() / 2);
					m_Mode = MODE.GOTO_;
				}
				break;
				case MODE.GOTO_:
					if (CFade.IsEnd())
					{
						// Materials are consumed on the tab that ran the execution, before
						// ChangeMode switches m_ListMode.
						UseMaterial();
						SetCoinUI(0);
						if(m_Result.IsGoToRebuild())
						{
							m_EnhanceList.CountClear();
							ChangeMode(LIST_MODE.REBUILD);
							m_Rebuild.Init2();
						}
						else if(m_Result.IsGoToCharacterEnhancement())
						{
							if(m_ListMode == LIST_MODE.REBUILD)
							{
								m_SkillEnhance.Init3(m_SelectIndex);
							}

							ChangeMode(LIST_MODE.CHARA);
							m_EnhanceList.Init2();
						}
						else if(m_Result.IsGoToExRebuild())
						{
							m_EnhanceList.CountClear();
							ChangeMode(LIST_MODE.EX_REBUILD);
							m_ExRebuild.Init2();
						}
					
						m_Result.Close();
						// 消し忘れずに
						Destroy(m_dicUI[MODE.RESULT].gameObject.GetComponent<CEnhancementResult>());
						m_Result = null;
					
						SetFixedButtonSelected(m_ListMode);
						
						m_Mode = MODE.ENHANCE;
						// The tab switch happens while the screen is black, then it fades back in
						// over the same half second.
						CFade.FadeInFrame(Color.black, CSystem.GetFps() / 2);
					}
				break;
			}
		}

		private void _BackKey()
		{
			// During a tutorial the back key is ignored until the last step. At STEP_END it ends
			// the tutorial and continues.
			if (m_ChrTutorial != CHR_TUTORIAL.STEP_NONE)
			{
				if (m_ChrTutorial != CHR_TUTORIAL.STEP_END)
					return;
				m_ChrTutorial = CHR_TUTORIAL.STEP_NONE;
			}
			else if (m_SklTutorial != SKL_TUTORIAL.STEP_NONE)
			{
				if (m_SklTutorial != SKL_TUTORIAL.STEP_END)
					return;
				m_SklTutorial = SKL_TUTORIAL.STEP_NONE;
			}

			if (m_TutorialCursor != null)
			{
				m_TutorialCursor.Deactivate();
				m_TutorialCursor = null;
			}
			
			// Only the idle enhancement panel can go back. Other states keep running.
			if (m_Mode != MODE.ENHANCE)
				return;

			m_Canvas.gameObject.SetActive(false);
			m_EnhancementList.Restart(m_bReinforced);

			if (m_EnhanceList != null)
			{
				m_EnhanceList.CountClear();
				m_EnhanceList.Reset();
			}
			// The skill, rebuild, EX rebuild and info components are destroyed so the next
			// selection builds them for the new index. m_EnhanceList is kept and only reset.
			if (m_SkillEnhance != null)
			{
				Destroy(m_SkillEnhance);
				m_SkillEnhance = null;
			}
			if (m_Rebuild != null)
			{
				m_Rebuild.Reset();
				Destroy(m_Rebuild);
				m_Rebuild = null;
			}
			if (m_ExRebuild != null)
			{
				m_ExRebuild.Reset();
				Destroy(m_ExRebuild);
				m_ExRebuild = null;
			}
			if (m_CharaInfo != null)
			{
				Destroy(m_CharaInfo);
				m_CharaInfo = null;
			}

			CSound.PlaySE(10001);
			m_Mode = MODE.ENHANCE_LIST;
		}

		/// -------------------------------------------------------
		/// 固定のボタン情報生成
		/// <summary></summary>
		private void _PushFixedButton(CButton i_Btn)
		{
			// Maps the pressed button's key to its position in m_lstFixedBtnName. A key not in the
			// list is ignored.
			int iX = m_lstFixedBtnName.IndexOf(i_Btn.m_Key);
			if (iX == -1)
			{
				return;
			}

			FixedButton eFB = (FixedButton)iX;

			switch (eFB)
			{
				case FixedButton.Menu: // 下記固定
				return;
				case FixedButton.Back_Horizontal:
					_BackKey();
				break;

				// キャラ情報シーンヘ
				case FixedButton.Character_Information:
					if (IsTutorial())
						return;

					CHomeMode.AddSubMode(CHomeMode.EMode.CharacterDetail);

					// Uses the list's current selection and opens the detail screen with the
					// second argument true. ENHANCE_DETAIL_WAIT then hides this panel.
					m_SelectIndex = m_EnhancementList.GetSelectedIndex();
					CCharacterDetail.SetCharacter(CEnhancementCharacters.GetParam(m_SelectIndex).m_CParam, true);
				
					CSound.PlaySE(10000);

					m_Mode = MODE.ENHANCE_DETAIL_WAIT;
					break;

				// Not blocked by IsTutorial, since the character tutorial itself runs on this tab.
				case FixedButton.Chara:
					CSound.PlaySE(10000);
					ChangeMode(LIST_MODE.CHARA);
					SetFixedButtonSelected(m_ListMode);
					m_EnhanceList.Init2();
					break;
				case FixedButton.Skill:
					if (IsTutorial())
						return;

					CSound.PlaySE(10000);
					ChangeMode(LIST_MODE.SKILL);
					SetFixedButtonSelected(m_ListMode);
					m_SkillEnhance.Init2();
					break;
				case FixedButton.Rebuild:
					if (IsTutorial())
						return;

					CSound.PlaySE(10000);
					ChangeMode(LIST_MODE.REBUILD);
					SetFixedButtonSelected(m_ListMode);
					m_Rebuild.Init2();
					break;
				case FixedButton.Extention:
					if (IsTutorial())
						return;

					CSound.PlaySE(10000);
					ChangeMode(LIST_MODE.EX_REBUILD);
					SetFixedButtonSelected(m_ListMode);
					m_ExRebuild.Init2();
					break;

				case FixedButton.Strengthen: // 強化実行
					// Does nothing while a request is running or while coins are below the cost
					// last shown by SetCoinUI.
					if(CNetworkRequest.isStatusConnecting || CGameWork.m_PlayerData.m_Coins < m_UseCoin)
					{
						return;
					}

					CSound.PlaySE(10000);

					CEnhancementCharacters.CParameter param = CEnhancementCharacters.GetParam(m_SelectIndex);
					// Characters that are not official members get a confirmation showing their
					// limit date first. The request waits in LIMIT_DIALOG.
					if(param.m_CParam.m_bOfficialMember == false)
					{
						// 残り時間表示
						string strMsg = (param.m_bHeroine == true) ? param.m_CParam.m_HeroineSettingData.m_sName : param.m_CParam.m_SettingData.m_sName;
						strMsg += "は仮加入中です。\n";
						strMsg += string.Format("{0}年{1}月{2}日{3}時{4}分までに\n正式加入しないといなくなります。\nその場合、使用した素材とOPは戻りません。\n強化してもよろしいですか？", param.m_LimitDate.Year, param.m_LimitDate.Month, param.m_LimitDate.Day, param.m_LimitDate.Hour, param.m_LimitDate.Minute);
						m_Dialog = new CDialog(CDialog.EType.OkCancel, CDialog.ETitle.Confirmation, strMsg);
						m_Mode = MODE.LIMIT_DIALOG;
					}
					else
					{
						EnhanceExec();
					}
				break;

				case FixedButton.Select_Cancel: // 選択キャンセル
					// 素材リスト初期化
					CSound.PlaySE(10001);
					// Clears the material selection counts on the CHARA list.
					m_EnhanceList.CountClear();
				break;
				case FixedButton.Guide:	// ガイドウィンドウ
					// Shows the guide for whichever tab is active.
					if(m_ChrTutorial != CHR_TUTORIAL.STEP_NONE)
						return;
					CGuideWindow.Create(m_dicGuide[m_ListMode]);
					CSound.PlaySE(10000);
					break;
			}
		}

		/// -------------------------------------------------------
		/// 固定のボタンをセット
		/// <summary></summary>
		private void SetFixedButton()
		{
			for (int i = 0; i < m_lstFixedBtnName.Count; i++)
			{
				string strBtnName = m_lstFixedBtnName[i];
				string strDir = m_lstFixedBtnDir[i];

				// 他シーンから戻ってきた時消えてたら作り直し
				CButton pBtn = null;
				// The Menu object is hidden and a null entry is added, so later buttons keep their
				// FixedButton positions in m_lstFixedButton.
				if (strBtnName == m_lstFixedBtnName[(int)FixedButton.Menu])
				{
					m_dicUI[MODE.ENHANCE].Find(strDir).gameObject.SetActive(false);
					m_lstFixedButton.Add(pBtn);
				}
				else
				{
					// A button is registered only if the controller has no object under that name
					// yet, so repeated selections do not register it twice.
					if (m_BtnCtr.GetButtonObj(strBtnName) == null)
					{
						pBtn = m_BtnCtr.AddButton
						(
							strBtnName,
							m_dicUI[MODE.ENHANCE].Find(strDir).gameObject,
							_PushFixedButton,
							null,
							null,
							null,
							null,
							null
						);
						m_lstFixedButton.Add(pBtn);
					}
				}
			}

			// The hardware back key is bound to _BackKey only after the tutorial has been cleared.
			if(CGameWork.IsTutorialClear(m_strTutorialID))
			{
				m_lstFixedButton[(int)FixedButton.Back_Horizontal].SetAndroidBackKey(() => _BackKey());
			}
		}

		/// -------------------------------------------------------
		/// 固定のボタン選択状態をセット
		/// <summary></summary>
		private void SetFixedButtonSelected(FixedButton fb)
		{
			// Turns every switch off, then lights only the button whose position equals fb. Null
			// entries still count as positions.
			foreach (CButton btn in m_lstFixedButton)
			{
				if (btn != null)
				{
					btn.SetSwitch(false);
				}
			}

			// 指定のボタンを1回点灯させて止める
			int iX = 0;
			foreach (CButton fb_btn in m_lstFixedButton)
			{
				if (fb_btn != null && iX == (int)fb)
				{
					fb_btn.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
					fb_btn.SetSwitch(true);
					break;
				}
				iX++;
			}
		}

		/// -------------------------------------------------------
		/// 固定のボタン選択状態をセット
		/// <summary></summary>
		private void SetFixedButtonSelected(LIST_MODE list_mode)
		{
			// Maps the tab ordinal to its button. For example, LIST_MODE.SKILL (1) gives
			// FixedButton.Skill.
			FixedButton[] fmenu = {FixedButton.Chara, FixedButton.Skill, FixedButton.Rebuild, FixedButton.Extention};
			SetFixedButtonSelected(fmenu[(int)list_mode]);
		}

		/// <summary>
		/// Sends the request for the current tab and moves to its first waiting state. It returns
		/// false and changes nothing when no material is chosen.
		/// </summary>
		private bool EnhanceExec()
		{
			CEnhancementCharacters.CParameter param = CEnhancementCharacters.GetParam(m_SelectIndex);
			// モードによって呼び出すAPIを変更する
			if(m_ListMode == LIST_MODE.CHARA)
			{
				string[] arr = m_EnhanceList.GetUseMaterial();
				if (arr.Length == 0)
					return false;

				// The production reads the request's possession ID and the chosen materials.
				CNetworkRequest.ReqApiCharacterReinforce(param.m_strPossessionID, arr);
				if (m_Production == null)
				{
					m_Production = gameObject.AddComponent<CEnhancementProduction>();
				}
				m_Production.InitCharacter(m_Canvas.Find("SafeArea"), param, arr);
				m_Mode = MODE.REINFORCE_0;
			}
			else if(m_ListMode == LIST_MODE.SKILL)
			{
				// The skill request sends the skill group ID instead of the materials. The
				// material IDs are only used by the production.
				string[] arr = m_SkillEnhance.GetUseMaterial();
				if (arr == null || arr.Length == 0)
					return false;

				CNetworkRequest.ReqApiCharacterSkillup(param.m_strPossessionID, m_SkillEnhance.m_SkillParam.m_strSkillGroupID);
				if (m_Production == null)
				{
					m_Production = gameObject.AddComponent<CEnhancementProduction>();
				}
				m_Production.InitCharacter(m_Canvas.Find("SafeArea"), param, arr);
				m_SkillEnhance.Enable(false);

				m_Mode = MODE.SKILLUP_0;
			}
			else if(m_ListMode == LIST_MODE.REBUILD)
			{
				// Rebuild and EX rebuild both continue in REBUILD_0, which branches on m_ListMode.
				List<string> arr = m_Rebuild.GetUseMaterial();
				if (arr.Count == 0)
					return false;

				CNetworkRequest.ReqApiCharacterRebuild(param.m_strPossessionID);
				if (m_Production == null)
				{
					m_Production = gameObject.AddComponent<CEnhancementProduction>();
				}
				m_Production.InitRebuild(this, m_Canvas.Find("SafeArea"), param, arr);
				m_Mode = MODE.REBUILD_0;
			}
			else if(m_ListMode == LIST_MODE.EX_REBUILD)
			{
				string str_mat = m_ExRebuild.GetUseMaterial();
				if (str_mat == null || str_mat == "")
					return false;

				CNetworkRequest.ReqApiCharacterExRebuild(param.m_strPossessionID);
				if (m_Production == null)
				{
					m_Production = gameObject.AddComponent<CEnhancementProduction>();
				}
				m_Production.InitExRebuild(m_Canvas.Find("SafeArea"), param, str_mat);
				m_Mode = MODE.REBUILD_0;
			}
			// Every path that sent a request reaches here. A new result component is attached,
			// buttons are disabled until RESULT or GOTO_, and m_bReinforced is set.
			m_Result = m_dicUI[MODE.RESULT].gameObject.AddComponent<CEnhancementResult>();
			m_BtnCtr.Enable(false);

			m_bReinforced = true;
			return true;
		}
		/// <summary>
		/// Shows one tab's panel, sets the header and Spine transparency, updates the info panel,
		/// and creates the tab's component on first use.
		/// </summary>
		private void ChangeMode(LIST_MODE list_mode)
		{
			m_dicListUI[LIST_MODE.CHARA].gameObject.SetActive(list_mode == LIST_MODE.CHARA);
			m_dicListUI[LIST_MODE.SKILL].gameObject.SetActive(list_mode == LIST_MODE.SKILL);
			m_dicListUI[LIST_MODE.REBUILD].gameObject.SetActive(list_mode == LIST_MODE.REBUILD);
			m_dicListUI[LIST_MODE.EX_REBUILD].gameObject.SetActive(list_mode == LIST_MODE.EX_REBUILD);

			SpineOnOff(list_mode);

			// ヘッダー
			string[] header_title = {"キャラ強化", "スキル強化", "リビルド", "EXリビルド",};
			m_dicUI[MODE.ENHANCE].Find("Header_Title/Title/Txt_Title").gameObject.GetComponent<TextMeshProUGUI>().text = header_title[(int)list_mode];

			// 選択キャンセルボタンOFF
			m_BtnCtr.GetButtonObj("Btn_Select_Cancel").SetActive(list_mode == LIST_MODE.CHARA);

			// マスターから名前を
			CEnhancementCharacters.CParameter ep = CEnhancementCharacters.GetParam(m_SelectIndex);

			if (m_CharaInfo == null)
			{
				m_CharaInfo = m_dicUI[MODE.ENHANCE].Find("Chara_Strengthen/Character_Info").gameObject.AddComponent<CEnhancementCharacterInfo>();
				m_CharaInfo.Init(list_mode, m_SelectIndex);
				m_CharaInfo.SetExpUI(0);
			}
			else
			{
				m_CharaInfo.ChangeMode(list_mode, m_SelectIndex);
			}

			if(list_mode == LIST_MODE.CHARA)
			{
				if (m_EnhanceList == null)
				{
					// The CHARA list is created once. Later switches to CHARA reset its selection
					// instead.
					m_EnhanceList = m_dicListUI[list_mode].gameObject.AddComponent<CCharacterEnhancementList>();
					m_EnhanceList.Init(m_Canvas, m_SelectIndex);
				}
				else
				{
					m_EnhanceList.Reset();
				}
			}
			else if (list_mode == LIST_MODE.SKILL)
			{
				if (m_SkillEnhance == null)
				{
					m_SkillEnhance = m_dicListUI[list_mode].gameObject.AddComponent<CSkillEnhancement>();
					m_SkillEnhance.Init(m_Canvas, m_SelectIndex);
				}
			}
			else if (list_mode == LIST_MODE.REBUILD)
			{
				if (m_Rebuild == null)
				{
					m_Rebuild = m_dicListUI[list_mode].gameObject.AddComponent<CRebuild>();
					m_Rebuild.Init(m_Canvas, m_SelectIndex);
				}
			}
			else if (list_mode == LIST_MODE.EX_REBUILD)
			{
				if (m_ExRebuild == null)
				{
					m_ExRebuild = m_dicListUI[list_mode].gameObject.AddComponent<CExRebuild>();
					m_ExRebuild.Init(m_Canvas, m_SelectIndex);
				}
			}

			m_ListMode = list_mode;
		}

		/// <summary>
		/// Sets the cost, shows the owned coins, chooses at most one tab message plus the coin
		/// warning, and enables Strengthen only when nothing blocks it.
		/// </summary>
		public void SetCoinUI(long use_coin)
		{
			CEnhancementCharacters.CParameter ep = CEnhancementCharacters.GetParam(m_SelectIndex);

			Transform trUI = m_dicUI[MODE.ENHANCE].Find("Chara_Strengthen/Material_List/Content_Total");
			
			// 消費OP
			m_UseCoin = use_coin;
			trUI.Find("Img_base_Use_Op/Num_Use_Op").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(m_UseCoin);
			
			// OP所持数
			TextMeshProUGUI text = trUI.Find("Img_base_Stock_Op/Num_Stock_Op").gameObject.GetComponent<TextMeshProUGUI>();
			text.text = CString.ChangeCommaNumberL(CGameWork.m_PlayerData.m_Coins);
			text.color = Color.white;
			
			// 注意文言
			bool isEnhance = true;
			Transform trText = trUI.Find("Attention/Text_Attention");
			// All attention texts are hidden first, so only the ones chosen below stay visible.
			foreach(Transform tr in trText)
			{
				tr.gameObject.SetActive(false);
			}
			if(m_ListMode == LIST_MODE.CHARA)
			{
				// パラメータ強化やスキル強化はOPだけ足りない事があるので分ける必要あり
				string strErr = null;
				// A maximum level or level cap is an error unless parameters can still be raised.
				// Example: level at max with parameter room and 0 materials shows blue message 11
				// and red message 0, with Strengthen off. With 2 materials only message 11 shows
				// and Strengthen is on.
				if(ep.IsLevelMax())
				{
					strErr = m_strMessageTbl[4];
				}
				else if(ep.IsLevelLimit())
				{
					strErr = m_strMessageTbl[3];
				}

				if(strErr != null && !ep.IsEnhMax())
				{
					strErr = null;

					// Lvが最大でも限界突破パラメータがくっつく時があるので
					GameObject obEnh = trText.Find("Text_Attention_Blue_01").gameObject;
					obEnh.SetActive(true);
					obEnh.GetComponent<TextMeshProUGUI>().text = m_strMessageTbl[11];
					isEnhance = (m_EnhanceList != null && 0 < m_EnhanceList.GetTotalCount());
				}

				if(strErr != null)
				{
					GameObject ob = trText.Find("Text_Attention_Blue_01").gameObject;
					ob.SetActive(true);
					ob.GetComponent<TextMeshProUGUI>().text = strErr;
					isEnhance = false;
				}
				else if(m_EnhanceList != null && m_EnhanceList.GetTotalCount() == 0)
				{
					GameObject ob = trText.Find("Text_Attention_Red_01").gameObject;
					ob.SetActive(true);
					ob.GetComponent<TextMeshProUGUI>().text = m_strMessageTbl[0];
					isEnhance = false;
				}
			}
			else if(m_ListMode == LIST_MODE.SKILL)
			{
				if(m_SkillEnhance != null)
				{
					// The level-up check comes before the material check, so a skill at max level
					// shows only message 4.
					if(!m_SkillEnhance.IsLevelUpOk())
					{
						GameObject ob = trText.Find("Text_Attention_Blue_01").gameObject;
						ob.SetActive(true);
						ob.GetComponent<TextMeshProUGUI>().text = m_strMessageTbl[4];
						isEnhance = false;
					}
					else if(!m_SkillEnhance.IsEnough())
					{
						GameObject ob = trText.Find("Text_Attention_Red_01").gameObject;
						ob.SetActive(true);
						ob.GetComponent<TextMeshProUGUI>().text = m_strMessageTbl[1];
						isEnhance = false;
					}
				}
			}
			else if(m_ListMode == LIST_MODE.REBUILD)
			{
				string strErr = null;
				// The first matching rule wins. At rebuild level 4, the message depends on the
				// heroine flag. Other heroines cannot rebuild here, and a character below its
				// level cap gets message 5.
				if(ep.m_RebuildLevel == 4)
				{
					strErr = (ep.m_bHeroine == true) ? m_strMessageTbl[9] : m_strMessageTbl[6];
				}
				else if(ep.m_bHeroine == true)
				{
					strErr = m_strMessageTbl[8];
				}
				else if(ep.IsLevelLimit() == false)
				{
					strErr = m_strMessageTbl[5];
				}

				if(strErr != null)
				{
					GameObject ob = trText.Find("Text_Attention_Blue_01").gameObject;
					ob.SetActive(true);
					ob.GetComponent<TextMeshProUGUI>().text = strErr;
					isEnhance = false;
				}
				else if(m_Rebuild != null && !m_Rebuild.IsEnough())
				{
					GameObject ob = trText.Find("Text_Attention_Red_01").gameObject;
					ob.SetActive(true);
					ob.GetComponent<TextMeshProUGUI>().text = m_strMessageTbl[1];
					isEnhance = false;
				}
			}
			else if(m_ListMode == LIST_MODE.EX_REBUILD)
			{
				string strErr = null;
				// Checked in order: heroine, limit max, level max, rebuild level below 4, not at
				// level cap. Only when all pass does the material shortage check run.
				if(ep.m_bHeroine == true)
				{
					strErr = m_strMessageTbl[10];
				}
				else if(ep.IsLevelLimitMax())
				{
					strErr = m_strMessageTbl[7];
				}
				else if(ep.IsLevelMax())
				{
					// 見た目は最大限到達時の文言だが判定はレベルで行わないと駄目
					strErr = m_strMessageTbl[4];
				}
				else if(ep.m_RebuildLevel < 4)
				{
					strErr = m_strMessageTbl[5];
				}
				else if(ep.IsLevelLimit() == false)
				{
					strErr = m_strMessageTbl[5];
				}

				if(strErr != null)
				{
					GameObject ob = trText.Find("Text_Attention_Blue_01").gameObject;
					ob.SetActive(true);
					ob.GetComponent<TextMeshProUGUI>().text = strErr;
					isEnhance = false;
				}
				else if(m_ExRebuild != null && !m_ExRebuild.IsEnough())
				{
					GameObject ob = trText.Find("Text_Attention_Red_01").gameObject;
					ob.SetActive(true);
					ob.GetComponent<TextMeshProUGUI>().text = m_strMessageTbl[1];
					isEnhance = false;
				}
			}
			
			// OP所持数不足
			if(CGameWork.m_PlayerData.m_Coins < m_UseCoin)
			{
				GameObject ob = trText.Find("Text_Attention_Red_02").gameObject;
				ob.SetActive(true);
				ob.GetComponent<TextMeshProUGUI>().text = m_strMessageTbl[2];
				isEnhance = false;
				text.color = Color.red;
			}

			m_BtnCtr.Enable(m_lstFixedBtnName[(int)FixedButton.Strengthen], isEnhance);
			
			// The campaign note is always hidden.
			trUI.Find("Attention/Campaign").gameObject.SetActive(false);
		}

		#region spine
		/// <summary>
		/// Consumes the selected materials on whichever tab is current. It must be called before
		/// m_ListMode changes.
		/// </summary>
		private void UseMaterial()
		{
			if(m_ListMode == LIST_MODE.CHARA)
			{
				m_EnhanceList.UseMaterial();
			}
			else if(m_ListMode == LIST_MODE.SKILL)
			{
				m_SkillEnhance.UseMaterial();
			}
			else if(m_ListMode == LIST_MODE.REBUILD)
			{
				m_Rebuild.UseMaterial();
			}
			else if(m_ListMode == LIST_MODE.EX_REBUILD)
			{
				m_ExRebuild.UseMaterial();
			}
		}

		/// <summary>
		/// Chooses the Spine set from the battle image slot and shows it under m_SpineParent.
		/// Values past the base set list index the skins: with 3 set IDs and a value of 4, skin 1
		/// is used.
		/// </summary>
		private void CreateSpine()
		{
			CEnhancementCharacters.CParameter param = CEnhancementCharacters.GetParam(m_SelectIndex);

			//----------------
			// 画像設定
			//----------------
			int[] reference = new int[10];
			int[] thumbnail = new int[10];
			Galvarex.Game.CGameWork.FillSettingIndex(param.m_CParam, ref reference, ref thumbnail);

			#region ハートへリビルド
			int intBattlePacnelIconNum = reference[param.m_CParam.m_BattleCharacter];
			#endregion

			string srtSpineIdStr = "";
			//キャラのスパイン情報作成
			string strSpineId = "";
			if(param.m_bHeroine)
			{
				srtSpineIdStr = param.m_HeroineData.m_sID;
				// ヒロイン画像 
				if(param.m_HeroineData.m_sHeroineSetID.Length <= intBattlePacnelIconNum)
				{
					// スキン画像
					intBattlePacnelIconNum -= param.m_HeroineData.m_sHeroineSetID.Length;
					strSpineId = param.m_CParam.GetSkinInfo()[intBattlePacnelIconNum].m_Data.m_sSkinSetID;
				}
				else
				{
					// 通常強化画像
					strSpineId = param.m_HeroineData.m_sHeroineSetID[intBattlePacnelIconNum];
				}
			}
			else
			{
				srtSpineIdStr = param.m_Data.m_sID;
				if(param.m_Data.m_sCharaSetID.Length <= intBattlePacnelIconNum)
				{
					// スキン画像
					intBattlePacnelIconNum -= param.m_Data.m_sCharaSetID.Length;
					strSpineId = param.m_CParam.GetSkinInfo()[intBattlePacnelIconNum].m_Data.m_sSkinSetID;
				}
				else
				{
					// 通常強化画像
					strSpineId = param.m_Data.m_sCharaSetID[intBattlePacnelIconNum];
				}
			}

			// The ID needs at least four '_' parts. A fourth part of "3" is swapped for "2", so
			// "a_b_c_3" becomes "a_b_c_2".
			string[] arrDir = strSpineId.Split('_');

			if(arrDir[3] == "3")
			{
				strSpineId = arrDir[0] + "_" + arrDir[1] + "_" + arrDir[2] + "_2";
			}

			// The existing model is kept when its name matches, so repeated calls without a change
			// do no loading.
			if(m_SpineParent.childCount != 0)
			{
				// デバッグ中変化が無い時は作り替えを行わない
				if(m_SpineParent.GetChild(0).name == strSpineId)
				{
					return;
				}

				Destroy(m_SpineParent.GetChild(0).gameObject);
			}

			// ヒロイン段階表示は未対応の為スパインの表示だけ止める
			if (param.m_bHeroine == true)
				return;

			m_AllyUnit = new CAllyUnit(strSpineId, srtSpineIdStr, false, 0);
			m_AllyUnit.LoadSpine(m_SpineParent);

			Transform tr = m_SpineParent.Find(strSpineId);
			if(tr != null)
			{
				GameObject body = tr.gameObject;
				SetupSpineForUGUI(body);
				// Scale 0.4 and anchored position (64, 480) inside the Spine parent.
				RectTransform select_rect = body.GetComponent<RectTransform>();
				select_rect.localScale = new Vector3(0.4f, 0.4f, 0.4f);
				select_rect.anchoredPosition3D = new Vector3(64, 480, 0);
									
				m_SpineObj = body;
			}
		}
		
		private void SetupSpineForUGUI(GameObject spine)
		{
			SkeletonAnimation skeletonAnimation = spine.GetComponent<SkeletonAnimation>();
			if(skeletonAnimation != null)
			{
				// Adds a SkeletonGraphic with the same data asset, hides the mesh renderer and
				// loops "idle_a" on track 0, so the model draws on the UI canvas.
				SkeletonGraphic skeletonGraphic =  SkeletonGraphic.AddSkeletonGraphicComponent(spine, skeletonAnimation.skeletonDataAsset, null);
				spine.GetComponent<MeshRenderer>().enabled = false;
				skeletonGraphic.AnimationState.SetAnimation(0, "idle_a", true);
			}
		}
		
		// オブジェクトスパインのONOFF
		private void SpineOnOff(LIST_MODE list_mode)
		{
			// Only the alpha changes: the model is opaque on the rebuild tabs and fully
			// transparent elsewhere, and it stays active throughout.
			if(m_SpineObj != null)
			{
				if(list_mode == LIST_MODE.REBUILD || list_mode == LIST_MODE.EX_REBUILD)
				{
					m_SpineObj.GetComponent<SkeletonGraphic>().color = Color.white;
				}
				else
				{
					m_SpineObj.GetComponent<SkeletonGraphic>().color = new Color(1,1,1,0);
				}
			}
		}
		#endregion //spine

		#region tutorial
		private void ChrTutorial()
		{
			// No step advances while a request is running.
			if (CNetworkRequest.isStatusConnecting)
				return;

			if (m_ChrTutorial == CHR_TUTORIAL.STEP_05)
			{
				// アシストチュートリアルのアドベンチャーパートを再生する
				StartCoroutine(PlayTutorialAdv("tutorial_0802")); 
				m_ChrTutorial = CHR_TUTORIAL.STEP_06;
			}
			else if (m_ChrTutorial == CHR_TUTORIAL.STEP_06)
			{
				// Waits for the adventure to end and the material to be owned, then preselects it
				// in the list.
				if (m_bTutorialAdvEnd && m_EnhanceList.IsMaterialExist("mat05050009"))
				{
					m_EnhanceList.SetTutorialMaterial("mat05050009");
					m_ChrTutorial = CHR_TUTORIAL.STEP_07;
				}
			}
			else if (m_ChrTutorial == CHR_TUTORIAL.STEP_07)
			{
				// When a material is counted, the cursor points at Strengthen. The step then waits
				// for REINFORCE_0 to clear the cursor.
				if (0 < m_EnhanceList.GetTotalCount())
				{
					var button = m_BtnCtr.GetButton(m_lstFixedBtnName[(int)FixedButton.Strengthen]);
					var description = CTutorialCursor.FrameDescription.NewDescription(CTutorialCursor.FrameType.Box, new Vector2(50.0f, 50.0f), Vector2.zero);
					m_TutorialCursor = CTutorialCursor.Activate(button, CTutorialCursor.Position.Top, null, 0.5f, description);
					m_ChrTutorial = CHR_TUTORIAL.STEP_08;
				}
			}
			else if (m_ChrTutorial == CHR_TUTORIAL.STEP_08)
			{
				if (m_TutorialCursor == null)
				{
					StartCoroutine(PlayTutorialAdv("tutorial_0803")); 
					m_ChrTutorial = CHR_TUTORIAL.STEP_09;
				}
			}
			else if (m_ChrTutorial == CHR_TUTORIAL.STEP_09)
			{
				if (m_bTutorialAdvEnd && m_EnhanceList.IsMaterialExist("mat06050041"))
				{
					m_EnhanceList.SetTutorialMaterial("mat06050041");
					m_ChrTutorial = CHR_TUTORIAL.STEP_10;
				}
			}
			else if (m_ChrTutorial == CHR_TUTORIAL.STEP_10)
			{
				if (0 < m_EnhanceList.GetTotalCount())
				{
					var button = m_BtnCtr.GetButton(m_lstFixedBtnName[(int)FixedButton.Strengthen]);
					var description = CTutorialCursor.FrameDescription.NewDescription(CTutorialCursor.FrameType.Box, new Vector2(50.0f, 50.0f), Vector2.zero);
					m_TutorialCursor = CTutorialCursor.Activate(button, CTutorialCursor.Position.Top, null, 0.5f, description);
					m_ChrTutorial = CHR_TUTORIAL.STEP_11;
				}
			}
			else if (m_ChrTutorial == CHR_TUTORIAL.STEP_11)
			{
				if (m_TutorialCursor == null)
				{
					StartCoroutine(PlayTutorialAdv("tutorial_0804"));
					m_ChrTutorial = CHR_TUTORIAL.STEP_12;
				}
			}
			else if (m_ChrTutorial == CHR_TUTORIAL.STEP_12)
			{
				// The final cursor uses a wider box offset 100 to the right on the back button.
				// That back press ends the tutorial in _BackKey.
				if (m_bTutorialAdvEnd)
				{
					// ミッションページに誘導
					var button = m_BtnCtr.GetButton(m_lstFixedBtnName[(int)FixedButton.Back_Horizontal]);
					var description = CTutorialCursor.FrameDescription.NewDescription(CTutorialCursor.FrameType.Box, new Vector2(258.0f, 58.0f), new Vector2(100.0f, 0.0f));
					m_TutorialCursor = CTutorialCursor.Activate(button, CTutorialCursor.Position.Bottom, null, 0.5f, description);
					m_ChrTutorial = CHR_TUTORIAL.STEP_END;
				}
			}
		}

		private void SklTutorial()
		{
			// Same pattern as ChrTutorial: play an adventure, point at Strengthen, wait for the
			// cursor to clear, then point at back.
			if (CNetworkRequest.isStatusConnecting)
				return;

			if (m_SklTutorial == SKL_TUTORIAL.STEP_04)
			{
				// アシストチュートリアルのアドベンチャーパートを再生する
				StartCoroutine(PlayTutorialAdv("tutorial_1302"));
				m_SklTutorial = SKL_TUTORIAL.STEP_05;
			}
			else if (m_SklTutorial == SKL_TUTORIAL.STEP_05)
			{
				if (m_bTutorialAdvEnd)
				{
					// ボタンにカーソルを表示して誘導
					var button = m_BtnCtr.GetButton(m_lstFixedBtnName[(int)FixedButton.Strengthen]);
					var description = CTutorialCursor.FrameDescription.NewDescription(CTutorialCursor.FrameType.Box, new Vector2(50.0f, 50.0f), Vector2.zero);
					m_TutorialCursor = CTutorialCursor.Activate(button, CTutorialCursor.Position.Top, null, 0.5f, description);
					m_SklTutorial = SKL_TUTORIAL.STEP_06;
				}
			}
			else if (m_SklTutorial == SKL_TUTORIAL.STEP_06)
			{
				// チュートリアルが終わった、次のアドベンチャーパートへ
				if (m_TutorialCursor == null)
				{
					StartCoroutine(PlayTutorialAdv("tutorial_1303"));
					m_SklTutorial = SKL_TUTORIAL.STEP_07;
				}
			}
			else if (m_SklTutorial == SKL_TUTORIAL.STEP_07)
			{
				// ミッションページに誘導
				if (m_bTutorialAdvEnd)
				{
					// ボタンにカーソルを表示して誘導
					var button = m_BtnCtr.GetButton(m_lstFixedBtnName[(int)FixedButton.Back_Horizontal]);
					var description = CTutorialCursor.FrameDescription.NewDescription(CTutorialCursor.FrameType.Box, new Vector2(50.0f, 50.0f), Vector2.zero);
					m_TutorialCursor = CTutorialCursor.Activate(button, CTutorialCursor.Position.Bottom, null, 0.5f, description);
					
					m_SklTutorial = SKL_TUTORIAL.STEP_END;
				}
			}
		}

		/// <summary>
		/// Adds a Tutorial task and starts the Adv scene with id 2102 and the given ID. It waits
		/// while the Adv scene exists, then removes the task and sets the flag.
		/// </summary>
		private IEnumerator PlayTutorialAdv(string str_id)
		{
			m_bTutorialAdvEnd = false;
			CScene.AddTask("Tutorial", null);
			
			// シーン設定
			CAdv.SceneSettingTutorial(2102, str_id);
			// 遷移まち
			yield return new WaitWhile(() => { return CScene.IsExist("Adv"); });
			
			CScene.Del("Tutorial");
			m_bTutorialAdvEnd = true;
		}
		#endregion

		/// <summary>
		/// Handles the parameter enhancement reply. Coins come from after.op, the new character
		/// replaces the stored one, and item counts are updated before REINFORCE_0 reads these
		/// fields.
		/// </summary>
		public static void SetCharacterReinforceResponse(JsonNode json)
		{
			m_BeforeCharacter = new CCharacters.CParameter(json["before"]["character"]);

			JsonNode jsonAfter = json["after"];
			CGameWork.m_PlayerData.m_Coins = jsonAfter["op"].GetLong();
			m_AfterCharacter = new CCharacters.CParameter(jsonAfter["character"]);
			CCharacters.UpdateParameter(m_AfterCharacter);

			// アイテムの個数を更新
			UpdateItemCount(json["before"], jsonAfter);

			m_strSuccess = json["success"].GetString();
		}

		/// <summary>
		/// Same as the enhancement reply, without a success string. It also writes the new
		/// character into CEnhancementCharacters so the tabs show the rebuilt values.
		/// </summary>
		public static void SetCharacterRebuildResponse(JsonNode json)
		{
			// リビルド返信は情報が多くなる
			// キャラ基础信息(结构与list/get的同等相同)
			// 消费OP残量
			// 获得物品信息(变更前)
			// 获得物品信息(变更后)
			m_BeforeCharacter = new CCharacters.CParameter(json["before"]["character"]);

			JsonNode jsonAfter = json["after"];
			CGameWork.m_PlayerData.m_Coins = jsonAfter["op"].GetLong();
			m_AfterCharacter = new CCharacters.CParameter(jsonAfter["character"]);
			CCharacters.UpdateParameter(m_AfterCharacter);
			CEnhancementCharacters.SetParam(m_AfterCharacter);

			// アイテムの個数を更新
			UpdateItemCount(json["before"], jsonAfter);
		}

		public static void SetCharacterSkillupResponse(JsonNode json)
		{
			// Skill replies share the rebuild handling. m_strSuccess is left unchanged.
			SetCharacterRebuildResponse(json);
		}

		/// <summary>
		/// Sets owned item counts from the after list. When the after list is shorter, each before
		/// item missing from it is set to 0. Example: before A, B, C and after A, C means B becomes
		/// 0.
		/// </summary>
		public static void UpdateItemCount(JsonNode json_before, JsonNode json_after)
		{
			List<string> updateList = new List<string>();
						
			int cntItemAfter = CJsonNodeCtr.GetListCount(json_after, "item");
			JsonNode afterItemListNode = json_after["item"];
			for (int i = 0; i < cntItemAfter; i++)
			{
				JsonNode itemListNode = afterItemListNode[i];
				string strItemID = itemListNode["item_id"].GetString();
				// Items the player does not already own are skipped.
				CPossessionItem itemdata = CGameWork.m_PossessionItems.Find(a => a.m_Data.m_sID == strItemID);
				if (itemdata != null)
				{
					itemdata.m_Count = itemListNode["item_quantity"].GetInt();
					updateList.Add(strItemID);
				}
			}

			int cntItemBefore = CJsonNodeCtr.GetListCount(json_before, "item");
			if(cntItemAfter < cntItemBefore)
			{
				JsonNode beforeItemListNode = json_before["item"];
				for (int i = 0; i < cntItemBefore; i++)
				{
					JsonNode itemListNode = beforeItemListNode[i];
					string strItemID = itemListNode["item_id"].GetString();
					if(updateList.IndexOf(strItemID) == -1)
					{
						// リストになければ0にする
						CPossessionItem itemdata = CGameWork.m_PossessionItems.Find(a => a.m_Data.m_sID == strItemID);
						if (itemdata != null)
						{
							itemdata.m_Count = 0;
						}
					}
				}
			}
		}

		/// <summary>
		/// Reports whether any owned character can use each tab. It rebuilds the shared
		/// CEnhancementCharacters list from all characters, and either the experience or the
		/// parameter check sets b_chr.
		/// </summary>
		public static void CheckEnhancement(out bool b_chr, out bool b_skill, out bool b_rebuild, out bool b_ex_rebuild)
		{
			b_chr = b_skill = b_rebuild = b_ex_rebuild = false;
			CMaterials.Set();
			CEnhancementCharacters.Clear();
			foreach(var chr in CCharacters.m_lstParam)
			{
				CEnhancementCharacters.AddCharacter(chr);
			}
			foreach(var ep in CEnhancementCharacters.GetList())
			{
				if(ep.IsExpEnhanceOk())
				{
					b_chr = true;
				}
				if(ep.IsParamEnhanceOk())
				{
					b_chr = true;
				}
				if(ep.IsSkillEnhanceOk())
				{
					b_skill = true;
				}
				if(ep.IsRebuildOk())
				{
					b_rebuild = true;
				}
				if(ep.IsExRebuildOk())
				{
					b_ex_rebuild = true;
				}
			}
		}
	}
}
