/*
 * Scroll list whose elements are friend categories. Each refresh re-samples the local user's
 * friends into every category and drops the selection if that friend is no longer present. It then
 * moves all friend entries back under the list and lets the base list rebuild the category
 * elements. A category with no friends gets no element.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Utilities.Recycling;
using Social;

namespace Game.UI
{
	public class FriendsList : global::UI.ScrollList<FriendsListFriendCategorySettings>, ILocalizedObject
	{
		public List<FriendsListFriendCategorySettings> categorySettings;
		public FriendsListUnfriendPopup unfriendPopup;
		public int rows;

		public Transform transform { get; protected set; }

		private SocialUserFriend _selectedFriend;
		public SocialUserFriend selectedFriend
		{
			get
			{
				return _selectedFriend;
			}
			set
			{
				_selectedFriend = value;
				// Refreshing on every assignment redraws each entry's selected indicator.
				Refresh();
			}
		}

		protected override void Awake()
		{
			base.Awake();

			transform = GetComponent<Transform>();

			// The Inspector-set categories become the base list's items.
			items = categorySettings;
			SocialUser.localUser.friends.onRefreshed += Refresh;
		}

		protected void OnDestroy()
		{
			SocialUser.localUser.friends.onRefreshed -= Refresh;
		}

		public override void Refresh()
		{
			SortFriends();

			// Ensure selected friend is still in the list after resorting
			bool containsSelectedFriend = false;
			for (int i = 0; i < SocialUser.localUser.friends.count; i++)
			{
				if (SocialUser.localUser.friends[i] == _selectedFriend)
				{
					containsSelectedFriend = true;
					break;
				}
			}

			if (!containsSelectedFriend)
			{
				_selectedFriend = null;
			}

			// Return all friend entries to their recyclers before the categories are refreshed
			for (int i = 0; i < _items.Count; i++)
			{
				// Each entry is reparented to the list before it is deactivated, so none stays
				// under a category element during the base refresh. Each category then reactivates
				// as many entries as it needs.
				while (_items[i].friendsRecycler.activeObjects > 0)
				{
					_items[i].friendsRecycler.lastActiveObject.transform.SetParent(transform, true);
					_items[i].friendsRecycler.DeactivateObject(_items[i].friendsRecycler.lastActiveObject);
				}
			}

			// Reset the draw order during refresh
			base.Refresh();
			// Walks from the last active element back to the first, so the last element gets
			// sibling index 0 and draws behind the earlier ones. With elements A, B and C, C gets
			// 0, B gets 1 and A gets 2.
			LinkedListNode<global::UI.ScrollListElement<FriendsListFriendCategorySettings>> node = _listElementRecycler.lastActiveNode;
			int siblingIndex = 0;
			while (node != null)
			{
				node.Value.transform.SetSiblingIndex(siblingIndex);
				siblingIndex++;
				node = node.Previous;
			}
		}

		public void ShareFriendInviteLink()
		{
			Branch.ShareFriendInviteLink();
		}

		public void LogTerms(Dictionary<string, string> terms)
		{
			for (int i = 0; i < categorySettings.Count; i++)
			{
				categorySettings[i].LogTerms(terms);
			}
		}

		protected override bool ShouldCreateEntryForElement(FriendsListFriendCategorySettings element)
		{
			return element.friends.Count > 0;
		}

		protected override int GetTargetElementCount()
		{
			int targetElements = 0;
			for (int i = 0; i < _items.Count; i++)
			{
				if (_items[i].friends.Count > 0)
				{
					targetElements++;
				}
			}
			return targetElements;
		}

		protected void SortFriends()
		{
			for (int i = 0; i < _items.Count; i++)
			{
				_items[i].SampleFriends(SocialUser.localUser.friends);
			}
		}
	}
}
