// Stand-in for Unity UI (Text, the legacy text component): not available here, so the game's scripts run on this plain version. The text is kept; nothing is drawn.
namespace UnityEngine.UI {
	public class Text : MaskableGraphic {
		[SerializeField] protected string m_Text = string.Empty;
		[SerializeField] private int m_FontSize = 14;

		public virtual string text { get { return m_Text; } set { m_Text = string.IsNullOrEmpty(value) ? "" : value; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
	}
}
