/*
 * Shows the name and icon of the player's tank settings, updating only when those settings change.
 * If the settings become null, the cache is cleared but the last name and icon stay on screen.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.TankComponents.Settings;

namespace Game.UI
{
    public class SpawnMenuTankArea : MonoBehaviour
    {
        public Text tankName;
        public Image tankIcon;

        protected Tank _settings;

        public void UpdateTank(Game.TankPlayer player)
        {
            if (_settings != player.tankSettings)
            {
                _settings = player.tankSettings;

                if (_settings != null)
                {
                    tankName.text = _settings.displayName;
                    tankIcon.sprite = _settings.tankImage;
                }
            }
        }
    }
}
