/*
 * Base for components that run OnClick when the Button on the same object is clicked. Awake adds
 * the listener and OnDestroy removes it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UIDesigner
{
    [RequireComponent(typeof(Button))]
    public abstract class ButtonClickAttachment : MonoBehaviour
    {
        private Button _button;

        protected abstract void OnClick();

        protected virtual void Awake()
        {
            _button = GetComponent<Button>();

            // The listener is added only when a Button was found.
            if (_button != null)
            {
                _button.onClick.AddListener(OnClick);
            }
        }

        protected virtual void OnDestroy()
        {
            // The null check matches Awake, so removal is skipped when no listener was ever added.
            if (_button != null)
            {
                _button.onClick.RemoveListener(OnClick);
            }
        }
    }
}
