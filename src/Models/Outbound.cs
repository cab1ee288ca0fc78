/*
 * Stores one outgoing request record as a SQLite row with its type, endpoint, payload and
 * timestamp. It also keeps sent and error flags, an error message and title, an optional trip and
 * a priority flag.
 */
namespace fenrator.Models;

public class Outbound
{
    /// <summary>
    /// sqlite-net assigns ID on insert because of AutoIncrement.
    /// </summary>
    [SQLite.PrimaryKeyAttribute, SQLite.AutoIncrement]
    public int ID { get; set; }
    public string? RequestType { get; set; }
    public string? Endpoint { get; set; }
    public string? Payload { get; set; }
    public bool SendDriver { get; set; }
    public DateTime Timestamp { get; set; }
    public bool Sent { get; set; }
    public bool Error { get; set; }
    public string? ErrorMessage { get; set; }
    public string? ErrorTitle { get; set; }
    public int? TripId { get; set; }
    public bool IsHighPriority { get; set; }
}
