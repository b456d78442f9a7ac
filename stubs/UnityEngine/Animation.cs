// Stand-in for the Unity engine (UnityEngine): legacy Animation and AudioSource. No curves and no sound: play state and
// time run with the clock for the clip's length, and a clip's AnimationEvents fire by SendMessage when reached.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum WrapMode { Loop = 2, PingPong = 4, Default = 0, ClampForever = 8 }
	public enum PlayMode { StopSameLayer = 0 }

	public sealed class AnimationEvent
	{
		public string functionName = "";
		public float time;
		public string stringParameter = "";
		public int intParameter;
		public float floatParameter;
		public Object objectReferenceParameter;
	}

	public sealed class AnimationClip : Object
	{
		/// <summary>The clip's length in seconds (in Unity it comes from the curves; the host sets it).</summary>
		public float length { get; set; }
		public WrapMode wrapMode;
		readonly List<AnimationEvent> evts = new List<AnimationEvent>();
		public AnimationEvent[] events { get { return evts.ToArray(); } set { evts.Clear(); evts.AddRange(value); } }
		public void AddEvent(AnimationEvent evt) { evts.Add(evt); }
	}

	public sealed class AnimationState
	{
		internal AnimationClip clipRef;
		internal bool playing;
		public bool enabled;
		public float weight;
		public float speed = 1f;
		public float time;
		public WrapMode wrapMode;
		public string name { get; internal set; }
		public float length { get { return clipRef.length; } }
		public float normalizedTime
		{
			get { return length > 0 ? time / length : 0f; }
			set { time = value * length; }
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		public AnimationClip clip;
		public bool playAutomatically = true;
		public WrapMode wrapMode;
		[SerializeField] List<AnimationClip> m_Clips = new List<AnimationClip>();
		[NonSerialized] Dictionary<string, AnimationState> states;

		Dictionary<string, AnimationState> States()
		{
			if (states == null) states = new Dictionary<string, AnimationState>();
			foreach (AnimationClip c in m_Clips.Concat(new[] { clip }))
				if (c != null && !states.ContainsKey(c.name)) states[c.name] = new AnimationState { clipRef = c, name = c.name, wrapMode = c.wrapMode };
			return states;
		}
		public void AddClip(AnimationClip c, string newName)
		{
			if (c.name != newName) { AnimationClip copy = Instantiate(c); copy.name = newName; copy.length = c.length; copy.events = c.events; c = copy; }
			m_Clips.Add(c);
		}
		public AnimationClip GetClip(string n) { AnimationState s; return States().TryGetValue(n, out s) ? s.clipRef : null; }
		public AnimationState this[string n] { get { AnimationState s; return States().TryGetValue(n, out s) ? s : null; } }
		public IEnumerator GetEnumerator() { return States().Values.ToList().GetEnumerator(); }

		// A disabled state does not play (Unity: its time stands still until it is enabled again).
		public bool isPlaying { get { return States().Values.Any(s => s.playing && s.enabled); } }
		public bool IsPlaying(string n) { AnimationState s = this[n]; return s != null && s.playing && s.enabled; }
		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(string n) { return Play(n, PlayMode.StopSameLayer); }
		public bool Play(string n, PlayMode mode)
		{
			AnimationState st = this[n];
			if (st == null) { Debug.LogWarning("The animation state " + n + " could not be played because it couldn't be found!"); return false; }
			if (!isActiveAndEnabled) return false;
			foreach (AnimationState o in States().Values) if (o != st) Halt(o);
			if (!st.playing && st.speed < 0 && st.time <= 0) st.time = st.length;
			st.enabled = true; st.playing = true; st.weight = 1f;
			return true;
		}
		public void Stop() { foreach (AnimationState s in States().Values) Halt(s); }
		/// <summary>Samples the current state; nothing is animated here.</summary>
		public void Sample() { }
		static void Halt(AnimationState s) { s.playing = false; s.enabled = false; s.time = 0; }

		internal override void OnAwakeInternal() { }
		void OnEnable() { if (playAutomatically && clip != null && !isPlaying) Play(); }

		internal override void OnEngineTick(float dt)
		{
			foreach (AnimationState s in States().Values.ToList())
			{
				if (!s.playing || !s.enabled) continue;
				float from = s.time, to = s.time + dt * s.speed;
				s.time = to;
				WrapMode mode = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
				bool loop = mode == WrapMode.Loop || mode == WrapMode.PingPong;
				bool ended = s.speed >= 0 ? to >= s.length : to <= 0;
				Fire(s, from, ended && !loop ? (s.speed >= 0 ? s.length : 0) : to);
				if (!ended) continue;
				if (loop && s.length > 0) { s.time = s.speed >= 0 ? to - s.length : to + s.length; continue; }
				if (mode == WrapMode.ClampForever) { s.time = s.speed >= 0 ? s.length : 0; continue; }
				Halt(s);
			}
		}
		void Fire(AnimationState s, float from, float to)
		{
			foreach (AnimationEvent e in s.clipRef.events)
			{
				bool hit = to >= from ? (e.time > from || (from == 0 && e.time == 0)) && e.time <= to : e.time < from && e.time >= to;
				if (hit && !destroyed && gameObject.activeInHierarchy) Fire(gameObject, e);
			}
		}
		internal static void Fire(GameObject g, AnimationEvent e)
		{
			bool any = false;
			foreach (Component c in g.GetComponents<MonoBehaviour>())
			{
				MethodInfo m = Engine.FindMethod(c.GetType(), e.functionName, 1);
				if (m == null) continue;
				any = true;
				ParameterInfo[] ps = m.GetParameters();
				object arg = null;
				if (ps.Length == 1)
				{
					Type t = ps[0].ParameterType;
					arg = t == typeof(string) ? (object)e.stringParameter : t == typeof(int) ? (object)e.intParameter : t == typeof(float) ? (object)e.floatParameter
						: t == typeof(AnimationEvent) ? (object)e : e.objectReferenceParameter;
				}
				Engine.Call(c, e.functionName, arg, ps.Length == 1);
			}
			if (!any) Debug.LogError("AnimationEvent '" + e.functionName + "' has no receiver!");
		}
	}

	public sealed class AudioClip : Object
	{
		/// <summary>Length in seconds (the host sets it: there is no sound data).</summary>
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public float pitch = 1f;
		public bool loop;
		public bool playOnAwake = true;
		[NonSerialized] bool playing;
		[NonSerialized] float t;

		public bool isPlaying { get { return playing; } }
		public void Play() { if (clip == null) return; playing = true; t = 0; }
		public void Stop() { playing = false; t = 0; }

		void OnEnable() { if (playOnAwake && clip != null) Play(); }
		void OnDisable() { playing = false; }

		internal override void OnEngineTick(float dt)
		{
			if (!playing) return;
			t += dt * Math.Abs(pitch);
			if (clip == null || t < clip.length) return;
			if (loop && clip.length > 0) t %= clip.length; else { playing = false; t = 0; }
		}
	}

	public class AudioListener : Behaviour
	{
		/// <summary>
		/// Setting this changes nothing in this stub, unlike Unity, where it scales the volume of
		/// all audio output.
		/// </summary>
		public static float volume = 1f;
	}

	public class AudioLowPassFilter : Behaviour
	{
		/// <summary>
		/// The value is only stored and no audio is filtered, unlike Unity, which cuts the
		/// frequencies above it.
		/// </summary>
		public float cutoffFrequency = 5000f;
	}
}
