/*
 * Animates a Transform's position toward a target, in local or world space as the values choose.
 * Start records the current position and registers the tween. Each frame, Update interpolates from
 * that start toward the target and reports whether the time is up. Snap jumps straight to the
 * target.
 */
using System;
using UnityEngine;

namespace TweenParty
{
	public class TransformPositionTween : Tween<TransformTweenValues>
	{
		private Transform _transform;
		private Vector3 _initialValue;
		public void Start(Transform transform, TransformTweenValues values, Action completionHandler = null)
		{
			_transform = transform;
			// The start is read in the same space as the target, so the interpolation never mixes
			// local and world coordinates.
			_initialValue = values.local ? _transform.localPosition : _transform.position;
			Start(values, completionHandler);
		}

		public void Snap(Transform transform, TransformTweenValues values)
		{
			if (values.local)
			{
				transform.localPosition = values.value;
			}
			else
			{
				transform.position = values.value;
			}
		}

		protected override bool Update()
		{
			if (_tweenValues.local)
			{
				// The unclamped lerp lets an easing that overshoots carry the position past the
				// target.
				_transform.localPosition = Vector3.LerpUnclamped(_initialValue, _tweenValues.value, GetNormalizedTime());
			}
			else
			{
				_transform.position = Vector3.LerpUnclamped(_initialValue, _tweenValues.value, GetNormalizedTime());
			}
			return GetFinished();
		}
	}
}
