/*
 * Keeps the list of installed units as one indented JSON array in products.json under the App_Data
 * folder beside the executable, and works out warranty figures from each unit's install date.
 * Every change reads the whole file, edits the list in memory and writes the whole file back, so
 * nothing is cached between calls. A warranty ends at the install date plus WarrantyYears, and
 * GetExpiringProducts and GetWarrantyStatus share the same window of 0 to 90 days left, both ends
 * included.
 */
using GalleRel.Desktop.Models;
using System.Text.Json;

namespace GalleRel.Desktop.Services
{
    public class ProductService
    {
        private readonly string _dataFile;

        public ProductService()
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "App_Data");
            Directory.CreateDirectory(folder);
            _dataFile = Path.Combine(folder, "products.json");
        }

        /// <summary>
        /// A missing file or a JSON literal null gives an empty list, but malformed JSON throws.
        /// </summary>
        public List<Product> GetAll()
        {
            if (!File.Exists(_dataFile)) return [];
            var json = File.ReadAllText(_dataFile);
            return JsonSerializer.Deserialize<List<Product>>(json) ?? [];
        }

        public void SaveAll(List<Product> products)
        {
            var json = JsonSerializer.Serialize(products, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(_dataFile, json);
        }

        public void Add(Product product)
        {
            var products = GetAll();
            // The new id is one past the highest stored id, so ids 1, 2 and 5 give 6 and an empty
            // list gives 1; after the top id is deleted, that id is handed out again.
            product.Id = products.Count > 0 ? products.Max(p => p.Id) + 1 : 1;
            products.Add(product);
            SaveAll(products);
        }

        public void Delete(int id)
        {
            var products = GetAll();
            products.RemoveAll(p => p.Id == id);
            SaveAll(products);
        }

        public List<Product> GetExpiringProducts()
        {
            var today = DateTime.Today;
            return GetAll().Where(p =>
            {
                // Units whose date doesn't parse are left out here, while GetWarrantyStatus calls
                // them expired and GetDaysLeft returns -1.
                if (!DateTime.TryParse(p.InstallDate, out var install)) return false;
                var warrantyEnd = install.AddYears(p.WarrantyYears);
                // A warranty ending today gives 0 and is included, one ending in 90 days is
                // included, and one ending in 91 days or yesterday is not.
                var daysLeft = (warrantyEnd - today).Days;
                return daysLeft >= 0 && daysLeft <= 90;
            }).ToList();
        }

        public static string GetWarrantyStatus(Product p)
        {
            if (!DateTime.TryParse(p.InstallDate, out var install)) return "expired";
            var warrantyEnd = install.AddYears(p.WarrantyYears);
            var daysLeft = (warrantyEnd - DateTime.Today).Days;
            if (daysLeft < 0) return "expired";
            if (daysLeft <= 90) return "expiring";
            return "active";
        }

        public static int GetDaysLeft(Product p)
        {
            // A result of -1 also means the warranty ended yesterday, so it can't tell an
            // unparsable date from a real count.
            if (!DateTime.TryParse(p.InstallDate, out var install)) return -1;
            return (install.AddYears(p.WarrantyYears) - DateTime.Today).Days;
        }
    }
}
