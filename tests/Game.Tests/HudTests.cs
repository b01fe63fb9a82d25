// HUD and social UI: each job driven through the project's own code. The HUD tests run a host
// game (server and local player in one process): the local player gets the input controller and a tank,
// frames are run, and what the HUD shows is read back. The map, its tank and prefabs are the tank area's
// (TankWorld, TankTests.cs). The social tests log in to the PlayFab stand-in with a fresh state file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Game;
using Game.Emojis;
using Game.TankComponents;
using Game.TankComponents.Progression;
using Game.UI.HUD;
using Game.UI.HUD.TankComponents;
using Newtonsoft.Json.Linq;
using PlayFab;
using Social;
using Social.UI;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;
using Utilities.Input;
using Utilities.Networking;
using Xunit;
using Object = UnityEngine.Object;
using PFS = PlayFab.ServerModels;

public class HudTests : IDisposable
{
	static readonly string s_titleData = Path.Combine (AppContext.BaseDirectory, "PlayFab", "TitleData.json");

	public void Dispose () { PlayFabSettings.TitleDataFilePath = s_titleData; }

	#region Scene building (the host's part)
	/// <summary>A component on a new inactive UI object (under parent if given); set fills what the test
	/// cares about, then each empty engine-UI or GameObject field gets a child object of its own.</summary>
	static T Make<T> (Action<T> set = null, Transform parent = null) where T : Component
	{
		var go = new GameObject (typeof (T).Name);
		go.SetActive (false);
		go.AddComponent<RectTransform> ();
		if (parent != null) go.transform.SetParent (parent, false);
		return Fill (go.AddComponent<T> (), set);
	}

	/// <summary>A prefab asset holding a component, its fields filled as Make does.</summary>
	static T Prefab<T> (Action<T> set = null) where T : Component
	{
		var go = Host.NewPrefab (typeof (T).Name);
		go.AddComponent<RectTransform> ().sizeDelta = new Vector2 (100f, 20f);
		return Fill (go.AddComponent<T> (), set);
	}

	static T Fill<T> (T c, Action<T> set, int depth = 0) where T : Component
	{
		if (set != null) set (c);
		foreach (var f in c.GetType ().GetFields (BindingFlags.Instance | BindingFlags.Public))
		{
			var t = f.FieldType;
			if (f.DeclaringType.Assembly == typeof (GameObject).Assembly || (f.GetValue (c) as Object) != null) continue;
			if (t == typeof (Graphic)) t = typeof (Image);
			else if (t == typeof (TweenVisibleBase)) t = typeof (TweenVisible);
			bool engine = t.Assembly == typeof (GameObject).Assembly || t.Assembly == typeof (TextMeshProUGUI).Assembly;
			bool widget = t == typeof (TweenVisible) || t.Namespace == "UI" || t.Namespace != null && t.Namespace.StartsWith ("Game.UI");
			if (!(t == typeof (GameObject) || t == typeof (RectTransform) || (typeof (Component).IsAssignableFrom (t) && !t.IsAbstract && (engine || widget && depth < 2))))
				continue;
			var child = new GameObject (f.Name);
			child.AddComponent<RectTransform> ().sizeDelta = new Vector2 (100f, 20f);
			child.transform.SetParent (c.transform, false);
			if (t == typeof (TweenVisible)) child.SetActive (false);
			if (t == typeof (GameObject)) f.SetValue (c, child);
			else if (t == typeof (RectTransform)) f.SetValue (c, child.transform);
			else f.SetValue (c, widget ? Fill (child.AddComponent (t), null, depth + 1) : child.AddComponent (t));
		}
		return c;
	}

	static T Live<T> (T c) where T : Component
	{
		c.gameObject.SetActive (true);
		return c;
	}

	/// <summary>The game's lists of loaded assets outlive Host.Reset: they are dropped (and the local user's
	/// progression, built from the tank list, built again) so the game reads this test's assets.</summary>
	static void ClearCaches ()
	{
		foreach (var cache in new[] { typeof (UIDesigner.GlobalVariableCollection), typeof (Game.Drops.Drop<Game.Drops.Chest>), typeof (Game.TankComponents.Settings.Tank), typeof (StoreItemCurrencySettings) })
			cache.GetField (cache == typeof (UIDesigner.GlobalVariableCollection) ? "_variableCollections" : "_statics", BindingFlags.NonPublic | BindingFlags.Static).SetValue (null, null);
		var progression = SocialUserTankUpgradeProgressCollection.progressionCollection;
		typeof (SocialUserTankUpgradeProgressCollection).GetProperty ("progressionCollection").SetValue (null,
			new TankUpgradeProgressCollection { onRefreshed = progression.onRefreshed, onTankUpgraded = progression.onTankUpgraded });
		SocialUserTankUpgradeProgressCollection.store.tankStoreItems.Clear ();
	}

	static LocalizedString Text (string text) { return new LocalizedString { defaultText = text }; }

	static T Asset<T> (string path) where T : ScriptableObject
	{
		var asset = ScriptableObject.CreateInstance<T> ();
		asset.name = path.Substring (path.LastIndexOf ('/') + 1);
		Host.RegisterResource (path, asset);
		return asset;
	}

	/// <summary>A scene button wired to a handler, clicked.</summary>
	static void Press (UnityEngine.Events.UnityAction handler)
	{
		var button = new GameObject ("Button").AddComponent<Button> ();
		button.onClick.AddListener (handler);
		button.OnPointerClick (new PointerEventData (EventSystem.current));
	}
	#endregion

	#region HUD
	static readonly List<GameObject> s_scene = new List<GameObject> ();
	static RectTransform s_canvas;

	/// <summary>A HUD object on the game scene's canvas: inactive until the scene wakes.</summary>
	static T Hud<T> (Action<T> set = null) where T : Component
	{
		var c = Make (set, s_canvas);
		s_scene.Add (c.gameObject);
		return c;
	}

	/// <summary>A world object of the game scene: inactive until the scene wakes.</summary>
	static T Scene<T> () where T : Component
	{
		var go = new GameObject (typeof (T).Name);
		go.SetActive (false);
		s_scene.Add (go);
		return go.AddComponent<T> ();
	}

	/// <summary>A network object prefab, where the network world loads them from.</summary>
	static T NetworkPrefab<T> () where T : Component
	{
		var prefab = Host.NewPrefab (typeof (T).Name).AddComponent<T> ();
		Host.RegisterResource (NetworkWorld.dynamicObjectsDirectory + "/" + typeof (T).Name, prefab);
		return prefab;
	}

	/// <summary>The tank is destroyed by killer; its player spawns a new one where it stood.</summary>
	static PlayerTank Kill (PlayerTank tank, TankPlayer.TankPlayerReference killer)
	{
		var player = TankPlayer.GetTankPlayerForReference (tank.player);
		var position = tank.transform.position;
		tank.Damage (killer, 100000, false);
		Host.Frames (2);
		player.SpawnTank (position, true);
		Host.Frame ();
		return PlayerTank.GetTankForReference (player.tank);
	}

	/// <summary>The touch input controller the game ships (the tutorial reads its fire input), following
	/// the tank world's camera rig.</summary>
	static void RegisterInputController ()
	{
		var controller = Host.NewPrefab ("TankPlayerControllerInput").AddComponent<TankPlayerControllerInput> ();
		controller.cameraPrefab = Resources.Load<TankPlayerControllerAI> ("TankPlayerControllerAI").cameraPrefab;
		controller.cameraPrefab.cameraFollow.camera.gameObject.tag = "MainCamera";
		controller.moveJoystick = "moveJoystick";
		controller.aimJoystick = "aimJoystick";
		controller.fireButton = "fireButton";
		controller.abilityButton = "abilityButton";
		controller.levelUpButton = "levelUpButton";
		controller.aimJoystickController = "aimJoystickController";
		controller.aimAxis = "aimAxis";
		controller.fireButtonController = "fireButtonController";
		Host.RegisterResource ("TankPlayerControllerInput", controller);
	}

	/// <summary>A second local player (an AI controller holding still) with a tank at position.</summary>
	static PlayerTank Rival (Vector2 position, string name = "Rival")
	{
		TankPlayer.CreateLocalPlayer ();
		var player = TankPlayer.GetPlayer (TankPlayer.playerCount - 1);
		player.SetName (name);
		player.CreateTeam ();
		player.tankSettings = TankWorld.tank;
		player.SpawnTank (position, true);
		Host.Frame ();
		foreach (var ai in Object.FindObjectsOfType<TankPlayerControllerAI> ())
			ai.MoveToPoint (position);
		return PlayerTank.GetTankForReference (player.tank);
	}

	/// <summary>A host game (server and local player in one process, on this machine) on the tank area's
	/// map, its scene also holding the touch input and what populate builds (the HUD, mode objects);
	/// the local player joins, gets the input controller and spawns its tank.</summary>
	static TankPlayerController HostGame (Action populate = null)
	{
		int port = NetworkingTests.FreePort ();
		// Built as the map scene loads, before its network world wakes (TankWorld.Start resets the engine first).
		Action building = null;
		building = () => {
			Hooks.reset -= building;
			Host.sceneLoading = scene => {
				Host.sceneLoading = null;
				RegisterInputController ();
				// The player tank prefab's level-up particle.
				var tank = Resources.Load<PlayerTank> ("NetworkWorldObjects/PlayerTank");
				tank.levelUpParticle = Host.NewPrefab ("LevelUpParticle", tank.transform).AddComponent<ParticleSystem> ();
				s_scene.Clear ();
				new GameObject ("InputManager").AddComponent<InputManager> ().settings.allowedInputs = 6;
				s_canvas = new GameObject ("Canvas").AddComponent<RectTransform> ();
				s_canvas.sizeDelta = new Vector2 (800f, 600f);
				if (populate != null) populate ();
				foreach (var go in s_scene) go.SetActive (true);
			};
		};
		Hooks.reset += building;
		TankWorld.Start (NetworkTransportManagerConfiguration.GetHostConfiguration (port));
		Host.Frame ();
		// As the splash and spawn menus do: the tank, then a spawn.
		var controller = TankPlayerController.localPlayerController;
		controller.player.tankSettings = TankWorld.tank;
		Assert.True (controller.player.SpawnTank (Vector2.zero, true));
		Seconds (1f);
		Assert.NotNull (controller.tank);
		return controller;
	}

	static void Seconds (float seconds) { Host.Frames (Mathf.CeilToInt (seconds / Time.deltaTime)); }

	/// <summary>Fingers on the touch screen for the given seconds, left held: the move stick pushed along
	/// move from where it was touched, and the fire button held if fire. Lift takes them off.</summary>
	static void Hold (Vector2 move, bool fire, float seconds)
	{
		var stick = new Vector2 (Screen.width * 0.1f, Screen.height * 0.2f);
		var button = new Vector2 (Screen.width * 0.75f, Screen.height * 0.25f);
		for (int i = 0, frames = Mathf.CeilToInt (seconds / Time.deltaTime); i < frames; i++)
		{
			var phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved;
			var touches = new List<Touch> ();
			if (move != Vector2.zero) touches.Add (new Touch { fingerId = 0, phase = phase, position = i == 0 ? stick : stick + move * Screen.dpi });
			if (fire) touches.Add (new Touch { fingerId = 1, phase = phase, position = button });
			HostInput.SetTouches (touches.ToArray ());
			Host.Frame ();
		}
	}

	static void Lift ()
	{
		HostInput.SetTouches (Input.touches.Select (t => new Touch { fingerId = t.fingerId, phase = TouchPhase.Ended, position = t.position }).ToArray ());
		Host.Frame ();
		HostInput.SetTouches ();
		Host.Frame ();
	}

	[Fact]
	public void TankInfoFollowsHealthShieldLevelStarsBuffsAndEmojis ()
	{
		TankInfoManager labels = null;
		TankLevelDisplay level = null;
		TankBuff buff = null;
		EmojiSettings emoji = null;
		var controller = HostGame (() => {
			// A buff of the map and an emoji with its sprite.
			buff = Asset<TankBuff> ("Buffs/Speed");
			buff.duration = 5f;
			emoji = Resources.Load<EmojiSettings> ("Emojis/Smile");
			emoji.sprite = new Sprite ();
			labels = Hud<TankInfoManager> (m => m.tankInfoPrefab = Prefab<TankInfo> (i => {
				i.tankNameFadeDuration = 5f;
				i.damageEffectDuration = 1f;
				i.damageBackgrounds = new Graphic[0];
				i.buffs = Live (Make<Game.UI.TankInfoBuffs> (b => b.buffIconPrefab = Prefab<Game.UI.TankInfoBuffIcon> (), i.transform));
				i.stars = Live (Make<Game.UI.TankInfoStars> (t => t.stars = new[] { 0, 1, 2 }.Select (n => Make<RectTransform> (null, t.transform)).ToArray (), i.transform));
			}));
			((RectTransform)labels.transform).sizeDelta = new Vector2 (800f, 600f);
			level = Hud<TankLevelDisplay> (d => {
				d.starString = Text ("{0} star");
				d.starsString = Text ("{0} stars");
			});
		});
		var tank = controller.tank;
		Host.Frame ();

		// One label per tank; it shows once the tank moves.
		var info = labels.GetComponentsInChildren<TankInfo> (true).Single ();
		Assert.Same (tank, info.tank);
		Assert.False (info.info.activeSelf);
		Assert.Equal ("1 star", level.level.text);
		Hold (Vector2.right, false, 0.5f);
		Lift ();
		Assert.True (info.info.activeSelf);
		Assert.Equal (controller.player.name, info.nameText.text);
		Assert.Equal (1f, info.healthProgressBar.fill.fillAmount);
		Assert.True (info.shieldProgressBar.gameObject.activeSelf);

		// The shield takes the hit first.
		tank.Damage (TankPlayer.TankPlayerReference.nullReference, tank.shield + 20);
		Host.Frame ();
		Assert.Equal (0.8f, info.healthProgressBar.fill.fillAmount, 3);
		Assert.False (info.shieldProgressBar.gameObject.activeSelf);

		tank.GiveResources (10);
		Host.Frame ();
		Assert.True (level.levelUpButton.activeSelf);
		Press (level.OnLevelUpButtonClicked);
		Seconds (1f);
		Assert.Equal ("2 stars", level.level.text);
		Assert.Equal (2, info.stars.stars.Count (s => s.gameObject.activeSelf));

		tank.AddBuff (buff);
		Seconds (0.5f);
		Assert.Single (info.buffs.GetComponentsInChildren<Game.UI.TankInfoBuffIcon> ());

		// Another tank on screen gets a label of its own, in the enemy colour, once it moves.
		var rival = Rival (new Vector2 (4f, 0f));
		Object.FindObjectOfType<TankPlayerControllerAI> ().MoveToPoint (new Vector2 (8f, 0f));
		Seconds (1f);
		var other = labels.GetComponentsInChildren<TankInfo> ().Single (l => l.tank == rival);
		Assert.True (other.info.activeSelf);
		Assert.Equal ("Rival", other.nameText.text);
		Assert.Equal (TankPlayerTeam.enemyColor, other.nameText.color);

		tank.UseEmoji (emoji);
		Host.Frame ();
		Assert.True (info.emoji.activeSelf);
		Assert.False (info.info.activeSelf);
		Assert.Same (emoji.sprite, info.emojiIcon.sprite);
		Assert.Empty (Host.exceptions);
	}

	static T WeaponHud<T> (params Type[] components) where T : Game.UI.HUD.TankComponents.Weapon
	{
		var hud = Prefab<T> ();
		foreach (var type in components)
		{
			var child = Host.NewPrefab (type.Name, hud.transform);
			child.AddComponent<RectTransform> ();
			Fill ((Component)child.AddComponent (type), null);
		}
		return hud;
	}

	[Fact]
	public void AmmoShowsShotsReloadAndHoldTimePerWeaponAndTheAbilityButtonChargesAndUsesTheAbility ()
	{
		TankAmmoDisplay ammo = null;
		Game.UI.HUD.TankComponents.WeaponCollection widgets = null;
		TankAbilityButton button = null;
		var controller = HostGame (() => {
			// The tank's first level: a three-shot single-fire weapon and a charged one fired on release.
			var collection = TankWorld.tank.GetWeaponCollection (0, 0);
			var avatar = collection.avatarPrefab;
			avatar.weapons = new[] { avatar.weapons[0], avatar.weapons[0] };
			var single = ScriptableObject.CreateInstance<Game.TankComponents.Settings.Weapon> ();
			single.fireType = WeaponFireType.Single;
			single.shotsPerMagazine = 3;
			single.reloadTime = 1f;
			single.shotDelay.curve = new AnimationCurve (new Keyframe (0f, 0.1f));
			single.hud = WeaponHud<WeaponHoldMagazine> (typeof (WeaponComponentShotsRemaininingIcon), typeof (WeaponComponentReloadIcon));
			((WeaponHoldMagazine)single.hud).iconCollection.projectileIcon = new Sprite { rect = new Rect (0f, 0f, 10f, 10f) };
			var charged = ScriptableObject.CreateInstance<Game.TankComponents.Settings.Weapon> ();
			charged.fireType = WeaponFireType.Release;
			charged.shotDelay.curve = new AnimationCurve (new Keyframe (0f, 0.1f));
			charged.releaseSpread.curveType = TankTurretFireCurveType.HoldTime;
			charged.releaseSpread.curve = new AnimationCurve (new Keyframe (0f, 0f), new Keyframe (1f, 30f));
			charged.hud = WeaponHud<WeaponHoldInfinite> (typeof (WeaponComponentHoldTime));
			single.projectilePrefab = charged.projectilePrefab = collection.weapons[0].projectilePrefab;
			collection.weapons = new[] { single, charged };

			var ability = Host.NewPrefab ("Ability").AddComponent<TankAbility> ();
			ability.gameObject.AddComponent<TankAbilityPlayerProviderSolo> ();
			ability.cost = 10;
			ability.duration = 1f;
			ability.icon = new Sprite ();
			TankWorld.tank.abilityPrefab = ability;

			ammo = Hud<TankAmmoDisplay> (a => a.iconPrefab = Prefab<TankAmmoIcon> ());
			((RectTransform)ammo.transform).sizeDelta = new Vector2 (200f, 20f);
			widgets = Hud<Game.UI.HUD.TankComponents.WeaponCollection> ();
			button = Hud<TankAbilityButton> ();
		});
		var tank = controller.tank;
		Host.Frame ();

		// One ammo column per weapon: a slot per magazine shot, one for the weapon without magazine.
		var slots = ammo.GetComponentsInChildren<TankAmmoIcon> ();
		Assert.Equal (new[] { 0, 0, 0, 1 }, slots.Select (i => i.weapon.index));
		var widget = widgets.weaponArea.GetComponentsInChildren<WeaponHoldMagazine> ().Single ();
		var hold = widgets.weaponArea.GetComponentsInChildren<WeaponHoldInfinite> ().Single ();

		// Fire held: the single-fire weapon spends one shot, the other charges.
		Hold (Vector2.zero, true, 0.5f);
		Assert.Equal (new[] { 1f, 1f, 0f }, slots.Take (3).Select (i => i.activeIcon.fillAmount));
		Assert.Equal (2f / 3f, widget.GetComponentInChildren<WeaponComponentShotsRemaininingIcon> ().shotsRemainingImage.fillAmount, 3);
		var holdTime = hold.GetComponentInChildren<WeaponComponentHoldTime> ();
		Assert.InRange (holdTime.holdTimeIcon.fillAmount, 0.4f, 0.6f);

		// Let go: the charged shot is fired and the magazine reloads.
		Lift ();
		Seconds (0.5f);
		Assert.False (holdTime.gameObject.activeSelf);
		var reload = widget.GetComponentInChildren<WeaponComponentReloadIcon> ();
		Assert.True (reload.gameObject.activeSelf);
		Assert.InRange (slots[2].reloadingIcon.fillAmount, 0.4f, 0.7f);
		Seconds (1f);
		Assert.Equal (new[] { 1f, 1f, 1f }, slots.Take (3).Select (i => i.activeIcon.fillAmount));
		Assert.False (reload.gameObject.activeSelf);

		// The ability button charges with the resources the tank gathers, then uses the ability.
		Assert.False (button.interactable);
		Assert.Equal ("0%", button.chargeLevelText.text);
		tank.GiveResources (5);
		Host.Frame ();
		Assert.Equal ("50%", button.chargeLevelText.text);
		tank.GiveResources (5);
		Host.Frame ();
		Assert.True (button.interactable);
		Assert.Same (tank.abilityIcon, button.abilityIconImage.sprite);
		button.OnPointerClick (new PointerEventData (EventSystem.current));
		Host.Frame ();
		Assert.True (tank.usingAbility);
		Assert.InRange (button.chargeLevelImage.fillAmount, 0.5f, 1f);
		Assert.Empty (Host.exceptions);
	}

	[Fact]
	public void MessagesShowKillsThenDeathsThenPickupsAndTheOverlayShowsOnLevelUp ()
	{
		KillMessage message = null;
		TankLevelUpOverlay overlay = null;
		Game.Drops.Chest[] chests = null;
		var controller = HostGame (() => {
			var drop = Host.NewPrefab ("ChestDrop");
			drop.AddComponent<CircleCollider2D> ();
			var effect = drop.AddComponent<Game.Drops.InGameDrop> ();
			effect.animationTime = effect.collectionDelay = effect.hoverDuration = 0.1f;
			effect.collectionDuration = new FloatRange (0.1f, 0.1f);
			chests = new[] { "Drops/WoodenChest", "Drops/SilverChest" }.Select (path => Resources.Load<Game.Drops.Chest> (path)).ToArray ();
			foreach (var chest in chests) chest.inGameDrop = effect;

			message = Hud<KillMessage> (k => {
				k.destroyedText = Text ("Destroyed");
				k.destroyedByText = Text ("Destroyed by");
				k.collectedText = Text ("Collected");
			});
			overlay = Hud<TankLevelUpOverlay> (o => {
				o.starTankString = Text ("{0} star tank");
				o.stars = Make<TankLevelUpOverlayStars> (t => t.starPrefab = Prefab<RectTransform> (), o.transform);
				o.stars.gameObject.SetActive (true);
				o.healthBar = Make<TankLevelUpOverlayHealthBar> (null, o.transform);
				o.healthBar.background = Make<RectTransform> (null, o.healthBar.transform);
				o.healthBar.progressBar = Live (Fill (Make<global::UI.ProgressBar> (null, o.healthBar.transform), null));
			});
			Fill (overlay.healthBar, null);
		});
		var tank = controller.tank;
		var player = controller.player;

		// Level up: the overlay's camera, title, stars, health bar and health message show until it ends (both
		// levels have the same weapons).
		tank.GiveResources (tank.resourcesNeededForNextLevel);
		tank.LevelUp ();
		Seconds (0.2f);
		Assert.True (overlay.overlayCamera.gameObject.activeSelf);
		Assert.Equal ("2 star tank", overlay.titleText.text);
		Assert.True (overlay.healthIncreaseMessage.visible);
		Assert.False (overlay.weaponUpgradeMessage.visible);
		Assert.Equal (2, overlay.stars.GetComponentsInChildren<RectTransform> ().Count (t => t.parent == overlay.stars.transform));
		Seconds (2f);
		Assert.Equal (1, tank.level);
		Assert.False (overlay.overlayCamera.gameObject.activeSelf);

		// A pickup shows; meanwhile another pickup, a kill and the player's death queue up.
		var rival = Rival (new Vector2 (4f, 0f));
		var rivalPlayer = rival.player;
		var shown = new List<string> ();
		Action watch = () => {
			var text = message.gameObject.activeSelf ? message.messageText.text + " " + message.nameText.text : null;
			if (text != null && (shown.Count == 0 || shown.Last () != text)) shown.Add (text);
		};
		player.DropChest (chests[0], tank.transform.position);
		for (int i = 0; i < 60 && shown.Count == 0; i++) { Host.Frame (); watch (); }
		player.DropChest (chests[1], tank.transform.position);
		rival.Damage (new TankPlayer.TankPlayerReference (player), 10000);
		tank.Damage (rivalPlayer, 10000);
		for (int i = 0; i < 600; i++) { Host.Frame (); watch (); }

		Assert.Equal (new[] { "Collected Wooden Chest", "Destroyed Rival", "Destroyed by Rival", "Collected Silver Chest" }, shown);
		Assert.False (message.gameObject.activeSelf);
		Assert.Empty (Host.exceptions);
	}

	[Fact]
	public void LeaderboardPinsTheLocalPlayerAndTheTournamentPanelShowsNextActiveAndResults ()
	{
		Game.UI.HUD.Leaderboard board = null;
		Game.UI.HUD.Tournament panel = null;
		Game.UI.Deprecated.Scoreboard scoreboard = null;
		var controller = HostGame (() => {
			var tournament = NetworkPrefab<Game.TournamentComponents.KDPlayerTournament> ();
			tournament.displayName = "Frenzy";
			tournament.displayDescription = "Most kills wins";
			tournament.maxScore = 2f;
			tournament.maxDuration = 100f;
			var manager = Scene<Game.TournamentComponents.TournamentManager> ();
			manager.tournamentPrefabs = new Game.TournamentComponents.Tournament[] { tournament };
			manager.tournamentStartDelay = manager.tournamentDownTime = 3f;
			manager.tournamentResultsTime = 5f;
			Scene<Game.LeaderboardComponents.KillsPlayerLeaderboard> ();
			board = Hud<Game.UI.HUD.Leaderboard> (l => l.participantPrefab = Prefab<LeaderboardParticipant> (p => p.stars = new GameObject[0]));
			panel = Hud<Game.UI.HUD.Tournament> (t => t.participants = new[] { 0, 1, 2 }.Select (i => Make<TournamentParticipant> (null, t.transform)).ToArray ());
			scoreboard = Hud<Game.UI.Deprecated.Scoreboard> ();
		});
		var me = controller.player;
		// The scoreboard, hidden at start, shows once the local player has a tank.
		Assert.True (scoreboard.gameObject.activeSelf);
		Assert.True (panel.tournamentNext.gameObject.activeSelf);
		Assert.Equal ("NEXT TOURNAMENT: Frenzy", panel.tournamentNext.tournamentName.text);

		var a = Rival (new Vector2 (4f, 0f), "A");
		var b = Rival (new Vector2 (-4f, 0f), "B");
		var prey = Rival (new Vector2 (0f, 4f), "Prey");
		Seconds (3f);
		Assert.False (panel.tournamentNext.gameObject.activeSelf);
		Assert.True (panel.tournamentActive.gameObject.activeSelf);
		Assert.Equal ("Frenzy", panel.tournamentActive.tournamentName.text);
		Assert.Equal ("Most kills wins", panel.tournamentActive.tournamentDescription.text);

		// Two kills above the local player: with two rows, the second one is kept for the local player.
		board.maxLeaderboardSize = 2;
		prey = Kill (prey, a.player);
		prey = Kill (prey, b.player);
		var rows = board.participantsArea.GetComponentsInChildren<LeaderboardParticipant> ();
		Assert.Equal (2, rows.Length);
		Assert.Contains (rows[0].participantName.text, new[] { "A", "B" });
		Assert.Equal (me.name, rows[1].participantName.text);
		Assert.Equal (FontStyles.Bold, rows[1].participantName.fontStyle);
		Assert.Equal (1f, rows[1].alphaGroup.alpha);

		// A's second kill reaches the tournament's score: its results show, A on top.
		Kill (prey, a.player);
		Host.Frame ();
		Assert.False (panel.tournamentActive.gameObject.activeSelf);
		Assert.True (panel.tournamentResults.gameObject.activeSelf);
		Assert.Equal ("RESULTS: Frenzy", panel.tournamentResults.tournamentName.text);
		Assert.Equal ("A", panel.participants[0].participantName.text);
		Assert.Equal ("2", panel.participants[0].participantScore.text);
		Assert.Empty (Host.exceptions);
	}

	[Fact]
	public void BattleRoyalePanelAndMessagesFollowTheMatchFromWaitingToWon ()
	{
		BattleRoyaleInfo info = null;
		BattleRoyaleMessages messages = null;
		var controller = HostGame (() => {
			Scene<PlayerCount> ();
			var royale = Scene<BattleRoyale> ();
			royale.minPlayers = 2;
			royale.startDelay = 0.5f;
			royale.endDuration = 30f;
			royale.arena = new BattleRoyaleCircle (Vector2.zero, 12f);
			royale.stages = new[] { new BattleRoyale.Stage { waitTime = 5f, closeTime = 5f, radius = 10f } };
			info = Hud<BattleRoyaleInfo> (i => {
				i.teamPlayers = new TextMeshProUGUI[0];
				i.waitingTitle = Text ("Waiting");
				i.waitingInfoFormat = Text ("{0}/{1} players");
				i.startingTitle = Text ("Starting");
				i.startingDescriptionFormat = Text ("Starts in {0}");
				i.killsFormat = Text ("{0} kills");
				i.remainingTeamsFormat = Text ("{0} teams left");
				i.closeTimerFormat = Text ("Closes in {0}");
				i.wonTitle = Text ("Victory");
			});
			messages = Hud<BattleRoyaleMessages> (m => {
				m.startingText = Text ("Get ready");
				m.startedText = Text ("Go");
				m.wonText = Text ("You won");
			});
		});
		var shown = new List<string> ();
		Action<int> run = frames => {
			for (int i = 0; i < frames; i++) {
				Host.Frame ();
				if (messages.gameObject.activeSelf && (shown.Count == 0 || shown.Last () != messages.messageText.text)) shown.Add (messages.messageText.text);
			}
		};
		Host.Frame ();
		Assert.Equal ("Waiting", info.title.text);
		Assert.Equal ("1/2 players", info.waitingInfo.text);

		var rival = Rival (new Vector2 (5f, 0f));
		run (2);
		Assert.Equal ("Starting", info.title.text);
		Assert.Equal ("Starts in 1", info.titleDescription.text);
		run (60);
		Assert.False (info.title.gameObject.activeSelf);
		Assert.True (info.battleRoyaleInfo.activeSelf);
		Assert.Equal ("2 teams left", info.remainingTeams.text);
		Assert.Equal ("0 kills", info.kills.text);
		Assert.StartsWith ("Closes in ", info.closingTimer.text);

		rival.Damage (new TankPlayer.TankPlayerReference (controller.player), 100000, false);
		run (2);
		Assert.True (info.title.gameObject.activeSelf);
		Assert.Equal ("Victory", info.title.text);
		run (540);
		Assert.Equal (new[] { "Get ready", "Go", "You won" }, shown);
		Assert.Empty (Host.exceptions);
	}

	[Fact]
	public void ControlsTutorialHidesTheHudUntilThePlayerHasMovedAndHeldFire ()
	{
		ControlsTutorial tutorial = null;
		GameObject hud = null;
		HostGame (() => {
			hud = Hud<CanvasGroup> ().gameObject;
			tutorial = Hud<ControlsTutorial> (t => {
				t.deactivatedGameObjects = new[] { hud };
				t.minMoveDistance = 1f;
				t.minFireDuration = 0.5f;
			});
		});
		Assert.True (tutorial.gameObject.activeSelf);
		Assert.True (tutorial.moveInstructions.activeSelf);
		Assert.False (hud.activeSelf);

		// Firing first does nothing; moving far enough brings the shooting step.
		Hold (Vector2.zero, true, 1f);
		Lift ();
		Assert.True (tutorial.moveInstructions.activeSelf);
		Hold (Vector2.up, false, 1f);
		Lift ();
		Assert.False (tutorial.moveInstructions.activeSelf);
		Assert.True (tutorial.shootInstructions.activeSelf);

		// Fire must be held for minFireDuration in one press.
		Hold (Vector2.zero, true, 0.3f);
		Lift ();
		Assert.True (tutorial.shootInstructions.activeSelf);
		Hold (Vector2.zero, true, 0.7f);
		Assert.False (tutorial.gameObject.activeSelf);
		Assert.True (hud.activeSelf);
		Assert.Empty (Host.exceptions);
	}

	#endregion

	#region Social UI
	/// <summary>Fresh engine and backend state, the menu scene loaded (after assets registers the menu's
	/// assets), nobody logged in.</summary>
	static void BeginSocial (Action assets = null)
	{
		Host.Reset ();
		ClearCaches ();
		PlayFabSettings.StateFilePath = Path.Combine (Path.GetTempPath (), "hud-test-" + Guid.NewGuid ().ToString ("N") + ".json");
		// The shipped title data less its tanks: the social UI shows none, and their assets are the tank area's.
		var title = JObject.Parse (File.ReadAllText (s_titleData));
		foreach (var tank in title["Catalog"].Where (item => (string)item["ItemClass"] == "Tank").ToList ())
			tank.Remove ();
		PlayFabSettings.TitleDataFilePath = PlayFabSettings.StateFilePath + ".title.json";
		File.WriteAllText (PlayFabSettings.TitleDataFilePath, title.ToString ());
		if (assets != null) assets ();
		Host.Start ("Menu", () => { });
		SocialUser.localUser.Reset ();
	}

	static string LogIn (string device) { return MenusTests.LogIn (device); }

	[Fact]
	public void LeaderboardListShowsEachLeaderboardsUsersWithTheLocalUserMarked ()
	{
		BeginSocial (() => {
			var settings = ScriptableObject.CreateInstance<LeaderboardSettings> ();
			settings.leaderboardName = "Kills";
			settings.displayName = Text ("Top killers");
			settings.maxCount = 10;
			Host.RegisterResource ("Leaderboards/Kills", settings);
		});
		var low = LogIn ("low");
		var high = LogIn ("high");
		SocialUser.localUser.SetName ("Ace", null);
		foreach (var pair in new[] { Tuple.Create (low, 3), Tuple.Create (high, 9) })
			PlayFabServerAPI.UpdatePlayerStatistics (new PFS.UpdatePlayerStatisticsRequest {
				PlayFabId = pair.Item1, Statistics = new List<PFS.StatisticUpdate> { new PFS.StatisticUpdate { StatisticName = "Kills", Value = pair.Item2 } }
			}, null, e => Assert.Fail (e.ErrorMessage));

		var element = Prefab<LeaderboardListLeaderboard> (e => e.users = new[] { 0, 1, 2 }.Select (i => Make<LeaderboardListUser> (u => {
			u.you = Text ("you");
			u.youColor = Color.red;
			u.normalColor = Color.white;
		}, e.transform)).ToArray ());
		foreach (var user in element.users) user.gameObject.SetActive (true);
		var list = Make<LeaderboardList> (l => l.listElementPrefab = element.gameObject);
		list.gameObject.AddComponent<ScrollRect> ().content = Live (Make<RectTransform> (null, list.transform));
		Live (list);
		LogIn ("low");

		var shown = list.GetComponentsInChildren<LeaderboardListLeaderboard> ().Single ();
		Assert.Equal ("Top killers", shown.nameText.text);
		Assert.Equal (new[] { "Ace", "YOU" }, shown.users.Take (2).Select (u => u.nameText.text));
		Assert.Equal (new[] { "1.", "2." }, shown.users.Take (2).Select (u => u.positionText.text));
		Assert.Equal (new[] { "9", "3" }, shown.users.Take (2).Select (u => u.scoreText.text));
		Assert.Equal (Color.red, shown.users[1].nameText.color);
		Assert.Equal (Color.white, shown.users[0].nameText.color);
		Assert.False (shown.users[2].gameObject.activeSelf);
	}

	[Fact]
	public void FriendsListSortsByStatusAndRequestsAreAcceptedDeclinedAndSent ()
	{
		BeginSocial ();
		var ids = new[] { "local", "pal", "asker1", "asker2", "pending", "stranger" }.ToDictionary (n => n, n => {
			var id = LogIn (n);
			SocialUser.localUser.SetName (n, null);
			return id;
		});
		foreach (var n in new[] { "pal", "asker1", "asker2" }) {
			LogIn (n);
			SocialUser.localUser.SendFriendRequest (ids["local"]);
		}
		LogIn ("local");
		SocialUser.localUser.friends [ids["pal"]].AcceptFriendRequest ();
		SocialUser.localUser.SendFriendRequest (ids["pending"]);

		var list = Live (Make<TestFriendsList> (l => l.elementPrefab = Prefab<TestFriendsListElement> (e => e.image = e.gameObject.AddComponent<Image> ())));
		var popup = Live (Make<TestFriendRequestPopup> (p => p.wantsToBeFriendsString = Text ("{0} wants to be friends")));
		var send = Live (Make<TestSendFriendRequest> ());
		Host.Frames (2);

		// Received requests first, then friends, sent requests last; the rest of the ten rows are empty.
		var rows = list.friendsListArea.GetComponentsInChildren<TestFriendsListElement> (true);
		Assert.Equal (10, rows.Length);
		var names = rows.Where (r => r.friendName.gameObject.activeSelf).Select (r => r.friendName.text).ToArray ();
		Assert.Equal (new[] { "asker1", "asker2" }, names.Take (2).OrderBy (n => n));
		Assert.Equal (new[] { "pal", "pending" }, names.Skip (2));

		// The popup offers one received request at a time: accepted; after the next refresh (a request
		// sent from the UI) the other one is offered and declined.
		Assert.True (popup.tweenVisible.visible);
		var first = popup.descriptionText.text.Split (' ')[0];
		popup.AcceptRequest ();
		Assert.Equal (SocialUserFriendStatus.Friends, SocialUser.localUser.friends [ids[first]].friendStatus);
		Host.Frames (30);

		send.friendRequestId.text = ids["stranger"];
		send.SendRequest ();
		Assert.Equal ("", send.friendRequestId.text);
		Assert.Equal (SocialUserFriendStatus.SentRequest, SocialUser.localUser.friends [ids["stranger"]].friendStatus);
		Host.Frames (2);
		var second = first == "asker1" ? "asker2" : "asker1";
		Assert.True (popup.tweenVisible.visible);
		Assert.Equal (second + " wants to be friends", popup.descriptionText.text);
		popup.DeclineRequest ();
		Assert.Null (SocialUser.localUser.friends [ids[second]]);
	}
	#endregion
}
