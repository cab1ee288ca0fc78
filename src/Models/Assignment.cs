/*
 * Holds one assignment as read from JSON, where the start and end times arrive under the names
 * TimeStart and TimeEnd. Both time setters convert a UTC-kind value to local time and keep Local
 * or Unspecified values as given, so neither getter returns a UTC-kind value.
 */
using System;

using Newtonsoft.Json;

namespace fenrator.Models;

public class Assignment
{
    private DateTime endTime;

    private DateTime startTime;

    public string DriverName { get; set; }

    [JsonProperty("TimeEnd")]
    public DateTime EndTime
    {
        get => endTime;
        set
        {
            // Adjust to local time if needed.
            if (value.Kind == DateTimeKind.Utc)
            {
                // For example, 14:00 UTC becomes 09:00 Local on a device five hours behind UTC.
                endTime = value.ToLocalTime();
            }
            else
            {
                endTime = value;
            }
        }
    }

    public int ID { get; set; }

    public string Name { get; set; }

    [JsonProperty("TimeStart")]
    public DateTime StartTime
    {
        get => startTime;

        set
        {
            // Adjust to local time if needed.
            if (value.Kind == DateTimeKind.Utc)
            {
                startTime = value.ToLocalTime();
            }
            else
            {
                startTime = value;
            }
        }
    }


    public string VehicleName { get; set; }

    public override string ToString()
    {
        // Returns the name alone, so a null Name gives a null string.
        return this.Name;
    }
}
