/*
 * Lets the player enter a display name, and names them automatically after login. If the name is
 * empty on login, it tries the authenticated platform user name, then a generated one, and stores
 * a successful generated name in PlayerPrefs. On a later login where the name still equals that
 * stored default, the key is deleted and a popup is shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TMPro;
using UI;

namespace Game.UI
{
	public class SetNameMenu : MonoBehaviour
	{
		public const string defaultNameKey = "SocialUserDefaultName";

		public TMP_InputField nameInputField;
		public SingleClickButton setNameButton;
		public GameObject backButton;
		public TextMeshProUGUI errorText;

		public TweenVisibleBase changeDefaultNamePopup;

		protected void Start()
		{
			gameObject.SetActive(false);

			Social.SocialUser.localUser.onLogInSuccess += OnLocalUserLogInSuccess;
			// Covers a login that finished before Start, which the event subscription alone would
			// miss.
			if (Social.SocialUser.localUser.loggedIn == true)
			{
				OnLocalUserLogInSuccess();
			}
		}

		protected void OnDestroy()
		{
			Social.SocialUser.localUser.onLogInSuccess -= OnLocalUserLogInSuccess;
		}

		public void Show()
		{
			nameInputField.text = Social.SocialUser.localUser.name;
			// With no name yet there is no back button, so a name must be set first.
			backButton.SetActive(!string.IsNullOrEmpty(Social.SocialUser.localUser.name));

			setNameButton.hasBeenClicked = false;

			gameObject.SetActive(true);
			errorText.gameObject.SetActive(false);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		public void SetName()
		{
			// On a false return, the button is unlocked one frame later instead of by
			// OnPlayerDisplayNameUpdated.
			if (Social.SocialUser.localUser.SetName(nameInputField.text, OnPlayerDisplayNameUpdated) == false)
			{
				StartCoroutine(DelayedSetNameButtonClicked());
			}
		}

		protected void CheckDefaultName()
		{
			if (PlayerPrefs.HasKey(defaultNameKey) == true)
			{
				if (PlayerPrefs.GetString(defaultNameKey) == Social.SocialUser.localUser.name)
				{
					PlayerPrefs.DeleteKey(defaultNameKey);
					changeDefaultNamePopup.Show();
				}
			}
		}

		protected void OnLocalUserLogInSuccess()
		{
			if (string.IsNullOrEmpty(Social.SocialUser.localUser.name))
			{
				SetSocialLoginName();
			}
			else
			{
				CheckDefaultName();
			}
		}

		protected void OnPlayerDisplayNameUpdated(bool success, string error)
		{
			if (success == true)
			{
				Hide();
			}
			else
			{
				setNameButton.hasBeenClicked = false;

				errorText.text = error;
				errorText.gameObject.SetActive(true);
			}
		}

		protected void SetSocialLoginName()
		{
			if (UnityEngine.Social.localUser.authenticated == true)
			{
				Social.SocialUser.localUser.SetName(UnityEngine.Social.localUser.userName, OnSetSocialLoginName);
			}
			else
			{
				SetDefaultName(false, null);
			}
		}

		protected void OnSetSocialLoginName(bool success, string error)
		{
			if (success == false)
			{
				SetDefaultName(false, null);
			}
		}

		protected void SetDefaultName(bool success, string error)
		{
			if (success == false)
			{
				// Passing itself as the callback means each failure tries a freshly generated name
				// until one succeeds.
				Social.SocialUser.localUser.SetName(SingletonScriptableObject<NameGenerator>.instance.GenerateName(), SetDefaultName);
			}
			else
			{
				PlayerPrefs.SetString(defaultNameKey, Social.SocialUser.localUser.name);
			}
		}

		protected IEnumerator DelayedSetNameButtonClicked()
		{
			yield return 0;

			setNameButton.hasBeenClicked = false;
		}
	}
}
