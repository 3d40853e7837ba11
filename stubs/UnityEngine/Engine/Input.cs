// Stand-in for Unity's Input, Touch, KeyCode and SystemInfo: there is no device; the Player sets the pointer, keys and touches the code reads.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static readonly HashSet<int> s_Buttons = new HashSet<int>();
		static readonly HashSet<int> s_Down = new HashSet<int>();
		static readonly HashSet<int> s_Up = new HashSet<int>();
		static readonly HashSet<KeyCode> s_Keys = new HashSet<KeyCode>();

		public static Vector3 mousePosition { get; set; }
		public static Touch[] touches { get; set; } = new Touch[0];
		public static bool GetMouseButton(int button) { return s_Buttons.Contains(button); }
		public static bool GetMouseButtonDown(int button) { return s_Down.Contains(button); }
		public static bool GetKey(KeyCode key) { return s_Keys.Contains(key); }
		// The Player's key: held down from this frame on, or let go.
		public static void SetKey(KeyCode key, bool down)
		{
			if (down) s_Keys.Add(key); else s_Keys.Remove(key);
		}
		// The Player's pointer: a press holds the button from the next frame on (down for that frame), a release lets it go.
		public static void SetMouseButton(int button, bool pressed)
		{
			if (pressed) { if (s_Buttons.Add(button)) s_Down.Add(button); }
			else if (s_Buttons.Remove(button)) s_Up.Add(button);
		}
		internal static void EndFrame() { s_Down.Clear(); s_Up.Clear(); }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in Device"; } }
	}
}
