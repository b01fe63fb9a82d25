using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// Contains the editor value for a int variable.
	/// </summary>
	[Serializable]
	public class IntVariableData : VariableDataDefaultValue
	{
		[SerializeField]
		private int _defaultValue;
		/// <summary>
		/// Initial value given to variables created from this data.
		/// </summary>
		public int defaultValue
		{
			get
			{
				return _defaultValue;
			}
		}
	}
}
