using UnityEngine;

namespace UIDesigner
{
	/// <summary>
	/// Provides the number of elements in a custom object list variable.
	/// </summary>
	[AddComponentMenu("UI Designer/Providers/Int/Custom Object List Count")]
	public class CustomObjectListCountProvider : ListCountProvider<CustomObjectListVariableReference, CustomObjectVariable, CustomObjectListVariable>
	{
	}
}
