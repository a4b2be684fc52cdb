using GalleRel.Desktop.Models;
using GalleRel.Desktop.Services;

// The services keep settings.json and products.json in App_Data beside the test binaries, so
// tests that write there must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalleRel.Desktop.Tests;

/// <summary>
/// Starts a test with no settings or products file and a fresh temporary folder, and puts App_Data
/// back as it was found when disposed.
/// </summary>
public sealed class TestFolders : IDisposable
{
    private readonly Dictionary<string, byte[]?> _saved = new();

    public string Temp { get; } = Directory.CreateTempSubdirectory("gallerel-tests-").FullName;

    public TestFolders()
    {
        // The services create App_Data themselves; it is made here first only to look into it.
        var appData = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "App_Data")).FullName;
        foreach (var name in new[] { "settings.json", "products.json" })
        {
            var path = Path.Combine(appData, name);
            _saved[path] = File.Exists(path) ? File.ReadAllBytes(path) : null;
            File.Delete(path);
        }
    }

    public static SettingsService SaveSettings(AppSettings config)
    {
        var settings = new SettingsService();
        settings.Save(config);
        return settings;
    }

    public void Dispose()
    {
        foreach (var (path, bytes) in _saved)
        {
            if (bytes is null) File.Delete(path);
            else File.WriteAllBytes(path, bytes);
        }
        Directory.Delete(Temp, true);
    }
}
