/*
 * Asset wrapper so one set of Vector3TweenValues can be shared by serialized scale tweens.
 */
using UnityEngine;

namespace TweenParty
{
	[CreateAssetMenu(fileName = "Vector3TweenValues", menuName = "Tween Party/Vector3 Tween Values")]
	public class Vector3TweenValuesScriptableObject : ScriptableObject
	{
		[SerializeField, FlattenedObject] private Vector3TweenValues _values;

		public Vector3TweenValues values { get { return _values; } }
	}
}
