/*
 * Value bundle of a wall's mesh, center position, material and layer, all filled in by its
 * constructor.
 */
using UnityEngine;

public struct SceneLevelSectorComponentWallConfiguration
{
	public Mesh mesh;
	public Vector3 center;
	public Material material;
	public int layer;

	public SceneLevelSectorComponentWallConfiguration(Mesh mesh, Vector3 center, Material material, int layer)
	{
		this.mesh = mesh;
		this.center = center;
		this.material = material;
		this.layer = layer;
	}
}
