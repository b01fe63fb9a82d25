/*
 * Mirrors the chest inventory into slot widgets and handles taps on them. Update pushes each
 * inventory slot into the widget with the same index. OnChestSelected ignores empty slots and any
 * tap while an unlock request is pending. It then shows the popup for locked or unlocking chests
 * and opens unlocked ones directly.
 */
using Game.TankComponents.Progression;
using UnityEngine;

namespace Game.UI
{

	public class ChestInventory : MonoBehaviour
	{
		// Fields
		public ChestInventoryChest[] chests;
		public SelectedChestPopup selectedChestPopup;

		protected void Update() {
			for (int i = 0; i < this.chests.Length; ++i) {
				this.chests[i].UpdateChest(SocialUserTankUpgradeProgressCollection.chestInventory.GetChest(i));
			}
		}

		public void OnChestSelected(int index) {
			var chest = SocialUserTankUpgradeProgressCollection.chestInventory.GetChest(index);
			if (chest.chest == null) return;
			if (SocialUserTankUpgradeProgressCollection.requestingUnlockChest) return; // Disabled until receiving unlock response

			if ((chest.state == Drops.ChestInventoryChestState.Locked) || (chest.state == Drops.ChestInventoryChestState.Unlocking)) {
				this.selectedChestPopup.Show(chests[index].transform.position, index);
			} else if (chest.state == Drops.ChestInventoryChestState.Unlocked) {
				SocialUserTankUpgradeProgressCollection.OpenChest(index, false);
			}
		}
	}


}
