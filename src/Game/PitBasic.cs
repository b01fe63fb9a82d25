/*
 * Builds the pit floor from the same triangulated cutout polygon, pushed down along z by depth.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	public class PitBasic : Pit
	{
		protected override void CreateBottomMesh(List<CombineInstance> combineInstances)
		{
			Mesh mesh = CreateCutoutMesh();
			combineInstances.Add(new CombineInstance { mesh = mesh, transform = Matrix4x4.TRS(new Vector3(0, 0, depth), Quaternion.identity, Vector3.one) });
		}
	}
}
