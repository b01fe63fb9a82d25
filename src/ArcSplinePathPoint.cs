/*
 * Stores a path point's tangent as a rotation. Refresh builds the curve that reaches this point
 * from the previous one as two circular arcs that meet at a junction: _segment0 leaves the
 * previous point along its tangent, and _segment1 arrives at this point along its own tangent.
 * Distance, sampling, nearest-point queries and drawing all read the segment fields that Refresh
 * fills, so Refresh has to run after positions or tangents change. A segment with zero radius is a
 * straight line, stored as its midpoint plus a half-length axis. Every tangent passes through
 * ClampRotation, so it honours the path's axis constraint.
 */
using System;
using Utilities.Extensions;
using UnityEngine;

[Serializable]
public class ArcSplinePathPoint<T> : PathPoint<T>
	where T : ArcSplinePathPoint<T>, new()
{
	[HideInInspector]
	[SerializeField]
	protected ArcSplinePathPointSegment _segment0;
	[HideInInspector]
	[SerializeField]
	protected ArcSplinePathPointSegment _segment1;
	[HideInInspector]
	[SerializeField]
	protected float _centerDistance = 1f;
	[HideInInspector]
	[SerializeField]
	protected Quaternion _rotation;
	[HideInInspector]
	[SerializeField]
	protected bool _manuallySetDistance = false;

	public override float distance
	{
		get
		{
			// Curve length from the previous point to this one; Refresh fills both arc lengths.
			return _segment0.arcLength + _segment1.arcLength;
		}
	}
	public Quaternion rotation
	{
		get
		{
			return _rotation;
		}
	}
	public Vector3 eulerAngles
	{
		get
		{
			return _rotation.eulerAngles;
		}
	}
	public Vector3 tangent
	{
		get
		{
			return _rotation * Vector3.forward;
		}
	}
	public bool manuallySetDistance
	{
		get
		{
			return _manuallySetDistance;
		}
	}
	public float centerDistance
	{
		get
		{
			return _centerDistance;
		}
	}

	public virtual void SetRotation(Quaternion newRotation, bool refreshPath, bool registerUndo)
	{
		// Clamping comes before the comparison, so a rotation that differs only in the constrained
		// component counts as unchanged and skips the refresh.
		newRotation = ClampRotation(newRotation);
		if(newRotation == _rotation)
		{
			return;
		}

		_rotation = newRotation;
		if(refreshPath)
		{
			_path.Refresh();
		}
	}
	public virtual void SetEulerAngles(Vector3 newEulerAngles, bool refreshPath, bool registerUndo)
	{
		SetRotation(Quaternion.Euler(newEulerAngles), refreshPath, registerUndo);
	}
	public virtual void SetTangent(Vector3 newTangent, bool refreshPath, bool registerUndo)
	{
		SetRotation(Quaternion.LookRotation(newTangent), refreshPath, registerUndo);
	}

	public override void Refresh()
	{
		base.Refresh();
		// Re-applying the current tangent runs it through ClampRotation, so a change to the path's
		// constraints is picked up before the tangent is used below.
		SetTangent(tangent, false, false);

		if(_segment0 == null)
		{
			_segment0 = new ArcSplinePathPointSegment();
		}
		if(_segment1 == null)
		{
			_segment1 = new ArcSplinePathPointSegment();
		}

		// A point with no previous point keeps its segments but gets no geometry.
		var prevPoint = (ArcSplinePathPoint<T>) previousPoint;
		if(prevPoint == null)
		{
			return;
		}

		Vector3 prevPointPosition = prevPoint._position;
		Vector3 nextPointPosition = _position;

		Vector3 between = nextPointPosition - prevPointPosition;
		float betweenSqr = Vector3.Dot(between, between);

		// Coincident points give no direction to build arcs from, so both segments are reset.
		if(Mathf.Approximately(betweenSqr, 0f))
		{
			_segment0.SetCleared(prevPointPosition, between);
			_segment1.SetCleared(prevPointPosition, between);
			return;
		}

		Vector3 prevPointTangent = prevPoint.tangent;
		Vector3 nextPointTangent = tangent;

		Vector3 mid;
		float signedRadius;
		// With a fixed length d0 = _centerDistance from the previous point, solving |between -
		// d0*t0 - d1*t1| = d0 + d1 for the next length d1 gives the fraction below. mid then
		// splits the two control points in the ratio d0 : d1. If the denominator is zero, d1 is
		// infinite and mid falls back to the previous point.
		if(_manuallySetDistance)
		{
			float prevTangent = _centerDistance;
			Vector3 prevCenter = prevPointPosition + prevPointTangent * _centerDistance;

			float nextTangent = Vector3.Dot(between, nextPointTangent) - prevTangent * (Vector3.Dot(prevPointTangent, nextPointTangent) - 1f);
			float signedNextTangent = ((0.5f * Vector3.Dot(between, between)) - (prevTangent * Vector3.Dot(between, prevPointTangent))) / nextTangent;
			Vector3 nextCenter = nextPointPosition + nextPointTangent * -signedNextTangent;
			if(!float.IsInfinity(signedNextTangent))
			{
				mid = prevCenter * (signedNextTangent / (prevTangent + signedNextTangent)) + nextCenter * (prevTangent / (prevTangent + signedNextTangent));
			}
			else
			{
				mid = prevPointPosition;
			}
			signedRadius = signedNextTangent;
		}
		else
		{
			// Otherwise both tangent lengths equal d. Requiring the control points p0 + d*t0 and
			// p1 - d*t1 to be 2d apart gives a*d^2 + 2*dot*d - betweenSqr = 0, with a = 2(1 -
			// t0·t1).
			Vector3 tangentSum = prevPointTangent + nextPointTangent;
			float dot = Vector3.Dot(between, tangentSum);

			float dotTangent = Vector3.Dot(prevPointTangent, nextPointTangent);
			float a = 2f * (1f - dotTangent);
			// When a is near zero the tangents point the same way, and the quadratic drops to the
			// linear d = betweenSqr / (4 * between·t1).
			if(Mathf.Approximately(a,0f))
			{
				float dotBetweenTarget = Vector3.Dot(between, nextPointTangent);
				// For parallel tangents at right angles to the chord, the curve is two semicircles
				// of radius a quarter of the chord, centred on the chord's quarter points and
				// turning opposite ways.
				if(Mathf.Approximately(Mathf.Abs(dotBetweenTarget), 0f))
				{
					float distance = Mathf.Sqrt(betweenSqr);
					float distanceReciprocal = 1f / betweenSqr;

					Vector3 am = Vector3.Cross(Vector3.Cross(between, nextPointTangent), between);
					Vector3 dimHalfHalf = between * -0.25f;
					float amScale = distance * 0.25f;

					_segment0.center = prevPointPosition - dimHalfHalf;
					_segment0.radius = amScale;
					_segment0.axis0 = dimHalfHalf;
					_segment0.axis1 = am * amScale * distanceReciprocal;
					_segment0.angle = Mathf.PI;
					_segment0.arcLength = Mathf.PI * amScale;

					_segment1.center = nextPointPosition + dimHalfHalf;
					_segment1.radius = amScale;
					_segment1.axis0 = dimHalfHalf * -1f;
					_segment1.axis1 = am * -amScale * distanceReciprocal;
					_segment1.angle = Mathf.PI;
					_segment1.arcLength = Mathf.PI * amScale;
					return;
				}
				else
				{
					// Example: p0 (0,0,0), p1 (2,0,0) and both tangents (1,0,0) give d = 4 / (4*2)
					// = 0.5 and mid (1,0,0). ComputeArcSegmentValues then finds pointToMid along
					// each tangent and makes both segments straight halves of length 1.
					signedRadius = betweenSqr / (4 * dotBetweenTarget);
				}
			}
			else
			{
				// Quadratic equation output version
				float b = a * betweenSqr + (dot * dot);
				// With a > 0 and unit tangents, b is at least dot*dot, so this root is zero or
				// positive.
				signedRadius = (-dot + Mathf.Sqrt(b)) / a;
			}

			// The junction is the midpoint of the two control points p0 + d*t0 and p1 - d*t1.
			mid = ((prevPointTangent - nextPointTangent) * signedRadius + nextPointPosition + prevPointPosition) * 0.5f;
		}

		Vector3 prevPointMidVec = mid - prevPointPosition;
		Vector3 nextPointMidVec = mid - nextPointPosition;

		// Each arc is fitted from its own end point and tangent to the shared junction, so the two
		// arcs meet there.
		ComputeArcSegmentValues(_segment0, prevPointPosition, prevPointTangent, prevPointMidVec);
		ComputeArcSegmentValues(_segment1, nextPointPosition, nextPointTangent, nextPointMidVec);

		// A negative tangent length puts the control points behind the tangents, so each arc goes
		// the long way round: its angle is swapped for the rest of a full turn, keeping its sign.
		if(signedRadius < 0)
		{
			_segment0.angle = Mathf.Sign(_segment0.angle) * Mathf.PI * 2 - _segment0.angle;
			_segment1.angle = Mathf.Sign(_segment1.angle) * Mathf.PI * 2 - _segment1.angle;
		}

		// axis0 is the radius vector to the start and axis1 is the tangent scaled to the radius,
		// so center + axis0*cos(a) + axis1*sin(a) traces the arc. For a straight segment, axis0 is
		// instead half the line, from its middle to the end point.
		_segment0.axis0 = prevPointPosition - _segment0.center;
		_segment0.axis1 = prevPointTangent * _segment0.radius;
		// A straight segment measures the chord to the junction; an arc measures radius times the
		// swept angle.
		_segment0.arcLength = _segment0.radius == 0f ? Vector3.Magnitude(prevPointMidVec) : Mathf.Abs(_segment0.radius * _segment0.angle);

		_segment1.axis0 = nextPointPosition - _segment1.center;
		_segment1.axis1 = nextPointTangent * _segment1.radius;
		_segment1.arcLength = _segment1.radius == 0f ? Vector3.Magnitude(nextPointMidVec) : Mathf.Abs(_segment1.radius * _segment1.angle);
	}

	public override Vector3 GetPositionAtTime(float time)
	{
		// Time 0..1 maps linearly onto distance across both arcs.
		return GetPositionAtDistance(time * distance);
	}
	public override Vector3 GetPositionAtDistance(float distance)
	{
		if(previousPoint == null)
		{
			return position;
		}

		float t;
		// Distances below the first arc's length fall on segment0; the rest fall on segment1.
		if(distance < _segment0.arcLength)
		{
			t = distance / _segment0.arcLength;
			if(_segment0.radius == 0f)
			{
				// Straight case: t = 0 gives center + axis0, the previous point, and t = 1 gives
				// the junction.
				return _segment0.center + _segment0.axis0 * ((-t * 2f) + 1f);
			}
			return PointOnSegment(_segment0, t);
		}
		else
		{
			// segment1 is stored from this point backwards, so the angle parameter runs from -1 at
			// the junction to 0 at this point. The straight case maps t 0..1 from center - axis0
			// to center + axis0.
			t = (distance - _segment0.arcLength) / _segment1.arcLength;

			if(_segment1.radius == 0f)
			{
				return _segment1.center + _segment1.axis0 * ((t * 2f) - 1f);
			}
			return PointOnSegment(_segment1, -(1f - t));
		}
	}

	public PointInfo GetInfoAtTime(float time)
	{
		return GetInfoAtDistance(time * distance);
	}
	public PointInfo GetInfoAtDistance(float distance)
	{
		if(previousPoint == null)
		{
			return default(PointInfo);
		}

		if(distance < _segment0.arcLength)
		{
			float t = distance / _segment0.arcLength;
			if(_segment0.radius == 0f)
			{
				PointInfo info;
				info = default(PointInfo);
				info.position = _segment0.center + _segment0.axis0 * ((-t * 2f) + 1f);
				info.tangent = -_segment0.axis0.normalized;
				// On a straight piece the tangent points from the previous point toward the
				// junction. A vertical tangent would cross with up to zero, so right is used as
				// the normal.
				if(Mathf.Abs(info.tangent.y) == 1f)
				{
					info.normal = Vector3.right;
				}
				else
				{
					info.normal = Vector3.Cross(info.tangent, Vector3.up).normalized;
				}
				return info;
			}
			return InfoOnSegment(_segment0, t, 1f);
		}
		else
		{
			distance = (distance - _segment0.arcLength) / _segment1.arcLength;

			if(_segment1.radius == 0f)
			{
				PointInfo info;
				info = default(PointInfo);
				info.position = _segment1.center + _segment1.axis0 * ((distance * 2f) - 1f);
				info.tangent = _segment1.axis0.normalized;
				if(Mathf.Abs(info.tangent.y) == 1f)
				{
					info.normal = Vector3.right;
				}
				else
				{
					info.normal = Vector3.Cross(info.tangent, Vector3.up).normalized;
				}
				return info;
			}
			return InfoOnSegment(_segment1, -(1f - distance), -1f);
		}
	}

	public float GetNearestDistance(Vector3 position)
	{
		float distance;
		// Segment0 gives a distance from the previous point. Segment1 is measured backwards from
		// this point, so its result is subtracted from the total. A position beside neither arc
		// gives 0.
		if(NearestDistanceAlongSegment(_segment0, position, false, out distance))
		{
			return distance;
		}
		if(NearestDistanceAlongSegment(_segment1, position, true, out distance))
		{
			return this.distance - distance;
		}
		return 0f;
	}
	
	public override Vector3 GetNearestPosition(Vector3 position)
	{
		return Vector3.zero;
	}
	public override Vector3 GetNearestPosition(Ray ray, out float distance)
	{
		// A point with no incoming curve reports MaxValue as its distance and returns its own
		// position.
		if(_index == 0)
		{
			distance = float.MaxValue;
			return position;
		}
		float distance0;
		Vector3 position0 = NearestPointOnSegment(_segment0, ray, false, out distance0);
		float distance1;
		Vector3 position1 = NearestPointOnSegment(_segment1, ray, true, out distance1);

		// Whichever segment lies closer to the ray, by squared distance, is returned.
		if(distance0 < distance1)
		{
			distance = distance0;
			return position0;
		}
		else
		{
			distance = distance1;
			return position1;
		}
	}
	
	public override float Draw(PathDrawer drawer, float startDistance)
	{
		float pointSize = _path.pointSize;
		drawer.DrawPoint(position, _path.pointSize, drawer.pointColor);
		drawer.DrawLine(position, position + tangent * 5f * _path.pointSize, drawer.pointColor);
		if(previousPoint == null)
		{
			return 0f;
		}

		// Dots are spaced pointSize apart along the curve, starting at startDistance. The return
		// value is the offset into the next point's curve where that spacing continues. Example:
		// distance 10, startDistance 0.5 and pointSize 2 give count 4, dots at 0.5, 2.5, 4.5, 6.5
		// and 8.5, lastDistance 1.5, and a return of 0.5, so the next dot lands 2 past 8.5.
		float totalDistance = this.distance - startDistance;
		int count = Mathf.FloorToInt(totalDistance / pointSize);
		float lastDistance = totalDistance - (count * pointSize);

		float startTime = startDistance / this.distance;
		float incrementTime = pointSize / this.distance;
		float pointInterpSize = _path.pointSize * 0.25f;

		for(int i = 0; i <= count; i++)
		{
			float time = startTime + i * incrementTime;
			drawer.DrawPoint(GetPositionAtTime(time), pointInterpSize, drawer.interpolationColor);
		}

		return pointSize - lastDistance;
	}

	protected void ComputeArcSegmentValues(ArcSplinePathPointSegment s, Vector3 point, Vector3 tangent, Vector3 pointToMid)
	{
		// The centre lies along centerOffset, the part of pointToMid at right angles to the
		// tangent, within the plane of the tangent and pointToMid.
		Vector3 axis = Vector3.Cross(pointToMid, tangent);
		Vector3 centerOffset = Vector3.Cross(tangent, axis); // Offset from point to center

		float a = 2f * Vector3.Dot(centerOffset, pointToMid);
		// If the junction lies on the tangent line there is no circle, so the segment becomes
		// straight, with radius 0 and its centre halfway along.
		if(Mathf.Approximately(Mathf.Abs(a), 0f))
		{
			s.center = point + pointToMid * 0.5f;
			s.radius = 0f;
			s.angle = 0f;
			return;
		}

		// The centre must be as far from the point as from the junction: |k*o| = |k*o - m| gives k
		// = (m·m) / (2*o·m).
		float centerDistance = Vector3.Dot(pointToMid, pointToMid) / a;
		Vector3 center = point + centerOffset * centerDistance;

		float oMag = Vector3.Magnitude(centerOffset);
		float radius = Mathf.Abs(centerDistance * oMag);

		float angle;
		if(Mathf.Approximately(radius, 0f))
		{
			angle = 0;
		}
		else
		{
			// The angle is taken between the unit radius vectors to the point and to the junction
			// (point - center + pointToMid = mid - center); its sign follows dotDir.
			float radiusReciprocal = 1f / radius;
			Vector3 am0 = (point - center);
			Vector3 am1 = am0 * radiusReciprocal;
			am0 += pointToMid;
			am0 *= radiusReciprocal;
			float dotDir = Vector3.Dot(centerOffset, pointToMid);
			angle = Mathf.Acos(Vector3.Dot(am1, am0)) * Mathf.Sign(dotDir);
		}

		s.center = center;
		s.radius = radius;
		s.angle = angle;
	}

	protected Vector3 PointOnSegment(ArcSplinePathPointSegment s, float t)
	{
		// A zero-length segment collapses to its start point.
		if(Mathf.Approximately(s.arcLength, 0f))
		{
			return s.center + s.axis0;
		}

		float s_t = s.angle * t;
		float sinT = Mathf.Sin(s_t);
		float cosT = Mathf.Cos(s_t);
		return s.center + s.axis0 * cosT + s.axis1 * sinT;
	}
	protected PointInfo InfoOnSegment(ArcSplinePathPointSegment s, float t, float d)
	{
		if(Mathf.Approximately(s.arcLength, 0f))
		{
			return new PointInfo()
			{
				position = s.center + s.axis0,
				tangent = s.axis1.normalized,
				normal = Vector3.right
			};
		}

		float s_t = s.angle * t;
		float sinT = Mathf.Sin(s_t);
		float cosT = Mathf.Cos(s_t);
		// point is the radius vector at the sampled angle. It is returned as the normal, and
		// crossing the arc's plane axis with it gives the direction of travel.
		Vector3 point = s.axis0 * cosT + s.axis1 * sinT;
		Vector3 normal = Vector3.Cross(s.axis0, s.axis1);

		return new PointInfo()
		{
			position = s.center + point,
			normal = point,
			tangent = Vector3.Cross(normal, point).normalized
		};
	}

	protected Vector3 NearestPointOnSegment(ArcSplinePathPointSegment segment, Vector3 position)
	{
		// Projects position onto the arc's plane and takes the direction from the centre to that
		// projection.
		Vector3 axis = Vector3.Cross(segment.axis0, segment.axis1).normalized;
		Vector3 direction = (new Plane(axis, segment.center).NearestPointOnPlane(position) - segment.center).normalized;

		float cangle = Vector3.Angle(segment.axis0, direction) * Mathf.Deg2Rad;
		if(Vector3.Dot(Vector3.Cross(segment.axis0, axis).normalized, direction) < 0f)
		{
			cangle = Mathf.PI * 2 - cangle;
		}


		float t = cangle / segment.arcLength;
		direction = Vector3.Slerp(segment.axis0.normalized, segment.axis1.normalized, t);

		return segment.center + direction * segment.radius;
	}
	protected Vector3 NearestPointOnSegment(ArcSplinePathPointSegment segment, Ray ray, bool reverse, out float sqrDistance)
	{
		// Straight segments go to the line version. For segment1 the ends are swapped, so the line
		// runs from this point toward the junction.
		if(segment.radius == 0f)
		{
			Vector3 p0 = segment.center - segment.axis0;
			Vector3 p1 = segment.center + segment.axis0;

			if(reverse)
			{
				return NearestPointOnLine(p1, p0, ray, out sqrDistance);
			}
			else
			{
				return NearestPointOnLine(p0, p1, ray, out sqrDistance);
			}
		}

		// Flipping the plane normal for segment1 makes its angles count in the opposite sense,
		// matching its backward storage.
		Vector3 axis = Vector3.Cross(segment.axis0, segment.axis1).normalized;
		if(reverse)
		{
			axis *= -1f;
		}
		Plane p = new Plane(axis, segment.center);
		float d;
		// A ray parallel to the arc's plane never hits it; this point's position is returned with
		// MaxValue as the distance.
		if(!p.Raycast(ray, out d))
		{
			sqrDistance = float.MaxValue;
			return position;
		}

		Vector3 rayPoint = ray.GetPoint(d);
		Vector3 direction = (rayPoint - segment.center).normalized;

		// The angle from axis0 to the hit is made to run 0..360 degrees by checking which side of
		// axis0 the hit lies on.
		float cangle = Vector3.Angle(segment.axis0.normalized, direction);
		if(Vector3.Dot(Vector3.Cross(segment.axis0.normalized, axis).normalized, direction) > 0f)
		{
			cangle = 360f - cangle;
		}

		float distAngle = segment.angle * Mathf.Rad2Deg;
		// mid lies halfway round the gap that the arc leaves uncovered. Angles beyond it become
		// negative, so the clamp picks the nearer end. Example: a 90° arc gives mid 225, so a hit
		// at 300° becomes -60° and clamps to the start, while a hit at 200° clamps to the end at
		// 90°.
		float mid = Mathf.Lerp(distAngle, 360f, 0.5f);

		if(cangle > mid)
		{
			cangle -= 360f;
		}

		direction = Quaternion.AngleAxis(Mathf.Clamp(cangle, 0f, distAngle), axis) * segment.axis0.normalized;
		Vector3 point = segment.center + direction * segment.radius;

		// This is the squared distance to where the ray meets the arc's plane.
		sqrDistance = Vector3.SqrMagnitude(point - rayPoint);
		return point;
	}
	protected bool NearestDistanceAlongSegment(ArcSplinePathPointSegment segment, Vector3 position, bool reverse, out float distance)
	{
		if(segment.radius == 0f)
		{
			Vector3 p0 = segment.center - segment.axis0;
			Vector3 p1 = segment.center + segment.axis0;
			if(reverse)
			{
				Vector3 nearest = NearestPointOnLine(p1, p0, position);
				distance = Vector3.Distance(nearest, p1);
			}
			else
			{
				Vector3 nearest = NearestPointOnLine(p0, p1, position);
				distance = Vector3.Distance(nearest, p1);
			}

			// A projection outside the segment, or exactly on an end, counts as not found, so
			// GetNearestDistance moves on.
			if(distance >= segment.arcLength || distance <= 0f)
			{
				return false;
			}
			return true;
		}

		Vector3 axis = Vector3.Cross(segment.axis0, segment.axis1).normalized;
		if(reverse)
		{
			axis *= -1f;
		}
		Vector3 direction = (new Plane(axis, segment.center).NearestPointOnPlane(position) - segment.center).normalized;

		float cangle = Vector3.Angle(segment.axis0.normalized, direction);
		if(Vector3.Dot(Vector3.Cross(segment.axis0.normalized, axis).normalized, direction) > 0f)
		{
			cangle = 360f - cangle;
		}

		float distAngle = segment.angle * Mathf.Rad2Deg;
		float mid = Mathf.Lerp(distAngle, 360f, 0.5f);

		if(cangle > mid)
		{
			cangle -= 360f;
		}

		distance = 0f;
		// Here angles outside the arc are rejected rather than clamped.
		if(cangle < 0f)
		{
			return false;
		}
		if(cangle > distAngle)
		{
			return false;
		}

		// Arc length for cangle degrees: 2πr * cangle/360, which is the radius times the angle in
		// radians.
		distance = 2f * Mathf.PI * segment.radius * (cangle / 360f);
		return true;
	}

	protected virtual Vector3 NearestPointOnLine(Vector3 point0, Vector3 point1, Vector3 position)
	{
		return Line.GetClosestPoint(point0, point1, position);
	}
	protected virtual Vector3 NearestPointOnLine(Vector3 point0, Vector3 point1, Ray ray, out float sqrDistance)
	{
		// We want the shortest distance to the ray, so we need to get the plane that shares the line and ray
		
		Vector3 dir = (point1 - point0).normalized;

		Plane plane;
		// A line parallel to the ray would give a zero cross product, so a plane at right angles
		// to the line, through one of its ends, is used instead.
		if(dir.Approximately(ray.direction))
		{
			plane = new Plane(-dir, point0);
		}
		else if(dir.Approximately(-ray.direction))
		{
			plane = new Plane(dir, point1);
		}
		else
		{
			// Otherwise the plane holds the line, and its normal is the part of the ray direction
			// at right angles to the line, so the ray crosses the plane where it passes the line.
			Vector3 dirb = Vector3.Cross(dir, ray.direction).normalized;
			plane = new Plane(Vector3.Cross(dir, dirb), Vector3.Lerp(point0, point1, 0.5f));
		}

		float d;
		if(!plane.Raycast(ray, out d))
		{
			// With no crossing, the distance is infinite and the line's start is returned.
			sqrDistance = float.PositiveInfinity;
			return point0;
		}

		Vector3 rayPoint = ray.GetPoint(d);
		Vector3 point = NearestPointOnLine(point0, point1, rayPoint);
		sqrDistance = Vector3.SqrMagnitude(point - rayPoint);
		return point;
	}

	protected virtual Quaternion ClampRotation(Quaternion rotation)
	{
		// Zeroing the constrained axis keeps the tangent in the path's plane. If nothing is left
		// (for example a Y constraint with tangent (0,1,0)), a fixed fallback gives LookRotation a
		// non-zero vector.
		Vector3 dir = rotation * Vector3.forward;
		switch(_path.constraints)
		{
		case PathConstraints.X:
			dir.x = 0f;
			break;
		case PathConstraints.Y:
			dir.y = 0f;
			break;
		case PathConstraints.Z:
			dir.z = 0f;
			break;
		}

		if(dir.IsNearlyZero())
		{
			switch(_path.constraints)
			{
			case PathConstraints.X:
				dir = Vector3.forward;
				break;
			case PathConstraints.Y:
				dir = Vector3.forward;
				break;
			case PathConstraints.Z:
				dir = Vector3.right;
				break;
			default:
				dir = Vector3.forward;
				break;
			}
		}

		return Quaternion.LookRotation(dir);
	}
}
