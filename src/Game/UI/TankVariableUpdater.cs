/*
 * Keeps the TankVariables collection in step with tank settings and upgrade progress, and routes
 * tank selection and upgrade requests from the UI back into the game. Initialize runs once after
 * the first scene load. It subscribes refreshes to progression, player progress, test-mode and
 * override-level changes, syncs the used-tank index with the selected tank, and listens for
 * upgrade requests. Refresh rebuilds the tank list and the tier list, where each tier holds its
 * own list of tanks; RefreshTiersLocked only updates each tier's locked flag. Upgrade results come
 * back through OnTankUpgraded, which clears the request on failure and raises onTankUpgraded on
 * success.
 */
using Game.TankComponents;
using Game.TankComponents.Settings;
using Game.TankComponents.Progression;

using UnityEngine;

using UIDesigner;

using System;
using Tank = Game.TankComponents.Settings.Tank;
using Stats = Game.TankComponents.Stats;

namespace Game.UI {
	public static class TankVariableUpdater {
		const string _tankVariables = "TankVariables";

		const string _tiersVariable = "tankTiers";
		const string _tanksVariable = "tanks";

		const string _usedTankIndexVariable = "usedTankIndex";

		const string _upgradingTankIndexVariable = "upgradingTankIndex";

		const string _tierIndexVariable = "index";
		const string _tierTanksVariable = "tanks";
		const string _tierLockedVariable = "locked";
		const string _tierTanksLockedVariable = "tanksLocked";

		const string _upgradeLevelVariable = "upgradeLevel";
		const string _rarityVariable = "rarity";
		const string _ownedTanksVariable = "ownedTanks";
		const string _requiredTanksVariable = "requiredTanks";
		const string _speedStatVariable = "speedStat";
		const string _upgradedSpeedStatVariable = "upgradedSpeedStat";
		const string _fullyUpgradedSpeedStatVariable = "fullyUpgradedSpeedStat";
		const string _healthStatVariable = "healthStat";

		const string _iconVariable = "icon";
		const string _abilityIconVariable = "abilityIcon";
		const string _nameVariable = "name";
		const string _descriptionVariable = "description";
		const string _abilityNameVariable = "abilityName";
		const string _abilityDescriptionVariable = "abilityDescription";
		const string _upgradeNamesVariable = "upgradeNames";
		const string _upgradeCostVariable = "upgradeCost";

		const string _tankUnlockedVariable = "unlocked";
		const string _tankIndexVariable = "tankIndex";

		static GlobalVariableCollection _tankVariableCollection;

		static IntVariable _usedTankIndex;
		static IntVariable _upgradingTankIndex;

		/// <summary>
		/// Scratch stats object reused by InitializeTank for every stat read.
		/// </summary>
		static Stats _stats;

		/// <summary>
		/// Raised only after a successful upgrade; a failure only clears the request index.
		/// </summary>
		public static event Action onTankUpgraded;

		[RuntimeInitializeOnLoadMethod (RuntimeInitializeLoadType.AfterSceneLoad)] static void Initialize ()
		{
			if (_tankVariableCollection == null) {
				_tankVariableCollection = GlobalVariableCollection.variableCollections[_tankVariables];

				_stats = new Stats();

				SocialUserTankUpgradeProgressCollection.progressionCollection.onRefreshed += Refresh;
				SocialUserTankUpgradeProgressCollection.playerProgress.onRefreshed += RefreshTiersLocked;

				TankUpgradeProgress.onTestModeChanged += Refresh;
				TankUpgradeProgress.onOverrideUpgradeLevelChanged += Refresh;
				Tank.onSelectedTankChanged += OnSelectedTankChanged;

				_usedTankIndex = _tankVariableCollection.intVariables[_usedTankIndexVariable];

				// The initial index is set before the listener is attached, so this first write
				// does not feed back into Tank.selectedSettings.
				if (Tank.selectedSettings != null) {
					_usedTankIndex.SetValue (Tank.selectedSettings.enabledIndex);
				}

				_usedTankIndex.AddValueChangeListener (OnUsedTankVariableChanged, false);

				_upgradingTankIndex = _tankVariableCollection.intVariables[_upgradingTankIndexVariable];

				_upgradingTankIndex.AddValueChangeListener (OnUpgradingTankIndexVariableChanged, true);
			}
		}

		static void Refresh ()
		{
			if (_tankVariableCollection != null) {
				_tankVariableCollection.UpdateList (_tanksVariable, Tank.enabledTanks, InitializeTank);
				_tankVariableCollection.UpdateList (_tiersVariable, Tank.tiers, InitializeTier);
			}
		}

		static void RefreshTiersLocked ()
		{
			if (_tankVariableCollection != null) {
				_tankVariableCollection.UpdateList (_tiersVariable, Tank.tiers, InitializeTierLocked);
			}
		}

		static void OnSelectedTankChanged (Tank tank)
		{
			// Mirrors the selected tank into usedTankIndex; OnUsedTankVariableChanged does the
			// reverse.
			if (Tank.selectedSettings != null) {
				_usedTankIndex.SetValue (Tank.selectedSettings.enabledIndex);
			}
		}

		static void OnUsedTankVariableChanged ()
		{
			// There is no negative check here, so the value must be a valid index into
			// Tank.enabledTanks.
			Tank.selectedSettings = Tank.enabledTanks[_usedTankIndex.value];
		}

		static void OnUpgradingTankIndexVariableChanged ()
		{
			if (_upgradingTankIndex.value < 0) {
				return;
			}

			var tank = Tank.enabledTanks[_upgradingTankIndex.value];

			// If UpgradeTank returns false, the failure path runs at once; otherwise
			// OnTankUpgraded is handed over as the result callback, and the index stays set
			// meanwhile.
			if (!SocialUserTankUpgradeProgressCollection.UpgradeTank (SocialUserTankUpgradeProgressCollection.progressionCollection[tank], OnTankUpgraded)) {
				OnTankUpgraded (false);
			}
		}

		static void InitializeTank (Tank tank, CustomObject customObject)
		{
			var progress = SocialUserTankUpgradeProgressCollection.progressionCollection[tank];

			var cost = SocialUserTankUpgradeProgressCollection.upgradeCostCollection[progress];

			InitializeTankShared (tank, customObject, progress, cost);

			// Stats are computed three times into the shared _stats. The current level gives speed
			// and health, the next level gives the upgraded speed, and the last upgrade level
			// gives full speed. With upgradeLevel 2 and 5 upgrades, the levels used are 2, 3 and
			// 5.
			tank.SetStats (_stats, 0, progress.upgradeLevel);

			customObject.Set (_speedStatVariable, _stats.maxVelocity);
			customObject.Set (_healthStatVariable, (float)_stats.maxHealth);

			tank.SetStats (_stats, 0, progress.upgradeLevel + 1);

			customObject.Set (_upgradedSpeedStatVariable, _stats.maxVelocity);

			tank.SetStats (_stats, 0, tank.upgradeProgression.upgrades.Length);

			customObject.Set (_fullyUpgradedSpeedStatVariable, _stats.maxVelocity);

			customObject.Set (_abilityIconVariable, tank.abilityPrefab.icon);
			customObject.Set (_nameVariable, tank.displayName);
			customObject.Set (_descriptionVariable, tank.localizedDescription);
			customObject.Set (_abilityDescriptionVariable, tank.abilityPrefab.localizedDescription);
			// The upgrade names become a nested list on the tank entry.
			customObject.UpdateList (_upgradeNamesVariable, tank.upgradeProgression.upgradeNames);

			if (cost != null) {
				customObject.Set (_upgradeCostVariable, cost.coins);
			}
		}

		static void InitializeTier (TankTierCollection tier, CustomObject customObject)
		{
			// Shown one-based, so the tier whose enum value is 0 displays as 1.
			customObject.Set (_tierIndexVariable, (int)tier.tier + 1);
			customObject.UpdateList (_tierTanksVariable, tier.tankList, InitializeTierTank);

			// Stays true only when no tank in the tier is owned, and that value is stored as
			// tanksLocked. With three tanks and the second one owned, the loop stops there and
			// stores false.
			bool unlocked = true;

			for (int i = 0; i < tier.tanks; i++) {
				if (SocialUserTankUpgradeProgressCollection.progressionCollection[tier[i]].owned) {
					unlocked = false;
					break;
				}
			}

			customObject.Set (_tierTanksLockedVariable, unlocked);
		}


		static void InitializeTierLocked (TankTierCollection tier, CustomObject customObject)
		{
			// Derives the player's current tier from tierXP; this tier is locked while the current
			// tier is below it.
			var currentTier = SocialUserTankUpgradeProgressCollection.tierCostCollection.GetCurrentTier (SocialUserTankUpgradeProgressCollection.playerProgress.tierXP);

			customObject.Set (_tierLockedVariable, currentTier < tier.tier);
		}

		static void InitializeTierTank (Tank tank, CustomObject customObject)
		{
			var progress = SocialUserTankUpgradeProgressCollection.progressionCollection[tank];

			var cost = SocialUserTankUpgradeProgressCollection.upgradeCostCollection[progress];

			InitializeTankShared (tank, customObject, progress, cost);

			customObject.Set (_tankUnlockedVariable, progress.owned);
			// enabledIndex is the position in Tank.enabledTanks that the used-tank and
			// upgrading-tank handlers look up.
			customObject.Set (_tankIndexVariable, tank.enabledIndex);
		}

		/// <summary>
		/// Sets the fields common to the tank list and the per-tier tank lists; requiredTanks is
		/// skipped when there is no cost.
		/// </summary>
		static void InitializeTankShared (Tank tank, CustomObject customObject, TankUpgradeProgress progress, UpgradeCost cost)
		{
			customObject.Set (_iconVariable, tank.tankImage);
			customObject.Set (_upgradeLevelVariable, progress.upgradeLevel);
			customObject.Set (_rarityVariable, (int)tank.rarity);
			customObject.Set (_ownedTanksVariable, progress.collectionCount);

			if (cost != null) {
				customObject.Set (_requiredTanksVariable, cost.tankCount);
			}
		}

		static void OnTankUpgraded (bool success)
		{
			// Resetting to -1 re-enters the upgrade index handler, which returns on the negative
			// value.
			if (!success) {
				_upgradingTankIndex.SetValue (-1);
				return;
			}

			if (onTankUpgraded != null) {
				onTankUpgraded ();
			}
		}
	}
}
