/*
 * Holds one fragment entry of a library list and compares it with another entry by a chosen sort
 * method. The result is a signed difference, which FragmentLibraryDataList reduces to its sign,
 * and the list writes Index back after sorting.
 */
using System;
using Galvarex.Game;


namespace Galvarex.Home
{
	public class FragmentLibraryData : IGalvarexSortable {
		public CFragments.CParameter mFragmentData;

		public DateTime mGot;
		public string mAlphabetical = "";

		public CLibraryBase.ContentState mState;
		public bool mIsNew;

		public int mIndex;
		public int Index {
			get { return mIndex; }
			set { mIndex = value; }
		}
		public int mRarity;

		public int Compare(CSortDialog.Method method, IGalvarexSortable other) {
			// The other entry is assumed to be a FragmentLibraryData too.
			FragmentLibraryData o = other as FragmentLibraryData;
			switch (method) {
				case CSortDialog.Method.Level:
					// For example, levels 5 and 3 give 2, and only its sign is used.
					return mFragmentData.m_Lv - o.mFragmentData.m_Lv;

				case CSortDialog.Method.Hp:
					return mFragmentData.m_Hp - o.mFragmentData.m_Hp;

				case CSortDialog.Method.PhysicalAttack:
					return mFragmentData.m_PhyAtk - o.mFragmentData.m_PhyAtk;

				case CSortDialog.Method.PhysicalDefence:
					return mFragmentData.m_PhyDef - o.mFragmentData.m_PhyDef;

				case CSortDialog.Method.SpecialAttack:
					return mFragmentData.m_SpeAtk - o.mFragmentData.m_SpeAtk;

				case CSortDialog.Method.SpecialDefence:
					return mFragmentData.m_SpeDef - o.mFragmentData.m_SpeDef;
				// HeroRank, Login and any unlisted method count as a tie, which leaves the
				// decision to the next sort condition.
				case CSortDialog.Method.HeroRank:
					return 0;
				case CSortDialog.Method.Login:
					return 0;
				case CSortDialog.Method.Rarity:
					return mRarity - o.mRarity;
				case CSortDialog.Method.Alphabetical:
					return string.Compare(mAlphabetical, o.mAlphabetical);
					
				case CSortDialog.Method.ID:
					return string.Compare(mFragmentData.m_Data.m_sBookID, o.mFragmentData.m_Data.m_sBookID);
			}
			return 0;
		}
	}
}
