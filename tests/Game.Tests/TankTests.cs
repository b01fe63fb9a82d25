// Tank gameplay jobs (players, teams, tanks, weapons, abilities, buffs, progression), driven through the game's own
// code: TankWorld builds what the map scene and the prefabs hold, then a host (or a server with a client of its own,
// see TankClient) runs frames and messages over this machine's loopback.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using Game;
using Game.TankComponents;
using Game.TankPlayerComponents.Messages;
using Game.TankPlayerTeamComponents;
using Newtonsoft.Json.Linq;
using PlayFab;
using PlayFab.ClientModels;
using Social;
using StandIn;
using UnityEngine;
using Utilities;
using Utilities.Networking;
using Xunit;
using TankSettings = Game.TankComponents.Settings.Tank;
using P = Game.TankComponents.Progression.SocialUserTankUpgradeProgressCollection;
using S = Game.TankComponents.Settings;

/// <summary>The scene and prefabs of a small map, built the same on every peer (asset order is protocol).</summary>
public static class TankWorld
{
	public static TankSettings tank;
	public static S.Weapon weapon;
	public static TankBuff adder, doubler, boost;
	/// <summary>NPC tanks the map's spawner keeps (set before Start).</summary>
	public static int npcs;

	static T Asset<T> (string path) where T : ScriptableObject
	{
		var asset = ScriptableObject.CreateInstance<T> ();
		asset.name = path.Substring (path.LastIndexOf ('/') + 1);
		Host.RegisterResource (path, asset);
		return asset;
	}

	static T Prefab<T> (string path, string name = null) where T : Component
	{
		var component = Host.NewPrefab (name ?? typeof (T).Name).AddComponent<T> ();
		if (path != null)
			Host.RegisterResource (path, component);
		return component;
	}

	/// <summary>A child object of a prefab.</summary>
	static T Child<T> (Component parent, string name) where T : Component
	{
		return Host.NewPrefab (name, parent.transform).AddComponent<T> ();
	}

	public static AnimationCurve Constant (float value) { return new AnimationCurve (new Keyframe (0f, value)); }

	/// <summary>
	/// The game loads its asset lists once per process; each test builds its assets anew, so the lists of the last
	/// test's (destroyed) assets are dropped.
	/// </summary>
	static void ForgetLoadedAssets ()
	{
		const BindingFlags statics = BindingFlags.NonPublic | BindingFlags.Static;
		typeof (TankSettings).GetField ("_statics", statics).SetValue (null, null);
		typeof (S.NPCTank).GetField ("_statics", statics).SetValue (null, null);
		typeof (Game.Emojis.EmojiSettings).GetField ("_emojis", statics).SetValue (null, null);
		typeof (UIDesigner.GlobalVariableCollection).GetField ("_variableCollections", statics).SetValue (null, null);
		typeof (Game.Drops.Drop<Game.Drops.Chest>).GetField ("_statics", statics).SetValue (null, null);
		typeof (Game.Drops.Drop<Game.Drops.Engram>).GetField ("_statics", statics).SetValue (null, null);
	}

	/// <summary>Resets the engine, registers the assets and loads the map scene with the network world.</summary>
	public static void Start (NetworkTransportManagerConfiguration configuration)
	{
		Host.Reset ();
		NetworkTransportManager.configuration = configuration;
		var grid = RegisterAssets ();
		StartMap (grid);
	}

	/// <summary>The map's assets and prefabs (and the server's variables).</summary>
	public static GridVisibilitySettings RegisterAssets ()
	{
		ForgetLoadedAssets ();
		TankPartyServerVars.InitializeServerVars (new Dictionary<string, string> {
			{ TankPartyServerVars.maxPlayersKey, "8" }, { TankPartyServerVars.maxTeamsKey, "8" },
			{ TankPartyServerVars.respawnDelayKey, "6" }, { TankPartyServerVars.scriptPasswordKey, "local-script-password" } });

		var grid = Asset<GridVisibilitySettings> ("GridVisibilitySettings");
		grid.gridSpaceSize = 50f;
		grid.updateRange = 2;
		Asset<TankPlayerTeamSettings> ("TeamSettings/Team0").teamName = "Red";
		Asset<TankPlayerTeamSettings> ("TeamSettings/Team1").teamName = "Blue";

		Asset<Game.Emojis.EmojiSettings> ("Emojis/Frown");
		Asset<Game.Emojis.EmojiSettings> ("Emojis/Smile");

		// Buffs on the speed: add 1 (first), double (after it, stacks, lasts 1 s); the ability's boost adds 10 (last).
		adder = Asset<TankBuff> ("Buffs/Adder");
		adder.maxVelocity = new TankValueBuffFloat { type = TankValueBuffType.Add, buffValue = 1f };
		doubler = Asset<TankBuff> ("Buffs/Doubler");
		doubler.maxVelocity = new TankValueBuffFloat { type = TankValueBuffType.Multiply, buffValue = 2f };
		doubler.order = 1;
		doubler.stack = true;
		doubler.duration = 1f;
		boost = Asset<TankBuff> ("Buffs/Boost");
		boost.maxVelocity = new TankValueBuffFloat { type = TankValueBuffType.Add, buffValue = 10f };
		boost.order = 2;
		var ability = Prefab<TankAbility> ("Abilities/Boost");
		ability.cost = 5;
		ability.duration = 1f;
		ability.gameObject.AddComponent<TankAbilityPlayerProviderSolo> ();
		var boostNode = ability.gameObject.AddComponent<TankAbilityNodeBuffOverTime> ();
		boostNode.buff = boost;
		boostNode.playerType = TankAbilityBuffPlayerType.Teammates;

		// The tank: two levels (10 resources to level up), one weapon on one muzzle.
		var avatar = Prefab<Game.TankComponents.Avatar.Tank> ("Avatars/TestAvatar");
		var movement = avatar.gameObject.AddComponent<TankMovementWalker> ();
		movement.accelerationSettings = ScriptableObject.CreateInstance<S.Acceleration> ();
		movement.accelerationSettings.timeToMaxVelocity = 0.1f;
		movement.accelerationSettings.timeToZeroVelocity = 0.1f;
		movement.accelerationSettings.accelerationExponent = 1f;
		movement.accelerationSettings.decelerationExponent = 1f;
		var avatarWeapon = Child<Game.TankComponents.Avatar.Weapon> (avatar, "Weapon");
		var muzzle = Child<Game.TankComponents.Avatar.Muzzle> (avatarWeapon, "Muzzle");
		muzzle.projectileOffset = 1f;
		avatarWeapon.muzzles = new[] { muzzle };
		avatar.weapons = new[] { avatarWeapon };
		avatar.turretTransforms = new[] { avatarWeapon.transform };
		avatar.colliderRadius = 1f;

		weapon = Asset<S.Weapon> ("Weapons/TestWeapon");
		weapon.fireType = WeaponFireType.Continuous;
		weapon.shotsPerMagazine = 3;
		weapon.reloadTime = 0.5f;
		weapon.shotDelay.curve = Constant (0.1f);
		weapon.projectilesPerShot.curve = Constant (1f);
		weapon.projectileSpreadPerShot.curve = Constant (0f);
		weapon.randomConeAngle.curve = Constant (0f);
		weapon.velocityInheritance.curve = Constant (0f);
		weapon.releaseSpread.curve = Constant (0f);
		var projectile = Prefab<Projectile> ("NetworkWorldObjects/Projectile");
		projectile.fireVelocity.curve = Constant (10f);
		weapon.projectilePrefab = projectile;
		var collection = Asset<S.WeaponCollection> ("Collections/TestCollection");
		collection.avatarPrefab = avatar;
		collection.weapons = new[] { weapon };

		var levels = new S.Level[2];
		for (int i = 0; i < levels.Length; i++) {
			levels[i] = Asset<S.Level> ("Levels/TestLevel" + i);
			levels[i].stats = Asset<S.Stats> ("Stats/TestStats" + i);
			levels[i].stats.stats = new Stats { maxHealth = 100 + 50 * i, maxShield = 20, maxOvershield = 20, damageMultiplier = 1f, maxVelocity = 5f, levelChargeMultiplier = 1f, abilityChargeMultiplier = 1f, healthPickupMultiplier = 1f };
			levels[i].collections = new[] { collection };
		}
		var progression = Asset<S.LevelProgression> ("Progressions/TestProgression");
		progression.template = Asset<S.LevelProgressionTemplate> ("Progressions/TestTemplate");
		progression.template.levelCosts = new[] { 0, 10 };
		progression.levels = levels;

		tank = Asset<TankSettings> ("Tanks/TestTank");
		tank.levelProgression = progression;
		tank.abilityPrefab = ability;
		tank.tankSkin = new Material (Shader.Find ("Tank"));
		tank.upgradeProgression = Asset<S.UpgradeProgression> ("Progressions/TestUpgrades");
		tank.upgradeProgression.upgrades = new S.Upgrade[0];

		// The local user's progression (what the host's own players spawn with) is built from the tank list once.
		typeof (Game.TankComponents.Progression.SocialUserTankUpgradeProgressCollection).GetProperty ("progressionCollection")
			.SetValue (null, new Game.TankComponents.Progression.TankUpgradeProgressCollection ());

		// The player tank prefab, and an NPC tank with the same weapon that looks for targets within 6 and keeps 3 away.
		var deathEffect = Prefab<TankDeathEffect> (null);
		var resourceDrop = Prefab<ResourceDrop> ("NetworkWorldObjects/ResourceDrop");
		resourceDrop.resourceDropIncrement = 1;
		resourceDrop.dropPrefab = Prefab<ResourceDropItem> (null);
		resourceDrop.dropPrefab.gameObject.AddComponent<CircleCollider2D> ().isTrigger = true;
		var playerTank = TankPrefab<PlayerTank> ("NetworkWorldObjects/PlayerTank", deathEffect, resourceDrop, 9, 8);
		playerTank.levelUpIndicator = Child<TweenVisible> (playerTank, "LevelUp");
		playerTank.levelUpParticle = Child<ParticleSystem> (playerTank, "LevelUpParticle");
		playerTank.objectiveIndicatorPrefab = Prefab<TankObjectiveIndicator> ("NetworkWorldObjects/TankObjectiveIndicator");
		playerTank.emojiDuration = 1f;
		playerTank.levelUpDuration = 0.5f;
		var npcTank = TankPrefab<NPCTank> ("NetworkWorldObjects/NPCTank", deathEffect, resourceDrop, 26, 25);
		npcTank.triggerCollider = npcTank.gameObject.AddComponent<CircleCollider2D> ();
		npcTank.triggerCollider.isTrigger = true;
		npcTank.gameObject.AddComponent<Rigidbody2D> ().isKinematic = true;
		var npc = Asset<S.NPCTank> ("NPCTanks/TestNPC");
		npc.weaponCollection = collection;
		npc.stats = levels[0].stats;
		npc.tankSkin = tank.tankSkin;
		npc.targetDetectionRadius = 6f;
		npc.targetDisengageDistance = 12f;
		npc.desiredTargetDistance = 3f;
		npc.desiredTargetOffsetRadius = new FloatRange (0f, 0f);
		npc.idleMovementInterval = new FloatRange (0.1f, 0.2f);
		npc.projectileVelocity = 10f;

		// The local players' controllers: a scripted one stands in for the touch input device; the camera rig
		// follows, shakes and tells camera listeners before it renders.
		var camera = Prefab<TankPlayerControllerCamera> (null, "Camera");
		camera.cameraFollow = camera.gameObject.AddComponent<Utilities.CameraFollow.CameraFollow> ();
		camera.cameraFollow.camera = camera.gameObject.AddComponent<Camera> ();
		camera.cameraFollow.targetRadiusScaleRange = new FloatRange (4f, 8f);
		camera.cameraFollow.transform.position = new Vector3 (0f, 0f, -10f);
		camera.listener = camera.gameObject.AddComponent<TankPlayerControllerCameraPreCullListener> ();
		camera.cameraShake = camera.gameObject.AddComponent<Utilities.CameraFollow.TransformShake> ();
		camera.tankDamagedShake = new Utilities.CameraFollow.TransformShakeSettings { duration = 0.2f, amplitude = 0.1f, frequency = 10f };
		camera.tankDestroyedShake = new Utilities.CameraFollow.TransformShakeSettings { duration = 0.5f, amplitude = 0.3f, frequency = 10f };
		Prefab<ScriptedController> ("TankPlayerControllerInput").cameraPrefab = camera;
		var ai = Prefab<TankPlayerControllerAI> ("TankPlayerControllerAI");
		ai.cameraPrefab = camera;
		ai.minPointDistance = 0.5f;
		ai.minPlayerDistance = 3f;
		ai.projectileSpeed = 10f;

		return grid;
	}

	/// <summary>The map scene: an audio listener, the game's initializer, two spawn points, an NPC tank area and
	/// spawner, and the network world.</summary>
	static void StartMap (GridVisibilitySettings grid)
	{
		var npcTank = Resources.Load<NPCTank> ("NetworkWorldObjects/NPCTank");
		var npc = Resources.Load<S.NPCTank> ("NPCTanks/TestNPC");
		Host.Start ("Map", () => {
			new GameObject ("AudioListener").AddComponent<AudioListener> ();
			new GameObject ("TankGameInitializer").AddComponent<TankGameInitializer> ();
			for (int i = 0; i < 2; i++)
				new GameObject ("SpawnPoint" + i).AddComponent<SpawnPoint> ().transform.position = new Vector3 (10f * i, 0f, 0f);
			// NPC tanks roam a square of 4 about (0, 15), within one of 30.
			var area = new GameObject ("NPCTankArea").AddComponent<NPCTankArea> ();
			area.transform.position = new Vector3 (0f, 15f, 0f);
			area.idleRect = new Rect (-2f, -2f, 4f, 4f);
			area.maxRect = new Rect (-15f, -15f, 30f, 30f);
			var spawner = new GameObject ("NPCTankSpawner").AddComponent<NPCTankSpawner> ();
			spawner.tankArea = area;
			spawner.tankPrefab = npcTank;
			spawner.tankSettings = new[] { npc };
			spawner.targetTankCount = npcs;
			var world = new GameObject ("NetworkWorld");
			world.SetActive (false);
			world.AddComponent<NetworkWorldCenterProviderGrid> ().settings = grid;
			world.AddComponent<NetworkWorld> ();
			world.SetActive (true);
		});
	}

	/// <summary>What a player tank and an NPC tank share: movement, colliders on their layers, shield and effects.</summary>
	static T TankPrefab<T> (string path, TankDeathEffect deathEffect, ResourceDrop resourceDrop, int localLayer, int remoteLayer) where T : Game.TankComponents.Tank
	{
		var tank = Prefab<T> (path);
		tank.gameObject.AddComponent<TankMovementCollision> ().radius = 1f;
		tank.localCollider = Collider (tank, "LocalCollider", localLayer);
		tank.remoteCollider = Collider (tank, "RemoteCollider", remoteLayer);
		tank.deathEffectPrefab = deathEffect;
		tank.resourceDropPrefab = resourceDrop;
		tank.shieldEffect = Child<TankShield> (tank, "Shield");
		tank.shieldEffect.gameObject.AddComponent<MeshRenderer> ().sharedMaterial = new Material (Shader.Find ("Shield"));
		return tank;
	}

	static CircleCollider2D Collider (Game.TankComponents.Tank tank, string name, int layer)
	{
		var collider = Child<CircleCollider2D> (tank, name);
		collider.gameObject.layer = layer;
		collider.radius = 1f;
		var receiver = collider.gameObject.AddComponent<TankDamageReceiverCollision> ();
		receiver.damageReceiver = tank;
		receiver.isNPC = layer > 20;
		return collider;
	}
}

/// <summary>The input device of the first local player: what the test presses.</summary>
public class ScriptedController : TankPlayerController
{
	public static Vector2 move, aim;
	public static bool fire, ability, levelUp;

	protected override bool IsMoveInput () { return move != Vector2.zero; }
	protected override bool IsAimInput () { return aim != Vector2.zero; }
	protected override bool IsFiringInput () { return fire; }
	protected override bool IsAbilityInput () { return ability; }
	protected override bool IsLevelUpInput () { return levelUp; }
	protected override Vector2 UpdateMoveInput (Quaternion rotation) { return move; }
	protected override Vector2 UpdateAimInput (Quaternion rotation) { return aim; }
}

/// <summary>
/// A client in a process of its own: its Game, Stubs, LiteNetLib and these tests load again in a context of their own,
/// so its engine and statics are its own; Call runs a static method of TankClientSide there.
/// </summary>
public sealed class TankClient : AssemblyLoadContext
{
	static readonly string dir = Path.GetDirectoryName (typeof (TankClient).Assembly.Location);

	public TankClient () : base (true) { }

	protected override Assembly Load (AssemblyName name)
	{
		return name.Name == "Game" || name.Name == "Stubs" || name.Name == "LiteNetLib" || name.Name == "Game.Tests" ? LoadFromAssemblyPath (Path.Combine (dir, name.Name + ".dll")) : null;
	}

	public object Call (string method, params object[] args)
	{
		return LoadFromAssemblyName (new AssemblyName ("Game.Tests")).GetType ("TankClientSide", true).GetMethod (method).Invoke (null, args);
	}

	public T Call<T> (string method, params object[] args) { return (T)Call (method, args); }

	/// <summary>Runs a test there (a method of a test class, on a new instance), failing as it fails.</summary>
	public void Run (string type, string method)
	{
		var t = LoadFromAssemblyName (new AssemblyName ("Game.Tests")).GetType (type, true);
		try { t.GetMethod (method).Invoke (Activator.CreateInstance (t), null); }
		catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture (e.InnerException).Throw (); }
	}
}

/// <summary>What the client process does and reads (runs inside TankClient).</summary>
public static class TankClientSide
{
	public static void Start (int port, string ticket, string backendState) { StartMap (port, ticket, backendState, null); }

	/// <summary>Loads the map (TankWorld's, or the one the static method map, "Type.Method", loads) as a client.</summary>
	public static void StartMap (int port, string ticket, string backendState, string map)
	{
		failure = null;
		PlayFabSettings.StateFilePath = backendState;
		var configuration = ticket == null ? NetworkTransportManagerConfiguration.GetLocalClientConfiguration ()
			: NetworkTransportManagerConfiguration.GetClientConfiguration (port, "127.0.0.1", "", "", ticket);
		if (map == null)
			TankWorld.Start (configuration);
		else
			typeof (TankClientSide).Assembly.GetType (map.Remove (map.LastIndexOf ('.')), true)
				.GetMethod (map.Substring (map.LastIndexOf ('.') + 1), BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke (null, new object[] { configuration });
	}

	public static void Frame () { Host.Frame (); }
	public static void Reset () { Host.Reset (); }
	public static string Errors () { return string.Join ("\n", Host.exceptions); }
	public static TankPlayer Local () { return TankPlayerController.localPlayerController != null ? TankPlayerController.localPlayerController.player : null; }
	public static int LocalTeam () { return Local () == null ? -2 : Local ().team.teamId; }

	public static TankPlayerTeam.TankPlayerTeamReference Team (int teamId)
	{
		for (int i = 0; i < TankPlayerTeam.teamsListCount; i++)
			if (TankPlayerTeam.GetTeamsListItem (i).teamId == teamId)
				return TankPlayerTeam.GetTeamsListItem (i);
		return TankPlayerTeam.TankPlayerTeamReference.nullReference;
	}

	public static string TeamList ()
	{
		var ids = new List<int> ();
		for (int i = 0; i < TankPlayerTeam.teamsListCount; i++)
			ids.Add (TankPlayerTeam.GetTeamsListItem (i).teamId);
		ids.Sort ();
		return string.Join (",", ids);
	}

	public static string failure;
	public static string Failure () { return failure; }
	public static int Stars () { return Local ().stars; }
	public static string Debug () { return Local ().name + " " + Local ().tankSettings + " " + Local ().id.localOwner + " " + Local ().id.localAuthority + " " + Errors (); }
	public static int TankCount () { return TankSettings.tanks.Length; }
	public static bool HasSettings () { return Local ().tankSettings == TankWorld.tank; }
	public static bool HasSpawnPoint () { return Local ().currentSpectateTarget != null; }
	public static void ChooseTank () { Local ().tankSettings = TankWorld.tank; Local ().onSpawnTankFailed += r => failure = r.ToString (); }
	public static bool Spawn (float offset) { return Local ().SpawnTank ((Vector2)Local ().currentSpectateTarget.transform.position + new Vector2 (offset, 0f)); }
	public static void RefreshUserData () { Local ().RefreshUserData (); }
	public static PlayerTank Tank () { return PlayerTank.GetTankForReference (Local ().tank); }
	public static int Health () { return Tank () == null ? -1 : Tank ().health; }
	public static float Speed () { return Tank ().stats.maxVelocity; }

	public static void Press (float moveX, float moveY, bool fire) { ScriptedController.move = new Vector2 (moveX, moveY); ScriptedController.fire = fire; }
	public static int[] Level () { return new[] { Tank ().resources, Tank ().level, Tank ().health, Stars () }; }
	public static int AccountStars () { return Game.TankComponents.Progression.SocialUserTankUpgradeProgressCollection.dailyChests.stars; }
	public static void PressLevelUp (bool press) { ScriptedController.levelUp = press; }
	public static void UseEmoji (string name) { Local ().UseEmoji (Game.Emojis.EmojiSettings.emojis.First (e => e.name == name)); }
	public static string Emoji () { return Tank ().currentEmoji != null ? Tank ().currentEmoji.name : null; }
	public static float RespawnIn () { return Local ().timeUntilNextRespawn; }
	public static float[] Position (PlayerTank tank) { return tank == null ? null : new[] { tank.transform.position.x, tank.transform.position.y }; }
	public static float[] TankPosition () { return Position (Tank ()); }
	public static float[] OtherTankPosition () { return Position (UnityEngine.Object.FindObjectsOfType<PlayerTank> ().FirstOrDefault (t => !t.localOwner)); }
	/// <summary>Another player's tank as seen here: its avatar shown, its overshield bubble shown, the bubble's fill.</summary>
	public static string OtherTankLook ()
	{
		var tank = UnityEngine.Object.FindObjectsOfType<PlayerTank> ().FirstOrDefault (t => !t.localOwner);
		return tank == null ? null : tank.avatar.gameObject.activeSelf + " " + tank.shieldEffect.visible + " " + tank.shieldEffect.normalizedHealth;
	}

	public static void ViewTeams () { Local ().StartViewingTeamsList (); }
	public static int[] Counts () { return new[] { PlayerCount.players, PlayerCount.teams }; }

	/// <summary>
	/// The menus' part of progression, in a client of its own (the collection is built once per process): the local
	/// user of this device logs in; then what the menus' buttons call, checked against what the backend answered.
	/// </summary>
	public static void Progression (string backendState, string titleData, string device)
	{
		Host.Reset ();
		PlayFabSettings.StateFilePath = backendState;
		PlayFabSettings.TitleDataFilePath = titleData;
		TankWorld.RegisterAssets ();
		// Real money: the billing service starts (a test's call), but pays for nothing.
		StandIn.Billing.SucceedNextInitialize ();
		PlayerPrefs.SetString ("BackendDeviceId", device);
		// The first login meets a backend without the gem store and subscriptions; the next login loads them.
		var title = JObject.Parse (File.ReadAllText (titleData));
		foreach (var store in new[] { "GemStore", "Subscriptions" })
			((JObject)title["Stores"]).Remove (store);
		PlayFabSettings.TitleDataFilePath = titleData + ".first.json";
		File.WriteAllText (PlayFabSettings.TitleDataFilePath, title.ToString ());
		SocialUser.localUser.DeviceLogIn ();
		SocialUser.localUser.Reset ();
		PlayFabSettings.TitleDataFilePath = titleData;
		SocialUser.localUser.DeviceLogIn ();
		Assert.True (SocialUser.localUser.loggedIn);
		string userId = SocialUser.localUser.playerId;

		var collection = P.progressionCollection;
		var progress = collection[TankWorld.tank];
		Func<int> coins = () => collection.coins, gems = () => collection.gems, copies = () => progress.collectionCount;
		Host.Frames (2);

		// Upgrade: three copies bought (all spare before the first upgrade), which costs 20 coins and two copies.
		for (int i = 0; i < 3; i++)
			PlayFabClientAPI.PurchaseItem (new PurchaseItemRequest { ItemId = "TestTank", StoreId = "ItemStore", VirtualCurrency = "CN", Price = 10 }, r => { }, e => Assert.Fail (e.ErrorMessage));
		SocialUser.localUser.RefreshInventory ();
		int coinsBefore = coins (), copiesBefore;
		Assert.Equal (new[] { 0, 3 }, new[] { progress.upgradeLevel, copies () });
		bool upgraded = false;
		Assert.True (P.UpgradeTank (progress, ok => upgraded = ok));
		Assert.True (upgraded);
		Assert.Equal (1, progress.upgradeLevel);
		// Two of the three copies are spent; the third stays spare beside the upgraded tank itself.
		Assert.Equal (new[] { coinsBefore - 20, 1 }, new[] { coins (), copies () });

		// Slot chests: the tutorial chest is open at once; a dropped wooden chest unlocks in 15 minutes, or opens
		// now for 2 gems.
		var opened = new List<string> ();
		P.chestInventory.onOpenChest += (chest, contents) => opened.Add (chest.name);
		P.GiveTutorialChest (null);
		Assert.Equal (Game.Drops.ChestInventoryChestState.Unlocked, P.chestInventory.GetChest (0).state);
		coinsBefore = coins ();
		P.OpenChest (0, false);
		Assert.True (coins () > coinsBefore);
		BackendPlatform.Server.BackendServerAPI.GivePlayerChest (userId, TankPartyServerVars.vars.scriptPassword, r => {
			Assert.False (r.error);
			P.chestInventory.RefreshChests (r.chestSlotsJson);
		});
		int slot = Enumerable.Range (0, 4).First (i => P.chestInventory.GetChest (i).chest != null);
		Assert.Equal (Game.Drops.ChestInventoryChestState.Locked, P.chestInventory.GetChest (slot).state);
		P.UnlockChest (slot);
		Assert.Equal (Game.Drops.ChestInventoryChestState.Unlocking, P.chestInventory.GetChest (slot).state);
		P.OpenChest (slot, false);
		Assert.NotNull (P.chestInventory.GetChest (slot).chest);
		int gemsBefore = gems ();
		P.OpenChest (slot, true);
		Assert.Null (P.chestInventory.GetChest (slot).chest);
		Assert.Equal (gemsBefore - 2, gems ());
		Assert.Equal (new[] { "TutorialChest", "WoodenChest" }, opened);

		// Daily chests: free; star (10 stars earned in matches); VIP refused to a non-member, opened by a member; coin.
		opened.Clear ();
		int failed = 0;
		P.dailyChests.onOpenChest += (chest, contents) => opened.Add (chest.name);
		P.dailyChests.onOpenChestFailed += () => failed++;
		P.OpenFreeChest ();
		Assert.True (P.dailyChests.freeChests.Count (c => c.available) == 1);
		int stars = 0;
		for (int i = 0; i < 10; i++)
			BackendPlatform.Server.BackendServerAPI.GivePlayerStars (userId, TankPartyServerVars.vars.scriptPassword, 1, r => stars = r.stars);
		P.OnStarGiven (stars);
		Assert.Equal (10, P.dailyChests.stars);
		P.OpenStarChest ();
		Assert.Equal (0, P.dailyChests.stars);
		P.OpenVIPChest ();
		Assert.Equal (1, failed);
		// Membership comes from no run: the test's own call makes the player a member, then the VIP chest opens.
		PlayFab.Internal.Backend.Run (s => { s.Player (userId).Memberships.Add (new MembershipModel { MembershipId = "VIP", MembershipExpiration = DateTime.UtcNow.AddDays (1) }); return 0; });
		coinsBefore = coins ();
		gemsBefore = gems ();
		P.OpenVIPChest ();
		Assert.True (coins () > coinsBefore && gems () > gemsBefore);
		Assert.True (P.dailyChests.vipChestAvailableTime > DateTime.UtcNow);
		P.RefreshCoinChestAvailable ();
		Assert.True (P.dailyChests.coinChestAvailable);
		P.OpenCoinChest ();
		Assert.False (P.dailyChests.coinChestAvailable);
		Assert.Equal (new[] { "FreeChest", "StarChest", "VIPChest", "CoinChest" }, opened);

		// Engrams picked up in a match open into coins.
		BackendPlatform.Server.BackendServerAPI.GivePlayerEngram (userId, TankPartyServerVars.vars.scriptPassword, r => {
			P.engramInventory.OnEngramDropped (Game.Drops.Drop<Game.Drops.Engram>.Get (r.engramName));
		});
		Assert.Equal (1, P.engramInventory.engrams);
		coinsBefore = coins ();
		P.OpenEngrams (false);
		Assert.Equal (0, P.engramInventory.engrams);
		Assert.True (coins () > coinsBefore);

		// Stores: 1000 coins for 10 gems; the tank store's offer of the test tank; gems for real money are refused.
		var coinItem = P.store.coinStoreItems.FindIndex (i => i.currencySettings.name == "Coins_1000");
		coinsBefore = coins ();
		gemsBefore = gems ();
		P.PurchaseCoinStoreItem (coinItem);
		Assert.Equal (new[] { coinsBefore + 1000, gemsBefore - 10 }, new[] { coins (), gems () });
		var offer = P.store.tankStoreItems.Single ();
		Assert.Equal (TankWorld.tank, offer.tank);
		coinsBefore = coins ();
		copiesBefore = copies ();
		P.PurchaseTankStoreItem (0);
		Assert.Equal (new[] { coinsBefore - offer.cost, copiesBefore + offer.count }, new[] { coins (), copies () });
		Host.Frames (2);
		gemsBefore = gems ();
		P.PurchaseGemStoreItem (P.store.gemStoreItems.FindIndex (i => i.currencySettings.name == "Gems_100"));
		Assert.True (P.makingPurchase);
		Host.Frames (2);
		Assert.False (P.makingPurchase);
		Assert.Equal (gemsBefore, gems ());
		Assert.Empty (StandIn.Billing.confirmedPurchases);
	}
	public static void CreateTeam () { Local ().CreateTeam (); }
	public static void JoinTeam (int teamId) { Local ().JoinTeam (Team (teamId)); }
	public static void LeaveTeam () { Local ().LeaveTeam (); }
}

public class TankTests
{
	/// <summary>Runs frames of this (server) engine and of the client (1/30 s each) until done, for at most frames.</summary>
	internal static void RunUntil (Func<bool> done, TankClient client, int frames = 300)
	{
		for (int i = 0; i < frames && !done (); i++) {
			Host.Frame ();
			client.Call ("Frame");
			System.Threading.Thread.Sleep (1);
		}
	}

	static TankPlayer Player (int index) { return TankPlayer.GetPlayer (index); }
	static PlayerTank TankOf (TankPlayer player) { return PlayerTank.GetTankForReference (player.tank); }

	/// <summary>The player takes the test tank and drops it near its spawn point.</summary>
	static PlayerTank SpawnHostTank (TankPlayer player, float offsetY = -6f)
	{
		player.tankSettings = TankWorld.tank;
		Assert.True (player.SpawnTank (player.currentSpectateTarget.transform.position + new Vector3 (0f, offsetY, 0f)));
		Host.Frames (2);
		return TankOf (player);
	}

	/// <summary>The client's player buys the test tank, chooses it and drops it at its spawn point.</summary>
	internal static void SpawnClientTank (TankClient client, string device)
	{
		Buy (device, "TestTank");
		client.Call ("ChooseTank");
		RunUntil (() => client.Call<bool> ("HasSettings") && client.Call<bool> ("HasSpawnPoint"), client);
		Assert.True (client.Call<bool> ("Spawn", 0f));
		RunUntil (() => client.Call<int> ("Health") > 0, client);
	}

	static void Near (Vector2 expected, float[] actual, float tolerance = 0.05f)
	{
		Assert.True (Vector2.Distance (expected, new Vector2 (actual[0], actual[1])) < tolerance, expected + " vs " + actual[0] + ", " + actual[1]);
	}

	static int port;
	/// <summary>StartBackend's title data is its own: the next test (of any class) starts from the shipped one.</summary>
	static string defaultTitleData;

	/// <summary>
	/// A fresh backend state on a free port: the catalog holds the test tank (the only tank) and two emojis, sold in an
	/// item store of their own; slot chests drop as wooden chests; players start with 40 gems. The server registers its
	/// game there.
	/// </summary>
	internal static string StartBackend ()
	{
		// A free UDP port of this machine, so that test runs side by side don't meet.
		port = NetworkingTests.FreePort ();
		PlayFabSettings.StateFilePath = Path.Combine (Path.GetTempPath (), "tank-test-" + Guid.NewGuid ().ToString ("N") + ".json");
		var title = JObject.Parse (File.ReadAllText (Path.Combine (AppContext.BaseDirectory, "PlayFab", "TitleData.json")));
		var catalog = (JArray)title["Catalog"];
		foreach (var tank in catalog.Where (i => (string)i["ItemClass"] == "Tank").ToList ())
			tank.Remove ();
		var items = new JArray ();
		foreach (var item in new[] { "TestTank", "Smile", "Frown" }) {
			catalog.Add (new JObject { ["ItemId"] = item, ["ItemClass"] = item == "TestTank" ? "Tank" : "Emoji",
				["CustomData"] = new JObject { ["Rarity"] = "Common", ["Tier"] = 0 } });
			items.Add (new JObject { ["ItemId"] = item, ["VirtualCurrencyPrices"] = new JObject { ["CN"] = 10 } });
		}
		title["Stores"]["ItemStore"] = items;
		title["TitleData"]["ChestDrops"] = new JArray { new JObject { ["Chest"] = "WoodenChest", ["Weight"] = 1 } };
		title["StartingCurrencies"]["GM"] = 40;
		defaultTitleData = defaultTitleData ?? PlayFabSettings.TitleDataFilePath;
		PlayFabSettings.TitleDataFilePath = PlayFabSettings.StateFilePath + ".title.json";
		File.WriteAllText (PlayFabSettings.TitleDataFilePath, title.ToString ());
		Environment.SetEnvironmentVariable ("SERVER_HOST_PORT", port.ToString ());
		BackendPlatform.Server.BackendServerAPI.StartServer (lobby => { });
		Environment.SetEnvironmentVariable ("SERVER_HOST_PORT", null);
		return PlayFabSettings.StateFilePath;
	}

	static void LogIn (string device)
	{
		PlayFabClientAPI.LoginWithAndroidDeviceID (new LoginWithAndroidDeviceIDRequest { AndroidDeviceId = device, CreateAccount = true }, r => { }, e => Assert.Fail (e.ErrorMessage));
	}

	/// <summary>Logs a player in on this device and gets it a ticket to the game.</summary>
	internal static string Ticket (string device)
	{
		LogIn (device);
		string ticket = null;
		PlayFabClientAPI.Matchmake (new MatchmakeRequest { BuildVersion = BuildSettings.settings.serverCompatabilityVersion, GameMode = "Standard", Region = Region.USEast },
			r => ticket = r.Ticket, e => Assert.Fail (e.ErrorMessage));
		return ticket;
	}

	/// <summary>The player of this device buys an item (a tank copy, an emoji) of the test's item store.</summary>
	static void Buy (string device, string item)
	{
		LogIn (device);
		PlayFabClientAPI.PurchaseItem (new PurchaseItemRequest { ItemId = item, StoreId = "ItemStore", VirtualCurrency = "CN", Price = 10 }, r => { }, e => Assert.Fail (e.ErrorMessage));
	}

	static string TeamList ()
	{
		var ids = new List<int> ();
		for (int i = 0; i < TankPlayerTeam.teamsListCount; i++)
			ids.Add (TankPlayerTeam.GetTeamsListItem (i).teamId);
		ids.Sort ();
		return string.Join (",", ids);
	}

	/// <summary>A host with its local players, then a client of its own connected; run the test, then tear both down.</summary>
	/// <summary>A host with its local player and no client (and the NPC tanks of its map).</summary>
	static void WithHost (Action test, int npcs = 0)
	{
		TankWorld.npcs = npcs;
		ScriptedController.move = ScriptedController.aim = Vector2.zero;
		ScriptedController.fire = ScriptedController.ability = ScriptedController.levelUp = false;
		Host.Reset ();
		StartBackend ();
		TankWorld.Start (NetworkTransportManagerConfiguration.GetHostConfiguration (port));
		Host.Frames (2);
		try {
			test ();
			Assert.Empty (Host.exceptions);
		} finally {
			TankWorld.npcs = 0;
			Host.Reset ();
			PlayFabSettings.TitleDataFilePath = defaultTitleData;
		}
	}

	/// <summary>The live projectiles, by the angle of their direction from the x axis.</summary>
	static List<float> Projectiles ()
	{
		return UnityEngine.Object.FindObjectsOfType<Projectile> ().Select (p => Mathf.Round (Mathf.Atan2 (p.direction.y, p.direction.x) * Mathf.Rad2Deg)).OrderBy (a => a).ToList ();
	}

	/// <summary>
	/// A host with its local players, then a client of its own connected; run the test, then tear both down. With a
	/// device name the client is a backend player of that device with a ticket, on a free port; else a player of the
	/// local host (port 7777). start, a static method, loads the map on both sides (TankWorld.Start unless given).
	/// </summary>
	internal static void WithClient (int localPlayers, Action<TankClient> test, string device = null, Action<NetworkTransportManagerConfiguration> start = null)
	{
		ScriptedController.move = ScriptedController.aim = Vector2.zero;
		ScriptedController.fire = ScriptedController.ability = ScriptedController.levelUp = false;
		Host.Reset ();
		string state = StartBackend (), ticket = device != null ? Ticket (device) : null;
		(start ?? TankWorld.Start) (device != null ? NetworkTransportManagerConfiguration.GetHostConfiguration (port) : NetworkTransportManagerConfiguration.GetLocalHostConfiguration ());
		Host.Frames (2);
		for (int i = 1; i < localPlayers; i++)
			TankPlayer.CreateLocalPlayer ();
		var client = new TankClient ();
		try {
			client.Call ("StartMap", port, ticket, state, start == null ? null : start.Method.DeclaringType.FullName + "." + start.Method.Name);
			RunUntil (() => TankPlayer.playerCount == localPlayers + 1 && client.Call<int> ("LocalTeam") >= 0, client);
			Assert.True (client.Call<int> ("LocalTeam") >= 0, "client joined: " + string.Join ("\n", Host.errors) + client.Call ("Errors"));
			test (client);
			Assert.Empty (Host.exceptions);
			Assert.Equal ("\n", client.Call ("Errors") + "\n");
		} finally {
			client.Call ("Reset");
			Host.Reset ();
			client.Unload ();
			PlayFabSettings.TitleDataFilePath = defaultTitleData;
		}
	}

	/// <summary>TankWorld's map with the player count its scene holds (what the count texts read).</summary>
	static void CountedMap (NetworkTransportManagerConfiguration configuration)
	{
		WorldTests.Map (configuration, () => new GameObject ("PlayerCount").AddComponent<PlayerCount> ());
	}

	[Fact]
	public void JoiningPlayerGetsTheBestTeamAndTeamChangesReachBothSides ()
	{
		// Three host players: the second founds a team of its own (only one existed), the third joins the first of two
		// equal teams, so the joining client is put on the smaller second team.
		WithClient (3, client => {
			var remote = Player (3);
			Assert.Equal (Player (0).team, Player (2).team);
			Assert.Equal (Player (1).team, remote.team);
			Assert.Equal (remote.team.teamId, client.Call<int> ("LocalTeam"));

			client.Call ("ViewTeams");
			RunUntil (() => client.Call<string> ("TeamList") == TeamList (), client);
			Assert.Equal (2, TankPlayerTeam.teamsListCount);
			Assert.Equal (TeamList (), client.Call<string> ("TeamList"));

			// A team of its own: both sides see the new team and the list grows.
			client.Call ("CreateTeam");
			RunUntil (() => TankPlayerTeam.teamsListCount == 3 && client.Call<string> ("TeamList") == TeamList (), client);
			Assert.Equal (3, TankPlayerTeam.teamsListCount);
			Assert.True (remote.ownsTeam);
			Assert.Equal (remote.team.teamId, client.Call<int> ("LocalTeam"));
			Assert.Equal (TeamList (), client.Call<string> ("TeamList"));

			// Joining the first team empties (and so removes) its own.
			client.Call ("JoinTeam", Player (0).team.teamId);
			RunUntil (() => client.Call<int> ("LocalTeam") == Player (0).team.teamId && client.Call<string> ("TeamList") == TeamList (), client);
			Assert.Equal (Player (0).team, remote.team);
			Assert.Equal (3, Player (0).team.playerCount);
			Assert.Equal (2, TankPlayerTeam.teamsListCount);
			Assert.Equal (TeamList (), client.Call<string> ("TeamList"));

			client.Call ("LeaveTeam");
			RunUntil (() => client.Call<int> ("LocalTeam") == -1, client);
			Assert.True (remote.team.isNullReference);
			Assert.Equal (-1, client.Call<int> ("LocalTeam"));
			Assert.Equal (2, Player (0).team.playerCount);

			// Host players up to 80, the first ones each in a team of its own up to 64: both counts reach the client.
			while (TankPlayer.playerCount < 80) {
				TankPlayer.CreateLocalPlayer ();
				if (TankPlayerTeam.teamCount < 64)
					Player (TankPlayer.playerCount - 1).CreateTeam ();
			}
			RunUntil (() => client.Call<int[]> ("Counts")[0] == 80 && client.Call<int[]> ("Counts")[1] == 64, client);
			Assert.Equal (new[] { 80, 64 }, client.Call<int[]> ("Counts"));
		}, "joiner", CountedMap);
	}

	[Fact]
	public void ChosenTankReplicatesAndSpawnsOnlyWhenOwnedAndNearASpawnPoint ()
	{
		WithClient (1, client => {
			var remote = Player (1);
			client.Call ("ChooseTank");
			RunUntil (() => client.Call<bool> ("HasSettings") && client.Call<bool> ("HasSpawnPoint"), client);
			Assert.Equal (TankWorld.tank, remote.tankSettings);
			Assert.True (client.Call<bool> ("HasSettings"));

			// Too far from the spawn point: refused before any request.
			Assert.False (client.Call<bool> ("Spawn", 30f));

			// Not owned yet.
			Assert.True (client.Call<bool> ("Spawn", 0f));
			RunUntil (() => client.Call ("Failure") != null, client);
			Assert.Equal (SpawnTankFailedReason.TankNotOwned.ToString (), client.Call ("Failure"));
			Assert.True (remote.tank.isNullReference);

			// Bought: the server fetches the inventory again and spawns the tank with its first level.
			Buy ("spawner", "TestTank");
			client.Call ("RefreshUserData");
			RunUntil (() => false, client, 10);
			Assert.True (client.Call<bool> ("Spawn", 0f));
			RunUntil (() => client.Call<int> ("Health") > 0 && client.Call<int> ("Stars") == 1, client);
			var tank = PlayerTank.GetTankForReference (remote.tank);
			Assert.Equal (100, tank.health);
			Assert.Equal (100, client.Call<int> ("Health"));
			Assert.Equal (TankWorld.weapon, tank.weaponCollection.settings.weapons[0]);
			Assert.Equal (1, remote.stars);
			Assert.Equal (1, client.Call<int> ("Stars"));
		}, "spawner");
	}

	[Fact]
	public void DrivingMovesTheOwnTankAtOnceTheServerAgreesAndOthersFollow ()
	{
		WithClient (1, client => {
			var hostTank = SpawnHostTank (Player (0));
			SpawnClientTank (client, "driver");
			var remoteTank = TankOf (Player (1));
			var start = client.Call<float[]> ("TankPosition");
			var serverStart = remoteTank.transform.position;

			// The owner's tank moves with the input (the controller adds it after this frame's tank update, so the next
			// frame applies it), before the server hears of it.
			client.Call ("Press", 1f, 0f, false);
			client.Call ("Frame");
			client.Call ("Frame");
			Assert.True (client.Call<float[]> ("TankPosition")[0] > start[0] + 0.01f);
			Assert.Equal (serverStart, remoteTank.transform.position);

			// The server replays the same inputs and ends where the owner predicted.
			RunUntil (() => false, client, 30);
			client.Call ("Press", 0f, 0f, false);
			RunUntil (() => false, client, 60);
			var moved = client.Call<float[]> ("TankPosition");
			Assert.True (moved[0] > start[0] + 1f);
			Near (remoteTank.transform.position, moved);

			// The host drives its own tank; the client sees it follow.
			var hostStart = hostTank.transform.position;
			ScriptedController.move = Vector2.up;
			Host.Frames (30);
			ScriptedController.move = Vector2.zero;
			RunUntil (() => false, client, 60);
			Assert.True (hostTank.transform.position.y > hostStart.y + 1f);
			Near (hostTank.transform.position, client.Call<float[]> ("OtherTankPosition"));
		}, "driver");
	}

	[Fact]
	public void HeldFireShootsAtTheWeaponsRateSpreadAndMagazineReloadsAndEachFireTypeKeepsItsWord ()
	{
		WithHost (() => {
			var tank = SpawnHostTank (Player (0));
			var weapon = tank.weaponCollection[0];
			TankWorld.weapon.projectilesPerShot.curve = TankWorld.Constant (2f);
			TankWorld.weapon.projectileSpreadPerShot.curve = TankWorld.Constant (20f);
			ScriptedController.aim = Vector2.right;

			// Continuous (frames of 1/30 s): a shot of two projectiles, 20 degrees apart about the aim, every 0.1 s until
			// the magazine of three is spent, then a reload of 0.5 s, after which it fires on.
			ScriptedController.fire = true;
			Host.Frames (11);
			Assert.Equal (new List<float> { -10f, -10f, -10f, 10f, 10f, 10f }, Projectiles ());
			Assert.Equal (WeaponState.Reloading, weapon.state);
			Host.Frames (14);
			Assert.Equal (6, Projectiles ().Count);
			Host.Frames (3);
			Assert.Equal (8, Projectiles ().Count);

			// Single: one shot per press, however long it is held.
			ScriptedController.fire = false;
			TankWorld.weapon.fireType = WeaponFireType.Single;
			Host.Frames (30);
			Assert.Equal (WeaponState.Ready, weapon.state);
			int before = Projectiles ().Count;
			ScriptedController.fire = true;
			Host.Frames (30);
			Assert.Equal (before + 2, Projectiles ().Count);
			ScriptedController.fire = false;
			Host.Frames (2);
			ScriptedController.fire = true;
			Host.Frames (5);
			Assert.Equal (before + 4, Projectiles ().Count);

			// Release: held, it charges a shot every 0.1 s and fires none; let go, it fires them all at once.
			ScriptedController.fire = false;
			TankWorld.weapon.fireType = WeaponFireType.Release;
			Host.Frames (30);
			before = Projectiles ().Count;
			ScriptedController.fire = true;
			Host.Frames (11);
			Assert.Equal (before, Projectiles ().Count);
			Assert.Equal (3, weapon.shotNumber);
			ScriptedController.fire = false;
			Host.Frames (2);
			Assert.Equal (before + 6, Projectiles ().Count);
		});
	}

	[Fact]
	public void DamageTakesOvershieldShieldThenHealthAndAKillDropsCreditsTheKillerAndAllowsRespawnAfterTheDelay ()
	{
		WithClient (1, client => {
			var killer = Player (0);
			SpawnHostTank (killer);
			var by = new TankPlayer.TankPlayerReference (killer);

			// The client joins again after the killer's tank turned invisible and took a 10 overshield (of 20): the
			// tank's state arrives fresh, and shows it hidden in a half-full bubble.
			TankOf (killer).invisible = true;
			TankOf (killer).GiveOvershield (by, 10);
			var left = NetworkTransportManager.instance.serverConnections[0];
			client.Call ("Start", port, Ticket ("victim"), PlayFabSettings.StateFilePath);
			RunUntil (() => NetworkTransportManager.instance.serverConnections.Count == 1 && NetworkTransportManager.instance.serverConnections[0] != left
				&& TankPlayer.playerCount == 2 && client.Call<int> ("LocalTeam") >= 0 && client.Call ("OtherTankLook") != null, client);
			Assert.Equal ("False True 0.5", client.Call ("OtherTankLook"));

			SpawnClientTank (client, "victim");
			var victim = TankOf (Player (1));
			int destroyedEvents = 0;
			victim.onDestroyed += tank => destroyedEvents++;
			var credited = TankPlayer.TankPlayerReference.nullReference;
			killer.onDestroyedPlayerTank += info => credited = info.player;

			// A player new to the game plays its tutorial, where the shield is as large as the health.
			victim.GiveOvershield (by, 10);
			victim.Damage (by, 15);
			Assert.Equal (new[] { 0, 95, 100 }, new[] { victim.overshield, victim.shield, victim.health });
			victim.Damage (by, 105);
			Assert.Equal (new[] { 0, 0, 90 }, new[] { victim.overshield, victim.shield, victim.health });
			RunUntil (() => client.Call<int> ("Health") == 90, client);
			Assert.Equal (90, client.Call<int> ("Health"));

			// A buff's handle kept past the kill.
			var kept = victim.AddBuff (TankWorld.adder);

			// Destroyed: a third of its resources drop, the killer is credited, the death is played once.
			victim.GiveResources (9);
			victim.Damage (by, 500);
			Assert.True (victim.destroyed);
			Assert.Equal (2, UnityEngine.Object.FindObjectsOfType<ResourceDropItem> ().Length);
			Assert.Equal (new TankPlayer.TankPlayerReference (Player (1)), credited);
			Assert.True (Player (1).tank.isNullReference);
			RunUntil (() => client.Call<int> ("Health") < 0, client, 10);
			Assert.Equal (-1, client.Call<int> ("Health"));
			Assert.Equal (1, destroyedEvents);

			// A spawn point to watch comes back after 4 s; the respawn delay of 6 s must pass before the next spawn.
			Assert.True (client.Call<float> ("RespawnIn") > 5f);
			RunUntil (() => client.Call<bool> ("HasSpawnPoint"), client);
			Assert.False (client.Call<bool> ("Spawn", 0f));
			RunUntil (() => client.Call<float> ("RespawnIn") == 0f, client);
			Assert.True (client.Call<bool> ("Spawn", 0f));
			RunUntil (() => client.Call<int> ("Health") > 0, client);
			Assert.Equal (100, client.Call<int> ("Health"));

			// Removing the old tank's buff by that handle leaves the new tank's buffs as they are.
			TankOf (Player (1)).AddBuff (TankWorld.adder);
			RunUntil (() => client.Call<float> ("Speed") == 6f, client);
			victim.RemoveBuff (kept);
			RunUntil (() => false, client, 20);
			Assert.Equal (6f, client.Call<float> ("Speed"));
		}, "victim");
	}

	[Fact]
	public void AHitByABackendPlayerDropsItsTutorialChestAskedForAgainAfterABackendError ()
	{
		WithClient (1, client => {
			var target = SpawnHostTank (Player (0));
			SpawnClientTank (client, "hitter");
			var hitter = Player (1);
			string userId = hitter.id.owner.userId;

			// The backend refuses the first request (it holds the tutorial as ended); once it agrees, the next hit asks again.
			PlayFab.Internal.Backend.Run (s => s.Player (userId).Data["TutorialIndex"] = "2");
			target.Damage (new TankPlayer.TankPlayerReference (hitter), 1);
			Host.Frames (2);
			Assert.Equal (0, hitter.chestInventory.chestCount);
			PlayFab.Internal.Backend.Run (s => s.Player (userId).Data["TutorialIndex"] = "1");
			target.Damage (new TankPlayer.TankPlayerReference (hitter), 1);
			RunUntil (() => hitter.chestInventory.chestCount == 1, client);
			Assert.Equal ("TutorialChest", hitter.chestInventory.GetChest (0).chest?.name);
		}, "hitter");
	}

	[Fact]
	public void CollectedResourcesFillTheLevelAndLevellingUpRestoresHealthAndGivesStarsThroughTheBackend ()
	{
		WithClient (1, client => {
			SpawnClientTank (client, "climber");
			var tank = TankOf (Player (1));

			tank.GiveResources (4);
			Assert.Equal (0.4f, tank.normalizedCurrentLevelResources);
			Assert.False (tank.canLevelUp);
			tank.GiveResources (100);
			Assert.Equal (10, tank.resources);
			Assert.True (tank.canLevelUp);
			tank.Damage (TankPlayer.TankPlayerReference.nullReference, 130);
			RunUntil (() => client.Call<int[]> ("Level")[0] == 10, client);
			Assert.Equal (new[] { 10, 0, 70, 1 }, client.Call<int[]> ("Level"));

			// The owner levels up: the second level's health (150) in full, two stars in the match, one more for
			// the account.
			client.Call ("PressLevelUp", true);
			RunUntil (() => client.Call<int[]> ("Level")[1] == 1 && client.Call<int> ("AccountStars") == 1, client);
			client.Call ("PressLevelUp", false);
			Assert.Equal (1, tank.level);
			Assert.Equal (150, tank.health);
			Assert.Equal (2, Player (1).stars);
			Assert.Equal (new[] { 10, 1, 150, 2 }, client.Call<int[]> ("Level"));
			Assert.Equal (1, client.Call<int> ("AccountStars"));
		}, "climber");
	}

	[Fact]
	public void BuffsApplyInTheirOrderStackAndExpireAndAChargedAbilityRunsItsNodes ()
	{
		WithHost (() => {
			var tank = SpawnHostTank (Player (0));
			Assert.Equal (5f, tank.stats.maxVelocity);

			// A buff takes effect 0.15 s after it is given; the adder (order 0) comes before the doubler (order 1)
			// whichever came first, and a second doubler stacks.
			tank.AddBuff (TankWorld.doubler);
			Host.Frames (6);
			Assert.Equal (10f, tank.stats.maxVelocity);
			tank.AddBuff (TankWorld.adder);
			Host.Frames (6);
			Assert.Equal (12f, tank.stats.maxVelocity);
			tank.AddBuff (TankWorld.doubler);
			Host.Frames (6);
			Assert.Equal (24f, tank.stats.maxVelocity);

			// The doublers last 1 s.
			Host.Frames (30);
			Assert.Equal (6f, tank.stats.maxVelocity);

			// Resources charge the ability (cost 5); used, its node gives the boost for its second.
			Assert.False (tank.canUseAbility);
			tank.GiveResources (5);
			Assert.True (tank.canUseAbility);
			ScriptedController.ability = true;
			Host.Frames (2);
			ScriptedController.ability = false;
			Assert.True (tank.usingAbility);
			Host.Frames (6);
			Assert.Equal (16f, tank.stats.maxVelocity);
			Host.Frames (30);
			Assert.False (tank.usingAbility);
			Assert.Equal (6f, tank.stats.maxVelocity);
		});
	}

	[Fact]
	public void AnOwnedEmojiReachesEveryoneForItsDurationAndAnUnownedOneIsRefused ()
	{
		WithClient (1, client => {
			Buy ("smiler", "Smile");
			SpawnClientTank (client, "smiler");
			var tank = TankOf (Player (1));

			client.Call ("UseEmoji", "Frown");
			RunUntil (() => false, client, 10);
			Assert.Null (tank.currentEmoji);
			Assert.Null (client.Call ("Emoji"));

			client.Call ("UseEmoji", "Smile");
			RunUntil (() => client.Call ("Emoji") != null, client);
			Assert.Equal ("Smile", tank.currentEmoji.name);
			Assert.Equal ("Smile", client.Call ("Emoji"));

			// Shown for the tank's emoji duration (1 s, 30 frames).
			RunUntil (() => client.Call ("Emoji") == null, client, 40);
			Assert.Null (client.Call ("Emoji"));
			Assert.Null (tank.currentEmoji);

			// The host's own player has no backend user, so no ownership check holds its emoji back.
			var hostTank = SpawnHostTank (Player (0));
			var smile = Game.Emojis.EmojiSettings.emojis.First (e => e.name == "Smile");
			Player (0).UseEmoji (smile);
			Assert.Same (smile, hostTank.currentEmoji);
		}, "smiler");
	}

	static int ProjectilesOf (TankPlayer player)
	{
		return UnityEngine.Object.FindObjectsOfType<Projectile> ().Count (p => p.player == new TankPlayer.TankPlayerReference (player));
	}

	[Fact]
	public void AnNPCTankWandersAndChasesAndFiresAtAPlayerTankInRangeAndAnAIControllerMovesAndAttacksPerItsMode ()
	{
		WithHost (() => {
			// The spawner waits five frames, then an NPC tank roams its square about (0, 15), firing at nobody.
			Host.Frames (6);
			var npc = UnityEngine.Object.FindObjectsOfType<NPCTank> ().Single ();
			var visited = new HashSet<Vector2> ();
			for (int i = 0; i < 90; i++) {
				Host.Frame ();
				visited.Add (npc.transform.position);
				Assert.True (Mathf.Abs (npc.transform.position.x) <= 2.01f && Mathf.Abs (npc.transform.position.y - 15f) <= 2.01f);
			}
			Assert.True (visited.Count > 10);
			Assert.Empty (UnityEngine.Object.FindObjectsOfType<Projectile> ());

			// A player tank drives up within 6 of it: it closes to 3 and fires.
			var tank = SpawnHostTank (Player (0));
			ScriptedController.move = Vector2.up;
			for (int i = 0; i < 150 && Vector2.Distance (tank.transform.position, npc.transform.position) > 5f; i++)
				Host.Frame ();
			ScriptedController.move = Vector2.zero;
			Host.Frames (60);
			Assert.InRange (Vector2.Distance (tank.transform.position, npc.transform.position), 2.5f, 3.5f);
			Assert.NotEmpty (UnityEngine.Object.FindObjectsOfType<Projectile> ());

			// A second local player's tank is driven by an AI controller: to a point, then at the first player.
			TankPlayer.CreateLocalPlayer ();
			Host.Frame ();
			var aiTank = SpawnHostTank (Player (1), -8f);
			var ai = UnityEngine.Object.FindObjectsOfType<TankPlayerControllerAI> ().Single ();
			var point = (Vector2)aiTank.transform.position + new Vector2 (-6f, 0f);
			ai.MoveToPoint (point);
			Host.Frames (3);
			int fired = ProjectilesOf (Player (1));
			Host.Frames (60);
			Assert.InRange (Vector2.Distance (aiTank.transform.position, point), 0f, 1f);
			Assert.Equal (fired, ProjectilesOf (Player (1)));
			ai.AttackPlayer (Player (0));
			Host.Frames (90);
			Assert.InRange (Vector2.Distance (aiTank.transform.position, tank.transform.position), 2f, 4f);
			Assert.True (ProjectilesOf (Player (1)) > fired);
			// Sent 1 towards the player it follows, it goes there.
			point = (Vector2)aiTank.transform.position + ((Vector2)(tank.transform.position - aiTank.transform.position)).normalized;
			ai.MoveToPoint (point);
			Host.Frames (30);
			Assert.InRange (Vector2.Distance (aiTank.transform.position, point), 0f, 0.6f);
		}, 1);
	}

	[Fact]
	public void ProgressionUpgradesOpensChestsAndEngramsAndSellsThroughTheBackendButRefusesRealMoney ()
	{
		Host.Reset ();
		StartBackend ();
		var client = new TankClient ();
		try {
			client.Call ("Progression", PlayFabSettings.StateFilePath, PlayFabSettings.TitleDataFilePath, "collector");
		} finally {
			client.Call ("Reset");
			client.Unload ();
			Host.Reset ();
			PlayFabSettings.TitleDataFilePath = defaultTitleData;
		}
	}
}
