using UnityEngine;

namespace TweenParty
{
	/// <summary>
	/// Editor hint: edit the referenced values asset inline in the inspector.
	/// </summary>
	public class CustomScriptableObjectAttribute : PropertyAttribute
	{
	}
}
