/*
 * Runs the whole player from its start through PlayerRun with a script of waits, clicks, keys and
 * screen dumps. The dumped screens are checked with Contains or the one-line Line helper. Tests of
 * what is kept run twice on one save folder, so the second run starts from what the first left
 * behind. The last test builds the character preferences directly, without the player.
 */
using static PlayerRun;
using ADV.Data;
using MyGame;
using Xunit;

/// <summary>
/// Configuration, backlog, previous choice, return to title and quit, tooltips and notifications (J5, J6, J11, J13,
/// J15), driven from the program's start.
/// </summary>
[Collection("Player")]
public class ConfigTests
{
	[Fact]
	public void ConfigurationIsKeptOnLeavingAndReadBackAtTheNextStart()
	{
		// The same folder serves both runs, so the second one reads what the first saved.
		var save = PlayerRun.NewSaveFolder();
		// Green and Blue set to 0 leave the picked normal colour red, dumped as FF0000FF; Return
		// then asks whether to save, and Button2 is the answer whose result the second run checks.
		var screens = Screens(PlayerRun.Run(save, "wait 3\nclick Configuration\nwait 3\nset TextSpeedRatio 0.5\nclick IsTextColorCommon\nclick TextColorNormal\nwait 1\nset Green 0\nset Blue 0\nwait 1\nclick PickDecide\nwait 1\nscreen\nclick Return\nwait 1\nscreen\nclick Button2\nwait 3\n"));
		Assert.Contains("TextColorNormal image=blank color=FF0000FF", screens[0]);
		Assert.Contains("Message \"変更した設定を保存しますか？\"", screens[1]);

		screens = Screens(PlayerRun.Run(save, "wait 3\nclick Configuration\nwait 3\nscreen\nclick Return\nwait 2\nclick NewGame\nwait 3\nscreen\n"));
		// The second run finds the slider at 0.5 and the common-colour toggle on, and the game's
		// first line is drawn in the red colour.
		Assert.Contains("TextSpeedRatio image=blank slider=0.5", screens[0]);
		Assert.Contains("IsTextColorCommon image=blank [on]", screens[0]);
		Assert.Contains("Text \"おはよう。今日はいい天気だね。\" color=FF0000FF", screens[1]);
	}

	[Fact]
	public void BacklogShowsTheLinesJumpsBackAndReplaysAVoice()
	{
		// F6 opens the backlog and Voice replays that line's voice; the entry named 0 then asks to
		// return to its scene, and Button1 confirms.
		var screens = Screens(PlayerRun.Run(PlayerRun.NewSaveFolder(), "wait 3\nclick NewGame\nwait 3\nclick ClickCatcher\nwait 1.5\nclick ClickCatcher\nwait 2\nkey F6\nwait 2\nclick Voice\nframes 3\nscreen\nclick 0\nwait 1\nscreen\nclick Button1\nwait 3\nscreen\n"));
		Assert.Contains("Text \"窓の外で小鳥が鳴いている。\"", screens[0]);
		Assert.Contains("Voice clip=hina_002 volume=0.72 playing", screens[0]);
		Assert.Contains("Message \"この場面に戻りますか？\"", screens[1]);
		// After the jump the backlog is gone from the screen and the scene's first line is shown
		// again.
		Assert.DoesNotContain("    History", screens[2]);
		Assert.Contains("Text \"おはよう。今日はいい天気だね。\"", screens[2]);
	}

	[Fact]
	public void PreviousChoiceIsOfferedAgainAfterTheConfirmation()
	{
		// The first F7 comes before any choice, so it brings only the notice; LeftControl held for
		// five seconds reaches the choice, and after picking it F7 offers the way back.
		var screens = Screens(PlayerRun.Run(PlayerRun.NewSaveFolder(), "wait 3\nclick NewGame\nwait 3\nkey F7\nwait 1\nscreen\nclick Button1\nwait 1\n"
			+ "hold LeftControl\nwait 5\nrelease LeftControl\nwait 1\nclick Choice(Clone)\nwait 1\nkey F7\nwait 1\nscreen\nclick Button1\nwait 3\nscreen\n"));
		Assert.Contains("Message \"前の選択肢がありません\"", screens[0]);
		Assert.Contains("Message \"前の選択肢に戻りますか？\"", screens[1]);
		Assert.Contains("Text \"（さて、どうしようかな）\"", screens[2]);
		Assert.Contains("Text \"公園に行く\"", screens[2]);
	}

	[Fact]
	public void BacklogHoldsAPlainTextLineOfAnEarlierScene()
	{
		// After F11 and Button1 lead back to the title, Continue resumes the game, and the backlog
		// holds a line from before the choice beside the later scene's line.
		var screens = Screens(PlayerRun.Run(PlayerRun.NewSaveFolder(), "wait 3\nclick NewGame\nwait 3\nhold LeftControl\nwait 5\nrelease LeftControl\nwait 1\nclick Choice(Clone)\nwait 1.5\nclick ClickCatcher\nwait 4\n"
			+ "key F11\nwait 1\nclick Button1\nwait 3\nclick Continue\nwait 4\nkey F6\nwait 2\nscreen\n"));
		Assert.Contains("Text \"窓の外で小鳥が鳴いている。\"", screens[0]);
		Assert.Contains("Text \"公園に着いたね。\"", screens[0]);
	}

	[Fact]
	public void TitleKeyReturnsToTheTitleAfterTheConfirmationWithAnAutoSave()
	{
		var screens = Screens(PlayerRun.Run(PlayerRun.NewSaveFolder(), "wait 3\nclick NewGame\nwait 3\nkey F11\nwait 1\nscreen\nclick Button1\nwait 3\nscreen\n"));
		Assert.Contains("Message \"タイトルに戻りますか？\"", screens[0]);
		Assert.Contains("title(Clone)", screens[1]);
		// The auto save made on leaving is what turns Continue on.
		Assert.DoesNotContain("Continue image=blank (disabled)", screens[1]);
	}

	[Fact]
	public void TooltipAndNotification()
	{
		var screens = Screens(PlayerRun.Run(PlayerRun.NewSaveFolder(), "wait 3\nclick NewGame\nwait 3\nhover Log\nframes 2\nscreen\nhover\nkey F5\nframes 10\nscreen\n"));
		Assert.Contains("Text \"履歴を見る\"", screens[0]);
		// 8 above the 160x40 button at (640,0) and pulled left to end at the screen's right edge: inside 1280x720
		Assert.Equal("TooltipView(Clone) pos=(597,43)", Line(screens[0], "TooltipView(Clone)"));
		// A bare hover leaves the button, so the tooltip is gone; F5 then shows the オート notice.
		Assert.DoesNotContain("TooltipView", screens[1]);
		Assert.Contains("Text \"オート\"", screens[1]);
	}

	// Reset on the Text sheet shows the default on the hidden System sheet too. The keep-or-drop prompt's ticked
	// "don't confirm" box keeps it from asking at the next quit.
	[Fact]
	public void DontSaveAtQuitKeepsTheSavedPreferences()
	{
		var save = PlayerRun.NewSaveFolder();
		// The first session saves 0.5. The second sets 0.3 and picks 800x600, then resets the Text
		// sheet and confirms with Button1, and the quit's prompts are answered with Button1 twice.
		var screens = Screens(PlayerRun.Run(save, "wait 3\nclick Configuration\nwait 3\nset TextSpeedRatio 0.5\nclick Return\nwait 1\nclick Button2\nwait 3\nclick Configuration\nwait 3\nset TextSpeedRatio 0.3\n"
			+ "click SystemTab\nclick DisplaySize_W800H600\nclick TextTab\nclick Reset\nwait 1\nclick Button1\nwait 1\nclick SystemTab\nscreen\nquit\nwait 1\nclick Button1\nwait 1\nclick Button1\nwait 1\n"));
		Assert.Contains("DisplaySize_W1280H720 image=blank [on]", screens[0]);
		Assert.Contains("DisplaySize_W800H600 image=blank [off]", screens[0]);
		screens = Screens(PlayerRun.Run(save, "wait 3\nclick Configuration\nwait 3\nscreen\nset TextSpeedRatio 0.3\nquit\nwait 1\nclick Button1\nwait 1\nscreen\n"));
		// The 0.3 of the earlier session was dropped and the saved 0.5 remains.
		Assert.Contains("TextSpeedRatio image=blank slider=0.5", screens[0]);
		Assert.Single(screens);   // the quit ends the program without the prompt
	}

	[Fact]
	public void VoiceVolumeOutsideItsRangeIsClamped()
	{
		// Values outside 0 to 1 are clamped: 1.5 reads back as 1 and -0.5 as 0.
		var prefs = new MyChrPrefs(new MyChrPrefRules(), "hina01");
		prefs.SetFloatValue(ChrPrefRules.KEY_VOICE_VOLUME, 1.5f);
		Assert.Equal(1f, prefs.voiceVolume);
		prefs.SetFloatValue(ChrPrefRules.KEY_VOICE_VOLUME, -0.5f);
		Assert.Equal(0f, prefs.voiceVolume);
	}
}
