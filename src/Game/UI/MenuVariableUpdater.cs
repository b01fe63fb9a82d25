/*
 * Connects the menu's UI variables and events to the player's progression, store, chest, social
 * and matchmaking services, and starts play sessions. Initialize runs once before the first scene
 * loads. It caches the named UI variables and subscribes refresh handlers to the services' change
 * events, so coins, chests, daily chests, VIP status, starter packs and region lists are copied
 * into UI variables whenever a service reports new data. UI actions flow the other way: the UI
 * writes an index into a variable, a change listener calls the service and resets the index to -1,
 * and named menu events call the matching service method. Every path into a match shows the
 * loading screen, sets the network transport configuration and loads a scene through the LoadGame
 * coroutine; a failed ticket hides the loading screen again.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UIDesigner;
using SceneManager = UnityEngine.SceneManagement.SceneManager;
using Scene = UnityEngine.SceneManagement.Scene;
using LoadSceneMode = UnityEngine.SceneManagement.LoadSceneMode;

using Utilities.Networking;

using Social;

using Game.TankComponents;
using Game.TankComponents.Settings;
using Game.TankComponents.Progression;
using Game.Drops;
using Game.Matchmaking;
using Game.UI.Tutorial;
using Tank = Game.TankComponents.Settings.Tank;

namespace Game.UI {
    public static class MenuVariableUpdater {
        /// <summary>
        /// Pairs a tank of the player's current tier with how many copies of it the starter pack
        /// grants. RefreshStarterPack builds one entry for each tank whose rarity count is above
        /// zero, and InitializeStarterPackTank turns each entry into a UI list item.
        /// </summary>
        private struct StarterPackTank {
            public Tank tank;
            public int count;

            public StarterPackTank(Tank tank, int count) {
                this.tank = tank;
                this.count = count;
            }
        }

        // Static vars
        private const string _gameSceneName = "Map_02";
        /// <summary>
        /// Name of the variable collection, then keys of variables inside it and of fields inside
        /// per-item custom objects such as chests, games and starter pack tanks. Every lookup is by
        /// string, so these must match the names defined in the UI assets.
        /// </summary>
        private const string _menuVariablesName = "MenuVariables";
        private const string _menuEventsName = "MenuEvents";
        private const string _starChestVariable = "starChest";
        private const string _starterPackVariable = "starterPack";
        private const string _chestsVariable = "chests";
        private const string _coinsVariable = "coins";
        private const string _gemsVariable = "gems";
        private const string _openingChestIndexVariable = "openingChestIndex";
        private const string _unlockingChestIndexVariable = "unlockingChestIndex";
        private const string _unlockingInstantChestIndexVariable = "unlockingInstantChestIndex";
        private const string _chestUnlockTimeVariable = "chestUnlockTime";
        private const string _topBarVisibleVariable = "topBarVisible";
        private const string _vipVariable = "vipClub";
        private const string _vipPopupVisibleVariable = "vipPopupVisible";
        private const string _allowRestorePurchasesVariable = "allowRestorePurchases";
        private const string _purchasingStarterPackVariable = "purchasingStarterPack";
        private const string _starterPackPopupVisibleVariable = "startPackPopupVisible";
        private const string _gamesVariable = "games";
        private const string _regionNamesVariable = "regionNames";
        private const string _joiningGameVariable = "joiningGame";
        private const string _viewingAvailableGamesVariable = "viewingAvailableGames";
        private const string _gamesRefreshingVariable = "gamesRefreshing";
        private const string _selectedRegionVariable = "selectedRegion";
        private const string _customMatchmakingEnabledVariable = "customMatchmakingEnabled";
        private const string _occupiedVariable = "occupied";
        private const string _lockedVariable = "locked";
        private const string _openTimeVariable = "openTime";
        private const string _iconVariable = "icon";
        private const string _nameVariable = "name";
        private const string _hoursToUnlockVariable = "hoursToUnlock";
        private const string _availableTimeVariable = "availableTime";
        private const string _starsVariable = "stars";
        private const string _requiredStarsVariable = "requiredStars";
        private const string _headerVariable = "header";
        private const string _tanksVariable = "tanks";
        private const string _availableVariable = "available";
        private const string _tierIndexVariable = "tierIndex";
        private const string _priceVariable = "price";
        private const string _countVariable = "count";
        private const string _rarityVariable = "rarity";
        private const string _nextVIPChestTime = "nextVIPChestTime";
        private const string _gameNameVariable = "name";
        private const string _barsVariable = "bars";
        private const string _playersVariable = "players";
        private const string _maxPlayersVariable = "maxPlayers";
        private const string _pingVariable = "ping";
        private const string _friendNamesVariable = "friendNames";
        /// <summary>
        /// Names of entries in the menu event list. Initialize binds each one to a handler, so a UI
        /// button can raise it by name.
        /// </summary>
        private const string _openStarChestEvent = "openStarChest";
        private const string _openVIPChestEvent = "openVIPChest";
        private const string _giveFeedbackEvent = "giveFeedback";
        private const string _showHelpWebpageEvent = "helpWebpage";
        private const string _restorePurchasesEvent = "restorePurchases";
        private const string _purchaseStarterPackEvent = "purchaseStarterPack";
        /// <summary>
        /// Delay in seconds, 3 * 60 = 180, counted from the last login, before
        /// CheckShowTierStarterPack may show the starter pack popup.
        /// </summary>
        private const float _starterPackShowDelay = 3f*60f; // 3 minutes

        // Member vars
        public static event System.Action<string, string> onFindMatchError;

        /// <summary>
        /// Set in Initialize. Its null check there doubles as the flag that stops a second round of
        /// subscriptions.
        /// </summary>
        private static GlobalVariableCollection _menuVariables;
        private static EventListScriptableObject _menuEvents;

        private static CustomObject _starChest;
        private static CustomObject _starterPack;
        /// <summary>
        /// Command variables for the UI. The UI writes an index of zero or more, the change
        /// listener acts on it and then writes -1 back. So -1 means idle, and choosing the same
        /// index again is seen as a new change.
        /// </summary>
        private static IntVariable _openingChestIndex;
        private static IntVariable _unlockingChestIndex;
        private static IntVariable _unlockingInstantChestIndex;
        private static BoolVariable _topBarVisible;
        private static BoolVariable _vip;
        private static BoolVariable _starterPackPopupVisible;
        private static BoolVariable _viewingAvailableGames;
        private static IntVariable _joiningGame;
        private static IntVariable _selectedRegionIndex;

        /// <summary>
        /// Reused buffers that are cleared and refilled on each refresh, not allocated again.
        /// </summary>
        private static List<StarterPackTank> _starterPackTanks;
        private static List<string> _friendNames;

        /// <summary>
        /// Time.time at the last login. It stays at zero before any login, so the starter pack
        /// delay then counts from startup.
        /// </summary>
        private static float _startupTime;
        /// <summary>
        /// Limits the starter pack popup to once per login. The flag is cleared in
        /// OnSocialUserLoggedIn.
        /// </summary>
        private static bool _starterPackPopupShown;
        /// <summary>
        /// Region used for matchmaking and for the games list. It is chosen in
        /// OnSelectedRegionIndexChanged, or falls back to the matchmaker default in
        /// OnMatchmakerRefreshed.
        /// </summary>
        private static string _selectedRegion;
        /// <summary>
        /// Makes the VIP chest popup decision only once. The flag is cleared only when the social
        /// user is reset.
        /// </summary>
        private static bool _promptedVIPChest;


        /// <summary>
        /// Unity calls this once, before the first scene loads. Every handler below depends on the
        /// cached variables and subscriptions made here.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        static void Initialize() {
            if(_menuVariables == null) {
                _starterPackTanks = new List<StarterPackTank>();
                _friendNames = new List<string>();

                _menuVariables = GlobalVariableCollection.variableCollections[_menuVariablesName];
                _menuEvents = EventListScriptableObject.eventLists[_menuEventsName];
                _starChest = _menuVariables.customObjectVariables[_starChestVariable].value;
                _starterPack = _menuVariables.customObjectVariables[_starterPackVariable].value;

                // playerProgress feeds both the VIP flag and the starter pack, because the pack is
                // chosen from the tier derived from tierXP. The store's own refresh and purchase
                // events keep the pack in step with pending purchases.
                SocialUserTankUpgradeProgressCollection.progressionCollection.onRefreshed += RefreshCoinsAndGems;
                SocialUserTankUpgradeProgressCollection.chestInventory.onRefreshed += RefreshChests;
                SocialUserTankUpgradeProgressCollection.dailyChests.onRefreshed += RefreshDailyChests;
                SocialUserTankUpgradeProgressCollection.playerProgress.onRefreshed += RefreshVIP;
                SocialUserTankUpgradeProgressCollection.playerProgress.onRefreshed += RefreshStarterPack;
                SocialUserTankUpgradeProgressCollection.store.onStarterPacksRefreshed += RefreshStarterPack;
                SocialUserTankUpgradeProgressCollection.store.onBeginPurchaseStoreItemStarterPack += OnBeginPurchaseStarterPack;
                SocialUserTankUpgradeProgressCollection.store.onPurchaseStoreItemStarterPackFailed += OnPurchaseStarterPackFailed;
                SocialUser.localUser.onLogInSuccess += OnSocialUserLoggedIn;
                SocialUser.localUser.onReset += OnSocialUserReset;
                Matchmaker.onRefreshed += OnMatchmakerRefreshed;

                // Lets SceneLoaded make each map scene the active scene once it finishes loading.
                SceneManager.sceneLoaded += SceneLoaded;

                _openingChestIndex = _menuVariables.intVariables[_openingChestIndexVariable];
                _unlockingChestIndex = _menuVariables.intVariables[_unlockingChestIndexVariable];
                _unlockingInstantChestIndex = _menuVariables.intVariables[_unlockingInstantChestIndexVariable];
                _topBarVisible = _menuVariables.boolVariables[_topBarVisibleVariable];
                _vip = _menuVariables.boolVariables[_vipVariable];
                _joiningGame = _menuVariables.intVariables[_joiningGameVariable];
                _viewingAvailableGames = _menuVariables.boolVariables[_viewingAvailableGamesVariable];
                _selectedRegionIndex = _menuVariables.intVariables[_selectedRegionVariable];
                _starterPackPopupVisible = _menuVariables.boolVariables[_starterPackPopupVisibleVariable];

                // Index listeners follow the write-then-reset pattern; the region and
                // viewing-games listeners drive which games list is fetched and shown.
                _openingChestIndex.AddValueChangeListener(OnOpeningChestIndexChanged, true);
                _unlockingChestIndex.AddValueChangeListener(OnUnlockingChestIndexChanged, true);
                _unlockingInstantChestIndex.AddValueChangeListener(OnUnlockingInstantChestIndexChanged, true);
                _joiningGame.AddValueChangeListener(OnJoiningGameChanged, true);
                _viewingAvailableGames.AddValueChangeListener(OnViewingAvailableGamesChanged, true);
                _selectedRegionIndex.AddValueChangeListener(OnSelectedRegionIndexChanged, true);

                _menuEvents.events[_openStarChestEvent].listeners += OpenStarChest;
                _menuEvents.events[_openVIPChestEvent].listeners += OpenVIPChest;
                _menuEvents.events[_giveFeedbackEvent].listeners += GiveFeedback;
                _menuEvents.events[_showHelpWebpageEvent].listeners += ShowHelp;
                _menuEvents.events[_restorePurchasesEvent].listeners += RestorePurchases;
                _menuEvents.events[_purchaseStarterPackEvent].listeners += PurchaseStarterPack;

                // This variable is looked up with a null check, so a UI without it still works;
                // when present it starts as false.
                BoolVariable allowRestorePurchasesVariable = _menuVariables.boolVariables[_allowRestorePurchasesVariable];
                if(allowRestorePurchasesVariable != null) {
                    allowRestorePurchasesVariable.SetValue(false);
                }
            }
        }

        /// <summary>
        /// Starts matchmaking unless a tutorial is pending. A tutorial is pending when a tutorial
        /// scene name is set and a current tutorial message exists; in that case the tutorial scene
        /// loads instead.
        /// </summary>
        public static void PlayGame() {
            if(string.IsNullOrEmpty(Tutorial.Tutorial.instanceTutorialScene) || Tutorial.Tutorial.currentInstanceMessage == null) {
                // Without matchmaking settings it returns silently, before the loading screen is
                // shown.
                if(SocialUserTankUpgradeProgressCollection.matchmakingSettings == null) return;

                LoadingScreen.Show();

                // On success OnGetTicket connects and loads the ticket's map; on failure
                // OnGetTicketFailed reports the error and hides the loading screen.
                Matchmaker.GetBestTicket(OnGetTicket,OnGetTicketFailed, _selectedRegion);

            }
            else {
                
                PlayTutorial(Tutorial.Tutorial.instanceTutorialScene);
            }
            
           
        }

        /// <summary>
        /// LAN join uses the local client configuration and loads the default game scene without
        /// hosting.
        /// </summary>
        public static void JoinLANGame() {
            LoadingScreen.Show();

            NetworkTransportManager.configuration = NetworkTransportManagerConfiguration.GetLocalClientConfiguration();
            CoroutineHelper.StartCoroutineOnInstance(LoadGame(_gameSceneName, false));
        }

        public static void HostGame() {
            LoadingScreen.Show();

            NetworkTransportManager.configuration = NetworkTransportManagerConfiguration.GetLocalHostConfiguration();
            CoroutineHelper.StartCoroutineOnInstance(LoadGame(_gameSceneName, true));
        }

        /// <summary>
        /// Without a scene name this does the same as HostGame: local host configuration and the
        /// default game scene.
        /// </summary>
        public static void PlayTutorial() {
            LoadingScreen.Show();

            NetworkTransportManager.configuration = NetworkTransportManagerConfiguration.GetLocalHostConfiguration();
            CoroutineHelper.StartCoroutineOnInstance(LoadGame(_gameSceneName, true));
        }

        /// <summary>
        /// Loads the named scene as local host. LoadGame falls back to the default game scene when
        /// the name is empty.
        /// </summary>
        public static void PlayTutorial(string name) {
            LoadingScreen.Show();

            NetworkTransportManager.configuration = NetworkTransportManagerConfiguration.GetLocalHostConfiguration();
            CoroutineHelper.StartCoroutineOnInstance(LoadGame(name, true));
        }

        /// <summary>
        /// Only a friend whose gameId is set and found in the matchmaker's known games can be
        /// joined. Otherwise it returns before the loading screen appears.
        /// </summary>
        public static void JoinFriendsGame(SocialUserFriend friend) {
            Matchmaker.Game game;
            if(string.IsNullOrEmpty(friend.gameId) || !Matchmaker.games.TryGetValue(friend.gameId, out game)) return;

            LoadingScreen.Show();

            game.GetTicket(OnGetTicket, OnGetTicketFailed);
        }

        public static void LoadMenu() {
            LoadingScreen.Show();
            // Synchronous load of the menu scene; the loading screen is shown first so it covers
            // the switch.
            SceneManager.LoadScene("Menu");
        }

        public static void SetTopBarVisible(bool visible) {
            _topBarVisible.SetValue(visible);
        }

        public static void GiveFeedback() {
            string email = "contact@studio.example";
            // EscapeURL uses form encoding, which turns spaces into '+'. Mail clients show '+'
            // literally in a mailto link, so it is replaced with %20. The body gets the same
            // treatment.
            string subject = WWW.EscapeURL("Tank Party Feedback").Replace("+", "%20");
            // The body carries the app version, the player id, the device model and the operating
            // system, so a report can be matched to the account and platform.
            string body = WWW.EscapeURL(
                $"Version: {Application.version}\n" +
                $"PF: {SocialUser.localUser.playerId}\n" +
                $"Device: {SystemInfo.deviceModel}\n" +
                $"OS: {SystemInfo.operatingSystem}\n"
                ).Replace("+", "%20");
            Application.OpenURL($"mailto:{email}?subject={subject}&body={body}");
        }

        public static void ShowHelp() {
            Application.OpenURL($"https://help.studio.example/hc/en-us/categories/tank-party");
        }

        public static void RestorePurchases() {
            
        }

        public static void PurchaseStarterPack() {
            SocialUserTankUpgradeProgressCollection.PurchaseStarterPack(0);
        }

        /// <summary>
        /// Shows the starter pack popup at most once per login, and only when the 180-second delay
        /// has passed and the current tier's first pack is available. Example: login at Time.time
        /// 40 and a call at 200 gives 160 &lt; 180, so it returns false; a call at 230 can show it.
        /// </summary>
        public static bool CheckShowTierStarterPack() {
            if(_starterPackPopupShown || Time.time - _startupTime < _starterPackShowDelay) return false;

            TankTier tier = SocialUserTankUpgradeProgressCollection.tierCostCollection.GetCurrentTier(SocialUserTankUpgradeProgressCollection.playerProgress.tierXP);
            List<StoreItemStarterPack> starterPacks;
            // Only the first pack listed for the tier is considered; a missing tier, an empty list
            // or an unavailable pack all return false.
            if(!SocialUserTankUpgradeProgressCollection.store.starterPacks.TryGetValue(tier, out starterPacks) || starterPacks.Count == 0 || !starterPacks[0].available) return false;

            // The flag is set before showing the popup, so repeated calls in the same login return
            // false.
            _starterPackPopupShown = true;
            _starterPackPopupVisible.SetValue(true);

            return true;
        }
        
        private static void RefreshCoinsAndGems() {
            _menuVariables.Set(_coinsVariable, SocialUserTankUpgradeProgressCollection.progressionCollection.coins);
            _menuVariables.Set(_gemsVariable, SocialUserTankUpgradeProgressCollection.progressionCollection.gems);
        }

        /// <summary>
        /// Publishes the unlock time of the first chest found in the Unlocking state, scanning
        /// slots in order. If none is unlocking, DateTime.MinValue is published.
        /// </summary>
        private static void RefreshChests() {
            System.DateTime unlockTime = System.DateTime.MinValue;
            for(int i = 0; i < SocialUserTankUpgradeProgressCollection.chestInventory.chests; i++) {
                Game.Drops.ChestInventoryChest inventoryChest = SocialUserTankUpgradeProgressCollection.chestInventory.GetChest(i);
                if(inventoryChest.chest != null && inventoryChest.state == ChestInventoryChestState.Unlocking) {
                    unlockTime = inventoryChest.unlockTime;
                    break;
                }
            }
            _menuVariables.Set(_chestUnlockTimeVariable, unlockTime);

            // Rebuilds the chests UI list from every inventory slot, empty ones included.
            // InitializeChest fills each item.
            _menuVariables.UpdateList(_chestsVariable, SocialUserTankUpgradeProgressCollection.chestInventory.chestsArray, InitializeChest);
        }

        /// <summary>
        /// Copies the star chest's availability and star progress into its custom object, and the
        /// next VIP chest time into the menu variables.
        /// </summary>
        private static void RefreshDailyChests() {
            DailyChest starChest = SocialUserTankUpgradeProgressCollection.dailyChests.starChest;

            _starChest.Set(_availableTimeVariable, starChest.availableTime);
            _starChest.Set(_starsVariable, SocialUserTankUpgradeProgressCollection.dailyChests.stars);
            _starChest.Set(_requiredStarsVariable, SocialUserTankUpgradeProgressCollection.dailyChests.starChestRequiredStars);
            _menuVariables.Set(_nextVIPChestTime, SocialUserTankUpgradeProgressCollection.dailyChests.vipChestAvailableTime);

            // The VIP popup is decided only on the first daily chest refresh after a social reset.
            // It shows only for a VIP player whose VIP chest time is already earlier than now in
            // UTC.
            if(!_promptedVIPChest) {
                _promptedVIPChest = true;
                _menuVariables.Set(_vipPopupVisibleVariable, SocialUserTankUpgradeProgressCollection.playerProgress.vip && SocialUserTankUpgradeProgressCollection.dailyChests.vipChestAvailableTime < System.DateTime.UtcNow);
            }
        }

        private static void RefreshVIP() {
            if(_vip != null) {
                _vip.SetValue(SocialUserTankUpgradeProgressCollection.playerProgress.vip);
            }
        }

        /// <summary>
        /// Finds the current tier from tierXP and takes that tier's first starter pack, or none. It
        /// then fills the pack object and rebuilds its tanks list.
        /// </summary>
        private static void RefreshStarterPack() {
            TankTier tier = SocialUserTankUpgradeProgressCollection.tierCostCollection.GetCurrentTier(SocialUserTankUpgradeProgressCollection.playerProgress.tierXP);
            List<StoreItemStarterPack> starterPacks;
            StoreItemStarterPack starterPack;
            if(SocialUserTankUpgradeProgressCollection.store.starterPacks.TryGetValue(tier, out starterPacks) && starterPacks.Count > 0) {
                starterPack = starterPacks[0];
            }
            else {
                starterPack = null;
            }

            if(_starterPack != null) {
                _starterPackTanks.Clear();
                if(starterPack != null) {
                    // Tank.tiers is indexed by the tier enum's integer value. rarityCounts is
                    // indexed by each tank's rarity value, so a tank is listed with the count for
                    // its rarity.
                    TankTierCollection tankTierCollection = Tank.tiers[(int)tier];
                    for(int i = 0; i < tankTierCollection.tanks; i++) {
                        int count = starterPack.rarityCounts[(int)tankTierCollection[i].rarity];
                        if(count > 0) {
                            _starterPackTanks.Add(new StarterPackTank(tankTierCollection[i], count));
                        }
                    }

                    _starterPack.Set(_availableVariable, starterPack.available);
                    // Stored one-based, so 0 can stand for no pack. Example: a tier with value 2
                    // shows as 3.
                    _starterPack.Set(_tierIndexVariable, (int)tier + 1);
                    _starterPack.Set(_gemsVariable, starterPack.gems);
                    _starterPack.Set(_priceVariable, starterPack.priceString);
                }
                else {
                    // With no pack for the tier, every field is reset, so a pack from an earlier
                    // tier does not stay on screen.
                    _starterPack.Set(_availableVariable, false);
                    _starterPack.Set(_tierIndexVariable, 0);
                    _starterPack.Set(_gemsVariable, 0);
                    _starterPack.Set(_priceVariable, "");
                }

                // Runs in both branches. With no pack, the list is emptied and old tank items are
                // cleared.
                _starterPack.UpdateList(_tanksVariable, _starterPackTanks, InitializeStarterPackTank);
            }
        }

        /// <summary>
        /// Hides the pack while a purchase is pending, so it can't be bought twice.
        /// OnPurchaseStarterPackFailed restores the real state through RefreshStarterPack.
        /// </summary>
        private static void OnBeginPurchaseStarterPack() {
            if(_starterPack != null) {
                _starterPack.Set(_availableVariable, false);
            }
        }

        private static void OnPurchaseStarterPackFailed() {
            RefreshStarterPack();
        }

        /// <summary>
        /// Republishes the region names and the custom matchmaking flag. It keeps the previous
        /// region if it is still listed, and otherwise falls back to the default region. Example:
        /// the saved region is no longer in regionNames, so IndexOf gives -1, _selectedRegion
        /// becomes the default and the index is looked up again. If the default is empty, the index
        /// stays -1.
        /// </summary>
        private static void OnMatchmakerRefreshed() {
            _menuVariables.UpdateList(_regionNamesVariable, Matchmaker.regionNames);
            _menuVariables.Set(_customMatchmakingEnabledVariable, Matchmaker.customMatchmakingEnabled);

            int index;
            if(!string.IsNullOrEmpty(_selectedRegion)) {
                index = Matchmaker.regionNames.IndexOf(_selectedRegion);
            }
            else {
                index = -1;
            }
            if(index < 0) {
                _selectedRegion = Matchmaker.defaultRegionName;
                if(!string.IsNullOrEmpty(_selectedRegion)) {
                    index = Matchmaker.regionNames.IndexOf(_selectedRegion);
                }
            }
            // A -1 index leaves the region selector with nothing selected;
            // OnSelectedRegionIndexChanged ignores negative values.
            _selectedRegionIndex.SetValue(index);

            // Publishes the region's games list without asking the region for a new fetch.
            SetRegion(false);
        }

        private static void OpenStarChest() {
            SocialUserTankUpgradeProgressCollection.OpenStarChest();
        }

        private static void OpenVIPChest() {
            SocialUserTankUpgradeProgressCollection.OpenVIPChest();
        }

        /// <summary>
        /// Ignores the reset to -1 made below, so the call runs once for each index the UI writes.
        /// </summary>
        private static void OnOpeningChestIndexChanged() {
            if(_openingChestIndex.value < 0) return;

            // false opens the chest normally; the instant variant below passes true.
            SocialUserTankUpgradeProgressCollection.OpenChest(_openingChestIndex.value, false);
            _openingChestIndex.SetValue(-1);
        }

        private static void OnUnlockingChestIndexChanged() {
            if(_unlockingChestIndex.value < 0) return;

            SocialUserTankUpgradeProgressCollection.UnlockChest(_unlockingChestIndex.value);
            _unlockingChestIndex.SetValue(-1);
        }

        /// <summary>
        /// Same pattern as opening a chest, but passes true to OpenChest.
        /// </summary>
        private static void OnUnlockingInstantChestIndexChanged() {
            if(_unlockingInstantChestIndex.value < 0) return;

            SocialUserTankUpgradeProgressCollection.OpenChest(_unlockingInstantChestIndex.value, true);
            _unlockingInstantChestIndex.SetValue(-1);
        }

        /// <summary>
        /// Only the switch to true acts. Note that this refreshes _selectedRegion.
        /// </summary>
        private static void OnViewingAvailableGamesChanged() {
            // Switching the games view on asks the selected region for a fresh games list and
            // publishes whether a refresh is running. Switching it off does nothing.
            if(!_viewingAvailableGames.value) return;

            Matchmaker.Region region;
            // With no region selected, or a name the matchmaker doesn't know, only the global
            // refreshing state is shown.
            if(string.IsNullOrEmpty(_selectedRegion) || !Matchmaker.regions.TryGetValue(_selectedRegion, out region)) {
                _menuVariables.Set(_gamesRefreshingVariable, Matchmaker.refreshing);
            }
            else {
                region.Refresh();
                _menuVariables.Set(_gamesRefreshingVariable, region.refreshing || Matchmaker.refreshing);
            }
        }

        /// <summary>
        /// Ignores -1, so a cleared selection keeps the last region name.
        /// </summary>
        private static void OnSelectedRegionIndexChanged() {
            if(_selectedRegionIndex.value < 0) return;

            // The index refers to Matchmaker.regionNames, the list published in
            // OnMatchmakerRefreshed.
            _selectedRegion = Matchmaker.regionNames[_selectedRegionIndex.value];
            Matchmaker.Region region;
            if(string.IsNullOrEmpty(_selectedRegion) || !Matchmaker.regions.TryGetValue(_selectedRegion, out region)) {
                _menuVariables.Set(_gamesRefreshingVariable, Matchmaker.refreshing);
            }
            else {
                // A region fetch is requested only while the games list is being viewed. Otherwise
                // the cached games are published as they are.
                SetRegion(_viewingAvailableGames.value);
            }
        }

        private static void OnJoiningGameChanged() {
            if(_joiningGame.value < 0) return;

            // The index is read before the reset, because SetValue(-1) overwrites the value.
            int index = _joiningGame.value;
            _joiningGame.SetValue(-1);
            Matchmaker.Region region;
            // Ignores an index past the end of the region's game list, which can happen when the
            // list has shrunk since the UI drew it.
            if(string.IsNullOrEmpty(_selectedRegion) || !Matchmaker.regions.TryGetValue(_selectedRegion, out region) || index >= region.games.Count) return;

            LoadingScreen.Show();

            region.games[index].GetTicket(OnGetTicket, OnGetTicketFailed);
        }

        /// <summary>
        /// An empty slot sets only occupied = false. Its other fields keep whatever the item held
        /// before, and the UI is expected to show them only for occupied slots.
        /// </summary>
        private static void InitializeChest(Game.Drops.ChestInventoryChest chest, CustomObject customObject) {
            if(chest.chest == null) {
                customObject.Set(_occupiedVariable, false);
            }
            else {
                customObject.Set(_occupiedVariable, true);
                customObject.Set(_lockedVariable, chest.state == ChestInventoryChestState.Locked);
                customObject.Set(_openTimeVariable, chest.unlockTime);
                customObject.Set(_iconVariable, chest.chest.icon);
                customObject.Set(_nameVariable, chest.chest.localizedDisplayName);
                // hoursToUnlock is cast to int, so any fraction is dropped.
                customObject.Set(_hoursToUnlockVariable, (int)chest.chest.hoursToUnlock);
            }
        }

        /// <summary>
        /// Fills one games-list item: name, player count against the maximum, ping, signal bars and
        /// the names of friends in that game.
        /// </summary>
        private static void InitializeGame(Matchmaker.Game game, CustomObject customObject) {
            customObject.Set(_gameNameVariable, game.name);
            customObject.Set(_playersVariable, game.playerIds.Count);
            customObject.Set(_maxPlayersVariable, game.maxPlayers);
            customObject.Set(_pingVariable, game.ping);
            int bars;
            // Ping thresholds map to bars: below 60 gives 3, below 120 gives 2, below 180 gives 1,
            // and 180 or more gives 0. Example: 45 gives 3 and 150 gives 1.
            if(game.ping < 60)
                bars = 3;
            else if(game.ping < 120)
                bars = 2;
            else if(game.ping < 180)
                bars = 1;
            else
                bars = 0;
            customObject.Set(_barsVariable, bars);
            // The shared buffer is cleared for each game. Its contents are handed to UpdateList
            // immediately, before the next game reuses it.
            _friendNames.Clear();
            for(int i = 0; i < game.friends.Count; i++) {
                _friendNames.Add(game.friends[i].name);
            }
            customObject.UpdateList(_friendNamesVariable, _friendNames);
        }

        private static void InitializeStarterPackTank(StarterPackTank tank, CustomObject customObject) {
            customObject.Set(_countVariable, tank.count);
            customObject.Set(_rarityVariable, (int)tank.tank.rarity);
            customObject.Set(_iconVariable, tank.tank.tankImage);
        }

        /// <summary>
        /// Builds a client transport configuration from the ticket's port, addresses, DNS name and
        /// ticket token, then loads the ticket's map scene.
        /// </summary>
        private static void OnGetTicket(Matchmaker.Ticket ticket) {
            NetworkTransportManager.configuration = NetworkTransportManagerConfiguration.GetClientConfiguration(ticket.port, ticket.ipV4, ticket.ipV6, ticket.dns, ticket.ticket);
            CoroutineHelper.StartCoroutineOnInstance(LoadGame(ticket.map, false));
        }

        /// <summary>
        /// Notifies subscribers, sends the error text to Unity Analytics as a custom event, and
        /// hides the loading screen shown by the caller that requested the ticket.
        /// </summary>
        private static void OnGetTicketFailed(string error) {

            if(onFindMatchError != null) onFindMatchError(error, "Please try again");

            Dictionary<string, object> errorMessage = new Dictionary<string, object>();
            errorMessage.Add("Error", (object)error);

            // Send error message
            UnityEngine.Analytics.Analytics.CustomEvent("Get_Ticket_Error",errorMessage);

            LoadingScreen.Hide();
        }

        /// <summary>
        /// Waits half a second of scaled game time before loading, while the loading screen is
        /// already up. An empty scene name falls back to the default game scene. The load itself is
        /// synchronous.
        /// </summary>
        static IEnumerator LoadGame(string sceneName, bool async) {
            yield return new WaitForSeconds(.5f);
            if(string.IsNullOrEmpty(sceneName)) sceneName = _gameSceneName;
            SceneManager.LoadScene(sceneName);
        }

        /// <summary>
        /// Each login restarts the starter pack delay and allows the popup to be shown again.
        /// </summary>
        private static void OnSocialUserLoggedIn() {
            _startupTime = Time.time;
            _starterPackPopupShown = false;
        }

        /// <summary>
        /// Lets the next daily chest refresh decide the VIP popup again.
        /// </summary>
        private static void OnSocialUserReset() {
            _promptedVIPChest = false;
        }

        /// <summary>
        /// Any scene whose name contains "Map" becomes the active scene. Objects created later then
        /// go into it, and its lighting settings apply.
        /// </summary>
        private static void SceneLoaded(Scene scene, LoadSceneMode sceneMode) {
            if(scene.name.Contains("Map"))
                SceneManager.SetActiveScene(scene);
        }

        /// <summary>
        /// Publishes the selected region's refreshing state and, when the region is known, its
        /// games list. When the region is unknown, only the global refreshing flag is set and the
        /// previously published games stay. refresh asks the region for a new fetch first.
        /// </summary>
        private static void SetRegion(bool refresh) {
            Matchmaker.Region region;
            if(string.IsNullOrEmpty(_selectedRegion) || !Matchmaker.regions.TryGetValue(_selectedRegion, out region)) {
                _menuVariables.Set(_gamesRefreshingVariable, Matchmaker.refreshing);
            }
            else {
                if(refresh) region.Refresh();
                // The games list shows as refreshing while either the region or the matchmaker as
                // a whole is refreshing.
                _menuVariables.Set(_gamesRefreshingVariable, region.refreshing || Matchmaker.refreshing);

                _menuVariables.UpdateList(_gamesVariable, region.games, InitializeGame);
            }
        }
    }
}
