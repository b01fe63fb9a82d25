using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A simple class that can be used to store a reference to a ValueProvider.
	/// </summary>
	public class ValueProviderReference<T, U> where U : ValueProvider<T>
	{
		[SerializeField]
		protected U _provider;

		/// <summary>
		/// The value provided by the referenced provider.
		/// </summary>
		/// <value>The value.</value>
		public T value
		{
			get
			{
				// An unassigned provider reads as the default of T, for example 0 or false.
				if (_provider == null)
				{
					return default(T);
				}

				return _provider.value;
			}
		}

		/// <summary>
		/// True only when a provider has been assigned.
		/// </summary>
		public bool defined
		{
			get
			{
				return _provider != null;
			}
		}

		public void AddValueChangedListener(System.Action listener, bool execute = true)
		{
			// With no provider assigned, adding or removing a listener does nothing.
			if (_provider != null)
			{
				_provider.AddValueChangedListener(listener, execute);
			}
		}

		public void RemoveValueChangedListener(System.Action listener)
		{
			if (_provider != null)
			{
				_provider.RemoveValueChangedListener(listener);
			}
		}
	}
}
