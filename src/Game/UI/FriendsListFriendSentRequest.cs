/*
 * Sent-request entry; revoking calls Unfriend on the friend, if one is set.
 */
using UnityEngine;
using Social;

namespace Game.UI
{
	public class FriendsListFriendSentRequest : FriendsListFriend
	{
		public void OnRevokeClicked()
		{
			if (friend != null)
			{
				friend.Unfriend();
			}
		}
	}
}
