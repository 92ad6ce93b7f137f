/*
 * Shows the list of gacha prize characters as a horizontally paged dialog. Create loads the dialog
 * prefab and Init adds one content page per character id, each driven by a CGachaPrizeData, plus a
 * shared button controller, flick input, swipe cursors and an optional page indicator. WaitSetup
 * runs each page's Setup in turn, then enables scrolling and plays the "In" animation. Each frame
 * Update moves the content by flick, swipe button or drag, easing it to the nearest page, and
 * refreshes the indicator and cursors when the page changes. The OK button plays the "Out"
 * animation, tells CGachaMenu and destroys the dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using SelbeDex;
using Obdanor;
using Obdanor.Feature;
using Galvarex.Game;
using UnityEngine.EventSystems;
using Galvarex.MD;

namespace Galvarex.Home
{
    public class CGachaPrizeList : CAssetBundleCollectorMonoBehaviour
    {
        /// <summary>
        /// Starts at a value the content never has, so the first scroll update always computes
        /// mCurrentIndex.
        /// </summary>
        float mBakCurrentContentsPosition = -100000f;   // 100000は初期化用で特に意味は無し
        /// <summary>
        /// Public so the pages can register their skill and OK buttons on it.
        /// </summary>
        public CButtonCtr mButtonController;
        private Animator mAnimator = null;
        private bool mHandleEnd = false;
        private CGachaMenu mParent = null;

        private CButton mSwipeLeft = null;
        private CButton mSwipeRight = null;

        private int mContentsCount = 0;
        private int mCurrentIndex = 0;
        /// <summary>
        /// The page the content is moving toward; mCurrentIndex is the page computed from where the
        /// content actually is.
        /// </summary>
        private int mCurrentSnapIndex = 0;

        //フリックで制御するためにInput使用
        private SelbeDex.CInput mInput = null;
        /// <summary>
        /// Width of one page, read from the Scroll View width; the target x of page n is n ×
        /// −width.
        /// </summary>
        private int mContentHolizontalSize = 0;
        /// <summary>
        /// Starts true so no scrolling happens until WaitSetup has set up every page.
        /// </summary>
        private bool mDisableScroll = true;

        private bool mIsTouching = false;
        private bool mIsScrollMoving = false;
        /// <summary>
        /// Area that accepts new drags, in fractions of the screen, set by SetTouchableArea.
        /// </summary>
        Rect mTouchableArea = new Rect(0,0,1,1);

        private SelbeDex.CInput.EDir4 mSwipeButtonResult = SelbeDex.CInput.EDir4.None;

        private RectTransform mContentsView = null;

        private CPageIndicator mPageIndicator;
        private List<string> mAssetBundleNames; //キャラリソース


        public static void Create(Transform root, string[] characters, CGachaMenu parent)
        {
            // An empty list creates nothing, so the menu gets no OnPickupEnd call either.
            if (characters.Length == 0)
            {
                return;
            }
            var html = CResource.LoadPrefab("Window_Dialog_Info_Chara.prefab", "Window_Dialog_Info_Chara", root);
            var result = html.AddComponent<CGachaPrizeList>();
            result.Init(characters, parent);
            return;
        }

        public void Init(string[] characters, CGachaMenu parent)
        {
            mAssetBundleNames = new List<string>();
            foreach(var family_id in characters){
                // One illustration bundle name per character, in the same order as the pages.
                mAssetBundleNames.Add( CGameWork.GetCharaAssetBundleName( CGameDefine.ECharaAssetBundle.Illust, family_id ) );
            }
            
            //プレハブベースに複製を追加
            var count = characters.Length -1;
            mContentsView = transform.Find("Scroll View/Viewport/Content") as RectTransform;
            for(int i = 0 ; i < count; i ++)
            {
                GameObject.Instantiate(mContentsView.GetChild(0).gameObject, mContentsView);
            }

            // Pages get their data in child order, so page i shows characters[i].
            for (int i = 0; i < characters.Length; i++ )
            {
                var ms_c = mContentsView.GetChild( i ).gameObject.AddComponent<CGachaPrizeData>();
                ms_c.Init( this, characters[i] );
            }
            //各キャラ設定
            mContentsCount = characters.Length;
            mCurrentIndex = 0;
            mCurrentSnapIndex = 0;
            mParent = parent;
            mAnimator = GetComponent<Animator>();

            mButtonController = new CButtonCtr();
            var parent_canvas = gameObject.GetComponentInParent<Canvas>().transform as RectTransform;
            mButtonController.Initialize(parent_canvas);

            mInput = new SelbeDex.CInput();
            mInput.FlickActiveOn(parent_canvas);

            var cursor = transform.Find("Cursor_Swipe");
            mSwipeRight = mButtonController.AddButton("swipeRight", cursor.Find("Right").gameObject, _OnSwipe);
            mSwipeLeft  = mButtonController.AddButton("swipeLeft", cursor.Find("Left").gameObject, _OnSwipe);
            
            var pageIndicatorNode = transform.Find("PageIndicator");
            // The page indicator is optional; without a PageIndicator node it stays null.
            mPageIndicator = pageIndicatorNode?.gameObject.AddComponent<CPageIndicator>();
            mPageIndicator?.Init(mCurrentIndex,mContentsCount);

            //各コンテンツサイズを取得
            mContentHolizontalSize = (int)( transform.Find("Scroll View") as RectTransform).sizeDelta.x;

            StartCoroutine(WaitSetup());
        }

        private IEnumerator WaitSetup()
        {
            //各キャラセットアップ終了待ち
            var contentRoot = transform.Find("Scroll View/Viewport/Content");
            for (int i = 0; i < contentRoot.childCount; i++)
            {
                // Yielding each page's Setup runs the pages one after another, each over its own
                // frames.
                yield return contentRoot.GetChild(i).gameObject.GetComponent<CGachaPrizeData>().Setup();
            }
            //表示初期化
            mContentsView.gameObject.GetComponentInParent<ScrollRect>().horizontalNormalizedPosition = 0;
            mDisableScroll = false;
            //アセットバンドルのロードが終了してから（widthによくわからないサイズが入る問題のため）
            yield return null;
            yield return null;
            mAnimator.SetTrigger("In");
            yield return new WaitForSeconds(0.5f);
            // Reads the width and touch area again after the "In" animation has had time to start,
            // since the values read earlier may be wrong.
            mContentHolizontalSize = (int)(transform.Find("Scroll View") as RectTransform).sizeDelta.x;
            SetTouchableArea(transform.Find("Scroll View") as  RectTransform);
            _UpdateSwipeCursor();
        }

        private IEnumerator WaitEnd()
        {
            // Turning scrolling off first stops paging during the 0.5 second exit animation.
            mDisableScroll = true;
            mAnimator.SetTrigger("Out");
            yield return new WaitForSeconds(0.5f);
            mParent.OnPickupEnd();
            GameObject.Destroy(gameObject);
        }

        void Update()
        {
            mButtonController?.Update();

            // The indicator and cursors are refreshed only when the page under the content
            // changes, not on every frame.
            int bak = mCurrentIndex;
            _UpdateScrollPosition();
            if( bak != mCurrentIndex )
            {
                mPageIndicator.SetIndicator(mCurrentIndex);
                _UpdateSwipeCursor();
            }

            // Also keeps the parent menu's input updated while this dialog is open.
            mParent?.mInput?.Update();
        }

        private void SetTouchableArea(RectTransform rt)
        {
            var cam = rt.GetComponentInParent<Canvas>().worldCamera;
            var corner = new Vector3[4];
            rt.GetWorldCorners(corner);
            // corner[1] is the top-left and corner[3] the bottom-right of the rect; the variable
            // names do not match these corners.
            var bl = RectTransformUtility.WorldToScreenPoint(cam,corner[1]); //top left
            var tr = RectTransformUtility.WorldToScreenPoint(cam,corner[3]); //bottom right
            Rect area = default(Rect);
            // Turns screen pixels into fractions of the screen: x is the left edge, y the bottom
            // edge, and width and height the spans between the two corners.
            area.x = bl.x / Screen.width;
            area.width = (tr.x - bl.x ) / Screen.width;
            area.y = tr.y / Screen.height;
            area.height = (bl.y - tr.y) / Screen.height;
            mTouchableArea = area;
        }

        private void _OnSwipe( CButton btn )
        {
            if( mIsScrollMoving ){ return; }

            switch( btn.m_Key )
            {
                // The arrow buttons act like flicks: the left arrow acts as a right flick
                // (previous page) and the right arrow as a left flick (next page). Presses during
                // a snap animation are ignored.
                case "swipeLeft"  : { mSwipeButtonResult = SelbeDex.CInput.EDir4.Right; break; }
                case "swipeRight" : { mSwipeButtonResult = SelbeDex.CInput.EDir4.Left; break; }
                default:break;
            }
        }

        private bool IsFlick()
        {
            // Flicks slower than 0.05 on x are ignored and treated as ordinary touches.
            return mInput.IsFlick() && Math.Abs( mInput.GetFlickSpeed().x ) > 0.05f;
        }

        /// <summary>
        /// A drag already under way keeps counting even outside the area; a new touch counts only
        /// when no snap is running and it falls inside mTouchableArea.
        /// </summary>
        private bool _IsTouch()
        {
            if( mInput.IsTouch() )
            {
                //移動中にスワイプ状態は移動させたい
                if( mIsTouching ){ return true; }
                
                if( mIsScrollMoving ){   return false; }
                
                var pos = mInput.GetTouchPosition();
                if( pos.x < mTouchableArea.x )
                {
                    return false;
                }
                if (pos.x > (mTouchableArea.x + mTouchableArea.width))
                {
                    return false;
                }
                if( pos.y < mTouchableArea.y )
                {
                    return false;
                }
                if( pos.y > ( mTouchableArea.y + mTouchableArea.height ))
                {
                    return false;
                }
                return true;
            }

            return false;
        }

        //スクロール制御
        private void _UpdateScrollPosition()
        {
            if( mInput == null ){ return; }

            //スクロール禁止時何もしない
            if( mDisableScroll )
            {
                return;
            }

            
            mInput.Update();

            //フリックされており、スピードも閾値越えている場合
            if( IsFlick() || mSwipeButtonResult != SelbeDex.CInput.EDir4.None )
            {
                // A flick wins over a button press in the same frame, and the pending button
                // direction is cleared either way.
                var dir = IsFlick() ? mInput.GetFlickDir() : mSwipeButtonResult;
                mSwipeButtonResult = SelbeDex.CInput.EDir4.None;
                // Moves at most one page per flick and never past either end; each move cancels
                // any drag.
                if( dir == SelbeDex.CInput.EDir4.Right && mCurrentSnapIndex > 0 )
                {
                    mCurrentSnapIndex--;
                    mIsTouching = false;
                    CSound.PlaySE( 10005 );
                }
                else if( dir == SelbeDex.CInput.EDir4.Left && mCurrentSnapIndex < mContentsCount - 1 )
                {
                    mCurrentSnapIndex++;
                    mIsTouching = false;
                    CSound.PlaySE( 10005 );
                }
            }
            else
            {
                if( _IsTouch() == false )
                {
                    var target = mContentsView.anchoredPosition3D;
                    // When a drag ends, the page closest to where the content was released becomes
                    // the target.
                    if( mIsTouching )
                    {
                        mCurrentSnapIndex = _SnapedIndex( target.x );
                    }

                    mIsTouching = false;
                    
                    // スナップ対象へ移動
                    float targetX = mCurrentSnapIndex*-mContentHolizontalSize;
                    if( target.x != targetX )
                    {
                        mIsScrollMoving = true;
                        // Moves 40% of the remaining distance each frame and jumps to the target
                        // once within 2 units; for example, going from 0 to −1000 gives −400,
                        // −640, −784 and so on.
                        target.x = ( targetX - target.x )*0.4f + target.x;
                        if (Mathf.Abs( target.x - targetX ) < 2)
                        {
                            mIsScrollMoving = false;
                            target.x = targetX;
                        }
                        mContentsView.anchoredPosition3D = target;
                    }
                    else
                    {
                        mIsScrollMoving = false;
                    }
                }
                else
                {
                    // While the finger is down the content is not moved here; the drag is noted so
                    // the release can snap.
                    mIsTouching = true;
                }
            }

            //現在ページ更新
            if( mBakCurrentContentsPosition != mContentsView.anchoredPosition3D.x )
            {
                mBakCurrentContentsPosition = mContentsView.anchoredPosition3D.x;
                // Integer division picks the page; with a 1000-wide page, x = −1500 rounds to 1500
                // and gives page 1.
                var x = -Mathf.RoundToInt( mContentsView.anchoredPosition3D.x );
                mCurrentIndex = x / mContentHolizontalSize;
            }
        }

        private int _SnapedIndex( float x )
        {
            // Adding 0.5 before truncating rounds to the nearest page: x = −1600 with width 1000
            // gives 2.1, which becomes 2. The result is then clamped to 0 through count − 1.
            var index = (int)(-x / mContentHolizontalSize + 0.5f);
            return System.Math.Min( mContentsCount - 1, System.Math.Max( index, 0 ) );
        }

        public void EnableScroll(bool sw)
        {
            // Called by the pages to stop paging while the skill info is open.
            mDisableScroll = !sw;
        }

        /// <summary>
        /// カーソルを状態に合わせて有効無効化
        /// </summary>
        private void _UpdateSwipeCursor()
        {
            var cursor = transform.Find("Cursor_Swipe");
            // With one page or fewer, both arrows are hidden, since there is nowhere to page to.
            if( mContentsCount <= 1 )
            {
                cursor.gameObject.SetActive( false );
                return;
            }
            cursor.gameObject.SetActive( true );
            // 先頭ならカーソルが出ないように
            mSwipeLeft.Interactable( mCurrentIndex != 0 );
            // 最後尾ならカーソルが出ないように
            mSwipeRight.Interactable( mCurrentIndex != mContentsCount - 1 );
        }

        /// <summary>
        /// OKボタン押し
        /// </summary>
        /// <param name="button"></param>
        public void OnEnd(CButton button)
        {
            // Ignores repeated presses so WaitEnd starts only once.
            if (mHandleEnd)
            {
                return;
            }
            CSound.PlaySE(10000);
            mHandleEnd = true;
            StartCoroutine(WaitEnd());
        }

        public Transform GetSkillInfoNode()
        {
            // The node CGachaPrizeData passes to CGachaPickupSkillInfo.Open as the place for the
            // skill details.
            return transform.Find( "SkillInfo" );
        }
    }
}
