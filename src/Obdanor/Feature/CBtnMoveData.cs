/*
 * Holds the drag sample that CButton.Update passes to the move callback; plain fields are in
 * canvas units, _Match fields are multiplied by the canvas scale.
 */
namespace Obdanor.Feature {
	using UnityEngine;

	//************************************************************************/
	//									ボタンコールバックムーブクラス.
	//************************************************************************/
	public class CBtnMoveData {

		public Vector2 m_MoveLen;
		public Vector2 m_ObjMovePos;
		public Vector2 m_TouchPos;
		public Vector2 m_StartTouchPos;
		public Vector2 m_MoveLen_Match;
		public Vector2 m_ObjMovePos_Match;
		public Vector2 m_TouchPos_Match;
		public Vector2 m_StartTouchPos_Match;
	}
}
