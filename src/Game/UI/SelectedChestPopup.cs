/*
 * Shows a popup for one chest slot that can start the chest's timed unlock or open it at once for
 * gems. Show positions the popup and records the slot index, and Update then re-reads that chest
 * from the shared inventory every frame. This keeps the icon, name, unlock hours and gem price
 * current while a timer runs. Both buttons act on the recorded index through
 * SocialUserTankUpgradeProgressCollection and then close the popup.
 */
using System.Collections.Generic;
using Game.Drops;
using Game.TankComponents.Progression;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    public class SelectedChestPopup : MonoBehaviour, ILocalizedObject
    {
        /// <summary>
        /// The gem price is the number of minutes divided by this value, rounded up.
        /// </summary>
        public const int minutesPerGem = 10;

        public TweenVisible background;
        public Transform popupTransform;
        public GameObject startTimerButton;
        public Image chestImage;
        public TextMeshProUGUI startTimerText;
        public TextMeshProUGUI chestText;
        public TextMeshProUGUI gemsText;

        public LocalizedString startUnlockString;

        protected int _chestIndex;

        protected void Awake()
        {
            gameObject.SetActive(false);
        }

        protected void Update()
        {
            UpdateDisplayElements();
        }

        public void Show(Vector3 position, int chestIndex)
        {
            // Calls made while the popup is already open are ignored, so it keeps its first
            // position and chest index.
            if (gameObject.activeSelf) return;

            gameObject.SetActive(true);
            background.Show();
            popupTransform.position = position;
            _chestIndex = chestIndex;
            // Filling the fields immediately means they are already set before the first Update
            // runs.
            UpdateDisplayElements();
        }

        public void OnStartTimerButtonClicked()
        {
            SocialUserTankUpgradeProgressCollection.UnlockChest(_chestIndex);

            Hide();
        }

        public void OnUnlockInstantButtonClicked()
        {
            var chest = SocialUserTankUpgradeProgressCollection.chestInventory.GetChest(_chestIndex);
            SocialUserTankUpgradeProgressCollection.OpenChest(_chestIndex, true);

            Hide();
        }

        public void Hide()
        {
            gameObject.SetActive(false);
            background.Hide();
        }

        public void LogTerms(Dictionary<string, string> terms)
        {
            startUnlockString.LogTerms(terms);
        }

        protected void UpdateDisplayElements()
        {
            // This flag is read from the whole inventory rather than from this chest, so while it
            // is set the start button is hidden whatever chest is shown.
            var isUnlocking = SocialUserTankUpgradeProgressCollection.chestInventory.isUnlockingChest;
            startTimerButton.SetActive(!isUnlocking);

            var chest = SocialUserTankUpgradeProgressCollection.chestInventory.GetChest(_chestIndex);
            chestImage.sprite = chest.chest.icon;
            // The tier is shown one higher than its stored value, so tier 0 displays as T1.
            chestText.text = chest.chest.localizedDisplayName + " T" + ((int) chest.tier + 1);

            startTimerText.text = string.Format(startUnlockString.text, chest.chest.hoursToUnlock);

            // While the chest is unlocking, the price follows the remaining time, so 25 minutes
            // left gives 2.5, rounded up to 3 gems. Otherwise the full unlock duration sets the
            // price, so 3 hours gives 180 minutes, or 18 gems.
            if (chest.state == ChestInventoryChestState.Unlocking)
            {
                gemsText.text = Mathf.CeilToInt((float) chest.unlockTimeRemaining.TotalMinutes / minutesPerGem)
                    .ToString();
            }
            else
                gemsText.text = Mathf.CeilToInt(chest.chest.hoursToUnlock * 60 / minutesPerGem).ToString();
        }
    }
}
