using System;

namespace UIDesigner
{
	/// <summary>
	/// A list of float variables.
	/// </summary>
	[Serializable]
	public class FloatListVariable : DatalessListVariable<float, FloatVariable>
	{}
}
