/*
 * Measures framerate over real time, not scaled game time. Update is called once per frame. Each
 * time more than updateInterval has passed, it sets msec and fps and restarts the count.
 */
using UnityEngine;

public class FramerateMeasurer {
	public float msec {get; protected set;}
	public float fps {get; protected set;}

	protected float _updateInterval;
	protected float _lastUpdateTime;
	protected int _frames;

	public FramerateMeasurer(float updateInterval) {
		_updateInterval = updateInterval;
		_lastUpdateTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Returns true only on the calls that recompute msec and fps.
	/// </summary>
	public bool Update() {
		_frames++;
		var delta = Time.realtimeSinceStartup - _lastUpdateTime;
		if(delta > _updateInterval) {
			var realtimeFrameTime = delta / _frames;
			msec = realtimeFrameTime * 1000f;
			// This reduces to frames / updateInterval. For example, 31 frames over 0.52 s with a
			// 0.5 s interval gives msec ≈ 16.8 and fps = 62.
			fps = (delta / realtimeFrameTime) * (1f / _updateInterval);

			_lastUpdateTime = Time.realtimeSinceStartup;
			_frames = 0;

			return true;
		}
		return false;
	}
}
