/*
 * Animates a Transform's local scale toward a target. Start captures the current scale, Update
 * interpolates each frame, and Snap applies the target scale at once.
 */
using System;
using UnityEngine;

namespace TweenParty
{
	public class TransformScaleTween : Tween<Vector3TweenValues>
	{
		private Transform _transform;
		private Vector3 _initialValue;
		public void Start(Transform transform, Vector3TweenValues values, Action completionHandler = null)
		{
			_transform = transform;
			// Scale is always local, since the values carry no space flag.
			_initialValue = _transform.localScale;
			Start(values, completionHandler);
		}

		public void Snap(Transform transform, Vector3TweenValues values) { transform.localScale = values.value; }

		protected override bool Update()
		{
			// If the transform has been destroyed, the tween reports that it is finished. It is
			// then removed, and its completion handler still runs.
			if (_transform == null) { return true; }
			_transform.localScale = Vector3.LerpUnclamped(_initialValue, _tweenValues.value, GetNormalizedTime());
			return GetFinished();
		}
	}
}
