// Stand-in for the engine's view of the device: screen, system info, cursor, ping and URL escaping.
// The screen size and the system info come from StandIn.HostDevice (a graphicsDeviceID of 0 marks a
// GPU-less server, as the engine reports on one). Ping answers only for this machine's own addresses;
// it sends nothing to any other address, which never replies.
using System;
using System.Net;

namespace UnityEngine
{
	public sealed class Screen
	{
		public static int width { get { return StandIn.HostDevice.screenWidth; } }
		public static int height { get { return StandIn.HostDevice.screenHeight; } }
		public static float dpi { get { return StandIn.HostDevice.dpi; } }
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

		static Screen () { StandIn.Hooks.reset += () => sleepTimeout = SleepTimeout.SystemSetting; }

		public static void SetResolution (int width, int height, bool fullscreen, int preferredRefreshRate)
		{
			StandIn.HostDevice.SetScreen (width, height);
		}
	}

	public sealed class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public sealed class SystemInfo
	{
		public static int graphicsDeviceID { get { return StandIn.HostDevice.graphicsDeviceID; } }
		public static string deviceModel { get { return StandIn.HostDevice.deviceModel; } }
		public static string operatingSystem { get { return StandIn.HostDevice.operatingSystem; } }
	}

	public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }

	public class Cursor
	{
		public static CursorLockMode lockState { get; set; }

		static Cursor () { StandIn.Hooks.reset += () => lockState = CursorLockMode.None; }
	}

	public sealed class Ping
	{
		readonly bool _local;
		readonly float _started;

		public Ping (string address)
		{
			IPAddress ip;
			_local = address == "localhost" || (IPAddress.TryParse (address, out ip) && IPAddress.IsLoopback (ip));
			_started = Time.time;
		}

		/// <summary>A ping to this machine is answered at the next frame; any other address never answers.</summary>
		public bool isDone { get { return _local && Time.time > _started; } }
		/// <summary>Round trip in ms, -1 until answered.</summary>
		public int time { get { return isDone ? 1 : -1; } }

		public void DestroyPing () { }
	}

	public class WWW
	{
		public static string EscapeURL (string s) { return WebUtility.UrlEncode (s); }
	}
}

namespace StandIn
{
	/// <summary>The device the engine stand-in reports: screen and system info, set by the host or a test.</summary>
	public static class HostDevice
	{
		public static int screenWidth = 1920, screenHeight = 1080;
		public static float dpi = 96f;
		/// <summary>0 marks a GPU-less (dedicated server) player; the Player's server mode sets it.</summary>
		public static int graphicsDeviceID = 1;
		public static string deviceModel = "StandIn";
		public static string operatingSystem = System.Runtime.InteropServices.RuntimeInformation.OSDescription;

		static HostDevice ()
		{
			Hooks.reset += () => { screenWidth = 1920; screenHeight = 1080; dpi = 96f; graphicsDeviceID = 1; };
		}

		public static void SetScreen (int width, int height) { screenWidth = width; screenHeight = height; }
	}
}
