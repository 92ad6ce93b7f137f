/*
 * Holds character library entries and sorts them. Each CharacterLibraryData derives its rarity
 * rank, book ID and name sort key from its character or heroine parameters, and answers per-method
 * comparisons. CharacterLibraryDataList acts as its own comparer: it first applies a state rule
 * that depends on the method, then the primary method, then a second and third condition from
 * CSortDialog. After sorting, it rewrites each entry's Index to its new position.
 */
namespace Galvarex.Home
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.UI;
	using Obdanor;
	using Obdanor.Feature;
	using SelbeDex;
	using Galvarex;
	using Galvarex.Game;
	using Galvarex.MD;
	using TMPro;

	/// <summary>
	/// One entry in the character library, sortable through IGalvarexSortable.
	/// </summary>
	public class CharacterLibraryData : IGalvarexSortable
	{
		public string mAlphabetical = "";

		public CCharacters.CParameter		mCharacterData;
		public int							mIndex;
		public CLibraryBase.ContentState	mState;
		public bool							mIsNew;
		public int							mRarity;
		public string						mBookID;

		public int Index
		{
			get { return mIndex; }
			set { mIndex = value; }
		}

		public int Compare( CSortDialog.Method method, IGalvarexSortable other )
		{
			var a = other as CharacterLibraryData;

			switch( method)
			{
				// Level and rarity compare by subtraction: a level 10 entry against a level 30 one
				// gives -20. The stat methods return 0, and so does any method not listed, so
				// those comparisons fall through to the list's secondary conditions.
				case CSortDialog.Method.Level:                          return ( mCharacterData.m_Lv - a.mCharacterData.m_Lv);
				case CSortDialog.Method.Hp:                             return ( 0);
				case CSortDialog.Method.PhysicalAttack:                 return ( 0);
				case CSortDialog.Method.PhysicalDefence:                return ( 0);
				case CSortDialog.Method.SpecialAttack:                  return ( 0);
				case CSortDialog.Method.SpecialDefence:                 return ( 0);
				case CSortDialog.Method.Rarity:                         return ( mRarity - a.mRarity);
				case CSortDialog.Method.Alphabetical:                   return ( string.Compare( mAlphabetical, a.mAlphabetical));
				case CSortDialog.Method.ID:                             return ( string.Compare( mBookID, a.mBookID));
				// Compares the book date-time values directly through DateTime.Compare.
				case CSortDialog.Method.Get:                            return ( DateTime.Compare( mCharacterData.m_strBookDatetime, a.mCharacterData.m_strBookDatetime));
			}
			return ( 0);
		}

		public void SetRarity()
		{
			var rarityData = DCharacterRarity.GetData( mCharacterData.m_strRarityID);

			// A rarity ID with no data counts as rank 0.
			mRarity = ( rarityData != null) ? rarityData.GetRank() : 0;
		}

		public void SetBookID()
		{
			// An m_Heroine value of 0 means an ordinary character, which takes its book ID from
			// m_Data. Any other value takes it from the heroine data.
			if( mCharacterData.m_Heroine == 0)
				mBookID = mCharacterData.m_Data.m_sBookID;
			else
				mBookID = mCharacterData.m_HeroineData.m_sBookID;
		}

		public void SetAlphabetical()
		{
			int index = 0;

			// Only the first setting ID is used for the sort name.
			if( mCharacterData.m_Heroine == 0)
				mAlphabetical = DCharacterSetting.GetData( mCharacterData.m_Data.m_sCharaSetID[ index]).m_sNameSort;
			else
				mAlphabetical = DHeroineSetting.GetData( mCharacterData.m_HeroineData.m_sHeroineSetID[ index]).m_sNameSort;

			// The sort key is stored after conversion through CString.Han2Zen, so comparisons use
			// the converted text.
			mAlphabetical = CString.Han2Zen(mAlphabetical);
		}

		public bool IsPlayable()
		{
			if( mCharacterData == null)
				return ( false);

			// Heroine entries always count as playable. Other characters need the playable flag to
			// equal "YES" exactly.
			return ( mCharacterData.m_Heroine != 0 || mCharacterData.m_Data.m_sPlayableFlag == "YES");
		}
	}

	public class CharacterLibraryDataList : List<CharacterLibraryData>, IComparer<IGalvarexSortable>
	{
		private CSortDialog.Method				mSortMethod;
		private CSortOrderButton.Order			mOrder;

		public int Compare( IGalvarexSortable a, IGalvarexSortable b)
		{
			// Descend gives a multiplier of +1 and any other order gives -1. It applies to the
			// primary comparison and to tie-breaks that are not inverted.
			int direction = ( mOrder == CSortOrderButton.Order.Descend) ? +1 : -1;

			var aData = a as CharacterLibraryData;
			var bData = b as CharacterLibraryData;

			int result = 0;

			// Unless sorting by ID, a hidden entry always goes after a visible one, whatever the
			// order. For Alphabetical and Get, the enum values also place Disable (1) before
			// Enable (2) when neither entry is hidden.
			if( aData.mState == CLibraryBase.ContentState.Hide && bData.mState != CLibraryBase.ContentState.Hide && mSortMethod != CSortDialog.Method.ID)
				result = + 1;
			else if( bData.mState == CLibraryBase.ContentState.Hide && aData.mState != CLibraryBase.ContentState.Hide && mSortMethod != CSortDialog.Method.ID)
				result = - 1;
			else if( mSortMethod == CSortDialog.Method.Alphabetical || mSortMethod == CSortDialog.Method.Get)
				result = ( int) aData.mState - ( int) bData.mState;

			if( result != 0)
				return ( Math.Sign( result));

			// Each step returns the sign, so only -1, 0 or +1 ever reaches the sort.
			result = a.Compare( mSortMethod, b);

			if( result != 0)
				return ( Math.Sign( result) * direction);

			bool invertOrder;

			var secondary = CSortDialog.Get2ndCondition( mSortMethod, out invertOrder);
			result = a.Compare( secondary, b);

			if( result != 0)
			{
				int sortOrder = direction;

				// An inverted condition ignores the chosen order: Experience sorts with -1 and any
				// other method with +1.
				if( invertOrder == true)
				{
					if( secondary == CSortDialog.Method.Experience)
						sortOrder = - 1;
					else
						sortOrder = + 1;
				}

				return ( Math.Sign( result) * sortOrder);
			}

			var third = CSortDialog.Get3rdCondition( mSortMethod, out invertOrder);
			result = a.Compare( third, b);

			if( result != 0)
			{
				int sortOrder = direction;

				if( invertOrder == true)
				{
					if( third == CSortDialog.Method.Experience)
						sortOrder = - 1;
					else
						sortOrder = + 1;
				}

				return ( Math.Sign( result) * sortOrder);
			}

			return ( 0);
		}

		public void Sort( CSortDialog.Method method, CSortOrderButton.Order order)
		{
			mSortMethod		= method;
			mOrder			= order;

			// List.Sort is not stable, so entries that tie on all three conditions may end up in
			// any order.
			base.Sort( this);

			// Index is rewritten to match each entry's position after sorting.
			for( int cnt = 0; cnt < Count; cnt++)
				this[ cnt].Index = cnt;
		}
	};
}
