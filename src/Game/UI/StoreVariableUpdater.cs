/*
 * Publishes the store's tank offers, gem and coin packages, and subscriptions into the
 * StoreVariables collection, and turns UI selections into purchases. Initialize runs once after
 * the first scene load; it subscribes a refresh method to each store refresh event and listens on
 * four purchasing-index variables. Each refresh rebuilds one UI list, using an initializer that
 * copies item fields into a CustomObject. A purchase starts when the UI writes a non-negative
 * index; the handler passes that index to SocialUserTankUpgradeProgressCollection and resets the
 * variable to -1.
 */
using Game.TankComponents.Progression;

using UnityEngine;

using UIDesigner;

namespace Game.UI
{
	public class StoreVariableUpdater
	{
		const string _storeVariablesName = "StoreVariables";

		const string _tanksVariable = "tanks";
		const string _gemPackagesVariable = "gemPackages";
		const string _coinPackagesVariable = "coinPackages";
		const string _subscriptionsVariable = "subscriptions";

		const string _purchasingTankIndexVariable = "purchasingTankIndex";
		const string _purchasingGemPackageIndexVariable = "purchasingGemPackageIndex";
		const string _purchasingCoinPackageIndexVariable = "purchasingCoinPackageIndex";
		const string _purchasingSubscriptionIndexVariable = "purchasingSubscriptionIndex";

		const string _countVariable = "count";
		const string _iconVariable = "icon";
		const string _nameVariable = "name";
		const string _purchasedVariable = "purchased";
		const string _costVariable = "cost";
		const string _coinsVariable = "coins";
		const string _rarityVariable = "rarity";
		const string _ownedTanksVariable = "ownedTanks";
		const string _requiredTanksVariable = "requiredTanks";
		const string _priceVariable = "price";

		static GlobalVariableCollection _storeVariables;

		static IntVariable _purchasingTankIndex;
		static IntVariable _purchasingGemPackageIndex;
		static IntVariable _purchasingCoinPackageIndex;
		static IntVariable _purchasingSubscriptionIndex;

		[RuntimeInitializeOnLoadMethod (RuntimeInitializeLoadType.AfterSceneLoad)] static void Initialize ()
		{
			// Runs the setup only once; later calls find the collection already set, so events are
			// not subscribed twice.
			if (_storeVariables == null) {
				_storeVariables = GlobalVariableCollection.variableCollections[_storeVariablesName];

				SocialUserTankUpgradeProgressCollection.store.onTankStoreItemsRefreshed += RefreshTanks;
				// Tank entries also show owned and required counts taken from upgrade progress, so
				// a progression refresh rebuilds them too.
				SocialUserTankUpgradeProgressCollection.progressionCollection.onRefreshed += RefreshTanks;

				SocialUserTankUpgradeProgressCollection.store.onCoinStoreItemsRefreshed += RefreshCoinPackages;
				SocialUserTankUpgradeProgressCollection.store.onGemStoreItemsRefreshed += RefreshGemPackages;

				SocialUserTankUpgradeProgressCollection.store.onSubscriptionsRefreshed += RefreshSubscriptions;

				SocialUserTankUpgradeProgressCollection.store.onStarterPacksRefreshed += RefreshStarterPacks;

				_purchasingTankIndex = _storeVariables.intVariables[_purchasingTankIndexVariable];
				_purchasingGemPackageIndex = _storeVariables.intVariables[_purchasingGemPackageIndexVariable];
				_purchasingCoinPackageIndex = _storeVariables.intVariables[_purchasingCoinPackageIndexVariable];
				_purchasingSubscriptionIndex = _storeVariables.intVariables[_purchasingSubscriptionIndexVariable];

				_purchasingTankIndex.AddValueChangeListener(OnPurchasingTankIndexChanged, true);
				_purchasingGemPackageIndex.AddValueChangeListener(OnPurchasingGemPackageIndexChanged, true);
				_purchasingCoinPackageIndex.AddValueChangeListener(OnPurchasingCoinPackageIndexChanged, true);
				_purchasingSubscriptionIndex.AddValueChangeListener(OnPurchasingSubscriptionIndexChanged, true);
			}
		}

		static void RefreshTanks ()
		{
			_storeVariables.UpdateList (_tanksVariable, SocialUserTankUpgradeProgressCollection.store.tankStoreItems, InitializeTank);
		}

		static void RefreshGemPackages ()
		{
			_storeVariables.UpdateList (_gemPackagesVariable, SocialUserTankUpgradeProgressCollection.store.gemStoreItems, InitializeCurrencyPackage);
		}

		static void RefreshCoinPackages ()
		{
			_storeVariables.UpdateList (_coinPackagesVariable, SocialUserTankUpgradeProgressCollection.store.coinStoreItems, InitializeCurrencyPackage);
		}

		static void RefreshSubscriptions ()
		{
			_storeVariables.UpdateList (_subscriptionsVariable, SocialUserTankUpgradeProgressCollection.store.subscriptions, InitializeSubscription);
		}

		static void RefreshStarterPacks ()
		{
		}

		static void OnPurchasingTankIndexChanged ()
		{
			// A value of -1 marks no pending purchase; the reset below re-enters this handler,
			// which then returns here.
			if (_purchasingTankIndex.value < 0) {
				return;
			}

			// The UI-written index is passed through unchanged to the purchase call.
			SocialUserTankUpgradeProgressCollection.PurchaseTankStoreItem (_purchasingTankIndex.value);

			_purchasingTankIndex.SetValue (-1);
		}

		/// <summary>
		/// Follows the same request-and-reset pattern as the tank handler, here for gem packages;
		/// the coin and subscription handlers below follow it too.
		/// </summary>
		static void OnPurchasingGemPackageIndexChanged ()
		{
			if (_purchasingGemPackageIndex.value < 0) {
				return;
			}

			SocialUserTankUpgradeProgressCollection.PurchaseGemStoreItem (_purchasingGemPackageIndex.value);

			_purchasingGemPackageIndex.SetValue (-1);
		}

		static void OnPurchasingCoinPackageIndexChanged ()
		{
			if (_purchasingCoinPackageIndex.value < 0) {
				return;
			}

			SocialUserTankUpgradeProgressCollection.PurchaseCoinStoreItem (_purchasingCoinPackageIndex.value);

			_purchasingCoinPackageIndex.SetValue (-1);
		}

		static void OnPurchasingSubscriptionIndexChanged ()
		{
			if (_purchasingSubscriptionIndex.value < 0) {
				return;
			}

			SocialUserTankUpgradeProgressCollection.PurchaseSubscription (_purchasingSubscriptionIndex.value);

			_purchasingSubscriptionIndex.SetValue (-1);
		}

		static void InitializeTank (StoreItemTank tank, CustomObject customObject)
		{
			// Looks up the player's progress for this tank, then the upgrade cost for that
			// progress; the cost can be null.
			var progress = SocialUserTankUpgradeProgressCollection.progressionCollection[tank.tank];

			var cost = SocialUserTankUpgradeProgressCollection.upgradeCostCollection[progress];

			customObject.Set (_countVariable, tank.count);
			customObject.Set (_iconVariable, tank.tank.tankImage);
			customObject.Set (_nameVariable, tank.tank.displayName);
			// purchased is true once the offer is no longer available.
			customObject.Set (_purchasedVariable, !tank.available);
			customObject.Set (_costVariable, tank.cost);
			// True for a coin-priced offer and false for any other currency.
			customObject.Set (_coinsVariable, tank.currencyType == StoreItemCurrencyType.Coins);
			// Rarity is sent as its integer enum value.
			customObject.Set (_rarityVariable, (int)tank.tank.rarity);
			customObject.Set (_ownedTanksVariable, progress.collectionCount);

			// requiredTanks is left unset when there is no cost entry for the current progress.
			if (cost != null) {
				customObject.Set (_requiredTanksVariable, cost.tankCount);
			}
		}

		/// <summary>
		/// Shared by gem and coin packages; the price goes out as the item's price string, not as a
		/// number.
		/// </summary>
		static void InitializeCurrencyPackage (StoreItemCurrency item, CustomObject customObject)
		{
			customObject.Set (_countVariable, item.amount);
			customObject.Set (_iconVariable, item.currencySettings.image);
			customObject.Set (_nameVariable, item.currencySettings.displayName);
			customObject.Set (_priceVariable, item.priceString);
		}

		static void InitializeSubscription (StoreItemSubscription subscription, CustomObject customObject)
		{
			// Subscriptions expose only their price string to the UI.
			customObject.Set (_priceVariable, subscription.priceString);
		}
	}
}
