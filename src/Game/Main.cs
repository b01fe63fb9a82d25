/*
 * Startup sequence that lives across scene loads. It sends launch analytics, adds the Garage
 * scene, waits a frame, then loads Menu in single mode, and after two more frames destroys the
 * loading overlay. When the local social user resets, it shows the loading screen, destroys itself
 * and reloads Main, which starts the sequence over.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using Game.UI;

namespace Game
{
	public class Main : MonoBehaviour
	{
		public GameObject overlay;
		protected void Awake ()
		{
			Analytics.CustomEvent ("Launch");
			Analytics.FlushEvents ();
			Social.SocialUser.localUser.onReset += OnSocialUserReset;
		}
		protected void OnDestroy ()
		{
			// The static event is unsubscribed here so that it never calls back into a destroyed
			// object.
			Social.SocialUser.localUser.onReset -= OnSocialUserReset;
		}
		protected IEnumerator Start ()
		{
			DontDestroyOnLoad (gameObject);
			Analytics.CustomEvent ("Started_Load_Garage");
			Analytics.FlushEvents ();
			SceneManager.LoadScene ("Garage", LoadSceneMode.Additive);
			// Yielding one frame lets the additive Garage load finish before Menu is requested.
			yield return 0;
			Analytics.CustomEvent ("Started_Load_Menu");
			Analytics.FlushEvents ();
			SceneManager.LoadScene ("Menu");
			for (int i = 0; i < 2; i++)
				yield return 0;
			Destroy (overlay.gameObject);
		}
		protected void OnSocialUserReset ()
		{
			LoadingScreen.Show ();
			Destroy (gameObject);
			SceneManager.LoadScene ("Main");
		}
	}
}
