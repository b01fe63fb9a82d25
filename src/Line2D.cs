using System;
using UnityEngine;

/// <summary>
/// 2D segment from point0 to point1.
/// </summary>
[Serializable]
public struct Line2D
{
	public Vector2 point0;
	public Vector2 point1;

	public Line2D(Vector2 point0, Vector2 point1)
	{
		this.point0 = point0;
		this.point1 = point1;
	}

	/// <summary>
	/// Segment against segment. Parallel segments never intersect. Each segment counts its start
	/// and not its end, so a line through a shared corner of two edges hits only one of them.
	/// </summary>
	public bool CheckIntersection(Line2D other, out Vector2 point)
	{
		point = default(Vector2);

		Vector2 direction0 = point1 - point0;
		Vector2 direction1 = other.point1 - other.point0;
		float denominator = direction0.x * direction1.y - direction0.y * direction1.x;
		if (Mathf.Approximately(denominator, 0f))
			return false;

		Vector2 offset = other.point0 - point0;
		float t0 = (offset.x * direction1.y - offset.y * direction1.x) / denominator;
		float t1 = (offset.x * direction0.y - offset.y * direction0.x) / denominator;
		if (t0 < 0f || t0 >= 1f || t1 < 0f || t1 >= 1f)
			return false;

		point = point0 + direction0 * t0;
		return true;
	}

	public Vector2 GetClosestPoint(Vector2 point)
	{
		return GetClosestPoint(point0, point1, point);
	}

	/// <summary>
	/// Nearest point of the segment a..b, clamped to its ends.
	/// </summary>
	public static Vector2 GetClosestPoint(Vector2 a, Vector2 b, Vector2 point)
	{
		Vector2 ab = b - a;
		float sqrLength = ab.sqrMagnitude;
		if (sqrLength == 0f)
			return a;

		return a + ab * Mathf.Clamp01(Vector2.Dot(point - a, ab) / sqrLength);
	}

	/// <summary>
	/// True on the right-hand side of a..b (the clockwise perpendicular) or on the line, as
	/// IntLine2D.PointIsInside.
	/// </summary>
	public static bool PointIsInside(Vector2 a, Vector2 b, Vector2 point)
	{
		Vector2 direction = b - a;
		return Vector2.Dot(new Vector2(direction.y, -direction.x), point - a) >= 0f;
	}
}
