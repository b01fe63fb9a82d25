using System;

namespace UIDesigner
{
	/// <summary>
	/// A collection of bool variables.
	/// </summary>
	[Serializable]
	public class BoolVariableTypeCollection : SerializedVariableTypeCollection<BoolVariable, BoolVariableData>
	{
		/// <summary>
		/// New variables start from the editor default value.
		/// </summary>
		protected override BoolVariable CreateVariable(BoolVariableData data)
		{
			return new BoolVariable(data.defaultValue);
		}
	}
}
