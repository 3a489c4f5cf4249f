// Not part of Unity: the start's (host/'s) handle on the engine stand-in — scenes by name, the frame loop (30 frames a
// second), the object registry, coroutines, Invoke timers, delayed Destroy, and Reset for a second game in one process.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineLoop
	{
		const double FrameTime = 1.0 / 30.0;
		const double Eps = 1e-6;

		sealed class Invocation
		{
			public MonoBehaviour Owner;
			public string Name;
			public double Due, Repeat;
		}

		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<Invocation> s_Invokes = new List<Invocation>();
		static readonly List<KeyValuePair<Object, double>> s_Destroys = new List<KeyValuePair<Object, double>>();
		static readonly Dictionary<string, Action> s_Scenes = new Dictionary<string, Action>();
		static readonly List<AsyncOperation> s_PendingOps = new List<AsyncOperation>();
		static readonly List<KeyValuePair<double, Action>> s_Answers = new List<KeyValuePair<double, Action>>();
		static string s_PendingScene;
		static bool s_InFrame, s_QuitSent;
		static double s_Time, s_UnscaledTime;

		// other stand-ins forget their static state here
		internal static event Action Resetting;

		public static bool QuitRequested { get; internal set; }
		public static string ActiveScene { get; private set; }
		public static IEnumerable<GameObject> AllObjects { get { return s_Objects.ToArray(); } }

		public static void RegisterScene(string name, Action build) { s_Scenes[name] = build; }

		// during a frame the load happens at its end; otherwise at once
		public static void LoadScene(string name)
		{
			if (s_InFrame)
			{
				s_PendingScene = name;
			}
			else
			{
				DoLoad(name);
			}
		}

		internal static AsyncOperation LoadSceneAsync(string name)
		{
			var op = new AsyncOperation();
			s_PendingOps.Add(op);
			LoadScene(name);
			return op;
		}

		static void DoLoad(string name)
		{
			if (!s_Scenes.TryGetValue(name, out Action build))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered");
				return;
			}
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (!go.m_Destroyed && go.m_Transform.m_Parent == null && !go.m_DontDestroy)
				{
					DestroyNow(go);
				}
			}
			ActiveScene = name;
			build();
			foreach (AsyncOperation op in s_PendingOps)
			{
				op.isDone = true;
			}
			s_PendingOps.Clear();
		}

		public static void Frame()
		{
			if (s_InFrame)
			{
				throw new InvalidOperationException("EngineLoop.Frame() called from inside a frame");
			}
			s_InFrame = true;
			try
			{
				Time.frameCount++;
				Time.unscaledDeltaTime = (float)FrameTime;
				Time.deltaTime = (float)FrameTime * Time.timeScale;
				s_Time += FrameTime * Time.timeScale;
				s_UnscaledTime += FrameTime;
				Time.time = (float)s_Time;
				Time.unscaledTime = (float)s_UnscaledTime;

				ProcessDestroys();
				RunStarts();
				RunAnswers();
				CallAll("Update");
				RunCoroutines();
				RunInvokes();
				Animator.UpdateAll();
				CallAll("LateUpdate");
				ProcessDestroys();
				if (s_PendingScene != null)
				{
					string scene = s_PendingScene;
					s_PendingScene = null;
					DoLoad(scene);
				}
				if (QuitRequested)
				{
					SendApplicationQuit();
				}
			}
			finally
			{
				Input.EndFrame();
				s_InFrame = false;
			}
		}

		public static void Reset()
		{
			Resetting?.Invoke();
			foreach (GameObject go in s_Objects)
			{
				go.m_Destroyed = true;
				foreach (Component c in go.m_Components)
				{
					c.m_Destroyed = true;
				}
			}
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_Coroutines.Clear();
			s_Invokes.Clear();
			s_Destroys.Clear();
			s_Scenes.Clear();
			s_PendingOps.Clear();
			s_Answers.Clear();
			s_PendingScene = null;
			s_QuitSent = false;
			QuitRequested = false;
			ActiveScene = null;
			s_Time = s_UnscaledTime = 0;
			Time.time = Time.unscaledTime = 0f;
			Time.deltaTime = Time.unscaledDeltaTime = (float)FrameTime;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Application.targetFrameRate = -1;
			Input.ResetAll();
			PlayerPrefs.Forget();
		}

		public static void SendApplicationPause(bool paused)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
				{
					Messages.Call(mb, "OnApplicationPause", true, paused);
				}
			}
		}

		// OnApplicationQuit to every live script, then the scene is torn down (OnDisable, OnDestroy) as Unity does when the
		// player quits, then PlayerPrefs are saved (once; also done when Application.Quit is called)
		public static void SendApplicationQuit()
		{
			if (s_QuitSent)
			{
				return;
			}
			s_QuitSent = true;
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (!mb.m_Destroyed)
				{
					Messages.Call(mb, "OnApplicationQuit");
				}
			}
			foreach (GameObject go in s_Objects.ToArray())
			{
				if (go.m_Transform.m_Parent == null)
				{
					DestroyNow(go);
				}
			}
			PlayerPrefs.SaveIfLoaded();
		}

		// ---- lifecycle ----

		internal static void Wake(MonoBehaviour mb)
		{
			if (!mb.m_Awoken)
			{
				mb.m_Awoken = true;
				Messages.Call(mb, "Awake");
			}
			if (!mb.m_Destroyed && mb.enabled && !mb.m_EnableCalled && mb.m_GameObject.activeInHierarchy)
			{
				mb.m_EnableCalled = true;
				Messages.Call(mb, "OnEnable");
			}
		}

		static void Disable(MonoBehaviour mb)
		{
			if (mb.m_EnableCalled)
			{
				mb.m_EnableCalled = false;
				Messages.Call(mb, "OnDisable");
			}
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (mb.m_Awoken && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
			{
				if (mb.enabled)
				{
					Wake(mb);
				}
				else
				{
					Disable(mb);
				}
			}
		}

		// after SetActive or SetParent: Awake/OnEnable or OnDisable for every object whose activeInHierarchy changed
		internal static void RefreshActive(GameObject go)
		{
			bool now = go.activeInHierarchy;
			if (now != go.m_ActiveCached)
			{
				go.m_ActiveCached = now;
				foreach (Component c in go.m_Components.ToArray())
				{
					if (c is MonoBehaviour mb && !mb.m_Destroyed)
					{
						if (!now)
						{
							Disable(mb);
							StopCoroutines(mb, r => true);
						}
						else if (go.activeInHierarchy)
						{
							Wake(mb);
						}
					}
				}
			}
			foreach (Transform child in go.m_Transform.m_Children.ToArray())
			{
				RefreshActive(child.m_GameObject);
			}
		}

		static bool Runs(MonoBehaviour mb) { return !mb.m_Destroyed && mb.enabled && mb.m_GameObject.activeInHierarchy; }

		static void RunStarts()
		{
			bool started = true;
			while (started)
			{
				started = false;
				foreach (MonoBehaviour mb in s_Behaviours.ToArray())
				{
					if (!mb.m_Started && mb.m_Awoken && Runs(mb))
					{
						mb.m_Started = true;
						started = true;
						Messages.Call(mb, "Start");
					}
				}
			}
		}

		static void CallAll(string message)
		{
			foreach (MonoBehaviour mb in s_Behaviours.ToArray())
			{
				if (mb.m_Started && Runs(mb))
				{
					Messages.Call(mb, message);
				}
			}
		}

		// Not Unity's: an SDK stand-in's answer that arrives later, as a native callback does (e.g. a sign-in dialog's);
		// it runs before the scripts' Update of the first frame `seconds` after now
		internal static void AnswerLater(float seconds, Action answer)
		{
			s_Answers.Add(new KeyValuePair<double, Action>(s_UnscaledTime + seconds, answer));
		}

		static void RunAnswers()
		{
			foreach (KeyValuePair<double, Action> a in s_Answers.ToArray())
			{
				if (a.Key <= s_UnscaledTime + Eps && s_Answers.Remove(a))
				{
					try
					{
						a.Value();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null)
			{
				return null;
			}
			if (!mb.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { m_Owner = mb, m_Routine = routine };
			c.m_Stack.Push(routine);
			s_Coroutines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour mb, Predicate<Coroutine> match)
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Owner == (object)mb && match(c))
				{
					Finish(c);
				}
			}
		}

		static void Finish(Coroutine c)
		{
			c.m_Done = true;
			s_Coroutines.Remove(c);
		}

		static void RunCoroutines()
		{
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done || c.m_Frame == Time.frameCount)
				{
					continue;
				}
				try
				{
					if (c.m_Ready != null && !c.m_Ready())
					{
						continue;
					}
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					Finish(c);
					continue;
				}
				c.m_Ready = null;
				Step(c);
			}
		}

		// runs the coroutine to its next yield and records what it waits for
		static void Step(Coroutine c)
		{
			c.m_Frame = Time.frameCount;
			try
			{
				while (!c.m_Done)
				{
					IEnumerator top = c.m_Stack.Peek();
					if (!top.MoveNext())
					{
						c.m_Stack.Pop();
						if (c.m_Stack.Count == 0)
						{
							Finish(c);
						}
						continue;
					}
					object y = top.Current;
					if (y is WaitForSeconds w)
					{
						double until = s_Time + w.m_Seconds - Eps;
						c.m_Ready = () => s_Time >= until;
						return;
					}
					if (y is Coroutine other)
					{
						if (!other.m_Done)
						{
							c.m_Ready = () => other.m_Done;
							return;
						}
					}
					else if (y is AsyncOperation op)
					{
						if (!op.isDone)
						{
							c.m_Ready = () => op.isDone;
							return;
						}
					}
					else if (y is CustomYieldInstruction cy)
					{
						if (cy.keepWaiting)
						{
							c.m_Ready = () => !cy.keepWaiting;
							return;
						}
					}
					else if (y is IEnumerator nested)
					{
						c.m_Stack.Push(nested);
					}
					else
					{
						return;
					}
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				Finish(c);
			}
		}

		// ---- Invoke ----

		internal static void AddInvoke(MonoBehaviour mb, string name, float delay, float repeat)
		{
			if (Messages.Find(mb.GetType(), name, false, null) == null)
			{
				Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
				return;
			}
			s_Invokes.Add(new Invocation { Owner = mb, Name = name, Due = s_Time + Math.Max(delay, 0f), Repeat = repeat });
		}

		internal static void CancelInvokes(MonoBehaviour mb, string name)
		{
			s_Invokes.RemoveAll(i => i.Owner == (object)mb && (name == null || i.Name == name));
		}

		internal static bool IsInvoking(MonoBehaviour mb, string name)
		{
			return s_Invokes.Exists(i => i.Owner == (object)mb && (name == null || i.Name == name));
		}

		static void RunInvokes()
		{
			foreach (Invocation inv in s_Invokes.ToArray())
			{
				if (!s_Invokes.Contains(inv) || inv.Due > s_Time + Eps)
				{
					continue;
				}
				if (inv.Repeat > 0)
				{
					inv.Due += inv.Repeat;
				}
				else
				{
					s_Invokes.Remove(inv);
				}
				if (!inv.Owner.m_Destroyed)
				{
					Messages.Call(inv.Owner, inv.Name);
				}
			}
		}

		// ---- Destroy ----

		internal static void QueueDestroy(Object obj, float delay)
		{
			if (obj != null)
			{
				s_Destroys.Add(new KeyValuePair<Object, double>(obj, s_Time + delay));
			}
		}

		static void ProcessDestroys()
		{
			for (int i = 0; i < s_Destroys.Count;)
			{
				KeyValuePair<Object, double> d = s_Destroys[i];
				if (d.Value <= s_Time + Eps)
				{
					s_Destroys.RemoveAt(i);
					DestroyNow(d.Key);
				}
				else
				{
					i++;
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj == null)
			{
				return;
			}
			if (obj is GameObject go)
			{
				var all = new List<GameObject>();
				CollectTree(go, all);
				ForEachScript(all, Disable);
				ForEachScript(all, mb =>
				{
					if (mb.m_Awoken)
					{
						Messages.Call(mb, "OnDestroy");
					}
				});
				go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
				go.m_Transform.m_Parent = null;
				foreach (GameObject g in all)
				{
					g.m_Destroyed = true;
					g.m_ActiveCached = false;
					foreach (Component c in g.m_Components)
					{
						c.m_Destroyed = true;
					}
				}
				s_Objects.RemoveAll(g => g.m_Destroyed);
				ForgetDestroyedScripts();
			}
			else if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			}
			else if (obj is Component comp)
			{
				if (comp is MonoBehaviour mb)
				{
					Disable(mb);
					if (mb.m_Awoken)
					{
						Messages.Call(mb, "OnDestroy");
					}
				}
				comp.m_GameObject.m_Components.Remove(comp);
				comp.m_Destroyed = true;
				ForgetDestroyedScripts();
			}
			else
			{
				obj.m_Destroyed = true;
			}
		}

		static void CollectTree(GameObject go, List<GameObject> all)
		{
			all.Add(go);
			foreach (Transform t in go.m_Transform.m_Children)
			{
				CollectTree(t.m_GameObject, all);
			}
		}

		static void ForEachScript(List<GameObject> all, Action<MonoBehaviour> action)
		{
			foreach (GameObject g in all)
			{
				foreach (Component c in g.m_Components.ToArray())
				{
					if (c is MonoBehaviour mb && !mb.m_Destroyed)
					{
						action(mb);
					}
				}
			}
		}

		static void ForgetDestroyedScripts()
		{
			s_Behaviours.RemoveAll(mb => mb.m_Destroyed);
			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Owner.m_Destroyed)
				{
					Finish(c);
				}
			}
			s_Invokes.RemoveAll(i => i.Owner.m_Destroyed);
		}
	}
}
