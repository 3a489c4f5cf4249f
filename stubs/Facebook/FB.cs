// Stand-in for the Facebook SDK's Facebook.Unity (the SDK is absent): a sign-in stand-in for one local user.
// Log-in always succeeds for the user named by the environment variables FB_USER_ID, FB_USER_NAME and FB_ACCESS_TOKEN
// (read at each log-in); graph requests are answered from that user, friends only from FB_FRIENDS and invitable friends
// only from FB_INVITABLE_FRIENDS ("id:name,id:name"), as they were at the log-in; picture urls come from FB_PICTURE_URL
// ("{id}" is replaced); a full url (not the graph's) answers as a url node. Share, invite, app requests and likes
// complete at once and do nothing else. Every callback is called synchronously, except the log-in's: its dialog
// answers a second later.
// Like the SDK, the log-in is kept on the device (facebook-login.json in the data folder, with the user's name and
// friends) and FB.Init restores it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Facebook.MiniJSON;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
	public delegate void InitDelegate();
	public delegate void HideUnityDelegate(bool isUnityShown);

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult : IResult { }
	public interface IShareResult : IResult { }
	public interface IAppRequestResult : IResult { }
	public interface IAppInviteResult : IResult { }

	public class AccessToken
	{
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string TokenString { get; private set; }
		public string UserId { get; private set; }
		public IEnumerable<string> Permissions { get { return m_Permissions; } }

		internal readonly List<string> m_Permissions = new List<string>();

		// the account's name and friends: the values of FB_USER_NAME, FB_FRIENDS and FB_INVITABLE_FRIENDS at the log-in
		internal readonly Dictionary<string, string> m_User = new Dictionary<string, string>();

		internal AccessToken(string tokenString, string userId)
		{
			TokenString = tokenString;
			UserId = userId;
		}
	}

	internal class Result : ILoginResult, IGraphResult, IShareResult, IAppRequestResult, IAppInviteResult
	{
		public string Error { get; private set; }
		public bool Cancelled { get { return false; } }
		public string RawResult { get; private set; }
		public IDictionary<string, object> ResultDictionary { get; private set; }
		public AccessToken AccessToken { get { return AccessToken.CurrentAccessToken; } }

		public Result(object answer, string error = null)
		{
			Error = error;
			RawResult = error == null ? Json.Serialize(answer) : null;
			ResultDictionary = answer as IDictionary<string, object>;
		}
	}

	public static class FB
	{
		private static int ms_NextId = 1;

		// a new game in the same process starts like a new app: signed out until Init restores the kept log-in
		static FB()
		{
			EngineLoop.Resetting += () => { AccessToken.CurrentAccessToken = null; IsInitialized = false; };
		}

		public static bool IsInitialized { get; private set; }
		public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }
		public static string AppId { get { return Env("FB_APP_ID", "0"); } }

		// Restores the log-in kept on the device (in the data folder) by an earlier start, as the SDK does.
		public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
		{
			IsInitialized = true;
			Dictionary<string, object> kept = File.Exists(KeptLogInPath) ? Json.Deserialize(File.ReadAllText(KeptLogInPath)) as Dictionary<string, object> : null;
			if (kept != null && AccessToken.CurrentAccessToken == null)
			{
				AccessToken token = new AccessToken((string)kept["access_token"], (string)kept["user_id"]);
				foreach (object permission in (List<object>)kept["granted_permissions"])
				{
					token.m_Permissions.Add((string)permission);
				}
				foreach (KeyValuePair<string, object> user in kept.ContainsKey("user") ? (Dictionary<string, object>)kept["user"] : new Dictionary<string, object>())
				{
					token.m_User[user.Key] = (string)user.Value;
				}
				AccessToken.CurrentAccessToken = token;
			}
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void ActivateApp() { }

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		public static void LogInWithPublishPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			LogIn(permissions, callback);
		}

		// Logs the local user in (keeping the permissions granted so far when the same user is already in).
		private static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			AccessToken token = new AccessToken(Env("FB_ACCESS_TOKEN", "local-access-token"), Env("FB_USER_ID", "10000001"));
			token.m_User["FB_USER_NAME"] = Env("FB_USER_NAME", "Local Player");
			token.m_User["FB_FRIENDS"] = Env("FB_FRIENDS", string.Empty);
			token.m_User["FB_INVITABLE_FRIENDS"] = Env("FB_INVITABLE_FRIENDS", string.Empty);
			AccessToken current = AccessToken.CurrentAccessToken;
			if (current != null && current.UserId == token.UserId)
			{
				token.m_Permissions.AddRange(current.m_Permissions);
			}
			foreach (string permission in permissions ?? new string[0])
			{
				if (!token.m_Permissions.Contains(permission))
				{
					token.m_Permissions.Add(permission);
				}
			}
			EngineLoop.AnswerLater(1f, () =>
			{
				AccessToken.CurrentAccessToken = token;
				Dictionary<string, object> answer = new Dictionary<string, object> { { "user_id", token.UserId }, { "access_token", token.TokenString }, { "granted_permissions", token.m_Permissions } };
				File.WriteAllText(KeptLogInPath, Json.Serialize(new Dictionary<string, object>(answer) { { "user", token.m_User } }));
				Answer(callback, answer);
			});
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			File.Delete(KeptLogInPath);
		}

		private static string KeptLogInPath { get { return Path.Combine(Application.persistentDataPath, "facebook-login.json"); } }

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback, WWWForm formData = null)
		{
			if (!IsLoggedIn)
			{
				Fail(callback, "Not logged in");
				return;
			}

			// The path without the host, the graph version and the leading slash; then the fields asked for.
			string path = query;
			int host = path.IndexOf("graph.facebook.com", StringComparison.Ordinal);
			if (host >= 0)
			{
				path = path.Substring(host + "graph.facebook.com".Length);
			}
			string fields = null;
			int q = path.IndexOf('?');
			if (q >= 0)
			{
				foreach (string param in path.Substring(q + 1).Split('&'))
				{
					if (param.StartsWith("fields=", StringComparison.Ordinal))
					{
						fields = Uri.UnescapeDataString(param.Substring(7));
					}
				}
				path = path.Substring(0, q);
			}
			List<string> parts = new List<string>(path.Trim('/').Split('/'));
			if (parts.Count > 0 && parts[0].Length > 1 && parts[0][0] == 'v' && char.IsDigit(parts[0][1]))
			{
				parts.RemoveAt(0);
			}

			string me = AccessToken.CurrentAccessToken.UserId;
			string first = parts.Count > 0 ? parts[0] : string.Empty;
			string second = parts.Count > 1 ? parts[1] : null;
			object answer = null;
			if (query.StartsWith("http", StringComparison.Ordinal) && host < 0)
			{
				answer = new Dictionary<string, object> { { "id", query } };
			}
			else if (method == HttpMethod.DELETE)
			{
				answer = new Dictionary<string, object> { { "success", true } };
			}
			else if (first == "me" && second == null)
			{
				answer = Node(Me(), fields ?? "id,name");
			}
			else if (first == "me" && second == "permissions")
			{
				List<object> data = new List<object>();
				foreach (string permission in AccessToken.CurrentAccessToken.Permissions)
				{
					data.Add(new Dictionary<string, object> { { "permission", permission }, { "status", "granted" } });
				}
				answer = new Dictionary<string, object> { { "data", data } };
			}
			else if (first == "me" && second == "friends")
			{
				answer = Edge("friends", fields ?? "id,name", int.MaxValue);
			}
			else if (first == "me" && second == "og.likes" && method == HttpMethod.POST)
			{
				answer = new Dictionary<string, object> { { "id", NewId() } };
			}
			else if (first == "me" && second == "likes")
			{
				answer = new Dictionary<string, object> { { "data", new List<object>() } };
			}
			else if (second == "picture" && first.Length > 0)
			{
				answer = new Dictionary<string, object> { { "data", Picture(first == "me" ? me : first) } };
			}

			if (answer == null)
			{
				Fail(callback, "Unsupported graph request: " + query);
			}
			else
			{
				Answer(callback, answer);
			}
		}

		public static void FeedShare(string toId, Uri link, string linkName, string linkCaption, string linkDescription, Uri picture, string mediaSource, FacebookDelegate<IShareResult> callback)
		{
			Answer(callback, new Dictionary<string, object> { { "id", NewId() } });
		}

		public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback)
		{
			Answer(callback, new Dictionary<string, object> { { "id", NewId() } });
		}

		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients, string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			Answer(callback, new Dictionary<string, object> { { "request", NewId() }, { "to", to == null ? new List<string>() : new List<string>(to) } });
		}

		public static class Mobile
		{
			public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl, FacebookDelegate<IAppInviteResult> callback)
			{
				Answer(callback, new Dictionary<string, object> { { "didComplete", true } });
			}
		}

		private static void Answer<T>(FacebookDelegate<T> callback, object answer) where T : IResult
		{
			if (callback != null)
			{
				callback((T)(IResult)new Result(answer));
			}
		}

		private static void Fail<T>(FacebookDelegate<T> callback, string error) where T : IResult
		{
			if (callback != null)
			{
				callback((T)(IResult)new Result(null, error));
			}
		}

		private static string NewId()
		{
			return AccessToken.CurrentAccessToken.UserId + "_" + (ms_NextId++);
		}

		private static string Env(string name, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		private static Dictionary<string, object> Person(string id, string name)
		{
			int space = name.IndexOf(' ');
			return new Dictionary<string, object>
			{
				{ "id", id },
				{ "name", name },
				{ "first_name", space < 0 ? name : name.Substring(0, space) },
				{ "last_name", space < 0 ? string.Empty : name.Substring(space + 1) },
				{ "picture", new Dictionary<string, object> { { "data", Picture(id) } } },
				{ "installed", true }
			};
		}

		private static Dictionary<string, object> Picture(string id)
		{
			return new Dictionary<string, object> { { "url", Env("FB_PICTURE_URL", "http://127.0.0.1/fb/{id}/picture").Replace("{id}", id) }, { "is_silhouette", false } };
		}

		private static Dictionary<string, object> Me()
		{
			return Person(AccessToken.CurrentAccessToken.UserId, User("FB_USER_NAME", "Local Player"));
		}

		// the logged-in user's value of the variable (a log-in kept by an older start has none: the environment's)
		private static string User(string variable, string fallback)
		{
			string value;
			return AccessToken.CurrentAccessToken.m_User.TryGetValue(variable, out value) ? value : Env(variable, fallback);
		}

		// "id:name,id:name" from the named variable, as the logged-in user has it.
		private static List<Dictionary<string, object>> People(string variable)
		{
			List<Dictionary<string, object>> people = new List<Dictionary<string, object>>();
			foreach (string entry in User(variable, string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries))
			{
				int colon = entry.IndexOf(':');
				string id = (colon < 0 ? entry : entry.Substring(0, colon)).Trim();
				people.Add(Person(id, colon < 0 ? id : entry.Substring(colon + 1).Trim()));
			}
			return people;
		}

		// A node with the fields asked for; a field may be an edge with .limit(n) and .fields(...).
		private static Dictionary<string, object> Node(Dictionary<string, object> node, string fields)
		{
			Dictionary<string, object> answer = new Dictionary<string, object>();
			foreach (string field in SplitTopLevel(fields))
			{
				int dot = field.IndexOf('.');
				string name = dot < 0 ? field : field.Substring(0, dot);
				string subFields = Modifier(field, ".fields(") ?? (name == "invitable_friends" ? "id,name,picture" : "id,name");
				int limit;
				int.TryParse(Modifier(field, ".limit("), out limit);
				limit = limit <= 0 ? int.MaxValue : limit;
				if (name == "friends" || name == "invitable_friends")
				{
					answer[name] = Edge(name, subFields, limit);
				}
				else if (node.ContainsKey(name))
				{
					answer[name] = node[name];
				}
			}
			if (!answer.ContainsKey("id"))
			{
				answer["id"] = node["id"];
			}
			return answer;
		}

		private static Dictionary<string, object> Edge(string name, string fields, int limit)
		{
			List<object> data = new List<object>();
			List<Dictionary<string, object>> people = People(name == "friends" ? "FB_FRIENDS" : "FB_INVITABLE_FRIENDS");
			for (int i = 0; i < people.Count && i < limit; ++i)
			{
				data.Add(Node(people[i], fields));
			}
			return new Dictionary<string, object> { { "data", data }, { "summary", new Dictionary<string, object> { { "total_count", people.Count } } } };
		}

		private static string Modifier(string field, string start)
		{
			int at = field.IndexOf(start, StringComparison.Ordinal);
			if (at < 0)
			{
				return null;
			}
			at += start.Length;
			int depth = 1;
			for (int i = at; i < field.Length; ++i)
			{
				depth += field[i] == '(' ? 1 : field[i] == ')' ? -1 : 0;
				if (depth == 0)
				{
					return field.Substring(at, i - at);
				}
			}
			return field.Substring(at);
		}

		private static List<string> SplitTopLevel(string fields)
		{
			List<string> list = new List<string>();
			StringBuilder current = new StringBuilder();
			int depth = 0;
			foreach (char c in fields)
			{
				depth += c == '(' ? 1 : c == ')' ? -1 : 0;
				if (c == ',' && depth == 0)
				{
					list.Add(current.ToString().Trim());
					current.Clear();
				}
				else
				{
					current.Append(c);
				}
			}
			list.Add(current.ToString().Trim());
			list.RemoveAll(string.IsNullOrEmpty);
			return list;
		}
	}
}
