/*
 * A destructible prop that swaps between an active and a destroyed child object and, when
 * destroyed, has the local authority spawn a networked explosion, restores its default material
 * and, if respawnDelay is positive, schedules its own reset. Its destroyed state is read from and
 * written to the two child objects, so the base class's start-up and network state drive what is
 * visible. Resets from the Spawn trigger, from the respawn coroutine or from the base class all
 * pass through BeginReset, which also cancels any pending timed respawn.
 */
namespace Game
{
    using UnityEngine;

    [RequireComponent(typeof(Collider2D))]
    public class DestructibleExplosive : DestructibleStaticObject
    {
        public bool activeOnStart = true;

        public GameObject activeGameObject;

        public GameObject destroyedGameObject;

        public MeshFilter meshFilter;

        public float respawnDelay;

        public MaterialSwap materialSwap;

        public Explosion explosionPrefab;

        public float explosionRadius;

        public ExplosionDamageSettings[] explosionDamageSettings;

        public ExplosionHealSettings[] explosionHealSettings;

        protected Collider2D _collider;

        protected Explosion _predictedExplosion;

        protected bool _dontPredictExplosion;

        protected Coroutine _delayedBeginResetCoroutine;
        
        public override Bounds bounds
        {
            get
            {
                return _collider.bounds;
            }
        }
        
        public override bool destroyed
        {
            get
            {
                // No field holds this state: it is whatever the destroyed child's own active flag
                // says, so both child objects must be assigned before the base Start sets it.
                return this.destroyedGameObject.activeSelf; 
            }
            protected set
            {
                // The two children are always toggled opposite each other, e.g. true hides
                // activeGameObject and shows destroyedGameObject.
                this.activeGameObject.SetActive(!value);
                this.destroyedGameObject.SetActive(value);
            }
        }

        public override bool destroyedOnStart
        {
            get
            {
                // With activeOnStart false, the base Start begins with zero health and the
                // destroyed child shown.
                return !this.activeOnStart;
            }
        }
        
        // 
        // METHODS
        // 
        
        #region Monobehaviour Methods
        
        protected override void Awake()
        {
            base.Awake();
            // RequireComponent guarantees the collider; it backs the bounds property, so bounds
            // cannot be read before Awake has run.
            this._collider = GetComponent<Collider2D>();
        }

        protected override void Start()
        {
            base.Start();
        }

        #endregion
        
        #region DestructibleStaticObject Methods
        // Only runs on local authority, and cancels any pending delayed reset
        public override void BeginReset()
        {
            // Non-authority peers return here, so both the base reset and the cancel below happen
            // only where the reset is started and broadcast.
            if (!localAuthority)
                return;
            
            base.BeginReset();
            
            // Cancelling keeps a timed respawn from calling BeginReset again after a reset started
            // another way; the base call already ignores repeats while a reset is pending or any
            // health remains.
            if (this._delayedBeginResetCoroutine != null)
            {
                CoroutineHelper.EndCoroutineOnInstance(this._delayedBeginResetCoroutine);
                this._delayedBeginResetCoroutine = null;
            }
        }

        // called from trigger
        [TriggerableStaticObjectMethod("Spawn", 1)]
        public virtual float Spawn(TankPlayer.TankPlayerReference player)
        {
            // The base BeginReset only proceeds on the local authority and only while both health
            // values are zero, so triggering Spawn on an intact object does nothing.
            this.BeginReset();
            return 0;
        }
        
        protected override void OnDamaged(TankPlayer.TankPlayerReference player)
        {
            base.OnDamaged(player);
            // Damage feedback swaps the material; destruction later restores the default one.
            this.materialSwap.Swap();
        }

        protected override void OnObjectDestroyed(TankPlayer.TankPlayerReference player)
        {
            base.OnObjectDestroyed(player);
            
            if (this.localAuthority)
            {
                // spawn the outgoing networked explosion
                Explosion explosion = Utilities.Networking.NetworkWorldDynamicMonoBehaviour.CreateNetworkObjectServer(this.explosionPrefab, player.owner, base.transform.position) as Explosion;

                explosion.Explode(player, explosionRadius, explosionDamageSettings, explosionHealSettings, false);
            }

            //check for swaps and reset material of object
            this.materialSwap.ResetToDefaultMaterial();

            // start destructible respawn countdown
            if (this.respawnDelay > 0)
            {
                // The handle is stored so BeginReset can cancel it; with respawnDelay zero or less
                // the object stays destroyed until something else calls BeginReset, such as the
                // Spawn trigger.
                this._delayedBeginResetCoroutine = CoroutineHelper.StartCoroutineOnInstance(this.DelayedBeginReset());
            }
        }

        protected override void OnReset()
        {
            base.OnReset();

            // reset the explosion state
            this._predictedExplosion = null;
            this._dontPredictExplosion = false;
        }
        #endregion
        
        // 
        // COROUTINES
        // 
        
        #region Coroutines
        
        protected System.Collections.IEnumerator DelayedBeginReset()
        {
            // The delay is in scaled game time, and the base reset then adds its own wait for
            // tanks to leave the spawn area plus resetDelay, e.g. respawnDelay 5 and resetDelay 2
            // with no tanks present take about seven seconds.
            yield return new WaitForSeconds(this.respawnDelay);

            // The handle is cleared first so the cancel inside BeginReset does not try to end the
            // coroutine that is running it.
            this._delayedBeginResetCoroutine = null;
            this.BeginReset();
        }
        
        #endregion
    }
}
