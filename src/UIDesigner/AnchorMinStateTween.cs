/*
 * Starting a tween first stops the previous anchor-min tween held by the reference component.
 * Snapping stops it and then sets the end value at once, and the callback passed to Tween goes to
 * the serialized tween.
 */
using System;
using TweenParty;
using UnityEngine;

namespace UIDesigner
{
    /// <summary>
    /// Tweens a RectTransform's anchorMin.
    /// </summary>
    [AddComponentMenu("UI Designer/Tweening/RectTransform/Anchor Min")]
    [RequireComponent(typeof(AnchorMinTweenTypeReference))]
    public class AnchorMinStateTween : StateTween<AnchorMinTweenTypeReference>
    {
        [SerializeField]
        private SerializedRectTransformAnchorMinTween _tween;

        public override void Tween(Action callback)
        {
            // Registration must come first, or the stop would hit the tween just started.
            _tweenTypeReference.OnTweenStarted(_tween);
            _tween.Start(_tweenTypeReference.rectTransform, callback);
        }

        public override void Snap()
        {
            // Halting the running tween before snapping keeps it from overwriting the snapped
            // value.
            _tweenTypeReference.StopCurrentTween();
            _tween.Snap(_tweenTypeReference.rectTransform);
        }
    }
}
