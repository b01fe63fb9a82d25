/*
 * Keeps the local player's tank progression, currencies, chests, engrams, store and subscription
 * state in static collections and routes every economy action through the backend client. Public
 * methods check local state first (enough coins or gems, chest state, valid index), raise a
 * "begin" or "attempted" event, then send a backend request; private On... callbacks apply the
 * result to the collections and raise success or failure events. SocialUser events re-read title
 * data, player data and inventory into the same collections. Real-money purchases go through a
 * Unity IAP listener that is built only after gem items, subscriptions and starter packs have all
 * loaded, and each receipt is validated by the backend before it is confirmed.
 */
using System.Collections.Generic;

using UnityEngine;

using BackendPlatform;
using BackendPlatform.Client;
using BackendPlatform.ClientModels;
using Analytics = UnityEngine.Analytics;

using Social;

using Game.TankComponents.Settings;
using Game.Drops;

namespace Game.TankComponents.Progression
{
	using Tank = Game.TankComponents.Settings.Tank;
	using TankSettings = Game.TankComponents.Settings.Tank;

	public class SocialUserTankUpgradeProgressCollection
	{

		/// <summary>
		/// Refreshes the tank store from Update on the frame after its expiry time passes, but only
		/// while the store still holds tank items.
		/// </summary>
		public class SceneListener : MonoBehaviour
		{
			protected void Update()
			{
				if(store.tankStoreItems.Count > 0 && store.tankStoreExpirationTime < System.DateTime.UtcNow)
				{
					store.RefreshTankStore();
				}
			}
		}

		/// <summary>
		/// Raised when an action is refused for too few coins, for example so a UI can offer more
		/// coins.
		/// </summary>
		public static System.Action onCoinPurchaseAttempted;
		/// <summary>
		/// Raised when an action is refused for too few gems, from chest skipping, coin store,
		/// starter or tank store purchases.
		/// </summary>
		public static System.Action onGemPurchaseAttempted;

		public static TankUpgradeProgressCollection progressionCollection {get; protected set;}
		public static UpgradeCostCollection upgradeCostCollection {get; protected set;}
		public static TierCostCollection tierCostCollection {get; protected set;}
		public static ChestInventory chestInventory {get; protected set;}
		public static DailyChests dailyChests {get; protected set;}
		public static EngramInventory engramInventory {get; protected set;}
		public static PlayerProgress playerProgress {get; protected set;}
		public static Store store {get; protected set;}
		public static Emojis.EmojiInventory emojis {get; protected set;}
		public static MatchmakingSettings matchmakingSettings {get; protected set;}

		/// <summary>
		/// True from UnlockChest sending its request until OnChestUnlocked runs, whether or not the
		/// unlock succeeded.
		/// </summary>
		public static bool requestingUnlockChest {get; protected set;}
		/// <summary>
		/// Set when an IAP purchase is started and cleared by ProcessPurchase or OnPurchaseFailed.
		/// </summary>
		public static bool makingPurchase {get; protected set;}

		/// <summary>
		/// Null until all three store catalogues have loaded; its storeController stays null until
		/// Unity IAP finishes initializing.
		/// </summary>
		private static IAPStore _iapStore;

		/// <summary>
		/// Runs once, before the first use of any static member, so every collection exists and is
		/// filled from the current SocialUser data before any public method can run.
		/// </summary>
		static SocialUserTankUpgradeProgressCollection()
		{
			SocialUser.localUser.onInventoryRefreshed += OnSocialUserInventoryRefreshed;
			SocialUser.localUser.onLogInSuccess += OnSocialUserLoginSuccess;
			SocialUser.localUser.onReset += OnSocialUserReset;

			progressionCollection = new TankUpgradeProgressCollection();
			upgradeCostCollection = new UpgradeCostCollection();
			tierCostCollection = new TierCostCollection();
			chestInventory = new ChestInventory();
			dailyChests = new DailyChests();
			engramInventory = new EngramInventory();
			playerProgress = new PlayerProgress();
			store = new Store();
			emojis = new Emojis.EmojiInventory();

			// Subscribed before InitializeVariables refreshes the store, so refresh events raised
			// during that refresh can still build the IAP store.
			store.onGemStoreItemsRefreshed += CreateIAPStore;
			store.onSubscriptionsRefreshed += CreateIAPStore;
			store.onStarterPacksRefreshed += CreateIAPStore;

			InitializeVariables();

			// The GameObject is kept across scene loads so the component added to it lives for the
			// whole session.
			var prefab = new GameObject("_socialUsertankUpgradeProgressCollectionSceneListener");
			prefab.AddComponent<SocialUserTankUpgradeProgressSceneListener>(); //Scene Listener
			Object.DontDestroyOnLoad(prefab);
		}

		/// <summary>
		/// Returns false at once, without a request, when coins fall short; true only means the
		/// request was sent, and the callback later gets whether the backend upgrade succeeded.
		/// </summary>
		public static bool UpgradeTank(TankUpgradeProgress progress, System.Action<bool> callback)
		{
			UpgradeCost cost = upgradeCostCollection[progress];
			if(progressionCollection.coins < cost.coins)
			{
				if(onCoinPurchaseAttempted != null) onCoinPurchaseAttempted();
				return false;
			}

			BackendClientAPI.UpgradeTank(progress.tank, (result) =>
			{
				if(result.error == false)
				{
					// The tier is read before and after applying the result, because the upgrade
					// can add tier XP; only a tier change logs Unlock_Tier and updates daily
					// chests.
					TankTier lastTier = tierCostCollection.GetCurrentTier(playerProgress.tierXP);

					progressionCollection.UpgradeTank(result);
					playerProgress.OnTankUpgrade(result);

					TankTier newTier = tierCostCollection.GetCurrentTier(playerProgress.tierXP);
					if(lastTier != newTier)
					{
						Analytics.Analytics.CustomEvent("Unlock_Tier", new System.Collections.Generic.Dictionary<string, object>
						{
							{ "Index", (int)newTier }
						});
						dailyChests.OnTierChanged(newTier);
					}
				}

				// Called on both success and failure, after the collections have been updated on
				// success.
				if(callback != null) callback(!result.error);
			});
			return true;
		}

		/// <summary>
		/// An unlocked chest opens for free; a locked or unlocking chest opens only with useGems
		/// and enough gems, otherwise the method returns without a request.
		/// </summary>
		public static void OpenChest(int index, bool useGems)
		{
			ChestInventoryChest chest = chestInventory.GetChest(index);
			if(chest.chest == null) return;
			if(chest.state != ChestInventoryChestState.Unlocked)
			{
				if(useGems)
				{
					int gemsToCompleteChest;
					if(chest.state == ChestInventoryChestState.Unlocking)
					{
						// One gem per started 10 minutes remaining: 25 minutes left gives 2.5,
						// rounded up to 3 gems.
						gemsToCompleteChest = Mathf.CeilToInt((float)chest.unlockTimeRemaining.TotalMinutes / 10f);
					}
					else
					{
						// A chest not yet unlocking costs its full unlock time: 3 hours is 180
						// minutes, so 18 gems.
						gemsToCompleteChest = Mathf.CeilToInt(chest.chest.hoursToUnlock * 60f / 10f);
					}

					if(progressionCollection.gems < gemsToCompleteChest)
					{
						if(onGemPurchaseAttempted != null) onGemPurchaseAttempted();
	                	return;
					}
				}
				else
				{
					return;
				}
			}

			if(chestInventory.onBeginOpenChest != null) chestInventory.onBeginOpenChest();

			BackendClientAPI.OpenChest(index, useGems, OnChestOpened);
		}

		/// <summary>
		/// Only a chest in the Locked state can start unlocking; empty slots and chests already
		/// unlocking or unlocked are ignored.
		/// </summary>
		public static void UnlockChest(int index)
		{
			ChestInventoryChest chest = chestInventory.GetChest(index);
			if(chest.chest == null || chest.state != ChestInventoryChestState.Locked) return;

			requestingUnlockChest = true;

			BackendClientAPI.UnlockChest(index, OnChestUnlocked);
		}

		/// <summary>
		/// No local availability check is made here; the backend result decides, and
		/// OnFreeChestOpened raises the failure event on error.
		/// </summary>
		public static void OpenFreeChest()
		{
			if(dailyChests.onBeginOpenChest != null) dailyChests.onBeginOpenChest();

			BackendClientAPI.OpenFreeChest(OnFreeChestOpened);
		}

		public static void OpenStarChest()
		{
			if(dailyChests.onBeginOpenChest != null) dailyChests.onBeginOpenChest();

			BackendPlatform.Client.BackendClientAPI.OpenStarChest(OnStarChestOpened);
		}

		public static void RefreshCoinChestAvailable()
		{
			if(SocialUser.localUser.loggedIn == false) return;
			BackendClientAPI.CheckCoinChestAvailable(OnCoinChestAvailableRefreshed);
		}

		/// <summary>
		/// Guarded by the flag that RefreshCoinChestAvailable sets from the backend, so that method
		/// must have run for this to send a request.
		/// </summary>
		public static void OpenCoinChest()
		{
			if(dailyChests.coinChestAvailable == false) return;

			if(dailyChests.onBeginOpenChest != null) dailyChests.onBeginOpenChest();

			BackendClientAPI.OpenCoinChest(OnCoinChestOpened);
		}

		public static void OpenVIPChest()
		{
			// The VIP chest is openable once its available time is now or in the past.
			if(dailyChests.vipChestAvailableTime > System.DateTime.UtcNow) return;

			if(dailyChests.onBeginOpenChest != null) dailyChests.onBeginOpenChest();

			BackendClientAPI.OpenVIPChest(OnVIPChestOpened);
		}

		/// <summary>
		/// Does nothing when there are no engrams; doublePickups is passed through to the backend
		/// unchanged.
		/// </summary>
		public static void OpenEngrams(bool doublePickups)
		{
			if(engramInventory.engrams == 0) return;

			if(engramInventory.onBeginOpenEngrams != null) engramInventory.onBeginOpenEngrams();

			BackendClientAPI.OpenEngrams(doublePickups, OnEngramsOpened);
		}

		/// <summary>
		/// Out-of-range indices are ignored; when the price can't be paid, only a gem shortfall
		/// raises onGemPurchaseAttempted, a coin shortfall returns silently.
		/// </summary>
		public static void PurchaseCoinStoreItem(int index)
		{
			if(index < 0 || index >= store.coinStoreItems.Count) return;

			StoreItemCurrency currency = store.coinStoreItems[index];

			if(currency.CanPurchase(progressionCollection.coins, progressionCollection.gems) == false)
			{
				if(currency.currencyType == StoreItemCurrencyType.Gems && onGemPurchaseAttempted != null)
				{
					onGemPurchaseAttempted();
				}
				return;
			}

			if(store.onBeginPurchaseStoreItemCurrency != null) store.onBeginPurchaseStoreItemCurrency();

			// The catalogue name is the item id and the currency is sent as the code CN for coins
			// or GM for gems, with the item's cost.
			BackendClientAPI.PurchaseItem(currency.currencySettings.name, "CoinStore", currency.currencyType == StoreItemCurrencyType.Coins ? "CN" : "GM", currency.cost, OnCoinStoreItemPurchased);
		}

		/// <summary>
		/// Gem packs are bought with real money via Unity IAP, so nothing happens until the IAP
		/// store has initialized; the purchase then completes in IAPStore.ProcessPurchase.
		/// </summary>
		public static void PurchaseGemStoreItem(int index)
		{
			if(index < 0 || index >= store.gemStoreItems.Count) return;
			if(_iapStore == null || _iapStore.storeController == null) return;

			makingPurchase = true;
			_iapStore.storeController.InitiatePurchase(store.gemStoreItems[index].currencySettings.name);
		}

		public static void PurchaseSubscription(int index)
		{
			if(index < 0 || index >= store.subscriptions.Count) return;
			if(_iapStore == null || _iapStore.storeController == null) return;

			makingPurchase = true;
			_iapStore.storeController.InitiatePurchase(store.subscriptions[index].subscriptionSettings.name);
		}

		/// <summary>
		/// Starter packs are grouped by tier, and the index selects within the list for the
		/// player's current tier; a pack already bought is skipped.
		/// </summary>
		public static void PurchaseStarterPack(int index)
		{
			if(index < 0) return;
			if(_iapStore == null || _iapStore.storeController == null) return;

			TankTier currentTier = tierCostCollection.GetCurrentTier(playerProgress.tierXP);

			System.Collections.Generic.List<StoreItemStarterPack> starterPacks;
			if(store.starterPacks.TryGetValue(currentTier, out starterPacks) == false) return;
			if(index >= starterPacks.Count) return;
			if(starterPacks[index].purchased) return;

			makingPurchase = true;
			_iapStore.storeController.InitiatePurchase(starterPacks[index].settings.name);
		}

		/// <summary>
		/// Unlike the coin store, a shortfall in either currency raises the matching attempted
		/// event.
		/// </summary>
		public static void PurchaseTankStoreItem(int index)
		{
			StoreItemTank item = store.tankStoreItems[index];
			if(item.CanPurchase(progressionCollection.coins, progressionCollection.gems) == false)
			{
				if(item.currencyType == StoreItemCurrencyType.Coins && onCoinPurchaseAttempted != null)
				{
					onCoinPurchaseAttempted();
				}
				if(item.currencyType == StoreItemCurrencyType.Gems && onGemPurchaseAttempted != null)
				{
					onGemPurchaseAttempted();
				}
				return;
			}

			if(store.onBeginPurchaseStoreItemTank != null) store.onBeginPurchaseStoreItemTank();

			BackendClientAPI.PurchaseFromTankStore(
				index,
				OnTankStoreItemPurchased
			);
		}

		[System.Diagnostics.Conditional("UNITY_IOS")]
		public static void RestorePurchases()
		{
		}

		/// <summary>
		/// On error the callback is never invoked; on success it receives the chest in slot 0 after
		/// the slots are reloaded from the result.
		/// </summary>
		public static void GiveTutorialChest(System.Action<Chest> callback)
		{
			BackendClientAPI.GiveTutorialChest((result) =>
			{
				if(result.error) return;

				chestInventory.RefreshChests(result.chestSlotsJson);
				playerProgress.OnTutorialChestGiven(result);

				if(callback != null) callback(chestInventory.GetChest(0).chest);
			});
		}

		/// <summary>
		/// The callback is invoked without a null check, so callers must pass one; on success the
		/// granted tanks are added and a usable tank is selected.
		/// </summary>
		public static void GrantTutorialTank(System.Action<bool> callback)
		{
			BackendClientAPI.GrantTutorialTank((result) =>
			{
				if(result.error)
				{
					callback(false);
					return;
				}

				progressionCollection.GiveTanks(result.tanks);
				playerProgress.OnTutorialTankGranted(result);

				SelectDefaultTank();

				// Logs tier index 0, since the tutorial tank is the player's first tier unlock.
				Analytics.Analytics.CustomEvent("Unlock_Tier", new System.Collections.Generic.Dictionary<string, object>
				{
					{ "Index", 0 }
				});

				callback(true);
			});
		}

		/// <summary>
		/// Analytics is logged only for chests that have an analytics name, as that name plus
		/// _Dropped.
		/// </summary>
		public static void OnChestDropped(Chest chest, TankTier tier, int slotIndex, bool locked)
		{
			chestInventory.OnChestDropped(chest, tier, slotIndex, locked);
			if(string.IsNullOrEmpty(chest.analyticsName) == false) Analytics.Analytics.CustomEvent(chest.analyticsName + "_Dropped");
		}

		public static void OnStarGiven(int newStars)
		{
			dailyChests.SetStars(newStars);
		}

		/// <summary>
		/// Order matters: costs come from title data before any tier lookup, and player progress is
		/// refreshed before GetCurrentTier reads its tier XP for daily chests.
		/// </summary>
		private static void InitializeVariables()
		{
			upgradeCostCollection.UpdateCosts(SocialUser.localUser.titleData);
			tierCostCollection.UpdateCosts(SocialUser.localUser.titleData);
			progressionCollection.RefreshProgress(SocialUser.localUser.inventoryItems, SocialUser.localUser.currencies);
			chestInventory.RefreshChests(SocialUser.localUser.playerData);
			engramInventory.RefreshEngrams(SocialUser.localUser.playerData);
			playerProgress.RefreshProgress(SocialUser.localUser.playerData, SocialUser.localUser.memberships);
			emojis.RefreshInventory(SocialUser.localUser.inventoryItems);
			store.RefreshCurrencyStores();
			store.RefreshTankStore();

			TankTier currentTier = tierCostCollection.GetCurrentTier(playerProgress.tierXP);
			dailyChests.Refresh(SocialUser.localUser.titleData, SocialUser.localUser.playerData, currentTier);
		}

		/// <summary>
		/// Unlike InitializeVariables, inventory-based data (tanks, currencies, emojis) is left to
		/// OnSocialUserInventoryRefreshed; available upgrades are recomputed here because the costs
		/// just changed.
		/// </summary>
		private static void OnSocialUserLoginSuccess()
		{
			upgradeCostCollection.UpdateCosts(SocialUser.localUser.titleData);
			tierCostCollection.UpdateCosts(SocialUser.localUser.titleData);
			chestInventory.RefreshChests(SocialUser.localUser.playerData);
			engramInventory.RefreshEngrams(SocialUser.localUser.playerData);
			playerProgress.RefreshProgress(SocialUser.localUser.playerData, SocialUser.localUser.memberships);
			progressionCollection.RefreshAvailableUpgrades();

			TankTier currentTier = tierCostCollection.GetCurrentTier(playerProgress.tierXP);
			dailyChests.Refresh(SocialUser.localUser.titleData, SocialUser.localUser.playerData, currentTier);

			// When the MatchmakingSettings key is absent or does not parse, the previous
			// matchmakingSettings is kept, which is null before the first successful load.
			string matchmakingSettingsJson;
			if(SocialUser.localUser.titleData.TryGetValue("MatchmakingSettings", out matchmakingSettingsJson))
			{
				var map = BackendClientAPI.DeserializeObject<System.Collections.Generic.Dictionary<string, int>>(matchmakingSettingsJson);
				if(map != null)
				{
					matchmakingSettings = new MatchmakingSettings();
					// TryGetValue writes 0 to the field when a key is missing, so a partial JSON
					// leaves those settings at 0.
					map.TryGetValue("MaxPlayersPerServer", out matchmakingSettings.maxPlayersPerServer);
					map.TryGetValue("MinPreferredPlayersPerServer", out matchmakingSettings.minPreferredPlayersPerServer);
					map.TryGetValue("MaxPreferredPlayersPerServer", out matchmakingSettings.maxPreferredPlayersPerServer);
					map.TryGetValue("AvailablePlayersPaddingPerServer", out matchmakingSettings.availablePlayersPaddingPerServer);
					map.TryGetValue("MaxAttemptedMatches", out matchmakingSettings.maxAttemptedMatches);
					map.TryGetValue("MaxJoinAttempts", out matchmakingSettings.maxJoinAttempts);
				}
			}

			store.RefreshCurrencyStores();
			store.RefreshTankStore();

			// Subscriptions can only be checked once the IAP store exists; otherwise
			// IAPStore.OnInitialized does it.
			if(_iapStore != null)
			{
				UpdateSubscriptions();
			}
		}
	
		private static void OnSocialUserReset()
		{
			InitializeVariables();
		}

		/// <summary>
		/// A default tank is reselected because the refreshed inventory may no longer allow the
		/// selected tank.
		/// </summary>
		private static void OnSocialUserInventoryRefreshed()
		{
			progressionCollection.RefreshProgress(SocialUser.localUser.inventoryItems, SocialUser.localUser.currencies);
			emojis.RefreshInventory(SocialUser.localUser.inventoryItems);
			store.OnInventoryRefreshed(SocialUser.localUser.inventoryItems);
			SelectDefaultTank();
		}

		private static void OnSocialUserMembershipsRefreshed(bool success)
		{
		}

		private static void OnChestOpened(OpenChestResult result)
		{
			if(result.error == false)
			{
				progressionCollection.OpenChest(result.contents);
				progressionCollection.UpdateGems(result.gems);
			}
			else
			{
				if(chestInventory.onOpenChestFailed != null)
				{
					chestInventory.onOpenChestFailed();
				}
			}

			// The chest is read before chestInventory.OnChestOpened updates the slot, so the
			// analytics event names the chest that was in it.
			Chest chest = chestInventory.GetChest(result.chestIndex).chest;

			// The inventory update runs on failure too, after onOpenChestFailed, with the same
			// result.
			chestInventory.OnChestOpened(result);

			SelectDefaultTank();

			if(chest != null && string.IsNullOrEmpty(chest.analyticsName) == false)
			{
				Analytics.Analytics.CustomEvent(chest.analyticsName + "_Opened");
			}
		}

		private static void OnChestUnlocked(UnlockChestResult result)
		{
			requestingUnlockChest = false;
			chestInventory.OnChestUnlocked(result);
		}

		private static void OnFreeChestOpened(OpenFreeChestResult result)
		{
			if(result.error)
			{
				if(dailyChests.onOpenChestFailed != null) dailyChests.onOpenChestFailed();
				return;
			}

			// The current tier is passed so daily chests can use it when updating after the free
			// chest.
			TankTier tier = tierCostCollection.GetCurrentTier(playerProgress.tierXP);
			progressionCollection.OpenChest(result.contents);

			dailyChests.OnFreeChestOpened(result, tier);
		}

		private static void OnStarChestOpened(OpenStarChestResult result)
		{
			if(result.error)
			{
				if(dailyChests.onOpenChestFailed != null) dailyChests.onOpenChestFailed();
				return;
			}

			TankTier tier = tierCostCollection.GetCurrentTier(playerProgress.tierXP);
			progressionCollection.OpenChest(result.contents);

			dailyChests.OnStarChestOpened(result, tier);
		}

		private static void OnVIPChestOpened(OpenVIPChestResult result)
		{
			if(result.error)
			{
				if(dailyChests.onOpenChestFailed != null)
				{
					dailyChests.onOpenChestFailed();
				}
				return;
			}

			progressionCollection.OpenChest(result.contents);

			dailyChests.OnVIPChestOpened(result);
		}

		private static void OnCoinChestAvailableRefreshed(bool available)
		{
			dailyChests.RefreshCoinChestAvailable(available);
		}

		private static void OnCoinChestOpened(OpenCoinChestResult result)
		{
			if(result.error)
			{
				if(dailyChests.onOpenChestFailed != null)
				{
					dailyChests.onOpenChestFailed();
				}
				return;
			}

			progressionCollection.OpenChest(result.contents);

			dailyChests.OnCoinChestOpened(result);
		}

		private static void OnEngramsOpened(OpenEngramsResult result)
		{
			if(result.error)
			{
				if(engramInventory.onOpenEngramsFailed != null)
				{
					engramInventory.onOpenEngramsFailed();
				}
				return;
			}

			progressionCollection.OpenEngrams(result);
			
			engramInventory.OnEngramsOpened(result);
		}

		/// <summary>
		/// Called by each of the three store refresh events; it builds the IAP store once, on
		/// whichever event arrives when all three catalogues are loaded, and ignores later calls.
		/// </summary>
		private static void CreateIAPStore()
		{
			if(_iapStore != null) return;
			if(store.gemStoreItemsLoaded == false) return;
			if(store.subscriptionsLoaded == false) return;
			if(store.starterPacksLoaded == false) return;
			_iapStore = new IAPStore();
		}

		private static void OnCoinStoreItemPurchased(PurchaseItemResult result)
		{
			if(result.error)
			{
				if(store.onPurchaseStoreItemCurrencyFailed != null) store.onPurchaseStoreItemCurrencyFailed();
				return;
			}

			// Balances are re-read from the backend rather than adjusted locally, then the
			// purchased currency item is looked up by its id.
			SocialUser.localUser.RefreshInventory();
			if(store.onPurchaseStoreItemCurrency != null) store.onPurchaseStoreItemCurrency(store.organizedCurrencies[result.itemId]);
		}

		private static void OnTankStoreItemPurchased(PurchaseFromTankStoreResult result)
		{
			if(result.error)
			{
				if(store.onPurchaseStoreItemTankFailed != null) store.onPurchaseStoreItemTankFailed();
				return;
			}

			// Taken before store.OnTankStoreItemPurchased changes the tank store, so the success
			// event reports the item that was bought.
			StoreItemTank tank = store.tankStoreItems[result.tankStoreItemIndex];

			progressionCollection.PurchaseTankStoreItem(result);
			store.OnTankStoreItemPurchased(result);

			if(store.onTankStoreItemsRefreshed != null) store.onTankStoreItemsRefreshed();
			if(store.onPurchaseStoreItemTank != null) store.onPurchaseStoreItemTank(tank);
		}

		/// <summary>
		/// Receives backend validation of IAP receipts, both from ProcessPurchase and from
		/// UpdateSubscriptions; only a confirmed purchase is finished with Unity IAP.
		/// </summary>
		private static void OnPurchaseValidated(ValidatePurchaseResult result)
		{
			if(result.error)
			{
				Debug.Log("Validation Error: " + result.purchasedProduct.definition.id);

				// A failed validation is confirmed only when the backend reports it as already
				// purchased; any other failure leaves the purchase pending with Unity IAP.
				if(result.alreadyPurchased) _iapStore.storeController.ConfirmPendingPurchase(result.purchasedProduct);

				// Consumable failures are routed by id: a known currency id raises the currency
				// failure, any other id is treated as a starter pack.
				if(result.purchasedProduct.definition.type == UnityEngine.Purchasing.ProductType.Consumable)
				{
					if(store.organizedCurrencies.ContainsKey(result.purchasedProduct.definition.id))
					{
						if(store.onPurchaseStoreItemCurrencyFailed != null) store.onPurchaseStoreItemCurrencyFailed();
					}
					else
					{
						if(store.onPurchaseStoreItemStarterPackFailed != null) store.onPurchaseStoreItemStarterPackFailed();
					}
				}

				return;
			}

			Debug.Log("Purchase Validated: " + result.purchasedProduct.definition.id);

			_iapStore.storeController.ConfirmPendingPurchase(result.purchasedProduct);

			if(result.purchasedProduct.definition.type == UnityEngine.Purchasing.ProductType.Consumable)
			{
				// Consumables are credited on the backend, so the inventory refresh brings in the
				// new gems or pack contents.
				SocialUser.localUser.RefreshInventory();

				StoreItemCurrency currency;
				if(store.organizedCurrencies.TryGetValue(result.purchasedProduct.definition.id, out currency))
				{
					if(store.onPurchaseStoreItemCurrency != null) store.onPurchaseStoreItemCurrency(currency);
				}
				else
				{
					StoreItemStarterPack starterPack;
					if(store.onPurchaseStoreItemStarterPack != null && store.organizedStarterPacks.TryGetValue(result.purchasedProduct.definition.id, out starterPack)) store.onPurchaseStoreItemStarterPack(starterPack);
				}
			}

			// A subscription grants VIP only when the player isn't already VIP and the receipt
			// shows an active subscription; each missing piece returns after logging.
			if(result.purchasedProduct.definition.type == UnityEngine.Purchasing.ProductType.Subscription)
			{
				if(playerProgress.vip == false)
				{
					if(string.IsNullOrEmpty(result.purchasedProduct.receipt))
					{
						Debug.Log("No receipt for product: " + result.purchasedProduct.definition.id);
						return;
					}

					if(CheckIfProductIsAvailableForSubscriptionManager(result.purchasedProduct.receipt) == false)
					{
						Debug.Log("Product not available for subscription manager: " + result.purchasedProduct.definition.id);
						return;
					}

					// The second argument is null, so no intro-price data is passed to the
					// SubscriptionManager.
					UnityEngine.Purchasing.SubscriptionManager subscriptionManager = new UnityEngine.Purchasing.SubscriptionManager(result.purchasedProduct, null);
					UnityEngine.Purchasing.SubscriptionInfo subscriptionInfo = subscriptionManager.getSubscriptionInfo();

					if(subscriptionInfo == null)
					{
						Debug.Log("No info for product: " + result.purchasedProduct.definition.id);
						return;
					}

					if(subscriptionInfo.isSubscribed() == UnityEngine.Purchasing.Result.True)
					{
						playerProgress.OnVIPPurchased();
					}
				}
			}
		}

		/// <summary>
		/// Called at login and when Unity IAP initializes; every subscription whose receipt shows
		/// it active is sent to the backend, and VIP is granted in OnPurchaseValidated.
		/// </summary>
		private static void UpdateSubscriptions()
		{
			if(playerProgress.vip) return; //Already a vip, no need to check subscriptions

			Debug.Log("Updating Subscriptions");

			for(int i = 0; i < store.subscriptions.Count; i++)
			{
				if(store.subscriptions[i].product == null) continue;
				if(string.IsNullOrEmpty(store.subscriptions[i].product.receipt)) continue;
				if(CheckIfProductIsAvailableForSubscriptionManager(store.subscriptions[i].product.receipt) == false)
				{
					continue;
				}

				UnityEngine.Purchasing.SubscriptionManager subscriptionManager = new UnityEngine.Purchasing.SubscriptionManager(store.subscriptions[i].product, null);
				UnityEngine.Purchasing.SubscriptionInfo subscriptionInfo = subscriptionManager.getSubscriptionInfo();

				if(subscriptionInfo == null )
				{
					continue;
				}

	            Debug.Log("product id is: " + subscriptionInfo.getProductId());
	            Debug.Log("purchase date is: " + subscriptionInfo.getPurchaseDate());
	            Debug.Log("subscription next billing date is: " + subscriptionInfo.getExpireDate());
	            Debug.Log("is subscribed? " + subscriptionInfo.isSubscribed().ToString());
	            Debug.Log("is expired? " + subscriptionInfo.isExpired().ToString());
	            Debug.Log("is cancelled? " + subscriptionInfo.isCancelled());
	            Debug.Log("product is in free trial peroid? " + subscriptionInfo.isFreeTrial());
	            Debug.Log("product is auto renewing? " + subscriptionInfo.isAutoRenewing());
	            Debug.Log("subscription remaining valid time until next billing date is: " + subscriptionInfo.getRemainingTime());
	            Debug.Log("is this product in introductory price period? " + subscriptionInfo.isIntroductoryPricePeriod());
	            Debug.Log("the product introductory localized price is: " + subscriptionInfo.getIntroductoryPrice());
	            Debug.Log("the product introductory price period is: " + subscriptionInfo.getIntroductoryPricePeriod());
	            Debug.Log("the number of product introductory price period cycles is: " + subscriptionInfo.getIntroductoryPricePeriodCycles());

				if(subscriptionInfo.isSubscribed() == UnityEngine.Purchasing.Result.True)
				{
					Debug.Log("Validating Receipt: " + store.subscriptions[i].product.definition.id);
					BackendClientAPI.ValidatePurchase(store.subscriptions[i].product, store.subscriptions[i].product.receipt, OnPurchaseValidated);
				}
			}
		}

		/// <summary>
		/// Keeps the selected tank if the player can still use it; otherwise picks the first usable
		/// tank in Tank.tanks order, and leaves the selection unchanged if none is usable.
		/// </summary>
		private static void SelectDefaultTank()
		{
			if(Tank.selectedSettings != null && progressionCollection[Tank.selectedSettings].CanUse(playerProgress.vip)) return;

			TankSettings tank;

			for(int i = 0; i < Tank.tanks.Length; i++)
			{
				tank = Tank.tanks[i];
				if(progressionCollection[tank].CanUse(playerProgress.vip))
				{
					Tank.selectedSettings = Tank.tanks[i];
					return;
				}
			}
		}

		/// <summary>
		/// Checks that a Unity IAP receipt has what SubscriptionManager needs: Store and Payload
		/// fields, and for Google Play a nested json whose developerPayload holds is_free_trial and
		/// has_introductory_price_trial.
		/// </summary>
		private static bool CheckIfProductIsAvailableForSubscriptionManager(string receipt)
		{
			var receipt_wrapper = (Dictionary<string, object>)UnityEngine.Purchasing.MiniJson.JsonDecode(receipt);
			if(receipt_wrapper.ContainsKey("Store") == false || receipt_wrapper.ContainsKey("Payload") == false)
			{
				Debug.Log("The product receipt does not contain enough information");
				return false;
			}

			string store = (string)receipt_wrapper["Store"];
			string payload = (string)receipt_wrapper["Payload"];

			// Receipts from Apple, Amazon and Mac stores are accepted with any payload; every
			// other store name returns false.
			if(payload != null)
			{
				switch (store)
				{
					case "GooglePlay":
						var payload_wrapper = (Dictionary<string, object>)UnityEngine.Purchasing.MiniJson.JsonDecode(payload);
						if (!payload_wrapper.ContainsKey("json"))
						{
							Debug.Log("The product receipt does not contain enough information, the 'json' field is missing");
							return false;
						}

						var original_json_payload_wrapper = (Dictionary<string, object>)UnityEngine.Purchasing.MiniJson.JsonDecode((string)payload_wrapper["json"]);
						if (original_json_payload_wrapper == null || !original_json_payload_wrapper.ContainsKey("developerPayload"))
						{
							Debug.Log("The product receipt does not contain enough information, the 'developerPayload' field is missing");
							return false;
						}

						var developerPayloadJSON = (Dictionary<string, object>)UnityEngine.Purchasing.MiniJson.JsonDecode((string)original_json_payload_wrapper["developerPayload"]);
						if (developerPayloadJSON == null || !developerPayloadJSON.ContainsKey("is_free_trial") || !developerPayloadJSON.ContainsKey("has_introductory_price_trial"))
						{
							Debug.Log("The product receipt does not contain enough information, the product is not purchased using 1.19 or later");
							return false;
						}

						return true;
					case "AppleAppStore":
					case "AmazonApps":
					case "MacAppStore":
						return true;
					default:
						return false;
				}
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Registers every gem pack and starter pack as a consumable and every subscription as a
		/// subscription, using the settings names as product ids, the same ids passed to
		/// InitiatePurchase.
		/// </summary>
		private class IAPStore : UnityEngine.Purchasing.IStoreListener
		{
			public UnityEngine.Purchasing.IStoreController storeController;
			public UnityEngine.Purchasing.IExtensionProvider extensionProvider;

			public IAPStore()
			{
				UnityEngine.Purchasing.ConfigurationBuilder builder = UnityEngine.Purchasing.ConfigurationBuilder.Instance(UnityEngine.Purchasing.StandardPurchasingModule.Instance());

				for(int i = 0; i < store.gemStoreItems.Count; i++)
				{
					builder.AddProduct(store.gemStoreItems[i].currencySettings.name, UnityEngine.Purchasing.ProductType.Consumable);
				}

				for(int i = 0; i < store.subscriptions.Count; i++)
				{
					builder.AddProduct(store.subscriptions[i].subscriptionSettings.name, UnityEngine.Purchasing.ProductType.Subscription);
				}

				foreach(var item in store.starterPacks)
				{
					for(int i = 0; i < item.Value.Count; i++)
					{
						builder.AddProduct(item.Value[i].settings.name, UnityEngine.Purchasing.ProductType.Consumable);
					}
				}

				// Initialization is asynchronous: Unity IAP calls OnInitialized or
				// OnInitializeFailed later, and purchases stay blocked until storeController is
				// set.
				UnityEngine.Purchasing.UnityPurchasing.Initialize(this, builder);
			}

			public void OnInitialized(UnityEngine.Purchasing.IStoreController controller, UnityEngine.Purchasing.IExtensionProvider provider)
			{
				storeController = controller;
				extensionProvider = provider;

				//Report the things on sale
				store.OnStoreLoaded(storeController.products.all);

				//See if the player has any subscription and update
				SocialUserTankUpgradeProgressCollection.UpdateSubscriptions();
			}

			public void OnInitializeFailed(UnityEngine.Purchasing.InitializationFailureReason reason)
			{

			}

			/// <summary>
			/// Returns Pending so the purchase is finished only when OnPurchaseValidated calls
			/// ConfirmPendingPurchase after backend validation.
			/// </summary>
			public UnityEngine.Purchasing.PurchaseProcessingResult ProcessPurchase(UnityEngine.Purchasing.PurchaseEventArgs args)
			{
				Debug.Log("Processing Purchase: " + args.purchasedProduct.definition.id);

				if(args.purchasedProduct.definition.type == UnityEngine.Purchasing.ProductType.Consumable)
				{
					if(store.organizedCurrencies.ContainsKey(args.purchasedProduct.definition.id))
					{
						if(SocialUserTankUpgradeProgressCollection.store.onBeginPurchaseStoreItemCurrency != null) SocialUserTankUpgradeProgressCollection.store.onBeginPurchaseStoreItemCurrency();
					}
					else
					{
						if(SocialUserTankUpgradeProgressCollection.store.onBeginPurchaseStoreItemStarterPack != null) SocialUserTankUpgradeProgressCollection.store.onBeginPurchaseStoreItemStarterPack();
					}
				}

				BackendClientAPI.ValidatePurchase(args, OnPurchaseValidated);

				// Cleared as soon as validation is requested, not when it completes.
				SocialUserTankUpgradeProgressCollection.makingPurchase = false;
				return UnityEngine.Purchasing.PurchaseProcessingResult.Pending;
			}

			public void OnPurchaseFailed(UnityEngine.Purchasing.Product product, UnityEngine.Purchasing.PurchaseFailureReason reason)
			{
				SocialUserTankUpgradeProgressCollection.makingPurchase = false;
			}
		}
		
	}
}
