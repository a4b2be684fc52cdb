/*
 * User preferences, where an empty recipes folder falls back to the default folder and an empty
 * export folder turns export off.
 */
namespace GalleRel.Desktop.Models
{
    public class AppSettings
    {
        public bool OnboardingCompleted { get; set; }
        public string RecipesFolder { get; set; } = "";
        public string ExportFolder { get; set; } = "";
        public string DataLogFolder { get; set; } = "";
        public string Theme { get; set; } = "dark";
    }
}
