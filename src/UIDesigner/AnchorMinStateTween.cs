using System;
using TweenParty;
using UnityEngine;

namespace UIDesigner
{
    /// <summary>
    /// Tween registered under the anchor-min type reference.
    /// </summary>
    [AddComponentMenu("UI Designer/Tweening/RectTransform/Anchor Min")]
    [RequireComponent(typeof(AnchorMinTweenTypeReference))]
    public class AnchorMinStateTween : StateTween<AnchorMinTweenTypeReference>
    {
        [SerializeField]
        private SerializedRectTransformAnchorMaxTween _tween;

        public override void Tween(Action callback)
        {
            // Stops any earlier tween on the same type reference before starting this one.
            _tweenTypeReference.OnTweenStarted(_tween);
            _tween.Start(_tweenTypeReference.rectTransform, callback);
        }

        public override void Snap()
        {
            _tweenTypeReference.StopCurrentTween();
            _tween.Snap(_tweenTypeReference.rectTransform);
        }
    }
}
