/*
 * Round-trips game preferences and a save-info list through files keyed with Settings.BASE_KEY,
 * each test writing into its own random temp folder. The first test checks the write-then-move
 * save and that unset fields keep their defaults. The second writes one filled slot with a title,
 * ticks, text data and thumbnail, and reads all of them back through a chunk writer and reader.
 */
using System.IO;
using ADV;
using ADV.Data;
using ADV.IO;
using MyGame;
using UnityEngine;
using VELVEREN.IO;
using Xunit;

public class SaveFileTests
{
    /// <summary>
    /// A random file name under the temp path keeps runs from sharing files. The folder is not
    /// deleted afterwards.
    /// </summary>
    static string TempDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        Directory.CreateDirectory(dir);
        return dir;
    }

    // As Settings.SaveGamePreferences and LoadGamePreferences: written to a temp file, moved to prefs.dat.
    [Fact]
    public void GamePreferencesSaveToPrefsDatAndLoadBack()
    {
        string dir = TempDir();
        string temp = Path.Combine(dir, "temp.dat"), prefsPath = Path.Combine(dir, "prefs.dat");
        var prefs = new MyGamePreferences(Settings.CHUNK_ID_PREFERENCES);
        prefs.volumeBGM = 0.25f;
        prefs.isFullScreen = true;
        prefs.textAttribute = GamePreferences.TextAttribute.Edge;
        prefs.characterTextSettingSameId = "Chr3";
        // Save writes to temp first and then leaves only prefsPath, as the next two asserts check.
        Assert.True(prefs.Save(temp, Settings.BASE_KEY, prefsPath));
        Assert.True(File.Exists(prefsPath));
        Assert.False(File.Exists(temp));

        var loaded = new MyGamePreferences(Settings.CHUNK_ID_PREFERENCES);
        loaded.Load(prefsPath, Settings.BASE_KEY, Settings.CHUNK_ID_PREFERENCES);
        Assert.Equal(0.25f, loaded.volumeBGM);
        Assert.True(loaded.isFullScreen);
        Assert.Equal(GamePreferences.TextAttribute.Edge, loaded.textAttribute);
        Assert.Equal("Chr3", loaded.characterTextSettingSameId);
        // volumeSE was never set, so 0.8 must be its default carried through save and load.
        Assert.Equal(0.8f, loaded.volumeSE);    // an unchanged default stays
    }

    // As Settings.SaveSaveInfoList and LoadSaveInfoList, with the chunk ids Settings names.
    [Fact]
    public void SaveInfoListWithAThumbnailWritesAndReadsBack()
    {
        // The scheme is static and shared, so one is created only when none is set yet. Later
        // asserts read the count from the scheme rather than from these arguments.
        if (SaveInfoScheme.currentSaveInfoScheme == null) {
            SaveInfoScheme.currentSaveInfoScheme = SaveInfoScheme.Create(1,
                SaveInfoScheme.Flags.TitleEnabled | SaveInfoScheme.Flags.DateTimeEnabled,
                Settings.CHUNK_ID_SAVE_INFO, Settings.CHUNK_ID_SAVE_INFO_THUMBNAIL, 3, 3, 16, 9);
        }
        var scheme = SaveInfoScheme.currentSaveInfoScheme;
        var info = new SaveInfo(scheme, true);
        info.title = "第一章";
        // A fixed tick count lets the read-back compare exactly.
        info.SetDateTimeWithTicks(636000000000000000);
        info.SetThumbnailDataWithTexture(new Texture2D(scheme.thumbnailWidth, scheme.thumbnailHeight));
        var list = SaveInfoList.Create(0);
        // Only slot 1 is filled, so slot 0 must read back as invalid and without a thumbnail.
        list.SetSaveInfoAtIndex(1, info, "{\"scene\":\"s1\"}");

        string path = Path.Combine(TempDir(), "0.dat");
        using (ChunkWriter cw = FileTool.CreateChunkWriter(path, Settings.BASE_KEY)) {
            Assert.True(list.Save(cw));
        }
        SaveInfoList read;
        using (ChunkReader cr = FileTool.CreateChunkReader(path, Settings.BASE_KEY)) {
            read = SaveInfoList.Load(cr, 0);
        }

        // The count is the scheme's full slot count, not the number of filled slots.
        Assert.Equal(scheme.saveDataCount, read.count);
        Assert.False(read.SaveInfoAt(0).isValid);
        Assert.Null(read.SaveInfoAt(0).CreateThumbnail());  // an empty slot has no thumbnail
        var slot = read.SaveInfoAt(1);
        Assert.True(slot.isValid);
        Assert.Equal("第一章", slot.title);
        Assert.Equal(636000000000000000, slot.dateTime.Ticks);
        Assert.Equal("{\"scene\":\"s1\"}", read.TextSaveDataAt(1));
        var thumbnail = slot.CreateThumbnail();
        Assert.Equal(16, thumbnail.width);
        Assert.Equal(9, thumbnail.height);
    }
}
