/*
 * Serializable UnityEvent passing a strfunc argument and the calling text component.
 */
using System;
using UnityEngine.Events;


namespace Obdanor.Feature
{
	[Serializable]
	public class CTMPEventFuncString : UnityEvent<string, CTextMeshProExtension>
	{
		public CTMPEventFuncString()
		{}
	}
}
