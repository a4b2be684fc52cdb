/*
 * One recipe step with its seven values, a stored recipe file holding its parsed steps, and the
 * model for creating a recipe.
 */
namespace GalleRel.Desktop.Models
{
    public class RecipeItem
    {
        /// <summary>
        /// RecipeService writes these seven properties in this order as the file's columns.
        /// </summary>
        public string Description { get; set; } = "";
        public int CookTemp { get; set; }
        public int ProductTemp { get; set; }
        public int Hours { get; set; }
        public int Minutes { get; set; }
        public int MixerSpeed { get; set; }
        public int WaterVolume { get; set; }
    }

    public class RecipeFile
    {
        public string FileName { get; set; } = "";
        public List<RecipeItem> Items { get; set; } = new();
    }

    public class RecipeCreateViewModel
    {
        public string RecipeName { get; set; } = "";
        /// <summary>
        /// A new recipe starts with one empty step instead of an empty list.
        /// </summary>
        public List<RecipeItem> Items { get; set; } = new() { new RecipeItem() };
    }
}
