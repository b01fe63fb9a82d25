/*
 * Asset wrapper so one set of Vector2TweenValues can be shared by the serialized RectTransform
 * tweens.
 */
using UnityEngine;

namespace TweenParty
{
	[CreateAssetMenu(fileName = "Vector2TweenValues", menuName = "Tween Party/Vector2 Tween Values")]
	public class Vector2TweenValuesScriptableObject : ScriptableObject
	{
		[SerializeField, FlattenedObject] private Vector2TweenValues _values;
		public Vector2TweenValues values { get { return _values; } }
	}
}
