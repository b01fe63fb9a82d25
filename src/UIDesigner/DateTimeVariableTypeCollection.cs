using System;

namespace UIDesigner
{
	/// <summary>
	/// A collection of date time variables.
	/// </summary>
	[Serializable]
	public class DateTimeVariableTypeCollection : DatalessSerializedVariableTypeCollection<DateTimeVariable>
	{ }
}
