/*
 * A serializable min/max pair that maps between a value and its 0–1 position in the range, with
 * clamped and unclamped versions. Combine widens the range in place.
 */
using System;
using UnityEngine;

[Serializable]
public struct FloatRange {
	public bool zeroRange {get {return Mathf.Approximately(min, max);}}
	public float min;
	public float max;

	public FloatRange(float min, float max) {
		this.min = min;
		this.max = max;
	}

	/// <summary>
	/// For example, with min 2 and max 6, an input of 1.5 gives 8 unclamped, which is clamped to 6.
	/// </summary>
	public float Lerp(float normalizedValue) {
		return Mathf.Clamp(LerpUnclamped(normalizedValue), min, max);
	}
	public float LerpUnclamped(float normalizedValue) {
		return min + (max - min) * normalizedValue;
	}

	public float Clamp(float value) {
		return Mathf.Clamp(value, min, max);
	}
	public float InverseLerp(float value) {
		return Mathf.Clamp(InverseLerpUnclamped(value), 0f, 1f);
	}
	public float InverseLerpUnclamped(float value) {
		// Near-equal bounds return 0 instead of dividing by a span close to zero.
		if(Mathf.Approximately(min, max)) return 0f;

		return (value - min) / (max - min);
	}

	/// <summary>
	/// This is a struct, so calling Combine on a copy leaves the original unchanged.
	/// </summary>
	public void Combine(FloatRange range) {
		min = Mathf.Min(min, range.min);
		max = Mathf.Max(max, range.max);
	}
}
