/*
 * Points list references whose element values are CustomObject instances at a collection's
 * customObjectListVariables. It returns null when no collection is given.
 */
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A reference to a specific CustomObject's list variable.
	/// </summary>
	[System.Serializable]
	public class CustomObjectListSingleVariableReference : ListSingleVariableReference<CustomObject, CustomObjectVariable, CustomObjectListVariable>
	{
		protected override VariableTypeCollection<CustomObjectListVariable> GetGenericVariableTypeCollection(VariableCollection variableCollection)
		{
			if (variableCollection == null)
			{
				return null;
			}

			return variableCollection.customObjectListVariables;
		}
	}
}
