// Menus and screens (src/Game/UI outside HUD): each job driven through the screens' own code, their
// buttons clicked through the engine stand-in, the backend answering from the PlayFab stand-in's
// state in a fresh file per test. The tests rely on the shipped data (the UIDesigner assets, the
// Localization asset, the store's currency assets) and register the title catalogue's tank (CatalogTank).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Game;
using Game.Drops;
using Game.TankComponents;
using Game.TankComponents.Progression;
using Game.UI;
using PlayFab;
using Social;
using StandIn;
using TMPro;
using UIDesigner;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Utilities.Input;
using Utilities.Networking;
using Xunit;
using Object = UnityEngine.Object;
using TankSettings = Game.TankComponents.Settings.Tank;
using TankPlayer = Game.TankPlayer;

public class MenusTests : IDisposable
{
	/// <summary>No game callback threw during the test.</summary>
	public void Dispose () { Assert.Equal ("", string.Join ("\n", Host.exceptions)); }

	#region Scene building (the host's part)
	/// <summary>Fresh engine, fresh backend state, nobody logged in, the shipped assets read afresh. The game
	/// statics built from the last test's assets (asset lists, the progression, the updaters' collections) are
	/// built again.</summary>
	static List<string> Begin ()
	{
		Host.Reset ();
		PlayFabSettings.StateFilePath = Path.Combine (Path.GetTempPath (), "menus-test-" + Guid.NewGuid ().ToString ("N") + ".json");
		PlayFabSettings.TitleDataFilePath = Path.Combine (AppContext.BaseDirectory, "PlayFab", "TitleData.json");
		SetStatic (typeof (GlobalVariableCollection), "_variableCollections", null);
		SetStatic (typeof (EventListScriptableObject), "_eventLists", null);
		SetStatic (typeof (TankSettings), "_statics", null);
		SetStatic (typeof (Drop<Chest>), "_statics", null);
		SetStatic (typeof (Drop<Engram>), "_statics", null);
		SetStatic (typeof (StoreItemCurrencySettings), "_statics", null);
		CatalogTank ();
		// The progression is built once per process, from the tanks of the first test: it gets this test's.
		var progression = SocialUserTankUpgradeProgressCollection.progressionCollection;
		typeof (SocialUserTankUpgradeProgressCollection).GetProperty ("progressionCollection").SetValue (null,
			new TankUpgradeProgressCollection { onRefreshed = progression.onRefreshed, onTankUpgraded = progression.onTankUpgraded });
		SocialUserTankUpgradeProgressCollection.store.tankStoreItems.Clear ();
		// The UIDesigner updaters start again (on the engine's start hooks) with this test's collections, then
		// the last test's user logs out.
		Host.Start ("Boot", null);
		SocialUser.localUser.Reset ();
		var loaded = new List<string> ();
		SceneManager.sceneLoaded += (scene, mode) => loaded.Add (scene.name);
		return loaded;
	}

	static void SetStatic (Type type, string field, object value)
	{
		type.GetField (field, BindingFlags.NonPublic | BindingFlags.Static).SetValue (null, value);
	}

	internal static string LogIn (string device)
	{
		PlayerPrefs.SetString ("BackendDeviceId", device);
		SocialUser.localUser.Reset ();
		SocialUser.localUser.DeviceLogIn ();
		Assert.True (SocialUser.localUser.loggedIn);
		return SocialUser.localUser.playerId;
	}

	static GlobalVariableCollection Variables (string name) { return GlobalVariableCollection.variableCollections[name]; }

	/// <summary>Leaf widgets a screen's fields are filled with when the test leaves them empty.</summary>
	static readonly Type[] _widgets = {
		typeof (StoreItemTankInfo), typeof (StoreItemCurrencyInfo), typeof (TankNextUpgradeProgressBar), typeof (TankStatIndicator),
		typeof (TankStatProgressBar), typeof (UpgradeTankButton), typeof (ChestOpenSequence), typeof (ChestOpenTankCard), typeof (NewTankPopup)
	};

	/// <summary>A component on a new inactive UI object (under parent if given); set fills what the test
	/// cares about, then every empty object, engine-UI and widget field gets a child object of its own.</summary>
	static T Make<T> (Action<T> set = null, Transform parent = null) where T : Component
	{
		var go = new GameObject (typeof (T).Name);
		go.SetActive (false);
		go.AddComponent<RectTransform> ();
		if (parent != null) go.transform.SetParent (parent, false);
		var c = go.AddComponent<T> ();
		if (set != null) set (c);
		Fill (c, 0);
		return c;
	}

	static void Fill (Component c, int depth)
	{
		foreach (var f in c.GetType ().GetFields (BindingFlags.Instance | BindingFlags.Public))
		{
			var t = f.FieldType;
			if (!typeof (Object).IsAssignableFrom (t) || f.GetValue (c) as Object != null || f.DeclaringType.Assembly == typeof (GameObject).Assembly) continue;
			var child = new GameObject (f.Name);
			child.AddComponent<RectTransform> ();
			if (t == typeof (GameObject)) { child.transform.SetParent (c.transform, false); f.SetValue (c, child); continue; }
			if (t == typeof (Transform) || t == typeof (RectTransform)) { child.transform.SetParent (c.transform, false); f.SetValue (c, child.transform); continue; }
			if (t == typeof (TweenVisibleBase)) t = typeof (TweenVisible);
			else if (t == typeof (Graphic)) t = typeof (Image);
			bool engine = t.Assembly == typeof (GameObject).Assembly || t.Assembly == typeof (TextMeshProUGUI).Assembly;
			if (!typeof (Component).IsAssignableFrom (t) || t.IsAbstract || !(engine || t == typeof (TweenVisible) || t.Namespace == "UI" || (depth < 2 && _widgets.Contains (t))))
			{
				Object.DestroyImmediate (child);
				continue;
			}
			child.transform.SetParent (c.transform, false);
			// A tweened popup starts hidden, as in a scene.
			if (t == typeof (TweenVisible)) child.SetActive (false);
			var w = child.AddComponent (t);
			f.SetValue (c, w);
			if (!engine) Fill (w, depth + 1);
		}
	}

	/// <summary>Activates the object: Awake and OnEnable run now, Start on the next frame.</summary>
	static T Live<T> (T c) where T : Component
	{
		c.gameObject.SetActive (true);
		return c;
	}

	/// <summary>A prefab asset holding a component, its fields filled as Make does.</summary>
	static T Prefab<T> (Action<T> set = null) where T : Component
	{
		var go = Host.NewPrefab (typeof (T).Name);
		go.AddComponent<RectTransform> ();
		var c = go.AddComponent<T> ();
		if (set != null) set (c);
		Fill (c, 0);
		return c;
	}

	static void Click (Selectable control)
	{
		((IPointerClickHandler)control).OnPointerClick (new PointerEventData (EventSystem.current));
	}

	/// <summary>A scene button wired to a handler, clicked.</summary>
	static void Press (UnityAction handler)
	{
		var button = new GameObject ("Button").AddComponent<Button> ();
		button.onClick.AddListener (handler);
		Click (button);
	}

	/// <summary>The title catalogue's tank ("VariantSettings_StandardHeal", a common tier-0 tank with one upgrade
	/// per common upgrade cost), as its asset would hold it: one level, its stats and an ability prefab.</summary>
	static void CatalogTank ()
	{
		var stats = ScriptableObject.CreateInstance<Game.TankComponents.Settings.Stats> ();
		stats.stats = new Game.TankComponents.Stats { maxHealth = 100, maxVelocity = 5f };
		stats.healthBars = stats.speedBars = 3;
		var level = ScriptableObject.CreateInstance<Game.TankComponents.Settings.Level> ();
		level.stats = stats;
		var tank = ScriptableObject.CreateInstance<TankSettings> ();
		tank.name = "VariantSettings_StandardHeal";
		tank.displayName = "Standard";
		tank.description = "Heals its team.";
		tank.levelProgression = ScriptableObject.CreateInstance<Game.TankComponents.Settings.LevelProgression> ();
		tank.levelProgression.levels = new[] { level };
		tank.upgradeProgression = ScriptableObject.CreateInstance<Game.TankComponents.Settings.UpgradeProgression> ();
		tank.upgradeProgression.upgrades = Enumerable.Range (1, 3).Select (i => {
			var upgrade = ScriptableObject.CreateInstance<Game.TankComponents.Settings.Upgrade> ();
			upgrade.description = "Upgrade " + i;
			return upgrade;
		}).ToArray ();
		var ability = typeof (TankSettings).GetField ("abilityPrefab");
		ability.SetValue (tank, Host.NewPrefab ("Ability").AddComponent (ability.FieldType));
		Host.RegisterResource ("Tanks/" + tank.name, tank);
	}

	static TankSettings StandardTank () { return TankSettings.sortedTanks["VariantSettings_StandardHeal"]; }

	/// <summary>A chest of the title data (the shipped asset, else a new one), shown by a chest model that
	/// opens at once.</summary>
	static Chest ChestAsset (string name, bool tiered)
	{
		var chest = Drop<Chest>.Get (tiered ? name + "_Tier0" : name);
		if (chest == null)
		{
			chest = ScriptableObject.CreateInstance<Chest> ();
			chest.name = name;
			chest.ignoreTier = !tiered;
			chest.hoursToUnlock = 1f;
			Host.RegisterResource ("Chests/" + name, chest);
			SetStatic (typeof (Drop<Chest>), "_statics", null);
		}
		chest.openModel = Prefab<ChestOpenModel> ();
		return chest;
	}

	static void TutorialChest () { ChestAsset ("TutorialChest", false); }
	/// <summary>Host.Reset destroys the objects the Matchmaker made once, in its static constructor.</summary>
	static void RestoreMatchmakerListener ()
	{
		var go = new GameObject ("_matchmakerSceneListener");
		Object.DontDestroyOnLoad (go);
		SetStatic (typeof (Game.Matchmaking.Matchmaker), "_sceneListener", go.AddComponent<Game.Matchmaking.MatchmakerSceneListener> ());
	}

	/// <summary>An in-game tutorial's group of one message, shown while the conditions hold.</summary>
	static Game.UI.Tutorial.InGame.TutorialMessageGroup Group (string text, params Game.UI.Tutorial.InGame.TutorialMessageGroupConditions[] conditions)
	{
		var message = ScriptableObject.CreateInstance<TutorialMessage> ();
		message.message = text;
		return new Game.UI.Tutorial.InGame.TutorialMessageGroup { messages = new[] { message }, conditions = conditions };
	}

	/// <summary>A menu scene: the menu, the error popup and (if tutorialScene is set) a tutorial not played yet.</summary>
	static Menu MenuScene (string tutorialScene = null)
	{
		Live (Make<ErrorPopup> ());
		if (tutorialScene != null)
		{
			Live (Make<Game.UI.Tutorial.InGame.Tutorial> (t => { t.tutorialScene = tutorialScene; t.messageGroups = new[] { Group ("Tap play to learn to drive") }; }));
		}
		return Live (Make<Menu> ());
	}
	static StoreListItemTankRarityConfiguration[] RarityConfigurations ()
	{
		return Enumerable.Range (0, 4).Select (i => new StoreListItemTankRarityConfiguration ()).ToArray ();
	}
	#endregion

	[Fact]
	public void LoginScreenRetriesAfterAFailureHidesOnSuccessAndNamesThePlayer ()
	{
		Begin ();
		PlayerPrefs.SetString ("BackendDeviceId", "newcomer");
		string backend = PlayFabSettings.StateFilePath;
		PlayFabSettings.StateFilePath = Path.GetTempPath ();
		var login = Live (Make<LoginMenu> ());
		var guest = Live (Make<GooglePlayMenu> ());
		var setName = Live (Make<SetNameMenu> ());
		Host.Frame ();

		// The backend cannot be reached: the error and the retry button show.
		Assert.True (login.gameObject.activeSelf);
		Assert.True (login.errorText.gameObject.activeSelf);
		Assert.False (string.IsNullOrEmpty (login.errorText.text));
		Assert.True (login.retryButton.activeSelf);
		Assert.False (setName.gameObject.activeSelf);

		// Retry reaches the backend, which knows no account for this device: the guest choice logs in.
		PlayFabSettings.StateFilePath = backend;
		Press (login.OnRetryButtonClicked);
		Assert.True (guest.gameObject.activeSelf);
		Press (guest.OnGuestClicked);
		Assert.True (SocialUser.localUser.loggedIn);
		Assert.False (login.gameObject.activeSelf);
		// The new player got a generated name, remembered as the default one.
		Assert.Matches (new Regex ("^[A-Z][a-z]+[A-Z][a-z]+[0-9]+$"), SocialUser.localUser.name);
		Assert.Equal (SocialUser.localUser.name, PlayerPrefs.GetString (SetNameMenu.defaultNameKey));

		// The set-name screen saves a typed name.
		Press (setName.Show);
		Assert.Equal (SocialUser.localUser.name, setName.nameInputField.text);
		setName.nameInputField.text = "Commander";
		setName.setNameButton.onClick.AddListener (setName.SetName);
		Click (setName.setNameButton);
		Assert.Equal ("Commander", SocialUser.localUser.name);
		Assert.False (setName.gameObject.activeSelf);
	}
	[Fact]
	public void MenuShowsTheProgressionAndItsButtonsLoadTheGameThroughTheUpdater ()
	{
		var loaded = Begin ();
		Host.RegisterResource (LoadingScreen.loadingScreenPrefabPath, Prefab<LoadingScreen> ());
		TutorialChest ();
		Menu menu = null;
		Host.Start ("Menu", () => menu = MenuScene ());
		RestoreMatchmakerListener ();
		LogIn ("menu");
		SocialUserTankUpgradeProgressCollection.GiveTutorialChest (null);
		LogIn ("menu");
		SocialUser.localUser.SetName ("Menu Tester", null);
		Host.Frame ();

		// The menu variables follow the progression data; the menu shows the user name.
		var menuVariables = Variables ("MenuVariables");
		Assert.Equal (100, menuVariables.GetInt ("coins"));
		Assert.Equal (10, menuVariables.GetInt ("gems"));
		var chests = menuVariables.customObjectListVariables["chests"];
		Assert.Equal (4, chests.count);
		Assert.True (chests[0].value.GetBool ("occupied"));
		Assert.False (chests[0].value.GetBool ("locked"));
		Assert.False (chests[1].value.GetBool ("occupied"));
		Assert.Equal ("Menu Tester", menu.localUserName.text);
		Assert.True (menuVariables.GetBool ("tabsVisible"));
		Assert.True (menuVariables.GetBool ("topBarVisible"));
		Assert.False (menuVariables.GetBool ("inGame"));

		// Play asks the matchmaker for a ticket; with no server running it reports the failure.
		var popup = Object.FindObjectOfType<ErrorPopup> ();
		Press (menu.OnPlayButtonClicked);
		var loading = Object.FindObjectOfType<LoadingScreen> ();
		for (int i = 0; i < 2000 && !popup.shown; i++)
			Host.Frame ();
		Assert.True (popup.shown);
		Assert.Equal ("Please try again", popup.errorDescriptionText.text);
		Assert.False (loading.gameObject.activeSelf);

		// LAN joins this machine as a client and loads the game map.
		Press (menu.OnLANButtonClicked);
		Assert.True (loading.gameObject.activeSelf);
		Assert.Equal (NetworkTransportManagerState.Client, NetworkTransportManager.configuration.state);
		Host.Frames (40);
		Assert.Equal ("Map_02", loaded.Last ());

		// Back in a menu whose tutorial is not played yet, play goes to the tutorial as the host.
		Host.sceneLoading = name => { if (name == "Menu") menu = MenuScene ("Tutorial"); };
		MenuVariableUpdater.LoadMenu ();
		Host.Frame ();
		Assert.Equal ("Menu", loaded.Last ());
		var tutorial = Object.FindObjectOfType<Game.UI.Tutorial.InGame.Tutorial> ();
		Assert.True (tutorial.messageBox.activeSelf);
		Assert.Equal ("Tap play to learn to drive", tutorial.messageText.text);
		Press (menu.OnPlayButtonClicked);
		Host.Frames (40);
		Assert.Equal ("Tutorial", loaded.Last ());
		Assert.Equal (NetworkTransportManagerState.Host, NetworkTransportManager.configuration.state);

		// Host starts a local game as the host.
		MenuVariableUpdater.LoadMenu ();
		Host.Frame ();
		NetworkTransportManager.configuration = default (NetworkTransportManagerConfiguration);
		Press (menu.OnHostButtonClicked);
		Assert.Equal (NetworkTransportManagerState.Host, NetworkTransportManager.configuration.state);
		Host.Frames (40);
		Assert.Equal ("Map_02", loaded.Last ());
	}
	[Fact]
	public void ChosenChestSlotsUnlockOrOpenAndAnOpenedChestShowsOneCardPerReward ()
	{
		Begin ();
		TutorialChest ();
		ChestAsset ("WoodenChest", true);
		ChestAsset ("SilverChest", true);
		StandardTank ();
		Host.Start ("Menu", () => { });
		var player = LogIn ("chests");
		SocialUserTankUpgradeProgressCollection.GiveTutorialChest (null);
		BackendPlatform.Server.BackendServerAPI.GivePlayerChest (player, "local-script-password", r => { });
		LogIn ("chests");

		var popup = Live (Make<SelectedChestPopup> ());
		var inventory = Live (Make<Game.UI.ChestInventory> (i => {
			i.selectedChestPopup = popup;
			i.chests = Enumerable.Range (0, 4).Select (n => Live (Make<Game.UI.ChestInventoryChest> (null, i.transform))).ToArray ();
		}));
		var card = Prefab<ChestOpenTankCard> ();
		// The 3-D sequence is a scene object of its own, which hides itself at load.
		var sequence = Live (Make<ChestOpenSequence> (q => q.gameObject.AddComponent<Animation> ()));
		var menu = Live (Make<ChestOpenMenu> (m => {
			m.chestOpenSequence = sequence;
			m.commonTankCardPrefab = m.uncommonTankCardPrefab = m.rareTankCardPrefab = m.vipTankCardPrefab = card;
			m.coinCardPrefab = Prefab<ChestOpenCoinCard> ();
			m.gemsCardPrefab = Prefab<ChestOpenCoinCard> ();
			m.cardsAngle = 60f;
			m.cardsScreenWidth = 1f;
			m.cardsScreenDistance = 10f;
			m.minCardSpacingSubdivisions = 5;
		}));
		m_finished = 0;
		ChestOpenMenu.onFinishOpenChest += OnFinishOpenChest;
		Host.Frame ();

		// Slot 0 holds the unlocked tutorial chest, slot 1 a locked chest, the others are empty.
		Assert.True (inventory.chests[0].openButton.activeSelf);
		Assert.True (inventory.chests[1].unlockButton.activeSelf);
		Assert.False (inventory.chests[2].activeElements.activeSelf);

		// The locked chest opens the popup, whose timer button starts the unlock.
		Press (() => inventory.OnChestSelected (1));
		Assert.True (popup.gameObject.activeSelf);
		Press (popup.OnStartTimerButtonClicked);
		Assert.False (popup.gameObject.activeSelf);
		Assert.Equal (ChestInventoryChestState.Unlocking, SocialUserTankUpgradeProgressCollection.chestInventory.GetChest (1).state);
		Host.Frame ();
		Assert.True (inventory.chests[1].unlockInstantButton.activeSelf);

		// The unlocked chest opens: the sequence plays, then one card for the coins and one for the tanks.
		Press (() => inventory.OnChestSelected (0));
		Assert.True (ChestOpenMenu.openingChest);
		Assert.Equal (2, menu.cardsParent.childCount);
		Assert.Equal ("20", menu.cardsParent.GetComponentInChildren<ChestOpenCoinCard> (true).amountText.text);
		Assert.Equal ("x2", menu.cardsParent.GetComponentInChildren<ChestOpenTankCard> (true).countText.text);
		Assert.False (menu.cardsParent.gameObject.activeSelf);
		Host.Frames (120);
		Assert.True (menu.cardsParent.gameObject.activeSelf);
		Assert.True (menu.continueButton.enabled);
		Assert.Null (SocialUserTankUpgradeProgressCollection.chestInventory.GetChest (0).chest);
		Assert.Equal (2, SocialUserTankUpgradeProgressCollection.progressionCollection[StandardTank ()].collectionCount);

		// Continue shows the new tank, whose next button closes the screen.
		menu.continueButton.onClick.AddListener (menu.OnContinueClicked);
		Click (menu.continueButton);
		Assert.True (menu.newTankPopup.gameObject.activeSelf);
		Assert.Equal (StandardTank ().displayName, menu.newTankPopup.tankName.text);
		Press (menu.newTankPopup.OnNextClicked);
		Host.Frames (60);
		Assert.False (menu.gameObject.activeSelf);
		Assert.False (ChestOpenMenu.openingChest);
		Assert.Equal (1, m_finished);
		ChestOpenMenu.onFinishOpenChest -= OnFinishOpenChest;
	}

	static int m_finished;
	static void OnFinishOpenChest () { m_finished++; }
	[Fact]
	public void EngramsDropThenOpenWhereTappedEachShowingItsCard ()
	{
		Begin ();
		// The engram model: a sphere to tap and the pieces it bursts into.
		var engram = Drop<Engram>.Get ("Engram_Tier0");
		engram.openModel = Prefab<EngramOpenModel> (m => {
			m.gameObject.AddComponent<SphereCollider> ();
			// EngramOpenModel hides Component.transform behind a property set in its Awake.
			m.openExplosion = Host.NewPrefab ("Explosion", ((Component)m).transform).AddComponent<RigidbodyExplosion> ();
		});
		var player = LogIn ("engrams");
		for (int i = 0; i < 2; i++)
			BackendPlatform.Server.BackendServerAPI.GivePlayerEngram (player, "local-script-password", r => { });
		LogIn ("engrams");
		Assert.Equal (2, SocialUserTankUpgradeProgressCollection.engramInventory.engrams);
		var menu = Live (Make<EngramOpenMenu> (m => {
			m.engramArea = new Rect (-2f, -1f, 4f, 2f);
			m.engramDistance = 10f;
			m.engramDropTime = 0.2f;
			m.engramDropDelay = 0.1f;
			m.commonTankCardPrefab = m.uncommonTankCardPrefab = m.rareTankCardPrefab = Prefab<ChestOpenTankCard> ();
			m.coinCardPrefab = Prefab<ChestOpenCoinCard> ();
		}));
		int finished = 0;
		Action onFinish = () => finished++;
		EngramOpenMenu.onFinishOpenEngrams += onFinish;

		// As the spawn menu does: the engrams drop, then the double prompt; declining opens them as they are.
		EngramOpenMenu.instance.OpenEngrams ();
		Assert.True (EngramOpenMenu.openingEngrams);
		Host.Frames (30);
		Press (menu.OnDenyDoubleEngrams);
		Host.Frames (30);
		var models = menu.GetComponentsInChildren<EngramOpenModel> ();
		Assert.Equal (2, models.Length);
		Assert.Equal (0, SocialUserTankUpgradeProgressCollection.engramInventory.engrams);

		// A tap on each engram opens it and puts its card (the tank it held) in its place.
		HostInput.SetMouseButton (0, true);
		foreach (var model in models)
		{
			var viewport = menu.engramOpenCamera.WorldToViewportPoint (model.transform.position);
			HostInput.SetMousePosition (new Vector3 (viewport.x * Screen.width, viewport.y * Screen.height));
			Host.Frame ();
			Assert.True (model.opened);
			Assert.Contains (Object.FindObjectsOfType<ChestOpenTankCard> (), c => c.transform.position == model.transform.position);
		}
		HostInput.SetMouseButton (0, false);
		Host.Frame ();
		Assert.Equal (2, Object.FindObjectsOfType<ChestOpenTankCard> ().Length);
		Assert.Equal (2, SocialUserTankUpgradeProgressCollection.progressionCollection[StandardTank ()].collectionCount);

		// Continue closes the screen (neither card brought the whole collection, so no tank counts as new).
		Assert.True (menu.continueButton.enabled);
		Press (menu.Continue);
		Assert.False (menu.newTankPopup.gameObject.activeSelf);
		Host.Frames (60);
		Assert.False (EngramOpenMenu.openingEngrams);
		Assert.False (menu.gameObject.activeSelf);
		Assert.Equal (1, finished);
		EngramOpenMenu.onFinishOpenEngrams -= onFinish;
	}

	[Fact]
	public void StoreOffersAskForConfirmationThenBuyAndMissingCoinsOfferTheStoreTab ()
	{
		Begin ();
		var tank = StandardTank ();
		// Common tank offers: five copies for 150 coins, more than a new player's 100.
		PlayFabServerAPI.SetTitleData (new PlayFab.ServerModels.SetTitleDataRequest {
			Key = "TankStore", Value = "{\"Slots\": 3, \"Hours\": 24, \"Prices\": {\"Common\": {\"Currency\": \"CN\", \"Cost\": 150, \"Count\": 5}}}"
		}, r => { }, e => Assert.Fail (e.ErrorMessage));
		var tankConfirmation = Live (Make<TankStorePurchaseConfirmation> (c => c.info = Make<StoreItemTankInfo> (i => i.rarityConfigurations = RarityConfigurations (), c.transform)));
		var currencyConfirmation = Live (Make<CurrencyStorePurchaseConfirmation> ());
		var notEnough = Live (Make<CurrencyPopup> ());
		var result = Live (Make<PurchasePopup> (p => p.tankRarityBackgrounds = new Sprite[4]));
		var tankOffer = Live (Make<StoreListItemTank> (o => o.info = Make<StoreItemTankInfo> (i => i.rarityConfigurations = RarityConfigurations (), o.transform)));
		var coinOffer = Live (Make<StoreListItemCurrency> ());
		LogIn ("buyer");
		var store = SocialUserTankUpgradeProgressCollection.store;
		var progression = SocialUserTankUpgradeProgressCollection.progressionCollection;
		Assert.Equal (100, progression.coins);

		// The tank offer asks first; the coins fall short, so the store tab is offered.
		tankOffer.Refresh (store.tankStoreItems[0], 0);
		Press (tankOffer.OnClicked);
		Assert.True (tankConfirmation.tweenVisible.visible);
		Press (tankConfirmation.OnClicked);
		Assert.False (tankConfirmation.tweenVisible.visible);
		Assert.Equal (0, progression[tank].collectionCount);
		Assert.True (notEnough.tweenVisible.visible);
		Assert.Equal ("Not Enough Coins", notEnough.title.text);
		Press (notEnough.OnYesClicked);
		Assert.Equal (3, Variables ("MenuVariables").GetInt ("selectedTab"));

		// A coin offer (1000 coins for 10 gems) is soft currency: it asks, then buys from the coin list.
		coinOffer.Refresh (store.coinStoreItems[0], StoreListCategoryCurrencyType.Coins, 0);
		Press (coinOffer.OnClicked);
		Assert.True (currencyConfirmation.tweenVisible.visible);
		Press (currencyConfirmation.OnClicked);
		Assert.Equal (1100, progression.coins);
		Assert.Equal (0, progression.gems);

		// Now the tank offer buys through the progression and shows the result.
		Press (tankOffer.OnClicked);
		Press (tankConfirmation.OnClicked);
		Assert.Equal (950, progression.coins);
		Assert.Equal (5, progression[tank].collectionCount);
		Assert.True (result.box.visible);
		Assert.False (store.tankStoreItems[0].available);
	}

	[Fact]
	public void TankListGroupsTanksByTierAndThePopupUsesOrUpgradesAnOwnedTank ()
	{
		Begin ();
		TutorialChest ();
		var tank = StandardTank ();
		Host.Start ("Menu", () => { });
		LogIn ("garage");
		SocialUserTankUpgradeProgressCollection.GiveTutorialChest (null);
		SocialUserTankUpgradeProgressCollection.OpenChest (0, false);
		var progress = SocialUserTankUpgradeProgressCollection.progressionCollection[tank];
		Assert.Equal (2, progress.collectionCount);
		Assert.Equal (120, SocialUserTankUpgradeProgressCollection.progressionCollection.coins);
		// No tank chosen yet.
		PlayerPrefs.SetInt (TankSettings.selectedTankSettingsPreference, -1);

		var canvas = new GameObject ("Canvas");
		canvas.AddComponent<RectTransform> ();
		canvas.AddComponent<Canvas> ();
		var tier = Prefab<TankListTier> ();
		var entry = Prefab<TankListTank> (t => t.gameObject.AddComponent<Button> ());
		var popup = Live (Make<TankListSelectedTankPopup> (p => {
			p.installedUpgradesString = new LocalizedString { defaultText = "{0}" };
			p.rarityBackgroundSprites = new Sprite[4];
			p.rarityIconSprites = new Sprite[4];
			p.upgradeIndicators = tank.upgradeProgression.upgrades.Select (u => Make<TankUpgradeIndicator> (null, p.transform)).ToArray ();
		}));
		var list = Make<TankList> (l => {
			l.listElementPrefab = tier.gameObject;
			l.tankPrefab = entry;
			l.popup = popup;
			l.rows = 1;
			var content = new GameObject ("Content").AddComponent<RectTransform> ();
			content.SetParent (l.transform, false);
			l.gameObject.AddComponent<ScrollRect> ().content = content;
		}, canvas.transform);
		popup.list = list;
		Live (list);
		Host.Frame ();

		// One row per tier; the tank sits in its tier's row, usable since it is owned.
		var rows = list.GetComponentsInChildren<TankListTier> ();
		Assert.Equal (TankSettings.tiers.Length, rows.Length);
		var shown = rows.SelectMany (r => r.GetComponentsInChildren<TankListTank> ()).ToArray ();
		Assert.Equal (TankSettings.enabledTanks.Count, shown.Length);
		var tankField = typeof (TankListTank).GetField ("_tank", BindingFlags.NonPublic | BindingFlags.Instance);
		var ownedEntry = shown.Single (t => tankField.GetValue (t) == (object)tank);
		Assert.Equal (tank.tier, ownedEntry.GetComponentInParent<TankListTier> ().item.tier);
		Assert.True (ownedEntry.GetComponent<Button> ().interactable);

		// Clicking it opens the details popup, whose use button selects the tank.
		Press (ownedEntry.OnClicked);
		Assert.True (popup.tweenVisible.visible);
		Assert.Equal (tank.displayName, popup.tankName.text);
		Assert.True (popup.useButton.activeSelf);
		Press (popup.OnUseClicked);
		Assert.Same (tank, TankSettings.selectedSettings);
		Assert.False (popup.useButton.activeSelf);

		// Two copies and 20 coins buy the first upgrade.
		Assert.True (popup.upgradeTankButton.interactable);
		Click (popup.upgradeTankButton);
		Assert.Equal (1, SocialUserTankUpgradeProgressCollection.progressionCollection[tank].upgradeLevel);
		Assert.Equal (100, SocialUserTankUpgradeProgressCollection.progressionCollection.coins);
		Assert.Equal (0, SocialUserTankUpgradeProgressCollection.progressionCollection[tank].collectionCount);
		Assert.Equal ("1/" + tank.upgradeProgression.upgrades.Length, popup.installedUpgrades.text);
	}
	[Fact]
	public void FriendCategoriesFollowTheSocialUserTheirButtonsActOnItAndTheLeaderboardTabRefreshes ()
	{
		Begin ();
		var me = LogIn ("me");
		SocialUser.localUser.SetName ("Me", null);
		var pal = LogIn ("pal");
		SocialUser.localUser.SetName ("Pal", null);
		SocialUser.localUser.SendFriendRequest (me);
		LogIn ("asker");
		SocialUser.localUser.SetName ("Asker", null);
		SocialUser.localUser.SendFriendRequest (me);
		foreach (var score in new[] { Tuple.Create (me, 5), Tuple.Create (pal, 9) })
			PlayFabServerAPI.UpdatePlayerStatistics (new PlayFab.ServerModels.UpdatePlayerStatisticsRequest {
				PlayFabId = score.Item1, Statistics = new List<PlayFab.ServerModels.StatisticUpdate> { new PlayFab.ServerModels.StatisticUpdate { StatisticName = "Kills", Value = score.Item2 } }
			}, null, e => Assert.Fail (e.ErrorMessage));
		var board = ScriptableObject.CreateInstance<LeaderboardSettings> ();
		board.leaderboardName = "Kills";
		board.maxCount = 10;
		Host.RegisterResource ("Leaderboards/Kills", board);

		FriendsList friends = null;
		LeaderboardTabButton leaderboardTab = null;
		Host.Start ("Menu", () => {
			var requests = new FriendsListFriendCategorySettings { name = "Friend Requests", friendStatus = SocialUserFriendStatus.ReceievedRequest, onlineStatus = SocialUserOnlineStatus.Offline, friendPrefab = Prefab<FriendsListFriendReceivedRequest> () };
			var offline = new FriendsListFriendCategorySettings { name = "Offline", friendStatus = SocialUserFriendStatus.Friends, onlineStatus = SocialUserOnlineStatus.Offline, friendPrefab = Prefab<FriendsListFriendOffline> () };
			friends = Live (Make<FriendsList> (l => {
				l.categorySettings = new List<FriendsListFriendCategorySettings> { requests, offline };
				l.listElementPrefab = Prefab<FriendsListFriendCategory> ().gameObject;
				// FriendsList hides Component.transform behind a property set in its Awake.
				var transform = ((Component)l).transform;
				l.unfriendPopup = Make<FriendsListUnfriendPopup> (null, transform);
				l.rows = 1;
				var content = new GameObject ("Content").AddComponent<RectTransform> ();
				content.SetParent (transform, false);
				l.gameObject.AddComponent<ScrollRect> ().content = content;
			}));
			leaderboardTab = Live (Make<LeaderboardTabButton> (b => b.tab = Make<MenuTab> ()));
		});
		LogIn ("me");
		Func<string[]> requestNames = () => friends.GetComponentsInChildren<FriendsListFriendReceivedRequest> ().Select (f => f.nameText.text).OrderBy (n => n).ToArray ();
		Func<string[]> offlineNames = () => friends.GetComponentsInChildren<FriendsListFriendOffline> ().Select (f => f.nameText.text).ToArray ();

		// Both requests are listed in their category, also in the UIDesigner lists.
		Assert.Equal (new[] { "Asker", "Pal" }, requestNames ());
		Assert.Empty (offlineNames ());
		Assert.Equal (2, Variables ("SocialVariables").customObjectListVariables["receivedFriendRequests"].count);

		// Accept one, decline the other: the accepted friend moves to the offline friends.
		Press (friends.GetComponentsInChildren<FriendsListFriendReceivedRequest> ().Single (f => f.nameText.text == "Pal").OnAcceptClicked);
		Press (friends.GetComponentsInChildren<FriendsListFriendReceivedRequest> ().Single (f => f.nameText.text == "Asker").OnDeclineClicked);
		Assert.Empty (requestNames ());
		Assert.Equal (new[] { "Pal" }, offlineNames ());
		Assert.Equal (SocialUserFriendStatus.Friends, SocialUser.localUser.friends[pal].friendStatus);

		// Unfriend asks first.
		Press (friends.GetComponentsInChildren<FriendsListFriendOffline> ().Single ().OnUnFriendClicked);
		Assert.True (friends.unfriendPopup.tweenVisible.visible);
		Press (friends.unfriendPopup.OnYesClicked);
		Assert.Equal (0, SocialUser.localUser.friends.count);
		Assert.Empty (offlineNames ());
		Press (friends.ShareFriendInviteLink);

		// Opening the leaderboard tab refreshes the leaderboards, which the UIDesigner list shows.
		PlayFabServerAPI.UpdatePlayerStatistics (new PlayFab.ServerModels.UpdatePlayerStatisticsRequest {
			PlayFabId = pal, Statistics = new List<PlayFab.ServerModels.StatisticUpdate> { new PlayFab.ServerModels.StatisticUpdate { StatisticName = "Kills", Value = 12 } }
		}, null, e => Assert.Fail (e.ErrorMessage));
		leaderboardTab.onClick.AddListener (() => leaderboardTab.OnTabSelected (leaderboardTab.tab));
		Click (leaderboardTab);
		Assert.True (leaderboardTab.selected);
		var players = Variables ("LeaderboardVariables").customObjectListVariables["leaderboards"][0].value.customObjectListVariables["players"];
		Assert.Equal ("Pal", players[0].value.GetString ("name"));
		Assert.Equal (1, players[0].value.GetInt ("rank"));
		Assert.Equal (12, players[0].value.GetInt ("score"));
		Assert.True (players[1].value.GetBool ("localUser"));
	}
	/// <summary>A finger on the touch screen: down at from, moved to to over frames, held there.</summary>
	static void Finger (Vector2 from, Vector2 to, int frames)
	{
		for (int i = 0; i <= frames; i++)
		{
			HostInput.SetTouches (new Touch { fingerId = 0, phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved, position = Vector2.Lerp (from, to, (float)i / frames) });
			Host.Frame ();
		}
	}

	[Fact]
	public void InGameTheSpawnMenuSpawnsWhereTappedTeamsFormMarkersFollowTanksAndJoysticksFollowTheInput ()
	{
		TankWorld.Start (NetworkTransportManagerConfiguration.GetLocalHostConfiguration ());
		// The touch input controller (in place of TankWorld's scripted one), on the shipped input configuration.
		var input = Host.NewPrefab ("TankPlayerControllerInput").AddComponent<TankPlayerControllerInput> ();
		input.cameraPrefab = Resources.Load<TankPlayerController> ("TankPlayerControllerInput").cameraPrefab;
		input.moveJoystick = "moveJoystick";
		input.aimJoystick = "aimJoystick";
		Host.RegisterResource ("TankPlayerControllerInput", input);
		new GameObject ("InputManager").AddComponent<InputManager> ().settings.allowedInputs = 6;
		// The map of this scene spans (-50, -50) to (50, 50), drawn on a 100 x 100 image: a marker's position is the world's.
		var mapSettings = ScriptableObject.CreateInstance<MapSettings> ();
		mapSettings.mapImage = new Texture2D (100, 100);
		mapSettings.mapArea = new Rect (-50f, -50f, 100f, 100f);
		Host.RegisterResource ("Map", mapSettings);
		PlayerPrefs.SetInt (TankSettings.selectedTankSettingsPreference, Array.IndexOf (TankSettings.tanks, TankWorld.tank));

		// The game scene's UI, each part a live object of the canvas (the menus hide themselves at load).
		var teamList = Live (Make<TeamSelectionList> (l => {
			l.listElementPrefab = Prefab<TeamSelectionListElement> (e => e.info = Make<TeamInfo> (null, e.transform)).gameObject;
			var content = new GameObject ("Content").AddComponent<RectTransform> ();
			content.SetParent (l.transform, false);
			l.gameObject.AddComponent<ScrollRect> ().content = content;
		}));
		var teamMenu = Make<TeamManagementMenu> (t => { t.teamSelectionList = teamList; t.playerTeamInfo = Make<TeamInfo> (null, t.transform); });
		var spawnMenu = Make<SpawnMenu> (s => {
			s.teamArea = Live (Make<SpawnMenuTeamArea> (null, s.transform));
			s.spawnPointSelector = Live (Make<SpawnMenuSpawnPointSelector> (p => p.playerImages = Enumerable.Range (0, 3).Select (i => Live (Make<SpawnMenuSpawnPointSelectorPlayer> (null, p.transform))).ToArray (), s.transform));
			s.leaderboard = Live (Make<Game.UI.HUD.Leaderboard> (l => l.participantPrefab = Prefab<Game.UI.HUD.LeaderboardParticipant> ()));
			s.teamMenu = teamMenu;
			s.coinChestPopup = Make<CoinChestPopup> (null, s.transform);
		});
		teamMenu.spawnMenu = spawnMenu;
		var map = Make<Map> (m => m.controlPointIndicatorPrefab = m.teammateIndicatorPrefab = Prefab<MapIndicator> ());
		map.mapImage.GetComponent<RectTransform> ().sizeDelta = new Vector2 (100f, 100f);
		var arrows = Make<TankObjectiveIndicatorManager> (a => { a.objectiveIndicatorPrefab = Prefab<Game.UI.TankObjectiveIndicator> (); a.screenRadius = 0.4f; });
		var joysticks = Make<JoystickManager> (j => j.aimJoystick = Live (Make<Joystick> (null, j.transform)));
		var pause = Make<PopupMenu> ();
		foreach (var c in new Component[] { Make<SplashMenu> (), teamMenu, spawnMenu, map, arrows, joysticks, pause })
		{
			c.GetComponent<RectTransform> ().sizeDelta = new Vector2 (Screen.width, Screen.height);
			Live (c);
		}
		Host.Frames (10);

		// The splash gave the player the chosen tank; the spawn menu is up over the spawn point.
		var controller = TankPlayerController.localPlayerController;
		Assert.Same (TankWorld.tank, controller.player.tankSettings);
		Assert.True (spawnMenu.gameObject.activeSelf);

		// A tap beside the spawn point spawns the tank there.
		var point = (Vector2)controller.player.currentSpectateTarget.transform.position + new Vector2 (3f, 2f);
		var viewport = controller.cameraFollowCamera.WorldToViewportPoint (point);
		HostInput.SetMousePosition (new Vector3 (viewport.x * Screen.width, viewport.y * Screen.height));
		Press (spawnMenu.OnClick);
		Assert.False (spawnMenu.gameObject.activeSelf);
		Host.Frames (5);
		Assert.True (Vector2.Distance (point, controller.tank.transform.position) < 0.1f);

		// The joysticks show with the tank; the move stick follows the finger (screen-sized canvas: local = screen
		// position less the centre), then rests again.
		Assert.True (joysticks.gameObject.activeSelf);
		var rest = joysticks.moveIndicator.localPosition;
		var centre = new Vector2 (Screen.width, Screen.height) * 0.5f;
		var finger = new Vector2 (Screen.width * 0.1f, Screen.height * 0.2f);
		Finger (finger, finger + new Vector2 (10f, 5f), 5);
		Assert.True (Vector2.Distance (finger + new Vector2 (10f, 5f) - centre, joysticks.moveIndicator.localPosition) < 0.01f);
		HostInput.SetTouches ();
		Host.Frames (2);
		Assert.Equal (rest, joysticks.moveIndicator.localPosition);
		// Regaining focus mid-game keeps the cursor confined: the closed pause popup leaves it alone.
		Host.SendApplicationFocus (true);
		Host.Frames (2);
		Assert.Equal (CursorLockMode.Confined, Cursor.lockState);

		// The pause popup's yes destroys the tank: the spawn menu is back with the respawn countdown, then the message.
		Press (pause.Show);
		Press (pause.OnYesClicked);
		for (int i = 0; i < 600 && !spawnMenu.gameObject.activeSelf; i++)
			Host.Frame ();
		Assert.Null (controller.tank);
		Assert.True (spawnMenu.gameObject.activeSelf);
		Assert.False (joysticks.gameObject.activeSelf);
		Host.Frame ();
		Assert.True (spawnMenu.respawnTimer.gameObject.activeSelf);
		Assert.False (spawnMenu.respawnMessage.activeSelf);
		Assert.Equal (Mathf.CeilToInt (controller.player.timeUntilNextRespawn).ToString (), spawnMenu.respawnTimer.text);
		Host.Frames (3 * 30);
		Assert.False (spawnMenu.respawnTimer.gameObject.activeSelf);
		Assert.True (spawnMenu.respawnMessage.activeSelf);

		// A second local player (an AI) has founded a team of its own. The team menu lists both teams, the other one
		// with a join button; its create button gives the player a team of its own, then the join button joins the AI.
		TankPlayer.CreateLocalPlayer ();
		var ai = TankPlayer.GetPlayer (1);
		Press (teamMenu.Show);
		Host.Frames (2);
		Func<TankPlayerTeam.TankPlayerTeamReference, TeamSelectionListElement> row = team => teamList.GetComponentsInChildren<TeamSelectionListElement> ().Single (r => r.item == team);
		Assert.Equal (2, teamList.GetComponentsInChildren<TeamSelectionListElement> ().Length);
		Assert.False (row (controller.player.team).joinButton.gameObject.activeSelf);
		Assert.True (row (ai.team).joinButton.gameObject.activeSelf);
		Press (teamList.CreateTeam);
		Host.Frames (2);
		Assert.True (controller.player.ownsTeam);
		Assert.Equal (2, teamList.GetComponentsInChildren<TeamSelectionListElement> ().Length);
		Press (row (ai.team).JoinTeam);
		Host.Frames (2);
		Assert.Equal (ai.team, controller.player.team);
		Press (teamMenu.Hide);
		Assert.True (spawnMenu.gameObject.activeSelf);

		// The map marks the player's tank and its teammate's (the AI's, far off); the HUD arrow points to the teammate.
		ai.tankSettings = TankWorld.tank;
		Assert.True (ai.SpawnTank (new Vector2 (30f, 20f), true));
		Press (spawnMenu.OnClick);
		Host.Frames (10);
		Vector2 own = controller.tank.transform.position, mate = PlayerTank.GetTankForReference (ai.tank).transform.position;
		Assert.True (Vector2.Distance (own, map.playerIndicator.localPosition) < 0.01f);
		var markers = map.mapImage.GetComponentsInChildren<MapIndicator> ();
		Assert.Equal (2, markers.Length);
		Assert.Contains (markers, m => Vector2.Distance (mate, m.transform.localPosition) < 0.2f && m.controlPointNameText.text == ai.name);
		var arrow = arrows.GetComponentsInChildren<Game.UI.TankObjectiveIndicator> ().Single ();
		Assert.Equal (ai.name, arrow.nameText.text);
		var direction = (mate - own).normalized * 0.4f;
		Assert.True (Vector2.Distance (new Vector2 (direction.x * Screen.width, direction.y * Screen.height), arrow.transform.localPosition) < 5f);
	}

	/// <summary>A trigger volume of the tutorial scene that advances the tutorial when the player's tank is in it.</summary>
	static void AdvanceVolume (Vector2 centre, Vector2 size)
	{
		var volume = new GameObject ("AdvanceTutorial");
		volume.transform.position = centre;
		volume.AddComponent<Rigidbody2D> ().isKinematic = true;
		var box = volume.AddComponent<BoxCollider2D> ();
		box.isTrigger = true;
		box.size = size;
		volume.AddComponent<TutorialTriggerAdvanceTutorialMessage> ();
	}

	[Fact]
	public void TutorialShowsEachGroupWhileItsConditionsHoldAndAdvancesOnItsTriggers ()
	{
		TankWorld.Start (NetworkTransportManagerConfiguration.GetLocalHostConfiguration ());
		ScriptedController.move = ScriptedController.aim = Vector2.zero;
		ScriptedController.fire = ScriptedController.ability = ScriptedController.levelUp = false;
		// The input flags are kept for the session: this test's session starts now.
		typeof (Game.UI.Tutorial.InGame.Tutorial).GetProperty ("playerHasMoved").SetValue (null, false);
		var tutorial = Live (Make<Game.UI.Tutorial.InGame.Tutorial> (t => {
			t.tutorialScene = "Map";
			t.minimumMoveTime = 0.5f;
			t.messageGroups = new[] {
				Group ("Tap the map to drop your tank", Game.UI.Tutorial.InGame.TutorialMessageGroupConditions.PlayerDead),
				Group ("Drag to drive", Game.UI.Tutorial.InGame.TutorialMessageGroupConditions.PlayerAlive, Game.UI.Tutorial.InGame.TutorialMessageGroupConditions.PlayerHasntMoved),
				Group ("Destroyed: drop again", Game.UI.Tutorial.InGame.TutorialMessageGroupConditions.PlayerDead)
			};
		}));
		// The spawn points are at (0, 0) and (10, 0): the first volume holds the drop points below them, the second
		// lies further right.
		AdvanceVolume (new Vector2 (5f, -6f), new Vector2 (14f, 4f));
		AdvanceVolume (new Vector2 (16f, -6f), new Vector2 (2f, 4f));
		Host.Frames (5);
		Assert.True (tutorial.messageBox.activeSelf);
		Assert.Equal ("Tap the map to drop your tank", tutorial.messageText.text);

		// The tank drops into the first volume: the next group shows, since the player has not moved yet.
		var controller = TankPlayerController.localPlayerController;
		controller.player.tankSettings = TankWorld.tank;
		Assert.True (controller.player.SpawnTank (controller.player.currentSpectateTarget.transform.position + new Vector3 (0f, -6f, 0f)));
		Host.Frames (5);
		Assert.True (tutorial.messageBox.activeSelf);
		Assert.Equal ("Drag to drive", tutorial.messageText.text);

		// Driving right long enough ends that group's condition (its message hides), then the tank reaches the second
		// volume: the last group is current but hidden while the player is alive, and shows once the tank is gone.
		ScriptedController.move = Vector2.right;
		Host.Frames (20);
		Assert.False (tutorial.messageBox.activeSelf);
		for (int i = 0; i < 300 && Game.UI.Tutorial.Tutorial.currentInstanceMessage == tutorial.messageGroups[1].messages[0]; i++)
			Host.Frame ();
		ScriptedController.move = Vector2.zero;
		Assert.Same (tutorial.messageGroups[2].messages[0], Game.UI.Tutorial.Tutorial.currentInstanceMessage);
		Host.Frame ();
		Assert.False (tutorial.messageBox.activeSelf);
		controller.SelfDestructTank ();
		Host.Frames (5);
		Assert.True (tutorial.messageBox.activeSelf);
		Assert.Equal ("Destroyed: drop again", tutorial.messageText.text);
	}

	[Fact]
	public void SettingsTogglesChangeMusicSoundHighFpsAndJoystickDisplay ()
	{
		Begin ();
		var music = Live (Make<MusicToggleButton> (Labelled));
		var sound = Live (Make<SoundToggleButton> (Labelled));
		var fps = Live (Make<HighFPSToggleButton> (Labelled));
		var joysticks = Live (Make<ShowJoysticksToggleButton> (Labelled));
		Assert.Equal ("Music [on]", music.displayText.text);
		Assert.Equal ("HighFPS [off]", fps.displayText.text);

		foreach (var toggle in new ToggleButton[] { music, sound, fps, joysticks })
			Click (toggle);
		Assert.False (UserSettings.music);
		Assert.False (UserSettings.sound);
		Assert.Equal (0f, AudioListener.volume);
		Assert.True (UserSettings.highFPS);
		Assert.Equal (60, Application.targetFrameRate);
		Assert.False (UserSettings.showJoysticks);
		Assert.Equal ("Music [off]", music.displayText.text);
		Assert.Equal ("HighFPS [on]", fps.displayText.text);

		Click (music);
		Assert.True (UserSettings.music);
		Assert.Equal (0, PlayerPrefs.GetInt ("Sound", 1));
	}

	static void Labelled (ToggleButton toggle)
	{
		toggle.baseDisplayText = new LocalizedString { defaultText = toggle.GetType ().Name.Replace ("ToggleButton", "") };
		toggle.onDisplayText = new LocalizedString { defaultText = "on" };
		toggle.offDisplayText = new LocalizedString { defaultText = "off" };
	}
}
