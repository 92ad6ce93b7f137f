/*
 * Shows a list of unclaimed gifts and a history of claimed ones, built from the static JSON
 * response set through SetNetworkResponse, and sends claim requests for one entry or many. The
 * Start coroutine loops forever, rebuilding the chosen list whenever mOnUpdate turns true. It only
 * fills rows inside the scrolled viewport. Update runs a Mode state machine for claims: Idle,
 * Networking, then ViewResult (battle-result scene) or DialogPre, then Dialog, AfterDialog,
 * ViewResult2 and back to Idle. A failed request goes through ErrorRestart instead. The visible
 * index range that Update computes is read each frame by the Start loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Obdanor.Feature;
using SelbeDex;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Scripting;
using TMPro;
using static SelbeDex.UtDefine;
using Galvarex.Game;
using Galvarex.Network;
using Galvarex.MD;
using Galvarex.Battle.Result;
using SelbeDex.Json;

namespace Galvarex.Home
{

	/// <summary>
	/// Relies on the asset bundle open helpers from CAssetBundleCollectorMonoBehaviour to load
	/// icons before each row's reward box is initialised.
	/// </summary>
	public class CPresentBox : CAssetBundleCollectorMonoBehaviour
	{
		/// <summary>
		/// Keys passed to DSystemMessage.GetMessage for the empty-list text, date prefixes and
		/// header title of each view.
		/// </summary>
		private const string SysMesNoPresent		= "M0005_01";
		private const string SysMesNoHistory		= "M0005_02";
		private const string SysMesDatePresent		= "M0005_03";
		private const string SysMesDateHistory		= "M0005_04";
		private const string SysMesHeaderPresent		= "M0005_12";
		private const string SysMesHeaderHistory		= "M0005_13";
		/// <summary>
		/// Used both for the automatic guide on first boot and for the guide button.
		/// </summary>
		private const string GuideID					= "guide_present_box";

		/// <summary>
		/// Child layout is fixed: child 0 is the empty-list placeholder, child 1 is the row
		/// template, and children from 2 on are pooled rows, one per list entry.
		/// </summary>
		private Transform					mContents;
		[SerializeField]
		private Transform					mSafeArea;
		[SerializeField]
		private Transform					mDialogNode;
		private ScrollRect					mScrollRect;
		private ViewMode					mViewMode;
		private CButtonCtr					mButtonControl;

		/// <summary>
		/// Setting this true makes the Start loop leave its per-frame loop and rebuild the current
		/// list on its next pass.
		/// </summary>
		private bool						mOnUpdate;
		private CConfirmPresentGet			mConfirmPresentGet;
		private CButton						mButtonTakeAll;
		private int							mCurrentBuiltResourcesCount;
		/// <summary>
		/// Row height, spacing and paddings are captured when the list is built, and
		/// _SwitchInvisible uses them to turn the scroll offset into row indices.
		/// </summary>
		private float						mUnitHeight;
		private float						mUnitSpace;
		private float						mTopPadding;
		private float						mBottomPaddind;
		private float						mViewSize;
		/// <summary>
		/// Written by _SwitchInvisible in Update and read by _SwitchVisibleButton in the Start
		/// loop. The Prev pair lets that method skip frames in which the range has not changed.
		/// </summary>
		private int							mVisibleTopIndex;
		private int							mVisibleBottomIndex;
		private int							mPrevVisibleTopIndex;
		private int							mPrevVisibleBottomIndex;

		private Mode						mMode;

		/// <summary>
		/// Both lists are rebuilt from mNetworkResponse and sorted newest first. Row index i in the
		/// pool shows entry i of the current list.
		/// </summary>
		private List<Present>				mPresentBoxItems	= new List<Present>();
		private List<Present>				mHistoryItems		= new List<Present>();

		/// <summary>
		/// Static, so it can be set without an instance. It is set to null just before each claim
		/// request. While it is null, the Start loop keeps the previous lists unchanged.
		/// </summary>
		private static JsonNode				mNetworkResponse;

		public static void SetNetworkResponse(JsonNode json){
			mNetworkResponse		= json;
		}

		/// <summary>
		/// Waits for any request already in flight, asks for the gift list, then waits again until
		/// that request has finished.
		/// </summary>
		public static IEnumerator WaitNetworkRequest(CHomeMode.CParamater p){
			yield return new WaitWhile(()=>CNetworkRequest.isStatusConnecting);
			CNetworkRequest.ReqApiPresentList();
			yield return new WaitWhile(()=>CNetworkRequest.isStatusConnecting);
		}

		/// <summary>
		/// Forces a collection and unloads unused assets after the base class has done its own
		/// cleanup.
		/// </summary>
		protected override void OnDestroy(){
			base.OnDestroy();
			System.GC.Collect();
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// The prefab must be loaded under mSafeArea before any of the Find paths below can
		/// resolve.
		/// </summary>
		private void Awake(){
			mMode					= Mode.Idle;

			CCanvasOrder.SetPriority(mDialogNode,CCanvasOrder.EPriority.Dialog);

			CResource.LoadPrefab("Object_PresentBox.prefab","Object_PresentBox", mSafeArea,UtDefine.EAssetBundleType.UI_PresentBox);

			mContents				= mSafeArea.Find("Object_PresentBox/Window_Present_Box/Object/Base/Scroll View/Viewport/Content");
			mScrollRect				= mSafeArea.Find("Object_PresentBox/Window_Present_Box/Object/Base/Scroll View").gameObject.GetComponent<ScrollRect>();

			// Set to History so that the toggle call just after it flips to Present. Passing null
			// skips the sound, while the header text, button visibility and mOnUpdate are still
			// set.
			mViewMode				= ViewMode.History;
			_OnSwitchViewMode(null);

			mButtonControl			= new CButtonCtr();
			mButtonControl.Initialize(mSafeArea as RectTransform);

			// Ignored unless in Idle, so the screen cannot be left in the middle of a claim.
			mButtonControl.AddButton("PresentBox/Back",		mSafeArea.Find("Object_PresentBox/Header_Title_PresentBox_v/Btn_Back_Horizontal").gameObject,
										(btn)=>
										{
											if(mMode != Mode.Idle)		return;
											CSound.PlaySE(CSnddef.SE_CANCEL);
											CHomeTop.SceneSetting(0);
										});
			mButtonControl.AddButton("PresentBox/Guide",	mSafeArea.Find("Object_PresentBox/Header_Title_PresentBox_v/Title/Btn_Guide").gameObject,			_OnGuide);
			// Both toggle buttons share one handler. Only one of them is active at a time, as
			// _OnSwitchViewMode sets.
			mButtonControl.AddButton("PresentBox/Switch",	mSafeArea.Find("Object_PresentBox/Window_Present_Box/Object/Base/Btn_History_Get").gameObject,		_OnSwitchViewMode);
			mButtonControl.AddButton("PresentBox/Switch",	mSafeArea.Find("Object_PresentBox/Window_Present_Box/Object/Base/Btn_Not_Get_List").gameObject,		_OnSwitchViewMode);
			mButtonTakeAll			= mButtonControl.AddButton("PresentBox/TakeAll",mSafeArea.Find("Object_PresentBox/Window_Present_Box/Object/Base/Btn_AllGet").gameObject,		_OnTakeAll);

			// Moved under the dialog node so that it draws at the dialog priority set above.
			mConfirmPresentGet		= mSafeArea.Find("Object_PresentBox/Window_Dialog_Confirm_Present_Get").gameObject.AddComponent<CConfirmPresentGet>();
			mConfirmPresentGet.gameObject.transform.SetParent(mDialogNode.Find("SafeArea"));

			// Text on the template is blanked because SetupResource clones its content for each
			// row.
			Transform		listUnitOrg			= mContents.GetChild(1);
			foreach(TMP_Text text in listUnitOrg.Find("Object/Base/Reward/Icon_Item_160x160").gameObject.GetComponentsInChildren<TMP_Text>()){
				text.text		= "";
			}
			Transform	infoNode				= listUnitOrg.Find("Object/Base/Information");
			infoNode.Find("Text_Present_Info").gameObject.GetComponent<TMP_Text>().text				= "";
			infoNode.Find("Text_Acquisition_Time").gameObject.GetComponent<TMP_Text>().text			= "";
			infoNode.Find("Text_Present_Name").gameObject.GetComponent<TMP_Text>().text				= "";
			infoNode.Find("Text_Present_Name/Num_Get").gameObject.GetComponent<TMP_Text>().text		= "";
			listUnitOrg.Find("Object/Base/Text_Limit").gameObject.GetComponent<TMP_Text>().text		= "";

			SetPresentCount(0);
		}

		/// <summary>
		/// Input and visible-range tracking happen only in Idle. The other states wait for network
		/// or scene changes and then move on.
		/// </summary>
		private void Update(){
			switch(mMode){
			case Mode.Idle:
				mButtonControl.Update();
				_SwitchInvisible();
			break;
			case Mode.Networking:
				if(CNetworkRequest.isStatusConnecting == false){
					if(CNetworkRequest.isStatusError == false){
						// After a claim succeeds, the player data is requested again. If the
						// response shows a character joining or a parameter or skill increase, the
						// result scene is shown before the confirm dialog.
						CNetworkRequest.ReqApiPlayerGets(true);
						if(_HasResult()){
							BattleResult.SetPriority(2003);
							BattleResult.SetupResult(mNetworkResponse);
							BattleResult.SetViewType(BattleResult.ResultViewType.PresentBox_Gacha);
							CScene.AddTask("BtlResult",null,false);
							mMode		= Mode.ViewResult;
						}else{
							mMode		= Mode.DialogPre;
						}
					}else{
						// On error the gift list is requested again, and ErrorRestart triggers a
						// rebuild once that request finishes.
						CNetworkRequest.ReqApiPresentList();
						mMode		= Mode.ErrorRestart;
					}
				}
			break;
			case Mode.DialogPre:
				// Waits for the player data request made in Networking before opening the dialog.
				if(CNetworkRequest.isStatusConnecting == false){
					_OpenConfirmWindow();
					mMode		= Mode.Dialog;
				}
			break;
			// Stays in ViewResult2 until any pending request is done before input is accepted
			// again.
			case Mode.AfterDialog:
				mMode			= Mode.ViewResult2;
			break;
			case Mode.ViewResult:
				// Waits until the result scene has been unloaded and no request is pending.
				if((SceneManager.GetSceneByName("BtlResult").IsValid() == false) && (CNetworkRequest.isStatusConnecting == false)){
					_OpenConfirmWindow();
					mMode		= Mode.Dialog;
				}
			break;
			case Mode.ViewResult2:
				if(CNetworkRequest.isStatusConnecting == false){
					mMode		= Mode.Idle;
				}
			break;
			case Mode.ErrorRestart:
				if(CNetworkRequest.isStatusConnecting == false){
					mOnUpdate	= true;
					mMode		= Mode.Idle;
				}
			break;
			}
		}

		/// <summary>
		/// Each pass of the outer loop rebuilds one list. It then polls per frame until mOnUpdate
		/// is set by a view switch, the dialog closing or an error restart.
		/// </summary>
		private IEnumerator Start(){
			if(CGuideWindow.IsFirstBoot(GuideID)){
				CGuideWindow.Create(GuideID,null);
			}

			while(true){
				if(mNetworkResponse != null){
					mPresentBoxItems.Clear();
					int		cnt		= mNetworkResponse["present_box"].GetListCount();
					for(int i = 0 ; i < cnt ; i++){
						mPresentBoxItems.Add(new Present(mNetworkResponse["present_box"][i],false));
					}
					// Orders by take date, newest first, and breaks ties by detail text. For
					// example, entries at 12:00 and 10:00 come out 12:00 first.
					mPresentBoxItems.Sort((a,b)=>{if(a.mTakeDate != b.mTakeDate)		return	-DateTime.Compare(a.mTakeDate,b.mTakeDate);
																                   else	return	string.Compare(a.mDetail,b.mDetail);});

					mHistoryItems.Clear();
					cnt		= mNetworkResponse["present_history"].GetListCount();
					for(int i = 0 ; i < cnt ; i++){
						mHistoryItems.Add(new Present(mNetworkResponse["present_history"][i],true));
					}
					mHistoryItems.Sort((a,b)=>{if(a.mTakeDate != b.mTakeDate)		return	-DateTime.Compare(a.mTakeDate,b.mTakeDate);
																            	else	return	string.Compare(a.mDetail,b.mDetail);});
				}

				SetPresentCount(mPresentBoxItems.Count);
				// The side menu badge mirrors the number of unclaimed gifts, even while the
				// history view is showing.
				CHome.m_BadgePresent		= mPresentBoxItems.Count;
				CHome.UpdateSideMenuBadge();

				// Picked once per pass, so a view switch takes effect only on the next pass.
				List<Present>	listUnit	= (mViewMode == ViewMode.Present) ? mPresentBoxItems : mHistoryItems;
				{
					mOnUpdate				= false;
					// A y value of 1 scrolls back to the top of the list.
					mScrollRect.normalizedPosition			= new Vector2(0.0f,1.0f);
					mUnitHeight				= 0.0f;
					mUnitSpace				= 0.0f;
					mTopPadding				= 0.0f;
					mBottomPaddind			= 0.0f;
					mViewSize				= 0.0f;

					RectTransform	listUnitOrg			= mContents.GetChild(1) as RectTransform;
					// The pool only grows. For example, with just the placeholder and template
					// present (2 children) and 5 entries, 5 empty rows are added. Later, rows
					// beyond the list length are just deactivated.
					if(mContents.childCount - 2 < listUnit.Count){
						int		additionalCnt	= listUnit.Count - (mContents.childCount - 2);
						// 追加
						for(int i = 0 ; i < additionalCnt ; i++){
							// Pooled rows start empty. Their content is cloned from the template
							// by SetupResource only when they become visible.
							GameObject		clone		= new GameObject("PresentItem",typeof(RectTransform));
							clone.transform.SetParent(mContents);
							(clone.transform as RectTransform).sizeDelta		= listUnitOrg.sizeDelta;
							(clone.transform as RectTransform).anchorMin		= listUnitOrg.anchorMin;
							(clone.transform as RectTransform).anchorMax		= listUnitOrg.anchorMax;
							clone.transform.localScale							= Vector3.one;
						}
					}

					mUnitHeight				= listUnitOrg.rect.height;
					{
						VerticalLayoutGroup		vlg		= mContents.gameObject.GetComponent<VerticalLayoutGroup>();
						if(vlg != null){
							mUnitSpace		= vlg.spacing;
							mTopPadding		= vlg.padding.top;
							mBottomPaddind	= vlg.padding.bottom;
						}
					}
					// The viewport height is taken from the scroll rect itself.
					mViewSize				= (mScrollRect.transform as RectTransform).rect.height;

					mCurrentBuiltResourcesCount		= 0;

					if(listUnit.Count == 0){
						_SetupEmptyList();
					}else{
						mContents.GetChild(0).gameObject.SetActive(false);
						mContents.GetChild(1).gameObject.SetActive(false);

						int		i		= 0;
						for( ; i < listUnit.Count ; i++){
							Transform		node		= mContents.GetChild(2 + i);
							SetupCommon(node,listUnit[i]);
							// Content built for the previous list is dropped so that a visible row
							// is rebuilt with its new entry.
							DestroyResource(node,i);
						}
						for( ; i < mContents.childCount - 2 ; i++){
							mContents.GetChild(2 + i).gameObject.SetActive(false);
						}
					}

					mButtonTakeAll.Interactable(listUnit.Count != 0);
				}

				// The first row is built one frame after the activation changes above.
				yield return null;

				// The previous range is reset so that the first comparison in _SwitchVisibleButton
				// starts from scratch for the new list.
				mPrevVisibleBottomIndex		= -1;
				mPrevVisibleTopIndex		= -1;
				if(0 < listUnit.Count){
					SetupResource(mContents.GetChild(2),listUnit[0],0);
				}

				while(mOnUpdate == false){
					_SwitchVisibleButton(listUnit);

					// Gives the incremental collector a 3 ms slice (the value is in nanoseconds)
					// each frame while the list is shown.
					if(GarbageCollector.isIncremental){
						GarbageCollector.CollectIncremental(3000000);
					}
					yield return null;
				}

				yield return new WaitUntil(()=>mOnUpdate);
			}
		}

		/// <summary>
		/// Turns the content offset into an inclusive row range. With row height 200, spacing 20,
		/// top padding 10, offset 450 and view height 1000: top = 440/220 = 2 (floor), and bottom =
		/// 1440/220 = 6.5, which ceils to 7.
		/// </summary>
		private void _SwitchInvisible(){
			{
				float	visibleRangeTop				= (mContents as RectTransform).anchoredPosition.y - mTopPadding;
				float	visibleRangeBottom			= visibleRangeTop + mViewSize;

				visibleRangeTop					/= mUnitSpace + mUnitHeight;
				visibleRangeBottom				/= mUnitSpace + mUnitHeight;

				mVisibleTopIndex				= (int)Mathf.Floor(visibleRangeTop);
				mVisibleBottomIndex				= (int)Mathf.Ceil(visibleRangeBottom);
			}
		}
		/// <summary>
		/// Runs only when the range changed. It builds content for rows in the range that have none
		/// and destroys content of rows outside it, so only about one screen of rows holds cloned
		/// content.
		/// </summary>
		private void _SwitchVisibleButton(List<Present> listUnit){
			if((mPrevVisibleBottomIndex != mVisibleBottomIndex) || (mPrevVisibleTopIndex != mVisibleTopIndex)){
				mPrevVisibleBottomIndex		= mVisibleBottomIndex;
				mPrevVisibleTopIndex		= mVisibleTopIndex;
				for(int i = 0 ; i < listUnit.Count ; i++){
					Transform		node		= mContents.GetChild(2 + i);
					if((i >= mVisibleTopIndex) && (i <= mVisibleBottomIndex)){
						if(node.childCount == 0){
							SetupResource(node,listUnit[i],i);
						}
					}else{
						DestroyResource(node,i);
					}
				}
			}
		}

		/// <summary>
		/// Shows only the placeholder. Every other child, including the template and all pooled
		/// rows, is hidden.
		/// </summary>
		private void _SetupEmptyList(){
			mContents.GetChild(0).gameObject.SetActive(true);

			for(int i = 1 ; i < mContents.childCount ; i++){
				mContents.GetChild(i).gameObject.SetActive(false);
			}

			mContents.GetChild(0).Find("Text_No_Present").gameObject.GetComponent<TMP_Text>().text		= DSystemMessage.GetMessage((mViewMode == ViewMode.Present) ? SysMesNoPresent : SysMesNoHistory);
		}

		public static void SetupCommon(Transform node,Present present){
			node.gameObject.SetActive(true);
		}

		private enum Mode{
			Idle,
			Networking,
			Dialog,
			DialogPre,
			AfterDialog,
			ViewResult,
			ViewResult2,
			ErrorRestart,
		}
		private enum ViewMode{
			Present,
			History
		}

		/// <summary>
		/// The claim button is unregistered before its object is destroyed, so mButtonControl never
		/// keeps a destroyed button. Destroy is deferred to the end of the frame, so childCount
		/// does not drop at once.
		/// </summary>
		private void DestroyResource(Transform node,int index){
			if(0 < node.childCount){
				Transform		contents		= node.GetChild(0);
				GameObject		goBtn			= contents.Find("Base/Information/Btn_Get").gameObject;
				mButtonControl.DelButton(goBtn);

				GameObject.Destroy(contents.gameObject);
			}
		}

		/// <summary>
		/// Clones the template content into an empty row, then fills it with the icon, texts, date,
		/// limit and buttons for the current view.
		/// </summary>
		private void SetupResource(Transform node,Present present,int index){

			if(node.childCount == 0){
				GameObject	clone	= GameObject.Instantiate(node.parent.GetChild(1).GetChild(0).gameObject,node);
				clone.name			= "Object";
			}

			// アイテム情報
			Transform		reward				= node.Find("Object/Base/Reward");
			reward.gameObject.SetActive(true);
			Transform		rewardItem			= reward.Find("Icon_Item_160x160");
			CRewardItemBox	box					= rewardItem.gameObject.GetComponent<CRewardItemBox>();
			// Unity's overloaded null check; the component is added on first use.
			if(!box){
				box								= rewardItem.gameObject.AddComponent<CRewardItemBox>();
			}
			// Parameter gifts have no icon, so the whole reward area is hidden.
			switch(present.mType){
			case Present.Type.Item:
				OpenItemIconAssetBundle(DItemSetting.GetData(present.mItemID));
				box.InitItem(CRewardItemBox.State.Opened,present.mItemID,-1,0);
			break;
			case Present.Type.Character:
				OpenCharacterImageAssetBundle(DCharacter.GetData(present.mCharacterID),0);
				box.InitCharacter(CRewardItemBox.State.Opened,present.mCharacterID, 0, 0, false, false,"");
			break;
			case Present.Type.Fragment:
				OpenFragmentImageAssetBundle(DFragment.GetData(present.mFragmentID));
				box.InitFragment(CRewardItemBox.State.Opened,present.mFragmentID, false, false, false,-1,-1,"");
			break;
			case Present.Type.Stone:
				OpenIllusionStoneAssetBundle(DItemIllusionStone.GetData(present.mStoneID));
				box.InitStone(CRewardItemBox.State.Opened,present.mStoneID,-1,-1,"");
			break;
			case Present.Type.Parameter:
				reward.gameObject.SetActive(false);
			break;
			}

			// プレゼントボックス情報
			Transform		information		= node.Find("Object/Base/Information");
			information.gameObject.SetActive(true);
			Transform		titleNode		= information.Find("Text_Present_Name");
			titleNode.gameObject.GetComponent<TMP_Text>().text		= present.mTitle;
			// The ×N suffix appears only for counts above 1, with thousands separators from
			// CString.ChangeCommaNumberL.
			if(1 < present.mCount){
				Transform	countNode		= titleNode.Find("Num_Get");
				countNode.gameObject.SetActive(true);
				countNode.gameObject.GetComponent<TMP_Text>().text		= "×" + CString.ChangeCommaNumberL(present.mCount);
			}else{
				titleNode.Find("Num_Get").gameObject.SetActive(false);
			}
			information.Find("Text_Present_Info").gameObject.GetComponent<TMP_Text>().text		= present.mDetail;

			if(mViewMode == ViewMode.Present){
				{
					GameObject	goText		= information.Find("Text_Acquisition_Time").gameObject;
					goText.SetActive(true);
					goText.GetComponent<TMP_Text>().text	= DSystemMessage.GetMessage(SysMesDatePresent) + " " + present.mTakeDate.ToString("yyyy/MM/dd HH:mm");
				}
				information.Find("Text_Get_Time").gameObject.SetActive(false);
				GameObject		goBtn			= information.Find("Btn_Get").gameObject;
				goBtn.SetActive(true);
				// Registered once per cloned row. The stored index lets _OnTakeUnit find the entry
				// in mPresentBoxItems.
				if(mButtonControl.GetButton(goBtn) == null){
					mButtonControl.AddButton("TakeUnit",goBtn,_OnTakeUnit).SetParamInt(index);
				}

				// DateTime.MaxValue marks a gift without an expiry.
				if(present.mLimitDate == DateTime.MaxValue){
					node.Find("Object/Base/Text_No_Limit").gameObject.SetActive(true);
					node.Find("Object/Base/Text_Limit").gameObject.SetActive(false);
				}else{
					GameObject		goText			= node.Find("Object/Base/Text_Limit").gameObject;
					goText.SetActive(true);
					goText.GetComponent<TMP_Text>().text	= CMission.RemainToString(present.mLimitDate);
					node.Find("Object/Base/Text_No_Limit").gameObject.SetActive(false);
				}
			}else{
				{
					GameObject	goText		= information.Find("Text_Get_Time").gameObject;
					goText.SetActive(true);
					goText.GetComponent<TMP_Text>().text	= DSystemMessage.GetMessage(SysMesDateHistory) + " " + present.mTakeDate.ToString("yyyy/MM/dd HH:mm");
				}
				information.Find("Text_Acquisition_Time").gameObject.SetActive(false);
				information.Find("Btn_Get").gameObject.SetActive(false);
			}

			{
				// Listeners are cleared first so repeated setup leaves one listener. The detail
				// popup works only in the Present view.
				Button		btn		= rewardItem.Find("Image")?.GetComponent<Button>();
				if(btn != null){
					btn.onClick.RemoveAllListeners();
					if(mViewMode == ViewMode.Present){
						btn.onClick.AddListener(()=>{OnPresentDetail(present);});
					}
					btn.enabled		= mViewMode == ViewMode.Present;
				}
			}
		}

		/// <summary>
		/// Formats as count/limit, for example 12 with a limit of 300 gives "12/300". Nothing
		/// happens if the count node is absent.
		/// </summary>
		private void SetPresentCount(int count){
			string		countStr	= string.Format("{0}/{1}",count,DConstDef.GetInteger("present_box_lim"));
			Transform	node		= mSafeArea.Find("Object_PresentBox/Window_Present_Box/Object/Base/Count_Present/Count_Num");
			if(node != null){
				node.gameObject.GetComponent<TMP_Text>().text				= countStr;
			}
		}

		/// <summary>
		/// Flips the view, then updates the header, toggle buttons, take-all button and info texts
		/// to match. mOnUpdate then makes the Start loop rebuild.
		/// </summary>
		private void _OnSwitchViewMode(CButton btn){
			if(btn != null){
				CSound.PlaySE(CSnddef.SE_OK);
			}

			mViewMode		= (mViewMode == ViewMode.Present) ? ViewMode.History : ViewMode.Present;

			mSafeArea.Find("Object_PresentBox/Window_Present_Box/Object/Base/Btn_History_Get").gameObject.SetActive(mViewMode == ViewMode.Present);
			mSafeArea.Find("Object_PresentBox/Window_Present_Box/Object/Base/Btn_Not_Get_List").gameObject.SetActive(mViewMode != ViewMode.Present);
			mSafeArea.Find("Object_PresentBox/Window_Present_Box/Object/Base/Btn_AllGet").gameObject.SetActive(mViewMode == ViewMode.Present);
			mSafeArea.Find("Object_PresentBox/Window_Present_Box/Object/Base/Text_Limit_Info").gameObject.SetActive(mViewMode == ViewMode.Present);
			mSafeArea.Find("Object_PresentBox/Window_Present_Box/Object/Base/Text_Get_Info").gameObject.SetActive(mViewMode != ViewMode.Present);
			// Count_Present may be absent, so the lookup is null-conditional.
			mSafeArea.Find("Object_PresentBox/Window_Present_Box/Object/Base/Count_Present")?.gameObject.SetActive(mViewMode == ViewMode.Present);
			if(mViewMode == ViewMode.Present){
				mSafeArea.Find("Object_PresentBox/Header_Title_PresentBox_v/Title/Txt_Title").gameObject.GetComponent<TMP_Text>().text		= DSystemMessage.GetMessage(SysMesHeaderPresent);
			}else{
				mSafeArea.Find("Object_PresentBox/Header_Title_PresentBox_v/Title/Txt_Title").gameObject.GetComponent<TMP_Text>().text		= DSystemMessage.GetMessage(SysMesHeaderHistory);
			}

			mOnUpdate		= true;
		}

		/// <summary>
		/// Builds the received and rejected lists from the claim response for the dialog. Closing
		/// it moves to AfterDialog and requests a list rebuild.
		/// </summary>
		private void _OpenConfirmWindow(){
			CSound.PlaySE(CSnddef.SE_OK);

			JsonNode		jsonRecieved			= mNetworkResponse["received_present"];
			JsonNode		jsonRejected			= mNetworkResponse["rejected_present"];
			int				cntRecieved				= jsonRecieved.GetListCount();
			int				cntRejected				= jsonRejected.GetListCount();
			List<Present>	listRecieved			= new List<Present>(cntRecieved);
			List<Present>	listRejected			= new List<Present>(cntRejected);
			for(int i = 0 ; i < cntRecieved ; i++){
				listRecieved.Add(new Present(jsonRecieved[i],false));
			}
			for(int i = 0 ; i < cntRejected ; i++){
				listRejected.Add(new Present(jsonRejected[i],false));
			}
			mConfirmPresentGet.Open(()=>
				{
					mMode		= Mode.AfterDialog;
					mOnUpdate	= true;
				},
				listRecieved.ToArray(),
				listRejected.ToArray(),
				true);
		}

		private void _OnGuide(CButton btn){
			CGuideWindow.Create(GuideID,null);
			CSound.PlaySE(CSnddef.SE_OPEN);
		}

		/// <summary>
		/// Claims at most 100 gifts, oldest first. With 150 waiting, the 100 with the earliest take
		/// dates are sent.
		/// </summary>
		private void _OnTakeAll(CButton btn){
			if(mMode != Mode.Idle)					return;
			if(CNetworkRequest.isStatusConnecting)	return;
			CSound.PlaySE(CSnddef.SE_OPEN);

			mMode		= Mode.Networking;

			List<string>	listIds		= new List<string>();
			List<Present>	listSorted	= new List<Present>(mPresentBoxItems);
			listSorted.Sort((a,b)=>{return DateTime.Compare(a.mTakeDate,b.mTakeDate);});

			foreach(Present it in listSorted){
				listIds.Add(it.mPossessionID);
				if(100 <= listIds.Count)	break;
			}

			mNetworkResponse	= null;
			CNetworkRequest.ReqApiPresentReceive(listIds.ToArray());
		}

		/// <summary>
		/// The index was stored when the row's button was registered. It points into
		/// mPresentBoxItems as sorted at that time.
		/// </summary>
		private void _OnTakeUnit(CButton btn){
			if(mMode != Mode.Idle)					return;
			if(CNetworkRequest.isStatusConnecting)	return;
			CSound.PlaySE(CSnddef.SE_OPEN);

			int		index		= btn.GetParamInt();

			mMode				= Mode.Networking;

			mNetworkResponse	= null;
			CNetworkRequest.ReqApiPresentReceive(new string[]{mPresentBoxItems[index].mPossessionID});
		}

		/// <summary>
		/// True when the claim response contains any joined character, parameter increase or
		/// special skill increase.
		/// </summary>
		private bool _HasResult(){
			CharacterJoin.Parameter[]		joinedCharacterParam		= CharacterJoin.GetJoinedCharacterParams(mNetworkResponse);
			bool							existsParameterUp			= CharacterParameterUp.IsExist(mNetworkResponse);
			bool							existsSpecialSkillUp		= CharacterSpecialSkillUp.IsExist(mNetworkResponse);

			return	(
						(joinedCharacterParam.Length > 0)		||
						existsParameterUp						||
						existsSpecialSkillUp
					);
		}

		/// <summary>
		/// Only Item and Stone gifts open a detail window; other types do nothing.
		/// </summary>
		private void OnPresentDetail(Present present){
			switch(present.mType)
			{
				case Present.Type.Item:
					CSound.PlaySE(CSnddef.SE_OPEN);
					StartCoroutine(CItemDetailWindow.Open(DItemSetting.GetData(present.mItemID),mDialogNode.Find("SafeArea"),-1));
					break;
				case Present.Type.Stone:
					CSound.PlaySE(CSnddef.SE_OPEN);
					StartCoroutine(CItemDetailWindow.Open(DItemIllusionStone.GetData(present.mStoneID),mDialogNode.Find("SafeArea"),-1));
					break;
			}
		}
	}

}
