/*
 * Shows one information entry's title and date in a detail panel: Open activates the panel and
 * fills its two texts, and the back button hides it again. Init must run before Open to register
 * the back button, Update pumps the button controller every frame, and callers poll IsEnd to learn
 * that the panel was closed.
 */
namespace Galvarex.Home
{
	using UnityEngine;
	using UnityEngine.UI;
	using Obdanor.Feature;
	using TMPro;

	public class CInformationDetail : MonoBehaviour
	{
		#region define

		private const string m_strBackBtn = "Btn_Back";

		#endregion

		#region field

		private CButtonCtr m_BtnCtr = new CButtonCtr();     // ボタン

		private bool m_bEnd;

		#endregion

		#region Interface

		public bool IsEnd()
		{
			return m_bEnd;
		}


		public void Init(Transform canvas)
		{
			m_BtnCtr.Initialize(canvas.gameObject.GetComponent<RectTransform>());

			//  戻るボタン
			m_BtnCtr.AddButton(m_strBackBtn
				, transform.Find("Release/Base/" + m_strBackBtn).gameObject
				, _PushButton);
		}


		public void Open(CInformation.CInfoGroup.CInfo info)
		{
			gameObject.SetActive(true);

			Transform ob = transform.Find("Release/Base/Text_Category");
			ob.gameObject.GetComponent<TextMeshProUGUI>().text = info.m_strTitle;

			ob = transform.Find("Release/Base/Text_Date");
			ob.gameObject.GetComponent<TextMeshProUGUI>().text = info.m_strDispSD;

			// Cleared only after the texts are set, so each reopen reports unfinished until the
			// back button is pressed again.
			m_bEnd = false;
		}
		#endregion


		#region UnityEvent

		void Start()
        {
	
		}

		void Update()
        {
			m_BtnCtr.Update();
		}
		#endregion


		private void _PushButton(CButton i_Btn)
		{
			m_bEnd = true;
			gameObject.SetActive(false);
		}
	}
}
