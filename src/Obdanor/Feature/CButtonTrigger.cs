namespace Obdanor.Feature {
	using UnityEngine;
	using UnityEngine.EventSystems;

	/// <summary>
	/// Buttonのイベントを登録
	/// IPointerDownHandler					ボタンを押したとき.
	/// IPointerUpHandler					ボタンを離したとき.
	/// IPointerEnterHandler				上に乗ったとき.
	/// IPointerExitHandler					上から去ったとき.
	/// </summary>
	public class CButtonTrigger : MonoBehaviour,
	IPointerDownHandler,
	IPointerUpHandler,
	IPointerEnterHandler,
	IPointerExitHandler {
		/// <summary>
		/// Each handler forwards the Unity EventSystems pointer event unchanged to the delegate
		/// CButton assigns.
		/// </summary>
		public delegate		void		EventCallBack( PointerEventData i_PointerEventData );

		public EventCallBack		m_PointerDownFunc;
		public EventCallBack	 	m_PointerUpFunc;
		public EventCallBack		m_PointerEnterFunc;
		public EventCallBack		m_PointerExitFunc;

		//************************************************************************/
		//			関数名:	OnPointerDown
		//		   機能概要:	押し下げした時のイベント.
		//			  引数:	i_PointerEventData	:	押したオブジェクト時の情報.
		//		    戻り値:	なし.
		//************************************************************************/
		public void OnPointerDown( PointerEventData	i_PointerEventData ) {
			// A handler with no delegate set does nothing, so the component can exist before
			// SetCallback runs.
			if( m_PointerDownFunc == null ) {
				return;
			}

			m_PointerDownFunc( i_PointerEventData );
		}

		//************************************************************************/
		//			関数名:	OnPointerUp
		//		   機能概要:	押し上げた時時のイベント.
		//			  引数:	i_PointerEventData	:	押したオブジェクト時の情報.
		//		    戻り値:	なし.
		//************************************************************************/
		public void OnPointerUp( PointerEventData	i_PointerEventData ) {
			if( m_PointerUpFunc == null ) {
				return;
			}

			m_PointerUpFunc( i_PointerEventData );
		}

		//************************************************************************/
		//			関数名:	OnPointerEnter
		//		   機能概要:	カーソルが入った時のイベント.
		//			  引数:	i_PointerEventData	:	ポインターイベント情報.
		//		    戻り値:	なし.
		//************************************************************************/
		public void OnPointerEnter( PointerEventData	i_PointerEventData ) {
			if(m_PointerEnterFunc == null) {
				return;
			}

			m_PointerEnterFunc( i_PointerEventData );
		}


		//************************************************************************/
		//			関数名:	OnPointerExit
		//		   機能概要:	カーソルが出た時のイベント.
		//			  引数:	i_PointerEventData	:	ポインターイベント情報.
		//		    戻り値:	なし.
		//************************************************************************/
		public void OnPointerExit(PointerEventData	i_PointerEventData) {
			if(m_PointerExitFunc == null) {
				return;
			}

			m_PointerExitFunc( i_PointerEventData );
		}
	}
}
