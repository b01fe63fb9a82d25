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
			_graphic.color = Color.LerpUnclamped(_initialValue, _tweenValues.value, GetNormalizedTime());
			return GetFinished();
		}
	}
}
