/*
 * Holds progression costs parsed from backend title data. TierCostCollection reads a list of
 * ascending XP thresholds from the "TierCosts" entry and maps an XP total to a tier, the next tier
 * and progress within the tier. UpgradeCostCollection reads per-rarity lists of coin and
 * tank-count costs from "UpgradeCosts" and looks them up by a tank's rarity and upgrade level.
 * Each UpdateCosts call clears the old data first, so a missing key or a null parse result leaves
 * the collection empty, and the indexers then return -1 or null.
 */
using System;
using System.Collections.Generic;
using Game.TankComponents.Settings;
using BackendPlatform.Client;
using UnityEngine;

namespace Game.TankComponents.Progression
{
    public class TierCostCollection
    {
        /// <summary>
        /// Threshold XP per tier index; every search below assumes the list is ascending.
        /// </summary>
        protected List<int> _costs;

        public int this[TankTier tier]
        {
            get
            {
                int index = (int) tier;
                // Out-of-range tiers, including any tier while no costs are loaded, yield -1
                // instead of throwing.
                if (index < 0 || index >= _costs.Count)
                    return -1;
                return _costs[index];
            }
        }
        
        public int this[int tierIndex]
        {
            get
            {
                if (tierIndex < 0 || tierIndex >= _costs.Count)
                    return -1;
                return _costs[tierIndex];
            }
        }

        public TierCostCollection()
        {
            _costs = new List<int>();
        }

        public void UpdateCosts(Dictionary<string, string> titleData)
        {
            _costs.Clear();
            string costsString;
            if (titleData.TryGetValue("TierCosts", out costsString) == false)
                return;
            List<int> costs = BackendClientAPI.DeserializeObject<List<int>>(costsString);
            if (costs == null)
                return;
            for (int i = 0; i < costs.Count; i++)
                _costs.Add(costs[i]);
        }

        /// <summary>
        /// Returns the index of the first threshold above tierXP: with costs [100, 300], 50 gives
        /// tier 0, 150 gives tier 1, and 300 gives tier 2, the count, meaning every threshold is
        /// passed.
        /// </summary>
        public TankTier GetCurrentTier(int tierXP)
        {
            for (int i = 0; i < _costs.Count; i++)
            {
                if (_costs[i] > tierXP)
                    return (TankTier) i;
            }
            return (TankTier) _costs.Count;
        }

        /// <summary>
        /// Same scan one tier ahead: 150 with [100, 300] gives tier 2 and true, while reaching the
        /// last threshold returns the count and false.
        /// </summary>
        public bool GetNextTier(int tierXP, out TankTier tier)
        {
            for (int i = 0; i < _costs.Count; i++)
            {
                if (_costs[i] > tierXP)
                {
                    tier = (TankTier) (i + 1);
                    return true;
                }
            }
            tier = (TankTier) _costs.Count;
            return false;
        }

        /// <summary>
        /// Fraction of the way from the previous threshold to the next: with [100, 300] and 200 XP,
        /// (200 - 100) / (300 - 100) gives 0.5. Below the first threshold it divides by that
        /// threshold alone, and past the last it returns 0.
        /// </summary>
        public float GetCurrentTierPercent(int tierXP)
        {
            for (int i = 0; i < _costs.Count; i++)
            {
                if (_costs[i] > tierXP)
                {
                    if (i > 0)
                    {
                        int prevTierXP = _costs[i - 1];
                        return (float) (tierXP - prevTierXP) / (_costs[i] - prevTierXP);
                    }
                    return (float) tierXP / _costs[i];
                }
            }
            return 0f;
        }

        /// <summary>
        /// Integer form of the percent: XP earned since the previous threshold, so 200 with [100,
        /// 300] gives 100. Once every threshold is reached it returns 0.
        /// </summary>
        public int GetCurrentTierProgress(int tierXP)
        {
            for (int i = 0; i < _costs.Count; i++)
            {
                if (_costs[i] > tierXP)
                {
                    if (i > 0)
                    {
                        int prevTierXP = _costs[i - 1];
                        return tierXP - prevTierXP;
                    }
                    return tierXP;
                }
            }
            return 0;
        }
    }

    [Serializable]
    public class UpgradeCost
    {
        [SerializeField] protected int _coins;
        [SerializeField] protected int _tankCount;
        
        public int coins
        {
            get { return _coins; }
        }

        public int tankCount
        {
            get { return _tankCount; }
        }

        public UpgradeCost(int coins, int tankCount)
        {
            _coins = coins;
            _tankCount = tankCount;
        }
    }

    public class UpgradeCostCollection
    {
        protected Dictionary<TankRarity, List<UpgradeCost>> _costs;

        public UpgradeCost this[TankUpgradeProgress p]
        {
            get
            {
                List<UpgradeCost> costs;
                // Returns null when the tank's rarity has no list or the upgrade level falls
                // outside that list.
                if (_costs.TryGetValue(p.tank.rarity, out costs) == false)
                    return null;
                if (p.upgradeLevel < 0 || p.upgradeLevel >= costs.Count)
                    return null;
                return costs[p.upgradeLevel];
            }
        }
        public UpgradeCostCollection()
        {
            _costs = new Dictionary<TankRarity, List<UpgradeCost>>();
        }

        public void UpdateCosts(Dictionary<string, string> titleData)
        {
            _costs.Clear();
            string costsString;
            if (titleData.TryGetValue("UpgradeCosts", out costsString) == false)
                return;
            // Expected shape: rarity name mapped to a list of objects, each holding integer Coins
            // and TankCount.
            Dictionary<string, List<Dictionary<string, int>>> costs = BackendClientAPI.DeserializeObject<Dictionary<string, List<Dictionary<string, int>>>>(costsString);
            if (costs == null)
                return;
            Array rarities = Enum.GetValues(typeof(TankRarity));
            for (int i = 0; i < rarities.Length; i++)
            {
                // Casts the loop index, not the array entry, so this relies on the rarity enum
                // values running 0, 1, 2 and so on.
                TankRarity rarity = (TankRarity) i;
                List<Dictionary<string, int>> subCosts;
                if (costs.TryGetValue(rarity.ToString(), out subCosts) == true)
                {
                    List<UpgradeCost> newCosts = new List<UpgradeCost>(subCosts.Count);
                    for (int s = 0; s < subCosts.Count; s++)
                    {
                        int coins;
                        int tankCount;
                        // Entries missing either key are dropped, which shifts every later entry
                        // down one upgrade level.
                        if (subCosts[s].TryGetValue("Coins", out coins) && subCosts[s].TryGetValue("TankCount", out tankCount))
                            newCosts.Add(new UpgradeCost(coins, tankCount));
                    }
                    _costs.Add(rarity, newCosts);
                }
            }
        }
    }
}
