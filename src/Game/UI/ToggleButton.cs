/*
 * Button that flips a boolean setting exposed by subclasses through _on and shows its state as a
 * localized label plus an on or off suffix in brackets.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace Game.UI
{
    public abstract class ToggleButton : Button
    {
        public TextMeshProUGUI displayText;
        public LocalizedString baseDisplayText;
        public LocalizedString onDisplayText;
        public LocalizedString offDisplayText;

        /// <summary>
        /// Backing state that each subclass supplies; toggling and the label both read and write it
        /// directly.
        /// </summary>
        protected abstract bool _on { get; set; }

        protected override void Awake()
        {
            base.Awake();
            // Outside play mode only the base setup runs, so the label is left untouched in the
            // editor.
            if (!Application.isPlaying)
            {
                return;
            }
            RefreshDisplayText();
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            // Only left clicks on an active, interactable button toggle the state; the base click
            // handling runs in every case.
            if (Application.isPlaying && eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                _on = !_on;
                Debug.Log(_on);
                RefreshDisplayText();
            }
            base.OnPointerClick(eventData);
        }

        protected void RefreshDisplayText()
        {
            // E.g. base text Sound with on text On gives Sound [On].
            displayText.text = baseDisplayText.text + string.Format(" [{0}]", _on ? onDisplayText.text : offDisplayText.text);
        }
    }
}
