/*
 * Shows a total as one sprite per digit and plays its animation in two halves. SetData must run
 * before Start, which reads the stored value to fill the digit and comma slots. Play runs the
 * animator to its halfway point, holds, finishes the animation and destroys the object. Its speed
 * and the hold both scale with CBattle.m_BtlSpeed.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using SelbeDex;

namespace Galvarex.Battle.UI
{
	public class CBtlUiTotalValue : MonoBehaviour
	{
		private long m_Value = 0L;
		private float m_Speed = 0f;
		private float m_WaitTimeMidSetion = 0f;
		private CAnimation m_Animation = null;

		public void SetData(long i_Value, float i_Speed = 1f, float i_WaitTimeMidSetion = 0f)
		{
			m_Value = i_Value;
			m_Speed = i_Speed;
			m_WaitTimeMidSetion = i_WaitTimeMidSetion;
		}

		private void Start()
		{
			string l_FormatStr = "";

			// 数値
			long l_Value = m_Value;
			int l_ValueDigs = m_Value.ToString().Length;
			int l_NumDigs = 0;
			// Counts digit slots by probing num_1, num_2 and so on until Find returns null.
			for (int i = 0;; i++)
			{
				l_FormatStr = string.Format("Object/Num_Dmg/num_{0}", i + 1);
				if (this.gameObject.transform.Find(l_FormatStr) == null)
				{
					break;
				}
				l_NumDigs++;
			}

			// num_1 takes the ones digit. For 4502, num_1 to num_4 show 2, 0, 5 and 4, and any
			// further slots are hidden.
			for (int i = 0; i < l_NumDigs; i++)
			{
				l_FormatStr = string.Format("Object/Num_Dmg/num_{0}", i + 1);
				Transform _tf = this.gameObject.transform.Find(l_FormatStr);
				if (i < l_ValueDigs)
				{
					if (_tf.gameObject.activeSelf == false)
					{
						_tf.gameObject.SetActive(true);
					}
					int num = (int)(l_Value % 10);
					l_Value /= 10;
					l_FormatStr = string.Format("BtlValue/btl_ui_num_mixture_{0}.png", num);
					_tf.GetComponent<Image>().sprite = CResource.LoadSpriteCreate(l_FormatStr, UtDefine.EAssetBundleType.UI_Data_Common_Icon, 0.5f, 0.5f, 1f);
				}
				else
				{
					_tf.gameObject.SetActive(false);
				}
			}
			// カンマ
			{
				// One comma per three digits, e.g. 4 digits gives 1 and 7 digits gives 2; comma
				// slots beyond that are hidden.
				int l_CommaCount = (l_ValueDigs - 1) / 3;
				for (int i = 0;; i++)
				{
					l_FormatStr = string.Format("Object/Num_Dmg/comma_{0}", i + 1);
					Transform comma = this.gameObject.transform.Find(l_FormatStr);
					if (comma == null)
					{
						break;
					}
					comma.gameObject.SetActive(i < l_CommaCount);
				}
			}

			this.m_Animation = new CAnimation(this.GetComponent<Animator>(), false);
			this.StartCoroutine(this.Play());
		}

		private void Update()
		{
		}

		private IEnumerator Play()
		{
			// Both halves play at the requested speed times the battle speed, e.g. 1 × 1.5 gives
			// 1.5.
			float i_Speed = m_Speed * CBattle.m_BtlSpeed;

			// 数値演出開始途中で止める
			{
				this.m_Animation.SetSpeed(i_Speed);

				yield return new WaitWhile(() =>
				{
					// Freezes the animator once layer 0 passes its halfway mark; returning false
					// also ends the wait.
					if (this.m_Animation.m_Animator.GetCurrentAnimatorStateInfo(0).normalizedTime >= 0.5)
					{
						this.m_Animation.SetSpeed(0.0f);
						return false;
					}
					return true;
				});
			}

			// A real-time hold shortened by battle speed: a 1-second setting at battle speed 2
			// waits 0.5 seconds.
			yield return new WaitForSecondsRealtime(m_WaitTimeMidSetion / CBattle.m_BtlSpeed);

			// 数値演出数値減算からの再開
			{
				this.m_Animation.SetSpeed(i_Speed);

				yield return new WaitWhile(() =>
				{
					return this.m_Animation.IsPlaying() == true;
				});
			}

			// destroyのタイミングで数値が足された場合に、不正な動作をしないようにゲームオブジェクトのDestroyする
			Destroy(this.gameObject);
		}
	}
}
