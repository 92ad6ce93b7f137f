/*
 * Runs a store purchase, or a resume of pending purchases, as a state machine stepped once per
 * frame in Update, issuing one web request per step. The steps are: start the purchase, list
 * pending payments, update their statuses, fulfill the first one marked ok, save the returned coin
 * balances, report the shop exec, then consume it. It repeats from fulfill until no pending entry
 * remains. Public setters that take JSON nodes fill the shared lists and the current entry between
 * steps. Callers start with Purchase or Resume, poll IsDone, then read the result code and the
 * completed list.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Galvarex.Network;
using Repository;
using Purchase;
using PurchaseModule;
using PurchaseModule.Enum;
using PurchaseModule.Product;
using PurchaseModule.Platform;
using Galvarex.Home;
using Galvarex.Game;
using SelbeDex.Json;

namespace Purchase {
	public class CDMMManager : MonoBehaviour {
		/// <summary>
		/// Set by the first Awake, so it stays null until a component of this type has woken.
		/// </summary>
		private static CDMMManager m_Instance;
		public static CDMMManager Instance { get { return m_Instance; } }

		/// <summary>
		/// One pending store payment, keyed by payment ID, with the coin balances recorded when it
		/// is fulfilled.
		/// </summary>
		public class DATA_PURCHASE {
			public string productID;
			public string paymentID;
			public string productGroupID;
			public string shopID;
			public string status;
			public int paidCoin;    // fulfill時のPaidCoin
			public int freeCoin;    // fulfill時のFreeCoin
			public int commonCoin;  // fulfill時のCommonCoin
			public bool SHO_401;
			public DATA_PURCHASE(string _productID, string _paymentID) {
				productID = _productID;
				paymentID = _paymentID;
				productGroupID = CShopBilling.GetProductGroupID(_productID);
				// Takes the shop of the first setting whose buy groups contain this product group;
				// shopID stays null when none match.
				foreach (var data in Galvarex.MD.DShopSetting.GetData()) {
					if (System.Array.IndexOf(data.Value.m_sBuyProductGroup, productGroupID) >= 0) {
						shopID = data.Value.m_sID;
						break;
					}
				}
			}
			public bool IsOkPaymentID() { return (paymentID != null && paymentID.Length > 0); }
			public bool IsOk() { return (status != null && status == "ok"); }
			public bool IsWaiting() { return (status != null && status == "waiting"); }
			public bool IsFailed() { return (status != null && status == "failed"); }
		}
		private List<DATA_PURCHASE> m_DataPurchase = new List<DATA_PURCHASE>();     // 要購入リスト
		private List<DATA_PURCHASE> m_CompletePurchase = new List<DATA_PURCHASE>(); // 購入完了リスト
		private DATA_PURCHASE m_FilFill;                                            // 消化中データ
		/// <summary>
		/// Starts one full interval in the past so the first Resume is accepted at once: with an
		/// interval of 60, the elapsed time is at least 60 and 60 - 60 is not above 0.
		/// </summary>
		private DateTime m_LastResumeTime = DateTime.Now.Subtract(new TimeSpan(0, 0, (int)PurchaseModuleManager.ResumeIntervalSecond));

		//------------------------------------------------------------
		void Awake() {
			// A second instance removes only itself as a component, keeping the first as Instance.
			if (m_Instance != null) {
				Destroy(this);
				return;
			}
			m_Instance = this;
		}

		//------------------------------------------------------------
		private List<string> CreatePaymentIDList() {
			List<string> list = new List<string>();
			// Keeps the order of m_DataPurchase and passes null payment IDs through as they are.
			for (int i = 0; i < m_DataPurchase.Count; i++) {
				list.Add(m_DataPurchase[i].paymentID);
			}
			return list;
		}

		//------------------------------------------------------------
		public void SetTORVATRAHandler(TORVATRAHandler handler) { m_Handler = handler; }

		//------------------------------------------------------------
		public void CreateProductList(JsonNode json) {
			if (json != null) {
				List<ProductInfo> list = new List<ProductInfo>();
				for (int i = 0; i < json.Count; i++) {
					JsonNode node = json[i];
					string productId = node["product_id"].GetString();
					// Products are filtered only when a check list is set; a null list lets every
					// product through.
					if (m_CheckProductList != null && !m_CheckProductList.Contains(productId)) {
						continue;
					}
					ProductInfo productInfo = new ProductInfo {
						Id = productId,
						LocalizedTitle = node["name"].GetString(),
						LocalizedDescription = node["description"].GetString(),
						Currency = node["currency"].GetString(),
						Price = node["price"].GetLong(),
						LocalizedPrice = node["localized_price"].GetString(),
					};
					list.Add(productInfo);
				}
				// The handler gets the list even if it is empty; a null json sets nothing.
				m_Handler.SetProduct(list);
			}
		}

		//------------------------------------------------------------
		public void SetPaymentID(string payment_id) {
			// Needs at least one entry in the list, as added by Purchase; only the first entry is
			// changed.
			m_DataPurchase[0].paymentID = payment_id;
		}

		//------------------------------------------------------------
		public void SetPaymentIDList(JsonNode json) {
			// Replaces the pending list rather than merging into it; a null json leaves it empty.
			m_DataPurchase.Clear();
			if (json == null) {
				return;
			}
			for (int i = 0; i < json.Count; i++) {
				m_DataPurchase.Add(new DATA_PURCHASE(json[i]["product_id"].GetString(), json[i]["torvatra_payment_id"].GetString()));
			}
		}

		//------------------------------------------------------------
		public void SetStatus(JsonNode json) {
			if (json == null) {
				return;
			}
			for(int i=0; i<json.Count; i++) {
				string payment_id = json[i]["torvatra_payment_id"].GetString();
				for (int j = 0; j < m_DataPurchase.Count; j++) {
					// Matches by payment ID and updates only the first match; IDs not in the list
					// are ignored.
					if (m_DataPurchase[j].paymentID != payment_id) {
						continue;
					}
					// Lowercased so IsOk, IsWaiting and IsFailed match whatever case the server
					// sends.
					m_DataPurchase[j].status = json[i]["status"].GetString().ToLower();
					break;
				}
			}
		}

		//------------------------------------------------------------
		public void SetFulFill(JsonNode json) {
			// Writes into the entry chosen in the fulfill step, so it must be called while that
			// entry is set.
			m_FilFill.paidCoin = json["current_paid_coin"].GetInt();
			m_FilFill.freeCoin = json["current_free_coin"].GetInt();
			m_FilFill.commonCoin = json["current_common_coin"].GetInt();
		}

		//------------------------------------------------------------
		public bool IsDone() { return (m_Mode == MODE.NONE); }
		public bool IsPurchaseCancel() { return m_Cancel; }
		/// <summary>
		/// Needs both a success state and a Succeeded code; IntervalHasNotPassed also ends in the
		/// success state but fails this check.
		/// </summary>
		public bool IsPurchaseSuccess() { return (m_Stat == STAT.Success && m_ResultCode == PurchaseResultCode.Succeeded); }
		public List<DATA_PURCHASE> GetCompleteData() { return m_CompletePurchase; }
		public PurchaseResultCode GetResultCode() { return m_ResultCode; }

		//------------------------------------------------------------
		public bool Is500ErrorThrough(string url) {
			// Matches substrings only, so a store URL ending in purchase/update contains both
			// purchase and update and makes both this and Is500ErrorRetry return true.
			if (url.IndexOf("/pas/dmmgamesstore/v1/") < 0) {
				// アカウント連携と同様に正常時以外は全部エラーに。
				return false;
			}
			return (url.IndexOf("products") >= 0 || url.IndexOf("purchase") >= 0 || url.IndexOf("list") >= 0);
		}

		//------------------------------------------------------------
		public bool Is500ErrorRetry(string url) {
			if (url.IndexOf("/pas/dmmgamesstore/v1/") < 0) {
				// アカウント連携と同様に正常時以外は全部エラーに。
				return false;
			}
			return (url.IndexOf("update") >= 0 || url.IndexOf("fulfill") >= 0 || url.IndexOf("consume") >= 0);
		}

		//------------------------------------------------------------
		public void Purchase(string productId) {
			// Clear leaves m_ResultCode untouched, so every exit path below sets it explicitly.
			Clear();
			// An unknown product fails at once without any request.
			if (!PurchaseModuleManager.ProductManager.Contains(productId)) {
				m_ResultCode = PurchaseResultCode.InvalidProdcutId;
				m_Mode = MODE.NONE;
				m_Stat = STAT.Error;
				return;
			}
			// The payment ID stays null until the purchase response or the list supplies one.
			m_DataPurchase.Add(new DATA_PURCHASE(productId, null));
			m_Mode = MODE.PURCHASE_START;
		}

		//------------------------------------------------------------
		public void Resume() {
			Clear();
			TimeSpan diffTime = DateTime.Now - m_LastResumeTime;
			// Rejects calls too close together: with an interval of 60 and 20 seconds elapsed, 60
			// - 20 = 40 > 0, so it ends as IntervalHasNotPassed with a success state.
			if (PurchaseModuleManager.ResumeIntervalSecond - diffTime.TotalSeconds > 0) {
				m_ResultCode = PurchaseResultCode.IntervalHasNotPassed;
				m_Mode = MODE.NONE;
				m_Stat = STAT.Success;
				return;
			}
			m_Mode = MODE.RESUME_START;
		}

		//------------------------------------------------------------
		private void Clear() {
			// Drops the previous request so Update is not held by its connecting flag.
			m_StackWebReq = null;
			m_Cancel = false;
			m_Stat = STAT.None;
			m_CompletePurchase.Clear();
			m_DataPurchase.Clear();
		}

		//------------------------------------------------------------
		private enum MODE {
			NONE,
			PURCHASE_START,
			PURCHASE,
			PURCHASE_LIST,
			PURCHASE_UPDATE,
			PURCHASE_FULFILL,
			PURCHASE_FULFILL_1,
			PURCHASE_CONSUME,
			SHOP_EXEC,
			RESUME_START,
			RESUME_LIST,
			LACK_OF_POINTS,
		}
		private enum STAT {
			None,
			Success,
			Error,
		}

		// 購入処理
		private CNetworkRequest.STACK_WEBREQ m_StackWebReq;
		private bool m_Cancel;
		private STAT m_Stat;
		private PurchaseResultCode m_ResultCode;
		private List<string> m_CheckProductList;
		private TORVATRAHandler m_Handler;
		private CDialog m_Dialog;
		private MODE m_Mode;
		private void Update() {
			// No step runs while a request is still in flight, so each case sees a finished
			// request.
			if (m_StackWebReq != null && m_StackWebReq.isStatusConnecting) {
				return;
			}
			switch (m_Mode) {
				case MODE.PURCHASE_START:
					m_StackWebReq = CNetworkRequest.ReqApiTORVATRAGameStorePurchase(m_DataPurchase[0].productID);
					m_Mode = MODE.PURCHASE;
					break;

				case MODE.PURCHASE: {
					if (m_StackWebReq.isStatusError) {
						m_ResultCode = PurchaseResultCode.ProcessFailed;
						m_Stat = STAT.Error;
						m_Mode = MODE.NONE;
					} else {
						// A response that is not flagged as an error can still carry this code,
						// and it leads to the charge dialog instead of a failure.
						if (m_StackWebReq.errorCode == "insufficient_balances") {
							string title = "DMMポイント不足";
							string body = "購入に必要な<color=#00ffffff>DMMポイント</color>が不足しています。\nチャージしますか？";
							m_Dialog = new CDialog(CDialog.EType.OkCancel, title, body, null);
							m_Mode = MODE.LACK_OF_POINTS;
						} else {
							// If the purchase response already supplied a payment ID, statuses are
							// updated directly; otherwise the pending list is fetched first.
							if (m_DataPurchase[0].IsOkPaymentID()) {
								m_StackWebReq = CNetworkRequest.ReqApiTORVATRAGameStorePurchaseUpdate(CreatePaymentIDList());
								m_Mode = MODE.PURCHASE_UPDATE;
							} else {
								m_StackWebReq = CNetworkRequest.ReqApiTORVATRAGameStoreList();
								m_Mode = MODE.PURCHASE_LIST;
							}
						}
					}
					break;
				}

				case MODE.PURCHASE_LIST: {
					if (m_StackWebReq.isStatusError) {
						m_ResultCode = PurchaseResultCode.ProcessFailed;
						m_Stat = STAT.Error;
						m_Mode = MODE.NONE;
					} else {
						// An empty pending list after the list request means there is nothing to
						// fulfill, so the purchase fails.
						if (m_DataPurchase.Count > 0) {
							m_StackWebReq = CNetworkRequest.ReqApiTORVATRAGameStorePurchaseUpdate(CreatePaymentIDList());
							m_Mode = MODE.PURCHASE_UPDATE;
						} else {
							m_ResultCode = PurchaseResultCode.ProcessFailed;
							m_Stat = STAT.Error;
							m_Mode = MODE.NONE;
						}
					}
					break;
				}

				case MODE.PURCHASE_UPDATE:
				case MODE.PURCHASE_FULFILL: {
					if (m_Mode == MODE.PURCHASE_UPDATE) {
						if (m_StackWebReq.isStatusError) {
							break;
						}
						m_Mode = MODE.PURCHASE_FULFILL;
					}
					m_FilFill = null;
					// Picks the first entry whose status is ok; waiting and failed entries are
					// skipped and stay pending.
					for (int i = 0; i < m_DataPurchase.Count; i++) {
						if (m_DataPurchase[i].IsOk()) {
							m_FilFill = m_DataPurchase[i];
							m_StackWebReq = CNetworkRequest.ReqApiTORVATRAGameStorePurchaseFulFill(m_FilFill.paymentID);
							m_Mode = MODE.PURCHASE_FULFILL_1;
							break;
						}
					}
					// Pending entries exist but none is ok, so the server has not confirmed any of
					// them.
					if (m_DataPurchase.Count > 0 && m_FilFill == null) {
						m_ResultCode = PurchaseResultCode.ServerVerificationFailed;
						m_Stat = STAT.Error;
						m_Mode = MODE.NONE;
					}
					break;
				}

				case MODE.PURCHASE_FULFILL_1: {
					if (m_StackWebReq.isStatusError) {
						m_ResultCode = PurchaseResultCode.ProcessFailed;
						m_Stat = STAT.Error;
						m_Mode = MODE.NONE;
					} else {
						// Repository更新
						Repository.CoinRepository.PaidCoin = m_FilFill.paidCoin;
						Repository.CoinRepository.FreeCoin = m_FilFill.freeCoin;
						Repository.CoinRepository.CommonCoin = m_FilFill.commonCoin;
						Repository.CoinRepository.Save();
						// 消化通知
						m_StackWebReq = CNetworkRequest.ReqApiShopExec(m_FilFill.shopID, m_FilFill.productGroupID, 1);
						m_Mode = MODE.SHOP_EXEC;
					}
					break;
				}

				case MODE.SHOP_EXEC: {
					if (m_StackWebReq.isStatusError) {
						// A duplicate error on the shop exec is treated as success, and the flag
						// makes the consume step copy the fulfilled balances into the player data.
						if (m_StackWebReq.errorCode == "SHO_401") {
							// swm-srv#597 コイン消化時に重複エラーの場合も正常と扱う
							m_FilFill.SHO_401 = true;
							m_StackWebReq = CNetworkRequest.ReqApiTORVATRAGameStorePurchaseConsume(m_FilFill.paymentID);
							m_Mode = MODE.PURCHASE_CONSUME;
						} else {
							m_ResultCode = PurchaseResultCode.ProcessFailed;
							m_Stat = STAT.Error;
							m_Mode = MODE.NONE;
						}
					} else {
						m_StackWebReq = CNetworkRequest.ReqApiTORVATRAGameStorePurchaseConsume(m_FilFill.paymentID);
						m_Mode = MODE.PURCHASE_CONSUME;
					}
					break;
				}

				case MODE.PURCHASE_CONSUME: {
					if (m_StackWebReq.isStatusError) {
						m_ResultCode = PurchaseResultCode.ProcessFailed;
						m_Stat = STAT.Error;
						m_Mode = MODE.NONE;
					} else {
						// 完了通知
						if (m_FilFill.SHO_401) {
							// Only duplicates overwrite the in-game stones here with the fulfilled
							// balances.
							Galvarex.Game.CGameWork.m_PlayerData.m_PaidStones = m_FilFill.paidCoin;
							Galvarex.Game.CGameWork.m_PlayerData.m_ExtraStones = m_FilFill.freeCoin;
							Galvarex.Game.CGameWork.m_PlayerData.m_GameStones = m_FilFill.commonCoin;
						}
						// The consumed entry moves to the completed list, and the loop continues
						// with any remaining entry.
						m_DataPurchase.Remove(m_FilFill);
						m_CompletePurchase.Add(m_FilFill);

						m_FilFill = null;
						int sec = (int)PurchaseModuleManager.ResumeIntervalSecond;
						// Marks the last resume as interval minus one second ago: with 60, it
						// becomes 59 seconds ago, so a Resume right away gives 60 - 59 = 1 > 0 and
						// is rejected for about one more second.
						m_LastResumeTime = DateTime.Now.Subtract(new TimeSpan(0, 0, sec - 1));
						if (m_DataPurchase.Count > 0) {
							m_Mode = MODE.PURCHASE_FULFILL;
						} else {
							m_ResultCode = PurchaseResultCode.Succeeded;
							m_Stat = STAT.Success;
							m_Mode = MODE.NONE;
						}
					}
					break;
				}

				case MODE.RESUME_START:
					// Recorded when the request starts, so repeated Resume calls within the
					// interval are rejected even if this one fails.
					m_LastResumeTime = DateTime.Now;
					m_StackWebReq = CNetworkRequest.ReqApiTORVATRAGameStoreList();
					m_Mode = MODE.RESUME_LIST;
					break;

				case MODE.RESUME_LIST: {
					if (m_StackWebReq.isStatusError) {
						m_ResultCode = PurchaseResultCode.ProcessFailed;
						m_Stat = STAT.Error;
						m_Mode = MODE.NONE;
					} else {
						if (m_DataPurchase.Count > 0) {
							m_StackWebReq = CNetworkRequest.ReqApiTORVATRAGameStorePurchaseUpdate(CreatePaymentIDList());
							m_Mode = MODE.PURCHASE_UPDATE;
						} else {
							// Nothing pending is still a success, reported with the same code as a
							// skipped resume.
							m_ResultCode = PurchaseResultCode.IntervalHasNotPassed;
							m_Stat = STAT.Success;
							m_Mode = MODE.NONE;
						}
					}
					break;
				}

				case MODE.LACK_OF_POINTS: {
					// Button 0 opens the charge page and button 1 cancels, and both end as
					// ProcessFailed; any other value keeps the dialog waiting on later frames.
					if (m_Dialog.m_SelectBtn == 0) {
						// チャージURLを開く。
						Application.OpenURL("https://point.torvatra.com/choice/pay");
						m_ResultCode = PurchaseResultCode.ProcessFailed;
						m_Stat = STAT.Error;
						m_Mode = MODE.NONE;
					} else if (m_Dialog.m_SelectBtn == 1) {
						// やめる
						m_ResultCode = PurchaseResultCode.ProcessFailed;
						m_Stat = STAT.Error;
						m_Mode = MODE.NONE;
					}
					break;
				}
				// Idle and unhandled modes do nothing.
				default:
					return;
			}
		}
	}
}
