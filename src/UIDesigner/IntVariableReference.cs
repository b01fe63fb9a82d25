/*
 * Resolves a settable int reference to the int variables of the given variable collection.
 */
using System;

namespace UIDesigner
{
	/// <summary>
	/// A reference to a int variable.
	/// </summary>
	[Serializable]
	public class IntVariableReference : SettableVariableReference<int, IntVariable>
	{
		protected override VariableTypeCollection<IntVariable> GetGenericVariableTypeCollection(VariableCollection variableCollection)
		{
			// With no collection there is nothing to look in, so null.
			if (variableCollection == null)
			{
				return null;
			}

			return variableCollection.intVariables;
		}
	}
}
