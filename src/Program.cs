/*
 * Starts the program as a local web app whose window is a browser on the same machine: the Razor
 * components run with interactive server rendering and no prerendering, so a page's
 * OnInitialized runs once, as in a desktop window. The five services are single instances shared
 * by every page, and `/` opens the data logger page.
 */
using GalleRel.Desktop.Components;
using GalleRel.Desktop.Services;

var builder = WebApplication.CreateBuilder(args);
// The framework's blazor.web.js and the wwwroot files are found through the build's static web
// assets manifest, which only the Development environment reads unless asked to.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
// The PDF report comes back from the browser over the circuit as base64 text with the chart
// image inside, far above the default limit of 32 KB.
builder.Services.AddSignalR(options => options.MaximumReceiveMessageSize = 16 * 1024 * 1024);

builder.Services.AddSingleton<SettingsService>();
builder.Services.AddSingleton<RecipeService>();
builder.Services.AddSingleton<ProductService>();
builder.Services.AddSingleton<DataLoggerService>();
builder.Services.AddSingleton<FilePickerService>();

var app = builder.Build();

app.UseAntiforgery();
app.MapStaticAssets();
app.MapGet("/", () => Results.Redirect("/datalogger"));
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();

app.Run();
