/*
 * Points bool variable references at a collection's boolVariables. A null collection yields null
 * instead of throwing.
 */
using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A reference to a bool variable.
	/// </summary>
	[Serializable]
	public class BoolVariableReference : SettableVariableReference<bool, BoolVariable>
	{
		protected override VariableTypeCollection<BoolVariable> GetGenericVariableTypeCollection(VariableCollection variableCollection)
		{
			if (variableCollection == null)
			{
				return null;
			}

			return variableCollection.boolVariables;
		}
	}
}
