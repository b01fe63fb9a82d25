/*
 * Tracks one tank's spare copies and upgrade level for the local player, rebuilt from backend
 * inventory and changed by upgrade, chest, engram and store results. At any level above 0, one
 * owned copy is treated as the tank in use, so collectionCount counts only the spare copies that
 * upgrades can consume. The static test settings are fixed: testMode is always false,
 * overrideUpgradeLevel is always -1, and both setters ignore the value.
 */
using BackendPlatform;
using BackendPlatform.ClientModels;
using Game.TankComponents.Settings;
using System;
using UnityEngine;

namespace Game.TankComponents.Progression
{
    using Tank = Game.TankComponents.Settings.Tank;

    public class TankUpgradeProgress
    {
        public static Action onTestModeChanged;
        public static Action onOverrideUpgradeLevelChanged;

        public static bool testMode
        {
            get
            {
                return false;
            }
            set
            {
            }
        }

        public static int overrideUpgradeLevel
        {
            get
            {
                return -1;
            }
            set
            {
            }
        }

        public Tank tank { get; protected set; }
        public int collectionCount
        {
            get
            {
                return _collectionCount;
            }
        }
        public int upgradeLevel
        {
            get
            {
                return _upgradeLevel;
            }
        }
        /// <summary>
        /// Also true for an upgraded tank whose copy count has fallen to 0.
        /// </summary>
        public bool owned
        {
            get
            {
                return this.collectionCount > 0 || this.upgradeLevel > 0;
            }
        }

        protected int _collectionCount;
        protected int _upgradeLevel;

        public TankUpgradeProgress(Tank tank)
        {
            this.tank = tank;
            this._collectionCount = 0;
            this._upgradeLevel = 0;
        }

        public void ResetUpgradeProgress()
        {
            this._collectionCount = 0;
            this._upgradeLevel = 0;
        }

        /// <summary>
        /// Remaining uses of 5 with "UpgradeLevel" of "2" give level 2 and 4 spare copies. With no
        /// level key, all 5 count as spare at level 0. A non-numeric level makes int.Parse throw.
        /// </summary>
        public void RefreshUpgradeProgress(InventoryItem item)
        {
            this._collectionCount = item.remainingUses.HasValue ? item.remainingUses.Value : 0;
            if (item.customData != null && item.customData.TryGetValue("UpgradeLevel", out string upgradeLevel))
            {
                this._upgradeLevel = int.Parse(upgradeLevel);
            }
            else
            {
                this._upgradeLevel = 0;
            }

            if (this._upgradeLevel > 0)
            {
                this._collectionCount--;
            }
        }

        /// <summary>
        /// An error result leaves the state unchanged. Otherwise the server's new count gets the
        /// same one-copy deduction as an inventory refresh.
        /// </summary>
        public void Upgrade(UpgradeTankResult result)
        {
            if (result.error)
            {
                return;
            }

            this._upgradeLevel = result.newUpgradeLevel;
            this._collectionCount = result.newTankCount;
            if (this._upgradeLevel > 0)
            {
                this._collectionCount--;
            }
        }

        public void GiveTank()
        {
            this._collectionCount++;
        }

        /// <summary>
        /// The chest, engram and store handlers below only add copies; the level stays unchanged.
        /// </summary>
        public void OnChestOpened(OpenChestResultTank result)
        {
            this._collectionCount += result.amount;
        }

        public void OnEngramOpened(OpenEngramsResultTank result)
        {
            this._collectionCount += result.amount;
        }

        public void OnTankStoreItemPurchased(PurchaseFromTankStoreResult result)
        {
            this._collectionCount += result.count;
        }

        /// <summary>
        /// The | operator binds tighter than &amp;&amp;, so this reads owned &amp;&amp; (!isVIP |
        /// vip): an owned VIP-rarity tank can be used only when vip is true, and an unowned tank
        /// never can.
        /// </summary>
        public bool CanUse(bool vip)
        {
            return owned && !(this.tank.rarity == TankRarity.VIP) | vip;
        }
    }
}
