using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A generic class that stores a reference to a certain variable.
	/// This class allows for further-derived classes to serialize a reference to a variable in a polymorphic manner.
	/// </summary>
	public abstract class VariableReference
	{
		/// <summary>
		/// When set, the variable is found again each time this provider's collection changes.
		/// </summary>
		[SerializeField]
		protected VariableCollectionProvider _contextProvider;

		[SerializeField]
		protected GlobalVariableCollection _variableCollection;

		[SerializeField]
		protected string _name;

		/// <summary>
		/// Not serialized, so every loaded instance sets itself up again on first use.
		/// </summary>
		[NonSerialized]
		protected bool _initialized = false;

		/// <summary>
		/// Gets the variable reference collection from the variable collection.
		/// </summary>
		/// <returns>The variable collection.</returns>
		/// <param name="collection">Collection.</param>
		public abstract VariableTypeCollection GetVariableTypeCollection(VariableCollection collection);

		/// <summary>
		/// The event that will be triggered when a member of this variable reference collection has its value changed.
		/// </summary>
		private event Action _listeners;

		/// <summary>
		/// Registers a new listener for this variable reference's event.
		/// </summary>
		/// <param name="listener">Listener.</param>
		/// <param name="execute">If set to <c>true</c>, also invoke the listener.</param>
		public void AddValueChangeListener(Action listener, bool execute = true)
		{
			// Setup is lazy and happens on the first listener registration.
			if (!_initialized)
			{
				Initialize();
			}

			if (listener == null)
			{
				return;
			}

			// Listeners run on changes to whichever variable is currently referenced.
			_listeners += listener;

			if (execute)
			{
				// Runs once now so the caller can read the current value.
				listener();
			}
		}

		/// <summary>
		/// Removes a listener from this variable reference's event.
		/// </summary>
		/// <param name="listener">Listener.</param>
		public void RemoveValueChangeListener(Action listener)
		{
			if (listener == null)
			{
				return;
			}

			_listeners -= listener;
		}

		/// <summary>
		/// Handles destruction of the variable collection reference.
		/// </summary>
		public virtual void Destroy()
		{
			// Only the context subscription is removed here (the derived references remove their
			// variables'); listeners added to this reference stay.
			if (_contextProvider != null)
			{
				_contextProvider.RemoveValueChangedListener(RefreshVariable);
			}
		}

		/// <summary>
		/// Refreshes the referenced variable, based on the chosen collection, context, etc.
		/// </summary>
		protected abstract void RefreshVariable();

		/// <summary>
		/// First-time initialization; this will look at the context and determine the referenced variable.
		/// </summary>
		protected virtual void Initialize()
		{
			// Set first so that any re-entry during setup does not run it twice.
			_initialized = true;

			if (_contextProvider != null)
			{
				// Adding the listener also runs it at once, which does the first refresh, so
				// returning here avoids a second refresh.
				_contextProvider.AddValueChangedListener(RefreshVariable);
				return;
			}

			RefreshVariable();
		}

		/// <summary>
		/// Notifies the listeners that the variable has changed.
		/// </summary>
		protected void NotifyListeners()
		{
			if (_listeners != null)
			{
				_listeners();
			}
		}
	}
}
