/*
 * Tweens or snaps a UI Graphic's color. The required reference component holds the Graphic and the
 * currently running color tween, which is stopped when a new one begins.
 */
using System;
using TweenParty;
using UnityEngine;
using UnityEngine.UI;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Tweening/Graphic/Color")]
    [RequireComponent(typeof(GraphicColorTweenTypeReference))]
    public class GraphicColorStateTween : StateTween<GraphicColorTweenTypeReference>
    {
        [SerializeField]
        private SerializedGraphicColorTween _tween;

        public override void Tween(Action callback)
        {
            // Stops the earlier color tween before this one starts.
            _tweenTypeReference.OnTweenStarted(_tween);
            _tween.Start(_tweenTypeReference.graphic, callback);
        }

        public override void Snap()
        {
            // Stopping first keeps a running tween from changing the color after the snap.
            _tweenTypeReference.StopCurrentTween();
            _tween.Snap(_tweenTypeReference.graphic);
        }
    }
}
