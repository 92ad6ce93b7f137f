/*
 * Models the contents of a box gacha. CBoxGachaItem resolves one prize entry from master data into
 * a typed reference (character, fragment, item setting or reward group) together with its amount.
 * CBoxGachaContent holds the current box's main and common prize lists, its currency and its
 * price. The (id, progress) constructor picks the box for the given step-up progress and lists
 * every prize from master data, while CreateItems builds a list from a JSON array that carries
 * per-prize remaining counts. Both constructors leave mRemain at zero; CreateItems sets it, and
 * the box remain and reset checks sum it.
 */
using System;
using System.Collections.Generic;
using Galvarex.MD;
using SelbeDex;
using SelbeDex.Json;

namespace Galvarex.Game{
public class CBoxGachaItem{
	public enum Type{
		Character,
		Fragment,
		Item,
		RewardGroup,
		Unknown
	}

	public int mRemain;
	public int mCount;
	public int mOriginIndex;
	public Type mType;

	public DCharacterData mCharacterData;
	public DFragmentData mFragmentData;
	public DItemSettingData mItemData;
	public DItemRewardGroupData mRewardGroupData;

	/// <summary>
	/// Resolves a prize by box, pack and item ID. The pack must be listed in the box's main
	/// selection, which is checked first, or else in its common selection. If the box, pack or item
	/// is not found, the constructor returns early and every field keeps its default. mType then
	/// reads as Character, the enum's first value, with no data, so Name returns an empty string.
	/// </summary>
	public CBoxGachaItem(string box_id, string pack_id, string item_id){
		var box_data = DGachaBox.GetData(box_id);
		if(box_data == null) return;

		DGachaBoxItemData box_pack = null;
		// Find in MainRewardSelect
		int main_index = Array.IndexOf(box_data.m_sMainRewardsSelect, pack_id);
		if(main_index >= 0){
			box_pack = DGachaBoxItem.GetData(box_data.m_sMainRewardsSelect[main_index]);
		}else{ // Not Found, try RewardSelect
			int i = Array.IndexOf(box_data.m_sRewardsSelect, pack_id);
			if(i >= 0){
				box_pack = DGachaBoxItem.GetData(box_data.m_sRewardsSelect[i]);
			}else{
				return; // Not Found
			}
		}
		if(box_pack == null) return;

		var item = Array.Find(box_pack.m_Items, i => i.m_sItemID == item_id);
		if(item == null) return;

		var relation = box_pack.m_sRelation;
		mCount = item.m_iAmount;
		// The pack's relation string decides which master table the item ID is looked up in. A
		// relation outside the four cases leaves mType at its default value.
		switch(relation){
			default: break;
			case "character":		mType = Type.Character;	mCharacterData = DCharacter.GetData(item.m_sItemID);		break;
			case "fragment":		mType = Type.Fragment;		mFragmentData = DFragment.GetData(item.m_sItemID);			break;
			case "item_setting":	mType = Type.Item;			mItemData = DItemSetting.GetData(item.m_sItemID);			break;
			case "item_reward_group":mType = Type.RewardGroup;	mRewardGroupData = DItemRewardGroup.GetData(item.m_sItemID);break;
		}
	}

	/// <summary>
	/// Uses the same type dispatch as the ID-based constructor, for an entry already in hand.
	/// mRemain and mOriginIndex stay zero for the caller to set.
	/// </summary>
	public CBoxGachaItem(DGachaBoxItemData.CItem item, string relation){
		mCount = item.m_iAmount;
		switch(relation){
			default:break;
			case "character":			mType = Type.Character;	mCharacterData = DCharacter.GetData(item.m_sItemID);		break;
			case "fragment":			mType = Type.Fragment;		mFragmentData = DFragment.GetData(item.m_sItemID);			break;
			case "item_setting":		mType = Type.Item;			mItemData = DItemSetting.GetData(item.m_sItemID);			break;
			case "item_reward_group":	mType = Type.RewardGroup;	mRewardGroupData = DItemRewardGroup.GetData(item.m_sItemID);break;
		}
	}

	public string Name{
		get{
			switch(mType){
				// A character is named through the first ID in its character-setting list.
				case Type.Character:		if(mCharacterData == null) return "";	return DCharacterSetting.GetData(mCharacterData.m_sCharaSetID[0]).m_sName;
				case Type.Fragment:			if(mFragmentData == null) return "";	return mFragmentData.m_sName;
				case Type.Item:				if(mItemData == null) return "";		return mItemData.m_sName;
				case Type.RewardGroup:		if(mRewardGroupData == null) return "";	return mRewardGroupData.m_sName;
				default:					return "";
			}
		}
	}

	public void OpenIconAssetBundle(CAssetBundleCollectorMonoBehaviour collector){
		switch(mType){
			default:											break;
			case Type.Character:	collector.OpenCharacterImageAssetBundle(mCharacterData, 0);	break;
			case Type.Fragment:		collector.OpenFragmentImageAssetBundle(mFragmentData);		break;
			case Type.Item:			collector.OpenItemIconAssetBundle(mItemData);				break;
			case Type.RewardGroup:
				if(mRewardGroupData == null)break;
				// Reward groups are opened by their image name with ".arc" appended rather than
				// through a typed opener.
				collector.CheckOpenAssetBundle(mRewardGroupData.m_sImg + ".arc");
				break;
		}
	}
}

public class CBoxGachaContent{
	public int mCurrentProgress;
	public List<CBoxGachaItem> mCurrentBoxMainItems;
	public List<CBoxGachaItem> mCurrentBoxCommonItems;
	/// <summary>
	/// Counts the prizes still left in the whole box, main and common together.
	/// </summary>
	public int mBoxRemain{
		get{
			int r = 0;
			foreach(var item in mCurrentBoxMainItems){
				r += item.mRemain;
			}
			foreach(var item in mCurrentBoxCommonItems){
				r += item.mRemain;
			}
			return r;
		}
	}
	
	/// <summary>
	/// Gives the full box size as the sum of every prize's amount, independent of mRemain.
	/// </summary>
	public int mBoxTotal{
		get{
			int r = 0;
			foreach(var item in mCurrentBoxMainItems){
				r += item.mCount;
			}
			foreach(var item in mCurrentBoxCommonItems){
				r += item.mCount;
			}
			return r;
		}
	}

	/// <summary>
	/// When the box has main prizes, only they count: main remains of 0 and 0 give true even if
	/// common prizes still have 5 left. Without main prizes the common ones decide, and two empty
	/// lists give true.
	/// </summary>
	public bool mIsResetable{
		get{
			int remains = 0;
			if(mCurrentBoxMainItems.Count > 0){
				foreach(var item in mCurrentBoxMainItems){
					remains += item.mRemain;
				}
			}else{
				foreach(var item in mCurrentBoxCommonItems){
					remains += item.mRemain;
				}
			}
			return remains == 0;
		}
	}
	public DItemSettingData mCurrency;
	public DGachaBoxData mGachaData;
	public DGachaStepUpData mGachaStepupData;
	public string mGachaGroupID;
	public int mPrice;
	public int mResetCount;

	/// <summary>
	/// Builds an empty box with zero progress, a price of 1 and a fixed currency from item
	/// settings; no gacha data is set.
	/// </summary>
	public CBoxGachaContent(){
		// Dummy
		mCurrentProgress = 0;
		mResetCount = 0;
		mCurrentBoxMainItems = new List<CBoxGachaItem>();
		mCurrentBoxCommonItems = new List<CBoxGachaItem>();
		mCurrency = DItemSetting.GetData("mat14000201");
		mPrice = 1;
	}

	public CBoxGachaContent(string id, int progress){
		mGachaStepupData = DGachaStepUp.GetData(id);

		mCurrentProgress = progress;
		// The reset count is taken as equal to the step-up progress, which also indexes m_GachaBox
		// to choose the current box.
		mResetCount = mCurrentProgress;
		mGachaData = DGachaBox.GetData(mGachaStepupData.m_GachaBox[mCurrentProgress].m_sGachaID);
		mCurrentBoxMainItems = new List<CBoxGachaItem>();
		// An exception while reading the packs ends this loop and is swallowed, keeping the prizes
		// added before it. Unknown pack IDs are only skipped.
		try{
			foreach(var pack_id in mGachaData.m_sMainRewardsSelect){
				var pack = DGachaBoxItem.GetData(pack_id);
				if(pack == null) continue;
				foreach(var item in pack.m_Items){
					var sb = new CBoxGachaItem(item, pack.m_sRelation);
					mCurrentBoxMainItems.Add(sb);
				}
			}
		}catch(Exception){
		}

		mCurrentBoxCommonItems = new List<CBoxGachaItem>();
		try{
			foreach(var pack_id in mGachaData.m_sRewardsSelect){
				var pack = DGachaBoxItem.GetData(pack_id);
				if(pack == null) continue;
				foreach(var item in pack.m_Items){
					var sb = new CBoxGachaItem(item, pack.m_sRelation);
					mCurrentBoxCommonItems.Add(sb);
				}
			}
		}catch(Exception){
		}

		mCurrency = DItemSetting.GetData(mGachaData.m_sCCyID);
		mPrice = mGachaData.m_iPrice;
	}

	/// <summary>
	/// Expects a JSON array of objects with id (a pack ID), item_id and remain_num. Entries whose
	/// item is not in the pack are dropped.
	/// </summary>
	public static List<CBoxGachaItem> CreateItems(JsonNode json){
		var r = new List<CBoxGachaItem>();
		
		// 描画順を固定する為にソートする
		int num = json.Count;
		for (int i = 0; i < num; i++) {

			var j = json[i];
			string id = j["id"].GetString();
			string item_id = j["item_id"].GetString();
			int remain = j["remain_num"].GetInt();

			var pack = DGachaBoxItem.GetData(id);
			var entry = Array.Find(pack.m_Items, it => it.m_sItemID == item_id);
			if(entry == null) continue;
			var sb = new CBoxGachaItem(entry, pack.m_sRelation);
			sb.mRemain = remain;
			// Keeps the position in the JSON so the sort below can restore that order.
			sb.mOriginIndex = i;
			r.Add(sb);
		}

		// Moves prizes with mRemain 0 after the rest and otherwise keeps JSON order, which fixes
		// the draw order. List.Sort is not stable, so the index tie-break is what holds equal
		// items in place. For example, remains 0, 3 and 2 at indices 0, 1 and 2 come out as
		// indices 1, 2, 0.
		r.Sort((a,b)=>{
			if(a.mRemain == 0 && b.mRemain != 0) return 1;
			if(a.mRemain != 0 && b.mRemain == 0) return -1;
			return Math.Sign(a.mOriginIndex - b.mOriginIndex);
		});

		return r;
	}

}
}
