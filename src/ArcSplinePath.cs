using System;
using UnityEngine;

/// <summary>
/// Path whose points join their neighbours by pairs of circular arcs; the segment geometry comes
/// from ArcSplinePathPoint.
/// </summary>
public class ArcSplinePath<T> : Path<T> where T : ArcSplinePathPoint<T>, new()
{
}

[Serializable]
public class ArcSplinePath : ArcSplinePath<ArcSplinePathPoint>
{
	/// <summary>
	/// Points added at either end copy the neighbouring end's rotation; inserted ones take the
	/// curve's tangent where the point at index passes closest.
	/// </summary>
	protected override void ConfigureAddedPoint(ArcSplinePathPoint point, int index)
	{
		if(index == 0)
		{
			point.SetRotation(_points[0].rotation, false, false);
		}
		else if(index >= _points.Count)
		{
			point.SetRotation(_points[_points.Count - 1].rotation, false, false);
		}
		else
		{
			float pointDistance = _points[index].GetNearestDistance(point.position);
			Quaternion rotation = Quaternion.LookRotation(_points[index].GetInfoAtDistance(pointDistance).tangent);
			point.SetRotation(rotation, false, false);
		}
	}
}
