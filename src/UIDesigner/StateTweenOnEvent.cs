/*
 * Plays its state tweens each time the trigger event is sent, subscribing in Awake and
 * unsubscribing on destroy.
 */
using UnityEngine;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Tweening/Collections/State Tween On Event")]
    public class StateTweenOnEvent : StateTweenCollection
    {
        [SerializeField]
        protected EventReference _triggerEvent;

        protected void Awake()
        {
            _triggerEvent.AddListener(Tween);
        }

        protected void OnDestroy()
        {
            _triggerEvent.RemoveListener(Tween);
        }
    }
}
