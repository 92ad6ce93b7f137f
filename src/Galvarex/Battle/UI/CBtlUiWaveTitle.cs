/*
 * Shows the wave counter as current/max from CBattle's wave fields and reports whether its entry
 * animation is still running. Awake caches the animator and label before Start writes the text.
 * The shown current wave is m_WaveNow plus one, so m_WaveNow 0 with m_WaveMax 3 reads 1/3.
 */
using UnityEngine;
using TMPro;

using SelbeDex;

namespace Galvarex.Battle.UI
{
	/// <summary>ウェーブ演出触る用</summary>
	public class CBtlUiWaveTitle : MonoBehaviour
	{
		private Animator m_Animator = null;
		private TextMeshProUGUI m_WaveNoText = null;
		void Awake()
		{
			this.m_Animator = this.transform.Find("WaveTextBase").GetComponent<Animator>();
			this.m_WaveNoText = this.transform.Find("WaveTextBase/WaveText/NextWaveLabel").GetComponent<TextMeshProUGUI>();
		}

		void Start()
		{
			SetWaveNum();
		}

		void Update()
		{
		}

		public bool IsPlayingAnime()
		{
			AnimatorStateInfo l_StateInfo = m_Animator.GetCurrentAnimatorStateInfo(0);
			// True only while layer 0 is in btl_wave_number_in and has not yet reached its end.
			return l_StateInfo.IsName("btl_wave_number_in") && l_StateInfo.normalizedTime < 1f;
		}

		public void Destroy()
		{
			CGameObjCtr.Destory(this.gameObject);
			this.enabled = false;
		}

		/// <summary>ウェーブ数を設定</summary>
		public void SetWaveNum()
		{
			string l_String = string.Format("{0}/{1}", CBattle.m_Instance.m_WaveNow + 1, CBattle.m_Instance.m_WaveMax);
			this.m_WaveNoText.text = l_String;
		}
	}
}
