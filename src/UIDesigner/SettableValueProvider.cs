namespace UIDesigner
{
	/// <summary>
	/// A base class for settable value providers.
	/// This allows for other classes to programmatically set this provider's source value (via SetValue(T)), which can allow other parts of the system to function without direct connection to the provider's provided value.
	/// This class is an abstract derived class of ValueProvider, which defines an event for notifying listeners when this provider's value has changed.
	/// </summary>
	public abstract class SettableValueProvider<T> : ValueProvider<T>
	{
		/// <summary>
		/// Implementations decide whether to ignore the value, store it, or forward it, and whether
		/// to notify listeners.
		/// </summary>
		public abstract void SetValue(T value);
	}
}
