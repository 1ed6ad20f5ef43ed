/*
 * Reads cars and rentals from the MySQL server and writes new rentals and car availability to it.
 * Every method opens its own connection from AppSettings.MySqlConnectionString and disposes it
 * when done. Apart from TestConnectionAsync, errors are not caught here; they reach the caller,
 * which is SyncService.
 */
using System.Data;
using MySqlConnector;
using CarRental.Models;
using CarRental.Config;

namespace CarRental.Services;

/// <summary>
/// Connects DIRECTLY from Android to MySQL — no web API needed.
/// All queries run against the shared MySQL database configured in AppSettings.
/// </summary>
public class MySqlService
{
    // ── Connection factory ────────────────────────────────────
    private MySqlConnection GetConnection() =>
        new MySqlConnection(AppSettings.MySqlConnectionString);

    // ── Test connectivity ─────────────────────────────────────
    public async Task<bool> TestConnectionAsync()
    {
        // Any failure is reported as false rather than thrown, such as an unreachable host, a
        // rejected login, SSL or a timeout. SyncService uses this as its reachability check.
        try
        {
            // A new connection is made per call and disposed by await using at the end of the
            // method.
            await using var conn = GetConnection();
            await conn.OpenAsync();
            return conn.State == ConnectionState.Open;
        }
        catch
        {
            return false;
        }
    }

    // ── Pull all cars from MySQL ──────────────────────────────
    public async Task<List<Car>> GetAllCarsAsync()
    {
        var cars = new List<Car>();

        await using var conn = GetConnection();
        await conn.OpenAsync();

        // Returns every car ordered by make and then model. The select list has to contain every
        // column that ReadCar reads by name.
        await using var cmd = new MySqlCommand(@"
            SELECT id, make, model, year, plate, category,
                   daily_rate, image_url, is_available, seats,
                   transmission, fuel_type, description, updated_at
            FROM cars
            ORDER BY make, model", conn);
        await using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
            cars.Add(ReadCar(reader));

        // An empty table yields an empty list, not null.
        return cars;
    }

    // ── Pull only cars updated since a given timestamp ────────
    public async Task<List<Car>> GetCarsUpdatedSinceAsync(DateTime since)
    {
        var cars = new List<Car>();

        await using var conn = GetConnection();
        await conn.OpenAsync();

        // The comparison is strictly greater, so a car whose updated_at equals since is left out.
        // Rows come oldest change first.
        await using var cmd = new MySqlCommand(@"
            SELECT id, make, model, year, plate, category,
                   daily_rate, image_url, is_available, seats,
                   transmission, fuel_type, description, updated_at
            FROM cars
            WHERE updated_at > @since
            ORDER BY updated_at", conn);
        // The timestamp is sent as a parameter rather than built into the SQL text.
        cmd.Parameters.AddWithValue("@since", since);

        await using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
            cars.Add(ReadCar(reader));

        return cars;
    }

    // ── Push a new rental booking to MySQL ────────────────────
    public async Task<int> InsertRentalAsync(Rental rental)
    {
        await using var conn = GetConnection();
        await conn.OpenAsync();

        // The INSERT and the SELECT run as one batch on the same connection, and LAST_INSERT_ID is
        // tracked per connection. The returned id therefore belongs to this insert. The id and
        // timestamps are set by the server, not taken from the rental.
        await using var cmd = new MySqlCommand(@"
            INSERT INTO rentals
                (car_id, customer_name, customer_phone, customer_email,
                 start_date, end_date, total_amount, status, notes, created_at, updated_at)
            VALUES
                (@carId, @name, @phone, @email,
                 @start, @end, @total, @status, @notes, NOW(), NOW());
            SELECT LAST_INSERT_ID();", conn);
        cmd.Parameters.AddWithValue("@carId", rental.CarId);
        cmd.Parameters.AddWithValue("@name", rental.CustomerName);
        cmd.Parameters.AddWithValue("@phone", rental.CustomerPhone);
        // A null email or notes value is sent as DBNull, which stores SQL NULL.
        cmd.Parameters.AddWithValue("@email", (object?)rental.CustomerEmail ?? DBNull.Value);
        cmd.Parameters.AddWithValue("@start", rental.StartDate);
        cmd.Parameters.AddWithValue("@end", rental.EndDate);
        cmd.Parameters.AddWithValue("@total", rental.TotalAmount);
        cmd.Parameters.AddWithValue("@status", rental.Status);
        cmd.Parameters.AddWithValue("@notes", (object?)rental.Notes ?? DBNull.Value);

        // The scalar comes from the SELECT. Convert.ToInt32 turns it into the new server row id,
        // which is returned.
        var id = await cmd.ExecuteScalarAsync();
        return Convert.ToInt32(id);
    }

    // ── Update a car's availability on MySQL ──────────────────
    public async Task SetCarAvailabilityAsync(int carId, bool available)
    {
        await using var conn = GetConnection();
        await conn.OpenAsync();

        // Also sets updated_at to NOW(), so the car qualifies for GetCarsUpdatedSinceAsync called
        // with any earlier time.
        await using var cmd = new MySqlCommand(
            "UPDATE cars SET is_available = @v, updated_at = NOW() WHERE id = @id", conn);
        cmd.Parameters.AddWithValue("@v", available);
        cmd.Parameters.AddWithValue("@id", carId);
        // If no car has that id, nothing changes and no error is raised.
        await cmd.ExecuteNonQueryAsync();
    }

    // ── Pull all rentals from MySQL ───────────────────────────
    public async Task<List<Rental>> GetAllRentalsAsync()
    {
        var rentals = new List<Rental>();

        await using var conn = GetConnection();
        await conn.OpenAsync();

        // Always reads the whole table, newest booking first, with no filter.
        await using var cmd = new MySqlCommand(@"
            SELECT id, car_id, customer_name, customer_phone, customer_email,
                   start_date, end_date, total_amount, status, notes, created_at, updated_at
            FROM rentals
            ORDER BY created_at DESC", conn);
        await using var reader = await cmd.ExecuteReaderAsync();
        while (await reader.ReadAsync())
        {
            // Nullable columns are checked with IsDBNull. The others are read directly and throw
            // if they hold NULL.
            rentals.Add(new Rental
            {
                Id = reader.GetInt32("id"),
                CarId = reader.GetInt32("car_id"),
                CustomerName = reader.GetString("customer_name"),
                CustomerPhone = reader.GetString("customer_phone"),
                CustomerEmail = reader.IsDBNull("customer_email") ? null : reader.GetString("customer_email"),
                StartDate = reader.GetDateTime("start_date"),
                EndDate = reader.GetDateTime("end_date"),
                TotalAmount = reader.GetDecimal("total_amount"),
                Status = reader.GetString("status"),
                Notes = reader.IsDBNull("notes") ? null : reader.GetString("notes"),
                CreatedAt = reader.GetDateTime("created_at"),
                UpdatedAt = reader.GetDateTime("updated_at"),
                Synced = true   // if it's on MySQL, it's synced
            });
        }

        return rentals;
    }

    // ── Private: map DataReader row → Car ────────────────────
    private static Car ReadCar(MySqlDataReader r) => new Car
    {
        Id = r.GetInt32("id"),
        Make = r.GetString("make"),
        Model = r.GetString("model"),
        Year = r.GetInt32("year"),
        Plate = r.GetString("plate"),
        Category = r.GetString("category"),
        DailyRate = r.GetDecimal("daily_rate"),
        ImageUrl = r.IsDBNull(r.GetOrdinal("image_url")) ? null : r.GetString("image_url"),
        IsAvailable = r.GetBoolean("is_available"),
        Seats = r.GetInt32("seats"),
        Transmission = r.GetString("transmission"),
        FuelType = r.GetString("fuel_type"),
        Description = r.IsDBNull(r.GetOrdinal("description")) ? null : r.GetString("description"),
        UpdatedAt = r.GetDateTime("updated_at"),
    };
}
