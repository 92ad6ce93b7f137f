// Stand-in for Unity's input module (StandaloneInputModule, stub-only entry point): not available here, so host/ sends its clicks and typing through this plain version.
namespace UnityEngine.EventSystems {
	public static class HostInput {
		private static GameObject s_Hovered;

		// As a mouse does: the pointer moves onto go (exit from the old hover, enter up go's parents), then pointer down,
		// up and click, each bubbling up the parents to the first handler, as StandaloneInputModule sends them.
		// Returns whether anything handled the press or the click.
		public static bool Click(GameObject go) { return Hold(go, 0, null); }

		// As a press held for `frames` frames (run by `frame`) before the release: the mouse button stays down meanwhile
		// (Input.GetMouseButton), as a long press's. With 0 frames, a click.
		public static bool Hold(GameObject go, int frames, System.Action frame) { return Drag(go, null, frames, frame); }

		// As a finger pressed on go that moves to `to` over `frames` frames (run by `frame`) and is lifted there: the mouse
		// stays down while its position (Input.mousePosition, which the game's CInput reads: the battle's rotation panels
		// turn so) goes from go's position to to's, and is released over `to` (no click unless `to` has go's click handler).
		// No drag events are sent: no code here handles them.
		// With no `to`, a press held in place (Hold), which leaves the mouse position as it is.
		public static bool Drag(GameObject go, GameObject to, int frames, System.Action frame) {
			if (go == null || !go.activeInHierarchy || !BlocksRaycasts(go)) return false;
			var es = EventSystem.current;
			var data = new PointerEventData(es) {
				pointerId = -1,
				button = PointerEventData.InputButton.Left,
				position = go.transform.position,
			};
			data.pointerCurrentRaycast = new RaycastResult { gameObject = go, screenPosition = data.position };
			Vector2 start = data.position, end = to != null ? (Vector2)to.transform.position : start;
			if (to != null) Input.mousePosition = start;

			MoveHover(go, data);
			// the mouse button itself goes down and up this frame, as a real click's does (Input.GetMouseButtonDown(0))
			Input.HostDown(KeyCode.Mouse0);
			if (frames == 0) Input.HostUp(KeyCode.Mouse0);

			// pointer down: the selection is dropped unless go selects; the first down handler up the parents is pressed
			data.eligibleForClick = true;
			data.pressPosition = data.position;
			data.pointerPressRaycast = data.pointerCurrentRaycast;
			if (es != null) {
				var sel = ExecuteEvents.GetEventHandler<ISelectHandler>(go);
				if (sel != es.currentSelectedGameObject) es.SetSelectedGameObject(null, data);
			}
			var pressed = ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
			if (pressed == null) pressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
			data.clickCount = 1;
			data.clickTime = Time.unscaledTime;
			data.pointerPress = pressed;
			data.rawPointerPress = go;
			data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(go);
			if (data.pointerDrag != null) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.initializePotentialDrag);

			for (int k = 0; k < frames; k++) {
				if (to != null) {
					var pos = Vector2.Lerp(start, end, (k + 1f) / frames);
					data.delta = pos - data.position;
					data.position = pos;
					Input.mousePosition = pos;
				}
				frame();
			}
			if (frames > 0) Input.HostUp(KeyCode.Mouse0);
			if (to != null) {
				data.pointerCurrentRaycast = new RaycastResult { gameObject = to, screenPosition = end };
				MoveHover(to, data);
				go = to;
			}

			// pointer up, then click when the press and release hit the same handler
			ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
			var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
			bool clicked = false;
			if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick) {
				clicked = ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
			}
			return pressed != null || clicked;
		}

		// As a finger on the screen where `camera` draws go (the middle of its mesh, else its position): the mouse goes down
		// there for one frame (run by `frame`) and is lifted; only what reads Input sees it (the battle's units, by a ray
		// from their camera through the touch), no UI event is sent. The pointer is put back after, as host's clicks, which
		// don't move it, would otherwise press there again. Returns the screen point. With `frames` above 1, the finger stays
		// that many frames (a long press).
		public static Vector3 Tap(GameObject go, Camera camera, System.Action frame, int frames = 1) {
			Vector3 p = go.transform.position, was = Input.mousePosition;
			if (go.TryGetComponent(out MeshFilter f) && f.sharedMesh.vertexCount > 0) p = go.transform.TransformPoint(f.sharedMesh.bounds.center);
			Input.mousePosition = p = camera.WorldToScreenPoint(p);
			Input.HostDown(KeyCode.Mouse0);
			for (int k = 0; k < frames; k++) frame();
			Input.HostUp(KeyCode.Mouse0);
			frame();
			Input.mousePosition = was;
			return p;
		}

		// A CanvasGroup above with blocksRaycasts off (up to one that ignores parent groups) hides go from the pointer.
		private static bool BlocksRaycasts(GameObject go) {
			for (var t = go.transform; t != null; t = t.parent) {
				foreach (var g in t.gameObject.GetComponents<CanvasGroup>()) {
					if (g.enabled && !g.blocksRaycasts) return false;
					if (g.ignoreParentGroups) return true;
				}
			}
			return true;
		}

		private static bool IsAncestorOrSelf(Transform t, GameObject of) {
			for (var p = of != null ? of.transform : null; p != null; p = p.parent) if (p == t) return true;
			return false;
		}

		private static void MoveHover(GameObject go, PointerEventData data) {
			var old = s_Hovered;
			if (old == go) { data.pointerEnter = go; return; }
			for (var t = old != null ? old.transform : null; t != null; t = t.parent) {
				if (IsAncestorOrSelf(t, go)) break;
				ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
				data.hovered.Remove(t.gameObject);
			}
			for (var t = go.transform; t != null; t = t.parent) {
				if (old != null && IsAncestorOrSelf(t, old)) break;
				ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
				data.hovered.Add(t.gameObject);
			}
			data.pointerEnter = go;
			s_Hovered = go;
		}

		// TMP_InputField or InputField on go, as when the user selects it, types the text and leaves it: the field is
		// selected (onSelect), its text set through its validation (onValueChanged when it changes), and it is left
		// (onEndEdit, onDeselect).
		public static bool Type(GameObject go, string text) {
			if (go == null || !go.activeInHierarchy) return false;
			TMPro.TMP_InputField tmp = null;
			UI.InputField field = null;
			UI.Selectable sel;
			if (go.TryGetComponent(out tmp)) {
				if (!tmp.IsActive() || !tmp.IsInteractable() || tmp.readOnly) return false;
				sel = tmp;
			}
			else if (go.TryGetComponent(out field)) {
				if (!field.IsActive() || !field.IsInteractable() || field.readOnly) return false;
				sel = field;
			}
			else return false;

			// As in Unity, where typing reaches the field through the event system, an exception in a listener is logged.
			var es = EventSystem.current;
			var data = new BaseEventData(es);
			try {
				if (es != null) es.SetSelectedGameObject(go, data);
				else sel.OnSelect(data);
				if (tmp != null) tmp.text = text;
				else field.text = text;
				if (es != null) es.SetSelectedGameObject(null, data);
				else sel.OnDeselect(data);
			}
			catch (System.Exception e) { Debug.LogException(e); }
			return true;
		}

		// The text shown by go (TMP_Text or Text on it), or null.
		public static string TextOf(GameObject go) {
			if (go == null) return null;
			TMPro.TMP_Text tmp;
			if (go.TryGetComponent(out tmp)) return tmp.text;
			UI.Text text;
			if (go.TryGetComponent(out text)) return text.text;
			return null;
		}
	}
}
