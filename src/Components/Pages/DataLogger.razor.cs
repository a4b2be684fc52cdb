/*
 * Runs a page that turns a temperature log into summary figures, a chart, a table and a PDF
 * report. A log file arrives either from the `file` query value at start-up or from the file
 * picker. It is handed to `Analyze`, which parses it through `DataLoggerService` into `vm` and
 * sets `needsChart`. The next render builds the markup, and `OnAfterRenderAsync` then draws the
 * chart through JavaScript. Every shown temperature goes through `ConvertTemp`, so changing
 * `displayUnit` re-derives the statistics, table, chart and report from the same entries.
 */
using GalleRel.Desktop.Components.Layout;
using GalleRel.Desktop.Models;
using GalleRel.Desktop.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace GalleRel.Desktop.Components.Pages;

[Route("/datalogger"), Layout(typeof(MainLayout))]
public class DataLogger : ComponentBase
{
    /// <summary>
    /// These are filled by dependency injection before `OnInitialized` runs, so `default!` only
    /// silences the nullable warning.
    /// </summary>
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private FilePickerService FilePicker { get; set; } = default!;
    [Inject] private DataLoggerService LoggerService { get; set; } = default!;

    /// <summary>
    /// This stays null until a parse returns at least one entry, and it is reset to null on every
    /// failed attempt, so a non-null value always has data to show.
    /// </summary>
    private DataLogViewModel? vm;
    /// <summary>
    /// Raw text of the chosen file, kept separately from `vm` so `Analyze` can run again on it.
    /// While it is null the Analyze button is disabled.
    /// </summary>
    private string? pendingContent;
    private string? pendingFileName;
    /// <summary>
    /// A null value means no alert is rendered; any non-null text appears in the red box under the
    /// upload controls.
    /// </summary>
    private string? errorMsg;
    /// <summary>
    /// Asks the next `OnAfterRenderAsync` to redraw the chart. It is set only after the new markup,
    /// including the canvas, has been queued for render.
    /// </summary>
    private bool needsChart;
    /// <summary>
    /// A value of -1 means no table row is highlighted; otherwise it is a zero-based position in
    /// `vm.Entries`.
    /// </summary>
    private int selectedRowIndex = -1;

    // 0 = Fahrenheit (default), 1 = Celsius
    private int displayUnit;

    /// <summary>
    /// Any value other than 1 is labelled as Fahrenheit, matching the 0/1 convention above.
    /// </summary>
    private string UnitLabel => displayUnit == 1 ? "C" : "F";

    /// <summary>
    /// Each access projects all entries again into a fresh list, so the values always reflect the
    /// current `displayUnit`. When `vm` is null the result is an empty list.
    /// </summary>
    private List<double> DisplayProductTemp => vm?.Entries.Select(e => ConvertTemp(e.ProductTemp, e.TempUnit)).ToList() ?? new();
    private List<double> DisplayJacketSP => vm?.Entries.Select(e => ConvertTemp(e.JacketSP, e.TempUnit)).ToList() ?? new();
    private List<double> DisplayProductSP => vm?.Entries.Select(e => ConvertTemp(e.ProductSP, e.TempUnit)).ToList() ?? new();

    /// <summary>
    /// Each builder call site carries a fixed sequence number so the renderer can match elements
    /// between renders. Numbers must stay constant per call site and must not be reused, and the
    /// loop below reuses 174–197 on every row by design.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Besides choosing which cards to show, this guard is what keeps the `Max`/`Min` calls in
        // the stats row from running on an empty list.
        bool hasData = vm is not null && vm.Entries.Any();

        // Upload card
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "card");
        builder.AddAttribute(2, "style", "margin-bottom:24px;");
        builder.AddMarkupContent(3, "<div class=\"card-header\"><h2>Upload Data Log (CSV)</h2></div>\n    ");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "card-body");

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "upload-zone");
        // Clicking the zone opens the picker, which also analyzes the file straight away, so the
        // Analyze button mostly serves to re-run on the staged content.
        builder.AddAttribute(8, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenFilePicker));
        builder.AddMarkupContent(9, "<svg width=\"36\" height=\"36\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" style=\"display:block; margin:0 auto 10px;\"><path d=\"M21 15v4a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2v-4\"></path>\n                <polyline points=\"17 8 12 3 7 8\"></polyline>\n                <line x1=\"12\" y1=\"3\" x2=\"12\" y2=\"15\"></line></svg>\n            ");
        builder.OpenElement(10, "p");
        builder.AddAttribute(11, "class", "upload-text");
        if (pendingFileName is not null)
        {
            builder.OpenElement(12, "strong");
            builder.AddContent(13, pendingFileName);
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(14, "<span><strong>Click to browse</strong> and select a CSV file</span>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n            ");
        builder.AddMarkupContent(16, "<p style=\"color:var(--text-muted); font-size:0.72rem; margin-top:6px;\">\n                Expects: Date, Time, Millisecond, PRODUCT_TEMP, PRODUCT_SP, JACKET_SP, TEMP_UNIT\n            </p>");
        builder.CloseElement();
        builder.AddMarkupContent(17, "\n\n        ");

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "style", "margin-top:16px; display:flex; align-items:center; gap:12px;");
        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "class", "btn btn-primary");
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Analyze));
        // Disabled until some file content has been staged, either from the picker or from the
        // query value.
        builder.AddAttribute(23, "disabled", pendingContent is null);
        builder.AddMarkupContent(24, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><polyline points=\"17 8 12 3 7 8\"></polyline><line x1=\"12\" y1=\"3\" x2=\"12\" y2=\"15\"></line>\n                    <path d=\"M21 15v4a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2v-4\"></path></svg>\n                Analyze\n            ");
        builder.CloseElement();
        if (hasData)
        {
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "badge badge-black");
            builder.AddContent(27, vm!.FileName);
            builder.CloseElement();
            builder.AddMarkupContent(28, "\n                ");
            builder.OpenElement(29, "span");
            builder.AddAttribute(30, "style", "color:var(--text-secondary); font-size:0.8rem;");
            builder.AddContent(31, vm.Entries.Count);
            builder.AddContent(32, " records loaded");
            builder.CloseElement();
        }
        builder.CloseElement();

        if (errorMsg is not null)
        {
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "alert alert-danger");
            builder.AddAttribute(35, "style", "margin-top:12px;");
            builder.AddContent(36, errorMsg);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Everything below needs at least one entry, so the unit card, statistics, chart canvas
        // and table exist in the markup only after a successful parse.
        if (!hasData) return;

        // Temperature unit card
        builder.OpenElement(37, "div");
        builder.AddAttribute(38, "class", "card");
        builder.AddAttribute(39, "style", "margin-bottom:24px;");
        builder.AddMarkupContent(40, "<div class=\"card-header\"><h2>Temperature Unit</h2></div>\n        ");
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "card-body");
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "style", "display:flex; align-items:center; gap:24px;");
        builder.OpenElement(45, "span");
        builder.AddAttribute(46, "style", "color:var(--text-secondary); font-size:0.8125rem;");
        builder.AddMarkupContent(47, "\n                    Source unit: ");
        builder.OpenElement(48, "strong");
        builder.AddContent(49, vm!.OriginalTempUnit == 1 ? "Celsius (°C)" : "Fahrenheit (°F)");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(50, "\n                ");
        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "style", "display:flex; align-items:center; gap:12px;");
        builder.AddMarkupContent(53, "<span style=\"font-size:0.8125rem; color:var(--text-secondary);\">Display as:</span>\n                    ");

        builder.OpenElement(54, "label");
        builder.AddAttribute(55, "style", "display:flex; align-items:center; gap:4px; cursor:pointer; font-size:0.8125rem;");
        builder.OpenElement(56, "input");
        builder.AddAttribute(57, "type", "radio");
        builder.AddAttribute(58, "name", "tempUnit");
        builder.AddAttribute(59, "value", "0");
        // Both radios share the name `tempUnit`, so the browser keeps only one checked; `checked`
        // is re-applied from `displayUnit` on each render.
        builder.AddAttribute(60, "checked", displayUnit == 0);
        // The lambda ignores the change arguments and passes a fixed unit, so selecting a radio
        // only ever sets 0 or 1.
        builder.AddAttribute(61, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => SetDisplayUnit(0)));
        builder.CloseElement();
        builder.AddMarkupContent(62, "\n                        °F (Fahrenheit)\n                    ");
        builder.CloseElement();
        builder.AddMarkupContent(63, "\n                    ");

        builder.OpenElement(64, "label");
        builder.AddAttribute(65, "style", "display:flex; align-items:center; gap:4px; cursor:pointer; font-size:0.8125rem;");
        builder.OpenElement(66, "input");
        builder.AddAttribute(67, "type", "radio");
        builder.AddAttribute(68, "name", "tempUnit");
        builder.AddAttribute(69, "value", "1");
        builder.AddAttribute(70, "checked", displayUnit == 1);
        builder.AddAttribute(71, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => SetDisplayUnit(1)));
        builder.CloseElement();
        builder.AddMarkupContent(72, "\n                        °C (Celsius)\n                    ");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // Stats row
        builder.OpenElement(73, "div");
        builder.AddAttribute(74, "class", "stats-row");

        builder.OpenElement(75, "div");
        builder.AddAttribute(76, "class", "stat-card red");
        builder.OpenElement(77, "div");
        builder.AddAttribute(78, "class", "stat-val");
        // "F0" rounds to a whole number, so a converted maximum of 212.6 shows as "213".
        builder.AddContent(79, DisplayProductTemp.Max().ToString("F0"));
        builder.AddMarkupContent(80, "°");
        builder.AddContent(81, UnitLabel);
        builder.CloseElement();
        builder.AddMarkupContent(82, "\n            ");
        builder.AddMarkupContent(83, "<div class=\"stat-label\">Max Product Temp</div>");
        builder.CloseElement();
        builder.AddMarkupContent(84, "\n        ");

        builder.OpenElement(85, "div");
        builder.AddAttribute(86, "class", "stat-card");
        builder.OpenElement(87, "div");
        builder.AddAttribute(88, "class", "stat-val");
        builder.AddContent(89, DisplayProductTemp.Min().ToString("F0"));
        builder.AddMarkupContent(90, "°");
        builder.AddContent(91, UnitLabel);
        builder.CloseElement();
        builder.AddMarkupContent(92, "\n            ");
        builder.AddMarkupContent(93, "<div class=\"stat-label\">Min Product Temp</div>");
        builder.CloseElement();
        builder.AddMarkupContent(94, "\n        ");

        builder.OpenElement(95, "div");
        builder.AddAttribute(96, "class", "stat-card red");
        builder.OpenElement(97, "div");
        builder.AddAttribute(98, "class", "stat-val");
        // This shows the first entry's set point, not an aggregate. `FirstOrDefault` would give 0
        // on an empty list, but `hasData` already rules that out here.
        builder.AddContent(99, DisplayJacketSP.FirstOrDefault().ToString("F0"));
        builder.AddMarkupContent(100, "°");
        builder.AddContent(101, UnitLabel);
        builder.CloseElement();
        builder.AddMarkupContent(102, "\n            ");
        builder.AddMarkupContent(103, "<div class=\"stat-label\">Jacket SP</div>");
        builder.CloseElement();
        builder.AddMarkupContent(104, "\n        ");

        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "stat-card");
        builder.OpenElement(107, "div");
        builder.AddAttribute(108, "class", "stat-val");
        builder.AddContent(109, DisplayProductSP.FirstOrDefault().ToString("F0"));
        builder.AddMarkupContent(110, "°");
        builder.AddContent(111, UnitLabel);
        builder.CloseElement();
        builder.AddMarkupContent(112, "\n            ");
        builder.AddMarkupContent(113, "<div class=\"stat-label\">Product SP</div>");
        builder.CloseElement();
        builder.AddMarkupContent(114, "\n        ");

        builder.OpenElement(115, "div");
        builder.AddAttribute(116, "class", "stat-card");
        builder.OpenElement(117, "div");
        builder.AddAttribute(118, "class", "stat-val");
        builder.AddContent(119, vm.Entries.Count);
        builder.CloseElement();
        builder.AddMarkupContent(120, "\n            ");
        builder.AddMarkupContent(121, "<div class=\"stat-label\">Data Points</div>");
        builder.CloseElement();

        builder.CloseElement();

        // Chart card
        builder.OpenElement(122, "div");
        builder.AddAttribute(123, "class", "card");
        builder.AddAttribute(124, "style", "margin-bottom:24px;");
        builder.OpenElement(125, "div");
        builder.AddAttribute(126, "class", "card-header");
        builder.AddMarkupContent(127, "<h2>Temperature Chart</h2>\n            ");
        builder.OpenElement(128, "div");
        builder.AddAttribute(129, "style", "display:flex; gap:16px; font-size:0.75rem; align-items:center; color:var(--text-secondary);");
        builder.AddMarkupContent(130, "<span style=\"display:flex; align-items:center; gap:5px;\"><span style=\"width:12px;height:3px;background:#C8102E;display:inline-block;border-radius:2px;\"></span>Product Temp</span>\n                ");
        builder.AddMarkupContent(131, "<span style=\"display:flex; align-items:center; gap:5px;\"><span style=\"width:12px;height:3px;background:#aaa;display:inline-block;border-radius:2px;\"></span>Jacket SP</span>\n                ");
        builder.AddMarkupContent(132, "<span style=\"display:flex; align-items:center; gap:5px;\"><span style=\"width:12px;height:3px;background:#666;display:inline-block;border-radius:2px;\"></span>Product SP</span>\n                ");
        builder.OpenElement(133, "button");
        builder.AddAttribute(134, "class", "btn btn-ghost btn-sm");
        builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ExportReport));
        builder.AddAttribute(136, "title", "Export Report as PDF");
        builder.AddMarkupContent(137, "<svg width=\"14\" height=\"14\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><path d=\"M21 15v4a2 2 0 0 1-2 2H5a2 2 0 0 1-2-2v-4\"></path>\n                        <polyline points=\"7 10 12 15 17 10\"></polyline>\n                        <line x1=\"12\" y1=\"15\" x2=\"12\" y2=\"3\"></line></svg>\n                    Export\n                ");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(138, "\n        ");
        // The chart script draws into this canvas by its id, which is why drawing waits for
        // `OnAfterRenderAsync` after this markup is in place.
        builder.AddMarkupContent(139, "<div class=\"card-body\"><div class=\"chart-container\"><canvas id=\"mainChart\"></canvas></div></div>");
        builder.CloseElement();

        // Raw data card
        builder.OpenElement(140, "div");
        builder.AddAttribute(141, "class", "card");
        builder.OpenElement(142, "div");
        builder.AddAttribute(143, "class", "card-header");
        builder.AddMarkupContent(144, "<h2>Raw Data</h2>\n            ");
        builder.OpenElement(145, "span");
        builder.AddAttribute(146, "style", "color:var(--text-muted); font-size:0.78rem;");
        builder.AddContent(147, vm.Entries.Count);
        builder.AddContent(148, " rows");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(149, "\n        ");
        builder.OpenElement(150, "div");
        builder.AddAttribute(151, "class", "card-body");
        builder.AddAttribute(152, "style", "padding:0;");
        builder.OpenElement(153, "div");
        builder.AddAttribute(154, "class", "table-wrapper");
        builder.AddAttribute(155, "style", "max-height:400px; overflow-y:auto;");
        builder.OpenElement(156, "table");

        builder.OpenElement(157, "thead");
        builder.OpenElement(158, "tr");
        builder.AddMarkupContent(159, "<th>#</th>");
        builder.AddMarkupContent(160, "<th>Date</th>");
        builder.AddMarkupContent(161, "<th>Time</th>\n                            ");
        builder.OpenElement(162, "th");
        builder.AddMarkupContent(163, "Jacket SP °");
        builder.AddContent(164, UnitLabel);
        builder.CloseElement();
        builder.OpenElement(165, "th");
        builder.AddMarkupContent(166, "Product SP °");
        builder.AddContent(167, UnitLabel);
        builder.CloseElement();
        builder.AddMarkupContent(168, "\n                            ");
        builder.OpenElement(169, "th");
        builder.AddMarkupContent(170, "Product Temp °");
        builder.AddContent(171, UnitLabel);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(172, "\n                    ");

        builder.OpenElement(173, "tbody");
        int rowNumber = 1;
        foreach (var entry in vm.Entries)
        {
            // The index is copied into a per-iteration local so that each row's click lambda
            // captures its own value. Capturing `rowNumber`, which keeps changing, would send
            // every click the final count.
            int index = rowNumber - 1;
            builder.OpenElement(174, "tr");
            builder.AddAttribute(175, "class", selectedRowIndex == index ? "row-selected" : "");
            // Passes the zero-based position, which is the same position the entry has in the
            // display lists sent to the chart.
            builder.AddAttribute(176, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectRow(index)));
            builder.AddAttribute(177, "style", "cursor:pointer;");
            builder.OpenElement(178, "td");
            builder.AddAttribute(179, "style", "color:var(--text-muted);");
            builder.AddContent(180, rowNumber);
            builder.CloseElement();
            builder.AddMarkupContent(181, "\n                                ");
            builder.OpenElement(182, "td");
            builder.AddContent(183, entry.Date);
            builder.CloseElement();
            builder.AddMarkupContent(184, "\n                                ");
            builder.OpenElement(185, "td");
            builder.AddContent(186, entry.Time);
            builder.CloseElement();
            builder.AddMarkupContent(187, "\n                                ");
            builder.OpenElement(188, "td");
            // Each cell converts using its own entry's `TempUnit`, so rows logged in different
            // units still show in the one unit chosen.
            builder.AddContent(189, ConvertTemp(entry.JacketSP, entry.TempUnit).ToString("F0"));
            builder.CloseElement();
            builder.AddMarkupContent(190, "\n                                ");
            builder.OpenElement(191, "td");
            builder.AddContent(192, ConvertTemp(entry.ProductSP, entry.TempUnit).ToString("F0"));
            builder.CloseElement();
            builder.AddMarkupContent(193, "\n                                ");
            builder.OpenElement(194, "td");
            builder.OpenElement(195, "span");
            builder.AddAttribute(196, "class", "badge badge-red");
            builder.AddContent(197, ConvertTemp(entry.ProductTemp, entry.TempUnit).ToString("F0"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            rowNumber++;
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Runs before the first render, so a file named in the URL is parsed and its data appears
    /// without any click.
    /// </summary>
    protected override void OnInitialized()
    {
        // Extract ?file= query param from the nav URI (e.g. /datalogger?file=filename.csv)
        var uri = new Uri(Nav.Uri);
        var query = uri.Query.TrimStart('?');
        string? pendingFile = null;
        foreach (var part in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            // Splitting at the first '=' only keeps any further '=' inside the value. The first
            // `file` key wins, and its value is percent-decoded, so "My%20Log.csv" becomes "My
            // Log.csv".
            var kv = part.Split('=', 2);
            if (kv.Length == 2 && kv[0] == "file")
            {
                pendingFile = Uri.UnescapeDataString(kv[1]);
                break;
            }
        }

        // With no usable `file` value the page simply opens with the empty upload card.
        if (string.IsNullOrEmpty(pendingFile)) return;

        var content = LoggerService.ReadFile(pendingFile);
        // A null read leaves nothing staged, and no error is shown for it.
        if (content is null) return;

        pendingFileName = pendingFile;
        pendingContent  = content;
        // This goes through the same validation as a picked file, including the ".csv" name check
        // and saving the content back through `SaveFile`.
        Analyze();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Renders that do not follow an analysis or a unit change skip the JavaScript call
        // entirely.
        if (!needsChart || vm is null || !vm.Entries.Any()) return;
        // The flag is cleared before the await so that renders triggered while the call runs, or
        // by the catch below, do not draw the chart again.
        needsChart = false;
        try
        {
            // The anonymous object is serialized to JSON with these property names, so the chart
            // script has to read exactly these names. All three series are already converted to
            // the display unit.
            var payload = new
            {
                labels       = vm.Labels,
                productTemp  = DisplayProductTemp,
                jacketSP     = DisplayJacketSP,
                productSP    = DisplayProductSP,
                unitLabel    = "°" + UnitLabel
            };
            await JS.InvokeVoidAsync("clv_renderChart", payload);
        }
        catch
        {
            // Any failure from the interop call ends up here; the re-render that follows does not
            // retry because `needsChart` is already false.
            errorMsg = "Chart rendering failed.";
            StateHasChanged();
        }
    }

    /// <summary>
    /// Picking, staging and analysis happen in one step, and the file dialog's result is read
    /// synchronously on the UI thread.
    /// </summary>
    private void OpenFilePicker()
    {
        try
        {
            var (sourcePath, content) = FilePicker.PickText(
                "CSV Files (*.csv)|*.csv|All Files (*.*)|*.*",
                "Select Data Log CSV File");

            // A null path or content covers both a cancelled dialog and a failed read. Only
            // `LastError` tells them apart, and a cancel leaves any earlier error message in
            // place.
            if (sourcePath is null || content is null)
            {
                if (FilePicker.LastError is not null) errorMsg = FilePicker.LastError;
                StateHasChanged();
                return;
            }
            // This holds the path returned by the picker, and it is what `Analyze` checks for the
            // ".csv" ending and shows as the file name.
            pendingFileName = sourcePath;
            pendingContent  = content;
            errorMsg        = null;
        }
        catch (Exception ex) { errorMsg = "Could not open file: " + ex.Message; StateHasChanged(); return; }
        StateHasChanged();
        Analyze();
    }

    /// <summary>
    /// The order is: check the name, parse, require rows, adopt the source unit, save, then request
    /// the chart. Each failure clears `vm` and returns before anything is saved.
    /// </summary>
    private void Analyze()
    {
        if (pendingContent is null) return;
        // A null `pendingFileName` makes the expression null, which is not `true`, so a missing
        // name is rejected like any other extension. The check ignores case, so "LOG.CSV" passes.
        if (pendingFileName?.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) != true)
        {
            errorMsg = "Only CSV files are supported.";
            vm = null;
            StateHasChanged();
            return;
        }

        errorMsg = null;
        // This is cleared up front so that a parse failing below cannot leave an old chart request
        // pending with no canvas on the page.
        needsChart = false;
        try
        {
            vm = LoggerService.ParseText(pendingContent, pendingFileName);
        }
        catch (Exception ex)
        {
            errorMsg = $"Failed to parse file: {ex.Message}";
            vm = null;
            StateHasChanged();
            return;
        }

        // A file that parses but yields no rows is treated as a format problem, not as an empty
        // log.
        if (vm is null || !vm.Entries.Any())
        {
            errorMsg = $"No valid data rows found in '{pendingFileName}'. Check the CSV format (expected: Date, Time, Millisecond, PRODUCT_TEMP, PRODUCT_SP, JACKET_SP, TEMP_UNIT).";
            vm = null;
            StateHasChanged();
            return;
        }

        // The display starts in the log's own unit, so the first view shows values unchanged, for
        // example unit 1 gives °C.
        displayUnit = vm.OriginalTempUnit;
        // Only content that parsed into at least one row is passed to `SaveFile`.
        LoggerService.SaveFile(pendingFileName, pendingContent);
        // A save failure is reported but does not clear `vm`, so the data is still shown together
        // with the error.
        if (LoggerService.LastError is not null) errorMsg = LoggerService.LastError;
        // Setting this before `StateHasChanged` means the render it triggers is followed by
        // `OnAfterRenderAsync` drawing into the new canvas.
        needsChart = true;
        StateHasChanged();
    }

    private void SetDisplayUnit(int unit)
    {
        displayUnit = unit;
        // The table and statistics re-derive their values on the next render anyway. The chart
        // holds its own copy of the data in JavaScript, so it needs an explicit redraw.
        needsChart = true;
        StateHasChanged();
    }

    /// <summary>
    /// Only two directions are converted: source 0 shown as 1, and source 1 shown as 0. A matching
    /// unit, or any other code such as 2, returns the value untouched.
    /// </summary>
    private double ConvertTemp(double value, int sourceUnit)
    {
        if (sourceUnit == displayUnit) return value;
        if (sourceUnit == 0 && displayUnit == 1) return DataLoggerService.FahrenheitToCelsius(value);
        if (sourceUnit == 1 && displayUnit == 0) return DataLoggerService.CelsiusToFahrenheit(value);
        return value;
    }

    /// <summary>
    /// This is awaited by the event callback, so the component re-renders with the new
    /// `row-selected` class once the JavaScript call completes.
    /// </summary>
    private async Task SelectRow(int index)
    {
        selectedRowIndex = index;
        // The zero-based index refers to the order of the entries, the same order as the arrays in
        // the chart payload.
        await JS.InvokeVoidAsync("clv_highlightPoint", index);
    }

    private async Task ExportReport()
    {
        if (vm is null || !vm.Entries.Any()) return;

        // Format date
        string dateStr = "";
        var firstDateStr = vm.Entries.First().Date;
        // `TryParse` uses the current culture. When it fails, the raw text from the first entry is
        // used both in the report and in the file name.
        if (DateTime.TryParse(firstDateStr, out var d))
        {
            dateStr = d.ToString("yyyy/MM/dd");
        }
        else
        {
            dateStr = firstDateStr;
        }

        // The lists are captured once, so every aggregate below is computed from one projection in
        // one display unit.
        var prodTemps = DisplayProductTemp;
        var jacketSPs = DisplayJacketSP;
        var prodSPs = DisplayProductSP;

        // The property names are the contract with `clv_generatePdf`. For `peakTempTime`,
        // `IndexOf` finds the first entry that reaches the maximum, so for [150, 180, 180] the
        // time of entry 1 is reported.
        var payload = new
        {
            reportDate = dateStr,
            fileName = vm.FileName,
            unit = "°" + UnitLabel,
            totalPoints = vm.Entries.Count,
            startTime = vm.Entries.First().Time,
            endTime = vm.Entries.Last().Time,
            maxProductTemp = prodTemps.Max(),
            minProductTemp = prodTemps.Min(),
            avgProductTemp = prodTemps.Average(),
            maxJacketSP = jacketSPs.Max(),
            minJacketSP = jacketSPs.Min(),
            avgJacketSP = jacketSPs.Average(),
            maxProductSP = prodSPs.Max(),
            minProductSP = prodSPs.Min(),
            avgProductSP = prodSPs.Average(),
            peakTempTime = vm.Entries[prodTemps.IndexOf(prodTemps.Max())].Time
        };

        // Slashes become hyphens so the suggested file name contains no path separators.
        var defaultName = "DataLogger_Report_" + dateStr.Replace("/", "-") + ".pdf";
        // The save location is chosen before the PDF is generated, so cancelling the dialog skips
        // the JavaScript work entirely.
        string? savePath = FilePicker.PickSaveLocation(defaultName, "PDF Files (*.pdf)|*.pdf", "Save DataLogger Report");
        if (savePath is null)
        {
            return;
        }

        var base64 = await JS.InvokeAsync<string>("clv_generatePdf", payload);
        // An empty or null result from the script ends the export without writing any file and
        // without a message.
        if (string.IsNullOrEmpty(base64))
        {
            return;
        }
        // `FromBase64String` throws `FormatException` on text that is not valid base64, and
        // nothing here catches it.
        var bytes = Convert.FromBase64String(base64);
        FilePicker.SaveBytes(savePath, bytes);
    }
}
