/*
 * Describes a rental booking in the local SQLite "rentals" table. Bookings are created on the
 * phone, pushed to MySQL and pulled back, with Synced telling the two kinds apart.
 */
using SQLite;

namespace CarRental.Models;

[Table("rentals")]
public class Rental
{
    /// <summary>
    /// The local id is assigned by SQLite. SyncService passes it to MarkRentalSyncedAsync together
    /// with the id that MySQL returned.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    [Column("id")]              public int      Id             { get; set; }
    [Column("car_id")]          public int      CarId          { get; set; }
    [Column("customer_name")]   public string   CustomerName   { get; set; } = string.Empty;
    [Column("customer_phone")]  public string   CustomerPhone  { get; set; } = string.Empty;
    [Column("customer_email")]  public string?  CustomerEmail  { get; set; }
    [Column("start_date")]      public DateTime StartDate      { get; set; }
    [Column("end_date")]        public DateTime EndDate        { get; set; }
    [Column("total_amount")]    public decimal  TotalAmount    { get; set; }
    [Column("status")]          public string   Status         { get; set; } = "Pending";
    [Column("notes")]           public string?  Notes          { get; set; }
    /// <summary>
    /// These defaults are set in UTC when the object is built. MySqlService.InsertRentalAsync does
    /// not send them, because the server uses NOW().
    /// </summary>
    [Column("created_at")]      public DateTime CreatedAt      { get; set; } = DateTime.UtcNow;
    [Column("updated_at")]      public DateTime UpdatedAt      { get; set; } = DateTime.UtcNow;
    /// <summary>
    /// Defaults to false for bookings made on the phone. MySqlService sets it to true for every row
    /// pulled from MySQL.
    /// </summary>
    [Column("synced")]          public bool     Synced         { get; set; }

    /// <summary>
    /// Counts whole days only and never less than one. For example, a 36-hour span gives 1, a
    /// 3.5-day span gives 3, and a zero or negative span gives 1.
    /// </summary>
    [Ignore] public int    Days          => Math.Max(1, (EndDate - StartDate).Days);
    /// <summary>
    /// Uses the singular only for exactly one day, so 1 gives "1 day" and 3 gives "3 days".
    /// </summary>
    [Ignore] public string DurationLabel => $"{Days} day{(Days == 1 ? "" : "s")}";
}
