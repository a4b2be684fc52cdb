/*
 * Stores the single AppSettings object as indented JSON in settings.json under the App_Data folder
 * beside the executable. Load reads the file again on every call and returns defaults when the
 * file is missing, which lets RecipeService pick up folder changes without a restart.
 */
using GalleRel.Desktop.Models;
using System.Text.Json;

namespace GalleRel.Desktop.Services
{
    public class SettingsService
    {
        private readonly string _settingsFile;

        public SettingsService()
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "App_Data");
            Directory.CreateDirectory(folder);
            _settingsFile = Path.Combine(folder, "settings.json");
        }

        public AppSettings Load()
        {
            if (!File.Exists(_settingsFile)) return new AppSettings();
            var json = File.ReadAllText(_settingsFile);
            // A JSON literal null falls back to defaults, but malformed JSON throws.
            return JsonSerializer.Deserialize<AppSettings>(json) ?? new AppSettings();
        }

        public void Save(AppSettings settings)
        {
            var json = JsonSerializer.Serialize(settings, new JsonSerializerOptions { WriteIndented = true });
            // The whole file is replaced on every save, so callers should change a loaded object
            // and pass all of it back.
            File.WriteAllText(_settingsFile, json);
        }
    }
}
