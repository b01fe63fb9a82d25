/*
 * Drives a RectTransform's anchoredPosition by tween or snap. It shares a stop-previous slot with
 * the other anchored-position tweens on the same object through the required reference component.
 */
using System;
using TweenParty;
using UnityEngine;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Tweening/RectTransform/Anchored Position")]
    [RequireComponent(typeof(AnchoredPositionTweenTypeReference))]
    public class AnchoredPositionStateTween : StateTween<AnchoredPositionTweenTypeReference>
    {
        [SerializeField]
        private SerializedRectTransformAnchoredPositionTween _tween;

        public override void Tween(Action callback)
        {
            // Stops the earlier anchored-position tween before this one starts.
            _tweenTypeReference.OnTweenStarted(_tween);
            _tween.Start(_tweenTypeReference.rectTransform, callback);
        }

        public override void Snap()
        {
            // Stopping comes first, so the snap is the last write to the value.
            _tweenTypeReference.StopCurrentTween();
            _tween.Snap(_tweenTypeReference.rectTransform);
        }
    }
}
