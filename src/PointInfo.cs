using UnityEngine;

/// <summary>
/// Position and frame at a distance along a path.
/// </summary>
public struct PointInfo
{
	public Vector3 position;
	public Vector3 tangent;
	public Vector3 normal;
}
