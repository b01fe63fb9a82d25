using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A reference to a single bool list variable.
	/// </summary>
	[Serializable]
	public class BoolListVariableReference : ListVariableReference<BoolVariable, BoolListVariable>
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
