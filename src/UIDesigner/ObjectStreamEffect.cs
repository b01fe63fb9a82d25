/*
 * Sends pooled copies of a prefab from an origin to a destination each time a creation event
 * fires. Each copy tweens position, rotation and uniform scale with a shared easing and duration.
 * When its position tween ends, it hides itself, goes back to the pool and sends an arrived event.
 */
using TweenParty;
using UnityEngine;
using Utilities.Recycling;

namespace UIDesigner
{
    public class ObjectStreamEffect : MonoBehaviour
    {
        /// <summary>
        /// A pooled item that owns one instance of the prefab plus its three tweens.
        /// </summary>
        private class ObjectStreamObject : RecycleableObject<ObjectStreamObject>
        {
            public Transform transform;
            public EventReference arrivedEvent;
            public TransformPositionTween positionTween;
            public TransformRotationTween rotationTween;
            public TransformScaleTween scaleTween;

            /// <summary>
            /// The tweens are created once per pooled item and reused on every stream.
            /// </summary>
            public ObjectStreamObject()
            {
                positionTween = new TransformPositionTween();
                rotationTween = new TransformRotationTween();
                scaleTween = new TransformScaleTween();
            }

            /// <summary>
            /// Activates the instance, sets the start rotation and scale, then starts all three
            /// tweens toward their targets.
            /// </summary>
            public void Stream(Transform destination, Vector3 startRotation, Vector3 endRotation, float startScale, float endScale, Easing easing, float duration)
            {
                transform.gameObject.SetActive(true);

                transform.eulerAngles = startRotation;
                // Scale is uniform: a start scale of 0.5 gives (0.5, 0.5, 0.5).
                transform.localScale = new Vector3(startScale, startScale, startScale);

                // The destination position is read once here, so a destination that moves later is
                // not followed.
                positionTween.Start(transform, new TransformTweenValues(destination.position, false, easing, duration), OnTweenFinished);
                // Only the position tween gets the finish callback, so arrival is signalled when
                // position completes.
                rotationTween.Start(transform, new TransformTweenValues(endRotation, false, easing, duration));
                scaleTween.Start(transform, new Vector3TweenValues(new Vector3(endScale, endScale, endScale), easing, duration));
            }

            private void OnTweenFinished()
            {
                // The object is hidden and returned to the recycler before the arrived event is
                // sent.
                transform.gameObject.SetActive(false);
                recycler.DeactivateObject(this);
                arrivedEvent.Send();
            }
        }

        [SerializeField]
        private Transform _origin;
        [SerializeField]
        private Transform _destination;
        [SerializeField]
        private EventReference _itemCreationEvent;
        [SerializeField]
        private EventReference _itemArrivedEvent;
        [SerializeField]
        private Transform _itemPrefab;
        [SerializeField]
        private Easing _easing;
        [SerializeField]
        private float _duration;
        [SerializeField]
        private Vector3 _startRotation;
        [SerializeField]
        private Vector3 _endRotation;
        [SerializeField]
        private float _startScale;
        [SerializeField]
        private float _endScale;
        /// <summary>
        /// Pool of stream items; it is created in Awake, so CreateItem needs Awake to have run.
        /// </summary>
        private ObjectRecycler<ObjectStreamObject> _streamObjectRecycler;

        private void Awake()
        {
            // Every send of the creation event starts one new item.
            _itemCreationEvent.AddListener(CreateItem);
            _streamObjectRecycler = new ObjectRecycler<ObjectStreamObject>();
        }

        protected void CreateItem()
        {
            // May return a new item or one recycled after an earlier arrival.
            ObjectStreamObject streamObject = _streamObjectRecycler.ActivateObject();

            // A new item has no instance yet, so the prefab is instantiated once and the arrived
            // event is stored; reused items keep both.
            if (streamObject.transform == null)
            {
                streamObject.transform = Instantiate(_itemPrefab);
                streamObject.arrivedEvent = _itemArrivedEvent;
            }

            // Every launch resets the item to the origin's current position.
            streamObject.transform.position = _origin.position;
            streamObject.Stream(_destination, _startRotation, _endRotation, _startScale, _endScale, _easing, _duration);
        }
    }
}
