using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// Contains the editor value for a float variable.
	/// </summary>
	[Serializable]
	public class FloatVariableData : VariableDataDefaultValue
	{
		[SerializeField]
		private float _defaultValue;
		/// <summary>
		/// Initial value given to variables created from this data.
		/// </summary>
		public float defaultValue
		{
			get
			{
				return _defaultValue;
			}
		}
	}
}
