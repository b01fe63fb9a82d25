/*
 * Points a settable float reference at the float variables of whatever variable collection it is
 * handed.
 */
using System;

namespace UIDesigner
{
	/// <summary>
	/// A reference to a float variable.
	/// </summary>
	[Serializable]
	public class FloatVariableReference : SettableVariableReference<float, FloatVariable>
	{
		protected override VariableTypeCollection<FloatVariable> GetGenericVariableTypeCollection(VariableCollection variableCollection)
		{
			// A missing collection gives null rather than throwing.
			if (variableCollection == null)
			{
				return null;
			}

			return variableCollection.floatVariables;
		}
	}
}
