using System;

namespace BackendPlatform.Server
{
	/// <summary>
	/// A dedicated server's settings, each from its command line argument ("--server-host", "--server-region",
	/// "--server-port", "--restart-hour" followed by the value), else its environment variable (SERVER_HOST_NAME,
	/// SERVER_HOST_REGION, SERVER_HOST_PORT, SERVER_RESTART_TIME_UTC), else a default for this machine.
	/// </summary>
	public static class ServerSettingsData
	{
		public const string defaultHostName = "localhost";
		public const string defaultHostRegion = "USEast";
		public const int defaultHostPort = 7778;

		/// <summary>
		/// The name clients reach this server by; also shown as the server's name.
		/// </summary>
		public static string ServerHostName
		{
			get { return GetSetting("--server-host", "SERVER_HOST_NAME", defaultHostName); }
		}

		/// <summary>
		/// The matchmaking region this server is listed in.
		/// </summary>
		public static string ServerHostRegion
		{
			get { return GetSetting("--server-region", "SERVER_HOST_REGION", defaultHostRegion); }
		}

		public static int ServerHostPort
		{
			get { return int.Parse(GetSetting("--server-port", "SERVER_HOST_PORT", defaultHostPort.ToString())); }
		}

		/// <summary>
		/// The hour of day (UTC, 0 to 23) of the daily restart; empty for none.
		/// </summary>
		public static string ServerRestartTimeUTC
		{
			get { return GetSetting("--restart-hour", "SERVER_RESTART_TIME_UTC", string.Empty); }
		}

		private static string GetSetting(string argument, string variable, string defaultValue)
		{
			var args = Environment.GetCommandLineArgs();
			int index = Array.IndexOf(args, argument);
			if (index >= 0 && index + 1 < args.Length)
			{
				return args[index + 1];
			}
			return Environment.GetEnvironmentVariable(variable) ?? defaultValue;
		}
	}
}
