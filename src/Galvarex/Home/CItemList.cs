/*
 * Builds a scrollable inventory screen of possessed items, filtered by category tabs. Awake builds
 * the combined "All" category list, loads the UI prefab, wires the tabs and back button, builds a
 * sorted inventory and adds one empty node per item. The Start coroutine refills rows whenever a
 * tab click sets mOnUpdate: it fills the first ten rows at once, then one row per frame. Row
 * buttons store their row index, which _OnItemButton uses to look up mFilteredItems and open the
 * detail window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using SelbeDex;
using Galvarex.Game;
using Galvarex.MD;
using Obdanor.Feature;

namespace Galvarex.Home
{
	public class ItemPossession
	{
		public CPossessionItem mItem;
		public int mCategoryIndex;
		public int mRarity;
		/// <summary>
		/// DateTime.MaxValue means the possession itself has no expiry; _SetItem checks for this
		/// value before falling back to the item's display end date.
		/// </summary>
		public DateTime mExpiretionDate = DateTime.MaxValue;
	}

	public class CItemList : CAssetBundleCollectorMonoBehaviour
	{
		/// <summary>汎用アイテムを表示する際に使用するカテゴリ</summary>
		private string[][] mShowCategories = new string[][]
		{
			null,
			new string[]{"chara_exp", "ex_equip_matl"},		// Category.Experience
			new string[]{"para_rfc", "enh_reb"},			// Category.Strengthen
			new string[]{"ex_reb"},							// Category.ExRebuild
			new string[]{"skin"},							// Category.Skin
			new string[]{"ap_rcvr", "gacha_ticket", "exchg_ticket", "event_matl", "quest_item", "search_item", "resource_cube", "rare_cube", "precious_cube", "fragm_matl", "continue_item"},	// Category.Other
		};
		/// <summary>未選択タブ内の表示対象カテゴリ</summary>
		private static string[] mAllCategories = new string[]
		{
			"chara_exp", "ex_equip_matl", "para_rfc", "enh_reb", "ex_reb", "skin", "ap_rcvr", "gacha_ticket", "exchg_ticket", "event_matl", "quest_item", "search_item", "resource_cube", "rare_cube", "precious_cube", "fragm_matl", "continue_item",
		};
		/// <summary>
		/// Order must match the Category enum, because _OnTab turns a tab's position in this array
		/// into the Category value.
		/// </summary>
		private string[] mTabNames = new string[]
		{
			"Btn_All_List", "Btn_EXP_Material_List", "Btn_BuildUp_Material_List", "Btn_EX_ReBuild_Material_List", "Btn_Skin_List", "Btn_Other_List"
		};

		private List<ItemPossession> mInventory;
		private List<ItemPossession> mFilteredItems;
		private Category mCategory;
		private CButtonCtr mButtonController;
		private List<CButton> mTabGroup;
		private Transform mCanvasBase;
		private Transform mContents;
		private bool mOnUpdate;
		private CItemDetailWindow mItemDetailWindow;
		[SerializeField]
		private Transform mCanvasDialog;
		private ScrollRect mScrollRect;

		private Sequence mSequence;

		private enum Sequence
		{
			Idle,
		}

		/// <summary>
		/// アイテムリストのカテゴリ
		/// </summary>
		public enum Category
		{
			All,			// 全カテゴリ
			Experience,		// EXP素材
			Strengthen,		// 強化素材
			ExRebuild,		// EX再臨素材
			Skin,			// スキン
			Other,			// その他
		}

		
		private void Awake()
		{
			mSequence = Sequence.Idle;

			// "All" 表示用のカテゴリを生成
			List<string> categoryAll = new List<string>();
			// Index 0 starts as null and is filled here with the union of every other category's
			// strings, in first-seen order with duplicates removed. _CreateInventory depends on
			// this, so it must run after this loop.
			for (int i = 1; i < mShowCategories.Length; ++i)
			{
				if (mShowCategories[i] == null)
				{
					continue;
				}
				foreach (string category in mShowCategories[i])
				{
					if (categoryAll.IndexOf(category) < 0)
					{
						categoryAll.Add(category);
					}
				}
			}
			mShowCategories[(int)Category.All] = categoryAll.ToArray();

			mCanvasBase = GameObject.Find("Canvas_Base").transform;

			// The prefab is parented under the first child of Canvas_Base.
			GameObject menuRoot = SelbeDex.CResource.LoadPrefab("Object_Item_List.prefab", "Object_Item_List", mCanvasBase.GetChild(0), SelbeDex.UtDefine.EAssetBundleType.UI_ItemList);

			// タブを用意する
			Transform tabbutton = menuRoot.transform.Find("Item_List/Base/Tab_List_Category_2");
			Transform tabList1 = menuRoot.transform.Find("Item_List/Base/Tab_List_Category_1");
			tabList1.gameObject.SetActive(false);

			mButtonController = new CButtonCtr();
			mButtonController.Initialize(mCanvasBase as RectTransform);

			mTabGroup = new List<CButton>();
			foreach (string tabName in mTabNames)
			{
				// Every tab shares _OnTab, which identifies the tab by its button key.
				CButton tab = mButtonController.AddButton(tabName, tabbutton.Find(tabName).gameObject, _OnTab);
				tab.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
				mTabGroup.Add(tab);
				if (tabName == "Btn_Skin_List")
				{
					// The skin tab is shown but cannot be pressed.
					tab.Interactable(false);
				}
			}
			mButtonController.AddButton("ItemList/Back", menuRoot.transform.Find("Btn_Back_Horizontal").gameObject, delegate (CButton btn)
			{
				CHomeTop.SceneSetting();
			} );

			_CreateInventory();

			mContents = mCanvasBase.Find("SafeArea/Object_Item_List/Item_List/Scroll View/Viewport/Content");
			mContents.GetChild(0).gameObject.SetActive(false);
			// Child 0 of Content is a hidden template, so this adds nodes until there is one per
			// inventory item. For example, 25 items and only the template present gives 24 + 1 =
			// 25 new nodes. If there are already enough nodes, n is zero or negative and nothing
			// is added.
			int n = mInventory.Count - (mContents.childCount - 1);
			for (int i = 0; i < n; ++i)
			{
				GameObject item = new GameObject("Icon", new Type[]{ typeof(RectTransform)});
				item.transform.SetParent(mContents);
				item.transform.localScale = Vector3.one;
			}
			mFilteredItems = _GetFilteredItems();

			mItemDetailWindow = mCanvasBase.Find("SafeArea/Object_Item_List/Window_Dialg_Item_Detail").gameObject.AddComponent<CItemDetailWindow>();
			CCanvasOrder.SetPriority(mCanvasDialog, CCanvasOrder.EPriority.Dialog);
			mItemDetailWindow.gameObject.transform.SetParent(mCanvasDialog.Find("SafeArea"));

			mScrollRect = mCanvasBase.Find("SafeArea/Object_Item_List/Item_List/Scroll View").gameObject.GetComponent<ScrollRect>();
		}

		private IEnumerator Start()
		{
			_UpdateTab();
			while (true)
			{
				mOnUpdate = false;
				// Row nodes start at child index 1, so item i lives in child i + 1. This hides the
				// nodes beyond the new list.
				for (int i = mFilteredItems.Count; i < mContents.childCount; ++i)
				{
					GameObject child = mContents.GetChild(i).gameObject;
					if (child.activeSelf)
					{
						child.SetActive(false);
					}
				}
				for (int i = 0; i < mFilteredItems.Count; ++i)
				{
					// 最初のアイコン初期化は毎フレーム行わない
					Transform node = mContents.GetChild(i + 1);
					_SetCommon(node);
					// Only the first ten rows are filled in the same frame. The rest are filled
					// one per frame after the yield, to spread the cost.
					if (i < 10)
					{
						_SetItem(node, mFilteredItems[i], i);
					}
				}
				Vector2 pos = mScrollRect.normalizedPosition;
				// A normalized y of 1 scrolls the list back to the top.
				pos.y = 1.0f;
				mScrollRect.normalizedPosition = pos;

				yield return null;
				for (int i = 10; i < mFilteredItems.Count; ++i)
				{
					_SetItem(mContents.GetChild(i + 1), mFilteredItems[i], i);
					// A tab click during gradual filling stops it. The WaitUntil below then passes
					// at once, and the loop restarts with the new list.
					if (mOnUpdate)
					{
						break;
					}
					yield return null;
				}
				yield return new WaitUntil( ()=> { return mOnUpdate; } );
			}
		}

		private void Update()
		{
			switch (mSequence)
			{
				case Sequence.Idle:
					mButtonController.Update();
					break;
				default:
					break;
			}
		}

		private void _CreateInventory()
		{
			mInventory = new List<ItemPossession>(CGameWork.m_PossessionItems.Count);
			foreach (CPossessionItem item in CGameWork.m_PossessionItems)
			{
				// The category index is the position in the combined "All" list, so items whose
				// category appears in no tab are left out. For example, "chara_exp" gets 0 and
				// "skin" gets 5.
				int category = Array.IndexOf(mShowCategories[0], item.m_Data.m_sCategorySelect);
				if (category >= 0)
				{
					ItemPossession itemPossession = new ItemPossession();
					itemPossession.mItem = item;
					itemPossession.mCategoryIndex = category;
					itemPossession.mRarity = 0;
					if (item.m_HasExpirationDate)
					{
						itemPossession.mExpiretionDate = item.m_ExpirationDate;
					}
					// Items with no rarity data keep rank 0.
					DItemRarityData data = DItemRarity.GetData(item.m_Data.m_sRarityID);
					if (data != null)
					{
						itemPossession.mRarity = data.GetRank();
					}
					mInventory.Add(itemPossession);
				}
			}
			// Sorts by the combined-list category position ascending, then by rarity rank
			// descending, then by item ID string.
			mInventory.Sort((ItemPossession a, ItemPossession b) =>
			{
				return a.mCategoryIndex != b.mCategoryIndex ? a.mCategoryIndex -b.mCategoryIndex :
						a.mRarity != b.mRarity ? b.mRarity - a.mRarity :
						string.Compare(a.mItem.m_Data.m_sID, b.mItem.m_Data.m_sID); 
			}
			);
		}

		private void _UpdateTab()
		{
			for (int i = 0; i < mTabGroup.Count; ++i)
			{
				mTabGroup[i].SetSwitch((int)mCategory == i);
			}
		}
		
		private void _OnTab(CButton btn)
		{
			// If the key were not in mTabNames, IndexOf would give -1, which is not a valid
			// Category.
			int index = Array.IndexOf(mTabNames, btn.m_Key);
			mCategory = (Category)index;
			_UpdateTab();
			mFilteredItems = _GetFilteredItems();
			// Setting this flag tells the Start coroutine to rebuild the rows for the new filter.
			mOnUpdate = true;
			CSound.PlaySE(CSnddef.SE_OK);
		}

		private List<ItemPossession> _GetFilteredItems()
		{
			List<ItemPossession> items = new List<ItemPossession>();
			foreach (ItemPossession item in mInventory)
			{
				// Membership is tested on the raw category string against the selected tab's list,
				// not on the stored mCategoryIndex.
				if (Array.IndexOf(mShowCategories[(int)mCategory], item.mItem.m_Data.m_sCategorySelect) >= 0)
				{
					items.Add(item);
				}
			}
			return items;
		}

		private void _SetItem(Transform node, ItemPossession item, int index)
		{
			// The first time a node is used, it receives a clone of the template row and a button
			// bound to this index. Because node i + 1 always holds item i, the stored index stays
			// valid when the filter changes.
			if (node.childCount == 0)
			{
				GameObject listItem = Instantiate(mContents.GetChild(0).GetChild(0).gameObject, node);
				mButtonController.AddButton( "ItemButton", listItem.transform.GetChild(0).gameObject, _OnItemButton).SetParamInt(index);
			}

			Transform listItemNode = node.GetChild(0);
			if(!listItemNode.gameObject.activeSelf)
			{
				listItemNode.gameObject.SetActive(true);
			}

			//アイテムの画像設定
			Transform iconTrans = listItemNode.Find("Base/Icon_Material_160x160_Var_Strengthen");
			// The icon's asset bundle is opened before the icon is set.
			OpenItemIconAssetBundle(item.mItem.m_Data);
			CIconUtility.ChangeItemListIcon( iconTrans, item.mItem.m_Data, false, false );

			Transform countTrans = listItemNode.Find("Base/Text_Num_Count");
			countTrans.gameObject.GetComponent<TMP_Text>().text = SelbeDex.CString.ChangeCommaNumberL(item.mItem.m_Count);

			Transform nameTrans = listItemNode.Find("Base/Text_Item_Name");
			nameTrans.gameObject.GetComponent<TMP_Text>().text = item.mItem.m_Data.m_sName;

			//残り時間
			GameObject remainTime = listItemNode.Find("Base/Text_Day_Count").gameObject;
			// An expiry on the possession takes priority. Otherwise the item's display end date
			// string is parsed, and if it cannot be parsed the countdown is hidden.
			if (item.mExpiretionDate != DateTime.MaxValue)
			{
				if (!remainTime.activeSelf)
				{
					remainTime.SetActive(true);
				}
				remainTime.GetComponent<TMP_Text>().text = CMission.RemainToString(item.mExpiretionDate);
			}
			else
			{
				DateTime endDate;
				if (SelbeDex.CTime.TryGetDate(item.mItem.m_Data.m_sDispED, out endDate))
				{
					if (!remainTime.activeSelf)
					{
						remainTime.SetActive(true);
					}
					remainTime.GetComponent<TMP_Text>().text = CMission.RemainToString(endDate);
				}
				else
				{
					if(remainTime.activeSelf)
					{
						remainTime.SetActive(false);
					}
				}
			}
		}

		private void _SetCommon(Transform node)
		{
			// When a node has to be switched back on, its row is hidden so old content stays out
			// of sight until _SetItem fills it.
			if (!node.gameObject.activeSelf)
			{
				node.gameObject.SetActive(true);
				if (node.childCount > 0)
				{
					GameObject child = node.GetChild(0).gameObject;
					if (child.activeSelf)
					{
						child.SetActive(false);
					}
				}
			}
		}

		private void _OnItemButton(CButton btn)
		{
			int index = btn.GetParamInt();
			CSound.PlaySE(CSnddef.SE_OK);
			// The index refers to the current mFilteredItems, so the row and the list must come
			// from the same filter pass.
			mItemDetailWindow.Open(mFilteredItems[index].mItem.m_Data);
		}

		/// <summary>
		/// Static check against the fixed category list, which needs no instance. It returns false
		/// for IDs that have no setting data.
		/// </summary>
		public static bool IsShowCategory(string itemid)
		{
			DItemSettingData data = DItemSetting.GetData(itemid);
			if (data == null)
			{
				return false;
			}
			return Array.IndexOf(mAllCategories, data.m_sCategorySelect) >= 0;
		}
	}
}
