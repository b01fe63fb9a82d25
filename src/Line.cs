/*
 * Finds the point on the segment from lineStart to lineEnd that lies closest to a given point. It
 * projects the point onto the infinite line, then clamps the result into the box spanned by the
 * two endpoints.
 */
using UnityEngine;

public struct Line {
	public static Vector3 GetClosestPoint(Vector3 lineStart, Vector3 lineEnd, Vector3 point) {
		// The projection parameter is dot(point − start, end − start) / |end − start|². A value of
		// 0 means start and 1 means end.
		var unclampedPos = ((point.x - lineStart.x) * (lineEnd.x - lineStart.x) +
							(point.y - lineStart.y) * (lineEnd.y - lineStart.y) +
							(point.z - lineStart.z) * (lineEnd.z - lineStart.z)) / Vector3.SqrMagnitude(lineEnd - lineStart);

		Vector3 closestPoint;
		closestPoint.x = lineStart.x + unclampedPos * (lineEnd.x - lineStart.x);
		closestPoint.y = lineStart.y + unclampedPos * (lineEnd.y - lineStart.y);
		closestPoint.z = lineStart.z + unclampedPos * (lineEnd.z - lineStart.z);

		var min = Vector3Extensions.Min(lineStart, lineEnd);
		var max = Vector3Extensions.Max(lineStart, lineEnd);

		// A projection beyond either end is pulled back to that endpoint. For example, start
		// (0,0,0), end (2,0,0) and point (3,1,0) give t = 1.5, so (3,0,0) becomes (2,0,0).
		return Vector3Extensions.Clamp(closestPoint, min, max);
	}
}
