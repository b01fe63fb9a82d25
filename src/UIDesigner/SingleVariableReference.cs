/*
 * Reference that reads a single variable's value, or default(T), such as 0 for int, when
 * unresolved.
 */
namespace UIDesigner
{
	public abstract class SingleVariableReference<T, U> : VariableReference<U> where U : SingleVariable<T>
	{
		public T value
		{
			get
			{
				if (_variable == null)
				{
					return default(T);
				}

				return _variable.value;
			}
		}
	}
}
