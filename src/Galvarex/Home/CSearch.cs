/*
 * Runs the home screen's search page as a frame-driven state machine. Start loads the prefabs,
 * registers buttons, restores the saved sort and filter settings and requests the search list.
 * Update then moves through MODE values, usually waiting for CNetworkRequest to go idle before
 * each step. The static lists are filled by the Set*Response methods from server JSON. Whenever
 * the mode returns to API_RES, the instance reads them again and rebuilds the place icons, banner,
 * reward scroll, character list and member slots. The player picks up to SELECT_MAX characters,
 * whose IDs become possession IDs in the start request.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;
using SelbeDex;
using Obdanor.Feature;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Adv;
using Galvarex.Network;
using TMPro;
using SelbeDex.Json;

namespace Galvarex.Home
{
	/// <summary>
	/// Start stores the live instance in m_Instance. Nearly all behaviour comes from Update's MODE
	/// switch and the button callbacks it pumps. Those callbacks fire only while the mode is MAIN,
	/// because the four button controllers are updated only in that case.
	/// </summary>
	public class CSearch : CAssetBundleCollectorMonoBehaviour
	{
		//----------------------------------------------------------------------
		//	定数/変数
		//----------------------------------------------------------------------
		//----------------------------------------
		//	API受信データ
		//----------------------------------------
		public static List<CSearchGroup>		m_lstSearchGroup	= new List<CSearchGroup>();	//!< グループ/探索先リスト

		/// <summary>
		/// Filled only by SetReceiveResponse, one entry per element of the "item" array. That same
		/// pass also adds each reward to the player's possessions.
		/// </summary>
		public static List<CItem>				m_lstReward			= new List<CItem>();		//!< 報酬

		/// <summary>
		/// Filled only by SetShortenResponse from the "ticket" array. When it stays empty, that
		/// method updates stone counts instead.
		/// </summary>
		public static List<CItem>				m_lstUsedItem		= new List<CItem>();		//!< 使用アイテム

		/// <summary>
		/// Parallel to m_lstCharacterAfter: index i of both lists comes from the same "characters"
		/// element. CSearchResult.Open receives the two lists together.
		/// </summary>
		public static List<CCharacters.CParameter>	m_lstCharacterBefore	= new List<CCharacters.CParameter>();	//!< キャラクターBefore

		/// <summary>
		/// Each entry is also pushed into CCharacters.UpdateParameter as it is parsed, so the
		/// shared character data already shows the post-search values when the result screen opens.
		/// </summary>
		public static List<CCharacters.CParameter>	m_lstCharacterAfter		= new List<CCharacters.CParameter>();	//!< キャラクターAfter

		//----------------------------------------
		//	UI用
		//----------------------------------------
		public struct SelectPlace
		{
			public CPlace		m_Place;
			public Transform	m_Arrow;
		}

		public class CTutorial
		{
			public CTutorialCursor	m_Cursor;
			public string			m_strIconName;

			public CTutorial( CTutorialCursor cursor, string str_name )
			{
				m_Cursor		= cursor;
				m_strIconName	= str_name;
			}
		}

		//----------------------------------------
		//	シーン管理
		//----------------------------------------
		public static CSearch	m_Instance		= null;

		//----------------------------------------
		//	パネル定数
		//----------------------------------------
		const string			m_strBackBtn		= "Btn_Back_Horizontal";
		/// <summary>
		/// These keys identify header and information buttons in m_BtnCtr and are matched by
		/// PushButton_'s switch. Any other key reaching that switch is treated as a character ID by
		/// the default case.
		/// </summary>
		const string			m_strGuideBtn		= "Btn_Guide";
		const string			m_strSortBtn		= "Btn_Sort";
		const string			m_strFilterBtn		= "Btn_Filter";
		const string			m_strLargeSmallBtn	= "Btn_Large_to_Small";
		const string			m_strNormalTab		= "Tab_Normal";
		const string			m_strEventTab		= "Tab_Event";
		const string			m_strStartBtn		= "Btn_Start";
		const string			m_strReturnBtn		= "Btn_Return";
		const string			m_strResultBtn		= "Btn_Result";
		/// <summary>
		/// When true, the next PushButton_ call is swallowed and the flag is cleared, so exactly
		/// one tap is ignored.
		/// </summary>
		bool					m_bLongPush			= false;

		/// <summary>
		/// Found by name among the Home scene's root objects in Start. In MAIN, Update re-shows it
		/// whenever it is inactive.
		/// </summary>
		GameObject				m_CanvasMenuBtn;    // ハンバーガーメニュー非表示
		/// <summary>
		/// Shown while the start, return or result flows hide m_CanvasMenuBtn, and hidden again
		/// when MAIN restores it.
		/// </summary>
		GameObject				m_MenuBtn;          // 戻るボタン部分のハンバーガーメニューの表示 / 非表示

		/// <summary>
		/// Guide key passed to CGuideWindow.Create when the guide button is tapped.
		/// </summary>
		const string			GENERAL_GUIDE_ID	= "guide_search";

		//----------------------------------------
		//	探索先
		//----------------------------------------
		public CSearchGroup		m_ActiveSearchGroup		= null;	//!< 探索中の探索グループ(noneならnull)

		//----------------------------------------
		//	UI用
		//----------------------------------------
		enum MODE
		{
			API_RES,			//!< API送信→受信
			CHARA_LIST,			//!< キャラクターリスト作成
			MAIN,				//!< 操作受付
			START_RES,			//!< 探索開始API
			START_PRODUCTION,	//!< 探索開始演出
			RETURN_RES,			//!< 探索中断確認
			RETURN_API_RES,		//!< 探索中断API
			RESULT_RES,			//!< 結果受取API送信
			RESULT_PRODUCTION,	//!< 結果受取演出
			RESULT,				//!< 結果演出
			DETAIL_WAIT,		//!< キャラクター詳細遷移・待ち
			DETAIL,				//!< キャラクター詳細
			TUTORIAL,			//!< チュートリアル
			TUTORIAL_END,		//!< チュートリアル・終了
		};
		/// <summary>
		/// Update ignores this until Start sets m_bStartEnd. The first pass through API_RES
		/// therefore runs only after the list request has been sent.
		/// </summary>
		MODE							m_Mode					= MODE.API_RES;
		enum TAB
		{
			NORMAL,
			EVENT
		};
		/// <summary>
		/// Chooses between GetSearchGroupNormal and GetSearchGroupEvent when API_RES picks
		/// m_ActiveSearchGroup. Only the tab buttons change it after Start.
		/// </summary>
		TAB								m_Tab					= TAB.NORMAL;
		Transform						m_Canvas;
		Transform						m_UI;
		/// <summary>
		/// m_BtnCtr holds the header and information buttons. m_IconBtnCtr holds the character-list
		/// icons keyed by character ID, and m_IconBtnCtr2 holds the member slots and is cleared on
		/// every SetSearchMember run. m_IconBtnCtr3 holds the reward icons keyed by item ID.
		/// </summary>
		CButtonCtr						m_BtnCtr				= new CButtonCtr();
		CButtonCtr						m_IconBtnCtr			= new CButtonCtr();
		CButtonCtr						m_IconBtnCtr2			= new CButtonCtr();
		CButtonCtr						m_IconBtnCtr3			= new CButtonCtr();
		List<CButton>					m_lstPlaceBtn			= new List<CButton>();
		/// <summary>
		/// Index i pairs the i-th "Place_" child with cursor i of a list that starts with null.
		/// Place 0 therefore never has an arrow, and place 1 gets the first "Cursor_" child.
		/// </summary>
		List<SelectPlace>				m_lstSelectPlace		= new List<SelectPlace>();
		GameObject						m_SelectPlaceNormal		= null;
		GameObject						m_SelectPlaceEvent		= null;
		Transform						m_RewardContent			= null;
		Transform						m_CharaContent			= null;
		/// <summary>
		/// Template row cloned by SetScrollItem. It stays as inactive child 0 of m_CharaContent, so
		/// character rows start at sibling index 1 and the code everywhere counts rows as
		/// childCount-1.
		/// </summary>
		GameObject						m_ObjOrg				= null;
		/// <summary>
		/// Character IDs, not possession IDs, in the order they were picked. Position i is shown as
		/// badge number i+1, and the start request converts each ID to a possession ID.
		/// </summary>
		List<string>					m_lstSelectCharacter	= new List<string>();
		/// <summary>
		/// Set by LongPushButton_ before opening the detail scene. DETAIL compares the stored
		/// thumbnail on return to decide whether the icon and member slot need redrawing.
		/// </summary>
		string							m_strDetailChara;
		int								m_Thumbnail				= 0;
		/// <summary>
		/// Upper bound enforced when adding in PushButton_'s default case. Also used in the
		/// tutorial to decide whether three cursors can be placed.
		/// </summary>
		const int						SELECT_MAX				= 3;
		const string					ATTENTION_TEXT_0		= "キャラが編成されていません";

		//----------------------------------------
		//	探索UI
		//----------------------------------------
		TextMeshProUGUI					m_tmpTime				= null; //!< 探索時間表示用
		/// <summary>
		/// Set by RemainTimeUpdate whenever the shown time is "00:00:00". While the group is
		/// searching, MAIN reacts by requesting a fresh list.
		/// </summary>
		bool							m_bTimeUp				= false;

		// ALL EVENT
		enum EVENT_ALL
		{
			ALL,
			EVENT,
		};

		/// <summary>
		/// Defaults to ALL. When it is EVENT, SetScrollItem shows only characters with m_bEvent
		/// among those already passing the filter.
		/// </summary>
		EVENT_ALL						m_EventAll;
		List<DEventData>				m_lstEvent;

		//	ソート
		CSortDialog.Usage				m_SortUsage;
		/// <summary>
		/// Starts with the usage default and is then overwritten by the saved per-account value in
		/// Start. It is passed to every Sort call and to the sort-mode text on each icon.
		/// </summary>
		CSortDialog.Method				m_SortMode;
		CSortDialog						m_SortDialog;
		/// <summary>
		/// Overwritten by CUserSortMode.Load in Start. The large/small button flips it through
		/// CSortOrderButton.Toggle.
		/// </summary>
		CSortOrderButton.Order			m_Order					= CSortOrderButton.Order.Descend;
		CButton							m_SortBtn				= null;

		//	大小ソート降順昇順
		CSortOrderButton				m_SortOrderButton;
		GameObject						m_LargeSmallBtn			= null;

		//	フィルター
		CFilterDialog					m_FilterDialog;
		CFilterDialog.TYPE				m_FilterType;
		CFilterDialog.RarityFlag		m_FilterRarity;
		CFriendFilter.FilterType		m_FilterCharaType;
		CFilterDialog.ParameterFlag		m_FilterParam;
		CFilterDialog.AttackCategoryFlag	m_FilterAtkCat;	//!< 攻撃特性開始項目
		HashSet<string>					m_OpusCategory;
		COpusFilterDialog				m_OpusDialog			= null;
		CButton							m_FilterBtn				= null;

		//	演出
		CSearchProduction				m_Production			= null;

		//	結果
		CSearchResult					m_SearchResult			= null;

		//	確認
		CSearchConfirmReturn			m_ConfirmReturn			= null;

		//	アイテム詳細
		public CItemDetailWindow		m_ItemDetail			= null;
		/// <summary>
		/// Recomputed by RemainTimeUpdate and handed to the return-confirmation dialog when the
		/// return button is tapped.
		/// </summary>
		TimeSpan						m_RemainTime;

		//	フラグ
		bool							m_bStartEnd				= false;

		//	チュートリアル
		enum TUTORIAL
		{
			STEP_NONE,
			STEP_01,
			STEP_02,
			STEP_03,
			STEP_04,
			STEP_END,
		}

		/// <summary>
		/// Progress of the first-time tutorial. TUTORIAL mode sets STEP_02 after placing the
		/// character cursors, and Tutorial() moves to STEP_03 once the start-button cursor exists.
		/// It moves to STEP_04 on the next frame and to STEP_END after that cursor is cleared and
		/// the second tutorial scene starts. BackKey_ is refused at every step except NONE and END.
		/// </summary>
		TUTORIAL						m_Tutorial				= TUTORIAL.STEP_NONE;
		/// <summary>
		/// Cursor over the start button. It is created when the tutorial selection is complete and
		/// cleared by the start tap or by START_RES.
		/// </summary>
		CTutorialCursor					m_TutorialCursor		= null;
		/// <summary>
		/// One entry per cursor placed over a character icon. A non-empty list blocks back
		/// navigation and long presses. It is emptied once the selection count equals the number of
		/// cursors.
		/// </summary>
		List<CTutorial>					m_lstTutorial			= new List<CTutorial>();
		/// <summary>
		/// Cleared when PlayTutorialAdv starts and set when the tutorial scene has closed. TUTORIAL
		/// mode polls it before placing cursors.
		/// </summary>
		bool							m_bTutorialAdvEnd		= false;

		//----------------------------------------
		//	アニメーション
		//----------------------------------------
		CAnimation					m_ObjectSearchActAnm	= null;

		/// <summary>
		/// Returns the animation built by SetResultUI, or null before the first call. Its index
		/// table maps 0-11 onto the act, result, status-up and closeness-up clips.
		/// </summary>
		public CAnimation GetAnm()
		{
			return m_ObjectSearchActAnm;
		}

		//----------------------------------------------------------------------
		//	メソッド
		//----------------------------------------------------------------------
		//--------------------------------------------------
		//	破棄時処理
		//--------------------------------------------------
		protected override void OnDestroy() //破棄時処理
		{
			// After the base cleanup, a forced collection and an asset unload release the sprites
			// and prefabs this screen loaded from bundles.
			base.OnDestroy();

			System.GC.Collect();
			Resources.UnloadUnusedAssets();
		}

		//--------------------------------------------------
		//	Unity標準処理
		//--------------------------------------------------
		//	開始時処理
		IEnumerator Start()
		{
			// Set before any yield so other code can reach the screen while Start is still waiting
			// on the network.
			m_Instance = this;

			//　大小ボタン取得のため先にボタン生成
			CheckOpenAssetBundle("search_images.arc");
			// The image bundles are opened before any prefab loads so their sprites are available
			// when the UI instantiates. The second bundle name comes from the icon field of the
			// item data looked up here.
			DItemIllusionStoneData	illusion_stone	= DItemIllusionStone.GetData( "f_stn_01" );
			CheckOpenAssetBundle( illusion_stone.m_sIconImg + ".arc" );

			//------------------------------
			//	API初期化
			//------------------------------
			ClearAPIResponse();

			//--------------------
			//	UI用意
			//--------------------
			//	呼んだシーン(ハンバーガーメニュー取得)
			Scene home_scene	= SceneManager.GetSceneByName( "Home" );
			// Only the first root named "Canvas_MenuBtn" is kept. If none exists, m_CanvasMenuBtn
			// stays null.
			GameObject[] root_array2 = home_scene.GetRootGameObjects();

			foreach( GameObject root_obj in root_array2 )
			{
				// ハンバーガーメニュー非表示
				if( root_obj.name == "Canvas_MenuBtn" )
				{
					m_CanvasMenuBtn	= root_obj;
					break;
				}
			}

			//	呼んだシーン
			Scene scene			= gameObject.scene;
			// Among this scene's roots, "Canvas" becomes m_Canvas and "Canvas_Dialog", if present,
			// hosts the dialogs.
			Scene donor_scene	= SceneManager.GetSceneByName( scene.name );
			GameObject[]	root_array	= donor_scene.GetRootGameObjects();
			Transform		dialog_t	= null;

			for( int i = 0; i < root_array.Length; i++ )
			{
				if( root_array[i].name == "Canvas" )
				{	m_Canvas	= root_array[i].transform;	}
				else if( root_array[i].name == "Canvas_Dialog" )
				{	dialog_t	= root_array[i].transform;	}
			}

			// safe_area first refers to the main canvas area. When a dialog canvas exists it is
			// later reassigned to that canvas's SafeArea, and the sort and filter lookups further
			// down use the reassigned value.
			Transform safe_area	= m_Canvas.Find( "SafeArea" );

			CResource.LoadPrefab( "BG_Filter.prefab", "BG_Filter", safe_area, UtDefine.EAssetBundleType.UI_Common );

			// m_UI is the root for every Find path used by the other methods, so they all depend
			// on this prefab's hierarchy names.
			m_UI			= CResource.LoadPrefab( "Object_Search_Basic.prefab", "Object_Search_Basic", safe_area, UtDefine.EAssetBundleType.UI_Search ).transform;

			m_UI.Find( "Set_Search/Content_Left/Information/Base/Search_Place/Time_Required/Time_Limit" ).gameObject.GetComponent<TextMeshProUGUI>().text	= "残り";

			// The confirm, sort, filter, title-filter and item-detail windows are created only
			// when the dialog canvas was found. They start hidden and are opened later by button
			// handlers.
			if( dialog_t != null )
			{

				safe_area	= dialog_t.Find( "SafeArea" );

				GameObject confirm_return_ui	= CResource.LoadPrefab( "Window_Dialog_Confirm_Return.prefab", "Window_Dialog_Confirm_Return", safe_area, UtDefine.EAssetBundleType.UI_Search );
				confirm_return_ui.SetActive( false );
				// CSearchConfirmReturn is attached here and opened by the return button.
				// RETURN_RES then polls its IsEnd and IsCancel.
				m_ConfirmReturn	= confirm_return_ui.AddComponent<CSearchConfirmReturn>();
				m_ConfirmReturn.Init( m_Canvas, dialog_t );

				CCanvasOrder.SetPriority( dialog_t, CCanvasOrder.EPriority.Home_Party_Setting_Act_Front );

				CResource.LoadPrefab( "Window_Dialog_Sort.prefab", "Window_Dialog_Sort", safe_area, UtDefine.EAssetBundleType.UI_Common ).SetActive( false );
				CResource.LoadPrefab( "Window_Dialog_Filter.prefab", "Window_Dialog_Filter", safe_area, UtDefine.EAssetBundleType.UI_Common ).SetActive( false );
				CResource.LoadPrefab( "Window_Dialog_Appearance_Title.prefab", "Window_Dialog_Appearance_Title", safe_area, UtDefine.EAssetBundleType.UI_Common ).SetActive( false );
			
				GameObject			item_detail_ui	= CResource.LoadPrefab( "Window_Dialg_Item_Detail.prefab", "Window_Dialg_Item_Detail", safe_area, UtDefine.EAssetBundleType.UI_ItemList );
				m_ItemDetail		= item_detail_ui.AddComponent<CItemDetailWindow>();
				m_ItemDetail.gameObject.SetActive( false );
			}

			// All four controllers share the main canvas RectTransform, which is passed in their
			// Initialize calls.
			m_BtnCtr.			Initialize( m_Canvas.GetComponent<RectTransform>() );
			m_IconBtnCtr.		Initialize( m_Canvas.GetComponent<RectTransform>() );
			m_IconBtnCtr2.		Initialize( m_Canvas.GetComponent<RectTransform>() );
			m_IconBtnCtr3.		Initialize( m_Canvas.GetComponent<RectTransform>() ); // 探索報酬アイコン

			// ハンバーガーメニュー非表示
			m_MenuBtn		= m_UI.transform.Find( "Header_Title_Search_v/Btn_Menu" ).gameObject;
			m_MenuBtn.SetActive( false );

			// The Android back-key hook is attached only when the search tutorial is already
			// cleared. During the first-time tutorial the hardware back key therefore does nothing
			// here.
			if( CGameWork.IsTutorialClear( "tutorial_search" ))
			{
				m_BtnCtr.AddButton( m_strBackBtn,			m_UI.Find( "Header_Title_Search_v/Btn_Back_Horizontal" ).gameObject,					PushButton_,	null, null, null, null, null )
					.SetAndroidBackKey(() => { BackKey_(); } );
			}
			else
			{
				m_BtnCtr.AddButton( m_strBackBtn,			m_UI.Find( "Header_Title_Search_v/Btn_Back_Horizontal" ).gameObject,					PushButton_,	null, null, null, null, null );
			}
			m_BtnCtr.AddButton( m_strGuideBtn,			m_UI.Find( "Header_Title_Search_v/Title/Btn_Guide" ).gameObject,						PushButton_,	null, null, null, null, null );
			m_SortBtn		= m_BtnCtr.AddButton( m_strSortBtn,			m_UI.Find( "Header_Title_Search_v/Content_Btn_Header/Btn_Sort" ).gameObject,			PushButton_,	null, null, null, null, null );

			GameObject		filterbtn_gameobj			= m_UI.Find( "Header_Title_Search_v/Content_Btn_Header/Btn_Filter" ).gameObject;
			filterbtn_gameobj.SetActive( true );
			m_FilterBtn	= m_BtnCtr.AddButton( m_strFilterBtn, filterbtn_gameobj , PushButton_,	null, null, null, null, null );
			m_BtnCtr.AddButton( m_strLargeSmallBtn,		m_UI.Find( "Header_Title_Search_v/Content_Btn_Header/Btn_Large_to_Small" ).gameObject,	PushButton_,	null, null, null, null, null );
			m_LargeSmallBtn			= m_BtnCtr.GetButtonObj( m_strLargeSmallBtn );
			m_BtnCtr.AddButton( m_strNormalTab,			m_UI.Find( "Set_Search/Content_Left/Tab_Type_Category/Tab_Normal" ).gameObject,			PushButton_,	null, null, null, null, null );
			m_BtnCtr.AddButton( m_strEventTab,			m_UI.Find( "Set_Search/Content_Left/Tab_Type_Category/Tab_Event" ).gameObject,			PushButton_,	null, null, null, null, null );
			m_BtnCtr.AddButton( m_strStartBtn,			m_UI.Find( "Set_Search/Content_Left/Information/Base/Btn_Start" ).gameObject,			PushButton_,	null, null, null, null, null );
			// The start button begins disabled. SetExecuteButton decides its real state once a
			// search group is known.
			m_BtnCtr.GetButton( m_strStartBtn ).Interactable( false );
			m_BtnCtr.AddButton( m_strReturnBtn,			m_UI.Find( "Set_Search/Content_Left/Information/Base/Btn_Return" ).gameObject,			PushButton_,	null, null, null, null, null );
			m_BtnCtr.GetButtonObj( m_strReturnBtn ).SetActive( false );
			m_BtnCtr.AddButton( m_strResultBtn,			m_UI.Find( "Set_Search/Content_Left/Information/Base/Btn_Result" ).gameObject,			PushButton_,	null, null, null, null, null );
			m_BtnCtr.GetButtonObj( m_strResultBtn ).SetActive( false );

			// At this point m_ActiveSearchGroup is still null, so the call hides all three action
			// buttons and clears the attention text.
			SetExecuteButton();

			//	タブ非表示
			m_UI.Find( "Set_Search/Content_Left/Tab_Type_Category" ).gameObject.SetActive( false );

			// Place_ and Cursor_ children are collected in hierarchy order. That order sets which
			// arrow belongs to which place in m_lstSelectPlace.
			Transform		select_place_t			= m_UI.Find( "Set_Search/Content_Left/Information/Base/Select_Place" );
			List<Transform>	lst_place_t				= new List<Transform>();
			List<Transform>	lst_cursor_t			= new List<Transform>();
			// The null seed shifts the cursors by one. With three places and two cursors, place 0
			// gets no arrow, place 1 gets the first cursor and place 2 gets the second.
			lst_cursor_t.Add( null );
			foreach( Transform child_obj in select_place_t )
			{
				if( child_obj.name.StartsWith( "Place_" ) )
				{
					lst_place_t.Add( child_obj );
				}
				else if( child_obj.name.StartsWith( "Cursor_" ) )
				{
					lst_cursor_t.Add( child_obj );
				}
			}

			// Each place gets a CPlace wrapper, which hides the place on construction. Its arrow,
			// when present, starts hidden until SetSearchDestIcon shows it.
			for( int i = 0; i < lst_place_t.Count; i++ )
			{
				SelectPlace		place;
				place.m_Place	= new CPlace( lst_place_t[i] );
				place.m_Arrow	= lst_cursor_t[i];
				if( place.m_Arrow != null )
				{	place.m_Arrow.gameObject.SetActive( false );	}

				m_lstSelectPlace.Add( place );
			}

			// Both place panels start hidden. API_RES later shows the normal panel, and nothing in
			// this class shows the event panel.
			m_SelectPlaceNormal	= m_UI.Find( "Set_Search/Content_Left/Information/Base/Select_Place" ).gameObject;
			m_SelectPlaceNormal.SetActive( false );
			m_SelectPlaceEvent	= m_UI.Find( "Set_Search/Content_Left/Information/Base/Select_Place_Event" ).gameObject;
			m_SelectPlaceEvent.SetActive( false );

			// With no active group yet, SetBanner shows the blank panel and returns without
			// touching the reward scroll.
			SetBanner();

			m_RewardContent	= m_UI.Find( "Set_Search/Content_Left/Information/Base/Reward_Drop/Scroll View/Viewport/Content" );

			// The reward slots already in the prefab are hidden here and reused by
			// SetRewardScroll, which clones child 0 when it needs more.
			foreach( Transform child_t in m_RewardContent )
			{
				child_t.gameObject.SetActive( false );
			}

			m_CharaContent	= m_UI.Find( "Set_Search/Content_Right/Scroll View_Select_Member/Viewport/Content" );
			// Child 0 becomes the clone template with its icon child, Button and Animator stripped
			// and its pivot set to the top-left. Children 1 and 2 are destroyed, and because
			// Destroy takes effect at the end of the frame, the content holds only the template
			// afterwards.
			m_ObjOrg		= m_CharaContent.GetChild(0).gameObject;
			m_ObjOrg.SetActive( false );
			Destroy( m_ObjOrg.transform.GetChild(0).gameObject );
			Destroy( m_ObjOrg.GetComponent<UnityEngine.UI.Button>() );
			Destroy( m_ObjOrg.GetComponent<Animator>() );
			m_ObjOrg.GetComponent<RectTransform>().pivot	= new Vector2( 0f, 1f );
			Destroy( m_CharaContent.GetChild(1).gameObject );
			Destroy( m_CharaContent.GetChild(2).gameObject );

			// This first run keeps yielding until API_RES assigns m_ActiveSearchGroup, then fills
			// the member slots.
			StartCoroutine( SetSearchMember() );

			//----------------------------
			//	ソート
			//----------------------------
			m_SortUsage	= CSortDialog.Usage.Search;
			// The default is assigned first and then replaced by the saved mode and order for this
			// usage.
			m_SortMode	= CSortDialog.GetDefault( m_SortUsage );
			CUserSortMode.Load( m_SortUsage, out m_SortMode, out m_Order );
			m_SortDialog	= safe_area.Find( "Window_Dialog_Sort" ).gameObject.AddComponent<CSortDialog>();
			CSortDialog.SetString( m_SortBtn, m_SortMode );

			m_SortOrderButton	= m_LargeSmallBtn.gameObject.AddComponent<CSortOrderButton>();
			m_SortOrderButton.Set( m_Order );

			//----------------------------
			//	フィルター
			//----------------------------
			m_OpusDialog		= safe_area.Find( "Window_Dialog_Appearance_Title" ).gameObject.AddComponent<COpusFilterDialog>();
			// The filter type is fixed to CHARACTER_SEARCH for this screen. The fragment flags
			// read back by Load are not used: the button face, the dialog and the saved state all
			// use NONE for them.
			m_FilterDialog		= safe_area.Find("Window_Dialog_Filter" ).gameObject.AddComponent<CFilterDialog>();
			//	探索画面は固定
			m_FilterType		= CFilterDialog.TYPE.CHARACTER_SEARCH;
			m_FilterDialog.Init( m_FilterType, m_OpusDialog );
			CUserFilterMode.Load( m_FilterType, out m_FilterRarity, out m_FilterCharaType, out m_FilterParam, out m_FilterAtkCat, out m_OpusCategory, out CFilterDialog.FragmentReleaseFlag r, out CFilterDialog.FragmentTypeFlag t  );

			CFilterDialog.SetButtonFace( m_FilterBtn, m_FilterRarity, m_FilterCharaType, m_FilterParam, m_FilterAtkCat, m_OpusCategory, CFilterDialog.FragmentReleaseFlag.NONE, CFilterDialog.FragmentTypeFlag.NONE );

			//--------------------
			//	表示タブ
			//--------------------
			//	後でAPIで飛んでくるリストと照合して設定しなおし
			m_Tab				= TAB.NORMAL;

			//--------------------
			//	通信待ち
			//--------------------
			yield return new WaitWhile( () => CNetworkRequest.isStatusConnecting );

			//--------------------
			//	API受信データ取得
			//--------------------
			CNetworkRequest.ReqApiSearchList();

			// The list request was just sent, so API_RES will wait for it to finish before reading
			// m_lstSearchGroup.
			m_Mode		= MODE.API_RES;

			yield return null;

			// Setting this last keeps Update idle until every field above is initialised.
			m_bStartEnd	= true;
		}

		//	毎フレーム処理
		void Update()
		{
			// Update does nothing until Start has finished its setup and sent the first list
			// request.
			if( !m_bStartEnd )
			{	return;	}

			switch( m_Mode )
			{
			case	MODE.API_RES:
				{
					// Rebuilds the whole screen state from the latest m_lstSearchGroup. It is
					// reached after the initial request, after start and result flows, and after a
					// time-up refresh; of these, only the time-up path sends a new list request
					// before coming here.
					if( !CNetworkRequest.isStatusConnecting )
					{
						System.GC.Collect();
						// The enhancement list is rebuilt from every owned character. Each
						// character's main image bundle is opened, and so is the bundle of every
						// non-zero entry FillSettingIndex writes into arr_sub_char.
						CEnhancementCharacters.Clear();
						int[]	arr_setting		= new int[ 10 ];
						int[]	arr_sub_char	= new int[ 10 ];
						List<CCharacters.CParameter>	lst_param	= CCharacters.m_lstParam;
						for( int i = 0; i < CCharacters.m_lstParam.Count; i++ )
						{
							CCharacters.CParameter	param	= lst_param[i];
							CEnhancementCharacters.AddCharacter( param );
							CGameWork.FillSettingIndex( param, ref arr_setting, ref arr_sub_char );
							OpenCharacterImageAssetBundle( param, 0 );
							for( int ii = 0; ii < arr_sub_char.Length; ii++ )
							{
								int	ch_no	= arr_sub_char[ii];
								if( ch_no != 0 )
								{	OpenCharacterImageAssetBundle( param, ch_no );	}
							}
						}

						// ソートをアカウント毎に保存する
						CEnhancementCharacters.Sort( m_SortMode, m_Order );
						// Sort runs before Filter, so the display flags come from the newly
						// ordered list.
						CEnhancementCharacters.Filter( m_FilterRarity, m_FilterCharaType, m_FilterParam, m_FilterAtkCat, m_OpusCategory );

						List<CEnhancementCharacters.CParameter> lst_enhance	= CEnhancementCharacters.GetList();
						// Each entry has its m_bSearching flag cleared and is stored back at index
						// j. The loop below then sets the flag again only for characters in active
						// searches.
						for( int j = 0; j < lst_enhance.Count; j++ )
						{
							CEnhancementCharacters.CParameter enhance	= lst_enhance[j];
							enhance.m_bSearching	= false;
							lst_enhance[j]	= enhance;
						}

						m_lstSelectCharacter.Clear();

						bool	b_event	= false;

						for( int i = 0; i < m_lstSearchGroup.Count; i++ )
						{
							CSearchGroup	group	= m_lstSearchGroup[i];
							if( group.IsEvent() )
							{
								b_event	= true;
							}

							List<CSearchGroup.CSearch>	lst_search	= group.m_lstSearch;
							for( int s = 0; s < lst_search.Count; s++ )
							{
								CSearchGroup.CSearch	search	= lst_search[s];

								// Entries whose status is neither 0 nor 1 (searching or finished)
								// lock their characters. Each listed character ID is marked as
								// searching and written back through OverwriteParam.
								if( search.m_Status != 0 && search.m_Status != 1 )
								{
									List<string>	lst_ch_id	= search.m_lstCharacterID;
									for( int c = 0; c < lst_ch_id.Count; c++ )
									{
										CEnhancementCharacters.CParameter ch_enhance	= CEnhancementCharacters.GetParam( lst_ch_id[c] );
										ch_enhance.m_bSearching		= true;
										CEnhancementCharacters.OverwriteParam( ch_enhance );
									}
								}
							}
						}
						// The tab bar is shown only when at least one group is an event group.
						m_UI.Find( "Set_Search/Content_Left/Tab_Type_Category" ).gameObject.SetActive( b_event );

						m_SelectPlaceNormal.SetActive( true );
						// m_Tab stays NORMAL unless the event tab was pressed earlier. A missing
						// group of that kind leaves m_ActiveSearchGroup null.
						m_ActiveSearchGroup	= m_Tab == TAB.NORMAL ? GetSearchGroupNormal() : GetSearchGroupEvent();

						SetSearchDestIcon();
						SetBanner();

						SetExecuteButton();

						m_Mode	= MODE.CHARA_LIST;
					}
				}
				break;

			case	MODE.CHARA_LIST:
				{
					// CHARA_LIST restarts the list rebuild and resets the selection. When the
					// group has a current search (status 0, 2 or 3 with a matching entry), the
					// selection is filled from that search's characters, so a running or finished
					// search shows its own party.
					if( !CNetworkRequest.isStatusConnecting )
					{
						//------------------------------
						//	設定データ作成
						//------------------------------

						StartSetScrollItem();

						m_lstSelectCharacter.Clear();
						CSearchGroup.CSearch	now_search_info	= m_ActiveSearchGroup.GetNowSearchInfo();
						if( now_search_info != null )
						{
							foreach( string str in now_search_info.m_lstCharacterID )
							{
								m_lstSelectCharacter.Add( str );
							}
						}

						SetSelectNum();

						StartCoroutine( SetSearchMember() );

						SetExecuteButton();

						// MAIN is set before the tutorial check so the tutorial branches below can
						// override it.
						m_Mode	= MODE.MAIN;

						//------------------------------
						//	チュートリアル
						//------------------------------
						if( !CGameWork.IsTutorialClear( "tutorial_search" ) )
						{
							// 探索へ進んだときに途中まで操作していた、もしくは初期個数以上を持っていたらスキップ
							if( (m_ActiveSearchGroup.m_Status != 0) || (m_lstSelectCharacter.Count != 0) )
							{
								//	カーソル解除
								CNetworkRequest.ReqApiTutorialRegister( "tutorial_search" );
								// A group that is not in status 0, or a selection that is already
								// non-empty, means the player is past the tutorial's starting
								// point. The tutorial is registered as cleared and MAIN resumes
								// once that request finishes.
								m_Mode	= MODE.TUTORIAL_END;
							}
							else
							{
								//	カーソル解除
								//	キャラクター不足案内
								StartCoroutine( PlayTutorialAdv( "tutorial_1501" ) );
								// The first tutorial scene plays here, and TUTORIAL mode waits for
								// m_bTutorialAdvEnd before placing cursors.
								m_Mode			= MODE.TUTORIAL;
							}
						}
					}
				}
				break;

			case	MODE.TUTORIAL:
				{
					if( m_bTutorialAdvEnd )
					{
						//	必要キャラ数/現在キャラ数
						int	arrow_cnt	= 2;
						// Two cursors, or three when at least SELECT_MAX characters are owned.
						// With 5 owned characters arrow_cnt is 3; with 2 it stays 2.
						if( SELECT_MAX <= CCharacters.m_lstParam.Count )
						{
							arrow_cnt	+= 1;
						}
						// SetScrollItem creates rows over several frames, so this waits until
						// enough rows beyond the template exist. The loop starts at 1 to skip the
						// template, and only the first cursor gets a 0.5 delay.
						if( arrow_cnt <= m_CharaContent.childCount-1 )
						{
							for( int i = 1; i < m_CharaContent.childCount; i++ )
							{
								Transform character_obj	= m_CharaContent.GetChild( i );
								CButton id		= m_IconBtnCtr.GetButton(character_obj.name);

								//	チュートリアルフレームの説明
								CTutorialCursor.FrameDescription	desc	= CTutorialCursor.FrameDescription.NewDescription( CTutorialCursor.FrameType.Box, new Vector2( 50f, 50f ), Vector2.zero );
								//	カーソル発生
								CTutorialCursor	cursor	= CTutorialCursor.Activate( id, CTutorialCursor.Position.Bottom,
									null, (m_lstTutorial.Count == 0) ? 0.5f : 0f,
									desc );

								//	リストに追加
								m_lstTutorial.Add( new CTutorial( cursor, name ) );

								// Stops once one cursor per required pick has been placed.
								// PushButton_'s default case later compares this count with the
								// selection size.
								if( m_lstTutorial.Count == arrow_cnt )
								{
									break;
								}
							}

							//	カーソル解除待ち
							m_Tutorial	= TUTORIAL.STEP_02;
							// The cursors stay up in MAIN until the selection count matches them.
							m_Mode		= MODE.MAIN;
						}
					}
				}
				break;

			case	MODE.TUTORIAL_END:
				{
					//	APIの応答を待つ
					if( !CNetworkRequest.isStatusConnecting )
					{
						m_Mode		= MODE.MAIN;
					}
				}
				break;

			case	MODE.MAIN:
				{
					//	ハンバーガーメニュー表示
					if( !m_CanvasMenuBtn.activeSelf )
					{
						m_CanvasMenuBtn.SetActive( true );
						m_MenuBtn.SetActive( false );
					}

					// The button controllers are pumped only here, which is why taps and long
					// presses are ignored in every other mode.
					m_BtnCtr.		Update();
					m_IconBtnCtr.	Update();
					m_IconBtnCtr2.	Update();
					m_IconBtnCtr3.	Update();
					RemainTimeUpdate();
					Tutorial();

					// While the group is searching, a zero timer triggers a new list request once
					// the network is idle, and API_RES rebuilds the screen from the refreshed
					// statuses.
					if( m_ActiveSearchGroup.m_Status == 2 )
					{
						if( m_bTimeUp )
						{
							if( !CNetworkRequest.isStatusConnecting )
							{
								m_bTimeUp	= false;
								CNetworkRequest.ReqApiSearchList();
								m_Mode		= MODE.API_RES;
							}
						}
					}

				}
				break;

			case	MODE.START_RES:
				{
					if( !CNetworkRequest.isStatusConnecting )
					{
						// Reaching START_RES during tutorial steps 03 or 04 means the tutorial
						// start succeeded, so its completion is registered here.
						if( m_Tutorial == TUTORIAL.STEP_03
							|| m_Tutorial == TUTORIAL.STEP_04 )
						{
							CNetworkRequest.ReqApiTutorialRegister( "tutorial_search" );
						}

						//	カーソル解除
						if( m_TutorialCursor != null )
						{
							m_TutorialCursor.Deactivate();
							m_TutorialCursor	= null;
						}

						// On success the start production plays with the selected characters. On
						// an error the screen returns to MAIN without playing it.
						if( !CNetworkRequest.isStatusError )
						{
							m_Production.Open( 0, m_lstSelectCharacter );
							m_Mode	= MODE.START_PRODUCTION;
						}
						else
						{
							m_Mode	= MODE.MAIN;
						}
					}
				}
				break;

			case	MODE.START_PRODUCTION:
				{
					//	通信が終わったら結果演出
					if( m_Production.IsEnd() )
					{
						// The result UI was created when the start tap came in, so it is destroyed
						// here. API_RES then re-reads the current m_lstSearchGroup without sending
						// another request.
						m_Production.Close();
						DelResultUI();
						//	通信前の表示リストに書き換え
						m_Mode	= MODE.API_RES;
					}
				}
				break;

			case	MODE.RETURN_RES:
				{
					// RETURN_RES only watches the confirmation dialog. Cancel goes back to MAIN,
					// and any other close moves on to RETURN_API_RES.
					if( m_ConfirmReturn.IsEnd() )
					{
						if( m_ConfirmReturn.IsCancel() )
						{
							m_Mode	= MODE.MAIN;
						}
						else
						{
							m_Mode	= MODE.RETURN_API_RES;
						}
					}
				}
				break;

			case	MODE.RETURN_API_RES:
				{
					// After the return flow's network activity ends, this path builds the result
					// UI and sends the receive request, the same as the result button does, then
					// waits in RESULT_RES.
					if( !CNetworkRequest.isStatusConnecting )
					{
						SetResultUI();
						string	str_group	= m_ActiveSearchGroup.m_strSearchGroupID;
						string	str_search	= m_ActiveSearchGroup.GetNowSearchInfo().m_strSearchID;
						CNetworkRequest.ReqApiSearchReceive( str_group, str_search );
						m_Mode	= MODE.RESULT_RES;
					}
				}
				break;

			case	MODE.RESULT_RES:
				{
					if( !CNetworkRequest.isStatusConnecting )
					{
						// A failed receive skips the productions and goes straight back to API_RES
						// to rebuild the screen.
						if( CNetworkRequest.isStatusError )
						{
							m_Mode	= MODE.API_RES;
						}
						else
						{
							// The receive production plays with the characters of the current
							// search entry.
							CSearchGroup.CSearch	search_info	= m_ActiveSearchGroup.GetNowSearchInfo();
							m_Production.Open( 1, search_info.m_lstCharacterID );
							m_Mode	= MODE.RESULT_PRODUCTION;
						}
					}
				}
				break;

			case	MODE.RESULT_PRODUCTION:
				{
					//	通信が終わったら結果演出
					if( m_Production.IsEnd() )
					{
						m_Production.Close();
						// The before and after lists filled by SetReceiveResponse feed the result
						// screen for the current search ID.
						CSearchGroup.CSearch	search_info	= m_ActiveSearchGroup.GetNowSearchInfo();
						m_SearchResult.Open( search_info.m_strSearchID, m_lstCharacterBefore, m_lstCharacterAfter );
						m_Mode	= MODE.RESULT;
					}
				}
				break;

			case	MODE.RESULT:
				{
					if( m_SearchResult.IsEnd() )
					{
						// The result UI object is destroyed once the result screen reports its
						// end, and the screen rebuilds in API_RES.
						DelResultUI();
						m_Mode	= MODE.API_RES;
					}
				}
				break;

			case	MODE.DETAIL_WAIT:
				{
					// Waits until the CharacterDetail scene is loaded, then hides this screen's UI
					// so it does not show behind the detail view.
					Scene	scene	= SceneManager.GetSceneByName("CharacterDetail");
					if( scene.IsValid() )
					{
						if( m_UI.gameObject.activeSelf )
						{
							m_UI.gameObject.SetActive( false );
						}
						m_Mode	= MODE.DETAIL;
					}
				}
				break;

			case	MODE.DETAIL:
				{
					Scene	scene	= SceneManager.GetSceneByName("CharacterDetail");
					// Runs once the detail scene has unloaded. The UI is shown again and the
					// change check below runs.
					if( !scene.IsValid() )
					{
						m_UI.gameObject.SetActive( true );

						#region キャラ絵の経験値ゲージとか対策
						// A different thumbnail means the detail screen changed the character's
						// art, so both the list icon and any matching member slot are redrawn.
						if( CCharacters.Get( m_strDetailChara ).m_CharacterThumbnail != m_Thumbnail )
						{
							CEnhancementCharacters.CParameter	enhance	= CEnhancementCharacters.GetParam( m_strDetailChara );
							SetIcon( enhance, m_CharaContent.Find( m_strDetailChara ).GetChild(0).gameObject );
							SetMember( enhance );
						}
						#endregion

						m_Mode	= MODE.MAIN;
					}
				}
				break;
			}
		}

		void BackKey_()
		{
			// Back navigation is accepted only in MAIN, with no tutorial cursors on screen, and
			// with the tutorial either untouched or finished. A finished tutorial is reset to
			// STEP_NONE here.
			if( m_Mode != MODE.MAIN )
			{	return;	}

			if( (0 < m_lstTutorial.Count)
				|| (m_TutorialCursor != null) )
			{	return;	}

			if( m_Tutorial != TUTORIAL.STEP_NONE )
			{
				if( m_Tutorial != TUTORIAL.STEP_END )
				{	return;	}
				m_Tutorial	= TUTORIAL.STEP_NONE;
			}

			CSound.PlaySE(10001);
			CHomeTop.SceneSetting( 0 );
		}

		//--------------------------------------------------
		//	ボタン処理
		//--------------------------------------------------
		//	演出起動ボタン
		void PushButton_( CButton i_Btn )
		{
			// Every tap first checks m_bLongPush. A pending long-press flag consumes this one tap
			// and is cleared.
			if( m_bLongPush )
			{
				m_bLongPush	= false;
				return;
			}

			string	str_key	= i_Btn.m_Key;
			// Header keys have dedicated cases. Any other key comes from a character icon whose
			// key is its character ID, and is handled by the default case.
			switch( str_key )
			{
			//	戻る
			case	m_strBackBtn:
				{
					BackKey_();
				}
				break;
			//	ガイド
			case	m_strGuideBtn:
				{
					CGuideWindow.Create( GENERAL_GUIDE_ID );
					CSound.PlaySE(10000);
				}
				break;
			//	ソート
			case	m_strSortBtn:
				{
					CSound.PlaySE(10004);
					// OnEndSortDialog_ receives the chosen method when the dialog closes.
					m_SortDialog.Open( m_SortUsage, m_SortMode, m_SortBtn, OnEndSortDialog_ );
				}
				break;
			//	絞り込み
			case	m_strFilterBtn:
				{
					CSound.PlaySE(10004);
					m_FilterDialog.Open( i_Btn, m_FilterRarity, m_FilterCharaType, m_FilterParam, m_FilterAtkCat, m_OpusCategory, CFilterDialog.FragmentReleaseFlag.NONE, CFilterDialog.FragmentTypeFlag.NONE, OnEndFilterDialog_ );
				}
				break;

			//	大小ソート降順昇順
			case	m_strLargeSmallBtn:
				{
					CSound.PlaySE(10000);
					// The toggle returns the new order, which is applied at once without
					// re-running the filter and without saving it.
					m_Order	= m_SortOrderButton.Toggle();
					CEnhancementCharacters.Sort( m_SortMode, m_Order );
					StartSetScrollItem();
				}
				break;

			//	タブ
			case	m_strNormalTab:
				{
					CSound.PlaySE(10000);
					m_Tab				= TAB.NORMAL;
					// Switching tabs only swaps the active group and refreshes the banner and
					// place icons. The selection, member slots and action buttons keep their
					// previous state until the next rebuild.
					m_ActiveSearchGroup	= GetSearchGroupNormal();
					SetBanner();
					SetSearchDestIcon();
				}
				break;
			case	m_strEventTab:
				{
					CSound.PlaySE(10000);
					m_Tab				= TAB.EVENT;
					m_ActiveSearchGroup	= GetSearchGroupEvent();
					SetBanner();
					SetSearchDestIcon();
				}
				break;

			//	探索開始
			case	m_strStartBtn:
				{
					//	連打防止
					if( CNetworkRequest.isStatusConnecting
						|| (m_lstSelectCharacter.Count == 0)
						|| m_bPushButton2 )
					{	break;	}

					//	チュートリアルでカーソルと違うボタンを押した場合
					if( m_Mode != MODE.MAIN )
					{
						// Taps are accepted only in MAIN. A tutorial tap on a button other than
						// the cursor target also ends here.
						break;
					}

					// The mode changes before the request goes out, so a second tap in the same
					// burst fails the MAIN check above.
					m_Mode	= MODE.START_RES;

					i_Btn.Interactable( false );

					CSound.PlaySE(10000);

					string	str_group	= m_ActiveSearchGroup.m_strSearchGroupID;
					string	str_search	= m_ActiveSearchGroup.GetNowSearchInfo().m_strSearchID;
					string[]	arr_ch	= new string[ m_lstSelectCharacter.Count ];
					// The start API takes possession IDs, so each selected character ID is
					// resolved through CCharacters.Get.
					for( int i = 0; i < arr_ch.Length; i++ )
					{
						CCharacters.CParameter	param	= CCharacters.Get( m_lstSelectCharacter[i] );
						arr_ch[i]	= param.m_PossessionID;
					}
					CNetworkRequest.ReqApiSearchStart( str_group, str_search, arr_ch );
					// The production and result components are created now so they exist when
					// START_RES opens the production.
					SetResultUI();
					m_CanvasMenuBtn.SetActive( false );
					m_MenuBtn.SetActive( true );

					//	カーソル解除
					if( m_TutorialCursor != null )
					{
						m_TutorialCursor.Deactivate();
						m_TutorialCursor	= null;
					}

				}
				break;

			//	探索中断
			case	m_strReturnBtn:
				{
					CSound.PlaySE(10000);
					string	str_group	= m_ActiveSearchGroup.m_strSearchGroupID;
					string	str_search	= m_ActiveSearchGroup.GetNowSearchInfo().m_strSearchID;
					// The confirmation dialog receives the group, the search and the remaining
					// time from the last RemainTimeUpdate. RETURN_RES then polls it.
					m_ConfirmReturn.Open( str_group, str_search, m_RemainTime );
					m_CanvasMenuBtn.SetActive( false );
					m_MenuBtn.SetActive( true );
					m_Mode	= MODE.RETURN_RES;
				}
				break;

			//	結果受取
			case m_strResultBtn:
				{
					//	連打防止
					if( CNetworkRequest.isStatusConnecting
						|| (m_Mode == MODE.RESULT_RES) )
					{	break;	}

					// Setting RESULT_RES first makes repeated taps fail the guard above. The
					// result UI is built before the receive request is sent.
					m_Mode	= MODE.RESULT_RES;

					i_Btn.Interactable( false );

					CSound.PlaySE(10000);

					SetResultUI();
					string	str_group	= m_ActiveSearchGroup.m_strSearchGroupID;
					string	str_search	= m_ActiveSearchGroup.GetNowSearchInfo().m_strSearchID;
					CNetworkRequest.ReqApiSearchReceive( str_group, str_search );
					m_CanvasMenuBtn.SetActive( false );
					m_MenuBtn.SetActive( true );
				}
				break;

			//	選択場所
			default:
				{
					//	ノーマル→イベント再トライの時
					if( (m_ActiveSearchGroup != null) && (m_ActiveSearchGroup.m_Status == 0) )
					{
						//	探索開始中の入力禁止
						if( m_Mode != MODE.MAIN )
						{
							return;
						}

						// Selection edits are allowed only while the group is in status 0 and the
						// mode is MAIN. m_bPushButton2 stays true for the whole edit, and the
						// start button checks it.
						bool	b_remove	= false;		//!< キャラクター除去した時True

						m_bPushButton2	= true;

						// Tapping a selected character removes it. Otherwise the character is
						// appended if fewer than SELECT_MAX are chosen. With [A,B,C], tapping D
						// changes nothing; tapping B leaves [A,C], and the badges renumber to A=1,
						// C=2.
						for( int i = 0; i < m_lstSelectCharacter.Count; i++ )
						{
							if( m_lstSelectCharacter[i] == i_Btn.m_Key )
							{
								m_lstSelectCharacter.RemoveAt( i );
								b_remove	= true;
								CSound.PlaySE(10001);
								break;
							}
						}

						if( !b_remove && (m_lstSelectCharacter.Count < SELECT_MAX) )
						{
							m_lstSelectCharacter.Add( i_Btn.m_Key );
							CSound.PlaySE(10002);

							// In the tutorial, once the selection size equals the number of
							// character cursors, those cursors are removed and one is put on the
							// start button. Tutorial() sees that cursor and advances from STEP_02.
							if( (0 < m_lstTutorial.Count)
								&& (m_lstTutorial.Count == m_lstSelectCharacter.Count) )
							{
								//	残りのカーソル解除
								foreach( CTutorial tutorial in m_lstTutorial )
								{
									tutorial.m_Cursor.Deactivate();
									tutorial.m_Cursor	= null;
								}

								m_lstTutorial.Clear();

								//	探索開始ボタン位置
								CButton	onclick_button			= m_BtnCtr.GetButton( m_strStartBtn );
								// チュートリアルフレームの説明
								CTutorialCursor.FrameDescription frame_description	= CTutorialCursor.FrameDescription.NewDescription( CTutorialCursor.FrameType.Box, new Vector2( 50f, 50f ), Vector2.zero );
								// カーソル発生
								m_TutorialCursor		= CTutorialCursor.Activate(
									onclick_button, CTutorialCursor.Position.Top, null, 0.5f, frame_description
								);

							}
						}

						// Badges, member slots and the start button are refreshed after every
						// edit, including taps that change nothing.
						SetSelectNum();

						StartCoroutine( SetSearchMember() );
						SetExecuteButton();
						m_bPushButton2	= false;
					}
				}
				break;
			}
		}

		/// <summary>
		/// Set while PushButton_ or PushButton2_ is editing the selection. The start button refuses
		/// to run while it is true.
		/// </summary>
		bool	m_bPushButton2	= false;

		//--------------------------------------------------
		//	長押し ボタン処理
		//--------------------------------------------------
		void LongPushButton_( CButton i_Btn )
		{
			// Long presses are refused while tutorial character cursors are shown.
			if( 0 < m_lstTutorial.Count )
			{	return;	}

			CSound.PlaySE(10000);

			List<CEnhancementCharacters.CParameter>	lst_param	= CEnhancementCharacters.GetList();
			for( int i = 0; i < lst_param.Count; i++ )
			{
				CEnhancementCharacters.CParameter	param	= lst_param[i];
				// Matching is by substring in list order: the first entry whose ID occurs anywhere
				// in the key wins.
				if( i_Btn.m_Key.IndexOf( param.m_strID ) != -1 )
				{
					m_strDetailChara	= param.m_strID;
					m_Thumbnail			= param.m_CParam.m_CharacterThumbnail;

					// The detail screen is opened as a sub-mode with that character. DETAIL_WAIT
					// then waits for its scene to appear.
					CHomeMode.AddSubMode( CHomeMode.EMode.CharacterDetail );
					CCharacterDetail.SetCharacter( param.m_CParam );
					m_Mode	= MODE.DETAIL_WAIT;

					return;
				}
			}
		}
	
		/// <summary>
		/// Tap handler for the member slots. It only removes the tapped character and has no add
		/// path. It is registered only when the group is not searching or finished.
		/// </summary>
		void PushButton2_( CButton i_Btn )
		{
			if( m_Mode != MODE.MAIN )
			{	return;	}

			m_bPushButton2	= true;

			for( int i = 0; i < m_lstSelectCharacter.Count; i++ )
			{
				if( m_lstSelectCharacter[i] == i_Btn.m_Key )
				{
					m_lstSelectCharacter.RemoveAt( i );
					CSound.PlaySE(10001);
					break;
				}
			}

			SetExecuteButton();
			SetSelectNum();

			StartCoroutine( SetSearchMember() );

			m_bPushButton2	= false;
		}

		void LongPushButton2_( CButton i_Btn )
		{
			// Member slots reuse the list's long-press handler, so both open the same detail view.
			LongPushButton_( i_Btn );
		}

		//--------------------------------------------------
		//	ドロップアイテム押した時処理
		//--------------------------------------------------
		//	アイテム
		public void _PushDropItem ( CButton i_Btn)
		{
			//-------------------------
			//	アイテム詳細表示
			//-------------------------
			DItemSettingData		item_setting_data	= DItemSetting.GetData( i_Btn.m_Key );

			// The button key is the reward's item ID, set by SetRewardScroll when the slot was
			// registered or reused.
			m_ItemDetail.Open( item_setting_data );
			CSound.PlaySE(10004);
		}

		//--------------------
		//	実行ボタン・探索変更ボタン
		//--------------------
		//	状態によって出す物を変更
		void SetExecuteButton()
		{
			// All three action buttons are hidden first, so a null group leaves none of them
			// visible. Each status then shows exactly one.
			m_BtnCtr.GetButtonObj( m_strStartBtn ).	SetActive( false );
			m_BtnCtr.GetButtonObj( m_strReturnBtn ).SetActive( false );
			m_BtnCtr.GetButtonObj( m_strResultBtn ).SetActive( false );

			SetAttentionText( "" );

			if( m_ActiveSearchGroup != null )
			{
				//	探索開始前
				if( m_ActiveSearchGroup.m_Status == 0 )
				{
					m_BtnCtr.GetButtonObj( m_strStartBtn ).SetActive( true );

					// With status 0 and an empty selection, the start button is shown disabled
					// along with the "no characters" notice.
					if( m_lstSelectCharacter.Count == 0 )
					{
						m_BtnCtr.GetButton( m_strStartBtn ).Interactable( false );
						SetAttentionText( ATTENTION_TEXT_0 );
					}
					else
					{
						m_BtnCtr.GetButton( m_strStartBtn ).Interactable( true );
					}
				}
				//	残り探索可能回数後回し
				else if( m_ActiveSearchGroup.m_Status == 1 )
				{
					m_BtnCtr.GetButtonObj( m_strStartBtn ).SetActive( true );
					m_BtnCtr.GetButton( m_strStartBtn ).Interactable( false );
				}
				//	探索中
				else if( m_ActiveSearchGroup.m_Status == 2 )
				{
					//	専用探索専用
					if( m_ActiveSearchGroup.m_GroupData.m_sScPermit.StartsWith( "available" ) )
					{
						m_BtnCtr.GetButtonObj( m_strReturnBtn ).SetActive( true );
						m_BtnCtr.GetButton( m_strReturnBtn ).Interactable( true );
					}
					//	専用探索専用以外
					else
					{
						m_BtnCtr.GetButtonObj( m_strReturnBtn ).SetActive( true );
						m_BtnCtr.GetButton( m_strReturnBtn ).Interactable( false );
					}
				}
				//	探索完了
				else if( m_ActiveSearchGroup.m_Status == 3 )
				{
					m_BtnCtr.GetButtonObj( m_strResultBtn ).SetActive( true );
					m_BtnCtr.GetButton( m_strResultBtn ).Interactable( true );
				}
			}
		}

		//--------------------
		//	探索先アイコン
		//--------------------
		//	探索先のアイコンを設定
		void SetSearchDestIcon()
		{
			// Does nothing without an active group, so the place icons keep whatever the last call
			// set.
			if( m_ActiveSearchGroup == null )
			{	return;	}

			List<CSearchGroup.CSearch>	lst_search	= m_ActiveSearchGroup.m_lstSearch;

			// 探索先
			int					now_index	= m_ActiveSearchGroup.GetNowLocationIndex();
			for( int i = 0; i < m_lstSelectPlace.Count; i++ )
			{
				SelectPlace	place	= m_lstSelectPlace[i];
				// Places beyond the number of search entries are hidden. With four place widgets
				// and two entries, places 2 and 3 are hidden along with their arrows.
				place.m_Place.DispSw( i < lst_search.Count );
				if( place.m_Place.IsDisp() )
				{
					CSearchGroup.CSearch	search	= lst_search[i];

					// A place is locked unless it is both released and within its count limit.
					// Locking also clears its badge through SetLock.
					place.m_Place.SetLock( !search.m_bReleaseFlag || !search.m_bCntLimFlag );
					if( !place.m_Place.IsLock() )
					{
						place.m_Place.ChangeIcon( search.m_SettingData );
						// Status to badge: 0 shows the plan badge, 1 shows no badge (-1), 2 shows
						// the searching badge and 3 shows the result badge.
						if( search.m_Status == 0 )
						{
							place.m_Place.SetBadge( 0 );
						}
						else if( search.m_Status == 1 )
						{
							place.m_Place.SetBadge( -1 );
						}
						else if( search.m_Status == 2 )
						{
							place.m_Place.SetBadge( 1 );
						}
						else if( search.m_Status == 3 )
						{
							place.m_Place.SetBadge( 2 );
						}
						// Only the place at GetNowLocationIndex plays the selected animation. When
						// no entry matches, that index is 0.
						place.m_Place.AnmSw( i == now_index );
					}

					if( place.m_Arrow != null )
					{
						place.m_Arrow.gameObject.SetActive( true );

						//	探索前のみ
						place.m_Arrow.GetChild(0).gameObject.SetActive( place.m_Place.m_BadgeType == 0 );
					}
				}
				else if( place.m_Arrow != null )
				{
					place.m_Arrow.gameObject.SetActive( false );
				}
			}
		}

		/// <summary>
		/// Fills the information panel from the current search entry. With no group or no matching
		/// entry, it shows the blank panel and returns before the reward scroll is refreshed.
		/// </summary>
		void SetBanner()
		{
			Transform			search_place_t	= m_UI.Find("Set_Search/Content_Left/Information/Base/Search_Place");
			CSearchGroup.CSearch	now_search	= m_ActiveSearchGroup != null ? m_ActiveSearchGroup.GetNowSearchInfo() : null;
			if( now_search != null )
			{
				GameObject	obj_banner			= search_place_t.Find("Image_Place").gameObject;
				// The banner image is shown only when the setting has a non-empty image name;
				// otherwise the "Blank" object takes its place.
				obj_banner.SetActive( (now_search.m_SettingData.m_sBannerImg != null) && (now_search.m_SettingData.m_sBannerImg.Length != 0) );
				if( obj_banner.activeSelf )
				{
					obj_banner.GetComponent<Image>().sprite	= CResource.LoadSpriteCreate( "SearchImages/" + now_search.m_SettingData.m_sBannerImg + ".png", UtDefine.EAssetBundleType.Banner, 0.5f, 0.5f, 1f );
				}
				search_place_t.Find("Blank").gameObject.SetActive( !obj_banner.activeSelf );

				GameObject	obj_text			= search_place_t.Find( "Text_Place" ).gameObject;
				obj_text.SetActive( true );
				obj_text.GetComponent<TextMeshProUGUI>().text	= now_search.m_SettingData.m_sName;

				search_place_t.Find("Time_Required").gameObject.SetActive( true );
				// Before a start (status 0 or 1) the text shows the configured time required.
				// While searching or finished (2 or 3) it shows the live remaining time, and
				// m_tmpTime keeps a reference for RemainTimeUpdate.
				if( now_search.m_Status == 0 || now_search.m_Status == 1 )
				{
					search_place_t.Find("Time_Required/Time_Required").	gameObject.SetActive(true);
					search_place_t.Find("Time_Required/Time_Limit").	gameObject.SetActive(false);
					m_tmpTime	= search_place_t.Find("Time_Required/Text_Time").gameObject.GetComponent<TextMeshProUGUI>();
					m_tmpTime.text	= now_search.m_SettingData.m_sTimeReq;
				}
				else if( now_search.m_Status == 2 || now_search.m_Status == 3 )
				{
					search_place_t.Find("Time_Required/Time_Required").	gameObject.SetActive(false);
					search_place_t.Find("Time_Required/Time_Limit").	gameObject.SetActive(true);
					m_tmpTime	= search_place_t.Find("Time_Required/Text_Time").gameObject.GetComponent<TextMeshProUGUI>();
					RemainTimeUpdate();
				}
			}
			else
			{
				search_place_t.Find("Blank").gameObject.SetActive( true );
				search_place_t.Find("Image_Place").gameObject.SetActive( false );
				search_place_t.Find("Text_Place").gameObject.SetActive( false );
				search_place_t.Find("Time_Required").gameObject.SetActive( false );
				return;
			}

			SetRewardScroll();
		}

		//--------------------
		//	残り時間
		//--------------------
		void RemainTimeUpdate()
		{
			// Runs every MAIN frame and from SetBanner. It returns early when there is no current
			// entry or the entry has not started, so the time text is left unchanged.
			CSearchGroup.CSearch		search_info	= m_ActiveSearchGroup.GetNowSearchInfo();
			if( search_info == null )
			{	return;	}

			if( (search_info.m_Status == 0) || (search_info.m_Status == 1) )
			{
				return; // 表示しない
			}

			// An empty end time is treated as already expired: zeros are shown and time-up is set.
			if( search_info.m_strEndTime == "" )
			{
				m_tmpTime.text	= "00:00:00";
				m_bTimeUp		= true;
				return;
			}

			// The remaining time is end minus server time, and any negative component means the
			// end has passed. With end 12:00:00 and server 11:58:30 it shows "00:01:30"; at
			// 12:00:05 the seconds are -5, so it shows "00:00:00" and sets m_bTimeUp.
			m_RemainTime	= search_info.m_EndTime - CNetworkRequest.serverTime;
			string	str_remain	= (m_RemainTime.Hours < 0) || (m_RemainTime.Minutes < 0) || (m_RemainTime.Seconds < 0)
				? "00:00:00"
				: string.Format( "{0:00}:{1:00}:{2:00}", m_RemainTime.Hours, m_RemainTime.Minutes, m_RemainTime.Seconds );

			m_tmpTime.text	= str_remain;
			m_bTimeUp		= (str_remain == "00:00:00");

		}


		//--------------------------------------------------
		//	報酬スクロール
		//--------------------------------------------------
		//	アイテム入れ替え
		void SetRewardScroll()
		{

			// Reward entries come from the reward group of the current search's setting. IDs that
			// DItemReward does not know are skipped, so slot i holds the i-th known reward.
			List<DItemRewardData>	lst_item_reward		= new List<DItemRewardData>();

			DItemRewardGroupData	group_reward		= DItemRewardGroup.GetData( m_ActiveSearchGroup.GetNowSearchInfo().m_SettingData.m_sRewardGroupID );
			for( int i = 0; i < group_reward.m_Reward.Length; i++ )
			{
				DItemRewardData	item_reward = DItemReward.GetData( group_reward.m_Reward[i].m_sID );
				if( item_reward != null )
				{	lst_item_reward.Add( item_reward );	}
			}

			GameObject	reward_org	= m_RewardContent.GetChild(0).gameObject;

			// The child count is taken before any cloning. Existing slots are reused first and
			// clones of child 0 make up the rest. With 5 slots and 7 rewards, two clones are
			// added; with 3 rewards, slots 3 and 4 are hidden by the final loop.
			int	reward_child_num= m_RewardContent.childCount;
						
			for( int i = 0; i < lst_item_reward.Count; i++ )
			{
				Transform				image_t		= i < reward_child_num
					? m_RewardContent.GetChild(i)
					: GameObject.Instantiate( reward_org, m_RewardContent ).transform;
				image_t.gameObject.SetActive( true );
				image_t.gameObject.GetComponent<Animator>().enabled	= false;

				DItemRewardData reward_data = lst_item_reward[i];

				// Only rewards with a non-empty item ID get their bundle opened and the 160x160
				// item icon applied. Other slots keep their previous art.
				if( reward_data.m_sItemID != "" )
				{
					DItemSettingData setting_data	= DItemSetting.GetData( reward_data.m_sItemID );
					CheckOpenAssetBundle( setting_data.m_sIcon + ".arc" );

					image_t.transform.Find("Image/Img_Icon/Item").gameObject.SetActive( false );

					CIconUtility.ChangeRewardToItem160x160( image_t, setting_data, -1, -1 );
				}

				// The detail handler is registered once per slot; a slot reused for another item
				// takes that item's ID as its key.
				CButton	icon_btn	= m_IconBtnCtr3.GetButton( image_t.transform.Find("Image").gameObject );
				if( icon_btn == null )
				{
					m_IconBtnCtr3.AddButton( reward_data.m_sItemID, image_t.transform.Find("Image").gameObject, _PushDropItem, null, null, null, null, null );
				}
				else
				{
					icon_btn.m_Key	= reward_data.m_sItemID;
				}

			}
			// Slots past the reward count are hidden so they keep no stale items from an earlier
			// search.
			for( int i = lst_item_reward.Count; i < reward_child_num; i++ )
			{
				m_RewardContent.GetChild(i).gameObject.SetActive( false );
			}

		}

		/// <summary>
		/// The running list rebuild, kept so StartSetScrollItem can stop it before starting
		/// another.
		/// </summary>
		IEnumerator	m_HandleCoroutine	= null;

		/// <summary>
		/// Stops any rebuild still in progress so only one SetScrollItem runs at a time. Sort,
		/// filter and the CHARA_LIST step all come through here.
		/// </summary>
		void StartSetScrollItem( bool b_disp_off = true )
		{
			if( m_HandleCoroutine != null )
			{
				StopCoroutine( m_HandleCoroutine );
				m_HandleCoroutine	= null;
			}

			m_HandleCoroutine	= SetScrollItem( b_disp_off );
			StartCoroutine( m_HandleCoroutine );
		}

		/// <summary>
		/// Rebuilds the character list in three passes with a frame between them: it adds missing
		/// rows, reorders the rows to the list's order, then shows or hides each row and fills its
		/// icon.
		/// </summary>
		IEnumerator SetScrollItem( bool b_disp_off )
		{
			List<CEnhancementCharacters.CParameter>	lst_param		= CEnhancementCharacters.GetList();

			int				lst_count	= lst_param.Count;

			//	現在表示しているキャラクター数を取得
			int				current_cnt	= m_CharaContent.childCount-1;

			//	足りない分を追加
			int				create_cnt	= lst_count-current_cnt;
			// Only missing rows are created. With 10 characters and 4 rows, 6 clones are added;
			// when rows already outnumber characters, none are added and the extra rows stay at
			// the end untouched.
			for( int c = 0; c < create_cnt; c++ )
			{
				GameObject	clone	= UnityEngine.Object.Instantiate( m_ObjOrg, m_CharaContent );
				clone.name	= lst_param[c].m_strID;
				clone.SetActive( true );
			}

			yield return null;

			int				child_ix	= 1;
			for( int i = 0; i < lst_count; i++ )
			{
				// Rows are found by name and moved to siblings 1, 2, 3… in list order, so the
				// visual order follows the current sort.
				m_CharaContent.Find( lst_param[i].m_strID ).SetSiblingIndex( child_ix++ );
			}

			yield return null;

			string			str_prefab	= "Icon_Chara_160x160_Var_search.prefab";
			int				idx	= 1;
			for( int i = 0; i < lst_count; i++ )
			{
				CEnhancementCharacters.CParameter	param	= lst_param[i];

				// Visibility is the filter's m_bDisp, further limited to event characters when
				// m_EventAll is EVENT.
				bool	b_active	= param.m_bDisp;
				if( b_active
					&& (m_EventAll == EVENT_ALL.EVENT) )
				{	b_active	= param.m_bEvent;	}

				Transform	character_obj	= m_CharaContent.GetChild( idx++ );
				character_obj.gameObject.SetActive( b_active );
				// Rows that have never been shown get their icon prefab loaded lazily, one per
				// frame, so a long list fills in gradually. Rows that already have an icon are
				// simply refreshed.
				if( character_obj.childCount == 0 )
				{
					if( character_obj.gameObject.activeSelf )
					{
						GameObject	icon_160	= CResource.LoadPrefab(
							str_prefab, character_obj.name,
							character_obj, UtDefine.EAssetBundleType.UI_Common
						);

						SetIcon( param, icon_160 );

						icon_160	= icon_160.transform.parent.gameObject;

						yield return null;
					}
				}
				else
				{
					SetIcon( param, character_obj.GetChild(0).gameObject );
				}
			}

			// Runs after the last icon so textures released by the rebuilt icons can be freed.
			Resources.UnloadUnusedAssets();
		}

		void SetIcon( CEnhancementCharacters.CParameter param, GameObject obj_icon )
		{
			// The icon object is renamed to the character ID. m_IconBtnCtr keys on this name, and
			// the name is also the key PushButton_ receives.
			obj_icon.name	= param.m_strID;

			//	まずはフォントサイズを縮めて対策
			Transform	char_sort_t	= obj_icon.transform.Find( "Object/Text_Sort" );
			TextMeshProUGUI	text_sort	= char_sort_t.gameObject.GetComponent<TextMeshProUGUI>();

			// Lowering the minimum font size lets long sort values shrink to fit the label.
			text_sort.fontSizeMin	= 18;

			CIconUtility.ChangeCharaIcon( obj_icon.transform, param.m_CParam, false, false );
			CIconUtility.SetSortModeText( obj_icon.transform, m_SortMode, param.m_CParam );
			// Official members show a "searching" label while locked in a search. Other characters
			// are greyed, marked as limited, lose their animation and get only a long-press
			// handler, so they cannot be selected.
			if( param.m_CParam.m_bOfficialMember )
			{
				GameObject	search_state_text_obj	= obj_icon.transform.Find( "Object/Text_Status_Select" ).gameObject;
				search_state_text_obj.SetActive( param.m_bSearching );
				if( search_state_text_obj.activeSelf )
				{
					search_state_text_obj.GetComponent<TextMeshProUGUI>().text	= "探索中";
				}
			}
			else
			{
				//	Limited表示
				obj_icon.transform.Find( "Object/Text_Limited_Chara"	).gameObject.SetActive( true );
				obj_icon.transform.Find( "Object/Icon_Limited"			).gameObject.SetActive( true );

				//	アニメーション切る
				obj_icon.GetComponent<Animator>().enabled	= false;

				Transform	parent_t		= obj_icon.transform.Find( "Object" );
				string[]	arr_graph_name	=
				{
					"Base",
					"Icon_Thumbnail",
					"Frame",
					"Icon_Limit",
					"Icon_Rare",
					"Icon_Type",
				};

				foreach( string str_name in arr_graph_name )
				{
					parent_t.Find( str_name ).gameObject.GetComponent<Image>().color		= Color.gray;
				}
			}

			obj_icon.transform.Find( "Object/Badge_Select_Num" ).gameObject.SetActive( false );
			// The selection badge appears only while the group is in status 0, numbered by the
			// character's position in m_lstSelectCharacter.
			if( (m_ActiveSearchGroup != null) && (m_ActiveSearchGroup.m_Status == 0) )
			{
				for ( int i = 0 ; i < m_lstSelectCharacter.Count ; i++ )
				{
					if ( m_lstSelectCharacter[i] == param.m_strID )
					{
						obj_icon.transform.Find( "Object/Badge_Select_Num" ).gameObject.SetActive( true );
						obj_icon.transform.Find( "Object/Badge_Select_Num/Text_Num" )	.gameObject.GetComponent<TextMeshProUGUI>().text = (1 + i).ToString();
					}
				}
			}

			//--------------------
			//	ボタン追加
			//--------------------
			if( m_IconBtnCtr.GetButton( obj_icon.name ) == null )
			{
				obj_icon.GetComponent<UnityEngine.UI.Button>().transition	= Selectable.Transition.Animation;

				if( param.m_CParam.m_bOfficialMember )
				{
					m_IconBtnCtr.AddButton( obj_icon.name, obj_icon, PushButton_, null, null, null, LongPushButton_, null );
				}
				else
				{
					m_IconBtnCtr.AddButton( obj_icon.name, obj_icon, null, null, null, null, LongPushButton_, null );
				}
			}
		}

		// キャラ選別 番号表記
		void SetSelectNum()
		{

			// All badges are cleared first, then numbered again only for status 0. Rows without an
			// icon are skipped, and SetIcon badges them when their icon is created.
			foreach( Transform child_t in m_CharaContent )
			{
				if( 0 < child_t.childCount )
				{
					child_t.GetChild(0    ).Find("Object/Badge_Select_Num")		.gameObject.SetActive( false );
				}
			}

			if( (m_ActiveSearchGroup == null) || (m_ActiveSearchGroup.m_Status != 0) )
			{	return;	}

			for( int i = 0; i < m_lstSelectCharacter.Count; i++ )
			{
				string	str_id	= m_lstSelectCharacter[i];
				foreach( Transform child_t in m_CharaContent )
				{
					if( child_t.name == str_id )
					{
						if( child_t.childCount == 0 )
						{	break;	}

						Transform	icon_t	= child_t.GetChild(0);
						icon_t	.Find       ("Object/Badge_Select_Num")		.gameObject.SetActive( true );
						icon_t	.Find("Object/Badge_Select_Num/Text_Num")	.gameObject.GetComponent<TextMeshProUGUI>().text = (1 + i).ToString();
						break;
					}
				}
			}
		}

		/// <summary>
		/// Fills the member slots from the running or finished search's characters, or else from
		/// the current selection. Slot buttons are registered again from scratch on every run.
		/// </summary>
		IEnumerator SetSearchMember()
		{
			m_IconBtnCtr2.	DelButtonAll();

			Transform	content_t	= m_UI.Find( "Set_Search/Content_Right/Search_Member/Base" );

			//	探索先が無ければ全部非表示
			if( m_ActiveSearchGroup == null )
			{
				// Without a group, every slot icon is hidden straight away. The coroutine then
				// keeps yielding until a group exists.
				foreach( Transform child_t in content_t )
				{
					child_t.GetChild(1).gameObject.SetActive( false );
				}
			}

			//	一フレーム待たないと上手く反映されない状態…
			for( int i = 0; i < 1; i++ )
			{	yield return null;	}

			while( m_ActiveSearchGroup == null )
			{	yield return null;	}

			CSearchGroup.CSearch	search	= m_ActiveSearchGroup.GetNowSearchInfo();
			
			// During and after a search the slots show that search's party and accept only long
			// presses. Otherwise they show the selection and a tap removes the character.
			bool	b_searching		= (search != null) && ((search.m_Status == 2) || (search.m_Status == 3));	//	探索中フラグ:探索中と探索完了の時True

			List<string>			lst_id			= b_searching
				? search.m_lstCharacterID
				: m_lstSelectCharacter;

			//------------------------------
			//	キャラクター表示
			//------------------------------
			for( int i = 0; i < content_t.childCount; i++ )
			{
				Transform	icon_t	= content_t.GetChild(i).GetChild(1);

				// Slot i shows the i-th ID. With two IDs and three slots, the third slot's icon is
				// hidden.
				bool		b_disp	= (i < lst_id.Count);
				icon_t.gameObject.SetActive( b_disp );

				if( icon_t.gameObject.activeSelf )
				{
					CEnhancementCharacters.CParameter param	= CEnhancementCharacters.GetParam( lst_id[i] );

					icon_t.name	= param.m_strID;

					SetMember( param, icon_t );

					if( m_IconBtnCtr2.GetButton( icon_t.name ) == null )
					{
						UnityEngine.UI.Button	button_com	= icon_t.gameObject.GetComponent<UnityEngine.UI.Button>();
						button_com.enabled						= true;

						button_com.transition	= Selectable.Transition.Animation;

						if( b_searching )
						{
							m_IconBtnCtr2.AddButton( icon_t.name, icon_t.gameObject, null, null, null, null, LongPushButton2_, null );
						}
						else
						{
							m_IconBtnCtr2.AddButton( icon_t.name, icon_t.gameObject, PushButton2_, null, null, null, LongPushButton2_, null );
						}
					}

					// One slot is filled per frame.
					yield return null;
				}
			}
		}

		/// <summary>
		/// Redraws only the member slot whose icon is named after this character, if any. DETAIL
		/// uses it to refresh art after the detail screen.
		/// </summary>
		void SetMember( CEnhancementCharacters.CParameter param )
		{
			Transform	content_t	= m_UI.Find( "Set_Search/Content_Right/Search_Member/Base" );
			for( int i = 0; i < content_t.childCount; i++ )
			{
				Transform	icon_t	= content_t.GetChild(i).GetChild(1);
				if( icon_t.name == param.m_strID )
				{
					SetMember( param, icon_t );
					break;
				}
			}
		}

		void SetMember( CEnhancementCharacters.CParameter param, Transform icon_t )
		{
			// Shares the icon and sort-text helpers with the list, so slots display the current
			// sort value.
			CIconUtility.ChangeCharaIcon( icon_t, param.m_CParam, false, false );
			CIconUtility.SetSortModeText( icon_t, m_SortMode, param.m_CParam );
		}

		void SetAttentionText( string str_msg )
		{
			GameObject	obj	= m_UI.Find( "Set_Search/Content_Left/Information/Base/Text_Attention" ).gameObject;
			// An empty message hides the notice. Any other text shows it and sets the label.
			obj.SetActive( str_msg != "" );
			if( obj.activeSelf )
			{
				m_UI.Find( "Set_Search/Content_Left/Information/Base/Text_Attention" ).gameObject.GetComponent<TextMeshProUGUI>().text	= str_msg;
			}
		}

		//----------------------------------------------------------------------
		//	演出
		//----------------------------------------------------------------------
		//	演出用簡易メニューUI設定
		void SetResultUI()
		{
			// Creates the production/result object under the main SafeArea with its status-up and
			// closeness-up panels, all starting hidden. CSearchProduction and CSearchResult are
			// attached to the same object, so DelResultUI removes both at once.
			Transform	safe_area	= m_Canvas.Find("SafeArea");

			List<GameObject>	lst_object_search_act	= new List<GameObject>();
			lst_object_search_act.Add( CResource.LoadPrefab( "Object_Search_Act.prefab", "Object_Search_Act", safe_area, UtDefine.EAssetBundleType.UI_Search ) );
			lst_object_search_act.Add( lst_object_search_act[0].transform.Find("StatusUp_Var_Search").gameObject );
			lst_object_search_act.Add( lst_object_search_act[0].transform.Find("ClosenessUp_Var_Search").gameObject );

			foreach( GameObject object_search_act in lst_object_search_act )
			{
				object_search_act.SetActive( false );
			}

			m_ObjectSearchActAnm	= new CAnimation( lst_object_search_act[0].GetComponent<Animator>(), false );

			// Indices 0-2, 3-5, 6-8 and 9-11 are the in, stay and out clips of the search act,
			// result, status-up and closeness-up animations.
			m_ObjectSearchActAnm.SetIndex(   0,	"sea_object_search_act_in"			);
			m_ObjectSearchActAnm.SetIndex(   1,	"sea_object_search_act_stay"		);
			m_ObjectSearchActAnm.SetIndex(   2,	"sea_object_search_act_out"			);
			m_ObjectSearchActAnm.SetIndex(   3,	"sea_object_result_in"				);
			m_ObjectSearchActAnm.SetIndex(   4,	"sea_object_result_stay"			);
			m_ObjectSearchActAnm.SetIndex(   5,	"sea_object_result_out"				);
			m_ObjectSearchActAnm.SetIndex(   6,	"sea_object_status_up_in"			);
			m_ObjectSearchActAnm.SetIndex(   7,	"sea_object_status_up_stay"			);
			m_ObjectSearchActAnm.SetIndex(   8,	"sea_object_status_up_out"			);
			m_ObjectSearchActAnm.SetIndex(   9,	"sea_object_closeness_up_in"		);
			m_ObjectSearchActAnm.SetIndex(  10,	"sea_object_closeness_up_stay"		);
			m_ObjectSearchActAnm.SetIndex(  11,	"sea_object_closeness_up_out"		);

			m_Production	= lst_object_search_act[0].AddComponent<CSearchProduction>();
			m_Production.Init( m_Canvas );

			m_SearchResult	= lst_object_search_act[0].AddComponent<CSearchResult>();
			m_SearchResult.Init( m_Canvas, lst_object_search_act[1], lst_object_search_act[2] );

		}

		//	簡易メニュー破棄
		void DelResultUI()
		{
			// Finds the object by name under the main SafeArea and destroys it, together with the
			// components SetResultUI attached.
			UnityEngine.Object.Destroy( m_Canvas.Find("SafeArea").Find("Object_Search_Act").gameObject );
		}

		/// <summary>
		/// Called every MAIN frame to advance the tutorial steps described at m_Tutorial.
		/// </summary>
		void Tutorial()
		{
			switch( m_Tutorial )
			{
			case	TUTORIAL.STEP_02:
				{
					if( m_TutorialCursor != null )
					{
						// STEP_02 waits for the start-button cursor that appears once the tutorial
						// picks are complete.
						m_Tutorial	= TUTORIAL.STEP_03;
					}
				}
				break;

			case	TUTORIAL.STEP_03:
				{
					m_Tutorial	= TUTORIAL.STEP_04;
				}
				break;

			case	TUTORIAL.STEP_04:
				{
					// Once the cursor has been cleared by the start tap or START_RES, the second
					// tutorial scene plays and the tutorial is marked finished.
					if( m_TutorialCursor == null )
					{
						StartCoroutine( PlayTutorialAdv( "tutorial_1502" ) );
						m_Tutorial	= TUTORIAL.STEP_END;
					}
				}
				break;
			}
		}

		IEnumerator PlayTutorialAdv( string str_id )
		{
			// A "Tutorial" scene task is added, the ADV is started, and this waits until the "Adv"
			// scene is gone before removing the task and raising the completion flag.
			m_bTutorialAdvEnd		= false;
			SelbeDex.CScene.AddTask( "Tutorial", null, false );
			CAdv.SceneSettingTutorial( 2102, str_id );
			yield return new WaitWhile( () => SelbeDex.CScene.IsExist( "Adv" ) );
			SelbeDex.CScene.Del( "Tutorial" );
			m_bTutorialAdvEnd	= true;
		}

		//--------------------
		//	ソートダイアログ終了時処理
		//--------------------
		void OnEndSortDialog_( CSortDialog.Method method )
		{
			// Nothing happens when the same method is chosen again. A change re-sorts, re-filters,
			// saves the mode with the current order and rebuilds the list.
			if( m_SortMode != method )
			{
				m_SortMode	= method;

				CEnhancementCharacters.Sort( m_SortMode, m_Order );
				CEnhancementCharacters.Filter( m_FilterRarity, m_FilterCharaType, m_FilterParam, m_FilterAtkCat, m_OpusCategory );
				//	ソートをアカウント毎に保存する
				CUserSortMode.Save( m_SortUsage, m_SortMode, m_Order );
				StartSetScrollItem();
			}
		}

		//--------------------
		//	フィルターダイアログ終了時処理
		//--------------------
		void OnEndFilterDialog_( CFilterDialog.RarityFlag rarity, CFriendFilter.FilterType characterType, CFilterDialog.ParameterFlag parameter, CFilterDialog.AttackCategoryFlag attack_category, HashSet<string> opus_category, CFilterDialog.FragmentReleaseFlag r, CFilterDialog.FragmentTypeFlag t )
		{
			// The dialog's choices are stored, applied and saved for CHARACTER_SEARCH. The
			// fragment arguments are ignored and saved as NONE.
			m_FilterRarity		= rarity;
			m_FilterCharaType	= characterType;
			m_FilterParam		= parameter;
			m_FilterAtkCat		= attack_category;
			m_OpusCategory		= opus_category;

			CEnhancementCharacters.Filter( m_FilterRarity, m_FilterCharaType, m_FilterParam, m_FilterAtkCat, m_OpusCategory );
			CUserFilterMode.Save( CFilterDialog.TYPE.CHARACTER_SEARCH, m_FilterRarity, m_FilterCharaType, m_FilterParam, m_FilterAtkCat, m_OpusCategory, CFilterDialog.FragmentReleaseFlag.NONE, CFilterDialog.FragmentTypeFlag.NONE );
			StartSetScrollItem();
		}

		//==================================================
		//	API
		//==================================================
		//--------------------------------------------------
		//	API受信データ初期化
		//--------------------------------------------------
		public static void		ClearAPIResponse()
		{
			// Empties all five static response lists. Start calls it so data from an earlier visit
			// is not shown before the new list arrives.
			m_lstSearchGroup.		Clear();
			m_lstReward.			Clear();
			m_lstUsedItem.			Clear();
			m_lstCharacterBefore.	Clear();
			m_lstCharacterAfter.	Clear();
		}

		//--------------------------------------------------
		//	API受信データ共通部分取得
		//--------------------------------------------------
		//	探索一覧・探索開始共通
		public static void	SetListResponse( JsonNode i_Json )
		{
			// Replaces the group list with the "search_group" array and syncs CNowTime to the
			// server time. The start, receive and shorten parsers all call it first.
			m_lstSearchGroup.Clear();
			int				json_cnt	= CJsonNodeCtr.GetListCount( i_Json, "search_group" );
			JsonNode		search_group = i_Json["search_group"];
			for( int i = 0; i < json_cnt; i++ )
			{
				m_lstSearchGroup.Add( new CSearchGroup( search_group[i] ) );
			}

			CNowTime.Set( CNetworkRequest.serverTime );
		}

		//--------------------------------------------------
		//	探索開始
		//--------------------------------------------------
		//	API受信データ取得
		public static void	SetStartResponse( JsonNode i_Json )
		{
			// The start response carries the same group structure as the list response and nothing
			// more is read.
			SetListResponse( i_Json );
		}
		
		//--------------------------------------------------
		//	結果受取
		//--------------------------------------------------
		//	API受信データ取得
		public static void	SetReceiveResponse( JsonNode i_Json )
		{
			// Parses the group list, then the rewards and the before/after character data.
			SetListResponse( i_Json );

			m_lstReward.	Clear();

			int				json_cnt	= CJsonNodeCtr.GetListCount( i_Json, "item" );
			JsonNode		item_json	= i_Json["item"];
			for( int i = 0; i < json_cnt; i++ )
			{
				CItem	reward		= new CItem( item_json[i] );
				m_lstReward.Add( reward );

				//------------------------------
				//	所持アイテムに報酬を加算
				//------------------------------
				DItemRewardData	dreward_data	= DItemReward.GetData( reward.m_strID );
				// Each reward is looked up as reward data to find its item ID. Rewards without one
				// only go into m_lstReward.
				if( (dreward_data != null) && (dreward_data.m_sItemID != "") )
				{
					CPossessionItem	posession	= CGameWork.m_PossessionItems.Find( ( CPossessionItem a ) => { return a.m_Data.m_sID== dreward_data.m_sItemID; } );

					// An owned item has the reward added to its count, capped at its category
					// limit. With count 95, reward 10 and a limit of 99, the count becomes 99.
					if( posession != null )
					{
						posession.m_Count	+= reward.m_Number;

						long	limit_count	= DItemDefine.GetLimit( posession.m_Data.m_sCategorySelect );
						if( limit_count < posession.m_Count )
						{	posession.m_Count	= limit_count;	}
					}
					else
					{
						DItemSettingData item_setting_data	= DItemSetting.GetData( dreward_data.m_sItemID );
						long	limit_count	= DItemDefine.GetLimit( item_setting_data.m_sCategorySelect );
											
						// For an item not yet owned, category prefix "op" adds to coins and "fp"
						// adds to friend points, both capped at the category limit. Any other
						// category adds a new possession with the reward amount and no cap.
						if( item_setting_data.m_sCategorySelect.StartsWith( "op" ) )
						{
							CGameWork.m_PlayerData.m_Coins	+= reward.m_Number;
							if( limit_count < CGameWork.m_PlayerData.m_Coins )
							{	CGameWork.m_PlayerData.m_Coins	= limit_count;	}
						}
						else if( item_setting_data.m_sCategorySelect.StartsWith( "fp" ) )
						{
							CGameWork.m_PlayerData.m_FriendPoints	+= reward.m_Number;
							if( limit_count < CGameWork.m_PlayerData.m_FriendPoints )
							{	CGameWork.m_PlayerData.m_FriendPoints	= limit_count;	}
						}
						else
						{
							CGameWork.m_PossessionItems.Add( new CPossessionItem(){ m_Data = item_setting_data, m_Count = reward.m_Number } );
						}
					}
				}
			}

			//	キャラクター
			m_lstCharacterBefore.	Clear();
			// Both character lists are cleared and refilled together so their indices stay
			// aligned.
			m_lstCharacterAfter.	Clear();

			int				char_json_cnt	= CJsonNodeCtr.GetListCount( i_Json, "characters" );
			JsonNode		char_json		= i_Json["characters"];
			for( int i = 0; i < char_json_cnt; i++ )
			{
				JsonNode	ch_node	= char_json[i];
				m_lstCharacterBefore.	Add( new CCharacters.CParameter( ch_node["before"]	) );
				m_lstCharacterAfter.	Add( new CCharacters.CParameter( ch_node["after"]	) );

				//	アップデート必須			
				CCharacters.UpdateParameter(
					m_lstCharacterAfter[ m_lstCharacterAfter.Count-1 ]
				);
			}

		}
		
		//--------------------------------------------------
		//	待機短縮
		//--------------------------------------------------
		//	API受信データ取得
		public static void	SetShortenResponse( JsonNode i_Json )
		{
			// Parses the group list and then the tickets consumed by the shortening.
			SetListResponse( i_Json );

			m_lstUsedItem.	Clear();

			int				json_cnt	= CJsonNodeCtr.GetListCount( i_Json, "ticket" );
			JsonNode		ticket_json	= i_Json["ticket"];
			for( int i = 0; i < json_cnt; i++ )
			{
				m_lstUsedItem.Add( new CItem( ticket_json[i] ) );
			}

			//	ゲーム石だけ更新の場合
			if( m_lstUsedItem.Count == 0 )
			{
				// With no tickets in the response, the three stone balances are replaced from the
				// "stone" node and the method stops.
				JsonNode	stone	= i_Json["stone"];
				CGameWork.m_PlayerData.m_PaidStones		= stone["paid_stones"			].GetInt();
				CGameWork.m_PlayerData.m_ExtraStones	= stone["free_stones"	].GetInt();
				CGameWork.m_PlayerData.m_GameStones		= stone["common_stones"			].GetInt();
				return;
			}

			// Ticket counts are set to the returned numbers rather than reduced. Tickets the
			// player does not already hold are ignored.
			foreach( CItem item in m_lstUsedItem )
			{
				CPossessionItem	posession		= CGameWork.m_PossessionItems.Find( ( CPossessionItem a ) => { return a.m_Data.m_sID == item.m_strID; } );
				if( posession != null )
				{
					posession.m_Count	= item.m_Number;
				}
			}
		}

		//--------------------
		//	ノーマルタブの探索グループ
		//--------------------
		public CSearchGroup	GetSearchGroupNormal()
		{
			// Returns the first group whose type starts with "regular", or null when none exists.
			foreach( CSearchGroup group in m_lstSearchGroup )
			{
				if( group.IsNormal() )
				{
					return group;
				}
			}
			return null;
		}

		//--------------------
		//	イベントタブの探索グループ
		//--------------------
		public CSearchGroup	GetSearchGroupEvent()
		{
			// Returns the first group whose type starts with "event", or null when none exists.
			foreach( CSearchGroup group in m_lstSearchGroup )
			{
				if( group.IsEvent() )
				{
					return group;
				}
			}
			return null;
		}

		//
		//	完了した探索があるか
		//
		public static bool	IsComplete()
		{
			// True as soon as any group has status 3. Ongoing searches whose time has passed do
			// not count here, unlike CheckComplete.
			foreach( CSearchGroup group in m_lstSearchGroup )
			{
				if( group.m_Status == 3 )
				{
					return true;
				}
			}

			return false;
		}

		//
		//	完了した探索があるか　チェック・フッター更新
		//
		public static void	CheckComplete()
		{
			// Flags an update when any group is finished, or when a searching group has a
			// searching entry whose end time is at or before the server time. Either case lights
			// the search icon in the footer.
			bool	b_update	= false;
			foreach( CSearchGroup group in m_lstSearchGroup )
			{
				if( group.m_Status == 3 )
				{
					b_update	= true;
					break;
				}
				else if( group.m_Status == 2 )
				{
					foreach( CSearchGroup.CSearch search in group.m_lstSearch )
					{
						if( search.m_Status == 2 )
						{
							if( 0 >= (search.m_EndTime - CNetworkRequest.serverTime).TotalSeconds )
							{
								b_update	= true;
								break;
							}
						}
					}
				}
			}

			if( b_update )
			{	CHome.SetFooterAccIcon( CHome.EFooterType.Search );	}
		}

		//----------------------------------------------------------------------
		//	クラス
		//----------------------------------------------------------------------
		//	場所
		public class CPlace
		{
			Transform						m_UI;
			Transform						m_Icon;
			Transform						m_Lock;
			Animator						m_AnmIcon;

			/// <summary>
			/// Mirrors which badge is visible: 0 plan, 1 searching, 2 result, -1 none.
			/// SetSearchDestIcon reads it to decide whether the arrow's child is shown.
			/// </summary>
			public int						m_BadgeType		= -1;

			bool							m_bLock			= false;

			public bool						IsLock()		{	return m_bLock;	}

			/// <summary>
			/// Badge objects in index order plan, searching, result. The SetBadge* methods switch
			/// them by that index.
			/// </summary>
			List<GameObject>				m_lstBadge		= new List<GameObject>();

			//	コンストラクタ
			public CPlace( Transform place_t )
			{
				m_UI		= place_t;
				m_Icon		= m_UI.Find("Icon");
				// The Button components on the icon and the lock are disabled, so places react to
				// no taps.
				m_Icon.gameObject.GetComponent<UnityEngine.UI.Button>().enabled	= false;

				m_Lock		= m_UI.Find("Lock");
				m_Lock.gameObject.GetComponent<UnityEngine.UI.Button>().enabled	= false;

				m_lstBadge.Add( m_UI.Find( "Badge_Search_Plan" ).gameObject );
				m_lstBadge.Add( m_UI.Find( "Badge_Searching" ).gameObject );
				m_lstBadge.Add( m_UI.Find( "Badge_Result" ).gameObject );

				m_AnmIcon	= m_Icon.gameObject.GetComponent<Animator>();
				// The icon animator stays off until AnmSw turns it on for the current place.
				m_AnmIcon.enabled	= false;
				
				m_bLock		= false;
				m_BadgeType	= -1;
				// A new place starts hidden with no badge and no lock.
				DispSw(false);
			}

			//	アイコン切替
			public void	ChangeIcon( DSearchSettingData data )
			{
				// The icon name is built from the last three characters of the banner image name;
				// a banner named "area_007" gives "search_icon_007". Its "_eff" and "_base"
				// sprites are then loaded from the banner bundle.
				string	str_icon	= "search_icon_" + data.m_sBannerImg.Substring( data.m_sBannerImg.Length - 3 );

				m_Icon.Find("Icon_Eff_Disable").gameObject.GetComponent<Image>().sprite	= CResource.LoadSpriteCreate( "SearchImages/"+str_icon+"_eff.png", UtDefine.EAssetBundleType.Banner, 0.5f, 0.5f, 1f );
				m_Icon.Find("Icon_Eff").gameObject.GetComponent<Image>().sprite	= CResource.LoadSpriteCreate( "SearchImages/"+str_icon+"_eff.png", UtDefine.EAssetBundleType.Banner, 0.5f, 0.5f, 1f );
				m_Icon.Find("Icon_Base").gameObject.GetComponent<Image>().sprite	= CResource.LoadSpriteCreate( "SearchImages/"+str_icon+"_base.png", UtDefine.EAssetBundleType.Banner, 0.5f, 0.5f, 1f );
				m_Icon.Find("Add_Eff").gameObject.GetComponent<Image>().sprite		= CResource.LoadSpriteCreate( "SearchImages/"+str_icon+"_base.png", UtDefine.EAssetBundleType.Banner, 0.5f, 0.5f, 1f );
			}

			//	ロック設定
			public void	SetLock( bool b_lock )
			{
				// Locking shows the lock art greyed with its animator off, hides the icon and
				// clears the badges. Unlocking restores white and re-enables the lock animator.
				m_bLock	= b_lock;

				m_Lock.gameObject.SetActive( m_bLock );
				m_Icon.gameObject.SetActive( !m_bLock );

				if( m_bLock )
				{
					m_Lock.gameObject.GetComponent<Animator>().enabled	= false;
					m_Lock.transform.Find( "Icon_Base" ).gameObject.GetComponent<Image>().color	= new Color(0.5f,0.5f,0.5f,1f);
					SetBadge( -1 );
				}
				else
				{
					m_Lock.gameObject.GetComponent<Animator>().enabled	= true;
					m_Lock.transform.Find( "Icon_Base" ).gameObject.GetComponent<Image>().color	= Color.white;
				}
			}

			//	バッジ設定
			public void	SetBadgePlan()
			{
				// Each SetBadge* variant also unlocks the place, so showing any badge always shows
				// the icon.
				m_BadgeType	= 0;
				SetLock( false );
				m_lstBadge[0]	.SetActive(true);
				m_lstBadge[1]	.SetActive(false);
				m_lstBadge[2]	.SetActive(false);
			}

			public void	SetBadgeSearching()
			{
				m_BadgeType	= 1;
				SetLock( false );
				m_lstBadge[0]	.SetActive(false);
				m_lstBadge[1]	.SetActive(true);
				m_lstBadge[2]	.SetActive(false);
			}

			public void	SetBadgeResult()
			{
				m_BadgeType	= 2;
				SetLock( false );
				m_lstBadge[0]	.SetActive(false);
				m_lstBadge[1]	.SetActive(false);
				m_lstBadge[2]	.SetActive(true);
			}

			/// <summary>
			/// Values 0, 1 and 2 pick a badge. Any other value hides all three and records -1.
			/// </summary>
			public void	SetBadge( int type )
			{
				if( type == 0 ){	SetBadgePlan();	}
				else if( type == 1){	SetBadgeSearching();	}
				else if( type == 2){	SetBadgeResult();	}
				else
				{
					m_lstBadge[0]	.SetActive(false);
					m_lstBadge[1]	.SetActive(false);
					m_lstBadge[2]	.SetActive(false);

					m_BadgeType	= -1;
				}
				
			}

			public void	AnmSw( bool b_sw )
			{
				// The effect image and animator follow the switch. "Selected" is triggered only
				// when turning on.
				m_Icon.Find("Icon_Eff").gameObject.GetComponent<Image>().enabled	= b_sw;
				m_AnmIcon.enabled	= b_sw;
				if( b_sw ){	m_AnmIcon.SetTrigger( "Selected" );	}
			}

			public void	DispSw( bool b_sw )
			{
				m_UI.gameObject.SetActive( b_sw );
			}

			public bool IsDisp()
			{
				// Reports the place object's own active flag, which DispSw sets.
				return m_UI.gameObject.activeSelf;
			}
		};

		//	グループ
		public class CSearchGroup
		{
			public string				m_strSearchGroupID;
			/// <summary>
			/// Group status: 0 before start, 1 not startable, 2 searching, 3 finished, as
			/// SetExecuteButton uses it.
			/// </summary>
			public int					m_Status;
			public DSearchGroupData		m_GroupData;
			public List<CSearch>		m_lstSearch		= new List<CSearch>();

			public CSearchGroup( JsonNode i_Json )
			{
				m_strSearchGroupID	= i_Json["id"].GetString();
				m_Status			= i_Json["status"].GetInt();
				// Master data for the group; IsNormal, IsEvent and the return button's permit
				// check all read it.
				m_GroupData			= DSearchGroup.GetData( m_strSearchGroupID );

				int				json_cnt		= CJsonNodeCtr.GetListCount( i_Json, "search" );
				JsonNode		search_child	= i_Json["search"];
				for( int i = 0; i < json_cnt; i++ )
				{
					m_lstSearch.Add( new CSearch( search_child[i] ) );
				}
			}

			//	ノーマル判定
			public bool IsNormal()
			{
				return m_GroupData.m_sGroupType.StartsWith( "regular" );
			}

			//	イベント判定
			public bool IsEvent()
			{
				return m_GroupData.m_sGroupType.StartsWith( "event" );
			}

			//	現在の探索場所
			public int GetNowLocationIndex()
			{
				// Returns the first entry whose status equals the group's status, for statuses 0,
				// 2 and 3. With group status 2 and entries [3,2,0] it returns 1. Group status 1,
				// or no match, gives 0.
				for( int i = 0; i < m_lstSearch.Count; i++ )
				{
					CSearch	search	= m_lstSearch[i];
					if( ( (m_Status == 0) && (search.m_Status == 0) )
						|| ( (m_Status == 2) && (search.m_Status == 2) )
						|| ( (m_Status == 3) && (search.m_Status == 3) ) )
					{	return i;	}
				}
				return 0;
			}
			//	現在の探索場所
			public CSearch GetNowSearchInfo()
			{
				// Uses the same matching rule as GetNowLocationIndex but returns null instead of
				// 0. Callers guarding on null therefore skip groups in status 1.
				for( int i = 0; i < m_lstSearch.Count; i++ )
				{
					CSearch	search	= m_lstSearch[i];
					if( ( (m_Status == 0) && (search.m_Status == 0) )
						|| ( (m_Status == 2) && (search.m_Status == 2) )
						|| ( (m_Status == 3) && (search.m_Status == 3) ) )
					{	return search;	}
				}
				return null;
			}

			//	探索場所
			public class CSearch
			{
				public string				m_strSearchID;
				public int					m_Status;
				public string				m_strEndTime;
				public bool					m_bReleaseFlag;
				public bool					m_bCntLimFlag;

				public DateTime				m_EndTime;
				/// <summary>
				/// The two lists are filled together and stay index-aligned. Each possession ID
				/// from "character_pids" is mapped to its character ID through
				/// CCharacters.Get_ByPossID.
				/// </summary>
				public List<string>			m_lstCharacterPossessionID		= new List<string>();
				public List<string>			m_lstCharacterID				= new List<string>();
				public DSearchSettingData	m_SettingData;

				public CSearch( JsonNode i_Json )
				{
					m_strSearchID		= i_Json["id"].GetString();
					m_Status			= i_Json["status"].GetInt();
					m_strEndTime		= i_Json["end_time"].GetString();
					m_bReleaseFlag		= i_Json["release_flag"].GetBool();
					m_bCntLimFlag		= i_Json["cnt_lim_flag"].GetBool();

					int				json_cnt	= CJsonNodeCtr.GetListCount( i_Json, "character_pids" );
					JsonNode		ch_child	= i_Json["character_pids"];
					for( int i = 0; i < json_cnt; i++ )
					{
						string	str_id	= ch_child[i].GetString();
						m_lstCharacterPossessionID	.Add( str_id );
						m_lstCharacterID			.Add( CCharacters.Get_ByPossID( str_id ).m_strID );
					}

					// The end time stays DateTime.MinValue when the string is empty or
					// CTime.TryGetDate does not fill it. RemainTimeUpdate checks the string, not
					// this value, for the empty case.
					m_EndTime	= DateTime.MinValue;
					if( m_strEndTime != "" )
					{	CTime.TryGetDate( m_strEndTime, out m_EndTime );	}

					// Setting data looked up by search ID. It supplies the banner, name, time
					// required and reward group shown for this entry.
					m_SettingData		= DSearchSetting.GetData( m_strSearchID );
				}
			}

		}

		//	探索アイテム
		public class CItem
		{
			public string		m_strID;
			public int			m_Number;

			/// <summary>
			/// Reads "id" and "number" from one element of the "item" or "ticket" array.
			/// </summary>
			public CItem( JsonNode i_Json )
			{
				m_strID		= i_Json["id"].GetString();
				m_Number	= i_Json["number"].GetInt();
			}
		}
	}
}
