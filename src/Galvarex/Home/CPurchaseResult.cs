/*
 * Shows the result popup after a purchase. Init binds the button controller to the canvas and
 * loads an asset bundle. Open stores the purchase info, writes the product line and the before and
 * after counts for three stone categories, shows the window and plays a sound. Start registers the
 * OK button, and Update pumps the controller each frame, so presses are only seen while the object
 * is active. Pressing OK hides the window and sets the flag that IsClose reports, so callers call
 * Init, then Open, then poll IsClose.
 */
namespace Galvarex.Home {

	//購入結果
	public class CPurchaseResult : Galvarex.Game.CAssetBundleCollectorMonoBehaviour {

		//管理クラス
		Obdanor.Feature.CButtonCtr m_BtnCtr = new Obdanor.Feature.CButtonCtr();

		//購入情報
		private CPurchaseConfirm.BUY_INFO m_BuyInfo = default;

		//ボタン名
		private const string m_strOkBtn = "button_ok";
		
		//閉じる事が出来るかフラグ
		private bool m_bClose = false;

		/// <summary>
		/// Starts false, is reset to false by Open, and becomes true only when the OK button is
		/// pressed.
		/// </summary>
		public bool IsClose() {
			return m_bClose;
		}

		//初期化
		public void Init( UnityEngine.Transform canvas ) {
			//ボタン初期化
			m_BtnCtr.Initialize( canvas.gameObject.GetComponent<UnityEngine.RectTransform>() );

			//アセットバンドル読み込み
			CheckOpenAssetBundle( "mat00050001_s.arc" );
		}

		//開く
		public void Open( CPurchaseConfirm.BUY_INFO buy_info ) {
			m_BuyInfo = buy_info;

			//画面を開く
			m_bClose = false;
			// The flag is cleared before the object is shown, so a caller polling IsClose never
			// sees the close from an earlier opening.
			this.gameObject.SetActive( true );

			//テキスト
			this.transform.Find( "window/Text_Information").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = m_BuyInfo.m_strProductGroupName + "を購入しました";

			//子オブジェクト取得
			UnityEngine.Transform[] pkItem = new UnityEngine.Transform[]{null,null,null};
			// The three rows are found by fixed hierarchy paths; if one is missing, Find returns
			// null and the later .gameObject access throws.
			pkItem[0] = this.transform.Find("window/Stone/Paid");
			pkItem[1] = this.transform.Find("window/Stone/Unique_Free");
			pkItem[2] = this.transform.Find("window/Stone/Common_Free");

			//石数表示 - 有料
			{
				pkItem[0].gameObject.SetActive( true );
				// All three rows load the same icon path, so only the type label and the counts
				// tell them apart.
				pkItem[0].Find("Icon").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate("Item/mat00050001_s.png", SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1.0f);
				pkItem[0].Find("Text_Type").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = "<color=#00fdfe>有償</color>";
				// Num_Now gets the paid count before the purchase and Num_Result the count after
				// it.
				pkItem[0].Find("Num_Now").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL( m_BuyInfo.m_BeforePaid );
				pkItem[0].Find("Num_Result").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL( m_BuyInfo.m_AfterPaid );
			}

			//石数表示 - 固有無料
			{
				pkItem[1].gameObject.SetActive( true );
				pkItem[1].Find("Icon").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate("Item/mat00050001_s.png", SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1.0f);
				pkItem[1].Find("Text_Type").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = "<color=#00fdfe>固有無償</color>";
				// The unique-free row reads the Extra pair of fields.
				pkItem[1].Find("Num_Now").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL( m_BuyInfo.m_BeforeExtra );
				pkItem[1].Find("Num_Result").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL( m_BuyInfo.m_AfterExtra );
			}

			//石数表示 - 共通無料
			{
				pkItem[2].gameObject.SetActive( true );
				pkItem[2].Find("Icon").gameObject.GetComponent<UnityEngine.UI.Image>().sprite = SelbeDex.CResource.LoadSpriteCreate("Item/mat00050001_s.png", SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1.0f);
				pkItem[2].Find("Text_Type").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = "<color=#00fdfe>共通無償</color>";
				// The common-free row reads the Game pair of fields.
				pkItem[2].Find("Num_Now").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL( m_BuyInfo.m_BeforeGame );
				pkItem[2].Find("Num_Result").gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL( m_BuyInfo.m_AfterGame );
			}

			//音
			Galvarex.Game.CSound.PlaySE( 10004 );
		}

		// Use this for initialization
		void Start( ) {
			// The OK button is registered here rather than in Init, so it exists only after the
			// object has first become active.
			m_BtnCtr.AddButton( m_strOkBtn, this.transform.Find( "window/Btn/button_ok" ).gameObject, _PushButton );
		}

		// Update is called once per frame
		void Update( ) {
			// Pressing OK plays a sound, sets m_bClose and deactivates the object, which also
			// stops this Update from running.
			m_BtnCtr.Update();
		}

		//ボタン押した
		void _PushButton( Obdanor.Feature.CButton i_Btn ) {
			//サウンド
			Galvarex.Game.CSound.PlaySE( 10000 );

			//閉じる事が出来る状態にする
			m_bClose = true;

			//画面が閉じる
			this.gameObject.SetActive( false );
		}
	}
}
