/*
 * Provides the drawing back end that path points draw through, with colours for points and for
 * interpolation.
 */
using UnityEngine;



public abstract class PathDrawer
{
    public Color pointColor;
    public Color interpolationColor;

    public abstract void DrawPoint(Vector3 point, float scale, Color color);
    public abstract void DrawLine(Vector3 start, Vector3 end, Color color);
}
