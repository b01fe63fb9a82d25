using System;
using UnityEngine;

/// <summary>
/// One circular arc of an ArcSplinePathPoint's curve: center + axis0·cos θ + axis1·sin θ for θ
/// from 0 to angle. A radius of 0 marks a straight segment from center + axis0 to center − axis0.
/// </summary>
[Serializable]
public class ArcSplinePathPointSegment
{
	public Vector3 center;
	public Vector3 axis0;
	public Vector3 axis1;
	public float radius;
	public float angle;
	public float arcLength;

	/// <summary>
	/// A straight segment from start across between.
	/// </summary>
	public void SetCleared(Vector3 start, Vector3 between)
	{
		center = start + between * 0.5f;
		axis0 = between * -0.5f;
		axis1 = Vector3.zero;
		radius = 0f;
		angle = 0f;
		arcLength = between.magnitude;
	}
}
