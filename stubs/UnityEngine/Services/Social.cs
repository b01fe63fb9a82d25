// Stand-in for the engine's social platform API. There is no account on this machine: the default
// platform's local user is never authenticated and sign-in always calls back false, so the game takes
// its device-login path. A platform stand-in (Google Play Games) may replace Social.Active.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		bool authenticated { get; }
		void Authenticate (Action<bool> callback);
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void Authenticate (ILocalUser user, Action<bool> callback);
	}
}

namespace UnityEngine
{
	using SocialPlatforms;

	public static class Social
	{
		class NoAccountPlatform : ISocialPlatform, ILocalUser
		{
			public ILocalUser localUser { get { return this; } }
			public string userName { get { return ""; } }
			public bool authenticated { get { return false; } }
			public void Authenticate (Action<bool> callback) { Authenticate (this, callback); }
			public void Authenticate (ILocalUser user, Action<bool> callback) { if (callback != null) callback (false); }
		}

		static readonly ISocialPlatform _default = new NoAccountPlatform ();
		static ISocialPlatform _active;

		static Social () { StandIn.Hooks.reset += () => _active = null; }

		public static ISocialPlatform Active { get { return _active ?? _default; } set { _active = value; } }
		public static ILocalUser localUser { get { return Active.localUser; } }
	}
}
