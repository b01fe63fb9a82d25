/*
 * Shows the local user's friends in a set of row elements, sorted by the Compare rules and with an
 * optional selection. A friends-list refresh copies and sorts the friends. Because statuses can
 * change without a refresh, Update checks the order every frame and re-sorts only when an adjacent
 * pair is out of order. The selection is stored as an index but restored by friend instance after
 * each sort; changing it redraws the rows and raises onSelectedFriendChanged.
 */
using System;
using System.Collections.Generic;
using UI;
using UnityEngine;

namespace Social.UI
{
	public class TestFriendsList : MonoBehaviour, IComparer<SocialUserFriend>
	{
		public System.Action<SocialUserFriend> onSelectedFriendChanged;

		public TestFriendsListElement elementPrefab;
		public RectTransform friendsListArea;

		public SocialUserFriend selectedFriend
		{
			get {
				if(_selectedIndex < 0)
				{
					return null;
				}

				return _friends[_selectedIndex];
			}
			// Setting a friend who is not in the list, or the one already selected, does nothing.
			set {
				int index = _friends.IndexOf(value);

				if(index < 0)
				{
					return;
				}

				if(_selectedIndex == index)
				{
					return;
				}

				SetSelectedIndex(index);
			}
		}
		
		protected TestFriendsListElement[] _elements;
		protected List<SocialUserFriend> _friends;
		protected int _selectedIndex;
		
		protected void Awake()
		{
			_friends = new List<SocialUserFriend>();
			_selectedIndex = -1;

			_elements = LayoutHelper.LayoutElementsInParentVertical(elementPrefab, friendsListArea, 10, true);
			for(int i = 0; i < _elements.Length; i++)
			{
				_elements[i].Initialize(this);
			}

			SocialUser.localUser.friends.onRefreshed += OnFriendsListChanged;

			if (SocialUser.localUser.loggedIn)
			{
				OnFriendsListChanged();
			}
		}

		protected void OnDestroy()
		{
			SocialUser.localUser.friends.onRefreshed -= OnFriendsListChanged;
		}

		protected void Update()
		{
			Refresh(false);
		}

		public void Refresh()
		{
			Refresh(false);
		}

		public void ClearSelectedFriend()
		{
			SetSelectedIndex(-1);
		}

		/// <summary>
		/// Orders received requests first and sent requests last, then online before not online,
		/// then friends with a game id first; anything else ties. For example, an offline friend
		/// who sent a request comes before an online friend who is in a game.
		/// </summary>
		public int Compare(SocialUserFriend friend0, SocialUserFriend friend1)
		{
			if(friend0 == friend1)
			{
				return 0;
			}

			if(friend0.friendStatus == SocialUserFriendStatus.ReceievedRequest
				&& friend1.friendStatus != SocialUserFriendStatus.ReceievedRequest)
			{
				return -1;
			}
			else if(friend1.friendStatus == SocialUserFriendStatus.ReceievedRequest
				&& friend0.friendStatus != SocialUserFriendStatus.ReceievedRequest)
			{
				return 1;
			}

			if(friend0.friendStatus == SocialUserFriendStatus.SentRequest
				&& friend1.friendStatus != SocialUserFriendStatus.SentRequest)
			{
				return 1;
			}
			else if(friend1.friendStatus == SocialUserFriendStatus.SentRequest
				&& friend0.friendStatus != SocialUserFriendStatus.SentRequest)
			{
				return -1;
			}
			
			if(friend0.onlineStatus == SocialUserOnlineStatus.Online
				&& friend1.onlineStatus != SocialUserOnlineStatus.Online)
			{
				return -1;
			}
			else if(friend1.onlineStatus == SocialUserOnlineStatus.Online
				&& friend0.onlineStatus != SocialUserOnlineStatus.Online)
			{
				return 1;
			}
			
			bool inGame0 = !string.IsNullOrEmpty(friend0.gameId);
			bool inGame1 = !string.IsNullOrEmpty(friend1.gameId);
			
			if(inGame0 && !inGame1)
			{
				return -1;
			}
			else if(inGame1 && !inGame0)
			{
				return 1;
			}
			
			return 0;
		}

		protected void OnFriendsListChanged()
		{
			if(_elements == null)
			{
				return;
			}

			// Kept as an instance because sorting moves indexes.
			var friend = selectedFriend;
			
			_friends.Clear();

			for(int i = 0; i < SocialUser.localUser.friends.count; i++)
			{
				_friends.Add(SocialUser.localUser.friends[i]);
			}

			_friends.Sort(this);

			if(friend != null)
			{
				// A selected friend who is gone gets index -1, and SetSelectedIndex then tells
				// listeners the selection is null. A friend who is still present is selected again
				// without notifying anyone.
				_selectedIndex = _friends.IndexOf(friend);

				if(_selectedIndex < 0)
				{
					SetSelectedIndex(_selectedIndex);
				}
			}

			Refresh(false);
		}

		protected void Refresh(bool selectedFriendChanged)
		{
			if(_elements == null)
			{
				return;
			}
			
			bool needsSorting = false;
			
			// One pass over adjacent pairs; Sort runs only when some pair compares above zero, so
			// an ordered list is not re-sorted every frame.
			for(int i = 1; i < _friends.Count; i++)
			{
				if(Compare(_friends[i - 1], _friends[i]) > 0)
				{
					needsSorting = true;
					break;
				}
			}
			
			if(needsSorting)
			{
				var friend = selectedFriend;
				
				_friends.Sort(this);
				
				if(friend != null)
				{
					_selectedIndex = _friends.IndexOf(friend);
				}
			}
			
			// Rows past the friend count receive null.
			for(int i = 0; i < _elements.Length; i++)
			{
				SocialUserFriend friend;

				if (i < _friends.Count)
				{
					friend = _friends[i];
				}
				else
				{
					friend = null;
				}

				_elements[i].RefreshFriend(friend, selectedFriendChanged);
			}
		}

		protected void SetSelectedIndex(int selectedIndex)
		{
			_selectedIndex = selectedIndex;

			// Rows redraw with the selection flag set before listeners hear of the change.
			Refresh(true);

			if(onSelectedFriendChanged != null)
			{
				onSelectedFriendChanged(selectedFriend);
			}
		}
	}
}
