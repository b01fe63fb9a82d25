using System;

namespace UIDesigner
{
	/// <summary>
	/// A date time variable.
	/// </summary>
	[Serializable]
	public class DateTimeVariable : SettableSingleVariable<DateTime>
	{ }
}
