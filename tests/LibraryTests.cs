/*
 * Tests library calls in this process, against the project's Assets folder, stepping the engine
 * one frame at a time with Engine.Step wherever loading, animation or a deferred release has to
 * move on. Helpers build scenes by hand: Set fills private serialized fields by reflection, Child
 * parents new objects, LoadBundle builds and loads an asset bundle, and Log captures the error
 * stream. Objects are usually built inactive, so their fields are filled before they wake, then
 * woken and checked. Shared static state, such as the default property creater and the current
 * culture, is put back in finally blocks so later tests see the usual values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using ADV.Data;
using ADV.Resource;
using MiniJSON;
using UnityEngine;
using UnityEngine.UI;
using VELVEREN;
using VELVEREN.Anim;
using VELVEREN.Data;
using VELVEREN.Display;
using VELVEREN.System;
using VELVEREN.System.Collections.Generic;
using VELVEREN.Trigger;
using VELVEREN.UnityEngine;
using VELVEREN.View;
using Xunit;

/// <summary>
/// The library's calls that the game does not make (J17), in this process.
/// </summary>
public class LibraryTests
{
    /// <summary>
    /// Four levels up from the test binary's folder, then into Assets; every asset path and the
    /// data path below rest on this.
    /// </summary>
    static readonly string Assets = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../Assets"));

    /// <summary>
    /// xUnit makes a new instance for each test, so every test starts with the data path pointing
    /// at Assets.
    /// </summary>
    public LibraryTests()
    {
        // Resources.Load and the "Init/..." paths in these tests resolve against this folder.
        Application.dataPath = Assets;
    }

    /// <summary>
    /// Each Engine.Step is one frame, so waits and animations here are counted in frames, not
    /// seconds.
    /// </summary>
    static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Engine.Step();
    }

    /// <summary>
    /// Returns everything written to Console.Error while the action runs; the finally block
    /// restores the old writer even if the action throws.
    /// </summary>
    static string Log(Action action)
    {
        var old = Console.Error;
        var log = new StringWriter();
        Console.SetError(log);
        try {
            action();
        } finally {
            Console.SetError(old);
        }
        return log.ToString();
    }

    /// <summary>Fills a serialized field, as the scene file would.</summary>
    static void Set(object target, string field, object value)
    {
        // DeclaredOnly looks at one type at a time, so the loop climbs the base types to reach
        // private fields that a base class declares.
        for (var type = target.GetType(); type != null; type = type.BaseType) {
            var info = type.GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (info != null) {
                info.SetValue(target, value);
                return;
            }
        }
        // A name that matches no field fails the test at once, so a renamed serialized field
        // cannot leave an object half set up unnoticed.
        throw new MissingFieldException(field);
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        // False keeps the child's local position, rotation and scale as they are rather than
        // keeping its world placement.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static AssetBundle LoadBundle(string key)
    {
        // A fresh random file name in the temp folder, so builds from different tests do not
        // collide.
        var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        AssetBundle.Build(Path.Combine(Assets, "Bundles", key), file);
        // The load is asynchronous, so the loop steps frames until the request reports done before
        // its bundle is read.
        var request = AssetBundle.LoadFromStreamAsync(File.OpenRead(file));
        while (!request.isDone) Engine.Step();
        return request.assetBundle;
    }

    /// <summary>
    /// Stands in for a property's delegate: allow is the answer to every change request, and heard
    /// records each value passed to the after-change call, which the tests show is the value that
    /// was replaced.
    /// </summary>
    class Watcher : IPropertyDelegate
    {
        public bool allow;
        public List<object> heard = new List<object>();
        public bool PropertyShouldChange(Property property, object value) { return allow; }
        public void PropertyDidChanged(Property property, object value) { heard.Add(value); }
    }

    /// <summary>A property tree as plain values for Assert.Equal: lists, dictionaries and each kind's own value type.</summary>
    static object Tree(Property p)
    {
        // Kinds are mapped one to one; any other kind, String included, falls to stringValue, so a
        // null string comes out as null.
        switch (p.type) {
            // Nested lists and dictionaries let Assert.Equal compare two trees structurally
            // instead of by reference.
            case Property.Type.Array: return p.properties.Select(Tree).ToList();
            case Property.Type.Dict: return p.keysAndProperties.ToDictionary(e => e.Key, e => Tree(e.Value));
            case Property.Type.Bool: return p.boolValue;
            case Property.Type.Data: return p.dataValue;
            case Property.Type.Date: return p.dateValue;
            case Property.Type.Int: return p.intValue;
            case Property.Type.Real: return p.realValue;
            default: return p.stringValue;
        }
    }

    [Fact]
    public void PropertyTreeReadsEveryKindFromJsonAndWritesBack()
    {
        // A null creater builds the tree from the default creater.
        var root = Property.FromJson(Resources.Load<TextAsset>("plist").text, null);
        Assert.Equal("plist", root.PropertyForKey("title").stringValue);
        Assert.Equal(3, root.PropertyForKey("count").intValue);
        Assert.Equal(0.5, root.PropertyForKey("ratio").realValue);
        Assert.True(root.PropertyForKey("on").boolValue);
        Assert.Equal(new byte[] { 0, 1, 2 }, root.PropertyForKey("blob").dataValue);
        // The date comes back with the exact tick count it was written with.
        Assert.Equal(new DateTime(637000000000000000), root.PropertyForKey("when").dateValue);
        Assert.Null(root.PropertyForKey("none").stringValue);      // a String holding null
        var items = root.PropertyForKey("items");
        Assert.Equal(3, items.count);
        Assert.Equal("two", items.PropertyAtIndex(1).stringValue);
        Assert.True(double.IsNaN(items.PropertyAtIndex(2).realValue));
        // The double slash gives an empty path segment between "sub" and "x" that is skipped,
        // while "sub/y" names a key that is not there and gives null.
        Assert.Equal(1, root.FindProperty("sub//x", "/").intValue);
        Assert.Null(root.FindProperty("sub/y", "/"));
        Assert.Null(root.PropertyForKey("count").stringValue);      // another kind's value: a neutral one

        // One bad value, or a dictionary without its kind, loses the whole tree.
        Assert.Null(Property.FromJson("[1, {\"k\": \"Real\", \"v\": \"x\"}]", null));
        // A dictionary must be tagged with its kind as "k" and hold its value in "v"; this bare
        // object lacks the tag, so the whole tree is null.
        Assert.Null(Property.FromJson("{\"a\": 1}", null));
        Assert.Null(Property.FromJson("not json", null));

        // Out: numbers bare, the special reals tagged, and read back in.
        var array = new ArrayProperty(new Property[] { new IntProperty(5), new RealProperty(2.5), new RealProperty(double.NegativeInfinity) });
        // Ints and finite reals are written as bare JSON numbers, but infinity cannot be, so it
        // goes out as a tagged Real whose value is the text "-Infinity".
        Assert.Equal("[5,2.5,{\"k\":\"Real\",\"v\":\"-Infinity\"}]", array.ToString());
        Assert.True(double.IsNegativeInfinity(Property.FromJson(array.ToString(), null).PropertyAtIndex(2).realValue));

        // Every kind goes out and back as it was, escapes and a decimal-comma culture included.
        var tree = new DictProperty(new Dictionary<string, Property> {
            { "say \"hi\"\\", new StringProperty("a \"quoted\" \\ line\nwith / and\t") },
            { "none", new StringProperty(null) },
            { "flags", new ArrayProperty(new Property[] { new BoolProperty(true), new BoolProperty(false) }) },
            { "blob", new DataProperty(new byte[] { 0, 1, 255 }, false) },
            { "when", new DateProperty(new DateTime(637000000000000000)) },
            { "n", new IntProperty(-3) },
            { "reals", new ArrayProperty(new Property[] { new RealProperty(2), new RealProperty(0.1 + 0.2), new RealProperty(double.NaN) }) },
            { "sub", new DictProperty(new Dictionary<string, Property> { { "x", new IntProperty(1) } }, false) },
        }, false);
        // Under de-DE, 2.5 would format as "2,5"; a round trip that read or wrote through the
        // current culture would change or lose the reals.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try {
            // The tree holds quotes, backslashes, a newline, a tab, a slash, a null string, bytes
            // up to 255, a negative int, 0.1 + 0.2 and NaN, and each must come back with the same
            // kind and value.
            Assert.Equal(Tree(tree), Tree(Property.FromJson(tree.ToString(), null)));
        } finally {
            // Restored in finally so a failed assertion does not leave the culture changed for
            // later tests.
            CultureInfo.CurrentCulture = culture;
        }

        // PropertyTest logs the plist as JSON that reads back to the same tree.
        var go = new GameObject("PropertyTest");
        // Its work happens while a frame runs, so the frame is stepped inside Log to capture the
        // JSON it writes to the error stream.
        go.AddComponent<PropertyTest>();
        var log = Log(() => Frames(1));
        // Destroy clears the object out before the comparison, so a failing assert still leaves no
        // stray object for later tests.
        UnityEngine.Object.Destroy(go);
        Assert.Equal(Tree(root), Tree(Property.FromJson(log, null)));
    }

    [Fact]
    public void DelegatedPropertiesAskBeforeAChangeAndTellAfter()
    {
        var veto = new Watcher { allow = false };
        // Properties built by this creater ask the watcher before each change; this watcher
        // refuses every one.
        var root = Property.FromJson("{\"k\": \"Dict\", \"v\": {\"n\": 1}}", DelegatedPropertyCreater.Creater(veto));
        var n = root.PropertyForKey("n");
        // The refused change leaves the value at 1 and, because it never happened, no after-change
        // call is made.
        n.intValue = 2;
        Assert.Equal(1, n.intValue);
        Assert.Empty(veto.heard);

        var told = new Watcher { allow = true };
        root.propertyDelegate = told;
        var old = root.dictValue;
        // SetValue replaces the whole dictionary, and the delegate hears the old dictionary, whose
        // keys are checked rather than its identity.
        root.SetValue(new Dictionary<string, Property> { { "m", new IntProperty(7) } }, false);
        Assert.Equal(7, root.PropertyForKey("m").intValue);
        Assert.Equal(old.Keys, ((Dictionary<string, Property>)told.heard.Single()).Keys);     // told the value it had

        // Every kind tells the value it replaced, from its first change on.
        var creater = DelegatedPropertyCreater.Creater(told);
        // Cleared so the list below holds only the changes made through the new properties.
        told.heard.Clear();
        creater.CreateBoolProperty(true).boolValue = false;
        creater.CreateDateProperty(new DateTime(5)).dateValue = new DateTime(6);
        var count = creater.CreateIntProperty(3);
        // Two changes to one int give two reports, 3 then 4, each the value being replaced; int
        // values come through as long.
        count.intValue = 4;
        count.intValue = 5;
        creater.CreateRealProperty(0.5).realValue = 1.5;
        creater.CreateStringProperty("a").stringValue = "b";
        Assert.Equal(new object[] { true, new DateTime(5), 3L, 4L, 0.5, "a" }, told.heard);

        // The default creater makes the tree when none is given; null puts the plain one back.
        PropertyCreater.defaultPropertyCreater = DelegatedPropertyCreater.Creater(veto);
        try {
            var list = Property.FromJson("[true]", null);
            list.PropertyAtIndex(0).boolValue = false;
            Assert.True(list.PropertyAtIndex(0).boolValue);
        } finally {
            // Reset in finally; the check below shows that null gives plain BoolProperty values
            // again.
            PropertyCreater.defaultPropertyCreater = null;
        }
        Assert.IsType<BoolProperty>(Property.FromJson("[true]", null).PropertyAtIndex(0));
    }

    [Fact]
    public void PropertyListAccessorUnwrapsTaggedValues()
    {
        var acc = new PropertyListAccessor();
        // The accessor works over MiniJSON's plain objects, and Init returns false for input it
        // cannot take, as in the last line of this test.
        Assert.True(acc.Init(Json.Deserialize(Resources.Load<TextAsset>("plist").text)));
        Assert.Equal("plist", acc.StringForKey("title"));
        Assert.Equal(3, acc.IntForKey("count"));
        Assert.Equal(new DateTime(637000000000000000), acc.DateForKey("when").dateTime);
        // The blob is stored as Base64 text under a tag, and the accessor unwraps it into bytes.
        Assert.Equal(new byte[] { 0, 1, 2 }, acc.DataForKey("blob", false));    // from its Base64 text
        Assert.True(acc.PushDictionaryForKey("sub"));
        Assert.Equal(1, acc.IntForKey("x"));
        // Pop returns to the dictionary that was current before the Push, so the following Push
        // starts from the root again.
        Assert.True(acc.Pop());
        Assert.True(acc.PushArrayForKey("items"));
        Assert.Equal("two", acc.StringAtIndex(1));
        // The NaN real stays a tagged object, not a number, so the call returns the given default
        // of -1.
        Assert.Equal(-1, acc.RealAtIndex(2, -1));                   // only Data, Date and Dict are unwrapped
        Assert.False(new PropertyListAccessor().Init(Json.Deserialize("{\"a\": 1}")));
    }

    [Fact]
    public void AssetLoaderKeepsTheOrderOfItsPaths()
    {
        var bundle = LoadBundle("bg");
        var order = new List<int>();
        // False makes a synchronous loader, so each asset is in its slot when the Add call
        // returns.
        var loader = AssetLoader.Create(false);
        loader.loaded = (l, index, asset) => order.Add(index);
        // The Add calls return the index of the first slot they added.
        Assert.Equal(0, loader.AddPath(bundle, "park"));
        // The bundle argument is null, which loads from Resources; the paths are "Init/gameData",
        // a null path and "Init/missing", taking slots 1, 2 and 3, so the call returns 1.
        Assert.Equal(1, loader.AddPaths(null, "Init/gameData", null, "Init/missing"));
        Assert.True(loader.isDone);
        // The loaded callback fires for every slot in path order, the null and missing ones
        // included.
        Assert.Equal(new[] { 0, 1, 2, 3 }, order);
        Assert.Equal("park", loader.AssetAt(0).name);
        Assert.IsType<TextAsset>(loader.AssetAt(1));
        // Slots 2 and 3 hold no asset, so the loader is not filled.
        Assert.False(loader.isAssetFilled);

        // Asynchronous: the slots keep the order of the paths.
        loader = AssetLoader.Create(true);
        loader.AddPaths(null, "Init/sceneData");
        loader.AddPaths(bundle, "room", "park");
        Assert.False(loader.isDone);
        while (!loader.isDone) Engine.Step();
        Assert.True(loader.isAssetFilled);
        // The slots follow the order the paths were added in, across two calls and two sources,
        // whatever order the loads finish in.
        Assert.Equal(new[] { "sceneData", "room", "park" }, loader.Cast<UnityEngine.Object>().Select(a => a.name));

        // Clear empties the slots, so the next path again goes into slot 0.
        loader.Clear();
        Assert.Equal(0, loader.assetCount);
        Assert.Equal(0, loader.AddPaths(bundle, "room"));
        bundle.Unload(false);
    }

    [Fact]
    public void ResourcePoolKeepsWhatItLoadedUnderItsKeys()
    {
        var bundle = LoadBundle("bg");
        var pool = new ResourcePool();
        // Entries are key and path pairs: "game" gets gameData, "empty" an empty path, "gone" a
        // missing path, and "odd" has no path at all.
        pool.LoadResources(null, new[] { "game", "Init/gameData", "empty", "", "gone", "Init/missing", "odd" });
        // From the bundle: "park" loads its texture, while "game" points at a missing asset and
        // does not replace the text asset from the first call.
        pool.LoadResources(bundle, new[] { "park", "park", "game", "missing" });
        Assert.IsType<TextAsset>(pool.ObjectWithKey("game"));        // a missing asset keeps the older one
        Assert.Null(pool.ObjectWithKey("empty"));
        Assert.Null(pool.ObjectWithKey("gone"));
        Assert.Null(pool.ObjectWithKey("odd"));
        Assert.Equal("park", pool.ObjectWithKey<Texture2D>("park", false).name);
        // A key holding an asset of another type gives null rather than a cast failure.
        Assert.Null(pool.ObjectWithKey<TextAsset>("park", false));   // another type
        Assert.Null(pool.ObjectWithKey(null));

        var prefab = new GameObject("Pooled");
        // SetObjectWithKey returns false and stores nothing when given null.
        Assert.True(pool.SetObjectWithKey("prefab", prefab));
        Assert.False(pool.SetObjectWithKey("none", null));
        // True gives a new instance of the stored object, false gives the stored object itself.
        var copy = pool.GameObjectWithKey("prefab", true);
        Assert.NotSame(prefab, copy);
        Assert.Same(prefab, pool.GameObjectWithKey("prefab", false));
        // The default pool is a single shared instance: two reads give the same object.
        Assert.Same(ResourcePool.defaultResourcePool, ResourcePool.defaultResourcePool);
        UnityEngine.Object.Destroy(prefab);
        UnityEngine.Object.Destroy(copy);
        bundle.Unload(false);
    }

    [Fact]
    public void TickerRunsItsItemsUntilEachIsDone()
    {
        // Tick runs every item once and drops each item that returns false; it returns whether any
        // item is left.
        var ticker = new Ticker();
        int a = 0, b = 0;
        // Trace: the first tick makes a 1 and b 1, both stay; the second makes a 2, so the first
        // item leaves, and b 2 stays; the third makes b 3, so none is left.
        Ticker.TickerItem first = () => ++a < 2;
        Assert.True(ticker.Add(first));
        Assert.True(ticker.Add(() => ++b < 3));
        // An item already added, or null, is refused with false.
        Assert.False(ticker.Add(first));
        Assert.False(ticker.Add(null));
        Assert.True(ticker.Tick());
        Assert.True(ticker.Tick());     // the first is done now, the second not yet
        Assert.False(ticker.Tick());
        Assert.Equal(2, a);
        Assert.Equal(3, b);
        // With no items left, Tick keeps returning false.
        Assert.False(ticker.Tick());
    }

    [Fact]
    public void PngBytesBecomeATextureOfTheSizeInTheirHeader()
    {
        // A 4 by 4 PNG; the width and height are read from the IHDR chunk's header.
        var png = File.ReadAllBytes(Path.Combine(Assets, "Bundles/bg/park.png"));
        var texture = TextureTool.PNGBytesToTexture2D(png);
        Assert.Equal(4, texture.width);
        Assert.Equal(4, texture.height);

        // The width and height end at byte 24 of the file (8 bytes of signature, 4 of chunk
        // length, 4 of chunk type, then width and height), so 23 bytes cannot give a size.
        Assert.Null(TextureTool.PNGBytesToTexture2D(png.Take(23).ToArray()));
        var wide = (byte[])png.Clone();
        // The big-endian width was 4, bytes 00 00 00 04; byte 18 set to 0x10 gives 0x1004, which
        // is 4100.
        wide[18] = 0x10;                                            // width 4100: over 2048
        Assert.Null(TextureTool.PNGBytesToTexture2D(wide));
        // The header is intact but the bytes after it are zeros, so the size is read and decoding
        // still fails.
        var broken = png.Take(24).Concat(new byte[16]).ToArray();
        Assert.Null(TextureTool.PNGBytesToTexture2D(broken));
    }

    [Fact]
    public void TransformAnimatorSlidesGroupsBackByTheirTriggers()
    {
        var root = new GameObject("Animated");
        // Kept inactive so the fields set by reflection are in place before the component first
        // runs.
        root.SetActive(false);
        var first = new GameObject("First");
        var second = new GameObject("Second");
        first.transform.SetParent(root.transform, false);
        second.transform.SetParent(root.transform, false);
        first.transform.localPosition = second.transform.localPosition = new Vector3(0, 5, 0);
        var data = new TransformAnimatorComponent.AnimationData();
        // Elements start offset by 100 on x and slide back to where they were; the infinite y and
        // z leave those axes out.
        data.offset = new Vector3(100, float.PositiveInfinity, float.PositiveInfinity);
        Set(data, "_animStyleStr", "Move");
        Set(data, "_curveStyleStr", "Linear");
        Set(data, "_sectionTime", 0.1f);
        Set(data, "_sectionDelayTime", 0.1f);
        // Two groups of one element each, the second waiting one section delay after the first.
        Set(data, "_elementCounts", new[] { 1, 1 });
        Set(data, "_elements", new[] { first, second });
        var anim = root.AddComponent<TransformAnimatorComponent>();
        Set(anim, "_animationDataArray", new[] { data });
        Set(anim, "_triggerOnStart", true);
        anim.triggerStyle = TriggerStyle.Any;

        // Waking the object starts the animation, as _triggerOnStart is set.
        root.SetActive(true);
        Frames(3);                                                  // the first group is on its way, the second waits
        Assert.InRange(first.transform.localPosition.x, 0.1f, 99.9f);
        Assert.Equal(100, second.transform.localPosition.x);
        Assert.Equal(5, second.transform.localPosition.y);          // an infinite offset leaves its axis alone
        Frames(15);
        Assert.Equal(0, first.transform.localPosition.x);
        Assert.Equal(0, second.transform.localPosition.x);

        // Once: the first hit runs the slide, later hits do nothing.
        anim.triggerStyle = TriggerStyle.Once;
        anim.HitTrigger();
        Frames(2);
        Assert.NotEqual(0, first.transform.localPosition.x);
        Assert.Equal(TriggerStyle.None, anim.triggerStyle);
        Frames(16);
        anim.HitTrigger();
        Frames(2);
        Assert.Equal(0, first.transform.localPosition.x);

        // The trigger rules; data with no style, no time or no element makes no animator.
        Assert.False(TriggerTool.CheckHitTrigger(anim));
        anim.triggerStyle = TriggerStyle.Once;
        // False checks without using up the Once trigger: the next call still gets true, and that
        // call sets the style to None.
        Assert.True(TriggerTool.CheckHitTrigger(anim, false));
        Assert.True(TriggerTool.CheckHitTrigger(anim));
        Assert.False(TriggerTool.CheckHitTrigger(anim));
        anim.triggerStyle = TriggerStyle.Any;
        // Any takes every hit and does not change the style.
        Assert.True(TriggerTool.CheckHitTrigger(anim));
        Assert.True(TriggerTool.CheckHitTrigger(anim));
        Assert.False(TriggerTool.HitTriggerIfNeeded(null));
        // Empty data has no style, time or element, so no animator is made.
        Assert.Null(TransformAnimator.Create(new TransformAnimatorComponent.AnimationData()));
        UnityEngine.Object.Destroy(root);
    }

    [Fact]
    public void TreeLocalizerSetsTheTextsNamedInItsDictionary()
    {
        var root = new GameObject("Menu");
        root.SetActive(false);
        var title = new GameObject("Title").AddComponent<Text>();
        var panel = new GameObject("Panel");
        var label = new GameObject("Label").AddComponent<Text>();
        var other = new GameObject("Other").AddComponent<Text>();
        title.transform.SetParent(root.transform, false);
        panel.transform.SetParent(root.transform, false);
        label.transform.SetParent(panel.transform, false);
        other.transform.SetParent(panel.transform, false);
        title.text = label.text = other.text = "-";
        // A flat list of key and string pairs, read two at a time: "menu_title" gives "メニュー" and
        // "other" gives "その他".
        var strs = LocalizedStrings.CreateWithStringEnumerable(4, new[] { "menu_title", "メニュー", "other", "その他" });
        // The dictionary mirrors the object tree by name, starting at the root object, and each
        // leaf names a string key for the Text with that name.
        const string json = "{\"Menu\": {\"Title\": \"menu_title\", \"Panel\": {\"Label\": \"unknown\"}}}";

        TreeLocalizer.Localize(json, root, strs, null);
        Assert.Equal("メニュー", title.text);
        Assert.Equal("unknown", label.text);                        // a key with no string gives the key
        Assert.Equal("-", other.text);                              // not in the dictionary

        // With a helper, objects not in the dictionary get a pass with no key, which keeps their text.
        title.text = "-";
        // Started at Title, whose name does not match the dictionary's top entry "Menu", so no key
        // applies and the text stays.
        TreeLocalizer.Localize(json, title.gameObject, strs, new LocalizerHelper());
        Assert.Equal("-", title.text);                              // the dictionary starts at the start object
        TreeLocalizer.Localize(json, root, strs, new LocalizerHelper());
        Assert.Equal("メニュー", title.text);
        Assert.Equal("-", other.text);

        // Text that is not JSON, or no string table, changes no text, as the check that follows
        // shows.
        TreeLocalizer.Localize("not json", root, strs, null);
        TreeLocalizer.Localize(json, root, null, null);
        Assert.Equal("メニュー", title.text);
        UnityEngine.Object.Destroy(root);
    }

    [Serializable]
    public class Sample
    {
        public int count;
        public string name;
        public float[] values;
    }

    [Fact]
    public void JsonUtilityToolTurnsFailuresIntoEmptyResults()
    {
        var sample = new Sample { count = 2, name = "a", values = new[] { 0.5f } };
        // The tool wraps the Unity JSON utility; failures become null or false instead of being
        // thrown, as the second half of this test checks.
        var json = JsonUtilityTool.ToJson(sample);
        var back = JsonUtilityTool.FromJson<Sample>(json);
        Assert.Equal(2, back.count);
        Assert.Equal(new[] { 0.5f }, back.values);
        Assert.Equal("a", ((Sample)JsonUtilityTool.FromJson(JsonUtilityTool.ToJson(sample, true), typeof(Sample))).name);
        // Overwrite sets only the fields the JSON names: count becomes 3, and name keeps "a".
        Assert.True(JsonUtilityTool.FromJsonOverwrite("{\"count\": 3}", back));
        Assert.Equal(3, back.count);
        Assert.Equal("a", back.name);

        Assert.Null(JsonUtilityTool.FromJson<Sample>("{"));
        Assert.Null(JsonUtilityTool.FromJson("{", typeof(Sample)));
        Assert.False(JsonUtilityTool.FromJsonOverwrite("{", back));
        // The test expects null when an engine texture is serialized.
        Assert.Null(JsonUtilityTool.ToJson(new Texture2D(1, 1)));
    }

    [Fact]
    public void StopLayoutGroupsStayOffUntilAskedToLayOut()
    {
        var go = new GameObject("Groups");
        // Inactive so the groups are added and seen still enabled before they wake.
        go.SetActive(false);
        var groups = new UnityEngine.EventSystems.UIBehaviour[] {
            Child(go, "Grid").AddComponent<StopGridLayoutGroup>(),
            Child(go, "Row").AddComponent<StopHorizontalLayoutGroup>(),
            Child(go, "Column").AddComponent<StopVerticalLayoutGroup>(),
        };
        foreach (var group in groups) Assert.True(group.enabled);
        go.SetActive(true);
        // Waking turns every group off; they lay out only when Layout is called, either through
        // the concrete type or through IStopLayoutGroup.
        foreach (var group in groups) Assert.False(group.enabled);
        ((StopGridLayoutGroup)groups[0]).Layout();
        ((IStopLayoutGroup)groups[1]).Layout();
        ((StopVerticalLayoutGroup)groups[2]).Layout();
        UnityEngine.Object.Destroy(go);
    }

    /// <summary>
    /// C is 5, so the defined values are not contiguous, and the numbers 2 to 4 are not defined.
    /// </summary>
    enum Kind : byte { A, B, C = 5 }

    [Fact]
    public void EnumPrimitiveAndCompositedDictionaryTools()
    {
        Assert.Equal(3, EnumTool.GetCount<Kind>());
        Assert.Equal(new[] { Kind.A, Kind.B, Kind.C }, EnumTool.GetEnumerable<Kind>().ToArray());
        // Indexes count the defined values by position, 0 to 2, not by their underlying values.
        Assert.Equal(new[] { 0, 1, 2 }, EnumTool.GetIndexValueEnumerable<Kind>().Select(p => p.index));
        Kind kind;
        Assert.True(typeof(Kind).TryParse("C", out kind));
        Assert.Equal(Kind.C, kind);
        // Any number parses, defined or not, while an unknown name fails and leaves the default,
        // A.
        Assert.True(typeof(Kind).TryParse("3", out kind));          // a number is taken, defined or not
        Assert.False(typeof(Kind).TryParse("D", out kind));
        Assert.Equal(Kind.A, kind);
        // An inclusive range of underlying values, 1 to 3: defined ones give their names and the
        // others their digits; a reversed range gives null.
        Assert.Equal(new[] { "B", "2", "3" }, EnumTool.GetEnumStringValues<Kind>(1, 3));
        Assert.Null(EnumTool.GetEnumStringValues<Kind>(3, 1));
        Assert.Equal(new[] { "A", "B", "C" }, typeof(Kind).GetEnumStringValues());
        // A type that is not an enum gives null.
        Assert.Null(typeof(int).GetEnumStringValues());
        Assert.Equal(new[] { Kind.B, (Kind)2 }, EnumTool.GetEnumerable<Kind>(1, 2).ToArray());

        Assert.Equal(0, 0ul.SearchFreeBitIndex());
        // Gives the index of the lowest clear bit: 0xB is 1011 in binary, so bit 2 is the first
        // one clear.
        Assert.Equal(2, 0xBul.SearchFreeBitIndex());
        Assert.Equal(7, 0x7Ful.SearchFreeBitIndex());
        Assert.Equal(8, 0xFFul.SearchFreeBitIndex());               // past the low byte: all 64 bits
        Assert.Equal(9, 0x1FFul.SearchFreeBitIndex());
        Assert.Equal(32, 0xFFFFFFFFul.SearchFreeBitIndex());
        Assert.Equal(63, (ulong.MaxValue >> 1).SearchFreeBitIndex());
        // With every bit set there is no free bit, and -1 says so.
        Assert.Equal(-1, ulong.MaxValue.SearchFreeBitIndex());

        var dict = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } };
        var composited = CompositedDictionary<string, int>.Create(dict);
        Assert.Equal(dict, composited.CreateDictionary());
        // After the key array is moved out, the composited value can no longer make a dictionary.
        Assert.Equal(2, composited.MoveKeyArray().Length);
        Assert.Null(composited.CreateDictionary());
        // Duplicate keys take the later value, so "a" ends up 3, and the value with no key, 4, is
        // dropped.
        var pairs = CompositedDictionary<string, int>.Create(new[] { "a", "b", "a" }, new[] { 1, 2, 3, 4 });
        Assert.Equal(new Dictionary<string, int> { { "a", 3 }, { "b", 2 } }, pairs.CreateDictionary());
        pairs.SetInvalid();
        Assert.Null(pairs.CreateDictionary());
        // A default value also gives null, as does one made invalid.
        Assert.Null(default(CompositedDictionary<string, int>).CreateDictionary());
    }

    // S31: an array of character data makes a list of them.
    [Fact]
    public void ChrDataListFromAnArray()
    {
        var datas = new[] { "a", "b" }.Select(id => {
            // Each character is read from its own JSON object; Reflect gets an empty dictionary
            // and returns true on success.
            var acc = new JSONAccessor();
            acc.Init("{\"id\": \"" + id + "\", \"name\": \"" + id.ToUpper() + "\"}");
            var data = new ChrData();
            Assert.True(data.Reflect(acc, new Dictionary<string, ChrData>()));
            return data;
        }).ToArray();
        // The list is looked up by id, and an unknown id gives null.
        var list = ChrDataList.Create(datas, true);
        Assert.Equal(2, list.count);
        Assert.Equal("B", list.ChrNameWithID("b"));
        Assert.Null(list.ChrDataWithID("c"));
    }

    // S26: a file read at once holds what the file holds; one read later holds it once loaded.
    [Fact]
    public void DirectFileResourceHolderReadsAFileAtOnceOrLater()
    {
        var path = Path.Combine(Assets, "Bundles/init/sceneData.json");
        // False reads at once: the holder is not loading and its resource is ready on return.
        var text = DirectFileResourceHolder.Create("scenes", path, DirectFileResourceHolder.ResourceType.Text, false);
        Assert.False(text.isLoading);
        Assert.Equal(File.ReadAllText(path), ((TextAsset)text.resource).text);
        // The asset's name joins the holder key with the file name in brackets.
        Assert.Equal("scenes(sceneData.json)", ((TextAsset)text.resource).name);

        // True loads later, so frames are stepped until loading ends.
        var image = DirectFileResourceHolder.Create("park", Path.Combine(Assets, "Bundles/bg/park.png"), DirectFileResourceHolder.ResourceType.Texture, true);
        Assert.True(image.isLoading);
        while (image.isLoading) Engine.Step();
        Assert.Equal(4, ((Texture2D)image.resource).width);
        // A missing file also ends its loading, with a null resource rather than an error.
        var missing = DirectFileResourceHolder.Create("none", Path.Combine(Assets, "none.txt"), DirectFileResourceHolder.ResourceType.Text, true);
        while (missing.isLoading) Engine.Step();
        Assert.Null(missing.resource);

        DirectFileResourceHolder.ResourceType type;
        Assert.True(DirectFileResourceHolder.TryGetResourceTypeFromPath("a.wav", out type));
        Assert.Equal(DirectFileResourceHolder.ResourceType.AudioClip, type);
        // The file type comes from the extension: ".wav" is an audio clip, while ".PNG" in
        // capitals and a name with no extension are not taken.
        Assert.False(DirectFileResourceHolder.TryGetResourceTypeFromPath("a.PNG", out type));
        Assert.False(DirectFileResourceHolder.TryGetResourceTypeFromPath("a", out type));
    }

    /// <summary>Prepares the one holder it is given, as the game's preparer does from its bundles.</summary>
    class OneHolderPreparer : IResourcePreparer
    {
        /// <summary>
        /// Every resource request gets this holder; every other creation gives null.
        /// </summary>
        public ResourceHolder holder;
        public string AssetBundleKeyWithResourceKey(string rsrcKey, ResourceType type) { return null; }
        public AssetBundleHolder CreateAssetBundleHolder(string bndlKey) { return null; }
        public ResourceHolder CreateResourceHolder(ResourceSupply rsrcSply, string rsrcKey, ResourceType type) { return holder; }
        public ResourceHolder CreateChrResourceHolder(ResourceSupply rsrcSply, string chrKey, string patKey, string rsrcKey) { return null; }
        public ResourceHolder CreateVoiceResourceHolder(ResourceSupply rsrcSply, string lowerSceneKey, string voiceKey) { return null; }
    }

    /// <summary>
    /// Not inlined, so the handle and the scene resources are unreachable once this method returns
    /// and the collector can finalize them.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    static void HoldAndDrop(SystemResources system, ResourceHolder holder)
    {
        // The handle is made and dropped at once; it and the scene resources below each take a
        // count on the holder.
        new ResourceHandle(holder);
        SceneResources.Create(system).ResourceHolderWithKey("scenes");
    }

    // A handle and scene resources that are dropped and collected release their holders on the main thread, in
    // the next frame, and not on the collector's thread.
    [Fact]
    public void DroppedHandlesAndSceneResourcesReleaseInTheNextFrame()
    {
        Frames(1);
        // False makes a holder that reads its file at once.
        var holder = DirectFileResourceHolder.Create("scenes", Path.Combine(Assets, "Bundles/init/sceneData.json"), DirectFileResourceHolder.ResourceType.Text, false);
        var system = SystemResources.Create(new OneHolderPreparer { holder = holder });
        // The system's own count on the holder.
        system.GetCreateResourceHolderWithKey("scenes", ResourceType.Init);
        HoldAndDrop(system, holder);
        // Three counts: the system's, the handle's and the scene resources'.
        Assert.Equal(3, holder.refCount);
        GC.Collect();
        GC.WaitForPendingFinalizers();
        // Finalizing does not release them: the releases wait for the main thread.
        Assert.Equal(3, holder.refCount);
        Frames(1);
        // The next frame runs the queued releases and takes the count back to one.
        Assert.Equal(1, holder.refCount);                          // the system's own count
    }

    // S30: an alert view shows as many buttons as it has spacings for, and says so.
    [Fact]
    public void AlertViewTakesAsManyButtonsAsItHasSpacingsFor()
    {
        var go = new GameObject("Alert");
        go.SetActive(false);
        var view = go.AddComponent<AlertView>();
        var inner = Child(go, "Inner");
        // The view finds its buttons as children of this group; each button has a Text child for
        // its title.
        var group = Child(inner, "Buttons").AddComponent<HorizontalLayoutGroup>();
        Button cancel = null;
        foreach (var name in new[] { "Button1", "Button2", "Cancel" }) {
            cancel = Child(group.gameObject, name).AddComponent<Button>();
            Child(cancel.gameObject, "Text").AddComponent<Text>();
        }
        Set(view, "_innerTransform", (RectTransform)inner.transform);
        Set(view, "_buttonGroup", group);
        Set(view, "_cancelButton", cancel);
        // Three spacings give a maximum of four buttons.
        Set(view, "_buttonHorizontalSpacings", new float[] { 40, 30, 20 });
        Set(view, "_toggleGroup", Child(inner, "Toggles").AddComponent<VerticalLayoutGroup>());
        go.SetActive(true);
        var pushed = new List<int>();
        view.buttonPushed = (v, id) => pushed.Add(id);

        Assert.Equal(4, view.maxButtonCount);
        // Three titles plus cancel make four buttons; the cancel button goes at position 1, and
        // the spacing used for four buttons is the third one, 20.
        view.SetupButtons(new[] { "a", "b", "c" }, 1, "cancel");
        Assert.Equal(4, view.buttonCount);
        Assert.Equal(20, group.spacing);
        Assert.Equal(new[] { "a", "cancel", "b", "c" }, Enumerable.Range(0, 4).Select(i => group.transform.GetChild(i).GetComponentInChildren<Text>().text));
        cancel.onClick.Invoke();
        group.transform.GetChild(3).GetComponent<Button>().onClick.Invoke();
        // The cancel button reports 0, and the fourth button reports 3.
        Assert.Equal(new[] { 0, 3 }, pushed);

        // Four titles plus cancel make five, over the maximum of four, so a message giving the
        // allowed range is logged and only one button is set up.
        var log = Log(() => view.SetupButtons(new[] { "a", "b", "c", "d" }, 4, "cancel"));
        Assert.Contains("(1～4)", log);
        Assert.Equal(1, view.buttonCount);
        UnityEngine.Object.Destroy(go);
    }
}
