/*
 * Holds upgrade progress for every tank, plus the coin and gem balances, for the local player. The
 * constructor makes one TankUpgradeProgress per entry in Tank.tanks. After that, RefreshProgress
 * rebuilds everything from inventory, and the result handlers apply backend deltas or absolute
 * values. After each change, most handlers recount owned tanks and ready upgrades through
 * RefreshAvailableUpgrades and then raise onRefreshed. UpdateGems is the exception: it only sets
 * gems and raises the event, without a recount.
 */
using BackendPlatform;
using BackendPlatform.ClientModels;
using Game.TankComponents.Settings;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.TankComponents.Progression
{
    using Tank = Game.TankComponents.Settings.Tank;

    public class TankUpgradeProgressCollection
    {
        /// <summary>
        /// Throws KeyNotFoundException for a tank that was not in Tank.tanks when this collection
        /// was built.
        /// </summary>
        public TankUpgradeProgress this[Tank tank]
        {
            get
            {
                return this._upgradeProgress[tank];
            }
        }

        public Action onTankUpgraded;
        public Action onRefreshed;

        public int coins { get; protected set; }
        public int gems { get; protected set; }
        public int availableUpgrades { get; protected set; }
        public int ownedTanks { get; protected set; }

        protected Dictionary<Tank, TankUpgradeProgress> _upgradeProgress;

        public TankUpgradeProgressCollection()
        {
            this._upgradeProgress = new Dictionary<Tank, TankUpgradeProgress>();
            for (int i = 0; i < Tank.tanks.Length; i++)
            {
                this._upgradeProgress.Add(Tank.tanks[i], new TankUpgradeProgress(Tank.tanks[i]));
            }
        }

        /// <summary>
        /// A null item list leaves everything untouched and raises no event. Otherwise every tank
        /// is reset first, so tanks missing from inventory end up with zero copies and level 0.
        /// Items whose ids match no tank are skipped.
        /// </summary>
        public void RefreshProgress(List<InventoryItem> items, Dictionary<string, int> currencies)
        {
            if (items == null)
            {
                return;
            }

            foreach (KeyValuePair<Tank, TankUpgradeProgress> kvp in this._upgradeProgress)
            {
                kvp.Value.ResetUpgradeProgress();
            }


            for (int i = 0; i < items.Count; i++)
            {
                if (Tank.sortedTanks.TryGetValue(items[i].itemId, out Tank tank))
                {
                    this._upgradeProgress[tank].RefreshUpgradeProgress(items[i]);
                }
            }

            // A null currency map or a missing key gives a balance of 0.
            int coins = 0;
            if (currencies != null)
            {
                currencies.TryGetValue("CN", out coins);
            }
            this.coins = coins;

            int gems = 0;
            if (currencies != null)
            {
                currencies.TryGetValue("GM", out gems);
            }
            this.gems = gems;

            RefreshAvailableUpgrades();
            
            onRefreshed?.Invoke();
        }

        /// <summary>
        /// A result for an untracked tank returns early with no events. The coin balance is taken
        /// as the server's absolute value, and gems are left alone.
        /// </summary>
        public void UpgradeTank(UpgradeTankResult result)
        {
            if (!this._upgradeProgress.TryGetValue(result.tank, out TankUpgradeProgress progress))
            {
                return;
            }

            progress.Upgrade(result);

            this.coins = result.newCoinCount;

            RefreshAvailableUpgrades();

            onTankUpgraded?.Invoke();
            onRefreshed?.Invoke();
        }

        /// <summary>
        /// Copies, coins and gems from the chest are added to the current values rather than
        /// replacing them.
        /// </summary>
        public void OpenChest(OpenChestResultChestContents contents)
        {
            for (int i = 0; i < contents.tanks.Count; i++)
            {
                if (this._upgradeProgress.TryGetValue(contents.tanks[i].tank, out TankUpgradeProgress progress))
                {
                    progress.OnChestOpened(contents.tanks[i]);
                }
            }

            this.coins += contents.coins;
            this.gems += contents.gems;

            RefreshAvailableUpgrades();

            onRefreshed?.Invoke();
        }

        /// <summary>
        /// Coins and gems are replaced with the server totals even when the tank is not tracked.
        /// </summary>
        public void PurchaseTankStoreItem(PurchaseFromTankStoreResult result)
        {
            if (this._upgradeProgress.TryGetValue(result.tank, out TankUpgradeProgress progress))
            {
                progress.OnTankStoreItemPurchased(result);
            }

            this.coins = result.newCoins;
            this.gems = result.newGems;

            // Available upgrades are recalculated here so that count stays current.
            RefreshAvailableUpgrades();

            onRefreshed?.Invoke();
        }

        /// <summary>
        /// Negative values are ignored without raising an event. Available upgrades are not
        /// recounted here, since gems do not enter that count.
        /// </summary>
        public void UpdateGems(int gems)
        {
            if (gems >= 0)
            {
                this.gems = gems;
                onRefreshed?.Invoke();
            }
        }

        /// <summary>
        /// Each opened engram adds its tanks and coins; gems are not changed.
        /// </summary>
        public void OpenEngrams(OpenEngramsResult result)
        {
            for (int i = 0; i < result.items.Count; i++)
            {
                for (int j = 0; j < result.items[i].tanks.Count; j++)
                {
                    if (this._upgradeProgress.TryGetValue(result.items[i].tanks[j].tank, out TankUpgradeProgress progress))
                    {
                        progress.OnEngramOpened(result.items[i].tanks[j]);
                    }
                }

                this.coins += result.items[i].coins;
            }

            RefreshAvailableUpgrades();

            onRefreshed?.Invoke();
        }

        /// <summary>
        /// Recounts from zero over Tank.tanks. A tank counts as upgradable when its spare copies
        /// reach the cost's tankCount, so 3 copies against a cost of 2 counts. A null cost is never
        /// counted.
        /// </summary>
        public void RefreshAvailableUpgrades()
        {
            Tank[] tanks = Tank.tanks;
            this.ownedTanks = 0;
            this.availableUpgrades = 0;
            UpgradeCost cost;

            for (int i = 0; i < tanks.Length; i++)
            {
                if (this._upgradeProgress.TryGetValue(tanks[i], out TankUpgradeProgress progress))
                {
                    if (progress.owned)
                    {
                        this.ownedTanks++;
                    }

                    cost = SocialUserTankUpgradeProgressCollection.upgradeCostCollection[progress];
                    if (cost != null && progress.collectionCount >= cost.tankCount)
                    {
                        this.availableUpgrades++;
                    }
                }
            }
        }

        /// <summary>
        /// Works like OpenChest for tank copies only, leaving both balances unchanged.
        /// </summary>
        public void GiveTanks(List<OpenChestResultTank> tanks)
        {
            for (int i = 0; i < tanks.Count; i++)
            {
                if (this._upgradeProgress.TryGetValue(tanks[i].tank, out TankUpgradeProgress progress))
                {
                    progress.OnChestOpened(tanks[i]);
                }
            }

            RefreshAvailableUpgrades();

            onRefreshed?.Invoke();
        }
    }
}
