/*
 * Shows a popup when the player lacks enough of a currency. Init binds the controller and caches
 * four buttons by key. Open chooses which buttons to show from the currency id, registers each
 * shown button once, and fills the title, message, needed count, icon and owned count. Cancel, OK
 * or the back key set m_Result and hide the window, while the shop button asks the home mode to
 * switch and leaves the window open. Callers watch IsEnd or IsNone.
 */
namespace Galvarex.Home {

	//購入アイテム不足
	public class CPurchaseShortage : UnityEngine.MonoBehaviour {

		//管理クラス
		Obdanor.Feature.CButtonCtr m_BtnCtr = new Obdanor.Feature.CButtonCtr();

		//ボタンリスト
		System.Collections.Generic.Dictionary<string, UnityEngine.GameObject> m_dicBtn = new System.Collections.Generic.Dictionary<string, UnityEngine.GameObject>();
		/// <summary>
		/// These keys serve both as dictionary keys and as controller button keys, and _PushButton
		/// compares m_Key against them.
		/// </summary>
		private const string m_strCancelBtn = "button_cancel";
		private const string m_strOkBtn = "button_ok";
		private const string m_strShopBtn = "button_shop";
		private const string m_strEventBtn = "button_event";

		// 結果
		enum RESULT {
			/// <summary>
			/// NONE means still waiting for input, so IsEnd and IsNone always return opposite
			/// values.
			/// </summary>
			NONE = 0,
			CANCEL,
			OK,
		};
		RESULT m_Result = RESULT.NONE;

		//終了済みか
		public bool IsEnd() {
			return m_Result != RESULT.NONE;
		}

		//入力可能か
		public bool IsNone() {
			return m_Result == RESULT.NONE;
		}

		//入力不可に
		public void SetNone() {
			// This only clears the result; it does not show the window again.
			m_Result = RESULT.NONE;
		}


		//初期化
		public void Init( UnityEngine.Transform canvas ) {
			//ボタン初期化
			m_BtnCtr.Initialize( canvas.gameObject.GetComponent<UnityEngine.RectTransform>() );

			//ボタンリストに追加
			m_dicBtn[m_strCancelBtn] = this.transform.Find("window/Btn/button_cancel").gameObject;
			// All four paths must exist, or .gameObject throws during Init.
			m_dicBtn[m_strOkBtn] = this.transform.Find("window/Btn/button_ok").gameObject;
			m_dicBtn[m_strShopBtn] = this.transform.Find("window/Btn/button_shop").gameObject;
			m_dicBtn[m_strEventBtn] = this.transform.Find("window/Btn/button_event").gameObject;
		}

		//開く
		public void Open( string str_currency, long need, long have ) {
			// The result is cleared on every Open, so IsEnd stays false until a new press.
			m_Result = RESULT.NONE;
			this.gameObject.SetActive( true );

			//アイコン名
			string strname = "";
			string stricon = "";
			string strattention = "";

			// This variable is reused for each button set up in the chosen branch.
			UnityEngine.GameObject pkObjButton = null;

			//イリュージョンストーン
			if( str_currency == "f_stn_02" ) {
				//不足アイテムバナー文言
				strname = MD.DItemIllusionStone.GetData(str_currency).m_sName;
				//アイテムアイコン画像取得
				stricon = MD.DItemIllusionStone.GetData(str_currency).m_sIconImg + "_s.png";
				// Only this branch sets an attention line; the other branches leave it empty, so
				// the text field is cleared for them.
				strattention = "幻想石関連ショップへ移動しますか？";

				//ボタン表示
				m_dicBtn[m_strCancelBtn].SetActive(true);
				// The shop currency shows Cancel and Shop and hides OK and Event.
				m_dicBtn[m_strOkBtn].SetActive(false);
				m_dicBtn[m_strShopBtn].SetActive(true);
				m_dicBtn[m_strEventBtn].SetActive(false);

				//CancelButton押下
				pkObjButton = m_dicBtn[m_strCancelBtn];
				pkObjButton.GetComponent<UnityEngine.UI.Button>().transition = UnityEngine.UI.Selectable.Transition.Animation;
				// The controller keeps its buttons across Opens, so a null from GetButton means
				// the key is not yet registered, and it is added only once.
				if( m_BtnCtr.GetButton( m_strCancelBtn ) == null ) {
					// Cancel also takes the Android back key, which goes through _BackKey and
					// plays a sound that a Cancel tap does not.
					m_BtnCtr.AddButton( m_strCancelBtn, pkObjButton, _PushButton ).SetAndroidBackKey( () => { _BackKey(); } );
				}

				//ShopButton押下
				pkObjButton = m_dicBtn[m_strShopBtn];
				pkObjButton.GetComponent<UnityEngine.UI.Button>().transition = UnityEngine.UI.Selectable.Transition.Animation;
				if( m_BtnCtr.GetButton( m_strShopBtn ) == null ) {
					// The shop button has no back-key hook.
					m_BtnCtr.AddButton( m_strShopBtn, pkObjButton, _PushButton );
				}
			} else
			if( str_currency == "" ) {
				//不足アイテムバナー文言
				strname = MD.DItemSetting.GetData(str_currency).m_sName;
				//アイテムアイコン画像取得
				stricon = MD.DItemSetting.GetData(str_currency).m_sIcon + ".png";

				//ボタン表示
				m_dicBtn[m_strCancelBtn].SetActive(true);
				// An empty currency id shows Cancel and Event, and its name and icon are still
				// looked up with that empty id.
				m_dicBtn[m_strOkBtn].SetActive(false);
				m_dicBtn[m_strShopBtn].SetActive(false);
				m_dicBtn[m_strEventBtn].SetActive(true);

				// キャンセルボタン
				pkObjButton = m_dicBtn[m_strCancelBtn];
				pkObjButton.GetComponent<UnityEngine.UI.Button>().transition = UnityEngine.UI.Selectable.Transition.Animation;
				if( m_BtnCtr.GetButton( m_strCancelBtn ) == null ) {
					m_BtnCtr.AddButton( m_strCancelBtn, pkObjButton, _PushButton ).SetAndroidBackKey( () => { _BackKey(); } );
				}

				// イベント誘導ボタン
				pkObjButton = m_dicBtn[m_strEventBtn];
				pkObjButton.GetComponent<UnityEngine.UI.Button>().transition = UnityEngine.UI.Selectable.Transition.Animation;
				if( m_BtnCtr.GetButton( m_strEventBtn ) == null ) {
					m_BtnCtr.AddButton( m_strEventBtn, pkObjButton, _PushButton );
				}
			} else {
				//不足アイテムバナー文言
				strname = MD.DItemSetting.GetData(str_currency).m_sName;
				//アイテムアイコン画像取得
				stricon = MD.DItemSetting.GetData(str_currency).m_sIcon + ".png";

				//ボタン表示
				m_dicBtn[m_strCancelBtn].SetActive(false);
				// Any other currency shows only OK, and OK is the button that carries the back key
				// here.
				m_dicBtn[m_strOkBtn].SetActive(true);
				m_dicBtn[m_strShopBtn].SetActive(false);
				m_dicBtn[m_strEventBtn].SetActive(false);

				//OKButton押下
				pkObjButton = m_dicBtn[m_strOkBtn];
				pkObjButton.GetComponent<UnityEngine.UI.Button>().transition = UnityEngine.UI.Selectable.Transition.Animation;
				if( m_BtnCtr.GetButton( m_strOkBtn ) == null ) {
					// Several branches may register the back key on different buttons across
					// Opens, because each registration is kept once made.
					m_BtnCtr.AddButton( m_strOkBtn, pkObjButton, _PushButton ).SetAndroidBackKey( () => { _BackKey(); } );
				}
			}

			//==========================================================================
			//処理結果表示
			this.transform.Find( "window/Text_Information" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = "購入に必要な" + "<color=#00fdfe>" + strname + "</color>が不足しています。";

			//不足タイトル表示
			var title = this.transform.Find( "window/Text_Title" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>();
			// Auto sizing lets long item names fit in the title; for example, name X gives the
			// title X followed by 不足.
			title.enableAutoSizing = true;
			title.text = strname + "不足";

			//必要数
			this.transform.Find( "window/Content/Need/Num_Possess" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL( need );

			//何が不足しているのか？
			UnityEngine.Sprite pkSprite = SelbeDex.CResource.LoadSpriteCreate("Item/" + stricon, SelbeDex.UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1.0f);
			// If the sprite fails to load, the icon keeps whatever sprite it already had.
			if( pkSprite != null ) {
				this.transform.Find( "window/Content/Stone_Single/Icon" ).gameObject.GetComponent<UnityEngine.UI.Image>().sprite = pkSprite;
			}

			//手持ちの数
			this.transform.Find( "window/Content/Stone_Single/Num_Possess" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = SelbeDex.CString.ChangeCommaNumberL( have );

			//注意書き
			this.transform.Find( "window/Content/Text_Attention" ).gameObject.GetComponent<TMPro.TextMeshProUGUI>().text = strattention;

			//音
			Galvarex.Game.CSound.PlaySE( 10004 );
		}


		// Use this for initialization
		void Start( ) {

		}

		// Update is called once per frame
		void Update( ) {
			// The controller delivers presses and the back key through this per-frame update.
			m_BtnCtr.Update();
		}

		//バックキー
		void _BackKey() {
			//サウンド
			Galvarex.Game.CSound.PlaySE( 10001 );
			//タップ反応を無くす
			m_Result = RESULT.CANCEL;

			//閉じる
			this.gameObject.SetActive( false );
		}

		//ボタン押した
		void _PushButton( Obdanor.Feature.CButton i_Btn ) {
			// The shop key sets no result and does not hide the window; it only requests the
			// billing-shop home mode.
			string strBtn = i_Btn.m_Key;
			// Cancel sets CANCEL and hides the window without playing a sound, while OK plays a
			// sound and sets OK.
			if( strBtn == m_strCancelBtn ) {//キャンセル
				//タップ反応を無くす
				m_Result = RESULT.CANCEL;

				//閉じる
				this.gameObject.SetActive( false );
			} else
			if( strBtn == m_strOkBtn ) {//決定
				//サウンド
				Galvarex.Game.CSound.PlaySE( 10000 );
				//タップ反応を無くす
				m_Result = RESULT.OK;

				//閉じる
				this.gameObject.SetActive( false );
			} else
			if( strBtn == m_strShopBtn ) {//幻想石ショップへ
				//幻想石行き
				CHomeMode.SetNextMode(CHomeMode.EMode.ShopBilling);
			}
		}
	}
}
