/*
 * Manages recipe step files as comma-separated .txt files in a recipes folder read from the
 * settings on every access, with the Recipes folder beside the executable as the fallback. Files
 * are listed only if their first line names DESCRIPTION and COOK_TEMP and at least one later line
 * has seven fields with an integer in the second. They are parsed into RecipeItem rows and written
 * back with a fixed seven-column header. Import checks pasted content against the same rules
 * before storing it word for word, and Export copies a stored file into the configured export
 * folder.
 */
using GalleRel.Desktop.Models;
using System.Text;

namespace GalleRel.Desktop.Services
{
    public class RecipeService
    {
        private readonly SettingsService _settings;

        public RecipeService(SettingsService settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Settings are loaded again each time this is read, so a folder change saved through
        /// SettingsService takes effect on the next call.
        /// </summary>
        public string RecipesFolder
        {
            get
            {
                var config = _settings.Load();
                if (!string.IsNullOrWhiteSpace(config.RecipesFolder)) return config.RecipesFolder;
                return Path.Combine(AppContext.BaseDirectory, "Recipes");
            }
        }

        private string? ExportFolder
        {
            get
            {
                var config = _settings.Load();
                if (!string.IsNullOrWhiteSpace(config.ExportFolder)) return config.ExportFolder;
                return null;
            }
        }

        public List<RecipeFile> GetAll()
        {
            // The folder is created first so a fresh install lists nothing instead of throwing.
            Directory.CreateDirectory(RecipesFolder);
            var result = new List<RecipeFile>();
            foreach (var file in Directory.GetFiles(RecipesFolder, "*.txt"))
            {
                if (!IsRecipeFile(file)) continue;
                result.Add(new RecipeFile
                {
                    FileName = Path.GetFileName(file),
                    Items = ParseFile(file)
                });
            }
            return result;
        }

        public RecipeFile? Get(string fileName)
        {
            var path = Path.Combine(RecipesFolder, fileName);
            if (!File.Exists(path)) return null;
            return new RecipeFile { FileName = fileName, Items = ParseFile(path) };
        }

        public void Save(string recipeName, List<RecipeItem> items)
        {
            Directory.CreateDirectory(RecipesFolder);
            // Characters not allowed in file names are removed, so a name like "Bread: Day 1"
            // becomes "Bread Day 1.txt", and an existing file with that name is overwritten.
            var fileName = string.Concat(recipeName.Split(Path.GetInvalidFileNameChars())) + ".txt";
            WriteFile(Path.Combine(RecipesFolder, fileName), items);
        }

        public void Update(string originalFileName, string newName, List<RecipeItem> items)
        {
            Directory.CreateDirectory(RecipesFolder);
            var oldPath = Path.Combine(RecipesFolder, originalFileName);
            // The old file is deleted before the new one is written, so renaming to the same name
            // simply rewrites that file.
            if (File.Exists(oldPath)) File.Delete(oldPath);
            var newFileName = string.Concat(newName.Split(Path.GetInvalidFileNameChars())) + ".txt";
            WriteFile(Path.Combine(RecipesFolder, newFileName), items);
        }

        public void Delete(string fileName)
        {
            var path = Path.Combine(RecipesFolder, fileName);
            if (File.Exists(path)) File.Delete(path);
        }

        public byte[] GetBytes(string fileName)
        {
            var path = Path.Combine(RecipesFolder, fileName);
            if (!File.Exists(path)) return Array.Empty<byte>();
            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            return ms.ToArray();
        }

        public string? Export(string fileName)
        {
            var folder = ExportFolder;
            // Null means no export folder is set, which the caller must tell apart from a
            // successful copy that returns the folder path.
            if (string.IsNullOrWhiteSpace(folder)) return null;
            var source = Path.Combine(RecipesFolder, fileName);
            if (!File.Exists(source)) throw new FileNotFoundException($"Recipe '{fileName}' not found.");
            Directory.CreateDirectory(folder);
            var destination = Path.Combine(folder, fileName);
            using var src = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // FileMode.Create replaces any file of the same name already in the export folder.
            using var dst = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None);
            src.CopyTo(dst);
            return folder;
        }

        public string Import(string originalFileName, string content)
        {
            // Splitting on '\n' leaves a '\r' at the end of CRLF lines, and the Trim calls below
            // remove it; blank lines are dropped.
            var lines = content.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            var header = lines.FirstOrDefault()?.Trim().ToUpperInvariant() ?? "";
            if (!header.Contains("DESCRIPTION") || !header.Contains("COOK_TEMP"))
                throw new InvalidDataException("Invalid recipe file. Header must contain DESCRIPTION and COOK_TEMP columns.");

            var hasDataRows = lines.Skip(1).Any(line =>
            {
                var parts = SplitFields(line.Trim());
                // The header line itself fails this test because its second field is not a number.
                return parts.Length >= 7 && int.TryParse(parts[1].Trim('"'), out _);
            });
            if (!hasDataRows)
                throw new InvalidDataException("File has the correct header but no valid recipe data rows.");

            Directory.CreateDirectory(RecipesFolder);
            var fileName = string.Concat(Path.GetFileNameWithoutExtension(originalFileName)
                .Split(Path.GetInvalidFileNameChars()));
            // A name made only of invalid characters is replaced by ImportedRecipe.
            if (string.IsNullOrWhiteSpace(fileName)) fileName = "ImportedRecipe";

            var destination = Path.Combine(RecipesFolder, fileName + ".txt");
            if (File.Exists(destination))
            {
                // The first free numbered name is used, so if Soup.txt and Soup_1.txt exist the
                // import becomes Soup_2.txt.
                int i = 1;
                while (File.Exists(Path.Combine(RecipesFolder, $"{fileName}_{i}.txt"))) i++;
                fileName = $"{fileName}_{i}";
                destination = Path.Combine(RecipesFolder, fileName + ".txt");
            }

            // The content is stored exactly as given, without a byte order mark, and is not
            // rewritten into the standard header.
            File.WriteAllText(destination, content, new UTF8Encoding(false));
            return fileName + ".txt";
        }

        private static void WriteFile(string path, List<RecipeItem> items)
        {
            var sb = new StringBuilder();
            // This header passes the DESCRIPTION and COOK_TEMP check in IsRecipeFile, so saved
            // files always show up in GetAll once they hold at least one step.
            sb.AppendLine("\"DESCRIPTION\",\"COOK_TEMP\",\"PRODUCT_TEMP\",\"HOURS\",\"MINUTES\",\"MIXER_SPEED\",\"WATER_VOLUME\"");
            foreach (var item in items)
                sb.AppendLine($"\"{item.Description?.Replace("\"", "\"\"")}\",{item.CookTemp},{item.ProductTemp},{item.Hours},{item.Minutes},{item.MixerSpeed},{item.WaterVolume}");
            File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
        }

        private static bool IsRecipeFile(string path)
        {
            try
            {
                using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using var reader = new StreamReader(stream);
                // Matching is case-insensitive and by substring, so the column names may be quoted
                // or in any case.
                var header = reader.ReadLine()?.Trim().ToUpperInvariant() ?? "";
                if (!header.Contains("DESCRIPTION") || !header.Contains("COOK_TEMP")) return false;
                string? dataLine;
                while ((dataLine = reader.ReadLine()) != null)
                {
                    var trimmed = dataLine.Trim();
                    if (string.IsNullOrEmpty(trimmed)) continue;
                    var parts = SplitFields(trimmed);
                    if (parts.Length >= 7 && int.TryParse(parts[1].Trim('"'), out _)) return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        private static List<RecipeItem> ParseFile(string path)
        {
            var items = new List<RecipeItem>();
            string[] data;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                data = reader.ReadToEnd().Split('\n');

            // The first line is always treated as the header and skipped, with no check of what it
            // holds.
            foreach (var line in data.Skip(1))
            {
                var trimmed = line.Trim();
                if (string.IsNullOrEmpty(trimmed)) continue;
                var parts = SplitFields(trimmed);
                // Fields are split on commas outside double quotes, and rows with fewer than seven
                // fields are skipped.
                if (parts.Length < 7) continue;
                items.Add(new RecipeItem
                {
                    Description  = parts[0],
                    CookTemp     = int.TryParse(parts[1], out int ct)  ? ct  : 0,
                    ProductTemp  = int.TryParse(parts[2], out int pt)  ? pt  : 0,
                    Hours        = int.TryParse(parts[3], out int h)   ? h   : 0,
                    Minutes      = int.TryParse(parts[4], out int m)   ? m   : 0,
                    MixerSpeed   = int.TryParse(parts[5], out int ms)  ? ms  : 0,
                    WaterVolume  = int.TryParse(parts[6], out int wv)  ? wv  : 0,
                });
            }
            return items;
        }

        // A double quote opens a quoted field only at the start of a field and closes it only
        // before a comma or the line's end; inside one, a doubled quote reads as one quote and
        // commas are kept. The enclosing quotes are removed.
        private static string[] SplitFields(string line)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            var quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                var c = line[i];
                if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"') { field.Append(c); i++; }
                else if (c == '"' && (quoted ? i + 1 == line.Length || line[i + 1] == ',' : field.Length == 0)) quoted = !quoted;
                else if (c == ',' && !quoted) { fields.Add(field.ToString()); field.Clear(); }
                else field.Append(c);
            }
            fields.Add(field.ToString());
            return fields.ToArray();
        }
    }
}
