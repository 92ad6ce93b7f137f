/*
 * Runs the friend screen of the home menu as a Unity component over a loaded prefab. A static
 * handler fills the shared friend and request lists from the server's JSON, and the instance
 * builds tabs, type filters, sort controls, list rows and a search-by-ID view from them. Every
 * handler checks one state field, mSequence, and does nothing unless it is Idle. Dialogs move the
 * state to CommonDialog and coroutines move it to NetworkConnect; finished accept, deny and
 * dismiss calls set a result state that Update turns into a confirmation dialog before returning
 * to Idle. _UpdateList is the central redraw, choosing the scroll list or the search views by tab.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Galvarex;
using Galvarex.Game;
using Galvarex.Network;
using Galvarex.MD;
using SelbeDex;
using Obdanor.Feature;
using SelbeDex.Json;

namespace Galvarex.Home
{
	/// <summary>
	/// Its lists and search result are static, so they outlive any instance. Start reads mFriends
	/// and mRequests at once, so SetListResponse must have filled them before this component
	/// starts.
	/// </summary>
	public class CFriendList : CAssetBundleCollectorMonoBehaviour
	{
		#region ÂÆöÊï∞
		// „Éú„Çø„É≥
		const string	BackButtonKey				= "BackButton";
		/// <summary>
		/// Keys given to mButtonControl.AddButton; _OnTab and _OnButton switch on button.m_Key, so
		/// each key here must match the one used at registration.
		/// </summary>
		const string	TabFriendListKey			= "FriendListTab";
		const string	TabRequestListKey			= "RequestListTab";
		const string	TabFindKey					= "FindTab";
		const string	CopyIDToClipboardKey		= "CopyIDToClipboard";
		const string	SortDialogKey				= "SortDialog";
		const string	SortOrderKey				= "SortOrder";

		const string	FriendSortModeKey			= "FriendSortMode";
		const string	FriendSortOrderKey			= "FriendSortOrder";

		const string	FilterAllKey				= "FilterAll";
		const string	FilterBraveKey				= "FilterBrave";
		const string	FilterShooterKey			= "FilterShooter";
		const string	FilterPenetratorKey			= "FilterPenetrator";
		const string	FilterMysticKey				= "FilterMystic";
		const string	FilterStriderKey			= "FilterStrider";
		const string	FilterCrusherKey			= "FilterCrusher";
		const string	FilterTrickstarKey			= "FilterTrickStar";
		const string	FilterIgniteKey				= "FilterIgnite";
		const string	FilterExtendKey				= "FilterExtend";

		/// <summary>
		/// Keys for the cancel and submit buttons of the search result view, both dispatched
		/// through _OnButton.
		/// </summary>
		const string	RequestCancelKey			= "RequestCancel";
		const string	RequestSubmitKey			= "RequestSubmit";

		// „Ç∑„Çπ„ÉÜ„É†„É°„ÉÉ„Çª„Éº„Ç∏ÈÄÅ‰ø°Áõ¥Ââç„Éù„ÉÉ„Éó„É°„ÉÉ„Çª„Éº„Ç∏
		const string	SysMesDismissTitle			= "M0002_01";
		/// <summary>
		/// Dismiss flow messages: the OK/Cancel prompt, whose body is formatted with the user name,
		/// then the confirmation Update shows after a successful release call.
		/// </summary>
		const string	SysMesDismissBody			= "M0002_02";
		const string	SysMesDismissConfirm		= "M0002_03";

		/// <summary>
		/// Accept flow messages; both the body and the final confirmation are formatted with the
		/// user name.
		/// </summary>
		const string	SysMesAcceptTitle			= "M0002_04";
		const string	SysMesAcceptBody			= "M0002_05";
		const string	SysMesAcceptConfirm			= "M0002_06";

		/// <summary>
		/// Deny flow messages; the body is used as is, and only the confirmation is formatted with
		/// the user name.
		/// </summary>
		const string	SysMesDenialTitle			= "M0002_07";
		const string	SysMesDenialBody			= "M0002_08";
		const string	SysMesDenialConfirm			= "M0002_09";

		/// <summary>
		/// Shown instead of the accept prompt when the local friend count has already reached the
		/// player's maximum.
		/// </summary>
		const string	SysMesAcceptLimitOver		= "M0002_10";

		/// <summary>
		/// Checked with CGuideWindow.IsFirstBoot in Start and opened again on demand by _OnGuide.
		/// </summary>
		const string	GuideID						= "guide_friend";
		#endregion

		#region Enum
		/// <summary>
		/// Sub-state of the copy-complete popup: Idle waits for a timeout or a touch, and Out waits
		/// for the closing animation to end.
		/// </summary>
		enum NotifyClipboardMode
		{
			Idle,
			Out,
		}
		/// <summary>
		/// Screen-wide input gate. Any value other than Idle blocks every handler. Accept, Denial
		/// and Dismiss are set only by the coroutines once their request finishes, and Update
		/// consumes them.
		/// </summary>
		enum Sequence
		{
			Idle,
			ConfirmCopyClipboard,
			SortDialog,
			CommonDialog,
			NetworkConnect,
			Accept,
			Dismiss,
			Denial,
		}
		/// <summary>
		/// Values double as indices into mTabGroup, which is sized Find + 1 = 3 so that each mode
		/// has one tab slot.
		/// </summary>
		enum ViewMode
		{
			Friends,
			Requests,
			Find,
		}
		#endregion

		#region Static Fields
		/// <summary>„Éï„É¨„É≥„Éâ‰∏ÄË¶ß</summary>
		static FriendDataList						mFriends;
		/// <summary>„Éï„É¨„É≥„ÉâÁî≥Ë´ã‰∏ÄË¶ß</summary>
		static FriendDataList						mRequests;
		#endregion

		#region Fields
		/// <summary>Ë°®Á§∫‰∏≠„ÅÆ‰∏ÄË¶ß</summary>
		FriendDataList								mFilteredList;

		/// <summary>‰∏¶„Å≥È†ÜÁ®Æ</summary>
		CSortDialog.Method							mSortMode					= CSortDialog.GetDefault(CSortDialog.Usage.FriendList);
		/// <summary>ÊòáÈôçÈ†Ü</summary>
		CSortOrderButton.Order						mOrder						= CSortOrderButton.Order.Descend;
		/// <summary>Á®ÆÂà•„Éï„Ç£„É´„Çø</summary>
		CFriendFilter								mFilter						= new CFriendFilter();

		/// <summary>ÁèæÂú®Ë°®Á§∫ÊÉÖÂ†±ÁØÑÂõ≤</summary>
		ViewMode									mViewMode;

		// 2D„ÇÆ„Éü„ÉÉ„ÇØ
		/// <summary>„ÉÄ„Ç§„Ç¢„É≠„Ç∞„Éô„Éº„Çπ</summary>
		[SerializeField] RectTransform				mCanvasDialog				= null;
		/// <summary>ÈÄöÂ∏∏„Éô„Éº„Çπ</summary>
		RectTransform								mCanvasBase;

		// „Ç§„É≥„Ç¨„Éº„ÉÜ„Ç£„É≥„Ç∞
		/// <summary>„Éú„Çø„É≥ÁÆ°ÁêÜ</summary>
		CButtonCtr									mButtonControl;
		/// <summary>„Çø„ÉñÁæ§</summary>
		CButton[]									mTabGroup					= new CButton[(int)ViewMode.Find + 1];
		/// <summary>Á®ÆÂà•ÂàÜÈ°ûÁæ§</summary>
		CButton[]									mFilterGroup				= new CButton[10];
		/// <summary>‰∏¶„Å≥È†ÜÂ§âÊõ¥</summary>
		CButton										mSortButton;

		/// <summary>Ê§úÁ¥¢ÁîªÈù¢</summary>
		RectTransform								mSearchView;
		/// <summary>„Éï„É¨„É≥„Éâ„É™„Çπ„ÉàÁîªÈù¢</summary>
		RectTransform								mScrollView;
		/// <summary>Ê§úÁ¥¢ÁµêÊûúÁîªÈù¢</summary>
		RectTransform								mResultView;
		/// <summary>‰∏¶„Å≥È†ÜÈÅ∏Êäû„ÉÄ„Ç§„Ç¢„É≠„Ç∞</summary>
		CSortDialog									mSortDialog;
		/// <summary>ÊòáÈôçÈ†Ü„Éú„Çø„É≥</summary>
		CSortOrderButton							mSortOrderButton;

		/// <summary>„É™„Çπ„Éà„ÅÆ„É´„Éº„ÉàÂèÇÁÖß</summary>
		RectTransform								mListRoot;

		/// <summary>
		/// Starts Idle, so Update begins calling _SetupResources from the first frame.
		/// </summary>
		Sequence									mSequence					= Sequence.Idle;
		/// <summary>
		/// Position in mFilteredList of the entry being accepted, denied or dismissed; Update reads
		/// it after the request to put the user name in the confirmation.
		/// </summary>
		int											mRequestIndex;
		#endregion

		// „Ç∑„Çπ„ÉÜ„É†„É°„ÉÉ„Çª„Éº„Ç∏
		private		const	string					SysMesInvalidID					= "M0002_11";
		private		const	string					SysMesSameMyID					= "M0002_13";
		/// <summary>
		/// Passed to CInputFieldTmpCtr in _SetupInputField together with the validator and change
		/// handler.
		/// </summary>
		private		const	string					SysMesRequestUserID				= "M0002_17";
		public		const	string					SysMesAlreadyFriend				= "M0002_12";
		public		const	string					SysMesNoRoomMine				= "M0002_14";
		public		const	string					SysMesNoRoomOpponent			= "M0002_15";
		public		const	string					SysMesRequestConfirm			= "M0002_16";

		/// <summary>
		/// Seconds, measured with Time.time, after which the copy-complete popup starts closing
		/// even if the user has not touched the screen.
		/// </summary>
		private		const	float					ForceKillTime					= 3.0f;

		#region Static Methods
		/// <summary>
		/// „É™„Çπ„Éà„É¨„Çπ„Éù„É≥„Çπ„Éè„É≥„Éâ„É™„É≥„Ç∞
		/// </summary>
		public static void SetListResponse(JsonNode json)
		{
			// Both lists are replaced with empty ones before parsing, so a response that lacks
			// either key leaves that list empty rather than keeping old entries.
			mFriends = new FriendDataList();
			mRequests = new FriendDataList();

			if (json.KeyIsValid("friends"))
			{
				JsonNode friends = json["friends"];
				for (int i = 0; i < friends.Count; i++)
				{
					CFriendData newData = CFriendData.Create(friends[i]);
					// Entries that CFriendData.Create returns null for are skipped, so a list can
					// hold fewer items than its JSON array.
					if (newData != null)
					{
						mFriends.Add(newData);
					}
				}
			}
			if (json.KeyIsValid("requests"))
			{
				JsonNode requests = json["requests"];
				for (int i = 0; i < requests.Count; i++)
				{
					CFriendData newData = CFriendData.Create(requests[i]);
					if (newData != null)
					{
						mRequests.Add(newData);
					}
				}
			}

			// Auto Update-------------------------
			CHome.m_BadgeFriend = mRequests.Count;
			// The side-menu badge shows the number of parsed requests; for example, six request
			// entries of which one fails to parse give a badge of 5.
			CHome.UpdateSideMenuBadge();
			//-------------------------Auto Update
		}

		/// <summary>
		/// „Éï„É¨„É≥„ÉâÁî≥Ë´ã„É¨„Çπ„Éù„É≥„Çπ„Éè„É≥„Éâ„É™„É≥„Ç∞
		/// </summary>
		public static void SetRequestResponse(JsonNode json)
		{
		}
		#endregion

		#region Methods
		/// <summary>
		/// Âà•„É¢„Éº„Éâ
		/// </summary>
		public static IEnumerator WaitNetworkRequest(CHomeMode.CParamater p)
		{
			// Waits for any request already in flight before sending the list request, then waits
			// again so the caller resumes only after this request has stopped connecting.
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			// „Éï„É¨„É≥„Éâ‰∏ÄË¶ß
			CNetworkRequest.ReqApiFriendList();
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
		}

		/// <summary>
		/// Per-frame driver of mSequence. CommonDialog and NetworkConnect have no case here; they
		/// wait for a dialog callback or a coroutine to change the state. mButtonControl.Update
		/// runs every frame whatever the state.
		/// </summary>
		private void Update()
		{
			switch (mSequence)
			{
			// While Idle, finishes the setup of at most one list row per frame.
			case Sequence.Idle:
				// Ê¨°„ÅÆ„Ç®„Éá„Ç£„Çø„É¨„Çπ„Éù„É≥„Çπ„Åæ„Åß„ÅÆ„ÇÆ„É£„ÉÉ„ÉÅ
				_SetupResources();
				break;
			case Sequence.ConfirmCopyClipboard:
				_UpdateConfiemCopyClipboard();
				break;
			case Sequence.SortDialog:
				_UpdateSortDialog();
				break;
			case Sequence.Accept:
				// Entered the frame after _Accept finishes. On success it opens a confirmation and
				// moves to CommonDialog so this branch does not run again; on a network error it
				// goes straight back to Idle.
				if (!CNetworkRequest.isStatusError)
				{
					mSequence = Sequence.CommonDialog;
					new CDialog(CDialog.EType.OK, CDialog.ETitle.Confirmation, DSystemMessage.Format(SysMesAcceptConfirm, new object[] { mFilteredList[mRequestIndex].mUserName }), delegate (CDialog dlg)
					{
						// Any selected button other than -1 ends the flow; a -1 result leaves the
						// state at CommonDialog.
						if (dlg.m_SelectBtn != -1)
						{
							// _PrepareList checks the row count against the current list sizes
							// again, and the friend count label is refreshed before the redraw.
							_PrepareList();
							_UpdateFriendCount();
							_UpdateList();
							mSequence = Sequence.Idle;
						}
					}, "", "");
				}
				else
				{
					mSequence = Sequence.Idle;
				}

				break;
			case Sequence.Denial:
				if (!CNetworkRequest.isStatusError)
				{
					mSequence = Sequence.CommonDialog;
					new CDialog(CDialog.EType.OK, CDialog.ETitle.Confirmation, DSystemMessage.Format(SysMesDenialConfirm, new object[] { mFilteredList[mRequestIndex].mUserName }), delegate (CDialog dlg)
					{
						if (dlg.m_SelectBtn != -1)
						{
							_UpdateList();
							mSequence = Sequence.Idle;
						}
					}, "", "");
				}
				else
				{
					mSequence = Sequence.Idle;
				}
				break;
			case Sequence.Dismiss:
				if (!CNetworkRequest.isStatusError)
				{
					mSequence = Sequence.CommonDialog;
					// Unlike the accept and deny confirmations, this message is not formatted with
					// a user name.
					new CDialog(CDialog.EType.OK, CDialog.ETitle.Confirmation, DSystemMessage.GetMessage(SysMesDismissConfirm), delegate (CDialog dlg)
					{
						if (dlg.m_SelectBtn != -1)
						{
							_UpdateFriendCount();
							_UpdateList();
							mSequence = Sequence.Idle;
						}
					}, "", "");
				}
				else
				{
					mSequence = Sequence.Idle;
				}

				break;
			}

			mButtonControl.Update();
		}

		/// <summary>
		/// ÈñãÂßã
		/// </summary>
		void Start()
		{
			// The whole screen is found by paths under this canvas, so every Find below depends on
			// the prefab's hierarchy and names.
			mCanvasBase = GameObject.Find("Canvas_Base").transform as RectTransform;

			CCanvasOrder.SetPriority(mCanvasDialog, CCanvasOrder.EPriority.Dialog);

			// „ÅÀ„ÅÆ„ÅÜ„Åø„Åù„Éº„Åô
			CResource.LoadPrefab("Object_Friend_List.prefab", "Object_Friend_List", mCanvasBase.Find("SafeArea"), SelbeDex.UtDefine.EAssetBundleType.UI_Support);
			mSearchView			= mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Window_Friend_Search")			as RectTransform;
			mResultView			= mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Window_Friend_Search_Result")	as RectTransform;
			mScrollView			= mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Scroll View")					as RectTransform;
			// Its first three children are reserved (placeholders and a row template); data rows
			// start at child index 3.
			mListRoot			= mScrollView.Find("Viewport/Content")															as RectTransform;

			// Pads the player's short ID with zeros to ten digits, so 1234567 shows as 0001234567;
			// the copy button writes the same string.
			mSearchView.Find("Base/Player_ID/Num_Id").gameObject.GetComponent<TMP_Text>().text = string.Format("{0:0000000000}", CGameWork.m_PlayerData.m_PlayerShortID);

			var backButton = mCanvasBase.Find("SafeArea/Object_Friend_List/Btn_Menu");
			if(backButton)
			{
				backButton.gameObject.SetActive(false);
			}

			// --- Auto Update : Start ------------------
			_UpdateFriendCount();
			// --- Auto Update : End ------------------

			// „Ç§„É≥„Ç¨„Éº„ÉÜ„Ç£„É≥„Ç∞
			mButtonControl	= new CButtonCtr();
			// Must be initialised before any AddButton call below, since every button of the
			// screen is registered with it.
			mButtonControl.Initialize(mCanvasBase);

			// Êàª„Çã
			Transform backButtonTransform = mCanvasBase.Find("SafeArea/Object_Friend_List/Btn_Back_Horizontal");
			CButton backButtonButton = mButtonControl.AddButton(BackButtonKey, backButtonTransform.gameObject, _OnBack);
			// The Android back key calls the same handler, passing a null button.
			backButtonButton?.SetAndroidBackKey(() => _OnBack(null));

			// GuideÔºà‰ª£Êõøiconjob_301Ôºâ
			Transform guideButton = mCanvasBase.Find("SafeArea/Object_Friend_List/Title_Friend/Panel_Name/Text (TMP)/Btn_Guide");
			if (guideButton != null)	// Btn_ButtonBG„ÅåÂ≠òÂú®„Åô„ÇãÂ†¥Âêà„ÅÆ„ÅøÁôªÈå≤
			{
				mButtonControl.AddButton("Guide", guideButton.gameObject, _OnGuide);
			}

			// „Éï„Ç£„É´„Ç¢„Çí‰Ωú„Çä„Åæ„Åô
			mTabGroup[(int)ViewMode.Friends] = mButtonControl.AddButton(TabFriendListKey	, mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Tab_List_Category/Btn_Friend_List").gameObject	, _OnTab);
			mTabGroup[(int)ViewMode.Friends].SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
			mTabGroup[(int)ViewMode.Requests] = mButtonControl.AddButton(TabRequestListKey	, mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Tab_List_Category/Btn_Request_List").gameObject	, _OnTab);
			mTabGroup[(int)ViewMode.Requests].SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
			mTabGroup[(int)ViewMode.Find] = mButtonControl.AddButton(TabFindKey				, mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Tab_List_Category/Btn_Search_List").gameObject	, _OnTab);
			mTabGroup[(int)ViewMode.Find].SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);

			// „Éï„Ç£„É´„Ç¢‰Ωú„Çä„Åæ„Åô
			mFilterGroup[0] = mButtonControl.AddButton(FilterAllKey, mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Btn_Type/Type_All").gameObject, _OnFilter);
			mFilterGroup[0].SetParamInt((int)CFriendFilter.FilterType.All);
			mFilterGroup[1] = mButtonControl.AddButton(FilterAllKey, mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Btn_Type/Type_Braver").gameObject, _OnFilter);
			mFilterGroup[1].SetParamInt((int)CFriendFilter.FilterType.Brave);
			mFilterGroup[2] = mButtonControl.AddButton(FilterAllKey, mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Btn_Type/Type_Shooter").gameObject, _OnFilter);
			mFilterGroup[2].SetParamInt((int)CFriendFilter.FilterType.Shooter);
			mFilterGroup[3] = mButtonControl.AddButton(FilterAllKey, mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Btn_Type/Type_Penetrator").gameObject, _OnFilter);
			mFilterGroup[3].SetParamInt((int)CFriendFilter.FilterType.Penetrator);
			mFilterGroup[4] = mButtonControl.AddButton(FilterAllKey, mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Btn_Type/Type_Mystic").gameObject, _OnFilter);
			mFilterGroup[4].SetParamInt((int)CFriendFilter.FilterType.Mystic);
			mFilterGroup[5] = mButtonControl.AddButton(FilterAllKey, mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Btn_Type/Type_Strider").gameObject, _OnFilter);
			mFilterGroup[5].SetParamInt((int)CFriendFilter.FilterType.Strider);
			mFilterGroup[6] = mButtonControl.AddButton(FilterAllKey, mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Btn_Type/Type_Crusher").gameObject, _OnFilter);
			mFilterGroup[6].SetParamInt((int)CFriendFilter.FilterType.Crusher);
			mFilterGroup[7] = mButtonControl.AddButton(FilterAllKey, mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Btn_Type/Type_Trickster").gameObject, _OnFilter);
			mFilterGroup[7].SetParamInt((int)CFriendFilter.FilterType.Trickstar);
			mFilterGroup[8] = mButtonControl.AddButton(FilterAllKey, mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Btn_Type/Type_Ignite").gameObject, _OnFilter);
			mFilterGroup[8].SetParamInt((int)CFriendFilter.FilterType.Ignite);
			mFilterGroup[9] = mButtonControl.AddButton(FilterAllKey, mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Btn_Type/Type_Ex").gameObject, _OnFilter);
			mFilterGroup[9].SetParamInt((int)CFriendFilter.FilterType.Extend);

			foreach (var f in mFilterGroup)
			{
				f.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);
			}
			// The screen starts with the All filter set.
			mFilter.SetFlag(CFriendFilter.FilterType.All);

			// „ÇØ„É™„ÉÉ„Éó„Éú„Éº„ÉâÁõ¥Êé•„Ç≥„Éî„Éº
			Transform tf = mSearchView.Find("Base/Player_ID/Btn_Id_Copy");
			mButtonControl.AddButton(CopyIDToClipboardKey, tf.gameObject, _OnButton);

			// Áî≥Ë´ãÂèñ„ÇäÊ∂à„Åó„Éú„Çø„É≥
			tf = mResultView.Find("Base/Btn_Cansel");
			mButtonControl.AddButton(RequestCancelKey, tf.gameObject, _OnButton);

			// Áî≥Ë´ãÈÄÅ‰ø°
			tf = mResultView.Find("Base/Btn_Application");
			mButtonControl.AddButton(RequestSubmitKey, tf.gameObject, _OnButton);


			// Ë©≥Á¥∞
			// ‰∏¶„Å≥È†Ü
			CUserSortMode.Load(CSortDialog.Usage.FriendList, out mSortMode, out mOrder);

			tf = mCanvasBase.Find("SafeArea/Object_Friend_List/Content_Btn_List/Btn_Sort");
			mSortButton = mButtonControl.AddButton(SortDialogKey, tf.gameObject, _OnButton);

			// „ÉÄ„Ç§„Ç¢„É≠„Ç∞
			Transform dialogTransform = mCanvasBase.Find("SafeArea/Object_Friend_List/Window_Dialog_Sort");
			// The sort dialog component is added to the prefab's dialog object, which is then
			// moved under the dialog canvas.
			mSortDialog = dialogTransform.gameObject.AddComponent<CSortDialog>();

			CSortDialog.SetString(mSortButton, mSortMode);
			mSortDialog.gameObject.transform.SetParent(mCanvasDialog.Find("SafeArea"));

			// ÈôçÈ†Ü
			tf = mCanvasBase.Find("SafeArea/Object_Friend_List/Content_Btn_List/Btn_Large_to_Small");
			mButtonControl.AddButton(SortOrderKey, tf.gameObject, _OnButton);
			// The toggle component is attached to the same object as the SortOrder button and
			// starts at the loaded order.
			mSortOrderButton = tf.gameObject.AddComponent<CSortOrderButton>();
			mSortOrderButton.Set(mOrder);

			// Moved under the dialog canvas; _OnCopyIDToClipboard later finds the window at this
			// new path.
			mCanvasBase.Find("SafeArea/Object_Friend_List/Window_Dialog_Copy_Complete").SetParent(mCanvasDialog.Find("SafeArea"));

			// ÊñáÂ≠óÂàóÂÖ•ÂäõÊ¨Ñ
			_SetupInputField();

			// „É™„Çπ„Éà‰ΩúÊàê
			_PrepareList();

			// _PrepareList runs first so that enough rows exist for the larger of the two lists.
			_UpdateList();

			if (CGuideWindow.IsFirstBoot(GuideID))
			{
				CGuideWindow.Create(GuideID);
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			// Saves the sort settings restored in Start.
			CUserSortMode.Save(CSortDialog.Usage.FriendList, mSortMode, mOrder);

			// Clears the static search result so that the Find tab of a later instance opens on
			// the input view instead of an old result.
			mSearchResultData = null;
		}

		/// <summary>
		/// Scans data rows from child 3 and sets up resources for the first row that has data but
		/// is not yet set up, then stops, spreading the work over frames. For example, twenty new
		/// rows are all set up after twenty Idle frames; after that the loop finds nothing to do.
		/// </summary>
		void _SetupResources()
		{
			for (int i = 3; i < mListRoot.childCount; i++)
			{
				CFriendUI ui = mListRoot.GetChild(i).gameObject.GetComponent<CFriendUI>();
				if (ui)
				{
					if (ui.mData != null)
					{
						if (!ui.mSetupAlready)
						{
							ui.SetupResources();

							ui.ShowSortInformation(mSortMode);

							break;	// 1„Éï„É¨„Éº„É†Á∑öÂΩ¢Áô∫Ë¶ã
						}
					}
				}
			}
		}

		void _OnBack(CButton button)
		{
			if (mSequence != Sequence.Idle)
			{
				return ;
			}

			// Ignored unless Idle; otherwise plays the back sound and returns to the home scene
			// through CHomeTop.SceneSetting(0).
			CSound.PlaySE(10001);
			CHomeTop.SceneSetting(0);	// „Éõ„Éº„É†ÁîªÈù¢
		}

		void _OnGuide(CButton button)
		{
			// ÁîªÈù¢Âá∫ÁèæÊôÇ„Å´ÊúÄÂàù„ÅÆ‰∏ÄÂ∫¶„Å†„ÅëÂÅöÂèãÁ∑®ÊàêÊ°àÂÜÖ„ÅåÁ´ã„Å°‰∏ä„Åå„Çã„ÄÇ
			if (mSequence != Sequence.Idle)
			{
				return;
			}
			CGuideWindow.Create(GuideID);
			CSound.PlaySE(10000);
		}

		void _OnButton(CButton button)
		{
			if (mSequence != Sequence.Idle)
			{
				return ;
			}

			switch (button.m_Key)
			{
			case CopyIDToClipboardKey:
				{
					// Copies the same ten-digit padded ID that Start shows in the search view.
					GUIUtility.systemCopyBuffer = string.Format("{0:0000000000}", CGameWork.m_PlayerData.m_PlayerShortID);
					_OnCopyIDToClipboard();
				}
				break;
			case SortDialogKey:
				{
					_OnSortDialog();
				}
				break;
			case SortOrderKey:
				{
					CSound.PlaySE(10000);
					// Toggle flips the button and returns the new order, which the redraw then
					// applies.
					mOrder = mSortOrderButton.Toggle();
					_UpdateList();
				}
				break;
			case RequestCancelKey:
				{
					_OnCancelRequest();
				}
				break;
			case RequestSubmitKey:
				{
					_OnSubmitRequest();
				}
				break;
			}
		}

		void _OnTab(CButton button)
		{
			if (mSequence != Sequence.Idle)
			{
				return;
			}

			switch (button.m_Key)
			{
			case TabFriendListKey:
				// Only mViewMode changes here; all view visibility changes happen in _UpdateList.
				mViewMode = ViewMode.Friends;
				break;
			case TabRequestListKey:
				mViewMode = ViewMode.Requests;
				break;
			case TabFindKey:
				mViewMode = ViewMode.Find;
				break;
			}
			_UpdateList();
			CSound.PlaySE(10002);
		}

		void _OnFilter(CButton button)
		{
			if (mSequence != Sequence.Idle)
			{
				return;
			}

			// Replaces the filter with the button's single type, so only one type is active at a
			// time and _UpdateTypes lights only the matching button.
			mFilter.Value = (CFriendFilter.FilterType)(button.GetParamInt());

			_UpdateList();
			CSound.PlaySE(10002);
		}

		// data swipe callback------------------------------
		void _OnDismiss(int index)
		{
			if (mSequence != Sequence.Idle)
			{
				return ;
			}

			CSound.PlaySE(10000);
			
			// The state becomes CommonDialog before the prompt opens, so other input is blocked.
			// The row index is kept for Update's confirmation message; button 0 confirms and
			// button 1 cancels back to Idle.
			mSequence = Sequence.CommonDialog;
			mRequestIndex = index;
			new CDialog(CDialog.EType.OkCancel, DSystemMessage.GetMessage(SysMesDismissTitle), DSystemMessage.Format(SysMesDismissBody, new object[] { mFilteredList[index].mUserName }), delegate(CDialog dlg) {
				if (dlg.m_SelectBtn == 0)
				{
					mSequence = Sequence.NetworkConnect;

					// „Éï„É¨„É≥„ÉâËß£Èô§
					long uid = long.Parse(mFilteredList[index].mUserID);
					StartCoroutine(_Dismiss(uid));
				}
				else if (dlg.m_SelectBtn == 1)
				{
					mSequence = Sequence.Idle;
				}
			}, "", "");
		}
		/// <summary>
		/// Blocks taps while it runs, waits out any request in flight, sends the release, waits for
		/// it to finish, then unblocks taps and sets Dismiss so Update can check isStatusError.
		/// </summary>
		IEnumerator _Dismiss(long uid)
		{
			CBtnTapNg.Set(true);

			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			// „Éï„É¨„É≥„ÉâËß£Èô§
			CNetworkRequest.ReqApiFriendRelease(uid);
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

			CBtnTapNg.Set(false);
			mSequence = Sequence.Dismiss;
		}

		void _OnAccept(int index)
		{
			if (mSequence != Sequence.Idle)
			{
				return ;
			}

			CSound.PlaySE(10000);

			mSequence = Sequence.CommonDialog;
			mRequestIndex = index;
			// Checked against the local friend count before any prompt: with 50 friends and a
			// maximum of 50, the limit message is shown and no request is sent.
			if (mFriends.Count >= CGameWork.m_PlayerData.m_FriendMax)
			{
				new CDialog(CDialog.EType.OK, CDialog.ETitle.Confirmation, DSystemMessage.GetMessage(SysMesAcceptLimitOver), delegate (CDialog dlg)
				{
					if (dlg.m_SelectBtn != -1)
					{
						mSequence = Sequence.Idle;
					}
				}, "", "");
			}
			else
			{
				new CDialog(CDialog.EType.OkCancel, DSystemMessage.GetMessage(SysMesAcceptTitle), DSystemMessage.Format(SysMesAcceptBody, new object[] { mFilteredList[index].mUserName }), delegate (CDialog dlg) {
					if (dlg.m_SelectBtn == 0)
					{
						mSequence = Sequence.NetworkConnect;

						// Âèó„Åë‰ªò„Åë
						long uid = long.Parse(mFilteredList[index].mUserID);
						StartCoroutine(_Accept(uid));
					}
					else if (dlg.m_SelectBtn == 1)
					{
						mSequence = Sequence.Idle;
					}
				}, "", "");
			}
		}
		/// <summary>
		/// Same wait, send and wait pattern as _Dismiss, ending in the Accept state.
		/// </summary>
		IEnumerator _Accept(long uid)
		{
			CBtnTapNg.Set(true);

			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			// Âèó„Åë‰ªò„Åë
			CNetworkRequest.ReqApiFriendAccept(uid);
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

			CBtnTapNg.Set(false);
			mSequence = Sequence.Accept;
		}

		void _OnDenial(int index)
		{
			if (mSequence != Sequence.Idle)
			{
				return ;
			}

			CSound.PlaySE(10000);

			mSequence = Sequence.CommonDialog;
			mRequestIndex = index;
			// The prompt body is not formatted with the user name; button 0 sends the rejection
			// and button 1 returns to Idle.
			new CDialog(CDialog.EType.OkCancel, DSystemMessage.GetMessage(SysMesDenialTitle), DSystemMessage.GetMessage(SysMesDenialBody), delegate (CDialog dlg) {
				if (dlg.m_SelectBtn == 0)
				{
					mSequence = Sequence.NetworkConnect;

					// Êãí‰Ωì
					long uid = long.Parse(mFilteredList[index].mUserID);
					StartCoroutine(_Denial(uid));
				}
				else if (dlg.m_SelectBtn == 1)
				{
					mSequence = Sequence.Idle;
				}
			}, "", "");
		}
		/// <summary>
		/// Same pattern as _Dismiss, ending in the Denial state for Update.
		/// </summary>
		IEnumerator _Denial(long uid)
		{
			CBtnTapNg.Set(true);

			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			// Êãí‰Ωì
			CNetworkRequest.ReqApiFriendReject(uid);
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

			CBtnTapNg.Set(false);
			mSequence = Sequence.Denial;
		}

		void _OnSupportSettings(int index)
		{
			if (mSequence != Sequence.Idle)
			{
				return ;
			}

			CSound.PlaySE(10000);

			// Opens the support settings confirmation with the settings of the tapped row.
			CHomeSupportSet.SceneSettingConfirmationFriend(200, mFilteredList[index].mSupportSettings);
		}
		void _OnSupportSettingsFindResult(int index)
		{
			if (mSequence != Sequence.Idle)
			{
				return;
			}

			CSound.PlaySE(10000);

			// The result view holds a single row, so the index is ignored and the stored search
			// result is used.
			CHomeSupportSet.SceneSettingConfirmationFriend(200, mSearchResultData.mSupportSettings);
		}

		void _OnCharacterDetail(int index)
		{
			if (mSequence != Sequence.Idle)
			{
				return ;
			}

			CSound.PlaySE(10004);

			CCharacterDetail.SetCharacter(mFilteredList[index].mCharacterParam, false);
			// The first callback hides both canvases while the detail sub-mode is open, and the
			// last one shows them again.
			CHomeMode.AddSubMode(CHomeMode.EMode.CharacterDetail, () => {
				mCanvasDialog.gameObject.SetActive(false);
				mCanvasBase.gameObject.SetActive(false);
			}, null, () => {
				mCanvasDialog.gameObject.SetActive(true);
				mCanvasBase.gameObject.SetActive(true);
			});
		}
		void _OnFragmentDetail(int index)
		{
			if (mSequence != Sequence.Idle)
			{
				return ;
			}

			CSound.PlaySE(10004);

			CFragmentDetail.SetFragment(mFilteredList[index].mFragmentParam);
			CHomeMode.AddSubMode(CHomeMode.EMode.FragmentDetail, () => {
				mCanvasDialog.gameObject.SetActive(false);
				mCanvasBase.gameObject.SetActive(false);
			}, null, () => {
				mCanvasDialog.gameObject.SetActive(true);
				mCanvasBase.gameObject.SetActive(true);
			});
		}

		void _UpdateFriendCount()
		{
			// Shows the friend count against the maximum, for example 12/50.
			mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Count_Friend/Num_Count_Friend").gameObject.GetComponent<TMP_Text>().text = string.Format("{0}/{1}", mFriends.Count, CGameWork.m_PlayerData.m_FriendMax);
		}

		void _UpdateTabs()
		{
			// Êú™Ëøî‰∫ã„Éê„ÉÉ„Ç∏
			Transform badge = mTabGroup[(int)ViewMode.Requests].m_GameObj.transform.Find("Badge");
			if(badge)
			{
				if (mRequests.Count > 0)
				{
					badge.gameObject.SetActive(true);
					// Counts above 99 show as 99+, so 120 requests read 99+; a count of zero hides
					// the badge.
					string number = mRequests.Count > 99 ? "99+" : string.Format("{0}", mRequests.Count);
					string numberNo;
					badge.Find("Text").GetComponent<TMP_Text>().text = numberNo = number;
				}
				else
				{
					badge.gameObject.SetActive(false);
				}
			}

			// ON/OFF
			for (int i = 0; i <= (int)ViewMode.Find; i++)
			{
				// Only the tab whose index equals mViewMode is switched on.
				if (i == (int)mViewMode)
				{
					mTabGroup[i].SetSwitch(true);
				}
				else
				{
					mTabGroup[i].SetSwitch(false);
				}
			}
		}

		void _UpdateTypes()
		{
			foreach (var p in mFilterGroup)
			{
				CFriendFilter.FilterType t = (CFriendFilter.FilterType)(p.GetParamInt());
				// Lights the one filter button whose type equals the current filter value.
				p.SetSwitch((mFilter.Value == t) ? true : false);
			}
		}

		// „Çø„ÉñÂàá„ÇäÂèñ„ÇäÊôÇ„Å¶„Çì
		void _UpdateList()
		{
			// Tab and filter highlights are refreshed first, whichever view follows.
			_UpdateTabs();
			_UpdateTypes();

			switch (mViewMode)
			{
			case ViewMode.Friends:
			case ViewMode.Requests:
				{
					// Á¢∫ÂÆö„É¢„Éº„Éâ„ÅÆÊôÇ
					mFilteredList = _GetFilteredList();

					mScrollView.gameObject.SetActive(true);
					mSearchView.gameObject.SetActive(false);
					mResultView.gameObject.SetActive(false);

					if (mFilteredList.Count == 0)
					{
						_SetupEmpty();
					}
					else
					{
						_SetupList();
					}

					// A y of 1 scrolls the list back to the top after each rebuild.
					mScrollView.gameObject.GetComponent<ScrollRect>().normalizedPosition = new Vector2(0.0f, 1.0f);
				}
				break;
			case ViewMode.Find:
				{
					mScrollView.gameObject.SetActive(false);
					// Find shows the ID input when no search result is held and the result view
					// otherwise.
					mSearchView.gameObject.SetActive(mSearchResultData == null);
					mResultView.gameObject.SetActive(mSearchResultData != null);

					if (mSearchResultData != null)
					{
						// The shared support type index is set from the filter before the result
						// row is built, as GetFilteredList does for the list tabs.
						CFriendData.mCurrentSupportType = CFriendFilter.ToIndex(mFilter.Value);

						_SetupResult();
					}
				}
				break;
			}
		}

		/// <summary>
		/// „Éï„É¨„É≥„Éâ‰∏ÄË¶ß„Åæ„Åü„ÅØÁî≥Ë´ã‰∏ÄË¶ß„ÅÆ„Éï„Ç£„É´„ÇøÊ∏à„Éê„Éº„Ç∏„Éß„É≥„Çí‰Ωú„Çä„Åæ„Åô„ÉºÔºÅ
		/// </summary>
		FriendDataList _GetFilteredList()
		{
			switch (mViewMode)
			{
			case ViewMode.Friends:
				return GetFilteredList(mFriends, mFilter);
			case ViewMode.Requests:
				return GetFilteredList(mRequests, mFilter);
			}
			// Any mode other than Friends and Requests yields an empty list.
			return new FriendDataList();
		}

		public static FriendDataList GetFilteredList(FriendDataList origin, CFriendFilter filterMask)
		{
			// SupportType‰øÆÊ≠£‰∏°Á´Ø„Åì„Çå
			CFriendData.mCurrentSupportType = CFriendFilter.ToIndex(filterMask.Value);

			// Sets the static CFriendData.mCurrentSupportType from the filter, then returns a new
			// list with every entry of origin in the same order. Sorting the returned list
			// therefore leaves the static lists untouched.
			FriendDataList newList = new FriendDataList();

			foreach (var item in origin)
			{
				newList.Add(item);
			}

			return newList;
		}

		void _SetupEmpty()
		{
			// Shows only the placeholder named for the current tab and hides every other child,
			// data rows included.
			for (int i = 0; i < mListRoot.childCount; i++)
			{
				Transform t = mListRoot.GetChild(i);
				if (t.name == "List_No_Friend" && mViewMode == ViewMode.Friends)
				{
					t.gameObject.SetActive(true);
					continue;
				}
				else if (t.name == "List_No_Request" && mViewMode == ViewMode.Requests)
				{
					t.gameObject.SetActive(true);
					continue;
				}
				t.gameObject.SetActive(false);
			}
		}

		void _PrepareList()
		{
			// Êï∞„ÅåË∂≥„Çä„Å™„ÅÑ„Åã„ÇÇ
			int max = System.Math.Max(mFriends.Count, mRequests.Count);
			if (mListRoot.childCount < max + 3)
			{
				int need = max + 3 - mListRoot.childCount;
				for (int i = 0; i < need; i++)
				{
					Instantiate(mListRoot.GetChild(2).gameObject, mListRoot);
				}
			}
		}

		/// <summary>
		/// „É™„Çπ„Éà„ÅÆÂÄ§Êõ¥Êñ∞
		/// </summary>
		void _SetupList()
		{
			// Sorts the copy made by GetFilteredList in place with the current method and order.
			mFilteredList.Sort(mSortMode, mOrder);

			mListRoot.GetChild(0).gameObject.SetActive(false);
			mListRoot.GetChild(1).gameObject.SetActive(false);
			// Hides the three reserved children, including the template that _PrepareList clones.
			mListRoot.GetChild(2).gameObject.SetActive(false);

			// Child i shows entry i - 3, and children past the end of the list are hidden. The row
			// component is added on first use, and the second Initialize argument is true only for
			// children 3 to 5, the first three entries.
			for (int i = 3; i < mListRoot.childCount; i++)
			{
				Transform t = mListRoot.GetChild(i);

				CFriendUI ui = t.gameObject.GetComponent<CFriendUI>();
				if (!ui)
				{
					ui = t.gameObject.AddComponent<CFriendUI>();
				}

				if ((i - 3) >= mFilteredList.Count)
				{
					ui.gameObject.SetActive(false);
				}
				else
				{
					ui.gameObject.SetActive(true);
					ui.Initialize(this, (i < (3 + 3)), (i - 3), mFilteredList[i - 3], mSortMode, (mViewMode == ViewMode.Friends ? CFriendUI.UIType.Friend : CFriendUI.UIType.Request), false);
					// Row callbacks receive the row's index into mFilteredList, which the dismiss,
					// accept and deny handlers use.
					ui.SetupButtonCallback(mButtonControl, null, _OnSupportSettings, _OnCharacterDetail, _OnFragmentDetail, null, _OnDismiss, _OnAccept, _OnDenial);
				}
			}
		}
		#endregion

		public static void SetSearchResponse(JsonNode json)
		{
			// Cleared first, so a response without player, or one that Create rejects, leaves
			// null; _Search treats null as an unknown ID.
			mSearchResultData = null;
			if (json.KeyIsValid("player"))
			{
				mSearchResultData = CFriendData.Create(json["player"]);
			}
		}

		#region CopyIDToClipboard
		/// <summary>ÈñãÂßãÊôÇÈñì</summary>
		float						mBeginTimeNotifyClipboard;
		/// <summary>„Ç≥„Éî„ÉºÂÆå‰∫Ü„ÉÄ„Ç§„Ç¢„É≠„Ç∞</summary>
		Transform					mDialogConfirm;
		/// <summary>„Ç¢„Éã„É°„Éº„Ç∑„Éß„É≥</summary>
		CAnimation					mAnimationNotifyClipboard;
		/// <summary>ÂÖ•Âäõ„ÅÆÊ§úÈñ≤„ÄÇ„Åì„Åì„ÅÆÂ†¥Âêà„ÅÆÊ¥ªÁî®</summary>
		CInput						mInput;
		/// <summary>„É¢„Éº„Éâ</summary>
		NotifyClipboardMode			mMode;

		void _OnCopyIDToClipboard()
		{
			// The window and its in/out animation are looked up only on first use and reused
			// afterwards.
			if(!mDialogConfirm)
			{
				mDialogConfirm = mCanvasDialog.Find("SafeArea/Window_Dialog_Copy_Complete");
				mAnimationNotifyClipboard = new CAnimation(mDialogConfirm.gameObject.GetComponent<Animator>());
				mAnimationNotifyClipboard.SetInOut("com_window_dialog_act_in", "com_window_dialog_act_out");
			}

			// Ë°®Á§∫
			mDialogConfirm.gameObject.SetActive(true);
			// ÈñãÂßãÊôÇÈñì
			mBeginTimeNotifyClipboard = Time.time;
			// „Ç¢„Éã„É°„Éº„Ç∑„Éß„É≥„Çπ„Çø„Éº„Éà
			mAnimationNotifyClipboard.PlayIn();

			// „Éá„Éï„Ç©„É´„Éà„É¢„Éº„Éâ
			mMode = NotifyClipboardMode.Idle;
			// Ê§úÈñ≤„Ç§„É≥„Çπ„Çø„É≥„ÇπÁîüÊàê
			mInput = new CInput();
			// „Ç∑„Éº„Ç±„É≥„ÇπÊõ¥Êñ∞
			mSequence = Sequence.ConfirmCopyClipboard;

			CSound.PlaySE(10000);
		}
		void _UpdateConfiemCopyClipboard()
		{
			switch (mMode)
			{
			case NotifyClipboardMode.Idle:
				// Starts closing after more than three seconds or on a new touch; a popup opened
				// at 10.0 s closes on the first frame after 13.0 s. The input checker is dropped
				// once closing begins.
				if (((Time.time - mBeginTimeNotifyClipboard) > ForceKillTime) || mInput.IsTouchStart())
				{
					// „Éà„Ç¶„É¨„Ç§„Ç¢„Ç¶„Éà

					mAnimationNotifyClipboard.PlayOut();
					// „Éà„Ç¶„É¨„Ç§„Ç¢„Ç¶„Éà‰∏≠„É¢„Éº„Éâ
					mMode = NotifyClipboardMode.Out;
					// ÂÖ•ÂäõÊ§úÈñ≤ÁÑ°ÂäπÂåñ
					mInput = null;
				}
				break;
			case NotifyClipboardMode.Out:
				// Once the out animation stops, the window is hidden and input is released.
				if (!mAnimationNotifyClipboard.IsPlaying())
				{
					mDialogConfirm.gameObject.SetActive(false);
					// „Ç∑„Éº„Ç±„É≥„ÇπÊõ¥Êñ∞
					mSequence = Sequence.Idle;
				}
				break;
			}
		}
		#endregion

		#region Sort
		private void _OnSortDialog()
		{
			CSound.PlaySE(10004);

			// The dialog gets the current method and the sort button, and calls _OnEndSortDialog
			// with the method chosen.
			mSortDialog.Open(CSortDialog.Usage.FriendList, mSortMode, mSortButton, _OnEndSortDialog);
			execSortDialog = true;
		}

		void _UpdateSortDialog()
		{
			// In the SortDialog state, returns to Idle once execSortDialog is false.
			if (!execSortDialog)
			{
				mSequence = Sequence.Idle;
			}
		}

		bool execSortDialog;
		void _OnEndSortDialog(CSortDialog.Method method)
		{
			// The list is redrawn only when the method actually changes.
			if (mSortMode != method)
			{
				mSortMode = method;

				_UpdateList();
			}
		}
		#endregion


		#region Search Input
		// ÂÖ•ÂäõÊ¨Ñ„ÅÆË®≠ÂÆöÇíƒê“ª
		void _SetupInputField()
		{
			Transform tmpField = mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Window_Friend_Search/Base/Input_Field");
			mInputGuide = tmpField.Find("Text_Default").gameObject;
			// The search button starts disabled; _OnInputFieldChanged enables it once the text
			// forms a valid ID.
			mInputField = tmpField.GetComponent<TMP_InputField>();

			Transform searchButtonTransform = mCanvasBase.Find("SafeArea/Object_Friend_List/Friend_List/Base/Window_Friend_Search/Base/Btn_Search");
			mSearchButton = mButtonControl.AddButton("search", searchButtonTransform.gameObject, _OnSearch);
			mSearchButton.Interactable(false);

			// The controller runs _OnInputValidate on each typed character and
			// _OnInputFieldChanged on each change of the text.
			mInputFieldTmpCtr = new CInputFieldTmpCtr(	mInputField																			// ÂØæË±°„ÅÆInputFieldTmpro
														, DSystemMessage.GetMessage(SysMesRequestUserID)									// ÊúÄÁµÇÂÖ•Âäõ„ÉÅ„Çß„ÉÉ„ÇØÊôÇ„ÅÆ„É°„ÉÉ„Çª„Éº„Ç∏Ôºànull„ÅÆÂ†¥Âêà„ÅØ„É¶„Éº„Ç∂ÂÖ•ÂäõÊ¨Ñ„ÅåÁ©∫ÁôΩ„ÅÆÂ†¥Âêà„ÅØ„É°„ÉÉ„Çª„Éº„Ç∏Âá∫„Åï„Å™„ÅÑÔºâ
														, _OnInputValidate																	// „Éê„É™„Éá„Éº„Éà„ÉÅ„Çß„ÉÉ„ÇØÊôÇ„ÅÆÂèñ„ÇäÊâ±„ÅÑÔºànull„ÅÆÂ†¥Âêà„ÅØÂÖ•ÂäõÊ§úË®º„Åó„Å™„ÅÑÔºâ
														, _OnInputFieldChanged																// ÊñáÂ≠óÂàóÂ§âÊõ¥(null„ÅÆÂ†¥Âêà„ÅØÂ§âÊõ¥„ÉÅ„Çß„ÉÉ„ÇØ„Åó„Å™„ÅÑ)
														, null																				// ‰∏çÊ≠£„Å™ÊñáÂ≠óÂàóÂÖ•ÂäõÊôÇ„ÅÆÂá¶ÁêÜÔºànull„ÅÆÂ†¥Âêà„ÅØ‰Ωï„ÇÇÂá¶ÁêÜ„Åó„Å™„ÅÑÔºâ
														);
			// "\n"„ÇíË®±ÂèØ„Åó„Å™„ÅÑ„Çà
			mInputFieldTmpCtr.SetNewLineNg(true);

			// ÂÖ•Âäõ‰∏≠„Å´Ë°®Á§∫„ÇíÂ§â„Åà„Åü„ÅÑ„ÇÑ„Å§ÔºàÁä∂ÊÖã‰øùÊåÅÁî®ÔºâÂàùÊúüÂåñ
			mInputField.text = "";
			// ÈÅ∏ÊäûÊôÇ
			mInputField.onSelect.AddListener(a => _OnSelect());
			// ÈÅ∏Êäû‰∏≠Ëß£Èô§ÊôÇÁÇ∫„Åæ„Åï
			mInputField.onDeselect.AddListener(a => _OnDeselect());
		}

		// ÊåáÂÆöID„Åß„Éó„É¨„Ç§„É§„ÉºÊ§úÁ¥¢Ëä•
		void _SetupResult()
		{
			// With no result held, switches back to the ID input view.
			if (mSearchResultData == null)
			{
				mSearchView.gameObject.SetActive(true);
				mResultView.gameObject.SetActive(false);
				return;
			}

			mSearchView.gameObject.SetActive(false);
			mResultView.gameObject.SetActive(true);

			GameObject listPlayer = mResultView.Find("Base/Application_Player/List_Support_Friend").gameObject;
			CFriendUI ui = listPlayer.GetComponent<CFriendUI>();
			if (!ui)
			{
				ui = listPlayer.AddComponent<CFriendUI>();
			}
			// The single result row uses index 0, the Level sort information and the Find type;
			// only the support settings callback is set.
			ui.Initialize(this, true, 0, mSearchResultData, CSortDialog.Method.Level, CFriendUI.UIType.Find, false);
			ui.SetupButtonCallback(mButtonControl, null, _OnSupportSettingsFindResult, null, null, null, null, null, null);	// Favorite, SupportSettings, CharacterDetail, FragmentDetail, TeamSet, Dismiss, Accept, Denial
		}

		// ÂÖ•ÂäõÊ¨Ñ

		/// <summary>Ê§úÁ¥¢ÁµêÊûú</summary>
		static CFriendData			mSearchResultData;

		/// <summary>„Éô„Éº„Çπ„ÅÆInputField</summary>
		TMP_InputField				mInputField;
		/// <summary>Ê§úÁ¥¢„Éú„Çø„É≥</summary>
		CButton						mSearchButton;
		/// <summary>ÈÅ∏ÊäûÊôÇÈùûË°®Á§∫„Å´„Åô„ÇãÊ°àÂÜÖ</summary>
		GameObject					mInputGuide;

		CInputFieldTmpCtr			mInputFieldTmpCtr;

		private char _OnInputValidate(string str, int idx, char c1, char c2)
		{
			// „Éê„É™„Éá„Éº„Éà 0~9
			if (c1 > '9' || c1 < '0')
			{
				c1 = '\0';
			}


			return c1;
		}

		string _OnInputFieldChanged(string input)
		{
			// Normalizes to form C, enables the search button only for a valid short ID, and
			// returns the normalized text to the controller.
			input = input.Normalize(System.Text.NormalizationForm.FormC);

			mSearchButton.Interactable(_IsValidShortID(input));

			return input;
		}

		void _OnSelect()
		{
			mInputGuide.SetActive(false);
		}

		void _OnDeselect()
		{
			mInputGuide.SetActive(mInputField.text.Length == 0);
		}

		void _OnSearch(CButton btn)
		{
			if (mSequence != Sequence.Idle)
			{
				return ;
			}

			string t = mInputField.text;
			// Any previous result is cleared before branching, so both paths start from an empty
			// result.
			mSearchResultData = null;

			// Ëá™ÂàÜ„Åå„Éï„É¨„É≥„Éâ„Å´„Å™„Çã„É©„Ç§„É≥„ÅÆÊ§úÁ¥¢„ÇíÊúâÂäπÂåñ
			if (CGameWork.m_PlayerData.m_PlayerShortID == long.Parse(mInputField.text))
			{
				_SetupResult();
				new CDialog(CDialog.EType.OK, CDialog.ETitle.Error, DSystemMessage.GetMessage(SysMesSameMyID), null, "", "");
			}
			else 
			{
				// Otherwise the screen is locked until _Search sets the state back to Idle.
				mSequence = Sequence.NetworkConnect;

				long uid = long.Parse(mInputField.text);
				StartCoroutine(_Search(uid));
			}

			CSound.PlaySE(10000);
		}
		IEnumerator _Search(long uid)
		{
			CBtnTapNg.Set(true);

			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			// Ê§úÁ¥¢
			CNetworkRequest.ReqApiFriendSearch(uid);
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

			CBtnTapNg.Set(false);
			// A null result after the request, as left by SetSearchResponse, shows the invalid-ID
			// error.
			if(mSearchResultData == null)
			{
				// „Éó„É¨„Ç§„É§„ÉºID„ÅåÂ≠òÂú®„Åó„Å™„ÅÑ
				new CDialog(CDialog.EType.OK, CDialog.ETitle.Error, DSystemMessage.GetMessage(SysMesInvalidID), null, "", "");
			}
			// Shows the result view or the input view, depending on whether a result arrived, then
			// unlocks the screen.
			_SetupResult();
			mSequence = Sequence.Idle;
		}

		void _OnCancelRequest(bool needse = true)
		{
			// Callers pass false after a submit so that no cancel sound plays.
			if(needse)
			{
				CSound.PlaySE(10001);
			}

			mSearchResultData = null;
			// Clearing the result makes _SetupResult switch back to the ID input view.
			_SetupResult();	// Êàª„Çã
		}

		void _OnSubmitRequest()
		{
			if (mSequence != Sequence.Idle)
			{
				return ;
			}

			CSound.PlaySE(10000);

			mSequence = Sequence.NetworkConnect;

			// Sends the request to the user ID of the search result currently held.
			long uid = long.Parse(mSearchResultData.mUserID);
			StartCoroutine(_Submit(uid));
		}
		IEnumerator _Submit(long uid)
		{
			CBtnTapNg.Set(true);

			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);
			// „Éï„É¨„É≥„ÉâÁî≥Ë´ã
			CNetworkRequest.ReqApiFriendRequest(uid);
			yield return new WaitWhile(() => CNetworkRequest.isStatusConnecting);

			CBtnTapNg.Set(false);
			// On success, shows a confirmation with the user name and clears the result when the
			// dialog closes; on error, clears it at once. Both paths end in Idle.
			if (!CNetworkRequest.isStatusError)
			{
				mSequence = Sequence.CommonDialog;
				new CDialog(CDialog.EType.OK, CDialog.ETitle.Confirmation, DSystemMessage.Format(SysMesRequestConfirm, new object[] { mSearchResultData.mUserName }), delegate (CDialog dlg)
				{
					if (dlg.m_SelectBtn != -1)
					{
						_OnCancelRequest(false);
					}
					mSequence = Sequence.Idle;
				}, "", "");
			}
			else
			{
				_OnCancelRequest(false);
				mSequence = Sequence.Idle;
			}
		}

		/// <summary>
		/// shortID„ÉÅ„Çß„ÉÉ„ÇØ
		/// </summary>
		/// <returns>nintendoAccount„Å®shortID„Å®„ÇíÈñì„Å°„Åå„Åà„Åü„Çâfalse</returns>
		bool _IsValidShortID(string id)
		{
			// Form KC maps full-width digits to ASCII before the checks. The text must then be
			// exactly ten characters that long.TryParse accepts: 0001234567 passes, and the
			// nine-character 123456789 fails.
			id = id.Normalize(System.Text.NormalizationForm.FormKC);

			// Â≠òÂú®„ÉÅ„Çß„ÉÉ„ÇØ
			if (id.Length != 10)
			{
				return false;
			}

			long primitiveID;

			if (!long.TryParse(id, out primitiveID))
			{
				return false;
			}

			return true;
		}
		#endregion
	}
}
