/*
 * Tests that settings load as defaults when no file exists, and as saved once one does.
 */
using GalleRel.Desktop.Models;
using GalleRel.Desktop.Services;

namespace GalleRel.Desktop.Tests;

public class SettingsServiceTests
{
    [Fact]
    public void LoadGivesDefaultsWithoutAFileAndWhatSaveWrote()
    {
        using var folders = new TestFolders();
        var service = new SettingsService();

        var defaults = service.Load();
        Assert.Equal("", defaults.RecipesFolder);
        Assert.Equal("dark", defaults.Theme);

        service.Save(new AppSettings { OnboardingCompleted = true, ExportFolder = "/export", Theme = "light" });
        // A fresh instance shows the values came from the file, not from memory.
        var loaded = new SettingsService().Load();
        Assert.True(loaded.OnboardingCompleted);
        Assert.Equal("/export", loaded.ExportFolder);
        Assert.Equal("light", loaded.Theme);
    }
}
