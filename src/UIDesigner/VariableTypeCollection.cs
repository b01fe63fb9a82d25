/*
 * Name-keyed store of variables of type T; unknown names yield null instead of throwing.
 */
using System.Collections.Generic;

namespace UIDesigner
{
	public abstract class VariableTypeCollection<T> : VariableTypeCollection where T : Variable
	{
		public T this[string name]
		{
			get
			{
				T value;

				if (!_variables.TryGetValue(name, out value))
				{
					return default(T);
				}

				return value;
			}
		}
		
		protected Dictionary<string, T> _variables;
	}
}
