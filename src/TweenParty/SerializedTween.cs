/*
 * Tweens that the inspector can configure. Each subclass adds one serialized reference to a
 * tween-values asset. Its Start and Snap overloads take only the target and pass that asset's
 * values to the inherited overloads. The values are read from the asset on every call, so editing
 * the asset changes the next Start or Snap. Variants cover the size, anchors, anchored position,
 * offsets and pivot of RectTransforms, the color of Graphics, and the position, rotation and scale
 * of Transforms.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace TweenParty
{
	[Serializable]
	public class SerializedRectTransformSizeDeltaTween : RectTransformSizeDeltaTween
	{
		/// <summary>
		/// The size tween reads its target and timing from this shared Vector2 asset.
		/// </summary>
		[SerializeField, CustomScriptableObject] private Vector2TweenValuesScriptableObject _values;
		/// <summary>
		/// The completion handler is passed through unchanged, so it runs when the inherited tween
		/// reports that it has finished.
		/// </summary>
		public void Start(RectTransform transform, Action completionHandler = null) { Start(transform, _values.values, completionHandler); }
		/// <summary>
		/// Snap applies the asset's end value at once, without animating.
		/// </summary>
		public void Snap(RectTransform transform) { Snap(transform, _values.values); }
	}

	[Serializable]
	public class SerializedRectTransformAnchorMinTween : RectTransformAnchorMinTween
	{
		/// <summary>
		/// The anchor-min tween gets its settings from this Vector2 asset.
		/// </summary>
		[SerializeField, CustomScriptableObject] private Vector2TweenValuesScriptableObject _values;
		public void Start(RectTransform transform, Action completionHandler = null) { Start(transform, _values.values, completionHandler); }
		public void Snap(RectTransform transform) { Snap(transform, _values.values); }
	}

	[Serializable]
	public class SerializedRectTransformAnchorMaxTween : RectTransformAnchorMaxTween
	{
		/// <summary>
		/// The anchor-max tween gets its settings from this Vector2 asset.
		/// </summary>
		[SerializeField, CustomScriptableObject] private Vector2TweenValuesScriptableObject _values;
		public void Start(RectTransform transform, Action completionHandler = null) { Start(transform, _values.values, completionHandler); }
		public void Snap(RectTransform transform) { Snap(transform, _values.values); }
	}

	[Serializable]
	public class SerializedRectTransformAnchoredPositionTween : RectTransformAnchoredPositionTween
	{
		/// <summary>
		/// The anchored-position tween gets its settings from this Vector2 asset.
		/// </summary>
		[SerializeField, CustomScriptableObject] private Vector2TweenValuesScriptableObject _values;
		public void Start(RectTransform transform, Action completionHandler = null) { Start(transform, _values.values, completionHandler); }
		public void Snap(RectTransform transform) { Snap(transform, _values.values); }
	}

	[Serializable]
	public class SerializedRectTransformOffsetMinTween : RectTransformOffsetMinTween
	{
		/// <summary>
		/// The offset-min tween gets its settings from this Vector2 asset.
		/// </summary>
		[SerializeField, CustomScriptableObject] private Vector2TweenValuesScriptableObject _values;
		public void Start(RectTransform transform, Action completionHandler = null) { Start(transform, _values.values, completionHandler); }
		public void Snap(RectTransform transform) { Snap(transform, _values.values); }
	}

	[Serializable]
	public class SerializedRectTransformOffsetMaxTween : RectTransformOffsetMaxTween
	{
		/// <summary>
		/// The offset-max tween gets its settings from this Vector2 asset.
		/// </summary>
		[SerializeField, CustomScriptableObject] private Vector2TweenValuesScriptableObject _values;
		public void Start(RectTransform transform, Action completionHandler = null) { Start(transform, _values.values, completionHandler); }
		public void Snap(RectTransform transform) { Snap(transform, _values.values); }
	}

	[Serializable]
	public class SerializedRectTransformPivotTween : RectTransformPivotTween
	{
		/// <summary>
		/// The pivot tween gets its settings from this Vector2 asset.
		/// </summary>
		[SerializeField, CustomScriptableObject] private Vector2TweenValuesScriptableObject _values;
		public void Start(RectTransform transform, Action completionHandler = null) { Start(transform, _values.values, completionHandler); }
		public void Snap(RectTransform transform) { Snap(transform, _values.values); }
	}

	[Serializable]
	public class SerializedGraphicColorTween : GraphicColorTween
	{
		/// <summary>
		/// The color tween uses a color asset in place of a Vector2 asset.
		/// </summary>
		[SerializeField, CustomScriptableObject] private ColorTweenValuesScriptableObject _values;
		public void Start(Graphic graphic, Action completionHandler = null) { Start(graphic, _values.values, completionHandler); }
		public void Snap(Graphic graphic) { Snap(graphic, _values.values); }
	}

	[Serializable]
	public class SerializedTransformPositionTween : TransformPositionTween
	{
		/// <summary>
		/// Position and rotation both use the transform asset, which carries the local-or-world
		/// flag.
		/// </summary>
		[SerializeField, CustomScriptableObject] private TransformTweenValuesScriptableObject _values;
		public void Start(Transform transform, Action completionHandler = null) { Start(transform, _values.values, completionHandler); }
		public void Snap(Transform transform) { Snap(transform, _values.values); }
	}

	[Serializable]
	public class SerializedTransformRotationTween : TransformRotationTween
	{
		[SerializeField, CustomScriptableObject] private TransformTweenValuesScriptableObject _values;
		public void Start(Transform transform, Action completionHandler = null) { Start(transform, _values.values, completionHandler); }
		public void Snap(Transform transform) { Snap(transform, _values.values); }
	}

	[Serializable]
	public class SerializedTransformScaleTween : TransformScaleTween
	{
		/// <summary>
		/// Scale uses a plain Vector3 asset, because the scale tween always works on local scale.
		/// </summary>
		[SerializeField, CustomScriptableObject] private Vector3TweenValuesScriptableObject _values;
		public void Start(Transform transform, Action completionHandler = null) { Start(transform, _values.values, completionHandler); }
		public void Snap(Transform transform)
		{
			// When no asset is assigned, the snap is skipped and the scale is left as it was.
			if (_values != null)
			{
				Snap(transform, _values.values);
			}
		}
	}
}
