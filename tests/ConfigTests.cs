/*
 * Checks that Config survives an XML round trip with every property set away from its default, and
 * checks the defaults returned when the file is missing.
 */
using System;
using System.IO;
using MissMaggie;
using Xunit;

public class ConfigTests
{
    [Fact]
    public void SavedConfigLoadsBackWhole()
    {
        // GetTempFileName creates an empty file, which SaveToFile then overwrites.
        string path = Path.GetTempFileName();
        var config = new Config
        {
            AutoStart = true, AutoDownload = true, AutoSetWallPaper = true, AutoQuit = true, AutoMinimize = true,
            StoreFolder = "/tmp/walls", PluginFileName = "Other.Plugin", Mode = Config.WallPaperMode.CropToFit
        };

        Config.SaveToFile(config, path);
        Config loaded = Config.LoadFromFile(path);

        // Comparing two arrays checks all eight values in one assertion.
        Assert.Equal(new object[] { true, true, true, true, true, "/tmp/walls", "Other.Plugin", Config.WallPaperMode.CropToFit },
            new object[] { loaded.AutoStart, loaded.AutoDownload, loaded.AutoSetWallPaper, loaded.AutoQuit,
                loaded.AutoMinimize, loaded.StoreFolder, loaded.PluginFileName, loaded.Mode });
        File.Delete(path);
    }

    [Fact]
    public void MissingFileGivesDefaults()
    {
        // A new GUID as the name makes sure no such file exists.
        Config config = Config.LoadFromFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"));

        // Only rootedness is checked, because the Pictures folder differs by machine and user.
        Assert.True(Path.IsPathRooted(config.StoreFolder));
        Assert.Equal("WallPaper.Download.Bing", config.PluginFileName);
        Assert.Equal(Config.WallPaperMode.Stretch, config.Mode);
        Assert.False(config.AutoStart || config.AutoDownload || config.AutoSetWallPaper || config.AutoQuit || config.AutoMinimize);
    }
}
