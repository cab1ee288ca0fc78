/*
 * Carries checklist item and response text, a post-trip number, a vehicle ID and a defect note.
 */
using Newtonsoft.Json;

namespace fenrator.Models;

public class ChecklistResponse
{
    public string itemString { get; set; }
    public int postTrip { get; set; }
    public string responseString { get; set; }
    public int vehicleID { get; set; }
    public string defectNote { get; set; }

}
