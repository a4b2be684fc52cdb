/*
 * Reads, parses and stores cooker temperature logs. A log is a CSV file with the columns Date,
 * Time, Millisecond, PRODUCT_TEMP, PRODUCT_SP, JACKET_SP and TEMP_UNIT (0 = Fahrenheit,
 * 1 = Celsius), header line first. Stored logs live in a data log folder read from the settings on
 * every access, with the DataLogs folder beside the executable as the fallback.
 */
using GalleRel.Desktop.Models;
using System.Globalization;
using System.Text;

namespace GalleRel.Desktop.Services
{
    public class DataLoggerService
    {
        private readonly SettingsService _settings;

        public DataLoggerService(SettingsService settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Null after a successful save and a message after a failed one.
        /// </summary>
        public string? LastError { get; private set; }

        private string DataLogFolder
        {
            get
            {
                var config = _settings.Load();
                if (!string.IsNullOrWhiteSpace(config.DataLogFolder)) return config.DataLogFolder;
                return Path.Combine(AppContext.BaseDirectory, "DataLogs");
            }
        }

        /// <summary>
        /// Only the name part is used, so the file is always looked for in the data log folder;
        /// null means there is nothing to read.
        /// </summary>
        public string? ReadFile(string fileName)
        {
            var path = Path.Combine(DataLogFolder, Path.GetFileName(fileName));
            if (!File.Exists(path)) return null;
            return File.ReadAllText(path);
        }

        /// <summary>
        /// Lines that don't hold seven fields with numbers in the numeric columns are skipped, the
        /// header among them. A file without data rows gives a model with no entries.
        /// </summary>
        public DataLogViewModel ParseText(string content, string fileName)
        {
            var vm = new DataLogViewModel { FileName = Path.GetFileName(fileName) };
            // Numbers are read with the invariant culture, so "71.5" means the same on every
            // machine.
            var inv = CultureInfo.InvariantCulture;
            foreach (var line in content.Split('\n'))
            {
                var parts = line.Trim().Split(',').Select(p => p.Trim().Trim('"')).ToArray();
                if (parts.Length < 7) continue;
                if (!int.TryParse(parts[2], NumberStyles.Integer, inv, out var ms)
                    || !double.TryParse(parts[3], NumberStyles.Float, inv, out var productTemp)
                    || !double.TryParse(parts[4], NumberStyles.Float, inv, out var productSP)
                    || !double.TryParse(parts[5], NumberStyles.Float, inv, out var jacketSP)
                    || !int.TryParse(parts[6], NumberStyles.Integer, inv, out var unit)) continue;
                vm.Entries.Add(new DataLogEntry
                {
                    Date = parts[0],
                    Time = parts[1],
                    Millisecond = ms,
                    ProductTemp = productTemp,
                    ProductSP = productSP,
                    JacketSP = jacketSP,
                    TempUnit = unit
                });
                vm.Labels.Add(parts[1]);
                vm.ProductTempData.Add(productTemp);
                vm.ProductSPData.Add(productSP);
                vm.JacketSPData.Add(jacketSP);
            }
            // The log's unit is the unit of its first row.
            vm.OriginalTempUnit = vm.Entries.FirstOrDefault()?.TempUnit ?? 0;
            return vm;
        }

        /// <summary>
        /// The content is stored under the file's name without folders, so a picked log can be
        /// opened again later by that name.
        /// </summary>
        public void SaveFile(string fileName, string content)
        {
            try
            {
                Directory.CreateDirectory(DataLogFolder);
                File.WriteAllText(Path.Combine(DataLogFolder, Path.GetFileName(fileName)), content, new UTF8Encoding(false));
                LastError = null;
            }
            catch (Exception ex)
            {
                LastError = $"Could not save the log to the data log folder: {ex.Message}";
            }
        }

        public static double FahrenheitToCelsius(double fahrenheit) => (fahrenheit - 32) * 5 / 9;

        public static double CelsiusToFahrenheit(double celsius) => celsius * 9 / 5 + 32;
    }
}
