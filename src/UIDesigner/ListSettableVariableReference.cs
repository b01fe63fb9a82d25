namespace UIDesigner
{
	public abstract class ListSettableVariableReference<T, U, V> : ListSingleVariableReference<T, U, V>
		where U : SettableSingleVariable<T>
		where V : ListVariable<U>
	{
		public void SetValue(T value)
		{
			_targetVariable.SetValue(value);
		}
	}
}
