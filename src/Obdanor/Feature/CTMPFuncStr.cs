/*
 * Serializable pair binding a strfunc tag key to the event that produces its text.
 */
using System;
using UnityEngine;
using UnityEngine.Events;


#region 文字列関数
namespace Obdanor.Feature
{
	[Serializable]
	public class CTMPFuncStr
	{
		[SerializeField]
		public string m_Key;
		[SerializeField]
		public CTMPEventFuncString m_Call;

		public CTMPFuncStr()
		{}
	}
}
#endregion
