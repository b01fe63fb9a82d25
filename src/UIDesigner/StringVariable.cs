/*
 * Holds a settable string; the string collection seeds it through the second constructor with an
 * editor default.
 */
using System;

namespace UIDesigner
{
	/// <summary>
	/// A string variable.
	/// </summary>
	[Serializable]
	public class StringVariable : SettableSingleVariable<string>
	{
		public StringVariable() : base()
		{}

		public StringVariable(string defaultValue)
		{
			_value = defaultValue;
		}
	}
}
