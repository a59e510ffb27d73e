// Stand-in for the Unity engine: keyboard and mouse state, fed by the start's typed lines.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		RightShift = 303, LeftShift, RightControl, LeftControl
	}

	public enum EventType { MouseDown, MouseUp, MouseMove, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint, Layout }

	public class Event
	{
		public EventType type = EventType.Repaint;
		public Vector2 mousePosition;
		public KeyCode keyCode;
		public static Event current { get; internal set; } = new Event();
	}

	public static class Input
	{
		internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
		static HashSet<KeyCode> previousKeys = new HashSet<KeyCode>();
		internal static bool[] buttons = new bool[3];
		static bool[] previousButtons = new bool[3];
		internal static Vector3 pointer = new Vector3(Screen.width / 2, Screen.height / 2, 0);
		internal static float scroll;

		/// <summary>Keeps last frame's state so Down and Up can be told from held.</summary>
		internal static void BeginFrame()
		{
			previousKeys = new HashSet<KeyCode>(keys);
			Array.Copy(buttons, previousButtons, buttons.Length);
		}

		/// <summary>Key names as the engine takes them: "1" is Alpha1, "c" is C.</summary>
		internal static KeyCode FromName(string name)
		{
			if (name.Length == 1 && char.IsDigit(name[0])) return KeyCode.Alpha0 + (name[0] - '0');
			return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
		}

		public static Vector3 mousePosition { get { return pointer; } }
		public static bool GetKey(KeyCode key) { return keys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !previousKeys.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !keys.Contains(key) && previousKeys.Contains(key); }
		public static bool GetKeyDown(string name) { return GetKeyDown(FromName(name)); }
		public static bool GetKeyUp(string name) { return GetKeyUp(FromName(name)); }
		public static bool GetMouseButton(int button) { return buttons[button]; }
		public static bool GetMouseButtonDown(int button) { return buttons[button] && !previousButtons[button]; }
		public static bool GetMouseButtonUp(int button) { return !buttons[button] && previousButtons[button]; }
		/// <summary>
		/// Only the scroll wheel axis reads input, and any other name gives 0; Unity reads the
		/// configured axes and throws for an axis that is not set up.
		/// </summary>
		public static float GetAxis(string axis) { return axis == "Mouse ScrollWheel" ? scroll : 0f; }

		public static bool anyKeyDown
		{
			get
			{
				if (KeyDownThisFrame() != KeyCode.None) return true;
				for (int b = 0; b < buttons.Length; b++) if (GetMouseButtonDown(b)) return true;
				return false;
			}
		}

		/// <summary>The key pressed in this frame, for the GUI event.</summary>
		internal static KeyCode KeyDownThisFrame()
		{
			foreach (KeyCode k in keys) if (!previousKeys.Contains(k)) return k;
			return KeyCode.None;
		}
	}
}
