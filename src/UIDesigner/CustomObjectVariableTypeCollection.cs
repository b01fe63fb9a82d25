using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A collection of custom object variables.
	/// </summary>
	[Serializable]
	public class CustomObjectVariableTypeCollection : SerializedVariableTypeCollection<CustomObjectVariable, CustomObjectVariableData>
	{
		/// <summary>
		/// Each variable is bound to its editor data, which holds the template.
		/// </summary>
		protected override CustomObjectVariable CreateVariable(CustomObjectVariableData data)
		{
			return new CustomObjectVariable(data);
		}
	}
}
