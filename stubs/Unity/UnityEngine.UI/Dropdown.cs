// Stand-in for Unity UI (Dropdown, the legacy dropdown): not available here, so the game's scripts run on this plain version. Options and value are kept and onValueChanged raised as Unity does; the list is never shown.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI {
	public class Dropdown : Selectable {
		[System.Serializable]
		public class OptionData {
			public string text;
			public Sprite image;
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
		}
		[System.Serializable]
		public class DropdownEvent : UnityEvent<int> { }

		[SerializeField] private int m_Value;
		[SerializeField] private List<OptionData> m_Options = new List<OptionData>();
		[SerializeField] private DropdownEvent m_OnValueChanged = new DropdownEvent();

		public List<OptionData> options { get { return m_Options; } set { m_Options = value; } }
		public DropdownEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
		public int value {
			get { return m_Value; }
			set {
				if (value == m_Value || m_Options.Count == 0) return;
				m_Value = Mathf.Clamp(value, 0, m_Options.Count - 1);
				m_OnValueChanged.Invoke(m_Value);
			}
		}
		public void AddOptions(List<string> options) { foreach (var s in options) m_Options.Add(new OptionData(s)); }
		public void ClearOptions() { m_Options.Clear(); m_Value = 0; }
	}
}
