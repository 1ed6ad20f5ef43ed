/*
 * Books one car: the page shows the car's details and a live price for the chosen dates, then on
 * booking saves a rental and the car's unavailable state to the local database and starts a sync
 * in the background. The Car passed in is shared state that the page changes directly. UpdateTotal
 * and Book_Clicked price the dates with the same formula, so the displayed and stored totals
 * match.
 */
using CarRental.Models;
using CarRental.Services;
using CarRental.Helpers;

namespace CarRental.Views;

public partial class RentPage : ContentPage
{
    private readonly LocalDbService _local;
    private readonly SyncService _sync;
    /// <summary>
    /// The caller's Car instance; Book_Clicked sets its IsAvailable to false, so the caller sees
    /// the change too.
    /// </summary>
    private readonly Car _car;

    public RentPage(Car car)
    {
        InitializeComponent();
        _local = ServiceHelper.Get<LocalDbService>();
        _sync = ServiceHelper.Get<SyncService>();
        _car  = car;
        SetupPage();
    }

    private void SetupPage()
    {
        // Car info
        CarNameLabel.Text  = _car.DisplayName;
        CarPlateLabel.Text = _car.Plate;
        CarRateLabel.Text  = _car.RateLabel;

        // Default dates
        StartDatePicker.MinimumDate = DateTime.Today;
        StartDatePicker.Date        = DateTime.Today;
        // End defaults to one day after start, so the first total covers one day.
        EndDatePicker.MinimumDate   = DateTime.Today.AddDays(1);
        EndDatePicker.Date          = DateTime.Today.AddDays(1);

        UpdateTotal();
    }

    private void UpdateTotal()
    {
        // Whole days between the dates, truncated and floored at 1; for example, the 3rd to the
        // 6th gives 3 days, so a 40.00 rate shows $120.00.
        int days = Math.Max(1,
            (int)(EndDatePicker.Date - StartDatePicker.Date).Value.TotalDays);
        decimal total = days * _car.DailyRate;
        TotalLabel.Text = $"${total:F2}";
    }

    /// <summary>
    /// Handles both pickers: if the end is on or before the start, it moves to the day after start,
    /// then the total is recomputed.
    /// </summary>
    private void DatePicker_DateSelected(object? sender, DateChangedEventArgs e)
    {
        // Ensure end date is after start date
        if (EndDatePicker.Date <= StartDatePicker.Date)
            EndDatePicker.Date = StartDatePicker.Date.Value.AddDays(1);
        UpdateTotal();
    }

    private async void Book_Clicked(object? sender, EventArgs e)
    {
        if (string.IsNullOrWhiteSpace(NameEntry.Text) ||
            string.IsNullOrWhiteSpace(PhoneEntry.Text))
        {
            await DisplayAlert("Validation", "Please enter customer name and phone.", "OK");
            return;
        }

        SetLoading(true);
        try
        {
            // Repeats UpdateTotal's formula so the stored amount equals the one shown.
            int days  = Math.Max(1, (int)(EndDatePicker.Date - StartDatePicker.Date).Value.TotalDays);
            decimal total = days * _car.DailyRate;

            // Name and phone are trimmed; email and notes are optional and may stay null.
            var rental = new Rental
            {
                CarId         = _car.Id,
                CustomerName  = NameEntry.Text.Trim(),
                CustomerPhone = PhoneEntry.Text.Trim(),
                CustomerEmail = EmailEntry.Text?.Trim(),
                StartDate     = StartDatePicker.Date.Value,
                EndDate       = EndDatePicker.Date.Value,
                TotalAmount   = total,
                Status        = "Active",
                Notes         = NotesEditor.Text?.Trim(),
                CreatedAt     = DateTime.Now,
                UpdatedAt     = DateTime.Now,
                Synced        = false
            };

            await _local.SaveRentalAsync(rental);

            // Mark car as rented (non-available)
            _car.IsAvailable = false;
            // Runs only after the rental is saved, so if that save throws, the car is not marked
            // unavailable.
            await _local.UpsertCarAsync(_car);

            // Kick off background sync
            _ = Task.Run(() => _sync.SyncAsync());

            // The sync was started without awaiting it, so this confirmation and the page pop
            // don't wait for it.
            await DisplayAlert("Booked!", $"Saved for {rental.CustomerName}.\nTotal: ${total:F2}", "OK");
            await Navigation.PopAsync();
        }
        catch (Exception ex)
        {
            await DisplayAlert("Error", ex.Message, "OK");
        }
        finally { SetLoading(false); }
    }

    private async void Cancel_Clicked(object? sender, EventArgs e)
    {
        await Navigation.PopAsync();
    }

    /// <summary>
    /// Disables booking while a save runs, so a second tap can't start another save.
    /// </summary>
    private void SetLoading(bool loading)
    {
        Spinner.IsRunning  = loading;
        Spinner.IsVisible  = loading;
        BookButton.IsEnabled = !loading;
    }
}
