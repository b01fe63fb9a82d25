/*
 * Rotates a Transform by tween or snap. The required rotation reference stops any rotation tween
 * still running before a new start or a snap.
 */
using System;
using TweenParty;
using UnityEngine;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Tweening/Transform/Rotation")]
    [RequireComponent(typeof(RotationTweenTypeReference))]
    public class RotationStateTween : TransformStateTween<RotationTweenTypeReference>
    {
        [SerializeField]
        private SerializedTransformRotationTween _tween;

        public override void Tween(Action callback)
        {
            // The previous rotation tween stops before this one starts.
            _tweenTypeReference.OnTweenStarted(_tween);
            _tween.Start(_tweenTypeReference.transform, callback);
        }

        public override void Snap()
        {
            // Stopping first leaves the snapped rotation untouched afterward.
            _tweenTypeReference.StopCurrentTween();
            _tween.Snap(_tweenTypeReference.transform);
        }
    }
}
