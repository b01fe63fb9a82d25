using System;

namespace UIDesigner
{
	/// <summary>
	/// A collection of sprite variables.
	/// </summary>
	[Serializable]
	public class SpriteVariableTypeCollection : DatalessSerializedVariableTypeCollection<SpriteVariable>
	{}
}
