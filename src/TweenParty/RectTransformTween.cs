/*
 * Tweens one Vector2 property of a RectTransform. Start reads the property's current value through
 * GetValue as the start point, then passes the values and completion handler to the base tween.
 * Each Update writes the start plus the eased fraction of the way to values.value back through
 * SetValue and reports whether the base tween has finished. Snap writes the target at once without
 * starting anything. Each subclass maps GetValue and SetValue onto one property.
 */
using System;
using UnityEngine;

namespace TweenParty
{
	/// <summary>
	/// Interpolates one Vector2 property of a RectTransform from its value at Start to
	/// values.value; the subclasses pick the property.
	/// </summary>
	public abstract class RectTransformTween : Tween<Vector2TweenValues>
	{
		private RectTransform _transform;
		private Vector2 _initialValue;
		public void Start(RectTransform transform, Vector2TweenValues values, Action completionHandler = null)
		{
			_transform = transform;
			// Read at Start rather than on the first Update, so any change to the property between
			// the two is overwritten.
			_initialValue = GetValue(_transform);
			Start(values, completionHandler);
		}

		/// <summary>
		/// Leaves a running tween on this object running, so its next Update overwrites the snapped
		/// value.
		/// </summary>
		public void Snap(RectTransform transform, Vector2TweenValues values) { SetValue(transform, values.value); }

		/// <summary>
		/// Both overrides must address the same property, or the tween starts from one value and
		/// writes to another.
		/// </summary>
		protected abstract Vector2 GetValue(RectTransform transform);
		protected abstract void SetValue(RectTransform transform, Vector2 value);

		/// <summary>
		/// For a start of (0, 0), a target of (100, 50) and a normalized time of 0.5, this writes
		/// (50, 25).
		/// </summary>
		protected override bool Update()
		{
			// As with the scale tween, a destroyed transform ends the tween.
			if (_transform == null) { return true; }
			// Unclamped, so easings that go beyond 0..1 overshoot the target.
			SetValue(_transform, _initialValue + (_tweenValues.value - _initialValue) * GetNormalizedTime());
			return GetFinished();
		}
	}

	public class RectTransformSizeDeltaTween : RectTransformTween
	{
		/// <summary>
		/// sizeDelta is the size beyond the span of the anchors, so with stretched anchors this
		/// tweens a margin, not the whole size.
		/// </summary>
		protected override Vector2 GetValue(RectTransform transform) { return transform.sizeDelta; }
		protected override void SetValue(RectTransform transform, Vector2 value) { transform.sizeDelta = value; }
	}

	public class RectTransformAnchorMinTween : RectTransformTween
	{
		protected override Vector2 GetValue(RectTransform transform) { return transform.anchorMin; }
		protected override void SetValue(RectTransform transform, Vector2 value) { transform.anchorMin = value; }
	}

	public class RectTransformAnchorMaxTween : RectTransformTween
	{
		protected override Vector2 GetValue(RectTransform transform) { return transform.anchorMax; }
		protected override void SetValue(RectTransform transform, Vector2 value) { transform.anchorMax = value; }
	}

	public class RectTransformAnchoredPositionTween : RectTransformTween
	{
		protected override Vector2 GetValue(RectTransform transform) { return transform.anchoredPosition; }
		protected override void SetValue(RectTransform transform, Vector2 value) { transform.anchoredPosition = value; }
	}

	public class RectTransformOffsetMinTween : RectTransformTween
	{
		protected override Vector2 GetValue(RectTransform transform) { return transform.offsetMin; }
		protected override void SetValue(RectTransform transform, Vector2 value) { transform.offsetMin = value; }
	}

	public class RectTransformOffsetMaxTween : RectTransformTween
	{
		protected override Vector2 GetValue(RectTransform transform) { return transform.offsetMax; }
		protected override void SetValue(RectTransform transform, Vector2 value) { transform.offsetMax = value; }
	}

	public class RectTransformPivotTween : RectTransformTween
	{
		protected override Vector2 GetValue(RectTransform transform) { return transform.pivot; }
		protected override void SetValue(RectTransform transform, Vector2 value) { transform.pivot = value; }
	}
}
