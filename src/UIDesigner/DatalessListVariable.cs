/*
 * Keeps a list of settable single variables in step with a plain list or array. The count is
 * matched first, then each element is set from the item at its index. Listeners get a single
 * update notification.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A list of a variables.
	/// </summary>
	public class DatalessListVariable<T, U> : ListVariable<U> where U : SettableSingleVariable<T>, new()
	{
		public void Update(List<T> list)
		{
			UpdateValueCount(list.Count);

			for (var x = 0; x < _value.Count; ++x)
			{
				_value[x].SetValue(list[x]);
			}

			OnVariableUpdated();
		}

		public void Update(T[] array)
		{
			UpdateValueCount(array.Length);

			for (var x = 0; x < _value.Count; ++x)
			{
				_value[x].SetValue(array[x]);
			}

			OnVariableUpdated();
		}

		protected override U CreateVariable()
		{
			// Elements carry no data, which is why U must have a parameterless constructor.
			return new U();
		}
	}
}
