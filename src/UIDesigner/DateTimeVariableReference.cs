/*
 * Points DateTime variable references at a collection's dateTimeVariables. It yields null for a
 * null collection.
 */
using System;

namespace UIDesigner
{
	[Serializable]
	public class DateTimeVariableReference : SettableVariableReference<DateTime, DateTimeVariable>
	{
		protected override VariableTypeCollection<DateTimeVariable> GetGenericVariableTypeCollection(VariableCollection variableCollection)
		{
			if (variableCollection == null)
			{
				return null;
			}

			return variableCollection.dateTimeVariables;
		}
	}
}
