/*
 * Resolves a settable string reference to the string variables held by the variable collection it
 * is given.
 */
using System;

namespace UIDesigner
{
	/// <summary>
	/// A reference to a string variable.
	/// </summary>
	[Serializable]
	public class StringVariableReference : SettableVariableReference<string, StringVariable>
	{
		protected override VariableTypeCollection<StringVariable> GetGenericVariableTypeCollection(VariableCollection variableCollection)
		{
			// Without a collection the reference finds nothing.
			if (variableCollection == null)
			{
				return null;
			}

			return variableCollection.stringVariables;
		}
	}
}
