/*
 * Keeps one static list of back-key components in which the last entry has the highest priority.
 * Set stores a callback and either appends the component or moves it to the end.
 * GetTopPriorityData searches from the end for the first component that is alive, active and
 * enabled. OnDestroy removes a component from the list, and FrameUpdate sweeps out entries Unity
 * has already destroyed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Obdanor.Feature
{
	public class CAndroidBackKey : MonoBehaviour
	{
		public static List<CAndroidBackKey> m_ListKey = new List<CAndroidBackKey>();

		/// <summary>
		/// 　リストにスロット追加
		/// </summary>
		/// <param name="i_BackKey">追加するスロット</param>
		public static void AddList(CAndroidBackKey i_BackKey)
		{
			m_ListKey.Add(i_BackKey);
		}

		/// <summary>
		/// 　リストからスロット削除
		/// </summary>
		/// <param name="i_BackKey">削除するスロット</param>
		public static void RemoveList(CAndroidBackKey i_BackKey)
		{
			m_ListKey.Remove(i_BackKey);
		}

		/// <summary>
		/// 　最優先スロットを取得
		/// </summary>
		public static CAndroidBackKey GetTopPriorityData()
		{
			// Unity's overloaded == makes destroyed components compare equal to null, so these are
			// skipped here as well.
			for (int i = m_ListKey.Count - 1; i >= 0; i--)
			{
				var abk = m_ListKey[i];
				if (abk == null) continue;
				if (abk.gameObject.activeInHierarchy == false) continue;
				if (abk.enabled == false) continue;
				return abk;
			}

			return null;
		}

		/// <summary>
		/// 　スロットの更新順番を最優先にする
		/// </summary>
		/// <param name="i_Abk">最優先にしたいData</param>
		public static void SetTopPriority( CAndroidBackKey i_Abk)
		{
			// Removing first keeps the component in the list only once; if it was absent, it is
			// just appended.
			var index = m_ListKey.IndexOf(i_Abk);
			if (index != -1)
			{
				m_ListKey.RemoveAt(index);
			}
			m_ListKey.Add(i_Abk);
		}

		public static void FrameUpdate()
		{
			while (m_ListKey.Count != 0)
			{
				var del = false;
				// Each pass removes one null entry and rescans from the start; the outer loop ends
				// when a pass finds none or the list is empty.
				for (int i = 0; i < m_ListKey.Count; i++)
				{
					if (m_ListKey[i] == null)
					{
						m_ListKey.RemoveAt(i);
						del = true;
						break;
					}
				}
				if (del == false)
				{
					break;
				}
			}
		}

		private void OnDestroy()
		{
			RemoveList(this);
		}

		private void Update()
		{
		}

		public void DestroyComponent()
		{
			UnityEngine.Object.Destroy(this);
		}

		public void Set(Action i_PushCallBack)
		{
			m_PushCallBack = i_PushCallBack;

			if (m_ListKey.IndexOf(this) != -1)
			{
				SetTopPriority(this);
				return;
			}

			AddList(this);
		}

		private Action m_PushCallBack;
	}
}
