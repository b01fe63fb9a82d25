/*
 * Lets state tweens of one property on an object share one current-tween slot. Each newly started
 * tween stops the previous one, so only the latest keeps moving the value.
 */
using TweenParty;
using UnityEngine;

namespace UIDesigner
{
    public class StateTweenTypeReference : MonoBehaviour
    {
        private Tween _currentTween;

        public void OnTweenStarted(Tween tween)
        {
            // Stops the previous tween before storing the new one, so two tweens never run at once
            // on the same slot.
            if (_currentTween != null)
            {
                _currentTween.Stop();
            }

            _currentTween = tween;
        }

        public void StopCurrentTween()
        {
            // The stopped tween stays stored, so the next start calls Stop on it again.
            if (_currentTween != null)
            {
                _currentTween.Stop();
            }
        }
    }
}
