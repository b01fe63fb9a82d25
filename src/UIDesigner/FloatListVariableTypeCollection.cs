using System;

namespace UIDesigner
{
	/// <summary>
	/// A collection of float list variables.
	/// </summary>
	[Serializable]
	public class FloatListVariableTypeCollection : DatalessSerializedVariableTypeCollection<FloatListVariable>
	{}
}
