using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// Contains the editor value for a string variable.
	/// </summary>
	[Serializable]
	public class StringVariableData : VariableDataDefaultValue
	{
		[SerializeField]
		private string _defaultValue;
		/// <summary>
		/// Initial value given to variables created from this data.
		/// </summary>
		public string defaultValue
		{
			get
			{
				return _defaultValue;
			}
		}
	}
}
