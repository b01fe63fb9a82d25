/*
 * Holds custom object variables that all share one data template. Update resizes the list, then
 * passes each source item and its element's object to a callback. It raises one update
 * notification at the end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A list of custom object variables.
	/// </summary>
	public class CustomObjectListVariable : ListVariable<CustomObjectVariable>
	{
		private CustomObjectVariableData _data;

		public CustomObjectListVariable(CustomObjectVariableData data)
		{
			_data = data;
		}

		public void Update<T>(List<T> list, Action<T, CustomObject> initializationFunction)
		{
			UpdateValueCount(list.Count);

			for (int x = 0; x < _value.Count; ++x)
			{
				// Reading value instantiates that element's CustomObject from the shared data on
				// first access.
				initializationFunction(list[x], _value[x].value);
			}

			OnVariableUpdated();
		}

		public void Update<T>(T[] array, Action<T, CustomObject> initializationFunction)
		{
			UpdateValueCount(array.Length);

			for (var x = 0; x < _value.Count; ++x)
			{
				initializationFunction(array[x], _value[x].value);
			}

			OnVariableUpdated();
		}

		protected override CustomObjectVariable CreateVariable()
		{
			// Every element gets the same data, so each one makes its own copy of that
			// CustomObject.
			return new CustomObjectVariable(_data);
		}
	}
}
