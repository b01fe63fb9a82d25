// Stand-in for the title's server rules on the PlayFab service (its CloudScript): friends requests, tank
// upgrades, chests, engrams, daily chests, the tutorial grants and the tank store, applied plainly to the
// backend state with the numbers kept in title data (TitleData.json): "UpgradeCosts", "TierCosts", "Chests",
// "ChestDrops", "Engrams", "DailyChests", "TankStore", "TutorialTank", "TutorialChest", "scriptPassword".
// Tanks are the catalog items of class "Tank"; their custom data names their "Rarity" and "Tier".
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;

namespace PlayFab.Internal
{
	static class CloudScript
	{
		const int _chestSlots = 4;

		internal static ExecuteCloudScriptResult Execute (TitleState state, PlayerState player, string name, object parameter, bool fromClient)
		{
			var args = parameter == null ? new JObject () : JObject.FromObject (parameter);
			JObject result;
			switch (name)
			{
				case "SendFriendRequest": result = SendFriendRequest (state, player, (string)args ["FriendPlayFabId"], (bool?)args ["Force"] ?? false); break;
				case "AcceptFriendRequest": result = AcceptFriendRequest (state, player, (string)args ["FriendPlayFabId"]); break;
				case "DeclineFriendRequest": result = RemoveFriend (state, player, (string)args ["FriendPlayFabId"], "requestee"); break;
				case "RemoveFriend": result = RemoveFriend (state, player, (string)args ["FriendPlayFabId"], null); break;
				case "UpgradeTank": result = UpgradeTank (state, player, (string)args ["TankId"]); break;
				case "UnlockChest": result = UnlockChest (state, player, (int)args ["ChestIndex"]); break;
				case "OpenChest": result = OpenChest (state, player, (int)args ["ChestIndex"], (bool?)args ["UseGems"] ?? false); break;
				case "OpenEngrams": result = OpenEngrams (state, player, (bool?)args ["DoublePickups"] ?? false); break;
				case "OpenFreeChest": result = OpenDailyChest (state, player, "Free"); break;
				case "OpenStarChest": result = OpenDailyChest (state, player, "Star"); break;
				case "OpenVIPChest": result = OpenDailyChest (state, player, "VIP"); break;
				case "OpenCoinChest": result = OpenDailyChest (state, player, "Coin"); break;
				case "CheckCoinChestAvailable": result = new JObject { ["Available"] = TimeOf (player, "CoinChestTime") <= Backend.NowMS }; break;
				case "GiveTutorialChest": result = GiveTutorialChest (state, player); break;
				case "GrantTutorialTank": result = GrantTutorialTank (state, player); break;
				case "GetTankStore": result = new JObject { ["Store"] = TankStore (state, player) }; break;
				case "PurchaseFromTankStore": result = PurchaseFromTankStore (state, player, (int)args ["Index"]); break;
				case "GivePlayerStars": CheckPassword (state, args); result = GiveStars (player); break;
				case "GivePlayerChest": CheckPassword (state, args); result = GiveChest (state, player); break;
				case "GivePlayerEngram": CheckPassword (state, args); result = GiveEngram (state, player, "Engram"); break;
				case "GivePlayerBattleRoyaleReward": CheckPassword (state, args); result = GiveEngram (state, player, "BattleRoyaleEngram"); break;
				default: throw new PlayFabException (PlayFabErrorCode.CloudScriptNotFound, "No server rule named " + name);
			}
			return new ExecuteCloudScriptResult { FunctionName = name, FunctionResult = result };
		}

		static PlayFabException Refuse (string message) { return new PlayFabException (PlayFabErrorCode.CloudScriptError, message); }

		static void CheckPassword (TitleState state, JObject args)
		{
			string password;
			if (state.TitleData.TryGetValue ("scriptPassword", out password) && !string.IsNullOrEmpty (password) && password != (string)args ["Password"])
				throw Refuse ("Wrong script password");
		}

		#region Friends
		static List<string> Tags (PlayerState player, string friendId)
		{
			List<string> tags;
			return player.Friends.TryGetValue (friendId, out tags) ? tags : null;
		}

		/// <summary>Forced, or answering the other player's own request, it makes both friends at once.</summary>
		static JObject SendFriendRequest (TitleState state, PlayerState player, string friendId, bool force)
		{
			var friend = state.Player (friendId);
			if (friend == player)
				throw Refuse ("Cannot befriend yourself");
			var tags = Tags (player, friendId);
			if (force || (tags != null && tags.Contains ("requestee")))
				Confirm (player, friend);
			else if (tags == null)
			{
				player.Friends [friendId] = new List<string> { "requester" };
				friend.Friends [player.Id] = new List<string> { "requestee" };
			}
			return new JObject ();
		}

		static JObject AcceptFriendRequest (TitleState state, PlayerState player, string friendId)
		{
			var tags = Tags (player, friendId);
			if (tags == null || !tags.Contains ("requestee"))
				throw Refuse ("No friend request from " + friendId);
			Confirm (player, state.Player (friendId));
			return new JObject ();
		}

		static void Confirm (PlayerState player, PlayerState friend)
		{
			player.Friends [friend.Id] = new List<string> { "confirmed" };
			friend.Friends [player.Id] = new List<string> { "confirmed" };
		}

		static JObject RemoveFriend (TitleState state, PlayerState player, string friendId, string requiredTag)
		{
			var tags = Tags (player, friendId);
			if (tags == null || (requiredTag != null && !tags.Contains (requiredTag)))
				throw Refuse ("Not in the friends list: " + friendId);
			player.Friends.Remove (friendId);
			PlayerState friend;
			if (state.Players.TryGetValue (friendId, out friend))
				friend.Friends.Remove (player.Id);
			return new JObject ();
		}
		#endregion

		#region Items
		static IEnumerable<CatalogItem> Tanks { get { return Backend.title.Catalog.Where (i => i.ItemClass == "Tank"); } }
		static string Rarity (CatalogItem tank) { return tank.CustomData != null ? (string)tank.CustomData ["Rarity"] : null; }
		static int Tier (CatalogItem tank) { return tank.CustomData != null ? (int?)tank.CustomData ["Tier"] ?? 0 : 0; }

		/// <summary>Gives count of a catalog item: a bundle adds its currencies, a tank adds copies (uses) to the one
		/// instance of it, anything else is added once.</summary>
		internal static ItemInstance Grant (TitleState state, PlayerState player, string itemId, int count)
		{
			var item = Backend.title.Item (itemId);
			if (item.BundledVirtualCurrencies != null)
			{
				foreach (var currency in item.BundledVirtualCurrencies)
					player.AddCurrency (currency.Key, currency.Value * count);
				return new ItemInstance { ItemId = itemId, ItemClass = item.ItemClass };
			}
			var instance = player.Inventory.Find (i => i.ItemId == itemId);
			if (instance == null)
			{
				instance = new ItemInstance { ItemId = itemId, ItemInstanceId = state.NewId (), ItemClass = item.ItemClass, CustomData = new Dictionary<string, string> () };
				player.Inventory.Add (instance);
			}
			else if (item.ItemClass != "Tank")
				return instance;
			if (item.ItemClass == "Tank")
				instance.RemainingUses = (instance.RemainingUses ?? 0) + count;
			return instance;
		}

		static int Level (ItemInstance tank)
		{
			string level;
			return tank.CustomData != null && tank.CustomData.TryGetValue ("UpgradeLevel", out level) ? int.Parse (level) : 0;
		}

		static int Random (JToken range)
		{
			if (range == null)
				return 0;
			if (range.Type == JTokenType.Array)
				return Backend.random.Next ((int)range [0], (int)range [1] + 1);
			return (int)range;
		}

		/// <summary>The first tier whose XP threshold ("TierCosts") is above the player's XP.</summary>
		static int PlayerTier (TitleState state, PlayerState player)
		{
			var costs = state.TitleJson ("TierCosts") as JArray ?? new JArray ();
			int xp = int.Parse (player.GetData ("XP") ?? "0");
			for (int i = 0; i < costs.Count; i++)
			{
				if ((int)costs [i] > xp)
					return i;
			}
			return costs.Count;
		}

		/// <summary>
		/// Coins (scaled by tier + 1) and gems from their ranges, and for each rarity listed a random tank of that
		/// rarity and at most that tier, given that many times; all added to the player.
		/// </summary>
		static JObject Roll (TitleState state, PlayerState player, JObject rule, int tier, int multiplier)
		{
			int coins = Random (rule ["Coins"]) * (tier + 1) * multiplier;
			int gems = Random (rule ["Gems"]) * multiplier;
			var tanks = new JObject ();
			foreach (var rarity in (rule ["Tanks"] as JObject ?? new JObject ()).Properties ())
			{
				var pool = Tanks.Where (t => Rarity (t) == rarity.Name && Tier (t) <= tier).ToList ();
				if (pool.Count == 0)
					continue;
				var tankId = pool [Backend.random.Next (pool.Count)].ItemId;
				tanks [tankId] = ((int?)tanks [tankId] ?? 0) + (int)rarity.Value * multiplier;
			}
			player.AddCurrency ("CN", coins);
			player.AddCurrency ("GM", gems);
			foreach (var tank in tanks.Properties ())
				Grant (state, player, tank.Name, (int)tank.Value);
			return new JObject { ["Coins"] = coins, ["Gems"] = gems, ["Tanks"] = tanks };
		}
		#endregion

		#region Upgrades
		/// <summary>Spends the coins and spare copies listed in "UpgradeCosts" for the tank's rarity and level, and
		/// adds that entry's XP. As the client reads it, the count is the spare copies at level 0, and the tank itself
		/// plus its spare copies once upgraded.</summary>
		static JObject UpgradeTank (TitleState state, PlayerState player, string tankId)
		{
			var tank = Backend.title.Item (tankId);
			var instance = player.Inventory.Find (i => i.ItemId == tankId);
			if (instance == null)
				throw Refuse ("Tank not owned: " + tankId);
			int level = Level (instance);
			var costs = (state.TitleJson ("UpgradeCosts") as JObject ?? new JObject ()) [Rarity (tank) ?? ""] as JArray;
			if (costs == null || level >= costs.Count)
				throw Refuse ("No further upgrade for " + tankId);
			var cost = costs [level];
			int coins = (int)cost ["Coins"], tankCount = (int)cost ["TankCount"];
			int spare = (instance.RemainingUses ?? 0) - (level > 0 ? 1 : 0);
			if (spare < tankCount || player.Currency ("CN") < coins)
				throw Refuse ("Not enough copies or coins");
			player.AddCurrency ("CN", -coins);
			instance.RemainingUses = spare - tankCount + 1;
			instance.CustomData ["UpgradeLevel"] = (level + 1).ToString ();
			int xp = int.Parse (player.GetData ("XP") ?? "0") + ((int?)cost ["XP"] ?? 0);
			player.Data ["XP"] = xp.ToString ();
			return new JObject { ["TankId"] = tankId, ["UpgradeLevel"] = level + 1, ["TankCount"] = instance.RemainingUses, ["Coins"] = player.Currency ("CN"), ["XP"] = xp };
		}
		#endregion

		#region Chests
		static JArray Slots (PlayerState player)
		{
			var data = player.GetData ("ChestSlots");
			var slots = string.IsNullOrEmpty (data) ? new JArray () : (JArray)JObject.Parse (data) ["Slots"] ?? new JArray ();
			while (slots.Count < _chestSlots)
				slots.Add (JValue.CreateNull ());
			return slots;
		}

		static string SaveSlots (PlayerState player, JArray slots)
		{
			var json = new JObject { ["Slots"] = slots }.ToString (Newtonsoft.Json.Formatting.None);
			player.Data ["ChestSlots"] = json;
			return json;
		}

		static JObject ChestRule (TitleState state, string chest)
		{
			var rule = (state.TitleJson ("Chests") as JObject ?? new JObject ()) [chest ?? ""] as JObject;
			if (rule == null)
				throw Refuse ("Unknown chest " + chest);
			return rule;
		}

		/// <summary>A slot entry: the chest's name as the game looks it up ("Name_TierN" for tiered chests), its
		/// rule name, tier and the unlock time in ms (0 while locked).</summary>
		static JObject Slot (TitleState state, string chest, int tier, long openAtTime)
		{
			bool tiered = (bool?)ChestRule (state, chest) ["Tiered"] ?? true;
			return new JObject {
				["Chest"] = tiered ? chest + "_Tier" + tier : chest, ["Base"] = chest, ["Tier"] = tiered ? tier : 0, ["OpenAtTime"] = openAtTime
			};
		}

		static JObject Occupied (JArray slots, int index)
		{
			var slot = index >= 0 && index < slots.Count ? slots [index] as JObject : null;
			if (slot == null)
				throw Refuse ("No chest in slot " + index);
			return slot;
		}

		static long HoursMS (JObject rule) { return (long)(((double?)rule ["HoursToUnlock"] ?? 0) * 3600000); }

		/// <summary>Starts the unlock timer of a locked chest, one chest at a time.</summary>
		static JObject UnlockChest (TitleState state, PlayerState player, int index)
		{
			var slots = Slots (player);
			var slot = Occupied (slots, index);
			if ((long)slot ["OpenAtTime"] != 0)
				throw Refuse ("Chest already unlocking");
			if (slots.OfType<JObject> ().Any (s => (long)s ["OpenAtTime"] > Backend.NowMS))
				throw Refuse ("Another chest is unlocking");
			slot ["OpenAtTime"] = Backend.NowMS + HoursMS (ChestRule (state, (string)slot ["Base"]));
			return new JObject { ["ChestSlots"] = SaveSlots (player, slots) };
		}

		/// <summary>An unlocked chest opens free; otherwise with gems, one per started 10 minutes left (the full
		/// unlock time while locked).</summary>
		static JObject OpenChest (TitleState state, PlayerState player, int index, bool useGems)
		{
			var slots = Slots (player);
			var slot = Occupied (slots, index);
			var rule = ChestRule (state, (string)slot ["Base"]);
			long openAt = (long)slot ["OpenAtTime"], now = Backend.NowMS;
			if (openAt == 0 || openAt > now)
			{
				if (!useGems)
					throw Refuse ("Chest is locked");
				int gems = (int)Math.Ceiling ((openAt == 0 ? HoursMS (rule) : openAt - now) / 600000.0);
				if (player.Currency ("GM") < gems)
					throw Refuse ("Not enough gems");
				player.AddCurrency ("GM", -gems);
			}
			var contents = Roll (state, player, rule, (int)slot ["Tier"], 1);
			slots [index] = JValue.CreateNull ();
			return new JObject { ["ChestIndex"] = index, ["ChestSlots"] = SaveSlots (player, slots), ["Contents"] = contents, ["Gems"] = player.Currency ("GM") };
		}

		/// <summary>A chest drawn by weight from "ChestDrops", at the player's tier, locked in the first free slot.</summary>
		static JObject GiveChest (TitleState state, PlayerState player)
		{
			var slots = Slots (player);
			int index = slots.ToList ().FindIndex (s => s.Type == JTokenType.Null);
			var drops = (state.TitleJson ("ChestDrops") as JArray ?? new JArray ()).OfType<JObject> ().ToList ();
			if (index < 0 || drops.Count == 0)
				throw Refuse (index < 0 ? "Chest slots full" : "No chest drops");
			int pick = Backend.random.Next (drops.Sum (d => (int?)d ["Weight"] ?? 1));
			var drop = drops.First (d => (pick -= (int?)d ["Weight"] ?? 1) < 0);
			slots [index] = Slot (state, (string)drop ["Chest"], PlayerTier (state, player), 0);
			return new JObject { ["ChestIndex"] = index, ["ChestSlots"] = SaveSlots (player, slots) };
		}

		static int TutorialIndex (PlayerState player) { return int.Parse (player.GetData ("TutorialIndex") ?? "0"); }

		/// <summary>Ends the tutorial (index 2) with the unlocked "TutorialChest" in slot 0 of empty slots.</summary>
		static JObject GiveTutorialChest (TitleState state, PlayerState player)
		{
			var slots = Slots (player);
			if (TutorialIndex (player) >= 2 || slots.Any (s => s.Type != JTokenType.Null))
				throw Refuse ("Tutorial chest already given");
			slots [0] = Slot (state, (string)state.TitleJson ("TutorialChest"), 0, Backend.NowMS);
			player.Data ["TutorialIndex"] = "2";
			return new JObject { ["ChestSlots"] = SaveSlots (player, slots), ["TutorialIndex"] = 2 };
		}

		/// <summary>The first tutorial step (index 0 to 1) gives one "TutorialTank".</summary>
		static JObject GrantTutorialTank (TitleState state, PlayerState player)
		{
			if (TutorialIndex (player) != 0)
				throw Refuse ("Tutorial tank already granted");
			var tankId = (string)state.TitleJson ("TutorialTank");
			Grant (state, player, tankId, 1);
			player.Data ["TutorialIndex"] = "1";
			return new JObject { ["Tanks"] = new JObject { [tankId] = 1 }, ["TutorialIndex"] = 1 };
		}
		#endregion

		#region Engrams and stars
		static List<string> Pickups (PlayerState player)
		{
			var data = player.GetData ("UnopenedPickups");
			return string.IsNullOrEmpty (data) ? new List<string> () : JArray.Parse (data).ToObject<List<string>> ();
		}

		static JObject EngramRule (TitleState state) { return state.TitleJson ("Engrams") as JObject ?? new JObject (); }

		/// <summary>Adds the engram named in "Engrams" (kind "Engram" or "BattleRoyaleEngram"), at the player's tier,
		/// to the unopened pickups.</summary>
		static JObject GiveEngram (TitleState state, PlayerState player, string kind)
		{
			var engram = (string)EngramRule (state) [kind] ?? (string)EngramRule (state) ["Engram"];
			if (engram == null)
				throw Refuse ("No engram named in title data");
			var name = engram + "_Tier" + PlayerTier (state, player);
			var pickups = Pickups (player);
			pickups.Add (name);
			player.Data ["UnopenedPickups"] = JArray.FromObject (pickups).ToString (Newtonsoft.Json.Formatting.None);
			return new JObject { ["EngramName"] = name };
		}

		/// <summary>Opens every unopened engram by the "Engrams" rule at its own tier, twice the amounts when
		/// doubled.</summary>
		static JObject OpenEngrams (TitleState state, PlayerState player, bool doublePickups)
		{
			var pickups = Pickups (player);
			if (pickups.Count == 0)
				throw Refuse ("No engrams to open");
			var items = new JArray ();
			foreach (var name in pickups)
			{
				int tier;
				int.TryParse (name.Substring (name.LastIndexOf ("_Tier", StringComparison.Ordinal) + 5), out tier);
				items.Add (Roll (state, player, EngramRule (state), tier, doublePickups ? 2 : 1));
			}
			player.Data ["UnopenedPickups"] = "[]";
			return new JObject { ["Items"] = items };
		}

		/// <summary>One star per level reached in a match, kept for the star chest.</summary>
		static JObject GiveStars (PlayerState player)
		{
			int stars = int.Parse (player.GetData ("Stars") ?? "0") + 1;
			player.Data ["Stars"] = stars.ToString ();
			return new JObject { ["Stars"] = stars };
		}
		#endregion

		#region Daily chests
		static long TimeOf (PlayerState player, string key) { return long.Parse (player.GetData (key) ?? "0"); }

		/// <summary>
		/// "DailyChests" names each daily chest and its wait: Free (the first of "FreeChests" slots whose time has
		/// come, each waiting "FreeChestHours"), Star (needs "StarChestStars" stars, which it spends), VIP (members
		/// only, every "VIPChestHours") and Coin (every "CoinChestHours"). The result names the chest at the
		/// player's tier, its contents and the player data it changed.
		/// </summary>
		static JObject OpenDailyChest (TitleState state, PlayerState player, string kind)
		{
			var rule = state.TitleJson ("DailyChests") as JObject ?? new JObject ();
			long now = Backend.NowMS;
			var changed = new JObject ();
			switch (kind)
			{
				case "Free":
					var times = JArray.Parse (player.GetData ("FreeChests") ?? "[]");
					while (times.Count < ((int?)rule ["FreeChests"] ?? 1))
						times.Add (0L);
					var free = times.FirstOrDefault (t => (long)t <= now);
					if (free == null)
						throw Refuse ("No free chest available");
					times [times.IndexOf (free)] = now + (long)(((double?)rule ["FreeChestHours"] ?? 0) * 3600000);
					changed ["FreeChests"] = times.ToString (Newtonsoft.Json.Formatting.None);
					break;
				case "Star":
					int stars = int.Parse (player.GetData ("Stars") ?? "0"), required = (int?)rule ["StarChestStars"] ?? 0;
					if (stars < required)
						throw Refuse ("Not enough stars");
					changed ["Stars"] = (stars - required).ToString ();
					break;
				case "VIP":
				case "Coin":
					if (kind == "VIP" && !Backend.Profile (player).Memberships.Any ())
						throw Refuse ("VIP chest is for members");
					if (TimeOf (player, kind + "ChestTime") > now)
						throw Refuse (kind + " chest not available yet");
					changed [kind + "ChestTime"] = (now + (long)(((double?)rule [kind + "ChestHours"] ?? 0) * 3600000)).ToString ();
					break;
			}
			var chest = (string)rule [kind + "Chest"];
			int tier = PlayerTier (state, player);
			var contents = Roll (state, player, ChestRule (state, chest), tier, 1);
			foreach (var pair in changed.Properties ())
				player.Data [pair.Name] = (string)pair.Value;
			return new JObject { ["Chest"] = (string)Slot (state, chest, tier, 0) ["Chest"], ["Contents"] = contents, ["Data"] = changed };
		}
		#endregion

		#region Tank store
		/// <summary>
		/// The player's tank offers, drawn again once expired: "TankStore" gives the number of "Slots", the "Hours"
		/// they last and per rarity the "Currency" (CN or GM), "Cost" and "Count" of copies; the tanks are distinct
		/// and of at most the player's tier.
		/// </summary>
		static JObject TankStore (TitleState state, PlayerState player)
		{
			var data = player.GetData ("TankStore");
			var store = string.IsNullOrEmpty (data) ? null : JObject.Parse (data);
			if (store != null && (long)store ["Expiration"] > Backend.NowMS)
				return store;
			var rule = state.TitleJson ("TankStore") as JObject ?? new JObject ();
			var prices = rule ["Prices"] as JObject ?? new JObject ();
			int tier = PlayerTier (state, player);
			var pool = Tanks.Where (t => prices [Rarity (t) ?? ""] != null && Tier (t) <= tier).OrderBy (t => Backend.random.Next ()).Take ((int?)rule ["Slots"] ?? 0);
			var tanks = new JArray ();
			foreach (var tank in pool)
			{
				var price = prices [Rarity (tank)];
				tanks.Add (new JObject { ["TankId"] = tank.ItemId, ["Count"] = price ["Count"], ["Currency"] = price ["Currency"], ["Cost"] = price ["Cost"], ["Available"] = true });
			}
			store = new JObject { ["Expiration"] = Backend.NowMS + (long)(((double?)rule ["Hours"] ?? 24) * 3600000), ["Tanks"] = tanks };
			player.Data ["TankStore"] = store.ToString (Newtonsoft.Json.Formatting.None);
			return store;
		}

		static JObject PurchaseFromTankStore (TitleState state, PlayerState player, int index)
		{
			var store = TankStore (state, player);
			var tanks = (JArray)store ["Tanks"];
			var item = index >= 0 && index < tanks.Count ? (JObject)tanks [index] : null;
			if (item == null || !(bool)item ["Available"])
				throw Refuse ("Offer not available");
			string currency = (string)item ["Currency"];
			int cost = (int)item ["Cost"];
			if (player.Currency (currency) < cost)
				throw Refuse ("Not enough " + currency);
			player.AddCurrency (currency, -cost);
			Grant (state, player, (string)item ["TankId"], (int)item ["Count"]);
			item ["Available"] = false;
			player.Data ["TankStore"] = store.ToString (Newtonsoft.Json.Formatting.None);
			return new JObject {
				["Index"] = index, ["TankId"] = item ["TankId"], ["Count"] = item ["Count"],
				["Coins"] = player.Currency ("CN"), ["Gems"] = player.Currency ("GM"), ["Store"] = store
			};
		}
		#endregion
	}
}
