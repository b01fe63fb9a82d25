using System;

namespace UIDesigner
{
	/// <summary>
	/// A collection of float variables.
	/// </summary>
	[Serializable]
	public class FloatVariableTypeCollection : SerializedVariableTypeCollection<FloatVariable, FloatVariableData>
	{
		/// <summary>
		/// New variables start from the editor default value.
		/// </summary>
		protected override FloatVariable CreateVariable(FloatVariableData data)
		{
			return new FloatVariable(data.defaultValue);
		}
	}
}
