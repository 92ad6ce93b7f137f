using UnityEngine;

namespace Galvarex.Home
{
	/// <summary>
	/// A text note set on an object of a prefab, read by the code that sets the prefab up (for
	/// example the name of the map an event opening effect shows).
	/// </summary>
	public class CComment : MonoBehaviour
	{
		[SerializeField]
		private string m_Text = "";

		public string GetText()
		{
			return m_Text;
		}
	}
}
