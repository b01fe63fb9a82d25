/*
 * Holds the player's four chest slots, rebuilt from backend JSON where each slot gives a chest
 * lookup name and an unlock time in Unix milliseconds. Results from opening or unlocking a chest
 * arrive with fresh slot JSON, which replaces every slot. A local drop writes one slot directly.
 * After each change, listeners are told through onRefreshed. ChestInventoryChest turns one slot's
 * data into a chest, a tier and an unlock time, and uses the clock to decide whether the slot is
 * locked, unlocking or unlocked.
 */
using BackendPlatform.Client;
using BackendPlatform.ClientModels;
using Game.TankComponents.Settings;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Drops {
	public class ChestInventory {
		#region Public Constants
		public const string chestSlotsKey = "ChestSlots";
		public const string dataSlotsKey = "Slots";

		public const int chestListSize = 4;
		#endregion

		#region Public Events
		public Action onBeginOpenChest;
		public Action onOpenChestFailed;
		public Action onRefreshed;
		public Action<Chest, OpenChestResultChestContents> onOpenChest;
		#endregion

		#region Public Properties
		/// <summary>
		/// Number of slots, which stays at chestListSize, not the number of filled ones; see
		/// chestCount for that.
		/// </summary>
		public int chests { get { return _chests.Length; } }

		public int chestCount {
			get {
				int count = 0;

				for (int i = 0; i < _chests.Length; i++) {
					if (_chests[i].chest != null) count++;
				}

				return count;
			}
		}

		public bool isUnlockingChest {
			get {
				for (int i = 0; i < _chests.Length; i++) {
					if (_chests[i].state == ChestInventoryChestState.Unlocking) return true;
				}

				return false;
			}
		}

		/// <summary>
		/// True only when no slot is empty; an empty slot is one whose chest is null.
		/// </summary>
		public bool chestsFull {
			get {
				for (int i = 0; i < _chests.Length; i++) {
					if (_chests[i].chest == null) return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Returns the backing array itself, so writes through it change the inventory.
		/// </summary>
		public ChestInventoryChest[] chestsArray { get { return _chests; } }
		#endregion

		#region Random Variables
		private ChestInventoryChest[] _chests;
		#endregion

		#region Public
		public ChestInventory() {
			_chests = new ChestInventoryChest[chestListSize];
		}

		public ChestInventoryChest GetChest(int index) {
			// Out-of-range indices yield an empty slot rather than throwing.
			if (index < 0 || index >= _chests.Length) return new ChestInventoryChest(null);
			return _chests[index];
		}

		public ChestInventoryChest GetChest(string name) {
			for (int i = 0; i < _chests.Length; i++) {
				if (_chests[i].chest == null) continue;

				Chest chest = _chests[i].chest;

				// Substring match on the asset name, so the first occupied slot whose name
				// contains the text wins.
				if (chest.name.Contains(name)) {
					return _chests[i];
				}
			}

			return new ChestInventoryChest(null);
		}

		public void OnChestOpened(OpenChestResult result) {
			if (!result.error) {
				// The chest is read before the refresh replaces the slot, so listeners get the
				// chest that was opened.
				Chest chest = _chests[result.chestIndex].chest;

				RefreshChests(result.chestSlotsJson);

				if (onOpenChest != null) onOpenChest(chest, result.contents);
				if (onRefreshed != null) onRefreshed();
			}
		}

		public void OnChestUnlocked(UnlockChestResult result) {
			if (!result.error) {
				RefreshChests(result.chestSlotsJson);

				if (onRefreshed != null) onRefreshed();
			}
		}

		public void OnChestDropped(Chest chest, TankTier tier, int slotIndex, bool locked) {
			_chests[slotIndex] = new ChestInventoryChest(chest, tier, locked);

			if (onRefreshed != null) onRefreshed();
		}

		public void RefreshChests(Dictionary<string, string> playerData) {
			// A missing key becomes an empty string, which clears every slot.
			if (!playerData.TryGetValue(chestSlotsKey, out string chestSlotsJson)) chestSlotsJson = "";

			RefreshChests(chestSlotsJson);

			if (onRefreshed != null) onRefreshed();
		}

		/// <summary>
		/// Does not raise onRefreshed itself; the callers above raise it after calling this.
		/// </summary>
		public void RefreshChests(string json) {
			Dictionary<string, List<Dictionary<string, object>>> data = string.IsNullOrEmpty(json) ?
				null : BackendClientAPI.DeserializeObject<Dictionary<string, List<Dictionary<string, object>>>>(json);

			if (data == null || !data.TryGetValue(dataSlotsKey, out List<Dictionary<string, object>> slots)) {
				slots = new List<Dictionary<string, object>>();
			}

			// Slots past the end of the JSON list are cleared and extra JSON entries are ignored;
			// for example, two entries fill slots 0 and 1 and leave 2 and 3 empty.
			for (int i = 0; i < _chests.Length; i++) {
				if (i < slots.Count) _chests[i] = new ChestInventoryChest(slots[i]);
				else _chests[i] = new ChestInventoryChest(null);
			}
		}

		#endregion
	}

	public struct ChestInventoryChest {
		#region Public Constants
		public const string chestKey = "Chest";
		public const string openTimeKey = "OpenAtTime";
		#endregion

		#region Public Properties
		public Chest chest { get; private set; }
		public TankTier tier { get; private set; }

		public DateTime unlockTime { get; private set; }

		/// <summary>
		/// No unlock time means locked, a future time means unlocking, and a current or past time
		/// means unlocked. For example, a time ten minutes ahead gives Unlocking, with
		/// unlockTimeRemaining of about ten minutes.
		/// </summary>
		public ChestInventoryChestState state {
			get {
				if (unlockTime == DateTime.MinValue) {
					return ChestInventoryChestState.Locked;
				}
				if (unlockTime > DateTime.UtcNow) {
					return ChestInventoryChestState.Unlocking;
				}
				return ChestInventoryChestState.Unlocked;
			}
		}

		public TimeSpan unlockTimeRemaining {
			get {
				if (unlockTime != DateTime.MinValue && unlockTime > DateTime.UtcNow) {
					return unlockTime - DateTime.UtcNow;
				}

				// Zero once unlocked or when no unlock time is set.
				return new TimeSpan();
			}
		}
		#endregion

		#region Public
		public ChestInventoryChest(Dictionary<string, object> data) {
			if (data == null) {
				chest = null;
				tier = TankTier.Tier0;
				unlockTime = DateTime.MinValue;
				return;
			}

			// The stored name is a Drop lookup key, which carries a tier suffix for tiered chests;
			// an unknown name gives a null chest and Tier0.
			if (data.TryGetValue(chestKey, out object chestName)) {
				chest = Drop<Chest>.Get((string)chestName, out TankTier chestTier);
				tier = chestTier;
			}
			else {
				chest = null;
				tier = TankTier.Tier0;
			}

			if (data.TryGetValue(openTimeKey, out object openAtTime)) {
				long openTimeMS = Convert.ToInt64(openAtTime);

				// The time is in milliseconds since the Unix epoch in UTC; a zero value is kept as
				// no unlock time, which reads as locked.
				if (!Mathf.Approximately(openTimeMS, 0.0f)) {
					unlockTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(openTimeMS);
				}
				else {
					unlockTime = DateTime.MinValue;
				}
			}
			else {
				unlockTime = DateTime.MinValue;
			}
		}

		public ChestInventoryChest(Chest chest, TankTier tier, bool locked) {
			this.chest = chest;
			this.tier = tier;

			if (locked) {
				unlockTime = DateTime.MinValue;
			}
			else {
				// Not locked means unlocked from now on, so state reads Unlocked right away.
				unlockTime = DateTime.UtcNow;
			}
		}
		#endregion
	}
}
