using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A base class for providing a value.
	/// This allows for derived classes to provide a simple, centralized way to determine values that may be dependent on game state.
	/// This class exposes an event that is triggered when the value is changed.
	/// </summary>
	public abstract class ValueProvider<T> : MonoBehaviour
	{
		public abstract T value { get; }

		/// <summary>
		/// Name this provider is known by; it is exposed read-only.
		/// </summary>
		[SerializeField]
		protected string _referenceName;
		public string referenceName
		{
			get
			{
				return _referenceName;
			}
		}

		/// <summary>
		/// Sent on every change, after the C# listeners have run.
		/// </summary>
		[SerializeField]
		private EventReference _changedEvent;

		/// <summary>
		/// The event that will be triggered then this provider's value is changed.
		/// </summary>
		protected event System.Action _listeners;

		/// <summary>
		/// Registers a listener for the event that is triggered when this provider's value is changed.
		/// </summary>
		/// <param name="listener">A delegate to execute when the event is triggered.</param>
		/// <param name="execute">If set to <c>true</c>, also invoke the listener.</param>
		public void AddValueChangedListener(System.Action listener, bool execute = true)
		{
			// A null listener is ignored and is never invoked.
			if (listener == null)
			{
				return;
			}

			// Adding the same delegate twice makes it run twice per change.
			_listeners += listener;

			if (execute)
			{
				// Runs once now so the listener can start from the current value.
				listener();
			}
		}

		/// <summary>
		/// Unregisters a listener for the event that is triggered when this provider's value is changed.
		/// </summary>
		/// <param name="listener">The delegate to unregister from the event.</param>
		public void RemoveValueChangedListener(System.Action listener)
		{
			if (listener == null)
			{
				return;
			}

			_listeners -= listener;
		}

		/// <summary>
		/// Notifies any listeners that the provider's value has changed.
		/// </summary>
		protected virtual void OnValueChanged()
		{
			// No subscribers leaves the event null, so it is checked before the call.
			if (_listeners != null)
			{
				_listeners();
			}

			_changedEvent.Send();
		}
	}
}
