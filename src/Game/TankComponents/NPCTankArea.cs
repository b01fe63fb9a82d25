/*
 * Defines a local-space idle rectangle for picking wander points and a bounds rectangle for
 * clamping positions; both follow this object's transform, and gizmos draw them in red and blue.
 */
using System;
using UnityEngine;

namespace Game.TankComponents
{
	public class NPCTankArea: MonoBehaviour
	{
		public Rect idleRect;
		public Rect maxRect;



		public Transform transform { get; protected set; }



		protected void Awake()
		{
			transform = GetComponent<Transform>();
		}



		public Vector2 GetRandomIdlePoint()
		{
			return transform.TransformPoint(new Vector2(UnityEngine.Random.Range(idleRect.xMin, idleRect.xMax), UnityEngine.Random.Range(idleRect.yMin, idleRect.yMax)));
		}



		public float ClampMoveDistance(Vector2 origin, Vector2 direction, float moveDistance)
		{
			// Returns the full distance when the end point lies inside maxRect in local space, and
			// zero otherwise, with no partial distance.
			var endPoint = (Vector2)transform.InverseTransformPoint(origin + (direction * moveDistance));
			if (maxRect.Contains(endPoint))
				return moveDistance;
			return 0f;
		}



		public Vector2 ClampPosition(Vector2 position)
		{
			var endPoint = (Vector2)transform.InverseTransformPoint(position);
			// Clamps in local space so a rotated or scaled area still works: with maxRect x from 0
			// to 10, a local x of 12 becomes 10.
			return transform.TransformPoint(new Vector2(Mathf.Clamp(endPoint.x, maxRect.xMin, maxRect.xMax), Mathf.Clamp(endPoint.y, maxRect.yMin, maxRect.yMax)));
		}



		protected void OnDrawGizmos()
		{
			if (transform == null)
				transform = GetComponent<Transform>();
			
			Gizmos.matrix = transform.localToWorldMatrix;
			Gizmos.color = Color.red;
			Gizmos.DrawWireCube(idleRect.center, idleRect.size);
			Gizmos.color = Color.blue;
			Gizmos.DrawWireCube(maxRect.center, maxRect.size);
		}
	}
}
