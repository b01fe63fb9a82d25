/*
 * Variable holding a list of child variables, whose length is adjusted by trimming from the end or
 * creating new entries.
 */
using System.Collections.Generic;

namespace UIDesigner
{
	public abstract class ListVariable<T> : Variable where T : Variable
	{
		public T this[int index]
		{
			get
			{
				if (index < 0 || index >= _value.Count)
				{
					return default(T);
				}

				return _value[index];
			}
		}

		public int count
		{
			get { return _value.Count; }
		}

		protected List<T> _value;

		public ListVariable() : base()
		{
			_value = new List<T>();
		}

		protected void UpdateValueCount(int count)
		{
			// Shrinking destroys from the end: five items trimmed to two destroys indices 4, 3 and
			// 2 in that order.
			while (_value.Count > count)
			{
				_value[_value.Count - 1].Destroy();
				_value.RemoveAt(_value.Count - 1);
			}

			while (_value.Count < count)
			{
				T newValue = CreateVariable();
				_value.Add(newValue);
			}
		}

		protected abstract T CreateVariable();
	}
}
