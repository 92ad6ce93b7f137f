// Stand-in for TextMesh Pro (TMP_Text, TextMeshProUGUI, TextMeshPro): not available here, so the game's scripts run on this plain version. The text and its settings are kept; sizes and the text info are worked out plainly from the text; nothing is drawn.
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro {
	public abstract class TMP_Text : MaskableGraphic {
		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected TMP_FontAsset m_fontAsset;
		[SerializeField] protected Material m_sharedMaterial;
		[SerializeField] protected Color m_fontColor = Color.white;
		[SerializeField] protected float m_fontSize = 36;
		[SerializeField] protected float m_fontSizeMin = 18;
		[SerializeField] protected float m_fontSizeMax = 72;
		[SerializeField] protected bool m_enableAutoSizing;
		[SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
		[SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
		[SerializeField] protected bool m_enableWordWrapping = true;
		[SerializeField] protected bool m_isRichText = true;
		[SerializeField] protected int m_maxVisibleCharacters = 99999;
		[SerializeField] protected float m_lineSpacing;
		protected TMP_TextInfo m_textInfo;

		public virtual string text { get { return m_text; } set { m_text = value ?? string.Empty; } }
		public void SetText(string sourceText) { text = sourceText; }
		public TMP_FontAsset font { get { return m_fontAsset; } set { m_fontAsset = value; } }
		public virtual Material fontSharedMaterial {
			get { return m_sharedMaterial != null ? m_sharedMaterial : (m_fontAsset != null ? m_fontAsset.material : null); }
			set { m_sharedMaterial = value; }
		}
		public Material fontMaterial { get { return fontSharedMaterial; } set { m_sharedMaterial = value; } }
		public override Color color { get { return m_fontColor; } set { m_fontColor = value; base.color = value; } }
		public float fontSize { get { return m_fontSize; } set { m_fontSize = value; } }
		public bool enableAutoSizing { get { return m_enableAutoSizing; } set { m_enableAutoSizing = value; } }
		public float fontSizeMin { get { return m_fontSizeMin; } set { m_fontSizeMin = value; } }
		public float fontSizeMax { get { return m_fontSizeMax; } set { m_fontSizeMax = value; } }
		public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }
		public float lineSpacing { get { return m_lineSpacing; } set { m_lineSpacing = value; } }
		public bool enableWordWrapping { get { return m_enableWordWrapping; } set { m_enableWordWrapping = value; } }
		public TextOverflowModes overflowMode { get { return m_overflowMode; } set { m_overflowMode = value; } }
		public bool richText { get { return m_isRichText; } set { m_isRichText = value; } }
		public int maxVisibleCharacters { get { return m_maxVisibleCharacters; } set { m_maxVisibleCharacters = value; } }

		// As after TMP's last mesh update: here worked out again on each read.
		public TMP_TextInfo textInfo {
			get {
				if (m_textInfo == null) m_textInfo = new TMP_TextInfo(this);
				string plain = StripTags(m_text);
				m_textInfo.characterCount = plain.Length;
				m_textInfo.lineCount = CountLines(plain, WrapWidth, out _);
				return m_textInfo;
			}
		}
		public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) { }

		// As TMP: the preferred width is that of the unwrapped text; the preferred height wraps at the current width.
		public float preferredWidth { get { return Measure(m_text, float.PositiveInfinity).x; } }
		public float preferredHeight { get { return Measure(m_text, WrapWidth).y; } }
		public Vector2 GetPreferredValues(string text) { return new Vector2(Measure(text, float.PositiveInfinity).x, Measure(text, WrapWidth).y); }

		private float WrapWidth { get { var r = rectTransform; return r != null && r.rect.width > 0 ? r.rect.width : float.PositiveInfinity; } }

		// The text without rich-text tags (<br> is a line feed).
		private string StripTags(string s) {
			if (string.IsNullOrEmpty(s)) return string.Empty;
			if (!m_isRichText) return s.Replace("\r", "");
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				if (s[i] == '<') {
					int close = s.IndexOf('>', i);
					if (close > i) {
						if (s.Substring(i + 1, close - i - 1).Trim().ToLowerInvariant() == "br") sb.Append('\n');
						i = close;
						continue;
					}
				}
				if (s[i] != '\r') sb.Append(s[i]);
			}
			return sb.ToString();
		}

		// Plain measure: a full-width character is one em wide, any other half an em; a line is 1.2 em high (plus line
		// spacing). Lines break at \n and, when wrapping, before a word that would pass maxWidth (inside a word, or
		// between full-width characters, when the word alone is too wide).
		private float CharWidth(char ch) { return (ch < 0x2E80 || (ch >= 0xFF61 && ch <= 0xFF9F) ? 0.5f : 1f) * m_fontSize; }
		private float LineHeight { get { return m_fontSize * 1.2f + m_lineSpacing * m_fontSize / 100f; } }

		private int CountLines(string plain, float maxWidth, out float widest) {
			widest = 0;
			if (plain.Length == 0) return 0;
			if (!m_enableWordWrapping) maxWidth = float.PositiveInfinity;
			int lines = 1, breakAt = -1, lineStart = 0;
			float x = 0;
			for (int i = 0; i < plain.Length; i++) {
				char ch = plain[i];
				if (ch == '\n') { widest = Mathf.Max(widest, x); lines++; x = 0; lineStart = i + 1; breakAt = -1; continue; }
				float w = CharWidth(ch);
				if (!char.IsWhiteSpace(ch) && x > 0 && x + w > maxWidth) {
					int from = breakAt > lineStart ? breakAt : i;
					float rest = 0;
					for (int k = from; k < i; k++) rest += CharWidth(plain[k]);
					widest = Mathf.Max(widest, x - rest);
					lines++; lineStart = from; breakAt = -1; x = rest;
				}
				if (char.IsWhiteSpace(ch)) breakAt = i + 1;
				else if (ch >= 0x2E80) breakAt = i;
				x += w;
			}
			widest = Mathf.Max(widest, x);
			return lines;
		}

		private Vector2 Measure(string s, float maxWidth) {
			float widest;
			int lines = CountLines(StripTags(s), maxWidth, out widest);
			return new Vector2(widest, lines * LineHeight);
		}
	}

	[DisallowMultipleComponent]
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(CanvasRenderer))]
	public class TextMeshProUGUI : TMP_Text, ILayoutElement {
		public override Material materialForRendering { get { return fontSharedMaterial; } }
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public virtual float minWidth { get { return 0; } }
		public virtual float flexibleWidth { get { return -1; } }
		public virtual float minHeight { get { return 0; } }
		public virtual float flexibleHeight { get { return -1; } }
		public virtual int layoutPriority { get { return 0; } }
	}

	[DisallowMultipleComponent]
	public class TextMeshPro : TMP_Text { }
}
