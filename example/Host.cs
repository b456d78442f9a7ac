// The host's part of Unity: runs the frame loop and hands in the player's input, read as typed commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Example
{
	public class Host
	{
		readonly TextWriter output;
		/// <summary>Real milliseconds between frames.</summary>
		public int FrameMs = 16;

		public Host(TextWriter output) { this.output = output; }

		/// <summary>Runs frames for this many seconds of game time.</summary>
		public void Wait(float seconds) { Engine.RunFor(seconds, FrameMs); }

		/// <summary>Runs one command; false for quit.</summary>
		public bool Command(string line)
		{
			string[] parts = line.Trim().Split(new[] { ' ' }, 2);
			string arg = parts.Length > 1 ? parts[1].Trim() : "";
			switch (parts[0])
			{
				case "": return true;
				case "quit": return false;
				case "tap": Tap(arg); break;
				case "touch":
					string[] xy = arg.Split(' ');
					Touch(new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture)), xy.Length > 2 ? int.Parse(xy[2]) : 1);
					break;
				case "drag":
					string[] d = arg.Split(' ');
					Drag(new Vector2(float.Parse(d[0], CultureInfo.InvariantCulture), float.Parse(d[1], CultureInfo.InvariantCulture)), new Vector2(float.Parse(d[2], CultureInfo.InvariantCulture), float.Parse(d[3], CultureInfo.InvariantCulture)));
					break;
				case "key":
					KeyCode k;
					if (Enum.TryParse(arg, true, out k)) { Input.QueueKeys(k); Settle(); }
					else output.WriteLine("no key " + arg);
					break;
				case "type":
					if (!TouchScreenKeyboard.HostType(arg)) output.WriteLine("no keyboard is open");
					else Settle();
					break;
				case "wait": Wait(float.Parse(arg, CultureInfo.InvariantCulture)); break;
				case "show": Show(); break;
				case "push": Push(arg); break;
				default: output.WriteLine("unknown command: " + parts[0]); break;
			}
			return true;
		}

		/// <summary>A push message (Firebase stand-in) with these KEY=VALUE pairs arrives, then the game runs half a second.</summary>
		public void Push(string pairs)
		{
			Dictionary<string, string> data = new Dictionary<string, string>();
			foreach (string kv in pairs.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = kv.IndexOf('=');
				if (eq > 0) data[kv.Substring(0, eq)] = kv.Substring(eq + 1);
				else output.WriteLine("not KEY=VALUE: " + kv);
			}
			Firebase.Messaging.FirebaseMessaging.HostSendMessage(data);
			Wait(0.5f);
		}

		/// <summary>Touches and releases the screen point of the active object with this name (or path).</summary>
		public bool Tap(string name)
		{
			GameObject g = FindTarget(name);
			if (g == null) { output.WriteLine("nothing named " + name); return false; }
			// As a player does, wait (a little) until the button is ready to take the tap.
			InteractableElement ie = g.GetComponent<InteractableElement>();
			if (ie != null) Engine.RunUntil(() => ie == null || (ie.isActiveAndEnabled && ie.IsInteractable()), 3f, FrameMs);
			if (g == null || !g.activeInHierarchy) { output.WriteLine(name + " is gone"); return false; }
			Camera cam = Camera.main;
			Transform t = g.transform;
			BoxCollider bc = g.GetComponent<BoxCollider>();
			Vector3 world = t.position + (bc != null ? Vector3.Scale(bc.center, t.lossyScale) : Vector3.zero);
			Vector3 p = cam != null ? cam.WorldToScreenPoint(world) : new Vector3(Screen.width / 2f, Screen.height / 2f);
			Touch(new Vector2(p.x, p.y));
			return true;
		}

		/// <summary>Touches and releases a screen point, <c>times</c> times in quick succession (one frame each).</summary>
		public void Touch(Vector2 p, int times = 1)
		{
			for (int i = 0; i < times; i++)
			{
				Input.QueueTouches(new Touch { fingerId = 0, position = p, phase = TouchPhase.Began });
				Input.QueueTouches(new Touch { fingerId = 0, position = p, phase = TouchPhase.Ended });
			}
			Settle();
		}

		/// <summary>Puts a finger down at a screen point, moves it by <c>by</c> over ten frames and lifts it.</summary>
		public void Drag(Vector2 from, Vector2 by)
		{
			Input.QueueTouches(new Touch { fingerId = 0, position = from, phase = TouchPhase.Began });
			for (int i = 1; i <= 10; i++) Input.QueueTouches(new Touch { fingerId = 0, position = from + by * (i / 10f), phase = TouchPhase.Moved });
			Input.QueueTouches(new Touch { fingerId = 0, position = from + by, phase = TouchPhase.Ended });
			Settle();
		}

		void Settle()
		{
			while (Input.HasQueuedInput) { Engine.Step(); System.Threading.Thread.Sleep(FrameMs); }
			Wait(0.5f);
		}

		static GameObject FindTarget(string name)
		{
			IList<GameObject> all = Engine.AllObjects();
			// NAME@TEXT: the button NAME nearest to a text TEXT (itself, its parent or the one above), e.g. Accept@BOB
			int at = name.IndexOf('@');
			if (at > 0)
			{
				string button = name.Substring(0, at), text = name.Substring(at + 1);
				List<GameObject> buttons = all.Where(o => o.activeInHierarchy && o.name == button && o.GetComponent<InteractableElement>() != null).ToList();
				for (int up = 0; up < 3; up++)
					foreach (GameObject o in buttons)
					{
						Transform r = o.transform;
						for (int i = 0; i < up && r != null; i++) r = r.parent;
						if (r != null && r.GetComponentsInChildren<TextMesh>().Any(tm => string.Equals(tm.text, text, StringComparison.OrdinalIgnoreCase))) return o;
					}
				return null;
			}
			GameObject g = GameObject.Find(name);
			if (g != null && g.GetComponent<InteractableElement>() != null) return g;
			return all.FirstOrDefault(o => o.activeInHierarchy && o.name == name && o.GetComponent<InteractableElement>() != null) ?? g;
		}

		/// <summary>The scene, the active texts, open popups (objects made from prefabs) and the files written.</summary>
		public void Show()
		{
			output.WriteLine("scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
			foreach (GameObject g in Engine.AllObjects().Where(o => o.activeInHierarchy))
			{
				TextMesh tm = g.GetComponent<TextMesh>();
				if (tm != null && !string.IsNullOrEmpty(tm.text)) output.WriteLine("  text " + g.name + ": " + tm.text.Replace("\n", " / "));
			}
			foreach (GameObject g in Engine.AllObjects().Where(o => o.activeInHierarchy && (o.name.EndsWith("(Clone)") || o.name.Contains("Popup"))
				&& (o.transform.parent == null || !o.transform.parent.name.EndsWith("(Clone)"))))
				output.WriteLine("  popup " + g.name);
			foreach (GUI.Drawn d in GUI.LastDrawn)
				output.WriteLine("  gui " + d.kind + ": " + d.text + " (touch " + (int)(d.rect.x + d.rect.width / 2) + " " + (int)(Screen.height - (d.rect.y + d.rect.height / 2)) + ")");
			string data = Application.persistentDataPath;
			foreach (string f in Directory.GetFiles(data, "*", SearchOption.AllDirectories).OrderBy(f => f))
				if (Path.GetFileName(f) != "playerprefs.json") output.WriteLine("  file " + Path.GetRelativePath(data, f));
		}

		/// <summary>Reads commands, one a line, until the input ends or `quit`.</summary>
		public void Run(TextReader input)
		{
			string line;
			while ((line = input.ReadLine()) != null)
			{
				output.WriteLine("> " + line);
				if (!Command(line)) break;
			}
		}
	}

	public static class Program
	{
		public static int Main(string[] args)
		{
			Scenes.Start();
			Host host = new Host(Console.Out);
			host.Wait(0.5f);
			host.Run(Console.In);
			return 0;
		}
	}
}
