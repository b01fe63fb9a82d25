using System;

namespace UIDesigner
{
	/// <summary>
	/// A list of string variables.
	/// </summary>
	[Serializable]
	public class StringListVariable : DatalessListVariable<string, StringVariable>
	{}
}
