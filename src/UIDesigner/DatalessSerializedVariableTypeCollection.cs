using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A collection of dataless variables.
	/// </summary>
	public class DatalessSerializedVariableTypeCollection<T> : SerializedVariableTypeCollection<T, VariableData> where T : Variable, new()
	{
		/// <summary>
		/// The data is ignored; each variable comes from the parameterless constructor.
		/// </summary>
		protected override T CreateVariable(VariableData data)
		{
			return new T();
		}
	}
}
