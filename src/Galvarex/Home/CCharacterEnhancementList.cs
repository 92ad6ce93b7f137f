/*
 * Builds and drives the scrolling material-picker for character enhancement. It gathers owned
 * materials into one static ordered list, lays out one UI row per material over several frames,
 * and tracks how many of each the player has picked. Init prepares the tabs and the list; Update
 * then fills rows a few at a time through SetListObject until m_bComplete is set, while button
 * callbacks change the counts. Each count change recomputes the total, the coin cost and the
 * projected exp and stat gains. Row i under m_Content always pairs with m_lstMaterial[i], and
 * button keys are the row name (the material ID) plus a control name.
 */
using UnityEngine;
using UnityEngine.UI;
using SelbeDex;
using Galvarex;
using Galvarex.MD;
using Galvarex.Network;
using System.Collections;
using System.Collections.Generic;
using Obdanor.Feature;
using TMPro;
using Galvarex.Game;

namespace Galvarex.Home
{
	//
	// キャラ強化：素材一覧
	//
	public class CCharacterEnhancementList : CAssetBundleCollectorMonoBehaviour
	{
		// Member
		public static CCharacterEnhancementList	m_Instance;				// インスタンスへのポインタ

		/// <summary>
		/// Type ID strings, in the same order as the ListType members.
		/// </summary>
		private readonly string[]	m_strTypes = new string[]
					{ "type_all"
					, "type_braver"
					, "type_shooter"
					, "type_penetrator"
					, "type_mystic"
					, "type_strider"
					, "type_crusher"
					, "type_trickstar"
					, "type_ignite"
					, "type_sp"
					};	// タイプ文字列配列
		/// <summary>
		/// Each member's numeric value is its index into m_lstBtnName, m_lstBtnDir and m_lstButton.
		/// _PushButton casts a tab key's list position straight to this enum, and SetButtonSelected
		/// compares by index.
		/// </summary>
		private enum ListType
		{
			All,
			Braver,
			Shooter,
			Penetrator,
			Mystic,
			Strider,
			Crusher,
			Trickstar,
			Ignite,
			Sp
		}
		private enum MODE
		{
			NONE,
			INIT0,
			INIT1,
			STAY,
			LIST_CHANGE_WAIT
		}
		// 素材リスト
		private readonly Dictionary<ListType, string> m_dicListType = new Dictionary<ListType, string>()
						{ { ListType.All, "" }		// 全てはゼロ
						, { ListType.Braver, "type_braver" }
						, { ListType.Shooter, "type_shooter" }
						, { ListType.Penetrator, "type_penetrator" }
						, { ListType.Mystic, "type_mystic" }
						, { ListType.Strider, "type_strider" }
						, { ListType.Crusher, "type_crusher" }
						, { ListType.Trickstar, "type_trickstar" }
						, { ListType.Ignite, "type_ignite" }
						, { ListType.Sp, "type_all" }		// SPはALLと同じ
						};
		/// <summary>
		/// Maps a type ID string to its tab.
		/// </summary>
		private readonly Dictionary<string, ListType> m_dicType = new Dictionary<string, ListType>()
						{ { "type_all", ListType.All }
						, { "type_braver", ListType.Braver }
						, { "type_shooter", ListType.Shooter }
						, { "type_penetrator", ListType.Penetrator }
						, { "type_mystic", ListType.Mystic }
						, { "type_strider", ListType.Strider }
						, { "type_crusher", ListType.Crusher }
						, { "type_trickstar", ListType.Trickstar }
						, { "type_ignite", ListType.Ignite }
						, { "type_sp", ListType.Sp }
						};
		/// <summary>
		/// Tab keys registered with m_BtnCtr, ordered like ListType. _PushButton uses IndexOf on a
		/// pressed key to tell a tab press from a row press, so this order must stay aligned with
		/// the enum.
		/// </summary>
		private readonly List<string>		m_lstBtnName = new List<string>()
						{
							"Btn_All",
							"Btn_Braver",
							"Btn_Shooter",
							"Btn_Penetrator",
							"Btn_Mystic",
							"Btn_Strider",
							"Btn_Crusher",
							"Btn_Trickster",
							"Btn_Ignite",
							"Btn_Sp"
						};
		/// <summary>
		/// Hierarchy paths under this object for each tab, parallel by index to m_lstBtnName.
		/// </summary>
		private readonly List<string>		m_lstBtnDir = new List<string>()
						{
							"Tab_Type_Category/Btn_All",
							"Tab_Type_Category/Btn_Braver",
							"Tab_Type_Category/Btn_Shooter",
							"Tab_Type_Category/Btn_Penetrator",
							"Tab_Type_Category/Btn_Mystic",
							"Tab_Type_Category/Btn_Strider",
							"Tab_Type_Category/Btn_Crusher",
							"Tab_Type_Category/Btn_Trickster",
							"Tab_Type_Category/Btn_Ignite",
							"Tab_Type_Category/Btn_Sp"
						};
		/// <summary>
		/// Filled by SetTypeButton in m_lstBtnName order and indexed by (int)ListType in
		/// SetButtonSelected and Update.
		/// </summary>
		private readonly List<CButton>		m_lstButton = new List<CButton>();

		private ListType                m_ListType;                 // 素材リストのタブ
		/// <summary>
		/// Number of rows AddListObject appends per call when b_all is false.
		/// </summary>
		private const int				ADD_COUNT = 5;				// 一度に生成する素材のリスト数
		/// <summary>
		/// Number of rows SetListObject fills per Update when b_all is false. CreateMaterialList
		/// also uses it to space out its yields.
		/// </summary>
		private const int				SET_COUNT = 5;				// 一度に生成する素材の数
		/// <summary>
		/// Cap on the summed m_Count over all materials. CheckMaterialAddCount enforces it and
		/// MaterialButtonOnOff reflects it on every row.
		/// </summary>
		private const int				COUNT_MAX = 30;				// 選択できる素材の最大数
		/// <summary>
		/// Index of the next row SetListObject will fill, and the start of its next batch. Reaching
		/// m_lstMaterial.Count sets m_bComplete. Reset puts it back to 0.
		/// </summary>
		public static int				m_SetListCount = 0;			// 作成済み素材リスト数

		// 素材
		public struct Material
		{
			/// <summary>
			/// Material is a value type, so every edit reads an element, changes the copy and
			/// writes it back into m_lstMaterial.
			/// </summary>
			public string				m_strID;				// ID
			public DItemSettingData		m_Data;					// データ
			/// <summary>
			/// Copied from m_iQty. For exp materials GetTotalExpParam treats it as exp per unit;
			/// for stat materials, as the stat amount per unit.
			/// </summary>
			public int					m_Qty;					// 経験値 or 付加量
			public int					m_Have;					// 所持数
			/// <summary>
			/// Picked amount, kept between 0 and m_Have by the button handlers.
			/// </summary>
			public int					m_Count;				// 選択数
		}
		/// <summary>
		/// Static, so the order is shared by every caller: exp materials first, then selectable
		/// stat materials, then stat materials the current character cannot use, each group sorted
		/// by CompareMaterial.
		/// </summary>
		private static List<Material>		m_lstMaterial = new List<Material>();

		// ボタンコントローラー
		private CButtonCtr		m_BtnCtr = new CButtonCtr();

		/// <summary>
		/// Maps a character type ID to a tab key, so the tab matching the selected character shows
		/// its bonus badge.
		/// </summary>
		private readonly Dictionary<string, string>	m_dicType2 = new Dictionary<string, string>()
						{
							{ "type_all", "Btn_All" },
							{ "type_braver", "Btn_Braver" },
							{ "type_shooter", "Btn_Shooter" },
							{ "type_penetrator", "Btn_Penetrator" },
							{ "type_mystic", "Btn_Mystic" },
							{ "type_strider", "Btn_Strider" },
							{ "type_crusher", "Btn_Crusher" },
							{ "type_trickstar", "Btn_Trickster" },
							{ "type_ignite", "Btn_Ignite" },
							{ "type_sp", "Btn_Sp" },
						};	// タイプ2
		/// <summary>
		/// Maps a material's icon type to the tab whose select badge it counts toward; type_all
		/// counts toward Sp. Materials whose icon type is absent here count toward no tab.
		/// </summary>
		private readonly Dictionary<string, ListType>	m_dicType3 = new Dictionary<string, ListType>()
						{
							{ "type_braver", ListType.Braver },
							{ "type_shooter", ListType.Shooter },
							{ "type_penetrator", ListType.Penetrator },
							{ "type_mystic", ListType.Mystic },
							{ "type_strider", ListType.Strider },
							{ "type_crusher", ListType.Crusher },
							{ "type_trickstar", ListType.Trickstar },
							{ "type_ignite", ListType.Ignite },
							{ "type_all", ListType.Sp },
						};	// タイプ3
		private static readonly Dictionary<Galvarex.Game.CIconUtility.ERarityColor, string>		m_dicBaseColor = new Dictionary<Game.CIconUtility.ERarityColor, string>()
						{
							{ Game.CIconUtility.ERarityColor.Copper, "com_ui_icon_rare_base_copper.png" },
							{ Game.CIconUtility.ERarityColor.Silver, "com_ui_icon_rare_base_silver.png" },
							{ Game.CIconUtility.ERarityColor.Gold, "com_ui_icon_rare_base_gold.png" },
						};	// レアリティに対応した素材枠背景の画像名
		private static readonly Dictionary<Galvarex.Game.CIconUtility.ERarityColor, string>		m_dicFrameColor = new Dictionary<Game.CIconUtility.ERarityColor, string>()
						{
							{ Game.CIconUtility.ERarityColor.Copper, "com_ui_icon_rare_frame_copper.png" },
							{ Game.CIconUtility.ERarityColor.Silver, "com_ui_icon_rare_frame_silver.png" },
							{ Game.CIconUtility.ERarityColor.Gold, "com_ui_icon_rare_frame_gold.png" },
						};	// レアリティに対応した素材枠枠の画像名

		// リストタイプ別の枚数
		private Dictionary<ListType, int> m_dicListSelectCount = new Dictionary<ListType, int>()
						{
							{ ListType.Braver, 0 },
							{ ListType.Shooter, 0 },
							{ ListType.Penetrator, 0 },
							{ ListType.Mystic, 0 },
							{ ListType.Strider, 0 },
							{ ListType.Crusher, 0 },
							{ ListType.Trickstar, 0 },
							{ ListType.Ignite, 0 },
							{ ListType.Sp, 0 }
						};
		/// <summary>
		/// Tab path for every tab except All. SetTypeButtonSelect uses it to reach each
		/// Badge_Select, and its keys match m_dicListSelectCount.
		/// </summary>
		private readonly Dictionary<ListType, string>	m_dicType4 = new Dictionary<ListType, string>()
						{
							{ ListType.Braver, "Tab_Type_Category/Btn_Braver" },
							{ ListType.Shooter, "Tab_Type_Category/Btn_Shooter" },
							{ ListType.Penetrator, "Tab_Type_Category/Btn_Penetrator" },
							{ ListType.Mystic, "Tab_Type_Category/Btn_Mystic" },
							{ ListType.Strider, "Tab_Type_Category/Btn_Strider" },
							{ ListType.Crusher, "Tab_Type_Category/Btn_Crusher" },
							{ ListType.Trickstar, "Tab_Type_Category/Btn_Trickster" },
							{ ListType.Ignite, "Tab_Type_Category/Btn_Ignite" },
							{ ListType.Sp, "Tab_Type_Category/Btn_Sp" },
						};	// リストタイプ毎の下部バッジ
		
		// 生成したボタンリスト
		private Dictionary<string, object>	m_dicListItemButton = new Dictionary<string, object>();

		private MODE			m_Mode = MODE.NONE;				// モード
		private Transform		m_Canvas;						// キャンバスへのポインタ
		/// <summary>
		/// Static because the static AddListObject also assigns it. It holds one row child per
		/// material.
		/// </summary>
		private static Transform	m_Content;					// 生成リストのトランスフォーム
		private CAvailableQuestList			m_QuestList;		// クエスト可否リストへのポインタ
		private int				m_SelectIndex;					// 選択中インデックス

		/// <summary>
		/// Set by Reset so the next Update returns at once, skipping SetListObject for that frame.
		/// </summary>
		private bool			m_bReset;
		/// <summary>
		/// While false, SetListItem registers new buttons for the row it fills; once true, rows
		/// only refresh their existing buttons.
		/// </summary>
		private bool			m_bComplete;					// アイテムリストの出力完了
		/// <summary>
		/// Set by _LongPushButton; the next _PushButton call clears it and does nothing else.
		/// </summary>
		private bool			m_bLongPress = false;
		private int				PARAMETER_MAX;

		// チュートリアル用のカーソル
		private CTutorialCursor					m_TutorialCursor;
		/// <summary>
		/// Handle of the running CreateMaterialList, kept so StartCreateMaterialList can stop an
		/// earlier run first.
		/// </summary>
		private IEnumerator						m_HandleCoroutine;						// コルーチンハンドル

		// パラメータ略称
		private readonly string[]			m_strParamNames = new string[] { "hp", "phy_atk", "phy_def", "spe_atk", "spe_def" };

		// Method
		public void Init( Transform canvas, int index )
		{
			// Sets up tabs, rows and badges. The m_Content found here is the row container that
			// Start, Update and the handlers use later.
			m_Canvas = canvas;
			m_SelectIndex = CCharacterEnhancement.m_Instance.GetSelectIndex();
			// Seeds the after-enhancement parameters with zero exp and an all-zero stat array
			// before anything is picked.
			CEnhancementCharacters.MakeAfterParam( m_SelectIndex, 0, new int[5] );

			// ボタン初期化
			m_BtnCtr.Initialize( m_Canvas.gameObject.GetComponent<RectTransform>() );
			// Needs m_BtnCtr initialized on the line above, because the tabs register through it.
			SetTypeButton();

			// コンテントの枠を取得
			m_Content = transform.Find( "Base/Scroll View/Viewport/Content" );

			// 全部オフ
			foreach ( Transform child in m_Content )
			{
				// Leftover rows are hidden; SetListObject reactivates each one as it fills it.
				child.gameObject.SetActive( false );
			}

			// Rebuilds the static material list that the rows are filled from.
			MakeMaterialList();

			// バッジ
			SetButtonBadge();
		}

		//
		// 素材リストを作る
		//
		public static void MakeMaterialList()
		{
			// The three lists give the final order: exp materials, then selectable stat materials,
			// then unusable stat materials.
			List<Material> capacityMaterials = new List<Material>();
			List<Material> selectableMaterials = new List<Material>();
			List<Material> disableMaterials = new List<Material>();
			// One struct is reused for the whole loop; each Add stores a copy, so later iterations
			// do not alter stored entries.
			Material material = new Material();

			// 経験値素材と、強化可能の素材と、強化不可の素材に分ける
			foreach ( var material_have in CMaterials.GetList() )
			{
				// Materials with zero held get no row.
				if ( material_have.m_HaveCount == 0 )
				{
					continue;
				}
				material.m_strID = material_have.m_strID;
				material.m_Data = DItemSetting.GetData( material.m_strID );
				// Materials without item settings are dropped.
				if ( material.m_Data == null )
				{
					continue;
				}
				material.m_Qty = material.m_Data.m_iQty;
				material.m_Have = material_have.m_HaveCount;
				material.m_Count = 0;
				// The category prefix picks the group. A material matching neither prefix is left
				// out of the list entirely.
				if ( material.m_Data.m_sCategorySelect.StartsWith( "chara_exp" ) )
				{
					// 経験値素材
					capacityMaterials.Add( material );
				}
				else if ( material.m_Data.m_sCategorySelect.StartsWith( "para_rfc" ) )
				{
					// パラメーター強化素材
					if ( IsMaterialSelectable( material ) )
					{
						selectableMaterials.Add( material );
					}
					else
					{
						disableMaterials.Add( material );
					}
				}
			}

			// Each group is sorted separately, so the sort never mixes the groups.
			capacityMaterials.Sort( CompareMaterial );
			selectableMaterials.Sort( CompareMaterial );
			disableMaterials.Sort( CompareMaterial );

			// The static list is cleared and refilled in place rather than replaced.
			m_lstMaterial.Clear();
			foreach (Material mat in capacityMaterials)
			{
				m_lstMaterial.Add( mat );
			}
			foreach (Material mat in selectableMaterials)
			{
				m_lstMaterial.Add( mat );
			}
			foreach (Material mat in disableMaterials)
			{
				m_lstMaterial.Add( mat );
			}
		}

		//
		// ソート用
		//
		private static int CompareMaterial( Material a, Material b )
		{
			// 限界突破数値が多いほう
			int result = b.m_Qty - a.m_Qty;
			// Higher m_Qty sorts first: Qty 500 against 100 gives -400, so the 500 item comes
			// ahead. Ties fall back to ascending ID order through string.CompareTo.
			if ( result != 0 )
			{
				return result;
			}

			// IDのほう
			result = a.m_strID.CompareTo( b.m_strID );
			return result;
		}

		//
		// 恒常生成など
		//
		public void Init2()
		{
			// コイン使用料
			SetUseCoin();

			// 増加予定値
			long exp = 0;
			// The five slots follow m_strParamNames: hp, phy_atk, phy_def, spe_atk, spe_def.
			int[] param = new int[5];
			GetTotalExpParam( ref exp, ref param );
			CEnhancementCharacters.MakeAfterParam( CCharacterEnhancement.m_Instance.GetSelectIndex(), exp, param );

			// 増加予定値UI生成
			CEnhancementCharacterInfo.m_Instance.SetExpUI( exp );
			CEnhancementCharacterInfo.m_Instance.SetParamaterUI( param );
		}
		public void Init3( int index )
		{
			// Same refresh as Init2, plus the tab bonus badges.
			Init2();
			// バッジ
			SetButtonBadge();
		}

		public void Reset()
		{
			// Row buttons are unregistered first so they can be registered again once rows refill
			// with m_bComplete false.
			DelButtonAll();
			// 全部非表示
			foreach ( Transform child in m_Content )
			{
				child.gameObject.SetActive( false );
			}
			// 1行目に戻す
			Vector3 pos = m_Content.gameObject.GetComponent<RectTransform>().anchoredPosition3D;
			// Scrolls the list back to its top row.
			m_Content.gameObject.GetComponent<RectTransform>().anchoredPosition3D = new Vector3( pos.x, 0, pos.z );

			// The list is rebuilt because stock may have changed since the last build.
			MakeMaterialList();

			// 全部作る
			m_SetListCount = 0;
			
			// Returns to the All tab and syncs the tab switch states.
			m_ListType = ListType.All;
			// タブの色も直す
			SetButtonSelected( m_ListType );
			m_bComplete = false;
			// Makes the next Update skip a frame; filling restarts from row 0 on the frame after
			// that.
			m_bReset = true;
		}

		/// <summary>
		/// 素材の選択を全部クリアする
		/// </summary>
		public void CountClear()
		{
			// 素材を出す
			if ( ! m_bComplete )
			{
				// The loop below touches every row by index and needs it already filled, so an
				// unfinished list is filled in one go.
				AddListObject( m_Content, true );
				SetListObject( true );
			}
				
			// 素材の選択数のクリア & 表示
			for ( int i = 0; i < m_lstMaterial.Count; i++ )
			{
				Material mat = m_lstMaterial[ i ];
				mat.m_Count = 0;
				// Writes the zeroed copy back into the list.
				m_lstMaterial[ i ] = mat;
					
				SetCount( i );
				// Refreshes this row's buttons, then shows the row only if it still has stock.
				MaterialButtonOnOff( mat );
				
				// 非表示も戻す
				m_Content.GetChild( i ).gameObject.SetActive( ( 0 < mat.m_Have ) );
			}

			// リストを入れ替える(ALLに戻す)
			ListChange();

			// タブのバッジ
			SetTypeButtonSelect();

			// 合計数のクリア & 表示
			TextMeshProUGUI tmp = transform.Find( "Base/Select_Count/Num_Select" ).gameObject.GetComponent<TextMeshProUGUI>();
			tmp.text = "0";

			// コイン使用量
			SetUseCoin();

			// 増加予定値
			long exp = 0;
			int[] param = new int[5];
			GetTotalExpParam( ref exp, ref param );
			CEnhancementCharacters.MakeAfterParam( CCharacterEnhancement.m_Instance.GetSelectIndex(), exp, param );

			// 増加予定値UI生成
			CEnhancementCharacterInfo.m_Instance.SetExpUI( exp );
			CEnhancementCharacterInfo.m_Instance.SetParamaterUI( param );
		}

		//
		// スタート
		//
		private void Start()
		{
			// Publishes this instance through the static pointer.
			m_Instance = this;
			PARAMETER_MAX = CCharacterEnhancement.PARAMETER_MAX;
			// ひとまずオール表示
			m_ListType = ListType.All;
			SetButtonSelected( m_ListType );
			m_bComplete = false;

			//増加合計枚数
			SetTotalCount();

			// 1行目に戻す
			Vector3 pos = m_Content.gameObject.GetComponent<RectTransform>().anchoredPosition3D;
			m_Content.gameObject.GetComponent<RectTransform>().anchoredPosition3D = new Vector3( pos.x, 0, pos.z );

			// Update moves INIT0 to INIT1 to STAY, one frame each, before input is accepted.
			m_Mode = MODE.INIT0;
		}

		//
		// 更新
		//
		private void Update()
		{
			// One-frame pause requested by Reset.
			if ( m_bReset )
			{
				m_bReset = false;
				return;
			}

			// Runs in every mode and fills up to SET_COUNT rows per frame. Once all rows are done,
			// its loop is empty.
			SetListObject();	// 端末の負荷との兼ね合いで、１回のUpdateごとに設定できる数を制限しちゃてる

			switch ( m_Mode )
			{
			case MODE.INIT0:
				m_Mode = MODE.INIT1;
				break;
			case MODE.INIT1:
				m_Mode = MODE.STAY;
				break;
			case MODE.STAY:
				// 基本指タッチ操作受付
				if ( ! CNetworkRequest.isStatusConnecting )
				{
					// Button input is processed only while no network request is running and the
					// parent screen is in ENHANCE mode.
					if ( CCharacterEnhancement.m_Instance.m_Mode == CCharacterEnhancement.MODE.ENHANCE )
					{
						m_BtnCtr.Update();
						// ボタンを戻す
						if ( ! m_lstButton[ (int)m_ListType ].IsSwitchOneWayBtnOn() )
						{
							SetButtonSelected( m_ListType );
						}
					}
				}
				break;
			// ListChange waits until every row is filled.
			case MODE.LIST_CHANGE_WAIT:
				if ( m_bComplete )
				{
					ListChange();
					m_Mode = MODE.STAY;
				}
				break;
			}
		}

		//
		// ボタンを押したら呼ばれる共通処理
		//
		private void _PushButton( CButton i_Btn )
		{
			// Swallows the press that follows a long press.
			if ( m_bLongPress )
			{
				m_bLongPress = false;
				return;
			}

			if ( CNetworkRequest.isStatusConnecting )
			{
				return;
			}

			if ( CCharacterEnhancement.m_Instance.m_Mode != CCharacterEnhancement.MODE.ENHANCE )
			{
				return;
			}

			// タブ
			int type_index = m_lstBtnName.IndexOf( i_Btn.m_Key );
			// A tab key's position in m_lstBtnName is its ListType value; for example, Btn_Mystic
			// is at index 4, which is ListType.Mystic.
			if ( type_index != -1 )
			{
				// チュートリアル中は出来ない
				if ( CCharacterEnhancement.m_Instance.IsTutorial() )
				{
					return;
				}

				// ボタンを押す
				m_ListType = (ListType)type_index;
				SetButtonSelected( m_ListType );
				// 素材を出す
				if ( ! m_bComplete )
				{
					// Tab filtering touches every row, so any rows not yet filled are filled at
					// once.
					AddListObject( m_Content, true );
					SetListObject( true );
				}
				// リストを入れ替える
				ListChange();

				// ＳＥ鳴らす
				CSound.PlaySE(10002, false);
				return;
			}

			// ボタン解析
			int index_selected = 0;
			// Row keys are material ID plus control name. For ID "m01" and key "m01Btn_Add", id
			// becomes "Btn_Add". The first material whose ID is a prefix of the key is taken.
			string id = null;
			Material mat = m_lstMaterial[ 0 ];
			int mat_count = 0;
			for ( int index = 0; index < m_lstMaterial.Count; index++ )
			{
				mat = m_lstMaterial[ index ];
				if ( i_Btn.m_Key.StartsWith( mat.m_strID ) )
				{
					id = i_Btn.m_Key.Substring( mat.m_strID.Length );
					index_selected = index;
					mat_count = mat.m_Count;
					break;
				}
			}
			if ( id == null )
			{
				return;
			}
			// An id with no case, such as the icon's "Icon_Material", changes no count but still
			// runs the refresh below.
			switch ( id )
			{
			case "Btn_Reset":		// 0にする
				// Reset and Decrease write their copy back here; Add and Max go through
				// CheckMaterialAddCount, which writes the list itself.
				mat.m_Count = 0;
				m_lstMaterial[ index_selected ] = mat;
				break;
			case "Btn_Decreease":	// 減らす
				if ( 0 < mat.m_Count )
				{
					mat.m_Count--;
				}
				m_lstMaterial[ index_selected ] = mat;
				break;
			case "Btn_Add":			// 増やす
				// Asks for one more; the total cap, stock or a stat limit can cancel it.
				CheckMaterialAddCount( index_selected, mat_count, mat_count+1 );
				break;
			case "Btn_Max":			// 最大値(極力使わない設定)
				// Targets the whole stock, but the step loop stops at the first limit. With 50
				// held and nothing else picked, it stops at 30 because of COUNT_MAX.
				CheckMaterialAddCount( index_selected, mat_count, mat.m_Have );
				if ( m_TutorialCursor != null )
				{
					// Pressing Max ends the tutorial cursor that SetTutorialMaterial placed on
					// this button.
					m_TutorialCursor.Deactivate();
					m_TutorialCursor = null;
				}
				break;
			}

			SetCount( index_selected );
			SetTotalCount();

			// Coin使用料
			SetUseCoin();

			// ボタン
			for ( int i = 0; i < m_lstMaterial.Count; i++ )
			{
				// Every row is refreshed, not only this one, because reaching the total cap
				// changes the add and max buttons on all rows.
				MaterialButtonOnOff( m_lstMaterial[ i ] );
			}
			// バッジ
			SetTypeButtonSelect();

			// ＳＥ鳴らす
			CSound.PlaySE(10002, false);

			// 増加予定値
			long exp = 0;
			int[] param = new int[5];
			GetTotalExpParam( ref exp, ref param );
			CEnhancementCharacters.MakeAfterParam( CCharacterEnhancement.m_Instance.GetSelectIndex(), exp, param );

			// 増加予定値UI生成
			CEnhancementCharacterInfo.m_Instance.SetExpUI( exp );
			CEnhancementCharacterInfo.m_Instance.SetParamaterUI( param );
		}

		//
		// ボタン長押しの処理
		//
		private void _LongPushButton( CButton i_Btn )
		{
			if ( CCharacterEnhancement.m_Instance.IsTutorial() )
			{
				return;
			}

			m_bLongPress = true;
			
			// ボタン解析
			int index_selected = 0;
			Material mat = m_lstMaterial[ 0 ];
			string id = null;
			int mat_count = 0;
			for ( int index = 0; index < m_lstMaterial.Count; index++ )
			{
				mat = m_lstMaterial[ index ];
				if ( i_Btn.m_Key.StartsWith( mat.m_strID ) )
				{
					id = i_Btn.m_Key.Substring( mat.m_strID.Length );
					index_selected = index;
					mat_count = mat.m_Count;
					break;
				}
			}
			if ( id == null )
			{
				return;
			}
			switch ( id )
			{
			case "Btn_Decreease":	// 減らす
				if ( 0 < mat.m_Count ) {
					// Steps down by ten and clamps at zero; for example, 7 becomes -3, then 0.
					mat.m_Count -= 10;
				}
				if ( mat.m_Count < 0 )
				{
					mat.m_Count = 0;
				}
				m_lstMaterial[ index_selected ] = mat;
				break;
			case "Btn_Add":			// 増やす
				// Asks for ten more, trimmed by the same limits as a single add.
				CheckMaterialAddCount( index_selected, mat_count, mat_count+10 );
				break;
			}
			SetCount( index_selected );
			SetTotalCount();

			// Coin使用料
			SetUseCoin();

			// ボタン
			for ( int i = 0; i < m_lstMaterial.Count; i++ )
			{
				MaterialButtonOnOff( m_lstMaterial[ i ] );
			}
			// バッジ
			SetTypeButtonSelect();

			// ＳＥ鳴らす
			CSound.PlaySE(10002, false);

			// 増加予定値
			long exp = 0;
			int[] param = new int[5];
			GetTotalExpParam( ref exp, ref param );
			CEnhancementCharacters.MakeAfterParam( CCharacterEnhancement.m_Instance.GetSelectIndex(), exp, param );

			// 増加予定値UI生成
			CEnhancementCharacterInfo.m_Instance.SetExpUI( exp );
			CEnhancementCharacterInfo.m_Instance.SetParamaterUI( param );
		}

		//
		// 種類タブのボタンを用意
		//
		private void SetTypeButton()
		{
			CEnhancementCharacters.CParameter param = CEnhancementCharacters.GetParam( CCharacterEnhancement.m_Instance.GetSelectIndex() );
			for ( int i = 0; i < m_lstBtnName.Count; i++ )
			{
				string name = m_lstBtnName[ i ];
				string dir = m_lstBtnDir[ i ];
				// Only tabs not yet registered with m_BtnCtr are set up, so repeat calls add
				// nothing.
				if ( m_BtnCtr.GetButtonObj( name ) == null )
				{
					// 適正キャラバッジ
					if ( name != "Btn_All" && name != "Btn_Sp" && m_dicType2.ContainsKey( param.m_CParam.m_strTypeID ) )
					{
						// On type tabs only, shows the bonus badge where the selected character's
						// type maps to this tab.
						transform.Find( dir + "/Badge_Bonus" ).gameObject.SetActive( m_dicType2[ param.m_CParam.m_strTypeID ] == name );
					}

					// 通常ボタン
					transform.Find( dir ).gameObject.GetComponent<Button>().transition
								= Selectable.Transition.Animation;
					m_lstButton.Add( m_BtnCtr.AddButton( name, transform.Find( dir ).gameObject, _PushButton ) );
				}
			}
		}

		//
		// リストの素材のボタンのOn/Off
		//
		private void MaterialButtonOnOff( Material mat )
		{
			string id = mat.m_strID;
			// A row that has not been filled yet has no button dictionary, so there is nothing to
			// update.
			if ( ! m_dicListItemButton.ContainsKey( id ) )
			{
				return;
			}
			Dictionary<string,CButton> dic = m_dicListItemButton[ id ] as Dictionary<string,CButton>;

			// マックスと最低の表示
			if ( COUNT_MAX <= GetTotalCount() )
			{
				// At the total cap, add and max turn off on every row. Reset and decrease stay
				// usable on selectable rows that have a pick.
				if ( mat.m_Have == 0 || mat.m_Count == 0 || !IsMaterialSelectable( mat ) )
				{
					dic[ id + "Btn_Reset" ].Interactable( false );
					dic[ id + "Btn_Decreease" ].Interactable( false );
				}
				else
				{
					dic[ id + "Btn_Reset" ].Interactable( true );
					dic[ id + "Btn_Decreease" ].Interactable( true );
				}

				dic[ id + "Btn_Add" ].Interactable( false );
				dic[ id + "Btn_Max" ].Interactable( false );
			}
			else
			{
				if ( mat.m_Have == 0 || mat.m_Count == 0 || !IsMaterialSelectable( mat ) )
				{
					dic[ id + "Btn_Reset" ].Interactable( false );
					dic[ id + "Btn_Decreease" ].Interactable( false );
				}
				else
				{
					dic[ id + "Btn_Reset" ].Interactable( true );
					dic[ id + "Btn_Decreease" ].Interactable( true );
				}
	
				// Add and max stay enabled only while stock exceeds the current pick; for example,
				// Have 4 and Count 4 disables both.
				if ( mat.m_Have == 0 || mat.m_Have <= mat.m_Count || !IsMaterialSelectable( mat ) )
				{
					dic[ id + "Btn_Add" ].Interactable( false );
					dic[ id + "Btn_Max" ].Interactable( false );
				}
				else
				{
					dic[ id + "Btn_Add" ].Interactable( true );
					dic[ id + "Btn_Max" ].Interactable( true );
				}
			}
		}

		//
		// ボタンのバッジ
		//
		private void SetButtonBadge()
		{
			CEnhancementCharacters.CParameter param = CEnhancementCharacters.GetParam( CCharacterEnhancement.m_Instance.GetSelectIndex() );
			string type_name = "";
			// Heroines carry their type in separate data, so the source depends on m_bHeroine. An
			// unknown type leaves type_name empty and hides every bonus badge.
			if ( param.m_bHeroine )
			{
				if ( m_dicType2.ContainsKey( param.m_HeroineData.m_sTypeID ) )
				{
					type_name = m_dicType2[ param.m_HeroineData.m_sTypeID ];
				}
			}
			else
			{
				if ( m_dicType2.ContainsKey( param.m_Data.m_sTypeID ) )
				{
					type_name = m_dicType2[ param.m_Data.m_sTypeID ];
				}
			}
			for ( int i = 0; i < m_lstBtnName.Count; i++ )
			{
				string name = m_lstBtnName[ i ];
				if ( name != "Btn_All" && name != "Btn_Sp" )
				{
					GameObject button = m_BtnCtr.GetButtonObj( name );
					if ( button != null )
					{
						button.transform.Find( "Badge_Bonus" ).gameObject.SetActive( type_name == name );
					}
				}
			}
		}

		//
		// 種類タブのボタンバッジの表示切り替え
		//
		private void SetTypeButtonSelect()
		{
			// 全ボタンバッジオフ
			List<ListType> lstKeys1 = new List<ListType>();
			// Keys are gathered first so the counts can be zeroed without writing to the
			// dictionary during its own enumeration.
			foreach ( var pair in m_dicListSelectCount )
			{
				lstKeys1.Add( pair.Key );
			}
			foreach ( ListType key in lstKeys1 )
			{
				m_dicListSelectCount[ key ] = 0;
			}

			// 計算
			for ( int i = 0; i < m_lstMaterial.Count; i++ )
			{
				Material mat = m_lstMaterial[ i ];
				// Adds each material's pick count to the tab its icon type maps to.
				if ( m_dicType3.ContainsKey( mat.m_Data.m_sIconTypeSelect ) )
				{
					ListType type = m_dicType3[ mat.m_Data.m_sIconTypeSelect ];
					m_dicListSelectCount[ type ] += mat.m_Count;
				}
			}
			foreach ( var pair in m_dicListSelectCount )
			{
				string dir = m_dicType4[ pair.Key ];
				// A tab's select badge shows when at least one picked unit counts toward it.
				transform.Find( dir + "/Badge_Select" ).gameObject.SetActive( 0 < pair.Value );
			}
		}

		//
		// 辞書とボタンを削除(エンハンスで戻った時に必要)
		//
		private void DelButtonAll()
		{
			// Unregisters every row button from m_BtnCtr and empties the per-row dictionaries, so
			// later SetListItem calls with m_bComplete false register fresh ones.
			foreach ( var pair1 in m_dicListItemButton )
			{
				Dictionary<string, CButton> dic = pair1.Value as Dictionary<string, CButton>;
				foreach ( var pair2 in dic )
				{
					m_BtnCtr.DelButton( pair2.Value );
				}
				dic.Clear();
			}
			m_dicListItemButton.Clear();
		}

		//
		// 辞書とボタンを削除
		//
		private void DelButton( string str_key )
		{
			// Removes the buttons of one row, found by its row name, and then drops that row's
			// entry.
			Dictionary<string, CButton> dic = m_dicListItemButton[ str_key ] as Dictionary<string,CButton>;
			foreach ( var pair2 in dic )
			{
				m_BtnCtr.DelButton( pair2.Key );
			}
			dic.Clear();
			m_dicListItemButton.Remove( str_key );
		}

		//
		// ボタンの押し効果
		//
		private void SetButtonSelected( ListType type )
		{
			for ( int i = 0; i < m_lstButton.Count; i++ )
			{
				// The chosen tab gets the one-way switch animation and is switched on; every other
				// tab is switched off.
				if ( i == (int)type )
				{
					m_lstButton[ i ].SetAnimeForm( CButton.EAnimeForm.SwitchOneWay );
					m_lstButton[ i ].SetSwitch(true);
				}
				else
				{
					m_lstButton[ i ].SetSwitch(false);
				}
			}
		}

		//
		// リストの生成
		//
		public static void AddListObject( Transform content, bool b_all = false )
		{
			// Static so it can be called without an instance; it also stores the content for later
			// use.
			m_Content = content;

			// When the content is empty, the row prefab is loaded once as hidden child 0, which is
			// then cloned as a template.
			if (m_Content.childCount == 0)
			{
				// 枠が無ければ生成するよ
                SelbeDex.CResource.LoadPrefab("Content_Material_Count.prefab", "Content_Material_Count", m_Content, SelbeDex.UtDefine.EAssetBundleType.UI_Chara_Strength).SetActive(false);
            }

            GameObject child = content.GetChild( 0 ).gameObject;
			int count = m_Content.childCount;

			// Starts at the current child count, so each call only appends. With 10 materials, 5
			// children and b_all false, it creates rows 5 to 9.
			int index_begin = count;
			int index_end = ( b_all ? m_lstMaterial.Count : index_begin + ADD_COUNT );
			if ( m_lstMaterial.Count < index_end )
			{
				index_end = m_lstMaterial.Count;
			}
			for ( int i = index_begin; i < index_end; i++ )
			{
				// 枠が足りない記は生成
				Transform t = ( count <= i ) ? GameObject.Instantiate( child, m_Content ).transform : m_Content.GetChild( i );
				// Newly created rows stay hidden until SetListObject fills them.
				t.gameObject.SetActive( false );
			}
		}

		//
		// リストのオブジェクトの設定
		//
		private void SetListObject(bool b_all = false)
		{
			// Continues from m_SetListCount and stops at the smallest of batch end, child count
			// and material count. With 12 materials, 12 children and a count of 10, the end of 15
			// drops to 12, so rows 10 and 11 are filled.
			int index_begin = m_SetListCount;
			int index_end = (b_all ? m_lstMaterial.Count : index_begin + SET_COUNT);
			if ( m_Content.childCount < index_end )
			{
				index_end = m_Content.childCount;
			}
			if ( m_lstMaterial.Count < index_end )
			{
				index_end = m_lstMaterial.Count;
			}
			for (int i = index_begin; i < index_end; i++)
			{
				Transform child = m_Content.GetChild(i);
				if (child != null)
				{
					Material mat = m_lstMaterial[ i ];
					child.gameObject.SetActive(true);
					// The row is renamed to the material ID, which becomes the prefix of all its
					// button keys.
					child.name = mat.m_strID;
					SetListItem( mat, child );
					MaterialButtonOnOff( mat );

					m_SetListCount++;
				}
			}
			// With an empty material list, the count 0 equals the list size, so m_bComplete turns
			// true at once.
			if (m_SetListCount == m_lstMaterial.Count)
			{
				m_bComplete = true;
			}
		}

		// 全部素材が出た後に呼ばれるよ
		public void StartCreateMaterialList()
		{
			// Drops all row buttons and rebuilds the list. An earlier run of the coroutine is
			// stopped so that two runs never fill rows together.
			DelButtonAll();
			MakeMaterialList();
			if ( m_HandleCoroutine != null )
			{
				StopCoroutine( m_HandleCoroutine );
				m_HandleCoroutine = null;
			}
			m_HandleCoroutine = CreateMaterialList();
			StartCoroutine( m_HandleCoroutine );
		}

		//
		// 素材リスト作成
		//
		private IEnumerator CreateMaterialList()
		{
			// Child 0 is the template cloned for missing rows.
			GameObject baseObject = m_Content.GetChild(0).gameObject;

			// 最初に生成できる数の素材リストをDeActiveで生成しておく
			int count = m_Content.childCount;
			// Ensures one hidden row per material, cloning child 0 as needed. Children beyond the
			// list size are left as they are.
			for (int i = 0; i < m_lstMaterial.Count; i++)
			{
				// 枠が足りない記は生成
				Transform t = (count <= i) ? GameObject.Instantiate(baseObject, m_Content).transform : m_Content.GetChild(i);
				t.gameObject.SetActive(false);
			}
			// Waits one frame after creating rows before filling them.
			yield return null;

			for (int index = 0; index < m_lstMaterial.Count; index++)
			{
				Transform content_child = m_Content.GetChild(index);
				// Rows here are named by material ID, as SetListObject does, so button keys match.
				content_child.name = m_lstMaterial[ index ].m_strID;
				content_child.gameObject.SetActive(true);
				// m_bComplete is cleared around SetListItem so that this row registers new
				// buttons, then restored.
				bool bComplete = m_bComplete;
				m_bComplete = false;
				SetListItem(m_lstMaterial[ index ], content_child);
				m_bComplete = bComplete;
				// ボタンオンオフ
				MaterialButtonOnOff(m_lstMaterial[ index ] );
				// 連続した作業だと、見た目固まってしまう
				if (0 == ( index % SET_COUNT )) {
					// Yields after rows 0, 5, 10 and so on, so the first frame fills one row and
					// later frames fill five.
					yield return null;
				}
			}
		}

		//
		// リストのオブジェクトの１個１個の設定
		//
		private void SetListItem( Material mat, Transform content_child )
		{
			Transform trans = content_child.Find( "Object" );
			Dictionary<string, CButton> dic = new Dictionary<string, CButton>();

			// Unselectable materials show a dark overlay.
			bool bSelectable = IsMaterialSelectable( mat );

			// 未選択時の暗くする(ボタン両側から掛かっちゃってるので位置を変更) 
			trans.Find( "Base_Disable" ).gameObject.SetActive( ! bSelectable );

			// アイコン(装飾)
			Transform icon = trans.Find( "Icon_Material/Icon_Material_112x112_Var_Strengthen/Object" );
			Galvarex.Game.CIconUtility.ERarityColor eRarityColor = Game.CIconUtility.GetRarityColor( mat.m_Data.m_sRarityID, 0 );
			// Icon children are matched by name; any other child is left untouched.
			foreach ( Transform obj in icon )
			{
				if ( obj.name == "Base" )
				{
					// 素材枠背景
					obj.gameObject.GetComponent<Image>().sprite = CGameWork.GetSpriteAtlasParts( "CommonUI", Galvarex.Game.CIconUtility.GetIconBase( eRarityColor ) );
				}
				else if ( obj.name == "Icon_Thumbnail" )
				{
					// 素材アイコン
					CheckOpenAssetBundle( mat.m_Data.m_sIcon + ".arc" );
					// A null sprite leaves the image as it was.
					UnityEngine.Sprite sp = SelbeDex.CResource.LoadSpriteCreate( "Item/" + mat.m_Data.m_sIcon + ".png", 
							SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1f );
					if ( sp != null )
					{
						Image img = obj.gameObject.GetComponent<Image>();
						img.sprite = sp;
						img.color = Color.white;
					}
				}
				else if ( obj.name == "Frame" )
				{
					// 素材枠
					obj.gameObject.GetComponent<Image>().sprite = CGameWork.GetSpriteAtlasParts( "CommonUI", Galvarex.Game.CIconUtility.GetIconFrame( eRarityColor ) );
				}
				else if ( obj.name == "Icon_Type" )
				{
					// 素材タイプ
					string fname = "Class/" + Galvarex.Game.CIconUtility.GetTypeIcon( mat.m_Data ) + ".png";
					Image img = obj.gameObject.GetComponent<Image>();
					img.sprite = CResource.LoadSpriteCreate( fname,
							SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1f );
					img.color = Color.white;
				}
			}

			// アイコン自体のボタン
			string key = content_child.name + "Icon_Material";
			// The key built above is the row name plus "Icon_Material"; the row was named with the
			// material ID before this call.
			Transform material_button = trans.Find( "Icon_Material/Icon_Material_112x112_Var_Strengthen" );
			GameObject material_button_obj = material_button.gameObject;
			material_button_obj.GetComponent<Button>().transition = Selectable.Transition.Animation;
			// A new button is registered only while m_bComplete is false; otherwise the existing
			// one is fetched from m_BtnCtr.
			if ( ! m_bComplete )
			{
				dic[ key ] = m_BtnCtr.AddButton( key, material_button_obj, _PushButton );
			}
			CButton btn = ( dic.ContainsKey( key ) ) ? dic[ key ] : m_BtnCtr.GetButton( key );

			// ボタンOn//Off
			if ( btn != null )
			{
				btn.Enable( true );
				btn.Interactable( true );
				// Selectable materials disable the icon button entirely; unselectable ones keep it
				// enabled but not interactable.
				if ( bSelectable )
				{
					// 非セレクタ
					btn.Enable( false );
				}
				else
				{
					btn.Interactable( false );
				}
			}

			// 使用数
			foreach ( Transform child in trans.Find( "Area_Count" ) )
			{
				// 数字
				if ( child.name == "Use_Count" )
				{
					TextMeshProUGUI tmp = child.GetChild( 0 ).gameObject.GetComponent<TextMeshProUGUI>();
					tmp.text = mat.m_Count.ToString();
				// リセットボタン
				}else if ( child.name == "Btn_Reset" )
				{
					key = content_child.name + child.name;
					child.gameObject.GetComponent<Button>().transition = Selectable.Transition.Animation;
					if ( ! m_bComplete )
					{
						dic[ key ] = m_BtnCtr.AddButton( key, child.gameObject, _PushButton );
					}
				// 減らすボタン
				}
				else if ( child.name == "Btn_Decreease" )
				{
					key = content_child.name + child.name;
					child.gameObject.GetComponent<Button>().transition = Selectable.Transition.Animation;
					if ( ! m_bComplete )
					{
						// Decrease and Add also accept long presses, repeating while held, which
						// route to _LongPushButton.
						dic[ key ] = m_BtnCtr.AddButton( key, child.gameObject, _PushButton, null, null, null, _LongPushButton ); 
						dic[ key ].m_bLongPressRepeat = true;
					}
				// 増やすボタン
				}
				else if ( child.name == "Btn_Add" )
				{
					key = content_child.name + child.name;
					child.gameObject.GetComponent<Button>().transition = Selectable.Transition.Animation;
					if ( ! m_bComplete )
					{
						dic[ key ] = m_BtnCtr.AddButton( key, child.gameObject, _PushButton, null, null, null, _LongPushButton );
						dic[ key ].m_bLongPressRepeat = true;
					}
				// 最大ボタ
				}
				else if ( child.name == "Btn_Max" )
				{
					key = content_child.name + child.name;
					child.gameObject.GetComponent<Button>().transition = Selectable.Transition.Animation;
					if ( ! m_bComplete )
					{
						dic[ key ] = m_BtnCtr.AddButton( key, child.gameObject, _PushButton );
					}
				}
			}

			// 所持数
			TextMeshProUGUI text_have = trans.Find( "Text_Possesion/Num_Possesion" ).gameObject.GetComponent<TextMeshProUGUI>();
			text_have.text = SelbeDex.CString.ChangeCommaNumber( mat.m_Have );

			// 名前
			TextMeshProUGUI text_name = trans.Find( "Text_Name_Material" ).gameObject.GetComponent<TextMeshProUGUI>();
			text_name.text = mat.m_Data.m_sName;

			// Each row starts in the unpicked look; SetCount switches to Base_Active once a count
			// is nonzero.
			trans.Find( "Base_Active" ).gameObject.SetActive( false );
			trans.Find( "Base_Normal" ).gameObject.SetActive( true );

			// 生成したボタンを保存
			if ( ! m_bComplete )
			{
				// Stored under the row name so MaterialButtonOnOff, DelButton and the tutorial
				// methods can find the row's buttons.
				m_dicListItemButton[ content_child.name ] = dic;
			}
		}

		private static bool IsMaterialSelectable( Material mat )
		{
			bool bSelectable = true;
			// Only stat materials can be restricted; materials in any other category are always
			// selectable here.
			if ( mat.m_Data.m_sCategorySelect.StartsWith( "para_rfc" ) )
			{
				// パラメーター強化の制限
				if ( !mat.m_Data.m_sCharaTypeSelect.StartsWith( "none" ) )
				{
					// A stat material whose chara type does not start with "none" is usable only
					// when it equals the character's type ID, read from the heroine data for
					// heroines.
					CEnhancementCharacters.CParameter param = CEnhancementCharacters.GetParam( CCharacterEnhancement.m_Instance.GetSelectIndex() );
					string type_id = ( param.m_bHeroine ) ? param.m_HeroineData.m_sTypeID : param.m_Data.m_sTypeID;
					if ( mat.m_Data.m_sCharaTypeSelect != type_id
						&& mat.m_Data.m_sCharaTypeSelect != "none" )
					{
						bSelectable = false;
					}
				}
			}
			return bSelectable;
		}

		//
		// リスト入換
		//
		private void ListChange()
		{
			for (int i = 0; i < m_Content.childCount; i++)
			{
				// Children past the material count are hidden.
				if (m_lstMaterial.Count <= i)
				{
					// 素材数が生成済みより小さかったら無効化
					m_Content.GetChild(i).gameObject.SetActive(false);
				} else {
					Material mat = m_lstMaterial[ i ];
					Transform trans = m_Content.GetChild(i);
					// On any tab but All, a row shows only when its icon type equals that tab's
					// string in m_dicListType; the Sp tab matches "type_all".
					bool bIsActive = true;
					// タイプが合わなかったら無効化
					// ただし 全て(MD.DItemSettingData.STR_TYPE_ALL) は、勘定
					if ( m_ListType != ListType.All && m_dicListType[ m_ListType ] != mat.m_Data.m_sIconTypeSelect )
					{
						bIsActive = false;
					}
					trans.gameObject.SetActive( bIsActive );
				}
			}
			// ずれるのをリセット
			Vector3 pos = m_Content.gameObject.GetComponent<RectTransform>().anchoredPosition3D;
			// Scrolls back to the top after filtering.
			m_Content.gameObject.GetComponent<RectTransform>().anchoredPosition3D = new Vector3( pos.x, 0, pos.z );
		}

		//
		// 選択数を設定
		//
		private void SetCount( int index )
		{
			// 且つ、消費数
			TextMeshProUGUI text_have = m_Content.GetChild( index ).Find( "Object/Text_Possesion/Num_Possesion" ).gameObject.GetComponent<TextMeshProUGUI>();
			// Child index equals material index. This refreshes stock, pick count and background;
			// a count of 3 shows Base_Active and hides Base_Normal.
			text_have.text = CString.ChangeCommaNumber( m_lstMaterial[ index ].m_Have );

			TextMeshProUGUI text = m_Content.GetChild( index ).Find( "Object/Area_Count/Use_Count/Num_Use" ).gameObject.GetComponent<TextMeshProUGUI>();
			Material mat = m_lstMaterial[ index ];
			text.text = mat.m_Count.ToString();

			// 背景を暗くする
			m_Content.GetChild(index).Find("Object/Base_Active").gameObject.SetActive(m_lstMaterial[index].m_Count != 0);
			m_Content.GetChild(index).Find("Object/Base_Normal").gameObject.SetActive(m_lstMaterial[index].m_Count == 0);
		}

		//
		// 合計増加数表示
		//
		private void SetTotalCount()
		{
			TextMeshProUGUI text_count = transform.Find( "Base/Select_Count/Num_Select" ).gameObject.GetComponent<TextMeshProUGUI>();
			text_count.text = GetTotalCount().ToString();
		}

		//
		// 合計増加数取得
		//
		public int GetTotalCount()
		{
			// Sum of picks over all materials; this is the number COUNT_MAX caps.
			int count = 0;
			foreach ( Material mat in m_lstMaterial )
			{
				count += mat.m_Count;
			}
			return count;
		}

		//
		// 要ゴールド設定
		//
		private void SetUseCoin()
		{
			CEnhancementCharacters.CParameter param = CEnhancementCharacters.GetParam( CCharacterEnhancement.m_Instance.GetSelectIndex() );
			// The level picks the per-unit cost entry for exp materials.
			int level = param.m_Level;
			// 合計コイン取得
			long coin = 0;
			foreach ( Material mat in m_lstMaterial )
			{
				if ( mat.m_Count != 0 )
				{
					long coin2 = 0;
					if ( mat.m_Data.m_sCategorySelect.StartsWith( "chara_exp" ) )
					{
						// 経験値素材
						DCharacterGrowthOpData data = DCharacterGrowthOp.GetData( param.m_RarityData.m_sReinBasicCost );
						if ( data != null )
						{
							// Exp cost per unit is growth-table entry level minus one times the
							// count; level 5 reads entry 4. Stat materials instead use a flat
							// rarity cost per unit, so 3 picks at 200 cost 600.
							coin2 = data.m_lOp[ level - 1 ] * mat.m_Count;
						}
					}
					else if ( mat.m_Data.m_sCategorySelect.StartsWith( "para_rfc" ) )
					{
						// パラメータ強化素材
						coin2 = param.m_RarityData.m_lParamRfcCost * mat.m_Count;
					}
					coin += coin2;
				}
			}
			// Pushes the summed cost to the parent screen.
			CCharacterEnhancement.m_Instance.SetCoinUI( coin );
		}

		//
		// 選択済み素材の経験値＆パラメータ取得
		// @param param [o]パラメータ強化。順に"hp", "phy_atk", "phy_def", "spe_atk", "spe_def"
		//
		public void GetTotalExpParam( ref long exp, ref int[] param )
		{
			// Outputs are zeroed first, so repeated calls do not accumulate.
			exp = 0;
			for ( int i = 0; i < param.Length; i++ )
			{
				param[ i ] = 0;
			}
			CEnhancementCharacters.CParameter cparam = CEnhancementCharacters.GetParam( CCharacterEnhancement.m_Instance.GetSelectIndex() );
			foreach ( Material mat in m_lstMaterial )
			{
				if ( mat.m_Count != 0 )
				{
					if ( mat.m_Data.m_sCategorySelect.StartsWith( "chara_exp" ) )
					{
						// 経験値素材
						float bonus = 1.0f;
						// type_all exp materials get a fixed 1.2 multiplier. Others use the
						// per-material table keyed by the character's type, or 1.0 when there is
						// no entry.
						if ( mat.m_Data.m_sIconTypeSelect == "type_all" )
						{
							bonus = 1.2f;
						}
						else
						{
							DReinforceBonusCharacterData data = DReinforceBonusCharacter.GetData( mat.m_strID );
							if ( data != null )
							{
								bonus = data.m_MagData[ cparam.m_CParam.m_strTypeID ];
							}
						}
						// The multiplier is applied and truncated per unit, then multiplied by the
						// count: Qty 100, bonus 1.2 and 3 picks give 120 × 3 = 360.
						int exp_all = (int)( mat.m_Qty * bonus );
						exp += exp_all * mat.m_Count;
					}
					else if ( mat.m_Data.m_sCategorySelect.StartsWith( "para_rfc" ) )
					{
						// パラメータ強化素材
						for ( int j = 0; j < m_strParamNames.Length; j++ )
						{
							// ステータスの同定
							if ( mat.m_Data.m_sApplyParamSelect == m_strParamNames[ j ] )
							{
								// The slot is found by matching the apply-param name; a name not
								// in m_strParamNames adds nothing.
								param[ j ] += mat.m_Qty * mat.m_Count;
								break;
							}
						}
					}
				}
			}
		}

		//
		// 選択済み素材を返す
		//
		public string[] GetUseMaterial()
		{
			// Each ID repeats once per pick, in list order: 2 of A and 1 of B give A, A, B.
			List<string> lstUseMaterial = new List<string>();
			foreach ( Material mat in m_lstMaterial )
			{
				for ( int i = 0; i < mat.m_Count; i++ )
				{
					lstUseMaterial.Add( mat.m_strID );
				}
			}
			string[] arrUseMaterial = new string[ lstUseMaterial.Count ];
			for ( int i = 0; i < arrUseMaterial.Length; i++ )
			{
				arrUseMaterial[ i ] = lstUseMaterial[ i ];
			}
			return arrUseMaterial;
		}

		//
		// 素材使用
		//
		public void UseMaterial()
		{
			// Subtracts picks from stock. A row whose stock reaches zero has its buttons
			// unregistered and its object destroyed, and its index is recorded for removal.
			List<int> lstDelete = new List<int>();
			for ( int i = 0; i < m_lstMaterial.Count; i++ )
			{
				Material mat = m_lstMaterial[ i ];
				// 所持数から減らす
				mat.m_Have -= mat.m_Count;
				if ( mat.m_Have == 0 )
				{
					GameObject obj = m_Content.Find( mat.m_strID ).gameObject;
					DelButton( obj.name );
					m_BtnCtr.DelButton( obj.name );
					GameObject.Destroy( obj );
					lstDelete.Add( i );
				}
				m_lstMaterial[ i ] = mat;
			}
			// Indices are removed from highest to lowest so earlier removals do not shift later
			// ones; indices 2 and 5 remove 5, then 2.
			lstDelete.Sort( ( a, b ) => b - a );	// 多い方が前に来るように
			for ( int i = 0; i < lstDelete.Count; i++ )
			{
				m_lstMaterial.RemoveAt( lstDelete[ i ] );
			}
		}

		//
		// 素材選択数確認
		//
		private void CheckMaterialAddCount( int index, int before_count, int after_count )
		{
			// Nothing is added once the total has reached COUNT_MAX.
			if ( COUNT_MAX <= GetTotalCount() )
			{
				return;
			}

			// この素材を選択したとして、パラメーターとしてどれだけ増えるかを計算
			int index_selected = CCharacterEnhancement.m_Instance.GetSelectIndex();
			long exp = 0;
			int[] param = new int[ 5 ];
			// The projection is refreshed from the current picks so the limit checks below see the
			// present after-state.
			GetTotalExpParam( ref exp, ref param );
			CEnhancementCharacters.MakeAfterParam( index_selected, exp, param );

			int total_count = GetTotalCount();
			int diff_count = after_count - before_count;
			// Adds one unit per pass and re-projects after each, so limits are checked against the
			// running result. With a total of 28 and a request for 5, it stops after 2.
			for ( int i = 0; i < diff_count; i++ )
			{
				if ( COUNT_MAX <= total_count + i )
				{
					// 素材を上限数選択済み
					break;
				}
				// Read fresh each pass because the previous pass wrote an updated copy back.
				Material mat = m_lstMaterial[ index ];
				if ( mat.m_Have <= mat.m_Count )
				{
					// 所持素材すべて選択済み
					break;
				}
				// An exp material stops adding once the projected character has hit its level
				// limit.
				if ( mat.m_Data.m_sCategorySelect.StartsWith( "chara_exp" ) )
				{
					// 経験値素材
					if ( CEnhancementCharacters.GetAfterParam().IsLevelLimit() )
					{
						// キャラレベルが限界到達済み
						return;
					}
				}
				else if ( mat.m_Data.m_sCategorySelect.StartsWith( "para_rfc" ) )
				{
					// ステータス強化素材
					if ( mat.m_Data.m_sApplyParamSelect == "hp" )
					{
						// Each stat material stops once its own stat's enhancement cap is reached
						// in the projection.
						if ( CEnhancementCharacters.GetAfterParam().IsEnhHpMax() )
						{
							// HP強化済み
							break;
						}
					}
					else if ( mat.m_Data.m_sApplyParamSelect == "phy_atk" )
					{
						if ( CEnhancementCharacters.GetAfterParam().IsEnhPhyAtkMax() )
						{
							// 物攻強化済み
							break;
						}
					}
					else if ( mat.m_Data.m_sApplyParamSelect == "phy_def" )
					{
						if ( CEnhancementCharacters.GetAfterParam().IsEnhPhyDefMax() )
						{
							// 物防強化済み
							break;
						}
					}
					else if ( mat.m_Data.m_sApplyParamSelect == "spe_atk" )
					{
						if ( CEnhancementCharacters.GetAfterParam().IsEnhSpeAtkMax() )
						{
							// 魔攻強化済み
							break;
						}
					}
					else if ( mat.m_Data.m_sApplyParamSelect == "spe_def" )
					{
						if ( CEnhancementCharacters.GetAfterParam().IsEnhSpeDefMax() )
						{
							// 魔防強化済み
							break;
						}
					}
				}
				// The new count is stored first so that GetTotalExpParam below includes it in the
				// projection.
				mat.m_Count++;
				m_lstMaterial[ index ] = mat;
				// 増加予定値
				exp = 0;
				param = new int[ 5 ];
				GetTotalExpParam( ref exp, ref param );
				CEnhancementCharacters.MakeAfterParam( index_selected, exp, param );
			}
		}

		//
		// 指定した素材を増やせる状態にする
		//
		public void SetTutorialMaterial( string str_material_id )
		{
			// Finds the row for the ID and places a tutorial cursor on its Btn_Max button; the row
			// must already have registered buttons.
			for ( int i = 0; i < m_lstMaterial.Count; i++ )
			{
				if ( m_lstMaterial[ i ].m_strID == str_material_id )
				{
					Transform child = m_Content.GetChild( i );
					string key = child.name;
					Dictionary<string, CButton> pair0 = m_dicListItemButton[ key ] as Dictionary<string, CButton>;
					m_TutorialCursor = CTutorialCursor.Activate( pair0[ key + "Btn_Max" ],
							CTutorialCursor.Position.Top, null, 0.5f,
							CTutorialCursor.FrameDescription.NewDescription
									( CTutorialCursor.FrameType.Box,
									new Vector2( 50, 50 ),
									Vector2.zero ) );
					break;
				}
			}
		}

		//
		// 指定した素材が存在するかどうか
		//
		public bool IsMaterialExist( string str_material_id )
		{
			// True only when the material is listed and its row has a registered Btn_Max, which is
			// what SetTutorialMaterial needs.
			bool bRet = false;
			for ( int i = 0; i < m_lstMaterial.Count; i++ )
			{
				if ( m_lstMaterial[ i ].m_strID == str_material_id )
				{
					Transform child = m_Content.GetChild( i );
					string key = child.name;
					if ( m_dicListItemButton.ContainsKey( key ) )
					{
						Dictionary<string, CButton> pair0 = m_dicListItemButton[ key ] as Dictionary<string, CButton>;
						string key_max = key + "Btn_Max";
						if ( pair0.ContainsKey( key_max ) )
						{
							bRet = true;
							break;
						}
					}
				}
			}
			return bRet;
		}
	}
}
