/*
 * Tweens or snaps a RectTransform's anchorMax through a serialized tween. Before starting, it
 * registers the tween with the required reference component, so any earlier anchor-max tween on it
 * is stopped.
 */
using System;
using TweenParty;
using UnityEngine;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Tweening/RectTransform/Anchor Max")]
    [RequireComponent(typeof(AnchorMaxTweenTypeReference))]
    public class AnchorMaxStateTween : StateTween<AnchorMaxTweenTypeReference>
    {
        [SerializeField]
        private SerializedRectTransformAnchorMaxTween _tween;
        public override void Tween(Action callback)
        {
            // Registration must come before Start, so the tween that gets stopped is the previous
            // one and not this one.
            _tweenTypeReference.OnTweenStarted(_tween);
            _tween.Start(_tweenTypeReference.rectTransform, callback);
        }

        public override void Snap()
        {
            // Stops any running anchor-max tween before snapping, so it cannot move the value
            // again afterward.
            _tweenTypeReference.StopCurrentTween();
            _tween.Snap(_tweenTypeReference.rectTransform);
        }
    }
}
