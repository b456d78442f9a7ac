// Stand-in for the Unity engine (UnityEngine): the player loop, coroutines, time and scene loading.
// `Engine` is the host's side of the stand-in: it runs frames, builds scenes through `SceneBuilder`
// and takes the input that the host hands in.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}
	public class AsyncOperation : YieldInstruction
	{
		internal bool done;
		public bool isDone { get { return done; } }
		/// <summary>
		/// Progress is only 0 or 1 in this stub, unlike Unity, which reports the values in between
		/// while loading.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal Func<bool> waitingFor;   // null: resume in the next frame's coroutine pass
		internal int endOfFrame;          // 1: resume at the end of the frame, 2: before the next Update
		internal int lastFrame = -1;
		internal readonly List<Coroutine> waiters = new List<Coroutine>();	// `yield return` this one: they go on in the frame it ends, as in Unity

		internal void Stop()
		{
			done = true;
			if (owner != null) owner.coroutines.Remove(this);
			Engine.coroutines.Remove(this);
		}
	}

	public static class Time
	{
		internal static float t, dt;
		public static float timeScale = 1f;
		public static float time { get { return t; } }
		public static float deltaTime { get { return dt; } }
		/// <summary>
		/// This runs at the real clock times Engine.Speed, unlike Unity, where it is unscaled real
		/// time since startup.
		/// </summary>
		public static float realtimeSinceStartup { get { return Engine.RealNow(); } }
	}

	public static class Engine
	{
		static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly ConcurrentQueue<Action> posted = new ConcurrentQueue<Action>();
		static readonly List<Object> toDestroy = new List<Object>();
		static readonly List<KeyValuePair<float, Object>> delayedDestroy = new List<KeyValuePair<float, Object>>();
		static readonly List<Component> pendingAwake = new List<Component>();
		static int deferDepth;
		static Stopwatch clock = Stopwatch.StartNew();
		static double lastReal;
		static int pendingScene = -1;
		internal static int activeScene = -1;

		/// <summary>Builds scene <c>index</c> (the host's part: scenes are made in code).</summary>
		public static Action<int> SceneBuilder;
		/// <summary>Exceptions that scripts threw inside the loop (the loop goes on, as in Unity).</summary>
		public static readonly List<Exception> Errors = new List<Exception>();
		public static int Frame { get; private set; }
		/// <summary>Game time runs with the real clock times this factor (setting GAME_SPEED).</summary>
		public static float Speed = ParseSpeed();
		public static float MaxDeltaTime = 0.3333f;

		static float ParseSpeed()
		{
			float s;
			string v = Environment.GetEnvironmentVariable("GAME_SPEED");
			return v != null && float.TryParse(v, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out s) && s > 0 ? s : 1f;
		}
		internal static float RealNow() { return (float)(clock.Elapsed.TotalSeconds * Speed); }

		/// <summary>Queues an action for the start of the next frame, from any thread (services' callbacks).</summary>
		public static void Post(Action a) { posted.Enqueue(a); }

		/// <summary>Forgets every object and all state: a fresh start (tests).</summary>
		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray()) { g.destroyed = true; foreach (Component c in g.components) c.destroyed = true; }
			objects.Clear(); coroutines.Clear(); toDestroy.Clear(); delayedDestroy.Clear(); pendingAwake.Clear(); invokes.Clear();
			Action dummy; while (posted.TryDequeue(out dummy)) { }
			SceneManager.ClearHandlers();
			Errors.Clear();
			Input.Clear();
			GUI.Clear();
			Speed = ParseSpeed();
			pendingScene = -1; activeScene = -1; deferDepth = 0;
			Frame = 0; Time.t = 0; Time.dt = 0; Time.timeScale = 1f;
			clock = Stopwatch.StartNew(); lastReal = 0;
		}

		internal static void Register(GameObject g) { objects.Add(g); }
		internal static IEnumerable<GameObject> LiveObjects() { return objects.Where(g => !g.destroyed && !g.IsAsset).ToList(); }
		/// <summary>All objects of the running scenes, for the host's look-ups and `show`.</summary>
		public static IList<GameObject> AllObjects() { return LiveObjects().ToList(); }

		/// <summary>Makes a prefab: an object that is an asset, outside the scene, copied by Instantiate.</summary>
		public static GameObject NewPrefab(string name)
		{
			GameObject g = new GameObject(name);
			g.isAsset = true;
			objects.Remove(g);
			return g;
		}

		// ---------------- lifecycle ----------------
		static readonly Dictionary<string, MethodInfo> methodCache = new Dictionary<string, MethodInfo>();
		internal static MethodInfo FindMethod(Type t, string name, int args)
		{
			string key = t.FullName + ":" + name + ":" + args;
			MethodInfo m;
			if (methodCache.TryGetValue(key, out m)) return m;
			for (Type ty = t; ty != null && ty != typeof(Component); ty = ty.BaseType)
			{
				m = ty.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(mi => mi.Name == name && (mi.GetParameters().Length == args || (args == 1 && mi.GetParameters().Length == 0)) && !mi.IsGenericMethod);
				if (m != null) break;
			}
			if (m == null && args == 1) m = FindMethod(t, name, 0);
			methodCache[key] = m;
			return m;
		}

		/// <summary>Calls a message method (Awake, Update...) if the script has it; Unity runs an IEnumerator one as a coroutine.</summary>
		internal static bool Call(Component c, string name, object arg = null, bool hasArg = false)
		{
			MethodInfo m = FindMethod(c.GetType(), name, hasArg ? 1 : 0);
			if (m == null) return false;
			try
			{
				object[] args = m.GetParameters().Length == 0 ? new object[0] : new[] { arg };
				object r = m.Invoke(c, args);
				IEnumerator e = r as IEnumerator;
				if (e != null && c is MonoBehaviour) StartCoroutine((MonoBehaviour)c, e);
			}
			catch (TargetInvocationException ex) { Report(ex.InnerException ?? ex); }
			catch (Exception ex) { Report(ex); }
			return true;
		}
		internal static void Report(Exception ex)
		{
			Errors.Add(ex);
			Debug.LogException(ex);
		}

		internal static void ComponentAdded(Component c)
		{
			if (c.go.IsAsset) return;
			if (deferDepth > 0) { pendingAwake.Add(c); return; }
			if (c.go.activeInHierarchy) AwakeAndEnable(c);
		}
		static void AwakeAndEnable(Component c)
		{
			if (c.destroyed) return;
			if (!c.awoken)
			{
				c.awoken = true;
				c.OnAwakeInternal();
				Call(c, "Awake");
			}
			if (c.IsEnabledSelf && !c.enableCalled && !c.destroyed && c.go.activeInHierarchy) CallEnable(c);
		}
		internal static void CallEnable(Component c)
		{
			c.enableCalled = true;
			Call(c, "OnEnable");
		}
		internal static void CallDisable(Component c)
		{
			if (!c.enableCalled) return;
			c.enableCalled = false;
			Call(c, "OnDisable");
		}
		/// <summary>Runs a builder with Awake/OnEnable held back until it has set every field, as a loaded scene is.</summary>
		public static void Build(Action build)
		{
			deferDepth++;
			try { build(); }
			finally { deferDepth--; }
			if (deferDepth == 0) FlushAwake();
		}
		static void FlushAwake()
		{
			while (pendingAwake.Count > 0)
			{
				Component[] list = pendingAwake.ToArray();
				pendingAwake.Clear();
				foreach (Component c in list) if (!c.destroyed && !c.go.IsAsset && c.go.activeInHierarchy) AwakeAndEnable(c);
			}
		}
		internal static void Activated(GameObject g)
		{
			if (deferDepth > 0) { foreach (Component c in g.GetComponentsInChildren<Component>()) pendingAwake.Add(c); return; }
			foreach (Component c in g.GetComponentsInChildren<Component>()) AwakeAndEnable(c);
		}
		internal static void Deactivated(GameObject g)
		{
			foreach (Component c in g.GetComponentsInChildren<Component>(true))
			{
				if (c.go != g && !c.go.activeSelf) continue;
				foreach (Coroutine co in c.coroutines.ToArray()) co.Stop();
				CallDisable(c);
			}
		}

		// ---------------- destroy ----------------
		internal static void ScheduleDestroy(Object o, float t)
		{
			if (Object.IsNull(o)) return;
			if (t > 0) delayedDestroy.Add(new KeyValuePair<float, Object>(Time.time + t, o));
			else if (!toDestroy.Contains(o)) toDestroy.Add(o);
		}
		internal static void DestroyNow(Object o)
		{
			if (Object.IsNull(o)) return;
			GameObject g = o as GameObject;
			if (g != null)
			{
				foreach (Transform ch in g.transform.children.ToArray()) DestroyNow(ch.gameObject);
				foreach (Component c in g.components.ToArray()) DestroyComponent(c);
				g.destroyed = true;
				if (g.transform.parentTr != null) g.transform.parentTr.children.Remove(g.transform);
				objects.Remove(g);
				return;
			}
			Component comp = o as Component;
			if (comp != null) { DestroyComponent(comp); comp.go.components.Remove(comp); return; }
			o.destroyed = true;
		}
		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			foreach (Coroutine co in c.coroutines.ToArray()) co.Stop();
			CancelInvoke(c as MonoBehaviour);
			if (c.go.activeInHierarchy) CallDisable(c);
			if (c.awoken) Call(c, "OnDestroy");
			c.destroyed = true;
		}

		// ---------------- clone ----------------
		internal static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion rot, bool worldStays)
		{
			if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (srcGo == null) return CloneAsset(original);
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = null;
			Build(() =>
			{
				copy = CopyTree(srcGo, map);
				copy.name = srcGo.name + "(Clone)";
				if (parent != null) copy.transform.SetParent(parent, worldStays);
				if (pos.HasValue) { copy.transform.position = pos.Value; copy.transform.rotation = rot; }
				foreach (KeyValuePair<Object, Object> kv in map.ToList())
					if (kv.Key is Component) Serializer.CopyFields(kv.Key, kv.Value, map);
			});
			return original is GameObject ? (Object)copy : map[original];
		}
		static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map)
		{
			GameObject g = new GameObject(src.name);
			map[src] = g;
			g.tag = src.tag; g.layer = src.layer; g.active = src.active;
			map[src.transform] = g.transform;
			foreach (Component c in src.components)
			{
				if (c is Transform || c.destroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = g;
				g.components.Add(n);
				map[c] = n;
				ComponentAdded(n);
			}
			foreach (Transform ch in src.transform.children)
			{
				GameObject cg = CopyTree(ch.gameObject, map);
				cg.transform.parentTr = g.transform;
				g.transform.children.Add(cg.transform);
			}
			return g;
		}
		static Object CloneAsset(Object original)
		{
			Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
			Serializer.CopyFields(original, copy, new Dictionary<Object, Object>());
			copy.name = original.name + "(Clone)";
			return copy;
		}

		// ---------------- coroutines ----------------
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (owner.go == null || !owner.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = owner };
			c.stack.Push(routine);
			owner.coroutines.Add(c);
			coroutines.Add(c);
			c.lastFrame = Frame;
			Advance(c);
			return c;
		}
		static void Advance(Coroutine c)
		{
			c.waitingFor = null; c.endOfFrame = 0;
			while (!c.done)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception ex) { Report(ex); c.Stop(); return; }
				if (c.done) return;
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0)
					{
						c.Stop();
						foreach (Coroutine w in c.waiters.ToArray()) if (!w.done && w.waitingFor != null && w.owner != null && !w.owner.destroyed) { w.lastFrame = Frame; Advance(w); }
						return;
					}
					continue;
				}
				object y = top.Current;
				if (y == null) return;
				if (y is IEnumerator) { c.stack.Push((IEnumerator)y); continue; }
				if (y is WaitForSeconds) { float until = Time.time + ((WaitForSeconds)y).seconds; c.waitingFor = () => Time.time >= until; return; }
				if (y is WaitForEndOfFrame) { c.endOfFrame = 1; return; }
				if (y is WaitForFixedUpdate) { c.endOfFrame = 2; return; }
				if (y is Coroutine) { Coroutine other = (Coroutine)y; c.waitingFor = () => other.done; other.waiters.Add(c); return; }
				if (y is AsyncOperation) { AsyncOperation op = (AsyncOperation)y; c.waitingFor = () => op.isDone; return; }
				if (y is WWW) { WWW w = (WWW)y; c.waitingFor = () => w.isDone; return; }
				return; // any other value waits one frame, as in Unity
			}
		}
		static void RunCoroutines(int phase)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done || c.lastFrame == Frame && phase == 0) continue;
				if (c.endOfFrame != phase) continue;
				if (c.owner == null || c.owner.destroyed) { c.Stop(); continue; }
				bool ready;
				try { ready = c.waitingFor == null || c.waitingFor(); }
				catch (Exception ex) { Report(ex); c.Stop(); continue; }
				if (!ready) continue;
				c.lastFrame = Frame;
				Advance(c);
			}
		}

		// ---------------- Invoke ----------------
		class InvokeEntry { public MonoBehaviour target; public string method; public float due; public float repeat; }
		static readonly List<InvokeEntry> invokes = new List<InvokeEntry>();
		internal static void AddInvoke(MonoBehaviour m, string method, float time, float repeat)
		{
			invokes.Add(new InvokeEntry { target = m, method = method, due = Time.time + time, repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour m)
		{
			if (m == null) return;
			invokes.RemoveAll(e => e.target == m);
		}
		static void RunInvokes()
		{
			foreach (InvokeEntry e in invokes.ToArray())
			{
				if (!invokes.Contains(e) || Time.time < e.due) continue;
				if (Object.IsNull(e.target)) { invokes.Remove(e); continue; }
				if (e.repeat > 0) e.due += e.repeat; else invokes.Remove(e);
				if (!Call(e.target, e.method)) Debug.LogError("Trying to Invoke method: " + e.target.GetType().Name + "." + e.method + " couldn't be called.");
			}
		}

		// ---------------- SendMessage ----------------
		internal static bool SendMessageTo(GameObject g, string method, object value)
		{
			bool any = false;
			foreach (Component c in g.components.ToArray())
			{
				if (c.destroyed || !(c is MonoBehaviour)) continue;
				if (Call(c, method, value, value != null)) any = true;
			}
			return any;
		}

		// ---------------- scenes ----------------
		internal static void RequestScene(int index) { pendingScene = index; }
		/// <summary>Loads scene <c>index</c> at once (the boot: Unity loads scene 0 before the first frame).</summary>
		public static void LoadSceneNow(int index)
		{
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && !g.IsAsset && g.transform.parentTr == null && !g.dontDestroyOnLoad) DestroyNow(g);
			activeScene = index;
			Build(() => { if (SceneBuilder != null) SceneBuilder(index); });
			SceneManager.RaiseLoaded(index);
		}

		// ---------------- the frame ----------------
		/// <summary>Runs one frame: time, input, posted callbacks, Start, Update, coroutines, Invoke,
		/// animation and audio, LateUpdate, OnGUI, end of frame, destroys, a requested scene load.</summary>
		public static void Step()
		{
			double real = clock.Elapsed.TotalSeconds;
			float dt = (float)Math.Min((real - lastReal) * Speed, MaxDeltaTime) * Time.timeScale;
			lastReal = real;
			Frame++;
			Time.dt = dt; Time.t += dt;
			Input.BeginFrame();

			Action a;
			int n = posted.Count;
			while (n-- > 0 && posted.TryDequeue(out a))
			{
				try { a(); } catch (Exception ex) { Report(ex); }
			}

			List<Component> live = LiveComponents();
			foreach (Component c in live)
				if (!c.started && c.awoken && !c.destroyed && c.IsEnabledSelf && c.go.activeInHierarchy && c is MonoBehaviour)
				{
					c.started = true;
					Call(c, "Start");
				}
			RunCoroutines(2);
			// FixedUpdate runs exactly once per frame with the frame's variable delta in this
			// stub, unlike Unity, which runs it at a fixed timestep and may run it zero or several
			// times in one frame.
			foreach (Component c in live) if (Runs(c) && c.started) Call(c, "FixedUpdate");
			foreach (Component c in live) if (Runs(c) && c.started) Call(c, "Update");
			RunCoroutines(0);
			RunInvokes();
			foreach (Component c in LiveComponents()) if (Runs(c)) { try { c.OnEngineTick(dt); } catch (Exception ex) { Report(ex); } }
			foreach (Component c in live) if (Runs(c) && c.started) Call(c, "LateUpdate");
			GUI.BeginFrame();
			// OnGUI is called once per frame in this stub, unlike Unity, which calls it once for
			// each GUI event, at least layout and repaint.
			foreach (Component c in LiveComponents()) if (Runs(c) && c.started) Call(c, "OnGUI");
			GUI.EndFrame();
			RunCoroutines(1);

			foreach (KeyValuePair<float, Object> d in delayedDestroy.ToArray())
				if (Time.time >= d.Key) { delayedDestroy.Remove(d); ScheduleDestroy(d.Value, 0); }
			foreach (Object o in toDestroy.ToArray()) DestroyNow(o);
			toDestroy.Clear();
			Input.EndFrame();

			if (pendingScene >= 0)
			{
				int s = pendingScene;
				pendingScene = -1;
				LoadSceneNow(s);
			}
		}
		static bool Runs(Component c) { return !c.destroyed && c.awoken && c.IsEnabledSelf && c.go.activeInHierarchy; }
		static List<Component> LiveComponents()
		{
			List<Component> list = new List<Component>();
			foreach (GameObject g in objects.ToArray())
				if (!g.destroyed && !g.IsAsset)
					foreach (Component c in g.components) if (!c.destroyed) list.Add(c);
			if (ExecutionOrder.Count > 0) list = list.OrderBy(c => { int o; return ExecutionOrder.TryGetValue(c.GetType().Name, out o) ? o : 0; }).ToList();
			return list;
		}

		/// <summary>The project's Script Execution Order (a Unity project setting, set by the host): script type name to its
		/// order, others 0; lower runs first, equal ones as they were created.</summary>
		public static readonly Dictionary<string, int> ExecutionOrder = new Dictionary<string, int>();

		/// <summary>Runs frames for <c>seconds</c> of game time, sleeping <c>frameMs</c> between them.</summary>
		public static void RunFor(float seconds, int frameMs = 5)
		{
			float end = Time.time + seconds;
			do { Step(); if (frameMs > 0) System.Threading.Thread.Sleep(frameMs); } while (Time.time < end);
		}
		/// <summary>Runs frames until <c>done</c> holds or <c>maxSeconds</c> of game time pass; true when it held.</summary>
		public static bool RunUntil(Func<bool> done, float maxSeconds, int frameMs = 5)
		{
			float end = Time.time + maxSeconds;
			while (!done())
			{
				if (Time.time >= end) return false;
				Step();
				if (frameMs > 0) System.Threading.Thread.Sleep(frameMs);
			}
			return true;
		}
	}
}
