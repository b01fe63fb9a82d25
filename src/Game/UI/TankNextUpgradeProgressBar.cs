/*
 * Shows how many collected copies of a tank count toward its next upgrade, as a count text, a fill
 * fraction and one of two indicators. UpdateProgress looks up the upgrade cost for the given
 * progress and hides the whole bar when there is none.
 */
using UnityEngine;
using TMPro;

namespace Game.UI
{
    public class TankNextUpgradeProgressBar : global::UI.ProgressBar
    {
        public TextMeshProUGUI progressText;
        public GameObject progressIndicator;
        public GameObject upgradeIndicator;
        public Color progressTextUpgradeAvailableColor;
        public Color progressTextUpgradeNotAvailableColor;

        public void UpdateProgress(TankComponents.Progression.TankUpgradeProgress progress)
        {
            TankComponents.Progression.UpgradeCost cost = TankComponents.Progression.SocialUserTankUpgradeProgressCollection.upgradeCostCollection[progress];
            // Without a cost entry the bar is hidden and nothing else is updated.
            if (cost == null)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            int totalCount = cost.tankCount;
            int progressCount = progress.collectionCount;
            progressText.text = progressCount + "/" + totalCount;
            // Reaching the required count switches the color and the indicators, e.g. 3/5 shows
            // the progress indicator with 0.6 fill, while 5/5 shows the upgrade indicator.
            progressText.color = progressCount < totalCount ? progressTextUpgradeNotAvailableColor : progressTextUpgradeAvailableColor;
            SetProgress((float)progressCount / totalCount);
            if (progressIndicator != null)
            {
                progressIndicator.SetActive(progressCount < totalCount);
            }
            if (upgradeIndicator != null)
            {
                upgradeIndicator.SetActive(progressCount >= totalCount);
            }
        }
    }
}
