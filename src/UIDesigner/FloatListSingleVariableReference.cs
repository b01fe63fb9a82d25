using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A reference to a specific float list variable.
	/// </summary>
	[System.Serializable]
	public class FloatListSingleVariableReference : ListSettableVariableReference<float, FloatVariable, FloatListVariable>
	{
		/// <summary>
		/// A null collection gives a null type collection instead of throwing.
		/// </summary>
		protected override VariableTypeCollection<FloatListVariable> GetGenericVariableTypeCollection(VariableCollection variableCollection)
		{
			if (variableCollection == null)
			{
				return null;
			}

			return variableCollection.floatListVariables;
		}
	}
}
