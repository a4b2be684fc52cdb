/*
 * Tests id assignment, persistence and warranty figures, each test starting with no products file.
 */
using GalleRel.Desktop.Models;
using GalleRel.Desktop.Services;

namespace GalleRel.Desktop.Tests;

public class ProductServiceTests
{
    [Fact]
    public void AddGivesTheNextIdAndPersistsAndDeleteRemoves()
    {
        using var folders = new TestFolders();
        var service = new ProductService();

        service.Add(new Product { Name = "Kettle" });
        service.Add(new Product { Name = "Mixer" });
        service.Add(new Product { Name = "Cooker" });
        service.Delete(2);
        // After the delete two products remain, yet the new id is 4, not the count plus one, which
        // would repeat 3.
        service.Add(new Product { Name = "Chiller" });

        // A new service reads back what Add and Delete stored in the file.
        var stored = new ProductService().GetAll();
        Assert.Equal(new[] { (1, "Kettle"), (3, "Cooker"), (4, "Chiller") }, stored.Select(p => (p.Id, p.Name)));
    }

    [Fact]
    public void WarrantyFiguresShareTheZeroToNinetyDayWindow()
    {
        using var folders = new TestFolders();
        var service = new ProductService();
        // With no warranty years the warranty ends on the install date itself.
        Product EndingIn(int days) =>
            new() { Name = days.ToString(), WarrantyYears = 0, InstallDate = DateTime.Today.AddDays(days).ToString("yyyy-MM-dd") };
        // Days left of -1, 0, 90 and 91 bracket the window: 0 and 90 are expiring, -1 is expired
        // and 91 is active. The unreadable date counts as expired, with -1 days left.
        var products = new[] { EndingIn(-1), EndingIn(0), EndingIn(90), EndingIn(91), new Product { Name = "bad", InstallDate = "soon" } };
        foreach (var product in products) service.Add(product);

        Assert.Equal(new[] { "0", "90" }, service.GetExpiringProducts().Select(p => p.Name));
        Assert.Equal(new[] { "expired", "expiring", "expiring", "active", "expired" }, products.Select(ProductService.GetWarrantyStatus));
        Assert.Equal(new[] { -1, 0, 90, 91, -1 }, products.Select(ProductService.GetDaysLeft));
        // Units default to two years.
        Assert.Equal((new DateTime(2022, 3, 1) - DateTime.Today).Days, ProductService.GetDaysLeft(new Product { InstallDate = "2020-03-01" }));
    }
}
