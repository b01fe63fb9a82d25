/*
 * Shows one friend request at a time, either from a friend whose status is a received request or
 * from a pending invite message. It checks again whenever the friends list or the invite list
 * changes, and does nothing while a request is already shown. Accept and Decline pass the choice
 * to the friend or to SocialUser.localUser, then hide the popup and clear the current request.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Social.UI
{
    public class TestFriendRequestPopup : MonoBehaviour, ILocalizedObject
    {
        public TweenVisibleBase tweenVisible;

        public TextMeshProUGUI descriptionText;

        public LocalizedString wantsToBeFriendsString;

        protected SocialUserFriend _friend;
        protected SocialUserLocal.ReceivedFriendInviteMessage _message;

        protected void Start()
        {
            SocialUser.localUser.friends.onRefreshed += OnFriendsRefreshed;
            SocialUser.localUser.onReceivedFriendInvitesRefreshed += OnFriendsRefreshed;

            // Picks up requests that were loaded before this popup started.
            if (SocialUser.localUser.loggedIn)
            {
                OnFriendsRefreshed();
            }
        }

        protected void OnDestroy()
        {
            SocialUser.localUser.friends.onRefreshed -= OnFriendsRefreshed;
            SocialUser.localUser.onReceivedFriendInvitesRefreshed -= OnFriendsRefreshed;
        }

        protected void OnFriendsRefreshed()
        {
            // If the popup is visible or we already have a friend request, don't check for the next friend request
            if (tweenVisible.visible ||
                _friend != null ||
                _message != null)
            {
                return;
            }

            // See if there are any friend requests to account for
            for (int i = 0; i < SocialUser.localUser.friends.count; i++)
            {
                var friend = SocialUser.localUser.friends[i];

                if (friend.friendStatus == SocialUserFriendStatus.ReceievedRequest)
                {
                    Show(friend);
                    break;
                }
            }

            // See if there are friend invite messages
            if (SocialUser.localUser.receivedFriendInviteMessages.Count > 0)
            {
                Show(SocialUser.localUser.receivedFriendInviteMessages[0]);
            }
        }

        public void AcceptRequest()
        {
            if (_friend != null)
            {
                _friend.AcceptFriendRequest();
            }

            if (_message != null)
            {
                SocialUser.localUser.AcceptFriendInviteMessage(_message);
            }

            Hide();
        }

        public void DeclineRequest()
        {
            if (_friend != null)
            {
                _friend.DeclineFriendRequest();
            }

            if (_message != null)
            {
                // DenyFriendInviteMessage raises the invite event before Hide clears _message.
                // That event is ignored, so the next pending request appears on a later refresh.
                SocialUser.localUser.DenyFriendInviteMessage(_message);
            }

            Hide();
        }

        public void LogTerms(Dictionary<string, string> terms)
        {
            wantsToBeFriendsString.LogTerms(terms);
        }

        protected void Show(SocialUserFriend friend)
        {
            _friend = friend;
            _message = null;

            // The localized text is a format string, and the friend's name fills placeholder {0}.
            descriptionText.text = string.Format(wantsToBeFriendsString.text, friend.name);

            tweenVisible.Show();
        }

        protected void Show(SocialUserLocal.ReceivedFriendInviteMessage message)
        {
            _friend = null;
            _message = message;

            descriptionText.text = string.Format(wantsToBeFriendsString.text, message.friendName);

            tweenVisible.Show();
        }

        protected void Hide()
        {
            // Clearing both fields lets the next refresh show another request.
            _friend = null;
            _message = null;

            tweenVisible.Hide();
        }
    }
}
