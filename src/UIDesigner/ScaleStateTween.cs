/*
 * Scales a Transform by tween or snap. The required scale reference stops any scale tween still
 * running before a new start or a snap.
 */
using System;
using TweenParty;
using UnityEngine;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Tweening/Transform/Scale")]
    [RequireComponent(typeof(ScaleTweenTypeReference))]
    public class ScaleStateTween : TransformStateTween<ScaleTweenTypeReference>
    {
        [SerializeField]
        private SerializedTransformScaleTween _tween;

        public override void Tween(Action callback)
        {
            // The previous scale tween stops before this one starts.
            _tweenTypeReference.OnTweenStarted(_tween);
            _tween.Start(_tweenTypeReference.transform, callback);
        }

        public override void Snap()
        {
            // Stopping first leaves the snapped scale untouched afterward.
            _tweenTypeReference.StopCurrentTween();
            _tween.Snap(_tweenTypeReference.transform);
        }
    }
}
