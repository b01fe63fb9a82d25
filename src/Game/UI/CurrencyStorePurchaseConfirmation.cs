/*
 * Single-instance confirmation dialog for buying coins or gems. The static Show fills the info
 * panel and stores the currency type and store index, and OnClicked hides the dialog and requests
 * the purchase for that index. Show needs an instance that has run Awake and has not been
 * destroyed.
 */
using Game.TankComponents.Progression;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
	public class CurrencyStorePurchaseConfirmation : MonoBehaviour
	{
		public TweenVisibleBase tweenVisible;
		public StoreItemCurrencyInfo info;
		
		private static CurrencyStorePurchaseConfirmation _instance;
		private StoreListCategoryCurrencyType _currencyType;
		private int _index;
		
		public static void Show(StoreItemCurrency currency, StoreListCategoryCurrencyType currencyType, int index)
		{
			_instance.info.Refresh(currency, currencyType);
			_instance._currencyType = currencyType;
			_instance._index = index;
			_instance.tweenVisible.Show();
		}
		
		protected void Awake()
		{
			_instance = this;
		}
		
		protected void OnDestroy()
		{
			_instance = null;
		}
		
		public void OnClicked()
		{
			tweenVisible.Hide();
			// Any currency type other than Coins is bought through the gem purchase.
			if (_currencyType == StoreListCategoryCurrencyType.Coins)
			{
				SocialUserTankUpgradeProgressCollection.PurchaseCoinStoreItem(_index);
			}
			else
			{
				SocialUserTankUpgradeProgressCollection.PurchaseGemStoreItem(_index);
			}
		}
	}
}
