// Stand-in for the rest of UnityEngine that src/ names (Unity is absent): AndroidJavaClass, AndroidJavaObject and
// AndroidJavaException (there is no Java here: a call does nothing; it gives a blank Java object where one is asked
// for, else the default value); Social with its local user (there is no Game Center on Android: signing in fails);
// and UnityEngine.Profiling, a namespace that src/ imports but calls nothing in.
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.Profiling
{
	public static class Profiler
	{
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		void Authenticate(Action<bool> callback);
		string id { get; }
		string userName { get; }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		sealed class LocalUser : ILocalUser
		{
			public void Authenticate(Action<bool> callback) { callback(false); }
			public string id { get { return ""; } }
			public string userName { get { return ""; } }
		}

		public static ILocalUser localUser { get; } = new LocalUser();
	}

	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { this.className = className; }

		public string className { get; private set; }

		public void Call(string methodName, params object[] args) { }
		public T Call<T>(string methodName, params object[] args) { return Blank<T>(); }
		public void CallStatic(string methodName, params object[] args) { }
		public T CallStatic<T>(string methodName, params object[] args) { return Blank<T>(); }
		public T Get<T>(string fieldName) { return Blank<T>(); }
		public T GetStatic<T>(string fieldName) { return Blank<T>(); }
		public void Dispose() { }

		static T Blank<T>()
		{
			if (typeof(T) == typeof(AndroidJavaClass))
			{
				return (T)(object)new AndroidJavaClass("");
			}
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject("") : default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
