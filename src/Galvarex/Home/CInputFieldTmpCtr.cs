namespace Galvarex.Home
{
	using TMPro;

	/// <summary>
	/// Input restriction for a TMP_InputField: sets the first text, checks each typed character
	/// (newlines can be refused, then the owner's validate callback may change or refuse it by
	/// returning '\0'), and lets the owner rewrite the whole text on each change.
	/// </summary>
	public class CInputFieldTmpCtr
	{
		private TMP_InputField						m_InputField;
		private System.Func<string, int, char, char, char>	m_OnValidate;		// (text, index, typed char, char after this class's check) → char to insert
		private System.Func<string, string>			m_InputingText;			// text changed → text to keep
		private System.Action<string>				m_OnInvalid;			// a character was refused
		private bool								m_bNewLineNg;
		private bool								m_bRewriting;

		public CInputFieldTmpCtr(TMP_InputField i_InputField, string i_Text, System.Func<string, int, char, char, char> OnValidate = null, System.Func<string, string> InputingText = null, System.Action<string> OnInvalid = null)
		{
			m_InputField	= i_InputField;
			m_OnValidate	= OnValidate;
			m_InputingText	= InputingText;
			m_OnInvalid		= OnInvalid;

			m_InputField.text = i_Text ?? "";
			m_InputField.onValidateInput = _OnValidateInput;
			m_InputField.onValueChanged.AddListener(_OnValueChanged);
		}

		public void SetNewLineNg(bool i_bNg)
		{
			m_bNewLineNg = i_bNg;
		}

		public void SetLineType_MultiLineNewLine()
		{
			m_InputField.lineType = TMP_InputField.LineType.MultiLineNewline;
		}

		/// <summary>
		/// The text as entered, without newlines when they are refused.
		/// </summary>
		public string GetDecidedText()
		{
			string text = m_InputField.text ?? "";
			if (m_bNewLineNg)
			{
				text = text.Replace("\r", "").Replace("\n", "");
			}
			return text;
		}

		private char _OnValidateInput(string i_Text, int i_CharIndex, char i_AddedChar)
		{
			char c = i_AddedChar;
			if (m_bNewLineNg && (c == '\n' || c == '\r'))
			{
				c = '\0';
			}
			if (m_OnValidate != null)
			{
				c = m_OnValidate(i_Text, i_CharIndex, i_AddedChar, c);
			}
			if (c == '\0')
			{
				m_OnInvalid?.Invoke(i_Text);
			}
			return c;
		}

		private void _OnValueChanged(string i_Text)
		{
			if (m_bRewriting)
			{
				return;
			}
			string text = i_Text;
			if (m_bNewLineNg)
			{
				text = text.Replace("\r", "").Replace("\n", "");
			}
			if (m_InputingText != null)
			{
				text = m_InputingText(text);
			}
			if (text != i_Text)
			{
				m_bRewriting = true;
				m_InputField.text = text;
				m_bRewriting = false;
			}
		}
	}
}
