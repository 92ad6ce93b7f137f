/*
 * Lets code register callbacks for animation events by clip name and a string key. Awake caches
 * the controller of the Animator on the same object, and SetCallBack records a callback only if
 * that controller has a clip of the given name. An animation event that calls
 * OnAnimationEventTrigger then runs the first record whose clip and key match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SelbeDex.Feature
{
	[AddComponentMenu("Obdanor/AnimatorCallBack")]
	public class CAnimatorCallBack : MonoBehaviour
	{
		public class CSendData
		{
			public string m_ClipName;
			public Action<object> m_Func;
			public object m_Paramater;
			public string m_Key;
		}

		void Awake()
		{
			m_AnimatorCantroller = GetComponent<Animator>().runtimeAnimatorController;
		}

		private void OnAnimationEventTrigger( AnimationEvent i_AnmEvent )
		{
			// The event's string parameter serves as the key, so the event must carry the same
			// string that was passed to SetCallBack.
			var sendData = SearchSendData(i_AnmEvent.animatorClipInfo.clip.name, i_AnmEvent.stringParameter);
			if (sendData != null)
			{
				sendData.m_Func(sendData.m_Paramater);
			}
		}

		public void SetCallBack(string i_ClipName, string i_Key, object i_Param, Action<object> i_Func)
		{
			foreach (AnimationClip item in m_AnimatorCantroller.animationClips)
			{
				if (item.name == i_ClipName)
				{
					var asd = new CSendData();
					asd.m_ClipName = i_ClipName;
					asd.m_Func = i_Func;
					asd.m_Paramater = i_Param;
					asd.m_Key = i_Key;
					m_SendDataList.Add(asd);
					break;
				}
			}
		}

		private CSendData SearchSendData(string i_ClipName, string i_Key)
		{
			foreach (CSendData item in m_SendDataList)
			{
				// Registering the same clip and key twice keeps both records, but only the earlier
				// one ever runs.
				if (item.m_ClipName == i_ClipName && item.m_Key == i_Key)
				{
					return item;
				}
			}
			return null;
		}

		private RuntimeAnimatorController m_AnimatorCantroller;
		private List<CSendData> m_SendDataList = new List<CSendData>();
	}
}
