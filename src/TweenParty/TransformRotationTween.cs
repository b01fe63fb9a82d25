/*
 * Animates a Transform's rotation as Euler angles toward a target, in local or world space. Start
 * captures the current angles, Update interpolates them each frame, and Snap sets the target
 * angles at once.
 */
using System;
using UnityEngine;

namespace TweenParty
{
	public class TransformRotationTween : Tween<TransformTweenValues>
	{
		private Transform _transform;
		private Vector3 _initialValue;
		public void Start(Transform transform, TransformTweenValues values, Action completionHandler = null)
		{
			_transform = transform;
			// Angles are read in the space chosen by the values, to match how Update writes them
			// back.
			_initialValue = values.local ? _transform.localEulerAngles : _transform.eulerAngles;
			Start(values, completionHandler);
		}

		public void Snap(Transform transform, TransformTweenValues values)
		{
			if (values.local)
			{
				transform.localEulerAngles = values.value;
			}
			else
			{
				transform.eulerAngles = values.value;
			}
		}

		protected override bool Update()
		{
			if (_tweenValues.local)
			{
				// Each angle is interpolated as a plain number, so there is no shortest-arc
				// handling. Halfway from 350 to 10, for example, gives 180 rather than 0.
				_transform.localEulerAngles = Vector3.LerpUnclamped(_initialValue, _tweenValues.value, GetNormalizedTime());
			}
			else
			{
				_transform.eulerAngles = Vector3.LerpUnclamped(_initialValue, _tweenValues.value, GetNormalizedTime());
			}
			return GetFinished();
		}
	}
}
