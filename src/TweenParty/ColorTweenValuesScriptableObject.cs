/*
 * Asset wrapper so a ColorTweenValues set can be authored once and shared by several tweens.
 */
using UnityEngine;

namespace TweenParty
{
	[CreateAssetMenu(fileName = "ColorTweenValues", menuName = "Tween Party/Color Tween Values")]
	public class ColorTweenValuesScriptableObject : ScriptableObject
	{
		[SerializeField, FlattenedObject] private ColorTweenValues _values;

		public ColorTweenValues values { get { return _values; } }
	}
}
