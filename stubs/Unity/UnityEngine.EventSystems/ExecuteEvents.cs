// Stand-in for Unity UI (ExecuteEvents, sending events to handler components): not available here, so the game's scripts run on this plain version.
using System.Collections.Generic;

namespace UnityEngine.EventSystems {
	public static class ExecuteEvents {
		public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

		public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter((PointerEventData)d);
		public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit((PointerEventData)d);
		public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown((PointerEventData)d);
		public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp((PointerEventData)d);
		public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick((PointerEventData)d);
		public static EventFunction<IInitializePotentialDragHandler> initializePotentialDrag { get; } = (h, d) => h.OnInitializePotentialDrag((PointerEventData)d);
		public static EventFunction<ISelectHandler> selectHandler { get; } = (h, d) => h.OnSelect(d);
		public static EventFunction<IDeselectHandler> deselectHandler { get; } = (h, d) => h.OnDeselect(d);

		// The handlers on target: components implementing T that are active and enabled (non-Behaviour components always count).
		private static List<T> GetEventList<T>(GameObject go) where T : IEventSystemHandler {
			var list = new List<T>();
			if (go == null || !go.activeInHierarchy) return list;
			foreach (var c in go.GetComponents<Component>()) {
				if (!(c is T)) continue;
				var b = c as Behaviour;
				if (b != null && !b.isActiveAndEnabled) continue;
				list.Add((T)(object)c);
			}
			return list;
		}

		// As Unity: every handler runs; an exception in one is logged.
		public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
			var list = GetEventList<T>(target);
			foreach (var h in list) {
				try { functor(h, eventData); }
				catch (System.Exception e) { Debug.LogException(e); }
			}
			return list.Count > 0;
		}

		// The first object from root up its parents with a handler gets the event.
		public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler {
			for (var t = root != null ? root.transform : null; t != null; t = t.parent) {
				if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
			}
			return null;
		}

		public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler { return GetEventList<T>(go).Count != 0; }

		public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler {
			for (var t = root != null ? root.transform : null; t != null; t = t.parent) {
				if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
			}
			return null;
		}
	}
}
