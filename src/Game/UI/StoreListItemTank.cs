/*
 * One tank row in the store: Refresh fills the info view and keeps the item and its index, and a
 * click opens the purchase confirmation only while the tank is available.
 */
using Game.TankComponents.Progression;

namespace Game.UI
{
    public class StoreListItemTank : StoreListItem
    {
        public StoreItemTankInfo info;

        private StoreItemTank _tank;
        private int _index;

        public void Refresh(StoreItemTank tank, int index)
        {
            info.Refresh(tank);
            _tank = tank;
            _index = index;
        }

        public void OnClicked()
        {
            if (_tank.available)
            {
                TankStorePurchaseConfirmation.Show(_tank, _index);
            }
        }
    }
}
