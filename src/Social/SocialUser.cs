/*
 * Models social players. SocialUser holds the shared name, id and online state, and owns the
 * single local-user instance. Friend actions on a SocialUserFriend go through protected static
 * helpers to that local user. SocialUserLeaderboard is a separate read-only snapshot of a single
 * leaderboard entry.
 */
using System;
using UnityEngine;

namespace Social
{
	public class SocialUser
	{
		/// <summary>
		/// The local user is created once, when the class is first used, and is shared by every
		/// caller.
		/// </summary>
		static SocialUser() { _localUser = new SocialUserLocal(); }
		private static SocialUserLocal _localUser;
		public static SocialUserLocal localUser { get { return _localUser; } }

		protected static void SetUserOnlineStatus(SocialUser user, SocialUserOnlineStatus status, string gameId)
		{
			user.onlineStatus = status;
			user.gameId = gameId;
		}

		protected static void AcceptFriendRequest(SocialUserFriend friend)
		{
			// Accepting or declining is ignored unless this friend is in the received-request
			// state.
			if (friend.friendStatus != SocialUserFriendStatus.ReceievedRequest) { return; }
			localUser.AcceptFriendRequest(friend.playerId);
		}

		protected static void DeclineFriendRequest(SocialUserFriend friend)
		{
			if (friend.friendStatus != SocialUserFriendStatus.ReceievedRequest) { return; }
			localUser.DeclineFriendRequest(friend.playerId);
		}

		protected static void Unfriend(SocialUserFriend friend)
		{
			localUser.Unfriend(friend.playerId);
		}

		public string name { get; protected set; }
		public string playerId { get; protected set; }
		public SocialUserOnlineStatus onlineStatus { get; protected set; }
		public string gameId { get; protected set; }
		/// <summary>
		/// A user counts as joinable whenever a game id is set, whatever their online status.
		/// </summary>
		public bool joinable { get { return gameId != null; } }


		/// <summary>
		/// These base versions do nothing. The static helpers call them on localUser, so the
		/// behaviour comes from that object's type.
		/// </summary>
		protected virtual void AcceptFriendRequest(string friendId) { }
		protected virtual void DeclineFriendRequest(string friendId) { }
		protected virtual void Unfriend(string friendId) { }
	}

	public class SocialUserFriend : SocialUser, IEquatable<SocialUserFriend>
	{
		public const string sentRequestTag = "requester";
		public const string receivedRequestTag = "requestee";
		public const string friendsTag = "confirmed";

		public SocialUserFriendStatus friendStatus { get; protected set; }

		public SocialUserFriend(BackendPlatform.ClientModels.GetPlayerFriendsListResultFriend result) { Update(result); }
		public void Update(BackendPlatform.ClientModels.GetPlayerFriendsListResultFriend result)
		{
			playerId = result.playerId;
			name = result.displayName;
			// A missing tag list leaves the status Unknown.
			if (result.tags == null)
			{
				friendStatus = SocialUserFriendStatus.Unknown;
				return;
			}
			// Order of the checks matters. A friend tagged both "confirmed" and "requester" counts
			// as Friends, because "confirmed" is tested first.
			if (result.tags.Contains(friendsTag))
			{
				friendStatus = SocialUserFriendStatus.Friends;
			}
			else if (result.tags.Contains(sentRequestTag))
			{
				friendStatus = SocialUserFriendStatus.SentRequest;
			}
			else if (result.tags.Contains(receivedRequestTag))
			{
				friendStatus = SocialUserFriendStatus.ReceievedRequest;
			}
			else
			{
				friendStatus = SocialUserFriendStatus.Unknown;
			}
		}

		public void AcceptFriendRequest() { SocialUser.AcceptFriendRequest(this); }
		public void DeclineFriendRequest() { SocialUser.DeclineFriendRequest(this); }
		public void Unfriend() { SocialUser.Unfriend(this); }

		/// <summary>
		/// Two friends are equal when their player ids match. The name and status are not compared.
		/// </summary>
		public bool Equals(SocialUserFriend friend) { return friend.playerId == playerId; }
	}

	public class SocialUserLeaderboard
	{
		public string name { get; protected set; }
		public string playerId { get; protected set; }

		public int position { get; protected set; }
		public int score { get; protected set; }

		public SocialUserLeaderboard(BackendPlatform.ClientModels.PlayerLeaderboardEntryItem player)
		{
			name = player.displayName;
			playerId = player.playerId;
			position = player.position;
			// The score comes from the entry's stat value.
			score = player.statValue;
		}
	}
}
