/*
 * Runs a single banner carousel with swiping, flicking and auto-advance. Start filters DHomeBanner
 * records down to this panel's display position and sorts them. It then loads a sprite and a pager
 * dot for each record and builds three reusable slots: previous, current and next. Slots are
 * positioned by hand at -Scroll_Width, 0 and +Scroll_Width. Touch, flick and timer input slide all
 * three slots together, and ResetPage moves them back by one width when the centre slot passes
 * half a width, while SetPageCore re-skins them for the new page index. The slide coroutines share
 * m_bPageMovePlaying and m_bPageMoveEnd, so a touch can cut off a running slide. Tapping a banner
 * runs its transition unless the banner is shown as locked.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using TMPro;
using System.Text.RegularExpressions;

using System.Collections.Generic;
using Obdanor.Feature;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

using SelbeDex;
using Cinemachine;
using Galvarex.Game;
using Galvarex.Home;
using Galvarex.MD;
using Galvarex.Network;


namespace Galvarex.Home
{
    //==============================================================
    /// <summary>
    /// ホーム画面のお知らせバナー情報
    /// </summary>
    public class CHomeBannerPanel : CAssetBundleCollectorMonoBehaviour
    {
        private const string BannerBtnKey = "BannerBtnKey";

        public enum Size { S, M }

        /// <summary>
        /// One entry per banner shown in this carousel: its master record, the "On" child of its
        /// pager dot and its loaded sprite.
        /// </summary>
        public class CBannerInfo
        {
            public DHomeBannerData  m_Data;
            public GameObject       m_PagerActiveObj;

            public Sprite           m_BannerSprite;
        };

        /// <summary>
        /// Sorted banner list; m_PageIndex indexes into it. Start deactivates the panel when it
        /// stays empty, so the modulo arithmetic below always divides by a nonzero count.
        /// </summary>
        public List<CBannerInfo> m_Info = new List<CBannerInfo>();

        /// <summary>
        /// One of the three on-screen slots. Slots 0, 1 and 2 always hold the previous, current and
        /// next banner. Slot 1 is the one the push handler and the slide code read.
        /// </summary>
        public class CDrawInfo
        {
            public GameObject   m_Obj;
            public RectTransform m_RectTrans;
            public Image    m_Image;
            public CButton  m_Button;
            public GameObject m_LockObj;
            public TextMeshProUGUI m_LockRelText;
        };
        public CDrawInfo[] m_DrawInfo = new CDrawInfo[3];

        /// <summary>
        /// Distance between adjacent slots, in canvas units. Half of it (248) is the threshold at
        /// which ResetPage switches to another page.
        /// </summary>
        private const float Scroll_Width = 496f;
        /// <summary>
        /// Length passed to CPos1Move for every slide, whether flick, snap back or auto-advance.
        /// </summary>
        private const int SlideMoveTime = 15;

        /// <summary>
        /// Set by CallCreate and compared in Start against each record's m_sDispPosition parsed as
        /// an int.
        /// </summary>
        public int m_DispPosition;

        public GameObject m_OrigBannerObj;     //バナー基盤元のオブジェクト
        public GameObject m_OrigPagerObj;      //ページ番号の基盤元のオブジェクト

        private int       m_PageIndex;        //現在表示しているページ番号
        private bool      m_bPageMovePlaying; //ページの移動処理中なら真。

        /// <summary>
        /// Counts Update calls. It is reset by touch drags and by each auto move.
        /// </summary>
        private int  m_AutoPageMoveTimer;
        /// <summary>
        /// Cleared by DisableAutoMove on any flick or touch drag. No method in this class sets it
        /// back to true, so auto-advance stops for good after the first user swipe.
        /// </summary>
        private bool m_AutoEnable = true;
        private bool m_bAutoPageMovePlaying; //ページの自動移動処理中なら真。

        /// <summary>
        /// Set by a new touch to ask the running touch coroutine to finish its slide loop. That
        /// coroutine clears it at its end, which releases the waiting one.
        /// </summary>
        private bool      m_bPageMoveEnd;            //ページの移動を終了(切り上げ)する場合は真。

        private Size      m_Size;

        private SelbeDex.CInput m_Input = new SelbeDex.CInput();

        private CButtonCtr m_BtnCtr = new CButtonCtr(); //ボタンコントローラ。

        //--------------------------------------------------------------
        public static CHomeBannerPanel CallCreate(int i_Index, GameObject i_CloneOriginal, Transform i_Parent,  Size i_Size)
        {
            // Must be called before Start runs on the new component, because Start relies on
            // m_DispPosition and on the template references assigned here.
            GameObject clone = SelbeDex.CGameObjCtr.Clone( i_CloneOriginal, i_Parent );
            clone.SetActive( true );

            CHomeBannerPanel script = clone.AddComponent<CHomeBannerPanel>();

            script.m_DispPosition = i_Index;
            script.m_Size = i_Size;

            script.m_OrigBannerObj = clone.transform.Find("Base/Scroll View/Viewport/Content/banner").gameObject;
            script.m_OrigBannerObj.SetActive( false );

            script.m_OrigPagerObj = clone.transform.Find("Base/Pager/Pager_obj").gameObject;
            script.m_OrigPagerObj.SetActive( false );

            // The layout group is turned off so that it does not override the anchoredPosition
            // values that SetPageInit, the slide coroutines and ResetPage set by hand.
            HorizontalLayoutGroup layoutGroup = clone.transform.Find("Base/Scroll View/Viewport/Content").GetComponent<HorizontalLayoutGroup>();
            layoutGroup.enabled = false;

            return script;
        }

        //--------------------------------------------------------------
        //処理
        private void Start()
        {
            RectTransform canvasRectTrans = SelbeDex.CGameObjCtr.GetParentCanvasRectTransform(this.gameObject, true);

            m_BtnCtr.Initialize(canvasRectTrans);
            m_Input.FlickActiveOn(canvasRectTrans);

            //バナーデータのサムネイルを取得する。
            foreach( KeyValuePair< string, DHomeBannerData > data
                            in DHomeBanner.GetData() )
            {
                // int.Parse throws if m_sDispPosition is not an integer. Records that fail
                // IsEnable are skipped.
                if( m_DispPosition == int.Parse(data.Value.m_sDispPosition)
                && (data.Value.IsEnable() == true)
                )
                {
                    CBannerInfo info = new CBannerInfo();
                    info.m_Data = data.Value;

                    m_Info.Add(info);
                }
            }

            //バナーデータがない場合はバナーは表示しない。
            if(m_Info.Count == 0)
            {
                this.gameObject.SetActive( false );
            }
            else
            {
                //優先度でソートしたリストを作成する
                m_Info.Sort((lhs, rhs) =>
                {
                    //優先度が違う場合は、数値が小さい方が先に表示する
                    //0が最大優先で表示する
                    if(rhs.m_Data.m_iDispPriority != lhs.m_Data.m_iDispPriority)
                        return lhs.m_Data.m_iDispPriority - rhs.m_Data.m_iDispPriority;

                    //優先度が同じで公開日時が違う場合は、新しい方が先に表示するため入替
                    return rhs.m_Data.m_iIndex - lhs.m_Data.m_iIndex;
                });

                foreach(CBannerInfo info in m_Info)
                {
                    // The banner's asset bundle is registered before its sprite is loaded from
                    // that bundle.
                    CheckOpenAssetBundle(info.m_Data.m_sBannerImg + ".arc");
                    info.m_BannerSprite = SelbeDex.CResource.LoadSpriteCreate("InformationImages/" + info.m_Data.m_sBannerImg + ".png", SelbeDex.UtDefine.EAssetBundleType.Banner);

                    //ページャーを作る
                    GameObject pager_obj = SelbeDex.CGameObjCtr.Clone( m_OrigPagerObj, m_OrigPagerObj.transform.parent );
                    pager_obj.SetActive( true );

                    // Pager dots are cloned in sorted order, so dot i belongs to m_Info[i].
                    // SetPageCore lights only the dot at m_PageIndex.
                    info.m_PagerActiveObj = pager_obj.transform.Find("On").gameObject;
                }

                //ページ送りの初期化を行う。
                m_PageIndex = 0;

                // Only three slot objects exist regardless of banner count. Paging re-skins them
                // instead of moving through one object per banner.
                for(int i = 0; i < 3; i++)
                {
                    m_DrawInfo[i] = new CDrawInfo();

                    m_DrawInfo[i].m_Obj = SelbeDex.CGameObjCtr.Clone( m_OrigBannerObj, m_OrigBannerObj.transform.parent );
                    m_DrawInfo[i].m_Obj.SetActive( true );

                    m_DrawInfo[i].m_RectTrans = m_DrawInfo[i].m_Obj.GetComponent< RectTransform>();
                    m_DrawInfo[i].m_Image     = m_DrawInfo[i].m_Obj.GetComponent< Image>();

                    m_DrawInfo[i].m_Button    = m_BtnCtr.AddButton(BannerBtnKey, m_DrawInfo[i].m_Obj, _PushButton, _TouchButton);

                    // The slot index is stored on the button, but _PushButton ignores it and acts
                    // on m_PageIndex, which is what the centre slot shows.
                    m_DrawInfo[i].m_Button.SetParamInt( i );

                    m_DrawInfo[i].m_LockObj = m_DrawInfo[i].m_Obj.transform.Find("Close").gameObject;
                    m_DrawInfo[i].m_LockRelText = m_DrawInfo[i].m_LockObj.transform.Find("Text_Release_Conditions").GetComponent<TextMeshProUGUI>();
                }
                SetPageInit();
            }

            m_AutoPageMoveTimer = 0;
        }

        private void Update()
        {
            m_BtnCtr.Update();

            m_Input.Update();

            if( m_AutoEnable == true )
            {
                m_AutoPageMoveTimer ++;
                // Auto-advance fires every 5 seconds' worth of frames, for example 300 Update
                // calls at 60 fps. The coroutine returns at once for a single banner or when an
                // auto move is already running.
                if( m_AutoPageMoveTimer >= CSystem.GetFps() * 5 ) //５秒経過したら、オートで移動。
                {
                    StartCoroutine( AutoMoveCoroutine() );
                    m_AutoPageMoveTimer = 0;
                }
            }
        }

        /// <summary>
        /// Fills the three slots, then anchors and pivots them at the top left and places them at x
        /// = -496, 0 and 496.
        /// </summary>
        private void SetPageInit()
        {
            SetPageCore();
            
            float pivot_value = 1.0f;

            //レクトトランスフォーム常設
            CGameObjCtr.SetRectTransformAnchor(m_DrawInfo[0].m_RectTrans, new Vector2(0,1), new Vector2(0,1));
            CGameObjCtr.SetRectTransformPivot(m_DrawInfo[0].m_RectTrans, new Vector2(0,pivot_value));
            CGameObjCtr.SetRectTransformPosXY(m_DrawInfo[0].m_RectTrans, new Vector2(-Scroll_Width, 0));

            //レクトトランスフォーム常設
            CGameObjCtr.SetRectTransformAnchor(m_DrawInfo[1].m_RectTrans, new Vector2(0,1), new Vector2(0,1));
            CGameObjCtr.SetRectTransformPivot(m_DrawInfo[1].m_RectTrans, new Vector2(0,pivot_value));
            CGameObjCtr.SetRectTransformPosXY(m_DrawInfo[1].m_RectTrans, new Vector2(0, 0));

            //レクトトランスフォーム常設
            CGameObjCtr.SetRectTransformAnchor(m_DrawInfo[2].m_RectTrans, new Vector2(0,1), new Vector2(0,1));
            CGameObjCtr.SetRectTransformPivot(m_DrawInfo[2].m_RectTrans, new Vector2(0,pivot_value));
            CGameObjCtr.SetRectTransformPosXY(m_DrawInfo[2].m_RectTrans, new Vector2(Scroll_Width, 0));
        }

        private void SetPageCore()
        {
            // Indices wrap around in both directions. With 4 banners and m_PageIndex 0, prev_idx
            // is (0-1+4)%4 = 3 and next_idx is 1. With a single banner, all three slots show
            // banner 0.
            int prev_idx = (m_PageIndex - 1 + m_Info.Count) % m_Info.Count;
            int next_idx = (m_PageIndex + 1               ) % m_Info.Count;

            m_DrawInfo[0].m_Image.sprite = m_Info[prev_idx].m_BannerSprite;
            m_DrawInfo[1].m_Image.sprite = m_Info[m_PageIndex].m_BannerSprite;
            m_DrawInfo[2].m_Image.sprite = m_Info[next_idx].m_BannerSprite;

            // The lock overlay is refreshed for all three slots so that a banner sliding in
            // already shows its locked state.
            _LockProcess(0, m_Info[prev_idx] );
            _LockProcess(1, m_Info[m_PageIndex] );
            _LockProcess(2, m_Info[next_idx] );

            //ページャ描画
            for(int i = 0; i < m_Info.Count; i++)
            {
                m_Info[i].m_PagerActiveObj.SetActive( i == m_PageIndex );
            }
        }

        private void ResetPage()
        {
            // Loops because one large drag can pass more than one threshold. For example, the
            // centre at x = -800 first advances to -304 and then again to 192, which stops inside
            // ±248.
            while(true)
            {
                CDrawInfo info = m_DrawInfo[1]; //中央にあるやつを取り出して考える。

                // Past -248 the slots have moved far enough left that the next banner is nearer
                // the centre. Advancing the page and shifting every slot right by 496 leaves the
                // same image under the finger.
                if(info.m_RectTrans.anchoredPosition.x < -Scroll_Width/2) //中心よりかなり左に移動したら、次補正。
                {
                    m_PageIndex = (m_PageIndex + 1) % m_Info.Count;

                    for(int j = 0; j < 3; j++)
                    {
                        CGameObjCtr.SetRectTransformPosX( m_DrawInfo[j].m_RectTrans, m_DrawInfo[j].m_RectTrans.anchoredPosition.x + Scroll_Width);
                    }

                    SetPageCore();
                }
                else if(info.m_RectTrans.anchoredPosition.x >= Scroll_Width/2) //中心よりかなり右に移動したら、次補正。
                {
                    // The mirror case: past +248 to the right, go back one page and shift every
                    // slot left by 496.
                    m_PageIndex = (m_PageIndex - 1 + m_Info.Count) % m_Info.Count;

                    for(int j = 0; j < 3; j++)
                    {
                        CGameObjCtr.SetRectTransformPosX( m_DrawInfo[j].m_RectTrans, m_DrawInfo[j].m_RectTrans.anchoredPosition.x - Scroll_Width);
                    }

                    SetPageCore();
                }
                else
                {
                    break;
                }
            }
        }


        public CTouchProc m_TouchProc = new CTouchProc();
        public class CTouchProc
        {
            public Vector2 m_CanvasSize;
            public Vector2 m_StartPos;
            public Vector2 m_PrevPos;
        }

        private void _TouchButton(CButton i_Btn, PointerEventData i_EventData)
        {
            // With zero or one banner, touches never start a drag.
            if (m_Info.Count <= 1) return;
            
            m_TouchProc.m_CanvasSize = SelbeDex.CGameObjCtr.GetParentCanvasSize(gameObject, true);

            // The press position is converted from screen pixels to canvas units. For example, x =
            // 540 on a 1080-pixel-wide screen with a 720-wide canvas gives 360.
            m_TouchProc.m_StartPos.x = i_EventData.pressPosition.x / Screen.width * m_TouchProc.m_CanvasSize.x;

            m_TouchProc.m_StartPos.y = i_EventData.pressPosition.y / Screen.height * m_TouchProc.m_CanvasSize.y;

            m_TouchProc.m_PrevPos = m_TouchProc.m_StartPos;

            StartCoroutine(TouchMoveCoroutine());
        }

        /// <summary>
        /// Scales the CInput position by the canvas size so that it is in the same units as
        /// m_StartPos and m_PrevPos.
        /// </summary>
        private Vector2 GetTouchPosition()
        {
            return m_Input.GetTouchPosition() * m_TouchProc.m_CanvasSize;
        }

        private IEnumerator TouchMoveCoroutine()
        {
            // If a slide is already running, ask it to finish and wait until it clears
            // m_bPageMoveEnd before taking over the slots.
            if(m_bPageMovePlaying == true)
            {
                m_bPageMoveEnd = true;
                yield return new WaitWhile(()=>
                {
                    return m_bPageMoveEnd;
                });
            }

            m_bPageMovePlaying = true;


            //移動命令を発行
            CPos1Move move_x = new CPos1Move();
            bool bFlick = false;

            while(true)
            {
                // Holding a touch keeps resetting the auto timer, so auto-advance cannot fire
                // during a drag.
                m_AutoPageMoveTimer = 0;

                // A flick ends the drag. A right flick slides the centre slot towards +496, which
                // ResetPage turns into the previous page. A left flick slides it towards -496,
                // giving the next page. Any other direction slides back to 0.
                if( m_Input.IsFlick() )
                {
                    SelbeDex.CInput.EDir4 dir = m_Input.GetFlickDir();

                    CDrawInfo info = m_DrawInfo[1]; //中央にあるやつを取り出して考える。

                    if     ( dir == SelbeDex.CInput.EDir4.Right )
                    {
                        move_x.Init( info.m_RectTrans.anchoredPosition.x);
                        move_x.Move(  Scroll_Width, SlideMoveTime, CCounter.EType.Decele );
                        DisableAutoMove( "右フリック" );
                    }
                    else if( dir == SelbeDex.CInput.EDir4.Left )
                    {
                        move_x.Init( info.m_RectTrans.anchoredPosition.x );
                        move_x.Move( -Scroll_Width, SlideMoveTime, CCounter.EType.Decele );
                        DisableAutoMove( "左フリック" );
                    }
                    else
                    {
                        move_x.Init( info.m_RectTrans.anchoredPosition.x );
                        move_x.Move( 0, SlideMoveTime, CCounter.EType.Decele );
                        DisableAutoMove( "左右以外のフリック" );
                    }

                    bFlick = true;
                    break;
                }

                // Releasing without a flick leaves the drag loop, and the code below snaps the
                // centre slot back to 0.
                if( ! m_Input.IsTouch() )
                {
                    break;
                }

                Vector2 touch_pos = GetTouchPosition();

                // Only the horizontal change since the last frame is applied, so all three slots
                // keep their 496 spacing as they follow the finger.
                float _add_pos = touch_pos.x - m_TouchProc.m_PrevPos.x;

                for(int i = 0; i < 3; i++)
                {
                    CGameObjCtr.SetRectTransformPosX( m_DrawInfo[i].m_RectTrans, m_DrawInfo[i].m_RectTrans.anchoredPosition.x + _add_pos);
                }

                {
                    float _add_abs = Mathf.Abs(_add_pos);
                    // Movements under 0.1 units do not count as a drag, so a plain tap does not
                    // turn off auto-advance.
                    if(_add_abs >= 0.1f)
                    {
                        DisableAutoMove( "タッチ移動" + _add_abs );
                    }
                }                        

                //ページをリセットする
                ResetPage();

                m_TouchProc.m_PrevPos = touch_pos;
                yield return null;
            }

            if( bFlick == false )
            {
                CDrawInfo info = m_DrawInfo[1]; //中央にあるやつを取り出して考える。

                //何もなかった場合
                move_x.Init(info.m_RectTrans.anchoredPosition.x);
                move_x.Move(0, SlideMoveTime, CCounter.EType.Decele);
            }


            // Leaves early, without re-centring, when a newer touch coroutine sets m_bPageMoveEnd.
            // The newer touch then continues from the current slot positions.
            while(true)
            {
                if(m_bPageMoveEnd)
                {
                    break;
                }
                move_x.Update();

                // Slots are placed at -496 + pos, pos and 496 + pos, where pos is the animated
                // position of the centre slot.
                float x = -Scroll_Width;
                float add_x = move_x.GetPos();

                for(int i = 0; i < 3; i++)
                {
                    CGameObjCtr.SetRectTransformPosX( m_DrawInfo[i].m_RectTrans, x + add_x);
                    x += Scroll_Width;
                }

                // Once the slide reaches ±496, ResetPage changes the page and returns the centre
                // slot to 0. At 0 nothing changes.
                if( ! move_x.IsMove() )
                {
                    //ページをリセットする
                    ResetPage();
                    break;
                }
                yield return null;
            }


            // Clearing both flags here releases any touch coroutine waiting on m_bPageMoveEnd.
            m_bPageMovePlaying = false;
            m_bPageMoveEnd = false;
        }

        private void DisableAutoMove( string t = null ) //オートムーブを無効にする
        {
            if( m_AutoEnable == true )
            {
                m_AutoEnable = false;
            }
        }


        /// <summary>
        /// Slides one page to the left, which shows the next banner, using the same placement and
        /// reset rules as the touch slide.
        /// </summary>
        private IEnumerator AutoMoveCoroutine()
        {
            m_AutoPageMoveTimer = 0;

            if (m_Info.Count <= 1) yield break;
            // Guards against overlapping auto moves. The timer may start this coroutine again
            // while the previous slide is still running.
            if(m_bAutoPageMovePlaying == true) yield break;
            m_bAutoPageMovePlaying = true;

            //移動命令を発行
            CDrawInfo info = m_DrawInfo[1]; //中央にあるやつを取り出して考える。

            CPos1Move move_x = new CPos1Move();
            move_x.Init( info.m_RectTrans.anchoredPosition.x );
            move_x.Move( -Scroll_Width, SlideMoveTime, CCounter.EType.Decele );

            while(true)
            {
                // A touch slide takes priority: the auto move stops at once and leaves the slots
                // to the touch coroutine.
                if(m_bPageMovePlaying == true)
                {
                    m_bAutoPageMovePlaying = false;
                    yield break;
                }

                move_x.Update();
                
                float x = -Scroll_Width;
                float add_x = move_x.GetPos();

                for(int i = 0; i < 3; i++)
                {
                    CGameObjCtr.SetRectTransformPosX( m_DrawInfo[i].m_RectTrans, x + add_x);
                    x += Scroll_Width;
                }

                if( ! move_x.IsMove() )
                {
                    //ページをリセットする
                    ResetPage();
                    break;
                }
                yield return null;
            }

            m_bAutoPageMovePlaying = false;
        }


        /// <summary>
        /// Shows or hides slot i_Index's "Close" overlay depending on _LockCheck for the banner's
        /// transition. When shown, the release-condition text is filled from the event data if
        /// there is any. Otherwise the slot keeps its previous text.
        /// </summary>
        private void _LockProcess(int i_Index, CBannerInfo i_BannerInfo)
        {
            if( _LockCheck(i_BannerInfo.m_Data.m_sTransition) == true )
            {// 遷移したい先が、解放条件を満たしていない状態
                if( m_DrawInfo[i_Index].m_LockObj.activeSelf == false )
                {
                    m_DrawInfo[i_Index].m_LockObj.SetActive(true);
                }
                DEventData eventData = _GetEventData(i_BannerInfo.m_Data.m_sTransition);
                if ( eventData != null )
                {
                    m_DrawInfo[i_Index].m_LockRelText.text = eventData.m_sRelCondTextHomeBanner;
                }
                
                
            }
            else if ( m_DrawInfo[i_Index].m_LockObj.activeSelf == true )
            {
                m_DrawInfo[i_Index].m_LockObj.SetActive(false);
            }
        }

        /// <summary>
        /// Returns true, which _LockProcess treats as locked, when the transition is "quest_world"
        /// and its world's group is CQuestList.Type.Open. It also returns true when the transition
        /// is "event_top" and any quest group of the event's mother record is Open. Any other
        /// transition type gives false.
        /// </summary>
        private bool _LockCheck(string i_TransisionID)
        {
            DTransitionData transData = DTransition.GetData(i_TransisionID);
            if( transData.m_sTransitionSelect == "quest_world" )
            {
                string groupId = CQuestSearch.GetWorldIdToGroupId(transData.m_sWorldID);
                if( CQuestList.GetType(CQuestList.Category.Group, groupId) == CQuestList.Type.Open) //未解禁
                {
                    return true; //遷移条件OK
                }
            }
            else if( transData.m_sTransitionSelect == "event_top" )
            {
                DEventData eventData = DEvent.GetData(transData.m_sEventID);
                if(eventData != null)
                {
                    DEventMotherData eventMotherData = DEventMother.GetData(eventData.m_MotherID);
                    if(eventMotherData != null)
                    {
                        // Returns on the first Open group found. The group order in
                        // m_sQuestGroupID decides nothing beyond that.
                        foreach (string item in eventMotherData.m_sQuestGroupID)
                        {
                            CQuestList.Type groupType = CQuestList.GetType(CQuestList.Category.Group, item);
                            if (groupType == CQuestList.Type.Open) //未開放
                            {
                                return true; //遷移条件OK
                            }

                            if (groupType == CQuestList.Type.None)
                            {
                                if (CQuestList.GetType(CQuestList.Category.Group, item) == CQuestList.Type.Open) //1つでも未開放状態のグループIDがあれば遷移条件OK
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Looks up the event whose release text the lock overlay shows. A "quest_world" transition
        /// only yields data when its group is an event and is Open. An "event_top" transition
        /// yields its event record. Any other type yields null.
        /// </summary>
        private DEventData _GetEventData(string i_TransitionID)
        {
            DTransitionData transData = DTransition.GetData(i_TransitionID);
            if(transData.m_sTransitionSelect == "quest_world")
            {
                string groupId = CQuestSearch.GetWorldIdToGroupId(transData.m_sWorldID);
                if (CEvent.IsEvent(groupId) == true && CQuestList.GetType(CQuestList.Category.Group, groupId) == CQuestList.Type.Open)
                {
                    return CEvent.GetEventData(groupId);
                }
            }
            else if( transData.m_sTransitionSelect == "event_top" )
            {
                return DEvent.GetData(transData.m_sEventID);
            }

            return null;
        }

        private void _PushButton(CButton i_Btn)
        {
            // A banner whose centre slot shows the lock overlay ignores taps.
            if(m_DrawInfo[1].m_LockObj.activeSelf == true ) return;

            string transitionID = m_Info[m_PageIndex].m_Data.m_sTransition;
            // CTransition.Check decides the outcome. OK plays a sound and runs the transition.
            // DATE_BEFORE and DATE_AFTER build an OK dialog from CTransition's start or end month,
            // day, hour and minute. Any other result goes to CTransition.Notify.
            CTransition.Result result = CTransition.Check( transitionID );
            if( result == CTransition.Result.OK)
            {
                CSound.PlaySE(10000);
                CTransition.Exec(transitionID);
            }
            else if(result == CTransition.Result.DATE_BEFORE)
            {
                string message = DSystemMessage.Format( "M0022_01",
                            CTransition.m_StartDate.Month,
                            CTransition.m_StartDate.Day,
                            CTransition.m_StartDate.Hour,
                            CTransition.m_StartDate.Minute
                            );
                CDialog dialog = new CDialog(
                    CDialog.EType.OK,
                    CDialog.ETitle.Confirmation,
                    message
                    );
            }
            else if(result == CTransition.Result.DATE_AFTER)
            {
                string message = DSystemMessage.Format( "M0022_02",
                            CTransition.m_EndDate.Month,
                            CTransition.m_EndDate.Day,
                            CTransition.m_EndDate.Hour,
                            CTransition.m_EndDate.Minute
                            );
                CDialog dialog = new CDialog(
                    CDialog.EType.OK,
                    CDialog.ETitle.Confirmation,
                    message
                    );
            }
            else
            {
                CTransition.Notify( transitionID );
            }
        }
    }
}
