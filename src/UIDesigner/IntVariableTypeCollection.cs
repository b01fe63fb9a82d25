using System;

namespace UIDesigner
{
	/// <summary>
	/// A collection of int variables.
	/// </summary>
	[Serializable]
	public class IntVariableTypeCollection : SerializedVariableTypeCollection<IntVariable, IntVariableData>
	{
		/// <summary>
		/// New variables start from the editor default value.
		/// </summary>
		protected override IntVariable CreateVariable(IntVariableData data)
		{
			return new IntVariable(data.defaultValue);
		}
	}
}
