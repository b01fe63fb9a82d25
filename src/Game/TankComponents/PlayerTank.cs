/*
 * Runs a networked, player-controlled tank. The side with local authority owns resources, levels
 * and damage, while the owning client predicts its movement and replays unacknowledged inputs on
 * top of the last state the authority echoed back. A static dictionary maps network id indices to
 * live tanks; it is built in OnNetworkWorldCreated and dropped in OnNetworkWorldDestroyed. The
 * nested PlayerTankReference stores only that index and looks it up again on every access, so it
 * falls back to defaults once the tank is gone. Level-ups flow from LevelUp through a queued
 * message into the DoLevelUp coroutine, which reconfigures stats, avatar and weapons. Removing the
 * owning player clears the reference, informs clients and self-destructs the tank after a delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.Emojis;
using Game.TankComponents.Avatar;
using Game.TankComponents.Messages;
using Game.TankComponents.Settings;
using UnityEngine;
using UnityEngine.Analytics;
using Utilities;
using Utilities.Audio;
using Utilities.Extensions;
using Utilities.Networking;
using Utilities.Singletons;

namespace Game.TankComponents
{
    /// <summary>
    /// Player-owned tank that exposes itself as a visibility provider, so per-connection visibility
    /// goes through the base IsVisibleToConnection check.
    /// </summary>
    public class PlayerTank : Tank, INetworkWorldConnectionVisibilityProvider
    {
        /// <summary>
        /// Value-type handle that stores only a network id index. Every member resolves the live
        /// tank through the static dictionary, so a stale handle yields null, zero or -1 rather
        /// than touching a recycled object.
        /// </summary>
        public struct PlayerTankReference
        {
            /// <summary>
            /// Two handles are equal when their indices match, whether or not a tank is currently
            /// registered under that index.
            /// </summary>
            public static bool operator ==(PlayerTankReference reference0, PlayerTankReference reference1)
            {
                return reference0._tankId == reference1._tankId;
            }

            public static bool operator !=(PlayerTankReference reference0, PlayerTankReference reference1)
            {
                return reference0._tankId != reference1._tankId;
            }

            /// <summary>
            /// A null tank matches only the null handle (index -1); otherwise the handle's index is
            /// compared with the tank's id index.
            /// </summary>
            public static bool operator ==(PlayerTankReference reference, PlayerTank tank)
            {
                if(tank == null)
                {
                    return reference._tankId == _nullReferenceId;
                }

                return reference._tankId == tank.id.index;
            }

            public static bool operator !=(PlayerTankReference reference, PlayerTank tank)
            {
                if(tank == null)
                {
                    return reference._tankId != _nullReferenceId;
                }

                return reference._tankId != tank.id.index;
            }

            /// <summary>
            /// Sentinel index that marks a handle pointing at no tank.
            /// </summary>
            private const int _nullReferenceId = -1;

            private int _tankId;

            public static PlayerTankReference nullReference => new PlayerTankReference(_nullReferenceId);

            /// <summary>
            /// Writes only the index, using NetworkWorldId's index encoding; the receiver rebuilds
            /// a handle and resolves it against its own dictionary.
            /// </summary>
            public static void SerializeTankReference(BitWriter writer, PlayerTankReference reference)
            {
                NetworkWorldId.SerializeIdIndex(writer, reference._tankId);
            }

            public static PlayerTankReference DeserializeTankReference(BitReader reader)
            {
                return new PlayerTankReference(NetworkWorldId.DeserializeIdIndex(reader));
            }

            /// <summary>
            /// This property and the ones below each do a fresh dictionary lookup, returning null
            /// when no tank is registered under the index.
            /// </summary>
            public NetworkWorldId id
            {
                get
                {
                    PlayerTank tank = GetTankForReference(this);
                    if (tank == null)
                    {
                        return null;
                    }

                    return tank.id;
                }
            }

            public Transform transform
            {
                get
                {
                    PlayerTank tank = GetTankForReference(this);
                    if (tank == null)
                    {
                        return null;
                    }

                    return tank.transform;
                }
            }

            public Collider2D localCollider
            {
                get
                {
                    PlayerTank tank = GetTankForReference(this);
                    if (tank == null)
                    {
                        return null;
                    }

                    return tank.localCollider;
                }
            }

            public Collider2D remoteCollider
            {
                get
                {
                    PlayerTank tank = GetTankForReference(this);
                    if (tank == null)
                    {
                        return null;
                    }

                    return tank.remoteCollider;
                }
            }

            /// <summary>
            /// Falls back to the null player handle rather than a default struct, so callers can
            /// use the player handle's own null checks.
            /// </summary>
            public TankPlayer.TankPlayerReference player
            {
                get
                {
                    PlayerTank tank = GetTankForReference(this);
                    if (tank == null)
                    {
                        return TankPlayer.TankPlayerReference.nullReference;
                    }

                    return tank.player;
                }
            }

            /// <summary>
            /// Yields null when the tank is not registered, because the lookup result is returned
            /// as is.
            /// </summary>
            public INetworkWorldConnectionVisibilityProvider visibilityProvider => GetTankForReference(this);

            public Vector2 velocity
            {
                get
                {
                    PlayerTank tank = GetTankForReference(this);
                    if (tank == null)
                    {
                        return Vector2.zero;
                    }

                    return tank.velocity;
                }
            }

            /// <summary>
            /// -1 marks a missing tank, which keeps it apart from a real level 0.
            /// </summary>
            public int level
            {
                get
                {
                    PlayerTank tank = GetTankForReference(this);
                    if (tank == null)
                    {
                        return -1;
                    }

                    return tank.level;
                }
            }

            public int upgradeLevel
            {
                get
                {
                    PlayerTank tank = GetTankForReference(this);
                    if (tank == null)
                    {
                        return -1;
                    }

                    return tank.upgradeLevel;
                }
            }

            public int tankId => _tankId;

            /// <summary>
            /// True for the sentinel index and also for a real index whose tank has been
            /// deactivated and removed from the dictionary. isNullReference below checks only the
            /// sentinel.
            /// </summary>
            public bool isNull
            {
                get
                {
                    if (_tankId == _nullReferenceId)
                    {
                        return true;
                    }

                    return GetTankForReference(this) == null;
                }
            }

            public bool isNullReference => _tankId == _nullReferenceId;

            /// <summary>
            /// Accepts any Tank, but the handle only resolves if a PlayerTank has been registered
            /// under that index.
            /// </summary>
            public PlayerTankReference(Tank tank)
            {
                _tankId = tank.id.index;
            }

            private PlayerTankReference(int playerId)
            {
                _tankId = playerId;
            }

            public void Damage(TankPlayer.TankPlayerReference player, int amount)
            {
                PlayerTank tank = GetTankForReference(this);
                if (tank == null)
                {
                    return;
                }

                tank.Damage(player, amount, true);
            }

            public void CollectHealthPickup(int healthAmount)
            {
                PlayerTank tank = GetTankForReference(this);
                if (tank == null)
                {
                    return;
                }

                tank.CollectHealthPickup(healthAmount);
            }

            public void GiveHealth(TankPlayer.TankPlayerReference player, int healthAmount, bool vampire = false)
            {
                PlayerTank tank = GetTankForReference(this);
                if (tank == null)
                {
                    return;
                }

                tank.GiveHealth(player, healthAmount, vampire);
            }

            public void GiveShield(TankPlayer.TankPlayerReference player, int shieldAmount)
            {
                PlayerTank tank = GetTankForReference(this);
                if (tank == null)
                {
                    return;
                }

                tank.GiveOvershield(player, shieldAmount);
            }

            public void GiveResources(int resources)
            {
                PlayerTank tank = GetTankForReference(this);
                if (tank == null)
                {
                    return;
                }

                tank.GiveResources(resources);
            }

            public void SelfDestruct()
            {
                PlayerTank tank = GetTankForReference(this);
                if (tank == null)
                {
                    return;
                }

                tank.SelfDestruct();
            }

            /// <summary>
            /// Returns a default ActiveTankBuff when the tank is missing, so callers get an empty
            /// buff value rather than null.
            /// </summary>
            public TankBuffManager.ActiveTankBuff AddBuff(TankBuff buff, TankPlayer.TankPlayerReference buffProvider, bool predictedOnLocalOwner = false)
            {
                PlayerTank tank = GetTankForReference(this);
                if (tank == null)
                {
                    return default(TankBuffManager.ActiveTankBuff);
                }

                return tank.AddBuff(buff);

            }

            public void RemoveBuff(TankBuffManager.ActiveTankBuff reference)
            {
                PlayerTank tank = GetTankForReference(this);
                if(tank == null)
                {
                    return;
                }

                tank.RemoveBuff(reference);
            }

            /// <summary>
            /// Writes the tank's invisible flag directly; nothing happens when the handle no longer
            /// resolves.
            /// </summary>
            public void SetTankInvisible(bool invisible)
            {
                PlayerTank tank = GetTankForReference(this);
                if (tank == null)
                {
                    return;
                }

                tank.invisible = invisible;
            }

            public void UseEmoji(EmojiSettings emoji)
            {
                PlayerTank tank = GetTankForReference(this);
                if (tank == null)
                {
                    return;
                }

                tank.UseEmoji(emoji);
            }

            public override bool Equals(object obj)
            {
                return ((PlayerTankReference)obj)._tankId == _tankId;
            }

            /// <summary>
            /// Hashes by index, which matches the index-based equality, so handles work as
            /// dictionary and set keys.
            /// </summary>
            public override int GetHashCode()
            {
                return _tankId;
            }
        }

        /// <summary>
        /// Seconds the authority waits after queuing the level-up message before starting its own
        /// DoLevelUp.
        /// </summary>
        public const float levelUpDelay = 0.15f;

        /// <summary>
        /// Must run before any tank activates or spawns; both paths write to this dictionary and
        /// would fail on a null one. It also subscribes to player removal for the lifetime of the
        /// world.
        /// </summary>
        public static void OnNetworkWorldCreated()
        {
            _idSortedTanks = new Dictionary<int, PlayerTank>();
            _positionAdjustmentCount = 0;
            TankPlayer.onPlayerRemoved += OnTankPlayerRemoved;
        }

        /// <summary>
        /// After this runs, lookups through GetTankForReference fail because the dictionary is
        /// null, so no handles should be resolved once the world is torn down. The adjustment count
        /// is sent to Unity Analytics.
        /// </summary>
        public static void OnNetworkWorldDestroyed()
        {
            _idSortedTanks = null;
            TankPlayer.onPlayerRemoved -= OnTankPlayerRemoved;

            Analytics.CustomEvent("Position_Adjustments", new Dictionary<string, object>
            {
                { "Count", _positionAdjustmentCount }
            });
        }

        /// <summary>
        /// Any index with no registered tank, including one removed on deactivation, returns null.
        /// </summary>
        public static PlayerTank GetTankForReference(PlayerTankReference reference)
        {
            if(!_idSortedTanks.TryGetValue(reference.tankId, out PlayerTank tank))
            {
                return null;
            }

            return tank;
        }

        /// <summary>
        /// Static events shared by every PlayerTank. Server-side events fire from the damage,
        /// destroy and level-up paths below.
        /// </summary>
        public static Action<PlayerTank> onPlayerTankAdded;
        public static Action<PlayerTank> onPlayerTankRemoved;
        public static Action<PlayerTank, TankPlayer.TankPlayerReference> onTankDestroyedServer;
        public static Action<PlayerTank, TankPlayer.TankPlayerReference> onTankDamagedServer;
        public static Action<PlayerTank> onTankLevelUpServer;
        /// <summary>
        /// Global switch folded into each tank's invincible property.
        /// </summary>
        public static bool allTanksInvincible = false;

        /// <summary>
        /// Only the server reacts. Clients learn about the change through the ChangePlayerMessage
        /// that OnPlayerRemoved queues.
        /// </summary>
        private static void OnTankPlayerRemoved(TankPlayer player)
        {
            if (SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer)
            {
                PlayerTank tank = GetTankForReference(player.tank);
                if (tank != null)
                {
                    tank.OnPlayerRemoved();
                }
            }
        }

        /// <summary>
        /// Seconds an abandoned tank waits before destroying itself.
        /// </summary>
        public float selfDestructDelay = 20.0f;
        public float inputTickInterval = 0.004f;
        /// <summary>
        /// Drives the PositionCorrector's interval, shortened by 10%, and sets the first correction
        /// time at spawn.
        /// </summary>
        public float transformCorrectionInterval = 0.1f;

        /// <summary>
        /// Lerped by the tank's fraction of the maximum level to give the avatar and collider
        /// scale.
        /// </summary>
        [Header("Scale")] public FloatRange avatarScale = new FloatRange(1.0f, 1.0f);

        public Action onLevelUpStarted;
        public Action onLevelUpEnded;

        [Header("Player Settings")]

        public TweenVisible levelUpIndicator;
        public ParticleSystem levelUpParticle;
        public float cameraFollowRadius;
        public float levelUpDuration;

        [Header("Player Networking")]

        public TankObjectiveIndicator objectiveIndicatorPrefab;

        /// <summary>
        /// Per-id handlers; each sends its message type and calls the paired On...Received method
        /// on the receiving side.
        /// </summary>
        protected NetworkWorldIdMessageHandlerDelayed<UpdateInputMessage> _updateInputMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<EmptyRequest> _useAbilityRequestMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<EmptyRequest> _levelUpRequestMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<AddResourcesMessage> _addResourcesMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<LevelUpMessage> _levelUpMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<UpdateRemoteStateMessage> _updateRemoteStateMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<ChangePlayerMessage> _changePlayerMessageHandler;
        private static Dictionary<int, PlayerTank> _idSortedTanks;

        protected TankMovementCollision _movementCollision;
        protected TankPlayer.TankPlayerReference _player;

        /// <summary>
        /// Owning client's buffer of inputs that the authority has not yet acknowledged, replayed
        /// every frame; its capacity is 32.
        /// </summary>
        protected CachedInputStack _inputs;

        /// <summary>
        /// Input gathered since the last UpdateInput, then consumed and reset once per owner frame.
        /// </summary>
        protected Vector2 _moveInput;
        protected Vector2 _aimInput;
        protected bool _firingInput;

        /// <summary>
        /// Last position, rotation and velocity the authority reported; the owner rewinds to these
        /// before replaying buffered inputs.
        /// </summary>
        protected Vector2 _remotePosition;
        protected Quaternion _remoteRotation;
        protected Vector2 _remoteVelocity;

        protected TankAbilityManager _abilityManager;

        protected PositionCorrector _positionCorrector;

        protected TankObjectiveIndicator _indicator;

        private static int _positionAdjustmentCount;

        protected Vector3 _lastCorrectedPosition;
        protected float _nextTransformCorrectionTime;

        /// <summary>
        /// Cumulative total compared against absolute levelCosts entries. It is capped at the next
        /// threshold, so it never runs past the next level's cost.
        /// </summary>
        protected int _resources;
        protected int _level;
        protected int _upgradeLevel;
        protected bool _tutorial;

        protected Game.TankComponents.Settings.Tank _settings;
        
        public TankMovementCollision movementCollision => _movementCollision;
        public Game.TankComponents.Settings.Tank settings => _settings;
        public TankPlayer.TankPlayerReference player => _player;
        public int resources => _resources;
        public int level => _level;
        public int upgradeLevel => _upgradeLevel;

        bool INetworkWorldConnectionVisibilityProvider.IsConnectionVisible(NetworkTransportConnection connection)
        {
            return IsVisibleToConnection(connection);
        }

        public override bool controlledByPlayer => true;
        public override bool abandoned => _player.isNullReference;
        /// <summary>
        /// Drops a third of the resources, capped at 1000; for example 600 drops 198 and 4000 drops
        /// 1000 instead of 1320.
        /// </summary>
        public override int droppedResources => Mathf.Min((int)(_resources * 0.33f), 1000);
        public override string displayName => _player.name;
        /// <summary>
        /// Reports the current level as the star count.
        /// </summary>
        public override int stars => _level;
        public override Sprite icon => _player.team.icon;
        public override Effect[] muzzleFlashEffects => _settings.muzzleFlashes;
        public override bool createMuzzleFlashPerProjectile => _settings.muzzleFlashPerProjectile;

        /// <summary>
        /// Progress into the current level. With levelCosts [0, 100, 250], level 1 and 180
        /// resources, this gives 180 - 100 = 80.
        /// </summary>
        public int currentLevelResources
        {
            get
            {
                if (_settings == null || _level < 0)
                {
                    return 0;
                }

                return _resources - _settings.levelProgression.template.levelCosts[_level];
            }
        }

        /// <summary>
        /// Absolute total needed for the next level: 250 in the example above. It is 0 at the last
        /// level.
        /// </summary>
        public int nextLevelResourceRequirement
        {
            get
            {
                if (_settings == null || _level < 0)
                {
                    return 0;
                }

                if (_level == _settings.levelProgression.template.levelCosts.Length - 1)
                {
                    return 0;
                }

                return _settings.levelProgression.template.levelCosts[_level + 1];
            }
        }
        
        /// <summary>
        /// Width of the current level's band: 250 - 100 = 150 in the example. It is 0 at the last
        /// level.
        /// </summary>
        public int netNextLevelResourceRequirement
        {
            get
            {
                if (_settings == null || _level < 0)
                {
                    return 0;
                }

                if (_level == _settings.levelProgression.template.levelCosts.Length - 1)
                {
                    return 0;
                }

                return _settings.levelProgression.template.levelCosts[_level + 1] - _settings.levelProgression.template.levelCosts[_level];
            }
        }

        /// <summary>
        /// Remaining amount to reach the next level: 250 - 180 = 70 in the example. GiveResources
        /// uses this as its cap, and it stays at 0 on the last level.
        /// </summary>
        public int resourcesNeededForNextLevel
        {
            get
            {
                if (_settings == null || _level < 0)
                {
                    return 0;
                }

                if (_level == _settings.levelProgression.template.levelCosts.Length - 1)
                {
                    return 0;
                }

                return _settings.levelProgression.template.levelCosts[_level + 1] - _resources;
            }
        }

        /// <summary>
        /// Fraction of the current band filled: 80 / 150 ≈ 0.53 in the example. It is clamped to 1
        /// and reported as full on the last level.
        /// </summary>
        public float normalizedCurrentLevelResources
        {
            get
            {
                if (_settings == null || _level < 0)
                {
                    return 0.0f;
                }

                if (_level == _settings.levelProgression.template.levelCosts.Length - 1)
                {
                    return 1.0f;
                }

                int currentRequirement = _settings.levelProgression.template.levelCosts[_level];
                return Mathf.Min((_resources - currentRequirement) / (float)(_settings.levelProgression.template.levelCosts[_level + 1] - currentRequirement), 1.0f);
            }
        }

        /// <summary>
        /// Requires no special state, so a level-up in progress (PreparingToLevel or Leveling)
        /// blocks another. Exact equality works because GiveResources caps resources at the next
        /// threshold.
        /// </summary>
        public bool canLevelUp
        {
            get
            {
                if (_settings == null || _level < 0)
                {
                    return false;
                }

                if (_specialState != TankSpecialState.None)
                {
                    return false;
                }

                if (_level == _settings.levelProgression.template.levelCosts.Length - 1)
                {
                    return false;
                }

                if (destroyed)
                {
                    return false;
                }

                return _resources == _settings.levelProgression.template.levelCosts[_level + 1];
            }
        }

        public Sprite abilityIcon
        {
            get
            {
                if (_abilityManager.abilityPrefab == null)
                {
                    return null;
                }

                return _abilityManager.abilityPrefab.icon;
            }
        }

        public float normalizedAbilityResources => _abilityManager.normalizedResources;
        public float normalizedAbilityTimeRemaining => _abilityManager.normalizeTimeRemaining;
        public bool usingAbility => _abilityManager.ability != null;
        public bool canUseAbility => _abilityManager.canUse;

        /// <summary>
        /// Adds the global allTanksInvincible switch to the base rule.
        /// </summary>
        public override bool invincible => base.invincible || allTanksInvincible;
        /// <summary>
        /// In tutorial mode the shield cap equals max health rather than the base value.
        /// </summary>
        public override int maxShield
        {
            get
            {
                if (_tutorial)
                {
                    return stats.maxHealth;
                }

                return base.maxShield;
            }
        }

        /// <summary>
        /// Handlers are bound to this object's network id once here and reused across activations.
        /// The position corrector interval is 90% of transformCorrectionInterval, which is 0.09 for
        /// the default 0.1.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _updateInputMessageHandler = new NetworkWorldIdMessageHandlerDelayed<UpdateInputMessage>(id, OnInputMessageReceived);
            _useAbilityRequestMessageHandler = new NetworkWorldIdMessageHandlerDelayed<EmptyRequest>(id, OnUseAbilityRequestMessageReceived);
            _levelUpRequestMessageHandler = new NetworkWorldIdMessageHandlerDelayed<EmptyRequest>(id, OnLevelUpRequestMessageReceived);
            _addResourcesMessageHandler = new NetworkWorldIdMessageHandlerDelayed<AddResourcesMessage>(id, OnAddResourcesMessageReceived);
            _levelUpMessageHandler = new NetworkWorldIdMessageHandlerDelayed<LevelUpMessage>(id, OnLevelUpMessageReceived);
            _updateRemoteStateMessageHandler = new NetworkWorldIdMessageHandlerDelayed<UpdateRemoteStateMessage>(id, OnUpdateRemoteStateMessageReceived);
            _changePlayerMessageHandler = new NetworkWorldIdMessageHandlerDelayed<ChangePlayerMessage>(id, OnChangePlayerMessageReceived);

            _inputs = new CachedInputStack(32);

            _movementCollision = GetComponent<TankMovementCollision>();

            _player = TankPlayer.TankPlayerReference.nullReference;

            _abilityManager = new TankAbilityManager(this);

            _positionCorrector = new PositionCorrector(transformCorrectionInterval - (transformCorrectionInterval * 0.1f));

            _resources = 0;
            _level = 0;
        }

        /// <summary>
        /// Clears leftover input and prediction state from a previous use of this pooled object.
        /// Only clients register in the dictionary and raise onPlayerTankAdded here; the server
        /// does both in Spawn.
        /// </summary>
        public override void OnActivate()
        {
            _moveInput = Vector2.zero;
            _aimInput = Vector2.zero;
            _firingInput = false;
            _inputs.Clear();

            _abilityManager.OnTankActivated();

            _positionCorrector.ClearCorrectionAmount();
            _movementCollision.Clear();

            levelUpIndicator.visible = false;

            if (levelUpParticle != null)
            {
                levelUpParticle.Stop();
            }

            if (!SingletonMonoBehaviour<NetworkTransportManager>.instance.isServer)
            {
                // On a duplicate id the existing entry is kept and only diagnostics are logged;
                // the event below still fires.
                if(_idSortedTanks.ContainsKey(id.index))
                {
                    Debug.Log("TANK ALREADY EXISTS FOR ID");
                    Debug.Log(id.index);
                    Debug.Log(_idSortedTanks[id.index]);
                    Debug.Log(_idSortedTanks[id.index] == this);
                }
                else
                {
                    _idSortedTanks.Add(id.index, this);
                }

                if (onPlayerTankAdded != null)
                {
                    onPlayerTankAdded(this);
                }
            }

            base.OnActivate();
        }

        /// <summary>
        /// Listeners are told before the base deactivation and the state reset, so they still see
        /// the tank's player and level.
        /// </summary>
        public override void OnDeactivate()
        {
            if (onPlayerTankRemoved != null)
            {
                onPlayerTankRemoved(this);
            }
            
            base.OnDeactivate();

            _abilityManager.OnTankDeactivated();

            _resources = 0;
            _level = 0;
            _player = TankPlayer.TankPlayerReference.nullReference;

            // After removal, every handle with this index resolves to null.
            _idSortedTanks.Remove(id.index);
        }

        /// <summary>
        /// Returns false when either side lacks a player or a team, so an abandoned tank has no
        /// teammates, not even its own former player.
        /// </summary>
        public override bool IsTeammate(TankPlayer.TankPlayerReference player)
        {
            if (player.isNullReference || _player.isNullReference)
            {
                return false;
            }

            if (player.team.isNullReference || _player.team.isNullReference)
            {
                return false;
            }

            return _player.team == player.team;
        }

        public override bool IsTeammate(TankPlayer player)
        {
            if (player == null || _player.isNullReference)
            {
                return false;
            }

            if (player.team.isNullReference || _player.team.isNullReference)
            {
                return false;
            }

            return _player.team == player.team;
        }

        /// <summary>
        /// Ownership compares player handles by index, and a null player on either side never
        /// counts as the owner.
        /// </summary>
        public override bool IsOwner(TankPlayer.TankPlayerReference player)
        {
            if (player.isNullReference || _player.isNullReference)
            {
                return false;
            }

            return _player == player;
        }

        public override bool IsOwner(TankPlayer player)
        {
            if (player == null || _player.isNullReference)
            {
                return false;
            }

            return _player == player;
        }

        /// <summary>
        /// A buff's health and shield are granted once, when the buff is added, and attributed to
        /// this tank's own player.
        /// </summary>
        public override void OnBuffAdded(TankBuff buff)
        {
            if (buff.health > 0)
            {
                GiveHealth(_player, buff.health, false);
            }

            if (buff.shield > 0)
            {
                GiveOvershield(_player, buff.shield);
            }
        }

        /// <summary>
        /// While leveling, the indicator and particle go to layer 5 only for the controller that
        /// owns this tank; every other viewer, and every other state, uses layer 0.
        /// </summary>
        public override void OnPlayerControllerBeginRender(TankPlayerController controller)
        {
            base.OnPlayerControllerBeginRender(controller);

            if (levelUpIndicator.gameObject.activeSelf)
            {
                int changeLayer = _specialState == TankSpecialState.Leveling && IsOwner(controller.player) ? 
                    5 : 0;

                levelUpIndicator.gameObject.layer = changeLayer;
                if (levelUpParticle != null)
                {
                    levelUpParticle.gameObject.layer = changeLayer;
                }
            }
        }

        /// <summary>
        /// Authority-side spawn. _settings must be set before ConfigureForCurrentLevel, which
        /// otherwise logs and returns. Dictionary.Add throws if the id is already registered. The
        /// objective indicator is created as a server network object and released on destruction or
        /// player removal.
        /// </summary>
        public void Spawn(TankPlayer.TankPlayerReference player, int upgradeLevel, bool tutorial)
        {
            _player = player;
            _upgradeLevel = upgradeLevel;

            _settings = player.tankSettings;
            _abilityManager.abilityPrefab = _settings.GetAbility(upgradeLevel);

            _buffManager.UpdateIgnoredBuffs(_settings, upgradeLevel);

            _tutorial = tutorial;
            ConfigureForCurrentLevel();
            Spawn();

            _lastCorrectedPosition = transform.position;
            _nextTransformCorrectionTime = Time.time + transformCorrectionInterval;

            _idSortedTanks.Add(id.index, this);

            _indicator = NetworkWorldRecycleableMonoBehaviour.CreateNetworkObjectServer(objectiveIndicatorPrefab) as TankObjectiveIndicator;
            _indicator.Create(this);

            _inputs.Clear();

            if (onPlayerTankAdded != null)
            {
                onPlayerTankAdded(this);
            }
        }

        /// <summary>
        /// Normalizes the running sum, so opposing and combined calls keep a unit direction: (1,0)
        /// then (0,1) gives about (0.707, 0.707).
        /// </summary>
        public void AddMoveInput(Vector2 moveInput)
        {
            _moveInput = (_moveInput + moveInput).normalized;
        }

        /// <summary>
        /// Aim accumulates unnormalized and is only normalized when consumed.
        /// </summary>
        public void AddAimInput(Vector2 aimInput)
        {
            _aimInput += aimInput;
        }

        public void SetFiringInput(bool firingInput)
        {
            _firingInput = firingInput;
        }

        /// <summary>
        /// Clamps to length 1 and resets the input, so each frame starts from zero.
        /// </summary>
        public Vector2 ConsumeMoveInput()
        {
            Vector2 moveInput = _moveInput.ClampMagnitude(1.0f);

            _moveInput = Vector2.zero;

            return moveInput;
        }

        public Vector2 ConsumeAimInput()
        {
            Vector2 aimInput = _aimInput.normalized;

            _aimInput = Vector2.zero;

            return aimInput;
        }

        /// <summary>
        /// Runs on the owner for prediction and on the authority for the real effect. An owner
        /// without authority also sends a request, which makes the authority call this method again
        /// with its own checks.
        /// </summary>
        public void UseAbility()
        {
            if (!localOwner && !localAuthority)
            {
                return;
            }

            if (_player.isNull || !_abilityManager.canUse || invincible)
            {
                return;
            }

            _abilityManager.UseAbility();

            if (localOwner && !localAuthority)
            {
                _useAbilityRequestMessageHandler.QueueMessage();
            }
        }

        /// <summary>
        /// Sets PreparingToLevel at once so canLevelUp rejects repeat calls. The level itself only
        /// increments in DoLevelUp: on clients when the LevelUpMessage arrives, and on the
        /// authority after levelUpDelay.
        /// </summary>
        public void LevelUp()
        {
            if(_player.isNull)
            {
                return;
            }

            if (!canLevelUp)
            {
                return;
            }

            _specialState = TankSpecialState.PreparingToLevel;

            if (!localAuthority)
            {
                if (localOwner)
                {
                    _levelUpRequestMessageHandler.QueueMessage();
                }

                return;
            }

            _levelUpMessageHandler.QueueMessage();
            StartCoroutine(DelayedLevelUp());
        }

        /// <summary>
        /// Only the authority changes resources. Ability charge gets the full scaled amount even
        /// when the level share is capped: with 70 needed, 100 gathered and multipliers of 1, the
        /// ability gets 100 and resources rise by 70.
        /// </summary>
        public void GiveResources(int resources)
        {
            if (destroyed)
            {
                return;
            }

            if (localAuthority && resources > 0)
            {
                _abilityManager.OnGatherResources((int)(resources * stats.abilityChargeMultiplier));

                int needed = resourcesNeededForNextLevel;
                if (needed > 0)
                {
                    this._resources += Mathf.Min((int)(resources * stats.levelChargeMultiplier), needed);
                    // Sends the new total rather than the delta, truncated to a ushort, so clients
                    // simply overwrite their value.
                    _addResourcesMessageHandler.QueueMessage().resources = (ushort)_resources;
                }

                if (onCollectResources != null)
                {
                    onCollectResources();
                }
            }
        }

        public void CollectHealthPickup(int healthAmount)
        {
            GiveHealth(_player, (int)(healthAmount * stats.healthPickupMultiplier));
        }

        /// <summary>
        /// Kills the tank with an overwhelming hit credited to its own player, on the authority
        /// only.
        /// </summary>
        public void SelfDestruct()
        {
            if (!localAuthority)
            {
                return;
            }

            Damage(_player, 1000000, true);
        }

        /// <summary>
        /// Authority-only jump to an arbitrary level with a full health refill. It queues no
        /// message and plays no level-up sequence.
        /// </summary>
        public void ForceLevelUp(int level)
        {
            if (localAuthority)
            {
                this._level = level;
                ConfigureForCurrentLevel();

                health = stats.maxHealth;
            }
        }

        /// <summary>
        /// The field order and bit widths must mirror DeserializeNetworkState exactly. Upgrade and
        /// level widths come from the settings' array lengths, which is why the settings are
        /// written first.
        /// </summary>
        protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
        {
            TankPlayer.SerializeTankPlayerReference(writer, _player);
            Settings.Tank.WriteTankSettings(writer, _settings);

            writer.Write(_upgradeLevel, _settings.upgradeProgression.upgrades.Length.GetBitsForValue(), false);
            writer.Write(_tutorial);

            writer.Write((ushort)_resources);

            // A connection receiving state during PreparingToLevel gets the level the pending
            // level-up will reach.
            if (_specialState == TankSpecialState.PreparingToLevel)
            {
                writer.Write(_level + 1, _settings.levelProgression.levels.Length.GetBitsForValue(), false);
            }
            else
            {
                writer.Write(_level, _settings.levelProgression.levels.Length.GetBitsForValue(), false);
            }

            _abilityManager.SerializeNetworkState(writer);

            base.SerializeNetworkState(writer, connection);
        }

        /// <summary>
        /// Settings are read before any field whose bit width depends on them. The predicted remote
        /// baseline is reset to the freshly applied transform with zero velocity.
        /// </summary>
        protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
        {
            _player = TankPlayer.DeserializeTankPlayerReference(reader);
            _settings = Settings.Tank.ReadTankSettings(reader);

            _upgradeLevel = reader.ReadInt(_settings.upgradeProgression.upgrades.Length.GetBitsForValue(), false);
            _tutorial = reader.ReadBool();

            _abilityManager.abilityPrefab = _settings.GetAbility(_upgradeLevel);

            _buffManager.UpdateIgnoredBuffs(_settings, _upgradeLevel);

            _resources = reader.ReadUShort();
            _level = reader.ReadInt(_settings.levelProgression.levels.Length.GetBitsForValue(), false);

            _abilityManager.DeserializeNetworkState(reader, _player);

            base.DeserializeNetworkState(reader, messageDelay);

            // Avatar and stats are rebuilt only after the base state is read, because the level
            // and settings they depend on are now known.
            ConfigureForCurrentLevel();

            // The base state found neither the avatar nor the stats, so the invisibility and the
            // overshield bubble it read are applied now that both exist.
            avatar.invisible = invisible;
            ShowReceivedOvershield();

            _remotePosition = transform.position;
            _remoteRotation = transform.rotation;
            _remoteVelocity = Vector2.zero;
        }

        /// <summary>
        /// Only the owning side samples and sends input; collision data from the previous frame is
        /// cleared before the base update moves the tank.
        /// </summary>
        protected override void UpdateTank()
        {
            if (localOwner)
            {
                UpdateInput();
            }

            _movementCollision.Clear();
            base.UpdateTank();
        }

        /// <summary>
        /// Packs one frame of input. An authoritative owner applies it directly. Otherwise it is
        /// buffered and sent, the tank is rewound to the last acknowledged state, and every
        /// buffered input is replayed in order.
        /// </summary>
        protected void UpdateInput()
        {
            CompressedInput input = new CompressedInput(
                ConsumeMoveInput(), 
                ConsumeAimInput(), 
                _movementCollision.floorMovementThisFrame,
                _firingInput, 
                Time.deltaTime);

            if (!localAuthority)
            {
                // When 32 inputs are still unacknowledged, this frame's consumed input is
                // discarded and the tank is neither rewound nor moved.
                if (!_inputs.full)
                {
                    _inputs.Add(input);
                    _updateInputMessageHandler.QueueMessage().input = input;

                    transform.position = _remotePosition;
                    transform.rotation = _remoteRotation;
                    avatar.movement.velocity = _remoteVelocity;

                    weaponCollection.ResetToRemoteState();

                    for (int i = 0; i < _inputs.inputs; i++)
                    {
                        // Every input but the newest is flagged as a replay when passed to the
                        // weapon collection.
                        ProcessTankInput(_inputs[i], i < _inputs.inputs - 1);
                    }
                }
            }
            else
            {
                ProcessTankInput(input, false);
            }
        }

        /// <summary>
        /// Input is ignored while Leveling or Spawning, but PreparingToLevel still moves. Floor
        /// movement from the input is added to the avatar's own movement before collision.
        /// </summary>
        protected void ProcessTankInput(CompressedInput input, bool replay)
        {
            if (avatar == null)
            {
                return;
            }

            if (_specialState == TankSpecialState.Leveling || _specialState == TankSpecialState.Spawning)
            {
                return;
            }

            Vector2 movement = avatar.movement.UpdateMovement(input.GetMoveInput(), input.GetDeltaTimeMS()) + input.GetFloorMovement();

            _movementCollision.Move(movement);

            weaponCollection.UpdateInput(input.GetAimInput(), input.GetFiringInput(), (ushort)input.GetDeltaTimeMS(), replay);
        }

        protected override void OnDamagedServer(TankPlayer.TankPlayerReference player)
        {
            if (onTankDamagedServer != null)
            {
                onTankDamagedServer(this, player);
            }
        }

        /// <summary>
        /// Raises the server event and releases the objective indicator network object.
        /// </summary>
        protected override void OnDestroyedServer(TankPlayer.TankPlayerReference player)
        {
            if (onTankDestroyedServer != null)
            {
                onTankDestroyedServer(this, player);
            }

            if (_indicator != null)
            {
                NetworkWorldRecycleableMonoBehaviour.DestroyNetworkObjectServer(_indicator);
                _indicator = null;
            }
        }

        protected override TankPlayer.TankPlayerReference GetSpawnBallPlayer()
        {
            return _player;
        }

        /// <summary>
        /// Server reaction to the owning player leaving: the tank becomes abandoned, clients
        /// receive the null player handle, and DelayedSelfDestruct runs after selfDestructDelay.
        /// </summary>
        protected void OnPlayerRemoved()
        {
            _player = TankPlayer.TankPlayerReference.nullReference;
            _inputs.Clear();

            if (_indicator != null)
            {
                NetworkWorldRecycleableMonoBehaviour.DestroyNetworkObjectServer(_indicator);
                _indicator = null;
            }

            _changePlayerMessageHandler.QueueMessage().player = _player;
            StartCoroutine(DelayedSelfDestruct());
        }

        /// <summary>
        /// Applies stats, avatar, scale and weapons for the current level and upgrade. The avatar
        /// is replaced only when the prefab changes between weapon collections. Scale uses level /
        /// (levels - 1): with 5 levels, level 2 lerps avatarScale at 0.5.
        /// </summary>
        protected void ConfigureForCurrentLevel()
        {
            if (_settings == null)
            {
                UnityEngine.Debug.LogWarning("NO SETTINGS FOR TANK");
                return;
            }

            // Captured before SetStats so the old avatar prefab can be compared with the new
            // collection's.
            Settings.WeaponCollection currentCollection = weaponCollection.settings;
            
            _settings.SetStats(defaultStats, _level, _upgradeLevel);

            Settings.WeaponCollection setCollection = _settings.GetWeaponCollection(_level, _upgradeLevel);

            if (avatar == null || currentCollection == null || currentCollection.avatarPrefab != setCollection.avatarPrefab)
            {
                if (avatar != null)
                {
                    avatar.recycler.DeactivateObject(avatar);
                }
                avatar = Avatar.Tank.GetAvatar(setCollection.avatarPrefab);
                avatar.Initialize(this, _settings.tankSkin);
            }

            float avatarScale = this.avatarScale.Lerp(_level / (float)(_settings.levelProgression.levels.Length - 1));
            // Both colliders follow the avatar's radius times the level scale.
            localCollider.radius = avatar.colliderRadius * avatarScale;

            remoteCollider.radius = avatar.colliderRadius * avatarScale;

            avatar.transform.localScale = new Vector3(avatarScale, avatarScale, avatarScale);
            
            weaponCollection.Configure(setCollection, avatar, _player);

            _buffManager.RefreshStats();
            // Restamps _healthTime after reconfiguring, as DoLevelUp also does after its refill.
            _healthTime = Time.time;
        }

        /// <summary>
        /// Authority side of prediction. It substitutes its own floor movement, runs the input, and
        /// replies with the resulting state once per input; the owner pairs each reply with its
        /// oldest buffered input.
        /// </summary>
        protected void OnInputMessageReceived(UpdateInputMessage message, float timeSinceMessageReceived)
        {
            if(avatar == null)
            {
                return;
            }
            
            message.input.SetFloorMovement(_movementCollision.floorMovementThisFrame);

            ProcessTankInput(message.input, false);

            UpdateRemoteStateMessage remoteState = _updateRemoteStateMessageHandler.QueueMessage();
            remoteState.position = transform.position;
            remoteState.rotation = transform.rotation;
            remoteState.velocity = avatar.movement.velocity;
        }

        /// <summary>
        /// Stores the new baseline and drops the oldest buffered input, so later frames replay only
        /// inputs the authority has not yet applied.
        /// </summary>
        protected void OnUpdateRemoteStateMessageReceived(UpdateRemoteStateMessage message, float timeSinceMessageReceieved)
        {
            _remotePosition = message.position;
            _remoteRotation = message.rotation;
            _remoteVelocity = message.velocity;
            _inputs.AcknowledgeFirstInput();
        }

        /// <summary>
        /// Overwrites the local value with the authority's total.
        /// </summary>
        protected void OnAddResourcesMessageReceived(AddResourcesMessage message, float timeSinceMessageReceived)
        {
            _resources = message.resources;
        }

        /// <summary>
        /// Clients begin the level-up sequence as soon as the message is handled; only the
        /// authority waits levelUpDelay first.
        /// </summary>
        protected void OnLevelUpMessageReceived(LevelUpMessage message, float timeSinceMessageReceived)
        {
            StartCoroutine(DoLevelUp());
        }

        protected void OnChangePlayerMessageReceived(ChangePlayerMessage message, float timeSinceMessageReceived)
        {
            _player = message.player;
        }

        /// <summary>
        /// Request handlers rerun the public methods on the receiving side, so its own checks
        /// decide whether anything happens.
        /// </summary>
        protected void OnUseAbilityRequestMessageReceived(EmptyRequest message, float timeSinceMessageReceived)
        {
            UseAbility();
        }

        protected void OnLevelUpRequestMessageReceived(EmptyRequest message, float timeSinceMessageReceived)
        {
            LevelUp();
        }

        protected IEnumerator DelayedLevelUp()
        {
            yield return new WaitForSeconds(levelUpDelay);
            StartCoroutine(DoLevelUp());
        }

        /// <summary>
        /// Increments the level, reconfigures, refills health and then animates. The scale is
        /// restored to the old value so it can flash toward the new one, alternating every 0.2 s
        /// until levelUpDuration - 0.2 s after start. onLevelUpEnded follows, then 0.2 s later the
        /// final scale is set and the state returns to None.
        /// </summary>
        protected IEnumerator DoLevelUp()
        {
            if (onLevelUpStarted != null)
            {
                onLevelUpStarted();
            }

            levelUpIndicator.Show();

            if (levelUpParticle != null)
            {
                levelUpParticle.Play();
            }

            _specialState = TankSpecialState.Leveling;
            _level++;

            if (localAuthority && onTankLevelUpServer != null)
            {
                onTankLevelUpServer(this);
            }

            // ConfigureForCurrentLevel sets the new scale at once, so it is captured and the old
            // scale is put back for the animation.
            Vector3 previousScale = avatar.transform.localScale;
            ConfigureForCurrentLevel();
            Vector3 currentScale = avatar.transform.localScale;
            avatar.transform.localScale = previousScale;

            health = stats.maxHealth;
            _healthTime = Time.time;

            float endTime = Time.time + (levelUpDuration - 0.2f);

            yield return new WaitForSeconds(0.2f);

            float nextScaleTime = 0.0f;
            bool scaleToggle = false;

            while (Time.time < endTime)
            {
                if (Time.time > nextScaleTime)
                {
                    if (scaleToggle)
                    {
                        avatar.transform.localScale = previousScale;
                    }
                    else
                    {
                        // Blends from the old scale toward 1.1 times the new one as time runs out.
                        // With a 1 s duration, 0.6 s before endTime the result is 40% of the
                        // enlarged new scale and 60% of the old.
                        avatar.transform.localScale = Vector3.Lerp(currentScale * 1.1f, previousScale, (endTime - Time.time) / levelUpDuration);
                    }

                    scaleToggle = !scaleToggle;
                    nextScaleTime = Time.time + 0.2f;
                }

                yield return 0;
            }

            if (onLevelUpEnded != null)
            {
                onLevelUpEnded();
            }

            yield return new WaitForSeconds(0.2f);
            avatar.transform.localScale = currentScale;

            _specialState = TankSpecialState.None;

            if (levelUpParticle != null)
            {
                levelUpParticle.Stop();
            }

            levelUpIndicator.Hide();

            yield break;
        }

        /// <summary>
        /// Waits selfDestructDelay, then self-destructs; SelfDestruct does nothing on a side
        /// without authority.
        /// </summary>
        protected IEnumerator DelayedSelfDestruct()
        {
            yield return new WaitForSeconds(selfDestructDelay);
            SelfDestruct();
        }
    }
}
