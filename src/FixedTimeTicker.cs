using System;

public class FixedTimeTicker {
	public float lastTickTime;
	
	protected float _tickInterval;
	protected Action<float, float> _tickCallback;
	private float _pendingTime;

	public FixedTimeTicker(float tickInterval, Action<float, float> callback) {
		_tickInterval = tickInterval;
		_tickCallback = callback;
	}

	/// <summary>
	/// Splits deltaTime into whole ticks of the same length, which together fill the whole delta.
	/// For example, an interval of 0.02 and a delta of 0.05 give 2 ticks of 0.025 each.
	/// </summary>
	public void Tick(float time, float deltaTime) {
		_pendingTime += deltaTime;
		var start = time - _pendingTime;

		var tickCount = (int)(_pendingTime / _tickInterval);
		// When the pending time is shorter than one interval, tickCount is 0; the time is kept
		// for the next call.
		if(tickCount == 0) {
			return;
		}
		var tickDelta = _pendingTime / tickCount;
		_pendingTime = 0f;

		for(var i = 0; i < tickCount; ++i) {
			_tickCallback(start + i * tickDelta, tickDelta);
		}
	}
}
