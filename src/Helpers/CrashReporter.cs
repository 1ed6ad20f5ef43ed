using Microsoft.Maui.Storage;

namespace CarRental.Helpers;

/// <summary>
/// Crash-report hooks. Saving and reading back crash text is currently disabled.
/// </summary>
public static class CrashReporter
{
    private static readonly string CrashFile =
        Path.Combine(FileSystem.AppDataDirectory, "last_crash.txt");

    public static void Save(string step, Exception ex)
    {
    }

    public static void Save(string step, string message)
    {
    }

    public static string? PopLastCrash()
    {
        return null;
    }

    /// <summary>True if a crash file exists without consuming it.</summary>
    public static bool HasCrash() => File.Exists(CrashFile);
}
