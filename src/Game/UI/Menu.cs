/*
 * Drives the main menu scene. It hides the loading screen, writes menu flags into the shared
 * MenuVariables collection, routes button clicks to MenuVariableUpdater and other services, and
 * keeps the shown name in step with the local social user. Music follows the user's music setting,
 * with the scene's starting volume used as the on level, and fades to silence when a game loads.
 * Handlers are attached in Awake and Start and removed in OnDestroy.
 */
using Social;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UIDesigner;
using TMPro;

namespace Game.UI
{
	public class Menu : MonoBehaviour
	{
		// Constants
		public const string inviteText = "You’ve been invited to join your friend in Tank Party, a crazy online battle game!\n" +
										"Sign up for free here: https://signup.example/forms/join\n" +
										"To add your friend, copy this code and paste on the View Friends screen: {0}";
		// Fields
		public TextMeshProUGUI localUserName;
		public GameObject mainMenuCamera;
		public GameObject tankCamera;
		public AudioSource music;
		public float audioFadeTime = 0.5f;
		protected float _defaultMusicVolume;

		// Methods
		protected void Awake() {
			LoadingScreen.Hide();
			Physics2D.autoSyncTransforms = false;
			UserSettings.onMusicChanged += new System.Action<bool>(this.OnMusicChanged);
			// The scene-authored volume must be read before OnMusicChanged runs, because that call
			// may set the volume to zero and the on level would then be lost.
			this._defaultMusicVolume = this.music.volume;
			this.OnMusicChanged(UserSettings.music);
			GlobalVariableCollection.variableCollections["MenuVariables"].Set("inGame", false);
		}

		protected void Start() {
			SocialUser.localUser.onLogInSuccess += new System.Action(this.OnLocalUserLoggedIn);
			SocialUser.localUser.onNameChanged += new System.Action(this.OnLocalUserNameChanged);
			Analytics.CustomEvent("Loaded_Menu");
			Analytics.FlushEvents();
			// A login that finished before Start raises no event for these handlers, so they are
			// called directly to show the name at once.
			if (SocialUser.localUser.loggedIn) {
				this.OnLocalUserLoggedIn();
				this.OnLocalUserNameChanged();
			}
			GlobalVariableCollection.variableCollections["MenuVariables"].Set("tabsVisible", true);
			MenuVariableUpdater.SetTopBarVisible(true);
		}

		protected void OnDestroy() {
			SocialUser.localUser.onLogInSuccess -= new System.Action(this.OnLocalUserLoggedIn);
			SocialUser.localUser.onNameChanged -= new System.Action(this.OnLocalUserNameChanged);
			UserSettings.onMusicChanged -= new System.Action<bool>(this.OnMusicChanged);
		}

		public void OnPlayButtonClicked() {
			MenuVariableUpdater.PlayGame();
		}

		public void OnLANButtonClicked() {
			MenuVariableUpdater.JoinLANGame();
		}

		public void OnHostButtonClicked() {
			MenuVariableUpdater.HostGame();
		}

		public void OnTutorialButtonClicked() {
			MenuVariableUpdater.PlayTutorial();
		}

		public void OnInviteFriendButtonClicked() {
			Branch.ShareFriendInviteLink();
		}

		public void ShowSettings() {
		}

		public void Reset() {
			SocialUser.localUser.Reset();
		}

		protected void OnLocalUserLoggedIn() {
		}

		protected void OnLocalUserNameChanged() {
			this.localUserName.text = SocialUser.localUser.name;
		}

		protected void OnCenterTabSelectedChanged(bool selected) {
			this.tankCamera.SetActive(selected);
			this.mainMenuCamera.SetActive(selected);
			this.gameObject.SetActive(selected);
		}

		protected void OnLoadGame() {
			CoroutineHelper.StartCoroutineOnInstance(this.FadeMusic());
		}

		protected void OnMusicChanged(bool on) {
			this.music.volume = on ? this._defaultMusicVolume : 0f;
		}

		/// <summary>
		/// Lerps from the current volume to zero over audioFadeTime seconds, one step per frame.
		/// For example, with 0.5 s and a volume of 0.8, the volume is 0.4 after 0.25 s. The final
		/// assignment gives silence even though the loop ends before the fraction reaches 1, and a
		/// non-positive fade time skips straight to it.
		/// </summary>
		protected IEnumerator FadeMusic() {
			float volume = this.music.volume;
			for (float time = 0f; time < this.audioFadeTime; time += Time.deltaTime) {
				this.music.volume = Mathf.Lerp(volume, 0f, time / this.audioFadeTime);
				yield return null;
			}
			this.music.volume = 0f;
		}
	}
}
