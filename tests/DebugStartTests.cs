using Xunit;

/// <summary>
/// J16: one menu stage opened alone, as the engine's editor opens that stage's scene (the Player's --stage), with no
/// Adventure: the stage sets itself up from Resources "Init/..." and shows itself.
/// </summary>
[Collection("Player")]
public class DebugStartTests
{
    static string RunStage(string id, string commands, out string log)
    {
        int exitCode;
        return PlayerRun.Run(PlayerRun.NewSaveFolder(), commands, out log, out exitCode, "--stage " + id);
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

    // Continue is clickable: alone, the title never sets its buttons from the save data. Both are refused.
    [Fact]
    public void TheTitleAloneCannotGoToTheGame()
    {
        string log;
        var screen = RunStage("title", "frames 2\nclick NewGame\nframes 2\nclick Continue\nframes 2\nscreen\n", out log);
        Assert.Equal(2, log.Split(new[] { "ADVから起動していない場合、ゲームに遷移することはできない" }, System.StringSplitOptions.None).Length - 1);
        Assert.Contains("title(Clone)", screen);
        Assert.DoesNotContain("Exception", log);
    }

    [Fact]
    public void AStageOpenedAloneChangesToAnotherStageByItsScene()
    {
        string log;
        var screen = RunStage("title", "frames 2\nclick Load\nframes 3\nscreen\n", out log);
        Assert.StartsWith("EventSystem\nload(Clone)\n", screen);
        Assert.DoesNotContain("Error", log);
    }

    [Fact]
    public void AnExceptionInAScriptIsLoggedAndTheProgramGoesOn()
    {
        string log;
        var screen = RunStage("load", "frames 2\nclick Q\nframes 1\nscreen\n", out log);
        Assert.Contains("Exception: System.NullReferenceException", log);
        Assert.Contains("at ADV.Stage.LoadSaveStage.PageSelectorButtonSelected", log);
        Assert.StartsWith("EventSystem\nload(Clone)\n", screen);
    }
}
