/*
 * Received-request entry. Accept and decline are forwarded to the friend and do nothing while no
 * friend is set.
 */
using UnityEngine;
using Social;

namespace Game.UI
{
	public class FriendsListFriendReceivedRequest : FriendsListFriend
	{
		public void OnAcceptClicked()
		{
			if (friend != null)
			{
				friend.AcceptFriendRequest();
			}
		}

		public void OnDeclineClicked()
		{
			if (friend != null)
			{
				friend.DeclineFriendRequest();
			}
		}
	}
}
