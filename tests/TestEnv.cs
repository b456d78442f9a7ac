using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine and an empty persistentDataPath for each test.</summary>
public abstract class TestEnv : IDisposable
{
	protected readonly string dataPath;

	protected TestEnv()
	{
		dataPath = Path.Combine(Path.GetTempPath(), "gametest-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
		Environment.SetEnvironmentVariable("GAME_LANGUAGE", null);
		Environment.SetEnvironmentVariable("GAME_SPEED", "8");
		Engine.Reset();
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
		// The game's statics live as long as the app; the next test starts a fresh app (the menu plays its intro
		// only while recentRound is -1).
		Game.recentRound = -1; Game.teamsTurnX = -1; Game.teamCount = 1; Game.teamPoints = new int[2]; Game.ROUNDS = 8;
		Engine.Reset();
		try { Directory.Delete(dataPath, true); } catch (IOException) { }
	}
}
