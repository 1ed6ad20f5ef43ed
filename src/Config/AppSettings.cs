/*
 * Holds the settings for the direct MySQL connection and the local SQLite file name as static,
 * settable properties, and builds the MySQL connection string from them. Code that reads the
 * string after a property is changed gets the new value.
 */
namespace CarRental.Config;

/// <summary>
/// Central configuration.
/// </summary>
public static class AppSettings
{
    // ── MySQL server on the local network
    public static string MySqlHost { get; set; } = "192.168.1.121";
    public static int    MySqlPort     { get; set; } = 3306;
    public static string MySqlDatabase { get; set; } = "CalsaNex2015";
    public static string MySqlUser     { get; set; } = "root";
    public static string MySqlPassword { get; set; } = "YOUR_MYSQL_PASSWORD";
    /// <summary>
    /// Used as the connection string's Connection Timeout, which MySqlConnector counts in seconds.
    /// </summary>
    public static int    MySqlTimeout  { get; set; } = 10;
    public static int    SyncIntervalSeconds { get; set; } = 30;
    public static string LocalDbName   { get; set; } = "calsanex_local.db3";

    /// <summary>
    /// Rebuilt from the current property values on every read, with SSL required and the utf8
    /// character set.
    /// </summary>
    public static string MySqlConnectionString =>
        $"Server={MySqlHost};Port={MySqlPort};Database={MySqlDatabase};" +
        $"User ID={MySqlUser};Password={MySqlPassword};" +
        $"Connection Timeout={MySqlTimeout};SslMode=Required;CharSet=utf8;";
}
