using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A reference to a single float list variable.
	/// </summary>
	[Serializable]
	public class FloatListVariableReference : ListVariableReference<FloatVariable, FloatListVariable>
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
