// Shared set-up of the tests. The engine stand-in is static, so tests run one at a time; each starts
// from a reset engine, an empty PlayerPrefs folder of its own and src/ as Application.dataPath, with the
// platform reported as Android (a fresh activity stand-in) and the game offline (a closed local port).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class TestHost : IDisposable
{
	/// <summary>The folder holding Game.slnx.</summary>
	public static readonly string RepoRoot = Host.RepoRoot();
	/// <summary>This test's own folder, Application.persistentDataPath.</summary>
	protected readonly string TempDir = Path.Combine(Path.GetTempPath(), "GameTests", Guid.NewGuid().ToString("N"));
	/// <summary>What the game logged: plain lines and warnings, and errors and exceptions.</summary>
	protected readonly List<string> logs = new List<string>(), errors = new List<string>();
	readonly Action<LogType, string> onLog;
	protected GameServer.Server server;

	protected TestHost()
	{
		Restart();
		Application.persistentDataPath = TempDir;
		Application.dataPath = Path.Combine(RepoRoot, "src");
		Application.platform = RuntimePlatform.Android;
		AndroidActivity.Current = new AndroidActivity();
		Connect(false);
		onLog = (type, text) => (type == LogType.Log || type == LogType.Warning ? logs : errors).Add(text);
		Engine.Logged += onLog;
	}

	/// <summary>Starts the game server stand-in on a free port and points the game at it.</summary>
	protected void StartServer(string version = "1.0.0")
	{
		server = new GameServer.Server(version);
		server.Start(0);
		Connect(true);
	}

	/// <summary>Points the game at the server stand-in, or (online false) at a closed local port: no server
	/// is stopped and started again, so its port can't be taken in between.</summary>
	protected void Connect(bool online) => HttpSocket._baseUrl = "http://127.0.0.1:" + (online ? server.Port : 9);

	protected string Reply(string php, string p) => server.Answer("/app_ld/src/" + php + ".php", p);
	protected static string Field(string reply, string key) => Regex.Match(reply, "\\b" + key + "='([^']*)'").Groups[1].Value;
	// Logs a device in (as GameController.Login words it) and, with a best score, saves its play data; the key.
	protected string Player(string device, string nick, int best = -1, int level = 1, int exp = 0, string country = "us")
	{
		string key = Field(Reply("login", device + "," + nick + ",0,1.0.0,kr,ko_KR,Phone,a@b.c," + country + ",0,"), "a");
		if (best >= 0) Reply("save_data", key + "," + best + ",,7," + level + "," + exp);
		return key;
	}
	protected string ServerItem(string key, int itemNumber) => Field(Reply("get_items", key), "item_" + itemNumber.ToString("D2"));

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
		Engine.Logged -= onLog;
		server?.Stop();
		Application.platform = RuntimePlatform.LinuxPlayer;
		AndroidActivity.Current = new AndroidActivity();
		Host.Ver3 = false;
		Restart();
		if (Directory.Exists(TempDir)) Directory.Delete(TempDir, true);
	}

	/// <summary>Calls a method the game keeps private (its callers need a scene or the server).</summary>
	protected static object Call(object target, string method, params object[] args) =>
		target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

	protected static object Get(object target, string field) =>
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

	/// <summary>The game opened with this nickname saved and Random seeded, then (unless start is false) Start
	/// pressed: the lobby.</summary>
	protected static void OpenLobby(string nick = "Alice", bool start = true, int seed = 0)
	{
		GameController.GetInstance().SetNickName(nick, false);
		Restart();
		UnityEngine.Random.InitState(seed);
		Host.Open("game");
		Engine.Run(3);
		if (start) Host.Command("click StartBtnStart");
	}

	/// <summary>Runs the example host's typed commands in turn.</summary>
	protected static void Do(params string[] commands) { foreach (var c in commands) Host.Command(c); }
	protected static bool Shown(string path) => GameObject.Find(path) != null;
	protected static string Text(string path) => GameObject.Find(path).GetComponent<UILabel>().text;
	/// <summary>A PlayerPrefs entry as the game saved it, or null.</summary>
	protected static string Saved(MapPreferences.MapPreferencesEnum key) => EncryptedPlayerPrefs.GetString(MapPreferences.mapPreferencesString[(int)key], null);

	protected static void SetField(object target, string field, object value) =>
		target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
}
