/*
 * Upgrade button for one tank's progress. Refresh shows the next upgrade's description, coin price
 * and collection bar, and enables the button once enough copies are collected. A click starts the
 * upgrade and disables the button while it runs; the completion callback calls Refresh again with
 * the stored progress.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using Game.TankComponents.Settings;
using Game.TankComponents.Progression;

namespace Game.UI
{
    public class UpgradeTankButton : Button
    {
        public TextMeshProUGUI upgradeDescriptionText;
        public TextMeshProUGUI coinsText;
        public TankNextUpgradeProgressBar nextUpgradeProgressBar;

        protected TankUpgradeProgress _progress;

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            // Base handling runs first; a disabled button does nothing further.
            if (!interactable)
            {
                return;
            }

            // The button is disabled only when UpgradeTank returns true; the callback re-enables
            // it through Refresh whether or not the upgrade succeeded.
            if (SocialUserTankUpgradeProgressCollection.UpgradeTank(_progress, (bool success) => { Refresh(_progress); }))
            {
                interactable = false;
            }
        }

        public void Refresh(TankUpgradeProgress progress)
        {
            _progress = progress;

            UpgradeCost cost = SocialUserTankUpgradeProgressCollection.upgradeCostCollection[progress];
            // Without a cost entry the button is hidden.
            if (cost == null)
            {
                gameObject.SetActive(false);
                return;
            }

            gameObject.SetActive(true);
            // upgrades[upgradeLevel] is the upgrade this button would apply next, e.g. level 0
            // describes upgrades[0].
            upgradeDescriptionText.text = progress.tank.upgradeProgression.upgrades[progress.upgradeLevel].localizedDescription;
            coinsText.text = cost.coins.ToString();
            nextUpgradeProgressBar.UpdateProgress(progress);
            // Clickable once the collected copies reach the cost's tank count, e.g. 5 of 5.
            interactable = progress.collectionCount >= cost.tankCount;
        }
    }
}
