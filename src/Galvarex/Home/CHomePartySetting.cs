/*
 * Runs the party formation screen, either from the home menu or during battle preparation. Start
 * picks the mode, builds one panel per party (up to ten, or one for a fixed party) with seven
 * character slots each, and registers every button with m_BtnCtr. The button callbacks and the
 * swipe and drag callbacks change the formation state in CGameWork.m_PartyData or
 * CFixedParty.m_Info and redraw the affected slots. Each edit sets the party panel's m_bDataChange
 * flag, and _SetNetworkRequest later sends the changed parties. The static wrappers route outside
 * calls to the single instance registered in Awake, and they do nothing when no instance exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using DG.Tweening;
using SelbeDex;
using Galvarex.MD;
using Galvarex.Game;
using Galvarex.Network;
using Obdanor.Feature;

namespace Galvarex.Home
{
	/// <summary>
	/// Behaves as a scene singleton. Other screens reach it through the static methods, which
	/// forward to m_Instance or return a default value when no instance exists.
	/// </summary>
	public class CHomePartySetting :CAssetBundleCollectorMonoBehaviour
	{
		#region define&class
		/// <summary>
		/// Start chooses the mode by checking whether the "HomeParty" scene exists.
		/// BattlePreparation also enables guest support slots, fixed parties, event bonus data and
		/// enemy type compatibility.
		/// </summary>
		public enum CallType
		{
			PartySetting = 0,
			BattlePreparation = 1,
		}

		#endregion

		/// <summary>
		/// Set by the first instance in Awake and cleared in OnDestroy. Every static accessor
		/// checks it first.
		/// </summary>
		public static CHomePartySetting             m_Instance;

		/// <summary>
		/// Each key is passed to m_BtnCtr.AddButton and matched in the switch of _PushButton.
		/// Several buttons share one key; for example, every slot registers CharacterBtnKey three
		/// times, and the handlers tell the buttons apart by their param object.
		/// </summary>
		public const string							HeroBtnKey            = "HeroBtnKey";
		public const string							NotEquipBtnKey        = "NotEquipBtnKey";
		public const string							CursorLeftBtnKey      = "CursorLeftBtnKey";
		public const string							CursorRightBtnKey     = "CursorRightBtnKey";
		public const string							PartyNameChangeBtnKey = "PartyNameChangeBtnKey";
		public const string							PartyPanelBtnKey      = "PartyPanelBtnKey";
		public const string							EmptyPanelBtnKey      = "EmptyPanelBtnKey";
		public const string							CharaPanelBtnKey      = "CharaPanelBtnKey";
		public const string							NotOrganizationBtnKey = "NotOrganizationBtnKey";
		public const string							ChangeOKBtnKey        = "ChangeOKBtnKey";
		public const string							BackBtnKey            = "BackBtnKey";
		public const string							CharacterBtnKey       = "Arr_Chara";
		public const string							EquipBtnKey           = "Arr_Equip";

		/// <summary>
		/// Canvas whose draw priority is raised or lowered when arrangement mode starts and ends.
		/// </summary>
		[SerializeField]
		private Transform							m_Canvas;
		[SerializeField]
		public Transform							m_SafeArea;

		/// <summary>
		/// These objects are loaded from prefabs in Start and stay alive for the screen's lifetime.
		/// m_NotEquipBtnObj is created only for a fixed party that forbids hero fragment equipment,
		/// so it can be null.
		/// </summary>
		private GameObject							m_PartyNameObj;
		private GameObject							m_HeroGuidBtnObj;
		private GameObject							m_NotEquipBtnObj;
		private GameObject							m_CursorBtnObj;
		private GameObject							m_ArrangementChangeObj;
		private GameObject							m_BackBtnObj;
		/// <summary>
		/// Back button supplied by the caller of SetArrangementChangeOn. It is hidden while
		/// arrangement mode is on and shown again when the mode is turned off.
		/// </summary>
		private GameObject							m_BaseBackBtnObj;

		/// <summary>
		/// Set when a cursor button starts a page move, so that _SwipeMoveEndCallBack does not play
		/// the page sound a second time. Cleared at the end of that move.
		/// </summary>
		private bool								m_CursorBtnOn;

		/// <summary>
		/// Horizontal spacing between neighbouring party panels. SetPanelPosition puts the panel k
		/// steps after the current one at k*1780 and the last panel in the cycle at -1780. Start
		/// also passes 1779 to the swipe controller.
		/// </summary>
		public const float							PENEL_SIZE_WIDTH = 1780.0f;
		/// <summary>
		/// Fades the attention banner's alpha from 1 to 0 over 15 updates, once Update has waited
		/// 30 frames.
		/// </summary>
		private SelbeDex.CPos1Move					    m_AttentionAlpha = new SelbeDex.CPos1Move();

		/// <summary>
		/// Drag state shared by _OnDownButton, the moving and end callbacks, and the alignment
		/// coroutines: the dragged index and transform, its original parent, the slot start
		/// positions and the hit slot. While m_bAlignmentAction is set, new presses are refused.
		/// </summary>
		private CHomePartyArrangementData			m_ArrangeData = new CHomePartyArrangementData();

		/// <summary>
		/// One swipe controller moves the panel carousel. Two press pointers track drags, one for
		/// whole characters and one for equipment frames.
		/// </summary>
		private CPanelSwipeWidth					m_PanelSwipe = new CPanelSwipeWidth();
		private CPressPointer						m_PressPointerChara = new CPressPointer();
		private CPressPointer						m_PressPointerEquip = new CPressPointer();

		/// <summary>
		/// Stays null in PartySetting. In BattlePreparation it holds the event data of the current
		/// quest group and is passed to every icon helper that draws event bonuses.
		/// </summary>
		private MD.DEventMotherData					m_EventMotherData = null;

		private GameObject							m_AttentionLimitObj;
		private CanvasGroup							m_AttentionLimitCanvasGroup;
		private TextMeshProUGUI						m_AttentionLimitText;
		/// <summary>
		/// m_AttentionDraw and m_AttentionWaitTime drive the banner fade in Update. m_PartyMax is
		/// 10, or 1 for a fixed party, and sizes every per-party array.
		/// </summary>
		private bool								m_AttentionDraw;
		private int									m_AttentionWaitTime;
		private int									m_PartyMax;

		/// <summary>
		/// Set when a swipe changes the current party. _SetNetworkRequest then sends at least the
		/// current party even when no panel was edited.
		/// </summary>
		private bool								m_bPartyNoChange;

		/// <summary>
		/// Copies of each party taken at Start. They are not filled for a fixed party. Only the
		/// name is compared later, after the rename scene closes.
		/// </summary>
		private CPartyData[]						m_PartyDataBackup;

		/// <summary>
		/// Holds one entry per party, indexed by party number, so entry CGameWork.m_PartyNo is the
		/// panel on screen.
		/// </summary>
		private CHomePartyPanelInfo[]				m_PanelInfo;

		public CButtonCtr							m_BtnCtr = new CButtonCtr();

		/// <summary>
		/// The last enemy type list given to _UpdateTypeCompatibility. It is null until the first
		/// call, and slot loads re-apply it.
		/// </summary>
		private List<CCommonUI.CEnemyType>			m_EnemyTypeList = null;

		private bool                                m_bDrawStatus = false;
		/// <summary>
		/// Latches during a swipe once a dialog is open or an error has stopped the swipe, so the
		/// check and its error sound run once per gesture. _SwipeMoveEndCallBack resets it.
		/// </summary>
		private bool                                m_bDialogOpen = false;
		/// <summary>
		/// m_bFixedParty is copied from CHomePreparation in BattlePreparation and is always false
		/// in PartySetting. m_bTutorial blocks presses and the Android back key.
		/// </summary>
		private bool								m_bFixedParty = false;
		private bool								m_bTutorial = false;

		private CallType							m_CallType;

		/// <summary>
		/// Parameter object references as they were at the last check. Update_ReferenceChange
		/// compares fresh lookups against them to detect objects replaced for the same possession
		/// ID.
		/// </summary>
		private List<CCharacters.CParameter>		m_BackupCharaParam = new List<CCharacters.CParameter>();

		/// <summary>
		/// Public switch. While it is true, Update_ReferenceChange does nothing.
		/// </summary>
		public  bool								m_bReferenceChangeNg;

		/// <summary>
		/// The index is not range checked, so it must be below m_PartyMax, which is 1 for a fixed
		/// party.
		/// </summary>
		public static bool IsDataChange( int i_Index )
		{
			if ( !m_Instance )
			{
				return false;
			}
			return m_Instance.m_PanelInfo[i_Index].m_bDataChange;
		}

		public static bool IsPanelSwiping()
		{
			if ( !m_Instance )
			{
				return false;
			}
			return m_Instance.m_PanelSwipe.IsPlaying();
		}
		public static bool IsDrawStatus()
		{
			if ( !m_Instance )
			{
				return false;
			}
			return m_Instance.m_bDrawStatus;
		}

		/// <summary>
		/// A second instance destroys only this component, not its GameObject, and leaves the
		/// existing instance registered.
		/// </summary>
		private void Awake()
		{
			if ( m_Instance != null ){
				Destroy( this );
				return;
			}
			m_Instance = this;
		}

		/// <summary>
		/// Clears the static only when this component is the registered instance, so a duplicate
		/// removed in Awake cannot unregister the real one.
		/// </summary>
		private void OnDestroy()
		{
			base.OnDestroy();
			if ( m_Instance == this ){
				m_Instance = null;
			}
		}

		/// <summary>
		/// The order of steps matters. m_PartyMax must be set before the arrays are sized. Panels
		/// must exist before slot frames are looked up inside them. Frames must exist before
		/// SetCharacter and the button registration use them.
		/// </summary>
		private void Start()
		{
			#region 初期化
			// The party screen is recognised by the presence of its own scene. Otherwise the
			// component is assumed to be opened from battle preparation.
			if (  SelbeDex.CScene.IsExist("HomeParty") )
			{
				m_CallType = CallType.PartySetting;
				m_bFixedParty = false;
				m_PartyMax    = 10;
				CCanvasOrder.SetPriority( m_Canvas, CCanvasOrder.EPriority.Home_Party_Setting );
			}
			else
			{
				m_CallType = CallType.BattlePreparation;
				// A fixed party shows exactly one panel, so every per-party loop runs once with
				// index 0.
				m_bFixedParty = CHomePreparation.m_bFixedParty;
				if ( m_bFixedParty ){
					m_PartyMax = 1;
				}
				else{
					m_PartyMax = 10;
				}
				CCanvasOrder.SetPriority( m_Canvas, CCanvasOrder.EPriority.Home_Party_Setting );
				m_EventMotherData = CEvent.GetEventMotherDataForQuestGroup( CGameWork.m_BattleData.m_QuestGroupID );
			}

			m_PartyDataBackup = new CPartyData[m_PartyMax];
			m_PanelInfo       = new CHomePartyPanelInfo[m_PartyMax];

			m_bReferenceChangeNg = false;

			RectTransform myRT     = m_Canvas.GetComponent<RectTransform>();
			m_BtnCtr.Initialize( myRT );
			// The swipe controller calls back every frame while moving and once on finish. Both
			// callbacks move all m_PanelInfo panels together.
			m_PanelSwipe.Initialize( myRT, PENEL_SIZE_WIDTH, _SwipeMovingCallBack, _SwipeMoveEndCallBack, PENEL_SIZE_WIDTH-1 );
			m_PressPointerChara.Initialize( myRT, _CharaMovingCallBack, _CharaMoveEndCallBack );
			m_PressPointerEquip.Initialize( myRT, _EquipMovingCallBack, _EquipMoveEndCallBack );

			#region 基板生成

			m_PartyNameObj      = CResource.LoadPrefab( "BattlePreparation/Panel_PartyName.prefab",  "Panel_PartyName" , m_SafeArea, SelbeDex.UtDefine.EAssetBundleType.UI_Battle );
			m_HeroGuidBtnObj    = CResource.LoadPrefab( "BattlePreparation/Btn_HeroGuide.prefab",    "Btn_HeroGuide" , m_SafeArea, SelbeDex.UtDefine.EAssetBundleType.UI_Battle );
			// Offsets the hero guide button inside the safe area.
			CGameObjCtr.SetRectTransformPosition( m_HeroGuidBtnObj, new Vector3(16.0f,4,0));
			
			// The hero guide button is replaced by a not-equip button, which only shows a notice.
			if ( m_bFixedParty && CFixedParty.m_Info.m_bHeroFragmentEquip == false )
			{
				m_NotEquipBtnObj    = CResource.LoadPrefab( "BattlePreparation/Btn_Not_Equip.prefab",    "Btn_Not_Equip" , m_SafeArea, SelbeDex.UtDefine.EAssetBundleType.UI_Battle );
				m_HeroGuidBtnObj.SetActive( false );
			}

			m_CursorBtnObj      = CResource.LoadPrefab( "Cursor_Swipe.prefab" ,  "Cursor_Swipe" , m_SafeArea, SelbeDex.UtDefine.EAssetBundleType.UI_Common );

			// 編成パネル生成
			Transform tPartyPanel = m_SafeArea.transform.Find("PartyPanel");
			// Moving the party panel container to the end makes it draw above the name bar and
			// buttons loaded before it.
			tPartyPanel.SetAsLastSibling();

			// Only the first panel is loaded from the prefab. The others are clones of it, renamed
			// with a two-digit index, for example "Party_Arrangement03".
			for ( int ii=0; ii<m_PartyMax; ii++ )
			{
				m_PanelInfo[ii] = new CHomePartyPanelInfo();
				if ( ii == 0  )
				{
					m_PanelInfo[ii].m_PanelObj = CResource.LoadPrefab( "BattlePreparation/Party_Arrangement.prefab",  "Party_Arrangement00" , tPartyPanel, SelbeDex.UtDefine.EAssetBundleType.UI_Battle );
				}
				else
				{
					GameObject tClone = CGameObjCtr.Clone( m_PanelInfo[0].m_PanelObj, tPartyPanel );

					m_PanelInfo[ii].m_PanelObj = tClone;
					tClone.name = string.Format( "Party_Arrangement{0:00}", ii );
				}
				m_PanelInfo[ii].m_PanelRT = m_PanelInfo[ii].m_PanelObj.GetComponent<RectTransform>();
			}

			// Inserting the change overlay at the container's sibling index pushes the container
			// one place later, so the overlay draws behind the party panels.
			m_ArrangementChangeObj = CResource.LoadPrefab( "BattlePreparation/Party_Arrangement_Change.prefab",  "Party_Arrangement_Change" , m_SafeArea, SelbeDex.UtDefine.EAssetBundleType.UI_Battle );
			m_ArrangementChangeObj.transform.SetSiblingIndex( tPartyPanel.GetSiblingIndex() );
			m_ArrangementChangeObj.transform.Find( "Btn_Preparation" ).gameObject.SetActive( false );
			m_ArrangementChangeObj.SetActive( false );

			m_BackBtnObj = CResource.LoadPrefab( "Btn_Back_Horizontal.prefab",  "Btn_Back_Horizontal" , m_SafeArea, SelbeDex.UtDefine.EAssetBundleType.UI_Common );
			m_BackBtnObj.SetActive( false );

			//サポートフレームの生成
			for ( int ii=0; ii<m_PartyMax; ii++ )
			{
				// Each panel holds seven slots, found under "Organization/Character01" through
				// "Character07". Each slot gets a new CHomeCharaInfo whose core holds the
				// looked-up objects.
				for(int jj=0;jj<7;jj++)
				{
					m_PanelInfo[ii].m_Character[jj] = new CHomeCharaInfo();
					CHomeCharaCoreInfo core = m_PanelInfo[ii].m_Character[jj].m_CoreChr;
					GameObject rootObj = m_PanelInfo[ii].m_PanelObj.transform.Find( string.Format( "Organization/Character{0:00}",jj+1)).gameObject;
					m_PanelInfo[ii].m_Character[jj].m_RootObj = rootObj;
					GameObject tParty  = rootObj.transform.Find( "Together").gameObject;
					core.m_TogetherObj = tParty;
					core.m_TogetherRT = tParty.GetComponent<RectTransform>();

					GameObject tChr    = tParty.transform.Find( "Frame_Chara").gameObject;
					core.m_ChrTopObj   = tChr;
					core.m_ChrIllustImage = tChr.transform.Find( "Image_Character").GetComponent<Image>();
					Transform tEqt = tChr.transform.Find( "Frame_Equip");
					// The arrangement-mode equipment frame is moved under the normal Frame_Equip
					// and hidden. _SetArrangementChange later toggles it by the path
					// "Frame_Equip/Frame_Equip", and it is also registered as an equipment button.
					Transform tArrangeChangeEquip = tChr.transform.Find( "Select_Arrangement_Frame/Frame_Equip");
					tArrangeChangeEquip.SetParent( tEqt );
					tArrangeChangeEquip.gameObject.SetActive( false );

					GameObject gObj=null;
					// Picks the slot background. A guest support slot in a normal party uses
					// Frame_Guest, hides the empty-equipment image and the cost, shows the support
					// label and is marked as a guest. A fixed party uses Frame_Not_Organization
					// for the CNBS frame type and Frame_Empty otherwise. Every other slot uses
					// Frame_Empty.
					if ( m_bFixedParty == false && CGameWork.m_PartyData[ii].m_Formation[jj].IsGuestSupport() )
					{
						gObj = tParty.transform.Find( "Frame_Guest").gameObject;
						tParty.transform.Find( "Frame_Chara/Frame_Equip/Image_Equip_Off").gameObject.SetActive( false );
						tEqt.Find( "Cost").gameObject.SetActive( false );
						core.m_SupportDrawObj = tParty.transform.Find( "Frame_Chara/Text_Support").gameObject;
						core.m_SupportDrawObj.SetActive( true );
						core.m_bGuest = true;
					}
					else if ( m_bFixedParty )
					{
						if ( CFixedParty.m_Info.m_Formation[jj].m_FrameType == MD.DQuestDefine.FIX_FRAME_CNBS_FRAME )
						{
							gObj = tParty.transform.Find( "Frame_Not_Organization").gameObject;
						}
						else
						{
							gObj = tParty.transform.Find( "Frame_Empty").gameObject;
						}

						string work = CFixedParty.m_Info.m_Formation[jj].m_FrameType;
						if ( CFixedParty.m_Info.m_Formation[jj].IsFixSortie() )
						{
							core.m_FixedDrawObj = tParty.transform.Find( "Frame_Chara/Text_Fixed_Sortie").gameObject;
							core.m_FixedDrawObj.SetActive( true );
						}

						// For these fixed frame types the empty-equipment image is hidden, so the
						// slot shows no equipment prompt.
						if ( work == MD.DQuestDefine.FIX_FRAME_ADD_CHARA || work == MD.DQuestDefine.FIX_FRAME_CNBS_FRAME  || work == MD.DQuestDefine.FIX_FRAME_BON_INSERT)
						{
							tParty.transform.Find( "Frame_Chara/Frame_Equip/Image_Equip_Off").gameObject.SetActive( false );
						}
					}
					else
					{
						gObj = tParty.transform.Find( "Frame_Empty").gameObject;
					}
					// The slot root takes the size of the chosen background, so guest and empty
					// slots can differ in size.
					tParty.GetComponent<RectTransform>().sizeDelta = gObj.GetComponent<RectTransform>().sizeDelta;

					gObj.SetActive( true  );
				}
			}
			#endregion

			for ( int ii=0; ii<m_PartyMax; ii++ )
			{
				for(int jj=0;jj<7;jj++)
				{
					CHomeCharaCoreInfo core = m_PanelInfo[ii].m_Character[jj].m_CoreChr;
					bool bNot = false;
					// The home party screen never shows guest slots. Their character frame is
					// hidden before SetCharacter runs, and SetCharacter hides it again as well.
					if ( m_CallType == CallType.PartySetting && core.m_bGuest )
					{
						bNot = true;
					}
					if ( bNot )
					{
						core.m_ChrTopObj.SetActive( false );
					}

					// 前回終了時情報の適用
					SetCharacter( ii, jj );
				}

				if ( m_bFixedParty == false )
				{
					// The snapshot is a separate copy, so later edits to CGameWork.m_PartyData do
					// not change it.
					m_PartyDataBackup[ii] = new CPartyData();
					m_PartyDataBackup[ii].Copy( CGameWork.m_PartyData[ii] );
				}
			}

			//キャラのロード
			StartCoroutine( _IllustLoadCoroutine() );

			//パーティの位置設定
			SetPanelPosition();

			// One position animator per slot index. Character drags and equipment drags both reuse
			// them, keyed by slot.
			for ( int ii=0; ii<7; ii++ )
			{
				m_ArrangeData.m_PosMove[ii] = new CPos2Move();
			}

			Transform tBtm;
			tBtm = m_HeroGuidBtnObj.transform.Find( "Btn_Hero" );
			// The callbacks are passed by position. This method receives taps, _OnDownButton
			// receives presses, and _OnLongPressButton receives long presses in the seventh
			// argument.
			m_BtnCtr.AddButton( HeroBtnKey, tBtm.gameObject, _PushButton,null,null,null,null,null );

			if ( m_NotEquipBtnObj )
			{
				tBtm = m_NotEquipBtnObj.transform.Find( "Btn_Not_Equip" );
				m_BtnCtr.AddButton( NotEquipBtnKey, tBtm.gameObject, _PushButton,null,null,null,null,null );
			}
			tBtm = m_CursorBtnObj.transform.Find( "Left" );
			m_BtnCtr.AddButton( CursorLeftBtnKey, tBtm.gameObject, _PushButton,null,null,null,null,null );
			tBtm = m_CursorBtnObj.transform.Find( "Right" );
			m_BtnCtr.AddButton( CursorRightBtnKey, tBtm.gameObject, _PushButton,null,null,null,null,null );

			tBtm = m_PartyNameObj.transform.Find( "Btn_Change_Name" );
			m_BtnCtr.AddButton( PartyNameChangeBtnKey, tBtm.gameObject, _PushButton,null,null,null,null,null );

			for ( int ii=0; ii<m_PartyMax; ii++ )
			{
				tBtm = m_PanelInfo[ii].m_PanelObj.transform.Find( "Panel");
				// The panel background only reacts to presses. Outside arrangement mode a press
				// there starts a swipe.
				m_BtnCtr.AddButton( PartyPanelBtnKey, tBtm.gameObject, null, _OnDownButton,null,null,null,null );

				for ( int jj=0; jj<7; jj++ )
				{
					CHomeCharaCoreInfo core = m_PanelInfo[ii].m_Character[jj].m_CoreChr;
					GameObject togetherObj = m_PanelInfo[ii].m_Character[jj].m_CoreChr.m_TogetherObj;

					// The empty or guest background is the tap target while the slot has no
					// visible character frame.
					if ( core.m_bGuest == false )
					{
						tBtm = togetherObj.transform.Find( "Frame_Empty" ); 
					}
					else
					{
						tBtm = togetherObj.transform.Find( "Frame_Guest" ); 
					}

					// The core info is attached as the param object, so the handlers find the slot
					// through GetCharaInfoIndex.
					m_BtnCtr.AddButton( CharacterBtnKey, tBtm.gameObject ,_PushButton,_OnDownButton,null,null,null,null)
							.SetParamObject(m_PanelInfo[ii].m_Character[jj].m_CoreChr );

					tBtm = togetherObj.transform.Find( "Frame_Chara" ); 
					// A fully transparent Image gives Frame_Chara a raycast target, so it can take
					// taps and long presses without drawing anything.
					tBtm.gameObject.AddComponent<Image>().color = new Color( 0,0,0,0 );
					m_BtnCtr.AddButton( CharacterBtnKey, tBtm.gameObject ,_PushButton,_OnDownButton,null,null,_OnLongPressButton,null)
							.SetParamObject(m_PanelInfo[ii].m_Character[jj].m_CoreChr );

					tBtm = togetherObj.transform.Find( "Frame_Chara/Select_Arrangement_Frame/Frame_Chara" ); 
					m_BtnCtr.AddButton( CharacterBtnKey, tBtm.gameObject ,_PushButton,_OnDownButton,null,null,null,null)
							.SetParamObject(m_PanelInfo[ii].m_Character[jj].m_CoreChr );

					Transform tEquip = togetherObj.transform.Find( "Frame_Chara/Frame_Equip/Frame_Equip" ); 
					// Equipment buttons carry the Frame_Equip container as their param object.
					// GetEquipInfoIndex compares against that same object.
					m_BtnCtr.AddButton( EquipBtnKey, tEquip.gameObject ,_PushButton,_OnDownButton,null,null,null,null)
							.SetParamObject(tEquip.parent.gameObject );

					tBtm = togetherObj.transform.Find( "Frame_Not_Organization/Frame" ); 
					m_BtnCtr.AddButton( NotOrganizationBtnKey, tBtm.gameObject ,_PushButton,null,null,null,null,null);

					tBtm = togetherObj.transform.Find( "Frame_Chara/Frame_Equip/Image_Equip_On" ); 
					m_BtnCtr.AddButton( EquipBtnKey, tBtm.gameObject ,_PushButton,_OnDownButton,null,null,_OnLongPressButton,null)
							.SetParamObject(tEquip.parent.gameObject );

					tBtm = togetherObj.transform.Find( "Frame_Chara/Frame_Equip/Image_Equip_Off" ); 
					m_BtnCtr.AddButton( EquipBtnKey, tBtm.gameObject ,_PushButton,_OnDownButton,null,null,null,null)
							.SetParamObject(tEquip.parent.gameObject );
				}
			}

			Transform tObj;
			tObj= m_ArrangementChangeObj.transform.Find( "Btn_Ok/Object" );
			m_BtnCtr.AddButton( ChangeOKBtnKey, tObj.gameObject,_PushButton,null,null,null,null,null );

			// The Android back key shares the back button's action, except during a tutorial.
			m_BtnCtr.AddButton( BackBtnKey, m_BackBtnObj,_PushButton,null,null,null,null,null ).SetAndroidBackKey(()=>
			{
				if ( m_bTutorial == false ){
					_PushBackButton();
				}
			} );

			ResetPartyPanelActive();
			ReDrawPartyName();
			
			// A fixed party cannot be renamed or paged, so the name controls and the cursor are
			// hidden. A CanvasGroup is added to the attention banner so Update can fade it.
			if ( m_bFixedParty )
			{
				Transform tPartyName = m_PartyNameObj.transform;
				tPartyName.Find( "Choice").gameObject.SetActive(false);
				tPartyName.Find( "Base_Name").gameObject.SetActive(false);
				tPartyName.Find( "Text_Name").gameObject.SetActive(false);
				tPartyName.Find( "Btn_Change_Name").gameObject.SetActive(false);
				tPartyName.Find( "Fixed_Sortie").gameObject.SetActive(true);

				m_CursorBtnObj.SetActive(false);
		
				m_AttentionLimitObj      = m_PanelInfo[0].m_PanelObj.transform.Find("Attention_Limit").gameObject;
				m_AttentionLimitCanvasGroup     = m_AttentionLimitObj.AddComponent<CanvasGroup>();
				m_AttentionLimitText	 = m_AttentionLimitObj.transform.Find("Text_Attention").GetComponent<TextMeshProUGUI>();
			}

			if ( m_CallType == CallType.BattlePreparation )
			{
				CHomePreparation.CompatibilityInitialize();
			}

			// The first snapshot for Update_ReferenceChange. Without it, no backup is found and no
			// slot is redrawn on the first frame.
			m_BackupCharaParam.AddRange( CCharacters.m_lstParam );
			#endregion
		}

		/// <summary>
		/// The banner timing counts frames. It waits 30 updates at full alpha, then fades over 15,
		/// then deactivates.
		/// </summary>
		private void Update()
		{
			m_BtnCtr.Update();

			Update_ReferenceChange();

			UpdateSlideNg();

			if ( m_AttentionDraw )
			{
				m_AttentionWaitTime++;
				if ( m_AttentionWaitTime >= 30 )
				{
					m_AttentionAlpha.Update();
					m_AttentionLimitCanvasGroup.alpha = m_AttentionAlpha.GetPos();
					if ( m_AttentionAlpha.IsMove() == false )
					{
						m_AttentionLimitObj.SetActive(false);
						m_AttentionDraw = false;
					}
				}
			}
		}

		/// <summary>
		/// Runs every frame. Page swiping is blocked while the owning screen reports an error for
		/// the current party. The check passes false, unlike the true passed when the user acts
		/// directly.
		/// </summary>
		private void UpdateSlideNg()
		{
			if ( m_PanelSwipe == null )
			{
				return;
			}
			if ( m_CallType == CallType.PartySetting )
			{
				if ( CHomeParty.ErrorDialog(false) == CHomeParty.ErrorResult.Error )
				{
					m_PanelSwipe.SetSlideNg( true );
				}
				else
				{
					m_PanelSwipe.SetSlideNg( false );
				}
			}
			else
			{
				if ( CHomePreparation.ErrorDialog(false) == CHomePreparation.ErrorResult.Error )
				{
					m_PanelSwipe.SetSlideNg( true );
				}
				else
				{
					m_PanelSwipe.SetSlideNg( false );
				}
			}
		}

		/// <summary>
		/// Resolves a possession ID to parameters. The home screen always uses the owned character
		/// list. Battle preparation uses the special guest parameter when the guest slot holds its
		/// ID, other guest users' data for any other guest slot, and the owned list for every
		/// non-guest slot.
		/// </summary>
		private CCharacters.CParameter GetCharacterParam( string i_ChrPossID,int i_PartyNo, int i_CharaIndex )
		{
			CCharacters.CParameter   param = null;
			if ( m_CallType == CallType.PartySetting )
			{
				param = CCharacters.Get_ByPossID( i_ChrPossID );
			}
			else
			{
				if ( CGameWork.m_PartyData[i_PartyNo].m_Formation[i_CharaIndex].IsGuestSupport() )
				{
					if ( i_ChrPossID == CGameWork.m_BontaKunParam.m_PossessionID )
					{
						param = CGameWork.m_BontaKunParam;
					}
					else
					{
						param = CSupportGuestUsers.GetCharaParam_ByPossID( i_ChrPossID );
					}
				}
				else
				{
					param = CCharacters.Get_ByPossID( i_ChrPossID );
				}
			}
			return param;
		}

		/// <summary>
		/// Only sets visibility; it does not load art. A normal party hides guest slots on the home
		/// screen and hides empty slots. A fixed party hides slots without a character. A shown
		/// slot shows its equipment image only when a fragment is set.
		/// </summary>
		private void SetCharacter( int i_PartyNo, int i_CharaIndex )
		{
			GameObject charaObj = m_PanelInfo[i_PartyNo].m_Character[i_CharaIndex].m_CoreChr.m_ChrTopObj;

			if ( !m_bFixedParty )
			{
				bool bGuest = CGameWork.m_PartyData[i_PartyNo].m_Formation[i_CharaIndex].IsGuestSupport();
				if ( m_CallType == CallType.PartySetting )
				{
					if ( bGuest )
					{
						charaObj.SetActive( false );
						return;
					}
				}

				string charaID  = CGameWork.m_PartyData[i_PartyNo].m_Formation[i_CharaIndex].m_ChrPossID;
				string frgmentID = CGameWork.m_PartyData[i_PartyNo].m_Formation[i_CharaIndex].m_FrgPossID;

				if ( charaID == "" )
				{
					charaObj.SetActive( false );
					return;
				}
				else
				{
					charaObj.SetActive( true );
					Transform tBtm = charaObj.transform.Find("Frame_Equip/Image_Equip_On" );
					if ( frgmentID == "")
					{
						tBtm.gameObject.SetActive( false );
						return;
					}

					tBtm.gameObject.SetActive( true );
				}
			}
			else
			{
				if ( m_bFixedParty )
				{
					if ( CFixedParty.m_Info.m_Formation[i_CharaIndex].m_Parameter.m_Character == null )
					{
						charaObj.SetActive( false );
						return;
					}
					else
					{
						charaObj.SetActive( true );
						Transform tBtm = charaObj.transform.Find("Frame_Equip/Image_Equip_On" );
						if ( CFixedParty.m_Info.m_Formation[i_CharaIndex].m_Parameter.m_Fragment == null )
						{
							tBtm.gameObject.SetActive( false );
							return;
						}

						tBtm.gameObject.SetActive( true );
					}
				}
			}
		}

		/// <summary>
		/// Runs every frame. For each filled slot it compares the current lookup with the object
		/// found in the previous frame's snapshot. When the snapshot has an entry but the object
		/// differs, only the frame image is redrawn. A fixed party also stores the fresh reference
		/// in its formation.
		/// </summary>
		private void Update_ReferenceChange()
		{
			if ( m_bReferenceChangeNg )
			{
				return;
			}
			
			for (int ii = 0; ii < m_PartyMax; ii++)
			{
				for (int jj = 0; jj < 7; jj++ )
				{
					CHomeCharaCoreInfo	core       = m_PanelInfo[ii].m_Character[jj].m_CoreChr;
					if ( m_bFixedParty == false  )
					{
						string ChrPossID = CGameWork.m_PartyData[ii].m_Formation[jj].m_ChrPossID;
						if ( string.IsNullOrEmpty( ChrPossID ) == false )
						{
							CCharacters.CParameter param  = GetCharacterParam( ChrPossID, ii, jj );
							// Searches the snapshot by possession ID. A null result, for example a
							// guest ID that is not in the owned list, skips the redraw.
							CCharacters.CParameter backup = m_BackupCharaParam.Find( (CCharacters.CParameter a)=>{ return a.m_PossessionID == ChrPossID; } );
							

							if ( backup != null && param != backup )
							{
								CIconUtility.SetFrameCharaImage( core.m_ChrTopObj.transform, param );
							}
						}
					}
					else
					{
						if ( CFixedParty.m_Info.m_Formation[jj].IsPossessionChara() )
						{
							var param = CFixedParty.m_Info.m_Formation[jj].m_Parameter.m_Character;
							if ( param != null )
							{
								CCharacters.CParameter refParam = CCharacters.Get_ByPossID( param.m_PossessionID );
								if ( refParam != null && refParam != param )
								{
									CIconUtility.SetFrameCharaImage( core.m_ChrTopObj.transform, refParam );
									CFixedParty.m_Info.m_Formation[jj].m_Parameter.m_Character = refParam;
								}
							}
						}
					}
				}
			}
			// The snapshot is rebuilt after the scan, so each replacement is handled once.
			m_BackupCharaParam.Clear();
			m_BackupCharaParam.AddRange( CCharacters.m_lstParam);
		}

		/// <summary>
		/// Opens the needed asset bundles and draws the whole slot. It returns false only when
		/// nothing was drawn: a hidden guest on the home screen or an empty slot. The illustration
		/// coroutine yields a frame only after true.
		/// </summary>
		private bool LoadCharacterFragmentIllust( int i_PartyNo, int i_CharaIndex )
		{
			bool bSkillLv1 = false;
			bool bBookSecret = false;
			
			if ( !m_bFixedParty )
			{
				bool bGuest = CGameWork.m_PartyData[i_PartyNo].m_Formation[i_CharaIndex].IsGuestSupport();
				if ( m_CallType == CallType.PartySetting )
				{
					if ( bGuest )
					{
						return false;
					}
				}
				else
				{
					if ( bGuest && CHomePreparation.m_bSupportSkillLv1 )
					{
						//スキル封印があったらギルドサポートはスキルを消す
						bSkillLv1 = true;
					}
					if ( bGuest && CHomePreparation.m_bSupportSecret ){
						//スキル封印があったら汎用サポートはスキルを消す
						bBookSecret = true;
					}
				}

				string charaID  = CGameWork.m_PartyData[i_PartyNo].m_Formation[i_CharaIndex].m_ChrPossID;
				if ( charaID == "" )
				{
					return false;
				}

				CCharacters.CParameter param = GetCharacterParam( charaID, i_PartyNo, i_CharaIndex );
				// The asset bundles are opened before ChangeFrameChara, which needs the images to
				// be loaded.
				OpenCharacterImageAssetBundle( param, CGameDefine.ECharaAssetBundle.Illust );

				string fragmentID = CGameWork.m_PartyData[i_PartyNo].m_Formation[i_CharaIndex].m_FrgPossID;
				CFragments.CParameter mgtFragment = null;
				// A missing fragment leaves mgtFragment null, and the slot is drawn without
				// equipment.
				if ( string.IsNullOrEmpty( fragmentID ) == false )
				{
					mgtFragment = GetFragmentParam( fragmentID, i_PartyNo, i_CharaIndex );
					if ( mgtFragment != null )
					{
						OpenFragmentImageAssetBundle( mgtFragment.m_Data );
					}
				}
				EventBonusAssetBundleOpen( param, mgtFragment );
				// The guest flag and the two skill restriction flags are set only for guests in
				// battle preparation.
				CIconUtility.ChangeFrameChara( m_PanelInfo[i_PartyNo].m_Character[i_CharaIndex].m_CoreChr.m_ChrTopObj.transform, param, mgtFragment, bGuest,bBookSecret,true,false,bSkillLv1, m_EventMotherData );
			}
			else
			{
				CCharacters.CParameter param = CFixedParty.m_Info.m_Formation[i_CharaIndex].m_Parameter.m_Character;
				CFragments.CParameter mgtFragment = CFixedParty.m_Info.m_Formation[i_CharaIndex].m_Parameter.m_Fragment;
				if ( param != null )
				{
					OpenCharacterImageAssetBundle( param, CGameDefine.ECharaAssetBundle.Illust );

					if ( mgtFragment != null )
					{
						OpenFragmentImageAssetBundle( mgtFragment.m_Data );
					}
					EventBonusAssetBundleOpen( param, mgtFragment );
					// A fixed party always draws into panel 0. The ADD_CHARA frame type is passed
					// as its own flag.
					CIconUtility.ChangeFrameChara( m_PanelInfo[0].m_Character[i_CharaIndex].m_CoreChr.m_ChrTopObj.transform, param, mgtFragment, false,false,true,CFixedParty.m_Info.m_Formation[i_CharaIndex].m_FrameType == DQuestDefine.FIX_FRAME_ADD_CHARA, false, m_EventMotherData );
				}
			}

			// Drawing a slot resets its class icon, so the stored enemy type compatibility is
			// applied again.
			if ( m_CallType == CallType.BattlePreparation )
			{
				if ( m_EnemyTypeList != null  )
				{
					UpdateTypeCompatibility( m_EnemyTypeList );
				}
			}
			return true;
		}

		/// <summary>
		/// Same rule as GetCharacterParam, without the special guest parameter. Guest fragments
		/// come from guest user data only in battle preparation.
		/// </summary>
		private CFragments.CParameter GetFragmentParam( string i_FrgPossID, int i_PartyNo, int i_CharaIndex )
		{
			CFragments.CParameter   param = null;
			if ( m_CallType == CallType.PartySetting )
			{
				param = CFragments.Get_ByPossID( i_FrgPossID );
			}
			else
			{
				if ( CGameWork.m_PartyData[i_PartyNo].m_Formation[i_CharaIndex].IsGuestSupport() )
				{
					param = CSupportGuestUsers.GetFragParam_ByPossID( i_FrgPossID );
				}
				else
				{
					param = CFragments.Get_ByPossID( i_FrgPossID );
				}
			}
			return param;
		}
		/// <summary>
		/// Redraws only the equipment part of a slot after its fragment changes. A fixed party with
		/// no fragment returns false without redrawing.
		/// </summary>
		private bool LoadFragmentIllust( int i_PartyNo, int i_CharaIndex )
		{
			if ( !m_bFixedParty )
			{
				string charaID  = CGameWork.m_PartyData[i_PartyNo].m_Formation[i_CharaIndex].m_ChrPossID;
				if ( charaID == "" )
				{
					return false;
				}

				CCharacters.CParameter param = GetCharacterParam( charaID, i_PartyNo, i_CharaIndex );

				string fragmentID = CGameWork.m_PartyData[i_PartyNo].m_Formation[i_CharaIndex].m_FrgPossID;
				CFragments.CParameter mgtFragment = null;
				if ( string.IsNullOrEmpty( fragmentID ) == false )
				{
					mgtFragment = GetFragmentParam( fragmentID, i_PartyNo, i_CharaIndex );
					OpenFragmentImageAssetBundle( mgtFragment.m_Data );
				}
				EventBonusAssetBundleOpen( param, mgtFragment );

				bool bGuest = CGameWork.m_PartyData[i_PartyNo].m_Formation[i_CharaIndex].IsGuestSupport();
				CIconUtility.ChangeFrameChara_UpdateFragment(m_PanelInfo[i_PartyNo].m_Character[i_CharaIndex].m_CoreChr.m_ChrTopObj.transform, param, mgtFragment, bGuest, true, false, m_EventMotherData );
			}
			else
			{
				CCharacters.CParameter param = CFixedParty.m_Info.m_Formation[i_CharaIndex].m_Parameter.m_Character;
				CFragments.CParameter mgtFragment = CFixedParty.m_Info.m_Formation[i_CharaIndex].m_Parameter.m_Fragment;

				if ( mgtFragment == null )
				{
					return false;
				}
				OpenFragmentImageAssetBundle( mgtFragment.m_Data );
				EventBonusAssetBundleOpen( param, mgtFragment );

				CIconUtility.ChangeFrameChara_UpdateFragment(m_PanelInfo[0].m_Character[i_CharaIndex].m_CoreChr.m_ChrTopObj.transform, param, mgtFragment, false,true,CFixedParty.m_Info.m_Formation[i_CharaIndex].m_FrameType == DQuestDefine.FIX_FRAME_ADD_CHARA, m_EventMotherData );
			}
			return true;
		}
		
		/// <summary>
		/// Recomputes the cost display of one slot. A fixed party reads its parameters directly and
		/// ignores the ID arguments, which is why some callers pass empty strings.
		/// </summary>
		private void Update_PanelCost( int i_PartyNo, int i_CharaIndex, string i_CharaPossID, string i_FragmentPossID )
		{
			if ( !m_bFixedParty )
			{
				bool bSupport = CGameWork.m_PartyData[i_PartyNo].m_Formation[i_CharaIndex].IsGuestSupport();
				CIconUtility.ChangeFrameChara_UpdateCost(m_PanelInfo[i_PartyNo].m_Character[i_CharaIndex].m_CoreChr.m_ChrTopObj.transform, GetCharacterParam( i_CharaPossID,i_PartyNo, i_CharaIndex ), GetFragmentParam( i_FragmentPossID ,i_PartyNo, i_CharaIndex ), bSupport,true,false );
			}
			else
			{
				CIconUtility.ChangeFrameChara_UpdateCost(m_PanelInfo[0].m_Character[i_CharaIndex].m_CoreChr.m_ChrTopObj.transform, CFixedParty.m_Info.m_Formation[i_CharaIndex].m_Parameter.m_Character, CFixedParty.m_Info.m_Formation[i_CharaIndex].m_Parameter.m_Fragment, false,true, CFixedParty.m_Info.m_Formation[i_CharaIndex].m_FrameType == DQuestDefine.FIX_FRAME_ADD_CHARA);
			}
		}
		
		/// <summary>
		/// Redraws the parameter numbers of one slot. When asked, it also redraws the event bonus
		/// marks from m_EventMotherData.
		/// </summary>
		private void Update_PanelParam( int i_PartyNo, int i_CharaIndex, string i_CharaPossID, string i_FragmentPossID, bool i_bEventBonusUpdate )
		{
			CCharacters.CParameter		charaParam    = null;
			CFragments.CParameter		fragmentParam = null;
			Transform tCharaTop = null;
			if ( !m_bFixedParty )
			{
				charaParam    = GetCharacterParam( i_CharaPossID, i_PartyNo, i_CharaIndex );
				fragmentParam = GetFragmentParam( i_FragmentPossID,i_PartyNo, i_CharaIndex );
				tCharaTop     = m_PanelInfo[i_PartyNo].m_Character[i_CharaIndex].m_CoreChr.m_ChrTopObj.transform;
			}
			else
			{
				charaParam    = CFixedParty.m_Info.m_Formation[i_CharaIndex].m_Parameter.m_Character;
				fragmentParam = CFixedParty.m_Info.m_Formation[i_CharaIndex].m_Parameter.m_Fragment;
				tCharaTop     = m_PanelInfo[0].m_Character[i_CharaIndex].m_CoreChr.m_ChrTopObj.transform;
			}

			CIconUtility.ChangeFrameChara_UpdateParameter( tCharaTop, charaParam, fragmentParam );

			if ( i_bEventBonusUpdate )
			{
				CIconUtility.SetFrameCharaEventBonus( tCharaTop, m_EventMotherData, charaParam, fragmentParam );
			}
		}

		/// <summary>
		/// Shows the current party's name. A fixed party has its name controls hidden and is left
		/// alone.
		/// </summary>
		private void ReDrawPartyName()
		{
			if ( !m_bFixedParty )
			{
				TextMeshProUGUI text = m_PartyNameObj .transform.Find( "Text_Name").GetComponent<TextMeshProUGUI>();
				text.text = CGameWork.m_PartyData[CGameWork.m_PartyNo].m_Name;
			}
		}
		/// <summary>
		/// Keeps only the current panel and its two neighbours active. Example: with 10 parties and
		/// party 0 current, panels 9, 0 and 1 stay on. With one party, all three indices are 0.
		/// </summary>
		private void ResetPartyPanelActive()
		{
			for ( int ii=0; ii<m_PartyMax; ii++  )
			{
				int nLast = (CGameWork.m_PartyNo-1+m_PartyMax)%m_PartyMax;
				int nNext = (CGameWork.m_PartyNo+1)%m_PartyMax;
				if ( ii == CGameWork.m_PartyNo || ii == nLast || ii == nNext )
				{
					if ( m_PanelInfo[ii].m_PanelObj.activeSelf == false )
					{
						m_PanelInfo[ii].m_PanelObj.SetActive( true );
					}
				}
				else
				{
					if ( m_PanelInfo[ii].m_PanelObj.activeSelf == true )
					{
						m_PanelInfo[ii].m_PanelObj.SetActive( false );
					}
				}
			}
		}
		/// <summary>
		/// Lays out the carousel relative to the current party. Example: with party 3 of 10, panel
		/// 3 goes to 0, panel 4 to 1780, and so on to panel 1 at 8*1780, while panel 2 goes to
		/// -1780. Only the pager dot of the current party is lit.
		/// </summary>
		private void SetPanelPosition()
		{
			if ( !m_bFixedParty )
			{
				for ( int ii=0; ii<m_PartyMax; ii++ )
				{
					int nNo = (CGameWork.m_PartyNo+ii)%m_PartyMax;
					if ( ii == m_PartyMax-1  )
					{
						CGameObjCtr.SetRectTransformPosition( m_PanelInfo[nNo].m_PanelObj, new Vector3(-PENEL_SIZE_WIDTH,0,0));
					}
					else
					{
						CGameObjCtr.SetRectTransformPosition( m_PanelInfo[nNo].m_PanelObj, new Vector3(PENEL_SIZE_WIDTH*ii,0,0));
					}
					Transform tPager = m_PartyNameObj.transform.Find( string.Format( "Choice/obj/Pager_{0:00}/on",nNo+1) );
					if ( ii == 0 )
					{
						tPager.gameObject.SetActive( true );
					}
					else
					{
						tPager.gameObject.SetActive( false );
					}
				}
				ReDrawPartyName();
			}
			else
			{
				CGameObjCtr.SetRectTransformPosition( m_PanelInfo[0].m_PanelObj, new Vector3( 0, 0,0));
			}
		}

		public static void SetArrangementChangeOn( GameObject i_BaseBackBtn )
		{
			m_Instance?._SetArrangementChange( true, i_BaseBackBtn );
		}

		public static void SetArrangementChangeOff()
		{
			m_Instance?._SetArrangementChange( false ,null);
		}

		/// <summary>
		/// Turning the mode on hides the caller's back button and lowers this canvas below the
		/// owning screen's buttons. Fixed sortie slots are disabled in a fixed party. Turning it
		/// off reverses these steps and marks the current party as changed, even if nothing moved.
		/// The selection frames of every non-fixed-sortie slot follow the mode.
		/// </summary>
		private void _SetArrangementChange( bool i_bOn, GameObject i_BaseBackBtn )
		{
			if ( i_bOn )
			{
				m_ArrangeData.m_bChangeAction = true;
				m_BaseBackBtnObj = i_BaseBackBtn;
				if ( m_BaseBackBtnObj )
				{
					m_BaseBackBtnObj.SetActive( false );
				}

				if ( m_CallType == CallType.PartySetting )
				{
					CCanvasOrder.SetPriority( m_Canvas, CCanvasOrder.EPriority.Home_Menu_Btm );

					CHomeParty.SetBtnCanvasPriority( CCanvasOrder.EPriority.Home_Party_Setting_Act_Front );
				}
				else
				{
					CCanvasOrder.SetPriority( m_Canvas, CCanvasOrder.EPriority.Home_Menu_Btm );
					CHomePreparation.SetBtnCanvasPriority( CCanvasOrder.EPriority.Home_Party_Setting_Act_Front );

					if ( m_bFixedParty )
					{
						for ( int ii=0; ii<7;ii++ )
						{
							if ( CFixedParty.m_Info.m_Formation[ii].IsFixSortie() )
							{
								// The character frame object is the one registered as a
								// CharacterBtnKey button in Start, so the lookup finds the tap
								// target of that slot.
								Obdanor.Feature.CButton button = m_BtnCtr.GetButton( m_PanelInfo[0].m_Character[ii].m_CoreChr.m_ChrTopObj );
								if ( button != null )
								{
									button.Interactable( false );
								}
							}
						}
					}
				}
			}
			else
			{
				m_ArrangeData.m_bChangeAction = false;
				if ( m_BaseBackBtnObj )
				{
					m_BaseBackBtnObj.SetActive( true );
				}

				if ( m_CallType == CallType.PartySetting )
				{
					CCanvasOrder.SetPriority( m_Canvas, CCanvasOrder.EPriority.Home_Party_Setting );
					CHomeParty.SetBtnCanvasPriority( CCanvasOrder.EPriority.Home_Party_Base );

					CHomeParty.ChangelocationBtnOff();
				}
				else
				{
					CCanvasOrder.SetPriority( m_Canvas, CCanvasOrder.EPriority.Home_Party_Setting );
					CHomePreparation.SetBtnCanvasPriority( CCanvasOrder.EPriority.Home_Party_Base );

					CHomePreparation.ChangelocationBtnOff();

					if ( m_bFixedParty )
					{
						for ( int ii=0; ii<7;ii++ )
						{
							if ( CFixedParty.m_Info.m_Formation[ii].IsFixSortie() )
								{
								Obdanor.Feature.CButton button = m_BtnCtr.GetButton( m_PanelInfo[0].m_Character[ii].m_CoreChr.m_ChrTopObj );
								if ( button != null )
								{
									button.Interactable( true );
								}
							}
						}
					}
				}

				m_PanelInfo[CGameWork.m_PartyNo].m_bDataChange = true;
			}
			
			// Runs for every panel, not just the current one, so panels swiped into view later
			// already match the mode.
			for ( int ii=0; ii<m_PartyMax; ii++ )
			{
				for ( int jj=0; jj<7; jj++ )
				{
					bool bSkip = false;
					if ( m_bFixedParty && CFixedParty.m_Info.m_Formation[jj].IsFixSortie() )
					{
						bSkip = true;
					}
					if ( bSkip == false )
					{
						Transform tChr = m_PanelInfo[ii].m_Character[jj].m_CoreChr.m_ChrTopObj.transform;
						tChr.Find( "Select_Arrangement_Frame" ).gameObject.SetActive( m_ArrangeData.m_bChangeAction );
						tChr.Find( "Frame_Equip/Frame_Equip" ).gameObject.SetActive( m_ArrangeData.m_bChangeAction );
			
					}
				}
			}

			m_BackBtnObj.SetActive( m_ArrangeData.m_bChangeAction );
			m_ArrangementChangeObj.SetActive( m_ArrangeData.m_bChangeAction );
		}

		public static void   SetStatusDraw( bool i_bOn )
		{
			m_Instance?._SetStatusDraw( i_bOn );
		}
		/// <summary>
		/// Switches every slot between the status view and its labels. The support and fixed sortie
		/// labels are hidden while status is shown. Guest slots in battle preparation are skipped
		/// when m_bSupportSecret is set or the support user type is Admin.
		/// </summary>
		private void _SetStatusDraw( bool i_bOn )
		{
			m_bDrawStatus = i_bOn;
			for ( int ii=0; ii<m_PartyMax; ii++ )
			{
				for ( int jj=0; jj<7; jj++ )
				{
					CHomeCharaInfo info = m_PanelInfo[ii].m_Character[jj];

					Transform tBtm = info.m_CoreChr.m_ChrTopObj.transform.Find( "Status_Character" );
					
					//戦闘準備のサポートユーザーかつ書庫かギルドの攻略メソッドがOFFのステータスを出さない

					if ( m_CallType != CallType.BattlePreparation ||
						 !info.m_CoreChr.m_bGuest || ( !CHomePreparation.m_bSupportSecret && CHomePreparation.m_SupportUserType != CHomeSupport.EType.Admin ) )
					{

						tBtm.gameObject.SetActive( m_bDrawStatus );
						CIconUtility.FrameCharaStatus( info.m_CoreChr.m_ChrTopObj.transform, false );

						if ( info.m_CoreChr.m_SupportDrawObj != null )
						{
							info.m_CoreChr.m_SupportDrawObj.SetActive( !m_bDrawStatus );
						}

						if ( info.m_CoreChr.m_FixedDrawObj != null )
						{
							info.m_CoreChr.m_FixedDrawObj.SetActive( !m_bDrawStatus );
						}
					}
				}
			}
		}

		public static void UpdateTypeCompatibility( List<CCommonUI.CEnemyType> i_EnemyTypeList )
		{
			m_Instance?._UpdateTypeCompatibility( i_EnemyTypeList );
		}
		/// <summary>
		/// Does nothing on the home screen. Only the first enemy type whose button is switched on
		/// counts; with none, an empty string is compared. Slots whose parameters resolve to null
		/// are skipped.
		/// </summary>
		private void _UpdateTypeCompatibility( List<CCommonUI.CEnemyType> i_EnemyTypeList )
		{
			if ( m_CallType == CallType.BattlePreparation )
			{
				m_EnemyTypeList = i_EnemyTypeList;
				string sEntryType = "";
				//エントリーされているクラスを調べる
				foreach ( CCommonUI.CEnemyType enemy in i_EnemyTypeList )
				{
					if ( enemy.m_Button.m_bButtonSwitch )
					{
						sEntryType = enemy.m_TypeData.m_sID;
						break;
					}
				}
				for ( int ii=0; ii<m_PartyMax; ii++ )
				{
					CHomePartyPanelInfo		hppinfo = m_PanelInfo[ii];
					for ( int jj=0; jj<7; jj++ )
					{
						Transform tIcon = hppinfo.m_Character[jj].m_CoreChr.m_ChrTopObj.transform.Find( "Icon_Class/Buff_Debuff" );
						CCharacters.CParameter	param;
						if ( !m_bFixedParty )
						{
							CPartyData.CFormation	formation = CGameWork.m_PartyData[ii].m_Formation[jj];
							param = GetCharacterParam( formation.m_ChrPossID, ii, jj );
						}
						else
						{
							param = CFixedParty.m_Info.m_Formation[jj].m_Parameter.m_Character;
						}

						if ( param != null )
						{
							CCommonUI.UpdateTypeCompatibility( param.m_strTypeID, tIcon, sEntryType);
						}
					}
				}
			}
		}

		public static void SetTutorial()
		{
			m_Instance?._SetTutorial();
		}
		private void _SetTutorial()
		{
			m_bTutorial = true;
		}

		/// <summary>
		/// Searches only the panel on screen and returns -1 when the core belongs to another panel.
		/// </summary>
		private int GetCharaInfoIndex( CHomeCharaCoreInfo i_Info )
		{
			CHomePartyPanelInfo panelInfo = m_PanelInfo[CGameWork.m_PartyNo];
			for ( int ii=0; ii<7; ii++ )
			{
				if ( panelInfo.m_Character[ii].m_CoreChr == i_Info )
				{
					return ii;
				}
			}
			return -1;
		}
		/// <summary>
		/// Matches the Frame_Equip object that equipment buttons carry as their param object,
		/// within the current panel only.
		/// </summary>
		private int GetEquipInfoIndex( GameObject i_Info )
		{
			CHomePartyPanelInfo panelInfo = m_PanelInfo[CGameWork.m_PartyNo];
			for ( int ii=0; ii<7; ii++ )
			{
				if ( panelInfo.m_Character[ii].m_CoreChr.m_ChrTopObj.transform.Find( "Frame_Equip").gameObject == i_Info )
				{
					return ii;
				}
			}
			return -1;
		}
		
		#region スワイプ移動制御

		/// <summary>
		/// Called every frame of a swipe. Returning false stops it. Once the drag passes 100 units,
		/// the owning screen's error check runs once. An error stops the swipe and plays the error
		/// sound only when the user is dragging. All panels follow the swipe offset from their
		/// stored start X.
		/// </summary>
		private bool _SwipeMovingCallBack( bool i_bAutoMove )
		{
			bool bOk = true;
			float fMove = Mathf.Abs( m_PanelSwipe.GetMoveLen() );
			if ( CDialogMgr.IsOpen() && m_bDialogOpen == false )
			{
				m_bDialogOpen = true;
				m_PanelSwipe.ForcedTerminationRepair();
			}
			else if ( fMove > 100 && m_bDialogOpen == false )
			{
				if ( m_CallType == CallType.PartySetting )
				{
					if ( CHomeParty.ErrorDialog(!i_bAutoMove) == CHomeParty.ErrorResult.Error )
					{
						if ( i_bAutoMove == false )
						{
							CSound.PlaySE( 10003 );
						}
						m_bDialogOpen = true;
						m_PanelSwipe.ForcedTerminationRepair();
						bOk = false;
					}
				}
				else
				{
					if ( CHomePreparation.ErrorDialog(!i_bAutoMove) == CHomePreparation.ErrorResult.Error )
					{
						if ( i_bAutoMove == false )
						{
							CSound.PlaySE( 10003 );
						}
						m_bDialogOpen = true;
						m_PanelSwipe.ForcedTerminationRepair();
						bOk = false;
					}
				}
			}

			float fMovePos = m_PanelSwipe.GetMovePos();

			for ( int ii=0; ii<m_PartyMax; ii++ )
			{
				RectTransform rt = m_PanelInfo[ii].m_PanelRT;
				rt.anchoredPosition = new Vector2( m_PanelInfo[ii].m_SwipeStartX + fMovePos , rt.anchoredPosition.y );
			}
			
			return bOk;
		}
		
		/// <summary>
		/// Right moves to the previous party and Left to the next, wrapping around. Example with 10
		/// parties: Right from 0 gives 9, and Left from 9 gives 0. The layout and active panels are
		/// then rebuilt around the new party.
		/// </summary>
		private void _SwipeMoveEndCallBack( CPanelSwipeWidth.EMoveDir i_Dir )
		{
			if ( i_Dir == CPanelSwipeWidth.EMoveDir.Right )
			{
				CGameWork.m_PartyNo--;
				CGameWork.m_PartyNo = (CGameWork.m_PartyNo+m_PartyMax)%m_PartyMax;

				if ( m_CursorBtnOn == false )
				{
					CSound.PlaySE( 10005 );
				}
				m_bPartyNoChange = true;
			}
			else if ( i_Dir == CPanelSwipeWidth.EMoveDir.Left )
			{
				CGameWork.m_PartyNo++;
				CGameWork.m_PartyNo %= m_PartyMax;

				if ( m_CursorBtnOn == false )
				{
					CSound.PlaySE( 10005 );
				}
				m_bPartyNoChange = true;
			}
			
			// Resets the swipe offset before SetPanelPosition, so the new layout starts from zero.
			m_PanelSwipe.PosInit();
			SetPanelPosition();
			ResetPartyPanelActive();
			if ( m_CursorBtnOn )
			{
				m_CursorBtnOn = false;
			}
			
			m_bDialogOpen = false;
		}
		
		#endregion

		#region キャラ並び替え処理	

		/// <summary>
		/// The dragged slot root follows the pointer from where it started, in anchored units.
		/// </summary>
		private void _CharaMovingCallBack()
		{
			Vector2 vWork = m_PressPointerChara.GetMovePos();
			m_ArrangeData.m_MovingRT.anchoredPosition = m_ArrangeData.m_MovingStartPos + vWork;
		}
		
		/// <summary>
		/// Finds the first other slot that the dragged one overlaps. A fixed party stops at a
		/// non-CBS slot with no hit. With no hit, the slot animates back. Otherwise the slots
		/// between shift by one toward the gap. Example: dragging slot 5 onto slot 2 sends 5 to
		/// position 2, and 4, 3 and 2 to positions 5, 4 and 3.
		/// </summary>
		private void _CharaMoveEndCallBack()
		{
			CHomePartyPanelInfo panelInfo = m_PanelInfo[CGameWork.m_PartyNo];
			
			m_ArrangeData.m_HitIndex = -1;
			for ( int ii=0; ii<7; ii++ )
			{
				if ( ii != m_ArrangeData.m_MovingIndex )
				{	
					RectTransform rt = panelInfo.m_Character[ii].m_CoreChr.m_TogetherRT;
					if (  m_PressPointerChara.CheckOverlap( rt ) )
					{
						if ( m_bFixedParty && CFixedParty.m_Info.m_Formation[ii].m_FrameType != DQuestDefine.FIX_FRAME_CBS_FRAME )
						{
							break;
						}
						m_ArrangeData.m_HitIndex = ii;
						break;
					}
				}
			}
			
			if ( m_ArrangeData.m_HitIndex == -1 )
			{
				CPos2Move work = m_ArrangeData.m_PosMove[m_ArrangeData.m_MovingIndex];
				work.Set( panelInfo.m_Character[m_ArrangeData.m_MovingIndex].m_CoreChr.m_TogetherRT.position );
				work.Move( m_ArrangeData.m_InitPos[m_ArrangeData.m_MovingIndex], 8, CCounter.EType.Decele );
			}
			else
			{
				if ( m_ArrangeData.m_MovingIndex > m_ArrangeData.m_HitIndex )
				{
					int nHitIndex    = m_ArrangeData.m_HitIndex;
					int nMovingIndex = m_ArrangeData.m_MovingIndex;
					CPos2Move work = m_ArrangeData.m_PosMove[nMovingIndex];
					
					work.Set( panelInfo.m_Character[nMovingIndex].m_CoreChr.m_TogetherRT.position );
					work.Move( m_ArrangeData.m_InitPos[nHitIndex], 8, CCounter.EType.Decele );
					for (int ii=nMovingIndex; ii>nHitIndex; ii-- )
					{
						int nmove = _GetCharacterSlideMoveIndexRight( ii );
						CPos2Move work2 = m_ArrangeData.m_PosMove[nmove];
					
						work2.Set( panelInfo.m_Character[nmove].m_CoreChr.m_TogetherRT.position );
						work2.Move( m_ArrangeData.m_InitPos[ii], 8, CCounter.EType.Decele );
						if ( m_bFixedParty )
						{
							// In a fixed party, setting ii to nmove+1 followed by the loop's
							// decrement continues from nmove, skipping the non-CBS slots between.
							ii = nmove+1;
						}
					}
				}
				else
				{
					int nHitIndex    = m_ArrangeData.m_HitIndex;
					int nMovingIndex = m_ArrangeData.m_MovingIndex;
					
					CPos2Move work = m_ArrangeData.m_PosMove[nMovingIndex];
					work.Set( panelInfo.m_Character[nMovingIndex].m_CoreChr.m_TogetherRT.position );
					work.Move( m_ArrangeData.m_InitPos[nHitIndex], 8, CCounter.EType.Decele );
					for (int ii=nMovingIndex; ii<nHitIndex; ii++ )
					{
						int nmove = _GetCharacterSlideMoveIndexLeft( ii );
						
						CPos2Move work2 = m_ArrangeData.m_PosMove[nmove];
						work2.Set( panelInfo.m_Character[nmove].m_CoreChr.m_TogetherRT.position );
						work2.Move( m_ArrangeData.m_InitPos[ii], 8, CCounter.EType.Decele );
						if ( m_bFixedParty )
						{
							ii = nmove-1;
						}
					}
				}
			}
			// Blocks new presses until the coroutine has finished the move and committed the data.
			m_ArrangeData.m_bAlignmentAction = true;
			StartCoroutine( _CharaAlignmentCoroutine() );
		}	

		/// <summary>
		/// A fixed party always uses panel 0. Every frame the coroutine steps all seven animators
		/// and moves the roots that are still moving. Then it returns the dragged root to its slot
		/// and commits the order.
		/// </summary>
		private System.Collections.IEnumerator _CharaAlignmentCoroutine()
		{
			int nPartyNo = 0;
			if ( !m_bFixedParty )
			{
				nPartyNo = CGameWork.m_PartyNo;
			}
			CHomePartyPanelInfo panelInfo = m_PanelInfo[nPartyNo];
			yield return new WaitWhile(()=>
			{
				bool bMove = false;
				for ( int ii=0;ii<7;ii++ )
				{
					m_ArrangeData.m_PosMove[ii].Update();
					if ( m_ArrangeData.m_PosMove[ii].IsMove() )
					{
						panelInfo.m_Character[ii].m_CoreChr.m_TogetherRT.position = m_ArrangeData.m_PosMove[ii].GetPos();
						bMove = true;
					}
				}
				return bMove;
			});
			m_ArrangeData.m_MovingRT.transform.SetParent( m_ArrangeData.m_MovingOrgParentObject.transform );
			_CharaAlignmentFinalSetting();
			m_ArrangeData.m_bAlignmentAction = false;
		}

		/// <summary>
		/// Moves the formation data and the panel's slot info the same way as the animation.
		/// Example: moving 5 onto 2 gives slot 5 the entry from 4, slot 4 the one from 3, slot 3
		/// the one from 2, and slot 2 the original 5. A fixed party skips non-CBS slots with the
		/// index jump.
		/// </summary>
		private void _CharaAlignmentFinalSetting()
		{
			if ( m_ArrangeData.m_HitIndex == -1 )
			{
				m_ArrangeData.m_MovingRT.anchoredPosition = m_ArrangeData.m_AnchoredPos;
				return;
			}
			
			CHomePartyPanelInfo panelInfo = m_PanelInfo[CGameWork.m_PartyNo];
			CHomeCharaCoreInfo pMovingOrg = null;
			if ( m_ArrangeData.m_MovingIndex > m_ArrangeData.m_HitIndex )
			{
				int nHitIndex    = m_ArrangeData.m_HitIndex;
				int nMovingIndex = m_ArrangeData.m_MovingIndex;
				pMovingOrg = panelInfo.m_Character[nMovingIndex].m_CoreChr;
				if ( !m_bFixedParty )
				{
					CPartyData			partyData    = CGameWork.m_PartyData[CGameWork.m_PartyNo];
					CPartyData.CFormation	formationInfo= partyData.m_Formation[nMovingIndex];

					for (int ii=nMovingIndex; ii>nHitIndex; ii-- )
					{
						int nmove = _GetCharacterSlideMoveIndexRight( ii );
						panelInfo.SetCharacterInfo( ii, panelInfo.m_Character[nmove].m_CoreChr, m_ArrangeData.m_AnchoredPos );
						partyData.m_Formation[ii] = partyData.m_Formation[nmove];
					}
					panelInfo.SetCharacterInfo( nHitIndex, pMovingOrg, m_ArrangeData.m_AnchoredPos );
					partyData.m_Formation[nHitIndex] = formationInfo;
				}
				else
				{
					CFixedParty.CFormation			formationInfo= CFixedParty.m_Info.m_Formation[nMovingIndex];

					for (int ii=nMovingIndex; ii>nHitIndex; ii-- )
					{
						int nmove = _GetCharacterSlideMoveIndexRight( ii );
						if ( nmove != -1 )
						{
							panelInfo.SetCharacterInfo( ii, panelInfo.m_Character[nmove].m_CoreChr, m_ArrangeData.m_AnchoredPos );
							CFixedParty.m_Info.m_Formation[ii] = CFixedParty.m_Info.m_Formation[nmove];
							ii = nmove+1;
						}
					}

					panelInfo.SetCharacterInfo( nHitIndex, pMovingOrg, m_ArrangeData.m_AnchoredPos );
					CFixedParty.m_Info.m_Formation[nHitIndex] = formationInfo;
				}
			}
			else
			{
				int nHitIndex    = m_ArrangeData.m_HitIndex;
				int nMovingIndex = m_ArrangeData.m_MovingIndex;
				pMovingOrg = panelInfo.m_Character[nMovingIndex].m_CoreChr;
				if ( !m_bFixedParty )
				{
					CPartyData			partyData    = CGameWork.m_PartyData[CGameWork.m_PartyNo];
					CPartyData.CFormation	formationInfo= partyData.m_Formation[nMovingIndex];
					for (int ii=nMovingIndex; ii<nHitIndex; ii++ )
					{
						int nmove = _GetCharacterSlideMoveIndexLeft( ii );
						panelInfo.SetCharacterInfo( ii, panelInfo.m_Character[nmove].m_CoreChr, m_ArrangeData.m_AnchoredPos );
						partyData.m_Formation[ii] = partyData.m_Formation[nmove];
					}
					panelInfo.SetCharacterInfo( nHitIndex, pMovingOrg, m_ArrangeData.m_AnchoredPos );
					partyData.m_Formation[nHitIndex] = formationInfo;
				}
				else
				{
					CFixedParty.CFormation			formationInfo= CFixedParty.m_Info.m_Formation[nMovingIndex];
					for (int ii=nMovingIndex; ii<nHitIndex; ii++ )
					{
						int nmove = _GetCharacterSlideMoveIndexLeft( ii );
						if ( nmove != -1 )
						{
							panelInfo.SetCharacterInfo( ii, panelInfo.m_Character[nmove].m_CoreChr, m_ArrangeData.m_AnchoredPos );
							CFixedParty.m_Info.m_Formation[ii] = CFixedParty.m_Info.m_Formation[nmove];
							ii = nmove-1;
						}
					}

					panelInfo.SetCharacterInfo( nHitIndex, pMovingOrg, m_ArrangeData.m_AnchoredPos );
					CFixedParty.m_Info.m_Formation[nHitIndex] = formationInfo;
				}
			}
			
		}

		/// <summary>
		/// Finds the slot whose content moves right into i_TragetIndex. A normal party uses the
		/// previous index. A fixed party uses the nearest lower CBS slot, or -1 if there is none.
		/// Example: with CBS slots 0, 2 and 5, the target 5 gives 2.
		/// </summary>
		private int _GetCharacterSlideMoveIndexRight( int i_TragetIndex )
		{
			int nMove = -1;
			
			if ( m_bFixedParty == false )
			{
				nMove = i_TragetIndex-1;
			}
			else
			{
				while( i_TragetIndex > 0 )
				{
					i_TragetIndex--;
					if ( CFixedParty.m_Info.m_Formation[i_TragetIndex].m_FrameType == DQuestDefine.FIX_FRAME_CBS_FRAME )
					{
						nMove = i_TragetIndex;
						break;
					}
				}
			}
			return nMove;
		}
		/// <summary>
		/// The mirror of the previous method. A normal party uses the next index, and a fixed party
		/// searches upward for the nearest CBS slot.
		/// </summary>
		private int _GetCharacterSlideMoveIndexLeft( int i_TragetIndex )
		{
			int nMove = -1;

			if ( m_bFixedParty == false )
			{
				nMove = i_TragetIndex+1;
			}
			else
			{
				while( i_TragetIndex <= 6 )
				{
					i_TragetIndex++;
					if ( CFixedParty.m_Info.m_Formation[i_TragetIndex].m_FrameType == DQuestDefine.FIX_FRAME_CBS_FRAME )
					{
						nMove = i_TragetIndex;
						break;
					}
				}
			}
			return nMove;
		}
		#endregion

		#region 装備並び替え処理
		private void _EquipMovingCallBack()
		{
			Vector2 vWork = m_PressPointerEquip.GetMovePos();
			m_ArrangeData.m_MovingRT.anchoredPosition = m_ArrangeData.m_MovingStartPos + vWork;
		}
		
		/// <summary>
		/// Only visible, non-guest slots can receive equipment. On a hit, the two equipment frames
		/// swap places. The hit frame is moved under the safe area so it can animate beside the
		/// dragged one. With no hit, the dragged frame animates back.
		/// </summary>
		private void _EquipMoveEndCallBack()
		{
			CHomePartyPanelInfo panelInfo = m_PanelInfo[CGameWork.m_PartyNo];
			
			m_ArrangeData.m_HitIndex = -1;
			for ( int ii=0; ii<7; ii++ )
			{
				if ( ii != m_ArrangeData.m_MovingIndex && panelInfo.m_Character[ii].m_CoreChr.m_bGuest == false &&
					 panelInfo.m_Character[ii].m_CoreChr.m_ChrTopObj.activeInHierarchy )
				{	
					RectTransform rt = panelInfo.m_Character[ii].m_CoreChr.m_TogetherRT;
					if (  m_PressPointerEquip.CheckOverlap( rt ) )
					{
						if ( m_bFixedParty && CFixedParty.m_Info.m_Formation[ii].m_FrameType != DQuestDefine.FIX_FRAME_CBS_FRAME )
						{
							break;
						}
						m_ArrangeData.m_HitIndex = ii;
						break;
					}
				}
			}
			if ( m_ArrangeData.m_HitIndex == -1 )
			{
				CPos2Move work = m_ArrangeData.m_PosMove[m_ArrangeData.m_MovingIndex];
				work.Set( m_ArrangeData.m_MovingRT.position );
				work.Move( m_ArrangeData.m_InitPos[m_ArrangeData.m_MovingIndex], 8, CCounter.EType.Decele );
			}
			else
			{
				int nHitIndex    = m_ArrangeData.m_HitIndex;
				int nMovingIndex = m_ArrangeData.m_MovingIndex;
					
				CPos2Move work = m_ArrangeData.m_PosMove[nMovingIndex];
				work.Set( m_ArrangeData.m_MovingRT.position );
				work.Move( m_ArrangeData.m_InitPos[nHitIndex], 8, CCounter.EType.Decele );
				m_ArrangeData.m_HitingRT = panelInfo.m_Character[nHitIndex].m_CoreChr.m_ChrTopObj.transform.Find( "Frame_Equip").GetComponent<RectTransform>();

				m_ArrangeData.m_HitingRT.SetParent( m_SafeArea.transform );
				
				CPos2Move work2 = m_ArrangeData.m_PosMove[nHitIndex];
				work2.Set( m_ArrangeData.m_HitingRT.position );
				work2.Move( m_ArrangeData.m_InitPos[nMovingIndex], 8, CCounter.EType.Decele );
			}
			m_ArrangeData.m_bAlignmentAction = true;
			StartCoroutine( _EquipAlignmentCoroutine() );
		}	

		/// <summary>
		/// Steps only the two animators involved, keyed by the moving and hit slot. The hit slot is
		/// skipped when there was no hit.
		/// </summary>
		private System.Collections.IEnumerator _EquipAlignmentCoroutine()
		{
			CHomePartyPanelInfo panelInfo = m_PanelInfo[CGameWork.m_PartyNo];
			yield return new WaitWhile(()=>
			{
				bool bMove = false;
				int ii = m_ArrangeData.m_HitIndex;
				int ee = m_ArrangeData.m_MovingIndex;
				
				m_ArrangeData.m_PosMove[ee].Update();
				if ( m_ArrangeData.m_PosMove[ee].IsMove() )
				{
					m_ArrangeData.m_MovingRT.position = m_ArrangeData.m_PosMove[ee].GetPos();
					bMove = true;
				}
				if ( ii != -1 )
				{
					m_ArrangeData.m_PosMove[ii].Update();
					if ( m_ArrangeData.m_PosMove[ii].IsMove() )
					{
						m_ArrangeData.m_HitingRT.position = m_ArrangeData.m_PosMove[ii].GetPos();
						bMove = true;
					}
				}
				return bMove;
			});
			m_ArrangeData.m_MovingRT.transform.SetParent( m_ArrangeData.m_MovingOrgParentObject.transform );
			_EquipAlignmentFinalSetting();
			m_ArrangeData.m_bAlignmentAction = false;
		}

		/// <summary>
		/// Swaps the two frames' parents so each stays with its new character. A normal party swaps
		/// fragment IDs, and a fixed party swaps fragment parameters. Cost and parameters of both
		/// slots are then recomputed.
		/// </summary>
		private void _EquipAlignmentFinalSetting()
		{
			if ( m_ArrangeData.m_HitIndex == -1 )
			{
				m_ArrangeData.m_MovingRT.anchoredPosition = m_ArrangeData.m_AnchoredPos;
				return;
			}
			
			CHomePartyPanelInfo panelInfo    = m_PanelInfo[CGameWork.m_PartyNo];

			int nHitIndex                    = m_ArrangeData.m_HitIndex;
			int nMovingIndex                 = m_ArrangeData.m_MovingIndex;
			
			
			GameObject tMvingEqtCharactor    = panelInfo.m_Character[nMovingIndex].m_CoreChr.m_ChrTopObj;
			GameObject tHitEqtCharacter      = panelInfo.m_Character[nHitIndex].m_CoreChr.m_ChrTopObj;
			
			m_ArrangeData.m_MovingRT.SetParent( tHitEqtCharacter.transform );
			m_ArrangeData.m_MovingRT.anchoredPosition = m_ArrangeData.m_AnchoredPos;
			
			m_ArrangeData.m_HitingRT.SetParent( tMvingEqtCharactor.transform );
			m_ArrangeData.m_HitingRT.anchoredPosition = m_ArrangeData.m_AnchoredPos;
			
			CPartyData			partyData = CGameWork.m_PartyData[CGameWork.m_PartyNo];
			
			string fragmetID = partyData.m_Formation[nMovingIndex].m_FrgPossID;
			
			if ( !m_bFixedParty )
			{
				partyData.m_Formation[nMovingIndex].m_FrgPossID = partyData.m_Formation[nHitIndex].m_FrgPossID;
				partyData.m_Formation[nHitIndex].m_FrgPossID    = fragmetID;
			}
			else
			{
				CFragments.CParameter fragment = CFixedParty.m_Info.m_Formation[nMovingIndex].m_Parameter.m_Fragment;
				CFixedParty.m_Info.m_Formation[nMovingIndex].m_Parameter.m_Fragment = CFixedParty.m_Info.m_Formation[nHitIndex].m_Parameter.m_Fragment;
				CFixedParty.m_Info.m_Formation[nHitIndex].m_Parameter.m_Fragment    = fragment;
			}
 
			Update_PanelCost( CGameWork.m_PartyNo, nMovingIndex, partyData.m_Formation[nMovingIndex].m_ChrPossID, partyData.m_Formation[nMovingIndex].m_FrgPossID );
 			Update_PanelParam( CGameWork.m_PartyNo, nMovingIndex, partyData.m_Formation[nMovingIndex].m_ChrPossID, partyData.m_Formation[nMovingIndex].m_FrgPossID, true );
			Update_PanelCost( CGameWork.m_PartyNo, nHitIndex, partyData.m_Formation[nHitIndex].m_ChrPossID, partyData.m_Formation[nHitIndex].m_FrgPossID );
			Update_PanelParam( CGameWork.m_PartyNo, nHitIndex, partyData.m_Formation[nHitIndex].m_ChrPossID, partyData.m_Formation[nHitIndex].m_FrgPossID,true );

		}
		#endregion

		/// <summary>
		/// Runs when the rename scene ends. The panel is marked as changed only when the name
		/// differs from the snapshot, and the snapshot is updated so the change is counted once.
		/// </summary>
		private void _PartyNameSettingSceneEnd()
		{
			ReDrawPartyName();
			
			if ( m_PartyDataBackup[CGameWork.m_PartyNo].m_Name != CGameWork.m_PartyData[CGameWork.m_PartyNo].m_Name )
			{
				m_PartyDataBackup[CGameWork.m_PartyNo].m_Name = CGameWork.m_PartyData[CGameWork.m_PartyNo].m_Name;
				m_PanelInfo[CGameWork.m_PartyNo].m_bDataChange = true;
			}
		}

		/// <summary>
		/// Loads slot art outward from the current party, spreading the cost over frames. Example
		/// with party 3 of 10: the order is 3, 4, 2, 5, 1, 6, 0, 7, 9, 8. The coroutine waits one
		/// frame after each slot that drew something.
		/// </summary>
		private IEnumerator _IllustLoadCoroutine()
		{
			if ( !m_bFixedParty )
			{
				int nBasePartyNo = CGameWork.m_PartyNo;
				for ( int ii=0; ii<m_PartyMax; ii++)
				{
					int nPartyNo = 0;

					if ( ii%2==0 )
					{
						nPartyNo = nBasePartyNo-(ii/2);
						nPartyNo = (nPartyNo+m_PartyMax)%m_PartyMax;
					}
					else
					{
						nPartyNo = nBasePartyNo+((ii/2)+1);
						nPartyNo = nPartyNo%m_PartyMax;
					}

					for ( int jj=0; jj<7; jj++ )
					{
						if ( LoadCharacterFragmentIllust( nPartyNo, jj) )
						{
							yield return null;
						}
					}
				}
			}
			else
			{
				int nPartyNo = 0;

				while ( nPartyNo < 7 )
				{
					if ( LoadCharacterFragmentIllust( 0, nPartyNo) )
					{
						yield return null;
					}
					nPartyNo++;
				}
			}
		}

		/// <summary>
		/// Opens every asset bundle that the event bonus marks for this character and fragment
		/// need.
		/// </summary>
		private void EventBonusAssetBundleOpen( CCharacters.CParameter i_CharaParam, CFragments.CParameter  i_FragmentParam )
		{
			List<string>			strList = CIconUtility.GetEventBonusAssetBundleName(m_EventMotherData, i_CharaParam, i_FragmentParam);

			foreach( var one in strList )
			{
				CheckOpenAssetBundle( one );
			}
		}

		/// <summary>
		/// Yields the instance coroutine, or null when no instance exists, so callers can wait on
		/// it either way.
		/// </summary>
		public static IEnumerator SetNetworkRequest()
		{
			yield return m_Instance?._SetNetworkRequest();
		}

		/// <summary>
		/// Sends every changed party in one request. If no panel changed but the current party did,
		/// the current party is sent alone. The coroutine waits for the connection to be idle
		/// before and after the request. All change flags are cleared afterwards, even when nothing
		/// was sent. A fixed party sends nothing.
		/// </summary>
		public IEnumerator _SetNetworkRequest()	
		{ 
			if ( !m_bFixedParty ){
				List<int> workList = new List<int>();
				
				for ( int ii=0; ii<m_PartyMax; ii++ )
				{
					if ( m_PanelInfo[ii].m_bDataChange )
					{
						workList.Add( ii );
					}
				}

				if ( workList.Count != 0 || m_bPartyNoChange )
				{
					if ( workList.Count == 0 )
					{
						workList.Add( CGameWork.m_PartyNo );
					}

					CNetworkRequest.Party[]		setParties = new CNetworkRequest.Party[workList.Count];
				
					for ( int ii=0; ii<workList.Count; ii++ )
					{
						int nPartyNo = workList[ii];
						setParties[ii] = new CNetworkRequest.Party {m_No= nPartyNo, m_Name = CGameWork.m_PartyData[nPartyNo].m_Name, m_Formation = CGameWork.m_PartyData[nPartyNo].m_Formation };
					}
					yield return new WaitWhile(()=>{ return CNetworkRequest.isStatusConnecting;});
					CNetworkRequest.ReqApiPartySets( CGameWork.m_PartyNo, true, setParties );
					yield return new WaitWhile(()=>{ return CNetworkRequest.isStatusConnecting;});
				}

				for ( int ii=0; ii<m_PartyMax; ii++ )
				{
					m_PanelInfo[ii].m_bDataChange = false;
				}
				m_bPartyNoChange = false;
			}
		}


		public static void SetDissolutionOrLump()
		{
			m_Instance?._SetDissolutionOrLump();
		}
		/// <summary>
		/// Acts on the current party's non-guest slots. When none holds a character, it opens a
		/// multi-character selection and fills the slots. Otherwise it asks to clear them and
		/// empties them on confirmation.
		/// </summary>
		public void _SetDissolutionOrLump()
		{
			int partyNo = CGameWork.m_PartyNo;
			bool bOkey = true;
			for ( int ii=0; ii<7; ii++ )
			{
				if ( CGameWork.m_PartyData[partyNo].m_Formation[ii].IsGuestSupport() == false && 
						CGameWork.m_PartyData[partyNo].m_Formation[ii].IsCharaExist() )
				{
					bOkey = false;
					break;
				}
			}

			if ( bOkey )
			{
				CHomeCharacterSelect.SceneSettingParty( 1100, m_bFixedParty, "", "", 6, ()=>
				{	
					if ( CHomeCharacterSelect.m_DecisionProcess == "ok")
					{
						// Fill order for the selected characters, skipping guest slots. Example:
						// if slot 2 is a guest, the first two picks go to slots 3 and 4. tblIndex
						// advances with jj, so each slot is tried at most once.
						int[] selectTbl = new int[]{ 2,3,4,5,6,0,1};
						int tblIndex = 0;
						for ( int ii=0; ii<CHomeCharacterSelect.m_SelectInfo.Count; ii++ )
						{
							for ( int jj=tblIndex; jj<7; jj++ )
							{
								int nChr = selectTbl[tblIndex];
								tblIndex++;
								if ( CGameWork.m_PartyData[CGameWork.m_PartyNo].m_Formation[nChr].IsGuestSupport() == false )
								{
									CGameWork.m_PartyData[CGameWork.m_PartyNo].m_Formation[nChr].m_ChrPossID = CHomeCharacterSelect.m_SelectInfo[ii].m_CharaPossID;
									LoadCharacterFragmentIllust( CGameWork.m_PartyNo, nChr );
									SetCharacter( CGameWork.m_PartyNo, nChr );
									UpdateTypeCompatibility( m_EnemyTypeList );
									break;
								}
							}
						}
						m_PanelInfo[CGameWork.m_PartyNo].m_bDataChange = true;
					}
				},m_EventMotherData );
			}
			else
			{
				//編成解除確認
	            new CDialog( CDialog.EType.OkCancel, CDialog.ETitle.Confirmation, DSystemMessage.GetMessage("M0011_01"),(CDialog dlg)=>
				{
					if ( dlg.m_SelectBtn == 0 )
					{
						for ( int ii=0; ii<7; ii++ )
						{
							CPartyData.CFormation work = CGameWork.m_PartyData[partyNo].m_Formation[ii];
							if ( work.IsGuestSupport() == false )
							{
								work.m_ChrPossID = "";
								work.m_FrgPossID = "";
								SetCharacter( CGameWork.m_PartyNo, ii );
							}
						}
						m_PanelInfo[CGameWork.m_PartyNo].m_bDataChange = true;
					}
				});
			}
		}

		/// <summary>
		/// Taps are ignored while a dialog is open or the carousel is paging on its own. After the
		/// switch, the shared sound plays unless the branch played its own.
		/// </summary>
		private void _PushButton( CButton i_Btn )
		{
			if ( CDialogMgr.IsOpen() )
			{
				return;
			}
			if ( m_PanelSwipe.IsAutoPlaying() )
			{
				return;
			}
			string sKey = i_Btn.m_Key;
			switch( sKey )
			{
				case CharacterBtnKey:
				{
					if ( m_ArrangeData.m_bChangeAction )
					{
						return;
					}

					// Guest slots on this key only send battle preparation back. Other slots open
					// character selection for that slot.
					object obj = i_Btn.GetParamObject();
					if ( obj != null && obj.GetType() == typeof( CHomeCharaCoreInfo) )
					{
						CHomeCharaCoreInfo core = (CHomeCharaCoreInfo) obj;
						if ( core.m_bGuest )
						{
							if ( m_CallType == CallType.BattlePreparation )
							{
								CHomePreparation.OnBack();
							}
						}
						else
						{
							int				index     = GetCharaInfoIndex( core );
							CPartyData.CFormation	formation = null;

							string ChrPossID = "";
							string FrgPossID = "";

							if ( !m_bFixedParty )
							{
								formation = CGameWork.m_PartyData[CGameWork.m_PartyNo].m_Formation[index];
								ChrPossID = formation.m_ChrPossID;
								FrgPossID = formation.m_FrgPossID;
							}
							else
							{
								string frameType = CFixedParty.m_Info.m_Formation[index].m_FrameType;
								// These fixed frame types cannot be edited from here.
								if (frameType == DQuestDefine.FIX_FRAME_ADD_CHARA || frameType == DQuestDefine.FIX_FRAME_USER_ENDE || frameType == DQuestDefine.FIX_FRAME_BON_INSERT )
								{
									return;
								}

								CFixedParty.CParameter	param = CFixedParty.m_Info.m_Formation[index].m_Parameter;


								ChrPossID = param.m_Character == null ? "" : param.m_Character.m_PossessionID;
								FrgPossID = param.m_Fragment  == null ? "" : param.m_Fragment.m_PossessionID;
							}

							// Handles the selection result. "remove" empties the slot. "ok" places
							// the pick and swaps it with any slot that already held it. Example:
							// slot 1 has A and slot 4 has B; picking B for slot 1 leaves B in 1
							// and A in 4.
							CHomeCharacterSelect.SceneSettingParty( 1100, m_bFixedParty, ChrPossID, FrgPossID, 1, ()=>
							{	
								if ( CHomeCharacterSelect.m_DecisionProcess == "back")
								{
								}
								else if ( CHomeCharacterSelect.m_DecisionProcess == "remove")
								{
									if ( !m_bFixedParty )
									{
										formation.m_ChrPossID = "";
										formation.m_FrgPossID = "";
										SetCharacter( CGameWork.m_PartyNo, index );
										m_PanelInfo[CGameWork.m_PartyNo].m_bDataChange = true;
									}
									else
									{
										CFixedParty.m_Info.m_Formation[index].m_Parameter.m_Character=null;
										CFixedParty.m_Info.m_Formation[index].m_Parameter.m_Fragment=null;
										SetCharacter( 0, index );
									}
								}
								else if ( CHomeCharacterSelect.m_DecisionProcess == "ok")
								{
									int				equalIndex = -1;
									string			possID     = CHomeCharacterSelect.m_SelectInfo[0].m_CharaPossID;

									if ( !m_bFixedParty )
									{
										CPartyData			partyData = CGameWork.m_PartyData[CGameWork.m_PartyNo];
										for ( int ii=0; ii<partyData.m_Formation.Length; ii++ )
										{
											if ( partyData.m_Formation[ii].m_ChrPossID == possID )
											{
												equalIndex = ii;
												break;
											}
										}
										if ( equalIndex == -1 )
										{
											formation.m_ChrPossID = possID;
											LoadCharacterFragmentIllust( CGameWork.m_PartyNo, index );
											SetCharacter( CGameWork.m_PartyNo, index );
										}
										else
										{
											string buf = formation.m_ChrPossID;
											formation.m_ChrPossID = possID;
											LoadCharacterFragmentIllust( CGameWork.m_PartyNo, index );
											SetCharacter( CGameWork.m_PartyNo, index );

											partyData.m_Formation[equalIndex].m_ChrPossID = buf;
											LoadCharacterFragmentIllust( CGameWork.m_PartyNo, equalIndex );
											SetCharacter( CGameWork.m_PartyNo, equalIndex );
										}
									}
									else
									{
										for ( int ii=0; ii<CFixedParty.m_Info.m_Formation.Length; ii++ )
										{
											if ( CFixedParty.m_Info.m_Formation[ii].m_Parameter.m_Character != null && 
												 CFixedParty.m_Info.m_Formation[ii].m_Parameter.m_Character.m_PossessionID == possID )
											{
												equalIndex = ii;
												break;
											}
										}										
										if ( equalIndex == -1 )
										{
											// A fixed party stores the owned parameters of the
											// pick, looked up by possession ID.
											CFixedParty.m_Info.m_Formation[index].m_Parameter.m_Character = CCharacters.Get_ByPossID( possID );
											LoadCharacterFragmentIllust( 0, index );
											SetCharacter( 0, index );
										}
										else
										{
											CCharacters.CParameter		buf = CFixedParty.m_Info.m_Formation[index].m_Parameter.m_Character;

											CFixedParty.m_Info.m_Formation[index].m_Parameter.m_Character = CCharacters.Get_ByPossID( possID );
											LoadCharacterFragmentIllust( 0, index );
											SetCharacter( 0, index );

											CFixedParty.m_Info.m_Formation[equalIndex].m_Parameter.m_Character = buf;
											LoadCharacterFragmentIllust( 0, equalIndex );
											SetCharacter( 0, equalIndex );
										}
									}
									UpdateTypeCompatibility( m_EnemyTypeList );
									m_PanelInfo[CGameWork.m_PartyNo].m_bDataChange = true;
								}
							}	,m_EventMotherData );
						}
					}
				}
				break;
				case EquipBtnKey:
				{
					if ( m_ArrangeData.m_bChangeAction )
					{
						return;
					}

					object obj = i_Btn.GetParamObject();
					// Mirrors the character branch for fragments. Guest slots only send battle
					// preparation back, and the blocked fixed frame types differ from the
					// character branch.
					if ( obj!= null && obj.GetType() == typeof( GameObject))
					{
						int				index     = GetEquipInfoIndex( (GameObject)obj );
						CPartyData.CFormation	formation = null;
						string ChrPossID, FrgPossID;

						if ( !m_bFixedParty )
						{
							formation = CGameWork.m_PartyData[CGameWork.m_PartyNo].m_Formation[index];

							if ( formation.IsGuestSupport() )
							{
								if ( m_CallType == CallType.BattlePreparation )
								{
									CHomePreparation.OnBack();
									CSound.PlaySE( 10000 );
								}
								return;
							}
							
							ChrPossID = formation.m_ChrPossID;
							FrgPossID = formation.m_FrgPossID;
						}
						else
						{
							string frameType = CFixedParty.m_Info.m_Formation[index].m_FrameType;
							if (frameType == DQuestDefine.FIX_FRAME_ADD_CHARA || frameType == DQuestDefine.FIX_FRAME_CNBS_FRAME || frameType == DQuestDefine.FIX_FRAME_BON_INSERT )
							{
								return;
							}
							CFixedParty.CParameter	param = CFixedParty.m_Info.m_Formation[index].m_Parameter;

							ChrPossID = param.m_Character == null ? "" : param.m_Character.m_PossessionID;
							FrgPossID = param.m_Fragment  == null ? "" : param.m_Fragment.m_PossessionID;
						}

						CHomeFragmentSelect.SceneSettingParty( 1100, m_bFixedParty, FrgPossID, ChrPossID, 1, ()=>
						{	
							if ( CHomeFragmentSelect.m_DecisionProcess == "back")
							{
							}
							else if ( CHomeFragmentSelect.m_DecisionProcess == "remove")
							{
								if ( !m_bFixedParty )
								{
									formation.m_FrgPossID = "";
									Update_PanelCost( CGameWork.m_PartyNo, index, formation.m_ChrPossID, formation.m_FrgPossID );
									SetCharacter( CGameWork.m_PartyNo, index );
									Update_PanelParam( CGameWork.m_PartyNo, index, formation.m_ChrPossID, formation.m_FrgPossID, true );
									m_PanelInfo[CGameWork.m_PartyNo].m_bDataChange = true;
								}
								else
								{
									CFixedParty.m_Info.m_Formation[index].m_Parameter.m_Fragment = null;
									CCharacters.CParameter charaParam = CFixedParty.m_Info.m_Formation[index].m_Parameter.m_Character;
									Update_PanelCost( 0, index, charaParam.m_PossessionID, "" );
									SetCharacter( 0, index );
									Update_PanelParam( 0, index, charaParam.m_PossessionID, "", true );

								}
							}
							else if ( CHomeFragmentSelect.m_DecisionProcess == "ok")
							{
								// An "ok" fragment already equipped elsewhere is swapped with this
								// slot's fragment, as with characters.
								int				equalIndex = -1;
								string			possID     = CHomeFragmentSelect.m_SelectInfo[0].m_FragmentPossID;
								if ( !m_bFixedParty )
								{
									CPartyData			partyData = CGameWork.m_PartyData[CGameWork.m_PartyNo];
									for ( int ii=0; ii<partyData.m_Formation.Length; ii++ )
									{
										if ( partyData.m_Formation[ii].m_FrgPossID == possID )
										{
											equalIndex = ii;
											break;
										}
									}
									if ( equalIndex == -1 )
									{
										formation.m_FrgPossID = CHomeFragmentSelect.m_SelectInfo[0].m_FragmentPossID;
										LoadFragmentIllust( CGameWork.m_PartyNo, index );
										SetCharacter( CGameWork.m_PartyNo, index );
									}
									else
									{
										string buf = formation.m_FrgPossID;

										formation.m_FrgPossID = possID;
										LoadFragmentIllust( CGameWork.m_PartyNo, index );
										SetCharacter( CGameWork.m_PartyNo, index );

										partyData.m_Formation[equalIndex].m_FrgPossID = buf;
										LoadFragmentIllust( CGameWork.m_PartyNo, equalIndex );
										SetCharacter( CGameWork.m_PartyNo, equalIndex );
									}
									m_PanelInfo[CGameWork.m_PartyNo].m_bDataChange = true;
								}
								else
								{
									for ( int ii=0; ii<CFixedParty.m_Info.m_Formation.Length; ii++ )
									{
										if ( CFixedParty.m_Info.m_Formation[ii].m_Parameter.m_Fragment != null && 
											 CFixedParty.m_Info.m_Formation[ii].m_Parameter.m_Fragment.m_PossessionID == possID )
										{
											equalIndex = ii;
											break;
										}
									}				
									if ( equalIndex == -1 )
									{
										CFixedParty.m_Info.m_Formation[index].m_Parameter.m_Fragment = CFragments.Get_ByPossID(possID);
										LoadFragmentIllust( 0, index );
										SetCharacter( 0, index );
									}
									else
									{
										CFragments.CParameter		buf = CFixedParty.m_Info.m_Formation[index].m_Parameter.m_Fragment;

										CFixedParty.m_Info.m_Formation[index].m_Parameter.m_Fragment = CFixedParty.m_Info.m_Formation[equalIndex].m_Parameter.m_Fragment;
										LoadFragmentIllust( 0, index );
										SetCharacter( 0, index );
										Update_PanelCost( 0, index, "", "" );
										Update_PanelParam( 0, index, "", "",true );

										CFixedParty.m_Info.m_Formation[equalIndex].m_Parameter.m_Fragment = buf;
										LoadFragmentIllust( 0, equalIndex );
										SetCharacter( 0, equalIndex );
										Update_PanelCost( 0, equalIndex, "", "" );
										Update_PanelParam( 0, equalIndex, "", "",true );
									}
								}
							}
						});
					}
				}
				break;
				case HeroBtnKey:
				{
					// Hero fragment settings open only when the owning screen's check returns OK.
					// On Error only the error sound plays.
					if ( m_CallType == CallType.PartySetting )
					{
						CHomeParty.ErrorResult bOk = CHomeParty.ErrorDialog( true );
						if ( bOk == CHomeParty.ErrorResult.OK )
						{
							CHomeHeroFragment.SceneSetting( false );
							CSound.PlaySE( 10000 );
						}
						else if ( bOk == CHomeParty.ErrorResult.Error )
						{
							CSound.PlaySE( 10003 );
						}
					}
					else
					{
						CHomePreparation.ErrorResult bOk = CHomePreparation.ErrorDialog( true );
						if ( bOk == CHomePreparation.ErrorResult.OK )
						{
							CHomeHeroFragment.SceneSetting( m_bFixedParty );
							CSound.PlaySE( 10000 );
						}
						else if ( bOk == CHomePreparation.ErrorResult.Error )
						{
							CSound.PlaySE( 10003 );
						}
					}
				}
				break;
				// Shows the notice banner at full alpha and starts the fade that Update runs.
				case NotOrganizationBtnKey:
				{
					m_AttentionDraw   = true;
					m_AttentionWaitTime = 0;
					m_AttentionLimitCanvasGroup.alpha = 1.0f;
					m_AttentionLimitText.text = DSystemMessage.GetMessage("M0011_05");

					m_AttentionAlpha.Init( 1.0f );
					m_AttentionAlpha.Move(0.0f, 15, CCounter.EType.Linear );
					m_AttentionLimitObj.SetActive(true);
				}
				break;
				case NotEquipBtnKey:
				{
					m_AttentionDraw   = true;
					m_AttentionWaitTime = 0;
					m_AttentionLimitCanvasGroup.alpha = 1.0f;
					m_AttentionLimitText.text = DSystemMessage.GetMessage("M0011_06");

					m_AttentionAlpha.Init( 1.0f );
					m_AttentionAlpha.Move(0.0f, 15, CCounter.EType.Linear );
					m_AttentionLimitObj.SetActive(true);

				}
				break;
				// The left cursor pages to the previous party through the Right direction,
				// matching the swipe. Errors and a None result stop it. Panel start positions are
				// stored first because the moving callback offsets from them.
				case CursorLeftBtnKey:
				case CursorRightBtnKey:
				{
					bool bRet = false;
					if ( m_CallType == CallType.PartySetting )
					{
						CHomeParty.ErrorResult bOk = CHomeParty.ErrorDialog(true);
						
						if ( bOk == CHomeParty.ErrorResult.Error )
						{
							CSound.PlaySE( 10003 );
							bRet = true;
						}
						else if ( bOk == CHomeParty.ErrorResult.None )
						{
							bRet = true;
						}
					}
					else
					{
						if ( CHomePreparation.ErrorDialog(true) == CHomePreparation.ErrorResult.Error )
						{
							CSound.PlaySE( 10003 );
							bRet = true;
						}
						else if ( CHomePreparation.ErrorDialog(true) == CHomePreparation.ErrorResult.None )
						{
							bRet = true;
						}
					}

					if ( bRet || m_PanelSwipe.IsPlaying() )
					{
						break;
					}
					for ( int ii=0; ii<m_PartyMax; ii++ )
					{
						m_PanelInfo[ii].m_SwipeStartX = m_PanelInfo[ii].m_PanelRT.anchoredPosition.x;
					}
			
					CPanelSwipeWidth.EMoveDir dir;
					if ( i_Btn.m_Key == CursorLeftBtnKey )
					{
						dir = CPanelSwipeWidth.EMoveDir.Right;
					}
					else
					{
						dir = CPanelSwipeWidth.EMoveDir.Left;
					}

					m_CursorBtnOn = true;
					CSound.PlaySE( 10005 );
					m_PanelSwipe.StartPage( dir, true );
				}
				
				break;
				case PartyNameChangeBtnKey:
					// Does not open the rename scene a second time while it is already open.
					if ( SelbeDex.CScene.IsExist( "HomePartyName" ) == false )
					{
						SelbeDex.CScene.AddTask( "HomePartyName" , _PartyNameSettingSceneEnd );
					}
					break;
				case BackBtnKey:
					_PushBackButton();
					break;

				case ChangeOKBtnKey:
					SetArrangementChangeOff();
					break;
			}
			// 戦闘準備の場合は状態で切り替わるため独自処理する
			if ( i_Btn.m_Key == BackBtnKey )
			{
				CSound.PlaySE( 10001 );
			}
			else
			{
				// Cursor and hero taps play their own sounds inside their branches.
				if ( i_Btn.m_Key != CHomePartySetting.CursorRightBtnKey && i_Btn.m_Key != CHomePartySetting.CursorLeftBtnKey &&  i_Btn.m_Key != CHomePartySetting.HeroBtnKey )
				{
					CSound.PlaySE( 10000 );
				}
			}

		}

		private void _PushBackButton()
		{
			SetArrangementChangeOff();
		}

		/// <summary>
		/// Opens a detail view. Equipment shows the fragment, except in fixed frame types without
		/// one and for Admin guest support. Characters show the character; the buttons are turned
		/// off for dummy fixed characters and guests, and skills are limited for guests when skill
		/// level 1 applies. The swipe is reset after the view opens.
		/// </summary>
		private void _OnLongPressButton( CButton i_Btn )
		{
			if ( i_Btn.m_Key == EquipBtnKey )
			{
				if ( m_ArrangeData.m_bChangeAction )
				{
					return;
				}

				object obj = i_Btn.GetParamObject();
				if ( obj!= null && obj.GetType() == typeof( GameObject))
				{
					int		index     = GetEquipInfoIndex( (GameObject)obj );
					bool	bSupport  = false;
					CFragments.CParameter fragmentParam = null;

					if ( !m_bFixedParty )
					{
						string fragmentPossID = "";
						fragmentPossID = CGameWork.m_PartyData[CGameWork.m_PartyNo].m_Formation[index].m_FrgPossID;
						if ( !string.IsNullOrEmpty( fragmentPossID ) )
						{	
							fragmentParam  = GetFragmentParam( fragmentPossID, CGameWork.m_PartyNo, index );
						}
						if ( m_CallType == CallType.BattlePreparation && CGameWork.m_PartyData[CGameWork.m_PartyNo].m_Formation[index].IsGuestSupport() )
						{
							if ( CHomePreparation.m_SupportUserType == CHomeSupport.EType.Admin )
							{
								bSupport = true;
							}
						}
					}
					else
					{
						string frameType = CFixedParty.m_Info.m_Formation[index].m_FrameType;
						if (frameType == DQuestDefine.FIX_FRAME_ADD_CHARA || frameType == DQuestDefine.FIX_FRAME_BON_INSERT )
						{
							fragmentParam = null;
						}
						else
						{
							fragmentParam  = CFixedParty.m_Info.m_Formation[index].m_Parameter.m_Fragment;
						}
					}
					if ( fragmentParam != null && bSupport == false )
					{
						OpenFragmentImageAssetBundle( fragmentParam.m_Data );

						CSound.PlaySE( 10004 );
						CFragmentDetail.SetFragment( fragmentParam );
						CFragmentDetail.SetPriority( 1200 );
						CHomeMode.AddSubMode( CHomeMode.EMode.FragmentDetail, 0 );
						m_PanelSwipe.ForcedTerminationRepair();
					}
				}
			}
			else
			{
				object obj = i_Btn.GetParamObject();
				if ( obj!= null && obj.GetType() == typeof( CHomeCharaCoreInfo ))
				{
					CHomeCharaCoreInfo	core = (CHomeCharaCoreInfo)obj;
					int		index     = GetCharaInfoIndex( core );
					bool	bOffButton  = false;
					bool	bOne = false;
					bool	bSupport = false;
					bool	bGuest   = false;
					CCharacters.CParameter	param = null;
					if ( !m_bFixedParty )
					{
						string possID = CGameWork.m_PartyData[CGameWork.m_PartyNo].m_Formation[index].m_ChrPossID;
						if ( possID != "")
						{
							param = GetCharacterParam( possID, CGameWork.m_PartyNo, index );
						}

						if ( m_CallType == CallType.BattlePreparation )
						{
							bGuest = CGameWork.m_PartyData[CGameWork.m_PartyNo].m_Formation[index].IsGuestSupport();
							if ( bGuest && CHomePreparation.m_bSupportSkillLv1 )
							{
								bOne = true;
							}
							if ( bGuest && CHomePreparation.m_SupportUserType == CHomeSupport.EType.Admin )
							{
								bSupport= true;
							}
						}
					}
					else
					{
						string frameType = CFixedParty.m_Info.m_Formation[index].m_FrameType;
						if (frameType == DQuestDefine.FIX_FRAME_ADD_CHARA || frameType == DQuestDefine.FIX_FRAME_BON_INSERT )
						{
							param = null;
							bOffButton = false;
						}
						else
						{
							param        = CFixedParty.m_Info.m_Formation[index].m_Parameter.m_Character;
							bOffButton =	CFixedParty.m_Info.m_Formation[index].IsDummyChara();
						}
					}


					if ( param != null && bSupport == false )
					{
						CSound.PlaySE( 10004 );
						CCharacterDetail.SetCharacter( param, false );
						CCharacterDetail.SetSkillLv1( bOne );
						CCharacterDetail.SetPriority( 1200 );
						if ( bOffButton || bGuest )
						{
							CCharacterDetail.SetButtonOff(true);
						}
						CHomeMode.AddSubMode( CHomeMode.EMode.CharacterDetail, null,null,null,0);
						m_PanelSwipe.ForcedTerminationRepair();
					}
				}
			}
		}

		/// <summary>
		/// Outside arrangement mode, a press starts a carousel drag (not for a fixed party). In
		/// arrangement mode, it starts a character or equipment drag for a movable slot of the
		/// current panel. Tutorials, running alignments and open dialogs block it.
		/// </summary>
		private void _OnDownButton( CButton i_Btn, PointerEventData i_EventData )
		{
			if ( m_bTutorial )
			{
				return;
			}
			if ( m_ArrangeData.m_bAlignmentAction )
			{
				return;
			}
			if ( CDialogMgr.IsOpen() )
			{
				return;
			}

			// 並び替え要求
			if ( m_ArrangeData.m_bChangeAction == false )
			{
				if ( m_PanelSwipe.IsPlaying() == false &&  m_bFixedParty == false )
				{
					for ( int ii=0; ii<m_PartyMax; ii++ )
					{
						m_PanelInfo[ii].m_SwipeStartX = m_PanelInfo[ii].m_PanelRT.anchoredPosition.x;
					}

					m_PanelSwipe.Start(true);
				}
			}
			else
			{
				CHomePartyPanelInfo panelInfo = m_PanelInfo[CGameWork.m_PartyNo];
				object obj = i_Btn.GetParamObject();
				if ( obj!= null && obj.GetType() == typeof( CHomeCharaCoreInfo ))
				{
					if ( i_Btn.m_Key == CharacterBtnKey )
					{
						m_ArrangeData.m_MovingIndex = GetCharaInfoIndex( (CHomeCharaCoreInfo)obj );
						if ( m_ArrangeData.m_MovingIndex != -1 )
						{
							if ( m_bFixedParty && CFixedParty.m_Info.m_Formation[m_ArrangeData.m_MovingIndex].m_FrameType != DQuestDefine.FIX_FRAME_CBS_FRAME )
							{
								return;
							}
							// The start positions are saved before the reparent, so each slot has
							// a return and shift target.
							for ( int ii=0; ii<7; ii++ )
							{
								m_ArrangeData.m_InitPos[ii] = panelInfo.m_Character[ii].m_CoreChr.m_TogetherRT.position;
							}

							m_ArrangeData.m_MovingRT          = panelInfo.m_Character[m_ArrangeData.m_MovingIndex].m_CoreChr.m_TogetherRT;
							m_ArrangeData.m_AnchoredPos       = m_ArrangeData.m_MovingRT.anchoredPosition;

							// 位置保持のため移動している間は親を変更
							m_ArrangeData.m_MovingRT.transform.SetParent( m_SafeArea.transform );

							// The saved parent and anchored position let the alignment coroutine
							// put the root back in its slot.
							m_ArrangeData.m_MovingOrgParentObject = panelInfo.m_Character[m_ArrangeData.m_MovingIndex].m_RootObj;
							m_ArrangeData.m_MovingStartPos = m_ArrangeData.m_MovingRT.anchoredPosition;

							m_PressPointerChara.Start();
						}
					}
				}
				else if ( obj!= null && obj.GetType() == typeof( GameObject ))
				{
					m_ArrangeData.m_MovingIndex = GetEquipInfoIndex( (GameObject) obj );
					if ( m_ArrangeData.m_MovingIndex != -1 )
					{
						if ( m_bFixedParty && CFixedParty.m_Info.m_Formation[m_ArrangeData.m_MovingIndex].m_FrameType != DQuestDefine.FIX_FRAME_CBS_FRAME )
						{
							return;
						}
						// Guest equipment cannot be dragged. Only the Frame_Equip child moves, and
						// its original parent is the slot's Frame_Chara.
						if ( panelInfo.m_Character[m_ArrangeData.m_MovingIndex].m_CoreChr.m_bGuest == false )
						{
							m_ArrangeData.m_MovingRT          = panelInfo.m_Character[m_ArrangeData.m_MovingIndex].m_CoreChr.m_ChrTopObj.transform.Find( "Frame_Equip").GetComponent<RectTransform>();
							for ( int ii=0; ii<7; ii++ )
							{
								m_ArrangeData.m_InitPos[ii] = panelInfo.m_Character[ii].m_CoreChr.m_ChrTopObj.transform.Find( "Frame_Equip").position;
							}
							m_ArrangeData.m_AnchoredPos       = m_ArrangeData.m_MovingRT.anchoredPosition;

							// 位置保持のため移動している間は親を変更
							m_ArrangeData.m_MovingRT.transform.SetParent( m_SafeArea.transform );

							m_ArrangeData.m_MovingOrgParentObject =  panelInfo.m_Character[m_ArrangeData.m_MovingIndex].m_RootObj.transform.Find( "Together/Frame_Chara").gameObject;
							m_ArrangeData.m_MovingStartPos = m_ArrangeData.m_MovingRT.anchoredPosition;
							m_PressPointerEquip.Start();
						}
					}
				}
			}
		}
	}
}
