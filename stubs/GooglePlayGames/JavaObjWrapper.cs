// Stand-in for the Google Play Games plugin's Java bridge (Google.Developers.JavaObjWrapper and the Play
// services types the generated wrappers in src/Com name): there is no Java VM here, so a wrapper holds only
// the class name and arguments it was created with.
using System;

namespace Google.Developers
{
	public class JavaObjWrapper
	{
		public IntPtr RawObject { get; private set; }
		public string ClassName { get; private set; }
		public object[] Arguments { get; private set; }

		public JavaObjWrapper () { }
		public JavaObjWrapper (IntPtr rawObject) { RawObject = rawObject; }

		public void CreateInstance (string clazzName, params object[] args)
		{
			ClassName = clazzName;
			Arguments = args;
		}
	}
}

namespace Com.Google.Android.Gms.Common.Api
{
	public interface Result { }

	public class GoogleApiClient : global::Google.Developers.JavaObjWrapper
	{
		public GoogleApiClient () { }
		public GoogleApiClient (IntPtr rawObject) : base (rawObject) { }
	}
}
