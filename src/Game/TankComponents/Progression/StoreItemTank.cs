/*
 * A tank offer from the rotating tank store: which tank, how many copies, and its price in coins
 * or gems. Store builds these from the server's store snapshot. The availability flag comes from
 * the server, and CanPurchase checks it before comparing balances.
 */
using Game.TankComponents.Settings;

namespace Game.TankComponents.Progression
{
    using Tank = Game.TankComponents.Settings.Tank;

    public class StoreItemTank
    {
        public Tank tank { get; private set; }
        public int count { get; private set; }
        public StoreItemCurrencyType currencyType { get; private set; }
        public int cost { get; private set; }
        public bool available { get; private set; }

        public StoreItemTank(Tank tank, int count, StoreItemCurrencyType currencyType, int cost, bool available)
        {
            this.tank = tank;
            this.count = count;
            this.currencyType = currencyType;
            this.cost = cost;
            this.available = available;
        }

        /// <summary>
        /// Returns false whenever the server marked the item unavailable. Real-money tank items are
        /// never purchasable here, whatever the balances.
        /// </summary>
        public bool CanPurchase(int coins, int gems)
        {
            if (!this.available)
            {
                return false;
            }

            switch (this.currencyType)
            {
                case StoreItemCurrencyType.Coins:
                    return coins >= this.cost;
                case StoreItemCurrencyType.Gems:
                    return gems >= this.cost;
                case StoreItemCurrencyType.RealMoney:
                default:
                    return false;
            }
        }
    }
}
