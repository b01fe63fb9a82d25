/*
 * Reference that writes a value through to its resolved settable variable.
 */
namespace UIDesigner
{
	public abstract class SettableVariableReference<T, U> : SingleVariableReference<T, U>
		where U : SettableSingleVariable<T>
	{
		public void SetValue(T value)
		{
			_variable.SetValue(value);
		}
	}
}
