namespace UIDesigner
{
	/// <summary>
	/// A simple class that can be used to store a reference to a settable ValueProvider.
	/// </summary>
	public abstract class SettableValueProviderReference<T, U> : ValueProviderReference<T, U> where U : SettableValueProvider<T>
	{
		/// <summary>
		/// Sets the value of the referenced provider.
		/// </summary>
		/// <param name="value">Value.</param>
		public void SetValue(T value)
		{
			// Requires an assigned provider; unlike value and the listener methods there is no
			// null check here.
			_provider.SetValue(value);
		}
	}
}
