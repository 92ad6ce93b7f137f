/*
 * Spawns an effect wherever a touch begins: each frame with a new touch, it clones the prefab
 * under this object, scales it evenly, places it on the parent canvas and plays it.
 */
namespace Galvarex.Game
{
    using UnityEngine;
    using SelbeDex;
    using DG.Tweening;

	/// <summary>
	/// タップポイントに表示するエフェクト(SimpleAnimation不使用版)
	/// </summary>
	public class CTouchEffect : MonoBehaviour
	{
		[SerializeField]
		private Canvas m_Canvas;                // エフェクト用キャンバス
        [SerializeField]
        private GameObject m_TouchMaterial;		// タッチ時に生成するエフェクトのGameObject
		[SerializeField]
		private float m_Scale;					// エフェクトに変更をかけるスケール

		/// <summary>
		/// Created in Start; until then Update checks for no touches.
		/// </summary>
		private CInput m_Input;                  // 入力判定用

		// 開始処理
		void Start() {
			m_Input = new CInput();
			CCanvasOrder.SetPriority(m_Canvas, CCanvasOrder.EPriority.TapEffect);
		}

		// 更新処理
		private void Update() {
            //タップ(マウス使用)を検知する
            if (m_Input != null) {
				if (m_Input.IsTouchStart()) {
					GameObject l_Efk = CGameObjCtr.Clone(m_TouchMaterial, transform);
					Transform l_EfkTransform = l_Efk.GetComponent<Transform>();
					l_EfkTransform.localScale = new Vector3(m_Scale, m_Scale, m_Scale);

					GameObject l_Camera = CGameObjCtr.SearchParentCanvas(l_Efk, true);
					// With no parent canvas found, the clone keeps its default position.
					if (l_Camera != null) {
						RectTransform l_CameraTransform = l_Camera.GetComponent<RectTransform>();
						Vector2 l_Pos = m_Input.GetTouchPosition();
						// Treats the touch position as a fraction of the canvas, centered at 0.5:
						// x 0.75 on a 1080-wide canvas gives (0.25 × 1080) = 270 right of center.
						float l_X = ((l_Pos.x - 0.5f) * l_CameraTransform.sizeDelta.x);
						float l_Y = ((l_Pos.y - 0.5f) * l_CameraTransform.sizeDelta.y);
						l_EfkTransform.localPosition = new Vector3(l_X, l_Y, 0.0f);
					}

					CEffect.Play(l_Efk, 0, 1.0f);
				}
            }
        }
	}
}
