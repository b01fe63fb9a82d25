/*
 * Fills one currency store entry with its image, name, price text and amount. The gem cost icon is
 * hidden only for real-money items. The coins or gems amount icon follows the category type passed
 * in, not the item's own price type, so one item prefab can serve both the coin and gem
 * categories.
 */
using Game.TankComponents.Progression;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Game.UI
{
	public class StoreItemCurrencyInfo : MonoBehaviour
	{
		// Fields
		public Image image;
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI costText;
		public TextMeshProUGUI amountText;
		public GameObject gemsIcon;
		public GameObject coinsIcon;
		public GameObject gemsCostIcon;

		public void Refresh(StoreItemCurrency currency, StoreListCategoryCurrencyType currencyType) {
			this.image.sprite = currency.currencySettings.image;
			this.nameText.text = currency.currencySettings.displayName;
			this.costText.text = currency.priceString;
			if (currency.currencyType == StoreItemCurrencyType.RealMoney) {
				this.gemsCostIcon.SetActive(false);
			}
			else {
				this.gemsCostIcon.SetActive(true);
			}
			this.coinsIcon.SetActive(currencyType == StoreListCategoryCurrencyType.Coins);
			this.gemsIcon.SetActive(currencyType == StoreListCategoryCurrencyType.Gems);
			this.amountText.text = currency.amount.ToString();
		}
	}
}
