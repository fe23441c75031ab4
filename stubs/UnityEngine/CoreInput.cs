// Stand-in for Unity's input (Input, KeyCode, Event, EventType) and immediate-mode GUI (GUI, GUIContent, GUIStyle,
// GUISkin), written from the calls in src/. InputDevice (not Unity) is the host side: example/ and the tests press
// keys, move the mouse and click GUI buttons by label; Input reads a snapshot taken at the start of each frame.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class InputDevice
	{
		internal static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		internal static readonly List<KeyValuePair<KeyCode, bool>> s_changes = new List<KeyValuePair<KeyCode, bool>>();
		internal static float s_scroll;
		internal static string s_click;

		public static void SetKey(KeyCode key, bool held)
		{
			if (held ? s_held.Add(key) : s_held.Remove(key)) s_changes.Add(new KeyValuePair<KeyCode, bool>(key, held));
		}

		public static void SetMouseButton(int button, bool held) { SetKey(KeyCode.Mouse0 + button, held); }

		public static Vector3 mousePosition { get; set; }

		public static void PointAtWorld(Vector2 world)
		{
			Vector3 p = Camera.main.WorldToScreenPoint(world);
			mousePosition = new Vector3(p.x, p.y, 0f);
		}

		public static void Scroll(float delta) { s_scroll += delta; }
		public static void ClickGuiButton(string label) { s_click = label; }
		public static List<string> guiButtonsShown { get; } = new List<string>();
	}

	public static class Input
	{
		static HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
		static float s_scroll;
		internal static readonly List<Event> s_events = new List<Event>();

		internal static void BeginFrame()
		{
			s_held = new HashSet<KeyCode>(InputDevice.s_held);
			s_down.Clear();
			s_events.Clear();
			foreach (KeyValuePair<KeyCode, bool> ch in InputDevice.s_changes) {
				if (ch.Value) s_down.Add(ch.Key);
				bool mouse = ch.Key >= KeyCode.Mouse0 && ch.Key <= KeyCode.Mouse6;
				s_events.Add(mouse
					? new Event { type = ch.Value ? EventType.MouseDown : EventType.MouseUp, button = ch.Key - KeyCode.Mouse0 }
					: new Event { type = ch.Value ? EventType.KeyDown : EventType.KeyUp, keyCode = ch.Key });
			}
			InputDevice.s_changes.Clear();
			s_scroll = InputDevice.s_scroll;
			InputDevice.s_scroll = 0f;
		}

		internal static void Clear()
		{
			InputDevice.s_held.Clear();
			InputDevice.s_changes.Clear();
			InputDevice.s_scroll = s_scroll = 0f;
			InputDevice.s_click = null;
			InputDevice.mousePosition = Vector3.zero;
			InputDevice.guiButtonsShown.Clear();
			s_held.Clear();
			s_down.Clear();
			s_events.Clear();
			Event.current = null;
		}

		public static bool GetKey(KeyCode key) { return s_held.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return s_down.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static Vector3 mousePosition { get { return InputDevice.mousePosition; } }
		/// <summary>
		/// Only the name "Mouse ScrollWheel" returns a value in this stub; any other name returns
		/// 0. Unity instead reads the configured axes, such as "Horizontal", and throws an
		/// ArgumentException for a name that is not set up.
		/// </summary>
		public static float GetAxis(string axisName) { return axisName == "Mouse ScrollWheel" ? s_scroll : 0f; }
	}

	public enum EventType
	{
		MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5,
		Repaint = 7, Used = 12,
	}

	public sealed class Event
	{
		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public int button { get; set; }
		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
		public bool isMouse { get { return type >= EventType.MouseDown && type <= EventType.MouseDrag; } }
		public void Use() { type = EventType.Used; }

		public static Event current { get; internal set; }
	}

	public class GUI
	{
		static bool s_clickPass;
		static string s_click;

		public static Color contentColor { get; set; } = Color.white;
		public static GUISkin skin { get; } = new GUISkin();

		// True in the pass that InputDevice.ClickGuiButton asked for; labels are recorded in the repaint pass.
		public static bool Button(Rect position, string text)
		{
			// The position rectangle is ignored in this stub: a click matches by label alone,
			// wherever the mouse is. Unity hit-tests the rect against the mouse.
			Event e = Event.current;
			if (e == null) return false;
			if (e.type == EventType.Repaint) InputDevice.guiButtonsShown.Add(text);
			if (!s_clickPass || e.type != EventType.MouseUp || text != s_click) return false;
			e.Use();
			return true;
		}

		/// <summary>
		/// The body is empty, so nothing is drawn and nothing is recorded. Unity draws the text in
		/// the given rect with the given style.
		/// </summary>
		public static void Label(Rect position, GUIContent content, GUIStyle style) { }

		// OnGUI passes of a frame: one per input event, one for the click asked by the host, then a repaint.
		internal static void RunPasses()
		{
			var comps = new List<Component>();
			foreach (Component c in EngineHost.s_components)
				if (!c.m_destroyed && c.m_started && c.Info.OnGUI != null) comps.Add(c);
			string label = InputDevice.s_click;
			InputDevice.s_click = null;
			InputDevice.guiButtonsShown.Clear();
			if (comps.Count == 0) return;
			s_click = label;
			var events = new List<Event>(Input.s_events);
			Event click = s_click == null ? null : new Event { type = EventType.MouseUp };
			if (click != null) events.Add(click);
			events.Add(new Event { type = EventType.Repaint });
			foreach (Event e in events) {
				Event.current = e;
				s_clickPass = e == click;
				foreach (Component c in comps)
					if (!c.m_destroyed && c.IsOn && c.m_go.activeInHierarchy) Msg.Call(c, c.Info.OnGUI, null);
			}
			Event.current = null;
			s_clickPass = false;
			s_click = null;
		}
	}

	public class GUIContent
	{
		public string text { get; set; }
		public GUIContent(string text) { this.text = text; }
	}

	public sealed class GUIStyle
	{
		// No fonts here: a fixed 8 x 20 pixels per character.
		public Vector2 CalcSize(GUIContent content) { return new Vector2(8f * (content.text ?? "").Length, 20f); }
	}

	public sealed class GUISkin : Object
	{
		public GUIStyle label { get; } = new GUIStyle();
	}

	// Unity's key codes (numbers and names), keyboard and mouse.
	public enum KeyCode
	{
		None = 0,
		Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40,
		RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55,
		Alpha8 = 56, Alpha9 = 57,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108,
		M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120,
		Y = 121, Z = 122,
		Delete = 127,
		Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262,
		Keypad7 = 263, Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268,
		KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279,
		PageUp = 280, PageDown = 281,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291,
		F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
		Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305,
		LeftControl = 306, RightAlt = 307, LeftAlt = 308, RightCommand = 309, LeftCommand = 310,
		LeftWindows = 311, RightWindows = 312, AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318,
		Menu = 319,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
	}
}
