using System;
using UnityEngine;

/// <summary>
/// Shape of one height row of a rock: rotation (Euler degrees) and scale of the outline, and the
/// random height jitter and inward indent of its points.
/// </summary>
[Serializable]
public class RockSubdivisionConfiguration
{
	public Vector3 rotation;
	public float scale = 1f;
	public FloatRange perimeterPointHeightRange;
	public FloatRange perimeterPointIndentRange;
}
