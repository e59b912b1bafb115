using System;
using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>
/// J16: one menu stage opened alone, as the engine's editor opens that stage's scene (the Player's --stage), with no
/// Adventure: the stage sets itself up from Resources "Init/..." and shows itself.
/// </summary>
[Collection("Player")]
public class DebugStartTests
{
    static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));

    static string RunStage(string id, string commands, out string log)
    {
        var exe = Path.Combine(Root, "stubs/Player/bin/Debug/net48/Player.exe");
        var args = "\"" + exe + "\" --data \"" + Path.Combine(Root, "Assets") + "\" --save \"" + PlayerRun.NewSaveFolder() + "\" --stage " + id;
        var info = new ProcessStartInfo("mono", args) {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            UseShellExecute = false, WorkingDirectory = Root,
        };
        using (var p = Process.Start(info)) {
            var err = p.StandardError.ReadToEndAsync();
            p.StandardInput.Write(commands);
            p.StandardInput.Close();
            var output = p.StandardOutput.ReadToEnd();
            Assert.True(p.WaitForExit(60000), "the program did not end");
            log = err.Result;
            return output;
        }
    }

    [Theory]
    [InlineData("title", "  NewGame ")]
    [InlineData("save", "  Return ")]
    [InlineData("load", "  Return ")]
    [InlineData("system", " slider=")]
    [InlineData("bonus", "  Return ")]
    public void AMenuStageOpenedAloneSetsItselfUpAndShows(string id, string shown)
    {
        string log;
        var screen = RunStage(id, "frames 5\nscreen\n", out log);
        Assert.StartsWith("EventSystem\n" + id + "(Clone)\n", screen);
        Assert.Contains(shown, screen);
        Assert.DoesNotContain("Adventure", screen);
        Assert.DoesNotContain("Exception", log);
        Assert.DoesNotContain("Init/", log);
    }

    [Fact]
    public void TheTitleAloneCannotGoToTheGame()
    {
        string log;
        var screen = RunStage("title", "frames 2\nclick NewGame\nframes 2\nscreen\n", out log);
        Assert.Contains("ADVから起動していない場合、ゲームに遷移することはできない", log);
        Assert.Contains("title(Clone)", screen);
        Assert.DoesNotContain("Exception", log);
    }
}
