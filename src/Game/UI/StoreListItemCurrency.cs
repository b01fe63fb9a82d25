/*
 * One currency row in the store. Refresh stores the item, its currency type and its list index for
 * OnClicked. Soft-currency items open a confirmation dialog first, while any other type buys the
 * item at that index at once.
 */
using UnityEngine;
using Game.TankComponents.Progression;

namespace Game.UI
{
    public class StoreListItemCurrency : StoreListItem
    {
        public StoreItemCurrencyInfo currencyInfo;

        private StoreItemCurrency _currency;
        private StoreListCategoryCurrencyType _currencyType;
        /// <summary>
        /// Index passed on to the confirmation or purchase call.
        /// </summary>
        private int _index;

        public void Refresh(StoreItemCurrency currency, StoreListCategoryCurrencyType currencyType, int index)
        {
            _currency = currency;
            _currencyType = currencyType;
            _index = index;

            currencyInfo.Refresh(currency, currencyType);
        }

        public void OnClicked()
        {
            if (_currencyType == StoreListCategoryCurrencyType.Soft)
            {
                CurrencyStorePurchaseConfirmation.Show(_currency, _currencyType, _index);
            }
            else
            {
                SocialUserTankUpgradeProgressCollection.PurchaseGemStoreItem(_index);
            }
        }
    }
}
