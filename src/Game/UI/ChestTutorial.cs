/*
 * Shows the first-chest tutorial overlay whenever the chest inventory refreshes and its slot 0
 * chest is flagged as a tutorial, and exposes that result through the static visible flag.
 */
namespace Game.UI
{
    /// <summary>
    /// Enables the tutorial overlay for opening the first chest.
    /// </summary>
    public class ChestTutorial : UnityEngine.MonoBehaviour
    {
        public static bool visible { get; private set; }

        protected void Awake()
        {
            // Starts hidden; only the refresh handler turns it back on.
            gameObject.SetActive(false);
            TankComponents.Progression.SocialUserTankUpgradeProgressCollection.chestInventory.onRefreshed += OnChestInventoryRefreshed;
        }

        protected void OnDestroy()
        {
            TankComponents.Progression.SocialUserTankUpgradeProgressCollection.chestInventory.onRefreshed -= OnChestInventoryRefreshed;
        }

        protected void OnChestInventoryRefreshed()
        {
            var chest = TankComponents.Progression.SocialUserTankUpgradeProgressCollection.chestInventory.GetChest(0).chest;
            visible = chest != null && chest.tutorial;
            gameObject.SetActive(visible);
        }
    }
}
