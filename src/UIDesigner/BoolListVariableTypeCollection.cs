using System;

namespace UIDesigner
{
	/// <summary>
	/// A collection of bool variables.
	/// </summary>
	[Serializable]
	public class BoolListVariableTypeCollection : DatalessSerializedVariableTypeCollection<BoolListVariable>
	{}
}
