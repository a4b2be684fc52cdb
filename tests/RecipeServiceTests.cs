/*
 * Tests the recipe service on a recipes folder under the test's temporary folder, which a saved
 * settings file names. Tests change those settings to move the folder or add an export folder.
 * Together they cover saving, listing, reading, renaming, deleting, importing with name clashes
 * and bad content, exporting, and the fallback folder.
 */
using GalleRel.Desktop.Models;
using GalleRel.Desktop.Services;

namespace GalleRel.Desktop.Tests;

public class RecipeServiceTests : IDisposable
{
    private const string Header = "DESCRIPTION,COOK_TEMP,PRODUCT_TEMP,HOURS,MINUTES,MIXER_SPEED,WATER_VOLUME\n";

    private readonly TestFolders _folders = new();
    private readonly SettingsService _settings;
    private readonly RecipeService _service;
    private readonly string _recipes;

    public RecipeServiceTests()
    {
        _recipes = Path.Combine(_folders.Temp, "recipes");
        _settings = TestFolders.SaveSettings(new AppSettings { RecipesFolder = _recipes });
        _service = new RecipeService(_settings);
    }

    public void Dispose() => _folders.Dispose();

    [Fact]
    public void SavedRecipesAreListedReadRenamedAndDeleted()
    {
        // The description holds a comma and quotes, so it reads back equal only if saving quotes
        // and escapes it.
        var step = new RecipeItem { Description = "Heat, then stir \"gently\"", CookTemp = 180, ProductTemp = 165, Hours = 1, Minutes = 30, MixerSpeed = 4, WaterVolume = 20 };
        // The slash is dropped from the name, which gives BreadDay 1.txt.
        _service.Save("Bread/Day 1", [step]);
        // A file with the right header but no valid row is left out of the list.
        File.WriteAllText(Path.Combine(_recipes, "notes.txt"), Header + "no data here\n");

        Assert.Equal(new[] { "BreadDay 1.txt" }, _service.GetAll().Select(r => r.FileName));
        var read = _service.Get("BreadDay 1.txt")!.Items.Single();
        Assert.Equivalent(step, read);
        Assert.StartsWith("\"DESCRIPTION\"", System.Text.Encoding.UTF8.GetString(_service.GetBytes("BreadDay 1.txt")));

        // Update renames the file and replaces its steps, so only Rolls.txt is listed, holding two
        // steps.
        _service.Update("BreadDay 1.txt", "Rolls", [step, step]);
        Assert.Equal(new[] { "Rolls.txt" }, _service.GetAll().Select(r => r.FileName));
        Assert.Equal(2, _service.Get("Rolls.txt")!.Items.Count);

        _service.Delete("Rolls.txt");
        Assert.Empty(_service.GetAll());
        Assert.Null(_service.Get("Rolls.txt"));
        // An absent recipe gives null from Get and an empty array from GetBytes, not an exception.
        Assert.Empty(_service.GetBytes("Rolls.txt"));
    }

    [Fact]
    public void ImportStoresValidContentUnderAFreeNameAndRefusesInvalidContent()
    {
        var content = Header + "\"Heat\",\"180\",\"165\",\"1\",\"30\",\"4\",\"20\"\r\n";

        // The folder part is dropped and the extension becomes .txt. Importing the same name again
        // adds _1, and the file keeps the content exactly as given.
        Assert.Equal("Soup.txt", _service.Import("C:/in/Soup.csv", content));
        Assert.Equivalent(new RecipeItem { Description = "Heat", CookTemp = 180, ProductTemp = 165, Hours = 1, Minutes = 30, MixerSpeed = 4, WaterVolume = 20 },
            _service.Get("Soup.txt")!.Items.Single());
        Assert.Equal("Soup_1.txt", _service.Import("Soup.txt", content));
        Assert.Equal(content, File.ReadAllText(Path.Combine(_recipes, "Soup_1.txt")));

        var badHeader = Assert.Throws<InvalidDataException>(() => _service.Import("x.txt", "NAME,TEMP\nHeat,180,165,1,30,4,20\n"));
        Assert.StartsWith("Invalid recipe file.", badHeader.Message);
        var noRows = Assert.Throws<InvalidDataException>(() => _service.Import("x.txt", Header + "Heat,hot,165\n"));
        Assert.StartsWith("File has the correct header but no valid recipe data rows.", noRows.Message);
        // Neither refused import left a file behind, so only the two Soup files are listed.
        Assert.Equal(2, _service.GetAll().Count);
    }

    [Fact]
    public void ExportCopiesIntoTheExportFolderOnlyWhenOneIsSet()
    {
        _service.Save("Stew", [new RecipeItem { Description = "Simmer" }]);
        // With no export folder set, Export copies nothing and returns null.
        Assert.Null(_service.Export("Stew.txt"));

        var export = Path.Combine(_folders.Temp, "export");
        _settings.Save(new AppSettings { RecipesFolder = _recipes, ExportFolder = export });
        Assert.Equal(export, _service.Export("Stew.txt"));
        Assert.Equal(_service.GetBytes("Stew.txt"), File.ReadAllBytes(Path.Combine(export, "Stew.txt")));
        // Exporting an absent recipe throws rather than returning null.
        Assert.Throws<FileNotFoundException>(() => _service.Export("Missing.txt"));
    }

    [Fact]
    public void TheRecipesFolderFollowsTheSettingsOnTheNextCall()
    {
        _service.Save("Stew", [new RecipeItem()]);
        var other = Path.Combine(_folders.Temp, "other");
        _settings.Save(new AppSettings { RecipesFolder = other });

        // The folder is read from the settings on every access, so the stew saved in the first
        // folder isn't listed from the new one.
        Assert.Equal(other, _service.RecipesFolder);
        Assert.Empty(_service.GetAll());

        _settings.Save(new AppSettings());
        // Empty settings fall back to a Recipes folder beside the executable.
        Assert.Equal(Path.Combine(AppContext.BaseDirectory, "Recipes"), _service.RecipesFolder);
    }
}
