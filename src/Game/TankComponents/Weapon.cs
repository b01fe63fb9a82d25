/*
 * Runs one weapon's firing state machine (Ready, Firing, Reloading) on a millisecond tick and
 * spawns its projectiles. UpdateInput advances the timers in _localState and hands off to a
 * handler for the current state; those handlers call Fire and BeginReloading. Fire lays out the
 * shots and projectiles, queues a fired message on local authority, plays effects and moves to the
 * next muzzle. OnRemoteStateUpdated stores a received state, and ResetToRemoteState copies it over
 * _localState, so a caller can rewind and replay input with replay set, which never calls Fire.
 * Configure must run after OnActivate and before any update, since nearly every member reads
 * settings and avatar.
 */
using UnityEngine;

using Utilities.Networking;
using Utilities.Recycling;
using Utilities.Singletons;

using Game.TankComponents.Avatar;
using Game.TankComponents.Messages;
using Game.TankComponents.Settings;

namespace Game.TankComponents
{
	public class Weapon : RecycleableObject<Weapon>
	{
		/// <summary>
		/// State received from the network. WeaponNetworkState is a struct, so ResetToRemoteState
		/// copies it and later local steps leave this copy unchanged.
		/// </summary>
		protected WeaponNetworkState _remoteState;
		protected WeaponNetworkState _localState;
		/// <summary>
		/// Set to -1 when settings has no fire audio effect; PlayFireEffects then plays no sound.
		/// </summary>
		protected int _fireAudioEffectId;

		protected NetworkWorldIdMessageHandlerDelayed<WeaponFiredMessage> _weaponFiredMessageHandler;

		public Tank tank { get; protected set; }
		public TankPlayer.TankPlayerReference player { get; protected set; }
		public Avatar.Weapon avatar { get; protected set; }
		public Settings.Weapon settings { get; protected set; }
		public int index { get; protected set; }

		public WeaponState state { get { return _localState.state; } }
		public int shotNumber { get { return _localState.shotNumber; } }
		/// <summary>
		/// Only meaningful when shotsPerMagazine is above 0. hasAmmo and normalizedReloadProgress
		/// handle 0 or less as a weapon with no magazine limit.
		/// </summary>
		public int shotsRemaining { get { return settings.shotsPerMagazine - _localState.shotNumber; } }
		public float normalizedShotProgress
		{ 
			get 
			{
				if(settings.fireType == WeaponFireType.Release && state != WeaponState.Firing)
					return 0.0f;
				
				if(state == WeaponState.Reloading)
					return 0.0f;

				// Fraction of the current shot delay that has elapsed. For example, with a curve
				// value of 0.5 s at this shot number and 0.2 s of cooldown left, this gives 1 -
				// 0.4 = 0.6. Release weapons report 0 until they are held in Firing.
				return 1.0f - Mathf.Clamp(_localState.nextShotCooldown / settings.shotDelay.curve.Evaluate(_localState.shotNumber), 0.0f, 1.0f);
			}
		}

		public float normalizedReloadProgress
		{
			get
			{
				// With no magazine there is no reload, so this follows shot progress. A full
				// reload reports elapsed time over reloadTime. A partial reload reports progress
				// toward the next single round.
				if(settings.shotsPerMagazine <= 0)
					return normalizedShotProgress;

				else if(state != WeaponState.Reloading)
					return 0.0f;

				else if(!settings.usePartialReload)
					return _localState.currentStateTime / settings.reloadTime;

				else 
					return 1.0f - Mathf.Clamp(_localState.nextReloadCooldown / settings.partialReloadDelay.curve.Evaluate(shotsRemaining), 0.0f, 1.0f);
			}
		}
		
		public float holdTime 
		{
			get
			{
				if(state != WeaponState.Firing)
					return 0.0f;

				return _localState.currentStateTime;
			}
		}
		/// <summary>
		/// True for a weapon with no magazine limit or with at least one shot left in the magazine.
		/// </summary>
		public bool hasAmmo { get { return settings.shotsPerMagazine <= 0 || shotsRemaining > 0; } }

		public WeaponNetworkState localState { get { return _localState; } }

		public override void OnActivate()
		{
			base.OnActivate();

			// Both copies start Ready, with every counter and the muzzle index at zero, so a
			// reactivated weapon begins from a fresh state.
			_localState = new WeaponNetworkState{ state = WeaponState.Ready };
			_remoteState = new WeaponNetworkState{ state = WeaponState.Ready };
		}

		public void Configure(Tank tank, TankPlayer.TankPlayerReference player, Avatar.Weapon avatar, Settings.Weapon settings, NetworkWorldIdMessageHandlerDelayed<WeaponFiredMessage> weaponFiredMessageHandler, int index)
		{
			this.tank = tank;
			this.player = player;
			this.avatar = avatar;
			this.settings = settings;
			this.index = index;

			// The effect id is looked up once here, so PlayFireEffects only has to check it for
			// -1.
			if(this.settings.fireAudioEffect != null)
				_fireAudioEffectId = EffectsManager.instance.GetEffectId(this.settings.fireAudioEffect);
			else
				_fireAudioEffectId = -1;

			_weaponFiredMessageHandler = weaponFiredMessageHandler;
		}

		public void ResetToRemoteState()
		{
			_localState = _remoteState;
		}

		public void UpdateInput(bool firingInput, int deltaTimeMS, bool replay)
		{
			// Update timers.
			_localState.currentStateTimeMS = (ushort)Mathf.Min(_localState.currentStateTimeMS + deltaTimeMS, ushort.MaxValue);
			// Cooldowns floor at 0 and the state timer saturates at 65535, so the ushort casts
			// never wrap. For example, a 30 ms cooldown after a 50 ms tick becomes 0, not a large
			// value.
			_localState.nextShotCooldownMS = (ushort)Mathf.Max(_localState.nextShotCooldownMS - deltaTimeMS, 0);
			_localState.nextReloadCooldownMS = (ushort)Mathf.Max(_localState.nextReloadCooldownMS - deltaTimeMS, 0);

			WeaponState previousState = state;

			// Update state.
			switch(state)
			{
				case WeaponState.Ready:
					UpdateReadyInput(firingInput, replay);
					break;
				
				case WeaponState.Firing:
					UpdateFiringInput(firingInput, deltaTimeMS, replay);
					break;
				
				case WeaponState.Reloading:
					UpdateReloadingInput(firingInput, replay);
					break;
			}

			// The timer restarts on every state change, so currentStateTime always measures time
			// in the present state. The single-shot check relies on this: entering Firing resets
			// the timer to 0, and on the next 16 ms tick it reads 16, which equals deltaTimeMS
			// exactly once.
			if(state != previousState)
				_localState.currentStateTimeMS = 0;
		}

		/// <summary>
		/// Clamps a muzzle index this avatar does not have to 0. The state is only stored here; it
		/// replaces local state when ResetToRemoteState is called.
		/// </summary>
		public void OnRemoteStateUpdated(WeaponNetworkState state)
		{
			if(avatar != null && state.muzzleIndex >= avatar.muzzles.Length)
				state.muzzleIndex = 0;

            _remoteState = state;
        }

		public float GetMaximumHoldTime()
		{
			// Takes the larger of the projectile's own hold limit and the settings curves. Each
			// side may return -1 when it has none.
			return Mathf.Max(settings.projectilePrefab.GetMaximumHoldTime(), GetMaximumSettingsHoldTime());
		}

		public float GetMaximumSettingsHoldTime()
		{
			// Starts at -1, so the result stays -1 when none of the five curves is driven by hold
			// time.
			float t = -1.0f;

			t = Mathf.Max(TankTurretFireCurveMaxTime(settings.releaseSpread, TankTurretFireCurveType.HoldTime), t);
			t = Mathf.Max(TankTurretFireCurveMaxTime(settings.projectilesPerShot, TankTurretFireCurveType.HoldTime), t);
			t = Mathf.Max(TankTurretFireCurveMaxTime(settings.projectileSpreadPerShot, TankTurretFireCurveType.HoldTime), t);
			t = Mathf.Max(TankTurretFireCurveMaxTime(settings.randomConeAngle, TankTurretFireCurveType.HoldTime), t);
			t = Mathf.Max(TankTurretFireCurveMaxTime(settings.velocityInheritance, TankTurretFireCurveType.HoldTime), t);
			
			return t;
		}

		public float GetMaximumShotsChargeTime()
		{
			if(settings.fireType == WeaponFireType.Continuous)
				return 0.0f;

			if(settings.shotDelay.type != TankTurretShotDelayType.ReloadTime)
				return 0.0f;

			// Time to fire through the whole magazine at the first key's delay. For example, a
			// magazine of 5 with a first key of 0.3 s gives 4 × 0.3 = 1.2 s. The curve must have
			// at least one key.
			return ((settings.shotsPerMagazine - 1) * settings.shotDelay.curve.keys[0].value);
		}

		/// <summary>
		/// For Release weapons, shotNumber is the count charged while the button was held, and each
		/// charged shot gets its own direction fanned across releaseSpread. Other fire types use
		/// the muzzle direction once.
		/// </summary>
		public void Fire(int shotNumber, float holdTime)
		{
			Vector2 direction = avatar.muzzles[_localState.muzzleIndex].transform.up;

			bool spawnedProjectile;

			if(settings.fireType == WeaponFireType.Release)
			{
				float totalSpreadAngle;
				float step;

				if(shotNumber > 1)
				{
					float spread = EvaluateTankTurretMuzzleCurve(settings.releaseSpread, shotNumber, holdTime);
					// A spread of a full circle or more divides by the count, so the first and
					// last shots do not overlap. A smaller spread puts shots on both edges. For
					// example, 3 shots over 90° step by 45°, giving -45, 0 and 45. 4 shots over
					// 360° step by 90°, giving -180, -90, 0 and 90.
					if(Mathf.Approximately(spread, 360.0f) || spread > 360.0f)
						step = spread / shotNumber;
					else
					 	step = spread / (shotNumber - 1);

					totalSpreadAngle = -spread * 0.5f;
				}
				else
				{
					totalSpreadAngle = 0.0f;
					step = 0.0f;
				}

				spawnedProjectile = false;
				for(int i = 0; i < shotNumber; i++)
				{
					float spreadAngle = totalSpreadAngle + step * i;
					Vector2 spreadDirection = OffsetDirection(direction, spreadAngle);

					spawnedProjectile |= CreateProjectilesForShot(spreadDirection, shotNumber, holdTime);
				}
			}
			else
			{
				spawnedProjectile = CreateProjectilesForShot(direction, shotNumber, holdTime);
			}

			// Stops when no projectile position passed the prefab's location check: no message is
			// sent, no effects play and the muzzle does not advance.
			if(!spawnedProjectile)
				return;

			// Only the authority queues the fired message; receivers play the effects through
			// WeaponCollection.OnWeaponFiredMessageReceived.
			if(tank.localAuthority)
			{
				WeaponFiredMessage messagePacket = _weaponFiredMessageHandler.QueueMessage();
				messagePacket.weaponIndex = index;
				messagePacket.muzzleIndex = _localState.muzzleIndex;
			}

			PlayFireEffects(_localState.muzzleIndex);

			IncrementMuzzleIndex();
		}

		public void PlayFireEffects(int muzzleIndex)
		{
			// The index can come from a network message, so it is range-checked. When the tank
			// creates a flash per projectile, the flash comes from CreateProjectile instead.
			if(muzzleIndex < 0 || muzzleIndex >= avatar.muzzles.Length)
				return;

			Muzzle muzzle = avatar.muzzles[muzzleIndex];
			muzzle.Fire();

			if(_fireAudioEffectId >= 0)
			{
				Effect gameObject = EffectsManager.instance.CreateEffect(_fireAudioEffectId, tank.transform.position);
				gameObject.transform.parent = tank.transform;
			}

			if(!tank.createMuzzleFlashPerProjectile)
				CreateMuzzleFlash(muzzle.transform.position, muzzle.transform.up);
		}

		/// <summary>
		/// Any input starts Continuous and Release weapons even during a cooldown;
		/// UpdateFiringInput then waits for the cooldown before counting a shot.
		/// </summary>
		protected void UpdateReadyInput(bool firingInput, bool replay)
		{
			// A single-shot weapon takes a press once its shot delay has passed.
			if(firingInput && (settings.fireType != WeaponFireType.Single || _localState.nextShotCooldownMS == 0))
				_localState.state = WeaponState.Firing;
		}

		protected void UpdateFiringInput(bool firingInput, int deltaTimeMS, bool replay)
		{
			// A single-shot weapon fires on its first step in Firing only: one shot per press.
			bool singleShot = settings.fireType == WeaponFireType.Single && _localState.currentStateTimeMS == deltaTimeMS;
			// shotNumber advances each time the cooldown clears, even for Release weapons, which
			// do not fire here. For them it counts charged shots, capped by hasAmmo and by the
			// byte limit of 255.
			if(_localState.nextShotCooldownMS == 0 && hasAmmo && (settings.fireType != WeaponFireType.Single || singleShot))
			{
				if((settings.fireType == WeaponFireType.Continuous || singleShot) && !replay)
					Fire(_localState.shotNumber, _localState.currentStateTime);

				_localState.shotNumber = (byte)Mathf.Min(_localState.shotNumber + 1, byte.MaxValue);
				// The next delay is read from the curve at the new shot number and rounded to
				// milliseconds, so 0.25 s becomes 250 ms.
				_localState.nextShotCooldownMS = (ushort)Mathf.RoundToInt(settings.shotDelay.curve.Evaluate(_localState.shotNumber) * 1000.0f);
			}

			// Runs on release, or when a Release weapon's hold reaches autoReleaseTime. While
			// input is still held, a non-Release weapon whose magazine is empty starts reloading
			// at once unless onlyReloadOnRelease is set.
			if(!firingInput || (settings.fireType == WeaponFireType.Release && settings.autoReleaseTime > 0.0f && _localState.currentStateTime >= settings.autoReleaseTime))
			{
				if(settings.fireType == WeaponFireType.Release && !replay)
					Fire(shotNumber, holdTime);

				// A magazine that is still full means shotNumber is 0, so the weapon returns to
				// Ready without reloading.
				if(settings.shotsPerMagazine <= 0 || shotsRemaining == settings.shotsPerMagazine)
				{
					_localState.shotNumber = 0;
					_localState.state = WeaponState.Ready;
				}
				else
					BeginReloading();
			}
			else if(shotsRemaining == 0 && !settings.onlyReloadOnRelease && settings.fireType != WeaponFireType.Release)
				BeginReloading();
		}

		/// <summary>
		/// A partial reload restores one round each time the reload cooldown reaches 0, then reads
		/// the next delay at the new remaining count. For example, with a magazine of 6 and
		/// shotNumber 4, shotNumber drops to 3 and the delay is read for 3 remaining. A full reload
		/// refills in one step after reloadTime.
		/// </summary>
		protected void UpdateReloadingInput(bool firingInput, bool replay)
		{
			if(settings.usePartialReload)
			{
				if(_localState.nextReloadCooldownMS == 0)
				{
					_localState.shotNumber--;
					_localState.nextShotCooldownMS = 0;
					_localState.nextReloadCooldownMS = (ushort)Mathf.RoundToInt(settings.partialReloadDelay.curve.Evaluate(shotsRemaining) * 1000.0f);
				}
			}
			else if(_localState.currentStateTime >= settings.reloadTime)
			{
				_localState.nextShotCooldownMS = 0;
				_localState.shotNumber = 0;
			}

			// shotNumber 0 means the magazine is full, so held input goes straight to Firing.
			// Otherwise held input interrupts the reload only when allowed and at least one round
			// is loaded.
			if(_localState.shotNumber == 0)
				_localState.state = firingInput ? WeaponState.Firing : WeaponState.Ready;

			else if(firingInput && settings.allowInterruptReload && shotsRemaining > 0)
				_localState.state = WeaponState.Firing;
		}

		protected bool CreateProjectilesForShot(Vector2 direction, int shotNumber, float holdTime)
		{
			// The curve result is floored, so 2.9 gives 2 projectiles. The fan uses the same edge
			// and full-circle rule as Fire. Each projectile also gets a uniform random offset
			// within half the cone on either side, drawn from UnityEngine.Random.
			int projectileCount = Mathf.FloorToInt(EvaluateTankTurretMuzzleCurve(settings.projectilesPerShot, shotNumber, holdTime));
			if(projectileCount <= 0)
				return false;
			
			float stepAngle;
			float minSpreadAngle;
			if(projectileCount > 1)
			{
				float spread = EvaluateTankTurretMuzzleCurve(settings.projectileSpreadPerShot, shotNumber, holdTime);
				if(Mathf.Approximately(spread, 360.0f) || spread > 360.0f)
					stepAngle = spread / projectileCount;

				else
				 	stepAngle = spread / (projectileCount - 1);

				minSpreadAngle = -spread * 0.5f;
			}
			else
 			{
				minSpreadAngle = 0.0f;
				stepAngle = 0.0f;
			}

			float maxRandomAngle = EvaluateTankTurretMuzzleCurve(settings.randomConeAngle, shotNumber, holdTime) * 0.5f;
			float velocityInheritance = EvaluateTankTurretMuzzleCurve(settings.velocityInheritance, shotNumber, holdTime);
			Muzzle muzzle = avatar.muzzles[_localState.muzzleIndex];

			bool atleastOneProjectileCreated = false;
			for(int i = 0; i < projectileCount; i++)
			{
				float randomAngleOffset = Mathf.Lerp(-maxRandomAngle, maxRandomAngle, UnityEngine.Random.value);
				Vector2 projectileDirection = OffsetDirection(direction, randomAngleOffset + minSpreadAngle + stepAngle * i);

				Vector3 projectilePosition = muzzle.transform.position + (Vector3)(projectileDirection * muzzle.projectileOffset);
				// Blocked positions are skipped. The method reports true once any position passes,
				// whether or not CreateProjectile then spawns anything.
				if(!settings.projectilePrefab.CanBeFiredAtLocation(projectilePosition))
					continue;

				CreateProjectile(projectilePosition, projectileDirection, velocityInheritance, shotNumber, holdTime);
				atleastOneProjectileCreated = true;
			}

			return atleastOneProjectileCreated;
		}

		protected void CreateProjectile(Vector3 position, Vector2 direction, float velocityInheritance, int shotNumber, float holdTime)
		{
			if(
				settings == null ||
				tank == null ||
				tank.id == null ||
				tank.stats == null ||
				settings.projectilePrefab == null ||
				avatar == null ||
				tank.avatar == null
			)
				return;

			if(tank.createMuzzleFlashPerProjectile)
				CreateMuzzleFlash(position, direction);

			TankSpawnedItem projectile = null;
			// Only local authority spawns the networked projectile. Flashes made just above still
			// appear on every peer that runs Fire.
			if(tank.localAuthority)
				projectile = NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer(settings.projectilePrefab, tank.id.owner, position) as TankSpawnedItem;
			
			if(projectile == null)
				return;

			float latency;
			if(tank.id.owner != null)
				latency = tank.id.owner.ping * 0.0005f;
			else
				latency = 0.0f;

			projectile.SetInitialValues(player, direction, tank.velocity * velocityInheritance, holdTime, shotNumber, latency, tank.stats.damageMultiplier, tank.stats.additionalDamage);
		}

		protected void BeginReloading()
		{
			// A partial reload schedules its first round. A full reload with reloadTime of 0 or
			// less refills at once without entering Reloading.
			if(settings.usePartialReload)
			{
				_localState.state = WeaponState.Reloading;
				_localState.nextReloadCooldownMS = (ushort)Mathf.RoundToInt(settings.partialReloadDelay.curve.Evaluate(shotsRemaining) * 1000.0f);
			}
			else
			{
				if(settings.reloadTime <= 0.0f)
				{
					_localState.shotNumber = 0;
					_localState.state = WeaponState.Ready;
				}
				else
					_localState.state = WeaponState.Reloading;
			}
		}

		protected float EvaluateTankTurretMuzzleCurve(TankTurretFireCurve curve, int shotNumber, float holdTime)
		{
			// Hold-time curves apply only to Release weapons; every other case reads the curve at
			// the shot number.
			if(curve.curveType == TankTurretFireCurveType.HoldTime && settings.fireType == WeaponFireType.Release)
				return curve.Evaluate(holdTime);

			return curve.Evaluate(shotNumber);
		}

		protected Vector2 OffsetDirection(Vector2 direction, float angle)
		{
			// Rotates the direction about the z axis by the angle in degrees.
			return Quaternion.AngleAxis(angle, Vector3.forward) * direction;
		}

		protected void IncrementMuzzleIndex()
		{
			_localState.muzzleIndex++;
			// Cycles through the muzzles, wrapping back to 0 after the last one.
			if(_localState.muzzleIndex >= avatar.muzzles.Length)
				_localState.muzzleIndex = 0;
		}

		protected void CreateMuzzleFlash(Vector3 position, Vector2 direction)
		{
			if(tank.muzzleFlashEffects == null)
				return;
				
			for(int i = 0; i < tank.muzzleFlashEffects.Length; i++)
			{
				if(tank.muzzleFlashEffects[i] == null)
					continue;

				// Each flash's up axis points along the direction, and the flash is parented to
				// the current muzzle so it follows the turret.
				Effect vfxGameObject = EffectsManager.instance.CreateEffect(EffectsManager.instance.GetEffectId(tank.muzzleFlashEffects[i]), position, Quaternion.LookRotation(Vector3.forward, direction));
				vfxGameObject.transform.parent = avatar.muzzles[_localState.muzzleIndex].transform;
			}
		}

		protected virtual float TankTurretFireCurveMaxTime(TankTurretFireCurve curve, TankTurretFireCurveType type)
		{
			// Returns -1 for a curve of another type, a ReloadTime curve or an empty curve;
			// otherwise it returns the time of the last key.
			if(curve.curveType != type || curve.type == TankTurretShotDelayType.ReloadTime || curve.curve.length == 0)
				return -1.0f;

			return curve.curve[curve.curve.length - 1].time;
		}
	}
}
