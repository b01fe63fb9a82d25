namespace Game
{
    using System;
    using System.Collections;
    using UnityEngine;
    using Utilities;
    using Utilities.Networking;
    using Utilities.Recycling;

    /// <summary>
    /// Health-based static object synced over the network. The authority lowers pending health at
    /// once and broadcasts it. Every peer applies the real health only after damageDelay, so the
    /// visible result trails the prediction by that delay.
    /// </summary>
    public abstract class DestructibleStaticObject : TriggerableStaticObject, IDamageReceiver
    {
        public static Action<TankPlayer.TankPlayerReference, Vector2> onDestructibleObjectDamagedServer;

        [Header("Damage Settings")] 
        public int maxHealth;

        public float damageDelay;

        public float resetDelay;
        
        [Header("Audio Settings")]
        
        public AudioSource damagedAudioSource;

        public AudioSource destroyedAudioSource;

        public AudioSource resetAudioSource;

        
        protected TankCollectionTrigger _tankTrigger;
        
        protected NetworkWorldIdMessageHandlerDelayed<DestructibleStaticObjectDamageMessage> _damageMessageHandler;

        protected NetworkWorldIdMessageHandlerDelayed<DestructibleStaticObjectResetMessage> _resetMessageHandler;

        protected ObjectRecycler<PendingDamageState> _pendingDamageStates;
        
        /// <summary>
        /// Confirmed health, applied after damageDelay. It never rises above _pendingHealth except
        /// during a reset.
        /// </summary>
        protected int _health;

        /// <summary>
        /// Predicted health, updated as soon as damage or a reset is known.
        /// </summary>
        protected int _pendingHealth;

        /// <summary>
        /// Set while a reset coroutine is counting down, so repeated BeginReset calls do nothing.
        /// </summary>
        private bool _waitingOnReset;
        
        // 
        // PROPERTIES
        // 
        
        public abstract bool destroyed { get; protected set; }
        
        public abstract bool destroyedOnStart { get; }
        
        // 
        // METHODS
        // 
        
        #region Monobehaviour Methods
        
        protected override void Awake()
        {
            base.Awake();

            this._tankTrigger = new TankCollectionTrigger();
        }

        protected virtual void Start()
        {
            // Handlers are built in Start rather than Awake because they need this.id.
            this._damageMessageHandler = new NetworkWorldIdMessageHandlerDelayed<DestructibleStaticObjectDamageMessage>(this.id, this.OnDamageMessageReceived, this.OnDamageMessageCreated);
            this._resetMessageHandler = new NetworkWorldIdMessageHandlerDelayed<DestructibleStaticObjectResetMessage>(this.id, this.OnResetMessageReceived);
            this._pendingDamageStates = new ObjectRecycler<PendingDamageState>();

            // Initialize our health, or start with no health if destroyed on start is set
            if (!this.destroyedOnStart)
            {
                this._health = maxHealth;
                this._pendingHealth = maxHealth;
            }
            else
            {
                this._health = 0;
                this._pendingHealth = 0;
            }

            // The change callbacks are raised once so subclasses show the initial state.
            this.OnPendingHealthChanged();
            this.OnHealthChanged();
            this.destroyed = destroyedOnStart;
        }
        #endregion
        
        #region IDamageReceiver Methods

        /// <summary>
        /// Ignored once either health value reaches zero, so an object that is already dying takes
        /// no more damage and sends no further messages.
        /// </summary>
        public virtual void Damage(TankPlayer.TankPlayerReference player, int amount, bool predicted = true)
        {
            // not a valid object to damage if we don't have health remaining or we've already been destroyed
            if (this._health <= 0 || this._pendingHealth <= 0)
                return;

            if (amount <= 0)
                return;

            // if we are the local player give immediate feedback
            if (player.localOwner)
            {
                // Local feedback only; the authority branch below does the state change.
                this.OnDamaged(player);
            }

            // stop here if we aren't the state authority 
            if (!this.localAuthority)
                return;
            
            // notify listeners that we are damaging the object (note this only happens on the server)
            if (onDestructibleObjectDamagedServer != null)
            {
                onDestructibleObjectDamagedServer(player, this._position);
            }
            
            // update our pending health and call our OnPendingHealthChanged method
            this._pendingHealth = Mathf.Max(this._pendingHealth - amount, 0);
            
            this.OnPendingHealthChanged();

            // if our health is zero call our OnBeginDestroy method to perform anticipated destructibleObject handling code
            if (this._pendingHealth == 0)
            {
                this.OnBeginDestroy();
            }

            // initialize a pending damage state for tracking updates after the predicted damage finish time
            PendingDamageState pendingState = this._pendingDamageStates.ActivateObject();
            // The confirmed health is applied damageDelay seconds from now. For example, with
            // damageDelay 0.5 and Time.time 10, it is applied at 10.5.
            pendingState.Initialize(player, this._pendingHealth, Time.time + this.damageDelay);
            
            // create an implicit message to send our damage update to everyone
            var damageMessage = this._damageMessageHandler.QueueMessage();
            damageMessage.player = player;
            damageMessage.health = this._pendingHealth;
            damageMessage.predicted = predicted;

            // finally start the coroutine for handling the prediction when our pending health is set
            this.StartCoroutine(this.DelayedApplyPendingDamageState(pendingState));
        }
        
        // this will reset even if the item is currently triggered. This could be a problem for things like switches that are held down.
        public virtual void BeginReset()
        {
            if (!this.localAuthority)
                return;
            
            // Ignore the reset if we are waiting on this object to reset or we are already respawned
            if (this._waitingOnReset || this._health > 0 || this._pendingHealth > 0)
                return;

            this._waitingOnReset = true;
            
            // Process the reset in a coroutine. This begins the reset process if we are the state authority, or simply counts down to the reset ourselves if not.
            // This allows us to process a consistent reset process that covers both local and remote targets
            CoroutineHelper.StartCoroutineOnInstance(this.DelayedReset(this.resetDelay));
        }

        // called from trigger
        [TriggerableStaticObjectMethod("Destroy", 0)]
        public virtual float Destroy(TankPlayer.TankPlayerReference player)
        {
            // this is kind of a nasty hack, but it works for configuring television stuff
            this.Damage(player, this.maxHealth + 1, true);

            return 0;
        }

        /// <summary>
        /// Tanks inside the spawn area block the reset until they leave.
        /// </summary>
        public void OnColliderEnterSpawnArea(Collider2D collider)
        {
            this._tankTrigger.OnTriggerEnter2D(collider);
        }

        public void OnColliderExitSpawnArea(Collider2D collider)
        {
            this._tankTrigger.OnTriggerExit2D(collider);
        }

        #endregion

        #region StaticObject Methods

        protected override void SerializeNetworkState(BitWriter writer, NetworkTransportConnection connection)
        {
            // The bit width comes from maxHealth, so the value must never exceed maxHealth, and
            // both sides must agree on maxHealth.
            writer.Write(this._pendingHealth <= 0); // 1 bit
            writer.Write(this._pendingHealth, BitUtilities.GetBitsForValue(this.maxHealth)); // N bits based on maxHealth
        }

        protected override void DeserializeNetworkState(BitReader reader, float messageDelay)
        {
            // This reads the flag the writer set from pendingHealth <= 0, so a late joiner takes
            // the predicted state as confirmed.
            this.destroyed = reader.ReadBool();
            this._health = reader.ReadInt(BitUtilities.GetBitsForValue(this.maxHealth));
            this._pendingHealth = this._health;
            
            // clear any pending states and call pending health / health changed methods
            this._pendingDamageStates.DeactivateAll();
            // Stops delayed damage and reset coroutines on this component, which would otherwise
            // apply stale health over the snapshot.
            this.StopAllCoroutines();
            this.OnPendingHealthChanged();
            this.OnHealthChanged();
        }

        #endregion

        #region Processing Methods

        // *** GUARANTEED CALLS (unlike Coroutines which stop occuring after any reset) ***
        
        protected virtual void OnDamaged(TankPlayer.TankPlayerReference player)
        {
            if (this.damagedAudioSource != null)
            {
                this.damagedAudioSource.Stop();
                this.damagedAudioSource.Play();
            }
        }

        protected virtual void OnBeginReset()
        {
        }

        protected virtual void OnBeginDestroy()
        {
            // sent to all remote and local objects when the pending health is 0. OnDamaged, OnObjectDestroyed, or OnReset will always follow
        }

        // *** PREDICTABLE CALLS (might not trigger at any given time if the object is collected early since these are coroutines that can get stopped) ***
        protected virtual void OnPendingDamageStateFinished(PendingDamageState state)
        {
            // The value is cached before the state is deactivated and recycled.
            var stateHealth = state.health;
            
            // deactivate the state
            this._pendingDamageStates.DeactivateObject(state);

            // if we are already at or lower health than the state, do nothing
            if (stateHealth >= this._health)
                return;
            
            // update our health state and call our OnHealthChanged method for any listeners
            this._health = state.health;

            this.OnHealthChanged();
            
            // if we are at zero health, destroy the object
            if (this._health <= 0)
            {
                this.OnObjectDestroyed(state.player);
            }
        }

        /// <summary>
        /// Stops this component's own coroutines and drops queued damage states, since no further
        /// damage applies after destruction.
        /// </summary>
        protected virtual void OnObjectDestroyed(TankPlayer.TankPlayerReference player)
        {
            // set "destroyed" state
            this.destroyed = true;

            // stop any running coroutines
            this.StopAllCoroutines();
            this._pendingDamageStates.DeactivateAll();

            // play destroyed audio
            if (this.destroyedAudioSource != null)
            {
                this.destroyedAudioSource.Stop();
                this.destroyedAudioSource.Play();
            }
        }

        protected virtual void OnReset()
        {
            // update pending health
            this._health = this._pendingHealth;
            
            this.OnHealthChanged();
            
            // reset "destroyed" state
            this.destroyed = false;
            
            // play reset audio
            if (this.resetAudioSource != null)
            {
                this.resetAudioSource.Stop();
                this.resetAudioSource.Play();
            }
        }

        protected virtual void OnPendingHealthChanged()
        {
        }

        protected virtual void OnHealthChanged()
        {
        }
        #endregion

        #region Private Methods

        private void OnDamageMessageCreated(DestructibleStaticObjectDamageMessage message)
        {
            message.healthBits = BitUtilities.GetBitsForValue(this.maxHealth);
        }

        private void OnDamageMessageReceived(DestructibleStaticObjectDamageMessage message, float timeSinceMessageReceived)
        {
            // if the damage did not come from us or was not applied as a prediction
            if (!message.player.localOwner || !message.predicted)
            {
                this.OnDamaged(message.player);
            }

            // This can be the case due to queued message handling. If an object is destroyed or the message is skipped or late, we still get the message afterwards
            if (message.health > this._pendingHealth)
                return;

            // do a check to see if the object has already been destroyed
            if (!this.gameObject.activeSelf)
            {
                Debug.Log("Damaged Inactive Object: " + this._pendingHealth);
            }

            this._pendingHealth = message.health;
            this.OnPendingHealthChanged();
            
            // call destroy early if health is 0
            if (this._pendingHealth <= 0)
            {
                this.OnBeginDestroy();
            }
            
            PendingDamageState pendingState = this._pendingDamageStates.ActivateObject();
            // The timing follows when the damage happened on the authority, not when the message
            // arrived, so peers finish close to the same moment.
            pendingState.Initialize(message.player, message.health, message.damagedTime + this.damageDelay);
            
            CoroutineHelper.StartCoroutineOnInstance(this.DelayedApplyPendingDamageState(pendingState));
        }

        private void OnResetMessageReceived(DestructibleStaticObjectResetMessage message, float timeSinceMessageReceieved)
        {
            this.OnBeginReset();
            this._pendingHealth = this.maxHealth;
            this.OnPendingHealthChanged();
            
            // Whatever part of the delay the message spent in transit is subtracted. If it arrived
            // after more than resetDelay, the value is negative and the reset happens on the next
            // frame.
            CoroutineHelper.StartCoroutineOnInstance(this.DelayedReset(this.resetDelay - (Time.time - message.resetTime)));
        }
        #endregion
        
        // 
        // COROUTINES
        // 
        
        #region Coroutines

        private IEnumerator DelayedApplyPendingDamageState(PendingDamageState state)
        {
            while(!state.finished)
            {
                yield return null;
            }

            this.OnPendingDamageStateFinished(state);
        }

        private IEnumerator DelayedReset(float resetDelay)
        {
            // The authority waits until the spawn area holds no tanks, so the object never
            // reappears on top of one.
            if (this.localAuthority)
            {
                // purge all empty tanks in case some disconnected for some reason AND wait until we have no tanks in the area
                while (this._tankTrigger.tanks.Count > 0)
                {
                    this._tankTrigger.PurgeEmptyTanks();
                    yield return null;
                }
                
                this.OnBeginReset();
                this._pendingHealth = this.maxHealth;
                this.OnPendingHealthChanged();

                // Queuing the message broadcasts the reset; the return value is not needed.
                var resetMessage = this._resetMessageHandler.QueueMessage();
                this._waitingOnReset = false;
            }
            
            // Remote callers pass a delay already shortened by the message latency.
            var resetTime = Time.time + resetDelay;

            while (Time.time < resetTime)
            {
                yield return null;
            }

            this.OnReset();
        }

        #endregion
        
        // 
        // CLASSES
        // 
        
        #region Classes

        protected class PendingDamageState : RecycleableObject<PendingDamageState>
        {
            // 
            // PROPERTIES
            // 

            public TankPlayer.TankPlayerReference player { get; protected set; }

            public int health { get; protected set; }

            public float finishTime { get; protected set; }
            
            public bool finished
            {
                get
                {
                    // This is based on Time.time, so it is affected by time scale.
                    return Time.time >= this.finishTime;
                }
            }
            
            public float remainingTime
            {
                get
                {
                    return Mathf.Max(this.finishTime - Time.time, 0.0f);
                }
            }

            // 
            // METHODS
            // 

            #region Public Methods

            public void Initialize(TankPlayer.TankPlayerReference player, int health, float finishTime)
            {
                this.player = player;
                this.health = health;
                this.finishTime = finishTime;
            }
            
            #endregion
        }
        
        #endregion
    }
}
