/*
 * Swaps a button label between its authored text and a clicked text when a SingleClickButton
 * reports that its clicked state has changed.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class SingleClickButtonText : Text
    {
        public string clickedText;
        protected string _unclickedText;

        protected override void Awake()
        {
            base.Awake();

            // Outside play mode Awake returns early, so neither the unclicked text nor the
            // subscription is set up.
            if (!Application.isPlaying)
            {
                return;
            }

            // The text authored in the scene becomes the text restored when the clicked state
            // turns false.
            _unclickedText = text;

            SingleClickButton button = GetComponentInParent<SingleClickButton>();

            // Looks on this object when no SingleClickButton was found in a parent; with neither,
            // the label never changes.
            if (button == null)
            {
                button = GetComponent<SingleClickButton>();
            }

            if (button != null)
            {
                button.onHasBeenClickedChanged += OnButtonHasBeenClickedChanged;
            }
        }

        protected void OnButtonHasBeenClickedChanged(bool hasBeenClicked)
        {
            text = hasBeenClicked ? clickedText : _unclickedText;
        }
    }
}
