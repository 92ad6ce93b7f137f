/*
 * Drives horizontal paging of a panel strip by drag, flick or a scripted page turn. Start launches
 * a per-frame drag coroutine that turns touch movement into an offset; on a sideways flick or on
 * release it hands over to AutoMove, which eases the offset to one panel width left, right or back
 * to zero, then reports the resulting direction to the end callback. StartPage skips the drag and
 * eases a full panel width from zero. m_bPlaying spans both phases, so new starts are ignored
 * until the easing finishes, and callers read the offset through GetMovePos while it runs.
 */
using System.Collections;
using SelbeDex;
using UnityEngine;

namespace Galvarex.Game
{
    public class CPanelSwipeWidth
    {

        public enum EMoveDir
        {
            None,
            Left,
            Right,
        };
        public delegate bool MovingCallBack(bool i_bAutoMove);
        public delegate void MoveEndCallBack(EMoveDir i_Dir);

        /// <summary>
        /// Time for a full panel-width move; shorter moves get a proportional share of it.
        /// </summary>
        const float AUTO_MOVE_TIME = 0.75f;
        CInput m_Input = new CInput();
        CPos1Move m_MoveAction = new CPos1Move();
        MovingCallBack m_MovingCallBack;
        MoveEndCallBack m_MoveEndCallBack;
        RectTransform m_CanvasRectTrans;
        float m_PanelSize;
        float m_StartPos;
        float m_NowPos;
        float m_MovePos;
        EMoveDir m_MoveDir;
        /// <summary>
        /// -1 means the drag offset is not clamped.
        /// </summary>
        float m_MoveLimitSizeX = -1;
        bool m_bBtnTapNg;
        /// <summary>
        /// Counts frames since the current start, for the delay before the tap blocker is shown.
        /// </summary>
        int m_bTapNgFrame;
        bool m_bRepair;
        bool m_bForcedTermination;
        bool m_bPlaying;
        bool m_bAutoPlaying;
        bool m_bSlideNg; // 始点、終点以外での移動停止
        #region 外部処理用
        /// <summary>初期化</summary>
        public void Initialize(RectTransform i_CanvasRectTrans, float i_PanelSizeX, MovingCallBack i_MovingCallBack, MoveEndCallBack i_MoveEndCallBack, float i_MoveLimitSizeX)
        {
            m_MovingCallBack = i_MovingCallBack;	//コールバックのセット（ムーヴ中とムーブ終了して自動ムーヴの二つ）
            m_MoveEndCallBack = i_MoveEndCallBack;
            m_CanvasRectTrans = i_CanvasRectTrans;	//canvasのrectTrans
            m_PanelSize = i_PanelSizeX;				//パネルの幅（画面上のパネルの数×１枚の幅）
            m_MoveLimitSizeX = i_MoveLimitSizeX;	//ページめくりの限界幅
            m_Input.FlickActiveOn(m_CanvasRectTrans);	//フリック入力適用
            m_Input.SetFlickInvailidPointRate(0.1f);
        }

        /// <summary>スタート</summary>
        public void Start(bool i_bBtnTapNg)
        {
            // A second start while a drag or easing is running is ignored.
            if (m_bPlaying)
                return;
            m_StartPos = m_Input.GetTouchPosition().x;
            m_bBtnTapNg = i_bBtnTapNg;
            m_bTapNgFrame = 0;
            m_bPlaying = true;
            CSystem.CoroutineStart(Update());
        }

        /// <summary>スタート</summary>
        //	placeは<ページ遷移する方向>ということでsizeを正負判定してる
        public void StartPage(EMoveDir i_MoveDir, bool i_bBtnTapNg)
        {
            if (m_bPlaying)
                return;
            if (m_bSlideNg)
                return;
            m_StartPos = m_Input.GetTouchPosition().x;
            m_MoveDir = i_MoveDir;
            float PosDirSize = 0f;
            // A scripted page turn always starts from offset 0 and eases toward plus one panel
            // width for Right and minus one for Left.
            m_MoveAction.Init(0);
            if (m_MoveDir == EMoveDir.Right)
                PosDirSize = m_PanelSize;
            else
                PosDirSize = -m_PanelSize;
            m_MoveAction.MoveTime(PosDirSize, AUTO_MOVE_TIME, CCounter.EType.Decele);
            m_bBtnTapNg = i_bBtnTapNg;
            m_bTapNgFrame = 0;
            CSystem.CoroutineStart(AutoMove());
            m_bPlaying = true;
        }

        void TapNgUpdate()
        {
            // The tap blocker is switched on only from the eleventh frame on, so a movement that
            // ends within ten frames never shows it.
            m_bTapNgFrame++;
            if (m_bBtnTapNg && !CBtnTapNg.IsOn() && m_bTapNgFrame > 10)
                CBtnTapNg.Set(true);
        }
        // 移動してるときのコルーチン。
        IEnumerator Update()
        {
            m_MoveDir = EMoveDir.None;

            yield return new WaitWhile(() =>
            {
                TapNgUpdate();
                m_MovingCallBack?.Invoke(false);

                m_Input.Update();
                m_NowPos = m_Input.GetTouchPosition().x;
                // The touch x is taken relative to where the drag began and scaled by the canvas
                // width; positive means the finger moved right.
                m_MovePos = (m_NowPos - m_StartPos) * m_CanvasRectTrans.sizeDelta.x;
                // With a limit of 300, a raw offset of 420 becomes 300 and -500 becomes -300.
                if (m_MoveLimitSizeX != -1)
                {
                    if (m_MovePos > m_MoveLimitSizeX)
                        m_MovePos = m_MoveLimitSizeX;
                    else if (m_MovePos < -m_MoveLimitSizeX)
                        m_MovePos = -m_MoveLimitSizeX;
                }
                if (m_bForcedTermination == false)
                {
                    if (m_bSlideNg == false)
                    {
                        if (m_Input.IsFlick())
                        {
                            // Only a left or right flick ends the drag early; vertical flicks fall
                            // through to the release check below.
                            if (m_Input.GetFlickDir() == CInput.EDir4.Left || m_Input.GetFlickDir() == CInput.EDir4.Right)
                            {

                                float PosDirSize = 0f;
                                m_MoveAction.Init(m_MovePos);
                                if (m_Input.GetFlickDir() == CInput.EDir4.Left)
                                {
                                    PosDirSize = -m_PanelSize;
                                    m_MoveDir = EMoveDir.Left;
                                }
                                else
                                {
                                    PosDirSize = m_PanelSize;
                                    m_MoveDir = EMoveDir.Right;
                                }

                                // 動ける方向ではないなら。
                                if (m_MovingCallBack != null)
                                {
                                    // The moving callback answers whether the page may move; false
                                    // turns the snap into a return to 0 with no direction.
                                    if (m_MovingCallBack(false) == false)
                                    {
                                        PosDirSize = 0;
                                        m_MoveDir = EMoveDir.None;
                                    }
                                }

                                // Duration scales with the distance left: panel 600, offset 150,
                                // flicking right toward 600 gives 450 / 600 * 0.75 = 0.5625 s.
                                float time = Mathf.Abs(Mathf.Abs(PosDirSize) - Mathf.Abs(m_MovePos)) / m_PanelSize * AUTO_MOVE_TIME;

                                m_MoveAction.MoveTime(PosDirSize, time, CCounter.EType.Decele);
                                CSystem.CoroutineStart(AutoMove());
                                // Returning false ends this WaitWhile, so the drag coroutine stops
                                // and AutoMove takes over.
                                return false;
                            }
                        }
                    }
                }
                // A forced termination is handled like a release, even with the finger still down.
                if (m_Input.IsTouchEnd(true) || m_bForcedTermination)
                {
                    float PosDirSize = 0f;
                    m_MoveAction.Init(m_MovePos);
                    // A repair request always eases back to 0, however far the panel was dragged.
                    if (m_bRepair)
                    {
                        PosDirSize = 0;
                        m_MoveDir = EMoveDir.None;
                    }
                    else
                    {
                        if (m_bSlideNg == false)
                        {
                            // The page turns only past half a panel: with panel 600, an offset of
                            // -320 is below -300 and snaps left to -600, while 250 eases back to
                            // 0.
                            if (m_MovePos > m_PanelSize / 2f)
                            {
                                PosDirSize = m_PanelSize;
                                m_MoveDir = EMoveDir.Right;
                            }
                            else if (m_MovePos < -m_PanelSize / 2f)
                            {
                                PosDirSize = -m_PanelSize;
                                m_MoveDir = EMoveDir.Left;
                            }
                            else
                            {
                                PosDirSize = 0;
                                m_MoveDir = EMoveDir.None;
                            }
                        }
                        else
                        {
                            PosDirSize = 0;
                            m_MoveDir = EMoveDir.None;
                        }
                    }
                    // 動ける方向ではないなら。
                    if (m_MovingCallBack != null)
                    {
                        if (m_MovingCallBack(false) == false)
                        {
                            PosDirSize = 0;
                            m_MoveDir = EMoveDir.None;
                        }
                    }

                    float time = Mathf.Abs(Mathf.Abs(PosDirSize) - Mathf.Abs(m_MovePos)) / m_PanelSize * AUTO_MOVE_TIME;
                    m_MoveAction.MoveTime(PosDirSize, time, CCounter.EType.Decele);
                    CSystem.CoroutineStart(AutoMove());
                    // Both flags are cleared here, so the next drag does not end at once.
                    m_bForcedTermination = false;
                    m_bRepair = false;
                    return false;
                }

                return true;
            });
        }
        // 自動寄せのコルーチン
        IEnumerator AutoMove()
        {
            m_bAutoPlaying = true;
            yield return new WaitWhile(() =>
            {
                TapNgUpdate();
                // During easing the callback receives true; a refusal only clears the reported
                // direction, while the easing still runs to its target.
                if (m_MovingCallBack != null) if (m_MovingCallBack(true) == false) m_MoveDir = EMoveDir.None;
                m_MoveAction.Update();
                m_MovePos = m_MoveAction.GetPos();
                // Easing goes on until CPos1Move reports it has stopped; m_MovePos follows its
                // position each frame.
                return m_MoveAction.IsMove();
            });
            // 動けない方向なら
            if (m_MovingCallBack != null) if (m_MovingCallBack(true) == false) m_MoveDir = EMoveDir.None;
            // The end callback gets Left, Right or None after the callback's final check.
            if (m_MoveEndCallBack != null) m_MoveEndCallBack(m_MoveDir);
            if (m_bBtnTapNg)
                CBtnTapNg.Set(false);
            m_bBtnTapNg = false;
            // Clearing m_bPlaying last lets Start and StartPage run again.
            m_bPlaying = false;
            m_bAutoPlaying = false;
        }

        /// <summary>移動中か取得</summary>
        public bool IsPlaying()
        {
            return m_bPlaying;
        }
        /// <summary>自動移動中か？</summary>
        public bool IsAutoPlaying()
        {
            return m_bAutoPlaying;
        }
        /// <summary>現在の移動量を取得</summary>
        public float GetMovePos()
        {
            return m_MovePos;
        }
        /// <summary>位置を初期化</summary>
        public void PosInit()
        {
            m_StartPos = 0;
            m_MovePos = 0;
        }
        /// <summary>動量を取得</summary>
        public float GetMoveLen()
        {
            return m_StartPos - m_MovePos;
        }
        /// <summary>強制終了</summary>
        public void ForcedTermination()
        {
            // Takes effect on the drag coroutine's next frame, which then eases by the usual
            // half-panel rule.
            m_bForcedTermination = true;
        }
        /// <summary>強制終了中か取得</summary>
        public bool IsForcedTermination()
        {
            return m_bForcedTermination;
        }
        /// <summary>強制終了リペイア</summary>
        public void ForcedTerminationRepair()
        {
            // Unlike ForcedTermination, the easing that follows this ends at 0 whatever the
            // offset.
            m_bRepair = true;
            m_bForcedTermination = true;
        }
        /// <summary>フリック有効設定</summary>
        public void SetFlickActive(bool i_Sw)
        {
            if (i_Sw)
                m_Input.FlickActiveOn(m_CanvasRectTrans);
            else
                m_Input.FlickActiveOff();
        }
        /// <summary>有効状態取得</summary>
        public bool IsFlickActive()
        {
            return m_Input.IsFlickActive();
        }
        /// <summary>スライド不能設定</summary>
        public void SetSlideNg(bool i_Sw)
        {
            // While set, drags snap back to 0, flicks are ignored and StartPage does nothing.
            m_bSlideNg = i_Sw;
        }
        /// <summary>スライド不能状態取得</summary>
        public bool IsSlideNg()
        {
            return m_bSlideNg;
        }
        #endregion
    }
}
