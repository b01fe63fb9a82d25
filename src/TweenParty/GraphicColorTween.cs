using System;
using UnityEngine;
using UnityEngine.UI;

namespace TweenParty
{
	/// <summary>
	/// Interpolates a Graphic's colour from its colour at Start to values.value.
	/// </summary>
	public class GraphicColorTween : Tween<ColorTweenValues>
	{
		private Graphic _graphic;
		private Color _initialValue;
		public void Start(Graphic graphic, ColorTweenValues values, Action completionHandler = null)
		{
			_graphic = graphic;
			_initialValue = _graphic.color;
			Start(values, completionHandler);
		}

		public void Snap(Graphic graphic, ColorTweenValues values) { graphic.color = values.value; }

		protected override bool Update()
		{
			if (_graphic == null) { return true; }
			// Unclamped, so easings that go beyond 0..1 overshoot the target.
			Color from = _initialValue, to = _tweenValues.value;
			float t = GetNormalizedTime();
			_graphic.color = new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
			return GetFinished();
		}
	}
}
