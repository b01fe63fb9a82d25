/*
 * Shows one friend entry as a button in a list: a name label, a status icon and a button sprite
 * set chosen from the friend's relationship and online state. The list calls Initialize once, then
 * RefreshFriend on each refresh. SetFriend resets the element when it receives a different friend,
 * and UpdateStatus runs only when a cached status differs from the friend's current one. Clicking
 * a filled entry makes it the list's selected friend, and the selected entry is made
 * non-interactable. Entries with no friend or a None status are hidden and disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Social.UI
{
    public class TestFriendsListElement : Button
    {
        public Text friendName;
        public Sprite nullSprite;
        public global::UI.ButtonSpriteConfiguration onlineConfiguration;
        public global::UI.ButtonSpriteConfiguration offlineConfiguration;
        public global::UI.ButtonSpriteConfiguration sentFriendRequestConfiguration;
        public global::UI.ButtonSpriteConfiguration receivedFriendRequestConfiguration;
        public Image statusImage;
        public Sprite inGameSprite;
        public Sprite onlineSprite;
        public Sprite offlineSprite;
        public Sprite requestSentSprite;
        public Sprite requestReceivedSprite;

        protected RectTransform _rectTransform;
        protected TestFriendsList _list;
        protected SocialUserFriend _friend;
        /// <summary>
        /// Size captured in Initialize and restored when an empty entry sees a selection change.
        /// </summary>
        protected Vector2 _defaultSizeDelta;
        /// <summary>
        /// Cached copies of the friend's name and statuses; RefreshFriend compares against them so
        /// the UI is touched only on change.
        /// </summary>
        protected string _friendName;
        protected SocialUserFriendStatus _friendStatus;
        protected SocialUserOnlineStatus _onlineStatus;

        protected override void Awake()
        {
            if (!Application.isPlaying)
            {
                return;
            }

            _rectTransform = GetComponent<RectTransform>();
            // In play mode the element starts empty: SetFriend(null) hides both labels and
            // disables the button without needing the list.
            SetFriend(null);
        }

        public void Initialize(TestFriendsList list)
        {
            _list = list;
            // Must run after Awake, because it reads the RectTransform that Awake fetched.
            _defaultSizeDelta = _rectTransform.sizeDelta;
        }

        public void RefreshFriend(SocialUserFriend friend, bool selectedFriendChanged)
        {
            //If this gameobject was recycled, reset the UI
            if (_friend != friend)
            {
                SetFriend(friend);
            }

            //Handle hiding the element if necessary
            if (_friend == null || _friend.friendStatus == SocialUserFriendStatus.None)
            {
                // An empty entry resets its size only when the selection changed; other refreshes
                // leave it as it is.
                if (selectedFriendChanged)
                {
                    //Deselected, reset the UI
                    _rectTransform.sizeDelta = _defaultSizeDelta;
                }

                return;
            }

            //Apply Updates
            if (_friendName != _friend.name)
            {
                _friendName = _friend.name;
                friendName.text = _friendName;
            }

            if (selectedFriendChanged)
            {
                // The selected entry becomes non-interactable and every other filled entry becomes
                // interactable; this runs only on a selection change.
                bool isSelected = _list.selectedFriend == _friend;
                interactable = !isSelected;
            }

            if (_friendStatus != _friend.friendStatus || _onlineStatus != _friend.onlineStatus)
            {
                // Sprites are rebuilt only when a status differs from the cached one, e.g. a
                // friend going from offline to online.
                UpdateStatus();
            }
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            // The base click runs first; this guard keeps an empty entry from writing null as the
            // list's selection.
            if (_friend == null)
            {
                return;
            }

            _list.selectedFriend = _friend;
        }

        protected void SetFriend(SocialUserFriend friend)
        {
            _friend = friend;

            //force an update the next RefreshFriend call
            _friendName = null;

            if (_friend == null || _friend.friendStatus == SocialUserFriendStatus.None)
            {
                // An empty entry gets the null sprite as its disabled look, so the disabled button
                // shows nothing, and both child labels are hidden.
                SpriteState state = spriteState;
                state.disabledSprite = nullSprite;
                spriteState = state;
                interactable = false;
                friendName.gameObject.SetActive(false);
                statusImage.gameObject.SetActive(false);
            }
            else
            {
                UpdateStatus();
                // This reads the list, so SetFriend with a non-null friend requires Initialize to
                // have run; Awake only ever passes null.
                interactable = _list.selectedFriend != friend;
                friendName.gameObject.SetActive(true);
                statusImage.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Expects _friend to be non-null; both callers reach it only with a friend whose status is
        /// not None.
        /// </summary>
        protected void UpdateStatus()
        {
            //Cache current state
            _friendStatus = _friend.friendStatus;
            _onlineStatus = _friend.onlineStatus;

            //Update Sprites
            if (_friendStatus == SocialUserFriendStatus.Friends)
            {
                if (_onlineStatus == SocialUserOnlineStatus.Online)
                {
                    onlineConfiguration.ConfigureButton(this);
                    if (!string.IsNullOrEmpty(_friend.gameId))
                    {
                        statusImage.sprite = inGameSprite;
                    }
                    else
                    {
                        statusImage.sprite = onlineSprite;
                    }
                }
                else
                {
                    offlineConfiguration.ConfigureButton(this);
                    statusImage.sprite = offlineSprite;
                }
            }
            else if (_friendStatus == SocialUserFriendStatus.ReceievedRequest)
            {
                receivedFriendRequestConfiguration.ConfigureButton(this);
                statusImage.sprite = requestReceivedSprite;
            }
            else if (_friendStatus == SocialUserFriendStatus.SentRequest)
            {
                sentFriendRequestConfiguration.ConfigureButton(this);
                statusImage.sprite = requestSentSprite;
            }
        }
    }
}
