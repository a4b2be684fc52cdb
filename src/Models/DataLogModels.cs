/*
 * Plain data holders for cooking data logs: one logged sample with its product temperature and set
 * points, a view model that holds the samples next to label and value lists for charting, and a
 * listing entry for a stored log file with its upload text and size.
 */
namespace GalleRel.Desktop.Models
{
    public class DataLogEntry
    {
        /// <summary>
        /// Each sample carries its own date and time strings and a temperature unit code next to
        /// the numeric readings.
        /// </summary>
        public int Millisecond { get; set; }
        public double ProductTemp { get; set; }
        public double ProductSP { get; set; }
        public double JacketSP { get; set; }
        public string Date { get; set; } = "";
        public string Time { get; set; } = "";
        public int TempUnit { get; set; }
    }

    public class DataLogViewModel
    {
        public string FileName { get; set; } = "";
        /// <summary>
        /// The unit code of the file as loaded is kept here.
        /// </summary>
        public int OriginalTempUnit { get; set; }
        public List<DataLogEntry> Entries { get; set; } = new();
        public List<string> Labels { get; set; } = new();
        public List<double> ProductTempData { get; set; } = new();
        public List<double> JacketSPData { get; set; } = new();
        public List<double> ProductSPData { get; set; } = new();
    }

    public class DataLogFile
    {
        public string FileName { get; set; } = "";
        public string DateUploaded { get; set; } = "";
        /// <summary>
        /// Size is a long so files larger than the int range can be listed.
        /// </summary>
        public long FileSize { get; set; }
    }
}
