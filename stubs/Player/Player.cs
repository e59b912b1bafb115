// Stand-in for the engine's player: not the engine. It sets the paths of Application, runs the bundle build that the
// engine's editor does, calls the project's start (MyGame.MyStart.Build) and then runs the commands that it reads on
// standard input, one a line, stepping frames between them:
//   frames N | wait SECONDS | key NAME | hold NAME | release NAME | mouse N | wheel 1 | wheel -1
//   click PATH | rclick PATH | hover PATH | hover | set PATH VALUE | screen | quit
// PATH is an object's name or the text its button shows (the first active one, depth-first), or the names from its
// root joined by '/'. Lines that start with '#' and blank lines are skipped. Tests drive the program the same way
// through Setup and Run.
//   mono stubs/Player/bin/Debug/net48/Player.exe [--data DIR] [--save DIR] [--stage ID]
// --stage ID opens that one menu stage alone (MyGame.MyStart.BuildStage), as the editor opens its scene: no Adventure.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Player
{
	static void Main(string[] args)
	{
		string data = "Assets", save = "run/save", stage = null;
		for (int i = 0; i + 1 < args.Length; i += 2) {
			if (args[i] == "--data") data = args[i + 1];
			else if (args[i] == "--save") save = args[i + 1];
			else if (args[i] == "--stage") stage = args[i + 1];
			else Console.Error.WriteLine("unknown option: " + args[i]);
		}
		Setup(data, save, stage);
		string line;
		while ((line = Console.ReadLine()) != null) {
			Console.Write(Run(line));
			if (Application.isQuitting) return;
		}
	}

	/// <summary>Sets the paths (the cache beside the save folder), builds the bundles and calls the start (of one
	/// stage alone when stage is given).</summary>
	public static void Setup(string dataDir, string saveDir, string stage = null)
	{
		Application.dataPath = Path.GetFullPath(dataDir);
		Application.persistentDataPath = Path.GetFullPath(saveDir);
		Application.temporaryCachePath = Path.Combine(Path.GetDirectoryName(Application.persistentDataPath), "cache");
		Directory.CreateDirectory(Application.persistentDataPath);
		Directory.CreateDirectory(Application.temporaryCachePath);
		BuildBundles();
		Engine.EnsureMainThread();
		if (stage != null) MyGame.MyStart.BuildStage(stage);
		else MyGame.MyStart.Build();
	}

	/// <summary>The editor's bundle build: each folder Assets/Bundles/KEY/ into Bundles/NAME beside Assets.</summary>
	static void BuildBundles()
	{
		var folder = Path.Combine(Application.dataPath, "Bundles");
		if (!Directory.Exists(folder)) return;
		var output = Path.Combine(Path.GetDirectoryName(Application.dataPath), "Bundles");
		var keys = Directory.GetDirectories(folder);
		Array.Sort(keys, StringComparer.Ordinal);
		foreach (var dir in keys) {
			var name = MyGame.MyResourceController.BundleNameObfuscator.defaultObfuscator.ConvertObfuscatedName(Path.GetFileName(dir));
			if (name != null) AssetBundle.Build(dir, Path.Combine(output, name));
		}
	}

	/// <summary>Runs one command and the frames after it; returns what it printed.</summary>
	public static string Run(string command)
	{
		command = command.Trim();
		if (command.Length == 0 || command.StartsWith("#")) return "";
		int space = command.IndexOf(' ');
		string verb = space < 0 ? command : command.Substring(0, space);
		string rest = space < 0 ? "" : command.Substring(space + 1).Trim();
		int frames = 1;
		try {
			switch (verb) {
			case "frames":
				frames = int.Parse(rest, CultureInfo.InvariantCulture);
				break;
			case "wait":
				frames = (int)Math.Round(float.Parse(rest, CultureInfo.InvariantCulture) / Time.deltaTime);
				break;
			case "key":
				Input.ReleaseKey(Key(rest));
				break;
			case "hold":
			case "release":
				Input.HoldKey(Key(rest), verb == "hold");
				break;
			case "mouse":
				Input.PressMouse(int.Parse(rest, CultureInfo.InvariantCulture));
				break;
			case "wheel":
				Input.Scroll(float.Parse(rest, CultureInfo.InvariantCulture) * 0.1f);
				break;
			case "click": {
				var go = Find(rest);
				if (go != null) PointerHost.Click(go);
				break;
			}
			case "rclick": {
				// A right click: the button's release is seen by Input in the same frame as the click.
				var go = Find(rest);
				if (go != null) {
					Input.PressMouse(1);
					PointerHost.Click(go, PointerInputModule.kMouseRightId);
				}
				break;
			}
			case "hover":
				// The pointer moves onto the object (off every object when no path is given).
				PointerHost.Hover(rest.Length == 0 ? null : Find(rest));
				break;
			case "set": {
				int last = rest.LastIndexOf(' ');
				var go = Find(rest.Substring(0, Math.Max(last, 0)).Trim());
				var slider = go == null ? null : go.GetComponent<Slider>();
				if (slider != null) slider.value = float.Parse(rest.Substring(last + 1), CultureInfo.InvariantCulture);
				else if (go != null) Console.Error.WriteLine("no slider on " + go.name);
				break;
			}
			case "screen":
				// Looking at the screen is not input: no frame runs.
				return PrintScreen();
			case "quit":
				Application.Quit();
				break;
			default:
				Console.Error.WriteLine("unknown command: " + command);
				break;
			}
		} catch (FormatException) {
			Console.Error.WriteLine("bad argument: " + command);
		} catch (Exception e) {
			// As the engine's event system, an exception thrown by a script's listener is logged and the frames go on.
			Debug.LogException(e);
		}
		if (!Application.isQuitting) {
			for (int i = 0; i < frames; i++) Engine.Step();
		}
		return "";
	}

	static KeyCode Key(string name)
	{
		KeyCode key;
		if (!Enum.TryParse(name, true, out key)) throw new FormatException();
		return key;
	}

	/// <summary>The active object at path (a name, or the names from its root joined by '/'), or null.</summary>
	static GameObject Find(string path)
	{
		var names = path.Split('/');
		foreach (var root in Engine.roots) {
			var go = names.Length == 1 ? FindByName(root.transform, path) : FindByPath(root.transform, names, 0);
			if (go != null) return go;
		}
		Console.Error.WriteLine("no active object: " + path);
		return null;
	}

	static GameObject FindByName(Transform t, string name)
	{
		if (!t.gameObject.activeInHierarchy) return null;
		if (t.name == name || Label(t) == name) return t.gameObject;
		foreach (Transform child in t) {
			var go = FindByName(child, name);
			if (go != null) return go;
		}
		return null;
	}

	/// <summary>The text that a button or toggle shows, so that one can be clicked by what it says.</summary>
	static string Label(Transform t)
	{
		var text = t.GetComponent<Selectable>() == null ? null : t.GetComponentInChildren<Text>();
		return text == null ? null : text.text;
	}

	static GameObject FindByPath(Transform t, string[] names, int i)
	{
		if (!t.gameObject.activeInHierarchy || t.name != names[i]) return null;
		if (i == names.Length - 1) return t.gameObject;
		foreach (Transform child in t) {
			var go = FindByPath(child, names, i + 1);
			if (go != null) return go;
		}
		return null;
	}

	/// <summary>The active objects as an indented tree, with what their enabled components show.</summary>
	static string PrintScreen()
	{
		var sb = new StringBuilder();
		foreach (var root in Engine.roots) Print(sb, root.transform, 0);
		return sb.ToString();
	}

	static void Print(StringBuilder sb, Transform t, int depth)
	{
		if (!t.gameObject.activeInHierarchy) return;
		sb.Append(' ', depth * 2).Append(t.name);
		if (t.localPosition.x != 0 || t.localPosition.y != 0) sb.Append(" pos=(").Append(Num(t.localPosition.x)).Append(',').Append(Num(t.localPosition.y)).Append(')');
		if (t.localScale.x != 1) sb.Append(" scale=").Append(Num(t.localScale.x));
		foreach (var c in t.GetComponents<Behaviour>()) {
			if (!c.enabled) continue;
			if (c is Text && ((Text)c).text != "") sb.Append(" \"").Append(((Text)c).text.Replace("\n", "\\n")).Append('"');
			if (c is Image) sb.Append(" image=").Append(Name(((Image)c).sprite));
			if (c is RawImage) sb.Append(" image=").Append(Name(((RawImage)c).texture));
			if (c is Toggle) sb.Append(((Toggle)c).isOn ? " [on]" : " [off]");
			if (c is Slider) sb.Append(" slider=").Append(((Slider)c).value.ToString("0.##", CultureInfo.InvariantCulture));
			if (c is Button && !((Button)c).interactable) sb.Append(" (disabled)");
			if (c is Graphic && Hex(((Graphic)c).color) != "FFFFFFFF") sb.Append(" color=").Append(Hex(((Graphic)c).color));
			if (c is AudioSource && ((AudioSource)c).clip != null) {
				var a = (AudioSource)c;
				sb.Append(" clip=").Append(a.clip.name).Append(" volume=").Append(Num(a.volume)).Append(a.isPlaying ? " playing" : " stopped");
			}
			if (c is UnityEngine.Video.VideoPlayer) sb.Append(" url=").Append(((UnityEngine.Video.VideoPlayer)c).url).Append(((UnityEngine.Video.VideoPlayer)c).isPlaying ? " playing" : " stopped");
		}
		sb.Append('\n');
		foreach (Transform child in t) Print(sb, child, depth + 1);
	}

	static string Num(float f)
	{
		return f.ToString("0.##", CultureInfo.InvariantCulture);
	}

	static string Hex(Color color)
	{
		Color32 c = color;
		return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
	}

	static string Name(UnityEngine.Object asset)
	{
		return asset == null ? "blank" : asset.name;
	}
}
