/*
 * Joins each point to its previous one by a straight line; length, sampling, nearest-point queries
 * and drawing all use that segment. The ray query reduces to the position query by first finding
 * where the ray passes the line. Nearest positions are kept at least minimumPointDistance from
 * either end.
 */
using System;
using UnityEngine;

public class LinearPathPoint<T> : PathPoint<T> where T : LinearPathPoint<T>, new()
{
	public override float distance
	{
		get
		{
			// A point with no previous point (the first, unless the path loops) has no incoming
			// line, so its length is zero.
			if(previousPoint == null)
			{
				return 0f;
			}
			return Vector3.Distance(previousPoint.position, position);
		}
	}

	public override Vector3 GetPositionAtDistance(float distance)
	{
		// The base class's GetTimeAtDistance turns the distance into a time, which is then lerped
		// along the line.
		return GetPositionAtTime(GetTimeAtDistance(distance));
	}

	public override Vector3 GetPositionAtTime(float time)
	{
		if(previousPoint == null)
		{
			return position;
		}
		return Vector3.Lerp(previousPoint.position, position, time);
	}

	public override Vector3 GetNearestPosition(Vector3 targetPosition)
	{
		T prev = previousPoint;
		Vector3 position = this.position;

		if(prev == null)
		{
			// With no previous point, the result lies minimumPointDistance along the way to the
			// next point.
			return position + (nextPoint.position - position).normalized * _path.minimumPointDistance;
		}

		Vector3 point = Line.GetClosestPoint(prev.position, position, targetPosition);

		Vector3 prevTan = point - prev.position;
		// Results closer than minimumPointDistance to either end are pushed out to that distance.
		// Example: prev (0,0,0), this (10,0,0), minimum 1 and target (0.5,3,0) project to
		// (0.5,0,0), which moves to (1,0,0).
		if(prevTan.sqrMagnitude < _path.minimumPointDistance * _path.minimumPointDistance)
		{
			return prev.position + (position - prev.position).normalized * _path.minimumPointDistance;
		}

		Vector3 nextTan = point - position;
		if(nextTan.sqrMagnitude < _path.minimumPointDistance * _path.minimumPointDistance)
		{
			return position + (prev.position - position).normalized * _path.minimumPointDistance;
		}

		return point;
	}
	public override Vector3 GetNearestPosition(Ray ray, out float sqrDistance)
	{
		T prev = previousPoint;
		Vector3 position = this.position;
		Plane plane;
		if(prev == null)
		{
			// With no line to use, the plane faces the ray and passes through this point.
			plane = new Plane(-ray.direction, position);
		}
		else
		{
			Vector3 dir = (position - prev.position).normalized;
			if(dir.Approximately(ray.direction))
			{
				plane = new Plane(-dir, prev.position);
			}
			else if(dir.Approximately(-ray.direction))
			{
				plane = new Plane(dir, position);
			}
			else
			{
				Vector3 dirb = Vector3.Cross(dir, ray.direction).normalized;
				plane = new Plane(Vector3.Cross(dir, dirb), Vector3.Lerp(prev.position, position, 0.5f));
			}
		}

		float d;
		if(!plane.Raycast(ray, out d))
		{
			sqrDistance = float.PositiveInfinity;
			return position;
		}

		Vector3 posOnRay = ray.GetPoint(d);
		Vector3 point = GetNearestPosition(posOnRay);
		sqrDistance = Vector3.SqrMagnitude(point - posOnRay);
		return point;
	}

	public override float Draw(PathDrawer drawer, float startDistance)
	{
		Vector3 position = this.position;
		drawer.DrawPoint(position, _path.pointSize, drawer.pointColor);
		T prev = previousPoint;
		if(prev == null)
		{
			return 0f;
		}
		drawer.DrawLine(prev.position, position, drawer.interpolationColor);

		// Returns the running distance along the path after this point.
		return startDistance + this.distance;
	}
}

[Serializable]
public class LinearPathPoint : LinearPathPoint<LinearPathPoint>
{
}
