/*
 * A button bound to one Tank settings asset. It shows that tank's image, opens the info menu for
 * it when clicked, and is disabled while the menu already shows these settings.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Game.TankComponents.Settings;

namespace Game.UI
{
    public class TankSelectionButton : Button
    {
        public TankInfoMenu menu;
        public Tank settings;
        public Image tankImage;

        protected override void Awake()
        {
            base.Awake();

            // Button also runs in the editor; the sprite and subscription are set up only in play
            // mode.
            if (Application.isPlaying == false)
            {
                return;
            }

            tankImage.sprite = settings.tankImage;
            menu.onSettingsChanged += OnMenuSettingsChanged;
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);

            if (Application.isPlaying == false)
            {
                return;
            }

            menu.Show(settings);
        }

        public void OnMenuSettingsChanged(Tank selectedSettings)
        {
            // Disabled exactly while the menu's current settings are this button's own.
            interactable = selectedSettings != settings;
        }
    }
}
