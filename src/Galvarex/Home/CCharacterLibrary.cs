/*
 * Builds and shows the character collection screen. SetNetworkResponse fills a static list from
 * the server's book entries, and Create must run after it, because Init turns each of those
 * entries into a CharacterLibraryData, using the owned character's parameters or a shared
 * placeholder, then filters and sorts them into the shown list. A coroutine hosted on the parent
 * library waits for the mOnUpdate flag and fills icons one per frame. The filter and sort dialogs
 * rebuild the shown list and raise that flag again. Saved sort and filter choices are loaded in
 * Init and written back in OnDestroy.
 */
using Galvarex.Game;
using Galvarex.MD;
using Obdanor;
using Obdanor.Feature;
using SelbeDex;
using static SelbeDex.UtDefine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SelbeDex.Json;

namespace Galvarex.Home {
	public class CCharacterLibrary : CLibraryBase {
		private const string CharacterLibrarySortKey = "CharacterLibrarySort";
		private const string CharacterLibraryOrderKey = "CharacterLibraryOrder";
		private const string CharacterLibraryRarityFilterKey = "CharacterLibraryRarityFilter";
		private const string CharacterLibraryTypeFilterKey = "CharacterLibraryTypeFilter";
		private const string CharacterLibraryAttackCategoryFilterKey = "CharacterLibraryAttackCategoryFilter";

		/// <summary>
		/// mMyLibrary keeps every entry built in Init, and mFilteredLibrary is the filtered, sorted
		/// subset. Its index i matches the content child i that shows it.
		/// </summary>
		private CharacterLibraryDataList mMyLibrary = new CharacterLibraryDataList();
		private CharacterLibraryDataList mFilteredLibrary;
		private Transform mScrollView;
		/// <summary>
		/// Set to request a full redraw. _MainLoop clears it and also polls it to abandon a redraw
		/// that is still running.
		/// </summary>
		private bool mOnUpdate;
		private ScrollRect mScrollRect;

		/// <summary>
		/// Static, so it outlives this screen. SetNetworkResponse replaces its contents and each
		/// Init reads them.
		/// </summary>
		private static List<CLibraryResponse> mResponse = new List<CLibraryResponse>();

		public static bool ID2Character(string book_id, out string character_heroine_id, out int heroine){
			// Both maps are built together on the first call, keyed by book id. A later row with
			// the same book id overwrites an earlier one.
			if (mBookID2Character == null) {
				mBookID2Character = new Dictionary<string, DCharacterData> ();
				foreach (var it in DCharacter.GetData()) {
					mBookID2Character [it.Value.m_sBookID] = it.Value;
				}
				mBookID2Heroine = new Dictionary<string, DHeroineData> ();
				foreach (var it in DHeroine.GetData()) {
					mBookID2Heroine [it.Value.m_sBookID] = it.Value;
				}
			}
			// The character table is checked before the heroine table, so a book id present in
			// both yields heroine 0.
			if (mBookID2Character.TryGetValue (book_id, out var data)) {
				character_heroine_id = data.m_sID;
				heroine = 0;
				return true;
			}
			if (mBookID2Heroine.TryGetValue (book_id, out var data2)) {
				character_heroine_id = data2.m_sID;
				heroine = 1;
				return true;
			}
			// For an unknown book id the out values are an empty id and -1, and the method returns
			// false.
			character_heroine_id = "";
			heroine = -1;
			return false;	
		}

		private static Dictionary<string, DCharacterData> mBookID2Character = null;
		private static Dictionary<string, DHeroineData> mBookID2Heroine = null;

		public static Dictionary<string, object> chr_dummy_json = null;
		public static JsonNode DummyCharacterParameter(string id, int heroine) {
			// The dictionary is filled once and kept. Each later call reuses it.
			if(chr_dummy_json == null) {
				chr_dummy_json = new Dictionary<string, object>();

				chr_dummy_json["obtain"] = 1L;
				chr_dummy_json["lv"] = 1L;
				chr_dummy_json["lv_max"] = 10L;
				chr_dummy_json["exp"] = 0L;
				chr_dummy_json["next_exp"] = 10L;
				chr_dummy_json["rebuild"] = 0L;
				chr_dummy_json["rebuild_max"] = 4L;
				chr_dummy_json["rebuild_cost"] = 100L;
				chr_dummy_json["ex_lv"] = 0L;
				chr_dummy_json["ex_lv_max"] = 10L;
				chr_dummy_json["rebuild_ex_material"] = "";
				chr_dummy_json["rebuld_ex_cost"] = 10L;
				chr_dummy_json["current_hp_max"] = 0L;
				chr_dummy_json["current_phy_atk_max"] = 0L;
				chr_dummy_json["current_phy_def_max"] = 0L;
				chr_dummy_json["current_spe_atk_max"] = 0L;
				chr_dummy_json["current_spe_def_max"] = 0L;
				chr_dummy_json["enhanced_hp"] = 0L;
				chr_dummy_json["enhanced_phy_atk"] = 0L;
				chr_dummy_json["enhanced_phy_def"] = 0L;
				chr_dummy_json["enhanced_spe_atk"] = 0L;
				chr_dummy_json["enhanced_spe_def"] = 0L;
				chr_dummy_json["int_exp"] = 0L;
				chr_dummy_json["intimacy"] = 0L;
				chr_dummy_json["book_datatime"] = "3020-05-20 00:00:00";
				chr_dummy_json["book_disp_date"] = "2020-05-20 00:00:00";

				var flavor_dummy = new Dictionary<string, object>();
				flavor_dummy["released"] = false;
				// All ten flavor slots point to the same dictionary.
				var flavor_dms = new Dictionary<string, object>[10];
				for (int i = 0; i < flavor_dms.Length; i++) {
					flavor_dms[i] = flavor_dummy;
				}
				chr_dummy_json["flavor"] = flavor_dms;
			}

			// Only these two keys change per call. Every returned node is built from this one
			// shared dictionary.
			chr_dummy_json["heroine"] = (long)heroine;
			chr_dummy_json["character_id"] = id;

			return new JsonNode(chr_dummy_json);
		}

		public static void SetNetworkResponse(JsonNode json) {
			// The list is cleared first, so a null response or one without a "book" list leaves it
			// empty.
			mResponse.Clear();
			if (json != null && json.KeyIsValid("book") && json["book"].IsList()) {
                for (int i = 0; i < json["book"].Count; i++) {
                    var nobj = json["book"][i];
					CLibraryResponse param = new CLibraryResponse();
					param.mBookID = nobj["id"].GetString();
					// The integer "visibility" value is cast directly to ContentState.
					param.mState = (ContentState)nobj["visibility"].GetInt();
					param.mIsNew = nobj["is_new"].GetBool();
					param.mGot = SelbeDex.CTime.GetDate(nobj["date_time"].GetString(), System.DateTime.Now);
					mResponse.Add(param);
                }
            }
		}

        public static CCharacterLibrary Create(CLibrary library, Transform parent) {
            // If the prefab fails to load, the ?. chain yields null, Init is skipped, and null is
            // returned.
            var instance = SelbeDex.CResource.LoadPrefab("Object_Library.prefab", "Object_Library_Character", parent, EAssetBundleType.UI_Library)?.AddComponent<CCharacterLibrary>();

            if (instance == null) {
                return instance;
            }

            instance.Init(library);

            return instance;
        }

        //***************************************************************************************************

        public void Init(CLibrary library) {

			// LIBRARY整合用の初期化
			mParent = library;

			// ソートモードの設定
			mSortUsage = CSortDialog.Usage.CharacterCollection;
			mSortMode = CSortDialog.GetDefault(mSortUsage);
			
			// フィルターモードの設定
			mFilterType = CFilterDialog.TYPE.CHARACTER_LIBRARY;

			// ユーザー設定ソート条件のセット
			CUserSortMode.Load(mSortUsage,out mSortMode,out mOrder);

			
			// ユーザー設定フィルター値のセット
			CUserFilterMode.Load(mFilterType,out mRarity,out mCharaType,out CFilterDialog.ParameterFlag eParm
				,out mAtkCat,out mOpusFilter,out CFilterDialog.FragmentReleaseFlag eFrRel,out CFilterDialog.FragmentTypeFlag eFrType);

			// 手持ちキャラから図鑑データの作成
			foreach (var res in mResponse) {
				// Book ids that match neither table are dropped.
				if (ID2Character(res.mBookID, out string chara_id, out int heroine) == false) {
					continue;
				}

				CharacterLibraryData library_data = new CharacterLibraryData();


				// Find returns null when the player does not own the character, which sends it to
				// the branch below.
				library_data.mCharacterData = CCharacters.m_lstParam.Find((CCharacters.CParameter a) => a.m_strID == chara_id);

				library_data.mState = res.mState;

				if (library_data.mCharacterData == null) {
					// This one id takes the parameter object held by CGameWork instead of a
					// placeholder, and its state is left as the server sent it.
					if (chara_id == "fmp_bntry_001") {
						library_data.mCharacterData = CGameWork.m_BontaKunParam;
					} else {
						// 未所持キャラはダミーパラメーターで生成
						library_data.mCharacterData = new CCharacters.CParameter(DummyCharacterParameter(chara_id, heroine));

						// An unowned character cannot stay Enable. Only Enable is demoted, so
						// other states pass through.
						if (library_data.mState == ContentState.Enable)
							library_data.mState = ContentState.Disable;
					}
					// This is written on the shared object: the CGameWork parameter for the
					// special id, or the placeholder-built parameter otherwise.
					library_data.mCharacterData.m_strBookDatetime = DateTime.MinValue;
				} else if (library_data.mCharacterData.m_bOfficialMember == false && library_data.mState == ContentState.Enable) {
					// An owned character whose m_bOfficialMember is false is shown as not
					// obtained.
					library_data.mState = ContentState.Disable;
				}

				library_data.mIsNew = res.mIsNew;
				library_data.SetBookID();

				// Entries whose book id comes out empty after SetBookID are skipped. They are not
				// added to mMyLibrary.
				if (String.IsNullOrEmpty(library_data.mBookID) == true) {
					continue;
				}

				library_data.SetRarity();
				library_data.SetAlphabetical();


				mMyLibrary.Add(library_data);
			}

			mFilteredLibrary = GetFilteredLibrary();

			// 基底クラスの初期化	
			BaseInit(CLibrary.Mode.Character);
			CFilterDialog.SetButtonFace(mFilterButton,mRarity,mCharaType,CFilterDialog.ParameterFlag.NONE,mAtkCat,mOpusFilter,CFilterDialog.FragmentReleaseFlag.NONE,CFilterDialog.FragmentTypeFlag.NONE);
			
			mScrollView = transform.Find("Library_Character/Scroll View/Viewport/Content");
			// Content only gains holders and never loses them. For example, 12 entries and 5
			// existing children add 7 empty "Icon" objects, while extra children stay for
			// _MainLoop to hide.
			int diff = mMyLibrary.Count - mScrollView.childCount;
			for (int i = 0; i < diff; ++i) {
				GameObject obj = new GameObject("Icon", typeof(RectTransform));
				obj.transform.SetParent(mScrollView);
				obj.transform.localScale = Vector3.one;
			}

			mScrollRect = transform.Find("Library_Character/Scroll View").gameObject.GetComponent<ScrollRect>();


			// This flag starts the first draw once Start has launched _MainLoop.
			mOnUpdate = true;
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			
			// ユーザー設定ソート条件のセット
			CUserSortMode.Save(mSortUsage,mSortMode,mOrder);
			// ユーザー設定フィルター値のセット
			CUserFilterMode.Save(mFilterType,mRarity,mCharaType,CFilterDialog.ParameterFlag.NONE,mAtkCat,mOpusFilter,CFilterDialog.FragmentReleaseFlag.NONE,CFilterDialog.FragmentTypeFlag.NONE);
		}

		private void Start() {
			// The coroutine runs on the parent's component, not on this one.
			mParent.StartCoroutine(_MainLoop());
		}

		//***************************************************************************************************

		private IEnumerator _MainLoop() {
			for (; ; ) {
				// Each pass begins only when a filter, sort or Init has raised the flag. It is
				// cleared at once, so a raise during the pass triggers another pass.
				yield return new WaitUntil(() => mOnUpdate);
				mOnUpdate = false;
				int i = 0;
				// First the shown slots are activated and their icon and marker are hidden, so
				// stale icons from a previous order do not flash.
				for (; i < mFilteredLibrary.Count; ++i) {
					Transform unit = mScrollView.GetChild(i);
					unit.gameObject.SetActive(true);
					if (unit.childCount >= 2) {
						mScrollView.GetChild(i).GetChild(0).gameObject.SetActive(false);
						mScrollView.GetChild(i).GetChild(1).gameObject.SetActive(false);
					}
				}
				// Slots beyond the filtered count are hidden. They may exist because holders are
				// never removed.
				for (; i < mScrollView.childCount; ++i) {
					mScrollView.GetChild(i).gameObject.SetActive(false);
				}
				// (0, 1) is the top-left of the scroll area, so every redraw starts at the top.
				mScrollRect.normalizedPosition = new Vector2(0, 1);
				yield return null;

				for (i = 0; i < mFilteredLibrary.Count; ++i) {
					// A new request mid-fill stops this pass, and the outer loop starts again with
					// the new list.
					if (mOnUpdate == true) {
						break;
					}
					// One icon is set up per frame to spread the asset loading.
					_SetupResource(mScrollView.GetChild(i), mFilteredLibrary[i]);
					yield return null;
				}

				Resources.UnloadUnusedAssets();
			}
		}
		public void _SetupResource(Transform unit, CharacterLibraryData data) {
			// An empty holder gets copies of the icon and the limited marker from the first
			// content child. That child must therefore already hold both as children 0 and 1.
			if (unit.childCount == 0) {
				Instantiate(mScrollView.GetChild(0).GetChild(0).gameObject, unit);
				Instantiate(mScrollView.GetChild(0).GetChild(1).gameObject, unit);
			}
			Transform icon = unit.GetChild(0);
			Transform limited = unit.GetChild(1);

			// Disabled entries show only the marker, with no asset bundle, icon data or button.
			if (data.mState == ContentState.Disable) {
				icon.gameObject.SetActive(false);
				limited.gameObject.SetActive(true);
				return;
			}

			mParent.OpenCharacterImageAssetBundle(data.mCharacterData, CGameDefine.ECharaAssetBundle.Illust);
			icon.gameObject.SetActive(true);
			limited.gameObject.SetActive(false);

			CIconUtility.ChangeCharaIcon(icon, data.mCharacterData, false, data.mIsNew, null);

			CIconUtility.SwitchChrNode(icon, "Icon_Limit", false);


			// For Rarity sort, an enabled but non-playable entry and a non-enabled entry get the
			// sort text with null data. Get sort on a non-enabled entry does the same. All other
			// cases pass the character data.
			if (data.mState == ContentState.Enable) {
				if (mSortMode == CSortDialog.Method.Rarity && data.IsPlayable() == false)
					CIconUtility.SetSortModeText(icon, mSortMode, null);
				else
					CIconUtility.SetSortModeText(icon, mSortMode, data.mCharacterData);
			} else {
				if (mSortMode == CSortDialog.Method.Rarity || mSortMode == CSortDialog.Method.Get)
					CIconUtility.SetSortModeText(icon, mSortMode, null);
				else
					CIconUtility.SetSortModeText(icon, mSortMode, data.mCharacterData);
			}

			CIconUtility.SetupMonotone(icon, data.mState == ContentState.Disable,"Icon_New");

			// A button is registered once per icon object and reused. Only its parameter object is
			// refreshed, so a reused icon opens the entry it now shows.
			CButton button = mParent.mButtonControl.GetButton(icon.gameObject);
			if (button == null) {
				button = mParent.mButtonControl.AddButton("Library/Character", icon.gameObject, _OnCharacterInfo, null);
				button.ChangeAnimeClip(CBtnAnimeData.EAnimeType.Selected, CBtnAnimeData.EAnimeType.Normal);
			}
			button.SetParamObject(data);
		}

		private CharacterLibraryDataList GetFilteredLibrary() {
			var filtered = new CharacterLibraryDataList();

			foreach (var it in mMyLibrary) {
				if (CFilterDialog.IsMatchRarity(mRarity, it.mCharacterData.m_strRarityID) == false)
					continue;
				if (CFilterDialog.IsMatchCharacterType(mCharaType, it.mCharacterData.m_strTypeID) == false)
					continue;
				if (CFilterDialog.IsMatchAttackCategory(mAtkCat, it.mCharacterData.m_strAtkCat) == false)
					continue;
				
				if (CFilterDialog.IsMatchOpusCategory(mOpusFilter, it.mCharacterData.m_strOpusCatID) == false)
					continue;
				// Disabled entries are dropped whenever any filter is set, and kept when none is.
				if(it.mState == ContentState.Disable && CFilterDialog.IsSetFilter(mRarity,mCharaType,CFilterDialog.ParameterFlag.NONE,mAtkCat,mOpusFilter,CFilterDialog.FragmentReleaseFlag.NONE,mFragmentTypeFlag) == true)
					continue;
				filtered.Add(it);
			}
			filtered.Sort(mSortMode, mOrder);
			return filtered;
		}

		/// <summary>
		/// フィルターを変更した場合の処理
		/// </summary>
		public override void _OnEndFilterDilog(CFilterDialog.RarityFlag rarity,
											   CFriendFilter.FilterType characterType,
											   CFilterDialog.ParameterFlag parameter,
											   CFilterDialog.AttackCategoryFlag attack_category,
											   HashSet<string> opus_category,
											   CFilterDialog.FragmentReleaseFlag fragmReleaes,
											   CFilterDialog.FragmentTypeFlag fragmType){
			// Only rarity, type, attack category and opus set are compared and stored. The
			// parameter and fragment arguments are ignored here.
			if (rarity == mRarity && 
				characterType == mCharaType && 
				attack_category == mAtkCat && 
				mOpusFilter.SetEquals(opus_category)) {
				return;
			}

			mRarity = rarity;
			mCharaType = characterType;
			mAtkCat = attack_category;
			// The set passed in is kept by reference, not copied.
			mOpusFilter = opus_category;

			mFilteredLibrary = GetFilteredLibrary();
			mOnUpdate = true;
		}

		/// <summary>
		/// ソートを変更した場合の処理
		/// </summary>
		/// <param name="sortMethod"></param>
		public override void _OnEndSortDialog(CSortDialog.Method sortMethod) {
			// Only the method is compared. The order value is left as it is.
			if (sortMethod == mSortMode) {
				return;
			}
			mSortMode = sortMethod;
			mFilteredLibrary = GetFilteredLibrary();
			mOnUpdate = true;
		}

		/// <summary>
		/// キャラクター図鑑詳細画面へ遷移
		/// </summary>
		/// <param name="btn"></param>
		private void _OnCharacterInfo(CButton btn) {
			CharacterLibraryData data = btn.GetParamObject() as CharacterLibraryData;
			if (data == null) {
				return;
			}
			//未所持
			if (data.mState == ContentState.Disable) {
				CSound.PlaySE(CSnddef.SE_OK);
				// Unobtained entries only play a sound and open the unavailable window.
				OnDisableWindow();
			} else {
				CSound.PlaySE(CSnddef.SE_SELECT);
				// The new flag is cleared before leaving, so the icon redrawn on return loses its
				// new mark.
				data.mIsNew = false;
				CCharacterDetail.SetCharacter(data.mCharacterData,false);

				CHomeMode.AddSubMode(CHomeMode.EMode.CharacterDetail
					,()=>{
						mParent.mCanvasBase.gameObject.SetActive(false);
					}
					,null
					,()=>{
						mParent.mCanvasBase.gameObject.SetActive(true);
						// The list may have been rebuilt while the detail screen was open. IndexOf
						// finds the same entry object if it still passes the filter, and otherwise
						// nothing is redrawn.
						int foundIdx = mFilteredLibrary.IndexOf(data);
						if (foundIdx >= 0) {
							_SetupResource(mScrollView.GetChild(foundIdx), mFilteredLibrary[foundIdx]);
						}
					});
			}
		}

		//***************************************************************************************************
	}
}
