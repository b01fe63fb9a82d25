/*
 * Shows a login overlay until the shared local social user is logged in. On start it hides itself
 * at once if already logged in; otherwise it hides the retry button and error text and begins
 * initialization. A success event hides the overlay. A failure event shows the message and the
 * retry button and hides the spinner, and retry clears these and initializes again. Handlers are
 * attached in Awake and removed in OnDestroy, so the shared user does not keep calling into a
 * destroyed menu.
 */
using Social;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using UIDesigner;
using TMPro;

namespace Game.UI
{
	public class LoginMenu : MonoBehaviour
	{
		// Fields
		public GameObject retryButton;
		public GameObject loginIndicator;
		public TextMeshProUGUI errorText;

		// Methods
		protected void Awake() {
			SocialUser.localUser.onLogInSuccess += new System.Action(this.OnLocalUserLogInSuccess);
			SocialUser.localUser.onLogInFailure += new System.Action<string>(this.OnLocalUserLogInFailure);
		}

		protected void Start() {
			// Only a user who is not yet logged in needs the login attempt started here.
			if (!SocialUser.localUser.loggedIn) {
				this.retryButton.gameObject.SetActive(false);
				this.errorText.gameObject.SetActive(false);
				SocialUser.localUser.Initialize();
				return;
			}
			this.gameObject.SetActive(false);
		}

		protected void OnDestroy() {
			SocialUser.localUser.onLogInSuccess -= new System.Action(this.OnLocalUserLogInSuccess);
			SocialUser.localUser.onLogInFailure -= new System.Action<string>(this.OnLocalUserLogInFailure);
		}

		public void OnRetryButtonClicked() {
			this.errorText.gameObject.SetActive(false);
			this.retryButton.gameObject.SetActive(false);
			this.loginIndicator.gameObject.SetActive(true);
			SocialUser.localUser.Initialize();
		}

		protected void OnLocalUserLogInSuccess() {
			this.gameObject.SetActive(false);
		}

		protected void OnLocalUserLogInFailure(string errorMessage) {
			this.errorText.text = errorMessage;
			this.errorText.gameObject.SetActive(true);
			this.retryButton.gameObject.SetActive(true);
			this.loginIndicator.gameObject.SetActive(false);
		}

		protected void OnMenuTabsShown() {
			if (SocialUser.localUser.loggedIn) {
				this.gameObject.SetActive(false);
			}
		}
	}
}
