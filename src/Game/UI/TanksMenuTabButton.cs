/*
 * Shows a badge with the number of tank upgrades that became available since the player last
 * opened the tanks tab. The count seen at that point is kept in PlayerPrefs under
 * lastSeenAvailableUpgradesKey. Update compares it with the live count while a user is logged in.
 */
using UnityEngine;
using TMPro;
using Game.TankComponents.Progression;

namespace Game.UI
{
    public class TanksMenuTabButton : MenuTabButton
    {
        public const string lastSeenAvailableUpgradesKey = "hasSeenAvailableUpgrades";

        public GameObject upgradeIndicator;
        public TextMeshProUGUI availableUpgradesText;

        protected int _lastSeenAvailableUpgrades;
        /// <summary>
        /// Starts at -1 so that a first count of zero or more differs and is evaluated.
        /// </summary>
        protected int _availableUpgrades = -1;

        protected override void Awake()
        {
            base.Awake();

            if (!Application.isPlaying)
                return;

            _lastSeenAvailableUpgrades = PlayerPrefs.GetInt(lastSeenAvailableUpgradesKey, 0);
            upgradeIndicator.SetActive(false);
        }

        protected void Update()
        {
            if (!Application.isPlaying)
                return;

            if (!Social.SocialUser.localUser.loggedIn)
                return;

            int availableUpgrades = SocialUserTankUpgradeProgressCollection.progressionCollection.availableUpgrades;

            if (availableUpgrades == _availableUpgrades)
                return;

            _availableUpgrades = availableUpgrades;

            // When upgrades are spent the baseline drops with them: seen 5, now 2, so the baseline
            // becomes 2 and a later count of 3 shows 1.
            if (_availableUpgrades < _lastSeenAvailableUpgrades)
            {
                _lastSeenAvailableUpgrades = _availableUpgrades;
                PlayerPrefs.SetInt(lastSeenAvailableUpgradesKey, _lastSeenAvailableUpgrades);
            }

            int unseenUpgrades = _availableUpgrades - _lastSeenAvailableUpgrades;

            if (unseenUpgrades > 0)
            {
                if (!upgradeIndicator.activeSelf)
                    upgradeIndicator.SetActive(true);
            }
            else
            {
                if (upgradeIndicator.activeSelf)
                    upgradeIndicator.SetActive(false);

                return;
            }

            availableUpgradesText.text = unseenUpgrades.ToString();
        }

        public override void OnTabSelected(MenuTab selectedTab)
        {
            base.OnTabSelected(selectedTab);

            if (selectedTab == tab)
            {
                // Opening the tab marks every current upgrade as seen and saves that baseline.
                _lastSeenAvailableUpgrades = SocialUserTankUpgradeProgressCollection.progressionCollection.availableUpgrades;

                PlayerPrefs.SetInt(lastSeenAvailableUpgradesKey, _lastSeenAvailableUpgrades);
                upgradeIndicator.SetActive(false);
            }
        }
    }
}
