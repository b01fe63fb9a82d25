/*
 * Holds the client view of the shop: coin and gem bundles, tanks, subscriptions and starter packs,
 * each loaded from the backend by store id. Refresh calls start async backend requests, and their
 * On...Refreshed callbacks rebuild the lists, index them by settings asset name and raise the
 * matching event. Unity IAP products arrive separately through OnStoreLoaded and are matched to
 * items through those name indexes, so a product id must equal a settings asset name. Inventory
 * updates set which starter packs are already bought. The two sources can arrive in either order
 * because the purchased set is kept and reused when packs are built.
 */
using BackendPlatform;
using BackendPlatform.Client;
using BackendPlatform.ClientModels;
using Game.TankComponents.Settings;
using Social;
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace Game.TankComponents.Progression
{
    public class Store
    {
        /// <summary>
        /// Listeners fire after each successful rebuild, and again after IAP products or purchase
        /// flags change.
        /// </summary>
        public Action onCoinStoreItemsRefreshed;
        public Action onGemStoreItemsRefreshed;
        public Action onTankStoreItemsRefreshed;
        public Action onSubscriptionsRefreshed;
        public Action onStarterPacksRefreshed;
        public Action onBeginPurchaseStoreItemTank;
        public Action onPurchaseStoreItemTankFailed;
        public Action<StoreItemTank> onPurchaseStoreItemTank;
        public Action onBeginPurchaseStoreItemCurrency;
        public Action onPurchaseStoreItemCurrencyFailed;
        public Action<StoreItemCurrency> onPurchaseStoreItemCurrency;
        public Action onBeginPurchaseStoreItemStarterPack;
        public Action onPurchaseStoreItemStarterPackFailed;
        public Action<StoreItemStarterPack> onPurchaseStoreItemStarterPack;

        public List<StoreItemCurrency> coinStoreItems { get; private set; }
        public List<StoreItemCurrency> gemStoreItems { get; private set; }
        public List<StoreItemTank> tankStoreItems { get; private set; }
        public List<StoreItemSubscription> subscriptions { get; private set; }
        public Dictionary<TankTier, List<StoreItemStarterPack>> starterPacks { get; private set; }

        /// <summary>
        /// Coin and gem items share this index, so an item with the same name in both stores keeps
        /// whichever store was loaded last.
        /// </summary>
        public Dictionary<string, StoreItemCurrency> organizedCurrencies { get; private set; }
        public Dictionary<string, StoreItemSubscription> organizedSubscriptions { get; private set; }
        public Dictionary<string, StoreItemStarterPack> organizedStarterPacks { get; private set; }

        public bool gemStoreItemsLoaded { get; protected set; }
        public bool subscriptionsLoaded { get; protected set; }
        public bool starterPacksLoaded { get; protected set; }

        public DateTime tankStoreExpirationTime { get; private set; }

        /// <summary>
        /// Measured against DateTime.UtcNow, so the expiration is read as UTC; the value goes
        /// negative once that time has passed.
        /// </summary>
        public TimeSpan tankStoreExpirationCountdown
        {
            get
            {
                return tankStoreExpirationTime - DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Ids of starter packs found in the last inventory; it outlives pack rebuilds so newly
        /// built packs get the right purchased flag.
        /// </summary>
        private HashSet<string> _purchasedStarterPacks;
        /// <summary>
        /// Set while a tank store request is in flight so that repeat calls do not start a second
        /// request.
        /// </summary>
        private bool _refreshingTankStore;

        public Store()
        {
            coinStoreItems = new List<StoreItemCurrency>();
            gemStoreItems = new List<StoreItemCurrency>();
            tankStoreItems = new List<StoreItemTank>();
            subscriptions = new List<StoreItemSubscription>();
            starterPacks = new Dictionary<TankTier, List<StoreItemStarterPack>>();
            organizedCurrencies = new Dictionary<string, StoreItemCurrency>();
            organizedSubscriptions = new Dictionary<string, StoreItemSubscription>();
            organizedStarterPacks = new Dictionary<string, StoreItemStarterPack>();
            _purchasedStarterPacks = new HashSet<string>();
        }

        /// <summary>
        /// Does nothing while logged out. The coin store is requested on every call; the other
        /// three stores are requested only until one load of each succeeds.
        /// </summary>
        public void RefreshCurrencyStores()
        {
            if (!SocialUser.localUser.loggedIn)
            {
                return;
            }

            BackendClientAPI.GetStoreItems("CoinStore", OnCoinStoreItemsRefreshed);

            if (!this.gemStoreItemsLoaded)
            {
                BackendClientAPI.GetStoreItems("GemStore", OnGemStoreItemsRefreshed);
            }

            if (!this.subscriptionsLoaded)
            {
                BackendClientAPI.GetStoreItems("Subscriptions", OnSubscriptionsRefreshed);
            }

            if (!this.starterPacksLoaded)
            {
                BackendClientAPI.GetStoreItems("StarterPacks", OnStarterPacksRefreshed);
            }
        }

        /// <summary>
        /// Ignored while logged out or while a request is pending; OnTankStoreItemsRefreshed clears
        /// the flag on success and on error.
        /// </summary>
        public void RefreshTankStore()
        {
            if (!SocialUser.localUser.loggedIn || _refreshingTankStore)
            {
                return;
            }

            _refreshingTankStore = true;
            BackendClientAPI.GetTankStore(OnTankStoreItemsRefreshed);
        }

        /// <summary>
        /// Replaces the whole tank list with the given store snapshot and leaves
        /// tankStoreExpirationTime as it is.
        /// </summary>
        public void RefreshTankStore(TankStore store)
        {
            this.tankStoreItems.Clear();
            for (int i = 0; i < store.tanks.Count; i++)
            {
                this.tankStoreItems.Add(new StoreItemTank(store.tanks[i].tank, store.tanks[i].count, store.tanks[i].currencyType, store.tanks[i].cost, store.tanks[i].available));
            }
        }
        
        /// <summary>
        /// A purchase result carries the updated store, so the list is rebuilt without a separate
        /// request; no event is raised here.
        /// </summary>
        public void OnTankStoreItemPurchased(PurchaseFromTankStoreResult result)
        {
            RefreshTankStore(result.store);
        }

        /// <summary>
        /// Each product id is checked against all three indexes, so an item only gets its product
        /// if its settings asset is named exactly as the product id. Coin items can be matched too,
        /// but only the gem, subscription and starter pack events fire.
        /// </summary>
        public void OnStoreLoaded(Product[] products)
        {
            for (int i = 0; i < products.Length; i++)
            {
                if (organizedCurrencies.TryGetValue(products[i].definition.id, out StoreItemCurrency currency))
                {
                    currency.RefreshIAPProduct(products[i]);
                }

                if (organizedSubscriptions.TryGetValue(products[i].definition.id, out StoreItemSubscription subscription))
                {
                    subscription.RefreshIAPProduct(products[i]);
                }

                if (organizedStarterPacks.TryGetValue(products[i].definition.id, out StoreItemStarterPack starterPack))
                {
                    starterPack.RefreshIAPProduct(products[i]);
                }
            }

            onGemStoreItemsRefreshed?.Invoke();
            onSubscriptionsRefreshed?.Invoke();
            onStarterPacksRefreshed?.Invoke();
        }

        /// <summary>
        /// The purchased set is rebuilt from scratch, so a pack that has left the inventory becomes
        /// unpurchased again. Only ids that name a StarterPackSettings asset are kept.
        /// </summary>
        public void OnInventoryRefreshed(List<InventoryItem> items)
        {
            this._purchasedStarterPacks.Clear();
            for (int i = 0; i < items.Count; i++)
            {
                if (StarterPackSettings.Contains(items[i].itemId))
                {
                    this._purchasedStarterPacks.Add(items[i].itemId);
                }
            }

            foreach (KeyValuePair<TankTier, List<StoreItemStarterPack>> kvp in starterPacks)
            {
                for (int i = 0; i < kvp.Value.Count; i++)
                {
                    kvp.Value[i].RefreshPurchased(this._purchasedStarterPacks.Contains(kvp.Value[i].settings.name));
                }
            }

            onStarterPacksRefreshed?.Invoke();
        }

        /// <summary>
        /// There is no error check here; RefreshStoreItemCurrencies returns early on error, so the
        /// old list is indexed again and the event still fires.
        /// </summary>
        protected void OnCoinStoreItemsRefreshed(GetStoreItemsResult result)
        {
            RefreshStoreItemCurrencies(this.coinStoreItems, result);
            for (int i = 0; i < this.coinStoreItems.Count; i++)
            {
                if (this.organizedCurrencies.ContainsKey(this.coinStoreItems[i].currencySettings.name))
                {
                    // Replacing by key rather than Add lets repeated refreshes reuse the index
                    // without a duplicate-key exception.
                    this.organizedCurrencies[this.coinStoreItems[i].currencySettings.name] = this.coinStoreItems[i];
                }
                else
                {
                    this.organizedCurrencies.Add(this.coinStoreItems[i].currencySettings.name, this.coinStoreItems[i]);
                }
            }

            onCoinStoreItemsRefreshed?.Invoke();
        }

        protected void OnGemStoreItemsRefreshed(GetStoreItemsResult result)
        {
            // Leaves gemStoreItemsLoaded false so the next RefreshCurrencyStores tries again.
            if (result.error)
            {
                return;
            }

            this.gemStoreItemsLoaded = true;
            RefreshStoreItemCurrencies(this.gemStoreItems, result);
            for (int i = 0; i < this.gemStoreItems.Count; i++)
            {
                if (this.organizedCurrencies.ContainsKey(this.gemStoreItems[i].currencySettings.name))
                {
                    this.organizedCurrencies[this.gemStoreItems[i].currencySettings.name] = this.gemStoreItems[i];
                }
                else
                {
                    this.organizedCurrencies.Add(this.gemStoreItems[i].currencySettings.name, this.gemStoreItems[i]);
                }
            }

            onGemStoreItemsRefreshed?.Invoke();
        }

        /// <summary>
        /// Each item id must name a StoreItemSubscriptionSettings asset, because that lookup throws
        /// on an unknown name.
        /// </summary>
        protected void OnSubscriptionsRefreshed(GetStoreItemsResult result)
        {
            // Leaves subscriptionsLoaded false so the next RefreshCurrencyStores tries again.
            if (result.error)
            {
                return;
            }

            this.subscriptionsLoaded = true;

            subscriptions.Clear();
            for (int i = 0; i < result.items.Count; i++)
            {
                StoreItemSubscription subscription = new StoreItemSubscription(StoreItemSubscriptionSettings.Get(result.items[i].itemId));
                subscriptions.Add(subscription);

                if (organizedSubscriptions.ContainsKey(subscription.subscriptionSettings.name))
                {
                    organizedSubscriptions[subscription.subscriptionSettings.name] = subscription;
                }
                else
                {
                    organizedSubscriptions.Add(subscription.subscriptionSettings.name, subscription);
                }
            }

            onSubscriptionsRefreshed?.Invoke();
        }

        protected void OnStarterPacksRefreshed(GetStoreItemsResult result)
        {
            // On error the flag stays false and the current packs stay in place.
            if (result.error)
            {
                return;
            }

            this.starterPacksLoaded = true;

            // Only the per-tier lists are cleared; organizedStarterPacks keeps old entries until a
            // pack with the same name replaces them.
            starterPacks.Clear();
            for (int i = 0; i < result.items.Count; i++)
            {
                GetStoreItemsResultItem item = result.items[i];
                Dictionary<string, int> customData = BackendClientAPI.DeserializeObject<Dictionary<string, int>>(item.customData.ToString());
                int rarityNamesCount = Enum.GetNames(typeof(TankRarity)).Length;

                // Items whose custom data has no "Tier" key are skipped completely.
                if (customData != null && customData.TryGetValue("Tier", out int tier))
                {
                    if (!customData.TryGetValue("CN", out int coins))
                    {
                        coins = 0;
                    }

                    if (!customData.TryGetValue("GM", out int gems))
                    {
                        gems = 0;
                    }

                    // Slot c is read from the key named after (TankRarity)c, so custom data
                    // {"Tier":1,"CN":100} gives a pack with 100 coins, 0 gems and all rarity
                    // counts 0.
                    int[] rarityCounts = new int[rarityNamesCount];
                    for (int c = 0; c < rarityCounts.Length; c++)
                    {
                        TankRarity rarity = (TankRarity)c;
                        if (customData.TryGetValue(rarity.ToString(), out int rarityCount))
                        {
                            rarityCounts[c] = rarityCount;
                        }
                    }

                    TankTier actualTier = (TankTier)tier;
                    if (!starterPacks.TryGetValue(actualTier, out List<StoreItemStarterPack> packs))
                    {
                        packs = new List<StoreItemStarterPack>();
                        starterPacks.Add(actualTier, packs);
                    }

                    // The item id must name a StarterPackSettings asset, because Get returns null
                    // otherwise and the settings.name read below would fail.
                    StoreItemStarterPack starterPack = new StoreItemStarterPack(StarterPackSettings.Get(item.itemId), actualTier, rarityCounts, coins, gems, this._purchasedStarterPacks.Contains(item.itemId));
                    packs.Add(starterPack);
                    if (organizedStarterPacks.ContainsKey(starterPack.settings.name))
                    {
                        organizedStarterPacks[starterPack.settings.name] = starterPack;
                    }
                    else
                    {
                        organizedStarterPacks.Add(starterPack.settings.name, starterPack);
                    }
                }
            }

            onStarterPacksRefreshed?.Invoke();
        }

        /// <summary>
        /// The in-flight flag is cleared on both paths so that RefreshTankStore can run again.
        /// </summary>
        protected void OnTankStoreItemsRefreshed(GetTankStoreResult result)
        {
            if (result.error)
            {
                this._refreshingTankStore = false;
                return;
            }

            RefreshTankStore(result.store);
            tankStoreExpirationTime = result.store.expiration;
            this._refreshingTankStore = false;
            onTankStoreItemsRefreshed?.Invoke();
        }

        /// <summary>
        /// The price currency is picked in order RM, then CN, then GM. Prices {"CN":500,"GM":5}
        /// give Coins at 500. An item with none of the three keys is typed Gems at cost 0. Amount
        /// comes from custom data and defaults to 0.
        /// </summary>
        protected void RefreshStoreItemCurrencies(List<StoreItemCurrency> storeItemCurrencies, GetStoreItemsResult itemsResult)
        {
            if (itemsResult.error)
            {
                return;
            }

            storeItemCurrencies.Clear();
            for (int i = 0; i < itemsResult.items.Count; i++)
            {
                GetStoreItemsResultItem item = itemsResult.items[i];
                StoreItemCurrencyType type;
                uint cost;
                if (item.virtualCurrencyPrices.TryGetValue("RM", out cost))
                {
                    type = StoreItemCurrencyType.RealMoney;
                }
                else if(item.virtualCurrencyPrices.TryGetValue("CN", out cost))
                {
                    type = StoreItemCurrencyType.Coins;
                }
                else
                {
                    item.virtualCurrencyPrices.TryGetValue("GM", out cost);
                    type = StoreItemCurrencyType.Gems;
                }

                Dictionary<string, int> customData = BackendClientAPI.DeserializeObject<Dictionary<string, int>>(item.customData.ToString());
                if (customData == null || !customData.TryGetValue("Amount", out int amount))
                {
                    amount = 0;
                }


                // StoreItemCurrencySettings.Get(string) throws if no asset has this item id as its
                // name.
                storeItemCurrencies.Add(new StoreItemCurrency(StoreItemCurrencySettings.Get(item.itemId), amount, type, (int)cost));
            }
        }
    }
}
