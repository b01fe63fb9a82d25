/*
 * Points custom object variable references at a collection's customObjectVariables. It returns
 * null when no collection is supplied.
 */
using System;

namespace UIDesigner
{
	/// <summary>
	/// A reference to a custom object variable.
	/// </summary>
	[Serializable]
	public class CustomObjectVariableReference : SingleVariableReference<CustomObject, CustomObjectVariable>
	{
		protected override VariableTypeCollection<CustomObjectVariable> GetGenericVariableTypeCollection(VariableCollection variableCollection)
		{
			if (variableCollection == null)
			{
				return null;
			}

			return variableCollection.customObjectVariables;
		}
	}
}
