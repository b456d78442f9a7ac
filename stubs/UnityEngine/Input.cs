// Stand-in for the Unity engine (UnityEngine): touches, keys, mouse, the on-screen keyboard and the immediate GUI,
// all handed in by the host for the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
		KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		Mouse0 = 323, Mouse1, Mouse2
	}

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
		static readonly Queue<Touch[]> touchFrames = new Queue<Touch[]>();
		static readonly Queue<KeyCode[]> keyFrames = new Queue<KeyCode[]>();
		static Touch[] held = new Touch[0];
		static Touch[] current = new Touch[0];
		static KeyCode[] down = new KeyCode[0];
		static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		static Vector3 mouse;
		static bool mouseDown, mouseUp, mouseHeld;
		public static bool multiTouchEnabled = true;

		public static Touch[] touches { get { return current.ToArray(); } }
		public static int touchCount { get { return current.Length; } }
		public static Touch GetTouch(int index) { return current[index]; }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool GetKey(KeyCode key) { return down.Contains(key) || pressed.Contains(key); }
		public static bool anyKeyDown { get { return down.Length > 0 || mouseDown; } }
		public static bool anyKey { get { return down.Length > 0 || pressed.Count > 0 || mouseHeld; } }
		public static Vector3 mousePosition { get { return mouse; } }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }
		public static bool GetMouseButton(int button) { return button == 0 && (mouseHeld || mouseDown); }
		public static Vector3 acceleration { get { return new Vector3(0, 0, -1); } }

		/// <summary>Host: the touches of one coming frame (one array a frame, in order).</summary>
		public static void QueueTouches(params Touch[] frame) { touchFrames.Enqueue(frame); }
		/// <summary>Host: touches held down (Stationary) in every frame without queued touches; empty to lift them.</summary>
		public static void HoldTouches(params Touch[] fingers) { held = fingers; }
		/// <summary>Host: keys pressed down in the next frame.</summary>
		public static void QueueKeys(params KeyCode[] keys) { keyFrames.Enqueue(keys); }
		/// <summary>Host: keys held until released.</summary>
		public static void HoldKey(KeyCode key, bool isDown) { if (isDown) pressed.Add(key); else pressed.Remove(key); }
		/// <summary>Host: a mouse click (down in one frame, up in the next) at a screen point.</summary>
		public static void QueueClick(Vector2 pos)
		{
			mouse = pos;
			QueueTouches(new Touch { fingerId = 0, position = pos, phase = TouchPhase.Began });
			QueueTouches(new Touch { fingerId = 0, position = pos, phase = TouchPhase.Ended });
		}
		public static bool HasQueuedInput { get { return touchFrames.Count > 0 || keyFrames.Count > 0; } }

		internal static void BeginFrame()
		{
			Touch[] before = current;
			if (touchFrames.Count > 0) current = touchFrames.Dequeue();
			else current = held.Select(t => { t.phase = TouchPhase.Stationary; return t; }).ToArray();
			// As Unity reports them: how far each finger moved since the last frame, and over how long.
			for (int i = 0; i < current.Length; i++)
				foreach (Touch b in before)
					if (b.fingerId == current[i].fingerId && current[i].phase != TouchPhase.Began)
						current[i] = new Touch { fingerId = current[i].fingerId, position = current[i].position, phase = current[i].phase, tapCount = current[i].tapCount, deltaPosition = current[i].position - b.position, deltaTime = Time.deltaTime };
			down = keyFrames.Count > 0 ? keyFrames.Dequeue() : new KeyCode[0];
			mouseDown = current.Any(t => t.fingerId == 0 && t.phase == TouchPhase.Began);
			mouseUp = current.Any(t => t.fingerId == 0 && t.phase == TouchPhase.Ended);
			mouseHeld = current.Any(t => t.fingerId == 0 && t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled);
			if (current.Length > 0) mouse = current[0].position;
		}
		internal static void EndFrame() { }
		internal static void Clear()
		{
			touchFrames.Clear(); keyFrames.Clear(); held = new Touch[0]; current = new Touch[0]; down = new KeyCode[0]; pressed.Clear();
			mouseDown = mouseUp = mouseHeld = false;
			TouchScreenKeyboard.current = null;
		}
	}

	public enum TouchScreenKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

	public class TouchScreenKeyboard
	{
		internal static TouchScreenKeyboard current;
		public static bool hideInput;
		public string text;
		bool isActive;
		public bool done;
		public bool wasCanceled;

		public bool active { get { return isActive; } set { isActive = value; if (!value && current == this) current = null; } }
		public static bool visible { get { return current != null; } }
		public static bool isSupported { get { return true; } }

		public static TouchScreenKeyboard Open(string text) { return Open(text, TouchScreenKeyboardType.Default, true, false, false, false); }
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert)
		{
			TouchScreenKeyboard k = new TouchScreenKeyboard { text = text ?? "", isActive = true };
			current = k;
			return k;
		}
		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			return Open(text, keyboardType, autocorrection, multiline, secure, alert);
		}

		/// <summary>Host: types into the open keyboard (replaces its text); false when none is open.</summary>
		public static bool HostType(string typed)
		{
			if (current == null || !current.isActive) return false;
			current.text = typed;
			return true;
		}
		/// <summary>Host: the open keyboard's Done key.</summary>
		public static void HostDone()
		{
			if (current == null) return;
			current.done = true;
			current.active = false;
		}
	}

	public class GUIStyle
	{
		public int fontSize;
		public GUIStyle() { }
		public GUIStyle(GUIStyle other) { if (other != null) fontSize = other.fontSize; }
	}

	public class GUISkin
	{
		public GUIStyle button = new GUIStyle(), label = new GUIStyle(), textArea = new GUIStyle(), box = new GUIStyle();
	}

	public static class GUI
	{
		/// <summary>One thing drawn by OnGUI in the last frame: its kind, rect and text.</summary>
		public struct Drawn { public string kind; public Rect rect; public string text; }
		static readonly Queue<object> clicks = new Queue<object>();
		static object click;
		static List<Drawn> building = new List<Drawn>();
		static List<Drawn> last = new List<Drawn>();
		public static GUISkin skin = new GUISkin();
		public static Color color = Color.white;
		public static bool enabled = true;

		public static bool Button(Rect position, string text)
		{
			building.Add(new Drawn { kind = "button", rect = position, text = text });
			if (click == null) return false;
			bool hit = click is string ? (string)click == text : position.Contains((Vector2)click);
			if (hit) click = null;
			return hit;
		}
		public static bool Button(Rect position, string text, GUIStyle style) { return Button(position, text); }
		public static void Label(Rect position, string text) { building.Add(new Drawn { kind = "label", rect = position, text = text }); }
		public static void Label(Rect position, string text, GUIStyle style) { Label(position, text); }
		public static void Box(Rect position, string text) { building.Add(new Drawn { kind = "box", rect = position, text = text }); }
		public static string TextArea(Rect position, string text) { building.Add(new Drawn { kind = "textarea", rect = position, text = text }); return text; }
		public static string TextField(Rect position, string text) { building.Add(new Drawn { kind = "textfield", rect = position, text = text }); return text; }

		/// <summary>Host: clicks the GUI button with this text in the next OnGUI pass.</summary>
		public static void HostClick(string buttonText) { clicks.Enqueue(buttonText); }
		/// <summary>Host: clicks at a GUI point (top-left origin) in the next OnGUI pass.</summary>
		public static void HostClick(Vector2 guiPoint) { clicks.Enqueue(guiPoint); }
		/// <summary>What OnGUI drew in the last frame.</summary>
		public static IList<Drawn> LastDrawn { get { return last.AsReadOnly(); } }

		internal static void BeginFrame()
		{
			building = new List<Drawn>();
			click = clicks.Count > 0 ? clicks.Dequeue() : null;
			// A finger lifted is a mouse click for the GUI (Unity simulates the mouse with touches), at its GUI point.
			if (click == null && Input.GetMouseButtonUp(0)) click = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		}
		internal static void EndFrame() { last = building; click = null; }
		internal static void Clear() { clicks.Clear(); click = null; building = new List<Drawn>(); last = new List<Drawn>(); }
	}
}
