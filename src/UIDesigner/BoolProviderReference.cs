/*
 * Serializable reference to a BoolProvider whose value can be read and set.
 */
using System;

namespace UIDesigner
{
	[Serializable]
	public class BoolProviderReference : SettableValueProviderReference<bool, BoolProvider>
	{
		
	}
}
