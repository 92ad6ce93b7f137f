/*
 * Drives a scrollable character-icon list that serves browsing, enhancement, game-setting and
 * party-setting screens, as a small state machine stepped in Update. Init caches the UI roots,
 * turns the first Content child into a blank slot template and derives the enhancement sub-type
 * from the current home mode. Start wires the header buttons, moves the sort, filter and title
 * dialogs onto the "Canvas_Dialog" canvas, loads the saved sort and filter settings, and enters
 * SETTING0. When no network request is in flight, SETTING0 sorts and filters the shared
 * CEnhancementCharacters list and starts a coroutine that rebuilds the icons in list order; SELECT
 * then polls both button controllers. Button callbacks set m_Result and switch to END for the
 * owner to read through GetResult.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using Obdanor;
using Obdanor.Feature;
using Galvarex.Game;
using Galvarex.MD;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using SelbeDex;
using System;
using Galvarex.Network;

namespace Galvarex.Home
{
	/// <summary>
	/// Start reads m_RootUI and m_Type, so Init must run before Unity calls Start on this
	/// component.
	/// </summary>
	public class CCharacterList : MonoBehaviour
	{
		//-------------------------------------------------------
		public enum TYPE
		{
			/// <summary>
			/// Chosen in Init; decides which sort and filter usage Start picks and what an icon tap
			/// does in _PushButton.
			/// </summary>
			C_BROWSING		,
			C_ENHANCE		,
			C_GAME_SETTING	,
			C_PARTY_SETTING	,
		};
		private TYPE			m_Type;
		/// <summary>
		/// Only a C_ENHANCE list gets a value other than NONE; it drives per-icon selectability and
		/// the enhance-ok badge in SetScrollItem.
		/// </summary>
		public enum ENHANCE_TYPE
		{
			NONE		,
			CHARACTER	,
			SKILL		,
			REBUILD		,
			EX_REBUILD	,
		}
		private ENHANCE_TYPE	m_EType;
		//-------------------------------------------------------
		public enum RESULT
		{
			/// <summary>
			/// NONE while the list is open, SELECTED after a tap on a non-browsing list, DETAIL
			/// after a browsing tap or any long press, END after back.
			/// </summary>
			NONE,
			SELECTED,
			DETAIL,
			END,
		};
		private RESULT			m_Result = RESULT.NONE;
		/// <summary>
		/// Polled by the owner; Restart puts it back to NONE.
		/// </summary>
		public RESULT			GetResult() { return m_Result; }

		//-------------------------------------------------------
		enum MODE
		{
			/// <summary>
			/// Update only acts on SETTING0, TUTORIAL, TUTORIAL_END and SELECT; in every other
			/// value, END included, the list does nothing, so its buttons stop responding.
			/// </summary>
			NONE,
			API_RES,
			SETTING0,
			SETTING1,
			SELECT,
			SORT,
			FILLTER,
			END,
			TUTORIAL ,
			TUTORIAL_END ,
		}
		private MODE 			m_Mode = MODE.NONE;
		/// <summary>
		/// These strings are both button keys in m_BtnCtr and child names under the root; any key
		/// that matches none of them falls to the default branch of _PushButton and is treated as a
		/// character ID.
		/// </summary>
		private const string	m_strBackBtn	= "Btn_Back_Horizontal";
		private const string	m_strLockBtn	= "Btn_Lock";
		private const string	m_strEventAllBtn	= "Btn_Event_or_All";
		private const string	m_strSortBtn		= "Btn_Sort";
		private const string	m_strFillterBtn		= "Btn_Filter";
		private const string	m_strLargeSmallBtn	= "Btn_Large_to_Small";
		/// <summary>
		/// Set by _LongPushButton so that the next push callback is swallowed once.
		/// </summary>
		private bool			m_bLongPush = false;
		//-------------------------------------------------------
		private enum EVENT_ALL
		{
			ALL,
			EVENT,
		}
		/// <summary>
		/// In EVENT mode, only entries flagged m_bEvent are shown.
		/// </summary>
		private EVENT_ALL		m_EventAll;
		//-------------------------------------------------------
		CButtonCtr				m_BtnCtr = new CButtonCtr();
		/// <summary>
		/// Holds the icon buttons, keyed by character ID; SetIcon adds each ID only once.
		/// </summary>
		CButtonCtr				m_IconBtnCtr = new CButtonCtr();
		private List<DEventData> m_lstEvent = new List<DEventData>();
		//-------------------------------------------------------
		Transform				m_Canvas;
		private Transform		m_RootUI;
		private Transform		m_Content ;
		/// <summary>
		/// Inactive template that is always Content child 0, so the icon slots start at index 1.
		/// </summary>
		private GameObject		m_ObjOrg ;
		//-------------------------------------------------------
		CSortDialog.Usage 		m_SortUsage;
		CSortDialog.Method 		m_SortMode;
		CSortDialog				m_SortDialog		= null;
		CButton					m_SortBtn			= null;
		/// <summary>
		/// Start replaces this with the saved order.
		/// </summary>
		CSortOrderButton.Order	m_Order				= CSortOrderButton.Order.Descend;
		CSortOrderButton		m_SortOrderButton	= null;
		GameObject				m_LargeSmallBtn		= null;
		//-------------------------------------------------------
		CAssetBundleCollectorMonoBehaviour	m_AssetBundleManager;
		//-------------------------------------------------------
		public int						m_SelectIndex;
		private string					m_strSelectID;
		//-------------------------------------------------------
		private CFilterDialog						m_FilterDialog;
		private CFilterDialog.TYPE					m_FilterType;
		private CFilterDialog.RarityFlag			m_FilterRarity;
		private CFriendFilter.FilterType			m_FilterCharaType;
		private CFilterDialog.ParameterFlag			m_FilterParam;
		private CFilterDialog.AttackCategoryFlag	m_FilterAtkCat;
		private HashSet< string >					m_OpusCategory;
		private COpusFilterDialog					m_OpusDialog;
		private CButton								m_FilterBtn;
		//-------------------------------------------------------
		private bool					m_bHeroineNotSelect;
		private CHomeMode.EMode			m_HomeMode;
		private CTutorialCursor			m_TutorialCursor;
		private bool					m_bTutorial;
		private bool					m_bTutorial13;


		//-------------------------------------------------------
		public void			Init( CAssetBundleCollectorMonoBehaviour collector, TYPE type, Transform canvas, string str_title="キャラ一覧" )
		{
			m_AssetBundleManager = collector;

			m_Type = type;
			m_Canvas = canvas;
			m_RootUI = m_Canvas.Find( "SafeArea/Object_List" );
			m_HomeMode = CHomeMode.GetNowMode();
			m_EType = ENHANCE_TYPE.NONE;
			// Maps the four enhancement home modes to sub-types; any other mode leaves NONE.
			if( m_Type == TYPE.C_ENHANCE )
			{
				if( m_HomeMode == CHomeMode.EMode.CharacterEnhancement )
				{
					m_EType = ENHANCE_TYPE.CHARACTER;
				}
				else if( m_HomeMode == CHomeMode.EMode.SkillEnhancement )
				{
					m_EType = ENHANCE_TYPE.SKILL;
				}
				else if( m_HomeMode == CHomeMode.EMode.Rebuild )
				{
					m_EType = ENHANCE_TYPE.REBUILD;
				}
				else if( m_HomeMode == CHomeMode.EMode.Extension )
				{
					m_EType = ENHANCE_TYPE.EX_REBUILD;
				}
			}
			m_bHeroineNotSelect = (m_EType == ENHANCE_TYPE.REBUILD || m_EType == ENHANCE_TYPE.EX_REBUILD);

			// Both controllers are built on the same canvas RectTransform.
			m_BtnCtr.Initialize( m_Canvas.gameObject.GetComponent< RectTransform >() );
			m_IconBtnCtr.Initialize( m_Canvas.gameObject.GetComponent< RectTransform >() );

			m_Content = m_RootUI.Find( "Scroll View/Viewport/Content");
			// Strips the template down to an empty slot, removing its first child, Button and
			// Animator; SetScrollItem later loads one icon prefab under each copy.
			m_ObjOrg = m_Content.GetChild(0).gameObject;
			m_ObjOrg.SetActive(false);
			Destroy( m_ObjOrg.transform.GetChild(0).gameObject );
			Destroy( m_ObjOrg.GetComponent< Button >() );
			Destroy( m_ObjOrg.GetComponent< Animator >() );
			// A top-left pivot, so each slot is placed by its upper-left corner.
			m_ObjOrg.GetComponent< RectTransform >().pivot = new Vector2( 0.0f, 1.0f );
			// Removes the fragment placeholder so that SetScrollItem's slot count (childCount - 1)
			// covers only the template's copies.
			Destroy( m_Content.Find("Icon_Fragment_224x224").gameObject );
			//--------------
			m_RootUI.Find("Title_List_Fragment").gameObject.SetActive( false );
			m_RootUI.Find("Title_List_Chara"   ).gameObject.SetActive( true  );
			GameObject	obj_text_box = m_RootUI.Find("Title_List_Chara/Text_Chara").gameObject;
			obj_text_box.GetComponent< TextMeshProUGUI >().text = str_title;
			obj_text_box.GetComponent< RectTransform >().sizeDelta = new Vector2( 320.0f, 56.0f );
			m_RootUI.Find("Title_List_Chara/Base_possession").gameObject.GetComponent< RectTransform >().anchoredPosition3D = new Vector3( 32.0f, 0.0f, 0.0f );

			m_EventAll = EVENT_ALL.ALL;
		}

		//-------------------------------------------------------
		public void		Restart( bool b_update=false )
		{
			m_Canvas.gameObject.SetActive( true );
			m_bLongPush = false;
			m_Result = RESULT.NONE;
			if( b_update )
			{
				m_Mode = MODE.SETTING0;
			}
			else
			{
				m_Mode = MODE.SELECT;
			}
		}

		IEnumerator		m_HandleCoroutine = null;
		//---------------------------------------------
		void		StartSetScrollItem()
		{
			// Only one rebuild runs at a time, so two passes never create and reorder slots at
			// once; a slot left empty by a stopped pass gets its icon on the next pass, because
			// its childCount is still 0.
			if( m_HandleCoroutine != null )
			{
				StopCoroutine( m_HandleCoroutine );
				m_HandleCoroutine = null;
			}
			m_HandleCoroutine = SetScrollItem();
			StartCoroutine( m_HandleCoroutine );
		}
		//-------------------------------------------------------
		IEnumerator		SetScrollItem()
		{
			List< CEnhancementCharacters.CParameter > lst_param = CEnhancementCharacters.GetList();
			int lst_count = lst_param.Count;


			//--------------
			int		childCount = m_Content.childCount - 1;
			int		diff = lst_count - childCount;
			for( int i=0; i<lst_count && diff>0; i++ )
			{
				if( m_Content.Find( lst_param[i].m_strID ) != null )
				{
					continue;
				}
				diff--;
				GameObject	obj_icon = Instantiate( m_ObjOrg, m_Content );
				obj_icon.name = lst_param[i].m_strID;
				obj_icon.SetActive( true );
			}
			// Yielding here spreads the rebuild over several frames.
			yield return null;
			for( int i=0 ; i<lst_count ; i++ )
			{
				// Puts the Content children in list order, offset by one for the template, so
				// GetChild(idx) below pairs with lst_param[i]; Find relies on every ID already
				// having a slot.
				m_Content.Find(lst_param[i].m_strID).SetSiblingIndex(i+1);
			}
			yield return null;

			//--------------
			bool	b_campaign_all = false;
			string	str_campaign_chr = "";
			if( CCampaign.IsCharacterReinforceExist() )
			{
				foreach( CCampaign.CInformation info in CCampaign.GetReinforceInfoList() )
				{
					if( info.m_ReinforceCamp.m_Data.m_sAllChara == "ON" )
					{
						b_campaign_all = true;
						break;
					}
					if( info.m_ReinforceCamp.m_Data.m_sTgtCharaID != "" )
					{
						str_campaign_chr = info.m_ReinforceCamp.m_Data.m_sTgtCharaID;
						break;
					}
				}
			}

			string	str_prefab = "Icon_Chara_224x224.prefab";

			int idx = 1;
			for( int i=0 ; i<lst_count ; i++ )
			{
				CEnhancementCharacters.CParameter	param = lst_param[i];
				// Filter visibility comes first; EVENT mode can only narrow it further.
				bool	b_disp = param.m_bDisp;
				//---------
				if( b_disp && m_EventAll == EVENT_ALL.EVENT )
				{
					b_disp = param.m_bEvent;
				}

				// Campaign and selection flags are reset on every pass, so a change of mode or
				// campaign does not carry over.
				param.m_bCampaign = b_campaign_all;
				if( str_campaign_chr != "" )
				{
					if( str_campaign_chr == param.m_strID )
					{
						param.m_bCampaign = true;
					}
				}
				param.m_bNotSelect = false;
				param.m_bEnhanceOk = false;
				if( m_EType == ENHANCE_TYPE.CHARACTER )
				{
					// Locked once the level is at its maximum and IsEnhMax holds; the badge shows
					// when either EXP or parameter enhancement is possible.
					param.m_bNotSelect = param.m_CParam.m_Lv == param.m_CParam.m_LvMax && param.IsEnhMax();
					param.m_bEnhanceOk = param.IsExpEnhanceOk() || param.IsParamEnhanceOk();
				}
				else if( m_EType == ENHANCE_TYPE.SKILL )
				{
					param.m_bEnhanceOk = param.IsSkillEnhanceOk();
				}
				else if( m_EType == ENHANCE_TYPE.REBUILD )
				{
					// A heroine entry (m_Heroine != 0) is always locked; any other entry is locked
					// once its rebuild count reaches the maximum.
					if( param.m_CParam.m_Heroine != 0 )
					{
						param.m_bNotSelect = true;
					}
					else
					{
						param.m_bNotSelect	= param.m_CParam.m_Rebuild == param.m_CParam.m_RebuildMax;
						param.m_bEnhanceOk	= param.IsRebuildOk();
					}
				}
				else if( m_EType == ENHANCE_TYPE.EX_REBUILD )
				{
					if( param.m_CParam.m_Heroine != 0 )
					{
						param.m_bNotSelect = true;
					}
					else
					{
						// A non-heroine entry is locked when m_LvMax is 100.
						param.m_bNotSelect 	= param.m_CParam.m_LvMax == 100;
						param.m_bEnhanceOk = param.IsExRebuildOk();
					}
				}
				//---------------
				lst_param[i] = param;
				//---------------
				Transform	child = m_Content.GetChild(idx);
				++idx;
				child.gameObject.SetActive( b_disp );
				// An empty slot loads its prefab only when visible, one per frame because of the
				// yield; hidden slots stay empty until a later pass shows them.
				if( child.childCount == 0 )
				{
					if( child.gameObject.activeSelf )
					{
						GameObject	obj_icon = CResource.LoadPrefab(str_prefab, child.name, child, UtDefine.EAssetBundleType.UI_Common);
						SetIcon( param, obj_icon );
						obj_icon = obj_icon.transform.parent.gameObject;
						yield return null;
					}
				}
				else
				{
					SetIcon( param, child.GetChild(0).gameObject );
				}
			}
			// Runs once, after every slot has been handled.
			UnityEngine.Resources.UnloadUnusedAssets();
			yield break;
		}
		//-------------------------------------------------------
		private void	SetIcon( CEnhancementCharacters.CParameter param, GameObject obj_icon )
		{
			obj_icon.name = param.m_strID;
			// アイコン設定
			CIconUtility.ChangeCharaIcon( obj_icon.transform, param.m_CParam, false, false );
			if( m_EType == ENHANCE_TYPE.SKILL )
			{
				obj_icon.transform.Find("Object/Icon_Limit").gameObject.SetActive( false );
				GameObject	obj_skill = obj_icon.transform.Find("Object/Text_Skill_Lv").gameObject;
				obj_skill.SetActive( true );
				// Example: a passive skill at level 3, one active skill released at level 2 and
				// one not released gives "3/2/-".
				string txt = string.Format( "{0}", param.m_CParam.m_RSkill.m_Lv );
				foreach( CCharacters.CParameter.CActiveSkill act in param.m_CParam.m_lstASkill )
				{
					txt += (act.m_bReleased == true) ? string.Format( "/{0}", act.m_Lv) : "/-";
				}
				obj_skill.GetComponent< TextMeshProUGUI >().text = txt;
			}
			else
			{
				obj_icon.transform.Find("Object/Icon_Limit").gameObject.SetActive( true );
				obj_icon.transform.Find("Object/Text_Skill_Lv").gameObject.SetActive( false );
			}
			// A locked entry gets its Animator disabled and every Image under "Object" tinted
			// gray.
			obj_icon.GetComponent< Animator >().enabled = param.m_bNotSelect == false ? true : false;
			if( param.m_bNotSelect )
			{
				foreach( Transform child in obj_icon.transform.Find("Object") )
				{
					Image	i = child.gameObject.GetComponent< Image >();
					if( i != null )
					{
						i.color = Color.gray;
					}
				}
			}
			obj_icon.transform.Find("Object/Text_Status_Strengthen").gameObject.SetActive( param.m_bEnhanceOk );
			//-------------
			// マルチイベント:期間限定キャラ
			if( param.m_CParam.m_bOfficialMember == false )
			{
				obj_icon.transform.Find("Object/Icon_Limited").gameObject.SetActive( true );
			}

			CIconUtility.SetSortModeText( obj_icon.transform, m_SortMode, param.m_CParam );

			// In EVENT mode, the event flag decides the icon's visibility instead.
			obj_icon.SetActive( param.m_bDisp );
			if( m_EventAll == EVENT_ALL.EVENT )
			{
				obj_icon.SetActive( param.m_bEvent 	);
			}
			//-------------
			//追加
			if( m_IconBtnCtr.GetButton(obj_icon.name) == null )
			{
				obj_icon.gameObject.GetComponent< Button >().transition = Selectable.Transition.Animation;
				m_IconBtnCtr.AddButton(
					obj_icon.name,
					obj_icon.gameObject,
					_PushButton,
					null,
					null,
					null,
					_LongPushButton,
					null
					);
			}
		}

		//-------------------------------------------------------
		void	SetCharacterBrowsingList()
		{
		}

		//-------------------------------------------------------
		public void SetSelectIndex( int index)
		{
			// Lets the owner set the index read back by GetSelectedIndex.
			m_SelectIndex = index;
		}

		public int GetSelectedIndex()
		{
			return m_SelectIndex;
		}

		/// <summary>
		/// Registers two tutorial IDs in turn, yielding one frame before each while a request is
		/// connecting, then sets m_bTutorialEnd, which the TUTORIAL_END state polls.
		/// </summary>
		IEnumerator	ChrTutorialEnd()
		{
			m_bTutorialEnd = false ;

			if( CNetworkRequest.isStatusConnecting )
			{
				yield return null;
			}
			CNetworkRequest.ReqApiTutorialRegister( "tutorial_0803" );
			if( CNetworkRequest.isStatusConnecting )
			{
				yield return null;
			}
			CNetworkRequest.ReqApiTutorialRegister( m_strTutorialID );
			if( CNetworkRequest.isStatusConnecting )
			{
				yield return null;
			}
			m_bTutorialEnd = true ;
		}

		/// <summary>
		/// Same pattern for the skill-enhancement tutorial ID alone.
		/// </summary>
		IEnumerator	SklTutorialEnd()
		{
			m_bTutorialEnd = false;

			if( CNetworkRequest.isStatusConnecting )
			{
				yield return null;
			}
			CNetworkRequest.ReqApiTutorialRegister( "tutorial_skill_enhancement" );
			if( CNetworkRequest.isStatusConnecting )
			{
				yield return null;
			}
			m_bTutorialEnd = true;
		}

		//-------------------------------------------------------
		public	bool		m_bTutorial0803 = false ;
		public	bool		m_bTutorial0804 = false ;
		private const string	m_strTutorialID = "tutorial_character_enhancement";
		private	bool		m_bTutorialEnd = false ;
		//-------------------------------------------------------
		void Start()
		{
			if( CGameWork.IsTutorialClear( m_strTutorialID ) == true )
			{
				m_BtnCtr.AddButton( m_strBackBtn, m_RootUI.Find(m_strBackBtn).gameObject, _PushButton, null, null, null, null, null ).SetAndroidBackKey( () => {_BackKey();} );
			}
			else
			{
				m_BtnCtr.AddButton( m_strBackBtn, m_RootUI.Find(m_strBackBtn).gameObject, _PushButton, null, null, null, null, null );
			}
			Transform	btn_grp = m_RootUI.Find( "Content_Btn_Header" );
			// Hidden; its case in _PushButton does nothing.
			btn_grp.Find( m_strLockBtn ).gameObject.SetActive( false );
			m_BtnCtr.AddButton( m_strEventAllBtn, btn_grp.Find(m_strEventAllBtn).gameObject, _PushButton, null, null, null, null, null );
			m_SortBtn = m_BtnCtr.AddButton( m_strSortBtn, btn_grp.Find(m_strSortBtn).gameObject, _PushButton, null, null, null, null, null );
			m_FilterBtn = m_BtnCtr.AddButton( m_strFillterBtn, btn_grp.Find(m_strFillterBtn).gameObject, _PushButton, null, null, null, null, null );
			m_LargeSmallBtn = btn_grp.Find(m_strLargeSmallBtn).gameObject;
			m_BtnCtr.AddButton( m_strLargeSmallBtn, m_LargeSmallBtn, _PushButton, null, null, null, null, null );


			m_RootUI.Find("Btn_Menu").gameObject.SetActive( false );

			//---------------
			//キャンバスのオーダー
			var scene = SceneManager.GetSceneByName(gameObject.scene.name);
			GameObject[] gameObjects = scene.GetRootGameObjects();
			Transform	canvas = null ;
			for( int i=0 ; i<gameObjects.Length ; i++ )
			{
				if( gameObjects[i].name == "Canvas_Dialog" )
				{
					Transform	ttt = gameObjects[i].transform ;
					CCanvasOrder.SetPriority( ttt, CCanvasOrder.EPriority.Home_Party_Setting_Act_Front );
					canvas = ttt.Find("SafeArea");
					m_RootUI.Find("Window_Dialog_Sort").SetParent( canvas );
					m_RootUI.Find("Window_Dialog_Filter").SetParent( canvas );
					m_RootUI.Find("Window_Dialog_Appearance_Title").SetParent( canvas );
					break;
				}
			}
			if( canvas != null )
			{
				// ソートダイアログ
				{
					if( m_Type == TYPE.C_BROWSING || m_Type == TYPE.C_GAME_SETTING )
					{
						m_SortUsage = CSortDialog.Usage.InventoryCharacter;
						m_FilterType = CFilterDialog.TYPE.CHARACTER_INVENTORY;
					}
					else if( m_Type == TYPE.C_PARTY_SETTING )
					{
						m_SortUsage = CSortDialog.Usage.StrengthenCharacter;
						m_FilterType = CFilterDialog.TYPE.CHARACTER_PARTYSETTING;
					}
					else if( m_Type == TYPE.C_ENHANCE )
					{
						// Any home mode other than these four throws KeyNotFoundException here.
						Dictionary< CHomeMode.EMode, CSortDialog.Usage >	dic = new Dictionary< CHomeMode.EMode, CSortDialog.Usage >();
						dic.Add( CHomeMode.EMode.CharacterEnhancement	, CSortDialog.Usage.StrengthenCharacter );
						dic.Add( CHomeMode.EMode.SkillEnhancement		, CSortDialog.Usage.StrengthenSkill );
						dic.Add( CHomeMode.EMode.Rebuild				, CSortDialog.Usage.Rebuild );
						dic.Add( CHomeMode.EMode.Extension				, CSortDialog.Usage.Extension );
						m_SortUsage = dic[ m_HomeMode ];

						Dictionary< CHomeMode.EMode, CFilterDialog.TYPE  >	dic2 = new Dictionary< CHomeMode.EMode, CFilterDialog.TYPE >();
						dic2.Add( CHomeMode.EMode.CharacterEnhancement	, CFilterDialog.TYPE.CHARACTER_ENHANCEMENT );
						dic2.Add( CHomeMode.EMode.SkillEnhancement		, CFilterDialog.TYPE.CHARACTER_SKILL_ENHANCEMENT );
						dic2.Add( CHomeMode.EMode.Rebuild				, CFilterDialog.TYPE.CHARACTER_REBUILD_ENHANCEMENT );
						dic2.Add( CHomeMode.EMode.Extension				, CFilterDialog.TYPE.CHARACTER_EXREBUILD_ENHANCEMENT );
						m_FilterType = dic2[ m_HomeMode ];
					}

					m_SortMode = CSortDialog.GetDefault( m_SortUsage );
					CUserSortMode.Load( m_SortUsage, out m_SortMode, out m_Order );
					m_SortDialog = canvas.Find("Window_Dialog_Sort").gameObject.AddComponent<CSortDialog>();
					// Shows the loaded sort method on the sort button.
					CSortDialog.SetString( m_SortBtn, m_SortMode );

					// ソートボタン
					m_SortOrderButton = m_LargeSmallBtn.gameObject.AddComponent<CSortOrderButton>();
					m_SortOrderButton.Set( m_Order );
				};

				//-----------------------
				this.m_OpusDialog			= canvas.Find("Window_Dialog_Appearance_Title").gameObject.AddComponent< COpusFilterDialog >();

				m_FilterDialog				= canvas.Find("Window_Dialog_Filter").gameObject.AddComponent< CFilterDialog >();
				// The filter dialog is given the title dialog it opens.
				m_FilterDialog.Init( m_FilterType, this.m_OpusDialog );

				// The fragment flags loaded here are discarded; NONE is passed everywhere because
				// character lists use no fragment filter.
				CUserFilterMode.Load( m_FilterType, out m_FilterRarity, out m_FilterCharaType, out m_FilterParam , out m_FilterAtkCat, out m_OpusCategory, out CFilterDialog.FragmentReleaseFlag r, out CFilterDialog.FragmentTypeFlag t );
				CFilterDialog.SetButtonFace(  m_FilterBtn, m_FilterRarity, m_FilterCharaType, m_FilterParam, m_FilterAtkCat, m_OpusCategory , CFilterDialog.FragmentReleaseFlag.NONE, CFilterDialog.FragmentTypeFlag.NONE );
			}

			//--------------------------------
			m_bTutorial = m_bTutorial13 = false;
			m_Mode = MODE.SETTING0;
		}

		void	Update()
		{
			switch( m_Mode )
			{
			case MODE.SETTING0:
				// Waits for any request in flight before reading the shared list.
				if( CNetworkRequest.isStatusConnecting == false )
				{
					CEnhancementCharacters.SetEventInfo( CEvent.GetOpenEvent() );
					CEnhancementCharacters.Sort( m_SortMode, m_Order );
					CEnhancementCharacters.Filter(
						m_FilterRarity,
						m_FilterCharaType,
						m_FilterParam,
						m_FilterAtkCat,
						this.m_OpusCategory
					);

					StartSetScrollItem();

					List< CEnhancementCharacters.CParameter > lst_param = CEnhancementCharacters.GetList();
					GameObject	obj_possesion = m_RootUI.Find("Title_List_Chara/Base_possession/Text_possession").gameObject;
					obj_possesion.SetActive( true );
					// Shows the number of entries in the shared list.
					obj_possesion.GetComponent< TextMeshProUGUI >().text = string.Format( "所持 {0}", lst_param.Count );
					m_RootUI.Find("Scroll View").gameObject.SetActive( true );
					m_Mode = MODE.SELECT;

					// キャラ強化チュートリアル
					if( m_Type == TYPE.C_ENHANCE && m_HomeMode == CHomeMode.EMode.CharacterEnhancement )
					{
						if( CGameWork.IsTutorialClear( m_strTutorialID ) == true )
						{
							if( m_bTutorial )
							{
								CButton	backbutton = m_BtnCtr.GetButton( m_strBackBtn );
								CTutorialCursor.FrameDescription	backfure = CTutorialCursor.FrameDescription.NewDescription(
									CTutorialCursor.FrameType.Box, new Vector2( 258.0f, 58.0f ), new Vector2( 100.0f, 0.0f ) );
								this.m_TutorialCursor = CTutorialCursor.Activate( backbutton, CTutorialCursor.Position.Bottom, null, 0.5f, backfure );
								m_bTutorial13 = true;
								m_Mode = MODE.SELECT;
							}
							m_bTutorial0803 = m_bTutorial0804 = true;
						}
						else
						{
							CPossessionItem	item;
							item = CGameWork.m_PossessionItems.Find( ( CPossessionItem a ) => { return a.m_Data.m_sID == "mat05050009"; } );		// 夢の実
							long	count805 = (item==null) ? 0 : item.m_Count ;
							item = CGameWork.m_PossessionItems.Find( ( CPossessionItem a ) => { return a.m_Data.m_sID == "mat06050041"; } );		// 叡智の書
							long	count804 = (item==null) ? 0 : item.m_Count ;
							m_bTutorial0803 = count805 == 0 ;
							m_bTutorial0804 = count804 == 0 ;
							// Both counts are zero, so the tutorial is registered as finished
							// through the coroutine and the list waits in TUTORIAL_END.
							if( m_bTutorial0803 && m_bTutorial0804 == true )
							{
								// アイテムを所持していないので、チュートリアル飛ばし
								StartCoroutine( ChrTutorialEnd() );
								m_Mode = MODE.TUTORIAL_END;
							}
							else
							{
								m_bTutorial = true;
								m_Mode = MODE.TUTORIAL;
							}
						}
					}
				}
				break;
			case MODE.TUTORIAL:
				{
					// Checked every frame, because SetIcon registers icons across frames; the
					// cursor appears once this key exists.
					CButton	movebutton = m_IconBtnCtr.GetButton("frb_ende_001");//移動最初のボタン
					if( movebutton != null )
					{
						CTutorialCursor.FrameDescription	mofure = CTutorialCursor.FrameDescription.NewDescription(
							CTutorialCursor.FrameType.Box, new Vector2( 50.0f, 50.0f ), Vector2.zero );
						this.m_TutorialCursor = CTutorialCursor.Activate( movebutton, CTutorialCursor.Position.Top, null, 0.5f, mofure );
						this.m_TutorialCursor.SetArrow( true );
						m_Mode = MODE.SELECT;
					}
				}
				break;
			case MODE.TUTORIAL_END:
				// Stays here until ChrTutorialEnd finishes.
				if( this.m_bTutorialEnd == false )
					break;
				m_Mode = MODE.SELECT;
				break;
			// Input is polled only in this state.
			case MODE.SELECT:
				m_BtnCtr.Update();
				m_IconBtnCtr.Update();
				break;
			}
		}

		/// <summary>
		/// While the cursor is active, back is ignored unless it is the back-button step, which
		/// removes the cursor and goes on; back is also ignored outside SELECT and while the
		/// home-mode coroutine runs.
		/// </summary>
		void	_BackKey()
		{
			if( this.m_TutorialCursor != null )
			{
				if( this.m_bTutorial13 == false )
				{
					//チュートリアル中
					return;
				}
				//一歩手前に戻る
				this.m_TutorialCursor.Deactivate();
				this.m_TutorialCursor = null;
			}

			if( m_Mode != MODE.SELECT )
			{
				return;
			}
			if( CHomeMode.m_CorotineExe == true )
			{
				return;
			}

			CSound.PlaySE(10001);
			
			m_Result = RESULT.END;
			m_Mode = MODE.END;
		}

		void	_PushButton( CButton i_Btn )
		{
			//--------------
			if( m_bLongPush == true )
			{
				m_bLongPush = false;
				return;
			}

			switch( i_Btn.m_Key )
			{
			case m_strBackBtn:
				_BackKey();
				break;
			case m_strLockBtn:
				break;
			case m_strEventAllBtn:
				CSound.PlaySE(10000);
				// Toggles the event-only view and rebuilds the icons.
				if( m_EventAll == EVENT_ALL.ALL )
				{
					m_EventAll = EVENT_ALL.EVENT;
					i_Btn.SetAnimeForm( CButton.EAnimeForm.Switch );
					i_Btn.SetSwitch( true );
					StartSetScrollItem();
				}
				else
				{
					m_EventAll = EVENT_ALL.ALL;
					i_Btn.SetSwitch( false );
					StartSetScrollItem();
				}
				break;
			case m_strSortBtn:
				CSound.PlaySE(10004);
				m_SortDialog.Open( m_SortUsage, m_SortMode, m_SortBtn, _OnEndSortDialog );
				break;
			case m_strFillterBtn:
				CSound.PlaySE(10004);
				m_FilterDialog.Open(
					i_Btn,
					m_FilterRarity,
					m_FilterCharaType,
					m_FilterParam,
					m_FilterAtkCat,
					this.m_OpusCategory,
					CFilterDialog.FragmentReleaseFlag.NONE,
					CFilterDialog.FragmentTypeFlag.NONE,
					_OnEndFilterDialog );
				break;
			case m_strLargeSmallBtn:
				CSound.PlaySE(10000);
				// Re-sorts and rebuilds; SETTING0 then repeats sort, filter and rebuild, and that
				// restart stops the coroutine started here.
				m_Order = m_SortOrderButton.Toggle();
				CEnhancementCharacters.Sort( m_SortMode, m_Order );
				StartSetScrollItem();
				m_Mode = MODE.SETTING0;
				break;
			default:
			{
				// Matches by substring, so the first list entry whose ID occurs anywhere in the
				// key wins.
				List< CEnhancementCharacters.CParameter > lst_param = CEnhancementCharacters.GetList();
				for( int i=0 ; i<lst_param.Count ; i++ )
				{
                    // 該当のキャラIDがあった!
                    if ( i_Btn.m_Key.IndexOf(lst_param[i].m_strID) != -1 )
					{
						m_SelectIndex = i;
						break;
					}
				}
				// Reports DETAIL and leaves the canvas visible.
				if( m_Type == TYPE.C_BROWSING )
				{
					//戻さず閉じる
					m_Result = RESULT.DETAIL;
					m_Mode = MODE.END;
				}
				else if( m_Type == TYPE.C_ENHANCE )
				{
					// A locked entry returns here, before the sound, so the tap is ignored
					// silently.
					if( lst_param[m_SelectIndex].m_bNotSelect )
					{
						return;
					}

					//------------
					if( this.m_TutorialCursor != null )
					{
						this.m_TutorialCursor.Deactivate();
						this.m_TutorialCursor = null;
					}
					//------------
					m_Canvas.gameObject.SetActive( false );
					m_Result = RESULT.SELECTED;
					m_Mode = MODE.END;
				}
				else if( m_Type == TYPE.C_GAME_SETTING )
				{
					m_Result = RESULT.SELECTED;
					m_Mode = MODE.END;
				}
				else if( m_Type == TYPE.C_PARTY_SETTING )
				{
					m_Result = RESULT.SELECTED;
					m_Mode = MODE.END;
				}
				CSound.PlaySE(10000);
				break;
			}
			}
		}


		/// <summary>
		/// Ignored while a tutorial cursor is shown; otherwise it opens the detail for any list
		/// type and flags the push that follows.
		/// </summary>
		void	_LongPushButton( CButton i_Btn )
		{
    		if( this.m_TutorialCursor != null )
    		{
    			return;
    		}

			m_bLongPush = true;
			List< CEnhancementCharacters.CParameter > lst_param = CEnhancementCharacters.GetList();
			for( int i=0 ; i<lst_param.Count ; i++ )
			{
                // 該当のキャラIDがあった!
                if ( i_Btn.m_Key.IndexOf(lst_param[i].m_strID) != -1 )
				{
					m_SelectIndex = i;
					break;
				}
			}
			//-------------
			CSound.PlaySE(10004);
			//戻さず閉じる
			m_Result = RESULT.DETAIL;
			m_Mode = MODE.END;
		}


		/// <summary>
		/// Shows or hides the whole canvas without changing the mode.
		/// </summary>
		public void DispSw(bool b_onoff)
		{
			m_Canvas.gameObject.SetActive( b_onoff );
		}



		//-------------------------------------------------------
		void _OnEndSortDialog( CSortDialog.Method method )
		{
			if( m_SortMode != method )
			{
				m_SortMode = method;
				CEnhancementCharacters.Sort( m_SortMode, m_Order );
				CEnhancementCharacters.Filter(
					m_FilterRarity,
					m_FilterCharaType,
					m_FilterParam,
					m_FilterAtkCat,
					this.m_OpusCategory
				);

				CUserSortMode.Save( m_SortUsage, m_SortMode, m_Order );

				StartSetScrollItem();
				m_Mode = MODE.SETTING0;
			}
		}


		/// <summary>
		/// Always applies and saves the new filter and rebuilds; the fragment arguments are
		/// ignored.
		/// </summary>
		void _OnEndFilterDialog(
			CFilterDialog.RarityFlag		rarity,
			CFriendFilter.FilterType		characterType,
			CFilterDialog.ParameterFlag		parameter,
			CFilterDialog.AttackCategoryFlag attack_category,
			HashSet< string >				opus_category,
			CFilterDialog.FragmentReleaseFlag r,
			CFilterDialog.FragmentTypeFlag t
		)
		{
			m_FilterRarity		= rarity;
			m_FilterCharaType	= characterType;
			m_FilterParam		= parameter;
			this.m_FilterAtkCat	= attack_category;
			this.m_OpusCategory	= opus_category;

			CEnhancementCharacters.Filter(
				m_FilterRarity,
				m_FilterCharaType,
				m_FilterParam,
				m_FilterAtkCat,
				this.m_OpusCategory
			);

			CUserFilterMode.Save( m_FilterType, m_FilterRarity, m_FilterCharaType, m_FilterParam , m_FilterAtkCat, this.m_OpusCategory, CFilterDialog.FragmentReleaseFlag.NONE, CFilterDialog.FragmentTypeFlag.NONE );

			StartSetScrollItem();
			m_Mode = MODE.SETTING0;
		}

		//-------------------------------------------------------

		void OnDestroy()
		{
			CUserSortMode.Save( m_SortUsage, m_SortMode, m_Order );
			CUserFilterMode.Save( m_FilterType, m_FilterRarity, m_FilterCharaType, m_FilterParam , m_FilterAtkCat, m_OpusCategory, CFilterDialog.FragmentReleaseFlag.NONE, CFilterDialog.FragmentTypeFlag.NONE );
		}
	};
}
