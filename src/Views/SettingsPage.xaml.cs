/*
 * Lets the user edit the MySQL connection settings and keep them. The constructor fills the
 * entries from AppSettings. Save stores each value in Preferences under the name of its
 * AppSettings property. ApplyToAppSettings reads those Preferences back onto AppSettings, so what
 * was saved outlives a restart.
 */
using CarRental.Config;

namespace CarRental.Views;

/// <summary>
/// The MySQL server settings, kept in Preferences and applied onto AppSettings.
/// </summary>
public partial class SettingsPage : ContentPage
{
    public SettingsPage()
    {
        InitializeComponent();
        HostEntry.Text     = AppSettings.MySqlHost;
        PortEntry.Text     = AppSettings.MySqlPort.ToString();
        DatabaseEntry.Text = AppSettings.MySqlDatabase;
        UserEntry.Text     = AppSettings.MySqlUser;
        PasswordEntry.Text = AppSettings.MySqlPassword;
    }

    /// <summary>
    /// Copies the saved settings onto AppSettings; a setting never saved keeps AppSettings' value.
    /// </summary>
    public static void ApplyToAppSettings()
    {
        AppSettings.MySqlHost     = Preferences.Get(nameof(AppSettings.MySqlHost), AppSettings.MySqlHost);
        AppSettings.MySqlPort     = Preferences.Get(nameof(AppSettings.MySqlPort), AppSettings.MySqlPort);
        AppSettings.MySqlDatabase = Preferences.Get(nameof(AppSettings.MySqlDatabase), AppSettings.MySqlDatabase);
        AppSettings.MySqlUser     = Preferences.Get(nameof(AppSettings.MySqlUser), AppSettings.MySqlUser);
        AppSettings.MySqlPassword = Preferences.Get(nameof(AppSettings.MySqlPassword), AppSettings.MySqlPassword);
    }

    private void Save_Clicked(object? sender, EventArgs e)
    {
        Preferences.Set(nameof(AppSettings.MySqlHost), HostEntry.Text?.Trim() ?? "");
        // If the port text is not an integer (for example "33o6" or an empty entry), the port
        // AppSettings holds now is stored instead.
        Preferences.Set(nameof(AppSettings.MySqlPort), int.TryParse(PortEntry.Text, out var port) ? port : AppSettings.MySqlPort);
        Preferences.Set(nameof(AppSettings.MySqlDatabase), DatabaseEntry.Text?.Trim() ?? "");
        Preferences.Set(nameof(AppSettings.MySqlUser), UserEntry.Text?.Trim() ?? "");
        // Unlike the other fields, the password is stored untrimmed, so leading or trailing spaces
        // stay part of it.
        Preferences.Set(nameof(AppSettings.MySqlPassword), PasswordEntry.Text ?? "");
        // Applying at once means the saved values take effect without restarting the app.
        ApplyToAppSettings();
    }
}
