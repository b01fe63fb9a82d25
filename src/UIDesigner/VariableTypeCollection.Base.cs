using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// A generic collection of a single type of variable.
	/// </summary>
	public abstract class VariableTypeCollection
	{
		/// <summary>
		/// Names of the variables in this collection.
		/// </summary>
		public abstract string[] GetVariableNames();
	}
}
