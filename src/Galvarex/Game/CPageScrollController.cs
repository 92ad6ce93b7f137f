/*
 * Drives a horizontal paged view by moving a content transform in steps of one page width, from
 * flicks, drags and left/right arrow buttons. Each frame UpdateScrollPosition reads input; a flick
 * or arrow press changes the target page, otherwise, while not touched, the content eases toward
 * the target, snapping to the nearest page when a drag ends. The shown page index is derived from
 * the content position, and when it changes the indicator, arrow buttons and page-change callback
 * are updated. Scrolling is off at construction until EnableScroll(true) is called.
 */
using System;
using Galvarex.Home;
using Obdanor.Feature;
using SelbeDex;
using UnityEngine;

namespace Galvarex.Game
{
	public class CPageScrollController
	{
		public CButton mSwipeLeft;

		public CButton mSwipeRight;

		public int mContentsCount;

		/// <summary>
		/// Page currently shown, derived from the content position at the end of each update.
		/// </summary>
		public int mCurrentIndex;

		/// <summary>
		/// Page the content is easing toward.
		/// </summary>
		public int mCurrentSnapIndex;

		public CInput mInput;

		/// <summary>
		/// One page width in pixels; page n sits at x = -n times this value.
		/// </summary>
		public int mContentHolizontalSize;

		/// <summary>
		/// True while a drag is in progress; a drag that started inside the touchable area keeps
		/// counting.
		/// </summary>
		public bool mIsTouching;

		public bool mIsScrollMoving;

		/// <summary>
		/// Arrow press waiting to be consumed by the next UpdateScrollPosition.
		/// </summary>
		public CInput.EDir4 mSwipeButtonResult;

		/// <summary>
		/// Last content x seen; the far-off start value makes the first update recompute the index.
		/// </summary>
		public float mBakCurrentContentsPosition = -100000.0f;

		public RectTransform mContentsView;

		public CPageIndicator mPageIndicator;

		public bool mDisableScroll = true;

		/// <summary>
		/// Swipe
		/// </summary>
		public Transform mSwipe;

		/// <summary>
		/// Touch region as fractions of the screen; the default covers the whole screen.
		/// </summary>
		public Rect mTouchableArea = new Rect( 0f, 0f, 1f, 1f );

		public Action<int> mOnPageChange;

		public CPageScrollController( CButtonCtr buttonControl, RectTransform contentsView, Transform indicator, Transform cursor, int pageCount, int firstPage = 0 )
		{
			// canvas
			RectTransform rt = contentsView.gameObject.GetComponentInParent<Canvas>().transform as RectTransform;

			// indicator
			mPageIndicator = indicator.gameObject.AddComponent<CPageIndicator>();
			mPageIndicator.Init( firstPage, pageCount );

			mContentsCount      = pageCount;
			mContentsView       = contentsView;
			// Page width comes from the sizeDelta of the content view's grandparent.
			mContentHolizontalSize = (int)( (RectTransform)( mContentsView.parent.parent ) ).sizeDelta.x;
			mCurrentIndex       = firstPage;
			mCurrentSnapIndex   = firstPage;
			Vector3 startPos = mContentsView.anchoredPosition3D;
			// Places the content on the first page, e.g. page 2 with width 640 starts at x=-1280.
			startPos.x = firstPage * -mContentHolizontalSize;
			mContentsView.anchoredPosition3D = startPos;

			// CInput
			mInput = new CInput();
			mInput.FlickActiveOn( rt );

			// cursor

			mSwipe = cursor;

			mSwipeRight = buttonControl.AddButton(
				"swipeRight",
				cursor.Find( "Right" ).gameObject,
				_OnSwipe
			);

			mSwipeLeft = buttonControl.AddButton(
				"swipeLeft",
				cursor.Find( "Left" ).gameObject,
				_OnSwipe
			);

			_UpdateSwipeCursor();
		}

		public void SetPageChangeCallback( Action<int> cb )
		{
			mOnPageChange = cb;
		}

		/// <summary>
		/// Presses are ignored while the content is easing.
		/// </summary>
		private void _OnSwipe( CButton btn )
		{
			if( mIsScrollMoving ) { return; }
			switch( btn.m_Key )
			{
				// The left arrow acts like a rightward flick (previous page), the right arrow like
				// a leftward flick (next page).
				case "swipeLeft":
					mSwipeButtonResult = CInput.EDir4.Right;
					break;
				case "swipeRight":
					mSwipeButtonResult = CInput.EDir4.Left;
					break;
			}
		}

		public bool IsFlick()
		{
			if( mInput.IsFlick() )
			{
				if( mIsScrollMoving ) { return false; }
				Vector2 pos = mInput.GetTouchPosition();
				if( pos.x < mTouchableArea.x ) { return false; }
				if( pos.x > mTouchableArea.x + mTouchableArea.width ) { return false; }
				if( pos.y < mTouchableArea.y ) { return false; }
				if( pos.y > mTouchableArea.y + mTouchableArea.height ) { return false; }
				// A flick counts only outside easing, inside mTouchableArea, and with a horizontal
				// speed above 0.05.
				return Math.Abs( mInput.GetFlickSpeed().x ) > 0.05f;
			}
			return false;
		}

		private bool _IsTouch()
		{
			if( mInput.IsTouch() )
			{
				// An ongoing drag stays a touch even if the finger leaves the area or easing
				// starts.
				if( mIsTouching ) { return true; }
				if( mIsScrollMoving ) { return false; }
				Vector2 pos = mInput.GetTouchPosition();
				if( pos.x < mTouchableArea.x ) { return false; }
				if( pos.x > mTouchableArea.x + mTouchableArea.width ) { return false; }
				if( pos.y < mTouchableArea.y ) { return false; }
				if( pos.y > mTouchableArea.y + mTouchableArea.height ) { return false; }
				return true;
			}
			return false;
		}

		public void UpdateScrollPosition()
		{
			int idxBak = mCurrentIndex;
			Vector3 p;

			// input
			if( mInput == null ) { return; }
			// Returning before mInput.Update means no input is read or buffered while scrolling is
			// disabled.
			if( mDisableScroll ) { return; }
			mInput.Update();

			// flick?
			bool isFlick = IsFlick();

			if( isFlick || mSwipeButtonResult != CInput.EDir4.None )
			{
				CInput.EDir4 dir = isFlick ? mInput.GetFlickDir() : mSwipeButtonResult;
				mSwipeButtonResult = CInput.EDir4.None;

				// The snap target stays within the first and last page.
				if( dir == CInput.EDir4.Right && mCurrentSnapIndex > 0 )
				{
					// twip right
					mCurrentSnapIndex--;
					mIsTouching = false;
					CSound.PlaySE( 10005, false );
				}
				else if( dir == CInput.EDir4.Left && mCurrentSnapIndex < mContentsCount - 1 )
				{
					// twip left
					mCurrentSnapIndex++;
					mIsTouching = false;
					CSound.PlaySE( 10005, false );
				}
			}
			else
			{
				// smoth
				if( !_IsTouch() )
				{
					p = mContentsView.anchoredPosition3D;
					if( mIsTouching )
					{
						// Releasing after a drag picks the page nearest the current position.
						mCurrentSnapIndex = _SnapedIndex( p.x );
					}
					mIsTouching = false;
					float goal = mCurrentSnapIndex * -mContentHolizontalSize;

					if( p.x != goal )
					{
						mIsScrollMoving = true;
						// Each frame covers 40% of the remaining distance, e.g. from 0 toward -640
						// it goes to -256, then -409.6; within 2 pixels it lands exactly on the
						// goal.
						p.x = ( goal - p.x ) * 0.4f + p.x;
						if( Mathf.Abs( p.x - goal ) < 2.0f && mIsScrollMoving )
						{
							p.x             = goal;
							mIsScrollMoving = false;
						}

						mContentsView.anchoredPosition3D = p;
					}
					else
					{
						mIsScrollMoving = false;
					}
				}
				else
				{
					mIsTouching = true;
				}
			}

			if( mBakCurrentContentsPosition != mContentsView.anchoredPosition3D.x )
			{
				mBakCurrentContentsPosition = mContentsView.anchoredPosition3D.x;
				int cx = -Mathf.RoundToInt( mContentsView.anchoredPosition3D.x );
				// Integer division rounds toward zero, e.g. x=-1000 with width 640 gives index 1
				// until the content passes -1280.
				mCurrentIndex = cx / mContentHolizontalSize;
			}

			// The indicator, arrows and callback update only when the shown page actually changes.
			if( idxBak != mCurrentIndex )
			{
				mPageIndicator.SetIndicator( mCurrentIndex );
				_UpdateSwipeCursor();
				mOnPageChange?.Invoke( mCurrentIndex );
			}
		}

		private int _SnapedIndex( float x )
		{
			// Adding 0.5 before truncating rounds to the nearest page, e.g. x=-1000 with width 640
			// gives 2.06, so 2; the result is then clamped to a valid page.
			int a = (int)( -x / mContentHolizontalSize + 0.5f );
			return Math.Min( mContentsCount - 1, Math.Max( a, 0 ) );
		}

		public void EnableScroll( bool sw )
		{
			mDisableScroll = !sw;
		}

		private void _UpdateSwipeCursor()
		{
			// With one page or none, the arrows are hidden altogether.
			if( mContentsCount <= 1 )
			{
				mSwipe.gameObject.SetActive( false );
				return;
			}

			mSwipe.gameObject.SetActive( true );
			// Each arrow is disabled on the page at its end.
			mSwipeLeft.Interactable( mCurrentIndex != 0 );
			mSwipeRight.Interactable( mCurrentIndex != mContentsCount - 1 );
		}

		public void SetTouchableArea( RectTransform rt )
		{
			// camera
			Camera ca = rt.GetComponentInParent<Canvas>().worldCamera;

			// points
			Vector3[] ps = new Vector3[ 4 ];
			// GetWorldCorners returns corners in bottom-left, top-left, top-right, bottom-right
			// order, so ps[1] is top-left and ps[3] bottom-right.
			rt.GetWorldCorners( ps );
			Vector2 s = RectTransformUtility.WorldToScreenPoint( ca, ps[ 1 ] );
			Vector2 t = RectTransformUtility.WorldToScreenPoint( ca, ps[ 3 ] );

			// on screen
			Rect r = new Rect();
			// Screen coordinates are divided by the screen size to store the area as fractions.
			r.x      = s.x / Screen.width;
			r.width  = ( t.x - s.x ) / Screen.width;
			r.y      = t.y / Screen.height;
			r.height = ( s.y - t.y ) / Screen.height;
			mTouchableArea = r;
		}
	}
}
