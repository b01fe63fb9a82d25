/*
 * Draws one chest inventory slot from a chest snapshot. An empty slot shows only the inactive
 * elements and the empty-slot label. A filled slot shows the icon, the name with its tier, the
 * unlock-time text, and the action button that matches its state, plus a countdown while it is
 * unlocking. LogTerms reports the three localized strings.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UI;
using Game.Drops;

namespace Game.UI
{
	public class ChestInventoryChest : MonoBehaviour, ILocalizedObject
	{
		public Image icon;
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI unlockText;
		public global::UI.DateTime unlockTimer;
		public GameObject unlockButton;
		public GameObject openButton;
		public GameObject unlockInstantButton;
		public GameObject activeElements;
		public GameObject inactiveElements;

		public LocalizedString emptySlotString;
		public LocalizedString unlockHoursString;
		public LocalizedString unlockString;

		public void UpdateChest(global::Game.Drops.ChestInventoryChest chest) {
			// Each SetActive call is guarded by activeSelf, so repeated updates don't toggle
			// objects that are already in the right state.
			if (chest.chest == null) {
				if (this.activeElements.activeSelf) {
					this.activeElements.SetActive(false);
				}
				if (!this.inactiveElements.activeSelf) {
					this.inactiveElements.SetActive(true);
				}
				this.nameText.text = emptySlotString.text;
			} else {
				if (!this.activeElements.activeSelf) {
					this.activeElements.SetActive(true);
				}
				if (this.inactiveElements.activeSelf) {
					this.inactiveElements.SetActive(false);
				}
				this.icon.sprite = chest.chest.icon;
				// Tier is shown 1-based, so tier value 0 displays as "T1".
				this.nameText.text = $"{chest.chest.localizedDisplayName} T{(int)chest.tier + 1}";
				// Rounded to the nearest hour, for example 0.4 hours becomes 0 and falls back to
				// the plain unlock text.
				int hoursToUnlock = Mathf.RoundToInt(chest.chest.hoursToUnlock);
				if (hoursToUnlock > 0) {
					// unlockHoursString is used as a format string that takes the hour count as
					// its first argument.
					this.unlockText.text = string.Format(unlockHoursString.text, hoursToUnlock);
				} else {
					this.unlockText.text = unlockString.text;
				}
				bool isLocked = chest.state == ChestInventoryChestState.Locked;
				bool isUnlocked = chest.state == ChestInventoryChestState.Unlocked;
				bool isUnlocking = chest.state == ChestInventoryChestState.Unlocking;
				if (isLocked != this.unlockButton.activeSelf) {
					this.unlockButton.SetActive(isLocked);
				}
				if (isUnlocked != this.openButton.activeSelf) {
					this.openButton.SetActive(isUnlocked);
				}
				if (isUnlocking != this.unlockInstantButton.activeSelf) {
					this.unlockInstantButton.SetActive(isUnlocking);
				}
				// The timer is refreshed only while unlocking; in other states it keeps its last
				// value behind the hidden controls.
				if (isUnlocking) {
					this.unlockTimer.UpdateTime(chest.unlockTimeRemaining);
				}
			}
		}

		public void LogTerms(System.Collections.Generic.Dictionary<string, string> terms) {
			emptySlotString.LogTerms(terms);
			unlockString.LogTerms(terms);
			unlockHoursString.LogTerms(terms);
		}
	}
}
