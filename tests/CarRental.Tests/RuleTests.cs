/*
 * Exercises the app's value converters and the rental duration label directly, calling Convert and
 * reading DurationLabel with no app or server running.
 */
using System.Globalization;
using CarRental.Converters;
using CarRental.Models;

namespace CarRental.Tests;

public class RuleTests
{
    [Fact]
    public void Converters_map_status_to_colour_availability_to_text_and_invert_flags()
    {
        // The tests expect each known status to map to its own colour and any status outside that
        // set, such as "Unknown", to a fallback colour.
        var status = new StatusToColorConverter();
        Assert.Equal(Color.FromArgb("#22C55E"), status.Convert("Active", typeof(Color), null, CultureInfo.InvariantCulture));
        Assert.Equal(Color.FromArgb("#EF4444"), status.Convert("Cancelled", typeof(Color), null, CultureInfo.InvariantCulture));
        Assert.Equal(Color.FromArgb("#9CA3AF"), status.Convert("Unknown", typeof(Color), null, CultureInfo.InvariantCulture));

        var text = new BoolToTextConverter();
        // The parameter is split at the bar, with the first part used for true and the second for
        // false; with no parameter, the test expects the boolean's own text.
        Assert.Equal("Available", text.Convert(true, typeof(string), "Available|Rented", CultureInfo.InvariantCulture));
        Assert.Equal("Rented", text.Convert(false, typeof(string), "Available|Rented", CultureInfo.InvariantCulture));
        Assert.Equal("True", text.Convert(true, typeof(string), null, CultureInfo.InvariantCulture));

        Assert.Equal(false, new InvertBoolConverter().Convert(true, typeof(bool), null, CultureInfo.InvariantCulture));
    }

    [Theory]
    [InlineData("2027-03-03", "2027-03-06", "3 days")]
    [InlineData("2027-03-03", "2027-03-03", "1 day")]
    public void A_rental_lasts_whole_days_and_at_least_one(string start, string end, string label)
    {
        // Trace: a start and end three days apart give "3 days", while equal dates give "1 day",
        // so a same-day rental counts as one whole day and never zero.
        var rental = new Rental { StartDate = DateTime.Parse(start), EndDate = DateTime.Parse(end) };
        Assert.Equal(label, rental.DurationLabel);
    }
}
