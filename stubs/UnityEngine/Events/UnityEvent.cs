// Stand-in for Unity's UnityEvent family: keeps runtime listeners and calls them in order on Invoke.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

	/// <summary>Listener list shared by every UnityEvent; a copy is taken before calling so listeners may add or remove listeners.</summary>
	[Serializable]
	public abstract class UnityEventBase
	{
		// Runtime listeners are not serialized state: a copied event (Instantiate) starts without them, as in Unity.
		[NonSerialized] List<Delegate> m_Calls;

		List<Delegate> Calls
		{
			get { return m_Calls ?? (m_Calls = new List<Delegate>()); }
		}

		public void RemoveAllListeners()
		{
			Calls.Clear();
		}

		protected void AddCall(Delegate call)
		{
			if (call != null) Calls.Add(call);
		}

		protected Delegate[] GetCalls()
		{
			return Calls.ToArray();
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { AddCall(call); }

		public void Invoke()
		{
			foreach (Delegate call in GetCalls()) ((UnityAction)call)();
		}
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { AddCall(call); }

		public void Invoke(T0 arg0)
		{
			foreach (Delegate call in GetCalls()) ((UnityAction<T0>)call)(arg0);
		}
	}

	[Serializable]
	public class UnityEvent<T0, T1> : UnityEventBase
	{
		public void AddListener(UnityAction<T0, T1> call) { AddCall(call); }

		public void Invoke(T0 arg0, T1 arg1)
		{
			foreach (Delegate call in GetCalls()) ((UnityAction<T0, T1>)call)(arg0, arg1);
		}
	}
}
