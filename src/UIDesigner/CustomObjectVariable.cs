using System;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A variable that contains a custom object.
	/// This variable instantiates its custom object when its value is accessed.
	/// </summary>
	public class CustomObjectVariable : SingleVariable<CustomObject>
	{
		private CustomObjectVariableData _data;

		/// <summary>
		/// The template is cloned on first read, so each variable owns its own copy. A missing
		/// template gives null.
		/// </summary>
		public override CustomObject value
		{
			get
			{
				if (_value == null && _data.customObject != null)
				{
					_value = UnityEngine.Object.Instantiate(_data.customObject);
				}

				return _value;
			}
		}

		public CustomObjectVariable(CustomObjectVariableData data)
		{
			_data = data;
		}

		public override void Destroy()
		{
			// The base cleanup runs first; after that, the cloned object this variable owns is
			// destroyed.
			base.Destroy();

			// If we have instantiated custom object, destroy it.
			if (_value != null)
			{
				UnityEngine.Object.Destroy(_value);
			}
		}
	}
}
