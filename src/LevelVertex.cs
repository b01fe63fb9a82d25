/*
 * A vertex stores its integer grid point and the indices of the vertices joined to it by edges
 * that lead in and follow out. Edges are looked up by the ordered pair of from and to vertex
 * indices. Writing point goes through SetPoint.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LevelVertex : LevelGeometry.LevelVertexInternal
{
	public IntVector2 point
	{
		get { return _point; }
		set { SetPoint(value); }
	}

	public int followingEdges { get { return _followingVertexIndices.Count; } }
	public int leadingEdges { get { return _leadingVertexIndices.Count; } }

	public bool isHub
	{
		get
		{
			if (_followingVertexIndices.Count != _leadingVertexIndices.Count)
			{
				return true;
			}

			if (_followingVertexIndices.Count > 2)
			{
				return true;
			}

			// With two edges in and two out, each leading index must match exactly one following
			// index: leading [3,7] against following [7,3] passes, but [3,8] gives a foundCount of
			// 2 for 8 and makes a hub. With one of each, the two indices must differ.
			for (int i = 0; i < _leadingVertexIndices.Count; i++)
			{
				var foundCount = 0;

				for (int j = 0; j < _followingVertexIndices.Count; j++)
				{
					if (_leadingVertexIndices[i] != _followingVertexIndices[j])
					{
						foundCount++;
					}
				}

				if (foundCount != 1)
				{
					return true;
				}
			}

			return false;
		}
	}

	public LevelVertex(IntVector2 point)
	{
		_leadingVertexIndices = new List<int>();
		_followingVertexIndices = new List<int>();
		_point = point;
	}

	public LevelEdge GetFollowingEdge(int index)
	{
		if (index < 0 || index >= _followingVertexIndices.Count)
		{
			return null;
		}

		return GetEdge(GetIndex(), _followingVertexIndices[index]);
	}

	public LevelEdge GetLeadingEdge(int index)
	{
		if (index < 0 || index >= _leadingVertexIndices.Count)
		{
			return null;
		}

		return GetEdge(_leadingVertexIndices[index], GetIndex());
	}

	public LevelVertex GetFollowingVertex(int index)
	{
		if (index < 0 || index >= _followingVertexIndices.Count)
		{
			return null;
		}

		return GetVertex(_followingVertexIndices[index]);
	}

	public LevelVertex GetLeadingVertex(int index)
	{
		if (index < 0 || index >= _leadingVertexIndices.Count)
		{
			return null;
		}

		return GetVertex(_leadingVertexIndices[index]);
	}

	public void Delete()
	{
		_levelGeometry.DeleteVertex(this, true);
	}

	public override int GetHashCode()
	{
		// Coordinates are XORed, so (3,5) and (5,3) both hash to 6.
		return point.x ^ point.y;
	}
}
