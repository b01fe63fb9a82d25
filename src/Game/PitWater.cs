/*
 * Fills the pit bottom with a water mesh built from the collider polygon, shifted down by depth.
 * Each submesh gets its own combine entry, and Pit.Refresh combines them without merging
 * submeshes.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	public class PitWater : Pit
	{
		public WaterMeshGenerator waterMeshGenerator;

		protected override void CreateBottomMesh(List<CombineInstance> combineInstances)
		{
			Mesh mesh = waterMeshGenerator.GetWaterMesh(GetComponent<PolygonCollider2D>().points);
			Matrix4x4 transform = Matrix4x4.TRS(new Vector3(0, 0, depth), Quaternion.identity, Vector3.one);
			for (int c = 0; c < mesh.subMeshCount; c++)
			{
				combineInstances.Add(new CombineInstance { mesh = mesh, subMeshIndex = c, transform = transform });
			}
		}
	}
}
