using System;

namespace UIDesigner
{
	/// <summary>
	/// A list of int variables.
	/// </summary>
	[Serializable]
	public class IntListVariable : DatalessListVariable<int, IntVariable>
	{}
}
