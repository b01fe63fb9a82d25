/*
 * A shape is a closed loop of edge ids, each resolved through GetEdge. Its point and shape tests
 * use even-odd ray casting: for each edge crossing a point's y, an intersection left of the point
 * flips an inside flag. Points lying on an edge count as inside. Neighbor queries follow each
 * edge's reverse edge to the sector on the other side. Distance queries take world-space points,
 * scale them by 32 onto the integer grid and scale results back by 1/32.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class LevelShape : LevelGeometry.LevelShapeInternal
{
	public int		edges	{ get { return _edgeIds.Count; } }
	public LevelEdge this[int i]
	{
		get
		{
			// An out-of-range index logs a message and returns null instead of throwing.
			if (i < 0 || i >= _edgeIds.Count)
			{
				Debug.Log("Bad Index");
				return null;
			}

			if (GetEdge(_edgeIds[i]) == null)
			{
				Debug.Log(_edgeIds[i]);
			}
			return GetEdge(_edgeIds[i]);
		}
	}

	public bool ContainsPoint(IntVector2 point)
	{
		bool inside = false;

		for (int i = 0; i < _edgeIds.Count; i++)
		{
			var edge = GetEdge(_edgeIds[i]);
			var line = edge.line;

			if (line.PointIsOnLine(point))
			{
				return true;
			}
			else
			{
				// For example, if a square's left and right edges report crossings at x=0 and x=10
				// for y=5, the point (5,5) flips once and is inside, while (15,5) flips twice and
				// is outside.
				if (line.XIntersect((float)point.y, out float intersection))
				{
					if (intersection < point.x)
					{
						inside = !inside;
					}
				}
			}
		}

		return inside;
	}

	public bool ContainsEdge(LevelEdge edge)
	{
		var id = GetEdgeId(edge);

		for (int i = 0; i < _edgeIds.Count; i++)
		{
			if (_edgeIds[i] == id)
			{
				return true;
			}
		}

		return false;
	}

	public bool OverlapsShape(IntVector2[] shape)
	{
		// An empty outline never overlaps.
		if (shape.Length == 0)
		{
			return false;
		}

		bool outside = true;

		// Starting from the last point makes the first segment run from the last point to the
		// first, which closes the outline.
		IntVector2 lastPoint = shape[shape.Length - 1];

		for (int i = 0; i < shape.Length; i++)
		{
			var currentLine = new IntLine2D(lastPoint, shape[i]);
			bool inside = false;
			bool onEdge = false;

			for (int j = 0; j < _edgeIds.Count; j++)
			{
				var edge = GetEdge(_edgeIds[j]);
				var line = edge.line;

				// We overlap, since we're sharing some of the same edge
				if (line.Overlaps(currentLine, false))
				{
					return true;
				}

				// We intersect, since we're above or below this edge
				if (line.CheckIntersection(currentLine))
				{
					return true;
				}
				
				// We're outside of this shape, as long as we aren't altogether contained in one of the segments
				if (outside)
				{
					// This flag latches: once any check yields false it stays false for both
					// loops, and it becomes the result when no segment returns early.
					outside = currentLine.PointIsInside(line.point0);
				}

				// Since we're not overlapping or intersecting, we're either outside or in the shape. Use our point
				// Test to see which one we are.
				if (!onEdge)
				{
					if (line.PointIsOnLine(currentLine.point0))
					{
						onEdge = true;
					}

					if (line.XIntersect((float)currentLine.point0.y, out float intersection))
					{
						if (intersection < currentLine.point0.x)
						{
							inside = !inside;
						}
					}
				}
			}

			// A segment start strictly inside this shape means overlap, but a start lying on the
			// boundary does not decide the result by itself.
			if (inside && !onEdge)
			{
				return true;
			}

			lastPoint = shape[i];
		}

		return outside;
	}

	/// <summary>
	/// Requires every point to be inside or on the boundary, so an empty array yields true.
	/// </summary>
	public bool ContainsShape(IntVector2[] shape)
	{
		for (int i = 0; i < shape.Length; i++)
		{
			bool inside = false;

			for (int j = 0; j < _edgeIds.Count; j++)
			{
				var edge = GetEdge(_edgeIds[j]);
				var line = edge.line;

				if (line.PointIsOnLine(shape[i]))
				{
					inside = true;
					break;
				}
				else
				{
					if (line.XIntersect((float)shape[i].y, out float intersection))
					{
						if (intersection < shape[i].x)
						{
							inside = !inside;
						}
					}
				}
			}

			if (!inside)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Returns true as soon as any start vertex of the other shape's edges is inside or on this
	/// shape.
	/// </summary>
	public bool ContainsShape(LevelShape shape)
	{
		for (int i = 0; i < shape.edges; i++)
		{
			LevelEdge edge = shape[i];

			if (ContainsPoint(edge.vertex0.point))
			{
				return true;
			}
		}

		return false;
	}

	public void AddNeighboringSectorsToList(List<LevelSector> sectors)
	{
		for (int i = 0; i < _edgeIds.Count; i++)
		{
			var edge = GetEdge(_edgeIds[i]).reverse;

			if (edge != null)
			{
				var sector = edge.sector;

				if (sector != null)
				{
					// The linear Contains check keeps each neighbor sector in the list once.
					if (!sectors.Contains(sector))
					{
						sectors.Add(sector);
					}
				}
			}
		}
	}

	public void AddNeighboringSectorsToDictionary(Dictionary<LevelSector, int> sectors)
	{
		for (int i = 0; i < _edgeIds.Count; i++)
		{
			var edge = GetEdge(_edgeIds[i]).reverse;

			if (edge != null)
			{
				var sector = edge.sector;

				if (sector != null)
				{
					if (!sectors.ContainsKey(sector))
					{
						// Counts the shared edges per neighbor, so two edges bordering sector S
						// give S a count of 2. Existing entries are incremented, so counts
						// accumulate across calls.
						sectors.Add(sector, 1);
					}
					else
					{
						sectors[sector]++;
					}
				}
			}
		}
	}

	public bool BordersSector(LevelSector sector)
	{
		for (int i = 0; i < _edgeIds.Count; i++)
		{
			var edge = GetEdge(_edgeIds[i]).reverse;

			if (edge != null)
			{
				if (edge.sector == sector)
				{
					return true;
				}
			}
		}

		return false;
	}

	public void AddBorderingEdgesToList(List<LevelEdge> borderingEdges, LevelSector sector)
	{
		for (int i = 0; i < _edgeIds.Count; i++)
		{
			var edge = GetEdge(_edgeIds[i]);
			var reverse = edge.reverse;

			if (reverse != null && reverse.sector == sector)
			{
				// Adds this shape's own edge, not its reverse.
				borderingEdges.Add(edge);
			}
		}
	}

	public LevelVertex GetNearestVertex(Vector2 point)
	{
		LevelVertex nearest = null;
		var nearestSqrMagnitude = float.MaxValue;

		for (int i = 0; i < _edgeIds.Count; i++)
		{
			var localVertex = GetEdge(_edgeIds[i]).vertex0;
			var localVertexPoint = localVertex.point * 0.03125f;
			var localSqrMagnitude = Vector2.SqrMagnitude(point - localVertexPoint);

			if (localSqrMagnitude < nearestSqrMagnitude)
			{
				nearest = localVertex;
				nearestSqrMagnitude = localSqrMagnitude;
			}
		}

		return nearest;
	}

	public LevelEdge GetNearestEdge(Vector2 point, out Vector2 nearestPoint)
	{
		// Scales the world point onto the integer grid, so (1.5, 2) becomes (48, 64).
		var intPoint = new IntVector2(point * 32f);
		LevelEdge nearest = null;
		nearestPoint = Vector2.zero;
		var nearestSqrMagnitude = float.MaxValue;

		for (int i = 0; i < _edgeIds.Count; i++)
		{
			var localEdge = GetEdge(_edgeIds[i]);
			var localEdgePoint = localEdge.line.GetClosestPoint(intPoint) * 0.03125f;
			var localSqrMagnitude = Vector2.SqrMagnitude(localEdgePoint - point);

			// The comparison is strict, so on a tie the earliest edge in the loop wins.
			if (localSqrMagnitude < nearestSqrMagnitude)
			{
				nearest = localEdge;
				nearestPoint = localEdgePoint;
				nearestSqrMagnitude = localSqrMagnitude;
			}
		}

		return nearest;
	}
}
