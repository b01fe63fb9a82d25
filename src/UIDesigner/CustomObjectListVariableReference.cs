using System;

namespace UIDesigner
{
	/// <summary>
	/// A reference to a single custom object list variable.
	/// </summary>
	[Serializable]
	public class CustomObjectListVariableReference : ListVariableReference<CustomObjectVariable, CustomObjectListVariable>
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
