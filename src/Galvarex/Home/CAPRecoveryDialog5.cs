/*
 * Shows the result after an AP recovery: Open displays the AP value passed in as the before value,
 * the player's current AP as the recovered value, and the maximum. Init must run first so the
 * button manager has its canvas. Start registers the single button on first activation. That
 * button, or the Android back key, closes the dialog and sets the flag that IsEnd reports.
 */
namespace Galvarex.Home
{
	using Galvarex.Game;
	using SelbeDex;
	using Obdanor.Feature;
	using TMPro;
	using UnityEngine.EventSystems;	// クリック処理
	using UnityEngine;
	using UnityEngine.SceneManagement;
	using UnityEngine.UI;

	/// <summary>
	/// アイテムでのAP回復ダイアログ v5
	/// </summary>
	public class CAPRecoveryDialog5 : MonoBehaviour
	{
		// キー
		private const string m_strOkBtn = "button_cancel";// OK

		// ボタン管理
		private CButtonCtr m_BtnCtr = new CButtonCtr();

		// 親
		private Transform m_Canvas;

		// 完了
		private bool m_bEnd = false;
		/// <summary>
		/// Polled by the caller to know when the dialog has closed.
		/// </summary>
		public bool IsEnd() { return m_bEnd; }

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="canvas">Canvas</param>
		public void Init(Transform canvas)
		{
			m_Canvas = canvas;
			// ボタン管理初期化
			m_BtnCtr.Initialize(m_Canvas.gameObject.GetComponent<RectTransform>());
		}

		/// <summary>
		/// 開く
		/// </summary>
		public void Open(int before_ap, int after_ap)
		{
			gameObject.SetActive(true);
			transform.Find("window/Dialog_AP_Gauge/AP_Number/Txt_AP_Num_Current").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(before_ap);
			// The recovered value is read from current player data.
			transform.Find("window/Dialog_AP_Gauge/AP_Number/Txt_AP_Num_Recovery").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(CGameWork.m_PlayerData.m_Ap);
			transform.Find("window/Dialog_AP_Gauge/AP_Number/Txt_AP_Num_Max").gameObject.GetComponent<TextMeshProUGUI>().text = CString.ChangeCommaNumberL(CGameWork.m_PlayerData.m_ApMax);

			// Reset so the dialog can be opened again.
			m_bEnd = false;

			// SE
			CSound.PlaySE(CSnddef.SE_OPEN);
		}

		// Start is called before the first frame update
		private void Start()
		{
			// The button key is "button_cancel" although it acts as OK; a tap and the back key
			// both end in _BackKey.
			m_BtnCtr.AddButton(m_strOkBtn, transform.Find("window/Btn/" + m_strOkBtn).gameObject, _PushButton).SetAndroidBackKey(() => { _BackKey(); });
		}

		// Update is called once per frame
		private void Update()
		{
			// ボタン管理
			m_BtnCtr.Update();
		}

		// キー対応
		private void _BackKey()
		{
			// SE
			CSound.PlaySE(CSnddef.SE_OPEN);

			// Marks the dialog as finished and hides it.
			m_bEnd = true;
			gameObject.SetActive(false);
		}

		private void _PushButton(CButton i_Btn)
		{
			// Any button press closes the dialog.
			_BackKey();
		}
	}
}
