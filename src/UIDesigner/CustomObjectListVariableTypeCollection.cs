using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A collection of custom object list variables.
	/// </summary>
	[Serializable]
	public class CustomObjectListVariableTypeCollection : SerializedVariableTypeCollection<CustomObjectListVariable, CustomObjectVariableData>
	{
		/// <summary>
		/// Each list variable gets the data that defines its element template.
		/// </summary>
		protected override CustomObjectListVariable CreateVariable(CustomObjectVariableData data)
		{
			return new CustomObjectListVariable(data);
		}
	}
}
