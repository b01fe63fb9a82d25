using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A reference to a specific bool list variable.
	/// </summary>
	[System.Serializable]
	public class BoolListSingleVariableReference : ListSettableVariableReference<bool, BoolVariable, BoolListVariable>
	{
		/// <summary>
		/// A null collection gives a null type collection instead of throwing.
		/// </summary>
		protected override VariableTypeCollection<BoolListVariable> GetGenericVariableTypeCollection(VariableCollection variableCollection)
		{
			if (variableCollection == null)
			{
				return null;
			}

			return variableCollection.boolListVariables;
		}
	}
}
