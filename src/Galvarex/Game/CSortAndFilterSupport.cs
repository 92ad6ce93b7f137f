/*
 * Connects a screen's sort, sort-order and filter buttons to their dialogs and holds the current
 * sort method, order and filter flags. The constructor takes the button registry and a handler.
 * SetSortComponent and SetFilterComponent register the buttons, load the saved settings and show
 * them on the buttons. Button callbacks open the dialogs, and the dialog-close callbacks store the
 * new values and notify the handler only when something changed. SaveSettings writes the held
 * values back.
 */
using Galvarex.Home;
using Obdanor.Feature;
using System.Collections.Generic;
using UnityEngine;

namespace Galvarex.Game
{
    public class CSortAndFilterSupport
    {
        public CSortOrderButton mSortOrderButton;
        public CSortOrderButton.Order mOrder;

        public CButton mSortButton;
        public CSortDialog mSortDialog;
        public CSortDialog.Method mSortMode; 
        public CSortDialog.Usage mSortUsage; 

        public CFilterDialog mFilterDialog; 
        public CButton mFilterButton;
        public CFilterDialog.TYPE mFilterType;

        public COpusFilterDialog mOpusDialog; 
        public HashSet<string> mOpusFilter; 

        public CFriendFilter.FilterType mCharaType;
        public CFilterDialog.RarityFlag mRarity;
        public CFilterDialog. AttackCategoryFlag mAtkCat;
        public CFilterDialog.ParameterFlag mParams;
        public CFilterDialog.FragmentReleaseFlag mFragmentRelease;
        public CFilterDialog.FragmentTypeFlag mFragmentType;

        public CButtonCtr mButtonControl;

        /// <summary>
        /// May be null; every notification goes through ?. so no handler means no callback.
        /// </summary>
        private ISortAndFilterHandler mHandler;

        public CSortAndFilterSupport(CButtonCtr buttonControl, ISortAndFilterHandler handler)
        {
            mButtonControl = buttonControl;
            mHandler = handler;
        }

        //ソート関係の設定
        public void SetSortComponent(
            CSortDialog.Usage usage,//用途
            CSortDialog dialog, //絞り込みダイアログが重なったときのために引数で取る（Panel_ModalPaffenをかぶせてあるので）
            Transform sortButton,//ソート変更ボタン
            Transform orderButton//昇順・降順ボタン
        )
        {
            mSortUsage = usage;
            mSortDialog = dialog;
            // The order button is registered first and then given a CSortOrderButton component,
            // which tracks ascending or descending.
            var button = mButtonControl.AddButton("SortDialog/SortOrder", orderButton.gameObject, _OnSortOrderButton);
            mSortOrderButton = button.m_GameObj.AddComponent<CSortOrderButton>();
            mSortButton = mButtonControl.AddButton("SortDialog/SortButton", sortButton.gameObject, _OnSortButton);

            //前回のソート設定
            CUserSortMode.Load(mSortUsage, out mSortMode, out mOrder);

            // The button faces show the loaded settings before the user touches anything.
            CSortDialog.SetString(mSortButton, mSortMode);
            mSortOrderButton.Set(mOrder);
        }

        public void SetFilterComponent(
            CFilterDialog.TYPE type,
            CFilterDialog filterDialog,
            COpusFilterDialog opusDialog,
            Transform filterButton//絞り込みボタン
        )
        {
            mFilterType = type;
            mFilterDialog = filterDialog;
            mFilterButton = mButtonControl.AddButton("FilterDialog/FilterButton", filterButton.gameObject, _OnFilterButton);
            // The dialog is initialised with its type and the opus dialog before the saved filter
            // is loaded.
            mFilterDialog.Init(mFilterType, opusDialog);
            CUserFilterMode.Load( mFilterType, out mRarity, out mCharaType, 
                out mParams, out mAtkCat, out mOpusFilter, 
                out mFragmentRelease, out mFragmentType);
            CFilterDialog.SetButtonFace(
                mFilterButton,
                mRarity, mCharaType, 
                mParams, mAtkCat, mOpusFilter, 
                mFragmentRelease, mFragmentType);
        }

        /// <summary>
        /// The parameter filter is always stored as NONE rather than mParams. Sort usage and filter
        /// type must already be set by the two Set methods.
        /// </summary>
        public void SaveSettings()
        {
            CUserSortMode.Save(mSortUsage, mSortMode, mOrder);
            CUserFilterMode.Save(mFilterType,
                mRarity, mCharaType, 
                CFilterDialog.ParameterFlag.NONE, 
                mAtkCat, mOpusFilter, 
                mFragmentRelease, mFragmentType);
        }

        private void _OnSortButton(CButton btn)
        {
            CSound.PlaySE(CSnddef.SE_OK, false);
            mSortDialog.Open(mSortUsage, mSortMode, mSortButton, _OnEndSortDialog);
        }

        private void _OnSortOrderButton(CButton btn)
        {
            CSound.PlaySE(CSnddef.SE_SELECT, false);
            // Toggle flips the order and returns the new value, and the handler is told on every
            // press.
            mOrder = mSortOrderButton.Toggle();

            mHandler?.OnChangeSort(mSortMode, mOrder);
        }

        private void _OnFilterButton(CButton btn)
        {
            CSound.PlaySE(CSnddef.SE_OK, false);
            mFilterDialog.Open(
                mFilterButton,
                mRarity,
                mCharaType,
                mParams,
                mAtkCat,
                mOpusFilter,
                mFragmentRelease, mFragmentType,
                _OnEndFilterDilog);
        }

        private void _OnEndSortDialog(CSortDialog.Method sortMethod)
        {
            // Picking the method already in use closes the dialog without notifying.
            if (sortMethod == mSortMode)
            {
                return;
            }
            mSortMode = sortMethod;

            mHandler?.OnChangeSort(mSortMode, mOrder);
        }

        private void _OnEndFilterDilog(
            CFilterDialog.RarityFlag rarity, CFriendFilter.FilterType characterType, 
            CFilterDialog.ParameterFlag parameter, CFilterDialog.AttackCategoryFlag attack_category, 
            HashSet<string> opus_category,  
            CFilterDialog.FragmentReleaseFlag fragm_release, CFilterDialog.FragmentTypeFlag fragm_type)
        {
            // Every flag is compared, and the opus sets are compared by content with SetEquals,
            // which needs mOpusFilter to be non-null. If nothing changed, the handler is not
            // called.
            if(rarity == mRarity 
                && parameter == mParams 
                && characterType == mCharaType 
                && attack_category == mAtkCat 
                && fragm_release == mFragmentRelease 
                && fragm_type == mFragmentType
                && mOpusFilter.SetEquals(opus_category))
            {
                return;
            }

            mRarity = rarity;
            mCharaType = characterType;
            mParams = parameter;
            mAtkCat = attack_category;
            // Keeps the dialog's own set instance rather than a copy.
            mOpusFilter = opus_category;
            mFragmentRelease = fragm_release;
            mFragmentType = fragm_type;

            mHandler?.OnChangeFilter(mRarity, mCharaType, mParams, mAtkCat, mOpusFilter, mFragmentRelease, mFragmentType);
        }
    }
}
