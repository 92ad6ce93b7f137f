/*
 * Tracks a drag on a UI element through the EventSystems drag handlers. It records the start,
 * current, previous and end pointer positions, and a status that moves from BEGIN through ON to
 * END. Callers poll the Is queries. Only StatusNone or Init sets the status back to NONE, so END
 * stays set until the caller clears it.
 */
namespace Galvarex.Home
{
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;


	public class CScrollDrag : MonoBehaviour , IBeginDragHandler, IDragHandler, IEndDragHandler
	{
		#region variable

		// STATUSは上からタッチした順番に沿って並べています。
		private enum STATUS
		{
			NONE = 0,
			BEGIN,
			ON,
			END,
		}

		#endregion

		#region field

		public Vector2 m_BeginPos;		// メインの場所
		public Vector2 m_NowPos;		// 次行く場所
		public Vector2 m_EndPos;		// 終わりの場所
		public Vector2 m_OldPos;		// 古い場所

		private STATUS m_Status;        // 上の状態

        #endregion

        #region interface
        //------------------------------------

        // 押してない状態か
        public bool IsNone()
		{
			return m_Status == STATUS.NONE;
		}

		// 押す最初のタイミングか
		public bool IsBegin()
		{
			return m_Status == STATUS.BEGIN;
		}

		// 押してる時か
		public bool IsOn()
		{
			return m_Status == STATUS.ON;
		}

		// 押して指を離した時だけtrueになる
		// だから押し続けて止まっていてもfalse
		public bool IsEnd()
		{
			return m_Status == STATUS.END;
		}

        //  押してない状態
        public void StatusNone()
		{
			m_Status = STATUS.NONE;
		}

        // 初期化
        public void Init()
		{
			StatusNone();
		}


		//押し始め
		public void OnBeginDrag(PointerEventData data)
        {
			// All three positions start at the press point, so the first movement read before any
			// drag event is zero.
			m_BeginPos = m_NowPos = m_OldPos = data.position;
			m_Status = STATUS.BEGIN;
		}

		// 押してる時
		public void OnDrag(PointerEventData data)
		{
			// Keeping the prior position means m_NowPos minus m_OldPos gives the movement since
			// the last drag event.
			m_OldPos = m_NowPos;
			m_NowPos = data.position;
			m_Status = STATUS.ON;
		}

		// 押して離したら呼ばれる
		public void OnEndDrag(PointerEventData data)
        {
			m_EndPos = data.position;
			m_Status = STATUS.END;
		}
        #endregion
    }
}
