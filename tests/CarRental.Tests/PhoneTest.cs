using CarRental.AndroidHost;
using CarRental.Config;
using System.Net;
using System.Net.Sockets;
using MySqlConnector;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CarRental.Tests;

/// <summary>
/// Each test starts from an empty server and an empty phone store, with the MySQL settings pointed
/// at the MariaDB on 127.0.0.1 that scripts/start-mariadb.sh starts. One phone stand-in serves
/// the whole run, as MAUI's platform hooks are process-wide.
/// </summary>
public abstract class PhoneTest : IDisposable
{
    protected static readonly AndroidPlatform Phone =
        new(Path.Combine(Path.GetTempPath(), "carrental-tests", Guid.NewGuid().ToString("N")), TextWriter.Null);

    protected PhoneTest()
    {
        lock (Phone.Alerts) Phone.Alerts.Clear();   // first, so the phone is there for what follows
        Server.Execute("DELETE FROM rentals; DELETE FROM cars;");
        Preferences.Clear();
        AppSettings.MySqlHost = "127.0.0.1";
        AppSettings.MySqlPort = 3306;
        AppSettings.MySqlUser = "carrental";
        AppSettings.MySqlPassword = "carrental";
        AppSettings.SyncIntervalSeconds = 30;
        AppSettings.LocalDbName = $"{Guid.NewGuid():N}.db3";
    }

    public void Dispose()
    {
        if (Phone.Window != null) Phone.Stop();
    }

    // ── The screen ────────────────────────────────────────────
    protected static T View<T>(string name) where T : Element => Phone.Invoke(() => Phone.CurrentPage!.FindByName<T>(name));

    protected static string? Text(string label) => Phone.Invoke(() => View<Label>(label).Text);

    protected static List<T> Items<T>(string list) =>
        Phone.Invoke(() => View<CollectionView>(list).ItemsSource?.Cast<T>().ToList() ?? new List<T>());

    protected static void WaitFor(Func<bool> condition, string what, int seconds = 30)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > until) throw new TimeoutException("Waited in vain for " + what);
            Thread.Sleep(100);
        }
    }

    /// <summary>A port on this machine that nothing listens on: the server unreachable.</summary>
    protected static int ClosedPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    protected static bool Alerted(string start)
    {
        lock (Phone.Alerts) return Phone.Alerts.Any(a => a.StartsWith(start));
    }
}

/// <summary>The MariaDB standing in for the company's MySQL server, reached as the test's admin.</summary>
public static class Server
{
    private const string Connection =
        "Server=127.0.0.1;Port=3306;Database=CalsaNex2015;User ID=carrental;Password=carrental";

    public static object? Execute(string sql, params (string Name, object Value)[] parameters)
    {
        using var conn = new MySqlConnection(Connection);
        conn.Open();
        using var cmd = new MySqlCommand(sql, conn);
        foreach (var (name, value) in parameters) cmd.Parameters.AddWithValue(name, value);
        return cmd.ExecuteScalar();
    }

    /// <summary>Adds an available car, changed now unless another time is given.</summary>
    public static int AddCar(string make, string model, string plate, decimal rate, DateTime? updatedAt = null) =>
        Convert.ToInt32(Execute(
            "INSERT INTO cars (make, model, year, plate, category, daily_rate, updated_at) " +
            "VALUES (@make, @model, 2022, @plate, 'Economy', @rate, COALESCE(@updated, NOW())); SELECT LAST_INSERT_ID();",
            ("@make", make), ("@model", model), ("@plate", plate), ("@rate", rate), ("@updated", (object?)updatedAt ?? DBNull.Value)));

    public static long Count(string sql, params (string Name, object Value)[] parameters) =>
        Convert.ToInt64(Execute(sql, parameters));
}
