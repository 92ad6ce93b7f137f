/**
 * @file CBtlUiOverkill.cs
*/

using UnityEngine;
using UnityEngine.UI;
using Galvarex.Game;
using Galvarex.MD;

namespace Galvarex.Battle.UI
{
	/**
	 * オーバーキル表示
	 */
	public class CBtlUiOverkill : MonoBehaviour
	{
		private const string IN_ANIME_NAME = "btl_text_value_overkill_in";	//!< インアニメ名
		private const string OUT_ANIME_NAME = "btl_text_value_overkill_out";	//!< アウトアニメ名
		private Animator m_Animator = null;	//!< アニメータ
		/// <summary>
		/// Set true when the overkill coroutine starts and cleared only by Close; the out animation
		/// waits on it.
		/// </summary>
		private bool m_bWait = false;	//!< 待機中

		// 更新前処理
		private void Awake()
		{
			m_Animator = GetComponent<Animator>();
		}

        // 初期化
        private void Start()
        {
			// Samples the first frame of the in animation and disables the animator, holding the
			// text in its start pose until StartOverkillAnime runs.
			m_Animator.Play(IN_ANIME_NAME, 0, 0);
			m_Animator.Update(0);
			m_Animator.enabled = false;
        }

        // 更新
        private void Update()
        {
        }

		/**
		 * オーバーキルアニメの開始
		 */
		public void StartOverkillAnime()
		{
			StartCoroutine(_StartOverkillAnime());
		}

		// アニメの開始
		private System.Collections.IEnumerator _StartOverkillAnime()
		{
			m_bWait = true;
			m_Animator.enabled = true;

			var info = m_Animator.GetCurrentAnimatorStateInfo(0);
			// The in animation is restarted only when some other state is current.
			if (!info.IsName(IN_ANIME_NAME))
			{
				m_Animator.Play(IN_ANIME_NAME, 0, 0);
				m_Animator.Update(0);
			}

			yield return new WaitWhile(()=> {
				info = m_Animator.GetCurrentAnimatorStateInfo(0);
				return info.normalizedTime < 1;
				});

			// Holds for one second of real time divided by battle speed (0.5 s at speed 2), then
			// waits for Close.
			yield return new WaitForSecondsRealtime(1.0f / CBattle.m_BtlSpeed);
			yield return new WaitWhile(()=> { return m_bWait; });

			m_Animator.Play(OUT_ANIME_NAME, 0, 0);
		}

		/**
		 * アニメの完了
		 */
		public void Close()
		{
			m_bWait = false;
		}
	}
}
