// Stand-in for Unity UI (EventSystems event data: BaseEventData, PointerEventData, RaycastResult): not available here, so the game's scripts run on this plain version.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
	public class BaseEventData {
		private readonly EventSystem m_EventSystem;
		public BaseEventData(EventSystem eventSystem) { m_EventSystem = eventSystem; }
		public GameObject selectedObject {
			get { return m_EventSystem != null ? m_EventSystem.currentSelectedGameObject : null; }
			set { if (m_EventSystem != null) m_EventSystem.SetSelectedGameObject(value, this); }
		}
	}

	public struct RaycastResult {
		public GameObject gameObject;
		public BaseRaycaster module;
		public Vector2 screenPosition;
		/// <summary>
		/// Only gameObject is checked here, while Unity's RaycastResult also needs a non-null
		/// module to count as valid.
		/// </summary>
		public bool isValid { get { return gameObject != null; } }
	}

	public class PointerEventData : BaseEventData {
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

		public GameObject pointerEnter { get; set; }
		public GameObject pointerPress { get; set; }
		public GameObject rawPointerPress { get; set; }
		public GameObject pointerDrag { get; set; }
		public RaycastResult pointerCurrentRaycast { get; set; }
		public RaycastResult pointerPressRaycast { get; set; }
		public List<GameObject> hovered = new List<GameObject>();
		public bool eligibleForClick { get; set; }
		public int pointerId { get; set; } = -1;
		public Vector2 position { get; set; }
		public Vector2 delta { get; set; }
		public Vector2 pressPosition { get; set; }
		public float clickTime { get; set; }
		public int clickCount { get; set; }
		public bool useDragThreshold { get; set; } = true;
		public bool dragging { get; set; }
		public InputButton button { get; set; } = InputButton.Left;
	}
}
