// Stand-in for TextMesh Pro (TMP_Dropdown): not available here, so the game's scripts run on this plain version. Options and value are kept and events raised as TMP does; the list is never shown.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro {
	public class TMP_Dropdown : Selectable {
		[System.Serializable]
		public class OptionData {
			[SerializeField] private string m_Text;
			[SerializeField] private Sprite m_Image;
			public string text { get { return m_Text; } set { m_Text = value; } }
			public Sprite image { get { return m_Image; } set { m_Image = value; } }
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
		}
		[System.Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		private TMP_Text m_CaptionText;
		[SerializeField] private int m_Value;
		[SerializeField] private List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

		// On scene content the caption is TMP's default "Label" child, shown from Start on.
		public TMP_Text captionText {
			get { if (m_CaptionText == null) { m_CaptionText = UIUtil.BlankChild<TextMeshProUGUI>(this, "Label"); RefreshShownValue(); } return m_CaptionText; }
			set { m_CaptionText = value; RefreshShownValue(); }
		}
		public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }
		public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public int value { get { return m_Value; } set { SetValue(value); } }

		private void SetValue(int value, bool sendCallback = true) {
			if (value == m_Value || options.Count == 0) return;
			m_Value = Mathf.Clamp(value, 0, options.Count - 1);
			RefreshShownValue();
			if (sendCallback) m_OnValueChanged.Invoke(m_Value);
		}

		public void RefreshShownValue() {
			var data = options.Count > 0 ? options[Mathf.Clamp(m_Value, 0, options.Count - 1)] : null;
			if (m_CaptionText != null) m_CaptionText.text = data != null && data.text != null ? data.text : "";
		}

		public void AddOptions(List<OptionData> options) { this.options.AddRange(options); RefreshShownValue(); }
		public void AddOptions(List<string> options) { foreach (var s in options) this.options.Add(new OptionData(s)); RefreshShownValue(); }
		public void ClearOptions() { options.Clear(); m_Value = 0; RefreshShownValue(); }

		protected override void Start() { base.Start(); _ = captionText; RefreshShownValue(); }
	}
}
