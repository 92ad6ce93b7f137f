/*
 * Reuses released objects. Get pops the most recently released instance, or creates a new T only
 * when the stack is empty, and Release pushes an instance back. The get callback runs on every Get
 * and the release callback before each push; either may be null.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace SelbeDex {

	/// <summary>
	/// 使い終わったオブジェクトを貯めておき、次の Get で再利用するプール
	/// 引数１：プールから取り出す時に呼ぶ処理、引数２：プールに返す時に呼ぶ処理
	/// </summary>
	internal class ObjectPool<T> where T : new() {

		private readonly Stack<T> m_Stack = new Stack<T>();
		private readonly UnityAction<T> m_ActionOnGet;
		private readonly UnityAction<T> m_ActionOnRelease;

		public ObjectPool(UnityAction<T> actionOnGet, UnityAction<T> actionOnRelease) {
			m_ActionOnGet = actionOnGet;
			m_ActionOnRelease = actionOnRelease;
		}

		public T Get() {
			T element = m_Stack.Count == 0 ? new T() : m_Stack.Pop();
			m_ActionOnGet?.Invoke(element);
			return element;
		}

		public void Release(T element) {
			// 同じものを二度返すと、二か所で使われてしまう
			if (m_Stack.Count > 0 && ReferenceEquals(m_Stack.Peek(), element)) {
				Debug.LogError("Internal error. Trying to destroy object that is already released to pool.");
				return;
			}
			m_ActionOnRelease?.Invoke(element);
			m_Stack.Push(element);
		}
	}
}
