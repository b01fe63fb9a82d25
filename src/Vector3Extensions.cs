/*
 * Static Min, Max and Clamp work on each axis through Mathf, and the Approximately and
 * IsNearlyZero extensions compare each axis with Mathf.Approximately.
 */
using UnityEngine;

/// <summary>
/// Per-component Vector3 helpers. Global, so files call them without a using.
/// </summary>
public static class Vector3Extensions
{
	public static Vector3 Min(Vector3 a, Vector3 b)
	{
		return new Vector3(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
	}

	public static Vector3 Max(Vector3 a, Vector3 b)
	{
		return new Vector3(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
	}

	public static Vector3 Clamp(Vector3 value, Vector3 min, Vector3 max)
	{
		// Example: Clamp((5,-1,2), (0,0,0), (3,3,3)) gives (3,0,2).
		return new Vector3(Mathf.Clamp(value.x, min.x, max.x), Mathf.Clamp(value.y, min.y, max.y), Mathf.Clamp(value.z, min.z, max.z));
	}

	public static bool Approximately(this Vector3 a, Vector3 b)
	{
		return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y) && Mathf.Approximately(a.z, b.z);
	}

	public static bool IsNearlyZero(this Vector3 value)
	{
		// True only when all three axes are approximately zero; one clearly nonzero axis makes it
		// false.
		return Mathf.Approximately(value.x, 0f) && Mathf.Approximately(value.y, 0f) && Mathf.Approximately(value.z, 0f);
	}
}
