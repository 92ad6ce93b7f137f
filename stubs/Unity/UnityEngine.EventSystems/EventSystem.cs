// Stand-in for Unity UI (EventSystem and the raycaster base): not available here, so the game's scripts run on this plain version. Input comes only from host/ through HostInput.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
	public class EventSystem : UIBehaviour {
		private static readonly List<EventSystem> m_EventSystems = new List<EventSystem>();
		private GameObject m_CurrentSelected;
		private bool m_SelectionGuard;

		public static EventSystem current { get { return m_EventSystems.Count > 0 ? m_EventSystems[0] : null; } }
		public GameObject currentSelectedGameObject { get { return m_CurrentSelected; } }

		public void SetSelectedGameObject(GameObject selected) { SetSelectedGameObject(selected, new BaseEventData(this)); }

		// As Unity: the old selection is deselected, then the new one selected.
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) {
			if (m_SelectionGuard || selected == m_CurrentSelected) return;
			m_SelectionGuard = true;
			ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.deselectHandler);
			m_CurrentSelected = selected;
			ExecuteEvents.Execute(m_CurrentSelected, pointer, ExecuteEvents.selectHandler);
			m_SelectionGuard = false;
		}

		protected override void OnEnable() { base.OnEnable(); m_EventSystems.Add(this); }
		protected override void OnDisable() { m_EventSystems.Remove(this); base.OnDisable(); }
	}

	public abstract class BaseRaycaster : UIBehaviour {
		public abstract Camera eventCamera { get; }
		public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
	}
}
