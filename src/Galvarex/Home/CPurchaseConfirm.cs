/*
 * Runs a purchase confirmation window with three flows: an in-game exchange paid with an item or
 * coins, a real-money billing purchase, and a currency-shortage notice. Each Open variant fills
 * shared fields (price, count, amount held, reward rows), works out the balance after purchase,
 * rebuilds the row UI through a coroutine and sets m_Mode. Update then steps a per-frame state
 * machine from OPEN to MAIN and on through network or billing states to END. Button handlers
 * change the count and recompute affordability, and OK starts either a shop exec request or a shop
 * check followed by a platform purchase. Callers poll IsOpen/IsClose/IsCancel/IsSuccess and reset
 * them with FlagClear, and Init must run before any Open because Open uses the buttons it
 * registers.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Galvarex.Battle.Result;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;
using Obdanor.Feature;
using SelbeDex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Galvarex.Home
{
	/// <summary>
	/// 購入確認.
	/// </summary>
	public class CPurchaseConfirm : CAssetBundleCollectorMonoBehaviour
	{
		//----------
		//ENUM定義.
		//----------

		/// <summary>
		/// ショップ種別.
		/// </summary>
		private enum SHOP_TYPE
		{
			/// <summary>
			/// Set by the CProduct overload of Open; CalcAfterCurrency treats a held amount of -1
			/// specially only for this type, and UpdateAfterCurrencyUI hides the currency panel for
			/// it.
			/// </summary>
			BILLING,	//アイテム購入.
			/// <summary>
			/// Set by Open and OpenExt; on OK it sends ReqApiShopExec, unless event exchange mode
			/// is on.
			/// </summary>
			EXCHANGE,	//交換所.
			/// <summary>
			/// Set only by OpenShortage, which hides OK and goes straight to MODE.END.
			/// </summary>
			SHORTAGE,	//キャッシュ購入.
		}

		/// <summary>
		/// 購入タイプ.
		/// </summary>
		private enum TYPE
		{
			/// <summary>
			/// Only the starting value; every Open variant replaces it with SINGLE, MULTI or SET
			/// before building the list.
			/// </summary>
			NONE,
			SINGLE,	//数量１のみ.
			/// <summary>
			/// Chosen only when the reward list has fewer than two rows and the purchase limit is
			/// at least 2; it is the only type that enables the slider and the Add/Dec buttons.
			/// </summary>
			MULTI,	//スライドで数量増減.
			/// <summary>
			/// Chosen when the reward list has two or more rows; the slider panel is hidden, so
			/// m_Count stays at the value set by Open.
			/// </summary>
			SET,	//グループ.
		}

		/// <summary>
		/// 価格通貨.
		/// </summary>
		private enum CURRENCY
		{
			/// <summary>
			/// Picks the "pt" wording in UpdateAfterCurrencyUI; the exchange Opens set OTHER
			/// instead.
			/// </summary>
			REAL_MONEY,
			RESOURCE_CUBE,
			RARE_CUBE,
			PRECIOUS_CUBE,
			MEDAL,
			OP,
			OTHER,
		};

		/// <summary>
		/// 購入情報.
		/// </summary>
		public struct BUY_INFO
		{
			//商品情報.
			public string	m_strShopID;
			/// <summary>
			/// Key for ReqApiShopExec and ReqApiShopCheck, and for looking up the product group
			/// name in UpdateAfterCurrencyUI.
			/// </summary>
			public string	m_strProductGroupID;
			/// <summary>
			/// Assigned only by the billing Open.
			/// </summary>
			public bool		m_bBuyStone;
			public string	m_strCurrencyID;

			/// <summary>
			/// Shown in the "purchased" message in RESULT_1 and PURCHASE_RESULT_2.
			/// </summary>
			public string	m_strProductGroupName;
			public string	m_strCurrencyName;
			public string	m_strCurrencyIcon;

			/// <summary>
			/// Copied from m_Count when OK is pressed; PURCHASE_RESULT_2 multiplies each row's
			/// per-unit count by it.
			/// </summary>
			public int		m_Count;

			/// <summary>
			/// The Before values are filled when OK is pressed; the After stone values start equal
			/// to them, and PURCHASE_RESULT_2 overwrites them for stone rows.
			/// </summary>
			public long		m_BeforeHave;
			public long		m_BeforePaid;
			public long		m_BeforeExtra;
			public long		m_BeforeGame;
			public long		m_AfterHave;
			public long		m_AfterPaid;
			public long		m_AfterExtra;
			public long		m_AfterGame;

			/// <summary>
			/// Set only by the billing Open; passed to the platform purchase call and to the
			/// purchase report.
			/// </summary>
			public string	m_strProductID;
		};

		/// <summary>
		/// One reward row built by SetItemList, with exactly one of the four data references set;
		/// m_Count is per purchase unit, m_Have is the current holding, and m_Limit caps the
		/// post-purchase display, with 0 meaning no cap.
		/// </summary>
		public struct ITEM
		{
			public DItemSettingData				m_Item;
			public DItemIllusionStoneData		m_Stone;
			public DCharacterData				m_Character;
			public DFragmentData				m_Fragment;

			public int		m_Count;
			public long		m_Have;
			public long		m_Limit;
		};

		/// <summary>
		/// Update switches on this each frame; the PURCHASE_* states are used only by the billing
		/// flow and RESULT/RESULT_1 only by the exchange flow.
		/// </summary>
		private enum MODE
		{
			OPEN,	//オープン待ち.
			MAIN,	//メイン.
			ERROR_DIALOG,	//ワーニングダイアログ.
			/// <summary>
			/// Entered after ReqApiShopExec is sent or from OpenExtConfirm; it waits for the
			/// request to finish before refreshing player data.
			/// </summary>
			RESULT,			//送信.
			RESULT_1,

			/// <summary>
			/// Held while the BtlResult scene is loaded; the window stays up behind it.
			/// </summary>
			NEW_JOIN,	//新規キャラ加入.

			/// <summary>
			/// Waits for the ReqApiShopCheck response before starting the platform purchase.
			/// </summary>
			PURCHASE_PRECHECK,		//課金処理：事前チェック.
			PURCHASE_RESULT_0,		//課金処理：アテスト送信.
			/// <summary>
			/// Entered when the purchase manager finishes with neither cancel nor success, after
			/// Resume has been called.
			/// </summary>
			PURCHASE_RESULT_RESUME,	//課金処理：レジューム.
			PURCHASE_RESULT_1,		//課金処理：結果1.
			PURCHASE_RESULT_2,		//課金処理：結果2.

			END,	//完了.
		};

		//----------
		//定数定義.
		//----------

		private const string	m_strCancelBtn				= "button_cancel";
		/// <summary>
		/// Each key is both the registration key in m_BtnCtr and the value matched in _PushButton's
		/// switch.
		/// </summary>
		private const string	m_strOkBtn					= "button_ok";
		private const string	m_strMaxBtn					= "Btn_Max";
		/// <summary>
		/// The Add and Dec keys also serve as child names, searched under window/Slider in the OPEN
		/// step to decide whether to reparent the buttons.
		/// </summary>
		private const string	m_strAddBtn					= "Btn_Add";
		private const string	m_strDecBtn					= "Btn_Decreease";
		private const string	m_strResetBtn				= "Btn_Reset";

		//----------
		//変数定義.
		//----------

		private CButtonCtr							m_BtnCtr				= new CButtonCtr();

		/// <summary>
		/// Holds one detail button per reward row; StartSetListUI clears it on every open.
		/// </summary>
		private CButtonCtr							m_IconBtnCtr			= new CButtonCtr();

		private bool								m_bLongPush	= false;

		/// <summary>
		/// Its active state also tells _PushButton whether OK means "buy" (visible) or "close the
		/// finished window" (hidden after a purchase completes).
		/// </summary>
		private GameObject							m_CancelButton	= null;

		/// <summary>
		/// ショップ種別.
		/// </summary>
		private SHOP_TYPE							m_ShopType	= SHOP_TYPE.BILLING;

		/// <summary>
		/// 購入タイプ.
		/// </summary>
		private TYPE								m_Type	= TYPE.NONE;

		/// <summary>
		/// 価格通貨.
		/// </summary>
		private CURRENCY							m_Currency	= CURRENCY.REAL_MONEY;

		/// <summary>
		/// 通貨名.
		/// </summary>
		private string								m_strCurrencyName	= "";

		/// <summary>
		/// 通貨アイコン.
		/// </summary>
		private string								m_strCurrencyIcon	= "";

		/// <summary>
		/// １個の値段.
		/// </summary>
		private int									m_Price	= 0;

		/// <summary>
		/// 購入数量.
		/// </summary>
		private int									m_Count	= 0;

		/// <summary>
		/// 購入数量の上限.
		/// </summary>
		private int									m_CountMax	= 0;

		/// <summary>
		/// 所持数量.
		/// </summary>
		private long								m_Have		= 0;

		/// <summary>
		/// 購入後の所持数量.
		/// </summary>
		private long								m_AfterHave	= 0;

		/// <summary>
		/// 購入できるか.
		/// </summary>
		private bool								m_bEnough	= false;

		/// <summary>
		/// リスト親ブロック.
		/// </summary>
		private Transform							m_ListParent	= null;

		/// <summary>
		/// Assigned only when a MULTI list is built; SINGLE and SET leave it unchanged.
		/// </summary>
		private Slider								m_Slider		= null;

		/// <summary>
		/// Last integer count applied; Update compares the slider against it to detect drags, and
		/// the button handlers write it so the slider change they make is not processed twice.
		/// </summary>
		private int									m_SliderOld		= 0;

		/// <summary>
		/// Rebuilt by SetItemList on each open; SetListUI and SetAfterListUI use its order, so row
		/// n matches child n of the list parent.
		/// </summary>
		private List<ITEM>							m_lstItem		= new List<ITEM>();

		/// <summary>
		/// 商品購入情報.
		/// </summary>
		public static BUY_INFO						m_BuyInfo		= new BUY_INFO();

		private CDialog								m_Dialog		= null;

		/// <summary>
		/// Created in Init under the dialog canvas and opened by _PushDetailButton.
		/// </summary>
		private CItemDetailWindow					m_ItemDetail	= null;

		/// <summary>
		/// Ensures the result title in BtlResult is hidden only once per NEW_JOIN stay.
		/// </summary>
		private bool								m_bTitleResultOff	= false;

		/// <summary>
		/// When true, the OPEN step waits for the network to be idle and, for billing, reloads
		/// product info from the store before continuing.
		/// </summary>
		private bool								m_bShopView	= false;

		/// <summary>
		/// m_bOpen and m_bClose are set in pairs on every open and close path; callers read them
		/// through the Is* accessors.
		/// </summary>
		private bool								m_bOpen		= false;
		private bool								m_bClose	= false;
		private bool								m_bCancel	= false;
		private bool								m_bSuccess	= false;

		/// <summary>
		/// Starts at OPEN, so the first Update after an Open runs the one-off setup step.
		/// </summary>
		private MODE								m_Mode		= MODE.OPEN;

		/// <summary>
		/// Kept so a rebuild started by a new open can stop a list coroutine still running from the
		/// previous one.
		/// </summary>
		private IEnumerator							m_HandleCoroutine	= null;

		/// <summary>
		/// Read-only views of the result flags; nothing here resets them except the open paths and
		/// FlagClear.
		/// </summary>
		public bool									IsOpen()	{ return m_bOpen; }

		public bool									IsClose()	{ return m_bClose; }

		public bool									IsCancel()	{ return m_bCancel; }

		public bool									IsSuccess()	{ return m_bSuccess; }

		/// <summary>
		/// Clears all four result flags, leaving mode, count and the list untouched.
		/// </summary>
		public void									FlagClear()
		{
			m_bOpen		= false;
			m_bClose	= false;
			m_bCancel	= false;
			m_bSuccess	= false;
		}

		/// <summary>
		/// Registers the window buttons, creates the item detail window and hides the expiry text;
		/// every Open uses the objects made here.
		/// </summary>
		public void	Init( Transform canvas, Transform canvas_dialog_safearea )
		{
			//ボタン登録.
			m_BtnCtr.Initialize( canvas.gameObject.GetComponent<RectTransform>() );
			m_IconBtnCtr.Initialize( canvas.gameObject.GetComponent<RectTransform>() );
			// Cancel is the only button bound to the Android back key, routed through _BackKey so
			// the mode check applies.
			m_BtnCtr.AddButton(
				m_strCancelBtn,
				transform.Find( "window/Btn/button_cancel" ).gameObject,
				this._PushButton,
				null,		//タッチコールバック
				null,		//アップコールバック
				null,		//ダウンコールバック.
				null,		//ロングコールバック.
				null		//ロングアップコールバック.
				).SetAndroidBackKey( () => { this._BackKey(); });
			m_BtnCtr.AddButton(
				m_strOkBtn,
				transform.Find( "window/Btn/button_ok" ).gameObject,
				this._PushButton,
				null,		//タッチコールバック
				null,		//アップコールバック
				null,		//ダウンコールバック.
				null,		//ロングコールバック.
				null		//ロングアップコールバック.
				);
			m_BtnCtr.AddButton(
				m_strMaxBtn,
				transform.Find( "window/Slider/Slider/Btn_Max" ).gameObject,
				this._PushButton,
				null,		//タッチコールバック
				null,		//アップコールバック
				null,		//ダウンコールバック.
				null,		//ロングコールバック.
				null		//ロングアップコールバック.
				);
			m_BtnCtr.AddButton(
				m_strResetBtn,
				transform.Find( "window/Slider/Slider/Btn_Reset" ).gameObject,
				this._PushButton,
				null,		//タッチコールバック
				null,		//アップコールバック
				null,		//ダウンコールバック.
				null,		//ロングコールバック.
				null		//ロングアップコールバック.
				);
			// Looks for Add under window/Slider/Slider first and falls back to window/Slider; long
			// press repeats and calls _LongPushButton for steps of 10.
			m_BtnCtr.AddButton(
				m_strAddBtn,
				transform.Find( "window/Slider/Slider/Btn_Add" ) != null ? transform.Find( "window/Slider/Slider/Btn_Add" ).gameObject : transform.Find( "window/Slider/Btn_Add" ).gameObject,
				this._PushButton,
				null,		//タッチコールバック
				null,		//アップコールバック
				null,		//ダウンコールバック.
				this._LongPushButton,		//ロングコールバック.
				null		//ロングアップコールバック.
				).SetLongPressRepeat( true );
			// Same lookup and repeat setup as Add, for the decrease button.
			m_BtnCtr.AddButton(
				m_strDecBtn,
				transform.Find( "window/Slider/Slider/Btn_Decreease" ) != null ? transform.Find( "window/Slider/Slider/Btn_Decreease" ).gameObject : transform.Find( "window/Slider/Btn_Decreease" ).gameObject,
				this._PushButton,
				null,		//タッチコールバック
				null,		//アップコールバック
				null,		//ダウンコールバック.
				this._LongPushButton,		//ロングコールバック.
				null		//ロングアップコールバック.
				).SetLongPressRepeat( true );
			// Cached separately because its visibility is toggled and read directly, outside the
			// button controller.
			m_CancelButton = transform.Find( "window/Btn/button_cancel" ).gameObject;

			//演出表示.
			{
				// Loaded into the dialog safe area, not the window, so it can show above this
				// window; it starts hidden.
				GameObject	obj_item_get_window	= CResource.LoadPrefab(
					"Window_Dialg_Item_Detail.prefab",
					"Window_Dialg_Item_Detail",
					canvas_dialog_safearea,
					UtDefine.EAssetBundleType.UI_ItemList
					);
				m_ItemDetail = obj_item_get_window.AddComponent<CItemDetailWindow>();
				m_ItemDetail.gameObject.SetActive(false);
			}

			//参考消費期限の表示切り替え.
			{
				// This child is optional; the null check lets the window work without it.
				Transform	transform_text	= transform.Find( "window/Text_Information2" );//参考消費期限.
				if( transform_text != null )
				{
					transform_text.gameObject.SetActive( false );
				}
			}
		}

		/// <summary>
		/// Exchange flow: builds rows from the product's reward group, sets the purchase type and
		/// currency holding, caps the count by what can be afforded, then shows the window in OPEN
		/// mode.
		/// </summary>
		public void	Open
		(
			string				str_shop_id,
			DShopProductGroupData	product_group,
			bool				b_shop_view	= false
		)
		{
			// Cleared so that OK sends a real exchange request instead of handing the count back
			// to an event caller.
			m_EventExchangeMode = false;
			m_ShopType = SHOP_TYPE.EXCHANGE;
			m_bShopView = b_shop_view;

			//商品情報取得.
			CShops.CData.CProduct	shop_product	= CShops.GetData( str_shop_id ).GetProduct( product_group.m_sID );

			//商品.
			DItemRewardGroupData	reward_group	= DItemRewardGroup.GetData( product_group.m_sItemRewardGroupID );
			// Without a reward group nothing is shown; only m_bClose is raised, so the caller sees
			// a close with no cancel and no success.
			if( reward_group != null )
			{
				//for gtm tag.
				m_BuyInfo.m_strShopID = str_shop_id;
				m_BuyInfo.m_strProductGroupID = product_group.m_sID;

				SetItemList( reward_group );

				//商品一覧.
				if( 2 <= m_lstItem.Count )
				{
					// A multi-row set is bought one unit at a time, with no slider.
					m_Type = TYPE.SET;
				}
				else
				{
					// With lot buying, the cap comes from the shop's available count; otherwise
					// only the type is chosen from the buy limit, and m_CountMax keeps whatever
					// value it had before.
					if( product_group.m_bLotBuyingFlag )
					{
						m_CountMax = shop_product.m_AvailableCount;
						m_Type = ( 2 <= m_CountMax ) ? TYPE.MULTI : TYPE.SINGLE;
					}
					else
					{
						m_Type = ( 2 <= product_group.m_iBuyLimit ) ? TYPE.MULTI : TYPE.SINGLE;
					}
				}
				// The inner slider under Single is hidden; the shared slider under window/Slider
				// is used instead.
				transform.Find( "window/Single/Slider" ).gameObject.SetActive( false );

				//通貨情報１.
				DItemSettingData	item_setting	= DItemSetting.GetData( product_group.m_sCurrencyID );
				// If the currency setting is missing, the name, icon and held amount keep their
				// previous values.
				if( item_setting != null )
				{
					//for gtm tag.
					m_BuyInfo.m_strCurrencyID = product_group.m_sCurrencyID;

					m_strCurrencyName = item_setting.m_sName;
					m_strCurrencyIcon = item_setting.m_sIcon + ".png";

					m_Currency = CURRENCY.OTHER;

					//所持数量.
					if( DItemSetting.GetData( m_BuyInfo.m_strCurrencyID ).m_sCategorySelect == "op" )
					{
						// The "op" category is held as player coins; any other currency is looked
						// up among possession items, defaulting to 0 when none is found.
						m_Have = CGameWork.m_PlayerData.m_Coins;
					}
					else
					{
						m_Have = 0;
						foreach( CPossessionItem pi in CGameWork.m_PossessionItems )
						{
							if( pi.m_Data.m_sID == m_BuyInfo.m_strCurrencyID ) { m_Have = pi.m_Count; break; }
						}
					}
				}

				//値段.
				m_Price	= product_group.m_iCurrencyQuantity;
				// Every open starts at a count of 1.
				m_Count	= 1;

				//一括購入の上限数を計算する.
				if( product_group.m_bLotBuyingFlag && m_Type == TYPE.MULTI )
				{
					// Lowers the cap to the largest affordable count: price 300, holding 1000, cap
					// 5 gives m=4 as the first unaffordable step (1200 > 1000), so the cap becomes
					// 3. If even one unit is unaffordable, the cap becomes 0.
					for( int m = 1 ; m <= m_CountMax ; m++ )
					{
						if( m_Have < ( m_Price * m ) )
						{
							m_CountMax = m - 1;
							break;
						}
					}
				}

				m_BuyInfo.m_strProductGroupName	= product_group.m_sProdGroupName;

				gameObject.SetActive( true );

				//参考消費期限の表示切り替え.
				{
					Transform	transform_text	= transform.Find( "window/Text_Information2" );//参考消費期限.
					if( transform_text != null )
					{
						transform_text.gameObject.SetActive( false );
					}
				}

				// The title is reset because RESULT_1 and PURCHASE_RESULT_2 change it to the
				// completed text.
				transform.Find( "window/Text_Title" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = "商品確認";

				// OK is shown again because OpenShortage hides it.
				m_BtnCtr.GetButtonObj( m_strOkBtn ).SetActive( true );
				m_CancelButton.SetActive( true );

				//購入後の所持数量.
				CalcAfterCurrency();

				//通貨.
				SetCurrencyUI();

				// The currency panel is shown only for single-row purchases.
				transform.Find( "window/Stone" ).gameObject.SetActive( m_Type != TYPE.SET );

				//購入後の所持数量.
				UpdateAfterCurrencyUI();

				// The list is built one frame later by the coroutine, so the rows are not filled
				// when Open returns.
				StartSetListUI();

				m_bOpen		= true;
				m_bClose	= false;
				m_bCancel	= false;
				m_bSuccess	= false;
				// The next Update runs the OPEN setup, which applies m_bEnough to OK and moves the
				// Add/Dec buttons.
				m_Mode		= MODE.OPEN;

				CSound.PlaySE( 10004 );

				return;
			}

			m_bClose = true;
		}

		/// <summary>
		/// When true, OK returns the chosen count through m_EventCount instead of sending a
		/// request, and OpenExtConfirm is allowed to run.
		/// </summary>
		public bool m_EventExchangeMode = false;
		/// <summary>
		/// Reset to 0 on open and on back; set to the chosen count when OK is pressed in event
		/// mode.
		/// </summary>
		public long m_EventCount = 0;
		/// <summary>
		/// Event version of the exchange Open: the lot-buying cap comes from the remain argument
		/// instead of shop data, m_bShopView is forced off, and the shop ID and OK button are left
		/// as they were.
		/// </summary>
		public void OpenExt( DShopProductGroupData product_group, long remain )
		{
			m_EventExchangeMode = true;
			m_EventCount = 0;
			m_ShopType = SHOP_TYPE.EXCHANGE;
			m_bShopView = false;

			//商品.
			DItemRewardGroupData	reward_group	= DItemRewardGroup.GetData( product_group.m_sItemRewardGroupID );
			if( reward_group != null )
			{
				//for gtm tag.
				m_BuyInfo.m_strProductGroupID = product_group.m_sID;

				SetItemList( reward_group );

				//商品一覧.
				if( 2 <= m_lstItem.Count )
				{
					m_Type = TYPE.SET;
				}
				else
				{
					if( product_group.m_bLotBuyingFlag )
					{
						// The cast truncates remain to int; the affordability loop below may lower
						// it further.
						m_CountMax = (int)remain;
						m_Type = ( 2 <= m_CountMax ) ? TYPE.MULTI : TYPE.SINGLE;
					}
					else
					{
						m_Type = ( 2 <= product_group.m_iBuyLimit ) ? TYPE.MULTI : TYPE.SINGLE;
					}
				}
				transform.Find( "window/Single/Slider" ).gameObject.SetActive( false );

				//通貨情報１.
				DItemSettingData	item_setting	= DItemSetting.GetData( product_group.m_sCurrencyID );
				if( item_setting != null )
				{
					//for gtm tag.
					m_BuyInfo.m_strCurrencyID = product_group.m_sCurrencyID;

					m_strCurrencyName = item_setting.m_sName;
					m_strCurrencyIcon = item_setting.m_sIcon + ".png";

					m_Currency = CURRENCY.OTHER;

					//所持数量.
					if( DItemSetting.GetData( m_BuyInfo.m_strCurrencyID ).m_sCategorySelect == "op" )
					{
						m_Have = CGameWork.m_PlayerData.m_Coins;
					}
					else
					{
						m_Have = 0;
						foreach( CPossessionItem pi in CGameWork.m_PossessionItems )
						{
							if( pi.m_Data.m_sID == m_BuyInfo.m_strCurrencyID ) { m_Have = pi.m_Count; break; }
						}
					}
				}

				//値段.
				m_Price	= product_group.m_iCurrencyQuantity;
				m_Count	= 1;

				//一括購入の上限数を計算する.
				if( product_group.m_bLotBuyingFlag && m_Type == TYPE.MULTI )
				{
					for( int m = 1 ; m <= m_CountMax ; m++ )
					{
						if( m_Have < ( m_Price * m ) )
						{
							m_CountMax = m - 1;
							break;
						}
					}
				}

				m_BuyInfo.m_strProductGroupName	= product_group.m_sProdGroupName;

				gameObject.SetActive( true );

				//参考消費期限の表示切り替え.
				{
					Transform	transform_text	= transform.Find( "window/Text_Information2" );//参考消費期限.
					if( transform_text != null )
					{
						transform_text.gameObject.SetActive( false );
					}
				}

				transform.Find( "window/Text_Title" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = "商品確認";

				m_CancelButton.SetActive( true );

				//購入後の所持数量.
				CalcAfterCurrency();

				//通貨.
				SetCurrencyUI();

				transform.Find( "window/Stone" ).gameObject.SetActive( m_Type != TYPE.SET );

				//購入後の所持数量.
				UpdateAfterCurrencyUI();

				StartSetListUI();

				m_bOpen		= true;
				m_bClose	= false;
				m_bCancel	= false;
				m_bSuccess	= false;
				m_Mode		= MODE.OPEN;

				CSound.PlaySE( 10004 );

				return;
			}

			m_bClose = true;
		}

		//ノルマクリアから来た場合に直接購入させる.
		public void OpenExtConfirm()
		{
			// Does nothing unless the last open was OpenExt, so a normal exchange cannot be
			// confirmed this way.
			if( ! m_EventExchangeMode ) return;

			// Goes straight to RESULT without sending a request; that state only waits for the
			// network to be idle, then refreshes player data and shows the completed view.
			m_Mode		= MODE.RESULT;
			m_bOpen		= true;
			m_bClose	= false;
			m_bCancel	= false;
			// The only place where the success flag is set true.
			m_bSuccess	= true;

			CSound.PlaySE( 10004 );

			gameObject.SetActive( true );
		}

		/// <summary>
		/// Billing flow: rows come from the reward group plus any coin bundle on the product, the
		/// price comes from the product, and the held amount is the chargeable balance.
		/// </summary>
		public void	Open
		(
			string				str_shop_id,
			CShops.CData.CProduct	product,
			bool				b_stone,
			bool				b_shop_view	= false
		)
		{
			m_EventExchangeMode = false;
			m_BuyInfo.m_bBuyStone	= b_stone;

			m_ShopType = SHOP_TYPE.BILLING;
			m_bShopView = b_shop_view;

			//for gtm tag.
			m_BuyInfo.m_strShopID			= str_shop_id;
			m_BuyInfo.m_strProductGroupID	= product.m_BuyProductGroup.m_sID;
			// The store product ID is stored for the purchase call and the purchase report in the
			// billing states.
			m_BuyInfo.m_strProductID		= product.m_BuyProductGroup.GetProductID();

			//商品.
			DItemRewardGroupData	reward_group	= DItemRewardGroup.GetData( product.m_BuyProductGroup.m_sItemRewardGroupID );
			// Opens when either rewards or a coin bundle exists, so a coin-only product still gets
			// rows.
			if( reward_group != null || product.m_FifoCoin != null )
			{
				SetItemList( reward_group, product.m_FifoCoin );

				//商品一覧.
				if( 2 <= m_lstItem.Count )
				{
					m_Type = TYPE.SET;
				}
				else
				{
					if( product.m_BuyProductGroup.m_bLotBuyingFlag )
					{
						// Here the cap is the group's buy limit, and no affordability loop runs
						// for billing.
						m_CountMax = product.m_BuyProductGroup.m_iBuyLimit;
						m_Type = ( 2 <= m_CountMax ) ? TYPE.MULTI : TYPE.SINGLE;
					}
					else
					{
						m_Type = ( 2 <= product.m_BuyProductGroup.m_iBuyLimit ) ? TYPE.MULTI : TYPE.SINGLE;
					}
				}

				//通貨.
				m_Currency = CURRENCY.REAL_MONEY;

				m_strCurrencyIcon	= "";
				m_strCurrencyName	= "";
				// May be -1, which CalcAfterCurrency treats as having no balance to subtract from.
				m_Have				= CShops.m_ChargeablePrice;

				//値段.
				m_Price	= (int)product.m_Price;
				m_Count	= 1;

				m_BuyInfo.m_strProductGroupName	= product.m_BuyProductGroup.m_sProdGroupName;

				gameObject.SetActive( true );

				// The expiry information text is shown only for billing; the other flows hide it.
				Transform	amount	= transform.Find( "window/Text_Information2" );
				if( amount != null )
				{
					amount.gameObject.SetActive( true );
				}

				transform.Find( "window/Text_Title" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = "商品確認";

				m_CancelButton.SetActive( true );

				//購入後の所持数量.
				CalcAfterCurrency();

				//通貨.
				SetCurrencyUI();

				transform.Find( "window/Stone" ).gameObject.SetActive( m_Type != TYPE.SET );

				//購入後の所持数量.
				UpdateAfterCurrencyUI();

				StartSetListUI();

				m_bOpen		= true;
				m_bClose	= false;
				m_bCancel	= false;
				m_bSuccess	= false;

				CSound.PlaySE( 10004 );

				// The mode is set after the sound, unlike the exchange Opens; either order gives
				// the same state before the next Update.
				m_Mode = MODE.OPEN;

				return;
			}

			m_bClose = true;
		}

		/// <summary>
		/// Clears and rebuilds m_lstItem, with coin bundle rows first and then reward rows,
		/// skipping any entry whose data lookup returns null.
		/// </summary>
		private void	SetItemList( DItemRewardGroupData reward_group, DShopFifoCoinProductData fifo_coin = null )
		{
			// Cap for stone rows, read from a constant table with 999999 passed as the default.
			long	val	= DConstDef.GetData( "player_fs_possession_max" ).GetInteger( 999999 );

			m_lstItem.Clear();

			//ファーストクリスタルの購入時に、フリクリと神サラを付与.
			if( fifo_coin != null )
			{
				// The struct is reused; each Add stores a copy, so later writes don't change rows
				// already added.
				ITEM it;

				// Paid and free rows are added only for positive amounts, so a bundle can add
				// zero, one or two rows.
				if( 0 < fifo_coin.m_iPaidCoin )
				{
					it.m_Item	= null;
					it.m_Stone	= DItemIllusionStone.GetData( "f_stn_02" );
					it.m_Character	= null;
					it.m_Fragment	= null;
					it.m_Count	= fifo_coin.m_iPaidCoin;
					it.m_Have	= CGameWork.m_PlayerData.m_PaidStones;
					it.m_Limit	= val;
					m_lstItem.Add( it );
				}

				if( 0 < fifo_coin.m_iFreeCoin )
				{
					it.m_Item		= null;
					it.m_Stone		= DItemIllusionStone.GetData( "f_stn_03" );
					it.m_Character	= null;
					it.m_Fragment	= null;
					it.m_Count	= fifo_coin.m_iFreeCoin;
					it.m_Have	= CGameWork.m_PlayerData.m_ExtraStones;
					it.m_Limit	= val;
					m_lstItem.Add( it );
				}
			}

			if( reward_group != null )
			{
				for( int n = 0 ; n < reward_group.m_Reward.Length ; n++ )
				{
					DItemRewardGroupData.CReward	reward	= reward_group.m_Reward[ n ];
					DItemRewardData			item_reward = DItemReward.GetData( reward.m_sID );
					if( item_reward != null )
					{
						if( item_reward.m_eRewardType == DItemRewardData.RewardType.Item )
						{
							ITEM	it;

							DItemSettingData	item_setting	= DItemSetting.GetData( item_reward.m_sItemID );
							if( item_setting != null )
							{
								it.m_Item	= item_setting;
								it.m_Stone	= null;
								it.m_Character	= null;
								it.m_Fragment	= null;
								it.m_Count	= reward.m_iMin;

								// Prefix match: a category starting with "op" is held as coins and
								// one starting with "fp" as friend points; everything else is
								// counted from possession items.
								if( it.m_Item.m_sCategorySelect.StartsWith( "op" ) )
								{
									it.m_Have	= CGameWork.m_PlayerData.m_Coins;
								}
								else if( it.m_Item.m_sCategorySelect.StartsWith( "fp" ) )
								{
									it.m_Have	= CGameWork.m_PlayerData.m_FriendPoints;
								}
								else
								{
									CPossessionItem	pi	= CGameWork.m_PossessionItems.Find( ( possession ) => { return possession.m_Data.m_sID == it.m_Item.m_sID; } );
									it.m_Have	= ( pi != null ) ? pi.m_Count : 0;
								}
								// The item cap comes from the category.
								it.m_Limit	= DItemDefine.GetLimit( it.m_Item.m_sCategorySelect );

								m_lstItem.Add( it );
							}
						}
						else
						if( item_reward.m_eRewardType == DItemRewardData.RewardType.IllusionStone )
						{
							ITEM	it;

							DItemIllusionStoneData	item_stone	= DItemIllusionStone.GetData( item_reward.m_sIllsStnID );
							if( item_stone != null )
							{
								it.m_Item	= null;
								it.m_Stone	= item_stone;
								it.m_Character	= null;
								it.m_Fragment	= null;
								it.m_Count	= reward.m_iMin;

								// Each known stone ID is mapped to its player counter; any other
								// stone reads as 0 held.
								if( item_stone.m_sID == "f_stn_01" )
								{
									it.m_Have	= CGameWork.m_PlayerData.m_GameStones;
								}
								else if( item_stone.m_sID == "f_stn_02" )
								{
									it.m_Have	= CGameWork.m_PlayerData.m_PaidStones;
								}
								else if( item_stone.m_sID == "f_stn_03" )
								{
									it.m_Have	= CGameWork.m_PlayerData.m_ExtraStones;
								}
								else
								{
									it.m_Have	= 0;
								}

								it.m_Limit	= val;

								m_lstItem.Add( it );
							}
						}
						else
						if( item_reward.m_eRewardType == DItemRewardData.RewardType.Character )
						{
							DCharacterData	character	= DCharacter.GetData( item_reward.m_sCharaID );
							if( character != null )
							{
								// Opens the character image bundle now so the icon can load when
								// the list is built.
								OpenCharacterImageAssetBundle( character, 0 );

								ITEM	it;

								it.m_Item		= null;
								it.m_Stone		= null;
								it.m_Character	= character;
								it.m_Fragment	= null;
								it.m_Count		= reward.m_iMin;

								CCharacters.CParameter	chara	= CCharacters.Get( it.m_Character.m_sID );
								// A character counts as held (1) if the player already has one,
								// otherwise 0.
								it.m_Have	= ( chara != null ) ? 1 : 0;

								// 0 means SetAfterListUI applies no cap.
								it.m_Limit	= 0;

								m_lstItem.Add( it );
							}
						}
						else
						if( item_reward.m_eRewardType == DItemRewardData.RewardType.Fragment )
						{
							DFragmentData	fragment	= DFragment.GetData( item_reward.m_sFragmentID );
							if( fragment != null )
							{
								OpenFragmentImageAssetBundle(fragment);

								ITEM	it;

								it.m_Item		= null;
								it.m_Stone		= null;
								it.m_Character	= null;
								it.m_Fragment	= fragment;
								it.m_Count		= reward.m_iMin;

								it.m_Have	= 0;
								// Counts every owned instance of this fragment, so two copies give
								// 2.
								foreach( CFragments.CParameter frgm in CFragments.m_ListParam )
								{
									if( frgm.m_Data.m_sID == it.m_Fragment.m_sID )
									{
										it.m_Have++;
									}
								}

								it.m_Limit	= 0;

								m_lstItem.Add( it );
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Shortage notice: shows the reward rows for a product and says the currency is short,
		/// with no OK button.
		/// </summary>
		public void	OpenShortage
		(
			DShopProductGroupData	product_group,
			bool				b_shop_view	= false
		)
		{
			m_ShopType = SHOP_TYPE.SHORTAGE;
			m_bShopView = b_shop_view;

			DItemRewardGroupData	reward_group	= DItemRewardGroup.GetData( product_group.m_sItemRewardGroupID );
			DItemSettingData	item_setting	= DItemSetting.GetData( product_group.m_sCurrencyID );
			if( reward_group != null && item_setting != null )
			{
				gameObject.SetActive( true );

				transform.Find( "window/Text_Title" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = "通貨不足";
				// The currency name is placed in a color tag inside the message text.
				transform.Find( "window/Text_Information" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = "購入に必要な<color=#00fdfe>" + item_setting.m_sName + "</color>が不足しています。";

				transform.Find( "window/Stone" ).gameObject.SetActive( false );

				SetItemList( reward_group );

				// Never MULTI here, so no slider appears.
				m_Type = ( 2 <= m_lstItem.Count ) ? TYPE.SET : TYPE.SINGLE;

				StartSetListUI();

				m_bOpen		= true;
				m_bClose	= false;
				m_bCancel	= false;
				m_bSuccess	= false;

				// Only cancel or back can close this view.
				m_BtnCtr.GetButtonObj( m_strOkBtn ).SetActive( false );
				m_CancelButton.SetActive( true );

				// Skips OPEN and MAIN, so Update only pumps the buttons and no count or OK
				// handling can start.
				m_Mode = MODE.END;

				return;
			}

			m_bClose = true;
		}

		private void	Start()
		{
		}

		/// <summary>
		/// Per-frame state machine; each state moves on only when its network or purchase manager
		/// check passes, so a state may run many frames.
		/// </summary>
		private void	Update()
		{
			switch( m_Mode )
			{
			case MODE.OPEN:
				{
					// The store refresh runs once, after any network request ends; if an error is
					// set, it retries every frame.
					if( m_bShopView )
					{
						//通信中やエラー以下の場合は何もせずに戻す.
						if ( CNetworkRequest.isStatusConnecting ||
							 CNetworkRequest.isStatusError )
						{
							break;
						}

						if( m_ShopType == SHOP_TYPE.BILLING )
						{
							//OSショップからの課金状況情報を再取得してショップへ保存する.
							CShops.SetPurchaseProductInfo( Purchase.PurchaseManager.GetProducts( Manager.SystemManager.AppSettings.ProductList ).ToList() );
						}

						m_bShopView = false;
					}

					// The back key is bound again on each open.
					m_BtnCtr.GetButton( m_strCancelBtn ).SetAndroidBackKey( () => { this._BackKey() ; } );
					m_BtnCtr.GetButton( m_strCancelBtn ).PlayAnime( CBtnAnimeData.EAnimeType.Normal );

					//ボタン移動.
					{
						// Moves Add/Dec up under window/Slider the first time, since Init may have
						// found them one level deeper.
						Transform	move_slider	= transform.Find( "window/Slider" );
						if( move_slider.Find( m_strAddBtn ) == null ) m_BtnCtr.GetButtonObj( m_strAddBtn ).transform.SetParent( move_slider );
						if( move_slider.Find( m_strDecBtn ) == null ) m_BtnCtr.GetButtonObj( m_strDecBtn ).transform.SetParent( move_slider );
					}

					//購入可能かどうかでボタンの入力状態を判定する.
					m_BtnCtr.GetButton( m_strOkBtn ).Interactable( m_bEnough );

					// OPEN lasts one frame unless it is waiting on the network.
					m_Mode = MODE.MAIN;
				}
				break;

			case MODE.MAIN:
				// A drag is noticed only when the integer part changes, so a slider moving between
				// 3.2 and 3.8 triggers nothing.
				if( m_Slider != null && (int)m_Slider.value != m_SliderOld )
				{
					m_SliderOld = (int)( m_Slider.value );
					m_Count = (int)( m_Slider.value );

					SetCount();
					CalcAfterCurrency();

					//購入後の所持数量.
					UpdateAfterCurrencyUI();

					//購入可能かどうかでボタンの入力状態を判定する.
					m_BtnCtr.GetButton( m_strOkBtn ).Interactable( m_bEnough );
				}
				m_BtnCtr.Update();
				m_IconBtnCtr.Update();
				break;

			case MODE.ERROR_DIALOG:
				// Waits until the dialog's selected button index is 0, then drops the dialog and
				// returns to MAIN.
				if( m_Dialog.m_SelectBtn == 0 )
				{
					m_Dialog = null;

					m_Mode = MODE.MAIN;
				}
				break;

			case MODE.RESULT:
				// Waits for the exec request; on success it refreshes player data and moves on,
				// and on any error it returns to MAIN.
				if ( !CNetworkRequest.isStatusConnecting )
				{
					if ( !CNetworkRequest.isStatusError )
					{
						CNetworkRequest.ReqApiPlayerGets();

						m_Mode = MODE.RESULT_1;
					}
					else
					{
						// 特定のエラーの時再度Getsを行う(メッセージ送信の競合のため)
						if ( CNetworkRequest.errorCode == "SHO_400" )
						{
							// Only this error code triggers a player data refresh before returning
							// to MAIN.
							CNetworkRequest.ReqApiPlayerGets();
						}
						m_Mode = MODE.MAIN;
					}
				}
				break;

			case MODE.RESULT_1:
				// After the refresh, the window turns into a completion view: new title and
				// message, post-purchase counts, hidden slider and cancel.
				if ( !CNetworkRequest.isStatusConnecting )
				{
					transform.Find( "window/Text_Title" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = "購入完了";
					transform.Find( "window/Text_Information" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = m_BuyInfo.m_strProductGroupName + "を購入しました。";

					SetAfterListUI();

					//ボタン類の表示.
					transform.Find( "window/Slider/Slider" ).gameObject.SetActive( false );
					m_BtnCtr.GetButtonObj( m_strAddBtn ).SetActive( false );
					m_BtnCtr.GetButtonObj( m_strDecBtn ).SetActive( false );
					m_CancelButton.SetActive( false );

					// check new character
					if ( CShops.m_ExecResponse != null )
					{
						// If the exec response lists new or updated characters, a result scene
						// opens instead of ending here.
						if ( CShops.m_ExecResponse.m_NewCharacters.m_lstNew.Count != 0 ||
							 CShops.m_ExecResponse.m_NewCharacters.m_lstUpdate.Count != 0 )
						{
							// Priority, result data and view type are set before the scene task is
							// added.
							BattleResult.SetPriority( 2102 );
							BattleResult.SetupResult( CShops.m_ShopExecResponse );
							BattleResult.SetViewType(BattleResult.ResultViewType.PresentBox_Gacha);
							CScene.AddTask( "BtlResult", null );
							m_bTitleResultOff = false;

							m_Mode = MODE.NEW_JOIN;
							break;
						}
					}

					//プレゼントに入る時.
					if( CShops.m_bToPresentBox )
					{
						// The dialog object is created and not kept; this state moves to END right
						// away.
						new CDialog(
							CDialog.EType.OK,
							CDialog.ETitle.Confirmation,
							DSystemMessage.GetMessage( "M0016_08" ),
							null
						);
					}

					// In END, OK closes the window because cancel is now hidden.
					m_Mode = MODE.END;
				}
				break;

			case MODE.NEW_JOIN:
				{
					// Stays here while BtlResult is loaded and moves to END once the scene is
					// gone.
					Scene	btl_result_scene	= SceneManager.GetSceneByName( "BtlResult" );
					if( btl_result_scene.IsValid() )
					{
						// Finds the root named ResultCanvas and hides its title once, if it is
						// showing.
						if( !m_bTitleResultOff )
						{
							GameObject[]	root	= btl_result_scene.GetRootGameObjects();

							for( int i = 0 ; i < root.Length ; i++ )
							{
								GameObject	obj	= root[ i ];
								if( obj.name == "ResultCanvas" )
								{
									GameObject	title	= obj.transform.Find( "SafeArea/Title_Result" ).gameObject;
									if( title.activeSelf )
									{
										title.SetActive( false );
										m_bTitleResultOff = true;
									}
									break;
								}
							}
						}
					}
					else
					{
						m_Mode = MODE.END;
					}
				}
				break;

			case MODE.PURCHASE_PRECHECK:
				// Waits for the shop check; an error, or no check response flag, ends the flow
				// with a limit message.
				if( !CNetworkRequest.isStatusConnecting )
				{
					//エラー応答（ショップチェックから先の通信は処理中を外す）.
					if( CNetworkRequest.isStatusError || !CShops.m_bReponseShopCheck )
					{
						new CDialog( CDialog.EType.OK, CDialog.ETitle.Error, "購入上限数を超えています。", null );

						m_Mode = MODE.END;
						// END is set first because _BackKey returns early unless the mode is MAIN
						// or END.
						_BackKey();
					}
					else
					{
						//課金処理開始.
						Purchase.CDMMManager.Instance.Purchase( m_BuyInfo.m_strProductID ); 

						// The platform purchase was started just above; the next state polls the
						// manager until it is done.
						m_Mode = MODE.PURCHASE_RESULT_0;
					}
				}
				break;

			case MODE.PURCHASE_RESULT_0:
				// A cancel puts the window back with both buttons enabled; a success goes to the
				// server refresh; anything else tries Resume.
				if( Purchase.CDMMManager.Instance.IsDone() )
				{
					//途中キャンセルや購入キャンセル.
					if( Purchase.CDMMManager.Instance.IsPurchaseCancel() )
					{
						//ウィンドウ表示.
						transform.Find( "window" ).gameObject.SetActive( true );

						//ボタン戦き換え.
						m_BtnCtr.GetButton( m_strCancelBtn ).Interactable( true );
						m_BtnCtr.GetButton( m_strOkBtn	 ).Interactable( true );

						m_Mode = MODE.MAIN;
					}
					else
					//購入処理成功.
					if( Purchase.CDMMManager.Instance.IsPurchaseSuccess() )
					{
						m_Mode = MODE.PURCHASE_RESULT_1;
					}
					//レジュームへ.
					else
					{
						Purchase.CDMMManager.Instance.Resume();

						m_Mode = MODE.PURCHASE_RESULT_RESUME;
					}
				}
				break;

			case MODE.PURCHASE_RESULT_RESUME:
				// After Resume, anything other than success returns to MAIN with the window and
				// buttons restored.
				if( Purchase.CDMMManager.Instance.IsDone() )
				{
					//課金成功.
					if( Purchase.CDMMManager.Instance.IsPurchaseSuccess() )
					{
						m_Mode = MODE.PURCHASE_RESULT_1;
					}
					//課金失敗.
					else
					{
						//ウィンドウ表示.
						transform.Find( "window" ).gameObject.SetActive( true );

						//ボタン戦き換え.
						m_BtnCtr.GetButton( m_strCancelBtn ).Interactable( true );
						m_BtnCtr.GetButton( m_strOkBtn	 ).Interactable( true );

						m_Mode = MODE.MAIN;
					}
				}
				break;

			case MODE.PURCHASE_RESULT_1:
				// Waits until no request is running and no error is set; while an error stays set,
				// this state holds.
				if ( !CNetworkRequest.isStatusConnecting &&
					 !CNetworkRequest.isStatusError		)
				{
					//データ再取得.
					CNetworkRequest.ReqApiPlayerGets();

					m_Mode = MODE.PURCHASE_RESULT_2;
				}
				break;

			// Shows the window again and enables both buttons before checking the refresh result.
			case MODE.PURCHASE_RESULT_2:
				if( !CNetworkRequest.isStatusConnecting )
				{
					//ウィンドウ表示.
					transform.Find( "window" ).gameObject.SetActive( true );

					//ボタン戦き換え.
					m_BtnCtr.GetButton( m_strCancelBtn ).Interactable( true );
					m_BtnCtr.GetButton( m_strOkBtn	 ).Interactable( true );

					m_BtnCtr.Update();

					if( !CNetworkRequest.isStatusError )
					{
						//for gtm trag
						bool	flag_n = false;
						// flag_n becomes true if any row is not a stone.
						for( int n = 0 ; n < m_lstItem.Count ; n++ )
						{
							ITEM	it		= m_lstItem[ n ];
							// Expected holding after purchase: holding 50, 100 per unit and a
							// count of 2 gives 250.
							long	count	= it.m_Have + ( it.m_Count * m_BuyInfo.m_Count );
							if( it.m_Stone != null )
							{
								if( it.m_Stone.m_sID == "f_stn_01" )
								{
									m_BuyInfo.m_AfterGame = count;
								}
								else if( it.m_Stone.m_sID == "f_stn_02" )
								{
									m_BuyInfo.m_AfterPaid = count;
								}
								else if( it.m_Stone.m_sID == "f_stn_03" )
								{
									m_BuyInfo.m_AfterExtra = count;
								}
							}
							else
							{
								flag_n = true;
							}

						}

						//AppsFlyerMng用.
						AppsFlyerMng.SendPurchase( m_BuyInfo.m_strProductID, m_Price );

						//log.
						CNetworkLog.Flush();

						//for gtm trag
						if( !flag_n )
						{
							// When every row is a stone, the window closes right away with no
							// completion view.
							m_Mode = MODE.END;
							m_bOpen	= false;
							m_bClose = true;
							gameObject.SetActive( false );
							break;
						}

						transform.Find( "window/Text_Title" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = "購入完了";
						transform.Find( "window/Text_Information" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = m_BuyInfo.m_strProductGroupName + "を購入しました。";

						//リスト表示.
						SetAfterListUI();

						//ボタン類の表示.
						m_CancelButton.SetActive( false );

						//キャラクタ―のNewチェック.
						if( CShops.m_ExecResponse.m_NewCharacters.m_lstNew.Count != 0 || CShops.m_ExecResponse.m_NewCharacters.m_lstUpdate.Count != 0 )
						{
							// Same new-character handling as RESULT_1, except m_ExecResponse is
							// read without a null check.
							BattleResult.SetPriority( 2102 );
							BattleResult.SetupResult( CShops.m_ShopExecResponse );
							BattleResult.SetViewType(BattleResult.ResultViewType.PresentBox_Gacha);
							CScene.AddTask( "BtlResult", null );
							m_bTitleResultOff = false;

							m_Mode = MODE.NEW_JOIN;
							break;
						}

						m_Mode = MODE.END;
					}
					else
					{
						// This code means the purchase limit was exceeded; the receipt is consumed
						// so the purchase is not processed again, then the window closes.
						if( CNetworkRequest.errorCode == "SHO_401" )//購入制限数を超えている.
						{
							//レシートのコンシュームしない場合は再度課金処理が発生するため上限数を超えた場合はコンシュームさせます.
							Purchase.PurchaseManager.Consume();

							m_Mode = MODE.END;
							m_bOpen	= false;
							m_bClose = true;
							gameObject.SetActive( false );
						}
						else
						{
							//ウィンドウ表示.
							transform.Find( "window" ).gameObject.SetActive( true );

							// For any other error the window returns to MAIN for another try.
							m_Mode = MODE.MAIN;
						}
					}
				}
				break;

			case MODE.END:
				m_BtnCtr.Update();
				m_IconBtnCtr.Update();
				break;
			}
		}

		/// <summary>
		/// Closes as a cancel; ignored in all modes except MAIN and END, so network and billing
		/// states can't be interrupted.
		/// </summary>
		private void	_BackKey()
		{
			if( m_Mode != MODE.MAIN && m_Mode != MODE.END ) return;

			CSound.PlaySE( 10001 );

			m_bOpen		= false;
			m_bClose	= true;
			m_bCancel	= true;
			gameObject.SetActive( false );

			//ノルマイベント用.
			if( m_EventExchangeMode )
			{
				// Clears the event count so an event caller sees no count chosen.
				m_EventCount = 0;
			}
		}

		/// <summary>
		/// ボタンを押したとき.
		/// </summary>
		private void	_PushButton( CButton i_Btn )
		{
			// If the long-press flag is set, the next press is consumed and ignored.
			if( m_bLongPush )
			{
				m_bLongPush = false;
				return;
			}

		switch( i_Btn.m_Key )
			{
			case m_strCancelBtn:
				_BackKey();
				break;
			case m_strOkBtn:
				// OK works only in MAIN or END and only when no request is running and the
				// purchase manager is idle.
				if( m_Mode == MODE.MAIN || m_Mode == MODE.END )
				{
					if( !CNetworkRequest.isStatusConnecting && Purchase.CDMMManager.Instance.IsDone() )
					{
						CSound.PlaySE( 10000 ); // ボタンを押した時

						// A visible cancel means this is a purchase confirmation; a hidden cancel
						// means the purchase is done and OK just closes.
						var CancelAcvtive = m_CancelButton.activeSelf;
						if ( CancelAcvtive )
						{
							//for gtm tag
							m_BuyInfo.m_strCurrencyName	= m_strCurrencyName;
							m_BuyInfo.m_strCurrencyIcon	= m_strCurrencyIcon;

							m_BuyInfo.m_Count			= m_Count;
							m_BuyInfo.m_BeforeHave		= m_Have;

							// Chained assignment: Before and After start equal, and only the
							// billing success path later changes the After values.
							m_BuyInfo.m_AfterPaid		= m_BuyInfo.m_BeforePaid		= CGameWork.m_PlayerData.m_PaidStones;
							m_BuyInfo.m_AfterExtra		= m_BuyInfo.m_BeforeExtra		= CGameWork.m_PlayerData.m_ExtraStones;
							m_BuyInfo.m_AfterGame		= m_BuyInfo.m_BeforeGame		= CGameWork.m_PlayerData.m_GameStones;
							m_BuyInfo.m_AfterHave		= m_AfterHave;

							if( m_ShopType == SHOP_TYPE.EXCHANGE )
							{
								// In event mode the window closes as a cancel and stores the count
								// in m_EventCount; OpenExtConfirm later shows the completion.
								if( m_EventExchangeMode )
								{
									m_bOpen		= false;
									m_bClose	= true;
									m_bCancel	= true;
									m_EventCount	= m_Count;
									gameObject.SetActive( false );
									return;
								}

								// The exchange request uses the stored shop, group and count.
								CNetworkRequest.ReqApiShopExec( m_BuyInfo.m_strShopID, m_BuyInfo.m_strProductGroupID, m_BuyInfo.m_Count );

								m_Mode = MODE.RESULT;
							}
							else
							{
								// A missing shop or product makes OK do nothing, with no message.
								CShops.CData	shop_data	= CShops.GetData( m_BuyInfo.m_strShopID );
								if( shop_data == null ) return;

								CShops.CData.CProduct	product	= shop_data.GetProduct( m_BuyInfo.m_strProductGroupID );
								if( product == null ) return;

								//課金時ギリギリまで個数は限定されるため上限数が存在しているパターンのチェック.
								product.m_RemainCount	= product.m_BuyProductGroup.m_iBuyLimit - product.m_Count;
								if( product.m_RemainCount < 0 )
								{
									product.m_RemainCount = 0;
								}
								product.m_bSoldOut	= ( product.m_BuyProductGroup.m_iBuyLimit != 0 ) && ( product.m_RemainCount == 0 ) && ( !product.m_bVIP );

								//完売している場合.
								if( product.m_bSoldOut ) return;

								// Both buttons are disabled and the window hidden while the check
								// and purchase run; the billing states enable them again.
								m_BtnCtr.GetButton( m_strCancelBtn ).Interactable( false );
								i_Btn.Interactable( false );

								m_BtnCtr.Update();

								//ウィンドウ非表示.
								transform.Find( "window" ).gameObject.SetActive( false );

								//チェック開始.
								CShops.m_bReponseShopCheck = false;
								CNetworkRequest.ReqApiShopCheck( m_BuyInfo.m_strShopID, m_BuyInfo.m_strProductGroupID );
								m_Mode = MODE.PURCHASE_PRECHECK;
							}
						}
						else
						{
							// A finished purchase closes here without raising the cancel flag.
							m_bOpen		= false;
							m_bClose	= true;
							gameObject.SetActive( false );
						}
					}
				}
				// Returns so the slider update below runs only for the count buttons.
				return;

			case m_strMaxBtn:
				// Max jumps to the cap computed in Open, which may be 0 if nothing is affordable.
				m_Count = m_CountMax;
				break;

			case m_strAddBtn:
				// Single steps stop at the cap and at 1.
				if( m_Count < m_CountMax ) m_Count++;
				break;

			case m_strDecBtn:
				if( 1 < m_Count ) m_Count--;
				break;

			case m_strResetBtn:
				m_Count = 1;
				break;
			}

			// The sound plays only when the count actually changed.
			if( m_SliderOld != m_Count )
			{
				CSound.PlaySE( 10002 ); // カウントを変更した時
			}
			// Writes the count to both the slider and m_SliderOld, so Update won't see this change
			// as a drag.
			m_Slider.value =( float )(  m_SliderOld = m_Count );

			SetCount();
			CalcAfterCurrency();

			UpdateAfterCurrencyUI();

			//購入可能かどうかでボタンの入力状態を判定する.
			m_BtnCtr.GetButton( m_strOkBtn ).Interactable( m_bEnough );
		}

		/// <summary>
		/// 長押しのボタンを押したとき.
		/// </summary>
		private void	_LongPushButton( CButton i_Btn )
		{
			//for task 55947.
			switch( i_Btn.m_Key )
			{
			// Long-press steps of 10 are clamped: count 7 with cap 12 becomes 17, then 12.
			case m_strAddBtn:
				m_Count += 10;
				if( m_CountMax < m_Count ) m_Count = m_CountMax;
				break;

			case m_strDecBtn:
				// Stepping down stops at 1: count 4 becomes -6, then 1.
				m_Count -= 10;
				if( m_Count < 1 ) m_Count = 1;
				break;
			}

			if( m_SliderOld != m_Count )
			{
				CSound.PlaySE( 10002 ); // カウントを変更した時
			}
			m_Slider.value =( float )(  m_SliderOld = m_Count );

			SetCount();
			CalcAfterCurrency();

			UpdateAfterCurrencyUI();

			//購入可能かどうかでボタンの入力状態を判定する.
			m_BtnCtr.GetButton( m_strOkBtn ).Interactable( m_bEnough );
		}

		/// <summary>
		/// アイテムの詳細のボタンを押したとき.
		/// </summary>
		private void	_PushDetailButton( CButton i_Btn )
		{
			// The button key is the row's data ID (SetListUI names each row after it); the four
			// tables are tried in order and the first match opens its detail view.
			DItemSettingData	item_setting	= DItemSetting.GetData( i_Btn.m_Key );
			if( item_setting != null )
			{
				m_ItemDetail.Open( item_setting );
				return;
			}

			DItemIllusionStoneData	item_stone	= DItemIllusionStone.GetData( i_Btn.m_Key );
			if( item_stone != null )
			{
				m_ItemDetail.Open( item_stone );
				return;
			}

			//キャラクター.
			DCharacterData		character	= DCharacter.GetData( i_Btn.m_Key );
			if( character != null )
			{
				// A character opens the character detail sub-mode with a fresh parameter at level
				// argument 0 and its buttons turned off.
				CCharacterDetail.SetCharacter( CCharacters.CreateParam( character.m_sID, 0 ), false );
				CCharacterDetail.SetSkillLv1( true );
				CCharacterDetail.SetButtonOff( true );

				CCharacterDetail.SetPriority( 2102 );
				CHomeMode.AddSubMode( CHomeMode.EMode.CharacterDetail, 0 );
				return;
			}

			//欠片.
			DFragmentData		fragment	= DFragment.GetData( i_Btn.m_Key );
			if( fragment != null )
			{
				// A fragment opens its own detail sub-mode at the same priority.
				CFragmentDetail.SetFragment( fragment );

				CFragmentDetail.SetPriority( 2102 );
				CHomeMode.AddSubMode( CHomeMode.EMode.FragmentDetail, 0 );
				return;
			}
		}

		private void	StartSetListUI()
		{
			// Removes the old row buttons before the rebuild so stale IDs don't stay registered.
			m_IconBtnCtr.DelButtonAll();

			// Stops any rebuild still running from an earlier open, so only one coroutine writes
			// to the rows.
			if( m_HandleCoroutine != null )
			{
				StopCoroutine( m_HandleCoroutine );

				m_HandleCoroutine = null;
			}

			m_HandleCoroutine = SetListUI();
			StartCoroutine( m_HandleCoroutine );
		}

		private IEnumerator	SetListUI()
		{
			// Waits one frame before building; Open has already activated the window.
			yield return null;

			// With no rows, both layouts are hidden, and the type branches below may turn one on
			// again.
			if( m_lstItem.Count == 0 )
			{
				transform.Find( "window/Single" ).gameObject.SetActive( false );
				transform.Find( "window/Multiple" ).gameObject.SetActive( false );
			}

			Transform	parent	= null;

			// SINGLE and MULTI share the Single layout; only MULTI shows the slider and the
			// Add/Dec buttons.
			if( m_Type == TYPE.SINGLE )
			{
				transform.Find( "window/Multiple" ).gameObject.SetActive( false );
				transform.Find( "window/Single" ).gameObject.SetActive( true );

				transform.Find( "window/Single/Slider" ).gameObject.SetActive( false );
				transform.Find( "window/Slider" ).gameObject.SetActive( false );
				m_BtnCtr.GetButtonObj( m_strAddBtn ).SetActive( false );
				m_BtnCtr.GetButtonObj( m_strDecBtn ).SetActive( false );

				parent = transform.Find( "window/Single" );
			}
			else if( m_Type == TYPE.MULTI )
			{
				transform.Find( "window/Multiple" ).gameObject.SetActive( false );
				transform.Find( "window/Single" ).gameObject.SetActive( true );

				transform.Find( "window/Single/Slider" ).gameObject.SetActive( false );
				transform.Find( "window/Slider" ).gameObject.SetActive( true );
				m_BtnCtr.GetButtonObj( m_strAddBtn ).SetActive( true );
				m_BtnCtr.GetButtonObj( m_strDecBtn ).SetActive( true );

				GameObject	slider	= transform.Find( "window/Slider/Slider" ).gameObject;
				{
					slider.SetActive( true );

					// The slider range is 1 to m_CountMax, starting at 1, with m_SliderOld matched
					// so Update sees no change.
					m_Slider = slider.GetComponent<Slider>();
					m_Slider.maxValue = (int)m_CountMax;
					m_Slider.minValue = 1;
					m_Slider.value = m_Slider.minValue;
					m_SliderOld = (int) m_Slider.value;

					SetCount();
				}

				parent = transform.Find( "window/Single" );
			}
			else if( m_Type == TYPE.SET )
			{
				transform.Find( "window/Single" ).gameObject.SetActive( false );
				transform.Find( "window/Multiple" ).gameObject.SetActive( true );

				transform.Find( "window/Slider" ).gameObject.SetActive( false );
				// The scroll content is reset to the top for each new set.
				transform.Find( "window/Multiple/Scroll View/Viewport/Content" ).gameObject.GetComponent<RectTransform>().anchoredPosition3D = new Vector3( 0.0f, 0.0f, 0.0f );

				parent = transform.Find( "window/Multiple/Scroll View/Viewport/Content" );
			}

			// Stored as the list parent; SetAfterListUI looks up its own parent again.
			m_ListParent = parent;
			if( parent != null )
			{
				// All rows are hidden first, and only those for current items are shown again, so
				// leftover rows from a larger earlier list stay hidden.
				foreach( Transform tr in parent )
				{
					tr.gameObject.SetActive( false );
				}

				if( m_Type == TYPE.SINGLE )
				{
					transform.Find( "window/Single/Slider" ).gameObject.SetActive( false );
					m_BtnCtr.GetButtonObj( m_strAddBtn ).SetActive( false );
					m_BtnCtr.GetButtonObj( m_strDecBtn ).SetActive( false );
				}
				else if( m_Type == TYPE.MULTI )
				{
					m_BtnCtr.GetButtonObj( m_strAddBtn ).SetActive( true );
					m_BtnCtr.GetButtonObj( m_strDecBtn ).SetActive( true );
				}

				// Child 0 is the template that extra rows are cloned from, so it gets a Button
				// before any cloning.
				parent.GetChild( 0 ).gameObject.AddComponent<Button>();

				int	child_count		= parent.childCount;
				for( int n = 0 ; n < m_lstItem.Count ; n++ )
				{
					// Existing children are reused by index, and more are cloned from child 0:
					// with 2 children and 3 items, row 2 is a clone.
					GameObject	obj	= ( n < child_count ) ? parent.GetChild( n ).gameObject : Instantiate( parent.GetChild( 0 ).gameObject, parent );
					obj.SetActive( true );

					ITEM	it	= m_lstItem[ n ];

					// Each branch below fills this icon holder for one kind of reward.
					Transform	it_icon	= obj.transform.Find( "Base/Icon/Icon_Item_160x160" );

					if( it.m_Item != null )
					{
						// The icon bundle is opened before the icon is changed.
						CheckOpenAssetBundle( it.m_Item.m_sIcon + ".arc" );
						CIconUtility.ChangeRewardToItem160x160( it_icon, it.m_Item, 0, it.m_Have );
						
						obj.transform.Find( "Base/Text_Reward_Name" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = it.m_Item.m_sName;

						obj.name = it.m_Item.m_sID;
						m_IconBtnCtr.AddButton( obj.name, obj, _PushDetailButton );
					}
					else if( it.m_Stone != null )
					{
						CheckOpenAssetBundle( it.m_Stone.m_sIconImg + ".arc" );
						CIconUtility.ChangeRewardToStone160x160( it_icon, it.m_Stone, 0, it.m_Have );

						// For stones, the base and thumbnail under the icon are shown as well.
						Transform	img_icon	= it_icon.Find( "Image/Img_Icon/Item" );
						img_icon.Find( "Base" ).gameObject.SetActive( true );
						img_icon.Find( "Icon_Thumbnail" ).gameObject.SetActive( true );

						obj.transform.Find( "Base/Text_Reward_Name" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = it.m_Stone.m_sName;

						obj.name = it.m_Stone.m_sID;
						m_IconBtnCtr.AddButton( obj.name, obj, _PushDetailButton );
					}
					else if( it.m_Character != null )
					{
						CIconUtility.ChangeRewardToChara160x160( it_icon, it.m_Character, 0, 0, false, false, 0, it.m_Have );

						//キャラクターの名前だけだと、リストで同じ表示名になるので名前カスタマイズの名前を表示するように変更
						DCharacterSettingData		setting	= DCharacterSetting.GetData( it.m_Character.m_sCharaSetID[ 0 ] );
						// Shows the name from the character's first setting ID, or empty if that
						// setting is missing.
						obj.transform.Find( "Base/Text_Reward_Name" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = ( setting != null ) ? setting.m_sName : "";

						obj.name = it.m_Character.m_sID;
						m_IconBtnCtr.AddButton( obj.name, obj, _PushDetailButton );
					}
					else if( it.m_Fragment != null )
					{
						CIconUtility.ChangeRewardToFragment160x160( it_icon, it.m_Fragment, false, false, false, 0, it.m_Have );

						obj.transform.Find( "Base/Text_Reward_Name" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = it.m_Fragment.m_sName;

						obj.name = it.m_Fragment.m_sID;
						m_IconBtnCtr.AddButton( obj.name, obj, _PushDetailButton );
					}

					// The count inside the icon is hidden; the held amount goes in Num_Possess
					// instead.
					it_icon.Find( "Possession_Count" ).gameObject.SetActive( false );

					// Shows the per-unit amount, not multiplied by the purchase count.
					obj.transform.Find( "Base/Text_Reward_Name/Num_Count" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = string.Format( "×{0}", it.m_Count );

					// Holding before purchase, with comma grouping.
					obj.transform.Find( "Base/Num_Possess" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL( it.m_Have );
				}
			}
		}

		private void	SetAfterListUI()
		{
			// Uses Single if it is active, otherwise the scroll content, matching the layout
			// SetListUI picked.
			Transform	parent	= transform.Find( "window/Single" );
			parent	= ( parent.gameObject.activeSelf ) ? parent : transform.Find( "window/Multiple/Scroll View/Viewport/Content" );
			if( parent == null ) return;

			for( int n = 0 ; n < m_lstItem.Count ; n++ )
			{
				// Child n holds row n, the same order SetListUI used.
				GameObject	obj	= parent.GetChild( n ).gameObject;

				ITEM	it		= m_lstItem[ n ];
				// Characters show 1; other rows show held plus per-unit times count: 3 held, 2 per
				// unit, count 4 gives 11, and a limit of 10 shows 10.
				long	count	= ( it.m_Character != null ) ? 1 : it.m_Have + ( it.m_Count * m_Count );
				// A limit of 0 or less applies no cap.
				if( 0 < it.m_Limit && it.m_Limit < count ) count = it.m_Limit;

				obj.transform.Find( "Base/Num_Possess" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL( count );
			}
		}

		/// <summary>
		/// 通貨のUIを設定する.
		/// </summary>
		private void	SetCurrencyUI()
		{
			// Only the first of the three slots is used; the other two are hidden.
			List<Transform>	gc		= new List<Transform>();
			gc.Add( transform.Find( "window/Stone/Paid" ) );
			gc.Add( transform.Find( "window/Stone/Unique_Free" ) );
			gc.Add( transform.Find( "window/Stone/Common_Free" ) );

			gc[ 0 ].gameObject.SetActive( true );
			// The currency icon name from Open is loaded from the common icon bundle.
			gc[ 0 ].Find( "Icon" ).gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate( "Item/" + m_strCurrencyIcon, UtDefine.EAssetBundleType.UI_Data_Common_Icon );

			gc[ 0 ].Find( "Text_Type" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = "";
			// Shows the current holding and the post-purchase balance from CalcAfterCurrency.
			gc[ 0 ].Find( "Num_Now" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL( m_Have );
			gc[ 0 ].Find( "Num_Result" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL( m_AfterHave );

			gc[ 1 ].gameObject.SetActive( false );
			gc[ 2 ].gameObject.SetActive( false );
		}

		/// <summary>
		/// 購入後の残額を計算する.
		/// </summary>
		private void	CalcAfterCurrency()
		{
			// Total cost in int: price 300 and count 3 give 900.
			int	price	= m_Price * m_Count;
			if( m_ShopType == SHOP_TYPE.BILLING )
			{
				// For billing, a held amount of -1 makes the result the price itself, so m_bEnough
				// is true whenever the price is 0 or more; otherwise holding 1000 minus 900 leaves
				// 100, which is enough.
				m_AfterHave = ( m_Have == -1 ) ? price : ( m_Have - price );
				m_bEnough	= 0 <= m_AfterHave;
			}
			else
			{
				// Exchange and shortage always subtract; holding 800 minus 900 gives -100, so OK
				// is disabled.
				m_AfterHave = ( m_Have - price );
				m_bEnough	= 0 <= m_AfterHave;
			}
		}

		/// <summary>
		/// 購入後の残額を計算を反映する.
		/// </summary>
		private void	UpdateAfterCurrencyUI()
		{
			// Recomputed here so the message shows the total for the current count.
			int	price	= m_Price * m_Count;
			if( m_Currency == CURRENCY.REAL_MONEY )
			{
				// Billing reads the name from the buy product group table and exchange from the
				// shop product group table, using the same stored ID.
				DShopBuyProductGroupData	product_group	= DShopBuyProductGroup.GetData( m_BuyInfo.m_strProductGroupID );
				transform.Find( "window/Text_Information" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = string.Format( "<color=#00fdfe>{0}pt</color>で\n{1}を購入しますか？", price,  product_group.m_sProdGroupName );
			}
			else
			{
				DShopProductGroupData	product_group	= DShopProductGroup.GetData( m_BuyInfo.m_strProductGroupID );
				transform.Find( "window/Text_Information" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = string.Format( "<color=#00fdfe>{0}{1}個</color>で\n{2}を購入しますか？", m_strCurrencyName, price, product_group.m_sProdGroupName );
			}

			// Billing never shows the currency panel.
			if( m_ShopType == SHOP_TYPE.BILLING )
			{
				transform.Find( "window/Stone" ).gameObject.SetActive( false );
				return;
			}

			transform.Find( "window/Stone" ).gameObject.SetActive( true );

			List<Transform>	gc	= new List<Transform>();
			gc.Add( transform.Find( "window/Stone/Paid" ) );
			gc.Add( transform.Find( "window/Stone/Unique_Free" ) );
			gc.Add( transform.Find( "window/Stone/Common_Free" ) );
			// Only the post-purchase figure is refreshed; the current holding shown by
			// SetCurrencyUI stays as it is.
			gc[ 0 ].Find( "Num_Result" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL( m_AfterHave );
		}

		/// <summary>
		/// Shows m_Count with comma grouping in the slider's count label.
		/// </summary>
		private void	SetCount()
		{
			transform.Find( "window/Slider/Slider/Purchase/Num_Count" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL( m_Count );
		}
	};
}
