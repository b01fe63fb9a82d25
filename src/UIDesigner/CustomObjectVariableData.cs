using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// Contains the editor value for a custom object variable.
	/// </summary>
	[Serializable]
	public class CustomObjectVariableData : VariableData
	{
		[SerializeField]
		private CustomObject _customObject;
		/// <summary>
		/// Template that is cloned for each variable instance.
		/// </summary>
		public CustomObject customObject
		{
			get
			{
				return _customObject;
			}
		}
	}
}
