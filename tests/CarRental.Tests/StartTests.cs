/*
 * Drives the app through the PhoneTest harness's Phone, which starts and stops sessions and
 * records shown alerts in Alerts. Checks that a start lands on the fleet page inside a three-tab
 * shell, and that a crash report saved through CrashReporter is shown at the next start only.
 */
using CarRental.Helpers;
using CarRental.Views;

namespace CarRental.Tests;

public class StartTests : PhoneTest
{
    [Fact]
    public void Start_shows_the_shell_with_its_three_tabs_and_the_fleet()
    {
        Phone.Start();

        // Shell items nest as items, sections and contents, so two flattening steps give the tab
        // titles in order; the read runs through Phone.Invoke.
        var tabs = Phone.Invoke(() => Phone.Shell!.Items.SelectMany(i => i.Items).SelectMany(s => s.Items).Select(c => c.Title).ToList());
        Assert.Equal(new[] { "Fleet", "Bookings", "Settings" }, tabs);
        Assert.IsType<CarsPage>(Phone.CurrentPage);
    }

    [Fact]
    public void A_crash_saved_before_a_start_shows_at_that_start_only()
    {
        // A message is saved first and an exception second, and the single report must contain
        // both, so the saves accumulate rather than replace each other.
        CrashReporter.Save("Test", "Before the crash");
        CrashReporter.Save("Test", new InvalidOperationException("boom"));

        Phone.Start();
        WaitFor(() => Alerted("⚠ Previous session crashed"), "the crash report");
        var report = Phone.Alerts.Single(a => a.StartsWith("⚠ Previous session crashed"));
        Assert.Contains("boom", report);
        Assert.Contains("Before the crash", report);

        // After a restart with cleared alerts, the fixed 1.5-second wait gives a late alert time
        // to appear, so the False assertion shows the first start consumed the report.
        Phone.Stop();
        Phone.Alerts.Clear();
        Phone.Start();
        Thread.Sleep(1500);
        Assert.False(Alerted("⚠ Previous session crashed"));
    }
}
