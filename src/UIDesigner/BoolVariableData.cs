using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// Contains the editor value for a bool variable.
	/// </summary>
	[Serializable]
	public class BoolVariableData : VariableDataDefaultValue
	{
		[SerializeField]
		private bool _defaultValue;
		/// <summary>
		/// Initial value given to variables created from this data.
		/// </summary>
		public bool defaultValue
		{
			get
			{
				return _defaultValue;
			}
		}
	}
}
