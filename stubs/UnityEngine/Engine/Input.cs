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
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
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
		public static int touchCount { get { return touches.Length; } }
		public static Touch GetTouch(int index) { return touches[index]; }
		public static bool GetMouseButton(int button) { return s_Buttons.Contains(button); }
		public static bool GetMouseButtonDown(int button) { return s_Down.Contains(button); }
		public static bool GetMouseButtonUp(int button) { return s_Up.Contains(button); }
		public static bool GetKey(KeyCode key) { return s_Keys.Contains(key); }

		// For the Player: press or release a mouse button (Down/Up last until the end of the frame).
		public static void SetMouseButton(int button, bool pressed)
		{
			if (pressed) { if (s_Buttons.Add(button)) s_Down.Add(button); }
			else if (s_Buttons.Remove(button)) s_Up.Add(button);
		}
		// For the Player: hold or release a key (Escape stands for Android's back button).
		public static void SetKey(KeyCode key, bool pressed) { if (pressed) s_Keys.Add(key); else s_Keys.Remove(key); }
		internal static void EndFrame() { s_Down.Clear(); s_Up.Clear(); }
	}

	public static class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in Device"; } }
	}
}
