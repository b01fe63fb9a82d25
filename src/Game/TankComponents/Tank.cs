/*
 * Gives every networked tank its shared core: health, shield and overshield pools, buffs, emoji
 * display, invisibility, the spawn capsule sequence and death. The side with local authority
 * applies damage and healing itself, then queues delayed update messages that other copies apply
 * in their handlers, where a message older than the last one applied is ignored. Each frame
 * UpdateTanks walks a static list of active tanks; the authority sends throttled transform
 * messages, and a separate remote collider trails recorded movement states by a playback delay.
 * Full state travels through SerializeNetworkState and DeserializeNetworkState, and removal data
 * tells each peer whether the tank died and whether that peer's player made the kill.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Game.TankComponents.Messages;
using Game.Emojis;
using UnityEngine;
using Utilities;
using Utilities.Networking;
using Utilities.Recycling;
using TankAvatar = Game.TankComponents.Avatar.Tank;

namespace Game.TankComponents
{
    public abstract class Tank : NetworkWorldDynamicMonoBehaviour, IDamageReceiver, ITankPlayerControllerCameraListener
    {
        /// <summary>
        /// Bit counts shared by the writer and the reader for the z rotation and health; both sides
        /// must use the same counts, or every field after them would be read misaligned.
        /// </summary>
        public const int moveRotationBits = 9;
        public const int healthBits = 10;

        /// <summary>
        /// Static hooks: the authority raises onTankAdded in Spawn and other copies raise it in
        /// OnActivate, while every copy raises onTankRemoved in OnDeactivate.
        /// </summary>
        public static Action<Tank> onTankAdded;
        public static Action<Tank> onTankRemoved;

        /// <summary>
        /// Nodes of every active tank, in activation order; the list exists only between
        /// OnNetworkWorldCreated and OnNetworkWorldDestroyed, so activating or updating a tank
        /// outside that window has no list to use.
        /// </summary>
        static LinkedList<Tank> _tanks;


        /// <summary>
        /// onDamaged is raised from PlayDamageEffect and onDestroyed from PlayDestroyEffect;
        /// onHealed is raised only on the authority, in GiveHealth.
        /// </summary>
        public Action onDamaged;
        public Action<Tank> onDestroyed;
        public Action onHealed;
        public Action onCollectResources;

        [Header("Basic Settings")]
        public ResourceDrop resourceDropPrefab;
        public TankDeathEffect deathEffectPrefab;
        public CircleCollider2D localCollider;
        public CircleCollider2D remoteCollider;

        [Header("Effects")]
        public Material damageMaterial;
        public Material healMaterial;
        public Material destroyedMaterial;
        public Material invisibleMaterial;
        public ParticleSystem healParticle;
        public ParticleSystem vampireParticle;
        public RecycleableMonoBehaviour aimingIndicator;
        public TankShield shieldEffect;
        /// <summary>
        /// Durations in seconds: the first two go to the avatar's flash effects, and emojiDuration
        /// is how long currentEmoji stays set before UpdateTank clears it.
        /// </summary>
        public float damageDuration;
        public float healDuration;
        public float emojiDuration;

        [Header("Spawning")]
        public TankSpawnCapsuleEffect capsuleEffect;
        /// <summary>
        /// The whole spawn sequence lasts spawnFallDuration + spawnOpenDelay + spawnOpenDuration
        /// seconds, and the capsule starts offset by -spawnHeight on z.
        /// </summary>
        public float spawnHeight;
        public float spawnFallDuration;
        public float spawnOpenDelay;
        public float spawnOpenDuration;

        [Header("Networking")]
        public float transformUpdateInterval = 0.1f;
        public float remoteBuffDelay = 0.1f;


        /// <summary>
        /// Each handler is bound to this object's id; health, shield and overshield have separate
        /// handlers, and the overshield one reuses the shield message type.
        /// </summary>
        protected NetworkWorldIdMessageHandlerDelayed<UpdateHealthMessage> _updateHealthMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<UpdateShieldMessage> _updateShieldMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<UpdateShieldMessage> _updateOvershieldMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<ChangeInvisibleMessage> _changeInvisibleMessageHandler;
        protected NetworkWorldIdMessageHandlerInterpolated<UpdateTransformMessage> _updateTransformMessageHandler;
        protected NetworkWorldIdMessageHandlerDelayed<UpdateEmojiMessage> _updateEmojiMessageHandler;


        /// <summary>
        /// Transform of the remote collider, which UpdateCollision moves along recorded states so
        /// it trails the visible transform.
        /// </summary>
        protected Transform _remoteColliderTransform;
        protected TankBuffManager _buffManager;
        protected int _deathEffectId;

        protected LinkedListNode<ITankPlayerControllerCameraListener> _cameraUpdateListenerNode;

        /// <summary>
        /// Created with 100 in Awake and searched by time in UpdateTank; the authority records a
        /// state only when it sends a transform, and the owner side records one every frame.
        /// </summary>
        protected StateRecorder<TankRecordedMovementState> _recordedMovementStates;
        /// <summary>
        /// Values from the last transform message sent, compared each frame to decide whether
        /// anything has moved.
        /// </summary>
        protected Vector3 _lastUpdatedPosition;
        protected float _lastUpdatedRotation;
        protected float _lastUpdatedAimRotation;
        protected float _nextTransformUpdateTime;
        protected bool _invisible;
        protected float _spawnTime;
        protected float _emojiCountdown;

        /// <summary>
        /// Creation time of the last health, shield and overshield message applied; a handler skips
        /// any message created before it.
        /// </summary>
        protected float _healthTime;
        protected float _shieldTime;
        protected float _overshieldTime;

        /// <summary>
        /// Compared with each connection in the removal data, so that each peer learns whether its
        /// own player made the kill.
        /// </summary>
        protected TankPlayer.TankPlayerReference _killer;
        /// <summary>
        /// On copies without authority this is set from removal data, and it picks the deactivate
        /// delay and whether OnDeactivate plays the destroy effect.
        /// </summary>
        protected DeathState _deathState;
        protected TankSpecialState _specialState;
        protected TankSpawnCapsuleEffect _capsuleEffect;

        /// <summary>
        /// Created once in Awake and added to or removed from _tanks on each activation, so list
        /// membership allocates no new node.
        /// </summary>
        protected LinkedListNode<Tank> _tankUpdateNode;


        /// <summary>
        /// Must run before any tank activates, because OnActivate adds to this list.
        /// </summary>
        public static void OnNetworkWorldCreated()
        {
            _tanks = new LinkedList<Tank>();
        }

        public static void OnNetworkWorldDestroyed()
        {
            _tanks = null;
        }

        /// <summary>
        /// Called once per frame by the world; each tank then ticks buffs and emojis and, on the
        /// authority or owner side, syncs transform and collider.
        /// </summary>
        public static void UpdateTanks()
        {
            for (var node = _tanks.First; node != null; node = node.Next)
            {
                if (!node.Value.gameObject.activeSelf)
                    Debug.Log("UPDATING INACTIVE TANK");
                node.Value.UpdateTank();
            }
        }

        #region Tank Events
        public abstract bool controlledByPlayer { get; }
        public abstract bool abandoned { get; }

        public abstract int droppedResources { get; }

        public abstract string displayName { get; }
        public abstract int stars { get; }
        public abstract Sprite icon { get; }
        public abstract Effect[] muzzleFlashEffects { get; }
        public abstract bool createMuzzleFlashPerProjectile { get; }

        public abstract bool IsTeammate(TankPlayer.TankPlayerReference player);
        public abstract bool IsTeammate(TankPlayer player);

        public abstract bool IsOwner(TankPlayer.TankPlayerReference player);
        public abstract bool IsOwner(TankPlayer player);

        public abstract void OnBuffAdded(TankBuff buff);
        #endregion

        public TankAvatar avatar { get; protected set; }

        public Stats defaultStats { get; protected set; }
        public Stats stats { get; protected set; }
        public WeaponCollection weaponCollection { get; protected set; }
        public int health { get; protected set; }
        public int shield { get; protected set; }
        public int overshield { get; protected set; }

        public EmojiSettings currentEmoji { get; protected set; }

        LinkedListNode<ITankPlayerControllerCameraListener> ITankPlayerControllerCameraListener.node { get { return _cameraUpdateListenerNode; } }

        /// <summary>
        /// A repeated value is ignored. The flag is stored even without an avatar, and only the
        /// authority queues a message, so a receiver that sets it from a message or from state
        /// sends nothing back.
        /// </summary>
        public bool invisible
        {
            get { return _invisible; }
            set
            {
                if (_invisible == value)
                    return;
                
                _invisible = value;

                if (avatar == null)
                    return;

                avatar.invisible = _invisible;
                if (localAuthority)
                    _changeInvisibleMessageHandler.QueueMessage().invisible = _invisible;
            }
        }

        /// <summary>
        /// Health is the single source of truth, so any path that sets health to 0 makes the tank
        /// count as destroyed.
        /// </summary>
        public bool destroyed
        {
            get { return health <= 0; }
        }

        public Vector2 localPosition
        {
            get { return transform.position; }
        }

        /// <summary>
        /// Position of the trailing collider, which differs from localPosition by the playback
        /// delay.
        /// </summary>
        public Vector2 remotePosition
        {
            get { return _remoteColliderTransform.position; }
        }

        public Vector2 velocity
        {
            get
            {
                if (avatar == null)
                    return Vector2.zero;
                return avatar.movement.velocity;
            }
        }

        public int activeBuffs
        {
            get { return _buffManager.activeBuffs; }
        }

        /// <summary>
        /// Any special state, including Spawning and both leveling states, blocks all damage in
        /// Damage.
        /// </summary>
        public virtual bool invincible
        {
            get { return _specialState != TankSpecialState.None; }
        }

        public virtual int maxShield
        {
            get { return stats.maxShield; }
        }


        /// <summary>
        /// Builds the per-object parts once; later activations reuse them, and OnActivate and
        /// OnDeactivate only reset or clear their contents.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            _buffManager = new TankBuffManager(this);

            _updateHealthMessageHandler = new NetworkWorldIdMessageHandlerDelayed<UpdateHealthMessage>(id, OnUpdateHealthMessageReceived);
            _updateShieldMessageHandler = new NetworkWorldIdMessageHandlerDelayed<UpdateShieldMessage>(id, OnUpdateShieldMessageReceived);
            _updateOvershieldMessageHandler = new NetworkWorldIdMessageHandlerDelayed<UpdateShieldMessage>(id, OnUpdateOvershieldMessageReceived);
            _changeInvisibleMessageHandler = new NetworkWorldIdMessageHandlerDelayed<ChangeInvisibleMessage>(id, OnChangeInvisibleMessageReceived);
            _updateTransformMessageHandler = new NetworkWorldIdMessageHandlerInterpolated<UpdateTransformMessage>(id, OnUpdateTransformMessageInterpolated);
            _updateEmojiMessageHandler = new NetworkWorldIdMessageHandlerDelayed<UpdateEmojiMessage>(id, OnUpdateEmojiMessageReceived);

            defaultStats = new Stats();
            stats = new Stats();
            _remoteColliderTransform = remoteCollider.GetComponent<Transform>();
            weaponCollection = new WeaponCollection(this, aimingIndicator);
            
            // Looked up once here; PlayDestroyEffect skips the death effect when this id is
            // negative.
            _deathEffectId = EffectsManager.instance.GetEffectId(deathEffectPrefab);
            _recordedMovementStates = new StateRecorder<TankRecordedMovementState>(100);

            _tankUpdateNode = new LinkedListNode<Tank>(this);
            _cameraUpdateListenerNode = new LinkedListNode<ITankPlayerControllerCameraListener>(this);
        }

        protected virtual void UpdateTank()
        {
            // Update buffs
            _buffManager.Update();

            // Update emojis
            if (_emojiCountdown > 0)
            {
                _emojiCountdown -= Time.deltaTime;

                if (_emojiCountdown <= 0)
                    currentEmoji = null;
            }


            // Copies that neither hold authority nor belong to the local owner only tick buffs and
            // emojis, and their collider is not moved here.
            if (!localAuthority && !localOwner)
                return;

            if (localAuthority)
            {
                // Check whether position, rotation or aim have changed since the last update
                Vector3 currentPosition = transform.position;
                bool stateUpdated = !currentPosition.Approximately(_lastUpdatedPosition) ||
                                    !Mathf.Approximately(_lastUpdatedRotation, transform.eulerAngles.z) ||
                                    !Mathf.Approximately(_lastUpdatedAimRotation, weaponCollection.aimRotation);

               
                // Send the transform on an interval, when the state has changed
                if ((Time.time > _nextTransformUpdateTime) & stateUpdated)
                {
                    var message = _updateTransformMessageHandler.QueueMessage();
                    message.position = currentPosition;
                    message.rotation = transform.rotation;
                    message.aimRotation = Quaternion.Euler(0, 0, weaponCollection.aimRotation);

                    _nextTransformUpdateTime = Time.time + transformUpdateInterval;
                    _lastUpdatedPosition = currentPosition;
                    _lastUpdatedRotation = transform.eulerAngles.z;
                    _lastUpdatedAimRotation = weaponCollection.aimRotation;
                    // Recording only on sends keeps the authority's recorded states equal to the
                    // samples remote peers receive.
                    RecordState();
                }


                // Update the collider from recorded states according to the playback delay
                float clientPlaybackDelay = NetworkWorld.instance.clientPlaybackDelay;

                // The authority's collider trails its own transform by the world's client playback
                // delay; until a first state is recorded there is no previous state and the
                // collider stays put.
                var states = _recordedMovementStates.FindStatesAtTime(Time.time - clientPlaybackDelay);
                if (states.previousState != null)
                    UpdateCollision(states.previousState, states.nextState, states.normalizedTime);
            }
            else
            {
                // On the owner side the delay adds the owner's ping, given in milliseconds.
                // Example: ping 80 and playback delay 0.1 give 0.08 + 0.1 = 0.18 seconds behind
                // the current time.
                RecordState();

                float smoothedPlaybackDelay = id.owner.ping * 0.001f + NetworkWorld.instance.clientPlaybackDelay;
                var states = _recordedMovementStates.FindStatesAtTime(Time.time - smoothedPlaybackDelay);
                if (states.previousState != null)
                    UpdateCollision(states.previousState, states.nextState, states.normalizedTime);
            }
        }


        /// <summary>
        /// Resets per-life state before this tank is used again. The authority raises onTankAdded
        /// from Spawn instead, so the hook fires once per life on each side.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();

            _killer = TankPlayer.TankPlayerReference.nullReference;
            _deathState = DeathState.Alive;
            _tanks.AddLast(_tankUpdateNode);
            _healthTime = 0;
            _shieldTime = 0;
            _remoteColliderTransform.localPosition = Vector3.zero;
            _remoteColliderTransform.localRotation = Quaternion.identity;
            currentEmoji = null;
            _emojiCountdown = 0;

            // Example: a tank received with _specialState Spawning and _spawnTime 0.4 runs DoSpawn
            // from 0.4 seconds, not from the start.
            if (!localAuthority && onTankAdded != null)
                onTankAdded(this);

            TankPlayerController.AddCameraListener(this);

            // Spawn in if we're receiving a tank that's still spawning in
            if (!localAuthority && _specialState == TankSpecialState.Spawning)
                StartCoroutine(DoSpawn());
        }

        /// <summary>
        /// Raises onTankRemoved first, while the tank's state is still intact, then clears weapons,
        /// recorded states, list membership, buffs and coroutines so a recycled tank starts empty.
        /// </summary>
        public override void OnDeactivate()
        {
            if (onTankRemoved != null)
                onTankRemoved(this);

            weaponCollection.Clear();
            _recordedMovementStates.Clear();
            _tanks.Remove(_tankUpdateNode);

            base.OnDeactivate();
            _buffManager.ClearBuffs();
            _invisible = false;
            StopAllCoroutines();

            // A capsule still falling or opening when the tank is removed is returned to its
            // recycler here, because DoSpawn's coroutine has just been stopped.
            if (_capsuleEffect != null)
                _capsuleEffect.recycler.DeactivateObject(_capsuleEffect);


            // Remote copies learn of death through _deathState from the removal data; the
            // authority already played the effect in Damage.
            if (!localAuthority && (destroyed || _deathState != DeathState.Alive))
                PlayDestroyEffect();

            // PlayDestroyEffect sets avatar to null after exploding it, so only a tank that did
            // not die has its avatar returned to the recycler here.
            if (avatar != null)
            {
                avatar.recycler.DeactivateObject(avatar);
                avatar = null;
            }


            TankPlayerController.RemoveCameraListener(this);
        }

        /// <summary>
        /// Damage soaks through the overshield, then the shield, then health. Example: overshield
        /// 5, shield 10, health 50 and amount 20 leave 0, 0 and 45, with all three messages queued
        /// and the damage effect played twice. The predicted flag travels in each message so that
        /// receivers can skip effects that were already played.
        /// </summary>
        public virtual void Damage(TankPlayer.TankPlayerReference player, int amount, bool predicted = true)
        {
            // A destroyed or invincible tank, or a zero or negative amount, changes nothing, sends
            // nothing and plays no effect.
            if (destroyed || invincible || amount <= 0)
                return;


            if (localAuthority)
            {
                bool overshieldChanged;
                // A layer counts as changed whenever it held anything, even when the hit is
                // smaller than it.
                if (overshield > 0)
                {
                    int overshieldDamage = Mathf.Min(amount, overshield);
                    overshield -= overshieldDamage;
                    amount -= overshieldDamage;
                    overshieldChanged = true;
                }
                else
                {
                    overshieldChanged = false;
                }


                bool shieldChanged;
                if (shield > 0)
                {
                    int shieldDamage = Mathf.Min(amount, shield);
                    shield -= shieldDamage;
                    amount -= shieldDamage;
                    shieldChanged = true;
                }
                else
                {
                    shieldChanged = false;
                }


                bool healthChanged;
                if (amount > 0)
                {
                    health = Mathf.Max(health - amount, 0);
                    healthChanged = true;
                }
                else
                {
                    healthChanged = false;
                }


                if (healthChanged)
                {
                    var healthMessage = _updateHealthMessageHandler.QueueMessage();
                    healthMessage.player = player;
                    healthMessage.predicted = predicted;
                    healthMessage.health = health;
                    PlayDamageEffect();
                }

                if (shieldChanged)
                {
                    var shieldMessage = _updateShieldMessageHandler.QueueMessage();
                    shieldMessage.player = player;
                    shieldMessage.predicted = predicted;
                    shieldMessage.shield = (byte)shield;
                    PlayDamageEffect();
                }


                if (overshieldChanged)
                {
                    var overshieldMessage = _updateOvershieldMessageHandler.QueueMessage();
                    overshieldMessage.player = player;
                    overshieldMessage.predicted = predicted;
                    overshieldMessage.shield = (byte)overshield;
                    // The bubble shows the remaining overshield as a fraction of maxOvershield;
                    // when that reaches zero the bubble is destroyed.
                    shieldEffect.normalizedHealth = (float)overshield / (float)stats.maxOvershield;
                    shieldEffect.Damage();

                    if (overshield <= 0)
                        shieldEffect.Destroy();
                }


                // OnDamagedServer runs after every damage the authority applies, before the death
                // check.
                OnDamagedServer(player);

                // On death, resources drop first, then OnDestroyedServer runs, then the object is
                // destroyed on the network, and the effect plays last.
                if (destroyed)
                {
                    // Drop resources
                    if (droppedResources > 0)
                    {
                        var resourceDrop = CreateNetworkObjectServer(resourceDropPrefab, null, transform.position) as ResourceDrop;
                        resourceDrop.Drop(droppedResources);
                    }

                    OnDestroyedServer(player);

                    DestroyNetworkObjectServer(this);
                    PlayDestroyEffect();
                }

            }
            else
            {
                // Without authority, only hit feedback plays at once, on the bubble while
                // overshield remains; the values change later, when the authority's messages
                // arrive.
                if (overshield <= 0)
                    PlayDamageEffect();
                else
                    shieldEffect.Damage();
            }
        }

        /// <summary>
        /// Only the authority changes health, which is capped at maxHealth. Example: health 95,
        /// maxHealth 100 and amount 20 give 100 with one message; at 100 nothing is sent and no
        /// effect plays. The message is marked unpredicted, so receivers play the heal effect.
        /// </summary>
        public void GiveHealth(TankPlayer.TankPlayerReference player, int healthAmount, bool vampire = false)
        {
            if (destroyed)
                return;

            if (localAuthority)
            {
                int startingHealth = health;
                health = Mathf.Min(health + healthAmount, stats.maxHealth);
                if (startingHealth != health)
                {
                    var healthMessage = _updateHealthMessageHandler.QueueMessage();
                    healthMessage.player = player;
                    healthMessage.predicted = false;
                    healthMessage.health = health;

                    if (onHealed != null)
                        onHealed();
                    PlayHealEffect(vampire);
                }
            }
        }

        /// <summary>
        /// Works like GiveHealth with a cap of stats.maxShield, but plays no effect and raises no
        /// event.
        /// </summary>
        public void GiveShield(TankPlayer.TankPlayerReference player, int shieldAmount)
        {
            if (destroyed)
                return;

            if (localAuthority)
            {
                int startingShield = shield;
                shield = Mathf.Min(shield + shieldAmount, stats.maxShield);
                if (startingShield != shield)
                {
                    var shieldMessage = _updateShieldMessageHandler.QueueMessage();
                    shieldMessage.player = player;
                    shieldMessage.predicted = false;
                    shieldMessage.shield = (byte)shield;
                }
            }
        }

        /// <summary>
        /// The sum is not capped here; OnStatsRefreshed applies the maxOvershield cap. The bubble
        /// is shown only when the overshield rises from zero, and receivers show it from
        /// OnUpdateOvershieldMessageReceived.
        /// </summary>
        public void GiveOvershield(TankPlayer.TankPlayerReference player, int shieldAmount)
        {
            if (destroyed)
                return;

            if (localAuthority)
            {
                int startingOverShield = overshield;
                overshield += shieldAmount;
                if (startingOverShield != overshield)
                {
                    var overshieldMessage = _updateOvershieldMessageHandler.QueueMessage();
                    overshieldMessage.player = player;
                    overshieldMessage.predicted = false;
                    overshieldMessage.shield = (byte)overshield;

                    if (startingOverShield <= 0)
                    {
                        shieldEffect.normalizedHealth = (float)overshield / (float)stats.maxOvershield;
                        shieldEffect.Show();
                    }
                }
            }
        }

        public TankBuffManager.ActiveTankBuff AddBuff(TankBuff buff)
        {
            return _buffManager.AddBuff(buff);
        }

        public void RemoveBuff(TankBuffManager.ActiveTankBuff activeBuff)
        {
            _buffManager.RemoveBuff(activeBuff);
        }

        /// <summary>
        /// Clamps only downward and never refills. Example: if maxHealth drops from 120 to 100
        /// while health is 110, health becomes 100; health 90 stays 90.
        /// </summary>
        public void OnStatsRefreshed()
        {
            // Clamp health and shields if necessary
            health = Mathf.Min(health, stats.maxHealth);
            shield = Mathf.Min(shield, maxShield);
            overshield = Mathf.Min(overshield, stats.maxOvershield);

            // A bubble left visible with no overshield behind it is hidden here.
            if (overshield <= 0 && shieldEffect.visible)
                shieldEffect.Hide();
        }

        public TankBuffManager.ActiveTankBuff GetActiveBuff(int index)
        {
            return _buffManager.GetActiveBuff(index);
        }

        /// <summary>
        /// Called for each player camera before it renders, so the same tank can look different to
        /// each local controller.
        /// </summary>
        public virtual void OnPlayerControllerBeginRender(TankPlayerController controller)
        {
            // The leveling flag is set only when this tank is Leveling and belongs to that
            // controller's player.
            var levelingTeammate = _specialState == TankSpecialState.Leveling && IsOwner(controller.player);
            if (avatar != null)
                avatar.OnTeamCameraBeginRender(IsTeammate(controller.player), levelingTeammate);
        }

        /// <summary>
        /// Only the authority sets the emoji and broadcasts it; other copies get it through
        /// OnUpdateEmojiMessageReceived, which restarts the same countdown.
        /// </summary>
        public void UseEmoji(EmojiSettings emoji)
        {
            if (localAuthority)
            {
                currentEmoji = emoji;
                _updateEmojiMessageHandler.QueueMessage().emoji = emoji;
                _emojiCountdown = emojiDuration;
            }
        }



        /// <summary>
        /// The order of writes must match DeserializeNetworkState exactly. Shield and overshield
        /// are sent as single bytes.
        /// </summary>
        protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
        {
            WritePosition(writer, connection, transform.position);
            writer.WriteRotation(transform.eulerAngles.z, moveRotationBits);
            writer.Write(health, healthBits);
            writer.Write((byte)shield);
            writer.Write((byte)overshield);
            _buffManager.SerializeNetworkState(writer);
            weaponCollection.SerializeNetworkState(writer);
            if (_specialState == TankSpecialState.Spawning)
            {
                writer.Write(true);
                float maxSpawnDuration = spawnFallDuration + spawnOpenDelay + spawnOpenDuration;
                // Spawn time is quantized in sixtieths of a second over the full sequence.
                // Example: a total of 2.5 seconds gives 150 steps, and the bit count for 150 is
                // used on both sides.
                writer.Write(_spawnTime, maxSpawnDuration, BitUtilities.GetBitsForValue(Mathf.RoundToInt(maxSpawnDuration * 60f)));
            }
            else
                writer.Write(false);

            writer.Write(invisible);
        }

        /// <summary>
        /// Reads fields in the order SerializeNetworkState wrote them, then refreshes the
        /// overshield bubble from the received values.
        /// </summary>
        protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
        {
            transform.position = ReadPosition(reader);
            transform.rotation = Quaternion.Euler(0, 0, reader.ReadRotation(moveRotationBits));
            health = reader.ReadInt(healthBits);
            shield = reader.ReadByte();
            overshield = reader.ReadByte();
            _buffManager.DeserializeNetworkState(reader);
            weaponCollection.DeserializeNetworkState(reader);

            // Deserialize spawning state
            bool spawning = reader.ReadBool();
            if (spawning)
            {
                _specialState = TankSpecialState.Spawning;
                float maxSpawnDuration = spawnFallDuration + spawnOpenDelay + spawnOpenDuration;
                // Adding messageDelay moves the received spawn progress forward by the time the
                // message spent in transit, so the animation catches up with the authority.
                _spawnTime = reader.ReadFloat(maxSpawnDuration, BitUtilities.GetBitsForValue(Mathf.RoundToInt(maxSpawnDuration * 60f))) + messageDelay;
            }
            else
                _specialState = TankSpecialState.None;

            // Assigned through the property so an existing avatar's look updates; localAuthority is
            // false on the receiving side, so no message is sent back. A player tank builds its
            // avatar and stats after this, and applies the flag and the bubble below again then.
            invisible = reader.ReadBool();

            ShowReceivedOvershield();
        }

        /// <summary>
        /// The bubble is visible only when both the overshield and its maximum are positive, and
        /// the fraction is left unchanged when the maximum is zero.
        /// </summary>
        protected void ShowReceivedOvershield()
        {
            shieldEffect.visible = overshield > 0 && stats.maxOvershield > 0;
            if (stats.maxOvershield > 0)
                shieldEffect.normalizedHealth = (float)overshield / stats.maxOvershield;
        }

        /// <summary>
        /// Removal data is written per connection, so each peer gets its own answer to whether its
        /// player made the kill.
        /// </summary>
        protected override void SerializeNetworkRemovalData(BitWriter writer, NetworkTransportConnection connection)
        {
            base.SerializeNetworkRemovalData(writer, connection);

            writer.Write(destroyed);
            if (destroyed)
                writer.Write(_killer.owner == connection);
        }

        /// <summary>
        /// Maps the two flags to a death state: not destroyed, destroyed by this peer's owner, or
        /// destroyed by another owner.
        /// </summary>
        protected override void DeserializeNetworkRemovalData(BitReader reader, float messageDelay)
        {
            base.DeserializeNetworkRemovalData(reader, messageDelay);

            bool destroyed = reader.ReadBool();
            if (destroyed)
            {
                if (reader.ReadBool())
                    _deathState = DeathState.DestroyedByLocalOwner;
                else
                    _deathState = DeathState.DestroyedByRemoteOwner;
            }
            else
                _deathState = DeathState.Alive;
        }

        /// <summary>
        /// A destroyed tank deactivates at once, so OnDeactivate plays its destroy effect without
        /// waiting; other removals use the base delay.
        /// </summary>
        protected override float GetDeactivateDelay()
        {
            if (_deathState == DeathState.Alive)
                return base.GetDeactivateDelay();
            else
                return 0;
        }

        /// <summary>
        /// Authority-side start of a life: it sets the last sent values to the current transform so
        /// that no transform message goes out before one interval has passed, refills health and
        /// shield, and runs DoSpawn from time 0.
        /// </summary>
        protected void Spawn()
        {
            _specialState = TankSpecialState.Spawning;
            _spawnTime = 0;
            _lastUpdatedPosition = transform.position;
            _lastUpdatedRotation = transform.eulerAngles.z;
            _lastUpdatedAimRotation = weaponCollection.aimRotation;
            _nextTransformUpdateTime = Time.time + transformUpdateInterval;
            ResetHealthAndShields();
            weaponCollection.OnTankSpawned();

            if (onTankAdded != null)
                onTankAdded(this);

            StartCoroutine(DoSpawn());
        }

        /// <summary>
        /// Messages created before the last applied one are ignored, and nearly equal times still
        /// apply. Example: with _healthTime 3.2, a message from 3.1 is dropped and one from 3.2 is
        /// applied.
        /// </summary>
        protected void OnUpdateHealthMessageReceived(UpdateHealthMessage message, float timeSinceMessageReceived)
        {
            if (_healthTime > message.creationTime && !Mathf.Approximately(message.creationTime, _healthTime))
                return;

            // A rise plays the heal effect only when the message is unpredicted; a drop skips the
            // damage effect when the local owner's prediction already played it in Damage.
            if (message.health > health)
            {
                if (!message.predicted)
                    PlayHealEffect(false);
            }
            else if (!message.playerIsLocalOwner || !message.predicted)
                PlayDamageEffect();

            health = message.health;
            _healthTime = message.creationTime;
        }

        protected void OnUpdateShieldMessageReceived(UpdateShieldMessage message, float timeSinceMessageReceived)
        {
            if (_shieldTime > message.creationTime && !Mathf.Approximately(message.creationTime, _shieldTime))
                return;

            // Only a drop gives feedback; a rise in shield is applied silently.
            if (message.shield < shield)
            {
                if (!message.playerIsLocalOwner || !message.predicted)
                    PlayDamageEffect();
            }

            shield = message.shield;
            _shieldTime = message.creationTime;
        }

        protected void OnUpdateOvershieldMessageReceived(UpdateShieldMessage message, float timeSinceMessageReceived)
        {
            if (_overshieldTime > message.creationTime && !Mathf.Approximately(message.creationTime, _overshieldTime))
                return;

            // A rise from empty shows the bubble; any other message plays a bubble hit unless it
            // was predicted locally, and it destroys the bubble when the overshield reaches zero.
            if (message.shield > overshield)
            {
                if (overshield <= 0)
                    shieldEffect.Show();
            }
            else
            {
                if (!message.playerIsLocalOwner || !message.predicted)
                    shieldEffect.Damage();

                if (message.shield <= 0)
                    shieldEffect.Destroy();
            }

            overshield = message.shield;
            _overshieldTime = message.creationTime;
            shieldEffect.normalizedHealth = (float)overshield / (float)stats.maxOvershield;
        }

        protected void OnChangeInvisibleMessageReceived(ChangeInvisibleMessage message, float timeSinceMessageReceived)
        {
            invisible = message.invisible;
        }

        /// <summary>
        /// With only one sample the transform snaps to it; otherwise it blends between the two
        /// samples. The current z is kept, and aim is blended as a quaternion, so going from 350 to
        /// 10 degrees passes through 0 rather than 180.
        /// </summary>
        protected void OnUpdateTransformMessageInterpolated(UpdateTransformMessage message0, UpdateTransformMessage message1, float normalizedTime)
        {
            if (message1 == null)
            {
                transform.position = new Vector3(message0.position.x, message0.position.y, transform.position.z);
                transform.rotation = message0.rotation;
                weaponCollection.aimRotation = message0.aimRotation.eulerAngles.z;
            }
            else
            {
                transform.position = Vector3.Lerp(new Vector3(message0.position.x, message0.position.y, transform.position.z), new Vector3(message1.position.x, message1.position.y, transform.position.z), normalizedTime);
                transform.rotation = Quaternion.Lerp(message0.rotation, message1.rotation, normalizedTime);
                weaponCollection.aimRotation = Quaternion.Lerp(message0.aimRotation, message1.aimRotation, normalizedTime).eulerAngles.z;
            }
        }

        protected void OnUpdateEmojiMessageReceived(UpdateEmojiMessage message, float timeSinceMessageReceived)
        {
            currentEmoji = message.emoji;
            _emojiCountdown = emojiDuration;
        }

        /// <summary>
        /// Places the trailing collider at the recorded state, or between two states, for the
        /// delayed time chosen in UpdateTank.
        /// </summary>
        protected void UpdateCollision(TankRecordedMovementState previousState, TankRecordedMovementState nextState, float normalizedTime)
        {
            if (nextState == null)
            {
                _remoteColliderTransform.position = previousState.position;
                _remoteColliderTransform.rotation = previousState.rotation;
            }
            else
            {
                _remoteColliderTransform.position = Vector2.Lerp(previousState.position, nextState.position, normalizedTime);
                _remoteColliderTransform.rotation = Quaternion.Lerp(previousState.rotation, nextState.rotation, normalizedTime);
            }
        }
        
        /// <summary>
        /// Stamps a new state with the current time; velocity is written only when an avatar
        /// exists.
        /// </summary>
        protected void RecordState()
        {
            var lastState = _recordedMovementStates.RecordState(Time.time);
            lastState.position = transform.position;
            lastState.rotation = transform.rotation;

            if (avatar != null)
                lastState.velocity = avatar.movement.velocity;
        }

        /// <summary>
        /// Requires an avatar, because avatar.Damage is called without a null check.
        /// </summary>
        protected void PlayDamageEffect()
        {
            avatar.Damage(damageMaterial, damageDuration);
            if (onDamaged != null)
                onDamaged();
        }

        protected void PlayHealEffect(bool vampire)
        {
            if (vampire)
            {
                if (vampireParticle != null)
                    vampireParticle.Play();
            }
            else if (healParticle != null)
                healParticle.Play();

            avatar.Heal(healMaterial, healDuration);
        }

        /// <summary>
        /// Sets avatar to null after exploding it, so OnDeactivate does not also recycle it.
        /// </summary>
        protected void PlayDestroyEffect()
        {
            if (_deathEffectId >= 0)
                EffectsManager.instance.CreateEffect(_deathEffectId, transform.position, transform.rotation);

            if (avatar != null)
            {
                avatar.Explode(destroyedMaterial);
                avatar = null;
            }

            if (onDestroyed != null)
                onDestroyed(this);
        }

        /// <summary>
        /// Overshield is left unchanged here; only health and shield are refilled.
        /// </summary>
        protected void ResetHealthAndShields()
        {
            health = stats.maxHealth;
            shield = maxShield;
        }

        /// <summary>
        /// Runs three phases on one clock, _spawnTime, counted from the start of the sequence, so a
        /// copy that begins with a later time skips ahead. The phases are the fall, the wait after
        /// opening, and the scale-in. The avatar is hidden until the fall and the wait are over,
        /// and it must exist when the coroutine starts.
        /// </summary>
        protected IEnumerator DoSpawn()
        {
            avatar.gameObject.SetActive(false);

            // Create the spawn capsule
            if (capsuleEffect != null)
            {
                _capsuleEffect = EffectsManager.instance.CreateEffect(EffectsManager.instance.GetEffectId(capsuleEffect), transform.position + new Vector3(0, 0, -spawnHeight)) as TankSpawnCapsuleEffect;
                _capsuleEffect.player = GetSpawnBallPlayer();
            }
            else
                _capsuleEffect = null;

            // Multiply by 2 so the capsule falls the full spawn height within the fall duration
            float gravity = (spawnHeight * 2) / (spawnFallDuration * spawnFallDuration);

            // Example: spawnHeight 10 and spawnFallDuration 1 give gravity 20; at 0.5 seconds the
            // z offset is -10 + 0.5 × 20 × 0.25 = -7.5, and at 1 second it reaches 0.
            while(_spawnTime < spawnFallDuration)
            {
                if (_capsuleEffect != null)
                    _capsuleEffect.transform.position = transform.position + new Vector3(0, 0, -spawnHeight + 0.5f * gravity * _spawnTime * _spawnTime);

                yield return 0;
                _spawnTime += Time.deltaTime;
            }

            if (_capsuleEffect != null)
            {
                // Stop the capsule and open
                _capsuleEffect.transform.position = transform.position;
                _capsuleEffect.Open();
            }

            // Wait to spawn tank in
            while(_spawnTime - spawnFallDuration < spawnOpenDelay)
            {
                yield return 0;
                _spawnTime += Time.deltaTime;
            }

            float elapsedDuration = spawnFallDuration + spawnOpenDelay;

            avatar.gameObject.SetActive(true);
            // Store target scale of avatar
            var targetScale = avatar.transform.localScale;

            // Spawn in avatar
            while (_spawnTime - elapsedDuration < spawnOpenDuration)
            {
                if (_capsuleEffect != null)
                {
                    // Match the avatar's transform with the placeholder
                    avatar.transform.position = _capsuleEffect.tankPlaceholder.position;
                    avatar.transform.rotation = _capsuleEffect.tankPlaceholder.rotation;

                    // Lerp scale between placeholder scale and target scale
                    var placeholderScale = _capsuleEffect.tankPlaceholder.localScale;
                    // The placeholder's local scale acts as the blend factor for each axis;
                    // Mathf.Lerp clamps it to the range 0 to 1. Example: placeholder 0.5 and
                    // target 2 give 1.
                    avatar.transform.localScale = new Vector3(Mathf.Lerp(0, targetScale.x, placeholderScale.x),
                                                              Mathf.Lerp(0, targetScale.y, placeholderScale.y),
                                                              Mathf.Lerp(0, targetScale.z, placeholderScale.z));
                }
                yield return 0;
                _spawnTime += Time.deltaTime;
            }

            // reset avatar
            avatar.transform.localScale = targetScale;
            // Puts the avatar back on its parent and clears the special state, which ends
            // invincibility and stops Spawning from being serialized.
            avatar.transform.localRotation = Quaternion.identity;
            avatar.transform.localPosition = Vector3.zero;
            _specialState = TankSpecialState.None;
            _capsuleEffect = null;
        }

        /// <summary>
        /// Subclass hooks: OnDamagedServer runs after every authority damage, OnDestroyedServer
        /// runs before the network destroy, and GetSpawnBallPlayer picks the player shown on the
        /// capsule.
        /// </summary>
        protected abstract void OnDamagedServer(TankPlayer.TankPlayerReference player);
        protected abstract void OnDestroyedServer(TankPlayer.TankPlayerReference player);
        protected abstract TankPlayer.TankPlayerReference GetSpawnBallPlayer();

        /// <summary>
        /// Any value other than None makes the tank invincible; Spawning is the only one sent in
        /// network state.
        /// </summary>
        protected enum TankSpecialState
        {
            None,
            PreparingToLevel,
            Leveling,
            Spawning
        }

        /// <summary>
        /// Alive by default; the two destroyed values come only from removal data and record
        /// whether the receiving peer's player made the kill.
        /// </summary>
        protected enum DeathState
        {
            Alive,
            DestroyedByLocalOwner,
            DestroyedByRemoteOwner
        }
    }
}
