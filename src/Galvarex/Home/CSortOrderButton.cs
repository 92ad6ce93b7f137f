/*
 * Holds the ascending or descending choice for a sort and shows it with two icons: Icon_Small for
 * ascending and Icon_Large for descending. GetDefault gives the starting order for each sort
 * usage.
 */
using Galvarex.Home;
using UnityEngine;

namespace Galvarex.Home
{
	public class CSortOrderButton : MonoBehaviour
	{
		public enum Order
		{
			Ascend,	// 昇順
			Descend,// 降順
		}

		public void Set( Order order )
		{
			mCurrent = order;

			// Before Awake the icons are not yet found, so only the value is stored; Awake applies
			// it later.
			if (mAscendIcon == null)
			{
				return;
			}

			mAscendIcon.gameObject.SetActive( mCurrent == Order.Ascend );
			mDescendIcon.gameObject.SetActive( mCurrent != Order.Ascend );
		}

		public Order Get()
		{
			return mCurrent;
		}

		public Order Toggle()
		{
			if ( mCurrent == Order.Ascend ) {
				Set( Order.Descend );
			}
			else {
				Set( Order.Ascend );
			}

			return mCurrent;
		}
		
		static public Order GetDefault( CSortDialog.Usage usage )
		{
			switch( usage ) {
				case CSortDialog.Usage.Guest:
				case CSortDialog.Usage.FriendList:
					return Order.Descend;

				case CSortDialog.Usage.CharacterCollection:
				case CSortDialog.Usage.FragmentCollection:
					return Order.Ascend;
			}

			// Every usage not listed above, Search for example, starts descending.
			return Order.Descend;
		}

		Order				mCurrent;

		Transform			mAscendIcon;
		Transform			mDescendIcon;

		private void Awake()
		{
			mAscendIcon = transform.Find( "Btn_Normal/Base_Normal/Icon_Small" );
			mDescendIcon = transform.Find( "Btn_Normal/Base_Normal/Icon_Large" );
			Set( mCurrent );
		}
	}
}
