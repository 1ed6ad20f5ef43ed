using Microsoft.Maui.Storage;

namespace CarRental.Helpers;

/// <summary>
/// Crash-report hooks. Steps are kept in memory; a crash writes them, with the exception, to
/// last_crash.txt, which the next start shows once.
/// </summary>
public static class CrashReporter
{
    private static readonly string CrashFile =
        Path.Combine(FileSystem.AppDataDirectory, "last_crash.txt");

    // The most recent steps only, so a long session does not grow the list without end.
    private const int MaxSteps = 100;
    private static readonly List<string> Steps = new();

    /// <summary>
    /// Overwrites any earlier report, so only the latest crash is kept for the next start.
    /// </summary>
    public static void Save(string step, Exception ex)
    {
        try
        {
            string steps;
            // The steps are joined under the lock so a step added from another thread cannot
            // change the list mid-join.
            lock (Steps) steps = string.Join(Environment.NewLine, Steps);
            File.WriteAllText(CrashFile,
                $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {step}: {ex}{Environment.NewLine}{Environment.NewLine}" +
                $"Steps before it:{Environment.NewLine}{steps}");
        }
        catch { /* a failing report must not raise a second crash */ }
    }

    /// <summary>
    /// Records a step in memory only; nothing reaches disk until a crash is saved.
    /// </summary>
    public static void Save(string step, string message)
    {
        lock (Steps)
        {
            Steps.Add($"{DateTime.Now:HH:mm:ss} {step}: {message}");
            // Drops the oldest entry, so the list never exceeds MaxSteps.
            if (Steps.Count > MaxSteps) Steps.RemoveAt(0);
        }
    }

    /// <summary>
    /// Deleting after reading returns each report once. Returns null when there is none.
    /// </summary>
    public static string? PopLastCrash()
    {
        if (!File.Exists(CrashFile)) return null;
        var report = File.ReadAllText(CrashFile);
        File.Delete(CrashFile);
        return report;
    }

    /// <summary>True if a crash file exists without consuming it.</summary>
    public static bool HasCrash() => File.Exists(CrashFile);
}
