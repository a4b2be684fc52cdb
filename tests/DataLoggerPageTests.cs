/*
 * Renders the data logger page in bUnit against real settings and data logger services, with a
 * file picker whose zenity step returns scripted answers. Each test then checks the markup, the
 * files on disk and the recorded JavaScript calls. Stored logs go to a logs folder under the
 * test's temporary folder, which the saved settings name, so a log opened by address and a saved
 * picked log both land there. xUnit creates a new instance for every test, so services and
 * recorded invocations never carry over between tests.
 */
using Bunit;
using GalleRel.Desktop.Components.Pages;
using GalleRel.Desktop.Models;
using GalleRel.Desktop.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace GalleRel.Desktop.Tests;

/// <summary>
/// Drives the data logger page with the services registered as the program registers them. Only
/// the step that runs zenity is replaced, by answers the test sets.
/// </summary>
public class DataLoggerPageTests : BunitContext
{
    /// <summary>
    /// Three Fahrenheit rows (unit 0). Their product temperatures 50, 100.4 and 212 become 10, 38
    /// and 100 in Celsius, and the set points 180 and 165 become 82.2 and 73.9, shown as 82 and 74.
    /// </summary>
    private const string Log =
        "Date,Time,Millisecond,PRODUCT_TEMP,PRODUCT_SP,JACKET_SP,TEMP_UNIT\n" +
        "2024-01-15,08:00:00,0,50,165,180,0\n" +
        "2024-01-15,08:01:00,0,100.4,165,180,0\n" +
        "2024-01-15,08:02:00,0,212,165,190,0\n";

    /// <summary>
    /// Field initializers run before the constructor body, so settings.json and products.json are
    /// already cleared when SaveSettings writes this test's settings.
    /// </summary>
    private readonly TestFolders _folders = new();
    private readonly ScriptedDialog _dialog = new();
    private readonly string _logFolder;

    public DataLoggerPageTests()
    {
        _logFolder = Path.Combine(_folders.Temp, "logs");
        // The settings file is written here, and the data logger service reads it on every access,
        // so the page sees this folder.
        Services.AddSingleton(TestFolders.SaveSettings(new AppSettings { DataLogFolder = _logFolder }));
        Services.AddSingleton<DataLoggerService>();
        // Registering the scripted instance itself lets a test change the answer between clicks
        // and read the arguments of the last dialog.
        Services.AddSingleton<FilePickerService>(_dialog);
        // bUnit's JavaScript interop is strict by default, so every chart call the page makes must
        // be set up. The lambda accepts any arguments, and the invocations are still recorded for
        // LastChart.
        JSInterop.SetupVoid("clv_renderChart", _ => true);
        JSInterop.SetupVoid("clv_highlightPoint", _ => true);
    }

    protected override void Dispose(bool disposing)
    {
        // The base context is disposed first, so the page and services go before the temporary
        // folder is deleted and App_Data is restored.
        base.Dispose(disposing);
        _folders.Dispose();
    }

    /// <summary>
    /// The name is escaped because it may hold a space, as "cooker log.csv" does. Navigating before
    /// Render puts the file query into the address the page starts with.
    /// </summary>
    private IRenderedComponent<DataLogger> OpenStored(string name, string content)
    {
        Directory.CreateDirectory(_logFolder);
        File.WriteAllText(Path.Combine(_logFolder, name), content);
        Services.GetRequiredService<NavigationManager>().NavigateTo("datalogger?file=" + Uri.EscapeDataString(name));
        return Render<DataLogger>();
    }

    private static string[] Stats(IRenderedComponent<DataLogger> page) =>
        page.FindAll(".stat-val").Select(e => e.TextContent).ToArray();

    /// <summary>
    /// Relaxed escaping keeps the degree sign as it is rather than as an escape sequence, so
    /// assertions can search for "°F" literally.
    /// </summary>
    private static string Json(object? payload) =>
        JsonSerializer.Serialize(payload, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });

    /// <summary>
    /// This serializes the first argument of the most recent chart call, so it shows the data after
    /// the last change.
    /// </summary>
    private string LastChart() => Json(JSInterop.Invocations["clv_renderChart"].Last().Arguments[0]);

    [Fact]
    public void OpeningAStoredLogByAddressShowsItsFiguresRowsAndChart()
    {
        // The extra three-field line is skipped like the header, which leaves exactly three
        // records.
        var page = OpenStored("cooker log.csv", Log + "not,a,row\n");

        Assert.Equal("cooker log.csv", page.Find(".badge-black").TextContent);
        Assert.Contains("3 records loaded", page.Markup);
        Assert.Contains("Fahrenheit (°F)", page.Markup);
        Assert.Equal(new[] { "212°F", "50°F", "180°F", "165°F", "3" }, Stats(page));
        Assert.Equal(3, page.FindAll("tbody tr").Count);
        Assert.Contains("\"productTemp\":[50,100.4,212]", LastChart());
        Assert.Contains("\"unitLabel\":\"°F\"", LastChart());
        Assert.False(page.Find(".btn-primary").HasAttribute("disabled"));
    }

    [Fact]
    public void PickingALogWithTheDialogShowsItAndStoresItInTheDataLogFolder()
    {
        var picked = Path.Combine(_folders.Temp, "cooker.csv");
        File.WriteAllText(picked, Log);
        _dialog.Answer = (0, picked + "\n");
        var page = Render<DataLogger>();
        // The analyze button is disabled until a log is loaded.
        Assert.True(page.Find(".btn-primary").HasAttribute("disabled"));

        page.Find(".upload-zone").Click();

        // Each name and pattern pair of the Windows-style filter becomes one option joined by a
        // spaced bar.
        Assert.Contains("--file-filter=CSV Files (*.csv) | *.csv", _dialog.Args);
        Assert.Contains("--file-filter=All Files (*.*) | *.*", _dialog.Args);
        Assert.DoesNotContain("--save", _dialog.Args);
        Assert.Equal("cooker.csv", page.Find(".badge-black").TextContent);
        Assert.Equal(3, page.FindAll("tbody tr").Count);
        // The picked file is copied into the data log folder under its bare name, with the same
        // text.
        Assert.Equal(Log, File.ReadAllText(Path.Combine(_logFolder, "cooker.csv")));
    }

    [Fact]
    public void ACancelledDialogChangesNothingAndAFailedOneShowsItsError()
    {
        var page = OpenStored("log.csv", Log);

        // Exit code 1 is a cancel: no alert appears, and the log already shown stays.
        _dialog.Answer = (1, "");
        page.Find(".upload-zone").Click();
        Assert.Empty(page.FindAll(".alert-danger"));
        Assert.Equal("log.csv", page.Find(".badge-black").TextContent);
        Assert.Equal(3, page.FindAll("tbody tr").Count);

        // Exit code 0 names a file that doesn't exist, so reading fails inside PickText and its
        // message is shown.
        _dialog.Answer = (0, Path.Combine(_folders.Temp, "missing.csv"));
        page.Find(".upload-zone").Click();
        Assert.Contains("Could not read", page.Find(".alert-danger").TextContent);

        // Any exit code other than 0 or 1 is reported as a dialog failure.
        _dialog.Answer = (5, "");
        page.Find(".upload-zone").Click();
        Assert.Contains("zenity exit code 5", page.Find(".alert-danger").TextContent);
    }

    [Fact]
    public void AnalyzeRejectsOtherFilesAndLogsWithoutDataRows()
    {
        // The content is a valid log, so the rejection rests on the .txt name alone.
        var page = OpenStored("log.txt", Log);
        Assert.Equal("Only CSV files are supported.", page.Find(".alert-danger").TextContent);
        Assert.Empty(page.FindAll(".stats-row"));

        page = OpenStored("empty.csv", "Date,Time,Millisecond,PRODUCT_TEMP,PRODUCT_SP,JACKET_SP,TEMP_UNIT\n");
        Assert.StartsWith("No valid data rows found in 'empty.csv'.", page.Find(".alert-danger").TextContent);

        // Analyzing again gives the same message and still shows no figures.
        page.Find(".btn-primary").Click();
        Assert.StartsWith("No valid data rows found", page.Find(".alert-danger").TextContent);
        Assert.Empty(page.FindAll(".stats-row"));
    }

    [Fact]
    public void SwitchingTheDisplayUnitConvertsFiguresTableAndChart()
    {
        var page = OpenStored("log.csv", Log);

        // Choosing Celsius converts every shown value. For example, the second row's (100.4 − 32)
        // × 5 / 9 = 38.
        page.Find("input[value='1']").Change(true);

        Assert.Equal(new[] { "100°C", "10°C", "82°C", "74°C", "3" }, Stats(page));
        Assert.Equal("38", page.FindAll("tbody tr")[1].QuerySelector(".badge-red")!.TextContent);
        Assert.Contains("\"productTemp\":[10,38,100]", LastChart());
        Assert.Contains("\"unitLabel\":\"°C\"", LastChart());

        page.Find("input[value='0']").Change(true);
        Assert.Equal("212°F", Stats(page)[0]);
    }

    [Fact]
    public void SelectingARowMarksItAndHighlightsItsChartPoint()
    {
        var page = OpenStored("log.csv", Log);

        page.FindAll("tbody tr")[1].Click();

        Assert.Equal("row-selected", page.FindAll("tbody tr")[1].ClassName);
        // VerifyInvoke checks for exactly one call, and its argument is the row's index: 1 for the
        // second row.
        Assert.Equal(1, JSInterop.VerifyInvoke("clv_highlightPoint").Arguments[0]);
    }

    [Fact]
    public void ExportWritesTheReportWhereTheSaveDialogPoints()
    {
        var page = OpenStored("log.csv", Log);
        var report = Path.Combine(_folders.Temp, "report.pdf");
        // These arbitrary bytes, 0 and 255 among them, must reach the file byte for byte after the
        // base64 round trip.
        var bytes = new byte[] { 37, 80, 68, 70, 0, 255 };
        _dialog.Answer = (0, report + "\n");
        var pdf = JSInterop.Setup<string>("clv_generatePdf", _ => true);
        pdf.SetResult(Convert.ToBase64String(bytes));

        page.Find("button[title='Export Report as PDF']").Click();

        Assert.Equal(bytes, File.ReadAllBytes(report));
        Assert.Contains("--save", _dialog.Args);
        // The default name carries the log's date, not the day the test runs.
        Assert.Contains("--filename=DataLogger_Report_2024-01-15.pdf", _dialog.Args);
        Assert.Contains("--file-filter=PDF Files (*.pdf) | *.pdf", _dialog.Args);
        // The report data handed to the browser includes the highest product temperature, 212.
        Assert.Contains("\"maxProductTemp\":212", Json(pdf.Invocations.Last().Arguments[0]));

        File.Delete(report);
        // An empty result from the browser writes no file, even though the scripted dialog would
        // still answer with the same path.
        pdf.SetResult("");
        page.Find("button[title='Export Report as PDF']").Click();
        Assert.False(File.Exists(report));
    }

    private sealed class ScriptedDialog : FilePickerService
    {
        /// <summary>
        /// The default answer is a cancel, so a test that doesn't script the dialog sees nothing
        /// picked.
        /// </summary>
        public (int exitCode, string output) Answer = (1, "");
        public IReadOnlyList<string> Args = [];

        protected override (int exitCode, string output) RunZenity(IReadOnlyList<string> args)
        {
            // Each call replaces the recorded arguments, so assertions always see the most recent
            // dialog.
            Args = args;
            return Answer;
        }
    }
}
