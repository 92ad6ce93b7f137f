/*
 * Plays a pair of in and out animation clips through a SelbeDex.CAnimation wrapped around one
 * Animator, and reports when the clip has finished. PlayIn and PlayOut start the clip and then run
 * a coroutine on the given MonoBehaviour. Until the clip stops, that coroutine calls
 * CBtnTapNg.SetOneFrame on every frame and then invokes the callback. The clip names are fixed
 * when the object is constructed. If the Animator's GameObject is inactive in the hierarchy,
 * nothing plays and the callback is never called.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace Galvarex.Game
{
	/// <summary>
	/// Animation再生をIn/Outのセットで制御するクラス
	/// </summary>
	public class CAnimeInOut
	{
		/// <summary>
		/// Created with the Animator in the constructor, and holds the in and out clip names for
		/// every later PlayIn and PlayOut.
		/// </summary>
		private SelbeDex.CAnimation							m_Animation;
		private Animator										m_Animator;
		private MonoBehaviour									m_MonoBehaviour;

		public CAnimeInOut(MonoBehaviour i_MonoBehaviour, Animator i_Animator, string i_InClipName, string i_OutClipName)
		{
			m_MonoBehaviour									= i_MonoBehaviour;
			m_Animator										= i_Animator;
			m_Animation										= new SelbeDex.CAnimation(i_Animator, false);
			m_Animation.SetInOut(i_InClipName, i_OutClipName);
		}

		public void SetKeepState(bool i_Sw)
		{
			m_Animation.SetKeepState(i_Sw);
		}

		public void PlayIn(System.Action i_AnimeEndFunc)
		{
			// An inactive object returns straight away, so a caller that waits for i_AnimeEndFunc
			// never receives it in this case.
			if(m_Animator.gameObject.activeInHierarchy == true)
			{
				// Argument values are passed unchanged to SelbeDex.CAnimation.PlayIn.
				m_Animation.PlayIn(-1, float.NegativeInfinity);
				CBtnTapNg.SetOneFrame();
				SelbeDex.CSystem.CoroutineStart(m_MonoBehaviour, PlayCoroutine(i_AnimeEndFunc));
			}
		}

		public void PlayOut(System.Action i_AnimeEndFunc)
		{
			if(m_Animator.gameObject.activeInHierarchy == true)
			{
				m_Animation.PlayOut(-1, float.NegativeInfinity);
				CBtnTapNg.SetOneFrame();
				SelbeDex.CSystem.CoroutineStart(m_MonoBehaviour, PlayCoroutine(i_AnimeEndFunc));
			}
		}

		private IEnumerator PlayCoroutine(System.Action i_AnimeEndFunc)
		{
			CBtnTapNg.SetOneFrame();
			// Waits one frame before the first IsPlaying poll.
			yield return null;
			CBtnTapNg.SetOneFrame();

			// WaitWhile evaluates the lambda once per frame. The wait also ends if the object
			// becomes inactive during playback, so the callback still fires when the screen is
			// hidden mid-animation.
			yield return new WaitWhile(() => 
			{
				CBtnTapNg.SetOneFrame();				// アニメーション再生中のタップをブロックする
				if (m_Animation.IsPlaying() && m_Animator.gameObject.activeInHierarchy)
				{
					return true;
				}
				return false;
			}
			);

			// The callback may be null, in which case only the tap-blocking frames are produced.
			i_AnimeEndFunc?.Invoke();
		}
	}
}
