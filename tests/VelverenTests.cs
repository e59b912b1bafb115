/*
 * Tests the library helpers in process: CSV parsing, JSON building read back through the accessor,
 * typed preferences that refuse values outside their rules and round-trip through JSON, and
 * localized string lookup across stacked lists with fallback.
 */
using System.Collections.Generic;
using MiniJSON;
using VELVEREN.Data;
using VELVEREN.Data.CSV;
using VELVEREN.Data.Pref;
using VELVEREN.System;
using VELVEREN.System.Collections.Generic;
using Xunit;

public class VelverenTests
{
    [Fact]
    public void CsvHandlesQuotesEscapesAndFieldsOverSeveralLines()
    {
        // Trace: spaces around the quoted field are dropped, a doubled quote becomes one, and its
        // comma stays. The quoted "x\ny" keeps its line break, and the trailing blank line adds no
        // row, so there are two rows.
        var rows = Serialization.CreateListWithCSVString("a, \"b,\"\"c\"\"\" ,d\n\"x\ny\",z\n\n");
        Assert.Equal(2, rows.Count);
        Assert.Equal(new[] { "a", "b,\"c\"", "d" }, rows[0]);
        Assert.Equal(new[] { "x\ny", "z" }, rows[1]);
        Assert.Null(Serialization.CreateListWithCSVString(null));
        Assert.Empty(Serialization.CreateListWithCSVString(""));
    }

    [Fact]
    public void JsonBuilderTreeReadsBackThroughTheAccessor()
    {
        var jb = new JSONBuilder();
        jb.PushDictionary();
        jb.AddStringValue("name", "a\"b/c\n");
        jb.PushArray("items");
        jb.AddIntValue(1);
        jb.PushDictionary();
        jb.AddRealValue("x", 2.5);
        // Inside a dictionary a value without a key is refused. A NaN real is refused too, so
        // neither is written.
        Assert.False(jb.AddIntValue(3));            // a dictionary value needs a key
        Assert.False(jb.AddRealValue("y", double.NaN));
        jb.Pop();
        jb.Pop();
        // After two pops the builder is back in the root dictionary, so flag is written there.
        jb.AddBoolValue("flag", true);
        // Containers still open are closed in the text.
        var acc = new JSONAccessor();
        Assert.True(acc.Init(jb.ToString()));

        Assert.Equal("a\"b/c\n", acc.StringForKey("name"));
        Assert.True(acc.BoolForKey("flag"));
        Assert.False(acc.PushDictionaryForKey("missing"));
        Assert.True(acc.PushArrayForKey("items"));
        // items holds 1 and the nested dictionary; the refused 3 was never added.
        Assert.Equal(2, acc.count);
        Assert.Equal(1, acc.IntAtIndex(0));
        Assert.True(acc.PushDictionaryAtIndex(1));
        Assert.Equal(2.5, acc.RealForKey("x"));
        // y was refused, so the given default comes back.
        Assert.Equal(-1, acc.IntForKey("y", -1));
        Assert.True(acc.Pop());
        Assert.True(acc.Pop());
        Assert.False(acc.Pop());                    // the root stays
        Assert.False(new JSONAccessor().Init("not json"));
    }

    enum Mode { A, B }

    [Fact]
    public void PreferencesRefuseValuesOutsideTheirRules()
    {
        var prefs = new Preferences();
        prefs.CreateValues(PreferencesBase.PrefValueType.Float, "volume", "speed");
        prefs.CreateEnumValue("mode", typeof(Mode));
        // Returns 0 because "volume" already exists, and the type stays Float.
        Assert.Equal(0, prefs.CreateValue(PreferencesBase.PrefValueType.Int, "volume"));   // key taken

        Assert.Equal(Mode.A, prefs.GetEnumValue("mode"));
        Assert.False(prefs.SetEnumValue("mode", (Mode)7));
        Assert.False(prefs.SetIntValue("volume", 3));
        Assert.False(prefs.SetValueAsString("volume", "loud"));
        Assert.False(prefs.SetFloatValue("unknown", 1f));
        Assert.Equal(9, prefs.GetIntValue("unknown", 9));
        // Every refused set above leaves the set unmodified.
        Assert.False(prefs.isModified);

        Assert.True(prefs.SetEnumValue("mode", Mode.B));
        Assert.True(prefs.SetValueAsString("volume", "0.5"));
        // A float preference accepts NaN.
        Assert.True(prefs.SetFloatValue("speed", float.NaN));
        Assert.True(prefs.isModified);
        Assert.Equal(0.5f, prefs.GetFloatValue("volume"));

        // The values go to JSON and come back into a second set with the same rules.
        var copy = new Preferences();
        copy.CreateValues(PreferencesBase.PrefValueType.Float, "volume", "speed");
        copy.CreateEnumValue("mode", typeof(Mode));
        var acc = new JSONAccessor();
        Assert.True(acc.Init(prefs.AppendJSON(null).ToString()));
        copy.ReflectJSON(acc);
        Assert.Equal(prefs, copy);
    }

    [Fact]
    public void LocalizedStringsLookUpPairsAndFallBack()
    {
        var list = (List<object>)Json.Deserialize("[\"yes\", \"はい\", \"no\", \"いいえ\", \"odd\"]");
        // Five items make two pairs; the odd last one is not a key, and a missing key falls back
        // to the key itself.
        var strs = LocalizedStrings.CreateWithStringEnumerable(list.Count, list.GetStringEnumerable());
        Assert.Equal("はい", strs.StringWithKey("yes"));
        Assert.Equal("odd", strs.StringWithKey("odd"));
        Assert.False(strs.ContainsKey("odd"));

        var later = LocalizedStrings.CreateWithStringEnumerable(-1, new[] { "yes", "うん" });
        var all = new LocalizedStringsList();
        all.AddLocalizedStrings("base", strs);
        all.AddLocalizedStrings("later", later);
        // The list added later wins for "yes", "no" falls through to the base list, and a key
        // found in none comes back in brackets.
        Assert.Equal("うん", all.StringWithKey("yes"));
        Assert.Equal("いいえ", all.StringWithKey("no"));
        Assert.Equal("[maybe]", all.StringWithKey("maybe"));
    }
}
