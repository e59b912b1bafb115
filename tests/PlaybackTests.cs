using System;
using System.IO;
using ADV.Anim;
using ADV.Resource;
using ADV.Script;
using ADV.Stage;
using Xunit;

/// <summary>
/// The script table's rules that playback rests on: where a jump lands, the key a chr_pat row asks for, rows refused.
/// In AdvTests' collection (xunit's name for it), as both parse scripts and capture the log at the same time.
/// </summary>
[Collection("Test collection for AdvTests")]
public class PlaybackRuleTests
{
	class Getter : IResourceGetter
	{
		public string initialSceneKey { get { return "s1"; } }
		public bool IsTextKeyEnabled(string key) { return true; }
		public string TextWithKey(string key, ADV.Script.Script.TextType textType) { return key; }
		public bool IsNameKeyEnabled(string key) { return true; }
		public string NameWithKey(string key) { return key; }
		public string CreateCharacterResourceKey(string chr, string mode, string pat) { return chr + "/" + mode + "/" + pat; }
	}

	const string HEAD = ",script,s1\n,stage_init\n,stage_change,fade_cross\n";

	static CSVScript Create(string rows, out string log)
	{
		var err = new StringWriter();
		var stderr = Console.Error;
		Console.SetError(err);
		try {
			var stageAnimations = AnimationManager.Create(delegate (string builtinId, string id) {
				AnimaterManager manager;
				StageAnimaterManager.CreateBuiltinStageAnimaterManager(builtinId, id, out manager);
				return manager;
			});
			return CSVScript.CreateWithCSVContent(HEAD + rows, new Getter(), null, stageAnimations);
		} finally {
			Console.SetError(stderr);
			log = err.ToString();
		}
	}

	[Fact]
	public void ALabelAfterBlankAndCommentRowsNamesItsOwnCommand()
	{
		string log;
		var script = Create(",name,a\n\n# comment\n,,# comment\nL1,goto,L2\n\nL2,label\n", out log);
		Assert.Equal("L2", script.CommandAt(script.IndexWithIndexLabel(script.CommandAt(script.IndexWithIndexLabel("L1")).dataLabel)).indexLabel);
	}

	[Fact]
	public void ChrModeChangesTheKeyOfLaterPatterns()
	{
		string log;
		var script = Create(",chr,A,hina01\n,chr_pat,A,normal\n,chr_mode,A,casual\n,chr_pat,A,normal\n,chr_mode,A,null\n,chr_pat,A,normal\n", out log);
		Assert.Equal("hina01//normal", script.CommandAt(4).resourceLabel);
		Assert.Equal("hina01/casual/normal", script.CommandAt(6).resourceLabel);
		Assert.Equal("hina01//normal", script.CommandAt(8).resourceLabel);
	}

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
		Assert.Same(script.CommandAt(3).animaterManager.PrepareDefaultAnimationParams(), script.CommandAt(3).animationParams);
	}
}
