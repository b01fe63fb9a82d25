using Utilities.Singletons;

namespace Game.UI
{
    /// <summary>Manages the engram UI in the engram chest opening.</summary>
    public class EngramOpenModel : UnityEngine.MonoBehaviour
    {
        /// <summary>Returns the transform of this game object.</summary>
        public UnityEngine.Transform transform { get; protected set; }

        /// <summary>Returns the collider of this game object.</summary>
        public UnityEngine.SphereCollider collider { get; protected set; }

        /// <summary>Unopened engram model.</summary>
        public UnityEngine.GameObject unopenedModel;
        /// <summary>Explosion when engram is opened.</summary>
        public RigidbodyExplosion openExplosion;
        /// <summary>Particle systems that play when engram is opened.</summary>
        public UnityEngine.ParticleSystem[] openParticles;
        /// <summary>Audio source to play during drop.</summary>
        public UnityEngine.AudioSource dropAudioSource;
        /// <summary>Audio source to play when engram is opened.</summary>
        public UnityEngine.AudioSource openAudioSource;
        /// <summary>Easing of the movement the engram drops.</summary>
        public SerializedTweenEasing dropEasing;
        /// <summary>Easing of the movement from the drop to the rolodex.</summary>
        public SerializedTweenEasing repositionEasing;
        /// <summary>Random rotation speed as the engram drops.</summary>
        public float rotationSpeed;
        /// <summary>Delay before <see cref="dropAudioSource"/> is played.</summary>
        public float dropAudioSourceDelay;
        /// <summary>Has the engram been opened yet?</summary>
        public bool opened { get; protected set; }

        /// <summary>Random rotation as the engram drops.</summary>
        protected UnityEngine.Vector3 _rotation;

        /// <summary>Initializes components.</summary>
        protected void Awake()
        {
            transform = GetComponent<UnityEngine.Transform>();
            collider = GetComponent<UnityEngine.SphereCollider>();
            // The engram stays hidden until Drop activates it.
            gameObject.SetActive(false);

            // This is picked once per instance, so each engram spins about its own random axis at
            // rotationSpeed degrees per second.
            _rotation = UnityEngine.Random.onUnitSphere * rotationSpeed;
        }

        /// <summary>Rotate forever.</summary>
        protected void Update()
        {
            // Scaled by deltaTime so the spin rate does not depend on the frame rate.
            transform.Rotate(_rotation * UnityEngine.Time.deltaTime);
        }

        /// <summary>
        /// Drop the engram from the pedestal.
        /// </summary>
        /// <param name="position">End position after drop.</param>
        /// <param name="height">Height of drop.</param>
        /// <param name="duration">Duration of drop.</param>
        /// <param name="delay">Delay of drop.</param>
        /// <param name="size">Size of engram.</param>
        public void Drop(UnityEngine.Vector3 position, float height, float duration, float delay, float size)
        {
            gameObject.SetActive(true);
            // This turns the collider diameter into the requested world size. For example, a
            // radius of 0.5 and a size of 2 give a scale of 2. A zero radius would divide by zero.
            var scale = size / (collider.radius * 2.0f);
            // The drop starts height units above the target, and the tween then brings it down to
            // position.
            transform.localPosition = new UnityEngine.Vector3(position.x, position.y + height, position.z);
            transform.localScale = new UnityEngine.Vector3(scale, scale, scale);
            // The collider stays off while the engram moves, so it cannot be hit mid-flight.
            // OnDropFinished turns it back on.
            collider.enabled = false;

            if (dropAudioSource != null)
            {
                // The drop audio waits out the same delay as the tween, plus its own extra offset.
                dropAudioSource.PlayDelayed(delay + dropAudioSourceDelay);
            }

            Tweening.instance.LocalPositionTo(transform, duration, position, delay, dropEasing.function)
                .SetCompletionHandler(OnDropFinished);
        }

        /// <summary>
        /// Reposition the engram to its rolodex position.
        /// </summary>
        public void Reposition(UnityEngine.Vector3 position, float duration, float delay, float size)
        {
            // The collider is off during the move and comes back on through OnDropFinished when
            // the position tween completes.
            collider.enabled = false;
            // This uses the same size-to-scale rule as Drop.
            var scale = size / (collider.radius * 2.0f);
            Tweening.instance.ScaleTo(transform, duration, new UnityEngine.Vector3(scale, scale, scale), delay, repositionEasing.function);
            Tweening.instance.LocalPositionTo(transform, duration, position, delay, repositionEasing.function)
                .SetCompletionHandler(OnDropFinished);
        }

        /// <summary>Open the engram.</summary>
        public void Open()
        {
            // The unopened mesh is hidden before the explosion pieces fly out.
            unopenedModel.SetActive(false);
            opened = true;
            openExplosion.Explode();
            var openParticlesLength = openParticles.Length;
            for (int p = 0; p < openParticlesLength; ++p)
            {
                openParticles[p].Play();
            }
            if (openAudioSource != null)
            {
                openAudioSource.Play();
            }

            // This must come after opening so an opened engram can no longer be hit. A later
            // Reposition still turns the collider back on when it finishes.
            collider.enabled = false;
        }

        /// <summary>Event fired when dropping has finished.</summary>
        protected void OnDropFinished()
        {
            // This runs at the end of both Drop and Reposition.
            collider.enabled = true;
        }
    }
}
