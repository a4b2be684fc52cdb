/*
 * Tests the service directly. Parsing runs under German culture, and saving first targets a plain
 * file to force a failure, then a real folder.
 */
using GalleRel.Desktop.Models;
using GalleRel.Desktop.Services;
using System.Globalization;

namespace GalleRel.Desktop.Tests;

public class DataLoggerServiceTests
{
    [Fact]
    public void ParseSkipsHeaderAndBadRowsReadsNumbersInvariantlyAndTakesTheLogsUnit()
    {
        // Only the quoted row and the last row, which has no line end, are valid; the header, text
        // in a number column, a four-field row and the blank line are all skipped.
        var content =
            "Date,Time,Millisecond,PRODUCT_TEMP,PRODUCT_SP,JACKET_SP,TEMP_UNIT\r\n" +
            "\"2024-01-15\",\"08:00:00\",250,71.5,74,82.25,1\r\n" +
            "2024-01-15,08:00:30,0,abc,74,82,1\r\n" +
            "2024-01-15,08:00:45,0,72\r\n" +
            "\r\n" +
            "2024-01-15,08:01:00,0,73,74,82,1";
        var culture = CultureInfo.CurrentCulture;
        // German culture uses a comma as the decimal separator, so parsing "71.5" with the current
        // culture would not give 71.5.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            var vm = new DataLoggerService(new SettingsService()).ParseText(content, "/home/cook/logs/run.csv");

            Assert.Equal("run.csv", vm.FileName);
            Assert.Equal(1, vm.OriginalTempUnit);
            Assert.Equal(new[] { "08:00:00", "08:01:00" }, vm.Labels);
            Assert.Equal(new[] { 71.5, 73 }, vm.ProductTempData);
            Assert.Equal(new[] { 82.25, 82 }, vm.JacketSPData);
            Assert.Equal(new[] { 74.0, 74 }, vm.ProductSPData);
            Assert.Equal("2024-01-15", vm.Entries[0].Date);
            Assert.Equal(250, vm.Entries[0].Millisecond);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void SaveFileStoresUnderTheNameAndReportsAFailureInLastError()
    {
        using var folders = new TestFolders();
        // A file where the folder should be makes Directory.CreateDirectory throw, and SaveFile
        // turns that into LastError.
        var blocked = Path.Combine(folders.Temp, "a-file");
        File.WriteAllText(blocked, "");
        var settings = TestFolders.SaveSettings(new AppSettings { DataLogFolder = blocked });
        var service = new DataLoggerService(settings);

        service.SaveFile("/somewhere/run.csv", "data");
        Assert.NotNull(service.LastError);

        // The same service instance picks up the new folder on its next call.
        settings.Save(new AppSettings { DataLogFolder = Path.Combine(folders.Temp, "logs") });
        service.SaveFile("/somewhere/run.csv", "data");
        Assert.Null(service.LastError);
        Assert.Equal("data", service.ReadFile("run.csv"));
        Assert.Null(service.ReadFile("other.csv"));
    }
}
