/*
 * Shows the list of published books and a detail panel per book. SetNetworkResponse keeps each
 * enabled book entry with master data in a static list; Init sorts a copy into mFilteredLibrary
 * and makes enough list rows. Start registers one button per row and redraws the rows whenever
 * mOnUpdate is raised. A tap opens one of two CProductDetail panels, chosen by how many authors or
 * illustrators the book has, and the back button returns to the list.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using System;
using SelbeDex;
using Obdanor.Feature;
using Galvarex.Game;
using Galvarex.MD;
using Galvarex.Network;
using JsonNode = SelbeDex.Json.JsonNode;


namespace Galvarex.Home
{
	/// 作品一覧
	public class ProductLibraryData
	{
		public DOpusBookRegistrationData mData;
		/// <summary>
		/// Taken from the book's ID parsed as an integer; Compare orders ascending by it, e.g. 3
		/// against 7 returns -4.
		/// </summary>
		public int mOrder;					// 郵送順（ = 発行順）
		public bool mIsNew;
		public bool mIsEnable;
		public bool mUse2LineUI;
		public int Compare(ProductLibraryData other)
		{
			return mOrder - other.mOrder;
		}
	}

	public class CProductLibrary : CLibraryBase
	{
#region Data
		/// <summary>
		/// Static and filled by SetNetworkResponse, so it must be set before Create.
		/// </summary>
		private static List<ProductLibraryData> mMyLibrary = new List<ProductLibraryData>();
		private List<ProductLibraryData> mFilteredLibrary;
		private const string ProductLibraryOrderKey = "ProductLibraryOrder";
#endregion

		private Transform mScrollView;
		private bool mOnUpdate;
		private CProductDetail mProductDetail1;
		private CProductDetail mProductDetail2;

		//Networkから取得したレスポンスをUIデータに変換
		public static void SetNetworkResponse(JsonNode json)
		{
			mMyLibrary.Clear();
			if(json != null && json.KeyIsValid("book")) {
				JsonNode book = json["book"];
				if(book.IsList()) {
					for(int i = 0;i < book.Count;i++) {
						ProductLibraryData data		= new ProductLibraryData();
						data.mData					= DOpusBookRegistration.GetData(book[i]["id"].GetString());
						if(data.mData != null) {
							// The master data ID must parse as an integer, otherwise int.Parse
							// throws.
							data.mOrder				= int.Parse(data.mData.m_sID);
							data.mIsNew				= book[i]["is_new"].GetBool();
							data.mIsEnable			= (book[i]["visibility"].GetInt() == (int)ContentState.Enable);
							data.mUse2LineUI		= _CheckUse2Line(data.mData);
							// Only entries whose visibility equals ContentState.Enable are kept;
							// the rest are dropped rather than shown locked.
							if(data.mIsEnable) {
								mMyLibrary.Add(data);
							}
						}
					}
				}
			}
		}

		public static CProductLibrary Create(CLibrary library, Transform parent, string bootParam)
		{
			GameObject obj = CResource.LoadPrefab("Object_Library.prefab", "Object_Library_Product", parent, SelbeDex.UtDefine.EAssetBundleType.UI_Library);
			CProductLibrary instance = obj?.AddComponent<CProductLibrary>();
			if(instance == null) {
				return instance;
			}
			instance.Init(library, bootParam);
			return instance;
		}
		private void Init(CLibrary library, string bootParam)
		{
			mParent			= library;
			// Panel 1 is used for the single-line layout and panel 2 for the two-line one, as
			// chosen in _OnButton.
			mProductDetail1 = mParent.mCanvasBase.Find("SafeArea/Object_Library_Product/Library_TitleDetails_01").gameObject.AddComponent<CProductDetail>();
			mProductDetail2 = mParent.mCanvasBase.Find("SafeArea/Object_Library_Product/Library_TitleDetails_02").gameObject.AddComponent<CProductDetail>();
			mOrder			= CSortOrderButton.Order.Ascend;
			mFilteredLibrary = GetFilteredLibrary();
			BaseInit(CLibrary.Mode.Product);
			mScrollView		= transform.Find("Library_TitleList/Scroll View/Viewport/Content");
			// Clones the first row until there is one row per entry.
			int need_num	= mMyLibrary.Count - mScrollView.childCount;
			for(int i = 0; i < need_num; ++i) {
				Instantiate(mScrollView.GetChild(0).gameObject, mScrollView);
			}
			SetBookBuyButton(null);
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();
		}

		IEnumerator Start()
		{
			// Buttons are registered once and each stores a row index into mFilteredLibrary, so
			// after a re-sort the same button opens whatever entry now sits in that row.
			for(int i = 0; i < mFilteredLibrary.Count; ++i) {
				mParent.mButtonControl.AddButton($"Product{i}",
					mScrollView.GetChild(i).gameObject,
					this._OnButton).SetParamInt(i);
			}
			while(true) {
				// Each pass redraws all used rows, hides the spare ones, then sleeps until
				// mOnUpdate is raised.
				mOnUpdate = false;
				int i;
				for(i = 0; i < mFilteredLibrary.Count; ++i) {
					mScrollView.GetChild(i).gameObject.SetActive(true);
					_SetupResource(mScrollView.GetChild(i), mFilteredLibrary[i]);
				}

				for(; i < mScrollView.childCount; ++i) {
					mScrollView.GetChild(i).gameObject.SetActive(false);
				}
				yield return new WaitUntil(() => mOnUpdate);
			}
		}

		/// <summary>
		/// True when there is more than one non-empty author ID or illustrator ID: authors {"a",
		/// ""} with illustrators {"b", "c"} give true.
		/// </summary>
		private static bool _CheckUse2Line(DOpusBookRegistrationData data)
		{
			List<string> authorList = new List<string>();
			List<string> illustrationList = new List<string>();
			foreach(var item in data.m_sAuthorIDs) {
				if(!String.IsNullOrEmpty(item)) {
					authorList.Add(item);
				}
			}
			foreach(var item in data.m_sIllustratorIDs) {
				if(!String.IsNullOrEmpty(item)) {
					illustrationList.Add(item);
				}
			}
			return authorList.Count > 1 || illustrationList.Count > 1;
		}

		// バトンタッチ
		private void _OnButton(CButton btn)
		{
			CSound.PlaySE(CSnddef.SE_OK);

			int paramInt = btn.GetParamInt();
			if(mFilteredLibrary[paramInt].mUse2LineUI) {
				mProductDetail2.gameObject.SetActive(true);
				mProductDetail2.Init(mFilteredLibrary[paramInt].mData, true);
			} else {
				mProductDetail1.gameObject.SetActive(true);
				mProductDetail1.Init(mFilteredLibrary[paramInt].mData, false);
			}

			// mDetailIndex lets _OnEndButton redraw this row without its New mark.
			mFilteredLibrary[paramInt].mIsNew = false;
			mDetailIndex = paramInt;

			// The list is hidden while the panel is shown, and the back button is routed to
			// _OnEndButton.
			transform.Find("Library_TitleList").gameObject.SetActive(false);
			// 戻るボタンのイベントをセットし、戻ってきたにはイベントはクリアする
			mOnBackButton = this._OnEndButton;
			SetOrderButton(false);
			SetBookBuyButton(mFilteredLibrary[paramInt].mData.m_sOpusBuyURL);
		}
		private void _SetupResource(Transform unit, ProductLibraryData data)
		{
			unit.Find("Text_Title_Name").gameObject.GetComponent<TMP_Text>().text = DOpusCategory.GetData(data.mData.m_sOpusCategoryID).m_sOpusCategory; 
			unit.Find("Icon_New").gameObject.SetActive(data.mIsNew);
		}

		// フィルタやソートで絞り込んだリストを返す
		private List<ProductLibraryData> GetFilteredLibrary()
		{
			// ソート用交換関数（降順の時は交換）
			Comparison<ProductLibraryData> ascend = (a, b) => 
							a.Compare(b) * ((mOrder == CSortOrderButton.Order.Descend) ? -1 : 1);

			// Every entry is copied and none is filtered out; in descending order each comparison
			// is multiplied by -1.
			List<ProductLibraryData> result = new List<ProductLibraryData>(mMyLibrary);
			result.Sort(ascend);
			return result;
		}
		public override void _OnEndSortDialog(CSortDialog.Method method)
		{
			// The method argument is not used; the list is re-sorted with the current mOrder.
			mFilteredLibrary			= GetFilteredLibrary();
			mOnUpdate					= true;
		}

		private void _OnEndButton()
		{
			CSound.PlaySE(CSnddef.SE_CANCEL);

			mProductDetail1.gameObject.SetActive(false);
			mProductDetail2.gameObject.SetActive(false);
			transform.Find("Library_TitleList").gameObject.SetActive(true);
			// Redraws the row that was opened so the cleared New mark shows.
			_SetupResource(mScrollView.GetChild(mDetailIndex), mFilteredLibrary[mDetailIndex]);
			mOnBackButton = null;
			SetOrderButton(true);
			SetBookBuyButton(null);
		}
	}
}
