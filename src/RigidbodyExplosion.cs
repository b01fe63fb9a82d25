/*
 * Blows child rigidbodies apart and then restores them. Awake records each child body's local pose
 * and scale and then hides the object. Explode shows the object, makes each body dynamic and kicks
 * it with random impulses. A coroutine then shrinks each piece to zero over its own random
 * duration. After maxDuration, Stop hides the object and snaps each piece back, kinematic, to its
 * recorded pose.
 */
using System.Collections;
using UnityEngine;

public class RigidbodyExplosion : MonoBehaviour
{
    protected class RigidbodyReference
    {
        public Rigidbody rigidbody
        {
            get;
            protected set;
        }

        public Transform transform
        {
            get;
            protected set;
        }

        public Vector3 localPosition
        {
            get;
            protected set;
        }

        public Quaternion localRotation
        {
            get;
            protected set;
        }

        public Vector3 localScale
        {
            get;
            protected set;
        }

        public float duration
        {
            get;
            protected set;
        }

        public RigidbodyReference(Rigidbody rigidbody)
        {
            this.rigidbody = rigidbody;
            transform = rigidbody.transform;
            // The pose recorded here is what Reset restores after every explosion.
            localPosition = transform.localPosition;
            localRotation = transform.localRotation;
            localScale = transform.localScale;
        }

        public void Explode(float force, float torque, float upwardsModifier, float duration)
        {
            this.duration = duration;
            rigidbody.isKinematic = false;
            Vector3 impulse = Random.onUnitSphere;
            // Forcing z to be non-positive sends every piece toward -z, the same direction as the
            // upwardsModifier push along Vector3.back.
            impulse.z = -Mathf.Abs(impulse.z);
            rigidbody.AddForce(impulse * force + Vector3.back * upwardsModifier, ForceMode.Impulse);
            rigidbody.AddTorque(Random.onUnitSphere * torque, ForceMode.Impulse);
        }

        public void Reset()
        {
            rigidbody.isKinematic = true;
            transform.localPosition = localPosition;
            transform.localRotation = localRotation;
            transform.localScale = localScale;
        }

        public void Update(float time)
        {
            // Clamped at 1 so a piece stays at zero scale once its own duration has passed. For
            // example, a duration of 0.5 at t = 0.25 gives half scale.
            float percentComplete = Mathf.Min(time / duration, 1.0f);
            transform.localScale = Vector3.Lerp(localScale, Vector3.zero, percentComplete);
        }
    }

    public float minForce;
    public float maxForce;
    public float minTorque;
    public float maxTorque;
    public float minUpwardsForce;
    public float maxUpwardsForce;
    public float minDuration;
    public float maxDuration;

    protected RigidbodyReference[] _rigidbodyReferences;

    protected void Awake()
    {
        Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();
        _rigidbodyReferences = new RigidbodyReference[rigidbodies.Length];
        for (int i = 0; i < rigidbodies.Length; i++)
        {
            _rigidbodyReferences[i] = new RigidbodyReference(rigidbodies[i]);
        }

        // Starts hidden, with every body kinematic, until Explode is called.
        Stop();
    }

    public void Explode()
    {
        gameObject.SetActive(true);
        for (int i = 0; i < _rigidbodyReferences.Length; i++)
        {
            // Each duration is at most maxDuration, so every piece has shrunk fully before
            // DelayedStop calls Stop.
            _rigidbodyReferences[i].Explode(Random.Range(minForce, maxForce), Random.Range(minTorque, maxTorque), Random.Range(minUpwardsForce, maxUpwardsForce), Random.Range(minDuration, maxDuration));
        }
        StartCoroutine(DelayedStop());
    }

    public void Stop()
    {
        gameObject.SetActive(false);
        for (int i = 0; i < _rigidbodyReferences.Length; i++)
        {
            _rigidbodyReferences[i].Reset();
        }
    }

    protected IEnumerator DelayedStop()
    {
        float t = 0.0f;
        while (t < maxDuration)
        {
            // Yields first, so each update adds the elapsed frame time before scaling.
            yield return null;
            t += Time.deltaTime;
            for (int i = 0; i < _rigidbodyReferences.Length; i++)
            {
                _rigidbodyReferences[i].Update(t);
            }
        }
        Stop();
    }
}
