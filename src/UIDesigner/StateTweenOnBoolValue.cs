/*
 * Plays its state tweens when a bool provider turns to the target value: true, or false when the
 * inverse flag is set. At the end of the first frame it subscribes and snaps to the end state if
 * the value already matches.
 */
using System.Collections;
using UnityEngine;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Tweening/Collections/State Tween On True")]
    public class StateTweenOnBoolValue : StateTweenCollection
    {
        [SerializeField]
        protected BoolProviderReference _value;
        [SerializeField]
        protected bool _inverse;

        protected void Start()
        {
            // Runs through a helper coroutine rather than this component, which delays setup until
            // the end of the first frame.
            CoroutineHelper.StartCoroutineOnInstance(SnapAtEndOfFrame());
        }

        protected void OnDestroy()
        {
            _value.RemoveValueChangedListener(OnBoolValueChanged);
        }

        protected void OnBoolValueChanged()
        {
            // With inverse false it tweens on true; with inverse true it tweens on false.
            if (_value.value == !_inverse)
            {
                Tween();
            }
        }

        protected IEnumerator SnapAtEndOfFrame()
        {
            yield return new WaitForEndOfFrame();
            // The listener is added only after the end-of-frame wait; the false argument's effect
            // lies in the provider reference.
            _value.AddValueChangedListener(OnBoolValueChanged, false);

            // Only a matching value snaps, so on a start at the other value the current state
            // stays untouched.
            if (_value.value == !_inverse)
            {
                Snap();
            }
        }
    }
}
