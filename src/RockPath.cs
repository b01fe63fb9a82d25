/*
 * Holds plain value records describing subdivisions of a rock along horizontal and vertical axes.
 * Each constructor fills every field, and the horizontal record starts topHeightOffset at zero.
 */
using UnityEngine;

public struct RockHorizontalSubdivision
{
	public float x;
	public Vector2 position;
	public Vector2 normal;

	public float topHeightOffset;

	public RockHorizontalSubdivision (float x, Vector2 position, Vector2 normal)
	{
		this.x = x;
		this.position = position;
		this.normal = normal;

		this.topHeightOffset = 0;
	}
}
public struct RockVerticalSubdivision {
	public float y;

	public RockSubdivisionConfiguration configuration;

	public Quaternion additionalRotation;
	public float additionalScale;

	public RockVerticalSubdivision (float y,RockSubdivisionConfiguration configuration, Quaternion additionalRotation, float additionalScale)
	{
		this.y = y;
		this.configuration = configuration;
		this.additionalRotation = additionalRotation;
		this.additionalScale = additionalScale;
	}
}
