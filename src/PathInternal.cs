/*
 * Gives points a write-only interface for index, owning path and raw position, implemented
 * explicitly so these setters are reached only through the protected helpers here. Path<T> uses
 * the helpers to wire up new or loaded points and to renumber after inserts and removals. Other
 * code sees only the read-only index and path.
 */
using System;
using System.Diagnostics;
using UnityEngine;



public abstract class PathInternal<T> where T: PathPoint<T>, new()
{
    public abstract class PathPointInternal : IPathPointInternal
    {
        public int index
        {
            get
            {
                return _index;
            }
        }

        public Path<T> path
        {
            get
            {
                return _path;
            }
        }

        /// <summary>
        /// This field is not serialized, and the path restores it after loading.
        /// </summary>
        [NonSerialized]
        protected int _index;

        [NonSerialized]
        protected Path<T> _path;

        int IPathPointInternal.index
        {
            set
            {
                _index = value;
            }
        }

        Path<T> IPathPointInternal.path
        {
            set
            {
                _path = value;
            }
        }

        Vector3 IPathPointInternal.position
        {
            set
            {
                SetPositionInternal(value);
            }
        }

        protected abstract void SetPositionInternal(Vector3 position);

        [Conditional("UNITY_EDITOR")]
        protected void RegisterUndo(string name)
        {
        }
    }

    protected interface IPathPointInternal
    {
        int index { set; }

        Path<T> path { set; }

        Vector3 position { set; }
    }

    /// <summary>
    /// The Conditional attribute drops calls to this method from builds where UNITY_EDITOR is not
    /// defined.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    protected abstract void RegisterUndo(string name);

    protected void SetPathPointPath(IPathPointInternal point, Path<T> path)
    {
        point.path = path;
    }

    protected void SetPointIndex(IPathPointInternal point, int index)
    {
        point.index = index;
    }

    protected void SetPointPosition(IPathPointInternal point, Vector3 position)
    {
        point.position = position;
    }

    /// <summary>
    /// The path and index are set together, which is the pairing both new and deserialized points
    /// need.
    /// </summary>
    protected void SetPathPointInternalValues(IPathPointInternal point, Path<T> path, int index)
    {
        point.path = path;
        point.index = index;
    }
}
