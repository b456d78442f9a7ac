// Stand-in for the Unity engine (UnityEngine): textures with real pixels, the webcam, materials, renderers,
// text meshes, colliders, cameras and the screen. Nothing is drawn: there is no renderer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32 = 0 }
	public static class SleepTimeout { public const int NeverSleep = -1; }

	public class Texture : Object
	{
		public virtual int width { get { return 0; } set { } }
		public virtual int height { get { return 0; } set { } }
	}

	public class Texture2D : Texture
	{
		[SerializeField] int w, h;
		[SerializeField] Color32[] px;
		public TextureFormat format;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap)
		{
			w = Math.Max(1, width); h = Math.Max(1, height); this.format = format;
			px = new Color32[w * h];
		}
		internal Texture2D() : this(2, 2) { }
		public override int width { get { return w; } set { } }
		public override int height { get { return h; } set { } }

		static Texture2D black;
		public static Texture2D blackTexture { get { return black ?? (black = Filled(new Color32(0, 0, 0, 255))); } }
		static Texture2D Filled(Color32 c) { Texture2D t = new Texture2D(4, 4); for (int i = 0; i < t.px.Length; i++) t.px[i] = c; return t; }

		/// <summary>
		/// Coordinates outside the texture are clamped to the nearest edge pixel whatever the wrap
		/// mode, so x = -3 reads column 0; Unity clamps or repeats by the texture's wrap mode.
		/// </summary>
		public Color GetPixel(int x, int y) { return px[Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1)]; }
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < w && y < h) px[y * w + x] = c; }
		public Color[] GetPixels() { return px.Select(c => (Color)c).ToArray(); }
		public Color32[] GetPixels32() { return (Color32[])px.Clone(); }
		public void SetPixels(Color[] colors) { SetPixels(0, 0, w, h, colors); }
		public void SetPixels(int x, int y, int bw, int bh, Color[] colors)
		{
			if (colors.Length < bw * bh) throw new ArgumentException("Array size must be at least width*height");
			for (int j = 0; j < bh; j++) for (int i = 0; i < bw; i++) SetPixel(x + i, y + j, colors[j * bw + i]);
		}
		public void SetPixels32(Color32[] colors)
		{
			if (colors.Length < w * h) throw new ArgumentException("Array size must be at least width*height");
			Array.Copy(colors, px, w * h);
		}
		public bool Resize(int width, int height) { return Resize(width, height, format, false); }
		public bool Resize(int width, int height, TextureFormat fmt, bool hasMipMap)
		{
			w = Math.Max(1, width); h = Math.Max(1, height); format = fmt;
			px = new Color32[w * h];
			return true;
		}
		/// <summary>
		/// Empty, since nothing is drawn and there is no GPU copy to update as Unity's Apply does.
		/// </summary>
		public void Apply() { }
		/// <summary>
		/// Unity compresses the pixels into a block format and changes format; this stub keeps both
		/// as they are.
		/// </summary>
		public void Compress(bool highQuality) { }
		/// <summary>Reads the active RenderTexture; nothing renders into one here, so it holds what it was given.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture rt = RenderTexture.active;
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++)
				{
					Color32 c = rt != null ? rt.Pixel((int)source.x + i, (int)source.y + j) : new Color32(0, 0, 0, 255);
					SetPixel(destX + i, destY + j, c);
				}
		}

		/// <summary>Decodes PNG/JPG bytes (StbImageSharp); rows turn bottom-up as in Unity.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0) return false;
			StbImageSharp.ImageResult img;
			try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
			catch (Exception) { LoadError(); return false; }
			w = img.Width; h = img.Height;
			px = new Color32[w * h];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					int s = ((h - 1 - y) * w + x) * 4;
					px[y * w + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
				}
			return true;
		}
		// Unity shows a red question mark for bytes it cannot read.
		void LoadError() { w = 8; h = 8; px = Enumerable.Repeat(new Color32(255, 0, 0, 255), 64).ToArray(); }

		byte[] TopDownRgba()
		{
			byte[] d = new byte[w * h * 4];
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
				{
					Color32 c = px[(h - 1 - y) * w + x];
					int o = (y * w + x) * 4;
					d[o] = c.r; d[o + 1] = c.g; d[o + 2] = c.b; d[o + 3] = c.a;
				}
			return d;
		}
		public byte[] EncodeToPNG()
		{
			using (MemoryStream ms = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WritePng(TopDownRgba(), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}
		public byte[] EncodeToJPG() { return EncodeToJPG(75); }
		public byte[] EncodeToJPG(int quality)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				new StbImageWriteSharp.ImageWriter().WriteJpg(TopDownRgba(), w, h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
				return ms.ToArray();
			}
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;
		int w, h;
		public int depth;
		public RenderTextureFormat format;
		public int antiAliasing = 1;
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { w = width; h = height; this.depth = depth; this.format = format; }
		public override int width { get { return w; } set { w = value; } }
		public override int height { get { return h; } set { h = value; } }
		/// <summary>
		/// Every pixel reads opaque black, so ReadPixels always yields black, whether a
		/// RenderTexture is active or not; in Unity it returns what cameras drew into it.
		/// </summary>
		internal Color32 Pixel(int x, int y) { return new Color32(0, 0, 0, 255); }
	}

	public struct WebCamDevice
	{
		public string name { get; internal set; }
		public bool isFrontFacing { get; internal set; }
	}

	/// <summary>The phone's camera: its frames come from the image file named by GAME_WEBCAM_IMAGE, else a plain generated picture.</summary>
	public class WebCamTexture : Texture
	{
		public string deviceName;
		public int requestedWidth, requestedHeight;
		public float requestedFPS;
		bool playing;
		Texture2D frame;

		public WebCamTexture(string deviceName, int requestedWidth, int requestedHeight) { this.deviceName = deviceName; this.requestedWidth = requestedWidth; this.requestedHeight = requestedHeight; }

		// A phone lists its back camera first.
		public static WebCamDevice[] devices
		{
			get { return new[] { new WebCamDevice { name = "Back Camera", isFrontFacing = false }, new WebCamDevice { name = "Front Camera", isFrontFacing = true } }; }
		}
		public bool isPlaying { get { return playing; } }
		/// <summary>
		/// True on every frame while playing; Unity's is true only on frames in which the camera
		/// delivered a new image.
		/// </summary>
		public bool didUpdateThisFrame { get { return playing; } }
		/// <summary>
		/// Fixed at 0 here, and the mirroring below at false; Unity reports the device's actual
		/// rotation and mirroring.
		/// </summary>
		public int videoRotationAngle { get { return 0; } }
		public bool videoVerticallyMirrored { get { return false; } }
		// 16 until the camera gave its first frame; a paused or stopped camera keeps its last frame's size (as Unity's).
		public override int width { get { return playing || frame != null ? Frame().width : 16; } set { } }
		public override int height { get { return playing || frame != null ? Frame().height : 16; } set { } }
		public void Play() { playing = true; }
		public void Pause() { playing = false; }
		public void Stop() { playing = false; }
		public Color32[] GetPixels32() { return Frame().GetPixels32(); }

		Texture2D Frame()
		{
			if (frame != null) return frame;
			string file = Environment.GetEnvironmentVariable("GAME_WEBCAM_IMAGE");
			Texture2D t = new Texture2D(2, 2);
			if (string.IsNullOrEmpty(file) || !File.Exists(file) || !t.LoadImage(File.ReadAllBytes(file)))
			{
				int fw = requestedWidth > 16 ? requestedWidth : 640, fh = requestedHeight > 16 ? requestedHeight : 480;
				t = new Texture2D(fw, fh);
				Color32[] c = new Color32[fw * fh];
				for (int y = 0; y < fh; y++)
					for (int x = 0; x < fw; x++)
						c[y * fw + x] = new Color32((byte)(255 * x / fw), (byte)(255 * y / fh), 128, 255);
				t.SetPixels32(c);
			}
			return frame = t;
		}
	}

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new Shader; Unity's Find returns null for a name it does not know.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}

	public class Material : Object
	{
		[SerializeField] Shader m_Shader;
		[SerializeField] Texture m_MainTex;
		[SerializeField] Color m_Color = Color.white;
		[SerializeField] int m_RenderQueue = -1;
		readonly Dictionary<string, object> props = new Dictionary<string, object>();

		public Material(Shader shader) { m_Shader = shader; name = shader != null ? shader.name : ""; }
		public Material(Material source)
		{
			m_Shader = source.m_Shader; m_MainTex = source.m_MainTex; m_Color = source.m_Color; m_RenderQueue = source.m_RenderQueue;
			foreach (KeyValuePair<string, object> kv in source.props) props[kv.Key] = kv.Value;
			name = source.name;
		}

		public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
		public Texture mainTexture { get { return m_MainTex; } set { m_MainTex = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
		/// <summary>
		/// A queue below 0 reads 2000, Unity's Geometry queue; Unity instead reads the queue of the
		/// material's shader.
		/// </summary>
		public int renderQueue { get { return m_RenderQueue < 0 ? 2000 : m_RenderQueue; } set { m_RenderQueue = value; } }

		/// <summary>
		/// Always true; Unity returns true only when the material's shader declares that property.
		/// </summary>
		public bool HasProperty(string name) { return true; }
		public void SetTextureOffset(string name, Vector2 o) { props["o" + name] = o; }
		public Vector2 GetTextureOffset(string name) { object v; return props.TryGetValue("o" + name, out v) ? (Vector2)v : Vector2.zero; }
		public void SetTextureScale(string name, Vector2 s) { props["s" + name] = s; }
		public Vector2 GetTextureScale(string name) { object v; return props.TryGetValue("s" + name, out v) ? (Vector2)v : Vector2.one; }
	}

	public class Renderer : Component
	{
		[SerializeField] Material[] m_Materials = new Material[0];
		[NonSerialized] bool instanced;
		[SerializeField] bool m_Enabled = true;

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		/// <summary>
		/// Here only enabled and active count; Unity's isVisible is true when some camera, scene
		/// view included, actually renders it.
		/// </summary>
		public bool isVisible { get { return m_Enabled && gameObject.activeInHierarchy; } }
		/// <summary>Unity's rule: the first read of material makes this renderer its own copy.</summary>
		public Material material
		{
			get
			{
				if (m_Materials.Length == 0 || m_Materials[0] == null) return null;
				if (!instanced) { m_Materials = m_Materials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray(); instanced = true; }
				return m_Materials[0];
			}
			set { m_Materials = new[] { value }; instanced = true; }
		}
		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set { m_Materials = new[] { value }; instanced = false; }
		}
		public virtual Bounds bounds
		{
			get
			{
				TextMesh tm = GetComponent<TextMesh>();
				if (tm != null) return tm.Measure();
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}

		// Unity sends OnBecameVisible/OnBecameInvisible to the renderer's scripts when a camera starts/stops seeing it;
		// nothing is drawn here, so "seen" is: enabled, active and its bounds inside the main camera's view.
		[NonSerialized] bool seen;
		static int viewFrame = -1;
		static Camera viewCam;
		internal override void OnEngineTick(float dt)
		{
			if (viewFrame != Engine.Frame) { viewFrame = Engine.Frame; viewCam = Camera.main; }
			bool now = false;
			if (isVisible && viewCam != null)
			{
				Bounds b = bounds;
				Vector3 c = viewCam.transform.position;
				float h = viewCam.orthographicSize, w = h * viewCam.aspect;
				now = b.max.x >= c.x - w && b.min.x <= c.x + w && b.max.y >= c.y - h && b.min.y <= c.y + h;
			}
			if (now == seen) return;
			seen = now;
			gameObject.SendMessage(now ? "OnBecameVisible" : "OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
		}
	}
	public class MeshRenderer : Renderer { }

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
	}
	public class MeshFilter : Component
	{
		public Mesh mesh;
	}

	public class Font : Object
	{
		internal static readonly Font Default = new Font { name = "Arial" };
		public void RequestCharactersInTexture(string characters) { }
	}

	public class TextMesh : Component
	{
		public string text = "";
		public int fontSize;
		public float characterSize = 1f;
		public float lineSpacing = 1f;
		public Font font = Font.Default;

		// Plain metrics: a character is 0.6 of the font size wide and a line one font size high (font size 0 counts 13),
		// times characterSize and the 1/10 that Unity applies to TextMesh units.
		internal Bounds Measure()
		{
			string[] lines = (text ?? "").Split('\n');
			float unit = (fontSize > 0 ? fontSize : 13) * characterSize * 0.1f;
			Vector3 s = transform.lossyScale;
			float wdt = lines.Max(l => l.Length) * 0.6f * unit * Math.Abs(s.x);
			float hgt = lines.Length * unit * lineSpacing * Math.Abs(s.y);
			if (!gameObject.activeInHierarchy) return new Bounds(Vector3.zero, Vector3.zero);
			return new Bounds(transform.position, new Vector3(wdt, hgt, 0));
		}
	}

	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public virtual Bounds bounds { get { return new Bounds(); } }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		/// <summary>World box; empty while the collider is disabled or its object inactive, as in Unity.</summary>
		public override Bounds bounds
		{
			get
			{
				if (!enabled || !gameObject.activeInHierarchy) return new Bounds();
				Vector3 s = Vector3.Scale(size, transform.lossyScale);
				return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)));
			}
		}
	}

	public class Camera : Behaviour
	{
		public bool orthographic = true;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float depth;
		public RenderTexture targetTexture;

		public static Camera main
		{
			get
			{
				return Object.FindObjectsOfType<Camera>().Where(c => c.enabled && c.CompareTag("MainCamera")).OrderBy(c => c.depth).FirstOrDefault();
			}
		}
		public float aspect { get { return (float)pixelWidth / pixelHeight; } }
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		/// <summary>One plain orthographic mapping, the camera looking along +z.</summary>
		public Vector3 WorldToScreenPoint(Vector3 p)
		{
			Vector3 c = transform.position;
			float halfH = orthographicSize, halfW = orthographicSize * aspect;
			// orthographic is not read, so a perspective camera maps the same flat way; Unity
			// projects it through its perspective frustum.
			return new Vector3((p.x - c.x) / halfW * pixelWidth / 2f + pixelWidth / 2f, (p.y - c.y) / halfH * pixelHeight / 2f + pixelHeight / 2f, p.z - c.z);
		}
		public Vector3 ScreenToWorldPoint(Vector3 s)
		{
			Vector3 c = transform.position;
			float halfH = orthographicSize, halfW = orthographicSize * aspect;
			return new Vector3((s.x - pixelWidth / 2f) / (pixelWidth / 2f) * halfW + c.x, (s.y - pixelHeight / 2f) / (pixelHeight / 2f) * halfH + c.y, s.z + c.z);
		}
		/// <summary>No renderer: a render draws nothing.</summary>
		public void Render() { }
	}

	public static class Screen
	{
		static int Dim(int i, int def)
		{
			string v = Environment.GetEnvironmentVariable("GAME_SCREEN");
			int r;
			if (v != null && v.Split('x').Length == 2 && int.TryParse(v.Split('x')[i], out r)) return r;
			return def;
		}
		/// <summary>
		/// Sizes come from GAME_SCREEN as two integers joined by x, so 720x1280 gives 720 and 1280,
		/// else 1080 by 1920; Unity reports the real display.
		/// </summary>
		public static int width { get { return Dim(0, 1080); } }
		public static int height { get { return Dim(1, 1920); } }
		public static float dpi { get { return 320f; } }
		public static bool fullScreen = true;
		public static int sleepTimeout;
	}

}
