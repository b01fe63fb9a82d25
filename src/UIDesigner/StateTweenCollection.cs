/*
 * Runs a group of state tweens together, optionally activating or deactivating this GameObject. It
 * counts finish callbacks and sends a finished event once every tween has reported. Snap instead
 * applies all end states and the activation choice at once.
 */
using UnityEngine;

namespace UIDesigner
{
    public class StateTweenCollection : MonoBehaviour
    {
        [HideInInspector, SerializeField]
        protected StateTweenReference[] _stateTweenReferences;
        [SerializeField]
        protected ActivationAction _activationAction;
        [SerializeField]
        protected EventReference _tweenFinishedEvent;
        /// <summary>
        /// Finish callbacks received since the last Tween call.
        /// </summary>
        protected int _count;

        public void Tween()
        {
            if (_activationAction == ActivationAction.Activate)
            {
                // Activation happens before the tweens start, so objects that are hidden can
                // animate in.
                gameObject.SetActive(true);
            }

            // Resetting before starting means callbacks from an earlier run that was cut short do
            // not count toward this one.
            _count = 0;

            for (int i = 0; i < _stateTweenReferences.Length; i++)
            {
                _stateTweenReferences[i].Tween(OnTweenFinished);
            }
        }

        public void Snap()
        {
            for (int i = 0; i < _stateTweenReferences.Length; i++)
            {
                _stateTweenReferences[i].Snap();
            }

            if (_activationAction != ActivationAction.None)
            {
                // Unlike Tween, Snap applies deactivation at once instead of waiting for
                // callbacks.
                gameObject.SetActive(_activationAction == ActivationAction.Activate);
            }
        }

        protected void OnTweenFinished()
        {
            _count++;

            // With 3 references the third callback triggers the finish. An empty array or a
            // reference with no tween yields too few callbacks, so the finish never comes.
            if (_count >= _stateTweenReferences.Length)
            {
                if (_activationAction == ActivationAction.Deactivate)
                {
                    // Deactivation waits until all tweens have ended so they play out visibly.
                    gameObject.SetActive(false);
                }

                _tweenFinishedEvent.Send();
            }
        }
    }
}
