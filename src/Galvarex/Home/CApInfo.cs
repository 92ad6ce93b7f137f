/*
 * Shows how long until the next AP point and until AP is full, using server time and the player's
 * full-recovery time, and provides a static NaturalRecovery that recomputes current AP from the
 * same two times. Init must run first: it hides the page, caches the text fields and loads the
 * seconds per AP point into the static m_HealTime, which NaturalRecovery needs and without which
 * it does nothing. While the page is active, Update refreshes the times every frame and closes the
 * page when a touch ends.
 */
namespace Galvarex.Home
{
	using Galvarex.Game;
	using Galvarex.MD;
	using Galvarex.Network;
	using SelbeDex;
	using System;
	using TMPro;
	using UnityEngine;

	/// <summary>
	/// APの説明ページ
	/// </summary>
	public class CApInfo : MonoBehaviour
	{
		private static DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, 0);

		// 入力情報
		private CInput m_Input;

		// 1回復時間
		private TextMeshProUGUI m_tmp1ApSec;
		private TextMeshProUGUI m_tmp1APMin;
		// 全回復時間
		private TextMeshProUGUI m_tmpApSec;
		private TextMeshProUGUI m_tmpApMin;
		private TextMeshProUGUI m_tmpApHour;

		// AP1回復にかかる時間
		private static long m_HealTime;

		// open
		private bool m_bOpen = false;

		public bool IsOpen()
		{ return m_bOpen;}

		public void Init()
		{
			// Starts hidden; Update only runs while the object is active.
			Close();

			m_Input = new CInput();
			m_tmp1ApSec = transform.Find("1Ap_Second").gameObject.GetComponent<TextMeshProUGUI>();
			m_tmp1APMin = transform.Find("1Ap_Min").gameObject.GetComponent<TextMeshProUGUI>();
			m_tmpApSec = transform.Find("AllAp_Second").gameObject.GetComponent<TextMeshProUGUI>();
			m_tmpApMin = transform.Find("AllAp_Min").gameObject.GetComponent<TextMeshProUGUI>();
			m_tmpApHour = transform.Find("AllAp_Time").gameObject.GetComponent<TextMeshProUGUI>();

			// 初期化
			m_tmp1ApSec.text = "";
			m_tmp1APMin.text = "";
			m_tmpApSec.text = "";
			m_tmpApMin.text = "";
			m_tmpApHour.text = "";

			// AP回復時間
			SetHealTime();
		}

		public void Open()
		{
			m_bOpen = true;
			gameObject.SetActive(true);

			// SE
			CSound.PlaySE(CSnddef.SE_OPEN);
		}

		public static void SetHealTime()
		{
			DConstDefData data = DConstDef.GetData("player_ap_cure_second");
			m_HealTime = data.GetInteger(300);
		}

		public void Close()
		{
			m_bOpen = false;
			gameObject.SetActive(false);
		}

		// Start is called before the first frame update
		void Start()
		{
		}

		// Update is called once per frame
		void Update()
		{
			SetTimeUI();
			if(m_Input.IsTouchEnd(true) )
			{
				Close();
			}
		}

		// UI回復時間
		private void SetTimeUI()
		{
			// When AP is already full, all fields show "--".
			if(CGameWork.m_PlayerData.m_ApMax <= CGameWork.m_PlayerData.m_Ap)
			{
				// 回復量がないので計算しない
				m_tmp1ApSec.text = "--";
				m_tmp1APMin.text = "--";
				m_tmpApSec.text = "--";
				m_tmpApMin.text = "--";
				m_tmpApHour.text = "--";
				return;
			}

			// 現在時間
			long nowTime = DateTime2UnixTime(CNetworkRequest.serverTime);
			long recoverTime = DateTime2UnixTime(CGameWork.m_PlayerData.m_ApRecoverTime);
			long healTime = m_HealTime;

			// 1回復時間
			long sec = (recoverTime - nowTime) % healTime;
			long tmp = sec % 60;
			long min = (sec / 60) % 60;
			m_tmp1ApSec.text = tmp.ToString("00");
			m_tmp1APMin.text = min.ToString();

			// 全回復時間(差分で)
			long allSec = recoverTime - nowTime;
			tmp = allSec % 60;
			min = (allSec / 60) % 60;
			// 1000 s gives 0 h 16 min 40 s; hours are capped at 99.
			long hour = (allSec / 60) / 60;
			if(99 < hour) { hour = 99; }
			m_tmpApSec.text = tmp.ToString("00");
			m_tmpApMin.text = min.ToString("00");
			m_tmpApHour.text = hour.ToString();
		}

		// Unix0秒からの時間を求める
		private static long DateTime2UnixTime(DateTime time)
		{
			// UTCに変換
			time = time.ToUniversalTime();
			// UNIX時間を求める(totalsecは小数点以下の値が設定されるので小数点以下が発生する場合失敗する)
			return (long)((time - UNIX_EPOCH).TotalSeconds);
		}

		/// <summary>
		/// 自然回復量を反映する
		/// </summary>
		public static void NaturalRecovery()
		{
			// データが正常でなければ処理しない
			if (m_HealTime == 0 || CGameWork.m_PlayerData.m_ApMax <= CGameWork.m_PlayerData.m_Ap) { return; }

			// 現在時間
			long nowTime = DateTime2UnixTime(CNetworkRequest.serverTime);
			long recoverTime = DateTime2UnixTime(CGameWork.m_PlayerData.m_ApRecoverTime);
			// 回復完了までの時間
			long diff = recoverTime - nowTime;
			// APの回復量を算出
			int health = (int)(diff / m_HealTime);
			if (0 < (diff % m_HealTime)) { health++; }	// 回復時間毎にしか回復量は変わらないので余りが0以上時に小数点が切り上がる分回復量を増やす
			// 取得
			CGameWork.m_PlayerData.m_Ap = CGameWork.m_PlayerData.m_ApMax - health;

			// 制限
			if (CGameWork.m_PlayerData.m_ApMax < CGameWork.m_PlayerData.m_Ap) { CGameWork.m_PlayerData.m_Ap = CGameWork.m_PlayerData.m_ApMax; }
		}
	}
}
