/*
 * Coordinates one sync run between MySqlService and LocalDbService and reports progress through
 * events. A run first checks reachability and stops early when offline. It then pulls changed
 * cars, pushes unsynced local rentals one by one, and pulls all rentals back. Each step catches
 * its own errors, so a failed step does not stop the later ones, and the collected messages decide
 * SyncResult.Success.
 */
using CarRental.Models;

namespace CarRental.Services;

/// <summary>
/// Sync engine : direct MySQL from Android phone → MySQL server.
///
/// Strategy:
///   Pull  : MySQL → local SQLite  (fresh cars + rentals always visible)
///   Push  : local SQLite → MySQL  (new bookings created on this phone)
///
/// No internet? App works fully offline from local SQLite cache.
/// </summary>
public class SyncService
{
    private readonly MySqlService _remote;
    private readonly LocalDbService   _local;
    /// <summary>
    /// Starts false, so the first successful check raises ConnectivityChanged(true), while a first
    /// failed check raises nothing.
    /// </summary>
    private bool _lastConnected;
    /// <summary>
    /// One permit only. A second SyncAsync call waits until the running one finishes instead of
    /// running alongside it.
    /// </summary>
    private readonly SemaphoreSlim _syncGate = new(1, 1);

    public event Action<string>? StatusChanged;
    public event Action<bool>?   ConnectivityChanged;

    public SyncService(MySqlService remote, LocalDbService local)
    {
        _remote = remote;
        _local  = local;
    }

    // ── Full Sync: one at a time, so no booking is pushed twice ─
    public async Task<SyncResult> SyncAsync()
    {
        await _syncGate.WaitAsync();
        try { return await RunSyncAsync(); }
        finally { _syncGate.Release(); }
    }

    private async Task<SyncResult> RunSyncAsync()
    {
        var result = new SyncResult { StartedAt = DateTime.UtcNow };

        // ── 0. Check MySQL reachability ───────────────────────
        var connected = await _remote.TestConnectionAsync();
        // The event is raised only when reachability changes, not on every run.
        if (connected != _lastConnected)
        {
            _lastConnected = connected;
            ConnectivityChanged?.Invoke(connected);
        }

        if (!connected)
        {
            // Offline runs fill Error, not Errors, and leave Success false. FinishedAt and the
            // counters keep their defaults.
            result.Error = "Cannot reach MySQL server — working offline.";
            StatusChanged?.Invoke("Offline");
            return result;
        }

        StatusChanged?.Invoke("Syncing…");

        // ── 1. PULL cars from MySQL ───────────────────────────
        try
        {
            var lastSync = await _local.GetLastCarSyncTimeAsync();

            List<Car> cars;
            // When no earlier car sync time is stored, the whole car table is pulled. Otherwise
            // only newer changes are pulled.
            if (lastSync == DateTime.MinValue)
                cars = await _remote.GetAllCarsAsync();
            else
                cars = await _remote.GetCarsUpdatedSinceAsync(lastSync);

            await _local.UpsertCarsAsync(cars);
            result.CarsPulled = cars.Count;

            await _local.LogSyncAsync(new SyncLog
            {
                Operation       = "Pull",
                RecordsAffected = cars.Count,
                Success         = true
            });
        }
        catch (Exception ex)
        {
            // A failed pull is logged to sync_log and recorded, and the push still runs.
            result.Errors.Add($"Pull cars: {ex.Message}");
            await _local.LogSyncAsync(new SyncLog
            { Operation = "Pull", Success = false, Error = ex.Message });
        }

        // ── 2. PUSH unsynced rentals to MySQL ─────────────────
        try
        {
            var dirty = await _local.GetUnsyncedRentalsAsync();
            foreach (var rental in dirty)
            {
                try
                {
                    // The order is insert on the server, mark the local row with the new id, count
                    // it, then mark the car unavailable. If the availability update fails, an
                    // error is added, but the rental already counts as pushed.
                    var newId = await _remote.InsertRentalAsync(rental);
                    await _local.MarkRentalSyncedAsync(rental.Id, newId);
                    result.RentalsPushed++;
                    await _remote.SetCarAvailabilityAsync(rental.CarId, false);
                }
                catch (Exception ex)
                {
                    // A failing rental is recorded and the loop continues with the next one.
                    result.Errors.Add($"Push rental {rental.Id}: {ex.Message}");
                }
            }

            // A Push entry is logged only when at least one rental went through. Push errors are
            // not written to sync_log.
            if (result.RentalsPushed > 0)
                await _local.LogSyncAsync(new SyncLog
                {
                    Operation = "Push",
                    RecordsAffected = result.RentalsPushed,
                    Success = true
                });
        }
        catch (Exception ex)
        {
            // Catches failures outside the per-rental loop, such as reading the unsynced rentals.
            result.Errors.Add($"Push rentals: {ex.Message}");
        }

        // ── 3. PULL rentals from MySQL ────────────────────────
        try
        {
            // Runs after the push, so rentals just inserted come back with their server ids and
            // Synced set.
            var remoteRentals = await _remote.GetAllRentalsAsync();
            await _local.UpsertRentalsAsync(remoteRentals);
            result.RentalsPulled = remoteRentals.Count;
        }
        catch (Exception ex)
        {
            result.Errors.Add($"Pull rentals: {ex.Message}");
        }

        // True only when no step added an error.
        result.Success = result.Errors.Count == 0;
        result.FinishedAt = DateTime.UtcNow;

        StatusChanged?.Invoke(result.Success
            ? $"Synced — {result.CarsPulled} cars, {result.RentalsPushed} bookings pushed"
            : $"Partial sync — {result.Errors.Count} error(s)");

        return result;
    }
}

// ── Result returned from SyncAsync ────────────────────────────
public class SyncResult
{
    public DateTime       StartedAt      { get; set; }
    public DateTime       FinishedAt     { get; set; }
    public bool           Success        { get; set; }
    public int            CarsPulled     { get; set; }
    public int            RentalsPulled  { get; set; }
    public int            RentalsPushed  { get; set; }
    public string?        Error          { get; set; }
    public TimeSpan       Duration       => FinishedAt - StartedAt;
    /// <summary>
    /// Collects one message per failed step or rental. It stays empty when the run ends early
    /// offline.
    /// </summary>
    public List<string>   Errors      { get; set; } = new();
}
