/*
 * Drives a computer-controlled tank on the instance with local authority. It takes a target from
 * tanks inside a trigger circle or from whoever damages it, then chases and fires at that target;
 * with no target it wanders and sweeps its turret inside an NPCTankArea. Spawn stores the settings
 * and area before applying stats, avatar and weapons. The settings are written ahead of the base
 * network state so that receivers can configure themselves the same way. The tank counts as a
 * teammate only of the null player reference and as owned by nobody.
 */
using System;
using UnityEngine;
using Utilities.Networking;

namespace Game.TankComponents
{
	public class NPCTank: Tank
	{
		[Header("Trigger")]
		public CircleCollider2D triggerCollider;


		[Header("Effects")]
		public Effect[] muzzleFlashes;
		public bool muzzleFlashPerProjectile;



		/// <summary>
		/// Tracks tanks inside triggerCollider; the trigger callbacks fill it and OnDeactivate
		/// clears it.
		/// </summary>
		protected TankCollectionTrigger _tankCollectionTrigger;
		/// <summary>
		/// Unit direction and remaining distance of the current idle move; a distance of zero or
		/// less means the tank waits for _nextMoveTime.
		/// </summary>
		protected Vector2 _moveDirection;
		protected float _moveDistance;
		protected float _nextMoveTime;
		/// <summary>
		/// Remaining degrees of the current idle turret sweep, with the sweep direction stored as
		/// -1 or 1.
		/// </summary>
		protected float _turretRotationDistance;
		protected float _turretRotationDirection;
		protected float _nextTurretRotationTime;
		protected Tank _target;
		/// <summary>
		/// Random offset added to the chase point, so the tank does not sit at one fixed spot; it
		/// is rerolled on arrival or once _nextTargetOffsetTime passes.
		/// </summary>
		protected Vector2 _targetOffsetPosition;
		protected float _nextTargetOffsetTime;



		public Game.TankComponents.Settings.NPCTank settings { get; protected set; }
		public NPCTankArea area { get; protected set; }
		public override bool abandoned { get { return false; } }
		public override bool controlledByPlayer { get { return false; } }
		public override int droppedResources { get { return ((settings == null) ? 0 : settings.droppedResources); } }
		public override string displayName { get { return ((settings == null) ? "" : settings.displayName.text); } }
		public override Sprite icon { get { return ((settings == null) ? null : settings.icon); } }
		public override int stars { get { return ((settings == null) ? 0 : settings.stars); } }
		public override Effect[] muzzleFlashEffects { get { return muzzleFlashes; } }
		public override bool createMuzzleFlashPerProjectile { get { return muzzleFlashPerProjectile; } }



		protected override void Awake()
		{
			base.Awake();
			_tankCollectionTrigger = new TankCollectionTrigger();
		}



		protected void OnTriggerEnter2D(Collider2D collision)
		{
			_tankCollectionTrigger.OnTriggerEnter2D(collision);
		}



		protected void OnTriggerExit2D(Collider2D collision)
		{
			_tankCollectionTrigger.OnTriggerExit2D(collision);
		}



		public override void OnActivate()
		{
			base.OnActivate();
			// Only the authoritative instance detects targets; on other instances the trigger is
			// disabled.
			triggerCollider.enabled = localAuthority;
		}



		public override void OnDeactivate()
		{
			base.OnDeactivate();
			_target = null;
			_tankCollectionTrigger.Clear();
		}



		public override void Damage(TankPlayer.TankPlayerReference player, int amount, bool predicted = true)
		{
			base.Damage(player, amount, predicted);
			var causingTank = PlayerTank.GetTankForReference(player.tank);
			// Switches to the attacker only if it is within the disengage distance, comparing
			// squared values to avoid a square root: a disengage distance of 10 needs a squared
			// distance under 100.
			if (causingTank != null && causingTank != _target && Vector2.SqrMagnitude(causingTank.transform.position - transform.position) < (settings.targetDisengageDistance * settings.targetDisengageDistance))
				_target = causingTank;
		}



		public override void OnBuffAdded(TankBuff buff)
		{
			if (buff.health > 0)
				GiveHealth(TankPlayer.TankPlayerReference.nullReference, buff.health, false);
			if (buff.shield > 0)
				GiveOvershield(TankPlayer.TankPlayerReference.nullReference, buff.shield);
		}



		public override bool IsTeammate(TankPlayer.TankPlayerReference player)
		{
			// NPC tanks belong to the null player, so only a null reference counts as a teammate.
			return player.isNullReference;
		}



		public override bool IsTeammate(TankPlayer player)
		{
			return player == null;
		}



		public override bool IsOwner(TankPlayer.TankPlayerReference player)
		{
			return false;
		}



		public override bool IsOwner(TankPlayer player)
		{
			return false;
		}



		public void Spawn(Game.TankComponents.Settings.NPCTank settings, NPCTankArea area)
		{
			// Settings and area are stored first because ConfigureForSettings and the later
			// updates read them.
			this.settings = settings;
			this.area = area;
			triggerCollider.radius = settings.targetDetectionRadius;
			ConfigureForSettings();
			Spawn();
		}



		protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
		{
			// Settings are written before the base state; DeserializeNetworkState must read in the
			// same order.
			Game.TankComponents.Settings.NPCTank.WriteTankSettings(writer, settings);
			base.SerializeNetworkState(writer, connection);
		}



		protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
		{
			settings = Game.TankComponents.Settings.NPCTank.ReadTankSettings(reader);
			base.DeserializeNetworkState(reader, messageDelay);
			// Runs after the base state is read, so stats, avatar and weapons follow the received
			// settings.
			ConfigureForSettings();
		}



		protected override void UpdateTank()
		{
			// AI runs only on the authoritative instance and only while no special state is
			// active; every instance still runs the base update.
			if (localAuthority && (_specialState == TankSpecialState.None))
			{
				if (_target == null)
				{
					// Purges empty entries, then takes the first tank in the collection as the
					// target.
					_tankCollectionTrigger.PurgeEmptyTanks();
					if (_tankCollectionTrigger.tanks.Count > 0)
						_target = _tankCollectionTrigger.tanks[0];
				}

				if (_target != null)
					UpdateTarget();
				else
					UpdateIdle();
			}
			base.UpdateTank();
		}



		protected override void OnDamagedServer(TankPlayer.TankPlayerReference player)
		{
		}



		protected override void OnDestroyedServer(TankPlayer.TankPlayerReference player)
		{
		}



		protected override TankPlayer.TankPlayerReference GetSpawnBallPlayer()
		{
			return TankPlayer.TankPlayerReference.nullReference;
		}



		protected void UpdateTarget()
		{
			Vector2 diff = _target.transform.position - transform.position;
			float distance = diff.magnitude;
			// Drops the target once it is beyond the disengage distance or destroyed; the idle
			// behaviour takes over on the next frame.
			if (distance > settings.targetDisengageDistance || _target.destroyed)
			{
				_target = null;
				return;
			}
			// Falls back to up when the two tanks overlap, which avoids dividing by zero.
			Vector2 direction = (Mathf.Approximately(distance, 0f)) ? Vector2.up : diff / distance;

			// The chase point lies desiredTargetDistance back from the target, on the side facing
			// this tank. With the target at (10,0), this tank at (0,0) and a distance of 4, it is
			// (6,0). It is clamped to the area, offset, then clamped again.
			Vector2 desiredPosition = area.ClampPosition((Vector2)_target.transform.position + (-direction * settings.desiredTargetDistance));
			desiredPosition = area.ClampPosition(desiredPosition + _targetOffsetPosition);
			diff = desiredPosition - (Vector2)transform.position;
			distance = diff.magnitude;
			direction = (Mathf.Approximately(distance, 0f)) ? Vector2.up : diff / distance;

			// The step is max velocity times frame time; if that reaches the chase point, the tank
			// lands exactly on it.
			float moveDistance = stats.maxVelocity * Time.deltaTime;
			if (moveDistance >= distance)
			{
				moveDistance = distance;
				// Re-roll the target distance offset since we reached our destination
				UpdateTargetOffset();
			}
			transform.position += (Vector3)(direction * moveDistance);
			transform.up = direction;

			if (_nextTargetOffsetTime <= Time.time)
				UpdateTargetOffset();

			// Leads the shot from the target's velocity and the projectile speed, then passes true
			// along with the frame time in whole milliseconds, whereas the idle sweep passes
			// false.
			Vector2 aimDirection = ProjectileIntersection.CalculateAimDirection(transform.position, _target.transform.position, _target.velocity, Vector3.zero, settings.projectileVelocity, 0f);
			weaponCollection.UpdateInput(aimDirection, true, Mathf.RoundToInt(Time.deltaTime * 1000f));
		}



		protected void UpdateIdle()
		{
			// Move
			if ((_moveDistance < 0f) || Mathf.Approximately(_moveDistance, 0f))
			{
				// While waiting, nothing moves; once _nextMoveTime passes, a random idle point
				// sets the new direction and distance.
				if (_nextMoveTime <= Time.time)
				{
					Vector2 diff = area.GetRandomIdlePoint() - (Vector2)transform.position;
					_moveDistance = diff.magnitude;
					_moveDirection = diff / _moveDistance;
				}
			}
			else
			{
				// The step is capped by the remaining distance so the tank stops on the point:
				// speed 5 over 0.1 s moves 0.5, or only 0.3 if 0.3 remains.
				float moveDistance = Mathf.Min(stats.maxVelocity * Time.deltaTime, _moveDistance);
				_moveDistance -= moveDistance;
				transform.position += (Vector3)(_moveDirection * moveDistance);
				transform.up = _moveDirection;

				// On arrival, the next move waits for a random delay drawn from
				// idleMovementInterval.
				if ((_moveDistance < 0f) || Mathf.Approximately(_moveDistance, 0f))
					_nextMoveTime = Time.time + settings.idleMovementInterval.Lerp(UnityEngine.Random.value);
			}

			// Rotate turret
			if ((_turretRotationDistance < 0f) || Mathf.Approximately(_turretRotationDistance, 0f))
			{
				if (_nextTurretRotationTime <= Time.time)
				{
					// Picks a random sweep angle from idleTurretRotationRange; Random.Range(0, 2)
					// on ints returns 0 or 1, which chooses the direction.
					_turretRotationDistance = settings.idleTurretRotationRange.Lerp(UnityEngine.Random.value);
					_turretRotationDirection = (UnityEngine.Random.Range(0, 2) == 0) ? -1 : 1;
				}
			}
			else
			{
				// Prevent Lerping by Time.deltaTime from exceeding 100% for this frame
				float lerpValue = Mathf.Min(settings.idleTurretRotationSpeed * Time.deltaTime, _turretRotationDistance);
				_turretRotationDistance -= lerpValue;
				// Canculate the aim direction for this frame's rotation amount
				var aimDirection = (Vector2)(Quaternion.AngleAxis(weaponCollection.aimRotation + lerpValue * _turretRotationDirection, Vector3.forward) * Vector3.up);
				weaponCollection.UpdateInput(aimDirection, false, Mathf.RoundToInt(Time.deltaTime * 1000f));

				if ((_turretRotationDistance < 0f) || Mathf.Approximately(_turretRotationDistance, 0f))
					_nextTurretRotationTime = Time.time + settings.idleTurretRotationInterval.Lerp(UnityEngine.Random.value);
			}
		}



		protected void ConfigureForSettings()
		{
			// Configure tank
			defaultStats.CopyFrom(settings.stats.stats);
			if (avatar == null)
			{
				avatar = Avatar.Tank.GetAvatar(settings.weaponCollection.avatarPrefab);
				avatar.Initialize(this, settings.tankSkin);
			}
			localCollider.radius = avatar.colliderRadius;
			remoteCollider.radius = avatar.colliderRadius;
			weaponCollection.Configure(settings.weaponCollection, avatar, TankPlayer.TankPlayerReference.nullReference);
			_buffManager.RefreshStats();
			_healthTime = Time.time;
		}



		protected void UpdateTargetOffset()
		{
			// A random angle from 0 to 360 degrees and a radius from desiredTargetOffsetRadius
			// place the offset around the chase point; desiredTargetOffsetInterval sets the time
			// of the next reroll.
			var rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0f, 360f), Vector3.forward);
			_targetOffsetPosition = (Vector2)(rotation * Vector2.up) * settings.desiredTargetOffsetRadius.Lerp(UnityEngine.Random.value);
			_nextTargetOffsetTime = Time.time + settings.desiredTargetOffsetInterval.Lerp(UnityEngine.Random.value);
		}
	}
}
