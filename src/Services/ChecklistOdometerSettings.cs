/*
 * Reads vehicle checklist and odometer requirements through IStorageService, looking each one up
 * by its constant key on every property access instead of caching it. VehicleChecklistRequired
 * combines the AllowVehicleChecklist switch with the stored checklist mode to decide whether a
 * pre- or post-assignment checklist applies.
 */
using fenrator.Models;
using fenrator.Services.Storage;

namespace fenrator.Services;

public class ChecklistOdometerSettings : IChecklistOdometerSettings
{
	public const string AllowVehicleChecklistSetting = "AllowVehicleChecklist";
	public const string RequireOdometerReadingSetting = "RequireOdometerReading";
	public const string RequireTripOdometerReadingSetting = "RequireTripOdometerReading";
	public const string VehicleChecklistModeSetting = "VehicleChecklistMode";

	private readonly IStorageService storageService;

	/// <summary>
	/// Mirrors the integer stored under VehicleChecklistModeSetting; value 3 requires both
	/// checklists.
	/// </summary>
	private enum RequiredVehicleChecklist
	{
		None = 0,
		PreAssignment = 1,
		PostAssignment = 2,
		PreAndPostAssignment = 3
	}

	public ChecklistOdometerSettings(IStorageService storageService)
	{
		this.storageService = storageService;
	}

	public bool AllowVehicleChecklist
	{
		get { return storageService.GetBooleanSetting(AllowVehicleChecklistSetting); }
	}
	
	public bool OdometerReadingRequired
	{
		get { return storageService.GetBooleanSetting(RequireOdometerReadingSetting); }
	}

    public bool TripOdometerReadingRequired
    {
        get { return storageService.GetBooleanSetting(RequireTripOdometerReadingSetting); }
    }

	/// <summary>
	/// Returns false for None or when checklists are disabled. Otherwise mode 3 requires either
	/// type, and mode 1 or 2 requires only the matching type; for example, stored mode 2 gives true
	/// for PostAssignment and false for PreAssignment.
	/// </summary>
	public bool VehicleChecklistRequired(VehicleChecklistType checklistType)
	{
		if (checklistType == VehicleChecklistType.None)
		{
			return false;
		}

		if (!AllowVehicleChecklist)
		{
			return false;
		}

		RequiredVehicleChecklist requiredChecklist = GetRequiredVehicleChecklist();
		if (requiredChecklist == RequiredVehicleChecklist.PreAndPostAssignment)
		{
			return true;
		}

		if (checklistType == VehicleChecklistType.PreAssignment)
		{
			return requiredChecklist == RequiredVehicleChecklist.PreAssignment;
		}

		if (checklistType == VehicleChecklistType.PostAssignment)
		{
			return requiredChecklist == RequiredVehicleChecklist.PostAssignment;
		}

		return false;
	}

	private RequiredVehicleChecklist GetRequiredVehicleChecklist()
	{
		// The stored int is cast without a range check. A value such as 7 matches no member, so
		// every checklist type then yields false.
		return (RequiredVehicleChecklist)storageService.GetInt32Setting(VehicleChecklistModeSetting);
	}
}
