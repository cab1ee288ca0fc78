/*
 * Checklist and odometer flags. VehicleChecklistRequired answers separately for each
 * VehicleChecklistType, such as PreAssignment or PostAssignment.
 */
using fenrator.Models;
using fenrator.Services.Storage;

namespace fenrator.Services;

public interface IChecklistOdometerSettings
{
    bool AllowVehicleChecklist { get; }
    bool OdometerReadingRequired { get; }
    bool TripOdometerReadingRequired { get; }
    
    bool VehicleChecklistRequired(Models.VehicleChecklistType checklistType);
}
