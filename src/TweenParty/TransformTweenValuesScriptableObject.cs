/*
 * Asset wrapper so one set of TransformTweenValues can drive several position or rotation tweens.
 */
using UnityEngine;

namespace TweenParty
{
	[CreateAssetMenu(fileName = "TransformTweenValues", menuName = "Tween Party/Transform Tween Values")]
	public class TransformTweenValuesScriptableObject : ScriptableObject
	{
		[SerializeField, FlattenedObject] private TransformTweenValues _values;

		public TransformTweenValues values { get { return _values; } }
	}
}
