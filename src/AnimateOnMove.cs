/*
 * Plays the object's default clip by distance moved instead of time: each LateUpdate advances it
 * one loop per rate units travelled, then samples the pose.
 */
using UnityEngine;

public class AnimateOnMove : MonoBehaviour {
	/// <summary>
	/// The rate in units/loop the animation plays at.
	/// </summary>
	[Tooltip("Animation Rate In Units/Loop")]
	[Range(0.1f, 100f)]
	public float rate = 1f;
	public new Transform transform { get; protected set; }
	protected Animation _animation;
	protected Vector3 _previousPosition;
	protected AnimationState _state;

	protected void Awake() {
		transform = GetComponent<Transform>();
		_animation = GetComponent<Animation>();
		if (_animation != null) {
			_state = _animation[_animation.clip.name];
		}
	}

	protected void OnEnable() {
		// Resetting here keeps movement made while disabled from advancing the animation.
		_previousPosition = transform.position;
	}

	protected void LateUpdate() {
		if (_animation == null) { return; }
		if (_animation.clip == null) { return; }
		if (Vector3Extensions.Approximately(_previousPosition, transform.position)) { return; }

		_state.enabled = true;
		_state.weight = 1f;
		float time = _state.normalizedTime + (transform.position - _previousPosition).magnitude / rate;
		// Keeps only the fractional part so the clip wraps: 0.8 + 0.5 = 1.3 becomes 0.3.
		_state.normalizedTime = time - Mathf.Floor(time);
		_animation.Sample();
		_previousPosition = transform.position;
		_state.enabled = false;
	}
}
