// Stand-in for the Unity engine (UnityEngine): the application and device facts (settings from the environment with
// plain defaults), PlayerPrefs kept in a file under persistentDataPath, logging, resources and TextAssets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11 }
	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }
	public enum DeviceType { Handheld }
	public enum SystemLanguage
	{
		Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7, Danish = 8, Dutch = 9,
		English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15, Greek = 16, Hebrew = 17, Hungarian = 18, Icelandic = 19,
		Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23, Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28,
		Romanian = 29, Russian = 30, SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37,
		Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42
	}
	public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

	public static class Application
	{
		static string Env(string name, string def) { string v = Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? def : v; }

		/// <summary>Setting GAME_DATA_PATH; default ./gamedata.</summary>
		public static string persistentDataPath
		{
			get
			{
				string p = Path.GetFullPath(Env("GAME_DATA_PATH", "gamedata"));
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Data"); } }
		/// <summary>
		/// Always reports Android in this stub, unlike Unity, which reports the platform the player
		/// actually runs on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		/// <summary>Setting GAME_LANGUAGE (a SystemLanguage name); default English.</summary>
		public static SystemLanguage systemLanguage
		{
			get { SystemLanguage l; return Enum.TryParse(Env("GAME_LANGUAGE", "English"), true, out l) ? l : SystemLanguage.English; }
		}
		/// <summary>Setting GAME_NETWORK=off: the phone has no network.</summary>
		public static NetworkReachability internetReachability
		{
			get { return Env("GAME_NETWORK", "on") == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; }
		}
		public static string version { get { return Env("GAME_VERSION", "1.0.0"); } }
		/// <summary>
		/// A fixed value in this stub, unlike Unity, which returns the identifier set in the
		/// project's player settings.
		/// </summary>
		public static string bundleIdentifier { get { return "com.example.game"; } }
		public static bool runInBackground;
		public static readonly List<string> OpenedUrls = new List<string>();
		/// <summary>Opens a URL: prints it (and keeps it for the host).</summary>
		public static void OpenURL(string url) { OpenedUrls.Add(url); Console.WriteLine("[OpenURL] " + url); }
		/// <summary>
		/// An empty body in this stub, unlike Unity, which evaluates the script as JavaScript in
		/// the page that hosts the web player.
		/// </summary>
		public static void ExternalEval(string script) { }
		public static event Action<string, string, LogType> logMessageReceived;
		internal static void RaiseLog(string msg, string stack, LogType t) { Action<string, string, LogType> h = logMessageReceived; if (h != null) h(msg, stack, t); }
	}

	public static class SystemInfo
	{
		/// <summary>Setting GAME_DEVICE_ID; default a fixed id.</summary>
		public static string deviceUniqueIdentifier
		{
			get { string v = Environment.GetEnvironmentVariable("GAME_DEVICE_ID"); return string.IsNullOrEmpty(v) ? "0a1b2c3d4e5f60718293a4b5c6d7e8f9" : v; }
		}
		/// <summary>
		/// Always Handheld in this stub, unlike Unity, which reports the real kind of device.
		/// </summary>
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
	}

	/// <summary>Kept in persistentDataPath/playerprefs.json, written at each change, so the data survive a restart.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> data;
		static string loadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
		static Dictionary<string, string> Data()
		{
			string f = FilePath;
			if (data == null || loadedFrom != f)
			{
				loadedFrom = f;
				data = File.Exists(f) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(f)) : new Dictionary<string, string>();
			}
			return data;
		}
		static void Write() { File.WriteAllText(FilePath, JsonSerializer.Serialize(data)); }
		static void Set(string key, string v) { Data()[key] = v; Write(); }
		static string Get(string key, char kind)
		{
			string v;
			return Data().TryGetValue(key, out v) && v.Length > 0 && v[0] == kind ? v.Substring(1) : null;
		}

		public static void SetInt(string key, int value) { Set(key, "i" + value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetFloat(string key, float value) { Set(key, "f" + value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
		public static void SetString(string key, string value) { Set(key, "s" + (value ?? "")); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { string v = Get(key, 'i'); return v == null ? defaultValue : int.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue) { string v = Get(key, 'f'); return v == null ? defaultValue : float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
		public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }
		public static bool HasKey(string key) { return Data().ContainsKey(key); }
		public static void DeleteKey(string key) { if (Data().Remove(key)) Write(); }
		public static void DeleteAll() { Data().Clear(); Write(); }
		public static void Save() { Data(); Write(); }
	}

	public static class Debug
	{
		/// <summary>Setting GAME_LOG=1 prints Log and LogWarning too; errors are always printed.</summary>
		static bool Verbose { get { return Environment.GetEnvironmentVariable("GAME_LOG") == "1"; } }
		public static void Log(object message) { Application.RaiseLog("" + message, "", LogType.Log); if (Verbose) Console.Error.WriteLine(message); }
		public static void LogWarning(object message) { Application.RaiseLog("" + message, "", LogType.Warning); if (Verbose) Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Application.RaiseLog("" + message, "", LogType.Error); Console.Error.WriteLine("Error: " + message); }
		public static void LogException(Exception e) { Application.RaiseLog(e.Message, e.StackTrace, LogType.Exception); Console.Error.WriteLine("Exception: " + e); }
	}

	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
		/// <summary>Host: a TextAsset with these bytes (an asset file).</summary>
		public TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }
		public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
	}

	public static class Resources
	{
		/// <summary>
		/// Frees nothing and hands back an operation that is already done, unlike Unity, which
		/// unloads unreferenced assets over later frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { done = true }; }
	}

	public static class Caching
	{
		/// <summary>
		/// Deletes nothing and always returns true, unlike Unity, which clears the downloaded
		/// asset-bundle cache.
		/// </summary>
		public static bool CleanCache() { return true; }
	}
}

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0>(T0 arg0);
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single }

	public struct Scene
	{
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager
	{
		public static event Events.UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static Scene GetActiveScene() { return new Scene { buildIndex = Engine.activeScene }; }
		/// <summary>Loads at the end of this frame: what is not DontDestroyOnLoad goes, the host builds the scene, then sceneLoaded.</summary>
		public static void LoadScene(int sceneBuildIndex) { Engine.RequestScene(sceneBuildIndex); }
		internal static void RaiseLoaded(int index)
		{
			Events.UnityAction<Scene, LoadSceneMode> h = sceneLoaded;
			if (h == null) return;
			foreach (Events.UnityAction<Scene, LoadSceneMode> d in h.GetInvocationList())
			{
				try { d(new Scene { buildIndex = index }, LoadSceneMode.Single); }
				catch (Exception ex) { Engine.Report(ex); }
			}
		}
		internal static void ClearHandlers() { sceneLoaded = null; }
	}
}
