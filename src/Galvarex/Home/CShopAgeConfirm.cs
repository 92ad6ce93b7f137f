/*
 * Asks for the player's birth year and month, sends them to the server, and closes once the
 * request finishes. Init fills the dropdowns with a placeholder, then the years from the server's
 * current year down to 1900, then months 1 to 12. Open resets the flags and the selections. In
 * SELECT mode, Update enables OK only when both dropdowns are set. Pressing OK sends the request
 * and switches to NET_API_RES, where Update waits for the request to end without error, then sets
 * the success and close flags.
 */
namespace Galvarex.Home {
	public class CShopAgeConfirm : UnityEngine.MonoBehaviour {
		Obdanor.Feature.CButtonCtr m_BtnCtr = new Obdanor.Feature.CButtonCtr();
		private const string m_strOkBtn = "button_ok";

		private enum MODE {
			SELECT,
			NET_API_RES,
		}
		private MODE m_Mode = MODE.SELECT;

		//年ドロップダウン
		private TMPro.TMP_Dropdown m_tmpDropdownYear;
		//月ドロップダウン
		private TMPro.TMP_Dropdown m_tmpDropdownMonth;

		//支払い用の誕生日
		string m_strPaymentBirthDay;

		private bool m_bClose = false;
		private bool m_bSuccess = false;
		public bool IsClose() {return m_bClose;}
		public bool IsSuccess() {return m_bSuccess;}

		public void Init( UnityEngine.Transform canvas ) {
			m_BtnCtr.Initialize( canvas.gameObject.GetComponent<UnityEngine.RectTransform>() );

			m_tmpDropdownYear = this.transform.Find( "window/Dropdown/Dropdown_Year" ).gameObject.GetComponent<TMPro.TMP_Dropdown>();
			m_tmpDropdownMonth = this.transform.Find( "window/Dropdown/Dropdown_Month" ).gameObject.GetComponent<TMPro.TMP_Dropdown>();

			//年のドロップダウンの設定
			m_tmpDropdownYear.ClearOptions();
			var listYear = new System.Collections.Generic.List<string>{"----"};
			// Index 1 is the current server year and each later index is one year earlier, which
			// the year calculation in _PushButton relies on.
			for( int year = Galvarex.Network.CNetworkRequest.serverTime.Year; 1900 <= year; --year ) {
				listYear.Add( year.ToString() );
			}
			m_tmpDropdownYear.AddOptions( listYear );

			//月のドロップダウンの設定
			m_tmpDropdownMonth.ClearOptions();
			var listMonth = new System.Collections.Generic.List<string>{"--"};
			for( int month = 1; month <= 12; ++month ) {
				listMonth.Add( month.ToString() );
			}
			m_tmpDropdownMonth.AddOptions( listMonth );
		}

		public void Open() {
			this.gameObject.SetActive( true );

			//フラグ
			m_bSuccess = false;
			m_bClose = false;

			//ドロップダウン初期値設定
			m_tmpDropdownYear.value = 0;
			m_tmpDropdownYear.RefreshShownValue();
			m_tmpDropdownMonth.value = 0;
			m_tmpDropdownMonth.RefreshShownValue();

			Galvarex.Game.CSound.PlaySE( 10004 );//ポップアップ
		}

		void Start() {
			m_BtnCtr.AddButton( m_strOkBtn, this.transform.Find( "window/Btn/button_ok" ).gameObject, _PushButton );
		}

		void Update() {
			switch( m_Mode ) {
			case MODE.SELECT:
				// Index 0 is the placeholder in both lists, so leaving either dropdown on it keeps
				// OK disabled.
				m_BtnCtr.GetButton( m_strOkBtn ).Interactable( 0 != m_tmpDropdownYear.value && 0 != m_tmpDropdownMonth.value );
				m_BtnCtr.Update();
				break;

			case MODE.NET_API_RES:
				// While the request is in error, neither flag is set and the window stays open.
				if( ! Galvarex.Network.CNetworkRequest.isStatusConnecting && ! Galvarex.Network.CNetworkRequest.isStatusError ) {
					//成功
					m_bSuccess = true;
					m_bClose = true;
					this.gameObject.SetActive( false );
				}
				break;
			}
		}

		//ボタン押した
		void _PushButton( Obdanor.Feature.CButton i_Btn ) {
			if( i_Btn.m_Key == m_strOkBtn ) {
				//通信中は触れない
				if( Galvarex.Network.CNetworkRequest.isStatusConnecting ) return;

				//登録する日付作成
				int year = Galvarex.Network.CNetworkRequest.serverTime.Year - (m_tmpDropdownYear.value - 1);
				// The month index equals the month number, so index 4 gives 4; the day is always
				// 1.
				int month = 1+m_tmpDropdownMonth.value - 1;
				int day = 1;

				//通信して終了を待つ
				Galvarex.Network.CNetworkRequest.ReqApiBirthdateRegister( year, month, day );
				m_Mode = MODE.NET_API_RES;
			}
		}
	}
}
