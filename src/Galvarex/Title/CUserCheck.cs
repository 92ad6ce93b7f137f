/*
 * Runs the title screen's account step as a frame-driven state machine. It registers the device or
 * starts a session, has new users accept the terms of service and sign up, and lets a player
 * without a name pick a name and sex. It then loads player, viewer ID, tutorial, option and other
 * data and resumes pending purchases. Update advances m_Seq only when the shared request has
 * stopped connecting, sends the next request and moves on, and an error in any data request ends
 * the scene with Result.Error. The outcome is left in the static m_Result when SceneEnd deletes
 * the scene, and registration runs its own m_RegSeq inside the UserRegister state before rejoining
 * the main chain at PlayerGet.
 */
using Galvarex.Home;
using Galvarex.MD;
using Galvarex.Network;
using Obdanor.Feature;
using SelbeDex;
using System.Collections;
using TMPro;
using UnityEngine;

namespace Galvarex.Title
{
	using WebRequest = Galvarex.Network.CNetworkRequest;

	/// <summary>
	/// ユーザ情報系取得シーン
	/// </summary>
	public class CUserCheck : MonoBehaviour
	{
		/// <summary>
		/// The result is static, so it stays readable after this scene is deleted, and Start resets
		/// it to None.
		/// </summary>
		public static Result m_Result;

		private Seq m_Seq;

		// 課金再開処理中かどうか
		private bool m_IsPurchaseResumeRunning;

		// NetworkRequestのスタックデータ
		private CNetworkRequest.STACK_WEBREQ m_StackWebReq;

		// 新規登録ボタンのボタンキー
		private static readonly string PlayerName_OKBtnKey = "PlayerName_OKBtnKey";
		/// <summary>
		/// The case labels in _PushButtonRegister repeat these values as literals, so changing a
		/// value here requires changing the matching case too.
		/// </summary>
		private static readonly string PlayerMaleBtnKey = "PlayerMaleBtnKey";
		private static readonly string PlayerFemaleBtnKey = "PlayerFemaleBtnKey";

		// 新規登録ボタンコントロール
		private CButtonCtr m_BtnCtr = new CButtonCtr();

		// 名前入力欄コントローラ
		private TMP_InputField m_NameInputField;

		// 名前入力欄テキストコントローラ
		private CInputFieldTmpCtr m_InputFieldTmpCtr;

		// 性別ボタン
		private CButton m_MaleBtn;
		private CButton m_FemaleBtn;

		// 名前入力欄表示場所
		private Transform m_PlayerNameTrans;

		// 男女画像オブジェクト
		private GameObject m_MaleImageObj;
		private GameObject m_FemaleImageObj;

		// 新規登録で決定した情報を保存しておく
		private string m_DecisionName;
		private int m_DecisionSex;

		/// <summary>
		/// This starts at None, where RegisterUpdate only updates the buttons until the OK button
		/// moves it to PlayerSets.
		/// </summary>
		private RegSeq m_RegSeq;

		private enum Seq
		{
			None = 0,

			TORVATRA_AddDeviceStart,
			TORVATRA_AddDevice,
			TORVATRA_NetworkStart,
			Signup_Check,
			TermsOfService,
			Signup,
			PlayerGet,
			VieweridSet,
			TutorialList,
			BntryGet,
			OptionGet,
			PurchaseResume,
			
			UserRegister_Check,
			UserRegister,
		}

		public enum Result
		{
			None = 0,
			OK,
			Error,
			TosCancel,
			TosRecover,
		}

		private enum RegSeq
		{
			None = 0,

			PlayerSets,
			SetsDialog,
		};

		void Start()
		{
			// キャンバスオーダーセット
			Galvarex.Game.CCanvasOrder.SetPriority(gameObject, Galvarex.Game.CCanvasOrder.EPriority.Title_User);

			m_Result = Result.None;
			m_Seq = Seq.TORVATRA_AddDeviceStart;
		}

		void Update()
		{
			switch (m_Seq)
			{
				case Seq.TORVATRA_AddDeviceStart:
					// Only a device with no stored player ID registers first, while a known device
					// starts the session directly and skips TORVATRA_AddDevice.
					if (!WebRequest.isStatusConnecting)
					{
						m_Seq = Seq.TORVATRA_AddDevice;

						Galvarex.Network.WebRequest.InitTORVATRAEnvironment();
						if (string.IsNullOrEmpty(WebRequest.GetPlayerID()))
						{
							m_StackWebReq = WebRequest.ReqApiTorvatraAddDeviceFirst();
						}
						else
						{
							WebRequest.ReqApiStart(WebRequest.nowServerUrl, WebRequest.nowServerAuthKeySuffix);
							m_Seq = Seq.Signup_Check;
						}
					}
					break;
				case Seq.TORVATRA_AddDevice:
					// This polls the request handle kept from the first-registration call rather
					// than the shared status.
					if (!m_StackWebReq.isStatusConnecting)
					{
						m_Seq = Seq.Signup_Check;
					}
					break;
				case Seq.TORVATRA_NetworkStart:
					if (!WebRequest.isStatusConnecting)
					{
						WebRequest.ReqApiSignUp();
						m_Seq = Seq.Signup;
					}
					break;
				case Seq.Signup_Check:
					if (!WebRequest.isStatusConnecting)
					{
						// A non-empty player ID counts as signed up, and whether the name is set
						// then decides between loading data and going to registration.
						if (CNetworkRequest.GetPlayerID() != "")
						{
							// 認証済み（認証されていてもネットワークに繋がらない場合はTitleSignUpで失敗してここに来ない。つまり認証済みと未認証の切り分けしかしていない）
							CNetworkRequest.isSignuped = true;
							if (CNetworkRequest.IsPlayerNameSetting())
							{
								// プレイヤー情報取得へ
								CNetworkRequest.ReqApiPlayerGets(true);
								m_Seq = Seq.PlayerGet;
							}
							else
							{
								// プレイヤー情報取得はしたが名前が決定しとらんかったら
								m_Seq = Seq.UserRegister_Check;
							}
						}
						else
						{
							// テーブルは新規登録されるの部分のフェードが始まっているまでに削除しておく
							// （同じ端末でプレイヤーID消去→データ持続利用 用）

							// 新規登録時にユーザさま情報を全削除
							CUserSortMode.DeleteAll();
							CUserFilterMode.DeleteAll();
							CUserRegistrationInfo.Delete();

							// The terms scene runs as a separate task, and the next state waits
							// until it no longer exists before reading its result.
							CScene.AddTask("TermsOfService", null);
							m_Seq = Seq.TermsOfService;
						}
					}
					break;
				case Seq.TermsOfService:
					if (!WebRequest.isStatusConnecting && !CScene.IsExist("TermsOfService"))
					{
						// Agree starts a session and then signs up, while Recover and any other
						// result end this scene with the matching result.
						if (CTermsOfService.m_Result == CTermsOfService.Result.Agree)
						{
							WebRequest.ReqApiStart(WebRequest.nowServerUrl, WebRequest.nowServerAuthKeySuffix);
							m_Seq = Seq.TORVATRA_NetworkStart;
						}
						else if (CTermsOfService.m_Result == CTermsOfService.Result.Recover)
						{
							SceneEnd(Result.TosRecover);
							m_Seq = Seq.None;
						}
						else
						{
							SceneEnd(Result.TosCancel);
							m_Seq = Seq.None;
						}
					}
					break;
				case Seq.Signup:
					if (!WebRequest.isStatusConnecting)
					{
						if (WebRequest.isStatusError)
						{
							SceneEnd(Result.Error);
							m_Seq = Seq.None;
						}
						else
						{
							// A fresh sign-up goes through the name check, which opens
							// registration when the player has no name.
							CTitle.SetDrawPlayerID();
							m_Seq = Seq.UserRegister_Check;
						}
					}
					break;
				case Seq.PlayerGet:
					if (!WebRequest.isStatusConnecting)
					{
						if (WebRequest.isStatusError)
						{
							// エラー
							SceneEnd(Result.Error);
							m_Seq = Seq.None;
						}
						else
						{
							// Each successful step sends the next request in the order viewer ID,
							// tutorial list, Bntry, options, and an error at any step ends the
							// scene.
							WebRequest.ReqApiVieweridSet(true);
							m_Seq = Seq.VieweridSet;
						}
					}
					break;
				case Seq.VieweridSet:
					if (!WebRequest.isStatusConnecting)
					{
						if (WebRequest.isStatusError)
						{
							// エラー
							SceneEnd(Result.Error);
							m_Seq = Seq.None;
						}
						else
						{
							WebRequest.ReqApiTutorialList();
							m_Seq = Seq.TutorialList;
						}
					}
					break;
				case Seq.TutorialList:
					if (!WebRequest.isStatusConnecting)
					{
						if (WebRequest.isStatusError)
						{
							// エラー
							SceneEnd(Result.Error);
							m_Seq = Seq.None;
						}
						else
						{
							WebRequest.ReqApiGetBntry();
							m_Seq = Seq.BntryGet;
						}
					}
					break;
				case Seq.BntryGet:
					if (!WebRequest.isStatusConnecting)
					{
						if (WebRequest.isStatusError)
						{
							// エラー
							SceneEnd(Result.Error);
							m_Seq = Seq.None;
						}
						else
						{
							WebRequest.ReqApiOptionGet();
							m_Seq = Seq.OptionGet;
						}
					}
					break;
				case Seq.OptionGet:
					if (!WebRequest.isStatusConnecting)
					{
						if (WebRequest.isStatusError)
						{
							// エラー
							SceneEnd(Result.Error);
							m_Seq = Seq.None;
						}
						else
						{
							// Purchase課金処理の再開
							StartCoroutine(_PurchaseResumeInit());
							m_Seq = Seq.PurchaseResume;
						}
					}
					break;
				case Seq.PurchaseResume:
					if (!m_IsPurchaseResumeRunning)
					{
						SceneEnd(Result.OK);
					}
					break;
				case Seq.UserRegister_Check:
					// ユーザ登録していない場合
					if (string.IsNullOrEmpty(Galvarex.Game.CGameWork.m_PlayerData.m_Name))
					{
						RegisterStart();
						m_Seq = Seq.UserRegister;
					}
					else
					{
						SceneEnd(Result.OK);
						m_Seq = Seq.None;
					}
					break;
				case Seq.UserRegister:
					RegisterUpdate();
					break;
			}
		}

		/// <summary>
		/// シーンエンド
		/// </summary>
		void SceneEnd(Result i_Result)
		{
			m_Result = i_Result;

			// This restores the title drawing that RegisterStart turns off.
			CTitle.TitleAllDraw(true);

			CScene.Del("UserCheck");
		}

		/// <summary>
		/// 課金再開処理
		/// </summary>
		private IEnumerator _PurchaseResumeInit()
		{
			// The PurchaseResume state waits on this flag, which stays true until the purchase
			// manager is initialized and the resume reports done.
			m_IsPurchaseResumeRunning = true;

			CShopBilling.PurchaseInit();
			yield return new WaitUntil(() => Purchase.PurchaseManager.IsInitialized);

			Purchase.CDMMManager.Instance.Resume();
			yield return new WaitWhile(() => !Purchase.CDMMManager.Instance.IsDone());
			m_IsPurchaseResumeRunning = false;
		}

		/// <summary>
		/// ユーザ情報登録
		/// </summary>
		private void RegisterStart()
		{
			Transform l_Trans = null;

			// プレイヤー名登録
			m_PlayerNameTrans = CResource.LoadPrefab("Titl_PlayerName.prefab", "Titl_PlayerName", transform, UtDefine.EAssetBundleType.UI_Title).transform;
			// The paths used here and below are inside the loaded prefab, so a renamed child makes
			// Find return null and the next access throws.
			m_NameInputField = m_PlayerNameTrans.Find("Object/Window_HeroName/Input_Field").GetComponent<TMP_InputField>();
			m_InputFieldTmpCtr = new CInputFieldTmpCtr(m_NameInputField, "", null, InputingText, null);

			// 男女画像オブジェクト
			m_MaleImageObj = m_PlayerNameTrans.Find("Object/HeroImage/Title_HeroImage_Male").gameObject;
			m_FemaleImageObj = m_PlayerNameTrans.Find("Object/HeroImage/Title_HeroImage_Female").gameObject;

			// 登録OKボタン
			m_BtnCtr.Initialize(GetComponent<RectTransform>());
			l_Trans = m_PlayerNameTrans.Find("Object/Window_HeroName/button_OK");
			m_BtnCtr.AddButton(PlayerName_OKBtnKey, l_Trans.gameObject, _PushButtonRegister);

			// 性別ボタン（男）
			l_Trans = m_PlayerNameTrans.Find("Object/Hero_Select/Btn_PlayerSelect_Male");
			m_MaleBtn = m_BtnCtr.AddButton(PlayerMaleBtnKey, l_Trans.gameObject, _PushButtonRegister);
			m_MaleBtn.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);

			// 性別ボタン（女）
			l_Trans = m_PlayerNameTrans.Find("Object/Hero_Select/Btn_PlayerSelect_Female");
			m_FemaleBtn = m_BtnCtr.AddButton(PlayerFemaleBtnKey, l_Trans.gameObject, _PushButtonRegister);
			m_FemaleBtn.SetAnimeForm(CButton.EAnimeForm.SwitchOneWay);

			// 性別のデフォルトは男
			SexSetting(0);

			// The title display stays hidden while the form is up, and SceneEnd turns it back on.
			CTitle.TitleAllDraw(false);
		}

		/// <summary>
		/// ユーザ情報登録
		/// </summary>
		private bool RegisterUpdate()
		{
			m_BtnCtr.Update();

			switch (m_RegSeq)
			{
				case RegSeq.PlayerSets:
					// This waits for the player-set request sent by the OK button, and on error
					// the form returns to input so OK can be pressed again.
					if (!CNetworkRequest.isStatusConnecting)
					{
						// プレイヤー名を設定送信
						if (CNetworkRequest.isStatusError)
						{
							Galvarex.Game.CBtnTapNg.Set(false);

							//入力画面へ
							m_RegSeq = RegSeq.None;
						}
						else
						{
							Galvarex.Game.CBtnTapNg.Set(false);

							// 確認画面へ
							m_PlayerNameTrans.Find("Window_NameInput_Complete/window/Text_Title").GetComponent<TextMeshProUGUI>().text = DSystemMessage.GetMessage("M0001_05");
							m_PlayerNameTrans.Find("Window_NameInput_Complete/window/Text_details_01").GetComponent<TextMeshProUGUI>().text = DSystemMessage.GetMessage("M0015_02");
							m_PlayerNameTrans.Find("Window_NameInput_Complete/window/Text_Player_Name").GetComponent<TextMeshProUGUI>().text = m_DecisionName;
							m_PlayerNameTrans.Find("Window_NameInput_Complete/window/Text_Player_Sex").GetComponent<TextMeshProUGUI>().text = m_DecisionSex == 0 ? DSystemMessage.GetMessage("M0015_03") : DSystemMessage.GetMessage("M0015_04");

							CNetworkRequest.SaveNameSetting(true);

							var l_dlgObj = m_PlayerNameTrans.Find("Window_NameInput_Complete").gameObject;
							// Closing the completion dialog requests player data and moves the
							// main sequence to PlayerGet. Until then m_Seq stays UserRegister, so
							// RegisterUpdate keeps running with m_RegSeq at SetsDialog, which does
							// nothing.
							new Galvarex.Game.CLocalDialog(l_dlgObj, new GameObject[]{m_PlayerNameTrans.Find("Window_NameInput_Complete/window/Btn/button_ok").gameObject }, (btn_index) =>
							{
								l_dlgObj.SetActive(false);
								CNetworkRequest.ReqApiPlayerGets(true);
								Galvarex.Game.CBtnTapNg.Set(true);
								m_Seq = Seq.PlayerGet;

								Galvarex.Game.CSound.PlaySE(Galvarex.Game.CSnddef.SE_OK, false);
							});

							m_RegSeq = RegSeq.SetsDialog;
						}
					}
					break;

				case RegSeq.SetsDialog:
					break;
			}

			return false;
		}

		/// <summary>
		/// 性別設定
		/// </summary>
		private void SexSetting(int i_Sex)
		{
			// 0 selects male and any other value selects female, and the choice is kept in
			// m_DecisionSex for the request and the confirmation text.
			if (i_Sex == 0)
			{
				m_MaleBtn.SetSwitch(true);
				m_MaleImageObj.SetActive(true);

				m_FemaleBtn.SetSwitch(false);
				m_FemaleImageObj.SetActive(false);
			}
			else
			{
				m_MaleBtn.SetSwitch(false);
				m_MaleImageObj.SetActive(false);

				m_FemaleBtn.SetSwitch(true);
				m_FemaleImageObj.SetActive(true);
			}

			m_DecisionSex = i_Sex;
		}

		/// <summary>
		/// 入力中の文字列コールバック
		/// </summary>
		private string InputingText(string i_Text)
		{
			CButton l_tapBtn = m_BtnCtr.GetButton(PlayerName_OKBtnKey);

			if (l_tapBtn != null)
			{
				// This reads the field rather than i_Text. Empty text keeps OK enabled, because an
				// empty name is later replaced by a default.
				if (m_NameInputField.text != "" && CString.CheckAllSpace(m_NameInputField.text))
				{
					// 半角全角スペースしかない場合、名前が入っていないと見なす
					l_tapBtn.Interactable(false);
				}
				else
				{
					l_tapBtn.Interactable(true);
				}
			}

			return i_Text;
		}

		/// <summary>
		/// ボタン押下処理
		/// </summary>
		private void _PushButtonRegister(CButton i_Btn)
		{
			switch (i_Btn.m_Key)
			{
				case "PlayerName_OKBtnKey":
					{
						// Presses while a request is in flight are ignored, so only one name
						// request is pending at a time.
						if (CNetworkRequest.isStatusConnecting)
						{
							break;
						}

						Galvarex.Game.CBtnTapNg.Set(true);

						// 入力されているテキスト取得
						string l_Text = m_InputFieldTmpCtr.GetDecidedText();
						// An empty decided text falls back to the system message M0015_01 as the
						// name.
						if (string.IsNullOrEmpty(l_Text))
						{
							l_Text = DSystemMessage.GetMessage("M0015_01");
						}
						m_DecisionName = l_Text;

						Galvarex.Game.CSound.PlaySE(Galvarex.Game.CSnddef.SE_OK, false);

						// The sex sent is whatever SexSetting last stored, which RegisterStart
						// sets to male by default.
						WebRequest.ReqApiPlayerSets(m_DecisionName, m_DecisionSex, "", "", "", true);
						m_RegSeq = RegSeq.PlayerSets;
					}
					break;
				case "PlayerMaleBtnKey":
					SexSetting(0);
					Galvarex.Game.CSound.PlaySE(Galvarex.Game.CSnddef.SE_OK, false);
					break;
				case "PlayerFemaleBtnKey":
					SexSetting(1);
					Galvarex.Game.CSound.PlaySE(Galvarex.Game.CSnddef.SE_OK, false);
					break;
			}
		}
	}
}
