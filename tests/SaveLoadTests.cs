/*
 * Tests saving and loading by starting the Player through PlayerRun.Run with a script of commands,
 * cutting its output into screens and checking lines in them. Each test makes a save folder of its
 * own and mostly starts the program twice on it, so the second start shows what the first one
 * wrote. The constants and Repeat build the command scripts, and Slot cuts one save slot out of a
 * screen. One test writes anyInfos.dat directly with FileTool before the start, and the last one
 * calls the preferences code without the Player.
 */
using static PlayerRun;
using System;
using System.IO;
using ADV;
using ADV.IO;
using MyGame;
using Xunit;

/// <summary>
/// Quick save and load, auto save, the save and load screens, Continue and the read records (J7-J10, J14), driven
/// from the program's start, each on a save folder of its own that a second start finds again.
/// </summary>
[Collection("Player")]
public class SaveLoadTests
{
	/// <summary>
	/// Each command ends with a newline, so these constants can be joined in any order into one
	/// script.
	/// </summary>
	const string NEW_GAME = "wait 2\nclick NewGame\nwait 3\n";
	const string TO_CHOICE = "hold LeftControl\nwait 3\nrelease LeftControl\n";
	const string NEXT_LINE = "click ClickCatcher\nwait 1.5\n";
	/// <summary>
	/// LINE1 and LINE2 are the first two lines as the Text object prints them; the CAPTION
	/// constants are the same texts as a slot's Caption on the save and load screens.
	/// </summary>
	const string LINE1 = "Text \"おはよう。今日はいい天気だね。\"";
	const string LINE2 = "Text \"窓の外で小鳥が鳴いている。\"";
	const string CAPTION1 = "Caption \"おはよう。今日はいい天気だね。\"";
	const string CAPTION2 = "Caption \"窓の外で小鳥が鳴いている。\"";

	/// <summary>The screen lines of the slot at index (0 = the first) of the shown page.</summary>
	static string Slot(string screen, int index)
	{
		// Piece 0 is everything before the first slot, so the slot at index i is piece i + 1; an
		// index past the shown slots throws.
		var slots = screen.Split(new[] { "SaveInfoView(Clone)" }, StringSplitOptions.None);
		var slot = slots[index + 1];
		// The slot's text stops at the first "Functions"; with none, the rest of the screen counts
		// as the slot's.
		int end = slot.IndexOf("Functions");
		return end < 0 ? slot : slot.Substring(0, end);
	}

	/// <summary>
	/// Joins count copies, so a count of 0 gives ""; Repeat("click NextPage\n", 7) gives seven page
	/// turns.
	/// </summary>
	static string Repeat(string command, int count)
	{
		string result = "";
		for (int i = 0; i < count; i++) {
			result += command;
		}
		return result;
	}

	[Fact]
	public void QuickSaveAndQuickLoadWithItsConfirmation()
	{
		var save = PlayerRun.NewSaveFolder();
		var s = Screens(PlayerRun.Run(save, NEW_GAME + "key F2\nwait 1\nscreen\n" + NEXT_LINE
			+ "key F3\nwait 1\nclick Cancel\nwait 1\nscreen\nkey F3\nwait 1\nscreen\nclick Button1\nwait 2\nscreen\n"));
		Assert.Contains("Text \"クイックセーブしました\"", s[0]);
		Assert.Contains(LINE2, s[1]);
		Assert.DoesNotContain("AlertController", s[1]);
		Assert.Contains("Message \"ロードしますか？\"", s[2]);
		Assert.Contains(LINE1, s[3]);
		Assert.Contains("Name \"ひな\"", s[3]);

		s = Screens(PlayerRun.Run(save, NEW_GAME + NEXT_LINE + "key F3\nwait 1\nclick Button1\nwait 2\nscreen\n"));
		Assert.Contains(LINE1, s[0]);
	}

	// Returning to the title with and without its confirmation, a goto to another scene and quitting each add to
	// A.dat; a bonus replay adds nothing.
	[Fact]
	public void AutoSaveOnTheReturnToTheTitleAGotoAndQuitButNotInABonusReplay()
	{
		var save = PlayerRun.NewSaveFolder();
		PlayerRun.Run(save, NEW_GAME + NEXT_LINE + "key F11\nwait 1\nclick Toggle\nclick Button1\nwait 2\n" + NEW_GAME + "key F11\nwait 2\n"
			+ NEW_GAME + TO_CHOICE + "click Choice(Clone)\nwait 1.5\nclick ClickCatcher\nwait 3\nquit\nwait 1\nclick Button1\nwait 2\n");
		// Seven page turns reach the page whose tab reads "A"; the text after "[on]" is the tab
		// that is chosen.
		var s = Screens(PlayerRun.Run(save, "wait 2\nclick Load\nwait 1.5\n" + Repeat("click NextPage\n", 7) + "wait 1\nscreen\n"));
		Assert.Contains("Text \"A\"", s[0].Substring(s[0].IndexOf("[on]")));
		// Newest first: slot 0 is the quit in s02, slot 1 the goto, slot 2 the second return and
		// slot 3 the first, and slot 4 stays empty.
		Assert.Contains("Title \"s02\"", Slot(s[0], 0));
		Assert.Contains("Caption \"公園に着いたね。\"", Slot(s[0], 0));
		Assert.Contains("Caption \"（公園に行こう）\"", Slot(s[0], 1));
		Assert.Contains(CAPTION1, Slot(s[0], 2));
		Assert.Contains(CAPTION2, Slot(s[0], 3));
		Assert.DoesNotContain("Caption \"", Slot(s[0], 4));

		save = PlayerRun.NewSaveFolder();
		// Marking s02 as passed makes its replay available in Bonus on a fresh folder without
		// playing.
		Assert.True(FileTool.WriteString(null, Path.Combine(save, "anyInfos.dat"), Settings.BASE_KEY, "{\"sceneInfoList\": {\"passedScenes\": [\"s02\"]}}"));
		s = Screens(PlayerRun.Run(save, "wait 2\nclick Bonus\nwait 2\nclick Scene\nwait 1\nclick Icon1\nwait 3\nscreen\nquit\nwait 1\nclick Button1\nwait 2\n"));
		Assert.Contains("Text \"シーン回想\"", s[0]);
		Assert.False(File.Exists(Path.Combine(save, "A.dat")));
	}

	[Fact]
	public void SaveAndLoadScreens()
	{
		var save = PlayerRun.NewSaveFolder();
		// Screens in order: s[0] after saving to slot 1, s[1] the overwrite question, s[2] the
		// copy question, s[3] page 2 with the copy, s[4] the delete question, s[5] after the
		// delete, s[6] to s[8] the load, save and system screens, s[9] after the taps that load,
		// s[10] the title.
		var s = Screens(PlayerRun.Run(save, NEW_GAME + NEXT_LINE + "click Save\nwait 1.5\nclick SaveInfoView(Clone)\nwait 0.5\nclick Execute\nwait 2\nscreen\n"
			+ "click Execute\nwait 1\nscreen\nclick Button1\nwait 2\n"
			+ "click Copy\nclick NextPage\nwait 0.5\nclick SaveInfoView(Clone)\nwait 1\nscreen\nclick Button1\nwait 2\nscreen\n"
			+ "click Delete\nwait 1\nscreen\nclick Button1\nwait 2\nscreen\n"
			+ "click ChangeLoad\nwait 1.5\nclick PrevPage\nwait 0.5\nscreen\nclick ChangeSave\nwait 1.5\nscreen\nclick ChangeSystem\nwait 1.5\nscreen\n"
			+ "key F9\nwait 1.5\nclick SaveInfoView(Clone)\nwait 1.2\nclick SaveInfoView(Clone)\nclick SaveInfoView(Clone)\nwait 2\nscreen\n"
			+ "key F8\nwait 2\nclick ChangeTitle\nwait 1\nclick Button1\nwait 2\nscreen\n"));
		var slot = Slot(s[0], 0);
		Assert.Contains("Thumbnail image=\n", slot);
		Assert.Contains("Title \"s01\"", slot);
		Assert.Contains(CAPTION2, slot);
		Assert.Contains("Message \"上書きしますか？\"", s[1]);
		Assert.Contains("Message \"データをコピーしますか？\"", s[2]);
		Assert.Contains("Text \"2\"", s[3].Substring(s[3].IndexOf("[on]")));
		Assert.Contains(CAPTION2, Slot(s[3], 0));
		Assert.Contains("Message \"データを削除しますか？\"", s[4]);
		Assert.DoesNotContain("Caption \"", Slot(s[5], 0));
		Assert.Contains("load(Clone)", s[6]);
		Assert.Contains(CAPTION2, Slot(s[6], 0));
		Assert.Contains("save(Clone)", s[7]);
		Assert.Contains("system(Clone)", s[8]);
		// A slow second tap keeps the slot chosen; a quick tap after it loads.
		Assert.Contains(LINE2, s[9]);
		Assert.DoesNotContain("load(Clone)", s[9]);
		Assert.Contains("title(Clone)", s[10]);

		// A page change leaves nothing chosen: Execute does nothing there.
		s = Screens(PlayerRun.Run(save, "wait 2\nkey F9\nwait 2\nscreen\nclick SaveInfoView(Clone)\nwait 0.5\nclick NextPage\nwait 0.5\nclick Execute\nscreen\n"
			+ "click PrevPage\nwait 0.5\nclick SaveInfoView(Clone)\nwait 0.5\nclick Execute\nwait 2\nscreen\n"));
		Assert.Contains("ChangeSave image=blank (disabled)", s[0]);
		Assert.Contains(CAPTION2, Slot(s[0], 0));
		foreach (var button in new[] { "Execute", "Copy", "Delete" }) {
			Assert.Equal(button + " image=blank (disabled)", Line(s[1], button));
		}
		Assert.Contains(LINE2, s[2]);
	}

	[Fact]
	public void ContinueResumesTheSavedLine()
	{
		var save = PlayerRun.NewSaveFolder();
		// On an empty folder Continue is disabled. Returning to the title with F11 and confirming
		// it writes the auto save that the next start continues from.
		var s = Screens(PlayerRun.Run(save, "wait 2\nscreen\n" + NEW_GAME + "key F11\nwait 1\nclick Button1\nwait 2\n"));
		Assert.Contains("Continue image=blank (disabled)", s[0]);

		s = Screens(PlayerRun.Run(save, "wait 2\nscreen\nclick Continue\nwait 2\nscreen\n"));
		Assert.Contains("Continue image=blank\n", s[0]);
		Assert.Contains("BGM clip=menu_bgm", s[0]);
		Assert.Contains("BGM clip=bgm01", s[1]);
		Assert.Contains("Background image=room", s[1]);
		Assert.Contains("hina01/normal image=normal", s[1]);
		Assert.Contains("Name \"ひな\"", s[1]);
		Assert.Contains(LINE1 + " color=FFFF00FF", s[1]);                      // the saved line was read

		// Saved on quitting after chr_delete: the character stays off the stage.
		save = PlayerRun.NewSaveFolder();
		// TO_CHOICE stops at the first choice, and quitting there writes the auto save.
		PlayerRun.Run(save, NEW_GAME + TO_CHOICE + "quit\nwait 1\nclick Button1\nwait 2\n");
		s = Screens(PlayerRun.Run(save, "wait 2\nclick Continue\nwait 2\nscreen\n"));
		Assert.Contains("Text \"（さて、どうしようかな）\"", s[0]);
		Assert.DoesNotContain("hina01", s[0]);
	}

	// A second start rewrites anyInfos.dat (a page change) and keeps what the first one wrote.
	[Fact]
	public void ReadRecordsAndTheSavePageAreKeptInAnyInfos()
	{
		var save = PlayerRun.NewSaveFolder();
		// The first start picks the two choices, turns to page 3 of the load screen and leaves it
		// there.
		PlayerRun.Run(save, NEW_GAME + TO_CHOICE + "click Choice(Clone)\nhold LeftControl\nwait 5\nrelease LeftControl\nclick Choice(Clone)\nwait 1\n"
			+ "key F9\nwait 1.5\nclick NextPage\nclick NextPage\nwait 0.5\nclick Return\nwait 1.5\nkey F11\nwait 1\nclick Button1\nwait 2\n");
		var path = Path.Combine(save, "anyInfos.dat");
		var json = FileTool.ReadString(path, Settings.BASE_KEY);
		// currentFileId counts pages from 0, so page 3 is stored as 2, and after PrevPage in the
		// second start page 2 is stored as 1.
		Assert.Contains("\"currentFileId\":2,", json);

		var s = Screens(PlayerRun.Run(save, NEW_GAME + "screen\nkey F9\nwait 1.5\nscreen\nclick PrevPage\nwait 0.5\nclick Return\nwait 1.5\n"));
		Assert.Contains(LINE1 + " color=FFFF00FF", s[0]);
		Assert.Contains("Text \"3\"", s[1].Substring(s[1].IndexOf("[on]")));
		json = FileTool.ReadString(path, Settings.BASE_KEY);
		Assert.Contains("\"currentFileId\":1,", json);
		Assert.Contains("\"passedScenes\":[\"s01\"]", json);
		Assert.Contains("\"choices\":{\"walk\":1,\"stay\":1}", json);
		Assert.Contains("\"listened\":[\"menu_bgm\",\"bgm01\"", json);
		Assert.Contains("\"hina_ev1\"", json);
		Assert.Contains("\"s02\":[", json);
	}

	// Nothing changed since a quick save or a slot save: F3 does nothing.
	[Fact]
	public void QuickLoadIsRefusedWhileNothingChanged()
	{
		var s = Screens(PlayerRun.Run(PlayerRun.NewSaveFolder(), NEW_GAME + "key F2\nwait 1\nkey F3\nwait 1\nscreen\n" + NEXT_LINE
			+ "key F8\nwait 1.5\nclick SaveInfoView(Clone)\nwait 0.5\nclick Execute\nwait 2\nclick Return\nwait 2\nkey F3\nwait 1\nscreen\n"));
		Assert.DoesNotContain("AlertController", s[0]);
		Assert.Contains(LINE2, s[1]);
		Assert.DoesNotContain("AlertController", s[1]);
	}

	[Fact]
	public void ALockedSlotRefusesSaveAndDelete()
	{
		var save = PlayerRun.NewSaveFolder();
		// Lock is clicked after the slot is saved. Execute on it then shows the locked message
		// (s[0]), and Delete shows no alert and leaves the caption (s[1]).
		var s = Screens(PlayerRun.Run(save, NEW_GAME + "key F8\nwait 1.5\nclick SaveInfoView(Clone)\nwait 0.5\nclick Execute\nwait 2\nclick Lock\nclick Execute\nwait 1\nscreen\n"
			+ "click Button1\nwait 0.5\nclick Delete\nwait 1\nscreen\nclick Return\nwait 2\n"));
		Assert.Contains("Message \"ロックされています\"", s[0]);
		Assert.DoesNotContain("AlertController", s[1]);
		Assert.Contains(CAPTION1, Slot(s[1], 0));

		// The lock is still on the slot after a restart.
		s = Screens(PlayerRun.Run(save, "wait 2\nclick Load\nwait 2\nscreen\n"));
		Assert.Contains("Lock image=blank [on]", Slot(s[0], 0));
	}

	// The pointer follows its save when a new auto save pushes it down the list.
	[Fact]
	public void TheAutoloadPointerOnTheQuickOrAutoListIsKeptAfterARestart()
	{
		var save = PlayerRun.NewSaveFolder();
		PlayerRun.Run(save, NEW_GAME + "key F2\nwait 1\n" + NEXT_LINE + "key F9\nwait 2\n" + Repeat("click NextPage\n", 6)
			+ "wait 0.5\nclick Autoload\nclick Return\nwait 2\nkey F11\nwait 1\nclick Button1\nwait 2\n");
		var s = Screens(PlayerRun.Run(save, "wait 2\nclick Load\nwait 2\nscreen\nclick ChangeTitle\nwait 2\nclick Continue\nwait 2\nscreen\n"));
		Assert.Contains("Text \"Q\"", s[0].Substring(s[0].IndexOf("[on]")));
		Assert.Contains("Autoload image=blank [on]", Slot(s[0], 0));
		Assert.Contains(LINE1, s[1]);

		save = PlayerRun.NewSaveFolder();
		PlayerRun.Run(save, NEW_GAME + NEXT_LINE + "key F11\nwait 1\nclick Button1\nwait 2\nclick Load\nwait 2\n" + Repeat("click NextPage\n", 7)
			+ "wait 0.5\nclick Autoload\nclick ChangeTitle\nwait 2\n" + NEW_GAME + "key F11\nwait 1\nclick Button1\nwait 2\n");
		s = Screens(PlayerRun.Run(save, "wait 2\nclick Continue\nwait 2\nscreen\n"));
		Assert.Contains(LINE2, s[0]);
	}

	// As Settings.SaveGamePreferences and LoadGamePreferences: a file read to its end is a success.
	[Fact]
	public void PreferencesReadToTheEndReportSuccess()
	{
		string path = Path.Combine(Path.GetDirectoryName(PlayerRun.NewSaveFolder()), "prefs.dat");
		// Saving and then loading with the same key and chunk id must both report true.
		var prefs = new MyGamePreferences(Settings.CHUNK_ID_PREFERENCES);
		Assert.True(prefs.Save(path, Settings.BASE_KEY, null));
		Assert.True(prefs.Load(path, Settings.BASE_KEY, Settings.CHUNK_ID_PREFERENCES));
	}
}
