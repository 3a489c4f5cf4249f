// Stand-in for the game's database server (FFSync; the real one is outside and absent), written from
// cFFDatabaseController and cSocialPlayerManager: one document per player id, kept in memory and, when a folder is
// given, in <folder>/ffsync.json. The log-in answers the player's document with the server time, a session cookie and,
// when the player has no document yet, first_time_login. An upload stores what the game sent; its weekly high score
// (new_score at new_score_time, in minutes) goes into "scores", a list of weekly scores whose first entry is the week
// "processed_week". The friends query answers CouchDB-style rows ({"rows":[{"id","doc"}]}) for the known ids.
using System;
using System.Collections.Generic;
using System.IO;
using Facebook.MiniJSON;

namespace StandIn.Server
{
	public static class FFSyncStore
	{
		const int TournamentBaseTime = 1333321200;	// the game's week numbering: weeks of 604800 s from this time
		const int WeekLength = 604800;
		const int WeeksKept = 10;

		static readonly object s_Lock = new object();
		static Dictionary<string, object> s_Docs = new Dictionary<string, object>();
		static string s_File;

		public static void Open(string folder)
		{
			lock (s_Lock)
			{
				s_File = folder == null ? null : Path.Combine(folder, "ffsync.json");
				s_Docs = (s_File != null && File.Exists(s_File) ? Json.Deserialize(File.ReadAllText(s_File)) as Dictionary<string, object> : null)
					?? new Dictionary<string, object>();
			}
		}

		// The stored document of a player (null if none), as JSON.
		public static string Document(string id)
		{
			lock (s_Lock)
			{
				return s_Docs.ContainsKey(id) ? Json.Serialize(s_Docs[id]) : null;
			}
		}

		public static string Login(string id)
		{
			lock (s_Lock)
			{
				bool first = !s_Docs.ContainsKey(id);
				if (first)
				{
					s_Docs[id] = new Dictionary<string, object> { { "_id", id }, { "_rev", "1" } };
					Save();
				}
				Dictionary<string, object> answer = new Dictionary<string, object>((Dictionary<string, object>)s_Docs[id]);
				answer["server_time"] = Now();
				answer["db_cookie"] = "AuthSession=" + Guid.NewGuid().ToString("N");
				if (first)
				{
					answer["first_time_login"] = true;
				}
				return Json.Serialize(answer);
			}
		}

		// body: {"keys":[ids], "stale":...}
		public static string GetDocs(string body)
		{
			Dictionary<string, object> query = Json.Deserialize(body) as Dictionary<string, object>;
			List<object> keys = query != null ? query["keys"] as List<object> : null;
			List<object> rows = new List<object>();
			lock (s_Lock)
			{
				foreach (object key in keys ?? new List<object>())
				{
					string id = key as string;
					if (id != null && s_Docs.ContainsKey(id))
					{
						rows.Add(new Dictionary<string, object> { { "id", id }, { "doc", s_Docs[id] } });
					}
				}
			}
			return Json.Serialize(new Dictionary<string, object> { { "rows", rows } });
		}

		// Stores the uploaded document; null if it is not a JSON object.
		public static string Put(string id, string body)
		{
			Dictionary<string, object> upload = Json.Deserialize(body) as Dictionary<string, object>;
			if (upload == null)
			{
				return null;
			}
			lock (s_Lock)
			{
				Dictionary<string, object> doc = s_Docs.ContainsKey(id) ? (Dictionary<string, object>)s_Docs[id] : new Dictionary<string, object>();
				List<object> scores = doc.ContainsKey("scores") ? (List<object>)doc["scores"] : new List<object>();
				int week = doc.ContainsKey("processed_week") ? Convert.ToInt32(doc["processed_week"]) : 0;
				foreach (KeyValuePair<string, object> pair in upload)
				{
					if (pair.Key != "new_score" && pair.Key != "new_score_time" && pair.Key != "scores" && pair.Key != "processed_week" && !pair.Key.StartsWith("_"))
					{
						doc[pair.Key] = pair.Value;
					}
				}
				week = Shift(scores, week, upload.ContainsKey("processed_week") ? Convert.ToInt32(upload["processed_week"]) : week);
				if (upload.ContainsKey("new_score") && upload.ContainsKey("new_score_time"))
				{
					int scoreWeek = (int)((Convert.ToInt64(upload["new_score_time"]) * 60 - TournamentBaseTime) / WeekLength);
					week = Shift(scores, week, scoreWeek);
					int index = week - scoreWeek;
					int score = Convert.ToInt32(upload["new_score"]);
					if (index < scores.Count && score > Convert.ToInt32(scores[index]))
					{
						scores[index] = (long)score;
					}
				}
				int rev = doc.ContainsKey("_rev") ? Convert.ToInt32(doc["_rev"]) + 1 : 1;
				doc["_id"] = id;
				doc["_rev"] = rev.ToString();
				doc["scores"] = scores;
				doc["processed_week"] = (long)week;
				s_Docs[id] = doc;
				Save();
				return Json.Serialize(new Dictionary<string, object> { { "_id", id }, { "_rev", rev.ToString() }, { "timestamp", Now() } });
			}
		}

		// Moves the weekly list (first entry = week `from`) on to week `to` if that is later; returns the list's week.
		static int Shift(List<object> scores, int from, int to)
		{
			if (scores.Count == 0)
			{
				scores.Add(0L);
				return to;
			}
			for (; from < to; ++from)
			{
				scores.Insert(0, 0L);
				if (scores.Count > WeeksKept)
				{
					scores.RemoveAt(scores.Count - 1);
				}
			}
			return from;
		}

		static long Now()
		{
			return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		}

		static void Save()
		{
			if (s_File != null)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(s_File));
				File.WriteAllText(s_File, Json.Serialize(s_Docs));
			}
		}
	}
}
