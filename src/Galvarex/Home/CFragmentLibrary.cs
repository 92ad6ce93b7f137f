/*
 * Builds and shows the fragment collection grid. SetNetworkResponse stores the server's book
 * entries in a static list. Init, run by Create, turns each entry whose book ID maps to fragment
 * master data into a FragmentLibraryData, using a level-1 parameter from CreateFragmentParam. The
 * filter and sort dialogs rebuild the filtered list and raise mOnUpdate, which wakes _MainLoop;
 * that loop hides stale icons and then fills one slot per frame through _SetupResource. Tapping an
 * icon opens the fragment detail sub-mode and redraws that icon on return, while sort and filter
 * choices are loaded in Init and saved in OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Galvarex.MD;
using Galvarex.Game;
using Galvarex.Network;
using SelbeDex;
using Obdanor.Feature;
using JsonNode = SelbeDex.Json.JsonNode;
using CParameter = Galvarex.Game.CFragments.CParameter;

namespace Galvarex.Home
{
	/// Lv1以上のフラグメント図鑑
	public class CFragmentLibrary : CLibraryBase
	{
#region Data
		/// <summary>
		/// Every entry built from the stored response, before filtering; GetFilteredLibrary derives
		/// mFilteredLibrary from it.
		/// </summary>
		private FragmentLibraryDataList mMyLibrary = new FragmentLibraryDataList();
		/// <summary>
		/// The entries currently shown, in display order; slot i of mScrollView shows entry i.
		/// </summary>
		private FragmentLibraryDataList mFilteredLibrary;
		private Transform mScrollView;
		/// <summary>
		/// Raised when the grid must be redrawn; _MainLoop waits for it and clears it.
		/// </summary>
		private bool mOnUpdate;
		private ScrollRect mScrollRect;
		private const string FragmentLibrarySortKey = "FrgmentLibrarySort";
		private const string FragmentLibraryOrderKey = "FragmentLibraryOrder";
		private const string FragmentLibraryRarityFilterKey = "FrgmentLibraryRarityFilter";
		/// <summary>
		/// Built on the first ID2Fragment call from all fragment master data and kept from then on;
		/// if two fragments share a book ID, the one enumerated later wins.
		/// </summary>
		private static Dictionary<string, DFragmentData> mBookID2Fragment;
		/// <summary>
		/// Filled by SetNetworkResponse and read by Init, so the response must be stored before
		/// Create is called.
		/// </summary>
		private static List<CLibraryResponse> mResponse = new List<CLibraryResponse>();
		/// <summary>
		/// Maps a book ID to its fragment ID; an unknown ID returns false with an empty
		/// fragment_id, and Init skips such entries.
		/// </summary>
		public static bool ID2Fragment(string book_id, out string fragment_id)
		{
			if(mBookID2Fragment == null) {
				mBookID2Fragment = new Dictionary<string, DFragmentData>();

				var data = DFragment.GetData();
				foreach(var item in data) {
					mBookID2Fragment[item.Value.m_sBookID] = item.Value;
				}
			}
			DFragmentData fragment_data;
			if(mBookID2Fragment.TryGetValue(book_id, out fragment_data)) {
				fragment_id = fragment_data.m_sID;
				return true;
			}
			fragment_id = "";
			return false;
		}

		#region Network
		//Networkから取得したレスポンスをUIデータに変換
		public static void SetNetworkResponse(JsonNode json)
		{
			// The previous response is dropped first; when the JSON is null or has no "book" list,
			// the list stays empty and the grid shows nothing.
			mResponse.Clear();
			if(json != null && json.KeyIsValid("book") && json["book"].IsList()) {
				for (int i = 0; i < json["book"].Count; i++) {
					JsonNode book = json["book"][i];
					CLibraryResponse res		= new CLibraryResponse();
					res.mBookID					= book["id"].GetString();
					// The visibility number is cast straight to ContentState, which later decides
					// hidden, disabled or enabled display.
					res.mState					= (ContentState)book["visibility"].GetInt();
					res.mIsNew					= book["is_new"].GetBool();
					// date_time is parsed by CTime.GetDate with DateTime.Now passed as its second
					// argument.
					res.mGot					= CTime.GetDate(book["date_time"].GetString(), DateTime.Now);
					mResponse.Add(res);
				}
			}
		}
		#endregion
#endregion

		public static CFragmentLibrary Create(CLibrary library, Transform parent)
		{
			// When the prefab cannot be loaded no component is added, Init is not run and null is
			// returned.
			GameObject obj = CResource.LoadPrefab("Object_Library.prefab", "Object_Library_Fragment", parent, UtDefine.EAssetBundleType.UI_Library);
			CFragmentLibrary instance = obj?.AddComponent<CFragmentLibrary>();
			if(instance == null) {
				return instance;
			}
			instance.Init(library);
			return instance;
		}
		
		/// <summary>
		/// Builds a preview parameter at level 1, release 0 and minimum stats, not tied to what the
		/// player owns. The level cap is the rarity's m_iMaxLevel entry for release 0. The skill
		/// array has one slot per m_sFsID entry and empty IDs leave their slot null: for m_sFsID =
		/// {"A", "", "B"} slots 0 and 2 get level-1 released skills and slot 1 stays null.
		/// </summary>
		public static CParameter CreateFragmentParam(string id)
		{
			CParameter fragment_param = new CParameter();
			fragment_param.m_ID = id;
			fragment_param.m_Data = DFragment.GetData(id);
			fragment_param.m_RarityData = DFragmentRarity.GetData(fragment_param.m_Data.m_sRarity);
			fragment_param.m_Release = 0;
			fragment_param.m_ReleaseMax = 4;
			fragment_param.m_Lv = 1;
			fragment_param.m_LvMax = fragment_param.m_RarityData.m_iMaxLevel[fragment_param.m_Release];
			fragment_param.m_Cost = fragment_param.m_RarityData.m_iCost;
			fragment_param.m_Hp = fragment_param.m_Data.m_iHpMin;
			fragment_param.m_PhyAtk = fragment_param.m_Data.m_iPhyAtkMin;
			fragment_param.m_PhyDef = fragment_param.m_Data.m_iPhyDefMin;
			fragment_param.m_SpeAtk = fragment_param.m_Data.m_iSpeAtkMin;
			fragment_param.m_SpeDef = fragment_param.m_Data.m_iSpeDefMin;
			fragment_param.m_ExpID = fragment_param.m_Data.m_sExpID;
			fragment_param.m_RfmtFlag = 0;
			fragment_param.m_PrtcFlag = 0;
			fragment_param.m_Skills = new CParameter.CSkill[fragment_param.m_Data.m_sFsID.Length];
			for(int i = 0; i < fragment_param.m_Data.m_sFsID.Length; ++i) {
				if(!String.IsNullOrEmpty(fragment_param.m_Data.m_sFsID[i])) {
					fragment_param.m_Skills[i] = new CParameter.CSkill();
					fragment_param.m_Skills[i].m_SkillGroupID = fragment_param.m_Data.m_sFsID[i];
					fragment_param.m_Skills[i].m_Lv = 1;
					fragment_param.m_Skills[i].m_Enh = 0;
					fragment_param.m_Skills[i].m_Released = true;
					fragment_param.m_Skills[i].m_Candidate = Array.Empty<string>();
				}
			}
			return fragment_param;
		}

		/// <summary>
		/// Create calls this right after AddComponent, so mFilteredLibrary and mScrollView are set
		/// before Start launches _MainLoop.
		/// </summary>
		public void Init(CLibrary library)
		{
			mParent = library;
			mSortUsage = CSortDialog.Usage.FragmentCollection;
			mSortMode = CSortDialog.GetDefault(mSortUsage);
			mFilterType = CFilterDialog.TYPE.FRAGMENT_LIBRARY;

			// The saved sort mode and order replace the default just taken from GetDefault; of the
			// saved filters only rarity, opus and fragment type are kept and the other outputs are
			// discarded.
			CUserSortMode.Load(mSortUsage, out mSortMode, out mOrder);
			CUserFilterMode.Load(
				mFilterType, out mRarity, out var friendFilter, out var systemFilter
			, out var categoryFilter, out mOpusFilter, out var releaseFlag
			, out mFragmentTypeFlag
			);
			
			foreach(var it in mResponse) {
				string fragment_id;
				// Response entries whose book ID has no fragment are dropped here, so mMyLibrary
				// can be shorter than mResponse.
				if(ID2Fragment(it.mBookID, out fragment_id)) {
					FragmentLibraryData data	= new FragmentLibraryData();
					data.mFragmentData			= CreateFragmentParam(fragment_id);
					data.mGot					= it.mGot;
					data.mState					= it.mState;
					data.mIsNew					= it.mIsNew;
					// The rarity rank and the m_sNameSort text converted by CString.Han2Zen are
					// cached on the entry for sorting.
					data.mRarity				= DFragmentRarity.GetData(data.mFragmentData.m_Data.m_sRarity).GetRank();
					data.mAlphabetical			= CString.Han2Zen(data.mFragmentData.m_Data.m_sNameSort);
					mMyLibrary.Add(data);
				}
			}
			mFilteredLibrary				= GetFilteredLibrary();
			BaseInit(CLibrary.Mode.Fragment);
			CFilterDialog.SetButtonFace(mFilterButton, mRarity, CFriendFilter.FilterType.None, CFilterDialog.ParameterFlag.NONE, CFilterDialog.AttackCategoryFlag.NONE, mOpusFilter, CFilterDialog.FragmentReleaseFlag.NONE, mFragmentTypeFlag);

			mScrollView						= transform.Find("Library_Fragment/Scroll View/Viewport/Content");
			// Adds empty "Icon" placeholders until the content has at least one child per entry:
			// with 30 entries and 1 existing child, 29 are added, and none when there are enough
			// already. _SetupResource later fills a placeholder by cloning the two children of
			// child 0, so child 0 must be the prefab's template slot.
			int need_num					= mMyLibrary.Count - mScrollView.childCount;
			for(int i = 0; i < need_num; ++i) {
				GameObject clone			= new GameObject("Icon", typeof(RectTransform));
				clone.transform.SetParent(mScrollView);
				clone.transform.localScale	= Vector3.one;
			}
			mScrollRect						= transform.Find("Library_Fragment/Scroll View").gameObject.GetComponent<ScrollRect>();
			// Triggers the first draw once _MainLoop starts.
			mOnUpdate = true;
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Only rarity, opus and fragment type are saved; the other filter kinds are always
			// written as none.
			CUserSortMode.Save(mSortUsage, mSortMode, mOrder);
			CUserFilterMode.Save(mFilterType, mRarity, CFriendFilter.FilterType.None, CFilterDialog.ParameterFlag.NONE, CFilterDialog.AttackCategoryFlag.NONE, mOpusFilter, CFilterDialog.FragmentReleaseFlag.NONE, mFragmentTypeFlag);
		}

#region SortDialog
		public override void _OnEndFilterDilog(
			CFilterDialog.RarityFlag rarity
		  , CFriendFilter.FilterType characterType
		  , CFilterDialog.ParameterFlag parameter
		  , CFilterDialog.AttackCategoryFlag attack_category
		  , HashSet<string> opus_category
		  , CFilterDialog.FragmentReleaseFlag fragmRelease
		  , CFilterDialog.FragmentTypeFlag fragmType
		  )
		{
			// Only the three filters this grid uses are compared, and a result that changes none
			// of them skips the rebuild and redraw; the other arguments are ignored.
			if(rarity == mRarity && mOpusFilter.SetEquals(opus_category) && fragmType == mFragmentTypeFlag) {
				return;
			}
			mRarity				= rarity;
			// The dialog's set is stored as the same object, not copied.
			mOpusFilter			= opus_category;
			mFragmentTypeFlag	= fragmType;
			mFilteredLibrary	= GetFilteredLibrary();
			mOnUpdate			= true;
		}

		public override void _OnEndSortDialog(CSortDialog.Method sortMethod)
		{
			// Only the method is compared; mOrder is not taken from the dialog here.
			if(sortMethod == mSortMode) {
				return;
			}
			mSortMode			= sortMethod;
			mFilteredLibrary	= GetFilteredLibrary();
			mOnUpdate			= true;
		}
#endregion

		/// <summary>
		/// Keeps entries that match rarity, fragment type and opus category, then sorts with the
		/// current mode and order. Hidden entries stay in the list as locked slots while no filter
		/// is set and are dropped once any filter is set.
		/// </summary>
		private FragmentLibraryDataList GetFilteredLibrary()
		{
			FragmentLibraryDataList result = new FragmentLibraryDataList();
			foreach(var data in mMyLibrary) {
				if(!CFilterDialog.IsMatchRarity(mRarity, data.mFragmentData.m_Data.m_sRarity)) continue;
				if(!CFilterDialog.IsMatchFragmentType(mFragmentTypeFlag, data.mFragmentData.m_Data.m_bRfmtFlag)) continue;
				if(!CFilterDialog.IsMatchOpusCategory(mOpusFilter, data.mFragmentData.m_Data.m_sOpusCatID)) continue;
				if(data.mState == ContentState.Hide && CFilterDialog.IsSetFilter(
					mRarity
				  , CFriendFilter.FilterType.None, CFilterDialog.ParameterFlag.NONE, CFilterDialog.AttackCategoryFlag.NONE
				  , mOpusFilter, CFilterDialog.FragmentReleaseFlag.NONE, mFragmentTypeFlag
				  )
				) {
					continue;
				}
				result.Add(data);
			}
			result.Sort(mSortMode, mOrder);
			return result;
		}

		void Start()
		{
			// The loop runs as a coroutine of the CLibrary object rather than of this component.
			mParent.StartCoroutine(_MainLoop());
		}

		IEnumerator _MainLoop()
		{
			while(true) {
				// Each pass starts when mOnUpdate is raised and clears it at once, so a raise
				// during the pass is caught by the per-frame loop below.
				yield return new WaitUntil(() => mOnUpdate);
				mOnUpdate = false;
				int i;
				// Shows one slot per filtered entry and hides both views of slots filled earlier,
				// so old icons are not seen while new ones load. GetChild(i) is in range because
				// Init made at least as many children as mMyLibrary has entries.
				for(i = 0; i < mFilteredLibrary.Count; ++i) {
					Transform child = mScrollView.GetChild(i);
					child.gameObject.SetActive(true);
					if(child.childCount >= 2) {
						mScrollView.GetChild(i).GetChild(0).gameObject.SetActive(false);
						mScrollView.GetChild(i).GetChild(1).gameObject.SetActive(false);
					}
				}

				for(; i < mScrollView.childCount; ++i) {
					mScrollView.GetChild(i).gameObject.SetActive(false);
				}

				// (0, 1) scrolls back to the top.
				mScrollRect.normalizedPosition = new Vector2(0.0f, 1.0f);
				yield return null;
				// Fills one slot per frame; a new mOnUpdate breaks out so the next pass starts
				// over with the new list.
				for(i = 0; i < mFilteredLibrary.Count; ++i) {
					if(mOnUpdate) break;
					_SetupResource(mScrollView.GetChild(i), mFilteredLibrary[i]);
					yield return null;
				}
				// Runs after every pass, including one cut short.
				Resources.UnloadUnusedAssets();
			}
		}

		public void _SetupResource(Transform unit, FragmentLibraryData data)
		{
			// A placeholder from Init has no children yet, so it gets copies of the enabled and
			// disabled views of slot 0.
			if(unit.childCount == 0) {
				Instantiate(mScrollView.GetChild(0).GetChild(0).gameObject, unit);
				Instantiate(mScrollView.GetChild(0).GetChild(1).gameObject, unit);
			}
			Transform enableObj = unit.GetChild(0);
			Transform disableObj = unit.GetChild(1);

			// Hidden entries show only the disabled view and get no image, text or button.
			if(data.mState == ContentState.Hide) {
				disableObj.gameObject.SetActive(true);
				enableObj.gameObject.SetActive(false);
				return;
			}

			// The image bundle is opened before ChangeFragmentIcon sets up the icon.
			mParent.OpenFragmentImageAssetBundle(data.mFragmentData.m_Data);
			enableObj.gameObject.SetActive(true);
			disableObj.gameObject.SetActive(false);

			CIconUtility.ChangeFragmentIcon(enableObj, data.mFragmentData, data.mIsNew);
			// Disabled entries are drawn monotone, except for the Icon_New child.
			CIconUtility.SetupMonotone(enableObj, data.mState == ContentState.Disable, new string[] { "Icon_New" });
			if(data.mState == ContentState.Enable) {
				CIconUtility.SetSortModeText(enableObj, mSortMode, data.mFragmentData, data.mGot);
			} else {
				// For entries that are not enabled, the rarity and get-date sort modes pass a null
				// parameter so no value is shown; other modes show the normal text.
				if(mSortMode == CSortDialog.Method.Rarity) {
					//レアリティの表示をなくす
					CIconUtility.SetSortModeText(enableObj, mSortMode, (CCharacters.CParameter)null);
				} else if(mSortMode == CSortDialog.Method.Get) {
					//取得の日付の表示をなくす
					CIconUtility.SetSortModeText(enableObj, mSortMode, (CCharacters.CParameter)null);
				} else {
					CIconUtility.SetSortModeText(enableObj, mSortMode, data.mFragmentData, data.mGot);
				}
			}

			// The button is created once per slot and reused; its parameter is rebound each time
			// because a slot shows different entries after a filter or sort change.
			CButton button = mParent.mButtonControl.GetButton(enableObj.gameObject);
			if(button == null) {
				button = mParent.mButtonControl.AddButton("Library/Fragment",
					enableObj.gameObject,
					this._OnFragmentInfo);
				button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Selected, CBtnAnimeData.EAnimeType.Normal);
			}
			button.SetParamObject(data);
		}

		private void _OnFragmentInfo(CButton btn)
		{
			FragmentLibraryData data = btn.GetParamObject() as FragmentLibraryData;
			if(data == null) {
				return;
			}
			// The New mark is cleared even for a disabled entry; the icon itself is redrawn only
			// on return from the detail page.
			data.mIsNew = false;
			// A disabled entry plays the error sound and opens the disabled-content window instead
			// of the detail page.
			if(data.mState == ContentState.Disable) {
				CSound.PlaySE(CSnddef.SE_ERROR);
				OnDisableWindow();
				return;
			} else {
				CSound.PlaySE(CSnddef.SE_DETAIL);
			}

			// フラグメント詳細ページへ遷移, フラグメント詳細ページ側で発生する戻るボタンのイベントは何も処理なし
			CFragmentDetail.SetFragment(data.mFragmentData.m_Data);
			CHomeMode.AddSubMode(
				CHomeMode.EMode.FragmentDetail,
				() =>
				{
					// The library canvas is hidden while the detail page is open.
					mParent.mCanvasBase.gameObject.SetActive(false);
				},
				null,
				() =>
				{
					mParent.mCanvasBase.gameObject.SetActive(true);
					// The entry is looked up again in the current filtered list; if it is no
					// longer there, IndexOf gives -1 and nothing is redrawn.
					int selectIndex = mFilteredLibrary.IndexOf(data);
					if(selectIndex >= 0) {
						_SetupResource(mScrollView.GetChild(selectIndex), mFilteredLibrary[selectIndex]);
					}
				},
				0);
		}
	}
}
