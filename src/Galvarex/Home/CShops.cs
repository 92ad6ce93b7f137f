/*
 * Keeps the client's picture of the shops, built from server JSON. Set rebuilds the shared static
 * shop list. For each shop, the CData constructor looks up its setting data and builds its
 * products. It works out how many of each product can still be bought within possession caps, and
 * puts in-stock products before sold-out ones. SetPurchaseProductInfo then attaches store prices
 * to paid products, so it has to run after Set. ShopExecResponse parses an exchange result and
 * applies the gained goods and characters to the shared player state in CGameWork and CCharacters.
 */
using System.Collections.Generic;
using UnityEngine;
using Galvarex.MD;
using Galvarex.Game;
using SelbeDex;

using System;
using Galvarex.Network;
using PurchaseModule.Product;
using SelbeDex.Json;



namespace Galvarex.Home
{
	/**	ショップ情報
	 */
	public class CShops
	{
		//-----------------------------------------------------------
		//	要素クラス
		//-----------------------------------------------------------
		/**	要素クラス
		 */
		public class CData
		{
			//	プロダクトクラス
			public class CProduct
			{
				//	プロダクトID
				public string					m_strID;
				/**	所持数
				 */
				public int						m_Count;
				//	有効期限
				public System.DateTime			m_ExpirationDate;
				//	商品（無料商品）
				public DShopProductGroupData	m_ProductGroup;
				//	商品（有料商品）
				public DShopBuyProductGroupData	m_BuyProductGroup;
				//	販売終了日
				public System.DateTime			m_SaleEndDate;
				/**	残り購入可能数
				 */
				public int						m_RemainCount;
				/**	現在の購入可能数
				 */
				public int						m_AvailableCount;
				//	在庫切れフラグ
				//		true	在庫切れ
				//		false	購入可能
				public bool						m_bSoldOut;
				/**	購入できないフラグ
				 */
				public bool						m_bDoNotHave;
				//	限定品フラグ
				//		true	限定品
				//		false	常設品
				public bool						m_bVIP;
				/**	表示優先度
				 */
				public int						m_DispPriority;
				/**	商品名
				 */
				public string					m_Name;
				/**	商品の価格
				 */
				public long						m_Price;
				//	新規フラグ
				//		true	新規商品
				//		false	すでに見たことのある商品
				public bool						m_bNew;
				//	リセット時間
				public System.DateTime			m_ResetTime;
				//	FIFOコイン商品詳細
				public DShopFifoCoinProductData	m_FifoCoin;
				/**	価格＆名前の情報
				 */
				public ProductInfo				m_ProductInfo;

				/// <summary>
				/// The empty constructor leaves every field at its default, so the caller must
				/// assign the ID and one of the two group fields before calling SetSaleEndDate or
				/// CheckDoNotHave.
				/// </summary>
				public CProduct()
				{
				}
				/**	JSONノードから作る
				 *	@param	json	JSONノード
				 */
				public CProduct( JsonNode json )
				{
					// The "id" and "count" keys are read directly, while the optional keys below
					// go through CJsonNodeCtr.
					m_strID = json["id"].GetString();
					m_Count = json["count"].GetInt();

					//	有効期限は必要だが、なくても良い
					string		str = CJsonNodeCtr.GetString( json, "expiration_date" );
					// A non-empty expiration date makes the product limited only while that date
					// is still ahead of server time. If the date is one hour ahead, the timespan
					// is positive and m_bVIP stays true. If the date cannot be parsed, it becomes
					// MinValue, the difference is negative and m_bVIP is cleared.
					m_bVIP = str != "";
					if (m_bVIP)
					{
						if (!CTime.TryGetDate( str, out m_ExpirationDate ))
						{
							m_ExpirationDate = System.DateTime.MinValue;
						}
						// Server time is used rather than the local clock, so the expiry test
						// matches the server's view.
						System.DateTime dtNow = CNetworkRequest.serverTime;
						System.TimeSpan timespan = m_ExpirationDate - dtNow;
						if (timespan.TotalSeconds <= 0)
						{
							m_bVIP = false;
						}
					}

                    m_bNew = CJsonNodeCtr.GetBool( json, "new_flag" );

					//	"reset_time" は必須では無いが、あると便利
					str = CJsonNodeCtr.GetString( json, "reset_time" );
					// TryGetDate only runs when the string is non-empty. An absent reset time
					// keeps default(DateTime), which equals MinValue, so a missing or an
					// unparseable value both end up as MinValue.
					if ((str != "") && (!CTime.TryGetDate( str, out m_ResetTime )))
					{
						m_ResetTime = System.DateTime.MinValue;
					}

					// Starts false here; CheckDoNotHave is the only shown code that sets it true.
					m_bDoNotHave = false;

					// Store price and name info is attached later by SetPurchaseProductInfo, and
					// only for paid shops.
					m_ProductInfo = null;
				}
				//	販売終了日の取得
				public void SetSaleEndDate()
				{
					string		str;
					// The free-shop group takes precedence, and the else branch expects
					// m_BuyProductGroup to be assigned.
					if (m_ProductGroup != null)
					{
						str = m_ProductGroup.m_sSaleEndDate;
					}
					else
					{
						str = m_BuyProductGroup.m_sSaleEndDate;
					}

					bool		b = false;
					if ((str != null) && (str != ""))
					{
						//	誤使用対策
						//	販売終了日はnullか""か"YYYY/MM/DD_HH:II:SS"形式で指定されている
						string		strCheck = "YYYY/MM/DD_HH:II:SS";
						// Only the length is compared with the template; StringToDateTime decides
						// whether the value is valid. Any failure leaves m_SaleEndDate at
						// MinValue, which stands for no usable end date.
						if (str.Length == strCheck.Length)
						{
							if (CNowTime.StringToDateTime( str, out m_SaleEndDate ))
							{
								b = true;
							}
						}
					}
					if (!b)
					{
						m_SaleEndDate = System.DateTime.MinValue;
					}
				}
				/**	ショップで交換できない商品を含んでいるかをチェック
				 */
				public void CheckDoNotHave()
				{
					//	商品のアイテム報酬グループIDの取得
					string[]	arrRewardGroupID = new string[2];
					// Decides whether the loop below checks more than the first purchase.
					bool		bLotBuyingFlag;
					if (m_ProductGroup != null)
					{
						arrRewardGroupID[0] = m_ProductGroup.m_sItemRewardGroupID;
						arrRewardGroupID[1] = m_ProductGroup.m_sBonusItemRewardGroupID;
						bLotBuyingFlag = m_ProductGroup.m_bLotBuyingFlag;
					}
					else
					{
						arrRewardGroupID[0] = m_BuyProductGroup.m_sItemRewardGroupID;
						arrRewardGroupID[1] = m_BuyProductGroup.m_sBonusItemRewardGroupID;
						bLotBuyingFlag = m_BuyProductGroup.m_bLotBuyingFlag;
					}

					//	アイテム報酬グループの入手報酬（アイテム）がプレイヤー所持・所有上限数内に入っているかどうか
					bool		bDoNotHave = false;
					// Simulates buying 1 to m_RemainCount units. For purchase number times = i +
					// 1, each reward's m_iMax times that count is added to current holdings and
					// compared with the reward's GetMax cap. Example: remain 5, cap 100, holding
					// 70, reward 10 per purchase. Times 1 to 3 fit (80, 90, 100), and times 4
					// gives 110, so m_AvailableCount becomes 3. If no cap is exceeded,
					// m_AvailableCount keeps the value the caller set.
					for (int i = 0; i < m_RemainCount; i++)
					{
						int		times = i + 1;

						// Both the main and the bonus reward group are checked; a group ID with no
						// data is skipped.
						foreach( string strID in arrRewardGroupID )
						{
							DItemRewardGroupData		rewardGroupData;
							rewardGroupData = DItemRewardGroup.GetData( strID );
							if (rewardGroupData != null)
							{
								foreach ( var reward in rewardGroupData.m_Reward )
								{
									DItemRewardData			rewardData;
									rewardData = DItemReward.GetData( reward.m_sID );
									if (rewardData != null)
									{
										switch (rewardData.m_eRewardType)
										{
										// Stones are matched by their reward ID and compared with
										// the matching PlayerData stone counter. Stone IDs other
										// than these three are not checked.
										case DItemRewardData.RewardType.IllusionStone:
											//	イリュージョンストーン
											if (reward.m_sID == "f_stn_01")
											{
												//	ゲームストーン
												if (rewardData.GetMax() < CGameWork.m_PlayerData.m_GameStones + reward.m_iMax * times)
												{
													bDoNotHave = true;
												}
											}
											else if (reward.m_sID == "f_stn_02")
											{
												//	有償イリュージョンストーン
												if (rewardData.GetMax() < CGameWork.m_PlayerData.m_PaidStones + reward.m_iMax * times)
												{
													bDoNotHave = true;
												}
											}
											else if (reward.m_sID == "f_stn_03")
											{
												//	エクストラストーン
												if (rewardData.GetMax() < CGameWork.m_PlayerData.m_ExtraStones + reward.m_iMax * times)
												{
													bDoNotHave = true;
												}
											}
											break;

										case DItemRewardData.RewardType.Item:
											// The item's category string decides whether the coin
											// counter, the friend point counter or the possession
											// list is checked.
											DItemSettingData		itemSetting = DItemSetting.GetData( reward.m_sID );
											if (itemSetting.m_sCategorySelect == "op")
											{
												//	Op
												if (rewardData.GetMax() < CGameWork.m_PlayerData.m_Coins + reward.m_iMax * times)
												{
													bDoNotHave = true;
												}
											}
											else if (itemSetting.m_sCategorySelect == "fp")
											{
												//	Fp
												if (rewardData.GetMax() < CGameWork.m_PlayerData.m_FriendPoints + reward.m_iMax * times)
												{
													bDoNotHave = true;
												}
											}
											else
											{
												//	その他アイテム
												CPossessionItem		possession = CGameWork.m_PossessionItems.Find(
																					(CPossessionItem a) => {
																						return a.m_Data.m_sID == reward.m_sID;
																					});
												// An item the player does not yet hold (possession
												// is null) never blocks the purchase here, whatever
												// its amount.
												if ((possession != null) && (rewardData.GetMax() < possession.m_Count + reward.m_iMax * times))
												{
													bDoNotHave = true;
												}
											}
											break;

										case DItemRewardData.RewardType.Character:
											//	チャーム
											CCharacters.CParameter charmParameter = CCharacters.Get( reward.m_sID );
                                            // The owned count comes from m_Obtain, or 0 for a
                                            // character not yet held, and the cap is fixed at 5.
                                            // Example: owning 3 with 1 per purchase, times 2 gives
                                            // 5, which still fits, and times 3 gives 6, so the
                                            // loop stops with 2 available.
                                            int protect = charmParameter == null ? 0 : charmParameter.m_Obtain;
											if (5 < protect + reward.m_iMax * times)
											{
												//	入手数が上限に達している
												bDoNotHave = true;
											}
											break;
										}

										// Leaves the reward loop; the check below then leaves the
										// group loop, so the first cap hit ends the search for
										// this purchase count.
										if (bDoNotHave)
										{
											break;
										}
									}
								}
								if (bDoNotHave)
								{
									break;
								}
							}
						}

						if (bDoNotHave)
						{
							// i is the number of purchases that passed every cap. If it is zero,
							// not even one purchase fits, and the product is flagged as not
							// obtainable.
							m_AvailableCount = i;
							if (m_AvailableCount == 0)
							{
								m_bDoNotHave = true;
							}
							break;
						}

						// When lot buying is off, only the first purchase is tested, and
						// m_AvailableCount keeps the caller's value unless that test failed.
						if (!bLotBuyingFlag)
						{
							//	まとめ買い不可の商品の場合
							//	継続して購入可能数を調べても意味がないので、break
							break;
						}
					}

					//	fifoコインの購入上限チェック
					if (m_FifoCoin != null)
					{
						// The FIFO coin check runs separately from the loop above. It compares
						// paid and free coins plus the current paid and extra stones against the
						// "player_fs_possession_max" constant, read with 999999L passed to
						// GetInteger. If the constant has no data, no check is made.
						DConstDefData		pdConstDef = DConstDef.GetData( "player_fs_possession_max" );
						if (pdConstDef != null)
						{
							long		prm = pdConstDef.GetInteger( 999999L );
							if ((prm < CGameWork.m_PlayerData.m_PaidStones + m_FifoCoin.m_iPaidCoin)
								|| (prm < CGameWork.m_PlayerData.m_ExtraStones + m_FifoCoin.m_iFreeCoin))
							{
								m_bDoNotHave = true;
							}
						}
					}
				}
			}

			//	ショップID
			public string				m_strID;
			//	ショップ設定データ
			public DShopSettingData		m_SettingData;
			//	詳細設定
			public List<DShopDetailData>	m_lstDetailData = new List<DShopDetailData>();
			//	リストに新着があるか
			//		true	新着がある
			//		false	新着がない
			public bool					m_bNew;
			//	交換の表示優先度
			//	SettingData.m_sDispPriority
			//	は string型だが、
			//	string 型だと、System.Comparison<CData>型処理で使いにくいときがあるので、int型で持っておく
			public int					m_DispPriority;
			/**	現在キャンペーン中か
			 */
			public bool					m_bCampaign;

			//	プロダクトIDリスト
			public List<string>			m_lstCurrencyID = new List<string>();
			//	お得に交換リスト
			public List<CProduct>		m_lstProduct = new List<CProduct>();

			//	JSON指定コンストラクタ
            public CData( JsonNode json )
			{
				// If the setting data is missing, the constructor returns early. The shop then has
				// empty lists, m_DispPriority 0 and a null m_SettingData, which is why the static
				// lookups test m_SettingData for null.
				m_strID = json["id"].GetString();

				//	ショップ設定データの取得
				m_SettingData = DShopSetting.GetData( m_strID );
				if (m_SettingData == null)
				{
					return;
				}

				//	詳細設定データの取得
				m_lstDetailData.Clear();
				// Each detail ID is looked up and added as returned, including null results.
				foreach( string strID in m_SettingData.m_sDetail )
				{
					m_lstDetailData.Add( DShopDetail.GetData( strID ) );
				}

				// Normal exchange shops read the "normal_product" list and paid shops read
				// "paid_product". Any other type returns with no products and with m_DispPriority
				// left at 0, because the parse below is never reached.
				string		str_id = null;
				if (IsNormal()) {
					str_id = "normal_product";
				}
				else
				if (IsPaid()) {
					str_id = "paid_product";
				}
				if (str_id == null) {
					return;	//============>
				}
				// int.Parse throws if the setting's priority string is not a plain integer.
				m_DispPriority = int.Parse( m_SettingData.m_sDispPriority );

				//	ここで作るプロダクトリストは、
				//		交換受付中＆在庫あり		→	lstProductInStock	リストへ
				//		上記に該当しない			→	lstProductOutStock	リストへ
				//	と振り分けておき、最後に、
				//		m_lstProduct	＝	lstProductInStock	＋	lstProductOutStock
				//	とする
				int					product_count = json[str_id].GetListCount();
				JsonNode			productList = json[str_id];
				List<CProduct>		lstProductInStock = new List<CProduct>();
				List<CProduct>		lstProductOutStock = new List<CProduct>();
				HashSet<string>		setCurrencyID = new HashSet<string>();
				for (int product_no = 0; product_no < product_count; product_no++)
				{
					// A product whose group data cannot be found is skipped by continue and
					// appears in neither list.
					CProduct		product = new CProduct( productList[product_no] );
					if (IsNormal())
					{
                        product.m_ProductGroup = DShopProductGroup.GetData( product.m_strID );
						if (product.m_ProductGroup == null)
						{
							continue;	//===================>
						}
						// The set keeps each currency ID once, however many products share it.
						setCurrencyID.Add( product.m_ProductGroup.m_sCurrencyID );
						// Remaining equals the limit minus the bought count, clamped at 0. A
						// product is sold out only when the limit is non-zero, nothing remains and
						// it is not VIP. Example: limit 3 and count 3 give remain 0 and sold out.
						// Limit 0 and count 2 clamp remain to 0, but the product is never sold
						// out.
						product.m_RemainCount = product.m_ProductGroup.m_iBuyLimit - product.m_Count;
						if (product.m_RemainCount < 0)
						{
							product.m_RemainCount = 0;
						}
						product.m_bSoldOut = (product.m_ProductGroup.m_iBuyLimit != 0) && (product.m_RemainCount == 0) && (!product.m_bVIP);
						product.m_DispPriority = product.m_ProductGroup.m_iProdDispPriority;
					}
					else
					if (IsPaid())
					{
						product.m_BuyProductGroup = DShopBuyProductGroup.GetData( product.m_strID );
						if (product.m_BuyProductGroup == null)
						{
							continue;	//===================>
						}
						product.m_RemainCount = product.m_BuyProductGroup.m_iBuyLimit - product.m_Count;
						if (product.m_RemainCount < 0)
						{
							product.m_RemainCount = 0;
						}
						product.m_bSoldOut = (product.m_BuyProductGroup.m_iBuyLimit != 0) && (product.m_RemainCount == 0) && (!product.m_bVIP);
						product.m_DispPriority = product.m_BuyProductGroup.m_iProdDispPriority;

						//	商品情報の取得はストア側で行う
						product.m_Name = product.m_BuyProductGroup.m_sProdGroupName;
						product.m_Price = product.m_BuyProductGroup.m_iCurrencyQuantity;
						// The FIFO coin detail is looked up by store product ID. It is null when
						// there is no entry, and then CheckDoNotHave skips the coin cap check.
						product.m_FifoCoin = DShopFifoCoinProduct.GetData2( product.m_BuyProductGroup.GetProductID() );
					}

					// This must follow the group assignment above, because SetSaleEndDate reads
					// whichever group field is set.
					product.SetSaleEndDate();

					// A single new product is enough to mark the whole shop as having new entries.
					if (product.m_bNew)
					{
						m_bNew = true;
					}

					// Starts at the full remaining count; CheckDoNotHave may lower it.
					product.m_AvailableCount = product.m_RemainCount;

					if (product.m_bSoldOut)
					{
						lstProductOutStock.Add( product );
					}
					else
					{
						lstProductInStock.Add( product );

						//	なくなっている可能性のあるものは一括で調べる
						if ((0 < product.m_RemainCount) && (!product.m_bVIP))
						{
							product.CheckDoNotHave();
						}
					}
				}

				//	優先度順に並び変える
				lstProductInStock.Sort(
					(CProduct a, CProduct b) => {
						return (a.m_DispPriority - b.m_DispPriority);
					});
				lstProductOutStock.Sort(
					(CProduct a, CProduct b) => {
						return (a.m_DispPriority - b.m_DispPriority);
					});

				//	交換リストの作成
				m_lstProduct.Clear();
				foreach( CProduct product in lstProductInStock )
				{
					m_lstProduct.Add( product );
				}
				foreach( CProduct product in lstProductOutStock )
				{
					m_lstProduct.Add( product );
				}

				//	プロダクトIDリストの作成
				m_lstCurrencyID.Clear();
				foreach( string strCurrencyID in setCurrencyID )
				{
					m_lstCurrencyID.Add( strCurrencyID );
				}

			}
			//	有料ショップであるか
			public bool IsPaid()
			{
				//	カテゴリータイプで判定
				return	m_SettingData.m_sType.StartsWith( "paid_shop" )
					||	m_SettingData.m_sType.StartsWith( "special_shop" )
					||	m_SettingData.m_sType.StartsWith( "training_shop" );
			}

			/**	資源交換リストであるか
			 */
			public bool IsResourceCube()
			{
				return m_SettingData.m_sType.StartsWith( "resources_exchange" );
			}
			/**	レア交換リストであるか
			 */
			public bool IsRareCube()
			{
				return m_SettingData.m_sType.StartsWith( "rare_exchange" );
			}
			/**	貴重交換リストであるか
			 */
			public bool IsPreciousCube()
			{
				return m_SettingData.m_sType.StartsWith( "precious_exchange" );
			}
			/**	イベント交換リストであるか
			 */
			public bool IsEvent()
			{
				return m_SettingData.m_sType.StartsWith( "event_exchange" );
			}
			/**	鍵交換リストであるか
			 */
			public bool IsMedal()
			{
				return m_SettingData.m_sType.StartsWith( "medal_exchange" );
			}
			/**	通常交換リストであるか
			 */
			public bool IsNormal()
			{
				// The normal group is the union of the five exchange prefixes; a shop in this
				// group reads "normal_product".
				return      IsResourceCube()
						||	IsRareCube()
						||	IsPreciousCube()
						||	IsEvent()
						||	IsMedal();
			}

			/**	ショップ設定データの取得
			 */
			public DShopSettingData GetSettingData()
			{
				return m_SettingData;
			}
			/**	ショップ詳細設定データの取得
			 *	@note	index
			 *		index	=	0	1個目の報酬情報
			 */
			public DShopDetailData GetDetailData( int index = 0 )
			{
				// Looks the detail up again through the setting's ID array instead of using
				// m_lstDetailData. Returns null when the setting, its detail array or the
				// requested index is missing.
				var			data = GetSettingData();
				if ((data != null) && (data.m_sDetail != null) && (index < data.m_sDetail.Length))
				{
					return DShopDetail.GetData( data.m_sDetail[index] );
				}
				return null;
			}

			/**	プロダクトの取得
			 */
			public CProduct GetProduct( string str_product_group_id )
			{
				// Returns the first product whose ID matches exactly, or null.
				foreach( CProduct product in m_lstProduct )
				{
					if (product.m_strID == str_product_group_id)
					{
						return product;
					}
				}
				return null;
			}
		}

		//-----------------------------------------------------------
		//	交換後レスポンスクラス
		//-----------------------------------------------------------
		/**	交換後レスポンスクラス
		 */
		public class CExecResponse
		{
			/**	入手物クラス
			 */
			public class CGoods
			{
				/**	アイテムID
				 */
				public string			m_strID;
				/**	枚数
				 */
				public int				m_Number;
				/**	アイテムの種類
				 */
				public string			m_strType;
				/**	新規フラグ
				 */
				public bool				m_bIsNew;

				/**	JSONノードを引数に取るコンストラクタ
				 */
				public CGoods( JsonNode json )
				{
					// Every key is read directly, so each goods entry is expected to carry id,
					// number, type and is_new.
					m_strID = json["id"].GetString();
					m_Number = json["number"].GetInt();
					m_strType = json["type"].GetString();
					m_bIsNew = json["is_new"].GetBool();
				}
			}
			/**	新キャラクタークラス
			 */
			public class CNewCharacters
			{
				/**	情報クラス
				 */
				public class CInfo
				{
					/**		前パラメータ情報
					 */
					public CCharacters.CParameter		m_Before;
					/**		後パラメータ情報
					 */
					public CCharacters.CParameter		m_After;
					/**		アイテムクラス
					 */
					public class CItem
					{
						/**		アイテムID
						 */
						public string			m_strID;
						/**		入手個数
						 */
						public int				m_Number;

						/**		JSONノードを引数に取るコンストラクタ
						 */
						public CItem( JsonNode json )
						{
							m_strID = json["id"].GetString();
							m_Number = json["number"].GetInt();
						}
					}
					/**		アイテムリスト
					 */
					public List<CItem>			m_lstItem = new List<CItem>();
					/**		獲得数リスト
					 */
					public List<int>			m_lstObtain = new List<int>();

					/**		JSONノードを引数に取るコンストラクタ
					 */
					public CInfo( JsonNode json )
					{
						// The before and after states are kept so callers can compare them;
						// ShopExecResponse applies only m_After.
						m_Before = new CCharacters.CParameter( json["before"] );
						m_After = new CCharacters.CParameter( json["after"] );

						// The "obtain" list is read with the count of "item", so it is expected to
						// have at least that many entries. When there are no items, "obtain" is
						// not read at all.
						int		lst_count = CJsonNodeCtr.GetListCount( json, "item" );
						if (0 == lst_count)
						{
							return;
						}
						JsonNode		lst = json["item"];
						for (int i = 0; i < lst_count; i++)
						{
							m_lstItem.Add( new CItem( lst[i] ) );
						}
						lst = json["obtain"];
						for (int i = 0; i < lst_count; i++)
						{
							m_lstObtain.Add( lst[i].GetInt() );
						}
					}
				}
				/**	新規入手1人分情報リスト
				 */
				public List<CInfo>		m_lstNew = new List<CInfo>();
				/**	入手済み情報リスト
				 */
				public List<CInfo>		m_lstUpdate = new List<CInfo>();

				/**	JSONノードを引数に取るコンストラクタ
				 */
				public CNewCharacters( JsonNode json )
				{
					//	新規入手1人分情報の取得
					int			lst_count = CJsonNodeCtr.GetListCount( json, "new" );
					// Both the "new" and "update" lists are optional; a zero count leaves the
					// matching list empty.
					if (lst_count != 0)
					{
						JsonNode	lst = json["new"];
						for (int i = 0; i < lst_count; i++)
						{
							m_lstNew.Add( new CInfo( lst[i] ) );
						}
					}
					//	入手済み情報の取得
					lst_count = CJsonNodeCtr.GetListCount( json, "update" );
					if (lst_count != 0)
					{
						JsonNode	lst = json["update"];
						for (int i = 0; i < lst_count; i++)
						{
							m_lstUpdate.Add( new CInfo( lst[i] ) );
						}
					}
				}
			}

			/**	入手物リスト
			 */
			public List<CGoods>		m_lstGoods = new List<CGoods>();
			/**	新キャラクタークラス
			 */
			public CNewCharacters	m_NewCharacters;
			/**	かけら
			 */
			public JsonNode			m_Fragments;

			/**	JSONノードを引数に取るコンストラクタ
			 */
			public CExecResponse( JsonNode json )
			{
				//	交換した商品の取得
				JsonNode		lstGoods = json["goods"];
				// "goods" is read without a presence check, unlike the optional keys below.
				int				lst_count = lstGoods.GetListCount();
				for (int i = 0; i < lst_count; i++)
				{
					m_lstGoods.Add( new CGoods( lstGoods[i] ) );
				}
				//	「新キャラクター」が取れたとき
				if (json.KeyIsValid("new_characters"))
				{
					// m_NewCharacters stays null when the key is absent, and ShopExecResponse
					// checks for that.
					m_NewCharacters = new CNewCharacters( json["new_characters"] );
				}
				//	「かけら」が取れたとき
				if (json.KeyIsValid("fragments"))
				{
					JsonNode		frags = json["fragments"];
					lst_count = frags.GetListCount();
					for (int i = 0; i < lst_count; i++)
					{
						// Fragments are passed straight to CFragments while parsing, so building a
						// CExecResponse already changes shared fragment state.
						CFragments.Add( frags[i] );
					}
				}
			}
		}

		//-----------------------------------------------------------
		//	一時データ
		//-----------------------------------------------------------
		//	リスト
		public static List<CData>	m_lstData = new List<CData>();

		/**	ストアから取得したプロダクト情報のリスト
		 */
		private static List<ProductInfo>	m_lstProductInfo;
		//	リセット間隔（秒）
		public static int					m_Age;
		/**	課金済み価格
		 */
		public static long					m_ChargeablePrice;
		/**	ショップ情報更新時に取得できた有料ショップで新規の品数
		 */
		public static int					m_PaidShopNewCount;
		/**	ショップ情報更新時に取得できた無料ショップで新規の品数
		 */
		public static int					m_CommonShopNewCount;
		/**	交換後レスポンス情報
		 */
		public static CExecResponse			m_ExecResponse;
		/**	交換後レスポンス（JSON）
		 */
		public static JsonNode				m_ShopExecResponse;
		/**	かけら演出用、プレゼントボックスへ飛ばすフラグ
		 */
		public static bool					m_bToPresentBox;

		/**	ショップ（交換ブック）情報の受信
		 */
		public static void Set( JsonNode json )
		{
			// サーバーから一旦、ローカルの時計を正しい時刻に合わせる
			CNowTime.Set( CNetworkRequest.serverTime );

			// The previous list is dropped, so every CData and its products are rebuilt on each
			// call. That includes products' m_ProductInfo, which starts null again.
			m_lstData.Clear();
			// Shops whose setting data is missing are still added, with priority 0.
			int				shop_count = json["shops"].GetListCount();
			JsonNode		shopList = json["shops"];
			for (int shop_no = 0; shop_no < shop_count; shop_no++)
			{
				m_lstData.Add( new CData( shopList[shop_no] ) );
			}

			//	課金済み総額
			m_ChargeablePrice = CJsonNodeCtr.GetLong( json, "chargeable_price" );

			//	優先度順にソートする
			m_lstData.Sort( (CData a, CData b) => {
									// Ascending priority, so the lowest number comes first in
									// m_lstData and in every lookup below.
									return (a.m_DispPriority - b.m_DispPriority);
								});

			//	NEWマークの計算
			m_PaidShopNewCount = 0;
			m_CommonShopNewCount = 0;
			foreach( CData shop_data in m_lstData )
			{
				foreach ( CData.CProduct product in shop_data.m_lstProduct )
				{
					if (product.m_bNew)
					{
						if (shop_data.IsPaid())
						{
							m_PaidShopNewCount++;
						}
						else
						{
							m_CommonShopNewCount++;
						}
					}
				}
			}
			// Called only after both new counts have been recomputed.
			CHome.SetFooterAccIcon( CHome.EFooterType._Max );

			//	キャンペーンデータ情報の取得
			foreach( var shopdata in m_lstData )
			{
				//	キャンペーンかどうか
				shopdata.m_bCampaign = false;
				foreach( DShopDetailData detailData in shopdata.m_lstDetailData )
				{
					DateTime		start_time;
					DateTime		end_time;
					if ((CNowTime.StringToDateTime( detailData.m_sCampaignDispStartDate, out start_time ))
						&& (CNowTime.StringToDateTime( detailData.m_sCampaignDispEndDate, out end_time )))
					{
						TimeSpan		ts;
						ts = start_time - CNetworkRequest.serverTime;
						if (0 >= ts.TotalSeconds)	//	"開始日時以降"
						{
							ts = CNetworkRequest.serverTime - end_time;
							if (0 >= ts.TotalSeconds)	//	"終了日時以前"
							{
								shopdata.m_bCampaign = true;
								break;
							}
						}
					}
				}
			}
		}

		/**	イベント交換ショップ情報リスト作成
		 */
		private static List<JsonNode> CreateEventJson()
		{
			//	開催中のイベント交換所IDを取得
			List<string>			arrID = new List<string>();
			// Uses an exact match on "event_exchange", unlike the prefix match in IsEvent, and
			// keeps only shops whose sale window includes server time, both ends inclusive.
			foreach( var pair in DShopSetting.GetData() )
			{
				if (pair.Value.m_sType != "event_exchange")
				{
					//	イベント交換ではない
					continue;	//===========>
				}

				//	開催期間内かチェックする
				DateTime		start_time;
				DateTime		end_time;
				if ((CNowTime.StringToDateTime( pair.Value.m_sSaleStartDate, out start_time ))
					&& (CNowTime.StringToDateTime( pair.Value.m_sSaleEndDate, out end_time )))
				{
					TimeSpan		ts;
					ts = start_time - CNetworkRequest.serverTime;
					if (0 >= ts.TotalSeconds)	//	"開始日時以降"
					{
						ts = CNetworkRequest.serverTime - end_time;
						if (0 >= ts.TotalSeconds)	//	"終了日時以前"
						{
							arrID.Add( pair.Key );
						}
					}
				}
			}

			//	空の商品リストを持つショップ情報を作成
			List<JsonNode>	arrJson = new List<JsonNode>();
			foreach( var id in arrID )
			{
				JsonNode		json;
				// Builds a minimal shop JSON with the ID and two empty product arrays. Passed to
				// the CData constructor, it produces an event shop with no products.
				json = JsonNode.Parse( MiniJSON.Json.Serialize( new Dictionary<string, object>()
				{
					{ "id",				id },
						{ "normal_product",	new string[]
						{
						}
					},
						{ "paid_product",	new string[]
						{
						}
					},
				} ), false );
				arrJson.Add( json );
			}
			return arrJson;
		}

		//-----------------------------------------------------------
		//	API
		//-----------------------------------------------------------
		/**	ショップ情報の登録
		 */
		public static void SetPurchaseProductInfo( List<ProductInfo> lst_product_info )
		{
			// For each paid product, the first store entry whose Id equals the product ID supplies
			// ProductInfo and replaces the master price. Unmatched products keep the master price
			// and a null m_ProductInfo. Set does not reapply the stored list, so this must be
			// called again after each Set.
			m_lstProductInfo = lst_product_info;
			foreach( CData pdData in m_lstData )
			{
				if (!pdData.IsPaid())
				{
					continue;	//=========>
				}
				foreach( CData.CProduct pdProduct in pdData.m_lstProduct )
				{
					foreach ( ProductInfo info in lst_product_info )
					{
						if (info.Id == pdProduct.m_BuyProductGroup.GetProductID())
						{
							pdProduct.m_ProductInfo = info;
							pdProduct.m_Price = (long)pdProduct.m_ProductInfo.Price;
							break;
						}
					}
				}
			}
		}

		/**	ショップ情報の取得
		 */
		public static CData GetData( string str_shop_id )
		{
			foreach( CData pdData in m_lstData )
			{
				//	ショップIDが一致するか調べる
				if (pdData.m_strID.StartsWith( str_shop_id ))
				{
					return pdData;
				}
			}
			return null;
		}
		/**	ショップ情報の取得
		 */
		public static CData GetData2( string str_shop_type )
		{
			foreach( CData pdData in m_lstData )
			{
				//	ショップ種別が一致するか調べる
				if ((pdData.m_SettingData != null) && pdData.m_SettingData.m_sType.StartsWith( str_shop_type ))
				{
					return pdData;
				}
			}
			return null;
		}
		/**	ショップ情報の取得
		 */
		public static CData GetData3( string str_product_id )
		{
			foreach( CData pdData in m_lstData )
			{
				foreach( CData.CProduct product in pdData.m_lstProduct )
				{
					// Returns the first shop, in priority order, that contains a product with this
					// exact ID.
					if (product.m_strID == str_product_id)
					{
						return pdData;
					}
				}
			}
			return null;
		}

		/**	ショップ設定情報の取得
		 */
		public static DShopSettingData GetSettingData( string str_shop_id )
		{
			foreach( CData pdData in m_lstData )
			{
				// Unlike GetData, this needs an exact ID match.
				if ((pdData.m_SettingData != null)
					&& (pdData.m_SettingData.m_sID == str_shop_id))
				{
					return pdData.m_SettingData;
				}
			}
			return null;
		}
		/**	鍵交換品のショップID情報の取得
		 */
		public static List<string> GetMedalShopID()
		{
			List<string>		lstShopID = new List<string>();
			foreach( CData pdData in m_lstData )
			{
				// IDs are returned in the shop list's priority order.
				if ((pdData.m_SettingData != null) && pdData.IsMedal())
				{
					lstShopID.Add( pdData.m_SettingData.m_sID );
				}
			}
			return lstShopID;
		}
		/**	イベント交換品のショップID情報の取得
		 */
		public static List<string> GetEventShopID()
		{
			List<string>		lstShopID = new List<string>();
			foreach( CData pdData in m_lstData )
			{
				if ((pdData.m_SettingData != null) && pdData.IsEvent())
				{
					lstShopID.Add( pdData.m_SettingData.m_sID );
				}
			}
			return lstShopID;
		}

		/**	アイテム交換後レスポンス情報の受信
		 */
		public static void ShopExecResponse( JsonNode json )
		{
			// The raw JSON and the parsed form are both kept. Parsing has already pushed any
			// fragments into CFragments before the loop below runs.
			m_ShopExecResponse = json;
			m_ExecResponse = new CExecResponse( json );

			//	かけら演出用、プレゼントボックスへ飛ばすフラグ
			m_bToPresentBox = false;

			//	アイテム交換時に増減のあるプレイヤーデータを更新
			foreach( var goods in m_ExecResponse.m_lstGoods )
			{
				// Each goods entry is added to the local player counters by type. Unknown types,
				// and stone IDs other than the three listed, change nothing.
				if (goods.m_strType == "coin")
				{
					//	コイン
					CGameWork.m_PlayerData.m_Coins += goods.m_Number;
				}
                else if (goods.m_strType == "fp")
				{
					//	フレンドポイント
					CGameWork.m_PlayerData.m_FriendPoints += goods.m_Number;
				}
                else if (goods.m_strType == "item")
				{
					//	その他「アイテム」
					var		item = CGameWork.m_PossessionItems.Find(
										(CPossessionItem a) => {
											return a.m_Data.m_sID == goods.m_strID;
										});
					if (item != null)
					{
						item.m_Count += goods.m_Number;
					}
					else
					{
						// An item the player does not yet hold gets a new possession entry with
						// the received count.
						DItemSettingData		data = DItemSetting.GetData( goods.m_strID );
						CPossessionItem		newitem = new CPossessionItem();
						newitem.m_Data = data;
						newitem.m_Count = goods.m_Number;
						CGameWork.m_PossessionItems.Add( newitem );
					}
				}
                else if (goods.m_strType == "stone")
				{
					switch (goods.m_strID)
					{
					case "f_stn_01":
						//	ゲームストーン
						CGameWork.m_PlayerData.m_GameStones += goods.m_Number;
						break;

					case "f_stn_02":
						//	有償イリュージョンストーン（有償ストーン）
						CGameWork.m_PlayerData.m_PaidStones += goods.m_Number;
						break;

					case "f_stn_03":
						//	エクストラストーン
						CGameWork.m_PlayerData.m_ExtraStones += goods.m_Number;
						break;
					}
				}
				else
				if (goods.m_strType == "fragment")
				{
					//	かけら
					//	かけら所持数が上限を超えるなら、プレゼント箱へボックス演出をする
					if ((int)DConstDef.GetData( "fragment_max" ).GetInteger( 300L ) < CFragments.m_ListParam.Count + goods.m_Number)
					{
						// Set when the current fragment count plus the gained amount exceeds the
						// "fragment_max" constant, read with 300L passed to GetInteger.
						m_bToPresentBox = true;
					}
				}
			}

			//	「新キャラクター」情報、「入手済のキャラクター」情報を取得する
			if (m_ExecResponse.m_NewCharacters != null)
			{
				// Newly obtained characters are added, and already owned ones are overwritten with
				// their after-exchange parameters.
				foreach( var new_info in m_ExecResponse.m_NewCharacters.m_lstNew )
				{
					CCharacters.Add( new_info.m_After );
				}
				foreach( var new_info in m_ExecResponse.m_NewCharacters.m_lstUpdate )
				{
					CCharacters.UpdateParameter( new_info.m_After );
				}
			}
		}

		/** ショップ整合性チェックレスポンスの受信
		 */
		public static bool m_bReponseShopCheck = false;
		/** ショップ整合性チェックレスポンスの受信
		 */
		public static void ShopCheckResponse( JsonNode i_Json )
		{
			// Reset first, so a null response or one without "ok" leaves the flag false; only an
			// "ok" of true sets it.
			m_bReponseShopCheck = false;
			if(i_Json != null && i_Json.KeyIsValid( "ok" ))
			{
				m_bReponseShopCheck = i_Json["ok"].GetBool();
			}
		}
	}
}
