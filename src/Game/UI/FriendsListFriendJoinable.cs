/*
 * Joinable friend entry; its unfriend button opens the list's confirmation popup.
 */
using UnityEngine;
using Social;

namespace Game.UI
{
	public class FriendsListFriendJoinable : FriendsListFriend
	{
		public void OnJoinClicked()
		{
		}

		public void OnUnFriendClicked()
		{
			_list.unfriendPopup.Show(friend);
		}
	}
}
