using System;
using Google.Developers;


namespace Com.Google.Android.Gms.Games {

	/// <summary>
	/// Base class for internal implementations of Games API methods.
	/// 
	/// Extending this class will implement onComplete(R) to call setResult(R) and
	/// createFailedResult(Status) to produce Results whose status code is FAIL.
	/// </summary>
	public class Games_BaseGamesApiMethodImpl<R> : global::Google.Developers.JavaObjWrapper where R : global::Com.Google.Android.Gms.Common.Api.Result {
		/// <summary>
		/// JNI form of the nested Java class: slashes separate packages and $ marks the nested
		/// class.
		/// </summary>
		private const string CLASS_NAME = "com/google/android/gms/games/Games$BaseGamesApiMethodImpl";

		public Games_BaseGamesApiMethodImpl( System.IntPtr ptr ) : base( ptr ) {}
		
	 public Games_BaseGamesApiMethodImpl(global::Com.Google.Android.Gms.Common.Api.GoogleApiClient arg_GoogleApiClient_1) 
			 {
		// Creates a new Java instance, passing the client to its constructor.
		CreateInstance(CLASS_NAME, new object[]{arg_GoogleApiClient_1});
	}

	}
}
