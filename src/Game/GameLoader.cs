/*
 * In Awake, adds the Game scene on top of whatever scene is already open. In Start, it creates a
 * separate object that carries the AudioListener. A helper that only exists in the editor fills in
 * a localhost network configuration, but only when the current one is not valid.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Utilities.Networking;

namespace Game
{
	public class GameLoader : MonoBehaviour
	{
		protected void Awake ()
		{
			SceneManager.LoadScene ("Game", LoadSceneMode.Additive);
		}
		protected void Start ()
		{
			var listenerGameObject = new GameObject ("AudioListener");
			listenerGameObject.AddComponent<AudioListener> ();
		}
		/// <summary>
		/// Because of the Conditional attribute, calls to this method are removed from any build
		/// that does not define UNITY_EDITOR.
		/// </summary>
		[System.Diagnostics.Conditional ("UNITY_EDITOR")]
		protected void SetTankGameManagerState ()
		{
			if (NetworkTransportManager.configuration.valid)
				return;
			NetworkTransportManager.configuration = NetworkTransportManagerConfiguration.GetLocalHostConfiguration ();
		}
	}
}
