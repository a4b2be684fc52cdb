/*
 * Data for one installed unit with its warranty terms, and a page model that holds the unit list
 * with counts for each warranty state.
 */
namespace GalleRel.Desktop.Models
{
    public class Product
    {
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public string Model { get; set; } = "";
        public string Category { get; set; } = "";
        public string Serial { get; set; } = "";
        /// <summary>
        /// Kept as text and parsed with DateTime.TryParse by ProductService, so a value that
        /// doesn't parse is reported as expired.
        /// </summary>
        public string InstallDate { get; set; } = "";
        /// <summary>
        /// Units default to a two-year warranty.
        /// </summary>
        public int WarrantyYears { get; set; } = 2;
        public string Notes { get; set; } = "";
        public string ImagePath { get; set; } = "";
    }

    public class ProductsViewModel
    {
        public List<Product> Products { get; set; } = new();
        public int ActiveCount { get; set; }
        public int ExpiringCount { get; set; }
        public int ExpiredCount { get; set; }
    }
}
