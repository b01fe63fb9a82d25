/*
 * Confirmation popup for removing a friend. Show stores the friend and formats its name into the
 * description. Yes unfriends the stored friend and hides the popup, No only hides it, and hiding
 * clears the stored friend.
 */
using UnityEngine;
using TMPro;
using Social;

namespace Game.UI
{
	public class FriendsListUnfriendPopup : MonoBehaviour
	{
		public const string description = "Do you want to remove {0} as a friend?";

		public TweenVisibleBase tweenVisible;
		public TextMeshProUGUI descriptionText;

		protected SocialUserFriend _friend;

		public void Show(SocialUserFriend friend)
		{
			_friend = friend;
			descriptionText.text = string.Format(description, _friend.name);

			tweenVisible.Show();
		}

		public void Hide()
		{
			_friend = null;
			tweenVisible.Hide();
		}

		public void OnYesClicked()
		{
			_friend.Unfriend();
			Hide();
		}

		public void OnNoClicked()
		{
			Hide();
		}
	}
}
