/*
 * Base for the library screens. BaseInit registers the back, sort-order, sort, filter and
 * book-purchase buttons with the parent's button control, attaches sort and filter dialog
 * components and moves them under the dialog canvas SafeArea, then shows the panel for the chosen
 * mode. Presses are routed by key through _OnButton, and sort and filter results come back through
 * the virtual _OnEndSortDialog and _OnEndFilterDilog hooks, which are empty here. mParent must be
 * set before BaseInit, since every registration goes through its mButtonControl and mCanvasDialog.
 */
namespace Galvarex.Home
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using Galvarex.Game;
	using Galvarex.MD;
	using Obdanor.Feature;
	using SelbeDex;

	public class CLibraryBase : MonoBehaviour
	{
		private const string BackButtonKey      = "Library.BackButton";
		private const string SortOrderKey       = "Library.SortOrder";
		private const string SortDialogKey      = "Library.SortDialog";
		private const string FilterDialogKey    = "Library.FilterDialog";
		private const string BookBuyKey         = "Library.BookBuy";

		private const string SysMesWarningHeader = "M0004_01";
		private const string SysMesWarningBody = "M0004_02";

		/// <summary>
		/// The entry comparer in the character list uses the numeric order Hide, Disable, Enable,
		/// so reordering these members changes how entries sort.
		/// </summary>
		public enum ContentState
		{
			Hide,       // 表示しない
			Disable,    // 非アクティブ
			Enable,     // アクティブ
		}

		public CLibrary                        mParent;

		/// <summary>
		/// Starts as Descend, is shown on the order button in BaseInit, and is replaced by the
		/// button's new state on each toggle.
		/// </summary>
		protected CSortOrderButton.Order                                mOrder = CSortOrderButton.Order.Descend;
		protected CSortOrderButton                                      mSortOrderButton;
		protected CButton                                               mSortButton;
		protected CSortDialog                                           mSortDialog;
		protected CSortDialog.Method                                    mSortMode;
		protected CSortDialog.Usage                                     mSortUsage;
		protected CFilterDialog                                         mFilterDialog;
		protected CFilterDialog.TYPE                                    mFilterType;
		protected COpusFilterDialog                                     mOpusDialog;
		protected HashSet<string>                                       mOpusFilter;
		protected CButton                                               mFilterButton;
		protected CFriendFilter.FilterType                              mCharaType;
		protected CFilterDialog.RarityFlag                              mRarity;
		protected CFilterDialog.AttackCategoryFlag                      mAtkCat;
		protected CFilterDialog.FragmentTypeFlag                        mFragmentTypeFlag;
		protected CLibrary.Mode                                         mMode;

		/// <summary>
		/// When set, this replaces the default back handling in _OnBack.
		/// </summary>
		protected System.Action mOnBackButton;
		protected int mDetailIndex;
		protected CButton mBookBuyButton;


		protected virtual void OnDestroy()
		{
		}

		protected void BaseInit(CLibrary.Mode mode)
		{
			mMode = mode;

			//	戻るボタン
			Transform ob = transform.Find("Btn_Back_Horizontal");
			// AddButton may return null, so the Android back key is only bound when a button comes
			// back; it calls _OnBack with a null button, which _OnBack never reads.
			mParent.mButtonControl.AddButton(BackButtonKey, ob.gameObject, _OnBack)?.SetAndroidBackKey(() => { _OnBack(null); });

			//	並び順ボタン
			ob = transform.Find("Content_Btn_Header/Btn_Large_to_Small");
			mParent.mButtonControl.AddButton(SortOrderKey, ob.gameObject, _OnButton);
			// The order button component is added at runtime and immediately given mOrder, so the
			// shown order matches the field from the start.
			mSortOrderButton = ob.gameObject.AddComponent<CSortOrderButton>();
			mSortOrderButton.Set(mOrder);

			//	並び替えボタン
			ob = transform.Find("Content_Btn_Header/Btn_Sort");
			mSortButton = mParent.mButtonControl.AddButton(SortDialogKey, ob.gameObject, _OnButton);

			//	並び替えダイアログ
			ob = transform.Find("Window_Dialog_Sort");
			mSortDialog = ob.gameObject.AddComponent<CSortDialog>();
			// The sort button and the current mSortMode go to CSortDialog.SetString before any
			// dialog is opened.
			CSortDialog.SetString(mSortButton, mSortMode);
			// Reparenting after AddComponent moves the dialog out of this screen's hierarchy into
			// the shared dialog canvas, and the dialog keeps its component there.
			mSortDialog.transform.SetParent(mParent.mCanvasDialog.Find("SafeArea" ));

			//	絵柄フィルタダイアログ
			ob = transform.Find("Window_Dialog_Appearance_Title");
			mOpusDialog = ob.gameObject.AddComponent<COpusFilterDialog>();

			//	絞り込みボタン
			ob = transform.Find("Content_Btn_Header/Btn_Filter");
			mFilterButton = mParent.mButtonControl.AddButton(FilterDialogKey, ob.gameObject, _OnButton);

			//	絞り込みダイアログ
			ob = transform.Find("Window_Dialog_Filter");
			mFilterDialog = ob.gameObject.AddComponent<CFilterDialog>();
			// The filter dialog is handed the opus dialog created just above, so that component
			// must be added before this call.
			mFilterDialog.Init(mFilterType, mOpusDialog);
			mFilterDialog.transform.SetParent(mParent.mCanvasDialog.Find("SafeArea"));
			mOpusDialog.transform.SetParent(mParent.mCanvasDialog.Find("SafeArea"));

			//	BOOK購入ボタン
			ob = transform.Find("Content_Btn_Header/Btn_Store");
			mBookBuyButton = mParent.mButtonControl.AddButton(BookBuyKey, ob.gameObject, _OnButton);

			//	ライブラリーをアクティブに
			switch( mode)
			{
				case CLibrary.Mode.Character:
					ob = transform.Find("Library_Character");
					ob.gameObject.SetActive(true);
					break;
				case CLibrary.Mode.Fragment:
					ob = transform.Find("Library_Fragment");
					ob.gameObject.SetActive(true);
					break;
				case CLibrary.Mode.Product:
					ob = transform.Find("Library_TitleList");
					ob.gameObject.SetActive(true);
					mSortButton.m_GameObj.SetActive( false);
					mFilterButton.m_GameObj.SetActive( false);
					break;
				case CLibrary.Mode.Story:
					ob = transform.Find("Library_Story");
					ob.gameObject.SetActive(true);
					mSortOrderButton.gameObject.SetActive( false);
					mSortButton.m_GameObj.SetActive( false);
					mFilterButton.m_GameObj.SetActive( false);
					break;
				default:
					break;
			}
		}

		protected void SetPossession(int current, int whole)
		{
		}

		public bool IsEnd()
		{
			return false;
		}

		private void _OnBack(CButton button)
		{
			// Without an assigned handler, this plays a sound effect and calls
			// CHomeTop.SceneSetting(0).
			if (mOnBackButton != null)
			{
				mOnBackButton();
			}
			else
			{
				CSound.PlaySE(10001);
				CHomeTop.SceneSetting(0);
			}
		}

		private void _OnButton(CButton button)
		{
			var key = button.m_Key;
			// Keys are compared as strings, and they match the constants each button was
			// registered with in BaseInit.
			if (key == SortDialogKey)           _OnSortDialog();
			else if (key == SortOrderKey)
			{
				CSound.PlaySE(10000);
				mOrder = mSortOrderButton.Toggle();
				// The current method is saved, then mSortMode is set to Unassign, and the saved
				// method is passed to _OnEndSortDialog. The hook therefore receives the previous
				// method while the field no longer holds it.
				var method = mSortMode;
				mSortMode = CSortDialog.Method.Unassign;
				_OnEndSortDialog(method);
			}
			else if (key == FilterDialogKey)    _OnFilterDialog();
			else if( key == BookBuyKey)         UnityEngine.Application.OpenURL( button.GetParamString());
		}

		private void _OnSortDialog()
		{
			CSound.PlaySE(10004);
			mSortDialog.Open(mSortUsage, mSortMode, mSortButton, _OnEndSortDialog);
		}

		/// <summary>
		/// Called both when the sort dialog closes and when the order is toggled. The base version
		/// does nothing.
		/// </summary>
		public virtual void _OnEndSortDialog(CSortDialog.Method sortMethod)
		{
		}

		private void _OnFilterDialog()
		{
			CSound.PlaySE(10004);
			// The parameter and fragment-release filters are always passed as NONE. The other
			// filters come from the fields that the derived screens keep.
			mFilterDialog.Open( mFilterButton, mRarity, mCharaType, CFilterDialog.ParameterFlag.NONE, mAtkCat, mOpusFilter, CFilterDialog.FragmentReleaseFlag.NONE, mFragmentTypeFlag, _OnEndFilterDilog);
		}

		/// <summary>
		/// Receives the filter dialog's chosen values. The base version ignores them.
		/// </summary>
		public virtual void _OnEndFilterDilog(
			CFilterDialog.RarityFlag rarity, 
			CFriendFilter.FilterType characterType, 
			CFilterDialog.ParameterFlag parameter, 
			CFilterDialog.AttackCategoryFlag attack_category,
			HashSet<string> opus_category,
			CFilterDialog.FragmentReleaseFlag fragmRelease,
			CFilterDialog.FragmentTypeFlag fragmType)
		{
		}


		/// <summary>
		/// Opens an OK dialog built from the two system message keys, with no callback.
		/// </summary>
		protected void OnDisableWindow()
		{
			// ウィンドウが消えたタイミングでシステムメッセージを表示
			new CDialog(CDialog.EType.OK, DSystemMessage.GetMessage(SysMesWarningHeader), DSystemMessage.GetMessage(SysMesWarningBody), null);
		}

		protected void SetOrderButton(bool sw)
		{
			mSortOrderButton.gameObject.SetActive(sw);
		}

		/// <summary>
		/// A null or empty string hides the purchase button. Any other value shows it and stores
		/// the string as the URL that _OnButton opens.
		/// </summary>
		protected void SetBookBuyButton(string str)
		{
			if(string.IsNullOrEmpty(str))
			{
				mBookBuyButton.m_GameObj.SetActive( false);
			}
			else
			{
				mBookBuyButton.m_GameObj.SetActive( true);
				mBookBuyButton.SetParamString( str);
			}
		}
	}
}
