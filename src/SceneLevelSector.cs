/*
 * Scene-side sector object that reads and writes the shared materials on the MeshRenderer of its
 * floor component and of each wall component.
 */
using UnityEngine;

[SelectionBase]
public class SceneLevelSector : LevelGeometry.SceneLevelSectorInternal
{
	public int index
	{
		get { return _index; }
	}

	public void SetFloorMaterial(Material material, bool overwrite)
	{
		SetComponentMaterial(_floor, material, overwrite);
	}

	public void SetWallMaterial(Material material, bool overwrite)
	{
		for (int i = 0; i < _walls.Count; i++)
		{
			SetComponentMaterial(_walls[i], material, overwrite);
		}
	}

	public Material GetFloorMaterial()
	{
		return GetComponentMaterial(_floor);
	}

	public Material GetWallMaterial(int index)
	{
		// An index at or past the end of the wall list returns null instead of throwing.
		if (_walls.Count <= index)
		{
			return null;
		}

		return GetComponentMaterial(_walls[index]);
	}

	protected void SetComponentMaterial(SceneLevelSectorComponent component, Material material, bool overwrite)
	{
		var renderer = component.GetComponent<MeshRenderer>();

		// Without overwrite, a renderer that already has a material keeps it.
		if (!overwrite && renderer.sharedMaterial != null)
		{
			return;
		}

		renderer.sharedMaterial = material;
	}

	protected Material GetComponentMaterial(SceneLevelSectorComponent component)
	{
		return component.GetComponent<MeshRenderer>().sharedMaterial;
	}
}
