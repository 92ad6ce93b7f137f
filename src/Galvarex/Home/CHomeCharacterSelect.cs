// パーティー/サポート編成時のキャラ選択
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Obdanor.Feature;
using Galvarex.Game;
using SelbeDex;
using System;
using Galvarex.MD;

namespace Galvarex.Home
{
	/// <summary>
	/// Character picker screen for a party slot or a support slot. The static SceneSetting methods
	/// fill the static fields and push the CharacterSelect sub mode. This instance's Start reads
	/// those fields to build the list. On leaving, the picks stay in the static m_SelectInfo and
	/// m_DecisionProcess for whoever handles m_ModeBackCallBack. As ISortAndFilterHandler it
	/// receives OnChangeSort and OnChangeFilter from m_SortAndFilter.
	/// </summary>
	public class CHomeCharacterSelect : CAssetBundleCollectorMonoBehaviour, ISortAndFilterHandler
	{
		/// <summary>
		/// Chooses between party and support behaviour: cost display, which formation marks icons
		/// as set, and whether characters already in the formation can be tapped.
		/// </summary>
		private enum Type
		{
			Party,
			Support,
		}

		/// <summary>
		/// One entry per candidate character. The icon fields stay null until the icon coroutine
		/// builds that character's icon, and most methods below return early or skip on null.
		/// </summary>
		public class CCharacterInfo : GalvarexSortableChatracter
		{
			public Transform					m_IconRootTrans;
			public Transform					m_BuffDebuff;
			public CButton						m_IconButton;
			public bool							m_Filtered;
		}

		/// <summary>
		/// One entry per picked character, kept in pick order; that order decides the number on
		/// each badge.
		/// </summary>
		public class CSelectInfo
		{
			public string						m_CharaPossID;
			public CCharacterInfo				m_CharacterInfo;
			public GameObject					m_CounterBatchObj;
			public TextMeshProUGUI				m_CounterBatchText;
		}

		/// <summary>
		/// Holds the single live instance; Awake drops any second one, and SetTutorial reaches the
		/// screen through it.
		/// </summary>
		public static CHomeCharacterSelect m_Instance;

		/// <summary>
		/// Keys given to m_BtnCtr.AddButton and matched in _PushButton. CharaIconBtnKey is shared
		/// by every icon, so each icon button carries its CCharacterInfo as its param object.
		/// </summary>
		public const string BackBtnKey			= "BackBtnKey";
		public const string EnemyBtnKey			= "EnemyBtnKey";
		public const string BonusBtnKey			= "BonusBtnKey";
		public const string DiagramBtnKey		= "DiagramBtnKey";
		public const string EnemyTypeBtnKey		= "EnemyTypeBtnKey";
		public const string TargetCharaBtnKey	= "TargetCharaBtnKey";
		public const string StatusBtnKey		= "StatusBtnKey";
		public const string OkBtnKey			= "OkBtnKey";
		public const string CancelBtnKey		= "CancelBtnKey";
		public const string SortBtnKey			= "SortBtnKey";
		public const string FilterBtnKey		= "FilterBtnKey";
		public const string AscDesBtnKey		= "AscDesBtnKey";
		public const string RemoveBtnKey		= "RemoveBtnKey";
		public const string CharaIconBtnKey		= "CharaIconBtnKey";

		/// <summary>
		/// Assigned in the inspector; Start sets their draw priorities from m_DrawPriority.
		/// </summary>
		[UnityEngine.SerializeField]
		private Transform						m_BgCanvas;
		[UnityEngine.SerializeField]
		private Transform						m_BaseCanvas;
		[UnityEngine.SerializeField]
		private Transform						m_DialogCanvas;
		[UnityEngine.SerializeField]
		private Transform						m_SafeArea;

		private GameObject						m_BgObj;
		public Transform						m_CharaSelectListTrans;
		private GameObject						m_BackBtnObj;
		private Transform						m_TargetCharaTrans;
		private GameObject						m_EnemyInfoObj;
		private GameObject						m_BonusInfoObj;

		/// <summary>
		/// Only looked up in party mode; SetCost returns before touching them in support mode.
		/// </summary>
		private TextMeshProUGUI					m_CostTmp			= null;
		private TextMeshProUGUI					m_CostOverTmp		= null;

		/// <summary>
		/// Filled only when the HomePreparation scene exists. Otherwise it stays empty, so the
		/// enemy type id passed on for compatibility stays "".
		/// </summary>
		private List<CCommonUI.CEnemyType>		m_EnemyTypeList		= new List<CCommonUI.CEnemyType>();
		private bool							m_bDrawStatus		= false;
		public CButtonCtr						m_BtnCtr			= new CButtonCtr();
		public List<CCharacterInfo>				m_CharacterInfo		= new List<CCharacterInfo>();
		public bool								m_bInitEnd			= false;
		/// <summary>
		/// The members of m_CharacterInfo that pass the current sort/filter settings, in sorted
		/// order; the icon coroutine builds icons by walking this list.
		/// </summary>
		public GalvarexSortbleList<CCharacterInfo>	m_FilteredList		= null;
		private bool							m_bTutorial			=false;								// チュートリアルで使っている

		// Setting
		private static Type						m_Type				= Type.Party;
		private static bool						m_bFixedParty		= false;
		private static CFriendFilter.FilterType m_FilterType;
		/// <summary>
		/// The background canvas gets this value and the base canvas gets one more, so the list
		/// draws over the background.
		/// </summary>
		private static int						m_DrawPriority		= 0;
		/// <summary>
		/// A value of 1 switches to single pick: tapping another icon swaps the pick, Cancel is
		/// hidden, no badges are drawn, and SetCost adds only the cost difference against the
		/// target.
		/// </summary>
		private static int						m_SelectMax			= 0;
		private static DEventMotherData			m_EventMotherData	= null;

		/// <summary>
		/// An empty string means no target: the target frame is hidden and the Status and Remove
		/// buttons start disabled.
		/// </summary>
		public static string					m_TargetCharaProssID;								// 現在選択中のキャラ
		/// <summary>
		/// _OnBack writes "back" as well. Both SceneSetting methods reset it to "".
		/// </summary>
		public static string					m_DecisionProcess;									// "ok" or "remove"
		public static string					m_FragmentProssID;									// かけら

		private static CHomeMode.ModeChangeCallBack
														m_ModeBackCallBack;
		/// <summary>
		/// Static so the picks outlive the destroyed screen and can be read after the sub mode is
		/// removed; it is cleared only by SceneSetting and by the sort/filter callbacks.
		/// </summary>
		public static List<CSelectInfo>			m_SelectInfo = new List<CSelectInfo>();

		public CSortAndFilterSupport			m_SortAndFilter;

		/// <summary>
		/// Must be called before the screen's Start runs, because Start reads every field set here.
		/// The filter type is forced to All, so every owned character becomes a candidate.
		/// </summary>
		public static void SceneSettingParty(
					int i_Priority,
					bool i_bFixedParty,
					string i_NowTragetCharaProssID,
					string i_NowFragmentProssID,
					int i_SelectMax,
					CHomeMode.ModeChangeCallBack  i_ModeBackCallBack = null,
					DEventMotherData i_EventMotherData = null)
		{
			m_Type					= Type.Party;
			m_bFixedParty			= i_bFixedParty;
			m_FilterType			= CFriendFilter.FilterType.All;
			m_DrawPriority			= i_Priority;
			m_TargetCharaProssID	= i_NowTragetCharaProssID;
			m_FragmentProssID		= i_NowFragmentProssID;
			m_SelectMax				= i_SelectMax;
			m_ModeBackCallBack		= i_ModeBackCallBack;
			m_SelectInfo.Clear();
			m_DecisionProcess		= "";
			m_EventMotherData		= i_EventMotherData;

			// Pushing the sub mode comes after all fields are written, so the new screen sees the
			// new settings.
			CHomeMode.AddSubMode(CHomeMode.EMode.CharacterSelect, 0);
		}

		/// <summary>
		/// Support variant: a fixed party is never used and event data is cleared. i_FilterType
		/// narrows which characters Start adds to the candidate list.
		/// </summary>
		public static void SceneSettingSupport(
					int i_Priority,
					CFriendFilter.FilterType i_FilterType,
					string i_NowTragetCharaProssID,
					string i_NowFragmentProssID,
					int i_SelectMax,
					CHomeMode.ModeChangeCallBack  i_ModeBackCallBack = null)
		{
			m_Type					= Type.Support;
			m_bFixedParty			= false;
			m_FilterType			= i_FilterType;
			m_DrawPriority			= i_Priority;
			m_TargetCharaProssID	= i_NowTragetCharaProssID;
			m_FragmentProssID		= i_NowFragmentProssID;
			m_SelectMax				= i_SelectMax;
			m_ModeBackCallBack		= i_ModeBackCallBack;
			m_SelectInfo.Clear();
			m_DecisionProcess		= "";
			m_EventMotherData		= null;

			CHomeMode.AddSubMode(CHomeMode.EMode.CharacterSelect, 0);
		}

		/// <summary>
		/// Keeps one instance; a second component that wakes while one is live removes itself.
		/// </summary>
		private void Awake()
		{
			if(m_Instance != null)
			{
				// Destroy(this) removes only this component; its GameObject stays.
				Destroy(this);
				return;
			}

			m_Instance	= this;
		}

		/// <summary>
		/// Hides the base OnDestroy with new and calls it first. It then saves the sort/filter
		/// choices so the next opening can start from them.
		/// </summary>
		private new void OnDestroy()
		{
			base.OnDestroy();
            m_SortAndFilter?.SaveSettings();

			// The check stops a destroyed duplicate from clearing the live instance.
			if(m_Instance == this)
			{
				m_Instance	= null;
			}

			// A full collection runs before UnloadUnusedAssets so that objects held only by this
			// screen no longer keep assets referenced.
			GC.Collect();
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// Moves the sort, filter and title dialogs out of the list prefab onto the dialog canvas,
		/// so they draw at dialog priority. It must run after Start loads the list prefab and
		/// before _GetFileteredList, which reads the settings held by m_SortAndFilter.
		/// </summary>
		private void _InitSortSettings()
		{
			var sortDialogTrans = m_CharaSelectListTrans.Find("Window_Dialog_Sort");
			sortDialogTrans.SetParent(m_DialogCanvas);
			var filterDialogTrans = m_CharaSelectListTrans.Find("Window_Dialog_Filter");
			filterDialogTrans.SetParent(m_DialogCanvas);
			var appearanceDialogTrans = m_CharaSelectListTrans.Find("Window_Dialog_Appearance_Title");
			appearanceDialogTrans.SetParent(m_DialogCanvas);

			// Passing this as the handler is what routes sort and filter changes back to
			// OnChangeSort and OnChangeFilter.
			m_SortAndFilter = new CSortAndFilterSupport(m_BtnCtr, this);
			m_SortAndFilter.SetSortComponent(
				CSortDialog.Usage.PartySetting,
				sortDialogTrans.gameObject.AddComponent<CSortDialog>(),
				m_CharaSelectListTrans.Find("Header_Title_Chara_Select_v/Content_Btn_Header/Btn_Sort"),
				m_CharaSelectListTrans.Find("Header_Title_Chara_Select_v/Content_Btn_Header/Btn_Large_to_Small")
			);
			m_SortAndFilter.SetFilterComponent(
				CFilterDialog.TYPE.CHARACTER_PARTYSETTING,
				filterDialogTrans.gameObject.AddComponent<CFilterDialog>(),
				appearanceDialogTrans.gameObject.AddComponent<COpusFilterDialog>(),
				m_CharaSelectListTrans.Find("Header_Title_Chara_Select_v/Content_Btn_Header/Btn_Filter")
			);
		}

		/// <summary>
		/// Build order matters: canvases and prefabs, then buttons, then the candidate list, target
		/// frame and cost labels, then sort setup and the filtered list, then battle info. The icon
		/// coroutine starts last, once m_FilteredList exists.
		/// </summary>
		private void Start()
		{
			// パーティカメラ背面
			{
				// Canvas 設定
				CCanvasOrder.SetPriority(m_BgCanvas,    m_DrawPriority);
				CCanvasOrder.SetPriority(m_BaseCanvas, m_DrawPriority +1);
				// The dialog canvas is a parent of m_DialogCanvas, found with
				// GetComponentInParent, and gets the fixed dialog priority rather than the screen
				// priority.
				CCanvasOrder.SetPriority(m_DialogCanvas.gameObject.GetComponentInParent<Canvas>(), CCanvasOrder.EPriority.Dialog);

				// Prefab 読込み & 配置
				m_BgObj	= CResource.LoadPrefab("BG_Filter.prefab", "BG_Filter", m_BgCanvas, UtDefine.EAssetBundleType.UI_Common);
				m_BgObj.GetComponent<Image>().color	= Color.white;
			}

			// キャラ選択 リスト画面
			{
				// The list prefab goes under the safe area; every Find below uses paths inside it.
				m_CharaSelectListTrans			= CResource.LoadPrefab("BattlePreparation/Chara_Select_List.prefab", "Chara_Select_List", m_SafeArea, UtDefine.EAssetBundleType.UI_Battle).transform;
				m_BackBtnObj					= m_CharaSelectListTrans.Find("Header_Title_Chara_Select_v/Btn_Back_Horizontal").gameObject;
				m_CharaSelectListTrans.Find("Header_Title_Chara_Select_v/Btn_Menu").gameObject.SetActive(false);
				m_TargetCharaTrans				= m_CharaSelectListTrans.transform.Find("Contents/Left/Base/Frame_Chara_Set");
				m_EnemyInfoObj					= m_CharaSelectListTrans.Find("Header_Title_Chara_Select_v/Info_Enemy").gameObject;
				m_BonusInfoObj					= m_CharaSelectListTrans.Find("Header_Title_Chara_Select_v/Info_Bonus").gameObject;

				// Battle 外なら敵情報・ボーナス非表示
				if(CScene.IsExist("HomePreparation") == false)
				{
					m_EnemyInfoObj.SetActive(false);
					m_BonusInfoObj.SetActive(false);
				}

				// The controller is initialized with the base canvas rect before any AddButton
				// call.
				m_BtnCtr.Initialize(m_BaseCanvas.GetComponent<RectTransform>());
				CButton				Btn		= null;
				Transform			Trans	= null;
				Trans	= m_EnemyInfoObj.transform.Find("Btn_Enemy");
				Btn		= m_BtnCtr.AddButton(EnemyBtnKey, Trans.gameObject, this._PushButton);
				// The enemy button is registered but disabled.
				Btn.Enable(false);
				Trans	= m_BonusInfoObj.transform.Find("Btn_Bonus");
				m_BtnCtr.AddButton(BonusBtnKey, Trans.gameObject, this._PushButton);
				Trans	= m_EnemyInfoObj.transform.Find("Btn_CorrelationDiagram");
				Btn		= m_BtnCtr.AddButton(DiagramBtnKey, Trans.gameObject, this._PushButton);
				Trans	= m_CharaSelectListTrans.Find("Header_Title_Chara_Select_v/Btn_Back_Horizontal");
				// The Android back key goes through _OnBack only while the tutorial flag is off.
				// Tapping the back button goes through _PushButton whatever the flag.
				m_BtnCtr.AddButton(BackBtnKey, Trans.gameObject, this._PushButton).SetAndroidBackKey(() =>
				{
					if(m_bTutorial == false)
					{
						_OnBack();
					}
				});
				m_BtnCtr.AddButton(TargetCharaBtnKey, m_TargetCharaTrans.gameObject, this._PushButton);
				Trans	= m_CharaSelectListTrans.Find("Contents/Left/Base/Btn_Status");
				Btn		= m_BtnCtr.AddButton(StatusBtnKey, Trans.gameObject, this._PushButton);
				Btn.SetAnimeForm(CButton.EAnimeForm.Switch);
				// Status needs a target character to show, so it is disabled when there is none.
				if(m_TargetCharaProssID == "")
				{
					Btn.Interactable(false);
				}

				Trans	= m_CharaSelectListTrans.Find("Contents/Right/Btn/Btn_Set_Ok");
				Btn		= m_BtnCtr.AddButton(OkBtnKey, Trans.gameObject, this._PushButton);
				// OK and Cancel start disabled. The CharaIconBtnKey branch of _PushButton enables
				// them once at least one character is picked.
				Btn.Interactable(false);
				Trans	= m_CharaSelectListTrans.Find("Contents/Right/Btn/Btn_Set_Cancel");
				Btn		= m_BtnCtr.AddButton(CancelBtnKey, Trans.gameObject, this._PushButton);
				Btn.Interactable(false);
				// With single pick a new tap replaces the pick, so Cancel is not shown.
				if(m_SelectMax == 1)
				{
					Trans.gameObject.SetActive(false);
				}

				Trans	= m_CharaSelectListTrans.Find("Contents/Right/Scroll View/Viewport/Content/Btn_Remove");
				Btn		= m_BtnCtr.AddButton(RemoveBtnKey, Trans.gameObject, this._PushButton);
				if(m_TargetCharaProssID == "")
				{
					Btn.Interactable(false);
				}

				// パラメーター設定
				for(int i = 0; i < CCharacters.m_lstParam.Count; i++)
				{
					CCharacterInfo				info	= new CCharacterInfo();
					CCharacters.CParameter		chara	= CCharacters.m_lstParam[i];
					// All admits every character. Extend admits those accepted by
					// CFriendFilter.CheckEx. Any other filter type admits only characters whose
					// m_strTypeID equals CFriendFilter.ToString of that filter type.
					if(m_FilterType == CFriendFilter.FilterType.All
						|| (m_FilterType == CFriendFilter.FilterType.Extend	&& CFriendFilter.CheckEx(chara.m_strTypeID))
						|| CFriendFilter.ToString(m_FilterType) == chara.m_strTypeID)
					{
						info.m_Param = chara;
						// Sort keys are set once here; sorting in _GetFileteredList relies on
						// them.
						info.SetSortParams();

						m_CharacterInfo.Add(info);
					}
				}

				// ターゲットキャラ設定
				SetTargetCharacter(m_TargetCharaProssID, m_FragmentProssID);

				// コスト
				if(m_Type == Type.Party)
				{
					Transform	TextTrans	= m_CharaSelectListTrans.Find("Contents/Right/Btn/Total_Cost/Txt_Max_Num");
					// Shows the player's cost limit, for example "/40" for a limit of 40.
					TextTrans.GetComponent<TextMeshProUGUI>().text	= string.Format("/{0}", CGameWork.m_PlayerData.m_PartyCost);

					TextTrans	= m_CharaSelectListTrans.Find("Contents/Right/Btn/Total_Cost/Txt_Now_Num");
					m_CostTmp		= TextTrans.GetComponent<TextMeshProUGUI>();
					TextTrans	= m_CharaSelectListTrans.Find("Contents/Right/Btn/Total_Cost/Txt_Now_Num_Over");
					m_CostOverTmp	= TextTrans.GetComponent<TextMeshProUGUI>();
				}
				else
				{
					// Support mode has no cost limit, so the whole cost block is hidden.
					m_CharaSelectListTrans.Find("Contents/Right/Btn/Total_Cost").gameObject.SetActive(false);
				}

				_InitSortSettings();
				// Needs m_SortAndFilter from the line above.
				m_FilteredList = _GetFileteredList();

				// バトル中
				if(CScene.IsExist("HomePreparation") == true)
				{
					List<(DCharacterTypeData, Transform)> enemyTypeList	= CCommonUI.SetBattleInfo(m_CharaSelectListTrans.Find("Header_Title_Chara_Select_v"), DQuestBattle.GetData(CGameWork.m_BattleData.m_BtlID), 3);
					for(int i = 0; i < enemyTypeList.Count; i++)
					{
						CButton				Btn2	= m_BtnCtr.AddButton(EnemyTypeBtnKey, enemyTypeList[i].Item2.gameObject, this._PushButton);
						Btn2.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
						// The index lets _PushButton tell UpdateTypeButtonSwitch which enemy type
						// was tapped.
						Btn2.SetParamInt(i);
						m_EnemyTypeList.Add(new CCommonUI.CEnemyType() { m_Button = Btn2, m_TypeData = enemyTypeList[i].Item1 });
					}

					// The first enemy type starts switched on.
					CCommonUI.UpdateTypeButtonSwitch(m_EnemyTypeList, 0);
				}

				// Setting the flag before starting the coroutine makes its first WaitWhile pass at
				// once, so icons are built right away.
				m_IconLoadUpdate = true;
				StartCoroutine(_CharaIconLoadCoroutineMainLoop());

				// 初期化終了
				m_bInitEnd	= true;
			}
		}

		private void Update()
		{
			// The controller is updated every frame.
			m_BtnCtr.Update();

			// Recomputed every frame, so the cost label follows pick changes without being called
			// from the pick code.
			SetCost();

			Update_ReferenceChange();
		}

		// データ参照が切り替わったら画像も切替
		private void Update_ReferenceChange()
		{
			// Compares the stored parameter object by reference with what CCharacters now returns
			// for the same possession ID. When the lookup returns a different object, the new one
			// is stored and the icon is redrawn.
			foreach(var info in m_CharacterInfo)
			{
				// Characters with no built icon have nothing to redraw.
				if(info.m_IconRootTrans == null) continue;

				var chara	= CCharacters.Get_ByPossID(info.m_Param.m_PossessionID);
				if(info.m_Param != chara)
				{
					info.m_Param		= chara;

					CharaIconLoad(chara, info.m_IconRootTrans);
				}
			}
		}

		// ターゲットキャラセット - 表示,切替
		private void SetTargetCharacter(string i_CharaPossID, string i_FragmentPossID)
		{
			//プレイヤーキャラがいない場合は無理やり出している
			//バトルチュートリアルの時のみ
			if(i_CharaPossID == "")
			{
				// With no target ID the frame is hidden and nothing is loaded.
				m_TargetCharaTrans.gameObject.SetActive(false);
				return;
			}
			else
			{
				m_TargetCharaTrans.gameObject.SetActive(true);
			}

			var fragment	= CFragments.Get_ByPossID(i_FragmentPossID);
			var chara		= CCharacters.Get_ByPossID(i_CharaPossID);

			if(chara != null)
			{
				// The illust bundle and any event bonus bundles are opened before
				// ChangeFrameCharaSet draws the frame that uses them.
				OpenCharacterImageAssetBundle(chara, CGameDefine.ECharaAssetBundle.Illust);
				EventBonusAssetBundleOpen(chara, fragment);

				CIconUtility.ChangeFrameCharaSet(m_TargetCharaTrans, chara, fragment, false, m_EventMotherData);
			}
		}

		// キャラアイコンセット - 編成済かどうか
		private void SetIconCharacter(CCharacterInfo i_CharaInfo)
		{
			// Only switches the "Text_Status_Set" mark on; nothing here turns it off, so a new
			// icon shows the prefab's default until a match is found.
			if(i_CharaInfo.m_IconRootTrans == null)
			{
				return;
			}

			// The formation checked depends on mode: the current party in CGameWork, the fixed
			// quest party, or the current support party.
			switch(m_Type)
			{
			case Type.Party:
				if(m_bFixedParty == false)
				{
					CPartyData Party = CGameWork.m_PartyData[CGameWork.m_PartyNo];
					for(int i = 0; i < Party.m_Formation.Length; i++)
					{
						if(Party.m_Formation[i].m_ChrPossID == i_CharaInfo.m_Param.m_PossessionID)
						{
							i_CharaInfo.m_IconRootTrans.Find("Object/Text_Status_Set").gameObject.SetActive(true);
						}
					}
				}
				else
				{
					for(int i = 0; i < CFixedParty.m_Info.m_Formation.Length; i++)
					{
						CFixedParty.CFormation		Form	= CFixedParty.m_Info.m_Formation[i];
						// Empty fixed-party slots have a null character and are skipped.
						if(Form.m_Parameter.m_Character != null
							&& Form.m_Parameter.m_Character.m_PossessionID == i_CharaInfo.m_Param.m_PossessionID)
						{
							i_CharaInfo.m_IconRootTrans.Find("Object/Text_Status_Set").gameObject.SetActive(true);
						}
					}
				}
				break;
			case Type.Support:
				{
					CHomeSupportSet.CParty.CFormation[]	Form	= CHomeSupportSet.m_Party[CHomeSupportSet.m_PartyNo].m_Formation;
					for(int i = 0; i < Form.Length; i++)
					{
						if(Form[i].m_Person.m_Chara != null
							&& Form[i].m_Person.m_Chara.m_PossessionID == i_CharaInfo.m_Param.m_PossessionID)
						{
							i_CharaInfo.m_IconRootTrans.Find("Object/Text_Status_Set").gameObject.SetActive(true);
						}
					}
				}
				break;
			}
		}

		// 選択
		private void AddIconSelect(CCharacterInfo i_CharaInfo)
		{
			// Picking needs an icon and its button, so characters whose icon is not built yet are
			// ignored.
			if(i_CharaInfo == null)
			{
				return;
			}
			if(i_CharaInfo.m_IconRootTrans == null)
			{
				return;
			}
			if(i_CharaInfo.m_IconButton == null)
			{
				return;
			}

			// Every state is mapped to the Selected clip, so a picked icon keeps looking picked
			// while pressed or highlighted.
			i_CharaInfo.m_IconButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal,      CBtnAnimeData.EAnimeType.Selected);
			i_CharaInfo.m_IconButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Selected,    CBtnAnimeData.EAnimeType.Selected);
			i_CharaInfo.m_IconButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Pressed,     CBtnAnimeData.EAnimeType.Selected);
			i_CharaInfo.m_IconButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Highlighted, CBtnAnimeData.EAnimeType.Selected);

			CSelectInfo	new_select_chara			= new CSelectInfo();
			new_select_chara.m_CharacterInfo		= i_CharaInfo;
			new_select_chara.m_CharaPossID			= i_CharaInfo.m_Param.m_PossessionID;
			// The badge objects are cached on the entry so BadchDrawReset and ReleaseIconSelect
			// can reach them without searching again.
			new_select_chara.m_CounterBatchObj		= i_CharaInfo.m_IconRootTrans.Find("Object/Badge_Select_Num").gameObject;
			new_select_chara.m_CounterBatchText		= i_CharaInfo.m_IconRootTrans.Find("Object/Badge_Select_Num/Text_Num").GetComponent<TextMeshProUGUI>();
			m_SelectInfo.Add(new_select_chara);

			// Renumbers every badge after the append.
			BadchDrawReset();
		}

		// 選択解除
		private void ReleaseIconSelect(CCharacterInfo i_CharaInfo)
		{
			if(i_CharaInfo == null)
			{
				return;
			}
			if(i_CharaInfo.m_IconButton == null)
			{
				return;
			}

			// Matches on the CCharacterInfo reference, not on possession ID.
			CSelectInfo	select	= m_SelectInfo.Find(a => a.m_CharacterInfo == i_CharaInfo);
			if(select != null)
			{
				// リリース対象
				select.m_CharacterInfo.m_IconButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Normal,      CBtnAnimeData.EAnimeType.Normal);
				select.m_CharacterInfo.m_IconButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Selected,    CBtnAnimeData.EAnimeType.Selected);
				select.m_CharacterInfo.m_IconButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Pressed,     CBtnAnimeData.EAnimeType.Pressed);
				select.m_CharacterInfo.m_IconButton.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Highlighted, CBtnAnimeData.EAnimeType.Highlighted);

				// 再選択OFFの表現
				if(select.m_CounterBatchObj.activeSelf == true)
				{
					select.m_CounterBatchObj.SetActive(false);
				}

				// 削除
				m_SelectInfo.Remove(select);

				// バッチ描画更新
				BadchDrawReset();
			}
		}

		// 全部解除
		private void AllReleaseIconSelect()
		{
			// Each call removes the head entry of m_SelectInfo, so index 0 always names the next
			// one to release.
			while(m_SelectInfo.Count != 0)
			{
				ReleaseIconSelect(m_SelectInfo[0].m_CharacterInfo);
			}
		}

		// 重複選択チェック
		private bool IsAlreadySelect(string i_PossID)
		{
			// Compares by possession ID.
			return m_SelectInfo.Find(a => a.m_CharaPossID == i_PossID) != null;
		}

		// 選択していると表示してある選択№
		private void BadchDrawReset()
		{
			// Badges are drawn only when more than one pick is allowed. The number is the position
			// in m_SelectInfo plus one: releasing the second of three picks makes the old third
			// show 2.
			if(m_SelectMax > 1)
			{
				for(int i = 0; i < m_SelectInfo.Count; i++)
				{
					// バッチ表示OFFなら(再選択)
					if(m_SelectInfo[i].m_CounterBatchObj.activeSelf == false)
					{
						// バッチ表示
						m_SelectInfo[i].m_CounterBatchObj.SetActive(true);
					}

					// ナンバリング
					m_SelectInfo[i].m_CounterBatchText.text = string.Format("{0}", i + 1);
				}
			}
		}

		// ステータス表示
		private void SetStatusDraw(bool i_bOn)
		{
			m_bDrawStatus = i_bOn;
			// Switches the status panel inside the target frame on or off, then has CIconUtility
			// refresh the frame's status display.
			m_TargetCharaTrans.transform.Find("Status_Character").gameObject.SetActive(m_bDrawStatus);
			CIconUtility.FrameCharaStatus(m_TargetCharaTrans, false);
		}

		// 既に編成済み判定
		private bool IsOrganization(CCharacters.CParameter i_CharaParam)
		{
			// Only party mode checks a formation; support always returns false.
			switch(m_Type)
			{
			case Type.Party:
				if(m_bFixedParty == false)
				{
					CPartyData Party = CGameWork.m_PartyData[CGameWork.m_PartyNo];
					for(int i = 0; i < Party.m_Formation.Length; i++)
					{
						if(Party.m_Formation[i].m_ChrPossID == i_CharaParam.m_PossessionID)
						{
							return true;
						}
					}
				}
				else
				{
					for(int i = 0; i < CFixedParty.m_Info.m_Formation.Length; i++)
					{
						CFixedParty.CFormation		Form	= CFixedParty.m_Info.m_Formation[i];
						if(Form.m_Parameter.m_Character != null
							&& Form.m_Parameter.m_Character.m_PossessionID == i_CharaParam.m_PossessionID)
						{
							return true;
						}
					}
				}
				break;
			case Type.Support:
			default:
				break;
			}

			return false;
		}

		// コスト変更 - 現在編成中＋キャラ選択中
		private void SetCost()
		{
			// Support mode has no cost labels, which are never looked up in that mode.
			if(m_Type == Type.Support)
			{
				return;
			}

			// Total = cost of the current formation + cost of the picks.
			int					iCost	= 0;
			// 編成中のキャラ
            for (int i = 0; i < 7; i++)
            {
				// Seven formation slots are read by index from either the player's current party
				// or the fixed quest party.
				CCharacters.CParameter	pChara	= null;
				CFragments.CParameter	pFrag	= null;

				if(m_bFixedParty == false)
				{
					int						print_party_no	= CGameWork.m_PartyNo;
					CPartyData.CFormation form	= CGameWork.m_PartyData[print_party_no].m_Formation[i];

					pChara	= CCharacters.Get_ByPossID(form.m_ChrPossID);
					pFrag	= CFragments.Get_ByPossID(form.m_FrgPossID);
				}
				else
				{
					pChara	= CFixedParty.m_Info.m_Formation[i].m_Parameter.m_Character;
					pFrag	= CFixedParty.m_Info.m_Formation[i].m_Parameter.m_Fragment;
				}

				// A fragment's cost counts only in a slot that also holds a character.
				if(pChara != null)
				{
					if(!m_bFixedParty)
					{
						iCost += pChara.m_RarityData.m_iCharaCost;
					}
					else
					{
						// ゲストキャラはコスト計算にも入れない
						if(CFixedParty.m_Info.m_Formation[i].m_FrameType != DQuestDefine.FIX_FRAME_ADD_CHARA)
						{
							iCost += pChara.m_RarityData.m_iCharaCost;
						}
					}

					if(pFrag != null)
					{
						if(!m_bFixedParty)
						{
							iCost += pFrag.m_RarityData.m_iCost;
						}
						else
						{
							// ゲストキャラはコスト計算にも入れない
							if(CFixedParty.m_Info.m_Formation[i].m_FrameType != DQuestDefine.FIX_FRAME_ADD_CHARA)
							{
								iCost += pFrag.m_RarityData.m_iCost;
							}
						}
					}
				}
			}

			// 選択中
			foreach(CSelectInfo select in m_SelectInfo)
			{
				CCharacters.CParameter pChara	= CCharacters.Get_ByPossID(select.m_CharaPossID);
				if(pChara != null)
				{
					// The break leaves the loop, so picks after this one are not added either.
					if(IsOrganization(pChara) == true)
					{
						// 編成中と被っている場合の加算はしない & 変更前、変更後もHeroineNGなので特例で加算しない
						break;
					}

					// Single pick replaces the target. Only the difference is added: formation
					// total 30 including a target of cost 5, picking a character of cost 8 gives
					// 30 + 8 - 5 = 33.
					if(m_SelectMax == 1)
					{
						if(string.IsNullOrEmpty(m_TargetCharaProssID) == true)
						{
							iCost += pChara.m_RarityData.m_iCharaCost;
						}
						else
						{
							CCharacters.CParameter	WorkParam	= CCharacters.Get_ByPossID(m_TargetCharaProssID);
							if(WorkParam != null)
							{
								iCost += pChara.m_RarityData.m_iCharaCost - WorkParam.m_RarityData.m_iCharaCost;
							}
							else
							{
								iCost += pChara.m_RarityData.m_iCharaCost;
							}
						}
					}
					else
					{
						// In multi-pick every pick adds its full character cost.
						iCost += pChara.m_RarityData.m_iCharaCost;
					}
				}
			}

			// Both labels get the same number, and the branch below decides which one is visible.
			m_CostTmp.text		= string.Format("{0}", iCost);
			m_CostOverTmp.text	= string.Format("{0}", iCost);

			// Above the limit only the over label shows. With a limit of 40, 41 shows the over
			// label and 40 the normal one.
			if(iCost > CGameWork.m_PlayerData.m_PartyCost)
			{
				if(m_CostTmp.gameObject.activeSelf == true)
				{
					m_CostTmp.gameObject.SetActive(false);
				}
				if(m_CostOverTmp.gameObject.activeSelf == false)
				{
					m_CostOverTmp.gameObject.SetActive(true);
				}
			}
			else
			{
				if(m_CostTmp.gameObject.activeSelf == false)
				{
					m_CostTmp.gameObject.SetActive(true);
				}
				if(m_CostOverTmp.gameObject.activeSelf == true)
				{
					m_CostOverTmp.gameObject.SetActive(false);
				}
			}
		}

		// キャラアイコンレベル変更
		private void CharaIconLoad(CCharacters.CParameter i_ChrParam, Transform i_RootTrans)
		{
			// Nothing is drawn for a character with no illust bundle name.
			if(CGameWork.GetCharaAssetBundleName(CGameDefine.ECharaAssetBundle.Illust, i_ChrParam) != null)
			{
				// 画像参照  --  使う場合はresuure_nameも更新 CAssetBundleCollectorMonoBehaviourで参照を持つ
				OpenCharacterImageAssetBundle(i_ChrParam, CGameDefine.ECharaAssetBundle.Illust);

				// キャラのオリジナルリソース
				var resure_name	= CIconUtility.GetCharaReuseFileName(i_ChrParam);
				// Each of the four names is loaded only once per icon pass. A cache miss returns a
				// default tuple whose Item2 is null, which triggers the load; an empty name is
				// skipped.
				if(string.IsNullOrEmpty(resure_name.Item1) == false
					&& m_ReuseSprite.m_Icon.Find(a => a.Item1 == resure_name.Item1).Item2 == null)
				{
					m_ReuseSprite.m_Icon.Add((resure_name.Item1, CResource.LoadSpriteCreate(resure_name.Item1, UtDefine.EAssetBundleType.Character_Icon, 0.5f, 0.5f, 1.0f)));
				}
				if(string.IsNullOrEmpty(resure_name.Item2) == false
					&& m_ReuseSprite.m_Rarity.Find(a => a.Item1 == resure_name.Item2).Item2 == null)
				{
					m_ReuseSprite.m_Rarity.Add((resure_name.Item2, CResource.LoadSpriteCreate(resure_name.Item2, UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1.0f)));
				}
				if(string.IsNullOrEmpty(resure_name.Item3) == false
					&& m_ReuseSprite.m_Type.Find(a => a.Item1 == resure_name.Item3).Item2 == null)
				{
					m_ReuseSprite.m_Type.Add((resure_name.Item3, CResource.LoadSpriteCreate(resure_name.Item3, UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1.0f)));
				}
				if(string.IsNullOrEmpty(resure_name.Item4) == false
					&& m_ReuseSprite.m_Limit.Find(a => a.Item1 == resure_name.Item4).Item2 == null)
				{
					m_ReuseSprite.m_Limit.Add((resure_name.Item4, CResource.LoadSpriteCreate(resure_name.Item4, UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1.0f)));
				}

				// 画像更新
				CIconUtility.ChangeCharaIcon(i_RootTrans, i_ChrParam, false, false, m_ReuseSprite);
			}
		}

		// アイコンロード
		private bool m_IconLoadUpdate = false;

		/// <summary>
		/// Runs for the life of the screen. Each time m_IconLoadUpdate is set it tears down the old
		/// icons and builds one per filtered character. Setting the flag again mid-build aborts the
		/// pass, and the next pass begins at once.
		/// </summary>
		private IEnumerator _CharaIconLoadCoroutineMainLoop()
		{
			while (true)
			{
				yield return new WaitWhile(() =>
				{
					return m_IconLoadUpdate == false;
				});

				// The flag is cleared before building, so a request made during the build is seen
				// by the abort check.
				m_IconLoadUpdate    = false;

				// 昔のアイコンを削除
                var content_trans   = m_CharaSelectListTrans.transform.Find("Contents/Right/Scroll View/Viewport/Content");
                // Destroys every child except the first, including the hidden template left by the
                // previous pass.
                for (int Index = content_trans.childCount - 1; Index >= 1; Index--)
                {
                    Destroy(content_trans.GetChild(Index).gameObject);
                }

				// 1フレーム待ち
				yield return null;

				// 追加、コピーのリソースリセット
				m_ReuseSprite = new CIconUtility.CReuseSprite();

				// キャラいない
                if (m_CharacterInfo.Count == 0)
                {
					// 捨てアプローチ
					Resources.UnloadUnusedAssets();
				}
				else
				{
					// ゲストの♀は出さない
					bool	is_fixed_ende = false;
					// In a fixed party with a FIX_FRAME_USER_ENDE frame, characters with a nonzero
					// m_Heroine are left out of the list.
					if(m_bFixedParty == true)
					{
						foreach(CFixedParty.CFormation form in CFixedParty.m_Info.m_Formation)
						{
							if(form.m_FrameType == DQuestDefine.FIX_FRAME_USER_ENDE)
							{
								is_fixed_ende	= true;
								break;
							}
						}
					}

					// Start of the per-frame time budget, in milliseconds.
					UInt32		BaseTime = CTime.GetTimeMillis();
					var content_trans_obj = m_CharaSelectListTrans.transform.Find("Contents/Right/Scroll View/Viewport/Content");
					// Loaded once per pass, kept hidden, and cloned for each icon.
					var frame_obj   = CResource.LoadPrefab("Icon_Chara_232x232_Var_Set.prefab", "Icon_Chara", content_trans_obj, UtDefine.EAssetBundleType.UI_Common);
					frame_obj.SetActive(false);
					for (int Index = 0; Index < m_FilteredList.Count; Index++)
					{
						// リセット中断
						if (m_IconLoadUpdate == true)
						{
							break;
						}

						var info	        = m_FilteredList[Index];
						var param	        = info.m_Param;
						// The target already has its own frame, so it gets no icon in the list.
						if(param.m_PossessionID == m_TargetCharaProssID)
						{
							// ターゲットは既に描画済み
							continue;
						}
						if(is_fixed_ende == true
							&& param.m_Heroine != 0)
						{
							// ゲストの♀は出さない
							continue;
						}
						var iconRoot        = CGameObjCtr.Clone(frame_obj, content_trans_obj);
						iconRoot.name       = "Icon_Chara";
						iconRoot.SetActive(true);
						// Storing these refs is what makes the character pickable and lets
						// Update_ReferenceChange and UpdateTypeCompatibility reach the icon.
						info.m_IconRootTrans	= iconRoot.transform;
						info.m_BuffDebuff		= info.m_IconRootTrans.Find("Object/Icon_Type/Buff_Debuff");

						// Buff/debuff marks are shown only during battle preparation, against the
						// enemy type currently switched on.
						if(CScene.IsExist("HomePreparation"))
						{
							info.m_BuffDebuff.gameObject.SetActive(true);
							UpdateTypeCompatibility(info.m_Param.m_strTypeID, info.m_BuffDebuff);
						}
						CharaIconLoad(param, iconRoot.transform);

						//表示ソートに合わせたパラメーターを表示する
						CIconUtility.SetSortModeText(iconRoot.transform, m_SortAndFilter.mSortMode, param);
						if(m_Type == Type.Party)
						{
							// The cost text appears only in party mode and only when the rarity
							// data exists; support hides it.
							TextMeshProUGUI		compText	= iconRoot.transform.Find("Object/Text_Cost")?.GetComponent<TextMeshProUGUI>();
							DCharacterRarityData	rarData	= DCharacterRarity.GetData(param.m_strRarityID);
							if(compText && rarData != null)
							{
								compText.text = $"COST {rarData.m_iCharaCost}";
							}
						}
						else
						{
							iconRoot.transform.Find("Object/Text_Cost")?.gameObject.SetActive(false);
						}

						// ボタン追加
						CButton		Btn = m_BtnCtr.AddButton(CharaIconBtnKey, iconRoot.gameObject, this._PushButton, null, null, null, this._OnLongPressButton, null);
						Btn.SetParamObject(info);
						info.m_IconButton	= Btn;

						// Marks characters that are already in the formation.
						SetIconCharacter(info);

						// ロード重いので待ち入れる
						if (CTime.GetTimeMillis() - BaseTime >= 10)
						{
							yield return null;
							BaseTime = CTime.GetTimeMillis();
						}
					}

					// 捨てアプローチ
					Resources.UnloadUnusedAssets();
				}
			}
		}

		// Heroine NG な中で一番後に取得したキャラを取得
		public CCharacterInfo GetLatestCharaInfo(bool i_HeroineNg)
		{
			// Returns null when no character qualifies. With i_HeroineNg set, characters with a
			// nonzero m_Heroine are skipped. On equal m_strBookDatetime the earlier entry in the
			// list is kept.
			CCharacterInfo	ret = null;

			foreach(var info in m_CharacterInfo)
			{
				if(i_HeroineNg)
				{
					if(info.m_Param.m_Heroine != 0)
						continue;
				}
				if(ret == null)
				{
					ret	= info;
				}
				else if(info.m_Param.m_strBookDatetime > ret.m_Param.m_strBookDatetime)
				{
					ret	= info;
				}
			}

			return ret;
		}

		// バフデバフ表示
		private void UpdateTypeCompatibility(string i_PlayerTypeID, Transform i_BuffTrans)
		{
			// If several enemy types were switched on, the last one in the list wins; with none,
			// the id stays "".
			string	enemy_type_id	= "";
			foreach(var enemy_type in m_EnemyTypeList)
			{
				if(enemy_type.m_Button.m_bButtonSwitch == true)
				{
					enemy_type_id	= enemy_type.m_TypeData.m_sID;
				}
			}

			// 自分キャラのタイプ変更または敵の極立属性変更
			if(string.IsNullOrEmpty(i_PlayerTypeID))
			{
				foreach(var info in m_CharacterInfo)
				{
					if(info.m_BuffDebuff == null)
					{
						// 描画していない
						continue;
					}

					CCommonUI.UpdateTypeCompatibility(info.m_Param.m_strTypeID, info.m_BuffDebuff, enemy_type_id);
				}
			}
			else
			{
				// For a single icon, a missing buff transform means there is nothing to draw.
				if(i_BuffTrans == null)
				{
					return;
				}

				CCommonUI.UpdateTypeCompatibility(i_PlayerTypeID, i_BuffTrans, enemy_type_id);
			}
		}

		// イベントでのみ使用
		private void EventBonusAssetBundleOpen(CCharacters.CParameter i_CharaParam, CFragments.CParameter i_FragmentParam)
		{
			// Opens each bundle the event bonus display needs for this character and fragment.
			System.Collections.Generic.List<string> table = CIconUtility.GetEventBonusAssetBundleName(m_EventMotherData, i_CharaParam, i_FragmentParam);

			foreach(string item in table)
			{
				CheckOpenAssetBundle(item);
			}
		}

		//チュートリアルで使っている 特殊挙動
		//外から　CHomeCharacterSelect.SetTutorial();　を呼ぶ事によって使用
		public static void SetTutorial()
		{
			// インスタンスが無い場合は何もしない
			m_Instance?._SetTutorial();
		}
		void _SetTutorial()
		{
			// Only blocks the Android back key path; the back button itself still works.
			m_bTutorial	=true;
		}

		private void _OnBack()
		{
			// Leaves the picks untouched; the receiver tells this exit from OK or Remove by the
			// "back" value.
			m_DecisionProcess = "back";
			CHomeMode.DelSubMode(m_ModeBackCallBack, 0);
		}

		// ボタン押下
		private void _PushButton(CButton i_Btn)
		{
			switch(i_Btn.m_Key)
			{
			case BackBtnKey:
				_OnBack();
				break;
			case EnemyBtnKey:
				// Enemy and bonus panels swap visibility; each panel's button shows the other one.
				m_EnemyInfoObj.SetActive(false);
				m_BonusInfoObj.SetActive(true);
				break;
			case BonusBtnKey:
				m_EnemyInfoObj.SetActive(true);
				m_BonusInfoObj.SetActive(false);
				break;
			case DiagramBtnKey:
				CHomeDiagram.SceneSetting(CCanvasOrder.EPriority.Home_Support_Diagram);
				break;
			case StatusBtnKey:
				if(m_bDrawStatus == true)
				{
					SetStatusDraw(false);
				}
				else
				{
					SetStatusDraw(true);
				}
				break;
			case OkBtnKey:
				// OK hands m_ModeBackCallBack to DelSubMode; the picks stay in the static
				// m_SelectInfo for the receiver to read.
				m_DecisionProcess = "ok";
				CHomeMode.DelSubMode(m_ModeBackCallBack, 0);
				break;
			case CancelBtnKey:
				// Cancel disables itself and OK, then releases every pick.
				m_BtnCtr.GetButton(OkBtnKey).Interactable(false);
				i_Btn.Interactable(false);
				AllReleaseIconSelect();
				break;
			case RemoveBtnKey:
				// Remove leaves with "remove" instead of "ok".
				m_DecisionProcess = "remove";
				CHomeMode.DelSubMode(m_ModeBackCallBack, 0);
				break;
			case EnemyTypeBtnKey:
				{
					int ButtonNo = i_Btn.GetParamInt();
					CCommonUI.UpdateTypeButtonSwitch(m_EnemyTypeList, ButtonNo);
					// The empty type id makes UpdateTypeCompatibility refresh every drawn icon.
					UpdateTypeCompatibility("", null);
				}
				break;
			case CharaIconBtnKey:
				{
					CCharacterInfo	info = (CCharacterInfo)i_Btn.GetParamObject();
					// In support mode a character already in the current support formation cannot
					// be picked. The early return also skips the sound and the OK/Cancel update.
					if(m_Type == Type.Support)
					{
						CHomeSupportSet.CParty.CFormation[]	Form	= CHomeSupportSet.m_Party[CHomeSupportSet.m_PartyNo].m_Formation;
						for(int i = 0; i < Form.Length; i++)
						{
							var form	= Form[i];
							if(form.m_Person.m_Chara != null
								&& form.m_Person.m_Chara.m_PossessionID == info.m_Param.m_PossessionID)
							{
								// リーダー不可
								return;
							}
						}
					}

					// Tapping a picked character unpicks it, whatever the limit.
					if(IsAlreadySelect(info.m_Param.m_PossessionID) == true)
					{
						// 選択中なら解除
						ReleaseIconSelect(info);
					}
					else if(m_SelectInfo.Count < m_SelectMax)
					{
						AddIconSelect(info);
					}
					else
					{
						// With single pick and one already chosen, the old pick is released first
						// so the count never goes above 1.
						if(m_SelectMax == 1)
						{
							// 単一選択ならいったん解除
							ReleaseIconSelect(m_SelectInfo[0].m_CharacterInfo);
							AddIconSelect(info);
						}
						else
						{
							// 選択上限に達している
							CDialog dialog = new CDialog(CDialog.EType.OK, CDialog.ETitle.Confirmation, DSystemMessage.GetMessage("M0011_02"), null, "", "", false);
						}
					}

					CButton OkBtn       = m_BtnCtr.GetButton(OkBtnKey);
					CButton CancelBtn   = m_BtnCtr.GetButton(CancelBtnKey);
					// OK and Cancel are enabled exactly when something is picked.
					if(m_SelectInfo.Count == 0)
					{
						OkBtn.Interactable(false);
						CancelBtn.Interactable(false);
					}
					else
					{
						OkBtn.Interactable(true);
						CancelBtn.Interactable(true);
					}
				}
				break;
			}

			// The sound effect is chosen by key: one for Back and Cancel, one for icons, another
			// for all other buttons.
			if (i_Btn.m_Key == BackBtnKey || i_Btn.m_Key == CancelBtnKey)
			{
				CSound.PlaySE(10001, false);
			}
			else if (i_Btn.m_Key == CharaIconBtnKey)
			{
				CSound.PlaySE(10002, false);
			}
			else
			{
				CSound.PlaySE(10000, false);
			}
		}

		// 長押し
		private void _OnLongPressButton(CButton i_Btn)
		{
			switch(i_Btn.m_Key)
			{
			case TargetCharaBtnKey:
				// Long-pressing the target opens the detail view only when the target ID resolves
				// to a character.
				CCharacters.CParameter	chara	= CCharacters.Get_ByPossID(m_TargetCharaProssID);
				if(chara != null)
				{
					CSound.PlaySE(10004, false);
					CCharacterDetail.SetCharacter(chara, false);
					CCharacterDetail.SetPriority(1200);
					CHomeMode.AddSubMode(CHomeMode.EMode.CharacterDetail, 0);
				}
				break;
			case CharaIconBtnKey:
				CCharacterInfo	info	= (CCharacterInfo)i_Btn.GetParamObject();
				CSound.PlaySE(10004, false);
				// The detail view is shown at a fixed priority above this screen's canvases.
				CCharacterDetail.SetCharacter(info.m_Param, false);
				CCharacterDetail.SetPriority(1200);
				CHomeMode.AddSubMode(CHomeMode.EMode.CharacterDetail, 0);
				break;
			}
		}

		// ソート変更時のコールバック
		public void OnChangeSort(CSortDialog.Method method, CSortOrderButton.Order order)
		{
			// 選択中のリタイア
			m_SelectInfo.Clear();
			// The pick list is cleared directly, without restoring icon animation clips, because
			// every icon is destroyed and rebuilt by the coroutine.
			m_BtnCtr.GetButton(OkBtnKey).Interactable(false);
			m_BtnCtr.GetButton(CancelBtnKey).Interactable(false);
			// Must run before m_FilteredList is replaced, since it walks the old list to find the
			// buttons to delete.
			_RemoveIconButtons();
			// The arguments are not read; the new mode and order come from m_SortAndFilter.
			m_FilteredList = _GetFileteredList();
			// Only sets the flag; the coroutine does the rebuild.
			_RestartIcon();
		}

		// フィルタ変更時のコールバック
		public void OnChangeFilter(
			CFilterDialog.RarityFlag rarity,
			CFriendFilter.FilterType characterType,
			CFilterDialog.ParameterFlag parameter,
			CFilterDialog.AttackCategoryFlag attack_category,
			HashSet<string> opus_category,
			CFilterDialog.FragmentReleaseFlag fragm_release,
			CFilterDialog.FragmentTypeFlag fragm_type)
		{
			// 選択中のリタイア
			m_SelectInfo.Clear();
			// Same reset as for a sort change; the filter arguments are not read either, and
			// _GetFileteredList uses the settings held by m_SortAndFilter.
			m_BtnCtr.GetButton(OkBtnKey).Interactable(false);
			m_BtnCtr.GetButton(CancelBtnKey).Interactable(false);
			_RemoveIconButtons();
			m_FilteredList = _GetFileteredList();
			_RestartIcon();
		}

		private void _RemoveIconButtons()
		{
			// Null only before Start builds the first list.
			if(m_FilteredList == null)
			{
				return;
			}
			foreach(var character in m_FilteredList)
			{
				if(character.m_IconButton != null)
				{
					// Removes the icon buttons from the controller; the icon objects themselves
					// are destroyed by the next coroutine pass.
					m_BtnCtr.DelButton(character.m_IconButton);
				}
			}
		}

		private void _RestartIcon()
		{
			m_IconLoadUpdate = true;
		}

		private GalvarexSortbleList<CCharacterInfo> _GetFileteredList()
		{
			// A character is kept only if it passes all five checks: rarity, type, attack
			// category, parameters and opus category.
			GalvarexSortbleList<CCharacterInfo>	filtered = new GalvarexSortbleList<CCharacterInfo>();
			foreach(var item in m_CharacterInfo)
			{
				if(CFilterDialog.IsMatchRarity(m_SortAndFilter.mRarity, item.m_Param.m_strRarityID)
				   && CFilterDialog.IsMatchCharacterType(m_SortAndFilter.mCharaType, item.m_Param.m_strTypeID)
				   && CFilterDialog.IsMatchAttackCategory(m_SortAndFilter.mAtkCat, item.m_Param.m_strAtkCat)
				   && CFilterDialog.IsMatchParameter(m_SortAndFilter.mParams, item.m_Param)
				   && CFilterDialog.IsMatchOpusCategory(m_SortAndFilter.mOpusFilter, item.m_Param.m_strOpusCatID)
				)
				{
					filtered.Add(item);
				}
			}

			// Sorted with the current mode and order, so the coroutine builds icons in display
			// order.
			filtered.Sort(m_SortAndFilter.mSortMode, m_SortAndFilter.mOrder);

			return filtered;
		}

		/// <summary>
		/// Replaced at the start of each icon pass.
		/// </summary>
		private CIconUtility.CReuseSprite		m_ReuseSprite = new CIconUtility.CReuseSprite();	// キャラアイコン及びタイプアイコンやリソースの再利用
	}
}
