/*
 * One purchasable currency bundle: an amount of currency priced in coins, gems or real money.
 * Virtual-priced bundles work at once. Real-money bundles stay unavailable and show "Buy" until
 * Store attaches a Unity IAP product through RefreshIAPProduct.
 */
using UnityEngine.Purchasing;

namespace Game.TankComponents.Progression
{
    public class StoreItemCurrency
    {
        public StoreItemCurrencySettings currencySettings { get; private set; }
        public int amount { get; private set; }
        public StoreItemCurrencyType currencyType { get; private set; }
        /// <summary>
        /// Real-money items show the store's localized price once a product is attached and "Buy"
        /// before that; other items show the raw cost number.
        /// </summary>
        public string priceString
        {
            get
            {
                if (this.currencyType == StoreItemCurrencyType.RealMoney)
                {
                    if (this._product != null)
                    {
                        return this._product.metadata.localizedPriceString;
                    }

                    return "Buy";
                }

                return this._cost.ToString();
            }
        }
        public int cost
        {
            get
            {
                return _cost;
            }
        }
        /// <summary>
        /// Always true for coin and gem prices; for real money it depends only on whether a product
        /// has been attached.
        /// </summary>
        public bool available
        {
            get
            {
                return this.currencyType != StoreItemCurrencyType.RealMoney || this._product != null;
            }
        }

        private int _cost;
        private Product _product;

        public StoreItemCurrency(StoreItemCurrencySettings currencySettings, int amount, StoreItemCurrencyType currencyType, int cost)
        {
            this.currencySettings = currencySettings;
            this.amount = amount;
            this.currencyType = currencyType;
            this._cost = cost;
        }

        /// <summary>
        /// Compares against the matching balance, so a 50-gem item with 49 gems returns false.
        /// Real-money items ignore both balances and need only an attached product.
        /// </summary>
        public bool CanPurchase(int coins, int gems)
        {
            switch (currencyType)
            {
                case StoreItemCurrencyType.Coins:
                    return coins >= this._cost;
                case StoreItemCurrencyType.Gems:
                    return gems >= this._cost;
                case StoreItemCurrencyType.RealMoney:
                default:
                    return this._product != null;
            }
        }

        public void RefreshIAPProduct(Product product)
        {
            this._product = product;
        }
    }
}
