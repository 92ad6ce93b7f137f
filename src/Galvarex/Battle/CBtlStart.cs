/*
 * Shows the wave transition at battle start: Start loads the transition prefab under the safe
 * area, finds its animator and wave label, fills the label, then runs a zero-duration fade-in and
 * a sound effect. Update then calls CScene.Del for "BtlStartTask" once the animation stops
 * playing.
 */
using SelbeDex;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using DG.Tweening;
using TMPro;
using Galvarex.Game;
using static SelbeDex.UtDefine;

namespace Galvarex.Battle
{
	public class CBtlStart : MonoBehaviour
	{
		[SerializeField] GameObject m_SafeAreaObj;
		GameObject m_WaveTarans;
		CAnimation m_Animation;
		Transform m_WaveNumber;
		void Awake()
		{

		}
		void Start()
		{
			m_WaveTarans = CResource.LoadPrefab("Transition/WaveTransition.prefab", "WaveTransition", m_SafeAreaObj.transform, EAssetBundleType.UI_Battle);
			Transform wave_transition_tr = m_SafeAreaObj.transform.Find("WaveTransition");
			m_Animation = new CAnimation(wave_transition_tr.GetComponent<Animator>(), false);
			m_WaveNumber = wave_transition_tr.Find("WaveTextBase/WaveText/NextWaveLabel");
			// A continued battle shows the stored current wave; otherwise the count starts at 1,
			// so with three waves the label reads "1/3".
			if(CBattle.m_Instance.m_bContinueInit)
			{
				SetWaveNmber(CBattle.m_Instance.m_WaveNow,CBattle.m_Instance.m_WaveMax);
			}
			else
			{
				SetWaveNmber(1, CBattle.m_Instance.m_WaveMax);
			}
			
			CFade.FadeIn(Color.black, 0f);
			CSound.PlaySE(20004, false);
		}

		void Update()
		{
			// Start runs before the first Update, so m_Animation is already set here.
			if (!m_Animation.IsPlaying())
			{
				CScene.Del("BtlStartTask");
			}
		}

		public void SetWaveNmber(int i_Now,int i_Max)
		{
			m_WaveNumber.GetComponent<TextMeshProUGUI>().text = string.Format("{0}/{1}", i_Now, i_Max);
		}
	}
}
