/*
 * Shows the name, description, first-level stats and ability text of one tank's settings, and
 * reports each shown tank to onSettingsChanged listeners.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class TankInfoMenu : MonoBehaviour
    {
        /// <summary>
        /// Raised at the end of Show with the tank settings just displayed.
        /// </summary>
        public System.Action<TankComponents.Settings.Tank> onSettingsChanged;

        public Text tankName;
        public Text description;
        public Text tankStatsDescription;
        public Text tankAbilityDescription;

        /// <summary>
        /// Set only by Show and kept after Hide.
        /// </summary>
        public TankComponents.Settings.Tank settings { get; protected set; }

        protected void Awake()
        {
            gameObject.SetActive(false);
        }

        public void Show(TankComponents.Settings.Tank settings)
        {
            gameObject.SetActive(true);
            this.settings = settings;

            tankName.text = settings.displayName;
            description.text = settings.localizedDescription;
            // Stats text always comes from level 0 of the tank's level progression.
            tankStatsDescription.text = settings.levelProgression.levels[0].stats.description;
            tankAbilityDescription.text = settings.abilityPrefab.localizedDescription;

            // Notify UI observers
            if (onSettingsChanged != null)
                onSettingsChanged(settings);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
