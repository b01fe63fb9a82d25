/*
 * Serves as the base for a path point that stores a local position and leaves distance, sampling,
 * nearest-point and drawing maths to subclasses. A point finds its neighbours through its owning
 * path and index, wrapping at the ends when the path loops. Every position change goes through
 * SetLocalPosition, which zeroes the constrained axis, keeps the point at least
 * minimumPointDistance from its predecessor and can refresh the whole path.
 */
using System;
using UnityEngine;



[Serializable]
public abstract class PathPoint<T> : PathInternal<T>.PathPointInternal where T: PathPoint<T>, new()
{
    [HideInInspector]
    [SerializeField]
    protected Vector3 _position;

    /// <summary>
    /// This is null for the first point of an open path and the last point when the path loops.
    /// </summary>
    public T previousPoint
    {
        get
        {
            if (_index == 0)
            {
                if (_path.loop)
                {
                    return _path[_path.points - 1];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return _path[_index - 1];
            }
        }
    }

    public T nextPoint
    {
        get
        {
            if (_index >= _path.points - 1)
            {
                if (_path.loop)
                {
                    return _path[0];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return _path[_index + 1];
            }
        }
    }

    public Vector3 position
    {
        get
        {
            if (_path.transform != null)
            {
                return _path.transform.TransformPoint(_position);
            }

            return _position;
        }
    }

    public Vector3 localPosition
    {
        get
        {
            return _position;
        }
    }

    /// <summary>
    /// The start distance is computed recursively through predecessors. With distances 3 and 5, the
    /// third point starts at 8.
    /// </summary>
    public virtual float startDistance
    {
        get
        {
            if (_index == 0)
            {
                return 0.0f;
            }
            else
            {
                return previousPoint.endDistance;
            }
        }
    }

    public virtual float endDistance
    {
        get
        {
            return startDistance + distance;
        }
    }

    /// <summary>
    /// Both times are fractions of the cached total length, so they need a prior path Refresh.
    /// </summary>
    public virtual float startTime
    {
        get
        {
            return startDistance / _path.distance;
        }
    }

    public virtual float endTime
    {
        get
        {
            return endDistance / _path.distance;
        }
    }

    public abstract float distance { get; }

    public virtual void SetPosition(Vector3 newPosition, bool refreshPath = true, bool registerUndo = true)
    {
        if (_path.transform != null)
        {
            newPosition = _path.transform.InverseTransformPoint(newPosition);
        }

        SetLocalPosition(newPosition, refreshPath, registerUndo);
    }

    /// <summary>
    /// Clamping runs before the spacing check, so spacing is measured on the constrained position.
    /// A nearly unchanged position returns early without a refresh.
    /// </summary>
    public virtual void SetLocalPosition(Vector3 newPosition, bool refreshPath = true, bool registerUndo = true)
    {
        newPosition = EnforceMinimumDistanceFromPreviousPoint(ClampPosition(newPosition));

        if (_position.Approximately(newPosition))
        {
            return;
        }

        _position = newPosition;

        if (_path != null & refreshPath)
        {
            _path.Refresh();
        }
    }

    public virtual void Shift(Vector3 amount, bool refreshPath = true, bool registerUndo = true)
    {
        SetPosition(position + amount, refreshPath, registerUndo);
    }

    /// <summary>
    /// Clamping and spacing are re-applied without refreshing the path, which avoids recursing back
    /// into Path.Refresh.
    /// </summary>
    public virtual void Refresh()
    {
        SetLocalPosition(_position, false, false);
    }

    public abstract Vector3 GetPositionAtDistance(float distance);

    public abstract Vector3 GetPositionAtTime(float time);

    public virtual float GetTimeAtDistance(float distance)
    {
        return distance / this.distance;
    }

    public abstract Vector3 GetNearestPosition(Vector3 position);

    public abstract Vector3 GetNearestPosition(Ray ray, out float distance);

    public abstract float Draw(PathDrawer drawer, float startDistance);











    /// <summary>
    /// A position that is too close is pushed out to exactly the minimum along the direction from
    /// the predecessor. If the new position sits on the predecessor, the current position's
    /// direction is used instead. With a minimum of 2 and the predecessor at the origin, (0.5,0,0)
    /// becomes (2,0,0).
    /// </summary>
    protected virtual Vector3 EnforceMinimumDistanceFromPreviousPoint(Vector3 position)
    {
        if (_index == 0)
        {
            return position;
        }

        var previousPosition = previousPoint._position;
        var minimumDistance = _path.minimumPointDistance;

        var voltor = position - previousPosition;

        if (voltor.sqrMagnitude >= minimumDistance * minimumDistance)
        {
            return position;
        }

        var normal = (position - previousPosition).normalized;

        if (Mathf.Approximately(normal.x, 0.0f) && Mathf.Approximately(normal.y, 0.0f) && Mathf.Approximately(normal.z, 0.0f))
        {
            normal = (_position - previousPosition).normalized;
        }

        return previousPosition + normal * minimumDistance;
    }

    /// <summary>
    /// The local component chosen by the constraint is zeroed, keeping the point on that plane.
    /// </summary>
    protected Vector3 ClampPosition(Vector3 position)
    {
        switch (_path.constraints)
        {
            case PathConstraints.X:
                position.x = 0.0f;

                break;

            case PathConstraints.Y:
                position.y = 0.0f;

                break;

            case PathConstraints.Z:
                position.z = 0.0f;

                break;
        }

        return position;
    }

    /// <summary>
    /// Path uses this raw write when inserting, so clamping and spacing wait for the next refresh.
    /// </summary>
    protected override void SetPositionInternal(Vector3 position)
    {
        _position = position;
    }
}
