/*
 * Checks the script table's parsing in process and whole playback runs in the Player.
 * PlaybackRuleTests builds a CSVScript from a fixed header plus a test's rows, catching
 * Console.Error so that refused rows can be matched by their message. PlaybackTests sends command
 * text to the Player through PlayerRun, splits the printed output into one entry per screen
 * command, and checks single object lines through Line. The static import lets Screens and Line be
 * called unqualified. Player runs share the "Player" collection, and test parallelization is
 * turned off for the assembly, so they run one at a time.
 */
using static PlayerRun;
using System;
using System.IO;
using ADV.Anim;
using ADV.Resource;
using ADV.Script;
using ADV.Stage;
using Xunit;

/// <summary>
/// The script table's rules that playback rests on: where a jump lands, the key a chr_pat row asks for, rows refused.
/// </summary>
public class PlaybackRuleTests
{
	/// <summary>
	/// Every text and name key is enabled and resolves to the key itself, so labels come straight
	/// from the CSV cells. Character keys are chr, mode and pat joined by slashes: "hina01", an
	/// empty mode and "normal" give "hina01//normal".
	/// </summary>
	class Getter : IResourceGetter
	{
		public string initialSceneKey { get { return "s1"; } }
		public bool IsTextKeyEnabled(string key) { return true; }
		public string TextWithKey(string key, ADV.Script.Script.TextType textType) { return key; }
		public bool IsNameKeyEnabled(string key) { return true; }
		public string NameWithKey(string key) { return key; }
		public string CreateCharacterResourceKey(string chr, string mode, string pat) { return chr + "/" + mode + "/" + pat; }
	}

	/// <summary>
	/// These three header rows come before every test's rows, and the script row names s1, the
	/// getter's initial scene. Where each row is one command, a test's first row is command 3,
	/// which is why the chr_mode test reads 4, 6 and 8 and the stage_anim test reads 3.
	/// </summary>
	const string HEAD = ",script,s1\n,stage_init\n,stage_change,fade_cross\n";

	/// <summary>
	/// Returns null for refused content. The parser's error output is collected in log for the
	/// caller to match.
	/// </summary>
	static CSVScript Create(string rows, out string log)
	{
		var err = new StringWriter();
		var stderr = Console.Error;
		// The swap must come before any parsing so that every message written during creation
		// lands in err.
		Console.SetError(err);
		try {
			// Each stage animation request is answered with the builtin stage animater manager for
			// that builtin id and id, taken from the out parameter.
			var stageAnimations = AnimationManager.Create(delegate (string builtinId, string id) {
				AnimaterManager manager;
				StageAnimaterManager.CreateBuiltinStageAnimaterManager(builtinId, id, out manager);
				return manager;
			});
			return CSVScript.CreateWithCSVContent(HEAD + rows, new Getter(), null, stageAnimations);
		} finally {
			// The finally restores the real stream first and then fills log, so log is set even
			// when creation throws.
			Console.SetError(stderr);
			log = err.ToString();
		}
	}

	[Fact]
	public void ALabelAfterBlankAndCommentRowsNamesItsOwnCommand()
	{
		string log;
		var script = Create(",name,a\n\n# comment\n,,# comment\nL1,goto,L2\n\nL2,label\n", out log);
		// L1 is a goto whose dataLabel is L2. Looking up L2 and reading that command's indexLabel
		// must give "L2", so the lookup lands on the label row itself and not on the blank or
		// comment rows before it.
		Assert.Equal("L2", script.CommandAt(script.IndexWithIndexLabel(script.CommandAt(script.IndexWithIndexLabel("L1")).dataLabel)).indexLabel);
	}

	[Fact]
	public void ChrModeChangesTheKeyOfLaterPatterns()
	{
		string log;
		// Trace: chr_pat at 4 has no mode, giving "hina01//normal". chr_mode casual makes 6
		// "hina01/casual/normal". chr_mode with the word null clears the mode again, so 8 is back
		// to "hina01//normal".
		var script = Create(",chr,A,hina01\n,chr_pat,A,normal\n,chr_mode,A,casual\n,chr_pat,A,normal\n,chr_mode,A,null\n,chr_pat,A,normal\n", out log);
		Assert.Equal("hina01//normal", script.CommandAt(4).resourceLabel);
		Assert.Equal("hina01/casual/normal", script.CommandAt(6).resourceLabel);
		Assert.Equal("hina01//normal", script.CommandAt(8).resourceLabel);
	}

	/// <summary>
	/// Three refused rows: a chr_pat time that is not a number, a negative time, and a switch whose
	/// first branch target is empty. Create returns null and the log carries the given message.
	/// </summary>
	[Theory]
	[InlineData(",chr,A,hina01\n,chr_pat,A,smile,abc", "時間 abc が数値ではない")]
	[InlineData(",chr,A,hina01\n,chr_pat,A,smile,-1", "時間 -1 が負であることは許されない")]
	[InlineData("s,switch,v,,L2", "分岐先1が空")]
	public void AMalformedRowIsRefused(string rows, string error)
	{
		string log;
		Assert.Null(Create(rows, out log));
		Assert.Contains(error, log);
	}

	[Fact]
	public void StageAnimDefaultTakesTheDefaults()
	{
		string log;
		var script = Create(",stage_anim,swing,default\n", out log);
		// Assert.Same passes only if PrepareDefaultAnimationParams hands back the very object the
		// command stored, not an equal copy.
		Assert.Same(script.CommandAt(3).animaterManager.PrepareDefaultAnimationParams(), script.CommandAt(3).animationParams);
	}
}

/// <summary>
/// The scenario from the title (README start command): the sample scenes played through, the text feed and modes, and
/// choices.
/// </summary>
[Collection("Player")]
public class PlaybackTests
{
	/// <summary>
	/// Waits for the title, clicks NewGame, and waits again so the first line has appeared before a
	/// test's own commands run.
	/// </summary>
	const string NEW_GAME = "wait 3\nclick NewGame\nwait 3\n";

	/// <summary>
	/// Read from three folders above the test output folder, so the file is shared with the README
	/// start command rather than copied into the build.
	/// </summary>
	static readonly string PLAYBACK = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "../../../playback.txt"));

	// tests/playback.txt, the input kept for the README start command; its comments name what each screen shows.
	[Fact]
	public void BothScenesPlayThroughToTheTitle()
	{
		// The two-argument Run also fails the test when the log contains "Exception". Each screen
		// command in the input yields one entry.
		var s = Screens(PlayerRun.Run(PlayerRun.NewSaveFolder(), PLAYBACK));
		// An exact count, so a lost or extra screen shifts no later index unnoticed.
		Assert.Equal(27, s.Length);
		Assert.Equal("BGM clip=bgm01 volume=0.63 playing", Line(s[1], "BGM"));   // looping: past its clip's end
		Assert.NotNull(Line(s[1], "Background image=room"));
		Assert.Equal("A pos=(0,-360)", Line(s[1], "A"));
		Assert.Equal("hina01/normal image=normal", Line(s[1], "hina01/normal"));
		Assert.Equal("Name \"ひな\"", Line(s[1], "Name"));
		Assert.Equal("Text \"おはよう。今日はいい天気だね。\"", Line(s[1], "Text"));
		Assert.Equal("Text \"窓の外で小鳥が鳴いている。\"", Line(s[2], "Text"));   // after a comment and a blank row
		Assert.Null(Line(s[2], "Name"));
		Assert.NotEqual("A pos=(0,-360)", Line(s[3], "A"));                     // pop, hover, shudder
		Assert.Equal("Voice clip=hina_002 volume=0.72 playing", Line(s[3], "Voice"));
		Assert.Equal("Loop clip=bird volume=0.36 playing", Line(s[3], "Loop"));
		Assert.Equal("Voice clip=hina_002 volume=0.72 playing", Line(s[4], "Voice"));   // F1
		Assert.Equal("Loop clip=bird volume=0.36 playing", Line(s[4], "Loop"));   // looping until se Stop
		// A bare name is what Line returns for an object printed with nothing after it: here the
		// loop channel, with no clip left.
		Assert.Equal("Loop", Line(s[5], "Loop"));
		Assert.Contains("color=", Line(s[5], "hina01/smile"));                  // crossFade
		Assert.Equal("hina01/casual/normal image=normal", Line(s[7], "hina01/casual/normal"));   // chr_mode
		Assert.NotEqual(Line(s[6], "A"), Line(s[7], "A"));                      // move
		Assert.EndsWith("image=mark01", Line(s[8], "CharacterMark(Clone)"));
		Assert.Equal("A pos=(320,-359.6) scale=1.2", Line(s[9], "A"));          // move to the right, up, zoom
		Assert.Null(Line(s[10], "A"));                                          // fadeout, chr_delete
		Assert.Equal("Name \"わたし\"", Line(s[10], "Name"));                   // a mono line with a voice
		// Passing the whole text as the name finds this option's line among several Text lines,
		// since Line returns only the first match.
		Assert.Equal("Text \"家にいる\"", Line(s[11], "Text \"家にいる\""));
		Assert.Equal("Text \"（公園に行こう）\"", Line(s[12], "Text"));
		Assert.Null(Line(s[12], "Name"));
		Assert.NotNull(Line(s[13], "Background image=park"));                  // goto s02
		Assert.Equal("Text \"公園に着いたね。\"", Line(s[14], "Text"));
		Assert.Equal("Voice", Line(s[14], "Voice"));                            // a voice stops at its end
		Assert.Equal("Once clip=bird volume=0.58 playing", Line(s[15], "Once"));
		Assert.StartsWith("SceneStage 1 pos=(", Line(s[15], "SceneStage 1"));  // vswing, swing
		Assert.Equal("RawImageStageAnim(Clone) image=blank color=FFCC00FF", Line(s[16], "RawImageStageAnim(Clone) image=blank"));
		Assert.StartsWith("RawImageStageAnim(Clone) image=cover01", Line(s[16], "RawImageStageAnim(Clone) image=cover01"));
		Assert.Equal("Once clip=bird volume=0.58 stopped", Line(s[16], "Once"));   // once: stops at its end
		Assert.NotNull(Line(s[16], "CinemaScopeTop"));
		Assert.StartsWith("Text scale=", Line(s[16], "Text"));                  // fontScale
		Assert.NotEqual("TextWindow pos=(0,-360) image=blank", Line(s[16], "TextWindow"));
		Assert.NotNull(Line(s[17], "Background scale=1.5 image=hina_ev1"));   // zoom, evbg
		Assert.Equal("Text \"（来てよかった）\"", Line(s[17], "Text"));
		Assert.NotNull(Line(s[18], "Background image=blank"));                 // *white
		Assert.StartsWith("Stage0Image scale=", Line(s[18], "Stage0Image"));    // scale_in
		Assert.NotNull(Line(s[19], "Background image=blank color=000000FF"));   // *black
		Assert.Null(Line(s[20], "TextWindow"));                                 // textWindowHidden=true
		Assert.Equal("BGM", Line(s[21], "BGM"));
		Assert.EndsWith("/Assets/op.mp4 playing", Line(s[22], "SceneStage 4"));
		Assert.DoesNotContain("scale=", Line(s[22], "Stage0Image"));          // the image that scale_out shrank
		Assert.Equal("BGM clip=bgm01 volume=0.63 playing", Line(s[23], "BGM"));
		Assert.Equal("Text \"帰る\"", Line(s[23], "Text \"帰る\""));
		Assert.Equal("Text \"（日が暮れるまでここにいよう）\"", Line(s[24], "Text"));
		Assert.NotNull(Line(s[26], "NewGame"));
		Assert.Equal("BGM clip=menu_bgm volume=0.63 playing", Line(s[26], "BGM"));
	}

	[Fact]
	public void AGotoStarEndsTheScriptWhereItStands()
	{
		var save = PlayerRun.NewSaveFolder();
		// The copy sits beside the save folder inside this run's own unique temp folder, so the
		// shared Assets stay untouched.
		var data = Path.Combine(Path.GetDirectoryName(save), "Assets");
		var assets = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../Assets"));
		foreach (var file in Directory.GetFiles(assets, "*", SearchOption.AllDirectories)) {
			// Adding 1 to the root's length also drops the separator, leaving the path relative to
			// the Assets root.
			var copy = Path.Combine(data, file.Substring(assets.Length + 1));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.Copy(file, copy);
		}
		// The added row comes after the scene's last row. The test passes only if no screen ever
		// shows it and the run still reaches the title at screen 26.
		File.AppendAllText(Path.Combine(data, "Bundles/s02/s02.csv"), "t10,mono,（まだ続く）\n");
		string log;
		int exitCode;
		// The extra --data is appended after the default one that Run always passes. This overload
		// does not check the log for exceptions.
		var s = Screens(PlayerRun.Run(save, PLAYBACK, out log, out exitCode, "--data \"" + data + "\""));
		Assert.DoesNotContain("まだ続く", string.Concat(s));
		Assert.NotNull(Line(s[26], "NewGame"));
	}

	[Fact]
	public void TextFeedsAndModesFollowTheKeysAndButtons()
	{
		// Fourteen screen commands give s[0] through s[13]. Each wait gives the Player time to
		// finish a feed or transition before the next input or screen.
		var s = Screens(PlayerRun.Run(PlayerRun.NewSaveFolder(), NEW_GAME
			+ "key Return\nwait 0.2\nscreen\n"
			+ "click ClickCatcher\nwait 0.2\nwheel -1\nwait 0.2\nscreen\n"
			+ "key F1\nscreen\n"
			+ "key Escape\nwait 0.2\nscreen\nkey Backspace\nwait 0.2\nkey Space\nwait 0.2\nscreen\nkey Space\nwait 0.2\n"
			+ "mouse 1\nwait 0.2\nscreen\nclick ClickCatcher\nwait 0.2\n"
			+ "key F5\nwait 0.8\nscreen\nmouse 3\nwait 1\nscreen\n"
			+ "key F4\nwait 0.5\nscreen\nkey F4\nwait 0.2\n"
			+ "mouse 4\nwait 0.5\nscreen\nclick Button1\nwait 0.5\n"
			+ "mouse 2\nwait 1.5\nscreen\nmouse 1\nwait 1.5\n"
			+ "hold LeftControl\nwait 1.5\nrelease LeftControl\nscreen\n"
			+ "click Choice(Clone)\nwait 0.5\nkey F11\nwait 0.5\nclick Button1\nwait 2\nclick NewGame\nwait 2.5\nscreen\n"
			+ "key F10\nwait 1.5\nclick IsKeyAlreadyTextSkipAutomatic\nclick Return\nwait 0.3\nclick Button2\nwait 1.5\n"
			+ "click ClickCatcher\nwait 1.5\nscreen\n"));
		Assert.Equal("Text \"窓の外で小鳥が鳴いている。\"", Line(s[0], "Text"));   // Return
		Assert.Equal("Text \"ちょっと待ってね。\"", Line(s[1], "Text"));           // a click, wheel-down
		Assert.Equal("Voice clip=hina_002 volume=0.72 playing", Line(s[2], "Voice"));   // F1
		Assert.Null(Line(s[3], "TextWindow"));                                  // Esc
		Assert.Null(Line(s[4], "TextWindow"));                                  // Backspace shows it, Space hides it
		Assert.Null(Line(s[5], "TextWindow"));                                  // Space shows it, a right click hides it
		Assert.Equal("Text \"着替えてきたよ。\"", Line(s[6], "Text"));            // a left click shows it; F5 goes on alone
		Assert.Equal("Text \"オート\"", Line(s[6], "Text \"オート\""));
		Assert.Equal("Auto image=blank color=999999FF", Line(s[6], "Auto"));
		Assert.Null(Line(s[7], "NotificationView(Clone)"));                     // mouse 3 ends auto mode
		Assert.Equal("Auto image=blank", Line(s[7], "Auto"));
		Assert.Equal("Text \"スキップ\"", Line(s[8], "Text \"スキップ\""));       // F4: the unread line stays
		Assert.Equal("Text \"着替えてきたよ。\"", Line(s[8], "Text"));
		Assert.Equal("Skip image=blank color=999999FF", Line(s[8], "Skip"));
		Assert.Equal("Skip image=blank", Line(s[9], "Skip"));                   // F4 again
		Assert.Equal("Message \"前の選択肢がありません\"", Line(s[9], "Message"));   // mouse 4
		Assert.NotNull(Line(s[10], "system(Clone)"));                           // mouse 2
		Assert.Null(Line(s[11], "system(Clone)"));                              // a right click leaves it
		Assert.Equal("Text \"公園に行く\"", Line(s[11], "Text \"公園に行く\""));   // Ctrl held
		Assert.Equal("Text \"おはよう。今日はいい天気だね。\" color=FFFF00FF", Line(s[12], "Text"));   // read
		Assert.Equal("Text \"（さて、どうしようかな）\" color=FFFF00FF", Line(s[13], "Text"));      // read lines skipped
		Assert.Null(Line(s[13], "NotificationView(Clone)"));
	}

	// Only the first option can be clicked: the Player clicks the first of the buttons, which all have one name.
	[Fact]
	public void TheSwitchFollowsTheChosenOption()
	{
		// The first Ctrl hold skips up to the first choice, and the longer second hold reaches the
		// second choice. s[0] and s[1] then show the line each chosen branch leads to.
		var s = Screens(PlayerRun.Run(PlayerRun.NewSaveFolder(), NEW_GAME
			+ "hold LeftControl\nwait 1.5\nrelease LeftControl\nclick 家にいる\nwait 0.5\nscreen\n"
			+ "hold LeftControl\nwait 5\nrelease LeftControl\nclick 帰る\nwait 0.5\nscreen\n"));
		Assert.Equal("Text \"（やっぱり公園に行こう）\"", Line(s[0], "Text"));
		Assert.Equal("Text \"（そろそろ帰ろう）\"", Line(s[1], "Text"));
	}
}
