// Stand-in for the Unity engine (UnityEngine): touches, keys, mouse, the on-screen keyboard and the immediate GUI,
// all handed in by the host for the next frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Ended, Canceled }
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
		static Touch[] current = new Touch[0];
		static KeyCode[] down = new KeyCode[0];
		static Vector3 mouse;
		static bool mouseDown, mouseUp;

		public static Touch[] touches { get { return current.ToArray(); } }
		public static int touchCount { get { return current.Length; } }
		public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
		public static Vector3 mousePosition { get { return mouse; } }
		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && mouseUp; }

		/// <summary>Host: the touches of one coming frame (one array a frame, in order).</summary>
		public static void QueueTouches(params Touch[] frame) { touchFrames.Enqueue(frame); }
		/// <summary>Host: keys pressed down in the next frame.</summary>
		public static void QueueKeys(params KeyCode[] keys) { keyFrames.Enqueue(keys); }
		public static bool HasQueuedInput { get { return touchFrames.Count > 0 || keyFrames.Count > 0; } }

		internal static void BeginFrame()
		{
			Touch[] before = current;
			if (touchFrames.Count > 0) current = touchFrames.Dequeue();
			else current = new Touch[0];
			// As Unity reports them: how far each finger moved since the last frame, and over how long.
			for (int i = 0; i < current.Length; i++)
				foreach (Touch b in before)
					if (b.fingerId == current[i].fingerId && current[i].phase != TouchPhase.Began)
						current[i] = new Touch { fingerId = current[i].fingerId, position = current[i].position, phase = current[i].phase, tapCount = current[i].tapCount, deltaPosition = current[i].position - b.position, deltaTime = Time.deltaTime };
			down = keyFrames.Count > 0 ? keyFrames.Dequeue() : new KeyCode[0];
			mouseDown = current.Any(t => t.fingerId == 0 && t.phase == TouchPhase.Began);
			mouseUp = current.Any(t => t.fingerId == 0 && t.phase == TouchPhase.Ended);
			if (current.Length > 0) mouse = current[0].position;
		}
		internal static void EndFrame() { }
		internal static void Clear()
		{
			touchFrames.Clear(); keyFrames.Clear(); current = new Touch[0]; down = new KeyCode[0];
			mouseDown = mouseUp = false;
			TouchScreenKeyboard.current = null;
		}
	}

	public enum TouchScreenKeyboardType { Default }

	public class TouchScreenKeyboard
	{
		internal static TouchScreenKeyboard current;
		public static bool hideInput;
		public string text;
		bool isActive;

		public bool active { get { return isActive; } set { isActive = value; if (!value && current == this) current = null; } }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert)
		{
			TouchScreenKeyboard k = new TouchScreenKeyboard { text = text ?? "", isActive = true };
			current = k;
			return k;
		}

		/// <summary>Host: types into the open keyboard (replaces its text); false when none is open.</summary>
		public static bool HostType(string typed)
		{
			if (current == null || !current.isActive) return false;
			current.text = typed;
			return true;
		}
	}


	public static class GUI
	{
		/// <summary>One thing drawn by OnGUI in the last frame: its kind, rect and text.</summary>
		public struct Drawn { public string kind; public Rect rect; public string text; }
		static Vector2? click;
		static List<Drawn> building = new List<Drawn>();
		static List<Drawn> last = new List<Drawn>();

		public static bool Button(Rect position, string text)
		{
			building.Add(new Drawn { kind = "button", rect = position, text = text });
			if (click == null) return false;
			bool hit = position.Contains(click.Value);
			if (hit) click = null;
			return hit;
		}
		public static void Label(Rect position, string text) { building.Add(new Drawn { kind = "label", rect = position, text = text }); }
		public static string TextArea(Rect position, string text) { building.Add(new Drawn { kind = "textarea", rect = position, text = text }); return text; }

		/// <summary>What OnGUI drew in the last frame.</summary>
		public static IList<Drawn> LastDrawn { get { return last.AsReadOnly(); } }

		internal static void BeginFrame()
		{
			building = new List<Drawn>();
			click = null;
			// A finger lifted is a mouse click for the GUI (Unity simulates the mouse with touches), at its GUI point.
			if (Input.GetMouseButtonUp(0)) click = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
		}
		internal static void EndFrame() { last = building; click = null; }
		internal static void Clear() { click = null; building = new List<Drawn>(); last = new List<Drawn>(); }
	}
}
