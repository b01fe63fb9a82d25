using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A simple class that can be used to store a reference to a settable float provider.
	/// </summary>
	[Serializable]
	public class FloatProviderReference : SettableValueProviderReference<float, FloatProvider>
	{}
}
