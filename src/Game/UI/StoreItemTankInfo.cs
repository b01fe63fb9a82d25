/*
 * Fills one tank store entry with its image, name, cost, count, coin or gem icon and purchased
 * state, and shows that tank's upgrade progress from the shared progression collection. The
 * background sprite and amount text colour come from rarityConfigurations, chosen by the tank's
 * rarity.
 */
using Game.TankComponents.Progression;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Game.UI
{

	/// <summary>
	/// Serializable so that an array of these can be edited in the inspector, with one entry for
	/// each rarity.
	/// </summary>
	[System.Serializable]
	public class StoreListItemTankRarityConfiguration 
	{
		public Sprite background;
		public Color costColor;
	}

	public class StoreItemTankInfo : MonoBehaviour
	{
		// Fields
		public Image image;
		public Image background;
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI costText;
		public TextMeshProUGUI amountText;
		public GameObject coinIcon;
		public GameObject gemIcon;
		public GameObject unpurchasedIndicator;
		public GameObject purchasedIndicator;
		public TankNextUpgradeProgressBar progressBar;
		public StoreListItemTankRarityConfiguration[] rarityConfigurations;

		// Methods
		public void Refresh(StoreItemTank tank) {
			this.image.sprite = tank.tank.tankImage;
			this.nameText.text = tank.tank.displayName;
			this.costText.text = tank.cost.ToString();
			this.amountText.text = "x" + tank.count;
			this.coinIcon.SetActive(tank.currencyType == StoreItemCurrencyType.Coins);
			this.gemIcon.SetActive(tank.currencyType == StoreItemCurrencyType.Gems);
			this.unpurchasedIndicator.SetActive(tank.available);
			this.purchasedIndicator.SetActive(!tank.available);
			this.progressBar.UpdateProgress(SocialUserTankUpgradeProgressCollection.progressionCollection[tank.tank]);

			// The array order must match the rarity enum's numeric values, and a rarity beyond the
			// array's end throws IndexOutOfRangeException.
			var configuration = this.rarityConfigurations[(int)tank.tank.rarity];
			this.background.sprite = configuration.background;
			this.amountText.color = configuration.costColor;
		}
	}
}
