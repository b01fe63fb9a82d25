/*
 * Keeps the star chest widget in step with the daily chest state. Awake subscribes to chest
 * refreshes and runs the handler once, which hides the widget when there is no star chest and
 * resets the cached star count. Update then polls the chest every frame and toggles the mask, open
 * button and indicator. It rewrites the progress text and header only when the star count or the
 * active flag changes. OnClick opens the chest under the same condition that shows the open
 * button.
 */
using Game.Drops;
using Game.TankComponents.Progression;
using System.Collections.Generic;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class StarChest : MonoBehaviour, ILocalizedObject
    {
        public Image icon;
        public DateTime unlockTimer;
        public GameObject openButton;
        public GameObject inactiveMask;
        public ProgressBar starsProgressBar;
        public TextMeshProUGUI progressText;
        public TextMeshProUGUI header;
        public GameObject activeIndicator;

        public LocalizedString collectStarsString;
        public LocalizedString comeBackString;
        public LocalizedString fullString;

        /// <summary>
        /// Cached values for change detection in Update; a star count of -1 forces the next Update
        /// to redraw progress.
        /// </summary>
        private int _previousStarCount;
        private bool _previousChestActive;

        protected void Awake()
        {
            SocialUserTankUpgradeProgressCollection.dailyChests.onRefreshed += OnDailyChestsRefreshed;
            OnDailyChestsRefreshed();
        }

        protected void OnDestroy()
        {
            SocialUserTankUpgradeProgressCollection.dailyChests.onRefreshed -= OnDailyChestsRefreshed;
        }

        protected void Update()
        {
            DailyChest chest = SocialUserTankUpgradeProgressCollection.dailyChests.starChest;

            if (chest.chest == null)
            {
                return;
            }

            int stars = SocialUserTankUpgradeProgressCollection.dailyChests.stars;

            icon.sprite = chest.chest.icon;
            inactiveMask.SetActive(!chest.available && !chest.opened);
            openButton.SetActive(chest.available && stars >= SocialUserTankUpgradeProgressCollection.dailyChests.starChestRequiredStars);
            unlockTimer.gameObject.SetActive(!chest.available && chest.active);
            activeIndicator.SetActive(chest.available);

            progressText.gameObject.SetActive(chest.available);

            if (unlockTimer.gameObject.activeSelf)
            {
                unlockTimer.UpdateTime(chest.timeUntilAvailable);
            }

            if (_previousStarCount != stars)
            {
                _previousStarCount = stars;

                // Float division gives a fraction: with 4 of 10 required stars progress is 0.4,
                // where integer division would give 0.
                float progress = stars / (float)SocialUserTankUpgradeProgressCollection.dailyChests.starChestRequiredStars;

                starsProgressBar.SetProgress(progress);

                // Below the requirement the text reads like 4/10; at or above it, the full string
                // replaces the count.
                if (stars < SocialUserTankUpgradeProgressCollection.dailyChests.starChestRequiredStars)
                {
                    progressText.text = stars + "/" + SocialUserTankUpgradeProgressCollection.dailyChests.starChestRequiredStars;
                }
                else
                {
                    progressText.text = fullString.text;
                }
            }

            if (_previousChestActive != chest.active)
            {
                _previousChestActive = chest.active;
                // An active chest asks for more stars; an inactive one shows the come-back text.
                header.text = _previousChestActive ? collectStarsString.text : comeBackString.text;
            }
        }

        public void OnClick()
        {
            DailyChest chest = SocialUserTankUpgradeProgressCollection.dailyChests.starChest;

            // Repeats the open button's visibility condition, so a click does nothing unless the
            // button would be shown.
            if (chest.available && SocialUserTankUpgradeProgressCollection.dailyChests.stars >= SocialUserTankUpgradeProgressCollection.dailyChests.starChestRequiredStars)
            {
                SocialUserTankUpgradeProgressCollection.OpenStarChest();
            }
        }

        public void LogTerms(Dictionary<string, string> terms)
        {
            collectStarsString.LogTerms(terms);
            comeBackString.LogTerms(terms);
            fullString.LogTerms(terms);
        }

        protected void OnDailyChestsRefreshed()
        {
            if (SocialUserTankUpgradeProgressCollection.dailyChests.starChest.chest == null)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            // Forces Update to redraw the progress bar and text even if the star count is
            // unchanged.
            _previousStarCount = -1;
        }
    }
}
