/*
 * Tracks one push-notification registration attempt through a three-state status kept in static
 * fields. UpdateRegistration starts a request only when the status is Unregistered and the Android
 * helper reports that it can register. The status moves to Registering first, so calls made while
 * a request is pending do nothing. The Android helper sends its device token to PlayFab. Its
 * success and error callbacks call back into the outer class, which sets Registered on success or
 * returns to Unregistered on error, so a later UpdateRegistration can try again.
 */
using Social;

using PlayFab;
using PlayFab.ClientModels;


namespace PushNotifications
{
    public static class PushNotificationManager
    {
        private enum RegistrationStatus
        {
            Unregistered,
            Registering,
            Registered,
        }

        private static PushNotificationManagerAndroid _internal;
        /// <summary>
        /// Shared by the static methods and the helper's callbacks. It starts as Unregistered and
        /// moves to Registering, then to Registered or back to Unregistered.
        /// </summary>
        private static RegistrationStatus _registrationStatus;


        static PushNotificationManager()
        {
            _internal = new PushNotificationManagerAndroid();
            _registrationStatus = RegistrationStatus.Unregistered;
        }


        public static void UpdateRegistration()
        {
            if (_registrationStatus == RegistrationStatus.Unregistered && _internal.canRegisterForNotifications)
            {
                // Set before the request is sent, so a second call cannot send a duplicate while
                // the first is pending.
                _registrationStatus = RegistrationStatus.Registering;
                _internal.RegisterForNotifications();
            }
        }

        public static void ClearRemoteNotifications()
        {
        }

        public static bool CheckRemoteNotifications()
        {
            return false;
        }

        private static void OnRegistrationSucceeded()
        {
            _registrationStatus = RegistrationStatus.Registered;
        }
        private static void OnRegistrationFailed()
        {
            _registrationStatus = RegistrationStatus.Unregistered;
        }


        public class PushNotificationManagerAndroid
        {
            private string _pushToken;
            

            /// <summary>
            /// True only when both a push token and a local player id are present; a null or empty
            /// string counts as missing.
            /// </summary>
            public bool canRegisterForNotifications => !string.IsNullOrEmpty(_pushToken) && !string.IsNullOrEmpty(SocialUser.localUser.playerId);


            public PushNotificationManagerAndroid() { }

            public void RegisterForNotifications()
            {
                // Asks PlayFab to send a confirmation push once registration succeeds; the outcome
                // arrives asynchronously through the two callbacks below.
                PlayFabClientAPI.AndroidDevicePushNotificationRegistration(new AndroidDevicePushNotificationRegistrationRequest()
                {
                    DeviceToken = _pushToken,
                    SendPushNotificationConfirmation = true,
                    ConfirmationMessage = "Push notifications registered successfully"
                }, 
                OnPlayfabRegistrationSuccess,
                OnPlayFabError);
            }

            private void OnPlayfabRegistrationSuccess(AndroidDevicePushNotificationRegistrationResult result)
            {
                OnRegistrationSucceeded();
            }
            private void OnPlayFabError(PlayFabError error)
            {
                OnRegistrationFailed();
            }
        }


        /// <summary>
        /// Offers the same two members as the Android helper, but it reports that registration is
        /// never possible and does nothing when asked to register.
        /// </summary>
        public class PushNotificationManagerEmpty
        {
            public bool canRegisterForNotifications => false;

            public PushNotificationManagerEmpty() { }

            public void RegisterForNotifications()
            {
            }
        }
    }
}
