// Stand-in for the engine's Input: keyboard and mouse state that a host or test sets; down/up edges last until the frame ends.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None, Backspace, Tab, Return, Escape, Space, Delete, Insert, Home, End, PageUp, PageDown,
		UpArrow, DownArrow, RightArrow, LeftArrow,
		Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Keypad0, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		Minus, Equals, LeftBracket, RightBracket, Semicolon, Quote, BackQuote, Comma, Period, Slash, Backslash,
		LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt, LeftCommand, RightCommand, CapsLock,
		Mouse0, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public static class Input
	{
		static readonly HashSet<KeyCode> m_held = new HashSet<KeyCode>(), m_down = new HashSet<KeyCode>(), m_up = new HashSet<KeyCode>();
		static readonly Dictionary<string, float> m_axes = new Dictionary<string, float>();
		static Vector3 m_mousePosition;

		public static Vector3 mousePosition { get { return m_mousePosition; } }

		public static bool GetKey(KeyCode key) { return m_held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return m_down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return m_up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		/// <summary>The value last set for the axis ("Mouse ScrollWheel", ...), 0 when never set.</summary>
		public static float GetAxis(string axisName)
		{
			float v;
			return m_axes.TryGetValue(axisName, out v) ? v : 0f;
		}

		// Host/test side.
		public static void SetKey(KeyCode key, bool pressed)
		{
			if (pressed ? !m_held.Add(key) : !m_held.Remove(key)) return;
			(pressed ? m_down : m_up).Add(key);
		}

		public static void SetMouseButton(int button, bool pressed) { SetKey(KeyCode.Mouse0 + button, pressed); }
		public static void SetMousePosition(Vector3 position) { m_mousePosition = position; }
		public static void SetAxis(string axisName, float value) { m_axes[axisName] = value; }

		/// <summary>Called by the player loop at the end of each frame: the down/up edges are over.</summary>
		internal static void OnFrameEnd()
		{
			m_down.Clear();
			m_up.Clear();
		}
	}
}
