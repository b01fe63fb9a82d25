/*
 * Loads the scene named in the inspector field as soon as this component starts.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game
{
	public class AutoLoadGame : MonoBehaviour
	{
		public string sceneName;
		void Start ()
		{
			SceneManager.LoadScene (sceneName);
		}
	}	
}
