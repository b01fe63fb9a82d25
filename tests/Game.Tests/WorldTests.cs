// Tests of the world area (issue 9): shots, mines, explosions, control points, red zone, battle royale,
// tournaments and leaderboards, drops, destructibles and switches, NPC spawners. Each builds a server network
// world holding the scene objects it needs. Player and NPC tanks come from the tank area's test fixture
// (TankFixture.Register: the PlayerTank and NPCTank prefabs and tank settings under Resources).
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Game;
using Game.Drops;
using Game.LeaderboardComponents;
using Game.TankComponents;
using Game.TournamentComponents;
using UnityEngine;
using Utilities.Networking;
using Xunit;

public class WorldTests
{
	#region Helpers
	static readonly System.Collections.Generic.List<GameObject> s_scene = new System.Collections.Generic.List<GameObject> ();

	/// <summary>A server network world; populate builds the scene objects (inactive until it is done, as
	/// a scene's are before they wake) and registers the network prefabs.</summary>
	static void Server (Action populate = null)
	{
		StandIn.Host.Reset ();
		int port;
		using (var socket = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
			socket.Bind (new IPEndPoint (IPAddress.Loopback, 0));
			port = ((IPEndPoint)socket.LocalEndPoint).Port;
		}
		NetworkTransportManager.configuration = NetworkTransportManagerConfiguration.GetServerConfiguration (port);
		TankFixture.Register ();
		s_scene.Clear ();
		if (populate != null) populate ();
		foreach (var go in s_scene) go.SetActive (true);
		var world = new GameObject ("NetworkWorld");
		world.AddComponent<NetworkWorldCenterProviderGrid> ();
		world.AddComponent<NetworkWorld> ();
		StandIn.Host.Frame ();
	}

	static void Seconds (float seconds) { StandIn.Host.Frames (Mathf.CeilToInt (seconds / Time.deltaTime)); }

	static GameObject Node (string name, Vector3 position, int layer = 0)
	{
		var go = new GameObject (name);
		go.SetActive (false);
		s_scene.Add (go);
		go.layer = layer;
		go.transform.position = position;
		return go;
	}

	static T Object<T> (string name, Vector3 position, int layer = 0) where T : Component
	{
		return Node (name, position, layer).AddComponent<T> ();
	}

	static T Prefab<T> (string name) where T : NetworkWorldMonoBehaviour
	{
		var prefab = StandIn.Host.NewPrefab (name).AddComponent<T> ();
		StandIn.Host.RegisterResource ("NetworkWorldObjects/" + name, prefab);
		return prefab;
	}

	static void Set (object target, string field, object value)
	{
		target.GetType ().GetField (field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue (target, value);
	}

	static TCurve Constant<TCurve> (float value) where TCurve : SelectableAnimationCurve, new()
	{
		var curve = new TCurve { curve = new AnimationCurve (new Keyframe (0f, value), new Keyframe (1f, value)) };
		Set (curve, "_type", SelectableAnimationCurve.Type.Constant);
		return curve;
	}

	static PlayerTank Tank (Vector2 position)
	{
		TankPlayer.CreateLocalPlayer ();
		var player = TankPlayer.GetPlayer (TankPlayer.playerCount - 1);
		if (TankPlayer.playerCount > 1 && player.team == TankPlayer.GetPlayer (0).team)
			player.CreateTeam ();
		player.SpawnTank (position, true);
		StandIn.Host.Frame ();
		return PlayerTank.GetTankForReference (player.tank);
	}

	static DestructibleBarrier Barrier (Vector2 position, int layer, int maxHealth)
	{
		var barrier = Object<BoxCollider2D> ("Barrier", position, layer).gameObject.AddComponent<DestructibleBarrier> ();
		barrier.maxHealth = maxHealth;
		barrier.gameObject.AddComponent<DestructibleStaticObjectDamageReceiverCollision> ().damageReceiver = barrier;
		return barrier;
	}

	static ResourceDrop ResourceDropPrefab ()
	{
		var item = StandIn.Host.NewPrefab ("ResourceDropItem").AddComponent<ResourceDropItem> ();
		item.gameObject.AddComponent<CircleCollider2D> ().isTrigger = true;
		item.gameObject.AddComponent<Rigidbody2D> ().isKinematic = true;
		item.rotateTransform = item.bounceTransform = item.highlightTransform = StandIn.Host.NewPrefab ("Model", item.transform).transform;
		item.pickupDelay = 0.2f;
		item.pickupDuration = 0.2f;
		var drop = Prefab<ResourceDrop> ("ResourceDrop");
		drop.dropPrefab = item;
		drop.resourceDropIncrement = 10;
		drop.radiusRange = new FloatRange (0.2f, 0.4f);
		drop.animationTimeRange = new FloatRange (0.5f, 0.5f);
		drop.gravity = 20f;
		drop.bouncePercentage = 0.5f;
		drop.maxBounces = 2;
		drop.duration = 30f;
		return drop;
	}
	#endregion

	[Fact]
	public void ShotDamagesFlaggedReceiversPassesOthersAndStopsAtWall ()
	{
		DestructibleBarrier barrier = null, explosive = null;
		Projectile prefab = null;
		Server (() => {
			barrier = Barrier (new Vector2 (3f, 0f), 17, 40);
			explosive = Barrier (new Vector2 (5f, 0f), 18, 40);
			Object<BoxCollider2D> ("Wall", new Vector3 (8f, 0f, 0f), 13);
			prefab = Prefab<Projectile> ("Shot");
			prefab.fireVelocity = Constant<TankTurretFireCurve> (20f);
			var damage = prefab.gameObject.AddComponent<Game.ProjectileNodes.Damage> ();
			damage.collisionFlags = DamageReceiverCollisionFlags.DestructibleBarrier;
			damage.damageAmount = Constant<TankSpawnedItemCurve> (40f);
			var destroy = prefab.gameObject.AddComponent<Game.ProjectileNodes.DestroyOnContact> ();
			destroy.collisionFlags = DamageReceiverCollisionFlags.None;
			destroy.destroyOnHitWall = true;
		});

		var shot = (Projectile)NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer (prefab, null, Vector3.zero);
		shot.SetInitialValues (TankPlayer.TankPlayerReference.nullReference, Vector2.right, Vector2.zero, 0f, 0, 0f, 1f, 0);
		Seconds (1f);

		Assert.True (barrier.destroyed);
		Assert.False (explosive.destroyed);
		Assert.False (shot.gameObject.activeSelf);
		Assert.InRange (shot.transform.position.x, 7f, 7.6f);
	}

	[Fact]
	public void MineSitsOnTheFloorIsRefusedOnBlockedLayersAndGoesOffOnContact ()
	{
		DestructibleBarrier barrier = null;
		Mine prefab = null;
		Server (() => {
			Object<BoxCollider2D> ("Floor", new Vector3 (0f, 0f, -0.5f), 11).size = new Vector2 (20f, 20f);
			Object<BoxCollider2D> ("Blocker", new Vector3 (-5f, 0f, 0f), 22);
			barrier = Barrier (new Vector2 (4f, 0f), 17, 30);
			prefab = Prefab<Mine> ("Mine");
			prefab.gameObject.AddComponent<CircleCollider2D> ().isTrigger = true;
			prefab.gameObject.AddComponent<Rigidbody2D> ().isKinematic = true;
			prefab.gameObject.AddComponent<Game.MineNodes.DamageTank> ().damageAmount = Constant<TankSpawnedItemCurve> (30f);
			prefab.gameObject.AddComponent<Game.MineNodes.DestroyOnContact> ();
		});

		var idle = (Mine)NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer (prefab, null, new Vector3 (0f, 3f, 0f));
		Assert.False (idle.CanBeCreatedAtLocation (new Vector2 (-5f, 0f)));
		Assert.True (idle.CanBeCreatedAtLocation (Vector2.zero));
		idle.SetInitialValues (TankPlayer.TankPlayerReference.nullReference, Vector2.up, Vector2.zero, 0f, 0, 0f, 1f, 0);
		Assert.Equal (-0.5f, idle.transform.position.z);

		var mine = (Mine)NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer (prefab, null, new Vector3 (4f, 0f, 0f));
		mine.SetInitialValues (TankPlayer.TankPlayerReference.nullReference, Vector2.up, Vector2.zero, 0f, 0, 0f, 1f, 0);
		StandIn.Host.Frames (3);

		Assert.True (barrier.destroyed);
		Assert.False (mine.gameObject.activeSelf);
		Assert.True (idle.gameObject.activeSelf);
	}

	[Fact]
	public void ExplosionDamageFallsFromCentreToEdgeAndHealsTeammates ()
	{
		DestructibleBarrier near = null, far = null, outside = null;
		Explosion explosion = null;
		Server (() => {
			near = Barrier (new Vector2 (1f, 0f), 17, 70);
			far = Barrier (new Vector2 (-8f, 0f), 17, 70);
			outside = Barrier (new Vector2 (0f, 20f), 17, 1);
			explosion = Prefab<Explosion> ("Explosion");
			explosion.duration = 1f;
		});
		var tank = Tank (new Vector2 (0f, 6f));
		tank.Damage (TankPlayer.TankPlayerReference.nullReference, 50, false);
		int damagedHealth = tank.health;

		var blast = (Explosion)NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer (explosion, null, Vector3.zero);
		blast.Explode (tank.player, 10f,
			new[] { new ExplosionDamageSettings { centerDamage = 100, edgeDamage = 0, collisionFlags = DamageReceiverCollisionFlags.DestructibleBarrier } },
			new[] { new ExplosionHealSettings { centerHealing = 40, edgeHealing = 0, collisionFlags = TankTeamFlags.TankOwner } }, false);
		StandIn.Host.Frames (3);

		Assert.True (near.destroyed);
		Assert.False (far.destroyed);
		Assert.False (outside.destroyed);
		Assert.InRange (tank.health - damagedHealth, 10, 30);
	}

	[Fact]
	public void ControlPointDropsResourcesWhileOccupiedAndAnotherActivatesWhenCaptured ()
	{
		ControlPoint[] points = new ControlPoint[2];
		Server (() => {
			var indicator = Prefab<ControlPointObjectiveIndicator> ("ControlPointIndicator");
			var drop = ResourceDropPrefab ();
			for (int i = 0; i < 2; i++) {
				var collider = Object<PolygonCollider2D> ("ControlPoint" + i, new Vector3 (i * 50f, 0f, 0f));
				collider.isTrigger = true;
				collider.points = new[] { new Vector2 (-3f, -3f), new Vector2 (3f, -3f), new Vector2 (3f, 3f), new Vector2 (-3f, 3f) };
				points[i] = collider.gameObject.AddComponent<ControlPoint> ();
				points[i].resourceDropPrefab = drop;
				points[i].objectiveIndicatorPrefab = indicator;
				points[i].maxResourceDrops = 2;
				points[i].resourceDropInterval = 0.5f;
				points[i].displayName = "Point " + i;
			}
		});
		ControlPoint.OnTankGameManagerCreated ();
		ControlPoint.InitializeControlPoints ();
		int captures = 0;
		Action onCaptured = () => captures++;
		ControlPoint.onControlPointCaptured += onCaptured;
		var tank = Tank (new Vector2 (200f, 0f));
		var active = points.Single (p => p.active);
		Assert.Equal (1, ObjectiveIndicator<ControlPointObjectiveIndicator>.indicators);

		tank.transform.position = active.transform.position;
		Seconds (0.3f);
		Assert.Equal (1, UnityEngine.Object.FindObjectsOfType<ResourceDrop> ().Length);
		Seconds (1f);
		ControlPoint.onControlPointCaptured -= onCaptured;

		Assert.Equal (1, captures);
		Assert.False (active.active);
		Assert.True (points.Single (p => p != active).active);
	}

	[Fact]
	public void RedzoneClosesSectorsTowardItsCentreDamagesTanksInsideAndKeepsSpawnsOpen ()
	{
		RedzoneSector[] sectors = new RedzoneSector[3];
		SpawnPoint[] spawns = new SpawnPoint[3];
		Server (() => {
			var point = Object<PolygonCollider2D> ("ControlPoint", new Vector3 (0f, 0f, 0f)).gameObject.AddComponent<ControlPoint> ();
			var centre = point.gameObject.AddComponent<ControlPointRedzoneSector> ();
			centre.controlPoint = point;
			centre.playAreaSectorIndices = new byte[] { 0, 1, 2 };
			centre.orderedControlPointSectors = new[] { centre };
			var redzone = Node ("Redzone", Vector3.zero);
			for (int i = 0; i < 3; i++) {
				spawns[i] = Object<SpawnPoint> ("Spawn" + i, new Vector3 (i * 20f, 0f, 0f));
				var box = Object<BoxCollider2D> ("Sector" + i, new Vector3 (i * 20f, 0f, 0f));
				box.isTrigger = true;
				box.size = new Vector2 (20f, 20f);
				sectors[i] = box.gameObject.AddComponent<RedzoneSector> ();
				sectors[i].index = (byte)i;
				sectors[i].spawnPoints = new[] { spawns[i] };
			}
			var zone = redzone.AddComponent<Redzone> ();
			zone.controlPointSectors = new[] { centre };
			zone.sectors = sectors;
			zone.mapPercentageRange = new FloatRange (0.34f, 1f);
			zone.minPlayers = 0;
			zone.maxPlayers = 1;
			zone.reductionBuffer = 0;
			zone.sectorCloseTime = 0.5f;
			zone.damageTickAmount = 10;
		});
		// One player of one wanted opens the whole play area.
		var tank = Tank (new Vector2 (40f, 0f));
		StandIn.Host.Frame ();
		Assert.Equal (RedzoneSectorState.Open, sectors[2].state);
		Assert.False (spawns[2].unavailable);
		int health = tank.health;

		// Sized for ten players, one player keeps a third: the outer sectors close one per sectorCloseTime.
		UnityEngine.Object.FindObjectOfType<Redzone> ().maxPlayers = 10;
		Seconds (0.3f);
		Assert.Equal (RedzoneSectorState.Closing, sectors[2].state);
		Assert.Equal (health, tank.health);
		Seconds (0.5f);
		Assert.Equal (RedzoneSectorState.Closed, sectors[2].state);
		Assert.Equal (RedzoneSectorState.Closing, sectors[1].state);
		Seconds (0.6f);

		Assert.Equal (RedzoneSectorState.Open, sectors[0].state);
		Assert.Equal (RedzoneSectorState.Closed, sectors[1].state);
		Assert.True (tank.health < health);
		Assert.True (spawns[1].unavailable && spawns[2].unavailable);
		Assert.Same (spawns[0], SpawnPoint.GetRandomSpawnPoint (null));
	}

	[Fact]
	public void BattleRoyaleStartsWithEnoughPlayersShrinksItsCircleAndEndsWithTheLastTeam ()
	{
		BattleRoyale royale = null;
		Server (() => {
			royale = Object<BattleRoyale> ("BattleRoyale", Vector3.zero);
			royale.minPlayers = 2;
			royale.startDelay = 0.5f;
			royale.endDuration = 5f;
			royale.arena = new BattleRoyaleCircle (Vector2.zero, 12f);
			royale.stages = new[] { new BattleRoyale.Stage { waitTime = 0.5f, closeTime = 0.5f, radius = 10f } };
		});
		var winner = Tank (new Vector2 (0f, 0f));
		Assert.Equal (BattleRoyaleState.Waiting, BattleRoyale.state);
		var loser = Tank (new Vector2 (5f, 0f));
		int eliminatedPlace = -1;
		Action<TankPlayerTeam.TankPlayerTeamReference, int> onEliminated = (team, place) => eliminatedPlace = place;
		BattleRoyale.onTeamEliminated += onEliminated;
		Seconds (0.7f);
		Assert.Equal (BattleRoyaleState.Running, BattleRoyale.state);
		Assert.Equal (2, BattleRoyale.startingTeams);

		Seconds (1.2f);
		Assert.Equal (10f, royale.currentCircle.radius, 3);
		loser.Damage (winner.player, 100000, false);
		StandIn.Host.Frames (2);
		BattleRoyale.onTeamEliminated -= onEliminated;

		Assert.Equal (1, eliminatedPlace);
		Assert.Equal (BattleRoyaleState.Ending, BattleRoyale.state);
		Assert.True (BattleRoyale.results.winningTeam == winner.player.team);
		Assert.Contains (winner.player, BattleRoyale.results.winningPlayers);
	}

	[Fact]
	public void KillsScoreInTheTournamentUntilItsScoreEndsItAndTheLeaderboardRanksStreaks ()
	{
		Server (() => {
			var tournament = Prefab<KDPlayerTournament> ("KDPlayerTournament");
			tournament.maxScore = 2f;
			tournament.maxDuration = 100f;
			var manager = Object<TournamentManager> ("Tournaments", Vector3.zero);
			manager.tournamentPrefabs = new Tournament[] { tournament };
			manager.tournamentDownTime = 0.5f;
			manager.tournamentResultsTime = 5f;
			Object<KillsPlayerLeaderboard> ("Leaderboard", Vector3.right);
		});
		var hunter = Tank (new Vector2 (0f, 0f));
		var prey = Tank (new Vector2 (5f, 0f));
		Seconds (0.7f);
		Assert.NotNull (Tournament.activeTournament);

		for (int kill = 0; kill < 2; kill++) {
			var preyPlayer = TankPlayer.GetTankPlayerForReference (prey.player);
			prey.Damage (hunter.player, 100000, false);
			StandIn.Host.Frames (2);
			preyPlayer.SpawnTank (new Vector2 (5f, 0f), true);
			StandIn.Host.Frame ();
			prey = PlayerTank.GetTankForReference (preyPlayer.tank);
		}
		StandIn.Host.Frame ();

		Assert.True (Tournament.activeTournament.finished);
		Assert.Equal (hunter.player.playerId, Tournament.activeTournament.topParticipants[0].index);
		Assert.Equal (2, Tournament.activeTournament.topParticipants[0].score);
		var leader = Leaderboard.GetLeaderboard (0).topParticipants[0];
		Assert.Equal (hunter.player.playerId, leader.index);
		Assert.Equal (2, leader.score);
	}

	[Fact]
	public void DropsScatterAlikeForTheSameSeedAndTanksCollectThemAfterThePickupDelay ()
	{
		ResourceDrop prefab = null;
		Server (() => prefab = ResourceDropPrefab ());
		var tank = Tank (new Vector2 (0f, 0f));
		int resources = tank.resources;
		var drops = new ResourceDrop[2];
		for (int i = 0; i < 2; i++) {
			UnityEngine.Random.InitState (7);
			drops[i] = (ResourceDrop)NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer (prefab, null, new Vector3 (100f, 0f, 0f));
			drops[i].Drop (20);
		}
		Seconds (1f);
		var items = UnityEngine.Object.FindObjectsOfType<ResourceDropItem> ().Select (item => (Vector2)item.transform.position).OrderBy (p => p.x).ThenBy (p => p.y).ToArray ();
		Assert.Equal (4, items.Length);
		for (int i = 0; i < 4; i += 2)
			Assert.Equal (items[i], items[i + 1]);

		tank.transform.position = drops[0].transform.position;
		Seconds (1f);
		Assert.Equal (resources + 40, tank.resources);

		var chest = StandIn.Host.NewPrefab ("ChestDrop").AddComponent<InGameDrop> ();
		chest.gameObject.AddComponent<CircleCollider2D> ().isTrigger = true;
		bool collected = false;
		var effect = (InGameDrop)EffectsManager.instance.CreateEffect (EffectsManager.instance.GetEffectId (chest), new Vector3 (3f, 0f, 0f));
		effect.Drop (tank.transform, () => collected = true);
		Seconds (6f);
		Assert.True (collected);
	}

	[Fact]
	public void BarriersBreakAndRespawnWhenClearAndPressurePlatesCloseDoors ()
	{
		DestructibleBarrier barrier = null;
		Door door = null;
		PressureSwitch plate = null;
		Server (() => {
			barrier = Barrier (new Vector2 (10f, 0f), 17, 50);
			barrier.respawnDelay = 0.5f;
			var area = Object<BoxCollider2D> ("SpawnArea", new Vector3 (10f, 0f, 0f));
			area.isTrigger = true;
			area.size = new Vector2 (4f, 4f);
			area.gameObject.AddComponent<DestructibleStaticObjectSpawnAreaTrigger> ().staticObject = barrier;
			door = Object<BoxCollider2D> ("Door", new Vector3 (-10f, 0f, 0f)).gameObject.AddComponent<Door> ();
			door.doorTransform = door.transform;
			door.doorDuration = 0.2f;
			door.switchOnDelay = door.switchOffDelay = 0.3f;
			var plateCollider = Object<BoxCollider2D> ("Plate", new Vector3 (0f, 10f, 0f));
			plateCollider.isTrigger = true;
			plate = plateCollider.gameObject.AddComponent<PressureSwitch> ();
			plate.pressurePlate = Node ("PlateModel", new Vector3 (0f, 10f, 0f));
			var listener = new TriggerableStaticObjectReference ();
			Set (listener, "_triggerableObject", door);
			Set (listener, "_methodId", 0);
			plate.switchOnListeners = new[] { listener };
		});
		var tank = Tank (new Vector2 (10f, 0f));
		barrier.Damage (tank.player, 20, false);
		StandIn.Host.Frames (2);
		Assert.False (barrier.destroyed);
		barrier.Damage (tank.player, 30, false);
		StandIn.Host.Frames (2);
		Assert.True (barrier.destroyed);
		Seconds (1f);
		Assert.True (barrier.destroyed);

		tank.transform.position = new Vector3 (0f, 10f, 0f);
		Seconds (1f);
		Assert.False (barrier.destroyed);
		Assert.True (plate.on);
		Assert.True (door.active);
	}

	[Fact]
	public void NPCTankSpawnerKeepsItsTanksInPlay ()
	{
		NPCTankSpawner spawner = null;
		Server (() => {
			spawner = Object<NPCTankSpawner> ("Spawner", Vector3.zero);
			spawner.tankArea = TankFixture.NPCTankArea (Vector2.zero);
			spawner.tankPrefab = TankFixture.npcTankPrefab;
			spawner.tankSettings = TankFixture.npcTankSettings;
			spawner.targetTankCount = 2;
			spawner.respawnDelay = 0.5f;
		});
		StandIn.Host.Frames (6);
		var tanks = UnityEngine.Object.FindObjectsOfType<NPCTank> ();
		Assert.Equal (2, tanks.Length);

		tanks[0].Damage (TankPlayer.TankPlayerReference.nullReference, 100000, false);
		Seconds (1f);
		Assert.Equal (2, UnityEngine.Object.FindObjectsOfType<NPCTank> ().Count (t => t.gameObject.activeSelf));
	}
}
