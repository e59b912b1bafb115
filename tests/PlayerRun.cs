using System;
using System.Diagnostics;
using System.IO;
using Xunit;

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
	public static string Run(string saveDir, string commands, out string log, out int exitCode)
	{
		var exe = Path.Combine(Root, "stubs/Player/bin/Debug/net48/Player.exe");
		var info = new ProcessStartInfo("mono", "\"" + exe + "\" --data \"" + Path.Combine(Root, "Assets") + "\" --save \"" + saveDir + "\"") {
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
}
