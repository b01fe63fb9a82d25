/*
 * A sector is a region made of one outer shape and a list of hole shapes, and its queries combine
 * the answers of each shape. A point is inside only if it is inside the outer shape and outside
 * every hole. Nearest-vertex and nearest-edge searches start from the outer shape, and a hole
 * replaces that result only when it is strictly closer. Changes to the floor height or the holes
 * register an undo before they mutate anything and then refresh the scene sector.
 */
using ClipperLib;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LevelSector : LevelGeometry.LevelSectorInternal
{
	public LevelShape		shape			{ get { return _shape; } }
	public List<LevelShape>	holes			{ get { return _holes; } }
	public SceneLevelSector	sceneSector		{ get { return _sceneSector; } }

	public int floorHeight
	{
		get { return _floorHeight;  }
		set
		{
			var newValue = value;

			// Setting the same height returns before registering an undo, so it produces neither
			// an empty undo step nor a scene refresh.
			if (_floorHeight == newValue)
			{
				return;
			}

			RegisterUndo("Set Sector Floor");
			_floorHeight = newValue;
			RefreshSceneSector(true, true);
		}
	}

	public Vector3 center { get { return _sceneSector.transform.position; } }
	public int index { get { return _index; } }

	public LevelSector() : base()
	{
		_holes = new List<LevelShape>();
	}

	public bool ContainsPoint(IntVector2 point)
	{
		if (_shape != null)
		{
			if (!_shape.ContainsPoint(point))
			{
				return false;
			}
		}
		else
		{
			// A sector without an outer shape contains no point.
			return false;
		}

		if (_holes != null)
		{
			for (int i = 0; i < _holes.Count; i++)
			{
				if (_holes[i].ContainsPoint(point))
				{
					return false;
				}
			}
		}

		return true;
	}

	/// <summary>
	/// Checks the outer shape first and then each hole in order, and returns null when the edge
	/// belongs to none of them.
	/// </summary>
	public LevelShape GetShapeForEdge(LevelEdge edge)
	{
		if (_shape.ContainsEdge(edge))
		{
			return _shape;
		}

		for (int i = 0; i < _holes.Count; i++)
		{
			if (_holes[i].ContainsEdge(edge))
			{
				return _holes[i];
			}
		}

		return null;
	}

	/// <summary>
	/// The outer outline is appended first and each hole after it, so the first list this adds
	/// always belongs to the outer shape.
	/// </summary>
	public void AddShapeIntPointsToList(List<List<IntPoint>> shapes)
	{
		shapes.Add(GetIntPointsFromShape(_shape));

		for (int i = 0; i < _holes.Count; i++)
		{
			shapes.Add(GetIntPointsFromShape(_holes[i]));
		}
	}

	public bool BordersSector(LevelSector sector)
	{
		if (_shape != null && _shape.BordersSector(sector))
		{
			return true;
		}

		if (_holes != null)
		{
			for (int i = 0; i < _holes.Count; i++)
			{
				if (_holes[i].BordersSector(sector))
				{
					return true;
				}
			}
		}

		return false;
	}

	public void AddBorderingEdgesToList(List<LevelEdge> borderingEdges, LevelSector sector)
	{
		// A sector never borders itself, so asking for edges shared with this sector adds nothing.
		if (sector == this)
		{
			return;
		}

		if (_shape != null)
		{
			_shape.AddBorderingEdgesToList(borderingEdges, sector);
		}

		if (_holes != null)
		{
			for (int i = 0; i < _holes.Count; i++)
			{
				_holes[i].AddBorderingEdgesToList(borderingEdges, sector);
			}
		}
	}

	public void AddBorderingEdgesToList(List<LevelEdge> borderingEdges, List<LevelSector> sectorGroup)
	{
		for (int i = 0; i < sectorGroup.Count; i++)
		{
			AddBorderingEdgesToList(borderingEdges, sectorGroup[i]);
		}
	}

	public LevelVertex GetNearestVertex(Vector2 point)
	{
		var nearest = _shape.GetNearestVertex(point);

		for (int i = 0; i < _holes.Count; i++)
		{
			var hole = _holes[i].GetNearestVertex(point);

			if (hole != null)
			{
				if (nearest == null)
				{
					nearest = hole;
				}
				else
				{
					// Vertex points are integers and are scaled by 1/32 to compare with the
					// world-space query point, so an integer point (64, 32) becomes (2, 1).
					var nearestVertex = nearest.point * 0.03125f;
					var holeVertex = hole.point * 0.03125f;

					if (Vector2.SqrMagnitude(point - holeVertex) < Vector2.SqrMagnitude(point - nearestVertex))
					{
						nearest = hole;
					}
				}
			}
		}

		return nearest;
	}

	public LevelEdge GetNearestEdge(Vector2 point, out Vector2 nearestPoint)
	{
		var nearest = _shape.GetNearestEdge(point, out Vector2 localNearestPoint);

		for (int i = 0; i < _holes.Count; i++)
		{
			var hole = _holes[i].GetNearestEdge(point, out Vector2 holeNearestPoint);

			if (hole != null)
			{
				if (nearest == null)
				{
					nearest = hole;
				}
				else
				{
					// A hole edge wins only when strictly closer, and its closest point then
					// replaces the stored one, so the returned point always belongs to the
					// returned edge.
					if (Vector2.SqrMagnitude(point - holeNearestPoint) < Vector2.SqrMagnitude(point - localNearestPoint))
					{
						nearest = hole;
						localNearestPoint = holeNearestPoint;
					}
				}
			}
		}

		nearestPoint = localNearestPoint;

		return nearest;
	}

	public void DeleteHole(LevelShape hole)
	{
		int index = -1;
		for (int i = 0; i < _holes.Count; i++)
		{
			// The loop does not stop at the first match, so if the same hole is listed twice, the
			// last occurrence is the one deleted.
			if (_holes[i] == hole)
			{
				index = i;
			}
		}

		// A hole this sector doesn't own returns before any undo is registered.
		if (index < 0)
		{
			return;
		}

		RegisterUndo("Delete Hole");
		DeleteHole(index);
		RefreshSceneSector(false, true);
	}

	public void Delete()
	{
		_levelGeometry.DeleteSector(this, true);
	}

	public override int GetHashCode()
	{
		return index;
	}
}
