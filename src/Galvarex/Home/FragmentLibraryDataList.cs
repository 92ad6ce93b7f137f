/*
 * Sorts fragment library entries with a fixed rule for disabled entries, then a chosen method,
 * then a second and a third condition that CSortDialog picks for that method. Sort stores the
 * method and direction before sorting, because Compare reads them, and renumbers each entry's
 * Index afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Galvarex.Game;

namespace Galvarex.Home
{
	public class FragmentLibraryDataList : List<FragmentLibraryData>, IComparer<IGalvarexSortable> {
		private CSortDialog.Method mSortMethod;
		private CSortOrderButton.Order mOrder;

		/// <summary>
		/// Disabled entries always go last, ignoring the order direction, except in ID sort. If
		/// both are disabled, the method decides between them. In None and Get modes the
		/// state difference decides before the method does.
		/// </summary>
		public int Compare(IGalvarexSortable a, IGalvarexSortable b) {
			// For example, with Ascend and Level sort, levels 5 and 3 give +1 and the first entry
			// goes after. With the other order the same pair gives -1.
			int order = mOrder == CSortOrderButton.Order.Ascend ? 1 : -1;

			FragmentLibraryData aa = a as FragmentLibraryData;
			FragmentLibraryData bb = b as FragmentLibraryData;

			int result = 0;

			if (aa.mState == CLibraryBase.ContentState.Disable && bb.mState != CLibraryBase.ContentState.Disable && mSortMethod != CSortDialog.Method.ID) {
				result = 1;
			} else if (bb.mState == CLibraryBase.ContentState.Disable && aa.mState != CLibraryBase.ContentState.Disable && mSortMethod != CSortDialog.Method.ID) {
				result = -1;
			} else if (mSortMethod == CSortDialog.Method.Unassign || mSortMethod == CSortDialog.Method.Get) {
				// In these two modes the lower state value comes first, whatever the direction.
				result = aa.mState - bb.mState;
			}

			if (result != 0) {
				return Math.Sign(result);
			}

			result = a.Compare(mSortMethod, b);
			if (result != 0) {
				return Math.Sign(result) * order;
			}

			// When the flag is set, an Experience tie-break always sorts descending and any other
			// always ascending, whatever the chosen order.
			bool is_a_million_quest;
			var cond2 = CSortDialog.Get2ndCondition(mSortMethod, out is_a_million_quest);

			result = a.Compare(cond2, b);
			if (result != 0) {
				int temp = order;
				if (is_a_million_quest) {
					if(cond2 == CSortDialog.Method.Experience) {
						temp = -1;
					} else {
						temp = 1;
					}
				}
				return Math.Sign(result) * temp;
			}

			var cond3 = CSortDialog.Get3rdCondition(mSortMethod, out is_a_million_quest);

			result = a.Compare(cond3, b);
			if (result != 0) {
				var temp = order;
				if (is_a_million_quest) {
					if (cond3 == CSortDialog.Method.Experience) {
						temp = -1;
					} else {
						temp = 1;
					}
				}
				return Math.Sign(result) * temp;
			}
			
			// List.Sort is not stable, so entries equal on all three conditions may end up in any
			// order.
			return 0;
		}

		public void Sort(CSortDialog.Method method, CSortOrderButton.Order order) {
			mSortMethod = method;
			mOrder = order;
			// This list is passed as its own comparer. IComparer is contravariant, so an
			// IComparer<IGalvarexSortable> serves as an IComparer<FragmentLibraryData>.
			Sort(this);

			// Index is rewritten to match each entry's new position.
			for (int i = 0; i < Count; ++i) {
				this[i].Index = i;
			}
		}
	}
}
