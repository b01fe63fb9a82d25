// HUD and social UI (issue 11): each job driven through the project's own code. The HUD tests run a host
// game (server and local player in one process): the local player gets the input controller and a tank,
// frames are run, and what the HUD shows is read back. Player tanks come from the tank area's test fixture
// (TankFixture.Register). The social tests log in to the PlayFab stand-in with a fresh state file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Game;
using Game.Emojis;
using Game.TankComponents;
using Game.UI.HUD;
using PlayFab;
using Social;
using Social.UI;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;
using Utilities.CameraFollow;
using Utilities.Input;
using Utilities.Networking;
using Xunit;
using Object = UnityEngine.Object;
using PFS = PlayFab.ServerModels;
using TankSettings = Game.TankComponents.Settings.Tank;

public class HudTests
{
	#region Scene building (the host's part)
	/// <summary>A component on a new inactive UI object (under parent if given); set fills what the test
	/// cares about, then each empty engine-UI or GameObject field gets a child object of its own.</summary>
	static T Make<T> (Action<T> set = null, Transform parent = null) where T : Component
	{
		var go = new GameObject (typeof (T).Name);
		go.SetActive (false);
		go.AddComponent<RectTransform> ();
		if (parent != null) go.transform.SetParent (parent, false);
		return Fill (go.AddComponent<T> (), set);
	}

	/// <summary>A prefab asset holding a component, its fields filled as Make does.</summary>
	static T Prefab<T> (Action<T> set = null) where T : Component
	{
		var go = Host.NewPrefab (typeof (T).Name);
		go.AddComponent<RectTransform> ().sizeDelta = new Vector2 (100f, 20f);
		return Fill (go.AddComponent<T> (), set);
	}

	static T Fill<T> (T c, Action<T> set, int depth = 0) where T : Component
	{
		if (set != null) set (c);
		foreach (var f in c.GetType ().GetFields (BindingFlags.Instance | BindingFlags.Public))
		{
			var t = f.FieldType;
			if (f.DeclaringType.Assembly == typeof (GameObject).Assembly || (f.GetValue (c) as Object) != null) continue;
			if (t == typeof (Graphic)) t = typeof (Image);
			else if (t == typeof (TweenVisibleBase)) t = typeof (TweenVisible);
			bool engine = t.Assembly == typeof (GameObject).Assembly || t.Assembly == typeof (TextMeshProUGUI).Assembly;
			bool widget = t == typeof (TweenVisible) || t.Namespace == "UI" || t.Namespace == "Game.UI";
			if (!(t == typeof (GameObject) || t == typeof (RectTransform) || (typeof (Component).IsAssignableFrom (t) && !t.IsAbstract && (engine || widget && depth < 2))))
				continue;
			var child = new GameObject (f.Name);
			child.AddComponent<RectTransform> ().sizeDelta = new Vector2 (100f, 20f);
			child.transform.SetParent (c.transform, false);
			if (t == typeof (TweenVisible)) child.SetActive (false);
			if (t == typeof (GameObject)) f.SetValue (c, child);
			else if (t == typeof (RectTransform)) f.SetValue (c, child.transform);
			else f.SetValue (c, widget ? Fill (child.AddComponent (t), null, depth + 1) : child.AddComponent (t));
		}
		return c;
	}

	static T Live<T> (T c) where T : Component
	{
		c.gameObject.SetActive (true);
		return c;
	}

	static LocalizedString Text (string text) { return new LocalizedString { defaultText = text }; }

	static T Asset<T> (string path) where T : ScriptableObject
	{
		var asset = ScriptableObject.CreateInstance<T> ();
		asset.name = path.Substring (path.LastIndexOf ('/') + 1);
		Host.RegisterResource (path, asset);
		return asset;
	}

	/// <summary>A scene button wired to a handler, clicked.</summary>
	static void Press (UnityEngine.Events.UnityAction handler)
	{
		var button = new GameObject ("Button").AddComponent<Button> ();
		button.onClick.AddListener (handler);
		button.OnPointerClick (new PointerEventData (EventSystem.current));
	}
	#endregion

	#region HUD
	static readonly List<GameObject> s_scene = new List<GameObject> ();

	/// <summary>A HUD object of the game scene's canvas: inactive until the scene wakes.</summary>
	static T Hud<T> (Action<T> set = null) where T : Component
	{
		var c = Make (set);
		s_scene.Add (c.gameObject);
		return c;
	}

	/// <summary>The input controller prefab and its camera rig, as the game's Resources hold them.</summary>
	static void RegisterController ()
	{
		var rig = Host.NewPrefab ("TankPlayerControllerCamera");
		var cameraObject = new GameObject ("Camera");
		cameraObject.tag = "MainCamera";
		cameraObject.transform.SetParent (rig.transform, false);
		var camera = rig.AddComponent<TankPlayerControllerCamera> ();
		camera.cameraFollow = rig.AddComponent<CameraFollow> ();
		camera.cameraFollow.camera = cameraObject.AddComponent<Camera> ();
		camera.cameraFollow.camera.orthographic = true;
		camera.cameraFollow.targetRadiusScaleRange = new FloatRange (5f, 10f);
		camera.listener = cameraObject.AddComponent<TankPlayerControllerCameraPreCullListener> ();
		camera.cameraShake = rig.AddComponent<TransformShake> ();
		var controller = Host.NewPrefab ("TankPlayerControllerInput").AddComponent<TankPlayerControllerInput> ();
		controller.cameraPrefab = camera;
		controller.moveJoystick = "moveJoystick";
		controller.aimJoystick = "aimJoystick";
		controller.fireButton = "fireButton";
		controller.abilityButton = "abilityButton";
		controller.levelUpButton = "levelUpButton";
		controller.aimJoystickController = "aimJoystickController";
		controller.aimAxis = "aimAxis";
		controller.fireButtonController = "fireButtonController";
		Host.RegisterResource ("TankPlayerControllerInput", controller);
	}

	/// <summary>A host game (server and local player in one process, on this machine): the scene holds
	/// the HUD populate builds; the local player joins, gets the input controller and spawns its tank.</summary>
	static TankPlayerController Game (Action populate = null)
	{
		Host.Reset ();
		int port;
		using (var socket = new Socket (AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
			socket.Bind (new IPEndPoint (IPAddress.Loopback, 0));
			port = ((IPEndPoint)socket.LocalEndPoint).Port;
		}
		NetworkTransportManager.configuration = NetworkTransportManagerConfiguration.GetHostConfiguration (port);
		TankFixture.Register ();
		RegisterController ();
		s_scene.Clear ();
		Host.Start ("Game", () => {
			if (populate != null) populate ();
			new GameObject ("AudioListener").AddComponent<AudioListener> ();
			new GameObject ("InputManager").AddComponent<InputManager> ().settings.allowedInputs = 6;
			new GameObject ("TankGameInitializer").AddComponent<TankGameInitializer> ();
			foreach (var go in s_scene) go.SetActive (true);
			new GameObject ("SpawnPoint").AddComponent<SpawnPoint> ();
			var world = new GameObject ("NetworkWorld");
			world.SetActive (false);
			world.AddComponent<NetworkWorldCenterProviderGrid> ().settings = Resources.Load<GridVisibilitySettings> ("GridVisibilitySettings");
			world.AddComponent<NetworkWorld> ();
			world.SetActive (true);
		});
		Host.Frame ();
		// As the splash and spawn menus do: the selected tank, then a spawn.
		var controller = TankPlayerController.localPlayerController;
		controller.player.tankSettings = TankSettings.selectedSettings;
		Assert.True (controller.player.SpawnTank (Vector2.zero, true));
		Seconds (1f);
		Assert.NotNull (controller.tank);
		return controller;
	}

	static void Seconds (float seconds) { Host.Frames (Mathf.CeilToInt (seconds / Time.deltaTime)); }

	/// <summary>Fingers on the touch screen for the given seconds, then lifted: the move stick pushed along
	/// move from where it was touched, and the fire button held if fire.</summary>
	static void Touch (Vector2 move, bool fire, float seconds)
	{
		var stick = new Vector2 (Screen.width * 0.1f, Screen.height * 0.2f);
		var button = new Vector2 (Screen.width * 0.75f, Screen.height * 0.25f);
		int frames = Mathf.CeilToInt (seconds / Time.deltaTime);
		for (int i = 0; i <= frames; i++)
		{
			var phase = i == 0 ? TouchPhase.Began : i == frames ? TouchPhase.Ended : TouchPhase.Moved;
			var touches = new List<Touch> ();
			if (move != Vector2.zero) touches.Add (new Touch { fingerId = 0, phase = phase, position = i == 0 ? stick : stick + move * Screen.dpi });
			if (fire) touches.Add (new Touch { fingerId = 1, phase = phase, position = button });
			HostInput.SetTouches (touches.ToArray ());
			Host.Frame ();
		}
		HostInput.SetTouches ();
		Host.Frame ();
	}

	[Fact]
	public void TankInfoFollowsHealthShieldLevelStarsBuffsAndEmojis ()
	{
		TankInfoManager labels = null;
		TankLevelDisplay level = null;
		TankBuff buff = null;
		EmojiSettings emoji = null;
		var controller = Game (() => {
			buff = Asset<TankBuff> ("Buffs/Speed");
			buff.duration = 5f;
			emoji = Asset<EmojiSettings> ("Emojis/Smile");
			emoji.sprite = new Sprite ();
			labels = Hud<TankInfoManager> (m => m.tankInfoPrefab = Prefab<TankInfo> (i => {
				i.tankNameFadeDuration = 5f;
				i.damageEffectDuration = 1f;
				i.damageBackgrounds = new Graphic[0];
				i.buffs = Live (Make<Game.UI.TankInfoBuffs> (b => b.buffIconPrefab = Prefab<Game.UI.TankInfoBuffIcon> (), i.transform));
				i.stars = Live (Make<Game.UI.TankInfoStars> (t => t.stars = new[] { 0, 1, 2 }.Select (n => Make<RectTransform> (null, t.transform)).ToArray (), i.transform));
			}));
			((RectTransform)labels.transform).sizeDelta = new Vector2 (800f, 600f);
			level = Hud<TankLevelDisplay> (d => {
				d.starString = Text ("{0} star");
				d.starsString = Text ("{0} stars");
			});
		});
		var tank = controller.tank;
		Host.Frame ();

		// One label per tank; it shows once the tank moves.
		var info = labels.GetComponentsInChildren<TankInfo> (true).Single ();
		Assert.Same (tank, info.tank);
		Assert.False (info.info.activeSelf);
		Assert.Equal ("1 star", level.level.text);
		Touch (Vector2.right, false, 0.5f);
		Assert.True (info.info.activeSelf);
		Assert.Equal (controller.player.name, info.nameText.text);
		Assert.Equal (1f, info.healthProgressBar.fill.fillAmount);
		Assert.True (info.shieldProgressBar.gameObject.activeSelf);

		// The shield takes the hit first.
		tank.Damage (TankPlayer.TankPlayerReference.nullReference, tank.shield + 20);
		Host.Frame ();
		Assert.Equal (0.8f, info.healthProgressBar.fill.fillAmount, 3);
		Assert.False (info.shieldProgressBar.gameObject.activeSelf);

		tank.GiveResources (10);
		Host.Frame ();
		Assert.True (level.levelUpButton.activeSelf);
		Press (level.OnLevelUpButtonClicked);
		Seconds (1f);
		Assert.Equal ("2 stars", level.level.text);
		Assert.Equal (2, info.stars.stars.Count (s => s.gameObject.activeSelf));

		tank.AddBuff (buff);
		Seconds (0.5f);
		Assert.Single (info.buffs.GetComponentsInChildren<Game.UI.TankInfoBuffIcon> ());

		tank.UseEmoji (emoji);
		Host.Frame ();
		Assert.True (info.emoji.activeSelf);
		Assert.False (info.info.activeSelf);
		Assert.Same (emoji.sprite, info.emojiIcon.sprite);
		Assert.Empty (Host.exceptions);
	}
	#endregion

	#region Social UI
	/// <summary>Fresh engine, fresh backend state, nobody logged in.</summary>
	static void BeginSocial ()
	{
		Host.Reset ();
		PlayFabSettings.StateFilePath = Path.Combine (Path.GetTempPath (), "hud-test-" + Guid.NewGuid ().ToString ("N") + ".json");
		SocialUser.localUser.Reset ();
	}

	static string LogIn (string device)
	{
		PlayerPrefs.SetString ("BackendDeviceId", device);
		SocialUser.localUser.Reset ();
		SocialUser.localUser.DeviceLogIn ();
		Assert.True (SocialUser.localUser.loggedIn);
		return SocialUser.localUser.playerId;
	}

	[Fact]
	public void LeaderboardListShowsEachLeaderboardsUsersWithTheLocalUserMarked ()
	{
		BeginSocial ();
		var low = LogIn ("low");
		var high = LogIn ("high");
		SocialUser.localUser.SetName ("Ace", null);
		foreach (var pair in new[] { Tuple.Create (low, 3), Tuple.Create (high, 9) })
			PlayFabServerAPI.UpdatePlayerStatistics (new PFS.UpdatePlayerStatisticsRequest {
				PlayFabId = pair.Item1, Statistics = new List<PFS.StatisticUpdate> { new PFS.StatisticUpdate { StatisticName = "Kills", Value = pair.Item2 } }
			}, null, e => Assert.Fail (e.ErrorMessage));
		var settings = ScriptableObject.CreateInstance<LeaderboardSettings> ();
		settings.leaderboardName = "Kills";
		settings.displayName = Text ("Top killers");
		settings.maxCount = 10;
		Host.RegisterResource ("Leaderboards/Kills", settings);
		Host.Start ("Menu", () => { });

		var element = Prefab<LeaderboardListLeaderboard> (e => e.users = new[] { 0, 1, 2 }.Select (i => Make<LeaderboardListUser> (u => {
			u.you = Text ("you");
			u.youColor = Color.red;
			u.normalColor = Color.white;
		}, e.transform)).ToArray ());
		foreach (var user in element.users) user.gameObject.SetActive (true);
		var list = Make<LeaderboardList> (l => l.listElementPrefab = element.gameObject);
		list.gameObject.AddComponent<ScrollRect> ().content = Make<RectTransform> (null, list.transform);
		Live (list);
		LogIn ("low");

		var shown = list.GetComponentsInChildren<LeaderboardListLeaderboard> ().Single ();
		Assert.Equal ("Top killers", shown.nameText.text);
		Assert.Equal (new[] { "Ace", "YOU" }, shown.users.Take (2).Select (u => u.nameText.text));
		Assert.Equal (new[] { "1.", "2." }, shown.users.Take (2).Select (u => u.positionText.text));
		Assert.Equal (new[] { "9", "3" }, shown.users.Take (2).Select (u => u.scoreText.text));
		Assert.Equal (Color.red, shown.users[1].nameText.color);
		Assert.Equal (Color.white, shown.users[0].nameText.color);
		Assert.False (shown.users[2].gameObject.activeSelf);
	}

	[Fact]
	public void FriendsListSortsByStatusAndRequestsAreAcceptedDeclinedAndSent ()
	{
		BeginSocial ();
		var ids = new[] { "local", "pal", "asker1", "asker2", "pending", "stranger" }.ToDictionary (n => n, n => {
			var id = LogIn (n);
			SocialUser.localUser.SetName (n, null);
			return id;
		});
		foreach (var n in new[] { "pal", "asker1", "asker2" }) {
			LogIn (n);
			SocialUser.localUser.SendFriendRequest (ids["local"]);
		}
		LogIn ("local");
		SocialUser.localUser.friends [ids["pal"]].AcceptFriendRequest ();
		SocialUser.localUser.SendFriendRequest (ids["pending"]);

		var list = Live (Make<TestFriendsList> (l => l.elementPrefab = Prefab<TestFriendsListElement> (e => e.image = e.gameObject.AddComponent<Image> ())));
		var popup = Live (Make<TestFriendRequestPopup> (p => p.wantsToBeFriendsString = Text ("{0} wants to be friends")));
		var send = Live (Make<TestSendFriendRequest> ());
		Host.Frames (2);

		// Received requests first, then friends, sent requests last; the rest of the ten rows are empty.
		var rows = list.friendsListArea.GetComponentsInChildren<TestFriendsListElement> (true);
		Assert.Equal (10, rows.Length);
		var names = rows.Where (r => r.friendName.gameObject.activeSelf).Select (r => r.friendName.text).ToArray ();
		Assert.Equal (new[] { "asker1", "asker2" }, names.Take (2).OrderBy (n => n));
		Assert.Equal (new[] { "pal", "pending" }, names.Skip (2));

		// The popup offers one received request at a time: accepted; after the next refresh (a request
		// sent from the UI) the other one is offered and declined.
		Assert.True (popup.tweenVisible.visible);
		var first = popup.descriptionText.text.Split (' ')[0];
		popup.AcceptRequest ();
		Assert.Equal (SocialUserFriendStatus.Friends, SocialUser.localUser.friends [ids[first]].friendStatus);
		Host.Frames (30);

		send.friendRequestId.text = ids["stranger"];
		send.SendRequest ();
		Assert.Equal ("", send.friendRequestId.text);
		Assert.Equal (SocialUserFriendStatus.SentRequest, SocialUser.localUser.friends [ids["stranger"]].friendStatus);
		Host.Frames (2);
		var second = first == "asker1" ? "asker2" : "asker1";
		Assert.True (popup.tweenVisible.visible);
		Assert.Equal (second + " wants to be friends", popup.descriptionText.text);
		popup.DeclineRequest ();
		Assert.Null (SocialUser.localUser.friends [ids[second]]);
	}
	#endregion
}
