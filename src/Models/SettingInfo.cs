/*
 * Name-value setting with an integer ID and no SQLite attributes.
 */
namespace fenrator.Models;

public class SettingInfo
{
    public int ID { get; set; }
    public string? Name { get; set; }
    public string? Value { get; set; }
}
