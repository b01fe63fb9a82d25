/*
 * Static Show and Hide for a single loading screen. It is instantiated from a Resources prefab on
 * the first Show and kept across scene loads.
 */
using UnityEngine;

namespace Game.UI
{
	public class LoadingScreen : MonoBehaviour
	{
		public const string loadingScreenPrefabPath = "UI_LoadingScreen";

		private static LoadingScreen _loadingScreen;

		public static void Show()
		{
			if (_loadingScreen == null)
			{
				LoadingScreen loadingScreenPrefab = Resources.Load<LoadingScreen>(loadingScreenPrefabPath);
				// If the prefab isn't found, Show does nothing, and the next call tries loading it
				// again.
				if (loadingScreenPrefab != null)
				{
					_loadingScreen = Object.Instantiate(loadingScreenPrefab);
					DontDestroyOnLoad(_loadingScreen.gameObject);
				}
			}
			
			if (_loadingScreen != null)
			{
				_loadingScreen.gameObject.SetActive(true);
			}
		}

		public static void Hide()
		{
			if (_loadingScreen != null)
			{
				_loadingScreen.gameObject.SetActive(false);
			}
		}
	}
}
