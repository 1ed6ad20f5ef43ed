/*
 * Provides binding converters: a bool to one of two texts, a bool to its negation, and a rental
 * status to a display color. Only the bool negation converts back.
 */
using System.Globalization;

namespace CarRental.Converters;

public class BoolToTextConverter : IValueConverter
{
    public object? Convert(object? value, Type t, object? param, CultureInfo c)
    {
        // The parameter holds both texts split by '|'. For example, "Yes|No" gives "Yes" for true,
        // and "No" for false, null or any non-bool value.
        var parts = param?.ToString()?.Split('|');
        // With no parameter, or no '|' in it, the value's own text is shown, and null shows as an
        // empty string.
        if (parts == null || parts.Length < 2) return value?.ToString() ?? "";
        return value is true ? parts[0] : parts[1];
    }
    public object? ConvertBack(object? v, Type t, object? p, CultureInfo c)
        => throw new NotImplementedException();
}

public class InvertBoolConverter : IValueConverter
{
    /// <summary>
    /// Anything that is not a bool, null included, becomes false in both directions.
    /// </summary>
    public object? Convert(object? value, Type t, object? param, CultureInfo c)
        => value is bool b ? !b : false;
    public object? ConvertBack(object? value, Type t, object? param, CultureInfo c)
        => value is bool b ? !b : false;
}

public class StatusToColorConverter : IValueConverter
{
    /// <summary>
    /// Each of the four known status texts gets its own color. Any other text, and null, gets the
    /// last color.
    /// </summary>
    public object? Convert(object? value, Type t, object? param, CultureInfo c)
        => value?.ToString() switch
        {
            "Active"    => Color.FromArgb("#22C55E"),
            "Pending"   => Color.FromArgb("#F59E0B"),
            "Completed" => Color.FromArgb("#6B7280"),
            "Cancelled" => Color.FromArgb("#EF4444"),
            _           => Color.FromArgb("#9CA3AF")
        };
    public object? ConvertBack(object? v, Type t, object? p, CultureInfo c)
        => throw new NotImplementedException();
}
