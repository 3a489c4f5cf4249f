// Stand-in for the rest of UnityEngine that src/ names (Unity is absent): AndroidJavaClass, AndroidJavaObject and
// AndroidJavaException (there is no Java here: a call prints its class, method and arguments and does nothing else;
// it gives a blank Java object, named after the call, where one is asked for, else the default value); Social with its
// local user (there is no Game Center on Android: signing in fails); and UnityEngine.Profiling, a namespace that src/
// imports but calls nothing in.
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

		public void Call(string methodName, params object[] args) { Print(methodName, args); }
		public T Call<T>(string methodName, params object[] args) { return Blank<T>(Print(methodName, args)); }
		public void CallStatic(string methodName, params object[] args) { Print(methodName, args); }
		public T CallStatic<T>(string methodName, params object[] args) { return Blank<T>(Print(methodName, args)); }
		public T Get<T>(string fieldName) { return Blank<T>(className + "." + fieldName); }
		public T GetStatic<T>(string fieldName) { return Blank<T>(className + "." + fieldName); }
		public void Dispose() { }

		string Print(string methodName, object[] args)
		{
			string call = className + "." + methodName + "(" + string.Join(", ", Array.ConvertAll(args ?? new object[] { null }, Arg)) + ")";
			Console.WriteLine("[AndroidJava stand-in] " + call);
			return call;
		}

		// a Java object by its name, a string quoted (a long one, such as a picture's data, by its start and length)
		static string Arg(object arg)
		{
			AndroidJavaObject o = arg as AndroidJavaObject;
			string s = arg as string;
			if (s != null)
			{
				return s.Length > 200 ? "\"" + s.Substring(0, 40) + "...\" (" + s.Length + " chars)" : "\"" + s + "\"";
			}
			return arg == null ? "null" : o != null ? o.className : arg is bool ? arg.ToString().ToLowerInvariant() : Convert.ToString(arg, System.Globalization.CultureInfo.InvariantCulture);
		}

		static T Blank<T>(string name)
		{
			if (typeof(T) == typeof(AndroidJavaClass))
			{
				return (T)(object)new AndroidJavaClass(name);
			}
			return typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(name) : default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
