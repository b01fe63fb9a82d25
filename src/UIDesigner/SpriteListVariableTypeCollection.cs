using System;

namespace UIDesigner
{
	/// <summary>
	/// A collection of sprite list variables.
	/// </summary>
	[Serializable]
	public class SpriteListVariableTypeCollection : DatalessSerializedVariableTypeCollection<SpriteListVariable>
	{}
}
