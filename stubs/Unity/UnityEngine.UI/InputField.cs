// Stand-in for Unity UI (InputField, the legacy text input): not available here, so the game's scripts run on this plain version. Text is set by code or by host/ (HostInput.Type); events are raised as Unity does.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public class InputField : Selectable {
		public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);
		[System.Serializable] public class SubmitEvent : UnityEvent<string> { }
		[System.Serializable] public class OnChangeEvent : UnityEvent<string> { }

		protected Text m_TextComponent;
		[SerializeField] private CharacterValidation m_CharacterValidation = CharacterValidation.None;
		[SerializeField] private int m_CharacterLimit;
		[SerializeField] private SubmitEvent m_OnDidEndEdit = new SubmitEvent();
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		private OnValidateInput m_OnValidateInput;
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] private bool m_ReadOnly;
		private bool m_HasFocus;

		public string text { get { return m_Text; } set { SetText(value); } }
		// On scene content the text is Unity's default "Text" child.
		public Text textComponent {
			// In Unity this getter returns only the assigned Text, or null when none is assigned.
			// This stub instead finds or makes a blank "Text" child on scene content.
			get { if (m_TextComponent == null) m_TextComponent = UIUtil.BlankChild<Text>(this, "Text"); return m_TextComponent; }
			set { m_TextComponent = value; }
		}
		public CharacterValidation characterValidation { get { return m_CharacterValidation; } set { m_CharacterValidation = value; } }
		public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Mathf.Max(0, value); } }
		public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
		public bool isFocused { get { return m_HasFocus; } }
		public SubmitEvent onEndEdit { get { return m_OnDidEndEdit; } set { m_OnDidEndEdit = value; } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public OnValidateInput onValidateInput { get { return m_OnValidateInput; } set { m_OnValidateInput = value; } }

		// As Unity's SetText (the filter is UIUtil.FilterText, shared with TMP_InputField).
		protected virtual void SetText(string value, bool sendCallback = true) {
			if (this.text == value) return;
			UIUtil.FilterText(ref m_Text, value, characterLimit, onValidateInput == null ? null : new System.Func<string, int, char, char>(onValidateInput), m_CharacterValidation.ToString());
			if (sendCallback) m_OnValueChanged.Invoke(m_Text);
			if (m_TextComponent != null) m_TextComponent.text = m_Text;
		}

		/// <summary>
		/// Unity sets isFocused only on the next LateUpdate after this call, while this stub sets
		/// it at once.
		/// </summary>
		public void ActivateInputField() { if (IsActive() && IsInteractable()) m_HasFocus = true; }
		public void DeactivateInputField() {
			if (!m_HasFocus) return;
			m_HasFocus = false;
			m_OnDidEndEdit.Invoke(m_Text);
		}
		public override void OnSelect(BaseEventData eventData) { base.OnSelect(eventData); ActivateInputField(); }
		public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); base.OnDeselect(eventData); }
	}
}
