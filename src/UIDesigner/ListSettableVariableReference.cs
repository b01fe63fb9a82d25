/*
 * Adds writing to a list element reference; writes go to the currently indexed element, or nowhere
 * if there is none.
 */
namespace UIDesigner
{
	public abstract class ListSettableVariableReference<T, U, V> : ListSingleVariableReference<T, U, V>
		where U : SettableSingleVariable<T>
		where V : ListVariable<U>
	{
		public void SetValue(T value)
		{
			if (!_initialized)
			{
				Initialize();
			}

			if (_targetVariable != null)
			{
				_targetVariable.SetValue(value);
			}
		}
	}
}
