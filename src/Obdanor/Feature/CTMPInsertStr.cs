/*
 * Serializable key/value pair; a <string=key> tag is replaced by the value.
 */
using System;
using UnityEngine;


#region	文字列挿入
namespace Obdanor.Feature
{
	[Serializable]
	public class CTMPInsertStr
	{
		[SerializeField]
		public string m_Key;
		[SerializeField]
		public string m_Value;

		public CTMPInsertStr()
		{}
	}
}
#endregion
