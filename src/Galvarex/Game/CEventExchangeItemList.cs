/*
 * Wraps event shop products for an exchange screen. CEventExchangeItem.Create fills one product
 * from shop master data with its reward group, currency, price and purchase limit. SetBuyable then
 * derives its sold-out, overflow and buyable flags from the player's holdings.
 * CEventExchangeItemList holds the products and, after SetupCurrenciesFromItems, the distinct
 * currencies they use.
 */
using System;
using System.Collections.Generic;
using Galvarex.MD;
using SelbeDex;

namespace Galvarex.Game{
public class CEventExchangeItem{
	public DShopProductGroupData mData;
	public DItemRewardGroupData mItem;
	public DItemSettingData mCurrency;
	public long mPrice;
	public long mRemain;
	public long mCapacity;	// なし(0), あり(数量)
	public DateTime mLimit;
	public bool mIsNew;
	public bool mBuyable;
	public bool mSoldOut;
	public bool mIsOverCapacity;
	public long mBuyableCapacityMin;	// 上限まで買えるのは後いくつ？

	public static CEventExchangeItem Create(string shop_product_group_id) {
		CEventExchangeItem item = new CEventExchangeItem();
		item.mData = DShopProductGroup.GetData(shop_product_group_id);
		item.mItem = DItemRewardGroup.GetData(item.mData.m_sItemRewardGroupID);
		item.mCurrency = DItemSetting.GetData(item.mData.m_sCurrencyID);
		item.mPrice = item.mData.m_iCurrencyQuantity;
		item.mCapacity = item.mData.m_iBuyLimit;
		// Stock starts at the full purchase limit. With a limit of 0 the product is unlimited and
		// mRemain stays 0, a case IsInfinit covers.
		item.mRemain = item.mCapacity;
		// DateTime.MaxValue is passed as the fallback for the sale end date.
		item.mLimit = CTime.GetDate(item.mData.m_sSaleEndDate, DateTime.MaxValue);
		item.mIsNew = false;
		item.mBuyable = true;
		return item;
	}

	public bool IsInfinit(){
		return mData != null && mData.m_iBuyLimit == 0;
	}

	public bool IsEnough(){
		return mPrice <= CGameWork.GetItemCount(mData.m_sCurrencyID);
	}

	public void SetBuyable(){
		mSoldOut = mRemain == 0 && !IsInfinit();
		mIsOverCapacity = false;

		// Flags overflow if any constant reward would push possession past its maximum. Holding 95
		// of an item with a maximum of 99, a reward of 5 gives 100 > 99.
		var constant_rewards = mItem.GetConstantRewards();
		foreach(var r in constant_rewards) {
			if(_CheckOver(r.Item1, r.Item2)) {
				mIsOverCapacity = true;
				break;
			}
		}

		// Holds the room left before the tightest reward reaches its maximum, 4 in the case above.
		// With no constant rewards the large starting value stays.
		mBuyableCapacityMin = 9999999999;
		foreach(var r in constant_rewards) {
			mBuyableCapacityMin = Math.Min(mBuyableCapacityMin, (r.Item1.GetMax() - r.Item1.GetCurrentPossession()));
		}
		// Buyable requires enough currency, stock left or no limit, and no overflow.
		mBuyable = IsEnough() && (mRemain > 0 || IsInfinit()) && !mIsOverCapacity;
	}

	static bool _CheckOver(DItemRewardData item, long count) {
		return (item.GetCurrentPossession() + count > item.GetMax());
	}
}

public class CEventExchangeItemList{
	public DShopSettingData mShopSettingData;
	public List<CEventExchangeItem> mItems;
	public List<DItemSettingData> mCurrencies;

	public CEventExchangeItemList(){
		mShopSettingData = null;
		mItems = new List<CEventExchangeItem> ();
		mCurrencies = new List<DItemSettingData>();
	}

	/// <summary>
	/// Collects the distinct currency IDs of all items, loads their settings and sorts them by ID
	/// with string.Compare.
	/// </summary>
	public void SetupCurrenciesFromItems(){
		var m = new HashSet<string>();
		foreach(var i in mItems){
			m.Add(i.mCurrency.m_sID);
		}
		mCurrencies = new List<DItemSettingData>();
		foreach(var c in m){
			mCurrencies.Add(DItemSetting.GetData(c));
		}
		mCurrencies.Sort((a,b)=>{
			return string.Compare(a.m_sID, b.m_sID);
		});
	}
}
}
