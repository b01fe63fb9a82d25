/*
 * A Button that makes itself non-interactable after its first left click through hasBeenClicked,
 * and reports each change of that flag to onHasBeenClickedChanged.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public class SingleClickButton : Button
    {
        public Action<bool> onHasBeenClickedChanged;

        protected bool _hasBeenClicked;


        public bool hasBeenClicked { 
            // Reads interactable rather than the stored field, so changing interactable elsewhere
            // changes what this returns.
            get => !interactable;
            set 
            {
                // Skips only when the stored flag already matches and interactable agrees with it,
                // e.g. setting true on a clicked, disabled button. Otherwise it resyncs both and
                // notifies.
                if (_hasBeenClicked == value && interactable != value)
                {
                    return;
                }

                _hasBeenClicked = value;
                interactable = !value;
                if (onHasBeenClickedChanged != null)
                {
                    onHasBeenClickedChanged(_hasBeenClicked);
                }
            }
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            // The click test runs before the base call, because onClick handlers invoked by the
            // base call could change interactability.
            bool clicked = eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable();
            base.OnPointerClick(eventData);
            if (clicked)
                hasBeenClicked = true;
        }
    }
}
