/*
 * Bends a UI graphic's mesh around a circle of radius circleRadius whose centre lies at (0,
 * circleRadius). Each vertex's x is treated as arc length along the circumference. Its y becomes
 * its distance out from the centre.
 */
using UnityEngine;
using UnityEngine.UI;

public class CircleWarp : BaseMeshEffect {

	public float circleRadius;

	public override void ModifyMesh(VertexHelper vh) {
		int vertexCount = vh.currentVertCount;

		Vector3 origin = new Vector3(0f, circleRadius, 0f);
		float circumference = circleRadius * 2f * Mathf.PI;

		var vertex = new UIVertex();
		for(var i = 0; i < vertexCount; ++i) {
			vh.PopulateUIVertex(ref vertex, i);

			// x maps to degrees as x / circumference * 360. For example, with radius 100 the
			// circumference is about 628.3, so x = 157 turns about 90°.
			Quaternion rotation = Quaternion.AngleAxis(vertex.position.x / circumference * 360f, Vector3.forward);
			// y − radius is the offset below the centre. Rotating it about z and adding the centre
			// back places y = 0 on the circle.
			vertex.position = origin + rotation * new Vector3(0f, vertex.position.y - origin.y, 0f);

			vh.SetUIVertex(vertex, i);
		}
	}

	protected void OnDrawGizmos() {
		Gizmos.matrix = transform.localToWorldMatrix;
		Gizmos.DrawSphere(new Vector3(0f, circleRadius, 0f), 10f);
	}
}
