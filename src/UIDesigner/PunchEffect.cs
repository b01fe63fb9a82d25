/*
 * Makes an object pulse when an event is sent: its scale jumps to a multiple of the scale it had
 * at Awake, then tweens back.
 */
using TweenParty;
using UnityEngine;

namespace UIDesigner
{
    public class PunchEffect : MonoBehaviour
    {
        [SerializeField]
        private EventReference _punchEvent;
        [SerializeField]
        private float _punchScale;
        [SerializeField]
        private Easing _easing;
        [SerializeField]
        private float _duration;
        private Vector3TweenValues _targetValues;
        private TransformScaleTween _tween;
        public Transform transform { get; private set; }

        private void Awake()
        {
            transform = GetComponent<Transform>();
            // The target is the scale at Awake, so every punch returns to that resting scale, even
            // if the scale was changed later.
            _targetValues = new Vector3TweenValues(transform.localScale, _easing, _duration);
            // The listener is added in Awake and removed in OnDestroy.
            _punchEvent.AddListener(Punch);
            _tween = new TransformScaleTween();
        }

        private void OnDestroy()
        {
            _punchEvent.RemoveListener(Punch);
        }

        private void Punch()
        {
            // With a resting scale of (1, 1, 1) and a punch scale of 1.2, it jumps to 1.2 and
            // eases back to 1 over the duration; a punch during a punch restarts from 1.2.
            transform.localScale = _targetValues.value * _punchScale;
            _tween.Start(transform, _targetValues);
        }
    }
}
