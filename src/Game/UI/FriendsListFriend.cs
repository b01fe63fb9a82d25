/*
 * One recycled friend entry. Initialize links it to its FriendsList, and Refresh shows a friend's
 * name and whether that friend is the list's current selection. A click toggles the selection
 * through the list's selectedFriend setter, which refreshes every entry.
 */
using UnityEngine;
using TMPro;
using Utilities.Recycling;
using Social;

namespace Game.UI
{
	public class FriendsListFriend : RecycleableMonoBehaviour<FriendsListFriend>
	{
		public TextMeshProUGUI nameText;
		public GameObject selectedIndicator;

		public RectTransform transform { get; protected set; }
		public SocialUserFriend friend { get; protected set; }

		protected FriendsList _list;

		protected void Awake()
		{
			transform = GetComponent<RectTransform>();
		}

		public virtual void Initialize(FriendsList list)
		{
			_list = list;
		}

		public virtual void Refresh(SocialUserFriend friend)
		{
			this.friend = friend;
			nameText.text = friend.name;
			selectedIndicator.SetActive(_list.selectedFriend == friend);
		}

		public void OnClicked()
		{
			if (_list.selectedFriend == friend)
			{
				_list.selectedFriend = null;
				return;
			}
			_list.selectedFriend = friend;
		}
	}
}
