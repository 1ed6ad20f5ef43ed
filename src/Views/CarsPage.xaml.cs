/*
 * Shows the rental cars kept in a local database, keeps them current by running a sync, and
 * filters them by search text. When the page appears, the locally stored cars are shown first and
 * then a sync runs. A successful sync reloads the local list and reapplies the current search bar
 * text. The toolbar button and pull-to-refresh run the same sync, and both it and the sync
 * service's status events write to one status label. Tapping a book button opens a rental page for
 * that button's car.
 */
using CarRental.Models;
using CarRental.Services;
using CarRental.Helpers;

namespace CarRental.Views;

public partial class CarsPage : ContentPage
{
    private readonly MySqlService _mysql;
    private readonly LocalDbService _local;
    private readonly SyncService _sync;
    /// <summary>
    /// Holds the last list loaded from the local database. It is shown whenever the search text is
    /// blank and is filtered in memory after a sync.
    /// </summary>
    private List<Car> _allCars = new();

    public CarsPage()
    {
        CrashReporter.Save("CarsPage", "Constructor started");
        try
        {
            InitializeComponent();
            _mysql = ServiceHelper.Get<MySqlService>();
            _local = ServiceHelper.Get<LocalDbService>();
            _sync = ServiceHelper.Get<SyncService>();

            // The handler posts to the main thread, so the label can be set from whatever thread
            // raises the event.
            _sync.StatusChanged += s =>
                MainThread.BeginInvokeOnMainThread(() => StatusLabel.Text = s);

            ToolbarItems.Add(new ToolbarItem
            {
                Text = "⟳ Sync",
                Order = ToolbarItemOrder.Primary,
                Command = new Command(async () => await SyncNowAsync())
            });
            CrashReporter.Save("CarsPage", "Constructor completed OK");
        }
        catch (Exception ex) { CrashReporter.Save("CarsPage.Constructor", ex); throw; }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        CrashReporter.Save("CarsPage", "OnAppearing");
        // This is an async void override that nothing awaits, so its exceptions must be caught
        // here.
        try { await LoadDataAsync(); }
        catch (Exception ex)
        {
            CrashReporter.Save("CarsPage.OnAppearing", ex);
            StatusLabel.Text = "Error: " + ex.Message;
        }
    }

    private async Task LoadDataAsync()
    {
        try
        {
            StatusLabel.Text = "Loading…";
            // Stored rows are shown before the sync starts, so the list is filled while the sync
            // runs.
            _allCars = await _local.GetCarsAsync();
            CarsList.ItemsSource = _allCars;
            await SyncNowAsync();
        }
        catch (Exception ex) { StatusLabel.Text = "Error: " + ex.Message; }
    }

    private async Task SyncNowAsync()
    {
        try
        {
            StatusLabel.Text = "Syncing…";
            var result = await _sync.SyncAsync();
            // On failure the earlier list stays in place, and the label reports offline along with
            // its count.
            if (result.Success)
            {
                _allCars = await _local.GetCarsAsync();
                ApplySearch(SearchBar.Text);
            }
            // Clears the pull-to-refresh spinner on every outcome, including syncs started from
            // the toolbar or on page load.
            RefreshView.IsRefreshing = false;
            StatusLabel.Text = result.Success
                ? $"✓ {_allCars.Count} cars"
                : $"Offline — {_allCars.Count} cars";
        }
        catch (Exception ex)
        {
            RefreshView.IsRefreshing = false;
            StatusLabel.Text = "Sync error: " + ex.Message;
        }
    }

    private async void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
    {
        try
        {
            // Blank or whitespace text restores the full cached list without running a query.
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            { CarsList.ItemsSource = _allCars; return; }
            // This search queries the local database, unlike ApplySearch, which filters _allCars
            // in memory. If the search fails, the current list stays in place.
            var results = await _local.SearchCarsAsync(e.NewTextValue);
            CarsList.ItemsSource = results;
        }
        catch { /* ignore search errors */ }
    }

    private void ApplySearch(string query)
    {
        if (string.IsNullOrWhiteSpace(query))
        { CarsList.ItemsSource = _allCars; return; }
        // Matches a case-insensitive substring in make, model or plate. For example, the query
        // "abc" matches the plate "XABC12".
        CarsList.ItemsSource = _allCars.Where(c =>
            c.Make.Contains(query, StringComparison.OrdinalIgnoreCase) ||
            c.Model.Contains(query, StringComparison.OrdinalIgnoreCase) ||
            c.Plate.Contains(query, StringComparison.OrdinalIgnoreCase)).ToList();
    }

    private async void RefreshView_Refreshing(object sender, EventArgs e)
    {
        // SyncNowAsync already catches its own errors, so this catch only resets the spinner.
        try { await SyncNowAsync(); }
        catch { RefreshView.IsRefreshing = false; }
    }

    private async void BookButton_Clicked(object sender, EventArgs e)
    {
        // Navigates only when the sender is a Button whose CommandParameter is a Car. Otherwise
        // the tap does nothing.
        if ((sender as Button)?.CommandParameter is Car car)
            await Navigation.PushAsync(new RentPage(car));
    }
}
