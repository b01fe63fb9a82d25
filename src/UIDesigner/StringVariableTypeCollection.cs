using System;

namespace UIDesigner
{
	/// <summary>
	/// A collection of string variables.
	/// </summary>
	[Serializable]
	public class StringVariableTypeCollection : SerializedVariableTypeCollection<StringVariable, StringVariableData>
	{
		/// <summary>
		/// New variables start from the editor default value.
		/// </summary>
		protected override StringVariable CreateVariable(StringVariableData data)
		{
			return new StringVariable(data.defaultValue);
		}
	}
}
