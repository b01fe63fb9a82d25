// Tests of the world area: shots, mines, explosions, control points, red zone, battle royale,
// tournaments and leaderboards, drops, destructibles and switches, NPC and AI spawners, tutorial triggers. Each
// runs the tank area's map (TankWorld: network world, tank prefabs and settings) on a server, or on a host where
// a local player is needed, with the scene objects the test builds.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Game;
using Game.Drops;
using Game.LeaderboardComponents;
using Game.TankComponents;
using Game.TournamentComponents;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Utilities.Networking;
using Xunit;

/// <summary>
/// xUnit builds this class for each test and calls Dispose after it, so the exception check runs
/// once for every test.
/// </summary>
public class WorldTests : IDisposable
{
	/// <summary>No test may leave an exception thrown inside the game's callbacks.</summary>
	public void Dispose () { Assert.Empty (StandIn.Host.exceptions); }

	#region Helpers
	/// <summary>
	/// Collects the objects Node creates while a scene is populated, so Map can activate them
	/// together; cleared on each load of "Map".
	/// </summary>
	static readonly System.Collections.Generic.List<GameObject> s_scene = new System.Collections.Generic.List<GameObject> ();

	/// <summary>TankWorld's map under the configuration; populate builds this test's scene objects (inactive until it
	/// is done, as a scene's are before they wake) and registers its network prefabs before the network world wakes.</summary>
	public static void Map (NetworkTransportManagerConfiguration configuration, Action populate)
	{
		// The handler unsubscribes itself first, so a later reset, such as the next test's, does
		// not install this test's scene builder again.
		Action reset = null;
		reset = () => {
			StandIn.Hooks.reset -= reset;
			StandIn.Host.sceneLoading = scene => {
				// Any scene other than "Map" loads without the test's additions.
				if (scene != "Map") return;
				// A moving tank is a kinematic body, so the triggers it crosses hear of it; floors moving under it move it.
				var tank = Resources.Load<PlayerTank> ("NetworkWorldObjects/PlayerTank");
				// Loaded from resources, this is the prefab itself, so each tank spawned afterward
				// carries the body and the floor receiver.
				tank.gameObject.AddComponent<Rigidbody2D> ().isKinematic = true;
				tank.localCollider.gameObject.AddComponent<TankFloorMovementReceiverCollision> ();
				// Cleared before populate runs, so objects from an earlier map are not activated
				// again.
				s_scene.Clear ();
				if (populate != null) populate ();
				// Activated only after populate has set every field, so components see their final
				// settings when they wake.
				foreach (var go in s_scene) go.SetActive (true);
			};
		};
		StandIn.Hooks.reset += reset;
		TankWorld.Start (configuration);
	}

	/// <summary>The map on a server (or a host) of a free port, one frame on.</summary>
	static void Server (Action populate = null, bool host = false)
	{
		int port = NetworkingTests.FreePort ();
		// A fresh port for each map keeps it from colliding with ports used by earlier tests.
		Map (host ? NetworkTransportManagerConfiguration.GetHostConfiguration (port) : NetworkTransportManagerConfiguration.GetServerConfiguration (port), populate);
		StandIn.Host.Frame ();
	}

	/// <summary>
	/// Rounds up to whole frames: at 1/60 s a frame, 0.3 s is 18 frames and 0.7 s is 42.
	/// </summary>
	static void Seconds (float seconds) { StandIn.Host.Frames (Mathf.CeilToInt (seconds / Time.deltaTime)); }

	static GameObject Node (string name, Vector3 position, int layer = 0)
	{
		var go = new GameObject (name);
		// Inactive before it is built, so it does not wake until Map activates it.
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
		// The "NetworkWorldObjects/" path is the one the tank prefab is loaded from as well.
		var prefab = StandIn.Host.NewPrefab (name).AddComponent<T> ();
		StandIn.Host.RegisterResource ("NetworkWorldObjects/" + name, prefab);
		return prefab;
	}

	static void Set (object target, string field, object value)
	{
		// Reaches private fields too; a misspelled name makes GetField return null, and the
		// SetValue call then throws.
		target.GetType ().GetField (field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue (target, value);
	}

	static TCurve Constant<TCurve> (float value) where TCurve : SelectableAnimationCurve, new()
	{
		// Equal keys at 0 and 1 make the curve flat, and the private _type is set to Constant as
		// well.
		var curve = new TCurve { curve = new AnimationCurve (new Keyframe (0f, value), new Keyframe (1f, value)) };
		Set (curve, "_type", SelectableAnimationCurve.Type.Constant);
		return curve;
	}

	static PlayerTank Tank (Vector2 position)
	{
		TankPlayer.CreateLocalPlayer ();
		// The player just created is the last one.
		var player = TankPlayer.GetPlayer (TankPlayer.playerCount - 1);
		player.tankSettings = TankWorld.tank;
		// Only player 0's team is checked: a later tank that landed on it gets its own team, so it
		// is an enemy of the first tank.
		if (TankPlayer.playerCount > 1 && player.team == TankPlayer.GetPlayer (0).team)
			player.CreateTeam ();
		player.SpawnTank (position, true);
		// One frame lets the spawn take effect before the tank is looked up.
		StandIn.Host.Frame ();
		return PlayerTank.GetTankForReference (player.tank);
	}

	static DestructibleBarrier Barrier (Vector2 position, int layer, int maxHealth)
	{
		// The caller picks the layer, which decides which shots' collision flags reach the
		// barrier.
		var barrier = Object<BoxCollider2D> ("Barrier", position, layer).gameObject.AddComponent<DestructibleBarrier> ();
		barrier.maxHealth = maxHealth;
		barrier.materialSwap = barrier.gameObject.AddComponent<MaterialSwap> ();
		// The collision receiver forwards hits on the barrier's collider to the barrier itself.
		barrier.gameObject.AddComponent<DestructibleStaticObjectDamageReceiverCollision> ().damageReceiver = barrier;
		return barrier;
	}

	/// <summary>A switch's call of a triggerable object's method, as the inspector sets it.</summary>
	static TriggerableStaticObjectReference Listener (TriggerableStaticObject target, int methodId)
	{
		var listener = new TriggerableStaticObjectReference ();
		Set (listener, "_triggerableObject", target);
		Set (listener, "_methodId", methodId);
		// An empty array stands where the inspector would leave the list of progress indicators.
		Set (listener, "_progressIndicators", new TriggerableStaticObjectProgressIndicator[0]);
		return listener;
	}

	/// <summary>A drop prefab scattering items that can be picked up 0.4 s after they fall.</summary>
	static TDrop DropPrefab<TDrop, TItem> (string name) where TDrop : ItemDrop<TItem> where TItem : ItemDropItem<TItem>
	{
		var item = StandIn.Host.NewPrefab (name + "Item").AddComponent<TItem> ();
		// A kinematic trigger lets a tank's collider register the item without any physical push.
		item.GetComponent<CircleCollider2D> ().isTrigger = true;
		item.gameObject.AddComponent<Rigidbody2D> ().isKinematic = true;
		var model = StandIn.Host.NewPrefab ("Model", item.transform).transform;
		foreach (var field in new[] { "rotateTransform", "bounceTransform", "highlightTransform" })
			Set (item, field, model);
		item.pickupDelay = 0.4f;
		item.pickupDuration = 0.2f;
		var drop = Prefab<TDrop> (name);
		drop.dropPrefab = item;
		drop.radiusRange = new FloatRange (0.2f, 0.4f);
		drop.animationTimeRange = new FloatRange (0.5f, 0.5f);
		drop.gravity = 20f;
		drop.bouncePercentage = 0.5f;
		drop.maxBounces = 2;
		drop.duration = 30f;
		return drop;
	}

	static ResourceDrop ResourceDropPrefab ()
	{
		var drop = DropPrefab<ResourceDrop, ResourceDropItem> ("WorldResourceDrop");
		// Each item carries 2, so Drop(4) scatters two items.
		drop.resourceDropIncrement = 2;
		return drop;
	}
	#endregion

	[Fact]
	public void ShotDamagesFlaggedReceiversPassesOthersAndStopsAtWall ()
	{
		DestructibleBarrier barrier = null, explosive = null;
		Projectile prefab = null;
		Server (() => {
			// 40 health at x 3 on layer 17; the barrier at x 5 on layer 18 has the same health.
			barrier = Barrier (new Vector2 (3f, 0f), 17, 40);
			explosive = Barrier (new Vector2 (5f, 0f), 18, 40);
			Object<BoxCollider2D> ("Wall", new Vector3 (8f, 0f, 0f), 13);
			prefab = Prefab<Projectile> ("Shot");
			// At 20 units a second, the shot covers 20 in the 1 s run, far enough to reach the
			// wall at x 8.
			prefab.fireVelocity = Constant<TankTurretFireCurve> (20f);
			var damage = prefab.gameObject.AddComponent<Game.ProjectileNodes.Damage> ();
			damage.collisionFlags = DamageReceiverCollisionFlags.DestructibleBarrier | DamageReceiverCollisionFlags.TankEnemy;
			damage.damageAmount = Constant<TankSpawnedItemCurve> (40f);
			var destroy = prefab.gameObject.AddComponent<Game.ProjectileNodes.DestroyOnContact> ();
			destroy.collisionFlags = DamageReceiverCollisionFlags.TankEnemy;
			// Only enemy tanks and walls stop the shot, so a barrier it damages does not stop it.
			destroy.destroyOnHitWall = true;
		});

		var shot = (Projectile)NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer (prefab, null, Vector3.zero);
		shot.SetInitialValues (TankPlayer.TankPlayerReference.nullReference, Vector2.right, Vector2.zero, 0f, 0, 0f, 1f, 0);
		Seconds (1f);

		// The shot's 40 damage equals the barrier's 40 health; the layer-18 barrier is passed
		// untouched.
		Assert.True (barrier.destroyed);
		Assert.False (explosive.destroyed);
		Assert.False (shot.gameObject.activeSelf);
		// The default-size wall at x 8 has its near face at 7.5, so the shot stops between 7 and
		// 7.6.
		Assert.InRange (shot.transform.position.x, 7f, 7.6f);

		// A tank's shot passes its own tank and a teammate's, and damages and stops at an enemy's.
		var owner = Tank (new Vector2 (0f, 10f));
		var mate = Tank (new Vector2 (3f, 10f));
		TankPlayer.GetTankPlayerForReference (mate.player).JoinTeam (owner.player.team);
		var enemy = Tank (new Vector2 (6f, 10f));
		StandIn.Host.Frame ();
		// Health and shield are summed because damage may come off either.
		int mateHealth = mate.health + mate.shield, enemyHealth = enemy.health + enemy.shield;
		shot = (Projectile)NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer (prefab, null, new Vector3 (0f, 10f, 0f));
		shot.SetInitialValues (owner.player, Vector2.right, Vector2.zero, 0f, 0, 0f, 1f, 0);
		Seconds (1f);

		Assert.Equal (mateHealth, mate.health + mate.shield);
		Assert.Equal (enemyHealth - 40, enemy.health + enemy.shield);
		Assert.False (shot.gameObject.activeSelf);
		// The shot stops before the enemy's center at x 6, within the 4–5.4 window.
		Assert.InRange (shot.transform.position.x, 4f, 5.4f);
	}

	[Fact]
	public void ShotNodesBounceOffWallsSplitAfterTimeAndExplodeWhenDestroyed ()
	{
		DestructibleBarrier below = null, above = null;
		Projectile prefab = null, seeker = null, lob = null;
		Server (() => {
			// A 1 × 10 wall at x 5 has its near face at 4.5.
			Object<BoxCollider2D> ("Wall", new Vector3 (5f, 0f, 0f), 13).size = new Vector2 (1f, 10f);
			below = Barrier (new Vector2 (2f, -3f), 17, 30);
			above = Barrier (new Vector2 (2f, 4f), 17, 30);
			var explosion = Prefab<Explosion> ("Explosion");
			explosion.duration = 1f;
			// A bomb drifts for 0.2 s, then blows up (radius 2).
			var bomb = Prefab<Projectile> ("Bomb");
			bomb.fireVelocity = Constant<TankTurretFireCurve> (5f);
			bomb.gameObject.AddComponent<Game.ProjectileNodes.DestroyAfterTime> ().destroyTime = Constant<TankTurretFireCurve> (0.2f);
			var blast = bomb.gameObject.AddComponent<Game.ProjectileNodes.CreateExplosionOnDestroy> ();
			blast.prefab = explosion;
			blast.explosionRadius = Constant<TankSpawnedItemCurve> (2f);
			blast.damageSettings = new[] { new CreateExplosionNodeDamageSettings { explosionCenterDamage = Constant<TankSpawnedItemCurve> (50f),
				explosionEdgeDamage = Constant<TankSpawnedItemCurve> (50f), collisionFlags = DamageReceiverCollisionFlags.DestructibleBarrier } };
			// The carrier bounces off the wall and at 0.8 s gives way to two bombs, across its firing direction.
			prefab = Prefab<Projectile> ("Carrier");
			prefab.fireVelocity = Constant<TankTurretFireCurve> (10f);
			// The wall bounce turns the carrier back; without it the carrier would be stopped at
			// the wall.
			prefab.gameObject.AddComponent<Game.ProjectileNodes.Bounce> ().bounceOffWalls = true;
			var split = prefab.gameObject.AddComponent<Game.ProjectileNodes.CreateTankSpawnedItemsAfterTime> ();
			split.prefab = bomb;
			split.creationTime = Constant<TankTurretFireCurve> (0.8f);
			split.createdProjectiles = Constant<TankSpawnedItemCurve> (2f);
			// Two items over a 180° cone leave at ±90° from the carrier's heading, across its
			// path.
			split.coneAngle = Constant<TankSpawnedItemCurve> (180f);
			prefab.gameObject.AddComponent<Game.ProjectileNodes.DestroyAfterTime> ().destroyTime = Constant<TankTurretFireCurve> (0.8f);
			// A seeker turns up to 90°/s toward an enemy within 10 ahead; a lob falls from its height to the floor in 1 s.
			seeker = Prefab<Projectile> ("Seeker");
			seeker.fireVelocity = Constant<TankTurretFireCurve> (2f);
			var homing = seeker.gameObject.AddComponent<Game.ProjectileNodes.Homing> ();
			homing.homingRadius = Constant<TankSpawnedItemCurve> (10f);
			homing.homingConeAngle = Constant<TankSpawnedItemCurve> (0f);
			homing.maxRotationSpeed = Constant<TankSpawnedItemCurve> (90f);
			lob = Prefab<Projectile> ("Lob");
			lob.fireVelocity = Constant<TankTurretFireCurve> (2f);
			lob.gameObject.AddComponent<Game.ProjectileNodes.Gravity> ().fallTime = Constant<TankTurretFireCurve> (1f);
		});

		var shot = (Projectile)NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer (prefab, null, Vector3.zero);
		shot.SetInitialValues (TankPlayer.TankPlayerReference.nullReference, Vector2.right, Vector2.zero, 0f, 0, 0f, 1f, 0);
		Seconds (0.7f);
		// By 0.7 s the carrier has reached the face at 4.5 (about 0.45 s) and is heading back.
		Assert.True (shot.velocity.x < 0f);
		Seconds (0.5f);

		// Back at x = 1 after the bounce, it split; the bombs blew up at (1, -1) and (1, 1): one barrier is in reach.
		Assert.False (shot.gameObject.activeSelf);
		// 0.45 s out to 4.5 and 0.35 s back at 10 units a second puts it near x 1 at 0.8 s.
		Assert.InRange (shot.transform.position.x, 0.5f, 1.5f);
		// Each bomb runs 0.2 s at 5, one unit off the path, to (1, −1) and (1, 1).
		Assert.Equal (2, UnityEngine.Object.FindObjectsOfType<Explosion> ().Length);
		// With default 1 × 1 boxes, the lower barrier's nearest corner (1.5, −2.5) is 1.58 from
		// its bomb, inside radius 2; the upper one's (1.5, 3.5) is 2.55 away.
		Assert.True (below.destroyed);
		Assert.False (above.destroyed);

		// The seeker, fired right (270°), turns left toward the enemy up ahead at 90°/s.
		var owner = Tank (new Vector2 (0f, 20f));
		// The enemy sits at (3, 3) from the owner, 45° up and to the right, within 10.
		var enemy = Tank (new Vector2 (3f, 23f));
		shot = (Projectile)NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer (seeker, null, new Vector3 (0f, 20f, 0f));
		shot.SetInitialValues (owner.player, Vector2.right, Vector2.zero, 0f, 0, 0f, 1f, 0);
		Seconds (0.3f);
		// 0.3 s at 90°/s turns the seeker 27°, from 270° to about 297°.
		Assert.InRange (shot.transform.eulerAngles.z, 290f, 300f);
		Assert.True (shot.velocity.y > 0f);
		Assert.True (shot.transform.position.y > 20f);

		// The lob, made 2 above the floor, is at 2 − ½·4·t² at t = 0.5 and reaches 0 at 1 s, still moving across.
		shot = (Projectile)NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer (lob, null, new Vector3 (0f, -20f, 2f));
		shot.SetInitialValues (owner.player, Vector2.right, Vector2.zero, 0f, 0, 0f, 1f, 0);
		Seconds (0.5f);
		// 2 − ½ · 4 · 0.5² = 1.5: a fall of 2 in 1 s takes an acceleration of 4.
		Assert.InRange (shot.transform.position.z, 1.45f, 1.55f);
		Seconds (0.5f);
		Assert.InRange (shot.transform.position.z, -0.05f, 0.05f);
		// Still moving across at 2 a second, it lies at x 2 after 1 s.
		Assert.InRange (shot.transform.position.x, 1.9f, 2.1f);
	}

	[Fact]
	public void MineSitsOnTheFloorIsRefusedOnBlockedLayersGoesOffUnderAnEnemyAndExpires ()
	{
		Mine prefab = null;
		Server (() => {
			// The floor's surface is at z −0.5, where the mines will sit.
			Object<BoxCollider2D> ("Floor", new Vector3 (0f, 0f, -0.5f), 11).size = new Vector2 (20f, 20f);
			Object<BoxCollider2D> ("Blocker", new Vector3 (-5f, 0f, 0f), 22);
			prefab = Prefab<Mine> ("Mine");
			prefab.gameObject.AddComponent<CircleCollider2D> ().isTrigger = true;
			prefab.gameObject.AddComponent<Game.MineNodes.DamageTank> ().damageAmount = Constant<TankSpawnedItemCurve> (30f);
			prefab.gameObject.AddComponent<Game.MineNodes.DestroyOnContact> ();
			prefab.gameObject.AddComponent<Game.MineNodes.DestroyAfterTime> ().destroyTime = Constant<TankTurretFireCurve> (1f);
		});
		var owner = Tank (new Vector2 (0f, -5f));
		var enemy = Tank (new Vector2 (8f, 0f));
		int ownerHealth = owner.health + owner.shield, enemyHealth = enemy.health + enemy.shield;

		var idle = (Mine)NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer (prefab, null, new Vector3 (0f, 5f, 0f));
		// The blocker's layer refuses a mine; open floor accepts one.
		Assert.False (idle.CanBeCreatedAtLocation (new Vector2 (-5f, 0f)));
		Assert.True (idle.CanBeCreatedAtLocation (new Vector2 (0f, 5f)));
		idle.SetInitialValues (owner.player, Vector2.up, Vector2.zero, 0f, 0, 0f, 1f, 0);
		// Once its values are set, the mine sits at the floor's z.
		Assert.Equal (-0.5f, idle.transform.position.z);

		// The owner's tank crosses it unharmed; the enemy's sets it off.
		var mine = (Mine)NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer (prefab, null, new Vector3 (4f, 0f, 0f));
		mine.SetInitialValues (owner.player, Vector2.up, Vector2.zero, 0f, 0, 0f, 1f, 0);
		owner.transform.position = mine.transform.position;
		// Three frames on the mine with its owner's tank leave it in place.
		StandIn.Host.Frames (3);
		Assert.True (mine.gameObject.activeSelf);
		enemy.transform.position = mine.transform.position;
		StandIn.Host.Frames (3);

		Assert.False (mine.gameObject.activeSelf);
		Assert.Equal (ownerHealth, owner.health + owner.shield);
		// The mine's 30 damage reaches only the enemy tank.
		Assert.Equal (enemyHealth - 30, enemy.health + enemy.shield);
		Assert.True (idle.gameObject.activeSelf);
		Seconds (1f);
		// The idle mine has been alive for about 0.1 s; one more second passes its 1 s
		// destroyTime.
		Assert.False (idle.gameObject.activeSelf);
	}

	[Fact]
	public void ExplosionDamageFallsFromCentreToEdgeAndHealsOnlyTheFlaggedTanks ()
	{
		DestructibleBarrier near = null, far = null, outside = null;
		Explosion explosion = null;
		Server (() => {
			near = Barrier (new Vector2 (1f, 0f), 17, 70);
			far = Barrier (new Vector2 (-8f, 0f), 17, 70);
			// Left at 1 health, the outside barrier survives only if no damage reaches it.
			outside = Barrier (new Vector2 (0f, 20f), 17, 1);
			explosion = Prefab<Explosion> ("Explosion");
			explosion.duration = 1f;
		});
		var tank = Tank (new Vector2 (0f, 6f));
		var enemy = Tank (new Vector2 (0f, -6f));
		foreach (var hurt in new[] { tank, enemy })
			hurt.Damage (TankPlayer.TankPlayerReference.nullReference, hurt.shield + hurt.overshield + 50, false);
		int damagedHealth = tank.health;

		var blast = (Explosion)NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer (explosion, null, Vector3.zero);
		// The radius is 10; damage is flagged for barriers only and healing for the owner's tank
		// only.
		blast.Explode (tank.player, 10f,
			new[] { new ExplosionDamageSettings { centerDamage = 100, edgeDamage = 0, collisionFlags = DamageReceiverCollisionFlags.DestructibleBarrier } },
			new[] { new ExplosionHealSettings { centerHealing = 40, edgeHealing = 0, collisionFlags = TankTeamFlags.TankOwner } }, false);
		StandIn.Host.Frames (3);

		// Near, 1 from the center, takes enough to break 70 health; far, 8 out, does not; outside,
		// at 20, lies past the radius.
		Assert.True (near.destroyed);
		Assert.False (far.destroyed);
		Assert.False (outside.destroyed);
		// The owner's tank, 6 from the center, is healed between 10 and 30.
		Assert.InRange (tank.health - damagedHealth, 10, 30);
		// The enemy's tank, just as close, is not healed.
		Assert.Equal (damagedHealth, enemy.health);
	}

	[Fact]
	public void ControlPointDropsResourcesWhileOccupiedAndAnotherActivatesWhenCaptured ()
	{
		ControlPoint[] points = new ControlPoint[2];
		Server (() => {
			var indicator = Prefab<ControlPointObjectiveIndicator> ("ControlPointIndicator");
			var drop = ResourceDropPrefab ();
			for (int i = 0; i < 2; i++) {
				// The two points lie 50 apart, and the tank starts at x 200, outside both.
				var collider = Object<PolygonCollider2D> ("ControlPoint" + i, new Vector3 (i * 50f, 0f, 0f));
				collider.isTrigger = true;
				collider.points = new[] { new Vector2 (-3f, -3f), new Vector2 (3f, -3f), new Vector2 (3f, 3f), new Vector2 (-3f, 3f) };
				points[i] = collider.gameObject.AddComponent<ControlPoint> ();
				points[i].resourceDropPrefab = drop;
				points[i].objectiveIndicatorPrefab = indicator;
				points[i].maxResourceDrops = 2;
				points[i].resourceDropAmount = 4;
				points[i].resourceDropInterval = 0.5f;
				points[i].displayName = "Point " + i;
			}
		});
		int captures = 0;
		Action onCaptured = () => captures++;
		ControlPoint.onControlPointCaptured += onCaptured;
		var tank = Tank (new Vector2 (200f, 0f));
		// Exactly one point starts active, with one objective indicator.
		var active = points.Single (p => p.active);
		Assert.Equal (1, ObjectiveIndicator<ControlPointObjectiveIndicator>.indicators);

		tank.transform.position = active.transform.position;
		Seconds (0.3f);
		// One resource drop has appeared within 0.3 s of the tank entering.
		Assert.Single (UnityEngine.Object.FindObjectsOfType<ResourceDrop> ());
		Seconds (1f);
		ControlPoint.onControlPointCaptured -= onCaptured;

		// Exactly one capture within the 1.3 s, after which the other point takes over.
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
			point.objectiveIndicatorPrefab = Prefab<ControlPointObjectiveIndicator> ("ControlPointIndicator");
			var centre = point.gameObject.AddComponent<ControlPointRedzoneSector> ();
			centre.controlPoint = point;
			// The control point's sector covers all three play-area sectors.
			centre.playAreaSectorIndices = new byte[] { 0, 1, 2 };
			centre.orderedControlPointSectors = new[] { centre };
			var redzone = Node ("Redzone", Vector3.zero);
			for (int i = 0; i < 3; i++) {
				spawns[i] = Object<SpawnPoint> ("Spawn" + i, new Vector3 (i * 20f, 0f, 0f));
				// 20 × 20 sectors centered at x 0, 20 and 40 meet edge to edge.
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
			// The share of the map kept open ranges from 0.34 to 1.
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
		// One player of a maximum of one keeps the full map, so the tank's sector, index 2, stays
		// open.
		Assert.Equal (RedzoneSectorState.Open, sectors[2].state);
		Assert.False (spawns[2].unavailable);
		int health = tank.health + tank.shield;

		// Sized for ten players, one player keeps a third: the outer sectors close one per sectorCloseTime.
		UnityEngine.Object.FindObjectOfType<Redzone> ().maxPlayers = 10;
		Seconds (0.3f);
		Assert.Equal (RedzoneSectorState.Closing, sectors[2].state);
		// While its sector is only closing, the tank is not hurt.
		Assert.Equal (health, tank.health + tank.shield);
		Seconds (0.5f);
		Assert.Equal (RedzoneSectorState.Closed, sectors[2].state);
		// The sectors close from the outermost inward, one after another, each taking 0.5 s.
		Assert.Equal (RedzoneSectorState.Closing, sectors[1].state);
		Seconds (0.6f);

		Assert.Equal (RedzoneSectorState.Open, sectors[0].state);
		Assert.Equal (RedzoneSectorState.Closed, sectors[1].state);
		Assert.True (tank.health + tank.shield < health);
		// Closed sectors make their spawn points unavailable.
		Assert.True (spawns[1].unavailable && spawns[2].unavailable);
		Assert.Same (spawns[0], SpawnPoint.GetRandomSpawnPoint (null));
		// Only spawn 0 is left, so it is returned even with spawns[2] passed.
		Assert.Same (spawns[0], SpawnPoint.GetRandomSpawnPoint (spawns[2]));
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
			royale.stages = new[] { new BattleRoyale.Stage { waitTime = 0.5f, closeTime = 0.5f, radius = 4f } };
		});
		var winner = Tank (new Vector2 (0f, 0f));
		// One tank is fewer than minPlayers, 2, so the mode waits; the second tank starts the
		// countdown.
		Assert.Equal (BattleRoyaleState.Waiting, BattleRoyale.state);
		var loser = Tank (new Vector2 (5f, 0f));
		Assert.Equal (BattleRoyaleState.Starting, BattleRoyale.state);
		int eliminatedPlace = -1;
		Action<TankPlayerTeam.TankPlayerTeamReference, int> onEliminated = (team, place) => eliminatedPlace = place;
		BattleRoyale.onTeamEliminated += onEliminated;
		// 0.7 s passes the 0.5 s startDelay.
		Seconds (0.7f);
		Assert.Equal (BattleRoyaleState.Running, BattleRoyale.state);
		Assert.Equal (2, BattleRoyale.startingTeams);

		// The winner waits in the circle the stage closes to; the loser stays in the arena outside it and is hurt.
		var end = BattleRoyale.endCircle;
		winner.transform.position = end.position;
		// The loser sits 11 from the origin, opposite the end circle's center: inside the arena of
		// 12 and outside the end circle of 4. An end center at the origin cannot be normalized, so
		// (−11, 0) is used.
		loser.transform.position = end.position.sqrMagnitude > 0.01f ? end.position.normalized * -11f : new Vector2 (-11f, 0f);
		int winnerHealth = winner.health + winner.shield, loserHealth = loser.health + loser.shield;
		// 1.2 s passes the stage's 0.5 s wait plus 0.5 s close, so the circle has reached radius
		// 4.
		Seconds (1.2f);
		Assert.Equal (4f, royale.currentCircle.radius, 3);
		Assert.Equal (winnerHealth, winner.health + winner.shield);
		Assert.True (loser.health + loser.shield < loserHealth);
		loser.Damage (winner.player, 100000, false);
		StandIn.Host.Frames (2);
		BattleRoyale.onTeamEliminated -= onEliminated;

		// The test expects place 1 for the first team of two eliminated.
		Assert.Equal (1, eliminatedPlace);
		Assert.Equal (BattleRoyaleState.Ending, BattleRoyale.state);
		Assert.True (BattleRoyale.results.winningTeam == winner.player.team);
		Assert.Contains (winner.player, BattleRoyale.results.winningPlayers);
	}

	/// <summary>TankWorld's map with a battle royale over a circle of 12 about the origin, held back until a test
	/// lowers its player count, and the engram's drop effect (on a server and on its client alike).</summary>
	static void BattleRoyaleMap (NetworkTransportManagerConfiguration configuration)
	{
		Map (configuration, () => {
			var drop = StandIn.Host.NewPrefab ("EngramDrop").AddComponent<InGameDrop> ();
			drop.GetComponent<CircleCollider2D> ().isTrigger = true;
			Resources.Load<Engram> ("Drops/Engram").inGameDrop = drop;
			var royale = Object<BattleRoyale> ("BattleRoyale", Vector3.zero);
			royale.minPlayers = 3;
			royale.startDelay = 0.5f;
			royale.endDuration = 5f;
			royale.arena = new BattleRoyaleCircle (Vector2.zero, 12f);
			royale.stages = new[] { new BattleRoyale.Stage { waitTime = 5f, closeTime = 5f, radius = 4f } };
		});
	}

	[Fact]
	public void BattleRoyaleWonByABackendPlayerGivesItsRewardEngram ()
	{
		TankTests.WithClient (1, client => {
			TankPlayer host = TankPlayer.GetPlayer (0), remote = TankPlayer.GetPlayer (1);
			TankTests.SpawnClientTank (client, "royal");
			// The two players are put on different teams, so the round has two teams.
			if (host.team == remote.team)
				host.CreateTeam ();
			host.tankSettings = TankWorld.tank;
			host.SpawnTank (new Vector2 (5f, 5f), true);
			// Both tanks are in the arena before it waits for two players.
			UnityEngine.Object.FindObjectsOfType<BattleRoyale> ().Single ().minPlayers = 2;
			TankTests.RunUntil (() => BattleRoyale.state == BattleRoyaleState.Running, client);
			Assert.Equal (2, BattleRoyale.startingTeams);

			// The host's tank is destroyed (by no player, as the closing circle would): the client's team is the last.
			PlayerTank.GetTankForReference (host.tank).Damage (TankPlayer.TankPlayerReference.nullReference, 100000, false);
			TankTests.RunUntil (() => false, client, 10);
			Assert.Equal (BattleRoyaleState.Ending, BattleRoyale.state);
			Assert.Contains (new TankPlayer.TankPlayerReference (remote), BattleRoyale.results.winningPlayers);
			// Past the end, the lone survivor's team starts no round of its own: the mode waits again.
			TankTests.RunUntil (() => false, client, 400);
			Assert.Equal (BattleRoyaleState.Waiting, BattleRoyale.state);
			// The winner, a backend player, holds the reward engram the title data names ("Engram") at its tier (0).
			var players = JObject.Parse (File.ReadAllText (PlayFab.PlayFabSettings.StateFilePath))["Players"].Children<JProperty> ().Select (p => p.Value);
			// The winner is found by the device id "royal" that the client was given.
			var winner = players.Single (p => p["DeviceIds"].Any (d => (string)d == "royal"));
			// UnopenedPickups is stored as a string that holds a JSON array, so it is parsed a
			// second time.
			Assert.Equal (new[] { "Engram_Tier0" }, JArray.Parse ((string)winner["Data"]["UnopenedPickups"]).Select (t => (string)t));
		}, "royal", BattleRoyaleMap);
	}

	[Fact]
	public void KillsScoreInTheTournamentUntilItsScoreEndsItAndTheLeaderboardRanksStreaks ()
	{
		Server (() => {
			// A score of 2 ends the tournament well before its 100 s maximum.
			var tournament = Prefab<KDPlayerTournament> ("KDPlayerTournament");
			tournament.maxScore = 2f;
			tournament.maxDuration = 100f;
			var manager = Object<TournamentManager> ("Tournaments", Vector3.zero);
			manager.tournamentPrefabs = new Tournament[] { tournament };
			manager.tournamentStartDelay = 0.5f;
			manager.tournamentDownTime = 100f;
			manager.tournamentResultsTime = 5f;
			Object<KillsPlayerLeaderboard> ("Leaderboard", Vector3.right);
		});
		var hunter = Tank (new Vector2 (0f, 0f));
		var prey = Tank (new Vector2 (5f, 0f));
		// 0.7 s passes the 0.5 s start delay.
		Seconds (0.7f);
		Assert.NotNull (Tournament.activeTournament);

		for (int kill = 0; kill < 2; kill++) {
			var preyPlayer = TankPlayer.GetTankPlayerForReference (prey.player);
			prey.Damage (hunter.player, 100000, false);
			StandIn.Host.Frames (2);
			// The prey respawns as a new tank, which is looked up again for the next kill.
			preyPlayer.SpawnTank (new Vector2 (5f, 0f), true);
			StandIn.Host.Frame ();
			prey = PlayerTank.GetTankForReference (preyPlayer.tank);
		}
		StandIn.Host.Frame ();

		Assert.True (Tournament.activeTournament.finished);
		// The hunter leads the tournament and the leaderboard alike, with 2 kills.
		Assert.Equal (hunter.player.playerId, Tournament.activeTournament.topParticipants[0].index);
		Assert.Equal (2, Tournament.activeTournament.topParticipants[0].score);
		var leader = Leaderboard.GetLeaderboard (0).topParticipants[0];
		Assert.Equal (hunter.player.playerId, leader.index);
		Assert.Equal (2, leader.score);

		// Two players join: the one that never picks a tank is dropped after 15 s, in the frame after the other spawns
		// (its stars lift it above the first): only the dropped one leaves the leaderboard.
		TankPlayer.CreateLocalPlayer ();
		// The first of the two new players never spawns a tank.
		TankPlayer.CreateLocalPlayer ();
		var late = TankPlayer.GetPlayer (TankPlayer.playerCount - 1);
		var stay = new[] { hunter.player.playerId, prey.player.playerId, new TankPlayer.TankPlayerReference (late).playerId };
		// Frames run until 1.5 frames short of 15 s after joining, so the drop lands just after
		// the late player's spawn frame.
		for (float joined = Time.time; Time.time - joined < 15f - 1.5f * Time.deltaTime; ) StandIn.Host.Frame ();
		late.tankSettings = TankWorld.tank;
		late.SpawnTank (new Vector2 (-5f, 0f), true);
		StandIn.Host.Frame ();
		// Empty slots are skipped and ids sorted, so only membership is compared: the player who
		// never spawned is gone.
		Assert.Equal (stay.OrderBy (i => i), Leaderboard.GetLeaderboard (0).topParticipants.Where (p => p != null).Select (p => p.index).OrderBy (i => i));

		// Torn down with its world while showing its results, it no longer hears of players leaving the next one.
		Server ();
		// The tournament's handlers are gone once its world is torn down.
		Assert.DoesNotContain (TankPlayer.onPlayerRemoved.GetInvocationList (), handler => handler.Target is Tournament);
	}

	[Fact]
	public void DropsScatterAlikeForTheSameSeedAndTanksCollectThemAfterThePickupDelay ()
	{
		ResourceDrop prefab = null;
		HealthDrop healthPrefab = null;
		Server (() => {
			prefab = ResourceDropPrefab ();
			healthPrefab = DropPrefab<HealthDrop, HealthDropItem> ("WorldHealthDrop");
			healthPrefab.healthDropIncrement = 10;
		});
		var tank = Tank (new Vector2 (0f, 0f));
		int resources = tank.resources;
		var drops = new ResourceDrop[2];
		for (int i = 0; i < 2; i++) {
			// The same seed before each drop makes both scatter alike.
			UnityEngine.Random.InitState (7);
			drops[i] = (ResourceDrop)NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer (prefab, null, new Vector3 (100f, 0f, 0f));
			drops[i].Drop (4);
		}
		Seconds (1f);
		var items = UnityEngine.Object.FindObjectsOfType<ResourceDropItem> ().Select (item => (Vector2)item.transform.position).OrderBy (p => p.x).ThenBy (p => p.y).ToArray ();
		Assert.Equal (4, items.Length);
		// Sorted positions fall into equal pairs, one item from each drop.
		for (int i = 0; i < 4; i += 2)
			Assert.Equal (items[i], items[i + 1]);

		// Both drops lie at (100, 0), so all four items are within reach.
		tank.transform.position = drops[0].transform.position;
		Seconds (1f);
		// Under the 10 the test tank's next level costs, so none is capped.
		Assert.Equal (resources + 8, tank.resources);

		// Health dropped under the tank waits out the pickup delay.
		tank.Damage (TankPlayer.TankPlayerReference.nullReference, tank.shield + tank.overshield + 30, false);
		int health = tank.health;
		var healthDrop = (HealthDrop)NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer (healthPrefab, null, tank.transform.position);
		// 20 in items of 10 gives two items.
		healthDrop.Drop (20);
		Seconds (0.3f);
		// At 0.3 s the 0.4 s pickup delay has not passed.
		Assert.Equal (health, tank.health);
		Seconds (1f);
		Assert.Equal (health + 20, tank.health);

		var chest = StandIn.Host.NewPrefab ("ChestDrop").AddComponent<InGameDrop> ();
		chest.GetComponent<CircleCollider2D> ().isTrigger = true;
		bool collected = false;
		// Made through the effects manager, looked up by the prefab's effect id.
		var effect = (InGameDrop)EffectsManager.instance.CreateEffect (EffectsManager.instance.GetEffectId (chest), new Vector3 (3f, 0f, 0f));
		effect.Drop (tank.transform, () => collected = true);
		// It bounces out, waits, spirals in, hovers over the tank and shrinks into it.
		for (int frame = 0; frame < 600 && !collected; frame++) StandIn.Host.Frame ();
		Assert.True (collected);
	}

	[Fact]
	public void BarriersBreakAndRespawnWhenClearAndPressurePlatesCloseDoorsOnTanks ()
	{
		DestructibleBarrier barrier = null;
		Door door = null;
		PressureSwitch plate = null;
		Server (() => {
			barrier = Barrier (new Vector2 (10f, 0f), 17, 50);
			// The tank is spawned inside the 4 × 4 spawn area over the barrier.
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
			// Switching on calls the door's method 0, and switching off calls method 1.
			plate.switchOnListeners = new[] { Listener (door, 0) };
			plate.switchOffListeners = new[] { Listener (door, 1) };
		});
		var tank = Tank (new Vector2 (10f, 0f));
		barrier.Damage (tank.player, 20, false);
		StandIn.Host.Frames (2);
		Assert.False (barrier.destroyed);
		barrier.Damage (tank.player, 30, false);
		StandIn.Host.Frames (2);
		// 20 and then 30 add up to the barrier's 50 health.
		Assert.True (barrier.destroyed);
		Seconds (1f);
		// 1 s passes the 0.5 s respawnDelay, yet the tank standing in the area keeps the barrier
		// down.
		Assert.True (barrier.destroyed);

		// Leaving the area lets the barrier back; on the plate, the door (open by default) closes on the tank under it.
		var crushed = Tank (new Vector2 (-10f, 0f));
		tank.transform.position = new Vector3 (0f, 10f, 0f);
		Seconds (1f);
		// With the tank moved onto the plate, the area is clear and the barrier is back.
		Assert.False (barrier.destroyed);
		Assert.True (plate.on);
		Assert.True (door.active);
		// The door closing over the tank at (−10, 0) destroys it.
		Assert.True (crushed.destroyed);

		// Off the plate, the door opens again.
		tank.transform.position = new Vector3 (0f, 30f, 0f);
		Seconds (1f);
		Assert.False (plate.on);
		Assert.False (door.active);
	}

	[Fact]
	public void ConveyorsMoveTanksAndDamageVolumesHurtTanksInside ()
	{
		MeshFilter clockwise = null;
		Server (() => {
			var belt = Object<BoxCollider2D> ("Belt", new Vector3 (0f, 0f, 0f));
			belt.isTrigger = true;
			// The belt is 4 wide and 20 long, centered at the origin.
			belt.size = new Vector2 (4f, 20f);
			belt.gameObject.AddComponent<ConveyorBelt> ().inactiveSpeed = 3f;
			var volume = Object<PolygonCollider2D> ("DamageVolume", new Vector3 (20f, 0f, 0f));
			volume.isTrigger = true;
			volume.points = new[] { new Vector2 (-3f, -3f), new Vector2 (3f, -3f), new Vector2 (3f, 3f), new Vector2 (-3f, 3f) };
			var damage = volume.gameObject.AddComponent<DamageVolume> ();
			damage.damageAmount = 10;
			damage.damageInterval = 0.5f;
			// A volume outlined clockwise gets its mesh too.
			var outline = Object<PolygonCollider2D> ("ClockwiseVolume", new Vector3 (40f, 0f, 0f));
			outline.points = new[] { new Vector2 (-3f, -3f), new Vector2 (-3f, 3f), new Vector2 (3f, 3f), new Vector2 (3f, -3f) };
			clockwise = outline.gameObject.AddComponent<MeshFilter> ();
			outline.gameObject.AddComponent<DamageVolume> ();
			// The 20 × 1 wall at y 3 has its lower face at 2.5.
			Object<BoxCollider2D> ("Wall", new Vector3 (0f, 3f, 0f), 13).size = new Vector2 (20f, 1f);
		});
		// A square outline takes two triangles, six indices, even when outlined clockwise.
		Assert.Equal (6, clockwise.sharedMesh.triangles.Length);
		var carried = Tank (new Vector2 (0f, -5f));
		var hurt = Tank (new Vector2 (20f, 0f));
		int health = hurt.health + hurt.shield;
		Seconds (1f);

		// At 3 a second along +y, the tank moves from −5 to about −2 in 1 s.
		Assert.InRange (carried.transform.position.y, -2.5f, -1.5f);
		Assert.Equal (0f, carried.transform.position.x, 3);
		// 10 every 0.5 s gives 20 to 30 within 1 s, depending on the ticks that fall inside it.
		Assert.InRange (health - hurt.health - hurt.shield, 20, 30);

		// Carried on, it stops touching the wall across the belt.
		Seconds (1.5f);
		// Left alone, it would reach 2.5; it stops at 1.5, one below the wall's lower face.
		Assert.Equal (1.5f, carried.transform.position.y, 3);
	}

	[Fact]
	public void NPCTankSpawnerKeepsItsTanksInPlay ()
	{
		// The map's spawner keeps two in its area.
		TankWorld.npcs = 2;
		try {
			Server ();
		} finally {
			// Reset even if the map fails, so later tests start without NPCs.
			TankWorld.npcs = 0;
		}
		// Shortened after the map loads, on the spawner the map created.
		UnityEngine.Object.FindObjectOfType<NPCTankSpawner> ().respawnDelay = 0.5f;
		StandIn.Host.Frames (6);
		var tanks = UnityEngine.Object.FindObjectsOfType<NPCTank> ();
		Assert.Equal (2, tanks.Length);

		tanks[0].Damage (TankPlayer.TankPlayerReference.nullReference, 100000, false);
		Seconds (0.3f);
		Assert.Single (UnityEngine.Object.FindObjectsOfType<NPCTank> ());
		Seconds (0.5f);
		// One tank is missing at 0.3 s; by 0.8 s the 0.5 s delay has passed and two are back.
		Assert.Equal (2, UnityEngine.Object.FindObjectsOfType<NPCTank> ().Length);
	}

	/// <summary>A host's map with the local player's tank at position (the test's input pressing nothing).</summary>
	static PlayerTank HostTank (Action populate, Vector2 position)
	{
		// Static input from an earlier test would otherwise steer this tank.
		ScriptedController.move = ScriptedController.aim = Vector2.zero;
		ScriptedController.fire = ScriptedController.ability = ScriptedController.levelUp = false;
		Server (populate, true);
		var player = TankPlayerController.localPlayerController.player;
		player.tankSettings = TankWorld.tank;
		player.SpawnTank (position, true);
		StandIn.Host.Frame ();
		return PlayerTank.GetTankForReference (player.tank);
	}

	[Fact]
	public void AISpawnPointPutsAnEnemyAttackerHereAndReusesItsPlayerWhenTheTankIsLost ()
	{
		AISpawnPointAttack point = null;
		var local = HostTank (() => {
			point = Object<AISpawnPointAttack> ("AISpawnPoint", new Vector3 (5f, 5f, 0f));
			point.tankType = TankWorld.tank;
			point.team = AISpawnPointTeam.Enemy;
			point.level = 1;
			point.playerName = "Bot";
			point.spawnOnAwake = true;
		}, Vector2.zero);
		StandIn.Host.Frames (3);

		var bot = point.controller.player;
		Assert.Equal (2, TankPlayer.playerCount);
		Assert.Equal ("Bot", bot.name);
		Assert.NotEqual (local.player.team, bot.team);
		Assert.Same (TankPlayer.GetTankPlayerForReference (local.player), point.controller.targetPlayer);
		var tank = PlayerTank.GetTankForReference (bot.tank);
		// The tank appears within 0.5 of the point at (5, 5).
		Assert.InRange (Vector2.Distance (new Vector2 (5f, 5f), tank.transform.position), 0f, 0.5f);
		Assert.Equal (1, tank.level);

		// The lost tank frees the point; asked again, it gives its idle player a new tank rather than a new player.
		tank.Damage (local.player, 100000, false);
		StandIn.Host.Frames (2);
		// Losing its tank clears the point's controller.
		Assert.Null (point.controller);
		point.RequestController ();
		StandIn.Host.Frame ();
		// Still two players: the earlier bot player gets the new tank.
		Assert.Equal (2, TankPlayer.playerCount);
		Assert.Same (bot, point.controller.player);
		Assert.NotNull (PlayerTank.GetTankForReference (bot.tank));
	}

	[Fact]
	public void TutorialTriggerFiresOnceWhenTheLocalTankIsInsideAtTheLevelAsked ()
	{
		TutorialTriggerSpawnAITank trigger = null;
		var tank = HostTank (() => {
			var point = Object<AISpawnPoint> ("AISpawnPoint", new Vector3 (-10f, 0f, 0f));
			point.tankType = TankWorld.tank;
			point.team = AISpawnPointTeam.Enemy;
			var volume = Object<BoxCollider2D> ("TutorialTrigger", new Vector3 (0f, 10f, 0f));
			volume.isTrigger = true;
			volume.size = new Vector2 (4f, 4f);
			trigger = volume.gameObject.AddComponent<TutorialTriggerSpawnAITank> ();
			trigger.spawnPoint = point;
			trigger.minPlayerLevel = 1;
		}, new Vector2 (0f, 10f));
		StandIn.Host.Frames (3);
		// Inside the volume but below level 1, so nothing spawns.
		Assert.Equal (1, TankPlayer.playerCount);

		tank.ForceLevelUp (1);
		StandIn.Host.Frames (3);
		// At the required level the trigger spawns one AI player.
		Assert.Equal (2, TankPlayer.playerCount);
		Assert.NotNull (trigger.spawnPoint.controller);

		// Out and in again: it has fired.
		tank.transform.position = new Vector3 (0f, 30f, 0f);
		StandIn.Host.Frames (2);
		tank.transform.position = new Vector3 (0f, 10f, 0f);
		StandIn.Host.Frames (3);
		// Re-entering spawns no second AI player, so the trigger fires once.
		Assert.Equal (2, TankPlayer.playerCount);
	}

	/// <summary>What both peers of the client test build: a kills leaderboard and a resource drop.</summary>
	public static void LeaderboardScene ()
	{
		Object<KillsPlayerLeaderboard> ("Leaderboard", Vector3.right);
		// Registers the same drop prefab path on this peer, so both peers resolve the server's
		// drop.
		ResourceDropPrefab ();
	}

	/// <summary>The leaderboard's leader as "player:score" and the resource items where they lie ("x y" each), on this peer.</summary>
	public static string[] Seen ()
	{
		var leader = Leaderboard.GetLeaderboard (0).topParticipants[0];
		// "-" stands for an empty first slot; item coordinates are sorted by x, so both peers list
		// them in the same order.
		return new[] { leader == null ? "-" : leader.index + ":" + leader.score }.Concat (UnityEngine.Object.FindObjectsOfType<ResourceDropItem> ()
			.Select (item => item.transform.position).OrderBy (p => p.x).Select (p => p.x + " " + p.y)).ToArray ();
	}

	[Fact]
	public void ClientsSeeTheLeaderboardTopAndDropsScatteredAsOnTheServer ()
	{
		// Both peers build the same scene through LeaderboardScene.
		Map (NetworkTransportManagerConfiguration.GetLocalHostConfiguration (), LeaderboardScene);
		StandIn.Host.Frames (2);
		var client = new TankClient ();
		// The type is taken from the copy of this assembly loaded in the client.
		var side = client.LoadFromAssemblyName (new AssemblyName ("Game.Tests")).GetType ("WorldClientSide", true);
		// Each step runs one host frame and then one client frame; the 1 ms sleep gives network
		// messages time to move.
		Action run = () => { StandIn.Host.Frame (); client.Call ("Frame"); System.Threading.Thread.Sleep (1); };
		try {
			side.GetMethod ("Start").Invoke (null, null);
			// Limited to 3000 steps while the client's player joins.
			for (int frame = 0; frame < 3000 && TankPlayer.playerCount < 2; frame++) run ();
			var hunter = TankPlayerController.localPlayerController.player;
			// The prey is whichever of the two players is not the hunter.
			var prey = TankPlayer.GetPlayer (0) == hunter ? TankPlayer.GetPlayer (1) : TankPlayer.GetPlayer (0);
			foreach (var player in new[] { hunter, prey }) {
				player.tankSettings = TankWorld.tank;
				player.SpawnTank (new Vector2 (player == hunter ? 0f : 5f, 0f), true);
			}
			run ();
			// Gives the hunter 1 kill, the score the leaderboard should show.
			PlayerTank.GetTankForReference (prey.tank).Damage (new TankPlayer.TankPlayerReference (hunter), 100000, false);
			// The seed is set on the server only; the client must get the item positions over the
			// network.
			UnityEngine.Random.InitState (3);
			var drop = Resources.Load<ResourceDrop> ("NetworkWorldObjects/WorldResourceDrop");
			((ResourceDrop)NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer (drop, null, new Vector3 (20f, 0f, 0f))).Drop (4);
			for (int frame = 0; frame < 90; frame++) run ();

			// The leader and its score reach the client; the items lie where the server's do (but for the drop's
			// position, sent to a few hundredths).
			string[] server = Seen (), seen = (string[])side.GetMethod ("Seen").Invoke (null, null);
			Assert.Equal (new TankPlayer.TankPlayerReference (hunter).playerId + ":1", server[0]);
			Assert.Equal (server[0], seen[0]);
			// Three entries: the leader and two items, 4 in items of 2.
			Assert.Equal (3, seen.Length);
			for (int i = 1; i < server.Length; i++)
				Assert.All (server[i].Split (' ').Zip (seen[i].Split (' '), (a, b) => Math.Abs (float.Parse (a) - float.Parse (b))), d => Assert.InRange (d, 0f, 0.05f));
			// Appending "\n" makes both a null and an empty error string pass.
			Assert.Equal ("\n", client.Call ("Errors") + "\n");
		} finally {
			// The client is reset before the host and unloaded last.
			client.Call ("Reset");
			StandIn.Host.Reset ();
			client.Unload ();
		}
	}
}

/// <summary>The client of the world's client test (runs inside TankClient, a process of its own).</summary>
public static class WorldClientSide
{
	public static void Start ()
	{
		// The client builds the same map and scene as the host, in the client configuration.
		WorldTests.Map (NetworkTransportManagerConfiguration.GetLocalClientConfiguration (), WorldTests.LeaderboardScene);
	}

	/// <summary>
	/// Passes the call through to WorldTests.Seen, so the host can invoke it by reflection inside
	/// the client.
	/// </summary>
	public static string[] Seen () { return WorldTests.Seen (); }
}
