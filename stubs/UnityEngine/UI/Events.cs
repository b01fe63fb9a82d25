// Stand-in for the engine's UnityEngine.Events: callback delegates and events whose runtime listeners
// are really invoked. Listeners are runtime state: a copy made by Instantiate starts without them.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction ();
	public delegate void UnityAction<T0> (T0 arg0);
	public delegate void UnityAction<T0, T1> (T0 arg0, T1 arg1);

	[Serializable]
	public class UnityEvent
	{
		[NonSerialized] List<UnityAction> _calls;

		public void AddListener (UnityAction call) { (_calls ?? (_calls = new List<UnityAction> ())).Add (call); }
		public void RemoveListener (UnityAction call) { if (_calls != null) _calls.RemoveAll (c => c == call); }
		public void Invoke () { if (_calls != null) foreach (var call in _calls.ToArray ()) call (); }
	}

	[Serializable]
	public abstract class UnityEvent<T0>
	{
		[NonSerialized] List<UnityAction<T0>> _calls;

		public void AddListener (UnityAction<T0> call) { (_calls ?? (_calls = new List<UnityAction<T0>> ())).Add (call); }
		public void RemoveListener (UnityAction<T0> call) { if (_calls != null) _calls.RemoveAll (c => c == call); }
		public void Invoke (T0 arg0) { if (_calls != null) foreach (var call in _calls.ToArray ()) call (arg0); }
	}
}
