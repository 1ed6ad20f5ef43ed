using SQLite;
using CarRental.Config;
using CarRental.Models;

namespace CarRental.Services;

/// <summary>
/// The phone's own SQLite store: the offline copy of cars and rentals, the bookings made here
/// until they are pushed, and the sync log.
/// </summary>
public class LocalDbService
{
    private readonly Lazy<Task<SQLiteAsyncConnection>> _db = new(OpenAsync);

    // ── Connection: opened, and tables created, on first use ─
    private static async Task<SQLiteAsyncConnection> OpenAsync()
    {
        var db = new SQLiteAsyncConnection(
            Path.Combine(FileSystem.AppDataDirectory, AppSettings.LocalDbName));
        await db.CreateTablesAsync<Car, Rental, SyncLog>();
        return db;
    }

    private Task<SQLiteAsyncConnection> Db => _db.Value;

    // ── Cars ──────────────────────────────────────────────────
    public async Task<List<Car>> GetCarsAsync() =>
        await (await Db).Table<Car>().OrderBy(c => c.Make).ThenBy(c => c.Model).ToListAsync();

    /// <summary>Cars whose make, model or plate contains the text, ignoring case.</summary>
    public async Task<List<Car>> SearchCarsAsync(string text)
    {
        var pattern = $"%{text}%";
        return await (await Db).QueryAsync<Car>(
            "SELECT * FROM cars WHERE make LIKE ? OR model LIKE ? OR plate LIKE ? ORDER BY make, model",
            pattern, pattern, pattern);
    }

    public async Task UpsertCarAsync(Car car) => await (await Db).InsertOrReplaceAsync(car);

    public async Task UpsertCarsAsync(List<Car> cars) =>
        await (await Db).RunInTransactionAsync(db => { foreach (var car in cars) db.InsertOrReplace(car); });

    /// <summary>
    /// The newest UpdatedAt among the stored cars, on the server's clock, or DateTime.MinValue
    /// when none is stored yet (a full pull is due).
    /// </summary>
    public async Task<DateTime> GetLastCarSyncTimeAsync()
    {
        var newest = await (await Db).Table<Car>().OrderByDescending(c => c.UpdatedAt).FirstOrDefaultAsync();
        return newest?.UpdatedAt ?? DateTime.MinValue;
    }

    // ── Rentals ───────────────────────────────────────────────
    public async Task SaveRentalAsync(Rental rental) => await (await Db).InsertAsync(rental);

    public async Task<List<Rental>> GetRentalsAsync() =>
        await (await Db).Table<Rental>().OrderByDescending(r => r.CreatedAt).ThenByDescending(r => r.Id).ToListAsync();

    public async Task<List<Rental>> GetUnsyncedRentalsAsync() =>
        await (await Db).Table<Rental>().Where(r => !r.Synced).ToListAsync();

    /// <summary>
    /// The pushed row takes the server's id, so the next pull of rentals updates it instead of
    /// adding it a second time.
    /// </summary>
    public async Task MarkRentalSyncedAsync(int localId, int serverId) =>
        await (await Db).ExecuteAsync("UPDATE rentals SET id = ?, synced = 1 WHERE id = ?", serverId, localId);

    public async Task UpsertRentalsAsync(List<Rental> rentals) =>
        await (await Db).RunInTransactionAsync(db => { foreach (var rental in rentals) db.InsertOrReplace(rental); });

    // ── Sync log ──────────────────────────────────────────────
    public async Task LogSyncAsync(SyncLog entry) => await (await Db).InsertAsync(entry);
}
