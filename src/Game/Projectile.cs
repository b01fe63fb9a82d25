/*
 * Moves fired projectiles by sweeping a point or circle cast along each step's path, splitting a
 * step at the first accepted hit and passing hits, damage and updates to registered event
 * listeners that may change the motion or ask for destruction. A static linked list holds the
 * active projectiles. OnNetworkWorldCreated and OnNetworkWorldDestroyed create and clear that
 * list, OnActivate and OnDeactivate add and remove entries, and UpdateProjectiles advances each
 * one by the frame time. SetInitialValues on the firing side and DeserializeNetworkState on the
 * receiving side both configure speed from the fire curves, then fast-forward the shot to make up
 * elapsed or network delay time. When damageable, a projectile owns two child colliders: one stays
 * at its current position and one is placed where it was a lag-compensation interval earlier.
 */
using System.Collections.Generic;

using UnityEngine;

using Game.TankComponents;

using Utilities;
using Utilities.Networking;
using Utilities.Singletons;

namespace Game
{
    public class Projectile : TankSpawnedItem<Projectile, IProjectileEventListener>, IDamageReceiver
    {
        /// <summary>
        /// Layers a shot can hit as tanks; they join the sweep mask only when some listener handles
        /// OnHitTank.
        /// </summary>
        public const int tankMask = 1 << 8 | 1 << 9 | 1 << 25 | 1 << 26;
        /// <summary>
        /// Layers treated as walls; a hit on one of these stops the sweep and is reported as
        /// OnHitWall.
        /// </summary>
        public const int wallCollisionMask = 1 << 12 | 1 << 13 | 1 << 24;

        /// <summary>
        /// Raised on the local owner's machine when a shot whose flags exclude teammates sweeps
        /// through a teammate tank; that collider is then ignored until the ignore set is next
        /// cleared.
        /// </summary>
        public static System.Action<TankPlayer.TankPlayerReference, Tank> onLocalPlayerProjectileHitTeammate;

        /// <summary>
        /// Shared by all projectiles and null outside a network world, so activation, deactivation
        /// and UpdateProjectiles need OnNetworkWorldCreated to have run first.
        /// </summary>
        private static LinkedList<Projectile> _projectiles;

        /// <summary>
        /// When set, the firing tank's colliders go into the ignore set in ConfigureProjectile and
        /// stay there until a wall or door hit clears the set.
        /// </summary>
        public bool ignoreCreatorOnSpawn = true;

        [Header("Velocity")]
        public TankTurretFireCurve fireVelocity;

        [Header("Acceleration")]
        public TankTurretFireCurve fireAcceleration;

        [Header("Collision")]
        public ProjectileCollisionType collisionType;
        /// <summary>
        /// Cast radius for Circle collision; the sweep and the gizmo multiply it by
        /// transform.localScale.x.
        /// </summary>
        public float collisionRadius;

        [Header("Initial Velocity")]
        public TankTurretFireCurve fireInitialVelocityMultiplier;

        [Header("Damage Receiver")]
        [EnumMask]
        public ProjectileDamageReceiverFlags damageReceiverFlags;
        /// <summary>
        /// Evaluated in ConfigureProjectile to size both damage receiver colliders.
        /// </summary>
        public TankTurretFireCurve damageReceiverRadius;

        [Header("Correction")]
        public float positionCorrectionTime = 0.25f;

        /// <summary>
        /// Child colliders that let other shots hit this one; Awake creates them only when
        /// damageReceiverFlags is not None, otherwise both stay null. The local one follows the
        /// projectile, and the remote one is moved to recorded past positions.
        /// </summary>
        protected ProjectileDamageReceiverCollision _localCollision;
        protected ProjectileDamageReceiverCollision _remoteCollision;

        protected Vector2 _velocity;
        protected Vector2 _initialVelocity;
        protected Vector2 _initialDirection;
        protected float _acceleration;

        /// <summary>
        /// Built up from every registered listener in RegisterEventListener; these decide whether
        /// catch-up uses fixed steps, which damage receivers the sweep looks for and whether tank
        /// layers are cast against.
        /// </summary>
        protected StepUpdatesType _stepUpdatesType;
        protected DamageReceiverCollisionFlags _damageReceiverCollisionFlags;
        protected bool _collidesWithTanks;
        /// <summary>
        /// Colliders the sweep skips: the creator's colliders from spawn and each target already
        /// hit, so the next sweep, which starts at the contact point, does not hit it again.
        /// Cleared on a wall or door hit and on deactivation.
        /// </summary>
        protected HashSet<Collider2D> _ignoringColliders;
        /// <summary>
        /// Position history used to place _remoteCollision; it is written only when
        /// _remoteCollision exists.
        /// </summary>
        protected StateRecorder<ProjectileRecordedMovementState> _recordedMovementStates;

        /// <summary>
        /// True while Damage is running its listeners; a nested Damage call during that time
        /// returns at once.
        /// </summary>
        protected bool _damaging;
        /// <summary>
        /// Allocated once per instance and reused across activations, so adding to and removing
        /// from _projectiles allocates nothing.
        /// </summary>
        protected LinkedListNode<Projectile> _projectileNode;

        protected TrailRenderer[] _trailRenderers;

        /// <summary>
        /// One cast result buffer shared by all projectiles; a cast reports at most 10 hits and any
        /// beyond that are not seen.
        /// </summary>
        protected static RaycastHit2D[] _collisions = new RaycastHit2D[10];

        protected float _rewindTime;

        public static void OnNetworkWorldCreated()
        {
            _projectiles = new LinkedList<Projectile>();
        }

        public static void OnNetworkWorldDestroyed()
        {
            _projectiles = null;
        }

        /// <summary>
        /// Walks the list from the front, skipping destroyed or inactive entries; the most recently
        /// activated projectiles are at the front because OnActivate uses AddFirst.
        /// </summary>
        public static void UpdateProjectiles()
        {
            for (LinkedListNode<Projectile> i = _projectiles.First; i != null; i = i.Next)
            {
                if (i.Value != null && i.Value.gameObject.activeSelf)
                {
                    i.Value.UpdateProjectile();
                }
            }
        }

        #region Public Vars

        /// <summary>
        /// The velocity passed from Update to Update.
        /// </summary>
        public Vector2 velocity
        {
            get { return _velocity; }
            set { _velocity = value; }
        }

        /// <summary>
        /// The projectile velocity before the projectile spawned.
        /// This is useful for making projectiles fired from moving platforms more fluid!
        /// </summary>
        public Vector2 initialVelocity
        {
            get { return _initialVelocity; }
        }

        /// <summary>
        /// The direction this projectile is initially pointing at.
        /// </summary>
        public Vector2 initialDirection
        {
            get { return _initialDirection; }
        }

        /// <summary>
        /// The acceleration of the projectile.
        /// </summary>
        public float acceleration
        {
            get { return _acceleration; }
        }

        #endregion Public Vars

        #region Unity Callbacks

        protected override void Awake()
        {
            base.Awake();

            // Raises _maxHoldTime and _maxShotNumber to cover the last key of each fire curve in
            // use.
            AssignMaxShotsAndHoldTime(fireVelocity);
            AssignMaxShotsAndHoldTime(fireAcceleration);

            _ignoringColliders = new HashSet<Collider2D>();
            _recordedMovementStates = new StateRecorder<ProjectileRecordedMovementState>(60);
            _projectileNode = new LinkedListNode<Projectile>(this);

            if (damageReceiverFlags != ProjectileDamageReceiverFlags.None)
            {
                // The collider on layer 20 answers local owners and the one on layer 21 answers
                // everyone else; ProjectileDamageReceiverCollision.CanBeDamagedByPlayer relies on
                // this split to pick one of the two per attacker.
                _localCollision = CreateDamageReceiverCollision("_localCollision", 20);
                _remoteCollision = CreateDamageReceiverCollision("_remoteCollision", 21);
            }

            _trailRenderers = GetComponentsInChildren<TrailRenderer>();
        }

        protected void UpdateProjectile()
        {
            UpdateProjectile(Time.deltaTime);
        }

        #endregion Unity Callbacks

        #region ITankAddon Callbacks

        public override void OnActivate()
        {
            base.OnActivate();

            // LinkedList.AddFirst throws if the node is still in a list, so each OnActivate needs
            // a matching OnDeactivate before the next one.
            _projectiles.AddFirst(_projectileNode);

            for (int i = 0; i < _trailRenderers.Length; i++)
            {
                // Removes trail points left from the previous activation so a reused object does
                // not draw a streak to its new spawn point.
                _trailRenderers[i].Clear();
            }
        }

        public override void OnDeactivate()
        {
            base.OnDeactivate();

            _projectiles.Remove(_projectileNode);
            // Drops ignored colliders and recorded poses so the next activation starts with
            // neither.
            _ignoringColliders.Clear();
            _recordedMovementStates.Clear();
        }

        #endregion ITankAddon Callbacks

        #region TankSpawnedItem Callbacks

        public override void SetInitialValues(
            TankPlayer.TankPlayerReference player,
            Vector2 direction,
            Vector2 initialVelocity,
            float holdTime,
            int shotNumber,
            float time,
            float damageMultiplier,
            int additionalDamage)
        {
            // Set the initial values like normal.
            base.SetInitialValues(player, direction, initialVelocity, holdTime, shotNumber, time, damageMultiplier, additionalDamage);

            // The carrier velocity is scaled by the multiplier curve; ConfigureProjectile adds the
            // result to the shot speed.
            _initialVelocity = initialVelocity * fireInitialVelocityMultiplier.Evaluate(holdTime, shotNumber);
            _initialDirection = direction;

            // The fast-forward below reads _velocity and _acceleration, so ConfigureProjectile
            // must run first.
            ConfigureProjectile();
            SendCreatedMessages();

            // The catch-up steps run with predictDamage false; it is set back to true once the
            // projectile has reached the present.
            predictDamage = false;

            int milliseconds = Mathf.RoundToInt(time * 1000.0f);

            // Fast forward the positions as if the projectile had been spawned x milliseconds ago.
            if (_stepUpdatesType == StepUpdatesType.On ||
                (_stepUpdatesType == StepUpdatesType.Acceleration && _acceleration > 0))
            {
                // Example: time 0.05 gives 50 ms, so two 0.017 s steps cover 34 ms and the 16 ms
                // left over runs as one partial step below.
                int updates = milliseconds / 17;

                for (int i = 0; i < updates; i++)
                {
                    UpdateProjectile(0.017f);
                }

                milliseconds -= updates * 17;
            }

            // Without fixed stepping, the whole delay runs as a single step, which the sweep
            // splits only at hits.
            if (milliseconds > 0)
            {
                UpdateProjectile(milliseconds * 0.001f);
            }

            predictDamage = true;

            // Seeds the position history with the caught-up pose, keyed by the time argument.
            if (_remoteCollision != null)
            {
                ProjectileRecordedMovementState recordedMovementState = _recordedMovementStates.RecordState(time);
                recordedMovementState.position = transform.position;
                recordedMovementState.rotation = transform.rotation;
                recordedMovementState.scale = transform.localScale;
            }
        }

        public override void RegisterEventListener(IProjectileEventListener listener)
        {
            base.RegisterEventListener(listener);

            // Listener settings only accumulate: stepUpdatesType keeps the highest enum value
            // seen, collision flags are OR-ed, and tank collision turns on if any listener takes
            // OnHitTank. SetInitialValues reads these, so listeners registered after it do not
            // affect the catch-up.
            _stepUpdatesType = (StepUpdatesType)Mathf.Max((int)_stepUpdatesType, (int)listener.stepUpdatesType);
            _damageReceiverCollisionFlags |= listener.damageReceiverCollisionFlags;
            _collidesWithTanks |= listener.ReceivesMessageType(TankSpawnedItemEventListenerType.OnHitTank);
        }

        public override bool CanBeFiredAtLocation(Vector2 location)
        {
            // Checks only layers 13 and 24 of wallCollisionMask, leaving out layer 12; Point shots
            // test the exact spot and Circle shots use the unscaled collisionRadius.
            int mask = 1 << 13 | 1 << 24;

            if (collisionType == ProjectileCollisionType.Point)
            {
                return Physics2D.OverlapPoint(location, mask) == null;
            }

            return Physics2D.OverlapCircle(location, collisionRadius, mask) == null;
        }

        public override bool CanBeCreatedAtLocation(Vector2 location)
        {
            return true;
        }

        #endregion TankSpawnedItem Callbacks

        #region IDamagable Callbacks

        public void Damage(TankPlayer.TankPlayerReference player, int amount, bool predicted = true)
        {
            if (_damaging)
            {
                return;
            }

            _damaging = true;
            bool destroy = false;

            // Every listener that takes OnDamaged is told, even after one has asked for
            // destruction, and Destroy runs once at the end.
            for (int i = 0; i < _tankSpawnedItemEventListeners.Count; i++)
            {
                if (_tankSpawnedItemEventListeners[i].ReceivesMessageType(TankSpawnedItemEventListenerType.OnDamaged))
                {
                    destroy |= _tankSpawnedItemEventListeners[i].OnDamaged(player, amount);
                }
            }

            if (destroy)
            {
                Destroy();
            }

            _damaging = false;
        }

        #endregion IDamagable Callbacks

        public void SetTime(float time)
        {
            this.time = time;
        }

        protected override float GetDeactivateDelay()
        {
            return 0.0f;
        }

        protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
        {
            base.SerializeNetworkState(writer, connection);

            // DeserializeNetworkState reads this back with ReadDirection using the same arguments,
            // so both sides must change together.
            writer.Write(_initialVelocity, 10.0f, 9, 7);
        }

        protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
        {
            base.DeserializeNetworkState(reader, messageDelay);

            _initialVelocity = reader.ReadDirection(10.0f, 9, 7);
            // direction here is the value the base class has just read from the message.
            _initialDirection = direction;

            ConfigureProjectile();
            SendCreatedMessages();

            // Unlike SetInitialValues, catch-up here runs with predictDamage on.
            predictDamage = true;
            int milliseconds;

            // The owner fast-forwards by half its ping, used as its one-way delay in milliseconds;
            // other clients use the playback delay. Example: ping 100 gives 50 ms, stepped as two
            // 17 ms updates plus 16 ms.
            if (localOwner)
            {
                milliseconds = id.owner.ping / 2;
            }
            else
            {
                milliseconds = Mathf.RoundToInt(SingletonMonoBehaviourScene<NetworkWorld>.instance.clientPlaybackDelay * 1000.0f);
            }

            // Fast forward the positions as if the projectile had been spawned x milliseconds ago.
            if (_stepUpdatesType == StepUpdatesType.On ||
                (_stepUpdatesType == StepUpdatesType.Acceleration && _acceleration > 0))
            {
                int updates = milliseconds / 17;

                for (int i = 0; i < updates; i++)
                {
                    UpdateProjectile(0.017f);
                }

                milliseconds -= updates * 17;
            }

            if (milliseconds > 0)
            {
                UpdateProjectile(milliseconds * 0.001f);
            }

            if (_remoteCollision != null)
            {
                ProjectileRecordedMovementState recordedMovementState = _recordedMovementStates.RecordState(time);
                recordedMovementState.position = transform.position;
                recordedMovementState.rotation = transform.rotation;
                recordedMovementState.scale = transform.localScale;
            }
        }

        protected override bool UseRotation()
        {
            return true;
        }

        protected override bool UseZPosition()
        {
            return true;
        }

        protected void ConfigureProjectile()
        {
            // Curve speed for this shot, sampled by hold time or shot number depending on the
            // curve type.
            float velocity = fireVelocity.Evaluate(holdTime, shotNumber);

            _velocity = direction * velocity;
            _velocity += _initialVelocity;

            float magnitude = _velocity.magnitude;
            // Adds the carrier's velocity without letting it slow the shot below the curve speed.
            // The direction is kept and the magnitude raised to at least the curve value. A zero
            // sum is left at zero.
            if (magnitude > 0.0f)
            {
                // Example: direction (1,0) at curve speed 10 plus carrier velocity (-4,0) sums to
                // (6,0); its magnitude of 6 is raised to 10, giving (10,0). A carrier velocity of
                // (4,0) gives (14,0) unchanged.
                _velocity = (_velocity / magnitude) * Mathf.Max(magnitude, velocity);
            }

            // UpdateProjectile applies this acceleration along direction, not along _velocity.
            _acceleration = fireAcceleration.Evaluate(holdTime, shotNumber);

            float radius = damageReceiverRadius.Evaluate(holdTime, shotNumber);

            if (_localCollision != null)
            {
                _localCollision.SetRadius(radius);
            }

            if (_remoteCollision != null)
            {
                _remoteCollision.SetRadius(radius);
            }

            if (ignoreCreatorOnSpawn)
            {
                PlayerTank.PlayerTankReference reference = player.tank;

                if (reference.localCollider != null)
                {
                    _ignoringColliders.Add(player.tank.localCollider);
                }

                if (reference.remoteCollider != null)
                {
                    _ignoringColliders.Add(player.tank.remoteCollider);
                }
            }
        }

        protected void UpdateProjectile(float deltaTime)
        {
            // Zero-length steps, and projectiles already removed from the network, change nothing,
            // including time and position.
            if (Mathf.Approximately(deltaTime, 0.0f))
            {
                return;
            }

            if (id.removed)
            {
                return;
            }

            int playerTankMask;

            // Tank layers join the mask only when a listener handles OnHitTank.
            if (_collidesWithTanks)
            {
                playerTankMask = tankMask;
            }
            else
            {
                playerTankMask = 0;
            }

            int damageReceiverCollisionMask = DamageReceiverCollision.GetDamageReceiverCollisionMask(_damageReceiverCollisionFlags);
            int mask = (damageReceiverCollisionMask | playerTankMask | wallCollisionMask);
            bool destroy = false;

            Vector2 projectilePosition = transform.position;
            float z = transform.position.z;
            Vector2 projectileVelocity = _velocity;
            // Working copies: position, velocity, angle and time advance here and are written back
            // to the transform and fields only after the OnUpdated listeners have run.
            float projectileTimeAtPositionUpdate = time;
            float timeToProcess = deltaTime;
            float projectileAngleAtPositionUpdate = transform.eulerAngles.z;

            // At most two sweeps run per step: one to the first hit and one for the time left
            // after it. If the second sweep also hits, the leftover time is not travelled,
            // although time still advances by the whole deltaTime below.
            for (int loopPreventionIndex = 0; loopPreventionIndex < 2; loopPreventionIndex++)
            {
                // Displacement over the remaining time is v*t + a*t*t/2 along direction. Example:
                // velocity (10,0), acceleration 4 and t 0.5 give (5,0) + (0.5,0) = (5.5,0).
                Vector2 expectedProjectilePosition = projectileVelocity * timeToProcess + 0.5f * _acceleration * timeToProcess * timeToProcess * direction;
                float expectedTravelDistance = expectedProjectilePosition.magnitude;
                Vector2 expectDirection = expectedProjectilePosition / expectedTravelDistance;
                expectedTravelDistance = Mathf.Abs(expectedTravelDistance);

                // There is nothing to cast when the shot would not move.
                if (Mathf.Approximately(expectedTravelDistance, 0.0f))
                {
                    break;
                }

                int activeCollisions;

                if (collisionType == ProjectileCollisionType.Point)
                {
                    // Point shots raycast and Circle shots sweep a circle scaled by localScale.x;
                    // both casts stop at the full distance for this sweep.
                    activeCollisions = Physics2D.RaycastNonAlloc(projectilePosition, expectDirection, _collisions, expectedTravelDistance, mask);
                }
                else
                {
                    activeCollisions = Physics2D.CircleCastNonAlloc(
                        projectilePosition, collisionRadius * transform.localScale.x, expectDirection, _collisions, expectedTravelDistance, mask);
                }

                DamageReceiverCollision closestDamageReceiverCollision = null;
                Tank closestTank = null;
                DamageReceiverCollisionFlags closestDamageReceiverCollisionFlags = 0;
                RaycastHit2D closestCollision = new RaycastHit2D();
                float usedDeltaTime;

                for (int i = 0; i < activeCollisions; i++)
                {
                    RaycastHit2D collision = _collisions[i];

                    if (_ignoringColliders.Contains(collision.collider))
                    {
                        continue;
                    }

                    int colliderLayerMask = 1 << collision.collider.gameObject.layer;

                    // hit a wall
                    if ((colliderLayerMask & wallCollisionMask) != 0)
                    {
                        // A hit at distance 0 means the cast starts touching this wall, as happens
                        // for a sweep that begins at a wall contact point; skipping it lets the
                        // shot leave.
                        if (collision.distance == 0.0f)
                        {
                            continue;
                        }

                        // Workaround for padlocks.
                        if (collision.collider.gameObject.layer == 12 && collision.transform.position.z >= z)
                        {
                            continue;
                        }
                    }
                    // Hit some damage receiver.
                    else if ((colliderLayerMask & damageReceiverCollisionMask) != 0)
                    {
                        // Get the damage receiver collision.
                        DamageReceiverCollision damageReceiverCollision = collision.collider.GetComponent<DamageReceiverCollision>();

                        // Not really a damage receiver collision.
                        if (damageReceiverCollision == null || damageReceiverCollision.MonoBehaviourIsOwner(this))
                        {
                            continue;
                        }

                        // The flags describe how this receiver relates to the firing player; it
                        // becomes a target only if they share a bit with the listeners' combined
                        // flags.
                        DamageReceiverCollisionFlags collisionFlags = damageReceiverCollision.GetCollisionFlags(player);

                        if ((colliderLayerMask & damageReceiverCollisionMask) != 0)
                        {
                            if (damageReceiverCollision.CanBeDamagedByPlayer(player) && (_damageReceiverCollisionFlags & collisionFlags) != 0)
                            {
                                closestDamageReceiverCollision = damageReceiverCollision;
                                closestDamageReceiverCollisionFlags = collisionFlags;
                            }

                            // Trigger friendly fire event.
                            if (localOwner &&
                                 (_damageReceiverCollisionFlags & DamageReceiverCollisionFlags.TankTeammate) == 0 &&
                                 (collisionFlags & DamageReceiverCollisionFlags.TankTeammate) != 0)
                            {
                                TankDamageReceiverCollision tankDamageReceiverCollision = damageReceiverCollision as TankDamageReceiverCollision;

                                if (tankDamageReceiverCollision != null)
                                {
                                    // A teammate tank the shot cannot damage is reported and then
                                    // ignored, so it does not trigger again on later steps until
                                    // the ignore set is cleared.
                                    _ignoringColliders.Add(collision.collider);
                                    onLocalPlayerProjectileHitTeammate?.Invoke(player, tankDamageReceiverCollision.damageReceiver);
                                }
                            }
                        }

                        if ((colliderLayerMask & playerTankMask) != 0)
                        {
                            TankDamageReceiverCollision tankDamageReceiverCollision = damageReceiverCollision as TankDamageReceiverCollision;

                            if (damageReceiverCollision.CanBeDamagedByPlayer(player) && (_damageReceiverCollisionFlags & collisionFlags) != 0)
                            {
                                closestTank = tankDamageReceiverCollision.damageReceiver;
                            }
                        }

                        // A receiver that qualified as neither a target nor a tank target does not
                        // stop the shot.
                        if (closestDamageReceiverCollision == null && closestTank == null)
                        {
                            continue;
                        }
                    }

                    // The first hit that is not skipped ends the scan and becomes the collision
                    // for this sweep.
                    closestCollision = collision;
                    break;
                }

                // With no hit, the shot travels the whole remaining distance and the sweeps end.
                if (closestCollision.collider == null)
                {
                    projectilePosition += expectDirection * expectedTravelDistance;
                    projectileTimeAtPositionUpdate += timeToProcess;
                    projectileVelocity += direction * _acceleration * timeToProcess;
                    break;
                }

                // A point cast stops at the contact point; a circle cast moves its centre by the
                // hit distance, leaving the circle touching the surface.
                if (collisionType == ProjectileCollisionType.Point)
                {
                    projectilePosition = closestCollision.point;
                }
                else
                {
                    projectilePosition += expectDirection * closestCollision.distance;
                }

                // Time used up to the hit scales with the fraction of distance covered. Example: a
                // hit at 2 of 5 units in a 0.1 s step uses 0.04 s, leaving 0.06 s for the second
                // sweep.
                usedDeltaTime = (closestCollision.distance / expectedTravelDistance) * timeToProcess;
                projectileVelocity += direction * _acceleration * usedDeltaTime;
                projectileTimeAtPositionUpdate += usedDeltaTime;
                timeToProcess -= usedDeltaTime;

                if (closestDamageReceiverCollision == null && closestTank == null)
                {
                    // A wall or door hit clears the ignore set, so targets passed earlier,
                    // including the creator, can be hit after this point.
                    _ignoringColliders.Clear();

                    // Hit a wall or a door.
                    TankSpawnedItemEventListenerType eventType =
                        ((1 << closestCollision.collider.gameObject.layer) & wallCollisionMask) != 0 ?
                        TankSpawnedItemEventListenerType.OnHitWall :
                        TankSpawnedItemEventListenerType.OnHitDoor;

                    for (int i = 0; i < _tankSpawnedItemEventListeners.Count; i++)
                    {
                        if (_tankSpawnedItemEventListeners[i].ReceivesMessageType(eventType))
                        {
                            if (eventType == TankSpawnedItemEventListenerType.OnHitWall)
                            {
                                // Listeners receive velocity and angle by ref and may change them;
                                // the second sweep and the final write-back use the changed
                                // values.
                                destroy |= _tankSpawnedItemEventListeners[i].OnHitWall(closestCollision.point, closestCollision.normal, ref projectileVelocity, ref projectileAngleAtPositionUpdate);
                            }
                            else
                            {
                                destroy |= _tankSpawnedItemEventListeners[i].OnHitDoor(closestCollision.point, closestCollision.normal, ref projectileVelocity, ref projectileAngleAtPositionUpdate);
                            }
                        }
                    }
                }
                else
                {
                    // The target is ignored from here on, so the second sweep, which starts at the
                    // contact point, passes through it.
                    _ignoringColliders.Add(closestCollision.collider);

                    if (closestDamageReceiverCollision != null)
                    {
                        for (int i = 0; i < _tankSpawnedItemEventListeners.Count; i++)
                        {
                            // Only listeners whose own damageReceiverCollisionFlags match the
                            // target's flags are told.
                            if (_tankSpawnedItemEventListeners[i].ReceivesMessageType(TankSpawnedItemEventListenerType.OnHitDamageReceiverCollision) &&
                                (_tankSpawnedItemEventListeners[i].damageReceiverCollisionFlags & closestDamageReceiverCollisionFlags) != 0)
                            {
                                destroy |= _tankSpawnedItemEventListeners[i].OnHitDamageReceiverCollision(
                                    closestDamageReceiverCollision, closestCollision.point, closestCollision.normal, ref projectileVelocity, ref projectileAngleAtPositionUpdate);
                            }
                        }
                    }

                    // closestTank is set under the same test as closestDamageReceiverCollision, so
                    // a tank that passes both reaches OnHitDamageReceiverCollision and OnHitTank
                    // listeners.
                    if (closestTank != null)
                    {
                        for (int i = 0; i < _tankSpawnedItemEventListeners.Count; i++)
                        {
                            if (_tankSpawnedItemEventListeners[i].ReceivesMessageType(TankSpawnedItemEventListenerType.OnHitTank) &&
                                (_tankSpawnedItemEventListeners[i].damageReceiverCollisionFlags & closestDamageReceiverCollisionFlags) != 0)
                            {
                                destroy |= _tankSpawnedItemEventListeners[i].OnHitTank(
                                    closestTank, closestCollision.point, closestCollision.normal, ref projectileVelocity, ref projectileAngleAtPositionUpdate);
                            }
                        }
                    }
                }

                // A request for destruction ends the sweeps; OnUpdated listeners still run before
                // Destroy.
                if (destroy)
                {
                    break;
                }
            }

            // The stored time advances by the whole step even when the sweeps ended early at a
            // hit.
            projectileTimeAtPositionUpdate = time + deltaTime;
            Vector3 newPosition = new Vector3(projectilePosition.x, projectilePosition.y, z);

            for (int i = 0; i < _tankSpawnedItemEventListeners.Count; i++)
            {
                // OnUpdated listeners may adjust the final position, velocity and angle, and may
                // also ask for destruction.
                if (_tankSpawnedItemEventListeners[i].ReceivesMessageType(TankSpawnedItemEventListenerType.OnUpdated))
                {
                    destroy |= _tankSpawnedItemEventListeners[i].OnUpdated(projectileTimeAtPositionUpdate, ref newPosition, ref projectileVelocity, ref projectileAngleAtPositionUpdate);
                }
            }

            transform.position = newPosition;
            // Only the z angle is kept; rotation about the other axes is reset.
            transform.eulerAngles = new Vector3(0, 0, projectileAngleAtPositionUpdate);
            _velocity = projectileVelocity;
            time = projectileTimeAtPositionUpdate;

            if (_remoteCollision != null)
            {
                // Records the pose for this step, then places _remoteCollision where the
                // projectile was backTime seconds earlier.
                ProjectileRecordedMovementState recordedMovementState = _recordedMovementStates.RecordState(time);
                recordedMovementState.position = newPosition;
                recordedMovementState.rotation = transform.rotation;
                recordedMovementState.scale = transform.localScale;

                float backTime;

                // With local authority, the look-back is only the playback delay; otherwise the
                // owner's ping, in milliseconds, is added. Example: ping 80 and a playback delay
                // of 0.1 give a backTime of 0.18 s.
                if (localAuthority)
                {
                    backTime = SingletonMonoBehaviourScene<NetworkWorld>.instance.clientPlaybackDelay;
                }
                else
                {
                    if (id.owner != null)
                    {
                        backTime = id.owner.ping * 0.001f + SingletonMonoBehaviourScene<NetworkWorld>.instance.clientPlaybackDelay;
                    }
                    else
                    {
                        backTime = SingletonMonoBehaviourScene<NetworkWorld>.instance.clientPlaybackDelay;
                    }
                }

                // If neither state is found, the remote collider is switched off; if only an
                // earlier state is found, it sits at that state; if both are found, it is
                // interpolated between them by normalizedTime.
                StateRecorderSnapshot<ProjectileRecordedMovementState> snapshot = _recordedMovementStates.FindStatesAtTime(time - backTime);

                // Snapshot from the last frame we ran lag comp
                if (snapshot.nextState == null)
                {
                    // No snapshot from the last time we ran lag comp
                    if (snapshot.previousState == null)
                    {
                        if (_remoteCollision.gameObject.activeSelf)
                        {
                            _remoteCollision.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        if (!_remoteCollision.gameObject.activeSelf)
                        {
                            _remoteCollision.gameObject.SetActive(true);
                        }

                        _remoteCollision.transform.position = snapshot.previousState.position;
                        _remoteCollision.transform.rotation = snapshot.previousState.rotation;
                    }
                }
                else
                {
                    if (!_remoteCollision.gameObject.activeSelf)
                    {
                        _remoteCollision.gameObject.SetActive(true);
                    }

                    _remoteCollision.transform.position = Vector3.Lerp(snapshot.previousState.position, snapshot.nextState.position, snapshot.normalizedTime);
                    _remoteCollision.transform.rotation = Quaternion.Lerp(snapshot.previousState.rotation, snapshot.nextState.rotation, snapshot.normalizedTime);
                }
            }

            if (destroy)
            {
                // Destroy runs after the transform and the history have been updated for this
                // step.
                Destroy();
            }
        }

        protected void AssignMaxShotsAndHoldTime(TankTurretFireCurve curve)
        {
            if (curve.type == TankTurretFireCurve.Type.None)
            {
                return;
            }

            // Example: a hold-time curve whose last key is at 1.5 raises _maxHoldTime to at least
            // 1.5, and a shot-number curve ending at 3.7 raises _maxShotNumber to at least 3. The
            // curve needs at least one key.
            if (curve.curveType == TankTurretFireCurveType.HoldTime)
            {
                _maxHoldTime = Mathf.Max(curve.curve[curve.curve.length - 1].time, _maxHoldTime);
            }
            else
            {
                _maxShotNumber = Mathf.Max(Mathf.FloorToInt(curve.curve[curve.curve.length - 1].time), _maxShotNumber);
            }
        }

        protected ProjectileDamageReceiverCollision CreateDamageReceiverCollision(string name, int layer)
        {
            GameObject g = new GameObject(name);
            g.layer = layer;

            Transform t = g.transform;
            // Parented at zero offset, with no rotation and unit scale, so the collider follows
            // the projectile's pose and scale.
            t.parent = transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;

            ProjectileDamageReceiverCollision collision = g.AddComponent<ProjectileDamageReceiverCollision>();
            // Links the collider to this projectile; CanBeDamagedByPlayer reads this projectile's
            // player and flags.
            collision.damageReceiver = this;
            return collision;
        }

        protected void OnDrawGizmos()
        {
            // Shows the circle cast size in the editor, scaled the same way as in the sweep.
            if (collisionType == ProjectileCollisionType.Circle)
            {
                Transform transform = GetComponent<Transform>();
                Gizmos.DrawWireSphere(transform.position, collisionRadius * transform.localScale.x);
            }
        }
    }
}
