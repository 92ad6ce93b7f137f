/*
 * Holds the gacha drop-rate list split into pickup characters, pickup fragments, characters,
 * fragments and items, with per-rarity category ratios. Sort first has every entry look up its
 * position in the gacha master data, then orders each list by rarity, then category ID, then that
 * position. The lookups read the common gacha ID held in the static
 * CGachaProbability.mGachaCommonID, so that ID must be set before Sort is called.
 */
using DG.Tweening;
using System.Collections.Generic;
using SelbeDex;
using UnityEngine.UI;
using UnityEngine;
using Galvarex.MD;

namespace Galvarex.Home
{
	public class CGachaProbabilityUnit
	{
		/// <summary> レアリティ </summary>
		public int mRarity;

		/// <summary> 名前、Characterなどの物は名称 </summary>
		public string mName;

		/// <summary> 排出確率の文字列 </summary>
		public string mRatio;

		/// <summary>
		/// -1 means the name was not found in the master data. Such entries sort ahead of found
		/// ones within the same rarity and category.
		/// </summary>
		public int mItemIndex = -1;

		/// <summary>
		/// null means not yet resolved. After a lookup it holds "" (pickup entries, or no match) or
		/// the matching category's select ID.
		/// </summary>
		public string mGachaCommonItemID = null;

		/// <summary>
		/// Returns the position of the item whose m_sID equals mName, or -1 if there is none.
		/// </summary>
		int GetIndex( string gacha_common_item )
		{
			var Items = DGachaCommonItem.GetData(gacha_common_item).m_Item;
			return System.Array.FindIndex( Items, ( a ) => { return a.m_sID == this.mName; } );
		}

		public void CheckCommonItemID( bool isPickup )
		{
			// The ID is set to "" before searching, so later calls return without doing anything
			// even if no match was found.
			if( mGachaCommonItemID == null )
			{
				mGachaCommonItemID = "";
				var common = DGachaCommon.GetData(CGachaProbability.mGachaCommonID);
				if( common != null )
				{
					if( isPickup )
					{
						// Pickup entries are searched in the character list first, then in the
						// fragment list, and mItemIndex is their position in whichever list
						// matched.
						var index = System.Array.IndexOf( common.m_sPickupChara, mName );
						if( index >= 0 )
						{
							mItemIndex = index;
							return;
						}

						index = System.Array.IndexOf( common.m_sPickupFragment, mName );
						if( index >= 0 )
						{
							mItemIndex = index;
							return;
						}
					}
					else
					{
						// The first category whose item list contains the name wins, and the entry
						// is tied to that category's select ID.
						foreach( var category in common.m_Category )
						{
							int index = GetIndex( category.m_sSelect );
							if( index >= 0 )
							{
								mItemIndex = index;
								mGachaCommonItemID = category.m_sSelect;
								return;
							}
						}
					}
				}
			}
		}

		public static int Sort( CGachaProbabilityUnit a, CGachaProbabilityUnit b)
		{
			// Rarity is sorted highest first: a=5, b=3 gives -2, so a comes first.
			if( a.mRarity != b.mRarity ) { return ( b.mRarity - a.mRarity ); }
			if( a.mGachaCommonItemID != b.mGachaCommonItemID )
			{
				// Null and "" are different here, which is why CheckCommonItemID must run first so
				// both values are consistent.
				return string.Compare(a.mGachaCommonItemID, b.mGachaCommonItemID);
            }
			return a.mItemIndex - b.mItemIndex;
		}
	}

	public class CGachaProbabilityCategory
	{
		/// <summary> レアリティ </summary>
		public int mRarity;

		/// <summary> パーセンテージ </summary>
		public float mRatio;
	}

	public class CGachaProbabilityData
	{
		public List<CGachaProbabilityUnit> mPickupCharacters = new List<CGachaProbabilityUnit>();
		public List<CGachaProbabilityUnit> mPickupFragments = new List<CGachaProbabilityUnit>();
		public List<CGachaProbabilityUnit> mCharacters = new List<CGachaProbabilityUnit>();
		public List<CGachaProbabilityUnit> mFragments = new List<CGachaProbabilityUnit>();
		public List<CGachaProbabilityUnit> mItems = new List<CGachaProbabilityUnit>();

		public List<CGachaProbabilityCategory> mCategoryCharacterRatio = new List<CGachaProbabilityCategory>();
		public List<CGachaProbabilityCategory> mCategoryFragmentRatio = new List<CGachaProbabilityCategory>();
		public List<CGachaProbabilityCategory> mCategoryItemRatio = new List<CGachaProbabilityCategory>();

		public void Clear()
		{
			mPickupCharacters.Clear();
			mPickupFragments.Clear();
			mCharacters.Clear();
			mFragments.Clear();
			mItems.Clear();

			mCategoryCharacterRatio.Clear();
			mCategoryFragmentRatio.Clear();
			mCategoryItemRatio.Clear();
		}

		/// <summary> 要素数合計 </summary>
		public int Count { get { return mPickupCharacters.Count + mPickupFragments.Count + mCharacters.Count + mFragments.Count + mItems.Count; } }

		/// <summary>
		/// IDs are resolved before sorting because the comparer reads mGachaCommonItemID and
		/// mItemIndex.
		/// </summary>
		public void Sort()
		{
            foreach (var data in mPickupCharacters)
            {
				data.CheckCommonItemID( true );
            }
            foreach (var data in mPickupFragments )
			{
				data.CheckCommonItemID( true );
			}

			foreach (var data in mCharacters)
			{
				data.CheckCommonItemID( false );
			}
            foreach ( var data in mFragments )
			{
				data.CheckCommonItemID( false );
			}
            foreach ( var data in mItems )
			{
				data.CheckCommonItemID( false );
			}

			mPickupCharacters.Sort( CGachaProbabilityUnit.Sort );
			mPickupFragments.Sort( CGachaProbabilityUnit.Sort );

			mCharacters.Sort( CGachaProbabilityUnit.Sort );
			mFragments.Sort( CGachaProbabilityUnit.Sort );
			mItems.Sort( CGachaProbabilityUnit.Sort );

		}
	}

}	
