// Shared set-up of the tests. The engine stand-in is static, so tests run one at a time; each starts
// from a reset engine, an empty PlayerPrefs folder of its own and src/ as Application.dataPath.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class TestHost : IDisposable
{
	/// <summary>The folder holding Game.slnx.</summary>
	public static readonly string RepoRoot = FindRoot();
	/// <summary>This test's own folder, Application.persistentDataPath.</summary>
	protected readonly string TempDir = Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString("N"));

	protected TestHost()
	{
		Restart();
		Application.persistentDataPath = TempDir;
		Application.dataPath = Path.Combine(RepoRoot, "src");
	}

	/// <summary>As if the app were closed and started again: objects, statics and the PlayerPrefs cache
	/// go, the files under persistentDataPath stay.</summary>
	protected static void Restart()
	{
		Engine.Reset();
		// PlayerData is a plain singleton, so Engine.Reset does not drop it.
		typeof(PlayerData).GetField("pd", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	public virtual void Dispose()
	{
		Restart();
		if (Directory.Exists(TempDir)) Directory.Delete(TempDir, true);
	}

	/// <summary>Calls a method the game keeps private (its callers need a scene or the server).</summary>
	protected static object Call(object target, string method, params object[] args) =>
		target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

	protected static void SetField(object target, string field, object value) =>
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

	static string FindRoot()
	{
		var dir = new DirectoryInfo(AppContext.BaseDirectory);
		while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Game.slnx"))) dir = dir.Parent;
		return dir?.FullName ?? throw new InvalidOperationException("Game.slnx not found above " + AppContext.BaseDirectory);
	}
}
