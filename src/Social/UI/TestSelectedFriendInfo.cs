/*
 * Shows details for the friend selected in a friends list and forwards unfriend, accept and
 * decline actions to that friend. The panel hides itself in Awake and is shown or hidden by the
 * list's selection-change event, which fills in the name and both statuses. While visible, Update
 * polls the selected friend every frame. It toggles the join-game button from the friend's game
 * id, and it redraws the online or friend status only when that status differs from the cached
 * value. The action methods do nothing when no friend is selected.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Social.UI
{
    public class TestSelectedFriendInfo : MonoBehaviour
    {
        //Onboarding
        public TestFriendsList friendsList;

        //Status
        public Text friendName;
        public Text friendOnlineStatus;
        public GameObject joinGamebutton;

        //Displays
        public GameObject friendsDisplay;
        public GameObject sentRequestDisplay;
        public GameObject receivedRequestDisplay;

        //Cached Values
        protected SocialUserOnlineStatus _onlineStatus;
        protected SocialUserFriendStatus _friendStatus;

        /// <summary>
        /// The handler stays subscribed while this object is inactive, which is how a later
        /// selection turns the panel back on; Update does not run while the panel is hidden.
        /// </summary>
        protected void Awake()
        {
            //Subscribe to events
            friendsList.onSelectedFriendChanged += OnSelectedFriendChanged;

            //Deactivate gameobject if no selected users
            gameObject.SetActive(false);
        }

        protected void Update()
        {
            SocialUserFriend friend = friendsList.selectedFriend;
            if (friend == null)
            {
                return;
            }

            //Update game status if we can
            UpdateGameStatus(friend);

            //Check for updates in status
            if (_onlineStatus != friend.onlineStatus)
            {
                UpdateOnlineStatus(friend);
            }
            if (_friendStatus != friend.friendStatus)
            {
                UpdateFriendStatus(friend);
            }
        }

        public void Unfriend()
        {
            if (friendsList.selectedFriend == null)
            {
                return;
            }

            friendsList.selectedFriend.Unfriend();
        }

        public void JoinGame()
        {
            if (friendsList.selectedFriend == null)
            {
                return;
            }
        }

        public void AcceptFriendRequest()
        {
            if (friendsList.selectedFriend == null)
            {
                return;
            }

            friendsList.selectedFriend.AcceptFriendRequest();
        }

        public void DeclineFriendRequest()
        {
            if (friendsList.selectedFriend == null)
            {
                return;
            }

            friendsList.selectedFriend.DeclineFriendRequest();
        }

        protected void OnSelectedFriendChanged(SocialUserFriend friend)
        {
            if (friend == null)
            {
                gameObject.SetActive(false);
                return;
            }

            // Both status updates are forced here rather than left to Update, so the cached values
            // match the newly selected friend.
            gameObject.SetActive(true);

            friendName.text = friend.name;
            UpdateOnlineStatus(friend);
            UpdateFriendStatus(friend);
        }

        protected void UpdateGameStatus(SocialUserFriend friend)
        {
            bool inGame = !string.IsNullOrEmpty(friend.gameId);
            // SetActive is called only when the wanted state differs from the button's own active
            // state.
            if (inGame != joinGamebutton.activeSelf)
            {
                joinGamebutton.SetActive(inGame);
            }
        }

        protected void UpdateOnlineStatus(SocialUserFriend friend)
        {
            _onlineStatus = friend.onlineStatus;
            // Shows the enum name as text, e.g. Online.
            friendOnlineStatus.text = _onlineStatus.ToString();
        }

        protected void UpdateFriendStatus(SocialUserFriend friend)
        {
            _friendStatus = friend.friendStatus;

            // Exactly one display is shown for Friends, SentRequest or ReceievedRequest; any other
            // status hides all three.
            friendsDisplay.SetActive(_friendStatus == SocialUserFriendStatus.Friends);
            sentRequestDisplay.SetActive(_friendStatus == SocialUserFriendStatus.SentRequest);
            receivedRequestDisplay.SetActive(_friendStatus == SocialUserFriendStatus.ReceievedRequest);
        }
    }
}
