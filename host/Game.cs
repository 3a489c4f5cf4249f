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
			Contacts.Reset();
			ResetGameStatics();
			if (StandIn.Server.LocalServer.BaseUrl == null)
			{
				// the stand-in server (CDN, database, avatars); FF_CDN names another folder of CDN files than the app's cdn/;
				// FF_SERVER_DATA names a folder that keeps its documents
				StandIn.Server.LocalServer.Start(Scenes.ServerPort, Environment.GetEnvironmentVariable("FF_CDN"), Environment.GetEnvironmentVariable("FF_SERVER_DATA"));
				if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("FB_PICTURE_URL")))
				{
					Environment.SetEnvironmentVariable("FB_PICTURE_URL", StandIn.Server.LocalServer.BaseUrl + "fb/{id}/picture");
				}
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
				case "wait":
					Wait(w[1], w.Length > 2 ? float.Parse(w[2], CultureInfo.InvariantCulture) : 120f);
					break;
				case "if":
					if (Reached(w[1]) != null)
					{
						Execute(w[2].ToLowerInvariant(), w[2..]);
					}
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
				Contacts.Step();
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

		// frames until one of NAMES (A|B|...) is reached (at most `seconds`)
		static void Wait(string names, float seconds)
		{
			int frames = 0;
			while (Reached(names) == null && frames < seconds * FramesPerSecond && !HasQuit)
			{
				Frames(1);
				frames++;
			}
			string reached = Reached(names);
			Out.WriteLine(reached != null ? reached + " after " + (frames / (float)FramesPerSecond).ToString("0.0", CultureInfo.InvariantCulture) + " s" : "no " + names + " after " + seconds + " s");
		}

		// the first of NAMES (A|B|...) that is the game state, or else, with no page in transition, an open page or an
		// object on screen (active) of that name (e.g. the simulation's SpinAgain button)
		static string Reached(string names)
		{
			foreach (string name in names.Split('|'))
			{
				bool stateOrPage = Enum.IsDefined(typeof(cGameManager.eState), name) || Enum.IsDefined(typeof(cPage.ePage), name);
				cUIManager ui = cMasterManager.GetInstance() != null ? cMasterManager.GetInstance().m_UIMAnager : null;
				bool settled = ui != null && !ui.IsTransitioning();
				if (GameState?.ToString() == name || (settled && (stateOrPage ? OpenPages().Exists(p => p.ToString() == name) : Find(name, false)?.activeInHierarchy == true)))
				{
					return name;
				}
			}
			return null;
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
		static GameObject Find(string path, bool required = true)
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
			return inactive ?? (required ? throw new ArgumentException("no object " + path) : null);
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
						Invoke(() => m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, null, null));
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

		// what the open store pages show: the locker's texts and its doors (the team inside an open one), or the team or
		// pitch in view on the select screens
		static void StorePages(StringBuilder sb)
		{
			foreach (cLockerManager l in UnityEngine.Object.FindObjectsOfType<cLockerManager>())
			{
				var doors = new List<string>();
				foreach (cLocker d in l.m_Lockers)
				{
					doors.Add(d.IsLockerOpen() ? d.GetLockerContents().m_SoomlaID : "closed");
				}
				sb.AppendLine("locker: " + l.m_TitleText.text + " | " + l.m_NumLockers.text + (l.m_SuccessObject.activeSelf ? " | " + l.m_SuccessText.text : "")
					+ (l.m_FailedObject.activeSelf ? " | extra key for a video" : ""));
				sb.AppendLine("doors: " + string.Join(", ", doors));
			}
			foreach (cCharacterSelectScreen c in UnityEngine.Object.FindObjectsOfType<cCharacterSelectScreen>())
			{
				sb.AppendLine("in view: " + c.m_CharacterCount.text + " " + c.m_CharacterName.text + (c.m_SelectButton.activeSelf ? " (owned)" : " (locked, " + c.m_CharacterPrice.text + ")"));
			}
			foreach (cPitchSelectScreen p in UnityEngine.Object.FindObjectsOfType<cPitchSelectScreen>())
			{
				sb.AppendLine("in view: " + p.m_PitchCount.text + " " + p.m_PitchName.text + (p.m_SelectButton.activeSelf ? " (owned)" : " (locked: " + p.m_PitchDescription.text + ")"));
			}
		}

		// what the match shows: the simulation's clock, words and buttons; the penalty rounds; in a run the lane, stamina,
		// blockers still to pass and each obstacle (lane, metres ahead); in a shot where the arrow points on the goal line,
		// and its power
		static void Match(StringBuilder sb)
		{
			foreach (cGameSimulation g in UnityEngine.Object.FindObjectsOfType<cGameSimulation>())
			{
				var shown = new List<string>();
				foreach (Transform word in g.m_GameText.transform)
				{
					shown.Add(word.gameObject.activeSelf ? word.name : null);
				}
				foreach (GameObject button in new[] { g.m_TapToSpin, g.m_SpinAgain, g.m_Continue, g.m_ContinueLong, g.m_TapToContinue })
				{
					shown.Add(button.activeSelf ? button.name : null);
				}
				shown.RemoveAll(n => n == null);
				sb.AppendLine("simulation: " + g.m_GameTimer.GetTimeAsString() + " " + string.Join(", ", shown));
			}
			cTournamentManager t = cMasterManager.GetInstance().m_TournamentManager;
			if (t.ArePenaltiesActive() || t.HavePenaltiesCompleted())
			{
				// each side's penalty rounds (1 scored, 0 missed, . not taken): three, then sudden death's latest
				var shots = new StringBuilder();
				foreach (bool player in new[] { true, false })
				{
					shots.Append(player ? "player" : ", opponent");
					for (int r = 0; r < 4; r++)
					{
						int score = t.GetPenaltyScoreForRound(player, r);
						shots.Append(score < 0 ? " ." : " " + score);
					}
				}
				sb.AppendLine("penalties: " + shots + (t.IsSuddenDeathMode() ? " (sudden death)" : ""));
			}
			cCharacterController c = cMasterManager.GetInstance().m_CharacterManager.m_CharacterController;
			if (GameState == cGameManager.eState.RUNNING && c != null)
			{
				Material bar = c.transform.parent.GetComponentInChildren<cStaminaBar>(true).GetComponent<Renderer>().material;
				sb.Append("run: lane " + c.m_TargetLane + ", stamina " + Math.Round(bar.GetFloat("_Level") * 100f) + "%, blockers to pass "
					+ cMasterManager.GetInstance().m_ObstaclesManager.GetBlockersToPass());
				foreach (cObstacle o in UnityEngine.Object.FindObjectsOfType<cObstacle>())
				{
					sb.Append(o.IsKicker() ? "" : "; " + o.m_Type + " " + o.m_TargetLane + " " + (o.transform.position.z - c.transform.position.z).ToString("+0.0;-0.0", CultureInfo.InvariantCulture)
						+ " m" + (o.m_bTackleReady && !o.m_bBlockerPassed && o.m_Type == cObstacle.eType.BLOCKER ? " tackling" : ""));
				}
				sb.AppendLine();
			}
			foreach (cShootingArrow a in UnityEngine.Object.FindObjectsOfType<cShootingArrow>())
			{
				Vector3 from = a.m_StartPoint.position, dir = a.m_EndPoint.position - from;
				float x = from.x + dir.x / dir.z * (31f - from.z);
				sb.AppendLine("arrow: " + Math.Abs(x).ToString("0.0", CultureInfo.InvariantCulture) + " m " + (x < 0f ? "left" : "right") + " of the goal's centre, power "
					+ Mathf.Clamp01(a.m_ArrowRenderer.material.GetFloat("_Gradient")).ToString("0.00", CultureInfo.InvariantCulture));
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
				StorePages(sb);
			}
			if (master != null && master.m_TournamentManager != null)
			{
				cTournamentManager t = master.m_TournamentManager;
				sb.AppendLine("round: " + t.GetCurrentRound() + " (saved: " + master.m_PlayerSave.GetSaveData().GetCurrentRound() + ")");
				sb.AppendLine("score: " + t.GetTournamentPlayerScore() + " - " + t.GetTournamentEnemyScore()
					+ (t.ArePenaltiesActive() ? " (penalties)" : ""));
				Match(sb);
			}
			if (master != null && master.m_PlayerSave != null && master.m_Achievements != null)
			{
				cSaveDataComponent_Player.cSaveDataPlayer save = master.m_PlayerSave.GetSaveData();
				int trophies = 0, achievements = 0;
				foreach (cTournamentManager.eCup cup in Enum.GetValues(typeof(cTournamentManager.eCup)))
				{
					trophies += save.GetNumTrophiesWon(cup);
				}
				foreach (float progress in master.m_Achievements.GetSaveData().m_AchievementProgressData)
				{
					achievements += progress >= 100f ? 1 : 0;
				}
				sb.AppendLine("saved: matches " + save.GetNumberOfCompletedRuns() + ", goals " + save.GetStatAsInt(cSaveDataComponent_Player.eStats.GOALS, cSaveDataComponent_Player.eStatType.SAVE_STAT)
					+ ", trophies " + trophies + ", achievements " + achievements
					+ ", sound " + (save.GetPlayerSetting(cSaveDataComponent_Player.ePlayerSettings.PLAYER_HAS_DISBLED_MUSIC) ? "off" : "on"));
			}
			if (master != null && master.m_TweakablesManager != null)
			{
				sb.AppendLine("tweakables: enemy goal " + master.m_TweakablesManager.m_EnemyGoalWeighting + ", miss " + master.m_TweakablesManager.m_EnemyMissWeighting);
			}
			// the free gift's countdown (and what its screen says), and whether an advert may be shown (and its block time)
			if (master != null && master.m_FreeGiftManager != null && master.m_PlayerSave != null && cPeltaZaManager.GetInstance() != null)
			{
				sb.AppendLine("free gift: " + (master.m_FreeGiftManager.IsFreeGiftReady() ? "ready" : "in " + master.m_FreeGiftManager.GetTimeTillNextFreeGift(false) + " s")
					+ "; adverts: " + (master.ShouldShowAdverts() ? "on" : "off") + " (blocked " + AdFrameworkInterface.GetInstance().GetInterstitialBlockTime() + " s)");
			}
			foreach (cFreeGiftScreen g in UnityEngine.Object.FindObjectsOfType<cFreeGiftScreen>())
			{
				sb.AppendLine("gift: " + g.m_RewardText.text);
			}
			if (master != null && master.m_RateMeManager != null && master.m_NotificationManager != null)
			{
				ElneRex.cRateMeManager r = master.m_RateMeManager;
				ElneRex.cUserNotificationManager n = master.m_NotificationManager;
				sb.AppendLine("rate me: " + (r.HasRatingBeenGiven() ? "rated" : r.HasRatingBeenDenied() ? "later" : "not asked")
					+ "; notifications: " + (n.ArePermissionsGranted() ? "allowed" : n.ArePermissionsDenied() ? "later" : "not asked"));
			}
			// what the open popups show: the news message, the credits' version, the sound button
			foreach (cFFMessageScreen m in UnityEngine.Object.FindObjectsOfType<cFFMessageScreen>())
			{
				sb.AppendLine("news: " + m.m_Title.text + " | " + m.m_Body.text + (m.m_TwoButtonLayout.activeSelf ? " | with link" : ""));
			}
			foreach (ElneRex.UI.cGetVersionForCredits v in UnityEngine.Object.FindObjectsOfType<ElneRex.UI.cGetVersionForCredits>())
			{
				sb.AppendLine("credits: version " + v.m_CreditsText.text);
			}
			foreach (cSoundEnabledText s in UnityEngine.Object.FindObjectsOfType<cSoundEnabledText>())
			{
				sb.AppendLine("sound button: " + s.m_ButtonText.text + " (audio manager: sounds " + (cAudioManager.GetInstance().IsAudioEnabled() ? "on" : "off")
					+ ", music " + (cAudioManager.GetInstance().IsMusicEnabled() ? "on" : "off") + ")");
			}
			if (ElneRex.RalsaTro.GetInstance() != null && ElneRex.RalsaTro.GetInstance().IsShowingNativeMessage())
			{
				sb.AppendLine("native alert: " + ElneRex.RalsaTro.GetInstance().GetLastShownNativeMessage());
			}
			Social(sb);
			return sb.ToString();
		}

		// Facebook and Google Play: who is signed in, friends and invitable friends known; each leaderboard on screen
		static void Social(StringBuilder sb)
		{
			var social = ElneRex.ZendeNor.cSocialPlayerManager.GetInstance();
			var fb = ElneRex.ZendeNor.cFacebookManager.GetInstance();
			if (social == null || fb == null)
			{
				return;
			}
			ElneRex.ZendeNor.cSocialPlayer me = social.GetMe();
			sb.AppendLine("facebook: " + (Facebook.Unity.FB.IsLoggedIn ? "logged in as " + me.GetFullName(ElneRex.ZendeNor.eSocialType.SOCIAL_FACEBOOK)
				+ ", friends " + (social.GetNumberOfSocialPlayersForSocialService(ElneRex.ZendeNor.eSocialType.SOCIAL_FACEBOOK) - 1) + ", invitable " + fb.GetNumberOfInvitableFriends()
				: fb.IsLoggingIn() ? "logging in" : "logged out")
				+ "; google play: " + (ElneRex.ZendeNor.cNativeSocial.Agent.IsLoggedIn() ? "signed in as " + me.GetFullName(ElneRex.ZendeNor.eSocialType.SOCIAL_NATIVE) : "signed out"));
			foreach (ElneRex.ZendeNor.cFBLoginStatusDisplay d in UnityEngine.Object.FindObjectsOfType<ElneRex.ZendeNor.cFBLoginStatusDisplay>())
			{
				sb.AppendLine("facebook button: " + d.m_TMProLoginTextComponent.text);
			}
			foreach (ElneRex.UI.cNativeServiceSigninButtonTextToggle t in UnityEngine.Object.FindObjectsOfType<ElneRex.UI.cNativeServiceSigninButtonTextToggle>())
			{
				sb.AppendLine("google play button: " + t.m_Text.text);
			}
			foreach (ElneRex.ZendeNor.cLeaderboardDisplay board in UnityEngine.Object.FindObjectsOfType<ElneRex.ZendeNor.cLeaderboardDisplay>())
			{
				var rows = new List<string>();
				foreach (ElneRex.ZendeNor.cAvatarDisplay a in board.GetComponentsInChildren<ElneRex.ZendeNor.cAvatarDisplay>())
				{
					rows.Add(a.m_Rank.text + ". " + a.m_PlayerName.text + " " + a.m_Score.text);
				}
				sb.AppendLine("leaderboard (" + board.m_DisplayType + "): " + string.Join(", ", rows));
			}
		}
	}
}
