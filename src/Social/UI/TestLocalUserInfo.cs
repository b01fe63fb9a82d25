/*
 * Shows the local user's name and player id in two text fields and refreshes them when login
 * succeeds or the name changes. Awake also refreshes immediately if the user is already logged in,
 * because the login event will not fire again. OnDestroy removes both handlers.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Social.UI
{
    public class TestLocalUserInfo : MonoBehaviour
    {
        public Text localUserName;
        public Text localUserId;

        protected void Awake()
        {
            //Subscribe to events
            SocialUser.localUser.onLogInSuccess += RefreshValues;
            SocialUser.localUser.onNameChanged += RefreshValues;

            //If already logged in, refresh UI values
            if (SocialUser.localUser.loggedIn)
            {
                RefreshValues();
            }
        }

        protected void OnDestroy()
        {
            //Unsubscribe from events
            SocialUser.localUser.onLogInSuccess -= RefreshValues;
            SocialUser.localUser.onNameChanged -= RefreshValues;
        }

        protected void RefreshValues()
        {
            localUserName.text = SocialUser.localUser.name;
            localUserId.text = SocialUser.localUser.playerId;
        }
    }
}
