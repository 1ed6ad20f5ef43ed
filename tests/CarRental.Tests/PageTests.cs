/*
 * Runs the app's jobs the way a user would, through the AndroidPlatform phone: starting, switching
 * tabs, typing into named fields, tapping buttons and pulling to refresh. Each test then checks
 * the screen, the local SQLite store or the server's tables. Tests seed the server with
 * Server.AddCar and then use WaitFor, which polls every 100 ms for up to 30 s, until the status
 * label or list reaches the expected state. Book builds on OpenBooking, which taps Book on the
 * first car in the list.
 */
using CarRental.Config;
using CarRental.Helpers;
using CarRental.Models;
using CarRental.Services;
using CarRental.Views;

namespace CarRental.Tests;

/// <summary>The jobs as a user does them, through the pages the app joins.</summary>
public class PageTests : PhoneTest
{
    private static void StartAndWaitForFleet(int cars)
    {
        Phone.Start();
        WaitFor(() => Text("StatusLabel") == $"✓ {cars} cars", $"the fleet of {cars}");
    }

    private static void OpenBooking()
    {
        // Item numbers count from 1, so this taps the Book button inside the first car's row.
        Phone.Tap("Book", 1);
        WaitFor(() => Phone.CurrentPage is RentPage, "the booking page");
    }

    private static void Book(string name, string phone)
    {
        OpenBooking();
        Phone.Type("NameEntry", name);
        Phone.Type("PhoneEntry", phone);
        Phone.Tap("Confirm Booking");
        WaitFor(() => Alerted("Booked!") && Phone.CurrentPage is CarsPage, "the booking to be saved");
    }

    [Fact]
    public void Fleet_shows_offline_then_the_servers_cars_after_Sync()
    {
        Server.AddCar("Toyota", "Corolla", "ABC-123", 40);
        Server.AddCar("Ford", "Ranger", "XYZ-789", 75);
        // ClosedPort returns a loopback port with nothing listening, so the sync at start fails
        // and the fleet shows offline with an empty store.
        AppSettings.MySqlPort = ClosedPort();
        Phone.Start();
        WaitFor(() => Text("StatusLabel") == "Offline — 0 cars", "the offline status");

        AppSettings.MySqlPort = 3306;
        Phone.Tap("⟳ Sync");

        WaitFor(() => Text("StatusLabel") == "✓ 2 cars", "the synced status");
        // Ford comes before Toyota because of make order, the same order
        // LocalDbService.GetCarsAsync returns.
        Assert.Equal(new[] { "XYZ-789", "ABC-123" }, Items<Car>("CarsList").Select(c => c.Plate));
    }

    [Fact]
    public void Search_finds_a_plate_lists_all_on_empty_text_and_filters_the_list_after_a_sync()
    {
        // Both cars are dated an hour back, so the Focus added later, stamped NOW(), is newer than
        // the value GetLastCarSyncTimeAsync finds.
        Server.AddCar("Toyota", "Corolla", "ABC-123", 40, DateTime.Now.AddHours(-1));
        Server.AddCar("Ford", "Ranger", "XYZ-789", 75, DateTime.Now.AddHours(-1));
        StartAndWaitForFleet(2);

        // Lower-case "xyz-7" still finds XYZ-789, because SearchCarsAsync wraps the text in % and
        // SQLite's LIKE ignores ASCII case.
        Phone.Type("SearchBar", "xyz-7");
        WaitFor(() => Items<Car>("CarsList").Count == 1, "one match");
        Assert.Equal("XYZ-789", Items<Car>("CarsList").Single().Plate);

        Phone.Type("SearchBar", "");
        WaitFor(() => Items<Car>("CarsList").Count == 2, "every car");

        // The search text stays "ford" through the pull, so after the sync the list must hold both
        // Fords (Ranger and Focus) and not the Corolla.
        Phone.Type("SearchBar", "ford");
        Server.AddCar("Ford", "Focus", "FOC-001", 35);
        Phone.Pull();
        WaitFor(() => Items<Car>("CarsList").Count == 2, "both Fords after the sync");
        Assert.All(Items<Car>("CarsList"), c => Assert.Equal("Ford", c.Make));
    }

    [Fact]
    public void A_booking_through_the_page_ends_as_one_rental_on_the_server()
    {
        var corolla = Server.AddCar("Toyota", "Corolla", "ABC-123", 40);
        StartAndWaitForFleet(1);

        OpenBooking();
        Phone.Type("StartDatePicker", "2027-03-03");
        Phone.Type("EndDatePicker", "2027-03-06");
        // From 3 March to 6 March is 3 days at $40 a day, which gives $120.00.
        Assert.Equal("$120.00", Text("TotalLabel"));
        Phone.Type("NameEntry", "John Smith");
        Phone.Type("PhoneEntry", "555 0100");
        Phone.Tap("Confirm Booking");
        WaitFor(() => Alerted("Booked!: Saved for John Smith.\nTotal: $120.00") && Phone.CurrentPage is CarsPage, "the booking");
        WaitFor(() => Text("StatusLabel") == "✓ 1 cars", "the syncs to finish");

        Assert.Equal(1, Server.Count(
            "SELECT COUNT(*) FROM rentals WHERE car_id = @car AND total_amount = 120 AND start_date = '2027-03-03' AND end_date = '2027-03-06'",
            ("@car", corolla)));
        Assert.Equal(1, Server.Count("SELECT COUNT(*) FROM rentals"));
        Assert.Equal(0, Server.Count("SELECT is_available FROM cars WHERE id = @car", ("@car", corolla)));
        Assert.Contains("Rented  (Book, disabled)", Phone.Show());
    }

    [Fact]
    public void The_booking_page_bills_whole_days_moves_an_early_return_date_and_needs_name_and_phone()
    {
        Server.AddCar("Toyota", "Corolla", "ABC-123", 40);
        StartAndWaitForFleet(1);
        OpenBooking();
        Assert.Equal("$40.00", Text("TotalLabel"));

        Phone.Type("StartDatePicker", "2027-03-06");
        Phone.Type("EndDatePicker", "2027-03-06");
        // An end date equal to the start date is moved to the next day, 7 March, so the booking is
        // still one billed day at $40.00.
        Assert.Equal(new DateTime(2027, 3, 7), Phone.Invoke(() => View<DatePicker>("EndDatePicker").Date));
        Assert.Equal("$40.00", Text("TotalLabel"));

        // Only the name is typed, so confirming must raise the Validation alert, stay on RentPage
        // and save no rental.
        Phone.Type("NameEntry", "John Smith");
        Phone.Tap("Confirm Booking");
        WaitFor(() => Alerted("Validation"), "the validation alert");
        Assert.IsType<RentPage>(Phone.CurrentPage);
        Assert.Empty(ServiceHelper.Get<LocalDbService>().GetRentalsAsync().Result);
    }

    [Fact]
    public void A_booking_made_offline_shows_Not_synced_until_pull_to_refresh_pushes_it()
    {
        Server.AddCar("Toyota", "Corolla", "ABC-123", 40);
        StartAndWaitForFleet(1);
        // The port is closed only after the fleet has loaded, so the booking is saved locally but
        // its push fails.
        AppSettings.MySqlPort = ClosedPort();
        Book("John Smith", "555 0100");
        Phone.Tab("Bookings").Wait();
        WaitFor(() => Text("StatusLabel") == "1 booking(s)", "the booking list");
        Assert.Contains("Active  555 0100", Phone.Show());
        Assert.Contains("⚠ Not synced", Phone.Show());

        AppSettings.MySqlPort = 3306;
        Phone.Pull();

        WaitFor(() => !Phone.Show().Contains("⚠ Not synced"), "the booking to be pushed");
        Assert.Equal(1, Server.Count("SELECT COUNT(*) FROM rentals"));
    }

    [Fact]
    public void Saved_settings_are_what_the_sync_uses_and_last_to_the_next_start()
    {
        Server.AddCar("Toyota", "Corolla", "ABC-123", 40);
        AppSettings.MySqlPassword = "wrong";
        Phone.Start();
        WaitFor(() => Text("StatusLabel") == "Offline — 0 cars", "the refused login");

        Phone.Tab("Settings").Wait();
        Phone.Type("PasswordEntry", "carrental");
        Phone.Tap("Save");
        Phone.Tab("Fleet").Wait();
        WaitFor(() => Text("StatusLabel") == "✓ 1 cars", "the sync with the saved password");

        Phone.Stop();
        AppSettings.MySqlPassword = "wrong";
        Phone.Start();
        Assert.Equal("carrental", AppSettings.MySqlPassword);
        Assert.Equal("127.0.0.1", AppSettings.MySqlHost);
    }

    [Fact]
    public void Background_sync_runs_while_the_app_is_in_front_and_stops_while_it_sleeps()
    {
        AppSettings.SyncIntervalSeconds = 1;
        Server.AddCar("Toyota", "Corolla", "ABC-123", 40, DateTime.Now.AddHours(-1));
        Phone.Start();
        Phone.Tab("Settings").Wait();
        var local = ServiceHelper.Get<LocalDbService>();
        WaitFor(() => local.GetCarsAsync().Result.Count == 1, "the first background sync");

        // Once stopped, no sync may bring in the Ranger during the next 2.5 seconds, even though
        // the interval is one second.
        Phone.Stop();
        Thread.Sleep(1000);
        Server.AddCar("Ford", "Ranger", "XYZ-789", 75);
        Thread.Sleep(2500);
        Assert.Single(local.GetCarsAsync().Result);

        Phone.Resume();
        WaitFor(() => local.GetCarsAsync().Result.Count == 2, "the sync after resuming");
    }
}
