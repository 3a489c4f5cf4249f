using System.Collections.Generic;
using UnityEngine;
using Facebook.MiniJSON;

namespace ElneRex.ZendeNor.FFFacebook
{
	// cFacebookManager's helpers: graph paths, logging, and reading graph answers (JSON, through
	// Facebook.MiniJSON) into the keys that cFacebookManager and cSocialPlayerManager read:
	// a player is id, first_name, last_name (and installed for a friend); an invitable friend is
	// id, name, image_url.
	public static class cFacebookUtil
	{
		// The graph path of a player's picture; redirect=false makes the answer JSON ({"data":{"url":...}}).
		public static string GetPictureURL(string facebookID, int width, int height)
		{
			return "/" + facebookID + "/picture?type=square&redirect=false&width=" + width + "&height=" + height;
		}

		public static void Log(string message)
		{
			Debug.Log("FFFacebook: " + message);
		}

		public static void LogError(string message)
		{
			Debug.LogError("FFFacebook: " + message);
		}

		public static Dictionary<string, string> DeserializeJSONProfile(string response)
		{
			return ToStrings(Json.Deserialize(response) as Dictionary<string, object>);
		}

		// The friends of /me?fields=...,friends... or ...,invitable_friends... (under friends.data or
		// invitable_friends.data) or of a list answer (under data).
		public static List<object> DeserializeJSONFriends(string response)
		{
			Dictionary<string, object> answer = Json.Deserialize(response) as Dictionary<string, object>;
			object value;
			if (answer != null && (answer.TryGetValue("friends", out value) || answer.TryGetValue("invitable_friends", out value)))
			{
				answer = value as Dictionary<string, object>;
			}

			if (answer != null && answer.TryGetValue("data", out value) && value is List<object>)
			{
				return (List<object>)value;
			}

			return new List<object>();
		}

		public static Dictionary<string, string> GetFriendAtIndex(List<object> friends, int index)
		{
			return ToStrings(friends[index] as Dictionary<string, object>);
		}

		public static Dictionary<string, string> GetInvitableFriendAtIndex(List<object> friends, int index)
		{
			Dictionary<string, object> friend = friends[index] as Dictionary<string, object>;
			Dictionary<string, string> entry = ToStrings(friend);
			object picture;
			if (entry == null || !friend.TryGetValue("picture", out picture))
			{
				return null;
			}

			entry["image_url"] = GetDataURL(picture as Dictionary<string, object>);
			return entry;
		}

		public static string DeserializePictureURLString(string response)
		{
			return GetDataURL(Json.Deserialize(response) as Dictionary<string, object>);
		}

		// {"data":{"url":...}}: a picture answer, or a friend's "picture" field.
		private static string GetDataURL(Dictionary<string, object> picture)
		{
			object data, url;
			if (picture != null && picture.TryGetValue("data", out data) && data is Dictionary<string, object>
				&& ((Dictionary<string, object>)data).TryGetValue("url", out url) && url != null)
			{
				return url.ToString();
			}

			return string.Empty;
		}

		// The plain values of a JSON object as strings (nested objects and lists are left out).
		private static Dictionary<string, string> ToStrings(Dictionary<string, object> json)
		{
			if (json == null)
			{
				return null;
			}

			Dictionary<string, string> strings = new Dictionary<string, string>();
			foreach (KeyValuePair<string, object> kvp in json)
			{
				if (!(kvp.Value is Dictionary<string, object>) && !(kvp.Value is List<object>))
				{
					strings[kvp.Key] = (kvp.Value == null) ? null : kvp.Value.ToString();
				}
			}

			return strings;
		}
	}
}
