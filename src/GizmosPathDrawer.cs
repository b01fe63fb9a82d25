/*
 * Draws path points as gizmo spheres of the given radius and lines as gizmo lines, setting the
 * colour each time.
 */
using UnityEngine;

public class GizmosPathDrawer : PathDrawer
{
	public override void DrawPoint(Vector3 point, float scale, Color color)
	{
		Gizmos.color = color;
		Gizmos.DrawSphere(point, scale);
	}

	public override void DrawLine(Vector3 start, Vector3 end, Color color)
	{
		Gizmos.color = color;
		Gizmos.DrawLine(start, end);
	}
}
