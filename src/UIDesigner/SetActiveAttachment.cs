/*
 * Activates or deactivates its own GameObject from a bool provider, applying the value at the end
 * of the first frame and on every later change.
 */
using System.Collections;
using UnityEngine;

namespace UIDesigner
{
    [AddComponentMenu("UI Designer/Attachments/Set Active")]
    public class SetActiveAttachment : MonoBehaviour
    {
        [SerializeField] private BoolProviderReference _value;
        [SerializeField] private bool _inverse;

        [SerializeField] private Coroutine _startCoroutine;
        
        protected void Awake()
        {
            // Not removed when the object deactivates, so a deactivated object can still be
            // reactivated by the provider.
            _value.AddValueChangedListener(OnValueChanged, false);
        }

        protected void Start()
        {
            _startCoroutine = CoroutineHelper.StartCoroutineOnInstance(OnValueChangedAtEndOfFrame());
        }

        protected void OnDestroy()
        {
            if (_startCoroutine != null)
            {
                CoroutineHelper.EndCoroutineOnInstance(_startCoroutine);
            }
            
            _value.RemoveValueChangedListener(OnValueChanged);
        }

        protected void OnValueChanged()
        {
            // Active when the value is true and _inverse is off, or when it is false and _inverse
            // is on.
            gameObject.SetActive(_value.value == !_inverse);
        }

        protected IEnumerator OnValueChangedAtEndOfFrame()
        {
            yield return new WaitForEndOfFrame();

            // Cleared before applying, so OnDestroy won't try to stop a finished coroutine.
            _startCoroutine = null;

            OnValueChanged();
        }
    }
}
