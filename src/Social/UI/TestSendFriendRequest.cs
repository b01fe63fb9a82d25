/*
 * Sends a friend request to the id typed into an input field, ignores an empty field, and clears
 * the field after sending.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Social.UI
{
    public class TestSendFriendRequest : MonoBehaviour
    {
        public InputField friendRequestId;

        public void SendRequest()
        {
            if (string.IsNullOrEmpty(friendRequestId.text))
            {
                return;
            }

            SocialUser.localUser.SendFriendRequest(friendRequestId.text);
            friendRequestId.text = "";
        }
    }
}
