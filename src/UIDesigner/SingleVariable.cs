/*
 * Variable holding one value of type T, exposed read-only.
 */
namespace UIDesigner
{
	public class SingleVariable<T> : Variable
	{
		public virtual T value
		{
			get { return _value; }
		}

		protected T _value;
	}
}
