/*
 * One starter pack offer in a given tank tier, holding how many tanks of each rarity it grants
 * plus coins and gems. Store builds it from backend custom data, attaches a Unity IAP product once
 * one matches, and updates the purchased flag from inventory. It can only be bought once it has a
 * product and is not yet purchased.
 */
using Game.TankComponents.Settings;
using UnityEngine.Purchasing;

namespace Game.TankComponents.Progression
{
    public class StoreItemStarterPack
    {
        public StarterPackSettings settings { get; private set; }
        public TankTier tier { get; private set; }
        /// <summary>
        /// Indexed by the integer value of TankRarity; Store sizes the array to the number of
        /// rarity names.
        /// </summary>
        public int[] rarityCounts { get; private set; }
        public int coins { get; private set; }
        public int gems { get; private set; }
        public bool purchased { get; private set; }

        /// <summary>
        /// Throws if the rarity's integer value is outside rarityCounts.
        /// </summary>
        public int this[TankRarity rarity]
        {
            get
            {
                return this.rarityCounts[(int)rarity];
            }
        }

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
        /// Turns false after purchase even when a product is attached, so a pack cannot be bought
        /// twice.
        /// </summary>
        public bool available
        {
            get
            {
                return this._product != null && !this.purchased;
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

        public StoreItemStarterPack(StarterPackSettings settings, TankTier tier, int[] rarityCounts, int coins, int gems, bool purchased)
        {
            this.settings = settings;
            this.tier = tier;
            this.rarityCounts = rarityCounts;
            this.coins = coins;
            this.gems = gems;
            this.purchased = purchased;
        }

        /// <summary>
        /// Called by Store after each inventory refresh with whether the pack's asset name is in
        /// the inventory.
        /// </summary>
        public void RefreshPurchased(bool purchased)
        {
            this.purchased = purchased;
        }

        public void RefreshIAPProduct(Product product)
        {
            this._product = product;
        }
    }
}
