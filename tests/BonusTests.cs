using static PlayerRun;
using System;
using System.IO;
using ADV;
using ADV.IO;
using Xunit;

/// <summary>
/// The bonus stage from the title, one test a sheet, on a save folder whose anyInfos.dat (passed scenes, choice bits,
/// listened BGM, seen pictures) the game's own FileTool wrote.
/// </summary>
[Collection("Player")]
public class BonusTests
{
	const string OPEN_BONUS = "wait 2\nclick Bonus\nwait 3\n";

	static string SaveFolder(string anyInfos)
	{
		var save = PlayerRun.NewSaveFolder();
		Assert.True(FileTool.WriteString(null, Path.Combine(save, "anyInfos.dat"), Settings.BASE_KEY, anyInfos));
		return save;
	}


	// A seen key that the picture groups no longer hold comes first: the seen picture after it still counts.
	[Fact]
	public void CgSheetOpensSeenPicturesInTheOverlayAndLocksUnseenOnes()
	{
		var save = SaveFolder("{\"sceneInfoList\": {\"passedScenes\": [\"s02\"]}, \"picInfo\": {\"picSeened\": [\"hina_ev9\", \"hina_ev1\", \"room\"]}}");
		var s = Screens(PlayerRun.Run(save, OPEN_BONUS + "screen\nclick Icon1\nwait 1\nscreen\nclick Overlay\nwait 1\nscreen\nclick Overlay\nwait 1\nscreen\n"
			+ "click Group2\nwait 1\nclick Icon1\nwait 1\nscreen\nrclick Overlay\nwait 1\nscreen\n"
			+ "click Group1\nwait 1\nclick Icon1\nwait 1\nclick Overlay\nrclick Overlay\nwait 1\nscreen\n"));
		Assert.Contains("Text \"ひな\"", s[0]);
		Assert.Contains("Text \"背景\"", s[0]);
		Assert.EndsWith("image=hina_ev1", Line(s[0], "Icon1"));
		Assert.EndsWith("image=hina_ev3 (disabled)", Line(s[0], "Icon2"));
		Assert.EndsWith("image=hina_ev1", Line(s[1], "Image"));
		Assert.EndsWith("image=hina_ev2", Line(s[2], "Image"));   // a left click: the list's next picture
		Assert.Null(Line(s[3], "Overlay"));                       // after the last one the overlay closes
		Assert.EndsWith("image=room", Line(s[4], "Image"));
		Assert.Null(Line(s[5], "Overlay"));                       // a right click closes it
		Assert.NotNull(Line(s[5], "bonus(Clone)"));
		Assert.Null(Line(s[6], "Overlay"));                       // a right click while the next one loads closes it too
	}

	// With only s03 passed (not a finish scene) the title's Bonus button is off; with the finish scene s02 passed it
	// is on, and s03 is locked until passed. In the replay the recorded choice bits decide: one bit (池) is picked at
	// once; two bits (丘, whose branch jumps to s01, and ベンチ) offer only those. The script's end and the jump both
	// return to the bonus stage.
	[Fact]
	public void SceneSheetReplaysPassedScenesInOmakeModeAndReturns()
	{
		const string PASSED = "{\"sceneInfoList\": {\"passedScenes\": [{0}]}, \"choiceInfo\": {\"choices\": {\"rest\": {1}}}}";
		Assert.EndsWith("(disabled)", Line(PlayerRun.Run(SaveFolder(PASSED.Replace("{0}", "\"s03\"").Replace("{1}", "2")), "wait 2\nscreen\n"), "Bonus"));
		var s = Screens(PlayerRun.Run(SaveFolder(PASSED.Replace("{0}", "\"s02\"").Replace("{1}", "2")), OPEN_BONUS + "click Scene\nwait 1\nscreen\n"));
		Assert.EndsWith("image=s02", Line(s[0], "Icon1"));
		Assert.EndsWith("image=s03 (disabled)", Line(s[0], "Icon2"));

		string feed = "";
		for (int i = 0; i < 3; i++) {
			feed += "click ClickCatcher\nwait 1.5\nscreen\n";
		}
		s = Screens(PlayerRun.Run(SaveFolder(PASSED.Replace("{0}", "\"s02\", \"s03\"").Replace("{1}", "2")),
			OPEN_BONUS + "click Scene\nwait 1\nclick Icon2\nwait 3\nscreen\n" + feed));
		Assert.Contains("Text \"シーン回想\"", s[0]);
		foreach (var button in new[] { "Save", "Load", "QuickSave", "QuickLoad", "PreviousChoose" }) {
			Assert.EndsWith("(disabled)", Line(s[0], button));
		}
		Assert.DoesNotContain("(disabled)", Line(s[0], "Log"));
		Assert.NotNull(Array.Find(s, x => x.Contains("Text \"（池のほとりを歩いた）\"")));
		Assert.Null(Array.Find(s, x => x.Contains("ChoiceWindow")));
		Assert.NotNull(Line(s[s.Length - 1], "SceneSheet"));

		s = Screens(PlayerRun.Run(SaveFolder(PASSED.Replace("{0}", "\"s02\", \"s03\"").Replace("{1}", "5")),
			OPEN_BONUS + "click Scene\nwait 1\nclick Icon2\nwait 3\nclick ClickCatcher\nwait 1.5\nscreen\n"
			+ "click Choice(Clone)\nwait 1\n" + feed));
		var choices = Array.FindAll(s[0].Split('\n'), x => x.Trim().StartsWith("Choice(Clone)"));
		Assert.Equal(3, choices.Length);
		Assert.DoesNotContain("(disabled)", choices[0]);
		Assert.EndsWith("(disabled)", choices[1]);
		Assert.DoesNotContain("(disabled)", choices[2]);
		Assert.NotNull(Array.Find(s, x => x.Contains("Text \"（丘に登ってから家に帰った）\"")));
		Assert.NotNull(Line(s[s.Length - 1], "SceneSheet"));
	}

	// bgm02 was never heard; the movie's listened flag is an alias of bgm01's.
	[Fact]
	public void MusicSheetPlaysListenedBgmAndMoviesAndLocksTheRest()
	{
		var save = SaveFolder("{\"sceneInfoList\": {\"passedScenes\": [\"s02\"]}, \"bgmInfo\": {\"listened\": [\"menu_bgm\", \"bgm01\"]}}");
		var s = Screens(PlayerRun.Run(save, OPEN_BONUS + "click Music\nwait 1\nscreen\nclick 日常\nframes 2\nscreen\nset Volume 80\nwait 0.5\nscreen\n"
			+ "click オープニング\nwait 1\nscreen\nclick Overlay\nwait 1\nclick CG\nwait 1\nscreen\n"
			+ "click Music\nwait 1\nclick 日常\nclick オープニング\nwait 1\nscreen\n"));
		Assert.DoesNotContain("(disabled)", Line(s[0], "日常"));
		Assert.EndsWith("(disabled)", Line(s[0], "夕暮れ"));
		Assert.DoesNotContain("(disabled)", Line(s[0], "オープニング"));
		Assert.Contains("slider=50", Line(s[0], "Volume"));
		Assert.EndsWith("clip=bgm01 volume=0.5 playing", Line(s[1], "Audio"));
		Assert.Equal("BGM", Line(s[1], "BGM"));   // the game's BGM stops meanwhile
		Assert.EndsWith("clip=bgm01 volume=0.8 playing", Line(s[2], "Audio"));   // looping: past its clip's end
		Assert.EndsWith("/Assets/op.mp4 playing", Line(s[3], "Overlay"));
		Assert.Null(Line(s[4], "Overlay"));   // a click ends the movie
		Assert.Contains("clip=menu_bgm", Line(s[4], "BGM"));
		Assert.Equal("Audio", Line(s[5], "Audio"));   // a movie chosen while a track loads plays alone
	}
}
