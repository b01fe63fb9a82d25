using System;

namespace UIDesigner
{
	/// <summary>
	/// A list of bool variables.
	/// </summary>
	[Serializable]
	public class BoolListVariable : DatalessListVariable<bool, BoolVariable>
	{}
}
