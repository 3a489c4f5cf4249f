// Stand-in for UnityEngine's Input (Unity is absent): holds what the start feeds (touches, mouse, keys) for one frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum KeyCode { None = 0, Escape = 27, Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly List<Touch> s_Touches = new List<Touch>();
		static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();
		static bool s_MouseDown, s_MouseUp;

		public static bool multiTouchEnabled { get; set; }
		public static Vector3 mousePosition { get; private set; }
		public static int touchCount { get { return s_Touches.Count; } }
		public static Touch[] touches { get { return s_Touches.ToArray(); } }
		public static bool GetKeyDown(KeyCode key) { return s_Keys.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_MouseDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && s_MouseUp; }
		// "Jump" is bound to the space key, as in a default project
		public static bool GetButtonDown(string buttonName) { return buttonName == "Jump" && s_Keys.Contains(KeyCode.Space); }

		// Not Unity API: the start feeds input here; it is held for the next EngineLoop.Frame() only.
		// The first finger also moves the mouse, as the engine does on a phone (simulateMouseWithTouches).
		public static void FeedTouch(Vector2 position, TouchPhase phase)
		{
			s_Touches.Add(new Touch { fingerId = s_Touches.Count, position = position, phase = phase });
			if (s_Touches.Count == 1)
			{
				FeedMouse(position, phase == TouchPhase.Began, phase == TouchPhase.Ended || phase == TouchPhase.Canceled);
			}
		}
		public static void FeedMouse(Vector3 position, bool down, bool up)
		{
			mousePosition = position;
			s_MouseDown |= down;
			s_MouseUp |= up;
		}
		public static void FeedKey(KeyCode key) { s_Keys.Add(key); }

		internal static void EndFrame()
		{
			s_Touches.Clear();
			s_Keys.Clear();
			s_MouseDown = false;
			s_MouseUp = false;
		}
		internal static void ResetAll()
		{
			EndFrame();
			mousePosition = Vector3.zero;
			multiTouchEnabled = false;
		}
	}
}
