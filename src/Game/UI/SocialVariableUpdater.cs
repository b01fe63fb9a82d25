/*
 * Mirrors the local user's friend list into the SocialVariables collection and turns UI writes
 * back into friend actions. After the first scene load, Initialize looks up the collection and the
 * SocialEvents list, subscribes RefreshFriends to the friend list's refresh, and listens on three
 * index variables. RefreshFriends sorts friends into category lists whose entries carry each
 * friend's position in the full list. The UI writes that position into an index variable, and the
 * matching handler acts on that friend and resets the variable to -1.
 */
using Social;

using UnityEngine;

using UIDesigner;

using System.Collections.Generic;

namespace Game.UI
{
	public static class SocialVariableUpdater
	{
		const string _socialVariablesName = "SocialVariables";
		const string _socialEventsName = "SocialEvents";

		const string _friendsVariable = "friends";
		const string _receivedFriendRequestsVariable = "receivedFriendRequests";
		const string _sentFriendRequestsVariable = "sentFriendRequests";
		const string _joinableFriendsVariable = "joinableFriends";
		const string _onlineFriendsVariable = "onlineFriends";
		const string _offlineFriendsVariable = "offlineFriends";

		const string _unfriendingFriendIndexVariable = "unfriendingFriendIndex";
		const string _joiningFriendIndexVariable = "joiningFriendIndex";
		const string _acceptingFriendIndexVariable = "acceptingFriendIndex";

		const string _friendIndexVariable = "friendIndex";
		const string _nameVariable = "name";

		const string _inviteFriendEvent = "inviteFriend";

		static GlobalVariableCollection _socialVariables;
		static EventListScriptableObject _socialEvents;

		static IntVariable _unfriendingFriendIndex;
		static IntVariable _joiningFriendIndex;
		static IntVariable _acceptingFriendIndex;

		/// <summary>
		/// Reused across refreshes: RefreshFriends clears and refills these lists rather than
		/// allocating new ones.
		/// </summary>
		static List<SocialUserFriendReference> _friends;
		static List<SocialUserFriendReference> _receivedFriendRequests;
		static List<SocialUserFriendReference> _sentFriendRequests;
		static List<SocialUserFriendReference> _joinableFriends;
		static List<SocialUserFriendReference> _onlineFriends;
		static List<SocialUserFriendReference> _offlineFriends;

		[RuntimeInitializeOnLoadMethod (RuntimeInitializeLoadType.AfterSceneLoad)] static void Initialize ()
		{
			// Runs the setup only once; a later call finds the collection already set and does
			// nothing, so handlers are never subscribed twice.
			if (_socialVariables == null) {
				_socialVariables = GlobalVariableCollection.variableCollections[_socialVariablesName];
				_socialEvents = EventListScriptableObject.eventLists[_socialEventsName];

				_friends = new List<SocialUserFriendReference>();
				_receivedFriendRequests = new List<SocialUserFriendReference>();
				_sentFriendRequests = new List<SocialUserFriendReference>();
				_joinableFriends = new List<SocialUserFriendReference>();
				_onlineFriends = new List<SocialUserFriendReference>();
				_offlineFriends = new List<SocialUserFriendReference>();

				SocialUser.localUser.friends.onRefreshed += RefreshFriends;

				_unfriendingFriendIndex = _socialVariables.intVariables[_unfriendingFriendIndexVariable];
				_joiningFriendIndex = _socialVariables.intVariables[_joiningFriendIndexVariable];
				_acceptingFriendIndex = _socialVariables.intVariables[_acceptingFriendIndexVariable];

				_unfriendingFriendIndex.AddValueChangeListener(OnUnfriendingFriendIndexChanged, true);
				_joiningFriendIndex.AddValueChangeListener(OnJoiningFriendIndexChanged, true);
				_acceptingFriendIndex.AddValueChangeListener(OnAcceptingFriendIndexChanged, true);

				_socialEvents.events[_inviteFriendEvent].listeners += OnInviteFriend;
			}
		}

		static void RefreshFriends ()
		{
			_friends.Clear();
			_receivedFriendRequests.Clear();
			_sentFriendRequests.Clear();
			_joinableFriends.Clear();
			_onlineFriends.Clear();
			_offlineFriends.Clear();

			var socialFriends = SocialUser.localUser.friends;

			for (int i = 0; i < socialFriends.count; i++) {
				var socialUserFriend = socialFriends[i];
				// i is the friend's position in SocialUser.localUser.friends. It is kept even in
				// the filtered lists, so a handler can look the friend up directly.
				var reference = new SocialUserFriendReference(socialUserFriend, i);

				// Every friend goes into _friends and into at most one category; statuses other
				// than the three below appear only here.
				_friends.Add(reference);

				switch (socialUserFriend.friendStatus) {
				case SocialUserFriendStatus.ReceievedRequest:
					_receivedFriendRequests.Add (reference);
					break;
				case SocialUserFriendStatus.SentRequest:
					_sentFriendRequests.Add (reference);
					break;
				case SocialUserFriendStatus.Friends:
					// An online friend with a non-empty gameId is joinable, an online friend
					// without one is only online, and any non-online status counts as offline.
					if (socialUserFriend.onlineStatus == SocialUserOnlineStatus.Online) {
						if (string.IsNullOrEmpty (socialUserFriend.gameId)) {
							_onlineFriends.Add (reference);
						}
						else {
							_joinableFriends.Add (reference);
						}
					}
					else {
						_offlineFriends.Add (reference);
					}
					break;
				}
			}

			// Each list is pushed to its UI variable, with InitializeFriend filling every entry.
			_socialVariables.UpdateList (_friendsVariable, _friends, InitializeFriend);
			_socialVariables.UpdateList (_receivedFriendRequestsVariable, _receivedFriendRequests, InitializeFriend);
			_socialVariables.UpdateList (_sentFriendRequestsVariable, _sentFriendRequests, InitializeFriend);
			_socialVariables.UpdateList (_joinableFriendsVariable, _joinableFriends, InitializeFriend);
			_socialVariables.UpdateList (_onlineFriendsVariable, _onlineFriends, InitializeFriend);
			_socialVariables.UpdateList (_offlineFriendsVariable, _offlineFriends, InitializeFriend);
		}

		static void OnUnfriendingFriendIndexChanged ()
		{
			// A value of -1 means no request; the reset at the end re-enters this handler, which
			// then returns here.
			if (_unfriendingFriendIndex.value < 0) {
				return;
			}

			// Indexes refer to the friend list as of the last refresh. An accepted friend is
			// unfriended; any other status, including a sent request, is declined.
			if (SocialUser.localUser.friends[_unfriendingFriendIndex.value].friendStatus == SocialUserFriendStatus.Friends) {
				SocialUser.localUser.friends[_unfriendingFriendIndex.value].Unfriend ();
			}
			else {
				SocialUser.localUser.friends[_unfriendingFriendIndex.value].DeclineFriendRequest ();
			}

			_unfriendingFriendIndex.SetValue (-1);
		}

		static void OnJoiningFriendIndexChanged ()
		{
			if (_joiningFriendIndex.value < 0) {
				return;
			}

			MenuVariableUpdater.JoinFriendsGame (SocialUser.localUser.friends[_joiningFriendIndex.value]);

			_joiningFriendIndex.SetValue (-1);
		}

		static void OnAcceptingFriendIndexChanged ()
		{
			if (_acceptingFriendIndex.value < 0) {
				return;
			}

			SocialUser.localUser.friends[_acceptingFriendIndex.value].AcceptFriendRequest ();

			_acceptingFriendIndex.SetValue (-1);
		}

		static void InitializeFriend (SocialUserFriendReference friend, CustomObject customObject)
		{
			// Stores the full-list index, which is the value the UI writes back into the index
			// variables.
			customObject.Set (_friendIndexVariable, friend.index);
			customObject.Set (_nameVariable, friend.friend.name);
		}

		static void OnInviteFriend ()
		{
			Branch.ShareFriendInviteLink ();
		}

		/// <summary>
		/// Pairs a friend with its position in SocialUser.localUser.friends.
		/// </summary>
		struct SocialUserFriendReference
		{
			public SocialUserFriend friend;
			public int index;

			public SocialUserFriendReference (SocialUserFriend friend, int index)
			{
				this.friend = friend;
				this.index = index;
			}
		}
	}
}
