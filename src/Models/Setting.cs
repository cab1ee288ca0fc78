/*
 * Key-value setting row in SQLite; Name is the primary key, allowing one row per name.
 */
namespace fenrator.Models;

public class Setting
{
    [SQLite.PrimaryKey]
    public string? Name { get; set; }
    public string? Value { get; set; }
}
