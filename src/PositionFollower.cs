/*
 * Keeps this object at a target transform's position, either snapping there or first tweening
 * there through the Tweening singleton, then following the target every LateUpdate. When the
 * target is destroyed or deactivated, it clears the target and raises onTargetLost. SetTarget
 * records the start position and stops any previous tween, so each new Snap or Interpolate starts
 * from the current position.
 */
using System;
using UnityEngine;

public class PositionFollower : MonoBehaviour
{
    public Action onTargetLost;

    protected Transform _target;
    protected Vector3 _startPosition;
    protected Tweening.TweenReference _tweenReference;
    /// <summary>
    /// Separates a target deliberately set to null from one that became null through destruction,
    /// so onTargetLost is not raised for an intentional null.
    /// </summary>
    protected bool _targetIsNull;

    public new Transform transform { get; protected set; }

    protected void Awake()
    {
        //Cache transform
        transform = GetComponent<Transform>();
    }

    protected void LateUpdate()
    {
        //Check if target is no longer active
        if ((!_targetIsNull && _target == null) || (_target != null && !_target.gameObject.activeInHierarchy))
        {
            _target = null;
            _targetIsNull = true;

            if (onTargetLost != null)
                onTargetLost();
        }

        // While a tween is active, DoTweenToParent moves the object instead, so LateUpdate does
        // not override it.
        if (!_tweenReference.active && _target != null)
            transform.position = _target.position;
    }

    public void Snap(Transform target)
    {
        SetTarget(target);

        if (_target != null)
            transform.position = _target.position;
    }

    public void Interpolate(Transform target, Func<float, float, float> easing, float duration)
    {
        Interpolate(target, easing, duration, 0);
    }

    public void Interpolate(Transform target, Func<float, float, float> easing, float duration, float delay)
    {
        SetTarget(target);
        _tweenReference = Utilities.Singletons.SingletonMonoBehaviour<Tweening>.instance.CustomAction(transform, duration, DoTweenToParent, delay, easing).GetReference();
    }

    protected void SetTarget(Transform target)
    {
        _target = target;
        _startPosition = transform.position;
        _targetIsNull = (_target == null);
        _tweenReference.Stop(false);
    }

    protected void DoTweenToParent(Transform transform, float t)
    {
        //Sometime target can be removed without sending words, just stop tweening if so
        if (_target == null || !_target.gameObject.activeSelf)
        {
            // Captured before Snap(null) sets _targetIsNull, which would otherwise hide whether a
            // target was being tracked.
            bool wasTracking = !_targetIsNull;
            Snap(null);
            _tweenReference.Stop(false);
            if (wasTracking && onTargetLost != null)
                onTargetLost();
            return;
        }

        //Interpolate using start and end positions, uses unclamped lerp to allow for bounce and overshoot easing functions
        transform.position = Vector3.LerpUnclamped(_startPosition, _target.position, t);
    }
}
