/*
 * Records the outcome of one sync step in the local "sync_log" table.
 */
using SQLite;

namespace CarRental.Models;

[Table("sync_log")]
public class SyncLog
{
    /// <summary>
    /// There are no Column attributes, so the table columns take the property names.
    /// </summary>
    [PrimaryKey, AutoIncrement]
    public int      Id              { get; set; }
    public string   Operation       { get; set; } = string.Empty;
    public int      RecordsAffected { get; set; }
    public bool     Success         { get; set; }
    public string?  Error           { get; set; }
    /// <summary>
    /// Set in UTC when the entry is built, not when it is written.
    /// </summary>
    public DateTime Timestamp       { get; set; } = DateTime.UtcNow;
}
