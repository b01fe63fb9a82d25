/*
 * Provides a component that owns a path and gives it editor setup. The setup creates and
 * initializes the path if it is missing and points its undo object and transform at this
 * component, so point positions become relative to it.
 */
using System.Diagnostics;
using UnityEngine;



public class PathMonoBehaviour<T, U> : MonoBehaviour where T: Path<U>, new() where U: PathPoint<U>, new()
{
    public T path;

    /// <summary>
    /// Calls to this method are compiled out where UNITY_EDITOR is undefined.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public void InitializePath()
    {
        if (path == null)
        {
            path = new T();
 
            path.Initialize();
        }

        if (path.undoObject == null)
        {
            path.undoObject = this;
        }

        if (path.transform == null)
        {
            path.transform = transform;
        }
    }

    protected GizmosPathDrawer _drawer;

    protected virtual void OnDrawGizmos()
    {
        if (_drawer == null)
        {
            _drawer = new GizmosPathDrawer();

            _drawer.pointColor = Color.blue;
            _drawer.interpolationColor = Color.cyan;
        }
    }

    [Conditional("UNITY_EDITOR")]
    protected void MarkSceneDirty()
    {
    }
}
