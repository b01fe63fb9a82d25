/*
 * Builds the axis-aligned Bounds enclosing every given point. It keeps a running component-wise
 * min and max and centres the box on their midpoint. For example, (0,0,0) and (2,4,-2) give centre
 * (1,2,-1) and size (2,4,2).
 */
using UnityEngine;

public static class BoundsUtilities {
	public static Bounds CreateBoundsFromVectors(Vector3[] vectors) {
		var minVector = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
		var maxVector = new Vector3(float.MinValue, float.MinValue, float.MinValue);
		for(var i = 0; i < vectors.Length; ++i) {
			minVector = Vector3.Min(minVector, vectors[i]);
			maxVector = Vector3.Max(maxVector, vectors[i]);
		}

		var size = maxVector - minVector;
		return new Bounds(Vector3.Lerp(minVector, maxVector, 0.5f), size);
	}
}
