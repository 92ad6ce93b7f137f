/*
 * Runs the confirmation window for an immediate return from a search, paid with search tickets or
 * stones. Init stores the canvases and binds the button controller, Open counts owned tickets and
 * stones and works out the cost from the remaining time, and Start registers the buttons. Update
 * then runs a mode machine: OPEN, SELECT, CONFIRM_DIALOG and API_RES, with DIALOG used for the
 * stone-shortage window. The window ends either after the shorten request finishes or on cancel.
 * The caller polls IsEnd and IsCancel to tell these cases apart.
 */
using SelbeDex;
using System;
using UnityEngine;
using UnityEngine.UI;
using Obdanor.Feature;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;
using TMPro;

namespace Galvarex
{
	namespace Home
	{
		public class CSearchConfirmReturn : MonoBehaviour
		{
			// ボタン管理クラス
			private CButtonCtr m_BtnCtr = new CButtonCtr();

			// モード
			private MODE m_Mode;
			/// <summary>
			/// CANCEL is set only by _BackKey, and Update has no case for it; the object is
			/// deactivated at the same moment, so the mode stays idle until the next Open.
			/// </summary>
			private enum MODE
			{
				NONE = 0,
				OPEN,				// 開く
				SELECT,				// 選択
				API_RES,			// API結果待ち
				CONFIRM_DIALOG,		// ダイアログ
				DIALOG,				// お知らせ
				CANCEL,				// キャンセル
			};

			// キー
			private const string m_strCancelBtn = "Btn_cancel";
			/// <summary>
			/// These keys are matched against i_Btn.m_Key in the switch in _PushButton. They must
			/// stay const so they can be used as case labels.
			/// </summary>
			private const string m_strItemBtn = "Btn_Continue_Item";
			private const string m_strStoneBtn = "Btn_Continue_Stone";

			// キャンバス
			private Transform m_Canvas;
			/// <summary>
			/// Parent of the stone-shortage prefab, which is placed under its child named
			/// "SafeArea".
			/// </summary>
			private Transform m_CanvasDialog;

			// 所持石数(探索ゲームの無料石も含む)
			private long m_TotalStone;
			// 探索チケットと探索限定チケットの合計所持数
			private long m_TicketNum;

			// 短縮に必要な石数
			private long m_UseStone;
			// 短縮に必要な探索チケットと探索限定チケットの合計数
			private long m_UseTicket;

			// 探索チケット所持数は足りているか？
			private bool m_bEnoughTicket;
			// 石所持数は足りているか？
			private bool m_bEnoughStone;

			// チケットの種類
			private string m_strType;

			// 現在挑戦中の探索回想ID
			private string m_strSearchGroupID;
			private string m_strSearchID;

			/// <summary>
			/// An int copy of m_UseStone, passed to CBilingStoneShortage.Open when the player does
			/// not have enough stones.
			/// </summary>
			private int m_NeedStone;
			private GameObject m_BilingStoneShortageUI;
			private CBilingStoneShortage m_BilingStoneShortage;
			private CDialog m_Dialog;

			/// <summary>
			/// m_bEnd is set when the shorten request has finished or on cancel. m_bCancel is set
			/// only on cancel or the back key. Open clears both.
			/// </summary>
			private bool m_bEnd;
			private bool m_bCancel;

			// 終了しているか？
			public bool IsEnd() { return m_bEnd; }
			// キャンセルされているか？
			public bool IsCancel() { return m_bCancel; }

			// 初期化
			public void Init( Transform canvas, Transform canvas_dialog )
			{
				m_Canvas = canvas;

				// The controller is bound to the canvas RectTransform here, and Start later adds
				// this window's buttons to it.
				m_BtnCtr.Initialize( m_Canvas.GetComponent<RectTransform>() );

				m_CanvasDialog = canvas_dialog;
			}

			//============================================================
			// 開く
			//============================================================
			public void Open( string str_group_id, string str_id, TimeSpan remain_time )
			{
				this.gameObject.SetActive( true );

				m_bEnd = false;
				m_bCancel = false;

				m_strSearchGroupID = str_group_id;
				m_strSearchID = str_id;

				// イベント限定探索かどうか
				DSearchGroupData group_data = DSearchGroup.GetData( m_strSearchGroupID );

				// 所持アイテムの取得
				long event_ticket = -1;
				// -1 means the group defines no ticket of this type, which is kept apart from 0,
				// meaning the type exists but none are owned. The normal ticket starts at 0
				// because it always has a row.
				long limited_ticket = -1;
				long normal_ticket = 0;

				m_TicketNum = 0;

				// イベント探索チケット
				if( 0 < group_data.m_sEventTicket.Length )
				{
					// Find returns the first owned item whose ID matches; null means none owned,
					// which counts as 0.
					CPossessionItem possess = CGameWork.m_PossessionItems.Find( a => a.m_Data.m_sID == group_data.m_sEventTicket );
					event_ticket = (possess != null) ? possess.m_Count : 0;

					m_TicketNum += event_ticket;
				}

				// 期間限定探索チケット
				if( 0 < group_data.m_sLimitedTicket.Length )
				{
					CPossessionItem possess = CGameWork.m_PossessionItems.Find( a => a.m_Data.m_sID == group_data.m_sLimitedTicket );
					limited_ticket = (possess != null) ? possess.m_Count : 0;

					m_TicketNum += limited_ticket;
				}

				// 探索チケット
				DConstDefData def_item = DConstDef.GetData( "search_ticket" );
				// If the "search_ticket" definition is missing, def_item is null, the lookup
				// yields null, and the normal ticket stays at 0 without being added to
				// m_TicketNum.
				string str_normal_ticket = def_item?.GetString( "mat10030001" );
				if( str_normal_ticket != null )
				{
					CPossessionItem possess = CGameWork.m_PossessionItems.Find( a => a.m_Data.m_sID == str_normal_ticket );
					normal_ticket = (possess != null) ? possess.m_Count : 0;

					m_TicketNum += normal_ticket;
				}

				// 探索チケット
				if( event_ticket == -1 && limited_ticket == -1 )
				{
					// Neither special ticket type exists for this group, so the single-row layout
					// shows only the normal ticket count.
					transform.Find( "window/Possess_Item_Multiple" ).gameObject.SetActive( false );
					transform.Find( "window/Possess_Item" ).gameObject.SetActive( true );

					transform.Find( "window/Possess_Item/Num_Possess" ).gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL( normal_ticket );
					transform.Find( "window/Possess_Item/Num_Nothing" ).gameObject.SetActive( normal_ticket == 0 );
				}
				// イベント探索チケットか期間限定探索チケットがある
				else
				{
					// At least one special ticket type exists, so the multi-row layout is used and
					// the single row is hidden.
					transform.Find( "window/Possess_Item" ).gameObject.SetActive( false );
					transform.Find( "window/Possess_Item_Multiple" ).gameObject.SetActive( true );

					// イベント探索チケット
					Transform obj_event = transform.Find( "window/Possess_Item_Multiple/Possess_Item_Event" );

					// The event and limited rows are filled only when their ticket type is set.
					// A row whose ticket type is not set is hidden.
					obj_event.gameObject.SetActive( event_ticket != -1 );
					if( event_ticket != -1 )
					{
					DItemSettingData event_data = DItemSetting.GetData( group_data.m_sEventTicket );
					obj_event.Find( "Icon" ).gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate( "Item/" + event_data.m_sIcon + ".png", UtDefine.EAssetBundleType.UI_Data_Common_Icon );

					obj_event.Find( "Num_Possess" ).gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL( event_ticket );
					obj_event.Find( "Num_Nothing" ).gameObject.SetActive( event_ticket == 0 );
					}

					// 期間限定探索チケット
					Transform obj_limited = transform.Find( "window/Possess_Item_Multiple/Possess_Item_Limit" );

					obj_limited.gameObject.SetActive( limited_ticket != -1 );
					if( limited_ticket != -1 )
					{
					DItemSettingData limited_data = DItemSetting.GetData( group_data.m_sLimitedTicket );
					obj_limited.Find( "Icon" ).gameObject.GetComponent<Image>().sprite = CResource.LoadSpriteCreate( "Item/" + limited_data.m_sIcon + ".png", UtDefine.EAssetBundleType.UI_Data_Common_Icon );

					obj_limited.Find( "Num_Possess" ).gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL( limited_ticket );
					obj_limited.Find( "Num_Nothing" ).gameObject.SetActive( limited_ticket == 0 );
					}

					// 探索チケット
					Transform obj_normal = transform.Find( "window/Possess_Item_Multiple/Possess_Item_Normal" );

					// The normal ticket row is always filled in the multi-row layout, whatever the
					// special ticket types are.
					obj_normal.Find( "Num_Possess" ).gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL( normal_ticket );
					obj_normal.Find( "Num_Nothing" ).gameObject.SetActive( normal_ticket == 0 );
				}

				// 自分が持っている石を所持している数
				m_TotalStone = CGameWork.m_PlayerData.m_PaidStones + CGameWork.m_PlayerData.m_ExtraStones + CGameWork.m_PlayerData.m_GameStones;
				// m_TotalStone is the sum of the paid, extra and game stone pools, and it is also
				// the figure checked against m_UseStone.
				transform.Find( "window/Possess_Stone/Num_Possess" ).gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL( m_TotalStone );
				transform.Find( "window/Possess_Stone/Num_Nothing" ).gameObject.SetActive( m_TotalStone == 0 );

				// 説明文
				if( event_ticket != -1 && limited_ticket != -1 )
				{
					// If both special types exist, attention text 1 is shown. If exactly one
					// exists, text 2 is shown. If neither exists, both are hidden.
					transform.Find( "window/Text_Attention_Multiple_1" ).gameObject.SetActive( true );
					transform.Find( "window/Text_Attention_Multiple_2" ).gameObject.SetActive( false );
				}
				else if( event_ticket != -1 || limited_ticket != -1 )
				{
					transform.Find( "window/Text_Attention_Multiple_1" ).gameObject.SetActive( false );
					transform.Find( "window/Text_Attention_Multiple_2" ).gameObject.SetActive( true );
				}
				else
				{
					transform.Find( "window/Text_Attention_Multiple_1" ).gameObject.SetActive( false );
					transform.Find( "window/Text_Attention_Multiple_2" ).gameObject.SetActive( false );
				}

				// 必要数
				{
					// 探索チケット
					// 1時間辺り2枚、±30分は+1枚
					m_UseTicket = remain_time.Hours * 2;
					// ±30分
					if( remain_time.Minutes == 0 )
					{
						// プラスの秒数が残っていたら+1
						if( 0 < remain_time.Seconds )
						{
							// Each whole hour costs 2 tickets. A leftover of 1–30 minutes adds 1,
							// and so do seconds alone with 0 minutes. A leftover of 31–59 minutes
							// adds 2. For example, 2h 0m 10s costs 5, 2h 30m 59s costs 5, 2h 31m
							// costs 6, and exactly 2h costs 4.
							m_UseTicket += 1;
						}
					}
					else if( remain_time.Minutes <= 30 )
					{
						m_UseTicket += 1;
					}
					// 30分以上なら+2
					else
					{
						m_UseTicket += 2;
					}

					// The same count is written to both the active and the normal visual of the
					// item button, so it reads the same in either state.
					string str_num = string.Format( "×{0}", m_UseTicket );

					transform.Find( "window/Btn_Select/Btn_Continue_Item/Btn_Active/Base_Active/Icon/Text_Use" ).gameObject.GetComponent<TextMeshProUGUI>().text = str_num;
					transform.Find( "window/Btn_Select/Btn_Continue_Item/Btn_Normal/Base_Normal/Icon/Text_Use" ).gameObject.GetComponent<TextMeshProUGUI>().text = str_num;

					// 石
					// 1時間辺り10個、±30分は+5個
					m_UseStone = remain_time.Hours * 10;
					// ±30分
					if( remain_time.Minutes == 0 )
					{
						// プラスの秒数が残っていたら+5
						if( 0 < remain_time.Seconds )
						{
							// Stones follow the same steps at five times the ticket rate, so 2h 0m
							// 10s costs 25 and 2h 31m costs 30.
							m_UseStone += 5;
						}
					}
					else if( remain_time.Minutes <= 30 )
					{
						m_UseStone += 5;
					}
					// 30分以上なら+10
					else
					{
						m_UseStone += 10;
					}

					str_num = string.Format( "×{0}", m_UseStone );

					transform.Find( "window/Btn_Select/Btn_Continue_Stone/Btn_Active/Base_Active/Icon/Text_Use" ).gameObject.GetComponent<TextMeshProUGUI>().text = str_num;
					transform.Find( "window/Btn_Select/Btn_Continue_Stone/Btn_Normal/Base_Normal/Icon/Text_Use" ).gameObject.GetComponent<TextMeshProUGUI>().text = str_num;

					// 足りるか
					m_bEnoughTicket = (m_UseTicket <= m_TicketNum);
					m_bEnoughStone = (m_UseStone <= m_TotalStone);
					m_NeedStone = (int)m_UseStone;
				}


				// OPEN makes the next Update apply the ticket check to the item button before
				// input is accepted.
				m_Mode = MODE.OPEN;

			}

			//============================================================
			// 開始
			//============================================================
			void Start()
			{
				{
					// The cancel button also handles the Android back key. That path calls
					// _BackKey directly, which skips the SELECT check in _PushButton and plays no
					// sound.
					CButton btn = m_BtnCtr.AddButton( m_strCancelBtn, transform.Find( "window/Btn/Btn_cancel" ).gameObject, ( CButton i_Btn ) => _PushButton( i_Btn ) );
					btn.SetAndroidBackKey( () => { _BackKey(); } );
				}

				m_BtnCtr.AddButton( m_strItemBtn, transform.Find( "window/Btn_Select/Btn_Continue_Item" ).gameObject, ( CButton i_Btn ) => _PushButton( i_Btn ) );
				m_BtnCtr.AddButton( m_strStoneBtn, transform.Find( "window/Btn_Select/Btn_Continue_Stone" ).gameObject, ( CButton i_Btn ) => _PushButton( i_Btn ) );
			}

			//============================================================
			// 更新
			//============================================================
			void Update()
			{
				switch( m_Mode )
				{
					//----------------------------------------------------------
					// 開く待ち
					//----------------------------------------------------------
					case MODE.OPEN:
						// Only the item button is switched by sufficiency. The stone button stays
						// enabled so that a shortage can open the shortage window from
						// _PushButton.
						m_BtnCtr.GetButton( m_strItemBtn ).Interactable( m_bEnoughTicket );
						m_Mode = MODE.SELECT;
						break;
						//----------------------------------------------------------
						// 選択
						//----------------------------------------------------------
					case MODE.SELECT:
						// Buttons are updated only in SELECT, and _PushButton also rejects other
						// modes, so presses during dialogs or the request are ignored.
						m_BtnCtr.Update();
						break;

					//----------------------------------------------------------
					// API送信結果待ち
					//----------------------------------------------------------
					case MODE.API_RES:
						// Once no request is connecting, the window ends and hides itself. The
						// caller then sees IsEnd true and IsCancel false.
						if( !CNetworkRequest.isStatusConnecting )
						{
							m_bEnd = true;
							this.gameObject.SetActive( false );
							return;
						}
						break;

					//----------------------------------------------------------
					// 確認ダイアログ
					//----------------------------------------------------------
					case MODE.CONFIRM_DIALOG:
						// はい
						if( m_Dialog.m_SelectBtn == 0 )
						{
							// If another request is still connecting, the mode stays
							// CONFIRM_DIALOG and the check repeats next frame. A m_SelectBtn value
							// other than 0 or 1 also leaves the mode unchanged.
							if( !CNetworkRequest.isStatusConnecting )
							{
								// m_strType is "ticket" or "stone", as set by whichever button
								// opened the confirmation dialog.
								CNetworkRequest.ReqApiSearchShorten( m_strSearchGroupID, m_strSearchID, m_strType );
								m_Mode = MODE.API_RES;
								CSound.PlaySE( CSnddef.SE_010000, false );
							}
						}
						// いいえ
						else if( m_Dialog.m_SelectBtn == 1 )
						{
							m_Mode = MODE.SELECT;
							CSound.PlaySE( CSnddef.SE_010001, false );
						}
						break;

					//----------------------------------------------------------
					// その他のお知らせダイアログ
					//----------------------------------------------------------
					case MODE.DIALOG:
						// When the shortage window reports cancel, its object is destroyed and the
						// reference is cleared so a later shortage loads a fresh one. Input then
						// resumes in SELECT.
						if( m_BilingStoneShortage.IsCancel() )
						{
							Destroy( m_BilingStoneShortageUI );
							m_BilingStoneShortage = null;
							m_Mode = MODE.SELECT;
							CSound.PlaySE( CSnddef.SE_010001, false );
						}
						break;
				}
			}

			//============================================================
			// 戻るボタン
			//============================================================
			private void _BackKey()
			{
				// キャンセルボタンを押した扱い
				m_Mode = MODE.CANCEL;
				// Ending and cancelling are flagged together, and deactivating the object stops
				// Update from running.
				m_bEnd = true;
				m_bCancel = true;
				this.gameObject.SetActive( false );
			}

			//============================================================
			// ボタン
			//============================================================
			private void _PushButton( CButton i_Btn )
			{
				// Presses that arrive while a dialog, the request or a cancel is in progress are
				// dropped.
				if( m_Mode != MODE.SELECT )
				{
					return;
				}

				switch( i_Btn.m_Key )
				{
					// キャンセルボタン
					case m_strCancelBtn:
						_BackKey();
						CSound.PlaySE( CSnddef.SE_010001, false );
						break;

					// 探索チケットで即時帰還ボタン
					case m_strItemBtn:
						// The message shows m_UseTicket as computed in Open. "ticket" is the type
						// later sent with the shorten request.
						m_Dialog = new CDialog
						(
							Galvarex.Game.CDialog.EType.OkCancel,
							"探索チケットで帰還",
							string.Format( "探索チケットを<color=#00fdfe>{0}</color>枚使用して\n即時帰還しますか？", m_UseTicket ),
							null
						);
						m_strType = "ticket";
						m_Mode = MODE.CONFIRM_DIALOG;
						CSound.PlaySE( CSnddef.SE_010000, false );
						break;

					// 幻想石で即時帰還ボタン
					case m_strStoneBtn:
						// With enough stones, a confirmation dialog opens. Otherwise the shortage
						// prefab is loaded into the dialog canvas, given a CBilingStoneShortage
						// component, opened with m_NeedStone, and tracked in DIALOG mode.
						if( m_bEnoughStone )
						{
							m_Dialog = new CDialog
							(
								Galvarex.Game.CDialog.EType.OkCancel,
								"幻想石で即時帰還",
								string.Format( "幻想石を<color=#00fdfe>{0}</color>個使用して\n即時帰還しますか？", m_UseStone ),
								null
							);
							m_strType = "stone";
							m_Mode = MODE.CONFIRM_DIALOG;
							CSound.PlaySE( CSnddef.SE_010000, false );
						}
						else
						{
							m_BilingStoneShortageUI = CResource.LoadPrefab( "Window_Dialog_BilingStone_Shortage.prefab", "Window_Dialog_BilingStone_Shortage", m_CanvasDialog.Find( "SafeArea" ), UtDefine.EAssetBundleType.UI_Search );
							m_BilingStoneShortage = m_BilingStoneShortageUI.AddComponent<CBilingStoneShortage>();
							m_BilingStoneShortage.Open( m_Canvas, m_NeedStone );

							m_Mode = MODE.DIALOG;
							CSound.PlaySE( CSnddef.SE_010000, false );
						}
						break;
				}
			}
		}
	}
}
