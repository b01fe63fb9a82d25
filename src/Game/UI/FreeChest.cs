/*
 * Shows one daily free chest slot, chosen by freeChestIndex. On each daily chest refresh the slot
 * takes its chest and hides itself when that chest is empty. Update then mirrors the chest's state
 * every frame into the icon, lock mask, open button, opened marker and countdown timer.
 */
using UnityEngine;
using UnityEngine.UI;
using UI;
using Game.Ads;
using Game.Drops;
using Game.TankComponents.Progression;

namespace Game.UI
{
	public class FreeChest : MonoBehaviour
	{
		public Image icon;
		public global::UI.DateTime unlockTimer;
		public GameObject openButton;
		public GameObject inactiveMask;
		public GameObject openedIndicator;
		public int freeChestIndex;

		protected bool _chestAvailable
		{
			// Openable only when the chest is available and ads are off or a rewarded ad is ready.
			get { return _chest.available && (AdManager.adsEnabled == false || AdManager.incentivizedAdAvailable); }
		}
		private DailyChest _chest;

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
			if(_chest.chest == null)
				return;

			icon.sprite = _chest.chest.icon;

			// The mask covers chests that are neither available nor opened; the timer shows only
			// for active chests still waiting.
			inactiveMask.SetActive(_chest.available == false && _chest.opened == false);
			openButton.SetActive(_chestAvailable);
			unlockTimer.gameObject.SetActive(_chest.available == false && _chest.active);
			openedIndicator.gameObject.SetActive(_chest.opened);

			if(unlockTimer.gameObject.activeSelf)
				unlockTimer.UpdateTime(_chest.timeUntilAvailable);
		}
#region Events
		protected void OnDailyChestsRefreshed()
		{
			// An index past the array leaves the previous chest and visibility unchanged.
			if(freeChestIndex >= SocialUserTankUpgradeProgressCollection.dailyChests.freeChests.Length)
				return;
			
			_chest = SocialUserTankUpgradeProgressCollection.dailyChests.freeChests[freeChestIndex];
			if(_chest.chest == null)
			{
				gameObject.SetActive(false);
				return;
			}

			gameObject.SetActive(true);
		}
#endregion
	}
}
