// Stand-in for Unity's player loop and the static services around it: Time, Input, Screen, Application
// and Debug. Engine is this stand-in's own host API (Unity has none): scenes, frames, input, reset.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<(Object obj, float time)> doomed = new List<(Object, float)>();
		static readonly List<Coroutine> routines = new List<Coroutine>();
		static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
		static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		static readonly List<Action> posted = new List<Action>();
		internal static bool building;
		static int tick;
		static float fixedTime;
		static AsyncOperation loading;
		static int loadingIndex;

		/// <summary>Simulated seconds per frame (unscaled).</summary>
		public static float FrameTime = 1f / 30f;
		/// <summary>Set by Application.Quit; the host ends when it sees it.</summary>
		public static bool QuitRequested { get; set; }
		/// <summary>Every Debug line, with its type, for hosts and tests that watch the log.</summary>
		public static event Action<LogType, string> Logged;
		/// <summary>The live scene objects, in creation order.</summary>
		public static IReadOnlyList<GameObject> Objects => objects;

		public static void RegisterScene(int index, Action build) => scenes[index] = build;

		/// <summary>Destroys the objects not kept by DontDestroyOnLoad, builds the scene registered under index,
		/// then gives every active object of it Awake and OnEnable (Start follows in the next Step).</summary>
		public static void LoadScene(int index)
		{
			if (!scenes.TryGetValue(index, out var build)) throw new ArgumentException("No scene registered under index " + index);
			foreach (var g in objects.Where(g => (object)g.transform.p == null && !g.keep && !g.asset).ToArray()) Kill(g);
			Application.loadedLevel = index;
			Build(build);
		}

		/// <summary>Runs build with scene-load semantics: what it creates wakes only after it returns.</summary>
		public static void Build(Action build)
		{
			building = true;
			try { build(); }
			finally { building = false; }
			foreach (var g in objects.ToArray())
				if (g.activeInHierarchy) foreach (var c in g.comps.ToArray()) c.Activate();
		}

		/// <summary>Marks a root object as a prefab asset: never active in the scene, so it gets no callbacks,
		/// is not found, survives scene loads, and serves as an Instantiate original. Mark it before adding
		/// components, or create it inside a scene build.</summary>
		public static GameObject Prefab(GameObject root)
		{
			root.asset = true;
			return root;
		}

		/// <summary>Runs one frame: FixedUpdate steps, Start, Update, coroutines, LateUpdate, end of frame,
		/// destroys, scene loading.</summary>
		public static void Step()
		{
			Action[] todo;
			lock (posted) { todo = posted.ToArray(); posted.Clear(); }
			foreach (var a in todo) Call(a);
			if (loading != null)
			{
				// Done one frame before the switch, so the loading scene sees its operation finish.
				if (loading.progress < 0.9f) loading.progress = Math.Min(0.9f, loading.progress + 0.3f);
				else if (!loading.isDone) { loading.progress = 1f; loading.isDone = true; }
				else { loading = null; LoadScene(loadingIndex); }
			}
			Time.frameCount++;
			Time.unscaledDeltaTime = FrameTime;
			Time.realtimeSinceStartup += FrameTime;
			Time.deltaTime = FrameTime * Time.timeScale;
			Time.time += Time.deltaTime;
			while (fixedTime + Time.fixedDeltaTime <= Time.time)
			{
				fixedTime += Time.fixedDeltaTime;
				Each("FixedUpdate");
				Resume(1);
			}
			foreach (var c in Live()) if (c.live && !c.started) { c.started = true; c.Send("Start"); }
			Each("Update");
			Resume(0);
			Each("LateUpdate");
			Resume(2);
			var due = doomed.Where(d => d.time <= Time.time).ToArray();
			doomed.RemoveAll(d => d.time <= Time.time);
			foreach (var d in due) Kill(d.obj);
			Input.EndFrame();
		}

		/// <summary>Steps frames for that many seconds of simulated time, or until Application.Quit.</summary>
		public static void Run(float seconds)
		{
			for (float t = 0; t < seconds - 1e-4f && !QuitRequested; t += FrameTime) Step();
		}

		/// <summary>Destroys every object (prefabs too), forgets coroutines and pending work, and resets time,
		/// input, the random seed, the quit flag and the PlayerPrefs cache. Registered scenes stay.</summary>
		public static void Reset()
		{
			foreach (var g in objects.Where(g => (object)g.transform.p == null).ToArray()) Kill(g);
			objects.Clear();
			routines.Clear();
			doomed.Clear();
			lock (posted) posted.Clear();
			loading = null;
			tick = 0;
			fixedTime = 0;
			Time.time = Time.deltaTime = Time.unscaledDeltaTime = Time.realtimeSinceStartup = 0;
			Time.timeScale = 1;
			Time.frameCount = 0;
			Input.Reset();
			PlayerPrefs.Forget();
			Random.InitState(0);
			Application.loadedLevel = -1;
			QuitRequested = false;
		}

		/// <summary>Input as a device would report it; held buttons and keys stay held until released.</summary>
		public static void SetMouse(float x, float y) => Input.mousePosition = new Vector3(x, y, 0);
		public static void SetMouseButton(int button, bool down) => Input.Set(KeyCode.Mouse0 + button, down);
		public static void SetKey(KeyCode key, bool down) => Input.Set(key, down);

		/// <summary>Queues work for the start of the next frame, from any thread (as UnitySendMessage does).</summary>
		public static void Post(Action action) { lock (posted) posted.Add(action); }

		internal static AsyncOperation StartLoad(int index)
		{
			if (!scenes.ContainsKey(index)) { Debug.LogError("Level " + index + " couldn't be loaded"); return null; }
			loadingIndex = index;
			return loading = new AsyncOperation();
		}

		static List<Component> Live() => objects.SelectMany(g => g.comps).Where(c => c.live).ToList();
		static void Each(string message)
		{
			foreach (var c in Live())
			{
				var m = Method(c.GetType(), message, 0);
				if (m != null && c.live && c.started) Invoke(c, m, null);
			}
		}

		internal static void Changed(GameObject g, bool was)
		{
			if (building || was == g.activeInHierarchy) return;
			if (was) g.Deactivate(); else g.Activate();
		}

		internal static void Kill(Object o)
		{
			if (!o) return;
			if (o is GameObject g)
			{
				foreach (var c in g.comps.ToArray()) Kill(c);
				foreach (var t in g.transform.children.ToArray()) Kill(t.go);
				g.transform.Attach(null);
				g.transform.destroyed = true;
				objects.Remove(g);
			}
			else if (o is Component c)
			{
				if (c is Transform) return;
				c.Disable();
				if (c.awoken) c.Send("OnDestroy");
				StopRoutines(r => r.owner == c);
				c.go.comps.Remove(c);
			}
			o.destroyed = true;
		}

		// The first method of that name and parameter count, whatever its access, from the type up.
		internal static MethodInfo Method(Type type, string name, int parameters)
		{
			var key = (type, name, parameters);
			if (methods.TryGetValue(key, out var m)) return m;
			for (var t = type; t != null && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(x => x.Name == name && x.GetParameters().Length == parameters);
			return methods[key] = m;
		}

		// An exception is logged and the frame goes on; a method returning IEnumerator starts a coroutine.
		internal static void Invoke(Component c, MethodInfo m, object[] args)
		{
			try
			{
				if (m.Invoke(c, args) is IEnumerator e && c is MonoBehaviour mb) mb.StartCoroutine(e);
			}
			catch (Exception e) { Debug.LogException(e is TargetInvocationException t ? t.InnerException : e); }
		}
		static void Call(Action a)
		{
			try { a(); }
			catch (Exception e) { Debug.LogException(e); }
		}
		internal static void Log(LogType type, string text) => Logged?.Invoke(type, text);

		internal static Coroutine StartRoutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (!owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var co = new Coroutine { owner = owner, routine = routine };
			routines.Add(co);
			Advance(co);
			return co;
		}
		internal static void StopRoutines(Predicate<Coroutine> which)
		{
			foreach (var co in routines.Where(c => which(c))) co.done = true;
			routines.RemoveAll(which);
		}
		// Runs the routine to its next yield and decides when it may go on: phase 0 after Update, 1 at a
		// fixed step, 2 at the end of the frame; a finished nested coroutine resumes its waiter at once.
		static void Advance(Coroutine co)
		{
			if (co.done) return;
			bool more = false;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); }
			if (co.done) return;
			if (!more)
			{
				co.done = true;
				routines.Remove(co);
				if (co.waiter != null) Advance(co.waiter);
				return;
			}
			int f = Time.frameCount, t = tick;
			co.phase = 0;
			switch (co.routine.Current)
			{
				case WaitForSeconds w: float until = Time.time + w.seconds; co.ready = () => Time.frameCount > f && Time.time >= until; break;
				case WaitForFixedUpdate _: co.phase = 1; co.ready = () => tick > t; break;
				case WaitForEndOfFrame _: co.phase = 2; co.ready = () => tick > t; break;
				case Coroutine c when !c.done: c.waiter = co; co.ready = () => false; break;
				case AsyncOperation a: co.ready = () => Time.frameCount > f && a.isDone; break;
				case WWW w: co.ready = () => Time.frameCount > f && w.Wait(); break;
				default: co.ready = () => Time.frameCount > f; break;
			}
		}
		static void Resume(int phase)
		{
			tick++;
			foreach (var co in routines.ToArray()) if (!co.done && co.phase == phase && co.ready()) Advance(co);
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		/// <summary>Follows the simulated clock, unscaled, so runs repeat.</summary>
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
		public static float timeScale { get; set; } = 1f;
		public static float fixedDeltaTime { get; set; } = 0.02f;
	}

	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		public static Vector3 mousePosition { get; internal set; }
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		// A press and a release between two frames both show in the next frame.
		internal static void Set(KeyCode key, bool on)
		{
			if (on == held.Contains(key)) return;
			if (on) { held.Add(key); down.Add(key); }
			else { held.Remove(key); up.Add(key); }
		}
		internal static void EndFrame() { down.Clear(); up.Clear(); }
		internal static void Reset() { held.Clear(); EndFrame(); mousePosition = Vector3.zero; }
	}

	public static class Screen
	{
		public static int width { get; set; } = 720;
		public static int height { get; set; } = 1280;
	}

	public static class Application
	{
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static string dataPath { get; set; } = Environment.CurrentDirectory;
		public static string persistentDataPath { get; set; } = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
		public static int loadedLevel { get; internal set; } = -1;
		public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
		public static void Quit() => Engine.QuitRequested = true;
		// Builds the scene over a few frames; progress climbs to 0.9, then the scene replaces the current one.
		public static AsyncOperation LoadLevelAsync(int index) => Engine.StartLoad(index);
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static void Log(object message) => Write(LogType.Log, message);
		public static void LogWarning(object message) => Write(LogType.Warning, message);
		public static void LogError(object message) => Write(LogType.Error, message);
		public static void LogException(Exception exception) => Write(LogType.Exception, exception);
		static void Write(LogType type, object message)
		{
			string text = message == null || message is Object o && !o ? "Null" : message.ToString();
			if (type == LogType.Log) Console.WriteLine(text);
			else Console.Error.WriteLine(type + ": " + text);
			Engine.Log(type, text);
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, OSXDashboardPlayer = 4, WindowsWebPlayer = 5,
		WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Delete = 127,
		KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Menu = 319,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325
	}
}
