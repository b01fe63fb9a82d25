/*
 * A per-scene map data asset, looked up from Resources by a path equal to the scene name; the
 * lookup returns null if no such asset exists.
 */
using UnityEngine;

namespace Game
{
	public class MapSettings : ScriptableObject
	{
		public static MapSettings GetMapSettingsForScene (string sceneName)
		{
			return Resources.Load<MapSettings> (sceneName);
		}
		public Texture2D mapImage;
		[HideInInspector, SerializeField]
		public Rect mapArea;
	}
}
