// Stand-in for Unity UI (Selectable and its controls: Button, Toggle, ToggleGroup, Slider, Scrollbar): not available here, so the game's scripts run on this plain version. Values are kept and events raised as Unity does; nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	[System.Serializable]
	public struct ColorBlock {
		public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
		public float colorMultiplier, fadeDuration;
		public static ColorBlock defaultColorBlock {
			get {
				return new ColorBlock {
					normalColor = new Color32(255, 255, 255, 255), highlightedColor = new Color32(245, 245, 245, 255),
					pressedColor = new Color32(200, 200, 200, 255), selectedColor = new Color32(245, 245, 245, 255),
					disabledColor = new Color32(200, 200, 200, 128), colorMultiplier = 1.0f, fadeDuration = 0.1f
				};
			}
		}
	}

	[System.Serializable]
	public struct SpriteState {
		public Sprite highlightedSprite, pressedSprite, selectedSprite, disabledSprite;
	}

	[System.Serializable]
	public class AnimationTriggers {
		public string normalTrigger = "Normal", highlightedTrigger = "Highlighted", pressedTrigger = "Pressed", selectedTrigger = "Selected", disabledTrigger = "Disabled";
	}

	[DisallowMultipleComponent]
	public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler {
		public enum Transition { None, ColorTint, SpriteSwap, Animation }
		protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

		[SerializeField] private Transition m_Transition = Transition.ColorTint;
		[SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
		[SerializeField] private SpriteState m_SpriteState;
		[SerializeField] private AnimationTriggers m_AnimationTriggers = new AnimationTriggers();
		[SerializeField] private bool m_Interactable = true;
		private Graphic m_TargetGraphic;
		private bool isPointerInside, isPointerDown, hasSelection;

		public Transition transition { get { return m_Transition; } set { m_Transition = value; OnSetProperty(); } }
		public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; OnSetProperty(); } }
		public SpriteState spriteState { get { return m_SpriteState; } set { m_SpriteState = value; OnSetProperty(); } }
		public AnimationTriggers animationTriggers { get { return m_AnimationTriggers; } set { m_AnimationTriggers = value; OnSetProperty(); } }
		public Graphic targetGraphic { get { return m_TargetGraphic; } set { m_TargetGraphic = value; OnSetProperty(); } }
		public Image image { get { return m_TargetGraphic as Image; } set { m_TargetGraphic = value; } }
		public bool interactable {
			get { return m_Interactable; }
			set {
				if (m_Interactable == value) return;
				m_Interactable = value;
				if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) EventSystem.current.SetSelectedGameObject(null);
				OnSetProperty();
			}
		}

		// Interactable when set so and no CanvasGroup above forbids it (up to one that ignores parent groups).
		public virtual bool IsInteractable() {
			if (!m_Interactable) return false;
			for (var t = transform; t != null; t = t.parent) {
				foreach (var g in t.gameObject.GetComponents<CanvasGroup>()) {
					if (g.enabled && !g.interactable) return false;
					if (g.ignoreParentGroups) return true;
				}
			}
			return true;
		}

		private SelectionState currentSelectionState {
			get {
				if (!IsInteractable()) return SelectionState.Disabled;
				if (isPointerDown) return SelectionState.Pressed;
				if (hasSelection) return SelectionState.Selected;
				if (isPointerInside) return SelectionState.Highlighted;
				return SelectionState.Normal;
			}
		}

		// A prefab's button targets the graphic beside it.
		protected override void Awake() { if (m_TargetGraphic == null) m_TargetGraphic = UIUtil.Find<Graphic>(gameObject); }

		protected override void OnEnable() {
			base.OnEnable();
			if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject) hasSelection = true;
			isPointerDown = false;
			// Unlike Unity, which applies the state at once on enable, this stub's colour tint
			// fades in over fadeDuration, because DoStateTransition has no instant flag.
			DoStateTransition(currentSelectionState);
		}

		protected override void OnDisable() {
			isPointerInside = isPointerDown = hasSelection = false;
			// Unity also fires the normal trigger when the transition is Animation. This stub
			// resets only tint and sprite, so an Animator keeps its last trigger after disable.
			if (m_Transition == Transition.ColorTint && m_TargetGraphic != null) m_TargetGraphic.CrossFadeColor(Color.white, 0f, true, true);
			if (m_Transition == Transition.SpriteSwap && image != null) image.overrideSprite = null;
			base.OnDisable();
		}

		private void OnSetProperty() { if (isActiveAndEnabled) DoStateTransition(currentSelectionState); }

		// As Unity: the target graphic's tint, the image's sprite, or an Animator trigger follows the state.
		private void DoStateTransition(SelectionState state) {
			if (!gameObject.activeInHierarchy) return;
			Color tint; Sprite sprite; string trigger;
			switch (state) {
				case SelectionState.Highlighted: tint = m_Colors.highlightedColor; sprite = m_SpriteState.highlightedSprite; trigger = m_AnimationTriggers.highlightedTrigger; break;
				case SelectionState.Pressed: tint = m_Colors.pressedColor; sprite = m_SpriteState.pressedSprite; trigger = m_AnimationTriggers.pressedTrigger; break;
				case SelectionState.Selected: tint = m_Colors.selectedColor; sprite = m_SpriteState.selectedSprite; trigger = m_AnimationTriggers.selectedTrigger; break;
				case SelectionState.Disabled: tint = m_Colors.disabledColor; sprite = m_SpriteState.disabledSprite; trigger = m_AnimationTriggers.disabledTrigger; break;
				default: tint = m_Colors.normalColor; sprite = null; trigger = m_AnimationTriggers.normalTrigger; break;
			}
			switch (m_Transition) {
				case Transition.ColorTint:
					if (m_TargetGraphic != null) m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, m_Colors.fadeDuration, true, true);
					break;
				case Transition.SpriteSwap:
					if (image != null) image.overrideSprite = sprite;
					break;
				case Transition.Animation:
					var anim = UIUtil.Find<Animator>(gameObject);
					if (anim == null || !anim.isActiveAndEnabled || anim.runtimeAnimatorController == null || string.IsNullOrEmpty(trigger)) break;
					anim.ResetTrigger(m_AnimationTriggers.normalTrigger);
					anim.ResetTrigger(m_AnimationTriggers.highlightedTrigger);
					anim.ResetTrigger(m_AnimationTriggers.pressedTrigger);
					anim.ResetTrigger(m_AnimationTriggers.selectedTrigger);
					anim.ResetTrigger(m_AnimationTriggers.disabledTrigger);
					anim.SetTrigger(trigger);
					break;
			}
		}

		private void EvaluateAndTransitionToSelectionState() { if (IsActive() && IsInteractable()) DoStateTransition(currentSelectionState); }

		public virtual void OnPointerDown(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left) return;
			// Unity also skips selecting when navigation mode is None. This stub has no
			// navigation, so any interactable selectable is always selected on a left press.
			if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
			isPointerDown = true;
			EvaluateAndTransitionToSelectionState();
		}
		public virtual void OnPointerUp(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left) return;
			isPointerDown = false;
			EvaluateAndTransitionToSelectionState();
		}
		public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; EvaluateAndTransitionToSelectionState(); }
		public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; EvaluateAndTransitionToSelectionState(); }
		public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; EvaluateAndTransitionToSelectionState(); }
		public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; EvaluateAndTransitionToSelectionState(); }
	}

	public class Button : Selectable, IPointerClickHandler, ISubmitHandler {
		[System.Serializable]
		public class ButtonClickedEvent : UnityEvent { }

		[SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
		public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

		private void Press() {
			if (!IsActive() || !IsInteractable()) return;
			m_OnClick.Invoke();
		}

		public virtual void OnPointerClick(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left) return;
			Press();
		}

		/// <summary>
		/// Unity's submit also shows the pressed state briefly before returning to normal. This
		/// stub only raises onClick.
		/// </summary>
		public virtual void OnSubmit(BaseEventData eventData) { Press(); }
	}

	public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler {
		[System.Serializable]
		public class ToggleEvent : UnityEvent<bool> { }

		private ToggleGroup m_Group;
		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] private bool m_IsOn;

		public ToggleGroup group { get { return m_Group; } set { SetToggleGroup(value, true); } }
		public bool isOn { get { return m_IsOn; } set { Set(value); } }
		public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

		protected override void OnEnable() { base.OnEnable(); SetToggleGroup(m_Group, false); }
		protected override void OnDisable() { SetToggleGroup(null, false); base.OnDisable(); }

		private void SetToggleGroup(ToggleGroup newGroup, bool setMemberValue) {
			if (m_Group != null) m_Group.UnregisterToggle(this);
			if (setMemberValue) m_Group = newGroup;
			if (newGroup != null && IsActive()) newGroup.RegisterToggle(this);
			if (newGroup != null && isOn && IsActive()) newGroup.NotifyToggleOn(this);
		}

		// As Unity: turning on turns the group's others off; the group may keep the last one on.
		private void Set(bool value, bool sendCallback = true) {
			if (m_IsOn == value) return;
			m_IsOn = value;
			if (m_Group != null && m_Group.isActiveAndEnabled && IsActive()) {
				if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff)) {
					m_IsOn = true;
					m_Group.NotifyToggleOn(this, sendCallback);
				}
			}
			// Unity also fades the toggle's checkmark graphic here. This stub has no graphic, so
			// only the value and onValueChanged change.
			if (sendCallback) onValueChanged.Invoke(m_IsOn);
		}

		private void InternalToggle() {
			if (!IsActive() || !IsInteractable()) return;
			isOn = !isOn;
		}

		public virtual void OnPointerClick(PointerEventData eventData) {
			if (eventData.button != PointerEventData.InputButton.Left) return;
			InternalToggle();
		}

		public virtual void OnSubmit(BaseEventData eventData) { InternalToggle(); }
	}

	/// <summary>
	/// Unlike Unity, this group does not turn on a toggle at startup when none is on and
	/// allowSwitchOff is false. The rule is only enforced later, when a member is switched off.
	/// </summary>
	[DisallowMultipleComponent]
	public class ToggleGroup : UIBehaviour {
		[SerializeField] private bool m_AllowSwitchOff;
		private readonly List<Toggle> m_Toggles = new List<Toggle>();

		public bool allowSwitchOff { get { return m_AllowSwitchOff; } set { m_AllowSwitchOff = value; } }

		/// <summary>
		/// Unity throws when the toggle is not registered in this group. This stub turns the others
		/// off anyway.
		/// </summary>
		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true) {
			foreach (var t in m_Toggles.ToArray()) {
				if (t == toggle) continue;
				if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
			}
		}
		public void UnregisterToggle(Toggle toggle) { m_Toggles.Remove(toggle); }
		public void RegisterToggle(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
		public bool AnyTogglesOn() { return m_Toggles.Find(x => x.isOn) != null; }
	}

	/// <summary>
	/// Unlike Unity, the slider has no drag, keyboard-step, fill or handle handling here, and no
	/// SetValueWithoutNotify. Its value changes only through the setters, and every change raises
	/// onValueChanged.
	/// </summary>
	public class Slider : Selectable {
		[System.Serializable]
		public class SliderEvent : UnityEvent<float> { }

		[SerializeField] private float m_MinValue;
		[SerializeField] private float m_MaxValue = 1;
		[SerializeField] private bool m_WholeNumbers;
		[SerializeField] protected float m_Value;
		[SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

		public float minValue { get { return m_MinValue; } set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value); } }
		public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value); } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value); } }
		public virtual float value { get { return wholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value); } }
		public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		// As Unity: clamped to min..max (rounded when whole numbers); onValueChanged only on a change.
		protected virtual void Set(float input) {
			float newValue = Mathf.Clamp(input, minValue, maxValue);
			if (wholeNumbers) newValue = Mathf.Round(newValue);
			if (m_Value == newValue) return;
			m_Value = newValue;
			m_OnValueChanged.Invoke(newValue);
		}
	}

	public class Scrollbar : Selectable {
		[System.Serializable]
		public class ScrollEvent : UnityEvent<float> { }

		[SerializeField] private float m_Value;
		[SerializeField] private float m_Size = 0.2f;
		[SerializeField] private ScrollEvent m_OnValueChanged = new ScrollEvent();

		public float value { get { return m_Value; } set { Set(value); } }
		public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
		public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

		private void Set(float input) {
			float old = m_Value;
			m_Value = Mathf.Clamp01(input);
			if (old != m_Value) m_OnValueChanged.Invoke(m_Value);
		}
	}
}
