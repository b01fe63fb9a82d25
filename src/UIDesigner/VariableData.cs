using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// Baseline variable data class containing the name of the variable.
	/// </summary>
	[Serializable]
	public class VariableData
	{
		[SerializeField]
		private string _name;

		/// <summary>
		/// Name used to look the variable up in its collection.
		/// </summary>
		public string name
		{
			get
			{
				return _name;
			}
		}
	}
}
