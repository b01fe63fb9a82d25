using System;

namespace UIDesigner
{
	/// <summary>
	/// A collection of string list variables.
	/// </summary>
	[Serializable]
	public class StringListVariableTypeCollection : DatalessSerializedVariableTypeCollection<StringListVariable>
	{}
}
