/*
 * Shows a stone-shortage dialog and reports when the player backs out of it. Open activates the
 * object, clears the cancel flag, points the button controller at the canvas's RectTransform and
 * fills the title, the needed amount and the three held stone counts as comma-formatted text.
 * Start registers both buttons with one handler, and Update pumps the controller every frame. The
 * shop button requests the shop billing home mode. The cancel button and the Android back key set
 * the flag that the caller polls through IsCancel.
 */
using Galvarex.Game;
using Obdanor.Feature;
using UnityEngine;
using SelbeDex;

namespace Galvarex.Home
{
	public class CBilingStoneShortage : MonoBehaviour
	{
		//ボタン
		const string m_strShopBtn = "button_shop";
		const string m_strCancelBtn = "button_cancel";

		//ボタンコントローラ
		CButtonCtr m_BtnCtr = new CButtonCtr();

		/// <summary>
		/// Only the cancel button or the back key sets this to true. Open resets it, so a reopened
		/// dialog starts out not cancelled.
		/// </summary>
		bool m_bCancel;

		//-----------------------------
		//終了処理

		public bool IsCancel()
		{
			return m_bCancel;
		}

		//-----------------------------
		//初期化

		public void Open(Transform canvas, int need_stone)
		{
			gameObject.SetActive(true);

			m_bCancel = false;
			m_BtnCtr.Initialize(canvas.GetComponent<RectTransform>());

			//万が一階層がずれていた場合のために表示が固定のテキストも変更
			TMPro.TextMeshProUGUI text = transform.Find("window/Text_Title").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
			text.text = "幻想石不足";

			//必要な石の数
			text = transform.Find("window/Content/Need/Num_Possess").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
			text.text = CString.ChangeCommaNumberL(need_stone);
			//幻想石
			Transform parent = transform.Find("window/Content/Stone_Multiple");
			text = parent.transform.Find("Paid/Num_Possess").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
			text.text = CString.ChangeCommaNumberL(CGameWork.m_PlayerData.m_PaidStones);
			text = parent.transform.Find("Unique_Free/Num_Possess").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
			text.text = CString.ChangeCommaNumberL(CGameWork.m_PlayerData.m_ExtraStones);
			text = parent.transform.Find("Common_Free/Num_Possess").gameObject.GetComponent<TMPro.TextMeshProUGUI>();
			text.text = CString.ChangeCommaNumberL(CGameWork.m_PlayerData.m_GameStones);
		}

		// Use this for initialization
		void Start()
		{
			//ボタンコントローラに登録
			m_BtnCtr.AddButton(m_strShopBtn, transform.Find("window/Btn/button_shop").gameObject, _PushButton);
			// The back key calls _BackKey directly, so it cancels the same way the button does but
			// plays no sound.
			m_BtnCtr.AddButton(m_strCancelBtn, transform.Find("window/Btn/button_cancel").gameObject, _PushButton).SetAndroidBackKey(() => { _BackKey(); });
		}

		// Update is called once per frame
		void Update()
		{
			m_BtnCtr.Update();
		}

		//戻るキー
		void _BackKey()
		{
			m_bCancel = true;
		}

		//ボタン押下
		void _PushButton(CButton i_Btn)
		{
			switch (i_Btn.m_Key)
			{
				// The shop path requests a mode change but leaves m_bCancel false, so IsCancel
				// never reports a shop press.
				case m_strShopBtn:
					{
						//ショップ画面へ
						CHomeMode.SetNextMode(CHomeMode.EMode.ShopBilling);

						CSound.PlaySE(10000);
					}
					break;

				case m_strCancelBtn:
					{
						//戻るキー
						_BackKey();

						CSound.PlaySE(10001);
					}
					break;
			}
		}
	}
}
