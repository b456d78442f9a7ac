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
		Engine.Reset();
	}

	public virtual void Dispose()
	{
		Engine.Reset();
		try { Directory.Delete(dataPath, true); } catch (IOException) { }
	}
}
