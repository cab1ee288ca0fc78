/*
 * These enums cover vehicle checklist timing, driver checklist progress and measurement units.
 * DriverChecklistCompleted reserves -1 for Error, so None stays 0.
 */
namespace fenrator.Models
{
    public enum VehicleChecklistType
    {
        None,
        PreAssignment,
        PostAssignment
    }

    public enum DriverChecklistCompleted
    {
        Error = -1,
        None,
        PreAssignment,
        PreAndPostAssignment
    }

    public enum MeasurementType
    {
        Imperial,
        Metric
    }
}
