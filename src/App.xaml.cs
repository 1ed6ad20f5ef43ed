/*
 * Sets up the application object: the constructor applies saved settings, CreateWindow wraps a new
 * AppShell in a window that reports any stored crash once created, and the lifecycle hooks start
 * or stop the injected background sync. Each step writes a CrashReporter breadcrumb, and the
 * constructor and CreateWindow log then rethrow any exception so startup failures still surface.
 */
using CarRental.Helpers;
using Microsoft.Maui.Controls;
using Microsoft.Maui;

namespace CarRental
{
    public partial class App : Application
    {
        private readonly BackgroundSyncService _bgSync;

        public App(BackgroundSyncService bgSync)
        {
            // Logged before InitializeComponent so a failure there still leaves a trace.
            CrashReporter.Save("App", "Constructor started");
            try
            {
                InitializeComponent();
                _bgSync = bgSync;
                CrashReporter.Save("App", "Applying settings");
                CarRental.Views.SettingsPage.ApplyToAppSettings();
                CrashReporter.Save("App", "Constructor completed OK");
            }
            catch (Exception ex) { CrashReporter.Save("App.Constructor", ex); throw; }
        }

        protected override Window CreateWindow(IActivationState? activationState)
        {
            CrashReporter.Save("App", "CreateWindow started");
            try
            {
                var shell = new AppShell();
                var window = new Window(shell);

                window.Created += async (s, e) =>
                {
                    // A non-null result is text from an earlier crash to show the user.
                    var crash = CrashReporter.PopLastCrash();
                    if (crash != null)
                    {
                        // Waits 800 ms before alerting; the handler is async, so this does not
                        // hold up window creation.
                        await Task.Delay(800);
                        // The alert is sent to the main thread, since the awaited continuation may
                        // run elsewhere.
                        await MainThread.InvokeOnMainThreadAsync(async () =>
                            await shell.DisplayAlert("⚠ Previous session crashed", crash, "OK"));
                    }
                    CrashReporter.Save("App", "Window created OK — app is running");
                };

                CrashReporter.Save("App", "CreateWindow completed");
                return window;
            }
            catch (Exception ex) { CrashReporter.Save("App.CreateWindow", ex); throw; }
        }

        protected override void OnStart()
        {
            CrashReporter.Save("App", "OnStart");
            base.OnStart();
            // A sync start failure is logged but not rethrown, so the app keeps starting.
            try { _bgSync.Start(); } catch (Exception ex) { CrashReporter.Save("App.OnStart.bgSync", ex); }
        }

        protected override void OnSleep()
        {
            CrashReporter.Save("App", "OnSleep");
            base.OnSleep();
            // Stop errors are dropped silently, unlike the start paths, which log them.
            try { _bgSync.Stop(); } catch { }
        }

        protected override void OnResume()
        {
            CrashReporter.Save("App", "OnResume");
            base.OnResume();
            try { _bgSync.Start(); } catch (Exception ex) { CrashReporter.Save("App.OnResume.bgSync", ex); }
        }
    }
}
