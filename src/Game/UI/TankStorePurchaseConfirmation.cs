/*
 * Confirmation popup for buying a tank store item, reached through a static instance that Awake
 * registers and OnDestroy clears. Show fills in the item info and remembers its index; OnClicked
 * hides the popup and buys the item at that index.
 */
using UnityEngine;

namespace Game.UI
{
    public class TankStorePurchaseConfirmation : MonoBehaviour
    {
        private static TankStorePurchaseConfirmation _instance;

        public TweenVisibleBase tweenVisible;
        public StoreItemTankInfo info;
        private int _index;

        /// <summary>
        /// Needs an instance that has already run Awake, since _instance is dereferenced directly.
        /// </summary>
        public static void Show(TankComponents.Progression.StoreItemTank tank, int index)
        {
            _instance.info.Refresh(tank);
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
            TankComponents.Progression.SocialUserTankUpgradeProgressCollection.PurchaseTankStoreItem(_index);
        }
    }
}
