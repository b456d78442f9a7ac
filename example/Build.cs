// The host's part of Unity: what a scene file would hold, made in code. Small helpers that the scene builders share.
using System;
using System.IO;
using UnityEngine;

namespace Example
{
	public static class Build
	{
		/// <summary>src/Resources, where the game's data live (copied beside the program by the build).</summary>
		public static string ResourcePath(string file)
		{
			// Looks for the file in a Resources folder beside the program first; otherwise it
			// returns the plain path beside the program without checking that it exists. For
			// example, "a.json" gives BaseDirectory/Resources/a.json if that file is there, else
			// BaseDirectory/a.json.
			string p = Path.Combine(AppContext.BaseDirectory, "Resources", file);
			return File.Exists(p) ? p : Path.Combine(AppContext.BaseDirectory, file);
		}

		public static GameObject Obj(string name, Transform parent = null, float x = 0, float y = 0, float z = 0)
		{
			GameObject g = new GameObject(name);
			// With worldPositionStays false, the x, y, z set next are local to the parent, so a
			// child at (0,0) sits on its parent.
			if (parent != null) g.transform.SetParent(parent, false);
			g.transform.localPosition = new Vector3(x, y, z);
			return g;
		}

		/// <summary>
		/// Returns the same object so that it can wrap a builder call, as in Inactive(Obj(...)).
		/// </summary>
		public static GameObject Inactive(GameObject g) { g.SetActive(false); return g; }

		/// <summary>A blank picture where the art would be.</summary>
		public static Texture2D Blank(string name) { Texture2D t = new Texture2D(4, 4); t.name = name; return t; }

		public static MeshRenderer Renderer(GameObject g, Texture tex = null)
		{
			// Reuses an existing MeshRenderer, so a second call on the same object replaces its
			// material instead of adding a renderer.
			MeshRenderer mr = g.GetComponent<MeshRenderer>() ?? g.AddComponent<MeshRenderer>();
			// Each call makes its own material; without a texture it gets a 4x4 blank named after
			// the object.
			Material m = new Material(Shader.Find("Unlit/Texture")) { name = g.name + "Mat" };
			m.mainTexture = tex ?? Blank(g.name);
			mr.sharedMaterial = m;
			return mr;
		}

		public static TextMesh Text(string name, Transform parent, float x, float y, string text, uint locaId = 0, float width = 4f)
		{
			GameObject g = Obj(name, parent, x, y);
			TextMesh tm = g.AddComponent<TextMesh>();
			tm.text = text;
			tm.fontSize = 40;
			tm.characterSize = 0.1f;
			g.AddComponent<MeshRenderer>();
			// The collider is sized to the text's width but starts disabled.
			BoxCollider bc = g.AddComponent<BoxCollider>();
			bc.size = new Vector3(width, 1f, 0.1f);
			bc.enabled = false;
			// With locaId 0 no LocalizeThis is added, so GetComponent<LocalizeThis>() on that text
			// gives nothing.
			if (locaId != 0) g.AddComponent<LocalizeThis>().locadata.id = locaId;
			return tm;
		}

		/// <summary>A button: a quad with a BoxCollider and an InteractableElement that runs <c>scripts</c> in order.</summary>
		public static InteractableElement Button(string name, Transform parent, float x, float y, float w = 2f, float h = 1f)
		{
			GameObject g = Obj(name, parent, x, y);
			Renderer(g);
			BoxCollider bc = g.AddComponent<BoxCollider>();
			bc.size = new Vector3(w, h, 0.1f);
			InteractableElement ie = g.AddComponent<InteractableElement>();
			ie.buttonStateAnim = InteractableElement.DoOnButtonEnum.changeTextures;
			return ie;
		}

		public static T Action<T>(InteractableElement button, InteractableElement.HowWeDo how = InteractableElement.HowWeDo.justRun) where T : InteractionScript
		{
			T s = button.gameObject.AddComponent<T>();
			// Appends to a copy one longer, so scripts run in the order they were added; for
			// example, two calls give [first, second], and a null list counts as empty.
			InteractableElement.InteractionBehaviour[] list = button.doAllThis ?? new InteractableElement.InteractionBehaviour[0];
			Array.Resize(ref list, list.Length + 1);
			list[list.Length - 1] = new InteractableElement.InteractionBehaviour { doThis = s, doSo = how };
			button.doAllThis = list;
			return s;
		}

		public static AnimationClip Clip(string name, float length, params AnimationEvent[] events)
		{
			AnimationClip c = new AnimationClip { name = name, length = length };
			foreach (AnimationEvent e in events) c.AddEvent(e);
			return c;
		}

		public static AnimationEvent Event(string function, float time) { return new AnimationEvent { functionName = function, time = time }; }

		/// <summary>An Animation with these clips; the first is the default clip. Nothing plays by itself.</summary>
		public static Animation Anim(GameObject g, params AnimationClip[] clips)
		{
			Animation a = g.GetComponent<Animation>() ?? g.AddComponent<Animation>();
			a.playAutomatically = false;
			foreach (AnimationClip c in clips) a.AddClip(c, c.name);
			// Only sets a default when none is set yet, so a second Anim call on the same object
			// keeps the first default.
			if (a.clip == null && clips.Length > 0) a.clip = clips[0];
			return a;
		}

		public static Camera MainCamera(Transform parent = null)
		{
			// Placed at z -10 and tagged MainCamera so that Camera.main finds it; orthographic
			// size 8 shows 8 units above and below the centre.
			GameObject g = Obj("Main Camera", parent, 0, 0, -10);
			g.tag = "MainCamera";
			Camera c = g.AddComponent<Camera>();
			c.orthographic = true;
			c.orthographicSize = 8f;
			return c;
		}
	}
}
