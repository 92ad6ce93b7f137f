// Stand-in for TextMesh Pro (TMP_InputField): not available here, so the game's scripts run on this plain version. Text is set by code or by host/ (HostInput.Type); validation and events follow TMP.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro {
	/// <summary>
	/// Text, focus and events are only fields here: unlike TMP there is no caret, selection or
	/// keystroke handling. The text changes only through the text property, and focus is a flag set
	/// by select, click or submit.
	/// </summary>
	public class TMP_InputField : Selectable, IPointerClickHandler, ISubmitHandler {
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
		public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
		public delegate char OnValidateInput(string text, int charIndex, char addedChar);
		[System.Serializable] public class SubmitEvent : UnityEvent<string> { }
		[System.Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[System.Serializable] public class SelectionEvent : UnityEvent<string> { }

		protected TMP_Text m_TextComponent;
		protected Graphic m_Placeholder;
		[SerializeField] private ContentType m_ContentType = ContentType.Standard;
		[SerializeField] private LineType m_LineType = LineType.SingleLine;
		[SerializeField] private CharacterValidation m_CharacterValidation = CharacterValidation.None;
		[SerializeField] private bool m_Password;
		[SerializeField] private int m_CharacterLimit;
		[SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();
		[SerializeField] private SubmitEvent m_OnSubmit = new SubmitEvent();
		[SerializeField] private SelectionEvent m_OnSelect = new SelectionEvent();
		[SerializeField] private SelectionEvent m_OnDeselect = new SelectionEvent();
		[SerializeField] private OnChangeEvent m_OnValueChanged = new OnChangeEvent();
		private OnValidateInput m_OnValidateInput;
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] private bool m_ReadOnly;
		private bool m_HasFocus;

		public string text { get { return m_Text; } set { SetText(value); } }
		// On scene content the text is TMP's default "Text Area/Text" child.
		public TMP_Text textComponent {
			get { if (m_TextComponent == null) m_TextComponent = UIUtil.BlankChild<TextMeshProUGUI>(this, "Text Area/Text"); return m_TextComponent; }
			set { m_TextComponent = value; UpdateLabel(); }
		}
		public Graphic placeholder { get { return m_Placeholder; } set { m_Placeholder = value; } }
		public ContentType contentType { get { return m_ContentType; } set { m_ContentType = value; EnforceContentType(); } }
		/// <summary>
		/// Unlike TMP, setting lineType or characterValidation does not switch contentType to
		/// Custom; only the field itself changes.
		/// </summary>
		public LineType lineType { get { return m_LineType; } set { m_LineType = value; } }
		public CharacterValidation characterValidation { get { return m_CharacterValidation; } set { m_CharacterValidation = value; } }
		public int characterLimit { get { return m_CharacterLimit; } set { m_CharacterLimit = Mathf.Max(0, value); } }
		public bool readOnly { get { return m_ReadOnly; } set { m_ReadOnly = value; } }
		public bool isFocused { get { return m_HasFocus; } }
		public SubmitEvent onEndEdit { get { return m_OnEndEdit; } set { m_OnEndEdit = value; } }
		public SubmitEvent onSubmit { get { return m_OnSubmit; } set { m_OnSubmit = value; } }
		public SelectionEvent onSelect { get { return m_OnSelect; } set { m_OnSelect = value; } }
		public SelectionEvent onDeselect { get { return m_OnDeselect; } set { m_OnDeselect = value; } }
		public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public OnValidateInput onValidateInput { get { return m_OnValidateInput; } set { m_OnValidateInput = value; } }

		private void EnforceContentType() {
			switch (m_ContentType) {
				case ContentType.Standard: case ContentType.Autocorrected: m_Password = false; m_CharacterValidation = CharacterValidation.None; break;
				case ContentType.IntegerNumber: m_LineType = LineType.SingleLine; m_Password = false; m_CharacterValidation = CharacterValidation.Integer; break;
				case ContentType.DecimalNumber: m_LineType = LineType.SingleLine; m_Password = false; m_CharacterValidation = CharacterValidation.Decimal; break;
				case ContentType.Alphanumeric: m_LineType = LineType.SingleLine; m_Password = false; m_CharacterValidation = CharacterValidation.Alphanumeric; break;
				case ContentType.Name: m_LineType = LineType.SingleLine; m_Password = false; m_CharacterValidation = CharacterValidation.Name; break;
				case ContentType.EmailAddress: m_LineType = LineType.SingleLine; m_Password = false; m_CharacterValidation = CharacterValidation.EmailAddress; break;
				case ContentType.Password: m_LineType = LineType.SingleLine; m_Password = true; m_CharacterValidation = CharacterValidation.None; break;
				case ContentType.Pin: m_LineType = LineType.SingleLine; m_Password = true; m_CharacterValidation = CharacterValidation.Digit; break;
			}
		}

		// As TMP's SetText (the filter is UIUtil.FilterText, shared with InputField).
		protected virtual void SetText(string value, bool sendCallback = true) {
			if (this.text == value) return;
			UIUtil.FilterText(ref m_Text, value, characterLimit, onValidateInput == null ? null : new System.Func<string, int, char, char>(onValidateInput), m_CharacterValidation.ToString());
			if (sendCallback) m_OnValueChanged.Invoke(m_Text);
			UpdateLabel();
		}

		protected void UpdateLabel() {
			if (m_TextComponent != null) m_TextComponent.text = m_Password ? new string('*', m_Text.Length) : m_Text;
			if (m_Placeholder != null) m_Placeholder.enabled = string.IsNullOrEmpty(m_Text);
		}

		/// <summary>
		/// Focus is set at once here, while TMP defers activation to its next update.
		/// </summary>
		public void ActivateInputField() { if (IsActive() && IsInteractable()) m_HasFocus = true; }
		public void DeactivateInputField(bool clearSelection = false) {
			if (!m_HasFocus) return;
			m_HasFocus = false;
			m_OnEndEdit.Invoke(m_Text);
		}

		public override void OnSelect(BaseEventData eventData) {
			base.OnSelect(eventData);
			m_OnSelect.Invoke(m_Text);
			ActivateInputField();
		}
		public override void OnDeselect(BaseEventData eventData) {
			DeactivateInputField();
			base.OnDeselect(eventData);
			m_OnDeselect.Invoke(m_Text);
		}
		public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) ActivateInputField(); }
		public virtual void OnSubmit(BaseEventData eventData) {
			if (!IsActive() || !IsInteractable()) return;
			if (!m_HasFocus) ActivateInputField();
			else { m_OnSubmit.Invoke(m_Text); DeactivateInputField(); }
		}

		protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }
		/// <summary>
		/// Only the focus flag is cleared here, without the DeactivateInputField call that TMP's
		/// OnDisable makes, so disabling a focused field raises no onEndEdit.
		/// </summary>
		protected override void OnDisable() { m_HasFocus = false; base.OnDisable(); }
	}
}
