/*
 * Shows rental bookings from the local database and reports progress in a status label. Opening
 * the page reads only local data, while pulling to refresh syncs first, then rereads the local
 * store. Sync status messages are moved onto the main thread before they update the label.
 */
using CarRental.Helpers;
using CarRental.Models;
using CarRental.Services;

namespace CarRental.Views;

public partial class RentalsPage : ContentPage
{
    private readonly LocalDbService _local;
    private readonly SyncService _sync;

    public RentalsPage()
    {
        InitializeComponent();
        _local = ServiceHelper.Get<LocalDbService>();
        _sync = ServiceHelper.Get<SyncService>();
        // Label updates must run on the UI thread, so each status string is dispatched there.
        _sync.StatusChanged += s => MainThread.BeginInvokeOnMainThread(() => StatusLabel.Text = s);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        try
        {
            // Do NOT auto-sync here — just load local data immediately so the
            // page opens fast and offline.  The user can pull-to-refresh to sync.
            await LoadDataAsync();
        }
        catch (Exception ex)
        {
            StatusLabel.Text = $"Error: {ex.Message}";
        }
    }

    private async Task LoadDataAsync()
    {
        try
        {
            StatusLabel.Text = "Loading…";
            var data = await _local.GetRentalsAsync();
            RentalsList.ItemsSource = data;
            // An empty list shows "No bookings yet", and three rows show "3 booking(s)".
            StatusLabel.Text = data.Count == 0
                ? "No bookings yet"
                : $"{data.Count} booking(s)";
        }
        catch (Exception ex)
        {
            StatusLabel.Text = $"Error: {ex.Message}";
        }
    }

    private async void RefreshView_Refreshing(object sender, EventArgs e)
    {
        // The finally clears the spinner even if the sync or the reload throws.
        try
        {
            // Pull-to-refresh: sync with server first, then reload
            await _sync.SyncAsync();
            var data = await _local.GetRentalsAsync();
            RentalsList.ItemsSource = data;
            // Unlike LoadDataAsync, an empty result here reads "0 booking(s)".
            StatusLabel.Text = $"{data.Count} booking(s)";
        }
        catch (Exception ex)
        {
            StatusLabel.Text = $"Error: {ex.Message}";
        }
        finally { RefreshView.IsRefreshing = false; }
    }
}
