/*
 * Holds one 2D triangle intersection result: the side, the intersection point and a normalized
 * distance, all set together by the constructor.
 */
using UnityEngine;

public struct Triangle2DIntersection {
	public Triangle2DIntersectionSide side;
	public Vector2 intersectionPoint;
	public float normalizedIntersectionDistance;

	public Triangle2DIntersection(Triangle2DIntersectionSide side, Vector2 intersectionPoint, float normalizedIntersectionDistance) {
		this.side = side;
		this.intersectionPoint = intersectionPoint;
		this.normalizedIntersectionDistance = normalizedIntersectionDistance;
	}
}
