using System;
using System.Collections.Generic;
using BackendPlatform.Client;
using BackendPlatform.ClientModels;
using Game.TankComponents.Settings;

namespace Game.Drops {
	/// <summary>
	/// The daily chests: free chests that refill some hours after opening, a star chest paid with
	/// stars earned in matches, a VIP chest for members and a coin chest. Title data "DailyChests"
	/// names the chests and the rules; player data "FreeChests" (the free slots' available times),
	/// "Stars", "VIPChestTime" and "CoinChestTime" (Unix milliseconds) hold the player's state.
	/// </summary>
	public class DailyChests {
		#region Public Variables
		public Action onBeginOpenChest;
		public Action onOpenChestFailed;
		public Action onRefreshed;
		public Action<Chest, OpenChestResultChestContents> onOpenChest;
		#endregion

		#region Private Variables
		private static readonly DateTime _epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		private Rules _rules;
		private Dictionary<string, string> _playerData;
		private TankTier _tier;
		#endregion

		#region Public Properties
		public DailyChest[] freeChests { get; private set; }
		public DailyChest starChest { get; private set; }
		public int stars { get; private set; }
		public int starChestRequiredStars { get { return _rules.StarChestStars; } }
		public DateTime vipChestAvailableTime { get; private set; }
		public bool coinChestAvailable { get; private set; }
		#endregion

		#region Public
		public DailyChests() {
			_rules = new Rules();
			_playerData = new Dictionary<string, string>();
			freeChests = new DailyChest[0];
		}

		public void Refresh(Dictionary<string, string> titleData, Dictionary<string, string> playerData, TankTier tier) {
			string json;
			_rules = titleData != null && titleData.TryGetValue("DailyChests", out json) ? BackendClientAPI.DeserializeObject<Rules>(json) ?? new Rules() : new Rules();
			_playerData = playerData != null ? new Dictionary<string, string>(playerData) : new Dictionary<string, string>();
			_tier = tier;
			Rebuild();
		}

		public void OnTierChanged(TankTier tier) {
			_tier = tier;
			Rebuild();
		}

		public void SetStars(int stars) {
			_playerData["Stars"] = stars.ToString();
			Rebuild();
		}

		public void RefreshCoinChestAvailable(bool available) {
			coinChestAvailable = available;
			onRefreshed?.Invoke();
		}

		public void OnFreeChestOpened(OpenFreeChestResult result, TankTier tier) {
			_tier = tier;
			OnChestOpened(result);
		}

		public void OnStarChestOpened(OpenStarChestResult result, TankTier tier) {
			_tier = tier;
			OnChestOpened(result);
		}

		public void OnVIPChestOpened(OpenVIPChestResult result) {
			OnChestOpened(result);
		}

		public void OnCoinChestOpened(OpenCoinChestResult result) {
			OnChestOpened(result);
		}
		#endregion

		#region Private
		/// <summary>
		/// The opening changed some player data: take it in, then tell what the chest held.
		/// </summary>
		private void OnChestOpened(OpenDailyChestResult result) {
			foreach (KeyValuePair<string, string> pair in result.playerData) {
				_playerData[pair.Key] = pair.Value;
			}
			Rebuild();

			onOpenChest?.Invoke(Drop<Chest>.Get(result.chestName), result.contents);
		}

		private void Rebuild() {
			DateTime now = DateTime.UtcNow;

			// Slots missing from the player data have never been opened, so they are available.
			string json;
			List<long> times = _playerData.TryGetValue("FreeChests", out json) ? BackendClientAPI.DeserializeObject<List<long>>(json) : null;
			freeChests = new DailyChest[_rules.FreeChests];
			for (int i = 0; i < freeChests.Length; i++) {
				DateTime time = _epoch.AddMilliseconds(times != null && i < times.Count ? times[i] : 0);
				freeChests[i] = new DailyChest(GetChest(_rules.FreeChest), _tier, time, time > now);
			}

			stars = (int)GetInt("Stars");
			starChest = new DailyChest(GetChest(_rules.StarChest), _tier, _epoch, false);
			vipChestAvailableTime = _epoch.AddMilliseconds(GetInt("VIPChestTime"));
			coinChestAvailable = _epoch.AddMilliseconds(GetInt("CoinChestTime")) <= now;

			onRefreshed?.Invoke();
		}

		/// <summary>
		/// A tiered chest is named with the tier suffix, one that ignores tiers by its plain name.
		/// </summary>
		private Chest GetChest(string name) {
			if (string.IsNullOrEmpty(name)) {
				return null;
			}
			return Drop<Chest>.Get(name + "_" + _tier) ?? Drop<Chest>.Get(name);
		}

		private long GetInt(string key) {
			string value;
			long result;
			return _playerData.TryGetValue(key, out value) && long.TryParse(value, out result) ? result : 0;
		}

		/// <summary>
		/// The "DailyChests" title data entry.
		/// </summary>
		private class Rules {
			public string FreeChest;
			public int FreeChests;
			public string StarChest;
			public int StarChestStars;
			public string VIPChest;
			public string CoinChest;
		}
		#endregion
	}
}
