/*
 * Builds the MAUI app by registering fonts, services and pages, building the container, handing
 * its services to ServiceHelper, and hooking process-wide exception handlers that log to
 * CrashReporter. The CrashReporter messages between steps show how far startup got before any
 * failure. BackgroundSyncService repeatedly runs SyncService.SyncAsync on a thread-pool timer.
 */
using Microsoft.Extensions.Logging;
using CommunityToolkit.Maui;
using CarRental.Services;
using CarRental.Views;
using CarRental.Helpers;

namespace CarRental;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        CrashReporter.Save("MauiProgram", "CreateMauiApp started");

        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-SemiBold.ttf", "OpenSansSemiBold");
            });

        CrashReporter.Save("MauiProgram", "Registering services");
        // Singletons share one instance app-wide; pages are transient, so each resolution creates
        // a fresh page.
        builder.Services.AddSingleton<LocalDbService>();
        builder.Services.AddSingleton<MySqlService>();
        builder.Services.AddSingleton<SyncService>();
        builder.Services.AddSingleton<BackgroundSyncService>();
        builder.Services.AddTransient<CarsPage>();
        builder.Services.AddTransient<RentalsPage>();
        builder.Services.AddTransient<SettingsPage>();

        CrashReporter.Save("MauiProgram", "Building app");
        var app = builder.Build();

        CrashReporter.Save("MauiProgram", "Initializing ServiceHelper");
        // Must follow Build, because it needs the finished service provider.
        ServiceHelper.Initialize(app.Services);

        AppDomain.CurrentDomain.UnhandledException += (s, e) =>
            CrashReporter.Save("UnhandledException", e.ExceptionObject as Exception ?? new Exception(e.ExceptionObject?.ToString() ?? "unknown"));
        TaskScheduler.UnobservedTaskException += (s, e) =>
        {
            CrashReporter.Save("UnobservedTask", e.Exception);
            // Marks the task exception as observed once it has been logged.
            e.SetObserved();
        };

        CrashReporter.Save("MauiProgram", "CreateMauiApp completed OK");
        return app;
    }
}

public class BackgroundSyncService : IDisposable
{
    private readonly SyncService _sync;
    private System.Threading.Timer? _timer;

    public BackgroundSyncService(SyncService sync)
    {
        _sync = sync;
    }

    /// <summary>
    /// Calling Start again disposes the previous timer before it starts a new one.
    /// </summary>
    public void Start()
    {
        _timer?.Dispose();
        _timer = new System.Threading.Timer(async _ =>
        {
            // Exceptions are caught inside the async callback, because the timer cannot observe
            // them.
            try { await _sync.SyncAsync(); }
            catch (Exception ex) { CrashReporter.Save("BackgroundSync", ex); }
        }, null, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(CarRental.Config.AppSettings.SyncIntervalSeconds));
    }

    /// <summary>
    /// Stop only pauses the timer; Dispose nulls it, so later Stop or Dispose calls do nothing.
    /// </summary>
    public void Stop() => _timer?.Change(Timeout.Infinite, 0);
    public void Dispose() { _timer?.Dispose(); _timer = null; }
}
