/*
 * Holds a person's names and vehicle, stored in SQLite and read from JSON, with EmployeeId mapped
 * to the column and JSON key ID as primary key.
 */
using Newtonsoft.Json;

using fenrator.Constants;

using SQLite;

namespace fenrator.Models;

public class Driver
{
    public string AttendantFirstName { get; set; }
    public string AttendantLastName { get; set; }
    public string FirstName { get; set; }

    /// <summary>
    /// Computed on each read, so it is neither serialized nor stored; a null part concatenates as
    /// empty, leaving only the space.
    /// </summary>
    [JsonIgnore]
    [Ignore]
    public string FullName => FirstName + " " + LastName;
    
    [PrimaryKey]
    [Column("ID")]
    [JsonProperty("ID")]
    public int EmployeeId { get; set; }
    public string LastName { get; set; }
    public int VehicleID { get; set; }
    public string VehicleName { get; set; }
    public bool IsDriver { get; set; }
}
