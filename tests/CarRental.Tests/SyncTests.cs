/*
 * Runs SyncService.SyncAsync against a test server database (Server) and the app's local store,
 * using services taken from a freshly built app. The tests cover a full pull and push followed by
 * an incremental sync, a booking that is not pushed twice after a failure partway through, and an
 * unreachable server that leaves both sides unchanged.
 */
using CarRental.Config;
using CarRental.Models;
using CarRental.Services;
using Microsoft.Extensions.DependencyInjection;

namespace CarRental.Tests;

public class SyncTests : PhoneTest
{
    /// <summary>
    /// A new app is built on every call, so a setting changed first, such as the port in the
    /// offline test, applies to the returned services.
    /// </summary>
    private static (SyncService Sync, LocalDbService Local) Services()
    {
        var services = MauiProgram.CreateMauiApp().Services;
        return (services.GetRequiredService<SyncService>(), services.GetRequiredService<LocalDbService>());
    }

    /// <summary>
    /// An unsynced local three-day booking for the given car with a total of 120 and status Active,
    /// which the sync is expected to push.
    /// </summary>
    private static Rental Booking(int carId) => new()
    {
        CarId = carId, CustomerName = "John Smith", CustomerPhone = "555 0100",
        StartDate = new DateTime(2027, 3, 3), EndDate = new DateTime(2027, 3, 6), TotalAmount = 120, Status = "Active"
    };

    [Fact]
    public async Task Sync_pulls_cars_and_rentals_pushes_a_booking_once_then_pulls_only_changed_cars()
    {
        // Both cars are stamped an hour in the past, so on the second sync only a car that the
        // first sync changed counts as newer.
        var hourAgo = DateTime.Now.AddHours(-1);
        var corolla = Server.AddCar("Toyota", "Corolla", "ABC-123", 40, hourAgo);
        var ranger = Server.AddCar("Ford", "Ranger", "XYZ-789", 75, hourAgo);
        Server.Execute("INSERT INTO rentals (car_id, customer_name, customer_phone, start_date, end_date, total_amount, status) " +
                       "VALUES (@car, 'Ann Lee', '111', '2027-01-01', '2027-01-03', 150, 'Completed')", ("@car", ranger));
        var (sync, local) = Services();
        await local.SaveRentalAsync(Booking(corolla));

        // After the first sync, both cars are expected locally in make order. The booking should
        // exist once on the server, the car should be unavailable there, and both rentals should
        // be local and marked synced.
        var first = await sync.SyncAsync();

        Assert.True(first.Success, string.Join("; ", first.Errors));
        Assert.Equal(new[] { "Ford", "Toyota" }, (await local.GetCarsAsync()).Select(c => c.Make));
        Assert.Equal(1, Server.Count("SELECT COUNT(*) FROM rentals WHERE car_id = @car", ("@car", corolla)));
        Assert.Equal(0, Server.Count("SELECT is_available FROM cars WHERE id = @car", ("@car", corolla)));
        // Count returns the first value of the query, so here it reads the pushed rental's server
        // id, which the local copy must have adopted.
        var serverId = Server.Count("SELECT id FROM rentals WHERE car_id = @car", ("@car", corolla));
        var rentals = await local.GetRentalsAsync();
        Assert.Equal(2, rentals.Count);
        Assert.All(rentals, r => Assert.True(r.Synced));
        Assert.Contains(rentals, r => r.Id == serverId && r.CustomerName == "John Smith");
        Assert.Contains(rentals, r => r.CustomerName == "Ann Lee");

        var second = await sync.SyncAsync();

        Assert.Equal(1, second.CarsPulled);   // the car the push made unavailable, not the unchanged one
        Assert.Equal(0, second.RentalsPushed);
        // Still one server rental and two local ones, so the second sync neither pushes the
        // booking again nor duplicates a pulled rental.
        Assert.Equal(1, Server.Count("SELECT COUNT(*) FROM rentals WHERE car_id = @car", ("@car", corolla)));
        Assert.False((await local.GetCarsAsync()).Single(c => c.Id == corolla).IsAvailable);
        Assert.Equal(2, (await local.GetRentalsAsync()).Count);
    }

    [Fact]
    public async Task A_booking_inserted_on_the_server_is_not_pushed_again_when_the_car_update_then_fails()
    {
        var corolla = Server.AddCar("Toyota", "Corolla", "ABC-123", 40);
        var (sync, local) = Services();
        await local.SaveRentalAsync(Booking(corolla));

        // The server refuses the car's update, as a dropped connection would fail it.
        Server.Execute("CREATE TRIGGER cars_refused BEFORE UPDATE ON cars FOR EACH ROW SIGNAL SQLSTATE '45000'");
        // The trigger fails every update to cars, so the first sync inserts the rental but then
        // fails on the car. The finally block drops the trigger even if SyncAsync throws, so the
        // retry can succeed.
        SyncResult first;
        try { first = await sync.SyncAsync(); }
        finally { Server.Execute("DROP TRIGGER cars_refused"); }
        await sync.SyncAsync();

        // A single server rental after the retry, together with the booking being marked synced,
        // shows the insert was recorded despite the failure and was not repeated.
        Assert.False(first.Success);
        Assert.Equal(1, Server.Count("SELECT COUNT(*) FROM rentals"));
        Assert.True((await local.GetRentalsAsync()).Single().Synced);
    }

    [Fact]
    public async Task Sync_with_the_server_unreachable_reports_offline_and_changes_nothing()
    {
        var corolla = Server.AddCar("Toyota", "Corolla", "ABC-123", 40);
        // ClosedPort supplies a port that the services built next will fail to connect to.
        AppSettings.MySqlPort = ClosedPort();
        var (sync, local) = Services();
        await local.SaveRentalAsync(Booking(corolla));

        // Offline, the sync reports an Error and pulls no cars. It leaves the booking unsynced and
        // inserts nothing on the server.
        var result = await sync.SyncAsync();

        Assert.False(result.Success);
        Assert.NotNull(result.Error);
        Assert.Empty(await local.GetCarsAsync());
        Assert.False((await local.GetRentalsAsync()).Single().Synced);
        Assert.Equal(0, Server.Count("SELECT COUNT(*) FROM rentals"));
    }
}
