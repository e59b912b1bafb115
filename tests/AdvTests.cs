/*
 * Checks the Japanese line breaker against a measured UI Text, and the CSV script loader against a
 * table of rows. The breaker tests fill a box of known size and compare the pages it returns. The
 * loader tests build a script from one CSV string with a stub resource getter. They then either
 * read back each command's parsed fields, or capture standard error and expect a null script and a
 * given message.
 */
using System;
using System.IO;
using System.Linq;
using ADV;
using ADV.Resource;
using ADV.Script;
using UnityEngine;
using Xunit;

public class AdvTests
{
    // The measuring text: a box 10 font sizes wide and 2 lines high.
    static JPNTextHypenatorInfo CreateInfo()
    {
        var text = new GameObject().AddComponent<UnityEngine.UI.Text>();
        text.fontSize = 20;
        // Equal anchors make sizeDelta the rect's own size, so the box is 200 by 40.
        text.rectTransform.anchorMin = text.rectTransform.anchorMax = Vector2.zero;
        text.rectTransform.sizeDelta = new Vector2(200, 40);
        var info = new JPNTextHypenatorInfo();
        info.text = text;
        return info;
    }

    [Fact]
    public void HypenatorBreaksTextIntoLinesAndPages()
    {
        var info = CreateInfo();
        // At fontSize 20 with lineSpacing 1 a line is 20 high, so 40 holds two lines.
        Assert.Equal(2, info.lineCount);
        var hyp = new JPNTextHypenator();

        // A kana is fontSize wide, 20, so 200 holds ten a line; 25 kana fill two lines of the
        // first page and leave five for a second page.
        var pages = hyp.ConvertText(info, "あいうえおかきくけこさしすせそたちつてとなにぬねの", false, false);
        Assert.Equal(new[] { "あいうえおかきくけこ\nさしすせそたちつてと", "なにぬねの" }, pages);

        // Kinsoku: "。" and a small kana may not begin a line, so they stay on the line before.
        pages = hyp.ConvertText(info, "あいうえおかきくけこ。ゃさ", true, false);
        // With kinsoku on, the first line keeps 12 characters, 240 wide, past the box's 200.
        Assert.Equal(new[] { "あいうえおかきくけこ。ゃ\nさ" }, pages);
        pages = hyp.ConvertText(info, "あいうえおかきくけこ。ゃさ", false, false);
        // With it off, the break falls after exactly ten characters, whatever comes next.
        Assert.Equal(new[] { "あいうえおかきくけこ\n。ゃさ" }, pages);

        // Line returns end a line, or become spaces with returnToSpace.
        Assert.Equal(new[] { "あい\nうえ" }, hyp.ConvertText(info, "あい\nうえ", false, false));
        Assert.Equal(new[] { "あい うえ" }, hyp.ConvertText(info, "あい\nうえ", false, true));
    }

    /// <summary>
    /// Resolves every key to itself so labels can be checked as written; only the name key nobody
    /// is refused, and a character's resource key is its name, an underscore and the pattern.
    /// </summary>
    class Getter : IResourceGetter
    {
        public string initialSceneKey { get { return "s1"; } }
        public bool IsTextKeyEnabled(string key) { return true; }
        public string TextWithKey(string key, ADV.Script.Script.TextType textType) { return key; }
        public bool IsNameKeyEnabled(string key) { return key != "nobody"; }
        public string NameWithKey(string key) { return key; }
        public string CreateCharacterResourceKey(string chr, string mode, string pat) { return chr + "_" + pat; }
    }

    const string HEAD = ",script,s1\n,stage_init\n,stage_change,fade_cross\n";

    [Fact]
    public void CsvScriptParsesEveryCommand()
    {
        // The first column is the row's index label; commands are counted from 0 in row order,
        // which the CommandAt indexes below rely on.
        var script = CSVScript.CreateWithCSVContent(string.Join("\n",
            ",script,s1",
            ",bgm,bgm01,3",
            ",stage_init",
            ",bg,*black",
            ",chr,A,mio",
            ",chr_pat,A,smile",
            ",chr_pos,A,*left",
            ",stage_change,fade_cross,default,textWindowHidden=true",
            ",evbg,mio_ev1",
            ",chr_anim,A,shudder",
            ",chr_mode,A,casual",
            ",stage_anim,vswing",
            ",anim_wait",
            ",name,mio",
            "t1,talk,hello,v001,icon1",
            "t2,text,line",
            "t3,mono,thought,v002",
            "c1,choice,v,yes,1,no,2",
            "s1,switch,v,L1,L2",
            "L1,label,,#a comment",
            ",se,se01,Once,0.5",
            ",wait,1",
            ",chr_delete,A",
            "g1,goto,L2",
            "L2,label",
            "g2,goto,*"), new Getter(), null, null);

        Assert.NotNull(script);
        // Each row gives the command it names.
        Assert.Equal(new[] { "script", "bgm", "stage_init", "bg", "chr", "chr_pat", "chr_pos", "stage_change", "evbg",
            "chr_anim", "chr_mode", "stage_anim", "anim_wait", "name", "talk", "text", "mono", "choice", "switch", "label",
            "se", "wait", "chr_delete", "goto", "label", "goto" },
            script.Cast<CSVScriptCommand>().Select(c => c.commandInfo.name).ToArray());
        Assert.Equal("s1", script.scriptName);
        Assert.Equal(3f, script.CommandAt(1).time);
        // Index 5 is chr_pat for A, which the chr row bound to mio, so the key is mio, underscore,
        // smile.
        Assert.Equal("mio_smile", script.CommandAt(5).resourceLabel);
        Assert.True(script.CommandAt(7).stageChangeCommand.stageExtensionDef.textWindowHidden);
        Assert.Equal("v001", script.CommandAt(14).resourceLabel);
        Assert.Equal(2, script.CommandAt(17).IntValueAt(1));
        Assert.Equal("L2", script.CommandAt(18).DataLabelAt(1));
        // The row L2,label is the 25th row, so counted from 0 its index is 24.
        Assert.Equal(24, script.IndexWithIndexLabel("L2"));
    }

    [Theory]
    [InlineData(",wait,abc", "時間 abc が数値ではない")]
    [InlineData(",bgm,b,9", "切り替え時間が不当")]
    [InlineData(",dance,x", "エラー:行4 danceは有効なコマンドではない")]
    [InlineData(",text,x", "インデックスラベルがない")]
    [InlineData("t,talk,x", "名前の指定前に使用することはできない")]
    [InlineData(",name,nobody", "名前ラベルnobodyは無効")]
    [InlineData(",se,s,Twice", "SEスタイル Twice は不当")]
    [InlineData(",chr_pat,B,smile", "ターゲットBにキャラクタが関連付けられていない")]
    [InlineData(",stage_init\n,text,x", "次ステージ設定中に置くことはできない")]
    [InlineData(",wait,\"", "時間 \" が数値ではない")]
    public void CsvScriptRefusesAMalformedRow(string row, string error)
    {
        // Console.Error is swapped for a StringWriter to catch the loader's message, and restored
        // in finally even when the assertion fails so later tests write to the real stream.
        var err = new StringWriter();
        var stderr = Console.Error;
        Console.SetError(err);
        try {
            Assert.Null(CSVScript.CreateWithCSVContent(HEAD + row, new Getter(), null, null));
        } finally {
            Console.SetError(stderr);
        }
        Assert.Contains(error, err.ToString());
    }
}
