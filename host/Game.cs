// Not part of the game: the start's side of a running game. Start() loads LoadingScene (which loads MainScene) through
// the engine stand-in; Run() carries out one command line (frames, input, clicks, plugin messages, contacts, state),
// echoing it. After each frame every game-state change is printed; the game's Debug lines go to standard output too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using ElneRex.Store;
using UnityEngine;
using UnityEngine.UI;

namespace FutbolFury.Host
{
	public static class Game
	{
		public const int FramesPerSecond = 30;

		static TextWriter s_Out;

		// where the start writes its echo, state changes and `state` (standard output unless set; the game's Debug
		// lines always go to standard output)
		public static TextWriter Out { get { return s_Out ?? Console.Out; } set { s_Out = value; } }

		static string s_LastState;

		// true once the game has quit (the `quit` command, or the game calling Application.Quit)
		public static bool HasQuit { get; private set; }

		// Registers the scenes and loads LoadingScene, as Unity does when the app starts (the next Frames run its first frame).
		public static void Start()
		{
			// a game before this one (in the same process) closes first: its objects are destroyed as at shutdown, so
			// that they let go of the static events they listen to
			foreach (GameObject go in EngineLoop.AllObjects)
			{
				if (go != null && go.transform.parent == null)
				{
					UnityEngine.Object.DestroyImmediate(go);
				}
			}
			EngineLoop.Reset();
			ResetGameStatics();
			if (StandIn.Server.LocalServer.BaseUrl == null)
			{
				// the stand-in server (CDN, database, avatars); FF_SERVER_DATA names a folder that keeps its documents
				StandIn.Server.LocalServer.Start(Scenes.ServerPort, null, Environment.GetEnvironmentVariable("FF_SERVER_DATA"));
				Environment.SetEnvironmentVariable("FB_PICTURE_URL", StandIn.Server.LocalServer.BaseUrl + "fb/{id}/picture");
			}
			s_LastState = null;
			HasQuit = false;
			Scenes.RegisterAll();
			EngineLoop.LoadScene("LoadingScene");
		}

		static Dictionary<FieldInfo, object> s_GameStatics;

		// As in a new process, the game's static fields (its singletons, events, caches) start from the values they had
		// when the first game in this process started: those are kept then, and copies of them put back at each start.
		static void ResetGameStatics()
		{
			if (s_GameStatics == null)
			{
				s_GameStatics = new Dictionary<FieldInfo, object>();
				foreach (Type t in typeof(cMasterManager).Assembly.GetTypes())
				{
					if (!t.IsGenericTypeDefinition)
					{
						System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(t.TypeHandle);
						foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						{
							if (!f.IsLiteral && !f.IsInitOnly)
							{
								s_GameStatics[f] = Copy(f.GetValue(null));
							}
						}
					}
				}
				return;
			}
			foreach (KeyValuePair<FieldInfo, object> kv in s_GameStatics)
			{
				kv.Key.SetValue(null, Copy(kv.Value));
			}
		}

		// a copy of a static's value that the game can change without changing the kept one
		static object Copy(object v)
		{
			if (v == null || v is string || v is Delegate || v is UnityEngine.Object || v.GetType().IsValueType)
			{
				return v;
			}
			if (v is Array a)
			{
				return a.Clone();
			}
			if (v is System.Collections.IList list)
			{
				var copy = (System.Collections.IList)Activator.CreateInstance(v.GetType());
				foreach (object item in list)
				{
					copy.Add(item);
				}
				return copy;
			}
			if (v is System.Collections.IDictionary dict)
			{
				var copy = (System.Collections.IDictionary)Activator.CreateInstance(v.GetType());
				foreach (System.Collections.DictionaryEntry e in dict)
				{
					copy.Add(e.Key, e.Value);
				}
				return copy;
			}
			return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
		}

		// Runs one command line (see README); returns false once the game has quit.
		public static bool Run(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#") || HasQuit)
			{
				return !HasQuit;
			}
			Out.WriteLine("> " + line);
			string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			try
			{
				Execute(w[0].ToLowerInvariant(), w);
			}
			catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is InvalidOperationException)
			{
				Out.WriteLine("error: " + e.Message);
			}
			Out.Flush();
			return !HasQuit;
		}

		static void Execute(string command, string[] w)
		{
			var centre = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
			switch (command)
			{
				case "frames":
					Frames(int.Parse(w[1], CultureInfo.InvariantCulture));
					break;
				case "seconds":
					Frames((int)Math.Ceiling(float.Parse(w[1], CultureInfo.InvariantCulture) * FramesPerSecond - 1e-3));
					break;
				case "tap":
					Vector2 at = w.Length >= 3 ? new Vector2(float.Parse(w[1], CultureInfo.InvariantCulture), float.Parse(w[2], CultureInfo.InvariantCulture)) : centre;
					Touch(at, TouchPhase.Began);
					Touch(at, TouchPhase.Ended);
					break;
				case "swipe":
					Vector2 to = centre + Direction(w[1]) * 300f;
					Touch(centre, TouchPhase.Began);
					Touch(to, TouchPhase.Moved);
					Touch(to, TouchPhase.Ended);
					break;
				case "key":
					Input.FeedKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true));
					Frames(1);
					break;
				case "press":
					Press((cButton.eButton)Enum.Parse(typeof(cButton.eButton), w[1], true));
					break;
				case "click":
					Click(w[1], w.Length > 2 ? string.Join(" ", w, 2, w.Length - 2) : null);
					break;
				case "message":
					GameObject target = Find(w[1]);
					target.SendMessage(w[2], w.Length > 3 ? string.Join(" ", w, 3, w.Length - 3) : "", SendMessageOptions.DontRequireReceiver);
					Frames(1);
					break;
				case "trigger":
					Collider other = Find(w[2]).GetComponent<Collider>();
					if (other == null)
					{
						throw new ArgumentException(w[2] + " has no collider");
					}
					Find(w[1]).SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
					Frames(1);
					break;
				case "state":
					Out.Write(State());
					break;
				case "quit":
					Quit();
					break;
				default:
					Out.WriteLine("unknown command: " + command);
					break;
			}
		}

		// Advances the game `count` frames (1/30 s each), printing each game-state change; stops if the game quits.
		public static void Frames(int count)
		{
			for (int i = 0; i < count && !HasQuit; i++)
			{
				EngineLoop.Frame();
				PostRender();
				ReportState();
				if (EngineLoop.QuitRequested)
				{
					Out.WriteLine("application quit");
					HasQuit = true;
				}
			}
		}

		// The user leaves the app: it goes to the background, then quits.
		public static void Quit()
		{
			if (!HasQuit)
			{
				EngineLoop.SendApplicationPause(true);
				EngineLoop.SendApplicationQuit();
				HasQuit = true;
			}
		}

		static Vector2 Direction(string name)
		{
			switch (name.ToLowerInvariant())
			{
				case "left": return new Vector2(-1f, 0f);
				case "right": return new Vector2(1f, 0f);
				case "up": return new Vector2(0f, 1f);
				case "down": return new Vector2(0f, -1f);
			}
			throw new ArgumentException("swipe left|right|up|down");
		}

		static void Touch(Vector2 position, TouchPhase phase)
		{
			Input.FeedTouch(position, phase);
			Frames(1);
		}

		// a click on the UI button of a cButton (only an active and interactable one)
		static void Press(cButton.eButton button)
		{
			bool found = false;
			foreach (cButton b in UnityEngine.Object.FindObjectsOfType<cButton>())
			{
				if (b.m_Button == button && b.isActiveAndEnabled)
				{
					Button ui = b.GetComponent<Button>();
					if (ui != null && ui.interactable && ui.isActiveAndEnabled)
					{
						Invoke(() => ui.onClick.Invoke());
						Frames(1);
						return;
					}
					found = true;
				}
			}
			Out.WriteLine(found ? button + " is not interactable" : "no " + button + " on screen");
		}

		// a UI click wired to a public method of the active component of that type: click TYPE.METHOD [ARG]
		static void Click(string typeAndMethod, string arg)
		{
			int dot = typeAndMethod.LastIndexOf('.');
			string typeName = typeAndMethod.Substring(0, dot), methodName = typeAndMethod.Substring(dot + 1);
			foreach (GameObject go in EngineLoop.AllObjects)
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
				{
					Type t = mb.GetType();
					if ((t.Name == typeName || t.FullName == typeName) && mb.enabled)
					{
						foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public))
						{
							ParameterInfo[] p = m.GetParameters();
							if (m.Name == methodName && p.Length == (arg == null ? 0 : 1))
							{
								object[] args = arg == null ? null : new[] { Convert(arg, p[0].ParameterType) };
								Invoke(() => m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args, null));
								Frames(1);
								return;
							}
						}
						throw new ArgumentException(typeName + " has no public " + methodName + (arg == null ? "()" : "(arg)"));
					}
				}
			}
			Out.WriteLine("no active " + typeName);
		}

		// a UI event handler runs; what it throws is logged and the game goes on, as with Unity's event system
		static void Invoke(Action handler)
		{
			try
			{
				handler();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		static object Convert(string s, Type t)
		{
			return t.IsEnum ? Enum.Parse(t, s, true) : t == typeof(string) ? s : System.Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
		}

		// an object by name, or by the end of its path ("Parent/Child"); an active one first
		static GameObject Find(string path)
		{
			string[] parts = path.Split('/');
			GameObject inactive = null;
			foreach (GameObject go in EngineLoop.AllObjects)
			{
				Transform t = go.transform;
				int i = parts.Length - 1;
				while (i >= 0 && t != null && t.name == parts[i])
				{
					t = t.parent;
					i--;
				}
				if (i < 0)
				{
					if (go.activeInHierarchy)
					{
						return go;
					}
					inactive = inactive ?? go;
				}
			}
			return inactive ?? throw new ArgumentException("no object " + path);
		}

		// what a camera does after drawing: OnPostRender on the enabled scripts of each enabled camera's object
		static void PostRender()
		{
			foreach (GameObject go in EngineLoop.AllObjects)
			{
				Camera cam = go.GetComponent<Camera>();
				if (cam == null || !cam.isActiveAndEnabled)
				{
					continue;
				}
				foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
				{
					MethodInfo m = mb.GetType().GetMethod("OnPostRender", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
					if (m != null && mb.isActiveAndEnabled)
					{
						m.Invoke(mb, null);
					}
				}
			}
		}

		// The game state (cGameManager.m_State), or null before MainScene has one.
		public static cGameManager.eState? GameState
		{
			get
			{
				cMasterManager master = cMasterManager.GetInstance();
				return master != null && master.m_GameManager != null ? master.m_GameManager.m_State : (cGameManager.eState?)null;
			}
		}

		static void ReportState()
		{
			string state = GameState?.ToString();
			if (state != null && state != s_LastState)
			{
				Out.WriteLine("game state: " + state);
				s_LastState = state;
			}
		}

		// The pages open now (shown, or still transitioning out).
		public static List<cPage.ePage> OpenPages()
		{
			var pages = new List<cPage.ePage>();
			foreach (cPage p in UnityEngine.Object.FindObjectsOfType<cPage>())
			{
				if (p.IsPageActive())
				{
					pages.Add(p.m_Page);
				}
			}
			pages.Sort();
			return pages;
		}

		// game state, open pages, key balance, equipped character and pitch, tournament round and score
		public static string State()
		{
			var sb = new StringBuilder();
			sb.AppendLine("game state: " + (GameState?.ToString() ?? "(no game manager)"));
			var open = new List<string>();
			foreach (cPage.ePage page in OpenPages())
			{
				open.Add(page + (cMasterManager.GetInstance().m_UIMAnager.IsPageInTransition(page) ? " (in transition)" : ""));
			}
			sb.AppendLine("open pages: " + string.Join(", ", open));
			cMasterManager master = cMasterManager.GetInstance();
			if (master != null && cPeltaZaManager.GetInstance() != null && master.m_CharacterManager != null && master.m_PitchManager != null)
			{
				sb.AppendLine("keys: " + master.m_StoreManager.GetItemBalance(PeltaZa.KEYS_CURRENCY_ITEM_ID));
				sb.AppendLine("character: " + master.m_CharacterManager.m_EquippedCharacter?.m_SoomlaID);
				sb.AppendLine("pitch: " + master.m_PitchManager.m_EquippedPitch?.m_SoomlaID);
			}
			if (master != null && master.m_TournamentManager != null)
			{
				cTournamentManager t = master.m_TournamentManager;
				sb.AppendLine("round: " + t.GetCurrentRound() + " (saved: " + master.m_PlayerSave.GetSaveData().GetCurrentRound() + ")");
				sb.AppendLine("score: " + t.GetTournamentPlayerScore() + " - " + t.GetTournamentEnemyScore()
					+ (t.ArePenaltiesActive() ? " (penalties)" : ""));
			}
			return sb.ToString();
		}
	}
}
