/*
 * Lays out one category's friend entries in a grid that fills column by column, with the row count
 * taken from FriendsList.rows. Refresh makes the number of active recycled entries match the
 * category's friends and sizes the element to the grid plus horizontal padding. It then places
 * each entry relative to the element's center.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Utilities.Recycling;

namespace Game.UI
{
	public class FriendsListFriendCategory : global::UI.ScrollListElement<FriendsListFriendCategorySettings>
	{
		public RectTransform friendsParent;
		public TextMeshProUGUI categoryName;
		public int horizontalPadding;
		public float iPhoneXScale = 0.85f;

		protected FriendsList _friendsList;
		protected FriendsListFriendCategorySettings _settings;
		protected Rect _friendRect;

		public override void Initialize(global::UI.ScrollList<FriendsListFriendCategorySettings> parent)
		{
			base.Initialize(parent);

			_friendsList = _list as FriendsList;
		}

		public override void Refresh(int listIndex)
		{
			base.Refresh(listIndex);

			// The cached cell rect and category name are recomputed only when the element is given
			// a different settings object.
			if (_settings != item)
			{
				_settings = item;
				_friendRect = _settings.friendPrefab.GetComponent<RectTransform>().rect;
				categoryName.text = _settings.localizedName;
			}

			while (_settings.friendsRecycler.activeObjects < _settings.friends.Count)
			{
				FriendsListFriend friend = _settings.friendsRecycler.ActivateObject();
				friend.Initialize(_friendsList);
				friend.transform.SetParent(friendsParent, true);
			}
			while (_settings.friendsRecycler.activeObjects > _settings.friends.Count)
			{
				_settings.friendsRecycler.lastActiveObject.transform.SetParent(_friendsList.transform, true);
				_settings.friendsRecycler.DeactivateObject(_settings.friendsRecycler.lastActiveObject);
			}

			int rows = _friendsList.rows;
			// This is ceiling division: 5 friends in 2 rows gives (5-1)/2+1 = 3 columns. rows must
			// be above zero.
			int columnCount = (_settings.friends.Count - 1) / rows + 1;
			transform.sizeDelta = new Vector2(
				_friendRect.width * columnCount + horizontalPadding * 2,
				rows * _friendRect.height
			);

			// Gives the first cell's offset from the center. With 3 columns of width 100 and 2
			// rows of height 50, the first cell sits at (-100, 25).
			Vector2 initialOffset = new Vector2(-(columnCount - 1) * _friendRect.width * 0.5f, (rows - 1) * _friendRect.height * 0.5f);
			int currentFriendIndex = 0;
			LinkedListNode<FriendsListFriend> node = _settings.friendsRecycler.firstActiveNode;
			while (node != null)
			{
				int column = currentFriendIndex / rows;
				int row = currentFriendIndex - column * rows;

				node.Value.transform.localPosition = new Vector3(
					initialOffset.x + _friendRect.width * column,
					initialOffset.y - _friendRect.height * row
				);
				node.Value.transform.localScale = Vector3.one;
				// The first friend gets the highest sibling index, so it is drawn last and sits on
				// top.
				node.Value.transform.SetSiblingIndex(_settings.friends.Count - currentFriendIndex - 1);
				node.Value.Refresh(_settings.friends[currentFriendIndex]);

				node = node.Next;
				currentFriendIndex++;
			}
		}
	}
}
