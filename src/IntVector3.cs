using System;
using UnityEngine;

/// <summary>
/// Integer 3D point, rounded per axis from a Vector3; used as a dictionary key for merging
/// vertices.
/// </summary>
[Serializable]
public struct IntVector3
{
	public int x;
	public int y;
	public int z;

	public IntVector3(Vector3 point)
	{
		x = Mathf.RoundToInt(point.x);
		y = Mathf.RoundToInt(point.y);
		z = Mathf.RoundToInt(point.z);
	}

	public override bool Equals(object obj)
	{
		if (!(obj is IntVector3))
			return false;
		var other = (IntVector3)obj;
		return x == other.x && y == other.y && z == other.z;
	}

	public override int GetHashCode() { return x * 73856093 ^ y * 19349663 ^ z * 83492791; }
}
