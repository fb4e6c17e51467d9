// The host's part of Unity: sets up the application, loads the scenes, runs the frame loop and turns
// typed commands into mouse and key input; `show` prints what the screen would show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static partial class Host
{
	const string Usage = "usage: dotnet run --project example -- [--scene game|editor] [--ver3] [--server URL] [--data DIR]\n"
		+ "  --server: game server (default http://127.0.0.1:8080); --data: saved data (default $HEXPUZZLE_DATA or ~/.local/share/HexPuzzle)\n"
		+ "  commands: click NAME[#N] | click X Y | type NAME TEXT (an input's text, a popup list's choice or a bar's value) | drag X1 Y1 X2 Y2 | key escape | wait SECONDS | show | quit";
	/// <summary>
	/// Seconds of game time run after opening the scene and after each input command, so the
	/// effects of the input have played out before the next line is read.
	/// </summary>
	const float Settle = 0.5f;
	/// <summary>
	/// Counts log entries of any type but Log and Warning; it is reported at exit and does not
	/// change the exit code.
	/// </summary>
	static int errors;

	// explorer.exe, which the map editor's folder button starts, is the stand-in in stubs/bin.
	static Host() => Environment.SetEnvironmentVariable("PATH", Path.Combine(RepoRoot(), "stubs", "bin") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

	/// <summary>
	/// Returns 0 after a run or for --help, and 2 for any other unknown or incomplete option.
	/// </summary>
	static int Main(string[] args)
	{
		string scene = "game", server = "http://127.0.0.1:8080";
		string data = Environment.GetEnvironmentVariable("HEXPUZZLE_DATA");
		if (string.IsNullOrEmpty(data)) data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "HexPuzzle");
		for (int i = 0; i < args.Length; i++)
		{
			// next is null after the last argument, so an option needing a value falls to the
			// default case and prints the usage.
			string next = i + 1 < args.Length ? args[i + 1] : null;
			switch (args[i])
			{
				// --scene accepts only game or editor; any other value also ends in the usage.
				case "--scene" when next == "game" || next == "editor": scene = args[++i]; break;
				case "--ver3": Ver3 = true; break;
				case "--server" when next != null: server = args[++i]; break;
				case "--data" when next != null: data = args[++i]; break;
				default: Console.Error.WriteLine(Usage); return args[i] == "--help" ? 0 : 2;
			}
		}
		HttpSocket._baseUrl = server;
		Application.platform = RuntimePlatform.Android;
		Application.dataPath = Path.Combine(RepoRoot(), "src");
		Application.persistentDataPath = data;
		// Hooked before the scene opens, so errors logged while loading are counted too.
		Engine.Logged += (type, text) => { if (type != LogType.Log && type != LogType.Warning) errors++; };
		Console.WriteLine("host: scene " + scene + (Ver3 ? " (ver3)" : "") + ", server " + server + ", data " + data);
		Open(scene);
		Engine.Run(Settle);
		// Stops on quit (Command returns false), at end of input, or once the game has asked to
		// quit.
		for (string line; !Engine.QuitRequested && (line = Console.ReadLine()) != null;)
			if (!Command(line.Trim())) break;
		if (Engine.QuitRequested) Console.WriteLine("host: the game quit");
		if (errors > 0) Console.WriteLine("host: " + errors + " errors logged");
		return 0;
	}

	/// <summary>Registers the scenes and opens one as Unity's player does: the game through the loading scene
	/// (0, which loads 1), or the editor scene (2).</summary>
	public static void Open(string scene)
	{
		Engine.RegisterScene(0, LoadingScene);
		Engine.RegisterScene(1, GameScene);
		Engine.RegisterScene(2, EditorScene);

		if (scene == "editor") Engine.LoadScene(2);
		else
		{
			Engine.LoadScene(0);
			string shown = null;
			// Steps one frame at a time until scene 0 has loaded another level, printing the
			// loading label only when its text changes, so each message appears once.
			while (Application.loadedLevel == 0)
			{
				Engine.Step();
				var label = GameObject.Find("StartLoadLabel");
				if (label && label.GetComponent<UILabel>().text != shown) Console.WriteLine("loading " + (shown = label.GetComponent<UILabel>().text));
			}
			Console.WriteLine("scene 1 loaded");
		}
	}

	// The folder of src/ is found from the folder that holds Game.slnx, above the build output.
	public static string RepoRoot()
	{
		// Walks up from the build output folder; when no folder above holds Game.slnx, the current
		// directory is used.
		for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
			if (File.Exists(Path.Combine(d.FullName, "Game.slnx"))) return d.FullName;
		return Environment.CurrentDirectory;
	}

	public static bool Command(string line)
	{
		// Blank lines and lines starting with # run no frames and are not echoed.
		if (line.Length == 0 || line.StartsWith("#")) return true;
		Console.WriteLine("> " + line);
		var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		// f has one entry per word after the command, NaN where a word is not a number: "click 10
		// 20" gives {10, 20}, and "click MapBtnLoad" gives {NaN}, which picks the by-name case
		// through its length of 1.
		var f = words.Skip(1).Select(w => float.TryParse(w, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : float.NaN).ToArray();
		switch (words[0])
		{
			case "quit": return false;
			case "show": Show(); return true;
			// wait returns before the Settle run, so it advances exactly the given seconds.
			case "wait" when f.Length == 1 && f[0] >= 0: Engine.Run(f[0]); return true;
			// A NaN in either coordinate makes the sum NaN, which sends the line to the usage.
			case "click" when f.Length == 2 && !float.IsNaN(f[0] + f[1]): Press(new Vector3(f[0], f[1]), new Vector3(f[0], f[1]), 0); break;
			case "click" when f.Length == 1:
				var clicked = Find(words[1]);
				if (clicked) Press(ScreenPos(clicked), ScreenPos(clicked), 0);
				break;
			// Six in-between moves, so the drag spans eight frames from press to release.
			case "drag" when f.Length == 4 && !float.IsNaN(f.Sum()): Press(new Vector3(f[0], f[1]), new Vector3(f[2], f[3]), 6); break;
			case "type" when words.Length >= 2:
				var target = Find(words[1]);
				// The text is all that follows the name, inner spaces kept; the search starts at
				// index 4, after "type", so the name is not found inside the command word: "type
				// MapFileName my map" gives "my map".
				string text = line.Substring(line.IndexOf(words[1], 4) + words[1].Length).Trim();
				if (!target) break;
				if (target.GetComponent<UIInput>() is UIInput input)
				{
					input.value = text;
					// Submit runs the input's submit delegates, as pressing Enter would.
					input.Submit();
				}
				else if (target.GetComponent<UIPopupList>() is UIPopupList popup) popup.value = text;
				else if (target.GetComponent<UIProgressBar>() is UIProgressBar bar && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value)) bar.value = value;
				else Console.WriteLine(words[1] + " takes no such text");
				break;
			// The key name is parsed ignoring case, so "key escape" gives KeyCode.Escape; the key
			// is down for one frame and up on the next.
			case "key" when words.Length == 2 && Enum.TryParse<KeyCode>(words[1], true, out var key):
				Engine.SetKey(key, true);
				Engine.Step();
				Engine.SetKey(key, false);
				Engine.Step();
				break;
			// Unknown or malformed commands print the usage and run no frames.
			default: Console.WriteLine(Usage); return true;
		}
		// Reached after click, drag, type and key, even when the named object was not found.
		Engine.Run(Settle);
		return true;
	}

	// The Nth (NAME#N, from 1) active object of that name, in creation order.
	static GameObject Find(string spec)
	{
		// at > 0 keeps a name that starts with # whole, and a suffix that is not a number leaves
		// the whole spec as the name: "LobbyName#3" gives LobbyName and 3.
		int at = spec.LastIndexOf('#'), n = 1;
		string name = at > 0 && int.TryParse(spec.Substring(at + 1), out n) ? spec.Substring(0, at) : spec;
		// Math.Max makes #0, a negative number or an unparsed suffix (n left at 0) pick the first
		// match.
		var g = Engine.Objects.Where(o => o.activeInHierarchy && o.name == name).Skip(Math.Max(n, 1) - 1).FirstOrDefault();
		if (!g) Console.WriteLine("no active object " + spec);
		return g;
	}

	// Presses the left button at from, moves to to over the given frames, releases.
	static void Press(Vector3 from, Vector3 to, int moves)
	{
		Engine.SetMouse(from.x, from.y);
		Engine.SetMouseButton(0, true);
		Engine.Step();
		// With moves at 0 the loop is skipped, so a click is a press frame and a release frame at
		// one point; with 6, the pointer visits 1/6 to 6/6 of the way.
		for (int i = 1; i <= moves; i++)
		{
			var p = Vector3.Lerp(from, to, (float)i / moves);
			Engine.SetMouse(p.x, p.y);
			Engine.Step();
		}
		Engine.SetMouse(to.x, to.y);
		Engine.SetMouseButton(0, false);
		Engine.Step();
	}

	// Screen pixels (origin bottom left) of the object's collider centre, or of the object.
	static Vector3 ScreenPos(GameObject g)
	{
		var box = g.GetComponent<BoxCollider>();
		// The collider centre is in local space, so it is transformed to world space before
		// projecting.
		var world = box != null ? g.transform.TransformPoint(box.center) : g.transform.position;
		var s = UICamera.mainCamera.WorldToScreenPoint(world);
		// Rounded to whole pixels, so a printed position can be typed back as click X Y.
		return new Vector3(Mathf.Round(s.x), Mathf.Round(s.y), 0);
	}

	// Each active object under the UI root, and below it (indented) each active object that shows
	// something or holds one that does; a child showing only itself follows its parent's line after
	// "|". NAME#N tells apart clickable objects of the same name.
	static void Show()
	{
		// seen counts the clickable active objects of each name; index holds each one's ordinal
		// among them, from 1.
		var seen = new Dictionary<string, int>();
		var index = new Dictionary<GameObject, int>();
		foreach (var g in Engine.Objects.Where(o => o.activeInHierarchy && o.GetComponent<Collider>() != null))
			index[g] = seen[g.name] = seen.TryGetValue(g.name, out var k) ? k + 1 : 1;
		// Only children of UI Root that are themselves active start a tree, each printed as a
		// "[Name]" line at depth 0.
		foreach (Transform panel in GameObject.Find("UI Root").transform)
			if (panel.gameObject.activeSelf) Print(Tree(panel.gameObject), 0, "");
		// A child is kept only if it shows something or has kept children, so empty branches
		// vanish; #n is added only to clickable objects whose name more than one clickable object
		// shares.
		Node Tree(GameObject g) => new Node
		{
			Name = index.TryGetValue(g, out int n) && seen[g.name] > 1 ? g.name + "#" + n : g.name,
			What = Describe(g),
			Click = g.GetComponent<Collider>() != null,
			Kids = g.transform.Cast<Transform>().Where(c => c.gameObject.activeSelf).Select(c => Tree(c.gameObject))
				.Where(c => c.What.Length > 0 || c.Kids.Count > 0).ToList()
		};
	}
	class Node { public string Name, What; public bool Click; public List<Node> Kids; }
	static void Print(Node n, int depth, string path)
	{
		// At depth 0 nothing is folded; deeper, a childless child without a collider joins its
		// parent's line.
		var leaves = n.Kids.Where(k => depth > 0 && k.Kids.Count == 0 && !k.Click).ToList();
		var rest = n.Kids.Except(leaves).ToList();
		// A node that shows nothing, has no leaves and exactly one other child is folded into that
		// child's path: X with only child Y prints as X/Y at the same depth.
		if (depth > 0 && n.What.Length == 0 && leaves.Count == 0 && rest.Count == 1) { Print(rest[0], depth, path + n.Name + "/"); return; }
		string line = string.Join(" | ", leaves.Select(k => k.Name + " " + k.What).Prepend(n.What).Where(s => s.Length > 0));
		// The trailing colon marks a node that shows nothing itself but carries leaves on its
		// line.
		string name = depth == 0 ? "[" + n.Name + "]" : new string(' ', 2 * depth) + path + n.Name + (n.What.Length == 0 && leaves.Count > 0 ? ":" : "");
		Console.WriteLine((name + " " + line).TrimEnd());
		foreach (var k in rest) Print(k, depth + 1, "");
	}

	/// <summary>
	/// Parts are appended in a fixed order; rotation and scale are added only if some widget part
	/// is already present, and a position only for objects with a box collider or a cursor.
	/// </summary>
	static string Describe(GameObject g)
	{
		var parts = new List<string>();
		// The size is printed only when it differs from 16.
		if (g.GetComponent<UILabel>() is UILabel label) parts.Add("\"" + label.text?.Replace("\n", "\\n") + "\"" + (label.fontSize != 16 ? " size=" + label.fontSize : ""));	// the lobby marks the player's row by size
		if (g.GetComponent<UISprite>() is UISprite sprite) parts.Add("sprite=\"" + sprite.spriteName + "\"");
		if (g.GetComponent<UITexture>() is UITexture tex) parts.Add(tex.mainTexture ? "texture " + tex.mainTexture.width + "x" + tex.mainTexture.height : "texture none");
		if (g.GetComponent<UIToggle>() is UIToggle toggle) parts.Add(toggle.value ? "[x]" : "[ ]");
		if (g.GetComponent<UIProgressBar>() is UIProgressBar bar) parts.Add("value=" + bar.value.ToString("0.00", CultureInfo.InvariantCulture));
		if (g.GetComponent<UIInput>() is UIInput input) parts.Add("input=\"" + input.value + "\"");
		if (g.GetComponent<UIPopupList>() is UIPopupList popup) parts.Add("popup=\"" + popup.value + "\"");
		if (g.GetComponent<UIButtonColor>() is UIButtonColor button && button.state != UIButtonColor.State.Normal) parts.Add(button.state.ToString().ToLower());
		float z = g.transform.localEulerAngles.z;
		// Angles within half a degree of 0 or 360 count as unrotated.
		if (parts.Count > 0 && z > 0.5f && z < 359.5f) parts.Add("rot=" + z.ToString("0", CultureInfo.InvariantCulture));
		float scale = g.transform.localScale.x;	// a hinted cell pulses, a dying one shrinks
		if (parts.Count > 0 && Mathf.Abs(scale - 1) > 0.01f) parts.Add("scale=" + scale.ToString("0.00", CultureInfo.InvariantCulture));
		var box = g.GetComponent<BoxCollider>();
		if (box != null || g.GetComponent<UICursor>() != null)
		{
			var p = ScreenPos(g);
			// && binds tighter than ||: "off" when the box collider is disabled, or when any
			// UIButtonColor or ClickEventButton on the object is disabled.
			bool off = box != null && !box.enabled || g.GetComponents<Behaviour>().Any(b => (b is UIButtonColor || b is ClickEventButton) && !b.enabled);
			parts.Add("@(" + p.x + "," + p.y + ")" + (off ? " off" : ""));
		}
		return string.Join(" ", parts);
	}
}
