/*
 * One Player run goes from the title through a new game to the quit confirmation. It checks the
 * three screens, a zero exit code, the quit step in the log, and a log with no exception.
 */
using Xunit;

[Collection("Player")]
public class StartTests
{
	[Fact]
	public void TitleNewGameFirstLineAndQuitThroughTheConfirmation()
	{
		string log;
		int exitCode;
		var output = PlayerRun.Run(PlayerRun.NewSaveFolder(), "wait 3\nscreen\nclick NewGame\nwait 3\nscreen\nquit\nwait 1\nscreen\nclick Button1\nwait 2\nscreen\n", out log, out exitCode);
		var screens = output.Split(new[] { "EventSystem\n" }, System.StringSplitOptions.RemoveEmptyEntries);
		Assert.Equal(3, screens.Length);
		foreach (var button in new[] { "NewGame", "Continue", "Load", "Bonus", "Configuration", "Exit" }) {
			// The eight spaces fix the button's depth in the printed tree, and the trailing space
			// stops a longer name from matching.
			Assert.Contains("        " + button + " ", screens[0]);
		}
		Assert.Contains("Name \"ひな\"", screens[1]);
		Assert.Contains("Text \"おはよう。今日はいい天気だね。\"", screens[1]);
		Assert.Contains("Message \"ゲームを終了しますか？\"", screens[2]);
		Assert.Equal(0, exitCode);
		Assert.Contains("DoQuit2", log);
		Assert.DoesNotContain("Exception", log);
	}
}
