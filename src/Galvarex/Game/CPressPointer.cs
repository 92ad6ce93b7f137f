/*
 * Follows one held press or drag and reports its offset from the starting point each frame. Start
 * records the touch position and launches a coroutine that updates m_MovePos, calls the moving
 * callback every frame and, once the touch ends, calls the end callback and clears m_bPlaying.
 * CheckOverlap tests the current screen-space touch position against a given RectTransform.
 */
using System.Collections;
using SelbeDex;
using UnityEngine;

namespace Galvarex.Game
{
    ///<summary>マウス定常、もしくはタッチ定常を処理するクラス。</summary>
    public class CPressPointer
    {
        #region 外部処理用
        /// <summary>コールバックデリゲート</summary>
        public delegate void PointerCallBack();

        PointerCallBack m_MovingCallBack;
        PointerCallBack m_MoveEndCallBack;
        RectTransform m_CanvasRectTrans;
        Vector2 m_StartPos;
        Vector2 m_NowPos;
        Vector2 m_MovePos;
        bool m_bPlaying;
        CInput m_Input = new CInput();
        /// <summary>初期化</summary>
        public void Initialize(RectTransform i_CanvasRectTrans, PointerCallBack i_MovingCallBack, PointerCallBack i_MoveEndCallBack)
        {
            m_MovingCallBack = i_MovingCallBack;	//コールバックのセット（ムーヴ中とムーブ終了して自動ムーヴの二つ）
            m_MoveEndCallBack = i_MoveEndCallBack;
            m_CanvasRectTrans = i_CanvasRectTrans;	//canvasのrectTrans
        }
        /// <summary>スタート</summary>
        public void Start()
        {
            // Ignored while a press is already being followed, so this instance runs only one
            // coroutine at a time.
            if (m_bPlaying)
                return;
            m_StartPos = m_Input.GetTouchPosition();
            m_bPlaying = true;

            CSystem.CoroutineStart(Update());
        }
        IEnumerator Update()
        {
            yield return new WaitWhile(() =>
            {
                m_NowPos = m_Input.GetTouchPosition();
                // Each axis is scaled by the canvas size: a move of 0.1 in x on a 1080-wide canvas
                // gives 108.
                m_MovePos = (m_NowPos - m_StartPos) * m_CanvasRectTrans.sizeDelta;
                if (m_MovingCallBack != null)
                    m_MovingCallBack();
                if (m_Input.IsTouchEnd(true))
                {
                    // The moving callback has already run for this last frame before the end
                    // callback is called.
                    if (m_MoveEndCallBack != null)
                        m_MoveEndCallBack();
                    m_bPlaying = false;
                    return false;
                }
                return true;
            });
        }
        /// <summary>移動中か取得</summary>
        public bool IsPlaying()
        {
            return m_bPlaying;
        }
        /// <summary>現在の移動量を取得</summary>
        public Vector2 GetMovePos()
        {
            return m_MovePos;
        }
        /// <summary>指定したRectTransにかさなったか</summary>
        public bool CheckOverlap(RectTransform i_CheckRT)
        {
            Vector2 TouchPos = m_Input.GetTouchPositionScreen();
            return CGameObjCtr.CheckRectTransformOverlap(i_CheckRT, TouchPos);
        }
        #endregion

    }
}
