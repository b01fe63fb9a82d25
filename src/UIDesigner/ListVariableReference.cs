/*
 * Reference to a list variable exposing its length, which is 0 while unresolved.
 */
namespace UIDesigner
{
	public abstract class ListVariableReference<T, U> : VariableReference<U>
		where T : Variable
		where U : ListVariable<T>
	{
		public int count
		{
			get
			{
				U variable = _variable;
				
				return variable == null ? 0 : variable.count;
			}
		}
	}
}
