using UnityEngine;

namespace TweenParty
{
	/// <summary>
	/// Editor hint: draw the struct's fields inline, without a foldout.
	/// </summary>
	public class FlattenedObjectAttribute : PropertyAttribute
	{
	}
}
