/*
 * Sets an audio source's volume and pitch from the object's speed, measured each frame as distance
 * moved over frame time and mapped through velocityRange into volumeRange and pitchRange.
 */
using UnityEngine;

public class AudioFadeVelocity : MonoBehaviour
{
	public AudioSource audioSource;
	public FloatRange velocityRange = new FloatRange(0f, 1f);
	public FloatRange volumeRange;
	public FloatRange pitchRange;

	protected Transform _transform;
	protected Vector3 _lastPosition;

	protected void Awake()
	{
		_transform = transform;
	}

	protected void OnEnable()
	{
		// Resets the start point so movement while disabled doesn't count as one fast frame.
		_lastPosition = _transform.position;
	}

	protected void Update()
	{
		if (audioSource == null || Time.deltaTime == 0f)
		{
			return;
		}

		var velocity = Vector3.Distance(_lastPosition, _transform.position) / Time.deltaTime;
		var f = velocityRange.InverseLerp(velocity);
		audioSource.volume = volumeRange.Lerp(f);
		audioSource.pitch = pitchRange.Lerp(f);

		_lastPosition = _transform.position;
	}
}
