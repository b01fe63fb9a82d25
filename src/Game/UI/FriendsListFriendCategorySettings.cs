/*
 * Serializable settings for one friend category. SampleFriends keeps only the friends whose friend
 * status, online status and joinable flag all match, and creates the list and a recycler for
 * friendPrefab on first use. The display name is looked up under a key built from name and falls
 * back to name itself. LogTerms records that key and name.
 */
using UnityEngine;
using System.Collections.Generic;
using Social;
using Utilities.Recycling;

namespace Game.UI
{
	[System.Serializable]
	public class FriendsListFriendCategorySettings
	{
		public List<SocialUserFriend> friends { get; protected set; }
		public MonoBehaviourRecycler<FriendsListFriend> friendsRecycler { get; protected set; }

		public SocialUserFriendStatus friendStatus;
		public SocialUserOnlineStatus onlineStatus;
		public bool joinable;
		public string name;
		public FriendsListFriend friendPrefab;

		public string localizedName
		{
			get
			{
				string localizedName = SingletonScriptableObject<Localization>.instance[GetLocalizationKey()];
				if (string.IsNullOrEmpty(localizedName))
				{
					return name;
				}
				return localizedName;
			}
		}

		public void SampleFriends(SocialUserLocal.FriendsList friendsList)
		{
			if (friends == null)
			{
				friends = new List<SocialUserFriend>();
			}
			if (friendsRecycler == null)
			{
				friendsRecycler = new MonoBehaviourRecycler<FriendsListFriend>(friendPrefab);
			}
			// The list is cleared on every call, so friends holds only the latest sample.
			friends.Clear();

			for (int i = 0; i < friendsList.count; i++)
			{
				SocialUserFriend friend = friendsList[i];
				if (friend.friendStatus == friendStatus && friend.onlineStatus == onlineStatus && friend.joinable == joinable)
				{
					friends.Add(friend);
				}
			}
		}

		public void LogTerms(Dictionary<string, string> terms)
		{
			AddTermKey(terms, GetLocalizationKey(), name);
		}

		protected void AddTermKey(Dictionary<string, string> terms, string key, string text)
		{
			if (string.IsNullOrEmpty(key))
			{
				Debug.LogWarning("Empty key on object " + name );
				return;
			}

			// A repeated key with the same text is skipped silently; a repeated key with different
			// text only logs a warning, and the first text is kept.
			if (terms.ContainsKey(key))
			{
				if (terms[key] != text)
				{
					Debug.LogWarning("Duplicate key on object " + name + ": " + key);
				}
				return;
			}
			terms.Add(key, text);
		}

		protected string GetLocalizationKey()
		{
			// "Friends Online" becomes "FRIENDS_ONLINE"; only spaces are replaced.
			return name.ToUpper().Replace(' ', '_');
		}
	}
}
