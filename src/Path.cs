/*
 * Holds an ordered list of serialized path points, keeps each point's link to its owning path and
 * its index in step with the list, and caches the total length as the sum of the points'
 * distances. Every edit ends in Refresh, which re-applies each point's clamping and spacing rules
 * and sums the length again. Edits include inserting and removing points and changing the
 * constraints, point size or loop flag. Points store local positions, and world positions passed
 * to insert calls are converted to local when a transform is set. Distance queries walk the points
 * in order, subtracting each point's distance until the remainder falls inside one point.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



[Serializable]
public class Path<T> : PathInternal<T>, ISerializationCallbackReceiver where T: PathPoint<T>, new()
{
    /// <summary>
    /// An out-of-range index returns null rather than throwing, and the neighbour lookups in
    /// PathPoint go through this indexer.
    /// </summary>
    public T this[int i]
    {
        get
        {
            if (i < 0 || i >= _points.Count)
            {
                return null;
            }

            return _points[i];
        }
    }

    public int points
    {
        get
        {
            return _points.Count;
        }
    }

    public float distance
    {
        get
        {
            return _distance;
        }
    }

    /// <summary>
    /// Refreshing after a change re-clamps every point onto the new constraint plane.
    /// </summary>
    public PathConstraints constraints
    {
        get
        {
            return _constraints;
        }
        set
        {
            if (_constraints == value)
            {
                return;
            }

            _constraints = value;

            Refresh();
        }
    }

    /// <summary>
    /// Point size also sets minimumPointDistance, so the refresh re-applies the spacing rule to
    /// every point.
    /// </summary>
    public float pointSize
    {
        get
        {
            return _pointSize;
        }
        set
        {
            if (Mathf.Approximately(_pointSize, value))
            {
                return;
            }

            _pointSize = value;

            Refresh();
        }
    }

    public bool loop
    {
        get
        {
            return _loop;
        }
        set
        {
            if (_loop == value)
            {
                return;
            }

            _loop = value;

            Refresh();
        }
    }

    /// <summary>
    /// With a point size of 1, consecutive points must be at least 2 apart.
    /// </summary>
    public float minimumPointDistance
    {
        get
        {
            return _pointSize * 2.0f;
        }
    }

    [HideInInspector]
    [SerializeField]
    public UnityEngine.Object undoObject;

    [HideInInspector]
    [SerializeField]
    public Transform transform;

    /// <summary>
    /// List order defines the path, and each point's stored index must equal its slot here.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected List<T> _points;

    /// <summary>
    /// Holds the sum of point distances and is only current after Refresh.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    protected float _distance;

    [HideInInspector]
    [SerializeField]
    protected float _pointSize = 1.0f;

    [HideInInspector]
    [SerializeField]
    protected PathConstraints _constraints;

    [HideInInspector]
    [SerializeField]
    protected bool _loop;

    public virtual void Initialize()
    {
        if (_points == null || _points.Count == 0)
        {
            CreateDefaultPoints();
        }
    }

    public virtual void OnBeforeSerialize()
    {
        if (_points == null || _points.Count == 0)
        {
            CreateDefaultPoints();
        }
    }

    /// <summary>
    /// A point's path and index are NonSerialized, so they are rebuilt here for each loaded point.
    /// Without this, a point's position and neighbour lookups would find no path.
    /// </summary>
    public virtual void OnAfterDeserialize()
    {
        if (_points == null || _points.Count == 0)
        {
            CreateDefaultPoints();
        }
        else
        {
            for (int i = 0; i < _points.Count; i++)
            {
                SetPathPointInternalValues(_points[i], this, i);
            }
        }
    }

    /// <summary>
    /// Points are refreshed in list order, so each spacing check sees the already-adjusted position
    /// of its predecessor.
    /// </summary>
    public virtual void Refresh()
    {
        _distance = 0.0f;

        for (int i = 0; i < _points.Count; i++)
        {
            _points[i].Refresh();

            _distance += _points[i].distance;
        }
    }

    public virtual void AddPointAtEnd()
    {
        AddPointAtEnd(GetAddedPointPosition(_points.Count));
    }

    public virtual void AddPointAtEnd(Vector3 position)
    {
        InsertPoint(_points.Count, position);
    }

    public virtual void AddPointAtStart()
    {
        AddPointAtStart(GetAddedPointPosition(0));
    }

    public virtual void AddPointAtStart(Vector3 position)
    {
        InsertPoint(0, position);
    }

    public virtual void InsertPoint(int index)
    {
        InsertPoint(index, GetAddedPointPosition(index));
    }

    /// <summary>
    /// A negative index becomes 0, and an index at or past the end appends the point.
    /// </summary>
    public virtual void InsertPoint(int index, Vector3 position)
    {
        if (index < 0)
        {
            index = 0;
        }

        if (transform != null)
        {
            position = transform.InverseTransformPoint(position);
        }

        var point = CreateNewPoint();

        // The end slot is a provisional index so the point has a path and index while it is
        // positioned. A mid-list insert overwrites it in the renumbering loop below.
        SetPathPointInternalValues(point, this, _points.Count);

        // This writes the raw local position with no clamping or spacing, and the Refresh at the
        // end applies both.
        SetPointPosition(point, position);

        ConfigureAddedPoint(point, index);

        if (index >= _points.Count)
        {
            _points.Add(point);
        }
        else
        {
            _points.Insert(index, point);

            // Every point from the insertion slot onward has moved up by one, so its stored index
            // is renumbered.
            for (int i = index; i < _points.Count; i++)
            {
                SetPointIndex(_points[i], i);
            }
        }

        Refresh();
    }

    /// <summary>
    /// A path never drops below two points; invalid indices are ignored. Refresh runs after the
    /// removal, so the cached distance stays current.
    /// </summary>
    public virtual void RemovePoint(int index)
    {
        if (_points.Count <= 2)
        {
            return;
        }

        if (index < 0 || index >= _points.Count)
        {
            return;
        }

        _points.RemoveAt(index);

        // Points after the removed slot move down by one and are renumbered.
        for (int i = index; i < _points.Count; i++)
        {
            SetPointIndex(_points[i], i);
        }

        Refresh();
    }

    public virtual void RemovePoints(List<int> indices)
    {
        if (_points.Count <= 2)
        {
            return;
        }

        if (indices.Count == 0)
        {
            return;
        }

        // The whole batch is rejected if it would leave fewer than two points. For example, 5
        // points with 4 indices would leave 1.
        if (_points.Count - indices.Count < 2)
        {
            return;
        }

        if (indices.Count == 1)
        {
            RemovePoint(indices[0]);

            return;
        }

        // The caller's list is sorted in place. Removing from the highest index down keeps the
        // lower indices valid while the list shrinks.
        indices.Sort();

        for (int i = indices.Count - 1; i >= 0; i--)
        {
            _points.RemoveAt(indices[i]);
        }

        // Renumbering starts at the smallest removed index because earlier points keep their
        // slots.
        for (int i = indices[0]; i < _points.Count; i++)
        {
            SetPointIndex(_points[i], i);
        }

        Refresh();
    }

    /// <summary>
    /// The distance is clamped to the range from 0 to the total length before the walk. With point
    /// distances 3 and 5, a query of 4 skips the first point (4 &gt; 3) and resolves 1 inside the
    /// second. The last point's position is the fallback.
    /// </summary>
    public virtual Vector3 PositionAtDistance(float distance)
    {
        distance = Mathf.Clamp(distance, 0.0f, _distance);

        for (int i = 0; i < _points.Count; i++)
        {
            if (distance > _points[i].distance)
            {
                distance -= _points[i].distance;
            }
            else
            {
                return _points[i].GetPositionAtDistance(distance);
            }
        }

        return _points[_points.Count - 1].position;
    }

    /// <summary>
    /// Time is a fraction of the total length, so 0.5 on a path of length 8 asks for distance 4.
    /// </summary>
    public virtual Vector3 PositionAtTime(float time)
    {
        return PositionAtDistance(time * distance);
    }

    /// <summary>
    /// Squared distances are compared, which keeps the ordering without a square root, and a tie
    /// keeps the earlier point.
    /// </summary>
    public virtual Vector3 NearestPosition(Vector3 position, out int pointIndex)
    {
        var nearestPoint = Vector3.zero;
        var nearestDistance = Mathf.Infinity;
        pointIndex = 0;

        for (int i = 0; i < _points.Count; i++)
        {
            var tempPoint = _points[i].GetNearestPosition(position);

            var tempDistance = (position - tempPoint).sqrMagnitude;

            if (tempDistance < nearestDistance)
            {
                nearestPoint = tempPoint;
                nearestDistance = tempDistance;
                pointIndex = i;
            }
        }

        return nearestPoint;
    }

    /// <summary>
    /// Each point reports its own distance for the ray, so the point type sets what that distance
    /// measures.
    /// </summary>
    public virtual Vector3 NearestPosition(Ray ray, out int pointIndex)
    {
        var nearestPoint = Vector3.zero;
        var nearestDistance = Mathf.Infinity;
        pointIndex = 0;

        for (int i = 0; i < _points.Count; i++)
        {
            float tempDistance;
            var tempPoint = _points[i].GetNearestPosition(ray, out tempDistance);

            if (tempDistance < nearestDistance)
            {
                nearestPoint = tempPoint;
                nearestDistance = tempDistance;
                pointIndex = i;
            }
        }

        return nearestPoint;
    }

    /// <summary>
    /// The ray is projected near the first point, and the second point gives the fallback
    /// direction.
    /// </summary>
    public virtual Vector3 NearestPointToStart(Ray ray)
    {
        return GetClosestPointToPoint(ray, _points[0].position, _points[1].position);
    }

    public virtual Vector3 NearestPointToEnd(Ray ray)
    {
        return GetClosestPointToPoint(ray, _points[_points.Count - 1].position, _points[_points.Count - 2].position);
    }

    public virtual int GetSelectedPoint(Ray ray)
    {
        return GetSelectedPoint(ray, Matrix4x4.identity);
    }

    /// <summary>
    /// This returns the first point in list order that Sphere.Raycast reports as hit after its
    /// position is transformed by the matrix, or -1 when no point is hit.
    /// </summary>
    public virtual int GetSelectedPoint(Ray ray, Matrix4x4 transform)
    {
        for (int i = 0; i < _points.Count; i++)
        {
            var point = transform.MultiplyPoint(_points[i].position);

            if (Sphere.Raycast(ray, 30.0f, point, pointSize))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// Each point draws itself from the running start distance and returns the start distance for
    /// the next point.
    /// </summary>
    public virtual void Draw(PathDrawer drawer)
    {
        float startDistance = 0.0f;

        for (int i = 0; i < _points.Count; i++)
        {
            startDistance = _points[i].Draw(drawer, startDistance);
        }
    }

    /// <summary>
    /// With an axis constraint, the plane is perpendicular to that axis through the point, and
    /// otherwise it faces along the ray. A miss, or a hit closer than minimumPointDistance, is
    /// pushed out to exactly that distance. The push follows the hit direction, or the
    /// previous-to-current direction when the hit lands on the point itself. With point size 1, a
    /// hit 0.5 from the point moves to 2 away.
    /// </summary>
    protected virtual Vector3 GetClosestPointToPoint(Ray ray, Vector3 point, Vector3 previousPoint)
    {
        Plane plane;

        switch (_constraints)
        {
            case PathConstraints.X:
                plane = new Plane(Vector3.right, point);

                break;

            case PathConstraints.Y:
                plane = new Plane(Vector3.up, point);

                break;

            case PathConstraints.Z:
                plane = new Plane(Vector3.forward, point);

                break;

            default:
                plane = new Plane(ray.direction, point);

                break;
        }

        float enter;

        if (!plane.Raycast(ray, out enter))
        {
            return point + (point - previousPoint).normalized * minimumPointDistance;
        }

        var closestPoint = ray.GetPoint(enter);

        var diff = closestPoint - point;

        if (diff.sqrMagnitude < minimumPointDistance * minimumPointDistance)
        {
            if (diff.IsNearlyZero())
            {
                return point + (point - previousPoint).normalized * minimumPointDistance;
            }
            else
            {
                return point + diff.normalized * minimumPointDistance;
            }
        }

        return closestPoint;
    }

    protected override void RegisterUndo(string name)
    {
    }

    /// <summary>
    /// Two points are created because the start and end helpers read the first two and last two
    /// points. The second point, at (pointSize, pointSize, pointSize), is about 1.73 × pointSize
    /// from the first, under the minimum of 2 × pointSize, so the spacing rule moves it out to
    /// exactly 2 × pointSize along that diagonal.
    /// </summary>
    protected virtual void CreateDefaultPoints()
    {
        _points = new List<T>(2) { CreateNewPoint(), CreateNewPoint() };

        SetPathPointInternalValues(_points[0], this, 0);
        SetPathPointInternalValues(_points[1], this, 1);

        _points[0].SetPosition(Vector3.zero, false, true);
        _points[1].SetPosition(new Vector3(_pointSize, _pointSize, _pointSize), false, true);

        Refresh();
    }

    protected virtual T CreateNewPoint()
    {
        return new T();
    }

    /// <summary>
    /// Past the end, the new point extends beyond the last point along the final segment by twice
    /// minimumPointDistance. At or before the start, it extends before the first point in the same
    /// way. Otherwise it is the midpoint of its neighbours. With point size 1 and the last points
    /// at x=0 and x=5, the result is x=9.
    /// </summary>
    protected virtual Vector3 GetAddedPointPosition(int index)
    {
        if (index >= _points.Count)
        {
            return _points[_points.Count - 1].position + (_points[_points.Count - 1].position - _points[_points.Count - 2].position).normalized * minimumPointDistance * 2.0f;
        }
        else if (index <= 0)
        {
            return _points[0].position + (_points[0].position - _points[1].position).normalized * minimumPointDistance * 2.0f;
        }
        else
        {
            return Vector3.Lerp(_points[index - 1].position, _points[index].position, 0.5f);
        }
    }

    protected virtual void ConfigureAddedPoint(T point, int index)
    {
    }
}
