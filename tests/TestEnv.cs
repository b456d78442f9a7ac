using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine and an empty persistentDataPath for each test.</summary>
public abstract class TestEnv : IDisposable
{
	protected readonly string dataPath;

	// The frame loop holds the test's own thread-pool thread for the whole test, and the game's web callbacks (OnlineHandler)
	// hold pool threads while they read a reply: with only the pool's first threads (one a core) the in-process server
	// stand-in's and the client's socket work wait for the pool to add a thread (half a second and more) and replies come
	// late, so the pool starts with 16.
	static TestEnv()
	{
		int workers, io;
		System.Threading.ThreadPool.GetMinThreads(out workers, out io);
		System.Threading.ThreadPool.SetMinThreads(Math.Max(workers, 16), io);
	}

	protected TestEnv()
	{
		dataPath = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		Environment.SetEnvironmentVariable("GAME_LANGUAGE", null);
		Environment.SetEnvironmentVariable("GAME_NETWORK", null);
		Environment.SetEnvironmentVariable("GAME_SPEED", "8");
		Engine.Reset();
		RestoreStatics();
	}

	// Each test is a fresh start of the app: the static fields of the game and the stand-ins go back to what they
	// held before any test ran (Engine.Reset clears the engine's own).
	static List<KeyValuePair<FieldInfo, object>> initialStatics;
	static void RestoreStatics()
	{
		if (initialStatics == null)
		{
			initialStatics = new List<KeyValuePair<FieldInfo, object>>();
			foreach (Type t in typeof(Game).Assembly.GetTypes().Concat(typeof(Engine).Assembly.GetTypes()))
			{
				if (t.IsGenericTypeDefinition || t == typeof(Engine)) continue;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsLiteral && !f.IsInitOnly) initialStatics.Add(new KeyValuePair<FieldInfo, object>(f, Copy(f.GetValue(null))));
			}
		}
		foreach (KeyValuePair<FieldInfo, object> kv in initialStatics) kv.Key.SetValue(null, Copy(kv.Value));
	}
	static object Copy(object v)
	{
		if (v is Array) return ((Array)v).Clone();
		if (v is IList && v.GetType().IsGenericType) return Activator.CreateInstance(v.GetType(), (IEnumerable)v);
		return v;
	}

	/// <summary>Boots the game as the program does and runs it until the menu takes taps.</summary>
	protected Example.Host Boot()
	{
		Example.Scenes.Start();
		Example.Host host = new Example.Host(System.IO.TextWriter.Null) { FrameMs = 2 };
		Assert.True(Engine.RunUntil(() => SceneManagerIndex() == 1 && InteractableElement.IsInteractionAllowed() && InputReady(), 30f, 2), "the menu never came");
		return host;
	}
	protected static int SceneManagerIndex() { return UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex; }
	static bool InputReady() { return GameObject.Find("Versus") != null && UnityEngine.Object.FindObjectOfType<SplashScreen>() == null; }
	protected static string TextOf(string name) { return GameObject.Find(name).GetComponent<TextMesh>().text; }

	public virtual void Dispose()
	{
		Engine.Reset();
		RestoreStatics();
		try { Directory.Delete(dataPath, true); } catch (IOException) { }
	}
}
