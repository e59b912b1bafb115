using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The engine's state is global and the program's runs share the Bundles folder: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the program as README starts it (the Player with the project's start), in a process of its own because the
/// engine's state is global, feeding it commands and returning what it printed.
/// </summary>
public static class PlayerRun
{
	static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

	public static string NewSaveFolder()
	{
		var dir = Path.Combine(Path.GetTempPath(), "vn-" + Guid.NewGuid().ToString("N"), "save");
		Directory.CreateDirectory(dir);
		return dir;
	}

	/// <summary>The screen output of the commands; stderr (the log) goes to log.</summary>
	public static string Run(string saveDir, string commands, out string log, out int exitCode, string options = "")
	{
		var exe = Path.Combine(Root, "stubs/Player/bin/Debug/net48/Player.exe");
		var info = new ProcessStartInfo("mono", "\"" + exe + "\" --data \"" + Path.Combine(Root, "Assets") + "\" --save \"" + saveDir + "\" " + options) {
			RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
			UseShellExecute = false, WorkingDirectory = Root,
		};
		using (var p = Process.Start(info)) {
			var err = p.StandardError.ReadToEndAsync();
			p.StandardInput.Write(commands);
			p.StandardInput.Close();
			var output = p.StandardOutput.ReadToEnd();
			Assert.True(p.WaitForExit(120000), "the program did not end");
			log = err.Result;
			exitCode = p.ExitCode;
			return output;
		}
	}

	public static string Run(string saveDir, string commands)
	{
		string log;
		int exitCode;
		var output = Run(saveDir, commands, out log, out exitCode);
		Assert.DoesNotContain("Exception", log);
		return output;
	}

	/// <summary>The output of each `screen` command (each starts with the EventSystem root).</summary>
	public static string[] Screens(string output)
	{
		return output.Split(new[] { "EventSystem\n" }, StringSplitOptions.RemoveEmptyEntries);
	}

	/// <summary>The first line of the screen for the object of that name, or null.</summary>
	public static string Line(string screen, string name)
	{
		foreach (var line in screen.Split('\n')) {
			var text = line.Trim();
			if (text == name || text.StartsWith(name + " ")) return text;
		}
		return null;
	}
}
