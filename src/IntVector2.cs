using System;
using UnityEngine;

/// <summary>
/// Integer 2D point. The level grid uses 32 units per world unit, so the conversion to Vector3
/// scales by 1/32; the conversion to Vector2 is plain.
/// </summary>
[Serializable]
public struct IntVector2
{
	public const float gridToWorld = 0.03125f;

	public int x;
	public int y;

	public IntVector2(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	/// <summary>
	/// Rounds each axis, so callers scale first: (1.2345, 0) * 1000 gives (1235, 0).
	/// </summary>
	public IntVector2(Vector2 point)
	{
		x = Mathf.RoundToInt(point.x);
		y = Mathf.RoundToInt(point.y);
	}

	public IntVector2(ClipperLib.IntPoint point)
	{
		x = (int)point.X;
		y = (int)point.Y;
	}

	public static explicit operator IntVector2(ClipperLib.IntPoint point) { return new IntVector2(point); }
	public static explicit operator ClipperLib.IntPoint(IntVector2 point) { return new ClipperLib.IntPoint(point.x, point.y); }
	public static explicit operator Vector2(IntVector2 point) { return new Vector2(point.x, point.y); }
	public static implicit operator Vector3(IntVector2 point) { return new Vector3(point.x * gridToWorld, point.y * gridToWorld, 0f); }

	public static Vector2 operator *(IntVector2 point, float scale) { return new Vector2(point.x * scale, point.y * scale); }
	public static bool operator ==(IntVector2 a, IntVector2 b) { return a.x == b.x && a.y == b.y; }
	public static bool operator !=(IntVector2 a, IntVector2 b) { return a.x != b.x || a.y != b.y; }

	public override bool Equals(object obj) { return obj is IntVector2 && this == (IntVector2)obj; }
	public override int GetHashCode() { return x * 73856093 ^ y * 19349663; }
	public override string ToString() { return "(" + x + ", " + y + ")"; }
}
