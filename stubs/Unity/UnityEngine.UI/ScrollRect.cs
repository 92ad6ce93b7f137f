// Stand-in for Unity UI (ScrollRect): not available here, so the game's scripts run on this plain version. Positions are worked out from the content and viewport rects; inertia runs on game time; nothing is drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	/// <summary>
	/// Unlike Unity, this stub has no drag or scroll-wheel handlers and no scrollbars. Content
	/// moves only through the normalized-position setters, velocity, or direct changes to its rect.
	/// scrollSensitivity is stored but never read here.
	/// </summary>
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : UIBehaviour {
		public enum MovementType { Unrestricted, Elastic, Clamped }
		[System.Serializable]
		public class ScrollRectEvent : UnityEvent<Vector2> { }

		private RectTransform m_Content;
		private RectTransform m_Viewport;
		[SerializeField] private bool m_Horizontal = true;
		[SerializeField] private bool m_Vertical = true;
		[SerializeField] private MovementType m_MovementType = MovementType.Elastic;
		[SerializeField] private bool m_Inertia = true;
		[SerializeField] private float m_DecelerationRate = 0.135f;
		[SerializeField] private float m_ScrollSensitivity = 1.0f;
		[SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
		private Vector2 m_Velocity;
		private Vector2 m_PrevPosition;
		private bool m_HasPrev;

		// On scene content the viewport and content are Unity's default "Viewport" and "Viewport/Content" children.
		public RectTransform content {
			get { if (m_Content == null) m_Content = UIUtil.BlankChild<RectTransform>(this, "Viewport/Content"); return m_Content; }
			set { m_Content = value; }
		}
		public RectTransform viewport {
			get { if (m_Viewport == null) m_Viewport = UIUtil.BlankChild<RectTransform>(this, "Viewport"); return m_Viewport; }
			set { m_Viewport = value; }
		}
		public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
		public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
		public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
		public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
		public float decelerationRate { get { return m_DecelerationRate; } set { m_DecelerationRate = value; } }
		public float scrollSensitivity { get { return m_ScrollSensitivity; } set { m_ScrollSensitivity = value; } }
		public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
		private RectTransform viewRect { get { return viewport != null ? viewport : transform as RectTransform; } }

		// Content and view bounds in the view's space.
		private void GetBounds(out Vector2 viewMin, out Vector2 viewMax, out Vector2 contentMin, out Vector2 contentMax) {
			var vr = viewRect;
			var v = vr != null ? vr.rect : new Rect();
			viewMin = v.min; viewMax = v.max;
			if (content == null || vr == null) { contentMin = viewMin; contentMax = viewMax; return; }
			var c = m_Content.rect;
			Vector3 a = vr.InverseTransformPoint(m_Content.TransformPoint(new Vector3(c.xMin, c.yMin, 0)));
			Vector3 b = vr.InverseTransformPoint(m_Content.TransformPoint(new Vector3(c.xMax, c.yMax, 0)));
			contentMin = new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y));
			contentMax = new Vector2(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
		}

		// As Unity: 0 when the content's start shows, 1 at its end.
		private float GetNormalized(int axis) {
			Vector2 viewMin, viewMax, contentMin, contentMax;
			GetBounds(out viewMin, out viewMax, out contentMin, out contentMax);
			float contentSize = contentMax[axis] - contentMin[axis], viewSize = viewMax[axis] - viewMin[axis];
			if (contentSize <= viewSize || Mathf.Approximately(contentSize, viewSize)) return viewMin[axis] > contentMin[axis] ? 1 : 0;
			return (viewMin[axis] - contentMin[axis]) / (contentSize - viewSize);
		}

		private void SetNormalizedPosition(float value, int axis) {
			if (content == null) return;
			Vector2 viewMin, viewMax, contentMin, contentMax;
			GetBounds(out viewMin, out viewMax, out contentMin, out contentMax);
			float hiddenLength = (contentMax[axis] - contentMin[axis]) - (viewMax[axis] - viewMin[axis]);
			float contentBoundsMinPosition = viewMin[axis] - value * hiddenLength;
			var localPosition = m_Content.localPosition;
			float newLocalPosition = localPosition[axis] + contentBoundsMinPosition - contentMin[axis];
			if (Mathf.Abs(localPosition[axis] - newLocalPosition) > 0.01f) {
				localPosition[axis] = newLocalPosition;
				m_Content.localPosition = localPosition;
				m_Velocity[axis] = 0;
			}
		}

		public float horizontalNormalizedPosition { get { return GetNormalized(0); } set { SetNormalizedPosition(value, 0); } }
		public float verticalNormalizedPosition { get { return GetNormalized(1); } set { SetNormalizedPosition(value, 1); } }
		public Vector2 normalizedPosition {
			get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
			set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
		}

		public virtual void StopMovement() { m_Velocity = Vector2.zero; }
		public virtual void SetLayoutHorizontal() { }
		public virtual void SetLayoutVertical() { }

		protected override void OnEnable() { base.OnEnable(); m_HasPrev = false; }
		protected override void OnDisable() { m_Velocity = Vector2.zero; base.OnDisable(); }

		// Inertia moves the content by its velocity, decaying by decelerationRate per second (kept inside the view
		// unless unrestricted); onValueChanged is raised in a frame the content moved, as Unity does in LateUpdate.
		protected virtual void LateUpdate() {
			if (m_Content == null) return;
			float dt = Time.unscaledDeltaTime;
			if (m_Velocity != Vector2.zero && dt > 0) {
				if (m_Inertia) {
					var p = m_Content.anchoredPosition;
					for (int axis = 0; axis < 2; axis++) {
						m_Velocity[axis] *= Mathf.Pow(m_DecelerationRate, dt);
						if (Mathf.Abs(m_Velocity[axis]) < 1) m_Velocity[axis] = 0;
						p[axis] += m_Velocity[axis] * dt;
					}
					if (!m_Horizontal) p.x = m_Content.anchoredPosition.x;
					if (!m_Vertical) p.y = m_Content.anchoredPosition.y;
					m_Content.anchoredPosition = p;
					// Elastic is treated like Clamped here: content past an edge snaps straight
					// back to it. Unity instead springs it back over its elasticity time.
					if (m_MovementType != MovementType.Unrestricted) {
						var n = normalizedPosition;
						if (n.x < 0 || n.x > 1) SetNormalizedPosition(Mathf.Clamp01(n.x), 0);
						if (n.y < 0 || n.y > 1) SetNormalizedPosition(Mathf.Clamp01(n.y), 1);
					}
				}
				else m_Velocity = Vector2.zero;
			}
			var pos = m_Content.anchoredPosition;
			if (m_HasPrev && pos != m_PrevPosition) m_OnValueChanged.Invoke(normalizedPosition);
			m_PrevPosition = pos;
			m_HasPrev = true;
		}
	}
}
