/*
 * Shows feedback for store purchases, driven by events from the shared store object. Starting a
 * tank or currency purchase shows the background, and a failure hides it again. A success fills
 * the box with the bought item's icon and shows the box over the background. Hide closes both
 * layers and is the only method here that hides the box.
 */
using UnityEngine;
using UnityEngine.UI;
using Game.TankComponents.Progression;

namespace Game.UI
{
    public class PurchasePopup : MonoBehaviour
    {
        public TweenVisibleBase background;
        public TweenVisibleBase box;
        public Image icon;
        public Image tankBackground;
        public Sprite[] tankRarityBackgrounds;

        protected void Awake()
        {
            SocialUserTankUpgradeProgressCollection.store.onBeginPurchaseStoreItemTank += OnPurchaseStarted;
            SocialUserTankUpgradeProgressCollection.store.onBeginPurchaseStoreItemCurrency += OnPurchaseStarted;
            SocialUserTankUpgradeProgressCollection.store.onPurchaseStoreItemTankFailed += OnPurchaseFailed;
            SocialUserTankUpgradeProgressCollection.store.onPurchaseStoreItemCurrencyFailed += OnPurchaseFailed;
            SocialUserTankUpgradeProgressCollection.store.onPurchaseStoreItemTank += OnTankPurchaseSuccessful;
            SocialUserTankUpgradeProgressCollection.store.onPurchaseStoreItemCurrency += OnCurrencyPurchaseSuccessful;
        }

        /// <summary>
        /// Removes each handler added in Awake so the store no longer calls into this popup once it
        /// is destroyed.
        /// </summary>
        protected void OnDestroy()
        {
            SocialUserTankUpgradeProgressCollection.store.onBeginPurchaseStoreItemTank -= OnPurchaseStarted;
            SocialUserTankUpgradeProgressCollection.store.onBeginPurchaseStoreItemCurrency -= OnPurchaseStarted;
            SocialUserTankUpgradeProgressCollection.store.onPurchaseStoreItemTankFailed -= OnPurchaseFailed;
            SocialUserTankUpgradeProgressCollection.store.onPurchaseStoreItemCurrencyFailed -= OnPurchaseFailed;
            SocialUserTankUpgradeProgressCollection.store.onPurchaseStoreItemTank -= OnTankPurchaseSuccessful;
            SocialUserTankUpgradeProgressCollection.store.onPurchaseStoreItemCurrency -= OnCurrencyPurchaseSuccessful;
        }

        public void Hide()
        {
            background.Hide();
            box.Hide();
        }

        protected void OnPurchaseStarted()
        {
            background.Show();
        }

        /// <summary>
        /// Only the background is hidden, since the box is shown only on success.
        /// </summary>
        protected void OnPurchaseFailed()
        {
            background.Hide();
        }

        protected void OnCurrencyPurchaseSuccessful(StoreItemCurrency currency)
        {
            icon.sprite = currency.currencySettings.image;
            // Currency items have no rarity frame; the tank path turns it back on.
            tankBackground.gameObject.SetActive(false);

            box.Show();
        }

        protected void OnTankPurchaseSuccessful(StoreItemTank tank)
        {
            icon.sprite = tank.tank.tankImage;
            tankBackground.gameObject.SetActive(true);
            // The rarity enum value is used as the index, so tankRarityBackgrounds needs one
            // sprite per rarity, in enum order.
            tankBackground.sprite = tankRarityBackgrounds[(int)tank.tank.rarity];

            box.Show();
        }
    }
}
