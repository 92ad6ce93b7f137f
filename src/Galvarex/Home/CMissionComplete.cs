/*
 * Shows the mission-complete animation, plays the reward sound on Start, and calls the caller's
 * voice callback once from Update. IsEnd tells the caller when the screen may be dismissed: after
 * the animation and the voice have both stopped, or earlier on a touch that comes more than one
 * second after creation.
 */
using System;
using SelbeDex;
using Galvarex.Game;
using Galvarex.MD;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Galvarex.Home
{
	public class CMissionComplete : MonoBehaviour
	{
		SelbeDex.CAnimation mAnimation;
		SelbeDex.CInput mInput;

		System.Func<long> mVoicePlayCallback;
		bool mVoicePlayed;
		long mVoiceHandle = -1;
		float mTime;

		/// <summary>
		/// Init runs right after AddComponent and before Unity calls Start, so mTime marks the
		/// moment of creation.
		/// </summary>
		public static CMissionComplete Create(Transform root, System.Func<long> voicePlayCallback)
		{
			GameObject go = CResource.LoadPrefab("Mission_Complete.prefab", "Mission_Complete", root, UtDefine.EAssetBundleType.UI_Mission);
			CMissionComplete window = go.AddComponent<CMissionComplete>();
			window.Init(voicePlayCallback);
			return window;
		}

		void Init(System.Func<long> voiceCb)
		{
			mVoicePlayCallback = voiceCb;
			mTime = Time.time;
		}

		void Start()
		{
			mAnimation = new CAnimation(GetComponent<Animator>(), false);
			mInput = new CInput();
			CSound.PlaySE(CSnddef.SE_REWARD);
		}

		public bool IsEnd()
		{
			// Stays false until Update has stored a handle from the callback, so the initial -1
			// handle is never queried.
			if (!mVoicePlayed)
			{
				return false;
			}

			if (mAnimation.IsPlaying() || CGameVoice.IsPlaying(mVoiceHandle)) {
				if( Time.time - mTime > 1.0f && mInput.IsTouchStart() ){
                    CGameVoice.Stop(mVoiceHandle);
                    return true;
                }
			}

			return !mAnimation.IsPlaying() && !CGameVoice.IsPlaying(mVoiceHandle);
		}


		void Update()
		{
			mInput.Update();

			if (!mVoicePlayed &&Time.time > 0.8f)
			{
				mVoiceHandle = mVoicePlayCallback();
				mVoicePlayed = true;
			}
		}
    }
}
