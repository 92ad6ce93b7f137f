// Stand-in for Unity's UnityEngine.Events (UnityEvent, UnityAction): not available here, so the game's scripts run on this plain version.
using System.Collections.Generic;

namespace UnityEngine.Events {
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
	public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);

	// Listeners run in the order added; one added or removed during Invoke counts from the next Invoke. As in Unity,
	// an exception in a listener leaves Invoke.
	[System.Serializable]
	public abstract class UnityEventBase {
		private readonly List<System.Delegate> m_Calls = new List<System.Delegate>();

		protected void AddCall(System.Delegate call) { if (call != null) m_Calls.Add(call); }
		protected void RemoveCall(System.Delegate call) { m_Calls.RemoveAll(c => c.Equals(call)); }
		public void RemoveAllListeners() { m_Calls.Clear(); }
		protected System.Delegate[] Calls() { return m_Calls.ToArray(); }
	}

	[System.Serializable]
	public class UnityEvent : UnityEventBase {
		public void AddListener(UnityAction call) { AddCall(call); }
		public void RemoveListener(UnityAction call) { RemoveCall(call); }
		public void Invoke() { foreach (UnityAction c in Calls()) c(); }
	}

	[System.Serializable]
	public class UnityEvent<T0> : UnityEventBase {
		public void AddListener(UnityAction<T0> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0> call) { RemoveCall(call); }
		public void Invoke(T0 arg0) { foreach (UnityAction<T0> c in Calls()) c(arg0); }
	}

	[System.Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase {
		public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0, T1> call) { RemoveCall(call); }
		public void Invoke(T0 arg0, T1 arg1) { foreach (UnityAction<T0, T1> c in Calls()) c(arg0, arg1); }
	}

	[System.Serializable]
	public class UnityEvent<T0, T1, T2> : UnityEventBase {
		public void AddListener(UnityAction<T0, T1, T2> call) { AddCall(call); }
		public void RemoveListener(UnityAction<T0, T1, T2> call) { RemoveCall(call); }
		public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (UnityAction<T0, T1, T2> c in Calls()) c(arg0, arg1, arg2); }
	}
}
