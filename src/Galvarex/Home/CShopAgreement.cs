/*
 * Shows a legal-notice window whose title depends on the type passed to Open. The back button and
 * the Android back key both hide it and set the flag that IsClose reports.
 */
namespace Galvarex.Home {
	public class CShopAgreement : UnityEngine.MonoBehaviour {
		Obdanor.Feature.CButtonCtr m_BtnCtr = new Obdanor.Feature.CButtonCtr();
		private const string m_strBackBtn = "Btn_Back";

		private bool m_bClose = false;
		public bool IsClose() {return m_bClose;}

		public void Init( UnityEngine.Transform canvas ) {
			m_BtnCtr.Initialize( canvas.gameObject.GetComponent<UnityEngine.RectTransform>() );
		}

		public void Open( int type ) {
			// タイトル
			string str;
			switch(type) {
				// Type 0 gets the first title, and any other value, including a negative one, gets
				// the second.
				case 0:  str = "資金決済法に基づく表示"; break;
				default: str = "特定商取引法に基づく表示"; break;
			}
			this.transform.Find("window/Base_Title/Text_Title").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = str;
			this.gameObject.SetActive( true );

			// フラグ
			m_bClose = false;
		}

		void Start() {
			m_BtnCtr.AddButton( m_strBackBtn, this.transform.Find( "window/Btn_Back" ).gameObject, _PushButton ).SetAndroidBackKey( () => { _BackKey(); } );
		}

		void Update() {
			// Once closed, the controller is no longer updated, so no further presses are
			// delivered.
			if( m_bClose ) {
				return;
			}

			m_BtnCtr.Update();
		}

		//バックキー
		void _BackKey() {
			m_bClose = true;
			this.gameObject.SetActive( false );
		}

		//ボタン押した
		void _PushButton( Obdanor.Feature.CButton i_Btn ) {
			if( i_Btn.m_Key == m_strBackBtn ) {
				_BackKey();
			}
		}
	}
}
