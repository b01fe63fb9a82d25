/*
 * Keeps the local player's backend session and cached account data, and logs in either through a
 * device id or through Google Play Games sign-in. Backend requests answer through callbacks such
 * as OnLoggedIn, OnGetPlayerInventory and OnFriendsListRefreshed. These copy the server data into
 * the public properties and then raise the matching on... actions for UI code. The nested
 * FriendsList merges each friends result into lasting SocialUserFriend instances, and Reset clears
 * the cached state and the log-in flags. A scene-persistent SocialUserSceneListener forwards
 * Unity's frame updates and pause events to SocialUser.localUser.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using BackendPlatform;
using BackendPlatform.ClientModels;
using BackendPlatform.Client;
using Game.Ads;
using Game.TankComponents.Progression;

namespace Social
{
	public class SocialUserLocal:SocialUser
	{
		/// <summary>
		/// PlayerPrefs flag set to 1 after a successful Play Games sign-in and to 0 after sign-out.
		/// Initialize reads it to choose the log-in route, and treats a missing key as 0.
		/// </summary>
		private const string _googlePlayGamesLoggedInKey = "GooglePlayGamesLoggedIn";

		public System.Action onLogInSuccess;

		public System.Action<string> onLogInFailure;

		public System.Action onGooglePlayLoginFailed;

		public System.Action onReset;

		public System.Action onNameChanged;

		public System.Action onInventoryRefreshed;
		public System.Action onCurrencyRefreshed;

		public System.Action onReceivedFriendInvitesRefreshed;

		public FriendsList friends { get; protected set; }
		public bool loggedIn { get; protected set; }
		public bool linkedWithDevice { get; private set; }
		public bool linkedWithGooglePlayGames { get; private set; }
        public List<InventoryItem> inventoryItems { get; protected set; }
		public List<PlayerMembership> memberships { get; protected set; }
		public Dictionary<string, string> titleData {
			get;
			protected set;
		}
		public Dictionary<string, string> playerData {
			get;
			protected set;
		}
		public Dictionary<string, int> currencies {
			get;
			protected set;
		}
		public List<ReceivedFriendInviteMessage> receivedFriendInviteMessages { get; protected set; }

		/// <summary>
		/// Set by Initialize so the Play Games platform is configured and activated once, even when
		/// Initialize runs again after a Reset.
		/// </summary>
		private bool _initialized;
		private bool _paused;
		/// <summary>
		/// UTC time of the last pause. It holds DateTime.MinValue when the pause began during an ad
		/// or a purchase, so resuming from that pause cannot reset the session.
		/// </summary>
		private DateTime _pausedTime;
		/// <summary>
		/// True once the auth code from sign-in has been used. After that, log-ins must ask for a
		/// fresh code (see GetServerAuthCode).
		/// </summary>
		private bool _gotServerAuthCode;
		/// <summary>
		/// Set while a friends-list request is outstanding so RefreshFriendsList never sends a
		/// second one. It clears when the result arrives, whether or not the result is an error.
		/// </summary>
		private bool _refreshingFriends;

		public SocialUserLocal()
		{
			this.friends = new FriendsList();
			InitializeVariables();

			// The listener object survives scene loads, so Update and pause events keep reaching
			// the local user for the life of the app.
			var gameObject = new GameObject("_socialUserSceneListener");
			GameObject.DontDestroyOnLoad(gameObject);
			gameObject.AddComponent<SocialUserSceneListener>();
		}

		public void Update()
		{
			// Runs every frame through SocialUserSceneListener. A pending remote notification
			// starts a friends-list refresh, and the in-flight guard limits that to one request at
			// a time.
			PushNotifications.PushNotificationManager.UpdateRegistration();

			if (PushNotifications.PushNotificationManager.CheckRemoteNotifications())
			{
				RefreshFriendsList();
			}
		}

		public void OnApplicationPause(bool pause)
		{
			_paused = pause;

			// Resuming clears pending remote notifications even when nobody is logged in.
			if (!_paused)
			{
				PushNotifications.PushNotificationManager.ClearRemoteNotifications();
			}

			if (!this.loggedIn)
			{
				return;
			}

			// A pause during an ad or a purchase records MinValue, so coming back from those flows
			// never resets the session.
			if (pause)
			{
				if (!AdManager.viewingAd && !SocialUserTankUpgradeProgressCollection.makingPurchase)
				{
					_pausedTime = DateTime.UtcNow;
				}
				else
				{
					_pausedTime = DateTime.MinValue;
				}
			}
			else if (_pausedTime > DateTime.MinValue)
			{
				// Coming back after more than ten seconds drops the session. After a 12-second
				// pause, 12 > 10 and Reset runs; after an 8-second pause the session is kept.
				var timeout = (DateTime.UtcNow - _pausedTime).TotalSeconds;

				if (timeout > 10d)
				{
					Reset();
				}
			}
		}

		/// <summary>
		/// Does nothing once logged in. Without the Play Games flag it only tries a device-id
		/// log-in that passes false. With the flag it signs in to Play Games and logs in with a
		/// server auth code, falling back to the device id when sign-in fails.
		/// </summary>
		public void Initialize()
		{
			if (loggedIn)
			{
				return;
			}

			if (!_initialized)
			{
				// Asks for a server auth code and an ID token with the profile scope. The backend
				// log-in and linking calls receive that auth code.
				GooglePlayGames.PlayGamesPlatform.InitializeInstance(
					new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
						.RequestServerAuthCode(false)
						.RequestIdToken()
						.AddOauthScope("profile")
						.Build());

				GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
				GooglePlayGames.PlayGamesPlatform.Activate();
			}

			_initialized = true;

			if (PlayerPrefs.GetInt(_googlePlayGamesLoggedInKey, 0) == 0)
			{
				// Passes false and uses OnLoggedInWithoutCreatingAccount, so a no-account error
				// goes to onGooglePlayLoginFailed rather than to onLogInFailure.
				BackendClientAPI.LogInWithDeviceId(false, OnLoggedInWithoutCreatingAccount);
				return;
			}

			if (!UnityEngine.Social.localUser.authenticated)
			{
				UnityEngine.Social.localUser.Authenticate(
					success =>
					{
						if (success)
						{
							GetServerAuthCode(
								authCode =>
								{
									BackendClientAPI.LogInWithGooglePlayGames(
										authCode, true, OnLoggedIn);
								});
						}
						else
						{
							BackendClientAPI.LogInWithDeviceId(
								false, OnLoggedInWithoutCreatingAccount);
						}
					});
			}
			else
			{
				// Already signed in to Play Games, so this goes straight to the auth code.
				GetServerAuthCode(
					authCode =>
					{
						BackendClientAPI.LogInWithGooglePlayGames(
							authCode, true, OnLoggedIn);
					});
			}
		}

		/// <summary>
		/// Sign-in started by the user. On success the flag is saved and one of three paths runs. A
		/// session already linked to Play Games is reset. A session not yet linked gets the Play
		/// Games account linked and is then reset. With no session, the user logs in through Play
		/// Games and links the device id before OnLoggedIn runs.
		/// </summary>
		public void GooglePlayLogIn()
		{
			if (UnityEngine.Social.localUser.authenticated)
			{
				Debug.Log("Already Logged In");
				return;
			}

			UnityEngine.Social.localUser.Authenticate(
				success =>
				{
					if (!success)
					{
						Debug.Log("Authentication Failed");

						if (onGooglePlayLoginFailed != null)
						{
							onGooglePlayLoginFailed();
						}
					}
					else
					{
						PlayerPrefs.SetInt(_googlePlayGamesLoggedInKey, 1);

						if (this.loggedIn)
						{
							if (this.linkedWithGooglePlayGames)
							{
								Reset();
							}
							else
							{
								// The sign-in's own code is used here, so later log-ins must
								// request a new one.
								_gotServerAuthCode = true;

								BackendClientAPI.LinkGooglePlayGamesAccount(
									GooglePlayGames.PlayGamesPlatform.Instance.GetServerAuthCode(),
									linked =>
									{
										// Reset runs whatever the link result is, clearing the
										// session and raising onReset.
										Reset();
									});
							}
						}
						else
						{
							_gotServerAuthCode = true;

							BackendClientAPI.LogInWithGooglePlayGames(
								GooglePlayGames.PlayGamesPlatform.Instance.GetServerAuthCode(),
								true,
								result =>
								{
									Debug.Log("Logged In With Google Play: " + result.error + ": " + result.errorMessage);

									// A failed log-in goes straight to OnLoggedIn, which raises
									// onLogInFailure. A successful one links the device id first,
									// and OnLoggedIn runs whatever that link returns.
									if (result.error)
									{
										OnLoggedIn(result);
									}
									else
									{
										BackendClientAPI.LinkDeviceId(
											linked =>
											{
												Debug.Log("Device Id Linked: " + linked);
												OnLoggedIn(result);
											});
									}
								});
						}
					}
				});
		}

		public void GooglePlayLogOut()
		{
			// Clears the flag and the auth-code state so the next Initialize takes the device-id
			// route, then drops the session.
			GooglePlayGames.PlayGamesPlatform.Instance.SignOut();
			PlayerPrefs.SetInt(_googlePlayGamesLoggedInKey, 0);

			_gotServerAuthCode = false;

			Reset();
		}

		public void DeviceLogIn()
		{
			if (this.loggedIn)
			{
				return;
			}

			// Unlike Initialize's device route, this passes true and sends every result, errors
			// included, to OnLoggedIn.
			BackendClientAPI.LogInWithDeviceId(true, OnLoggedIn);
		}

		/// <summary>
		/// Returns false for a null, empty or unchanged name, with no request and no callback.
		/// Otherwise it returns true and reports later through callback. Success needs the server
		/// to return exactly the requested name; any other display name counts as failure and keeps
		/// the local name.
		/// </summary>
		public bool SetName(string name, Action<bool, string> callback)
		{
			if (string.IsNullOrEmpty(name) || name == this.name)
			{
				return false;
			}

			BackendClientAPI.UpdatePlayerDisplayName(
				name,
				result =>
				{
					if (result.error || result.displayName != name)
					{
						if(callback != null)
						{
							callback(false, result.errorMessage);
						}
					}
					else
					{
						SetName(result.displayName);

						if(callback != null)
						{
							callback(true, null);
						}
					}
				});

			return true;
		}

		public void SendFriendRequest(string friendId)
		{
			BackendClientAPI.SendFriendRequest(friendId, false, OnFriendRequestSent);
		}

		public void OnReceivedFriendInviteMessage(ReceivedFriendInviteMessage message)
		{
			// Stores an incoming invite and notifies listeners; duplicate invites are not filtered
			// out.
			receivedFriendInviteMessages.Add(message);

			if(onReceivedFriendInvitesRefreshed != null)
			{
				onReceivedFriendInvitesRefreshed();
			}
		}

		public void AcceptFriendInviteMessage(ReceivedFriendInviteMessage message)
		{
			// Removes the invite and sends an accepting friend request. No invite event fires
			// here; the friends list refreshes once the request succeeds.
			receivedFriendInviteMessages.Remove(message);
			BackendClientAPI.SendFriendRequest(message.friendId, true, OnFriendRequestSent);
		}

		public void DenyFriendInviteMessage(ReceivedFriendInviteMessage message)
		{
			receivedFriendInviteMessages.Remove(message);

			if(onReceivedFriendInvitesRefreshed != null)
			{
				onReceivedFriendInvitesRefreshed();
			}
		}

		public void RefreshInventory()
		{
			// The result reaches OnGetPlayerInventory, which replaces both the items and the
			// currencies.
			BackendClientAPI.GetPlayerInventory(OnGetPlayerInventory);
		}

		public void RefreshMemberships(Action<bool> callback)
		{
			// Only memberships are taken from the profile. On error the old list stays and
			// callback receives false.
			BackendClientAPI.GetPlayerProfile(
				result =>
				{
					if(!result.error)
					{
						memberships = result.memberships;
					}

					if(callback != null)
					{
						callback(!result.error);
					}
				});
		}

		/// <summary>
		/// Private interface implemented explicitly, so only this class can reset or feed the
		/// friends list, and it does so by casting. Other code sees only the public members.
		/// </summary>
		private interface IFriendsListInternal
		{
			void Reset();
			void OnFriendsUpdated(List<GetPlayerFriendsListResultFriend> friends);
		}

		/// <summary>
		/// Friends kept in server order, with a player-id index for lookup. Instances persist
		/// across refreshes, so references held by UI stay valid while the friend remains in the
		/// list.
		/// </summary>
		public class FriendsList:IFriendsListInternal
		{
			public System.Action onRefreshed;

			/// <summary>
			/// Out-of-range indexes and unknown ids return null rather than throwing.
			/// </summary>
			public SocialUserFriend this[int index] {
				get
				{
					if(_friends == null || index < 0 || index >= _friends.Count)
					{
						return null;
					}

					return _friends[index];
				}
			}
			public SocialUserFriend this[string userId]
			{
				get
				{
					SocialUserFriend friend;

					if(_organizedFriends == null || !_organizedFriends.TryGetValue(userId, out friend))
					{
						return null;
					}

					return friend;
				}
			}
			public int count {
				get
				{
					if(_friends == null)
					{
						return 0;
					}

					return _friends.Count;
				}
			}

			private List<SocialUserFriend> _friends;
			private Dictionary<string, SocialUserFriend> _organizedFriends;
			/// <summary>
			/// Player id to game id for friends who are online. It survives Reset and is applied
			/// again on every friends update.
			/// </summary>
			private Dictionary<string, string> _gameIds;

			public FriendsList()
			{
				_friends = new List<SocialUserFriend>(20);
				_organizedFriends = new Dictionary<string, SocialUserFriend>(20);
				_gameIds = new Dictionary<string, string>();
			}

			public void RefreshOnlineStatuses(Dictionary<string, string> gameIds)
			{
				_gameIds = gameIds;

				RefreshOnlineStatuses();
			}

			void IFriendsListInternal.Reset()
			{
				_friends = new List<SocialUserFriend>(20);
				_organizedFriends = new Dictionary<string, SocialUserFriend>(20);
			}

			/// <summary>
			/// Merges a server result: known players are updated in place, new ones are appended,
			/// and players missing from the result are removed in one in-place compaction that
			/// keeps order.
			/// </summary>
			void IFriendsListInternal.OnFriendsUpdated(List<GetPlayerFriendsListResultFriend> friends)
			{
				HashSet<string> organizedResults = new HashSet<string>();
				
				for (int i = 0; i < friends.Count; i++)
				{
					SocialUserFriend friend;

					if (_organizedFriends.TryGetValue(friends[i].playerId, out friend))
					{
						friend.Update(friends[i]);
					}
					else
					{
						friend = new SocialUserFriend(friends[i]);

						_friends.Add(friend);
						_organizedFriends.Add(friend.playerId, friend);
					}

					organizedResults.Add(friends[i].playerId);
				}

				// Kept friends slide down over removed ones. For [A,B,C,D] with result {A,C,D}: A
				// stays at 0, B is skipped (removed = 1), C moves to 1 and D to 2, then
				// RemoveRange(3, 1) leaves [A,C,D].
				int friendsRemoved = 0;

				for (int i = 0; i < _friends.Count; i++)
				{
					if (organizedResults.Contains(_friends[i].playerId))
					{
						_friends[i - friendsRemoved] = _friends[i];
					}
					else
					{
						_organizedFriends.Remove(_friends[i].playerId);
						friendsRemoved++;
					}
				}

				if (friendsRemoved > 0)
				{
					_friends.RemoveRange(_friends.Count - friendsRemoved, friendsRemoved);
				}

				// RefreshOnlineStatuses also raises onRefreshed, so subscribers are called twice
				// for one update.
				RefreshOnlineStatuses();

				if (onRefreshed != null)
				{
					onRefreshed();
				}
			}

			/// <summary>
			/// A friend listed in _gameIds becomes Online with that game id; any other friend
			/// becomes Offline with no game id.
			/// </summary>
			private void RefreshOnlineStatuses()
			{
				for (int i = 0; i < _friends.Count; i++)
				{
					string gameId;

					if (_gameIds.TryGetValue(_friends[i].playerId, out gameId))
					{
						SetUserOnlineStatus(_friends[i], SocialUserOnlineStatus.Online, gameId);
					}
					else
					{
						SetUserOnlineStatus(_friends[i], SocialUserOnlineStatus.Offline, null);
					}
				}

				if (onRefreshed != null)
				{
					onRefreshed();
				}
			}
		}

		public class ReceivedFriendInviteMessage
		{
			public string friendId;
			public string friendName;
		}

		protected void InitializeVariables()
		{
			this.inventoryItems = new List<InventoryItem>();
			memberships = new List<PlayerMembership>();
			this.titleData = new Dictionary<string, string>();
			this.playerData = new Dictionary<string, string>();
			this.currencies = new Dictionary<string, int>();
			receivedFriendInviteMessages = new List<ReceivedFriendInviteMessage>();
		}

		/// <summary>
		/// Clears friends, cached account data and the log-in flags. It keeps playerId, name,
		/// _initialized and the Play Games sign-in, and onReset listeners decide what happens next.
		/// </summary>
		public void Reset()
		{
			((IFriendsListInternal)friends).Reset();
			InitializeVariables();

			this.loggedIn = false;
			this.linkedWithDevice = false;
			this.linkedWithGooglePlayGames = false;

			if(onReset != null)
			{
				onReset();
			}
		}

		protected void RefreshFriendsList()
		{
			if(_refreshingFriends)
			{
				return;
			}

			_refreshingFriends = true;

			BackendClientAPI.GetPlayerFriendsList(OnFriendsListRefreshed);
		}

		/// <summary>
		/// The first call hands the sign-in's auth code to callback synchronously. Later calls ask
		/// Play Games for another code, signing in again if needed, because the earlier code has
		/// already been used.
		/// </summary>
		protected void GetServerAuthCode(Action<string> callback)
		{
			if(!_gotServerAuthCode)
			{
				_gotServerAuthCode = true;

				if(callback != null)
				{
					callback(GooglePlayGames.PlayGamesPlatform.Instance.GetServerAuthCode());
				}
			}
			else
			{
				GooglePlayGames.PlayGamesPlatform.Instance.GetAnotherServerAuthCode(true, callback);
			}
		}

		/// <summary>
		/// Only the no-account error goes to onGooglePlayLoginFailed. Success and all other errors
		/// go to OnLoggedIn.
		/// </summary>
		protected void OnLoggedInWithoutCreatingAccount(ClientLoginResult result)
		{
			if(result.error && result.noAccount)
			{
				if (onGooglePlayLoginFailed != null)
				{
					onGooglePlayLoginFailed();
				}
			}
			else
			{
				OnLoggedIn(result);
			}
		}

		/// <summary>
		/// On error only onLogInFailure fires and no state changes. On success it replaces the
		/// session flags, identity and cached data from the result and starts a friends-list
		/// request. It then runs the log-in, inventory and currency listeners in that order.
		/// </summary>
		protected void OnLoggedIn(ClientLoginResult result)
		{
			if (result.error)
			{
				if (this.onLogInFailure != null)
				{
					this.onLogInFailure(result.errorMessage);
				}
				
				return;
			}

			this.loggedIn = true;
			this.linkedWithDevice = result.linkedWithDevice;
			this.linkedWithGooglePlayGames = result.linkedWithGooglePlayGames;

			this.playerId = result.playerId;
			SetName(result.displayName);
			this.onlineStatus = SocialUserOnlineStatus.Online;

			RefreshFriendsList();
			this.titleData = result.titleData;
			this.playerData = result.playerData;
			this.inventoryItems = result.inventory.items;
			this.memberships = result.memberships;
			this.currencies = result.inventory.virtualCurrency;

			if (this.onLogInSuccess != null)
			{
				this.onLogInSuccess();
			}
			if(this.onInventoryRefreshed != null)
			{
				this.onInventoryRefreshed();
			}
			if (this.onCurrencyRefreshed != null)
			{
				this.onCurrencyRefreshed();
			}
		}

		protected void OnFriendsListRefreshed(GetPlayerFriendsListResult result)
		{
			// The in-flight flag clears before the error check so a failed refresh does not block
			// later ones.
			_refreshingFriends = false;

			if(result.error)
			{
				return;
			}

			((IFriendsListInternal)friends).OnFriendsUpdated(result.friends);
		}

		/// <summary>
		/// Each friend-request callback ignores errors and otherwise reloads the friends list to
		/// show the new status.
		/// </summary>
		protected void OnFriendRequestSent(FriendRequestResult result)
		{
			if(result.error)
			{
				return;
			}

			RefreshFriendsList();
		}

		protected void OnAcceptFriendRequest(FriendRequestResult result)
		{
			if(result.error)
			{
				return;
			}

			RefreshFriendsList();
		}

		protected void OnDeclineFriendRequest(FriendRequestResult result)
		{
			if(result.error)
			{
				return;
			}

			RefreshFriendsList();
		}

		protected void OnUnfriendRequest(FriendRequestResult result)
		{
			if(result.error)
			{
				return;
			}

			RefreshFriendsList();
		}

		protected void OnGetPlayerInventory(GetPlayerInventoryResult result)
		{
			if(result.error)
			{
				return;
			}

            this.inventoryItems = result.inventory.items;
			this.currencies = result.inventory.virtualCurrency;

			if(this.onInventoryRefreshed != null)
			{
				this.onInventoryRefreshed();
			}
		}

		/// <summary>
		/// Raises onNameChanged even when the name did not change.
		/// </summary>
		protected void SetName(string newName)
		{
			this.name = newName;

			if(this.onNameChanged != null)
			{
				this.onNameChanged();
			}
		}

		/// <summary>
		/// These overrides of the base friend actions send the request to the backend; their
		/// callbacks refresh the list on success.
		/// </summary>
		protected override void AcceptFriendRequest(string friendId)
		{
			BackendClientAPI.AcceptFriendRequest(friendId, OnAcceptFriendRequest);
		}

		protected override void DeclineFriendRequest(string friendId)
		{
			BackendClientAPI.DeclineFriendRequest(friendId, OnDeclineFriendRequest);
		}

		protected override void Unfriend(string friendId)
		{
			BackendClientAPI.UnfriendRequest(friendId, OnUnfriendRequest);
		}
	}


	/// <summary>
	/// Attached to the persistent object made in the SocialUserLocal constructor. It forwards to
	/// SocialUser.localUser rather than to the instance that created it.
	/// </summary>
	public class SocialUserSceneListener:MonoBehaviour
	{
		protected void Update()
		{
			SocialUser.localUser.Update();
		}

		protected void OnApplicationPause(bool pause)
		{
			SocialUser.localUser.OnApplicationPause(pause);
		}
	}
}
