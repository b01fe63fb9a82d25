using System;

namespace UIDesigner
{
	/// <summary>
	/// A collection of int list variables.
	/// </summary>
	[Serializable]
	public class IntListVariableTypeCollection : DatalessSerializedVariableTypeCollection<IntListVariable>
	{}
}
