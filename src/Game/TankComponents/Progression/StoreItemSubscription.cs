/*
 * One subscription offer, tied to its settings asset and sold only through Unity IAP. It stays
 * unavailable and shows "Buy" until Store attaches the matching product.
 */
using UnityEngine.Purchasing;

namespace Game.TankComponents.Progression
{
    public class StoreItemSubscription
    {
        public StoreItemSubscriptionSettings subscriptionSettings { get; private set; }
        public string priceString
        {
            get
            {
                if (this._product != null)
                {
                    return this._product.metadata.localizedPriceString;
                }

                return "Buy";
            }
        }
        /// <summary>
        /// Depends only on the product being attached; no purchase state is tracked here.
        /// </summary>
        public bool available
        {
            get
            {
                return this._product != null;
            }
        }

        public Product product
        {
            get
            {
                return this._product;
            }
        }

        private Product _product;

        public StoreItemSubscription(StoreItemSubscriptionSettings subscriptionSettings)
        {
            this.subscriptionSettings = subscriptionSettings;
        }

        public void RefreshIAPProduct(Product product)
        {
            this._product = product;
        }
    }
}
