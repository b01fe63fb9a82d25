using System;

namespace UIDesigner
{
	/// <summary>
	/// A simple class that can be used to store a reference to a settable int provider.
	/// </summary>
	[Serializable]
	public class IntProviderReference : SettableValueProviderReference<int, IntProvider>
	{}
}
