using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// Provides the number of elements in a bool list variable.
	/// </summary>
	[AddComponentMenu("UI Designer/Providers/Int/Bool List Count")]
	public class BoolListCountProvider : ListCountProvider<BoolListVariableReference, BoolVariable, BoolListVariable>
	{
	}
}
