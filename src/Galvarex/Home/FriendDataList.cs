/*
 * Sorts a list of friend records by a chosen method and order, then writes each record's position
 * into mIndex. Ties on the main method fall through to the second and third conditions supplied by
 * CSortDialog.
 */
using System;
using System.Collections.Generic;
using Galvarex.Game;

namespace Galvarex.Home
{
	public class FriendDataList : List<CFriendData>, IComparer<IGalvarexSortable>
	{
		/// <summary>
		/// num is the direction: 1 for ascending and -1 for descending. In support mode, higher
		/// mAdmin comes first, then friends come before non-friends, and both rules ignore the
		/// direction.
		/// </summary>
		public int Compare(IGalvarexSortable a, IGalvarexSortable b)
		{
			int num = (this.mOrder == CSortOrderButton.Order.Ascend) ? 1 : -1;
			CFriendData cfriendData = (CFriendData)a;
			CFriendData cfriendData2 = (CFriendData)b;
			if (this.mIsSupportMode)
			{
				if (cfriendData.mAdmin != cfriendData2.mAdmin)
				{
					return cfriendData2.mAdmin - cfriendData.mAdmin;
				}
				if (cfriendData.mIsFriend != cfriendData2.mIsFriend)
				{
					if (!cfriendData.mIsFriend)
					{
						return 1;
					}
					return -1;
				}
			}
			// For the stat methods, records without a character always go last, whatever the
			// direction.
			if (this.mSortMethod == CSortDialog.Method.Level || this.mSortMethod == CSortDialog.Method.Hp || this.mSortMethod == CSortDialog.Method.PhysicalAttack || this.mSortMethod == CSortDialog.Method.PhysicalDefence || this.mSortMethod == CSortDialog.Method.SpecialAttack || this.mSortMethod == CSortDialog.Method.SpecialDefence)
			{
				if (cfriendData.mCharacterParam == null && cfriendData2.mCharacterParam != null)
				{
					return 1;
				}
				if (cfriendData.mCharacterParam != null && cfriendData2.mCharacterParam == null)
				{
					return -1;
				}
			}
			int num2 = a.Compare(this.mSortMethod, b);
			if (num2 != 0)
			{
				return Math.Sign(num2) * num;
			}
			bool isDesc;
			CSortDialog.Method method = CSortDialog.Get2ndCondition(this.mSortMethod, out isDesc);
			num2 = a.Compare(method, b);
			if (num2 != 0)
			{
				int num3 = num;
				// When a condition is flagged descending, Experience uses -1 and any other method
				// uses +1, replacing the chosen direction.
				if (isDesc)
				{
					if (method == CSortDialog.Method.Experience)
					{
						num3 = -1;
					}
					else
					{
						num3 = 1;
					}
				}
				return Math.Sign(num2) * num3;
			}
			CSortDialog.Method method2 = CSortDialog.Get3rdCondition(this.mSortMethod, out isDesc);
			num2 = a.Compare(method2, b);
			if (num2 != 0)
			{
				int num4 = num;
				if (isDesc)
				{
					if (method2 == CSortDialog.Method.Experience)
					{
						num4 = -1;
					}
					else
					{
						num4 = 1;
					}
				}
				return Math.Sign(num2) * num4;
			}
			return 0;
		}

		public void Sort(CSortDialog.Method method, CSortOrderButton.Order order)
		{
			this.mSortMethod = method;
			this.mOrder = order;
			// List.Sort is not stable, so records that are equal on all three conditions may
			// change places.
			base.Sort(this);
			for (int i = 0; i < base.Count; i++)
			{
				base[i].mIndex = i;
			}
		}

		private CSortDialog.Method mSortMethod;

		private CSortOrderButton.Order mOrder;

		public bool mIsSupportMode;
	}
}
