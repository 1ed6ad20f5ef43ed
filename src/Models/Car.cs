/*
 * Describes a rental car as stored in the local SQLite "cars" table, with column names matching
 * the MySQL columns read by MySqlService. It also provides computed, unstored properties for
 * display.
 */
using SQLite;
using Microsoft.Maui.Graphics;

namespace CarRental.Models;

[Table("cars")]
public class Car
{
    /// <summary>
    /// Not auto-incremented. The id is the MySQL row id set by MySqlService.ReadCar, so local and
    /// remote rows share keys.
    /// </summary>
    [PrimaryKey]
    [Column("id")]            public int     Id          { get; set; }
    [Column("make")]          public string  Make        { get; set; } = string.Empty;
    [Column("model")]         public string  Model       { get; set; } = string.Empty;
    [Column("year")]          public int     Year        { get; set; }
    [Column("plate")]         public string  Plate       { get; set; } = string.Empty;
    [Column("category")]      public string  Category    { get; set; } = string.Empty;
    [Column("daily_rate")]    public decimal DailyRate   { get; set; }
    [Column("image_url")]     public string? ImageUrl    { get; set; }
    [Column("is_available")]  public bool    IsAvailable { get; set; } = true;
    [Column("seats")]         public int     Seats       { get; set; }
    [Column("transmission")]  public string  Transmission { get; set; } = "Auto";
    [Column("fuel_type")]     public string  FuelType    { get; set; } = "Petrol";
    [Column("description")]   public string? Description { get; set; }
    [Column("updated_at")]    public DateTime UpdatedAt  { get; set; }

    /// <summary>
    /// [Ignore] keeps these computed members out of the SQLite table.
    /// </summary>
    [Ignore]
    public string DisplayName => $"{Year} {Make} {Model}";

    /// <summary>
    /// F0 rounds to whole units, so a DailyRate of 45.6 shows as "$46/day". The dollar sign is
    /// fixed text and does not follow the culture.
    /// </summary>
    [Ignore]
    public string RateLabel => $"${DailyRate:F0}/day";

    /// <summary>
    /// Two colors only: one when IsAvailable is true, another when it is false.
    /// </summary>
    [Ignore]
    public Color AvailabilityColor => IsAvailable
        ? Color.FromArgb("#22C55E")
        : Color.FromArgb("#EF4444");
}
