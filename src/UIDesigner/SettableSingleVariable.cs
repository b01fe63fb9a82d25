/*
 * Single variable whose value can be written; equal writes are ignored, and other writes notify
 * listeners.
 */
using System.Collections.Generic;

namespace UIDesigner
{
	public class SettableSingleVariable<T> : SingleVariable<T>
	{
		public void SetValue(T value)
		{
			if (EqualityComparer<T>.Default.Equals(_value, value))
			{
				return;
			}

			_value = value;
			OnVariableUpdated();
		}
	}
}
